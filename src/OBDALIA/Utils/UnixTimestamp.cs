/*
 * Pairs a whole-second Unix time with its UTC DateTime, and JsonFx reads and writes it as the bare
 * EpochSeconds integer.
 */
using System;
using JsonFx.Json;

namespace OBDALIA.Utils
{
	/// <summary>
	/// Convenience container for Unix timestamps.
	/// </summary>
	public class UnixTimestamp
	{
		[JsonConstructor]
		public UnixTimestamp(int epochSeconds)
		{
			EpochSeconds = epochSeconds;

			DateTime epochTimestamp = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			DateTime = epochTimestamp.AddSeconds(epochSeconds);
		}

		public UnixTimestamp(DateTime timestamp)
			: this(GetEpochSeconds(timestamp))
		{
		}

		/// <summary>
		/// Uses the estimated server time, which equals local UTC until DateUtils.ServerTime has
		/// been set.
		/// </summary>
		public UnixTimestamp()
			: this(DateUtils.ServerTime)
		{			
		}

		[JsonValue]
		public int EpochSeconds { get; private set; }

		public DateTime DateTime { get; private set; }

		public static int GetEpochSeconds(DateTime d)
		{
			// The cast truncates any fraction toward zero, and DateTime subtraction ignores Kind,
			// so a Local or Unspecified value is not converted to UTC first.
			return (int) (d - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
		}

		// Return the EpochSeconds representation of "now"
		public static int Now
		{
			get { return GetEpochSeconds(DateUtils.ServerTime); }
		}
	}
}
