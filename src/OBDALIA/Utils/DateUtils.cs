/*
 * Estimates the server's UTC time as an offset from the local UTC clock, averaged over the last
 * ten values assigned to ServerTime.
 */
using System;
using System.Collections.Generic;

namespace OBDALIA.Utils
{
	public static class DateUtils
	{
		private static Queue<TimeSpan> _offsets = new Queue<TimeSpan>();
		private static TimeSpan _serverTimeOffset = new TimeSpan(0);
		private static bool _isServerTimeValid = false;

		public static bool IsServerTimeValid {
			get { return _isServerTimeValid; }
		}

		public static void InvalidateServerTime()
		{
			_isServerTimeValid = false;
		}
		
		// The current server time (in UTC).
		public static DateTime ServerTime {
			get { 
				return DateTime.UtcNow.Subtract(_serverTimeOffset); 
			}
			set {
				// The queue holds at most ten offsets. For example, a local time of 12:00:05 with
				// a server time of 12:00:00 gives an offset of +5s, and the getter then subtracts
				// 5s from the local clock.
				if (_offsets.Count == 10) _offsets.Dequeue();
				_offsets.Enqueue(DateTime.UtcNow.Subtract(value));

				double averageOffset = 0;
				foreach (var offset in _offsets) {
					averageOffset += offset.Ticks;
				}
				_serverTimeOffset = new TimeSpan((long) (averageOffset / _offsets.Count));
				_isServerTimeValid = true;
			}
		}
	}
}
