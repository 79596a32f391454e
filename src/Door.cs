/*
 * A door that opens once all its locks are gone. Entering its trigger spends matching keys the
 * player holds to open locks. Staying in the trigger with no locks left, as the original player
 * facing through the door, plays the open animation, marks the level finished and calls
 * FinishLevel half a second later.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Door : TriggerGO_Base
{
    public Animator animator;
    public GameObject doorCollider;
    public List<DoorLock> locks = new List<DoorLock>();
    private int unlocked = 0;
    private bool finish = false;

    private void Start()
    {
        // With no locks, the blocking collider is off from the start.
        if (locks == null || locks.Count == 0)
            doorCollider.SetActive(false);
    }

    private void OnDestroy()
    {
    }

    public override void OnTriggerEnter_Effect(Player player)
    {
        // The loop runs backwards so RemoveAt does not shift unvisited locks. One key mark opens
        // only one lock, because the mark is removed after use.
        for(int i = locks.Count-1; i >= 0; i--)
        {
            if(!locks[i].opened && player.collectedKeys.Contains(locks[i].mark))
            {
                locks[i].opened = true;
                locks[i].gameObject.SetActive(false);
                player.collectedKeys.Remove(locks[i].mark);
                player.OffKey(locks[i].mark);
                locks.RemoveAt(i);
                AudioManager2.main.PlayAudioInWorld("key", AudioType.World, transform.position);
            }
        }
    }

    public override void OnTriggerStay_Effect(Player player)
    {
        // An angle above 170° means the player faces within 10° of the opposite of the door's
        // forward. The finish flag makes the sequence run once.
        if (player.original && !finish && locks.Count == 0 && Vector3.Angle(player.transform.forward, transform.forward) > 170f)
        {
            finish = true;
            animator.SetTrigger("open");
            LevelManager.main.finish = true;
            doorCollider.SetActive(false);
            player.MakeStepForce(player.transform.forward.normalized, player.transform.forward);
            this.StartTimer(0.5f, () => GameManager.Instance.FinishLevel());
            AudioManager2.main.PlayAudioInWorld("door_open", AudioType.World, transform.position);
        }
    }
}
