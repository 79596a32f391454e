/*
 * Touching the trigger gives the player the crown and hides this object.
 */
using UnityEngine;

public class Crown : TriggerGO_Base
{
    public override void OnTriggerEnter_Effect(Player player)
    {
        player.HasCrown = true;
        gameObject.SetActive(false);
    }
}
