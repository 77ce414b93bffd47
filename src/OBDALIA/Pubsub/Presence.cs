/*
 * Records one presence event on a channel: who sent it, which action it was and when. Both Unix
 * timestamps are converted to DateTime values, and ReceivedAt is taken from server time at
 * construction.
 */
using System;

namespace OBDALIA.Pubsub
{
	public class Presence
	{
		public Presence (string channel, string senderId, PresenceAction action, OBDALIA.Utils.UnixTimestamp timestamp, OBDALIA.Utils.UnixTimestamp sentAt)
		{
			Channel = channel;
			SenderId = senderId;
			Action = action;
			Timestamp = timestamp.DateTime;
			SentAt = sentAt.DateTime;
			ReceivedAt = OBDALIA.Utils.DateUtils.ServerTime;
		}

		public string Channel { get; protected set; }
		public string SenderId { get; protected set; }
		public DateTime Timestamp { get; protected set; }
		public DateTime SentAt { get; protected set; }
		public DateTime ReceivedAt { get; protected set; }

		public PresenceAction Action { get; protected set; }
	}
}
