// Stand-in for the pub/sub service: publish, long-poll subscribe and presence events, spoken by the client replacement in stubs/Plugins/PubNub.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server;

/// <summary>
/// POST publish?uuid&amp;channel (body = the message JSON) -> [1,"Sent","tt"];
/// POST subscribe?uuid&amp;channel&amp;tt -> [1,"Connected",channel]: the channel's messages newer than tt reach the uuid (tt 0 = from now on);
/// POST leave?uuid&amp;channel -> [1,"Left",channel];
/// GET poll?uuid&amp;tt -> [[[message,"tt",channel]...],"tt"]: waits up to 10 s for messages newer than tt on the uuid's channels (tt 0 = answer at once);
/// the answer's tt is that of the last message it delivers (on tt 0 with none, the newest), so a channel subscribed with it gets what was published there since.
/// Presence events {action join|leave|timeout, timestamp, uuid, occupancy} go to "channel-pnpres"; a uuid that stops polling times out after 30 s.
/// Timetokens are tenths of microseconds (100 ns) since 1970, as PubNub's.
/// </summary>
sealed class Relay
{
    sealed class Client
    {
        public readonly Dictionary<string, long> Channels = new Dictionary<string, long>(); // channel -> timetoken of the subscription
        public DateTime Seen;
    }

    const string PresenceSuffix = "-pnpres";
    static readonly TimeSpan PollWait = TimeSpan.FromSeconds(10), Idle = TimeSpan.FromSeconds(30), Keep = TimeSpan.FromMinutes(2);

    readonly object _gate = new object();
    readonly List<(long Tt, string Channel, JToken Message, DateTime At)> _log = new List<(long, string, JToken, DateTime)>();
    readonly Dictionary<string, Client> _clients = new Dictionary<string, Client>();
    TaskCompletionSource _published = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
    long _tt = (DateTime.UtcNow - DateTime.UnixEpoch).Ticks;

    public async Task<(int, string)> Handle(string op, NameValueCollection query, string body)
    {
        string uuid = query["uuid"] ?? "", channel = query["channel"];
        if (op == "poll") return (200, await Poll(uuid, long.TryParse(query["tt"], out var tt) ? tt : 0));
        lock (_gate)
        {
            var client = Visit(uuid);
            switch (op)
            {
                case "publish":
                    return (200, Result("Sent", Append(channel, Json.Parse(body)).ToString()));
                case "subscribe":
                    // As the SDK re-subscribes every channel from its last timetoken when one is added, a new session (tt 0) from now on.
                    bool joined = !client.Channels.ContainsKey(channel);
                    client.Channels[channel] = long.TryParse(query["tt"], out var from) && from > 0 ? from : _tt;
                    if (joined) Presence(channel, "join", uuid);
                    return (200, Result("Connected", channel));
                case "leave":
                    if (client.Channels.Remove(channel)) Presence(channel, "leave", uuid);
                    return (200, Result("Left", channel));
            }
        }
        return (404, "");
    }

    async Task<string> Poll(string uuid, long since)
    {
        var end = DateTime.UtcNow + PollWait;
        while (true)
        {
            Task published;
            lock (_gate)
            {
                var client = Visit(uuid);
                var found = _log.Where(m => m.Tt > since && client.Channels.TryGetValue(m.Channel, out var from) && m.Tt > from).ToList();
                if (since == 0 || found.Count > 0 || DateTime.UtcNow >= end)
                    return new JArray(new JArray(found.Select(m => new JArray(m.Message.DeepClone(), m.Tt.ToString(), m.Channel))), (found.Count > 0 ? found.Max(m => m.Tt) : since == 0 ? _tt : since).ToString()).ToString(Formatting.None);
                published = _published.Task;
            }
            var left = end - DateTime.UtcNow;
            if (left > TimeSpan.Zero) await Task.WhenAny(published, Task.Delay(left));
        }
    }

    Client Visit(string uuid)
    {
        var now = DateTime.UtcNow;
        foreach (var idle in _clients.Where(c => now - c.Value.Seen > Idle).ToList())
        {
            _clients.Remove(idle.Key);
            foreach (var channel in idle.Value.Channels.Keys) Presence(channel, "timeout", idle.Key);
        }
        if (!_clients.TryGetValue(uuid, out var client)) _clients[uuid] = client = new Client();
        client.Seen = now;
        return client;
    }

    void Presence(string channel, string action, string uuid)
    {
        if (channel.EndsWith(PresenceSuffix)) return;
        Append(channel + PresenceSuffix, new JObject
        {
            ["action"] = action, ["timestamp"] = Json.UnixNow, ["uuid"] = uuid,
            ["occupancy"] = _clients.Values.Count(c => c.Channels.ContainsKey(channel)),
        });
    }

    long Append(string channel, JToken message)
    {
        var now = DateTime.UtcNow;
        _tt = Math.Max(_tt + 1, (now - DateTime.UnixEpoch).Ticks);
        _log.RemoveAll(m => now - m.At > Keep);
        _log.Add((_tt, channel, message, now));
        var published = _published;
        _published = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        published.SetResult();
        return _tt;
    }

    static string Result(string status, string detail) => new JArray(1, status, detail).ToString(Formatting.None);
}
