/*
 * Internals of the pub/sub service: the injected dependencies, the op queue state, and the packet
 * types that make up the wire format. Every request is a PubnubOp whose constructor stores a
 * closure in _call; Run invokes it, and client callbacks later set Done and Value. Published data
 * is wrapped as AppMessage inside MessagePacket, with the payload serialized to JSON text.
 * MessageListener instances wait, with a timeout coroutine, for the first message that passes
 * their filters.
 */
using OBDALIA.Utils;
using OBDALIA.AppConfig;
using TC.AppConfig;
using OBDALIA.ObjectRegistry;
using OBDALIA.Serialization;
using TC.Serialization;
using PubNubMessaging.Core;

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using static OBDALIA.Utils.Logger;

namespace OBDALIA.Pubsub
{
	public partial class PubnubService : AuthenticatedBaseService<Account>, IPubsubService
	{
		/// <summary>
		/// These fields are filled from the object registry; the serializer is the one registered
		/// under the JsonDotNet name.
		/// </summary>
		[ObjectRegistryDependency("JsonDotNet")]
		protected ISerializer _serializer;
		[ObjectRegistryDependency]
		protected BuildConfig _config;
		[ObjectRegistryDependency]
		protected IAccountService _accountService;
		
		protected Pubnub _pubnub;
		
		// Operations are serialized
		protected Queue<PubnubOp> _opQueue = new Queue<PubnubOp>();
		/// <summary>
		/// The op Update is waiting on, or null when the next queued op can start.
		/// </summary>
		protected PubnubOp _activeOp;
		protected List<MessageListener> _listeners = new List<MessageListener>();
		
		
		/// <summary>
		/// Outer layer of every published message; DeserializeMessage expects this shape back.
		/// </summary>
		protected class MessagePacket
		{
			public MessagePacket() {}
			public MessagePacket(AppMessage message)
			{
				Message = message;
			}
						
			public AppMessage Message { get; set; }
		}
		
		protected class AppMessage
		{
			public AppMessage() {}
			/// <summary>
			/// The contents are serialized to a JSON string at construction time, so receivers have
			/// to deserialize Contents a second time.
			/// </summary>
			public AppMessage(string senderId, object contents)
			{
				SenderId = senderId;
				ISerializer serializer = Registry.Find<ISerializer>("JsonDotNet");
				Contents = serializer.SerializeToText(contents);
			}
			
			public string SenderId { get; set; }
			public string Contents { get; set; }
		}
		
		protected class ApnsMessage
		{
			public ApnsMessage(ApsContents contents)
			{
				Aps = contents;
			}
			
			public ApsContents Aps { get; set; }
		}

		protected class ApsContents
		{
			public ApsContents(int badge, string alert)
			{
				Badge = badge;
				Alert = alert;
			}
			
			public int Badge { get; set; }
			public string Alert { get; set; }
		}
		
		
		/// <summary>
		/// Property names match the presence payload fields that are bound to this class.
		/// </summary>
		protected class PresencePacket
		{
			public PresencePacket() {}
			
			public PresenceAction Action { get; set; }
			public int Timestamp { get; set; }
			public string Uuid { get; set; }
			public int Occupancy { get; set; }
		}
		
		
		protected class PubnubResult
		{
			public PubnubResult(List<object> contents)
			{
				// Element 0 must be a boxed long, and 1 means success; element 1 is the status
				// text. Any other element type makes the cast throw.
				Success = (long)contents[0] == 1;
				Status  = (string)contents[1];
			}
			
			public bool Success { get; protected set; }
			public string Status { get; protected set; }
		}
		
		protected abstract class PubnubOp : IAsyncOp<bool>
		{
			public bool Done { get; protected set; } = false;
			public bool Value { get; protected set; } = false;
			
			protected Action _call = null;
			
			/// <summary>
			/// _call has to be assigned by a subclass constructor before Run is called.
			/// </summary>
			public void Run()
			{
				_call();
			}
			
			/// <summary>
			/// This is the only path that finishes an op with Value false, apart from a PublishOp
			/// with null data.
			/// </summary>
			protected void OnError(PubnubClientError error)
			{
				Log.Invoke($"PubnubOp Error: {error.ToString()}");
				Value = false;
				Done = true;
			}
		}
		
		// Subscribing to a channel
		// NOTE: Only subscribes one channel at a time.
		protected class SubscribeOp : PubnubOp
		{
			public SubscribeOp(PubnubService service, string channel, Action<Message> messageCallback)
			{
				Log.Invoke($"SubscribeOp: {channel}");
				_call = () =>
				{
					service.Pubnub.Subscribe<string>(
						channel,
						// Success callback: invoked with the contents of a message sent on the channel
						messageJson => {
							messageCallback(service.DeserializeMessage(messageJson));
						},
						// Connect callback: invoked with a status message when subscribe / presence signal request is connected to the server
						result => {
							OnConnect(service.DeserializeResult(result), channel);
						},
						OnError
					);
				};
			}
			
			protected void OnConnect(PubnubResult result, string channel)
			{
				Log.Invoke($"SubscribeOp.OnConnect to {channel}: {result.Status}");
				bool success = result.Success;
				Value = success;
				// Done is set only on success, so Update stays on this op until a successful
				// connect or OnError.
				Done = success;
			}
		}
		
