/*
 * Spike trap: an animator bool raises and lowers it, and SetActivePeaksCollider switches its
 * collider with a rising or lowering sound. Touching it kills a living player with Death(false),
 * so of all players only the original is later deactivated. It also spawns blood and plays two
 * sounds.
 */
using UnityEngine;

public class Peaks : TriggerGO_Base
{
    public Collider peaksCollider;
    public Animator animator;
    
    void Awake()
    {
        // Starts harmless until SetActivePeaksCollider(true) enables the collider.
        peaksCollider.enabled = false;
    }

    public override void Activation() 
    {
        animator.SetBool("activate", true);
    }

    public override void Deactivation()
    {
        animator.SetBool("activate", false);
    }

    public void SetActivePeaksCollider(bool value)
    {
        peaksCollider.enabled = value;

        if (value)
        {
            AudioManager2.main.PlayAudioInWorld("peaks", AudioType.World, this.transform.position);
        }
        else
        {
            AudioManager2.main.PlayAudioInWorld("peaks_down", AudioType.World, this.transform.position);
        }
    }

    public override void OnTriggerEnter_Effect(Player player)
    {
        if(!player.IsDeath)
        {
            player.Death(false);
            // The int 10 binds to the (prefab, position, lifetime) overload, so 10 is passed as
            // the effect's lifetime.
            Pooler.Instance.CreateEffect(LevelManager.main.bloodVFX, player.transform.position + Vector3.up * 0.01f, 10);
            AudioManager2.main.PlayAudioInWorld("blood", AudioType.World, this.transform.position);
            AudioManager2.main.PlayAudioInWorld("pain", AudioType.World, this.transform.position);
        }
    }

    public override void OnTriggerExit_Effect(Player player)
    {
        
    }
}
