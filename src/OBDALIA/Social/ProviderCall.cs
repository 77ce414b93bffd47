/*
 * Async operation that is done when flagged finished, or when TimeoutMS is positive and that much
 * time has passed since Go.
 */
using System;

using OBDALIA.Utils;

namespace OBDALIA.Social
{
	public class ProviderCall : OBDALIA.Utils.IAsyncOp
	{
		public int TimeoutMS;


		private DateTime _start;

		protected virtual bool _isDone { get; set; }

		public virtual void Go()
		{
			_start = DateTime.Now;
		}

		public bool Done
		{
			get
			{
				// _start is set only by Go. Without Go, elapsed time counts from
				// DateTime.MinValue, so any positive timeout reads as expired.
				return _isDone || 
					(TimeoutMS > 0 && (DateTime.Now - _start).TotalMilliseconds > TimeoutMS);
			}
		}

		public virtual bool Success { get; protected set; }
	}
}
