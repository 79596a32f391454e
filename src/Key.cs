/*
 * A collectible key. On trigger entry it hides itself, bumps a global count, adds its mark to the
 * player's keys, calls OnKey and sends the GetKey signal. Keys set forOriginal ignore players that
 * are not the original.
 */
using UnityEngine;

public class Key : TriggerGO_Base
{
    public static int collectedKeys = 0;
    public string mark = "";
    public bool forOriginal = false;
    
    private void Awake()
    {
        // Every Key's Awake resets the shared counter, so counting restarts with each scene's
        // keys.
        collectedKeys = 0;
    }

    public override void OnTriggerEnter_Effect(Player player)
    {
        if (forOriginal && !player.original)
            return;

        Key.collectedKeys++;
        gameObject.SetActive(false);
        EventsManager.Instance.Send_SIGNAL(EventSignal.GetKey);
        player.collectedKeys.Add(mark);
        player.OnKey(mark);
        AudioManager2.main.PlayAudioInWorld("get_key", AudioType.World, transform.position);
    }
}