		// Registering a push notification service and device
		// PRE: Must be attached to a Unity3D app setup to receive notifications from a service
		//   (eg. APNS) and forward them to Unity3D
		protected class RegisterOp : PubnubOp
		{
			public RegisterOp(PubnubService service, string channel, string deviceId, string serviceType)
			{
				Log.Invoke($"RegisterOp: channel {channel} device {deviceId} type {serviceType}");
				_call = () => {
					service.Pubnub.RegisterDevice<string>(
						channel,
						deviceId,
						serviceType,
						// Success callback: invoked with the result of the device registration status
						resultJson => {
							OnSuccess(service.DeserializeResult(resultJson));
						},
						OnError
					);
				};
			}
			
			protected void OnSuccess(PubnubResult result)
			{
				Log.Invoke($"RegisterOp.OnSuccess: {result.Status}");
				bool success = result.Success;
				Value = success;
				Done = success;
			}
		}
		
		// Publishing a message to a channel
		protected class PublishOp : PubnubOp
		{
			public PublishOp(PubnubService service, string channel, object data)
			{
				if (data == null)
				{
				    // Null data makes an op that finishes at once with false, and nothing is sent.
				    _call = () => { Value = false; Done = true; }; 
	            	return;
				}
				// Compose an application message packet to send
				MessagePacket packet = service.CreateMessagePacket(data);
				
				_call = () => {
					service.Pubnub.Publish<string>(
						channel,
						packet,
						// Success callback: invoked with the result of the publish request from PubNub
						resultJson => {
							OnPublish(service.DeserializeResult(resultJson), channel);
						},
						OnError
					);
				};
			}
			
			// Called when a message has been published to PubNub
			protected void OnPublish(PubnubResult result, string channel)
			{
				Log.Invoke($"PublishOp.OnPublish to {channel}: {result.Status}");
				bool success = result.Success;
				Value = success;
				Done = success;
			}
		}
		
		// Unsubscribing from a channel
		protected class UnsubscribeOp : PubnubOp
		{
			public UnsubscribeOp(PubnubService service, string channel)
			{
				_call = () => {
					service.Pubnub.Unsubscribe<string>(
						channel,
						resultJson => {
							OnUnsubscribe(service.DeserializeResult(resultJson));
						},
						resultJson => {
							// The connect callback only logs; the op finishes through the
							// unsubscribe or disconnect callback, or through OnError.
							OnConnect(service.DeserializeResult(resultJson));
						},
						resultJson => {
							OnDisconnect(service.DeserializeResult(resultJson));
						},
						OnError
					);
				};
			}
			
			protected void OnConnect(PubnubResult result)
			{
				Log.Invoke($"UnsubscribeOp.OnConnect: {result.Status}");
			}
			
			protected void OnDisconnect(PubnubResult result)
			{
				Log.Invoke($"UnsubscribeOp.OnDisconnect: {result.Status}");
				bool success = result.Success;
				Value = success;
				Done = success;
			}
			
			protected void OnUnsubscribe(PubnubResult result)
			{
				Log.Invoke($"UnsubscribeOp.OnUnsubscribe: {result.Status}");
				bool success = result.Success;
				Value = success;
				Done = success;
			}
		}
		
		protected class PresenceOp : PubnubOp
		{
			public PresenceOp(PubnubService service, string channel, Action<Presence> presenceCallback)
			{
				_call = () => {
					service.Pubnub.Presence<string>(
						channel,
						// Success callback: invoked with the contents of a message sent on the channel
						presenceJson => {
							// Presence events keep arriving through this callback after the op is
							// Done.
							presenceCallback(service.DeserializePresence(presenceJson));
						},
						// Connect callback: invoked with a status message when subscribe / presence signal request is connected to the server
						resultJson => {
							OnConnect(service.DeserializeResult(resultJson), channel);
						},
						OnError
					);
				};
			}
			protected void OnConnect(PubnubResult result, string channel)
			{
				Log.Invoke($"PresenceOp.OnConnect on {channel}: {result.Status}");
				bool success = result.Success;
				Value = success;
				Done = success;
			}
		}
		
		protected class MessageListener : IAsyncOp<Message>
		{
			public MessageListener(Predicate<Message> messageFilter, int timeout)
			{
				_messageFilter = messageFilter;
				_timeout = timeout;
			}

			public Message Value { get; protected set; } = null;
			public bool Done { get; protected set; } = false;
			
			public IEnumerator Run()
			{
				// With a timeout of zero or less, Run returns at once without setting Done, so the
				// listener stays pending until a matching message arrives.
				if (_timeout > 0)
				{
					// Unscaled time is used, so the timeout is unaffected by Time.timeScale; with
					// timeout 10 and a start at 3.0s, the listener gives up at 13.0s.
					float endTime = Time.unscaledTime + _timeout;
					while (Time.unscaledTime < endTime && !Done)
						yield return null;
					
					// Reached either on timeout, with Value left null, or after a match, when Done
					// is already true.
					Done = true;
				}
			}
			
			public virtual void HandleMessage(Message message)
			{
				if (Done)
					return;
				
				// The first matching message wins; later messages are ignored because Done is now
				// true.
				if (_messageFilter(message))
				{
					Done = true;
					Value = message;
				}
			}
			
			protected Predicate<Message> _messageFilter;
			protected int _timeout;
		}
		
		protected class MessageListener<D> : MessageListener
		{
			public MessageListener(Predicate<Message> messageFilter, Predicate<D> dataFilter, int timeout)
				: base(messageFilter, timeout)
			{
				_dataFilter = dataFilter;
			}

			public override void HandleMessage(Message message)
			{
				if (Done)
					return;
				
				// The type test runs before the cast, so data of another type is skipped and never
				// throws.
				if (_messageFilter(message) && message.Data is D && _dataFilter((D)message.Data))
				{
					Done = true;
					Value = message;
				}
			}
			
			protected Predicate<D> _dataFilter;
		}
	}
}
