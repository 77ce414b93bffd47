// Stand-in for the PubNub Unity SDK 3.x client: the same calls, carried over the stub server's pub/sub relay (stubs/Server/Relay.cs).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace PubNubMessaging.Core
{
    public class Pubnub
    {
        const string PresenceSuffix = "-pnpres";
        static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        // Replies arrive on worker threads; they are handed to the game on the main thread by PubnubCallbacks.Update.
        internal static readonly ConcurrentQueue<Action> Callbacks = new ConcurrentQueue<Action>();

        readonly string _relay;
        readonly CancellationTokenSource _stop = new CancellationTokenSource();
        readonly ConcurrentDictionary<string, Action<string>> _listeners = new ConcurrentDictionary<string, Action<string>>();
        int _polling;
        string _tt = "0"; // the last timetoken the relay answered; new channels are subscribed from it

        public Pubnub(string publishKey, string subscribeKey, string secretKey, string cipherKey, bool sslOn)
        {
            // The relay's address comes from the game's settings; keys, cipher and SSL mean nothing to the plain loopback relay.
            _relay = "http://" + TC.AppConfig.ScriptableSingleton<TC.AppConfig.AppSettings>.Instance.ActiveBuildConfig.PubnubOrigin + "/pubsub/";
        }

        public static GameObject SetGameObject
        {
            set
            {
                if (value.GetComponent<PubnubCallbacks>() == null)
                    value.AddComponent<PubnubCallbacks>();
            }
        }

        public string SessionUUID { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Kept but read nowhere, so unlike the real client it changes no logging.
        /// </summary>
        public LoggingMethod.Level PubnubLogLevel { get; set; }

        public IJsonPluggableLibrary JsonPluggableLibrary { get; } = new NewtonsoftJsonLibrary();

        public bool Publish<T>(string channel, object message, Action<T> userCallback, Action<PubnubClientError> errorCallback)
        {
            Call("publish", channel, JsonPluggableLibrary.SerializeToJsonString(message), userCallback, errorCallback);
            return true;
        }

        public void Subscribe<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<PubnubClientError> errorCallback)
        {
            Listen(channel, userCallback, connectCallback, errorCallback);
        }

        public void Presence<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<PubnubClientError> errorCallback)
        {
            Listen(channel + PresenceSuffix, userCallback, connectCallback, errorCallback);
        }

        /// <summary>
        /// connectCallback and disconnectCallback are never called here; the real client reports
        /// leaving through disconnectCallback, while this one passes the relay's reply to
        /// userCallback.
        /// </summary>
        public void Unsubscribe<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<T> disconnectCallback, Action<PubnubClientError> errorCallback)
        {
            _listeners.TryRemove(channel, out _);
            Call("leave", channel, null, userCallback, errorCallback);
        }

        public void RegisterDevice<T>(string channel, string deviceId, string serviceType, Action<T> userCallback, Action<PubnubClientError> errorCallback)
        {
            // Always fails through errorCallback on a later drained frame and registers nothing,
            // where the real client registers the device for push notifications on the channel.
            Callbacks.Enqueue(() => errorCallback(new PubnubClientError("Push notifications are not relayed.")));
        }

        public void EndPendingRequests()
        {
            _stop.Cancel();
        }

        public void CleanUp()
        {
            foreach (var channel in _listeners.Keys)
                Http.PostAsync(Url("leave", channel), new StringContent(""));
            _listeners.Clear();
        }

        void Listen<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<PubnubClientError> errorCallback)
        {
            _listeners[channel] = json => userCallback((T)(object)json);
            var subscribed = Call("subscribe", channel, null, connectCallback, errorCallback);
            // The first poll waits for the subscription, so it reads nothing that an earlier session of this uuid left there.
            if (Interlocked.Exchange(ref _polling, 1) == 0)
                subscribed.ContinueWith(_ => Poll());
        }

        /// <summary>Long-polls the relay for everything newer than the last timetoken and hands each message to its channel's listener.</summary>
        async Task Poll()
        {
            while (!_stop.IsCancellationRequested)
            {
                try
                {
                    var reply = JArray.Parse(await Http.GetStringAsync(_relay + "poll?uuid=" + Uri.EscapeDataString(SessionUUID) + "&tt=" + _tt, _stop.Token));
                    foreach (JArray entry in reply[0])
                    {
                        var channel = (string)entry[2];
                        if (!_listeners.TryGetValue(channel, out var listener))
                            continue;
                        // Presence events travel on "<channel>-pnpres" and reach the game under the channel's own name.
                        var json = new JArray(entry[0], entry[1], channel.EndsWith(PresenceSuffix) ? channel.Substring(0, channel.Length - PresenceSuffix.Length) : channel).ToString(Formatting.None);
                        Callbacks.Enqueue(() => listener(json));
                    }
                    _tt = (string)reply[1];
                }
                catch (Exception)
                {
                    if (!_stop.IsCancellationRequested)
                        await Task.Delay(1000);
                }
            }
        }

        Task Call<T>(string op, string channel, string body, Action<T> callback, Action<PubnubClientError> errorCallback)
        {
            return Task.Run(async () =>
            {
                try
                {
                    var response = await Http.PostAsync(Url(op, channel), new StringContent(body ?? "", Encoding.UTF8, "application/json"), _stop.Token);
                    var text = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                        throw new HttpRequestException((int)response.StatusCode + " " + text);
                    Callbacks.Enqueue(() => callback((T)(object)text));
                }
                catch (Exception e)
                {
                    Callbacks.Enqueue(() => errorCallback(new PubnubClientError(e.Message)));
                }
            });
        }

        string Url(string op, string channel)
        {
            return _relay + op + "?uuid=" + Uri.EscapeDataString(SessionUUID) + "&channel=" + Uri.EscapeDataString(channel) + "&tt=" + _tt;
        }
    }

    /// <summary>Runs the relay's replies on the game's frame loop; added to the GameObject given to Pubnub.SetGameObject.</summary>
    public class PubnubCallbacks : MonoBehaviour
    {
        public void Update()
        {
            while (Pubnub.Callbacks.TryDequeue(out var callback))
                callback();
        }
    }

    public class PubnubClientError
    {
        readonly string _message;

        public PubnubClientError(string message)
        {
            _message = message;
        }

        public override string ToString()
        {
            return _message;
        }
    }

    public class LoggingMethod
    {
        public enum Level
        {
            Off,
            Error,
        }
    }

    public interface IJsonPluggableLibrary
    {
        string SerializeToJsonString(object objectToSerialize);
        List<object> DeserializeToListOfObject(string jsonString);
    }

    class NewtonsoftJsonLibrary : IJsonPluggableLibrary
    {
        public string SerializeToJsonString(object objectToSerialize)
        {
            return JsonConvert.SerializeObject(objectToSerialize);
        }

        public List<object> DeserializeToListOfObject(string jsonString)
        {
            return JsonConvert.DeserializeObject<List<object>>(jsonString);
        }
    }
}
