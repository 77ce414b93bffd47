/*
 * Wraps Unity PlayerPrefs as a key-value store whose entries share a fixed prefix. It also keeps,
 * in a separate PlayerPrefs entry, a JSON set of every key written through it. The set is loaded
 * lazily through KeyList and saved again on each store or delete, so DeleteAll can remove what
 * this class wrote. Loads read PlayerPrefs directly and leave the set alone.
 */
using System.Collections.Generic;
using JsonFx.Json;
using JsonFx.Utils;
using UnityEngine;

namespace OBDALIA.Utils {
    public class LocalStorage {
        private static readonly string PREFIX = "FentaRio.Data.";
        private static readonly string KEYLIST_KEY = "FentaRio.Keys";

        /// <summary>
        /// Null until KeyList is first read; after that it is the in-memory copy that every write
        /// persists back.
        /// </summary>
        private KeySet _keyList;

        private static readonly LocalStorage _instance = new LocalStorage();

        public static LocalStorage Instance {
            get {
                return _instance;
            }
        }

        public LocalStorage() {
        }

        private void LoadKeyList() {
            if(PlayerPrefs.HasKey(KEYLIST_KEY)) {
                _keyList = JsonFxUtils.GetObjectFromJson<KeySet>(PlayerPrefs.GetString(KEYLIST_KEY));
            }
        }

        private void StoreKeyList() {
            PlayerPrefs.SetString(KEYLIST_KEY, JsonFxUtils.GetJsonString(_keyList, false, true));
            PlayerPrefs.Save();
        }

        /// <summary>
        /// On first access this loads the saved set; if none exists yet, it writes an empty one so
        /// later reads find it.
        /// </summary>
        private KeySet KeyList {
            get {
                if(_keyList == null) {
                    LoadKeyList();
                    if(_keyList == null) {
                        _keyList = new KeySet();
                        StoreKeyList();
                    }
                }
                return _keyList;
            }
        }

        public void StoreString(string key, string value) {
            KeyList.Add(key);
            // The key set is saved after the value, and its PlayerPrefs.Save call flushes both to
            // disk.
            PlayerPrefs.SetString(PREFIX + key, value);
            StoreKeyList();
        }

        public void StoreInt(string key, int value) {
            KeyList.Add(key);
            PlayerPrefs.SetInt(PREFIX + key, value);
            StoreKeyList();
        }

        public void StoreFloat(string key, float value) {
            KeyList.Add(key);
            PlayerPrefs.SetFloat(PREFIX + key, value);
            StoreKeyList();
        }

        public void StoreObject(string key, object value) {
            // The object is stored as a JSON string, so LoadObject with the matching type reads it
            // back.
            string jsonObj = JsonFxUtils.GetJsonString (value, false, true);
            StoreString(key, jsonObj);
        }

        public string LoadString(string key, string defaultValue = null) {
            return PlayerPrefs.GetString(PREFIX + key, defaultValue);
        }

        public int LoadInt(string key, int defaultValue = 0) {
            return PlayerPrefs.GetInt(PREFIX + key, defaultValue);
        }

        public float LoadFloat(string key, float defaultValue = 0) {
            return PlayerPrefs.GetFloat(PREFIX + key, defaultValue);
        }

        public T LoadObject<T>(string key) where T : class {
            // A missing key returns null without attempting to parse.
            if(!HasKey(key)) {
                return null;
            }
            return JsonFxUtils.GetObjectFromJson<T>(LoadString(key));
        }

        public bool HasKey(string key) {
            return PlayerPrefs.HasKey(PREFIX + key);
        }

        public void DeleteKey(string key) {
            KeyList.Remove(key);
            PlayerPrefs.DeleteKey(PREFIX + key);
            StoreKeyList();
        }

        public void DeleteAll() {
            // Only keys recorded in the set are removed; PlayerPrefs entries written by other code
            // stay.
            foreach(var key in KeyList) {
                PlayerPrefs.DeleteKey(PREFIX + key);
            }
            KeyList.Clear();
            StoreKeyList();
        }

        /// <summary>
        /// Because this is a HashSet, storing the same key twice records it once. The JsonFx
        /// attributes let it be written as a list and rebuilt from a string array.
        /// </summary>
        public class KeySet : HashSet<string> {
            public KeySet() : base() {
            }

            [JsonConstructor]
            public KeySet(string[] keys) : base(keys) {
            }

            [JsonValue]
            public List<string> Values() {
                return new List<string>(this);
            }
        }
    }
}
