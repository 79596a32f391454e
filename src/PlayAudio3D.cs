/*
 * Plays a sound at center's position through AudioManager2.main. If a template comes back, it sets
 * that template's max distance and rolloff either from the fields here or back to the prefab's
 * values. With playOnEnable this happens each time the component is enabled, and a gizmo sphere
 * shows the radius around center.
 */
using UnityEngine;

public class PlayAudio3D : MonoBehaviour
{
    public bool playOnEnable;
    public string id;
    public AudioType type;

    public Transform center;
    public Transform parentForSound;

    [Space]
    public bool useSpecialRadius;
    public float radius;

    [Space]
    public bool useSpecialRollof;
    public AudioRolloffMode rollofMode;

    [Space]
    public bool onGizmo = true;
    public Color gizmoColor = new Color(.5f, .7f, .9f);
    void OnEnable()
    {
        if (playOnEnable) this.PlayAudio();
    }

    public void PlayAudio()
    {
        // Returns without playing when no AudioManager2 exists.
        if (AudioManager2.main == null) return;
        AudioTemplate template = AudioManager2.main.PlayAudioInWorld(id, type, center.position);

        if(template != null)
        {
            // The radius applies only with useSpecialRadius; otherwise the template falls back to
            // its prefab's maxDistance, so a reused clone does not keep another caller's setting.
            template.SetupMaxDistance(useSpecialRadius, radius);
            template.SetupVolumeRollof(useSpecialRollof, rollofMode);
            template.audioSource.playOnAwake = playOnEnable;
        }
    }
    private void OnDrawGizmos()
    {
        if (onGizmo)
        {
            if (center != null)
            {
                Gizmos.color = gizmoColor;
                // The sphere is drawn with the radius field even when useSpecialRadius is off.
                Gizmos.DrawWireSphere(center.position, radius);
            }
        }
    }
}
