/*
 * Teleports a player between mirrors: while a player stands still in a mirror's trigger and faces
 * into it, the player shrinks to nothing, reappears at another enabled mirror's teleport point,
 * and grows back. Every enabled Mirror sits in the static all list, which supplies the exits, so a
 * teleport needs at least two mirrors. The player's TeleportationProcess flag stays set for the
 * whole animation. Setting it stops the player's current step, and Player.MakeStep refuses to move
 * any player while any player has it set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Mirror : TriggerGO_Base
{
    public Transform teleportPoint;

    void OnEnable()
    {
        if (!all.Contains(this))
        {
            all.Add(this);
        }
    }

    private void OnDisable()
    {
        if (all.Contains(this))
        {
            all.Remove(this);
        }
    }

    public override void OnTriggerEnter_Effect(Player player)
    {
        Effect(player);
    }

    /// <summary>
    /// Stay also runs the check because a player usually enters while still mid-step (IsMove true);
    /// once the step ends, the next stay callback can start the teleport.
    /// </summary>
    public override void OnTriggerStay_Effect(Player player)
    {
        Effect(player);
    }

    public void Effect(Player player)
    {
        if (player.TeleportationProcess)
        {
            return;
        }

        // An angle above 170 degrees means the player faces almost directly against the mirror's
        // forward axis, that is, into the mirror.
        if (player.IsMove == false && Vector3.Angle(player.transform.forward, transform.forward) > 170 && all.Count > 1)
        {
            var exit = GetPortalExit();
            if (exit != null)
            {
                // Set before the coroutine starts, so stay callbacks during the animation return
                // at the first check instead of starting a second teleport.
                player.TeleportationProcess = true;
                StartCoroutine(Teleport_Cor(player, exit));
                AudioManager2.main.PlayAudioInWorld("mirror", AudioType.World, this.transform.position);
            }
        }
    }

    IEnumerator Teleport_Cor(Player player, Mirror portal)
    {
        var max_timer = 0.25f;
        var timer = 0f;

        var start_scale = player.transform.localScale;
        // Shrinks over 0.25 s; Lerp clamps its fraction, so the last pass, where timer passes
        // 0.25, gives exactly zero scale.
        while (timer <= max_timer)
        {
            yield return new WaitForEndOfFrame();
            timer += Time.deltaTime;
            player.transform.localScale = Vector3.Lerp(start_scale, Vector3.zero, timer / max_timer);
        }

        // NormalizePos then snaps the player to the centre of the cell holding the teleport point.
        player.transform.position = portal.teleportPoint.position;
        player.transform.rotation = Quaternion.LookRotation(portal.transform.forward.ToY(0));
        player.NormalizePos();

        timer = 0;
        while (timer <= max_timer)
        {
            yield return new WaitForEndOfFrame();
            timer += Time.deltaTime;
            player.transform.localScale = Vector3.Lerp(Vector3.zero, start_scale, timer / max_timer);
        }
        // Cleared only after the player has grown back, so no player can step during any part of
        // the animation.
        player.TeleportationProcess = false;
    }

    public Mirror GetPortalExit()
    {
        return GetPortalExit(this);
    }

    /// <summary>
    /// Returns the first other mirror in list order, so with three or more mirrors the exit follows
    /// the order they were enabled, not distance; null when the initiator is the only entry.
    /// </summary>
    public static Mirror GetPortalExit(Mirror initiator)
    {
        for (int i = 0; i < all.Count; i++)
        {
            if (all[i] != initiator)
            {
                return all[i];
            }
        }
        return null;
    }

    public static List<Mirror> all = new List<Mirror>();
}
