/// <summary>
/// Signals that EventsManager sends to its slots.
/// </summary>
public enum EventSignal
{
    GetKey
}
