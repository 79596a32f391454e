using UnityEngine;
using Xunit;

public class EventsTests : World
{
    [Fact]
    public void Signals()
    {
        var go = new GameObject("events");
        var events = go.AddComponent<EventsManager>();
        int calls = 0;
        UnityEngine.Events.UnityAction slot = () => calls++;
        events.Add_SLOT(EventSignal.GetKey, slot);
        events.Add_SLOT(EventSignal.GetKey, slot);
        EventsManager.Instance.Send_SIGNAL(EventSignal.GetKey);
        Assert.Equal(1, calls);
        events.Remove_SLOT(EventSignal.GetKey, slot);
        events.Send_SIGNAL(EventSignal.GetKey);
        Assert.Equal(1, calls);
    }
}
