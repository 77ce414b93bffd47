/*
 * Wraps Unity object creation. The static helpers forward to the shared Instance. Resources paths
 * are loaded as prefabs and passed to Instantiate, and the generic forms fetch a component from
 * the new object's root. The singleton helpers return any object of the type already found in the
 * scene before creating one, either on a fresh object named after the type or from a prefab.
 */
using UnityEngine;

/// <summary>
/// Creates and destroys scene objects from prefabs and Resources paths.
/// </summary>
public class ObjMgr
{
    public static readonly ObjMgr Instance = new ObjMgr();

    public static GameObject InstantiateResource(string path)
    {
        return Instance.InstantiateFromResources(path);
    }

    public static T InstantiateResource<T>(string path, Transform parent) where T : Component
    {
        return Instance.InstantiateFromResources<T>(path, parent);
    }

    public static T GetOrCreateSingleton<T>() where T : Component
    {
        var existing = Object.FindObjectOfType<T>();
        return existing != null ? existing : new GameObject(typeof(T).Name).AddComponent<T>();
    }

    public static T GetOrCreateSingletonFromResource<T>(string path) where T : Component
    {
        var existing = Object.FindObjectOfType<T>();
        return existing != null ? existing : InstantiateResource(path).GetComponent<T>();
    }

    /// <summary>
    /// Null when the path holds no prefab. The position, when given, is in world space.
    /// </summary>
    public GameObject InstantiateFromResources(string path, Transform parent = null, Vector3? position = null)
    {
        var prefab = Resources.Load<GameObject>(path);
        return prefab == null ? null : Instantiate(prefab, parent, position);
    }

    public T InstantiateFromResources<T>(string path, Transform parent = null, Vector3? position = null) where T : Component
    {
        var go = InstantiateFromResources(path, parent, position);
        return go == null ? null : go.GetComponent<T>();
    }

    public GameObject Instantiate(GameObject prefab, Transform parent = null, Vector3? position = null)
    {
        var go = Object.Instantiate<GameObject>(prefab);
        if (parent != null)
        {
            // With worldPositionStays false, the prefab's local position, rotation and scale are
            // kept relative to the new parent.
            go.transform.SetParent(parent, false);
        }
        if (position.HasValue)
        {
            // Set after parenting, so the given world position overrides the offset the prefab
            // brought under its parent.
            go.transform.position = position.Value;
        }
        return go;
    }

    public T Instantiate<T>(GameObject prefab, Transform parent = null, Vector3? position = null) where T : Component
    {
        return Instantiate(prefab, parent, position).GetComponent<T>();
    }

    public void Destroy(Object obj, float delay = 0f)
    {
        Object.Destroy(obj, delay);
    }

    public void DestroyChildren(Transform t)
    {
        foreach (Transform child in t)
        {
            // Object.Destroy takes effect at the end of the frame, so the children are still
            // present while this loop walks them.
            Object.Destroy(child.gameObject);
        }
    }
}
