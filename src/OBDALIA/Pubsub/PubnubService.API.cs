/*
 * Pub/sub front end of the service, where callers queue publish, subscribe, unsubscribe, presence
 * and device-registration requests, and Update starts them one at a time. Each request returns its
 * op at once as an IAsyncOp that the caller polls. Incoming messages and presence events are
 * rebuilt from the raw client JSON, then sent to the events and to any pending WaitForMessage
 * listeners. The client is created lazily; Initialize sets its session id from the account, and
 * OnDestroy tears it down.
 */
using OBDALIA.Utils;
using PubNubMessaging.Core;

using System;
using System.Collections;
using System.Collections.Generic;

using static OBDALIA.Utils.Logger;

namespace OBDALIA.Pubsub
{
	public partial class PubnubService
	{
		protected Pubnub Pubnub
		{
			get
			{
				// The static game object has to be set before the first client is constructed, so
				// it is assigned inside this null check. The client logs only errors.
				if (_pubnub == null)
				{
					Pubnub.SetGameObject = gameObject;
					_pubnub = new Pubnub(_config.PubnubPublishKey, _config.PubnubSubscribeKey, string.Empty, string.Empty, true);
					_pubnub.PubnubLogLevel = LoggingMethod.Level.Error;
				}
				return _pubnub;		
			}
		}
		
		public event Action<Message> MessageReceived;
		public event Action<Presence> PresenceReceived;

		public IAsyncOp<bool> Publish(string channel, object data)
		{
			// Nothing is sent here; the op waits in the queue until Update dequeues it, so several
			// calls in one frame run in call order.
			PubnubOp op = new PublishOp(this, channel, data);
			_opQueue.Enqueue(op);
			return op;
		}

		public IAsyncOp<bool> Subscribe(string channel)
		{
			// HandleMessage goes in as the message callback, so every message on this channel
			// later flows into the events and listeners, even after the op is Done.
			PubnubOp op = new SubscribeOp(this, channel, HandleMessage);
			_opQueue.Enqueue(op);
			return op;
		}
	
		public IAsyncOp<bool> Unsubscribe(string channel)
		{
			PubnubOp op = new UnsubscribeOp(this, channel);
			_opQueue.Enqueue(op);
			return op;
		}
		
		public IAsyncOp<bool> Presence(string channel)
		{
			PubnubOp op = new PresenceOp(this, channel, HandlePresence);
			_opQueue.Enqueue(op);
			return op;
		}
		
		/// <summary>
		/// Registers a device that uses a push notification service for recieving notifications on the specified channel
		/// </summary>
		/// <param name="channel">Channel on which you would like to send PubNub message to device via GCM/APNS</param>
		/// <param name="deviceId">Device id obtained after registration with service</param>
		/// <param name="serviceType">Service to use for subscribing - allowed values "gcm" and "apns"</param>
		/// <returns>Success or failed</returns>
		public IAsyncOp<bool> RegisterDevice(string channel, string deviceId, string serviceType)
		{
			PubnubOp op = new RegisterOp(this, channel, deviceId, serviceType);
			_opQueue.Enqueue(op);
			return op;
		}
		
		
		protected void HandleMessage(Message message)
		{
			// A null here means DeserializeMessage rejected or failed on the payload.
			if (message == null)
				return;
			
			if (MessageReceived != null)
				MessageReceived(message);
		
			// Listeners that are already Done are still called, but their HandleMessage returns at
			// once; Update prunes them.
			foreach (MessageListener listener in _listeners)
				listener.HandleMessage(message);
		}
		
		protected void HandlePresence(Presence presence)
		{
			if (presence == null)
				return;
			
			if (PresenceReceived != null)
				PresenceReceived(presence);
		}
		
		protected override IEnumerator Initialize()
		{
			string uuid = this._accountService.Account.Id;
			// Reading the Pubnub property here is what first creates the client when no op has run
			// yet.
			Pubnub.SessionUUID = uuid;
			
			yield break;
		}

		
		public void Update()
		{	
			// Only one op is in flight at a time. A finished op is cleared on one call, and the
			// next op starts on a later call, so each op costs at least two Update calls.
			if (_activeOp != null)
			{
				// Still processing the current op
				if (_activeOp.Done)
					_activeOp = null;
			}
			else
			{
				if(_opQueue.Count > 0)
				{
					_activeOp = _opQueue.Dequeue();
					_activeOp.Run();
				}
			}
			
			// Listeners that matched or timed out are dropped here, on every Update call.
			_listeners.RemoveAll(listener => listener.Done == true);
		}

		protected PubnubResult DeserializeResult(string json)
		{
			return new PubnubResult(_serializer.DeserializeFromText<List<object>>(json));
		}

