/*
 * Drives a cage animator through an "activate" flag, playing a chain sound at the cage's position
 * on both activation and deactivation, and a cage sound whenever FinishFall is called.
 */
using UnityEngine;

public class Cage : TriggerGO_Base
{
    public Animator animator;

    private void Awake()
    {
      
    }

    public override void Activation()
    {
        animator.SetBool("activate", true);
        AudioManager2.main.PlayAudioInWorld("chain", AudioType.World,transform.position);
    }

    public override void Deactivation()
    {
        animator.SetBool("activate", false);
        AudioManager2.main.PlayAudioInWorld("chain", AudioType.World,transform.position);
    }

    public void FinishFall()
    {
        AudioManager2.main.PlayAudioInWorld("cage", AudioType.World, transform.position);
    }


    /// <summary>
    /// Entering and leaving the trigger do nothing for the cage.
    /// </summary>
    public override void OnTriggerEnter_Effect(Player player)
    {
     
    }

    public override void OnTriggerExit_Effect(Player player)
    {
        
    }

}
