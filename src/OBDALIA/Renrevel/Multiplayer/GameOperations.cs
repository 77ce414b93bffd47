/*
 * Defines the update entries that UpdateGame sends. Each one is an op, a path and a string value,
 * and each subclass fixes the op and path so callers supply only the value.
 */
using OBDALIA.Renrevel.Multiplayer;
using System;
using JsonFx.Json;

namespace OBDALIA.Renrevel.Multiplayer
{
	public abstract class GameOperation
	{
        public GameOperation(string op, string path, string value)
        {
            Op = op;
            Path = path;
            Value = value;
        }

        public string Op { get; protected set; }

        public string Path { get; protected set; }

        public string Value { get; protected set; }
	}

	public class AddActionOperation : GameOperation
	{
		/// <summary>
		/// Appends the action string under /actions. AddDeltaOperation does the same for /deltas,
		/// while status and data use replace.
		/// </summary>
		public AddActionOperation(string action)
            : base("add", "/actions", action)
        {}
	}

    public class AddDeltaOperation : GameOperation
    {
        public AddDeltaOperation(string delta)
            : base("add", "/deltas", delta)
        {}
    }

    public class UpdateStatusOperation : GameOperation
    {
        /// <summary>
        /// The status is sent as its lowercased enum name.
        /// </summary>
        public UpdateStatusOperation(GameStatus status)
            : base("replace", "/status", status.ToString().ToLower())
        {}
    }

    public class UpdateDataOperation : GameOperation
    {
        public UpdateDataOperation(string data)
            : base("replace", "/data", data)
        { }
    }
}
