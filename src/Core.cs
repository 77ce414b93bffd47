/*
 * Provides one static entry point for asset loading and a few general helpers. Each Load method
 * forwards to a per-type CoreAssets cache. Tick must be called with elapsed time so those caches
 * can age out idle entries. The remaining members are stand-alone utilities for picking a random
 * enum value, building extreme vectors and measuring a collider's extent.
 */
using UnityEngine;
using SampleClassLibrary;
using System;

public static class Core
{
    /// <summary>
    /// Each closed CoreAssets type keeps its own static dictionary, so these three caches never
    /// share entries.
    /// </summary>
    static CoreAssets<GameObject> assets_GameObjects = new CoreAssets<GameObject>();
    static CoreAssets<Sprite> assets_Sprites = new CoreAssets<Sprite>();
    static CoreAssets<Material> assets_Materials = new CoreAssets<Material>();

    static public bool assetBundlesLoaded = false;

    public static void Tick(float t)
    {
        assets_GameObjects.Tick(t);
        assets_Sprites.Tick(t);
        assets_Materials.Tick(t);
    }

    /// <summary>
    /// An empty keyAlt loads folder+filename through Resources; any other value is used as an asset
    /// bundle name, with filename as the asset name.
    /// </summary>
    public static GameObject LoadGameObject(string folder, string filename, string keyAlt = "")
    {
        return assets_GameObjects.Load(folder, filename, keyAlt);
    }

    public static Sprite LoadSprite(string folder, string filename, string keyAlt = "")
    {
        return assets_Sprites.Load(folder, filename, keyAlt);
    }

    public static Material LoadMaterial(string folder, string filename, string keyAlt = "")
    {
        return assets_Materials.Load(folder, filename, keyAlt);
    }

    public static T GetRandomEnumValue<T>()
    {
        var enumerated = (T[])Enum.GetValues(typeof(T));
        
        // Random.Range with int bounds excludes the upper bound, so every index from 0 to Length-1
        // can be picked. T must be an enum, or Enum.GetValues throws.
        return enumerated[UnityEngine.Random.Range(0, enumerated.Length)];
    }

    #region Data Min & Max values
    public static Vector2 MinVector2
    {
        get
        {
            // float.MinValue is the most negative float, not the smallest positive one.
            return new Vector2(float.MinValue, float.MinValue);
        }
    }

    public static Vector2 MaxVector2
    {
        get
        {
            return new Vector2(float.MaxValue, float.MaxValue);
        }
    }

    public static Vector3 MinVector3
    {
        get
        {
            return new Vector3(float.MinValue, float.MinValue, float.MinValue);
        }
    }

    public static Vector3 MaxVector3
    {
        get
        {
            return new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        }
    }
    #endregion

    public static float GetPolygonCollider2D_Radius(PolygonCollider2D collider)
    {
        float r = 0f;

        // Points are in the collider's local space, so the result ignores offset and transform
        // scale. With no points it stays 0.
        foreach (var p in collider.points)
        {
            float magnitude = Vector2.Distance(Vector2.zero, p);

            if (magnitude > r)
            {
                r = magnitude;
            }
        }

        return r;
    }
}
