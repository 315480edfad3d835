using UnityEngine;

/// <summary>
/// Sets one coordinate of a transform, leaving the others.
/// </summary>
public static class TransformExtensions
{
    public static void setLocalX(this Transform t, float x)
    {
        Vector3 p = t.localPosition;
        t.localPosition = new Vector3(x, p.y, p.z);
    }

    public static void setLocalY(this Transform t, float y)
    {
        Vector3 p = t.localPosition;
        t.localPosition = new Vector3(p.x, y, p.z);
    }

    public static void setLocalZ(this Transform t, float z)
    {
        Vector3 p = t.localPosition;
        t.localPosition = new Vector3(p.x, p.y, z);
    }

    public static void setZ(this Transform t, float z)
    {
        Vector3 p = t.position;
        t.position = new Vector3(p.x, p.y, z);
    }

    /// <summary>
    /// The same scale on every axis.
    /// </summary>
    public static void setLocalScale(this Transform t, float scale)
    {
        t.localScale = new Vector3(scale, scale, scale);
    }
}