		protected Message DeserializeMessage(string json)
		{
			Log.Invoke($"Incoming PubNub Message: {json}");
			
			Message message = null;
			try
			{
				// This reads the _pubnub field rather than the property; the client already exists
				// because an op reached it through the Pubnub property before any callback could
				// arrive.
				List<object> parts = _pubnub.JsonPluggableLibrary.DeserializeToListOfObject(json);
				// The payload has to be at least a three-element array: contents, timetoken and
				// channel.
				if (parts.Count > 2 && parts[0] != null)  // Make sure deserializing worked
				{
					string contentsJson = _pubnub.JsonPluggableLibrary.SerializeToJsonString(parts[0]);
					if (!string.IsNullOrEmpty(contentsJson))
					{
						// parts[0] is serialized back to JSON so that the app serializer can bind
						// it to MessagePacket.
						MessagePacket packet = _serializer.DeserializeFromText<MessagePacket>(contentsJson);
						if (packet != null && packet.Message != null)
						{
							string sender = packet.Message.SenderId;
							// Contents is itself JSON text, the second layer of encoding added by
							// AppMessage.
							object data = _serializer.DeserializeFromText<object>(packet.Message.Contents);
							if (!string.IsNullOrEmpty(sender) && data != null)
							{
								// [0] = recieved message as object
								// [1] = timestamp of message
								// [2] = channel message was received on
								UnixTimestamp timestamp = long.TryParse((string)parts[1], out long ticks) ? new UnixTimestamp((int)(ticks / 10000000L)) : new UnixTimestamp();
								string channel = (string)parts[2];
								message = new Message(channel, sender, data, timestamp);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				// Any failure, such as a cast on an element of the wrong type, is logged, and null
				// is returned.
				LogError.Invoke($"Error while deserializing Pubnub message packet: {e}");
			}
			return message;
		}

		protected Presence DeserializePresence(string json)
		{
			Log.Invoke($"Incoming PubNub Presence: {json}");
			
			Presence presence = null;
			try
			{
				// { Action:"leave", Timestamp:1354494045, Uuid:"47616207-9e26-4fda-b904-1ec9393cd8c2", Occupancy:0 }
				List<object> parts = _pubnub.JsonPluggableLibrary.DeserializeToListOfObject(json);
				if (parts.Count > 2 && parts[0] != null)  // Make sure deserializing worked
				{
					string contentsJson = _pubnub.JsonPluggableLibrary.SerializeToJsonString(parts[0]);
					if (!string.IsNullOrEmpty(contentsJson))
					{
						PresencePacket packet = _serializer.DeserializeFromText<PresencePacket>(contentsJson);
						if (packet != null)
						{
							// [1] = timestamp of presence message
							// [2] = channel presence recieved on
							UnixTimestamp timestamp1 = long.TryParse((string)parts[1], out long ticks) ? new UnixTimestamp((int)(ticks / 10000000L)) : new UnixTimestamp();
							string channel = (string)parts[2];
							// The event time comes from the payload's own Timestamp, and the
							// channel timetoken is passed as a second timestamp.
							presence = new Presence(channel, packet.Uuid, packet.Action, new UnixTimestamp(packet.Timestamp), timestamp1);
						}
					}
				}
			}
			catch (Exception e)
			{
				LogError.Invoke($"Error while deserializing Pubnub presence packet: {e}");
			}
			return presence;
		}
		
		protected MessagePacket CreateMessagePacket(object data)
		{
			// The sender is the current account id, read when the packet is built.
			return new MessagePacket(new AppMessage(_accountService.Account.Id, data));
		}

		protected void OnDestroy()
		{
			if (_pubnub != null)
			{
				_pubnub.EndPendingRequests();
				_pubnub.CleanUp();
				// Clearing the field means a later access to the Pubnub property would build a new
				// client.
				_pubnub = null;
			}
		}

		/// <summary>
		/// timeout is in seconds. The coroutine is started before the listener is added to the
		/// list, and the listener is returned so the caller can poll Done and Value.
		/// </summary>
		public IAsyncOp<Message> WaitForMessage(Predicate<Message> messageFilter, int timeout = 10)
		{
			MessageListener listener = new MessageListener(messageFilter, timeout);
			StartCoroutine(listener.Run());
			_listeners.Add(listener);
			return listener;
		}
		
		/// <summary>
		/// This overload also needs message.Data to be of type D and to pass dataFilter.
		/// </summary>
		public IAsyncOp<Message> WaitForMessage<D>(Predicate<Message> messageFilter, Predicate<D> dataFilter, int timeout = 10)
		{
			MessageListener listener = new MessageListener<D>(messageFilter, dataFilter, timeout);
			StartCoroutine(listener.Run());
			_listeners.Add(listener);
			return listener;
		}
	}
}
