/*
 * Adds dy to the y of a copy; the caller's vector is unchanged.
 */
using UnityEngine;

public static class VectorExtensions
{
    public static Vector3 AddY(Vector3 v, float dy)
    {
        v.y += dy;
        return v;
    }
}
