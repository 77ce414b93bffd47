/*
 * A list is created on the first use of a type, so Find always returns a live list that callers
 * and Add share. Clear drops that list, and a later call starts a new empty one. Lookup is by
 * exact type, so items added under a derived type are not seen under their base.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TC.Data
{
    /// <summary>
    /// In-memory store of static game data, one list per exact type; single items are found by
    /// their Id member.
    /// </summary>
    public static class DataCache
    {
        private static readonly Dictionary<Type, IList> _lists = new Dictionary<Type, IList>();

        private static List<T> ListOf<T>()
        {
            IList list;
            if (!_lists.TryGetValue(typeof(T), out list))
            {
                _lists[typeof(T)] = list = new List<T>();
            }
            return (List<T>)list;
        }

        public static List<T> Find<T>()
        {
            return ListOf<T>();
        }

        public static T Find<T>(string id)
        {
            var idMember = typeof(T).GetProperty("Id");
            // Reads the Id property by reflection and casts it to string, then compares with ==.
            // The first match wins, and the result is default when nothing matches.
            return ListOf<T>().FirstOrDefault(item => (string)idMember.GetValue(item, null) == id);
        }

        public static void Add<T>(IEnumerable<T> items)
        {
            ListOf<T>().AddRange(items);
        }

        public static void Clear<T>()
        {
            _lists.Remove(typeof(T));
        }
    }

    public static class DataCacheExtensions
    {
        public static Dictionary<string, T> ToMap<T>(this IEnumerable<T> items) where T : IIdReferenceable
        {
            // ToDictionary throws ArgumentException when two items share an Id.
            return items.ToDictionary(item => item.Id);
        }
    }
}
