using UnityEngine;

/// <summary>
/// Added by Pooler to each pooled effect. Pooler's timer loop counts its lifetime down, and at
/// zero the effect goes back to its pool.
/// </summary>
public class PoolingObject : MonoBehaviour
{
    public bool free;
    public Pooler.Pool MyPool;
    public Transform poolParent;

    private float lifetime;

    public void OffByTimerEffect(float _lifetime)
    {
        lifetime = _lifetime;
    }

    /// <summary>
    /// Called by Pooler with the time since its last call. A free object is not counted down.
    /// </summary>
    public void CheckTimer(float elapsed)
    {
        if (free)
            return;

        lifetime -= elapsed;
        if (lifetime <= 0)
        {
            gameObject.SetActive(false);
            transform.SetParent(poolParent);
            free = true;
            MyPool.FreedObject.Add(this);
        }
    }
}
