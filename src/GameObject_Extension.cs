using UnityEngine;

public static class GameObject_Extension
{
    /// <summary>
    /// True when the object is active in the hierarchy.
    /// </summary>
    public static bool IsVisible(this GameObject gameObject)
    {
        return gameObject.activeInHierarchy;
    }
}
