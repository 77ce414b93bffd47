using UnityEngine;

public static class ModelUtil
{
    /// <summary>
    /// The world bounds enclosing every renderer under root.
    /// </summary>
    public static Bounds GetModelBounds(Transform root, bool includeInactive)
    {
        var bounds = new Bounds(root.position, Vector3.zero);
        foreach (var r in root.GetComponentsInChildren<Renderer>(includeInactive))
        {
            bounds.Encapsulate(r.bounds);
        }
        return bounds;
    }
}
