using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JsonFx.Json;

namespace OBDALIA.Utils
{
    /// <summary>
    /// Base of type-safe enum classes: each value is a public static readonly field of the derived
    /// class, found by its Key. It is written to JSON as its key.
    /// </summary>
    public abstract class GenericEnum<TKey>
    {
        protected GenericEnum(TKey key, string name)
        {
            Key = key;
            Name = name;
        }

        [JsonValue]
        public TKey Key { get; private set; }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }

        public static T[] GetEnumValues<T>() where T : GenericEnum<TKey>
        {
            return typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)
                .Where(f => f.FieldType == typeof(T))
                .Select(f => (T)f.GetValue(null))
                .ToArray();
        }

        public static T FindByKey<T>(TKey key) where T : GenericEnum<TKey>
        {
            return GetEnumValues<T>().FirstOrDefault(v => EqualityComparer<TKey>.Default.Equals(v.Key, key));
        }
    }

    public abstract class IntegerEnum : GenericEnum<int>
    {
        protected IntegerEnum(int key, string name) : base(key, name)
        {
        }
    }

    public abstract class StringEnum : GenericEnum<string>
    {
        protected StringEnum(string key, string name) : base(key, name)
        {
        }
    }
}
