using UnityEngine;

/// <summary>
/// Base of every object that acts on a player in its trigger. Player hands itself to these
/// effects from its own trigger messages; each does nothing until overridden.
/// </summary>
public abstract class TriggerGO_Base : MonoBehaviour
{
    public virtual void OnTriggerEnter_Effect(Player player)
    {
    }

    public virtual void OnTriggerStay_Effect(Player player)
    {
    }

    public virtual void OnTriggerExit_Effect(Player player)
    {
    }

    public virtual void Activation()
    {
    }

    public virtual void Deactivation()
    {
    }
}
