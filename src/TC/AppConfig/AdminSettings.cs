/*
 * The first IsSet call loads and parses the JSON asset. A missing asset, or one that parses to
 * null, leaves an empty table that later calls reuse.
 */
using System.Collections.Generic;
using JsonFx.Utils;
using UnityEngine;

namespace TC.AppConfig
{
    /// <summary>
    /// Debug and admin flags, read once from Resources/AdminSettings.
    /// </summary>
    public static class AdminSettings
    {
        private static Dictionary<string, bool> _flags;

        public static bool IsSet(string key)
        {
            if (_flags == null)
            {
                var asset = Resources.Load<TextAsset>("AdminSettings");
                _flags = (asset != null ? JsonFxUtils.GetObjectFromJson<Dictionary<string, bool>>(asset.text) : null) ?? new Dictionary<string, bool>();
            }
            bool value;
            // A key that is absent counts as false, the same as a key set to false.
            return _flags.TryGetValue(key, out value) && value;
        }
    }
}
