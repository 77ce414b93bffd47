/*
 * Keeps asset bundles, loaded from Resources, in a singleton component that persists across
 * scenes. The LoadAssetBundle coroutine must first load a bundle and store it under its name. Only
 * then can LoadAsset fetch assets from it by that key.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CoreBundle : MonoBehaviour
{
    public Dictionary<string, AssetBundle> assetBundles = new Dictionary<string, AssetBundle>();

    private static CoreBundle instance = null;
    public static CoreBundle Instance
    {
        get
        {
            // Unity's overloaded bool test also treats a destroyed instance as missing, so a fresh
            // _coreBundle object is created in that case.
            if (!instance)
            {
                GameObject obj = new GameObject("_coreBundle");
                instance = obj.AddComponent<CoreBundle>();
            }

            return instance;
        }
    }

    protected virtual void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }


    public IEnumerator LoadAssetBundle(string bundleName)
    {
        // The bundle's bytes are stored as a TextAsset under bundles/. If none exists, assetBundle
        // is null and the next line throws.
        TextAsset assetBundle = Resources.Load("bundles/" + bundleName, typeof(TextAsset)) as TextAsset;

        var bundleData = assetBundle.bytes.Clone() as byte[];

        AssetBundleCreateRequest asyncBundleRequest = AssetBundle.LoadFromMemoryAsync(bundleData);
        yield return asyncBundleRequest;

        // Add throws if the same bundleName is loaded twice.
        assetBundles.Add(bundleName, asyncBundleRequest.assetBundle);
    }

    public T LoadAsset<T>(string key, string assetName) where T : UnityEngine.Object
    {
        if (key == string.Empty || assetName == string.Empty)
        {
            Debug.LogWarning("[CoreBundle.LoadAsset] Trying to load null asset (key: " + key + ", assetName: " + assetName + ").");
            return default(T);
        }
        else
        {
            // An unknown key throws KeyNotFoundException, so the matching LoadAssetBundle
            // coroutine must have finished first.
            return assetBundles[key].LoadAsset<T>(assetName);
        }
    }
}
