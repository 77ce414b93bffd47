/*
 * Holds one received pubsub message with its channel, sender and payload. The Unix send time
 * becomes a DateTime, and ReceivedAt is stamped from server time when the message is built.
 */
using System;

namespace OBDALIA.Pubsub
{
	public class Message
	{
		public Message (string channel, string senderId, object data, OBDALIA.Utils.UnixTimestamp sentAt)
		{
			Channel = channel;
			SenderId = senderId;
			Data = data;

			SentAt = sentAt.DateTime;
			ReceivedAt = OBDALIA.Utils.DateUtils.ServerTime;
		}

		public string Channel { get; protected set; }
		public string SenderId { get; protected set; }
		public DateTime SentAt { get; protected set; }
		public DateTime ReceivedAt { get; protected set; }

		public object Data { get; protected set; }
	}
}
