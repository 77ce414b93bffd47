/*
 * Base for a multiplayer game record whose data and action list arrive as embedded JSON strings
 * and are turned into typed objects on first access. The outer fields are mapped by JsonFx
 * attributes. The inner strings are parsed by an ISerializer found in the registry under the key
 * "JsonDotNet". Results are cached, so once a typed value has been read, later changes to the raw
 * strings aren't reflected.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;
using OBDALIA.ObjectRegistry;
using OBDALIA.Serialization;
using TC.Serialization;

namespace OBDALIA.Renrevel.Multiplayer
{
    /// <summary>
    /// TGame must derive from this same BaseGame instantiation. TAction needs a parameterless
    /// constructor for DeserializeJsonArray.
    /// </summary>
    public abstract class BaseGame<TGame, TData, TAction>
        where TGame : BaseGame<TGame, TData, TAction>
        where TData : new()
        where TAction : new()
    {
        protected ISerializer _serializer;

        [JsonName("data", JsonNameAttribute.ReadWriteMode.ReadWrite)]
        protected string _dataString;

        [JsonIgnore]
        protected TData _data;

        [JsonName("actions", JsonNameAttribute.ReadWriteMode.ReadWrite)]
        protected string[] _actionsStrings;

        [JsonIgnore]
        protected TAction[] _actions;

        public BaseGame()
        {
            // Every construction, including one done by a deserializer, performs this registry
            // lookup.
            _serializer = Registry.Find<ISerializer>("JsonDotNet");
        }

        public string Id
        {
            get;
            protected set;
        }

        public GameStatus Status
        {
            get;
            protected set;
        }

        [JsonIgnore]
        public TData Data
        {
            get
            {
                // A null or empty string leaves Data at its default. A null parse result isn't
                // cached, so the parse runs again on the next read.
                if (_data == null && !string.IsNullOrEmpty(_dataString))
                {
                    _data = _serializer.DeserializeFromText<TData>(_dataString);
                }
                return _data;
            }
        }

        [JsonIgnore]
        public TAction[] Actions
        {
            get
            {
                if (_actions == null && _actionsStrings != null)
                {
                    _actions = DeserializeJsonArray<TAction>(_actionsStrings);
                }
                return _actions;
            }
        }

        /// <summary>
        /// Parses each string separately and keeps input order; for input [s1, s2] the result holds
        /// the parse of s1, then the parse of s2.
        /// </summary>
        protected T[] DeserializeJsonArray<T>(string[] jsonArray) where T : new()
        {
            var deserializedArray = new List<T>();
            foreach (string json in jsonArray)
            {
                deserializedArray.Add(_serializer.DeserializeFromText<T>(json));
            }
            return deserializedArray.ToArray();
        }

        public DateTime CompletedAt
        {
            get;
            protected set;
        }

        public DateTime CreatedAt
        {
            get;
            protected set;
        }

        public DateTime UpdatedAt
        {
            get;
            protected set;
        }
    }
}
