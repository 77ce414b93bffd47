/*
 * Caches loaded Unity assets of one type, taking them from Resources or from a bundle through
 * CoreBundle. Load consults and fills the cache only while caching is enabled, and it starts
 * disabled. Entries are dropped once Tick has added up 30 units of elapsed time for them.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CoreAssets<T> where T : UnityEngine.Object
{
    const float _kTimeout = 30;

    bool _caching = false;
    /// <summary>
    /// This dictionary is static per closed generic type, so every CoreAssets&lt;T&gt; with the
    /// same T shares it, while _caching is set per instance.
    /// </summary>
    static Dictionary<string, CachedAsset> _assets = new Dictionary<string, CachedAsset>();

    public void Tick(float deltaTime)
    {
        foreach (var asset in _assets)
        {
            asset.Value.timeIdle += deltaTime;
        }

        // ToList takes a snapshot of the expired entries first, because removing from a dictionary
        // while enumerating it throws. A cache hit never resets timeIdle, so an entry expires 30
        // units after it was inserted.
        foreach (var asset in _assets.Where(asset => asset.Value.timeIdle >= _kTimeout).ToList())
        {
            _assets.Remove(asset.Key);
        }
    }

    public T Load(string folder, string filename, string bundle = "")
    {
        if (_caching)
        {
            // Resource loads are keyed by folder+filename and bundle loads by filename alone, so
            // both keys are tried. A bundle asset can therefore answer a Resources request for the
            // same filename.
            if (_assets.ContainsKey(filename))
            {
                return _assets[filename].asset;
            }
            else if (_assets.ContainsKey(folder + filename))
            {
                return _assets[folder + filename].asset;
            }
        }

        if (bundle == string.Empty)
        {
            // folder is concatenated directly, so it needs its own trailing slash: "ui/" + "icon"
            // gives "ui/icon". A missing asset yields null, and that null is cached like any other
            // result.
            var obj = Resources.Load(folder + filename, typeof(T)) as T;

            if (_caching)
            {
                _assets.Add(folder + filename, new CachedAsset(obj));
            }

            return obj;
        }
        else
        {
            var obj = CoreBundle.Instance.LoadAsset<T>(bundle, filename);

            if (_caching)
            {
                _assets.Add(filename, new CachedAsset(obj));
            }

            return obj;
        }
    }

    public void EnableCaching()
    {
        _caching = true;
    }

    public void DisableCaching()
    {
        _caching = false;
    }

    private class CachedAsset
    {
        public T asset;
        public float timeIdle;

        public CachedAsset(T a)
        {
            this.asset = a;
            this.timeIdle = 0.0f;
        }
    }
}
