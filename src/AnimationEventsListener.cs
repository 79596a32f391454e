/*
 * Lets an animation event call OnAnimationEvent with a string key. That call fires the UnityEvent
 * of every serialized key/actions pair whose key matches, and entries without actions are skipped.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class AnimationEventsListener : MonoBehaviour
{
    public List<String_Event> events = new List<String_Event>();

    /// <summary>
    /// Invokes events of every entry with a matching key
    /// </summary>
    public void OnAnimationEvent(string key)
    {
        foreach(var e in events)
        {
            if(e.key == key && e.actions != null)
            {
                e.actions.Invoke();
            }
        }
    }
}

[System.Serializable]
public class String_Event
{
    public string key;
    public UnityEvent actions;
}
