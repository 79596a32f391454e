/*
 * When the player leaves the cell, it starts falling under physics, plays a sound and is hidden
 * two seconds later.
 */
using UnityEngine;

public class FallingCell : TriggerGO_Base
{
    public Rigidbody rb;

    public override void OnTriggerExit_Effect(Player player)
    {
        rb.isKinematic = false;
        this.StartTimer(2f, () => gameObject.SetActive(false));
        AudioManager2.main.PlayAudioInWorld("falling_cell", AudioType.World, transform.position);
    }
}
