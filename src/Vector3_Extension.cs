using UnityEngine;

public static class Vector3_Extension
{
    /// <summary>
    /// The same vector with y replaced.
    /// </summary>
    public static Vector3 ToY(this Vector3 vector, float y)
    {
        return new Vector3(vector.x, y, vector.z);
    }
}
