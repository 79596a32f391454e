/*
 * A singleton signal hub. Callers register UnityActions per EventSignal, Send_SIGNAL invokes the
 * signal's actions in registration order, and Remove_SLOT unregisters one. The same action is
 * stored at most once per signal.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class EventsManager : MonoBehaviour
{
    private static EventsManager instance;
    public static EventsManager Instance { get { return instance; } }

    private Dictionary<EventSignal, List<UnityAction>> slots = new Dictionary<EventSignal, List<UnityAction>>();    

    private void Awake()
    {
        if(instance != null)
        {
            // Later instances remove only their component. The first keeps Instance.
            Destroy(this);
            return;
        }

        instance = this;
    }

    public void Add_SLOT(EventSignal signal, UnityAction slot)
    {
        if (slots.ContainsKey(signal))
            if (slots[signal].Contains(slot))
                return;

        if (!slots.ContainsKey(signal))
            slots.Add(signal, new List<UnityAction>());

        slots[signal].Add(slot);
    }

    public void Send_SIGNAL(EventSignal signal)
    {
        if (!slots.ContainsKey(signal))
            return;

        // Count is re-read on every pass, and null entries are skipped. If a slot removes itself
        // during dispatch, the following slot shifts into its index and is skipped this time.
        for (int i = 0; i < slots[signal].Count; i++)
        {
            if (slots[signal][i] != null)
                slots[signal][i].Invoke();
        }
    }

    public void Remove_SLOT(EventSignal signal, UnityAction slot)
    {
        if (slots.ContainsKey(signal))
            if (slots[signal].Contains(slot))
                slots[signal].Remove(slot);
    }
}
