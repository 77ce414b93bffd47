// Stand-in for the game's backend host: one HTTP listener on 127.0.0.1 for the REST API, the static-data host and the pub/sub relay.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server;

public sealed class StubServer : IDisposable
{
    readonly HttpListener _listener = new HttpListener();
    readonly Api _api;
    readonly Relay _relay = new Relay();

    public int Port { get; }
    public string DataDir { get; }
    /// <summary>How long a POST matches is held for a second player before an AI takes the seat (10 s).</summary>
    public TimeSpan MatchWait { set => _api.MatchWait = value; }

    /// <summary>Starts serving on 127.0.0.1:port (0 = a free port); dataDir null = the repo's src/Resources/Data.</summary>
    public static StubServer Start(int port, string dataDir) => new StubServer(port == 0 ? FreePort() : port, dataDir ?? FindDataDir());

    StubServer(int port, string dataDir)
    {
        Port = port;
        DataDir = dataDir;
        _api = new Api(dataDir);
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        _listener.Start();
        _ = Accept();
    }

    public void Dispose() => _listener.Close();

    async Task Accept()
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => Serve(context));
        }
    }

    async Task Serve(HttpListenerContext context)
    {
        var request = context.Request;
        string path = request.Url.AbsolutePath, verb = (request.Headers["x-http-method-override"] ?? request.HttpMethod).ToUpperInvariant();
        NameValueCollection query = request.QueryString;
        string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
        (int Status, string Json) reply;
        try
        {
            if (path.StartsWith("/api/v1/")) reply = await _api.Handle(verb, path.Substring(8), query, request.Headers["x-chaos-token"], body);
            else if (path.StartsWith("/pubsub/")) reply = await _relay.Handle(path.Substring(8), query, body);
            // Static-data versions: none are published, so the client keeps its bundled data. Everything else (art, bundles) is missing.
            else if (path.StartsWith("/assets/") && path.Contains("/metadata/metadata.")) reply = (200, "{}");
            else reply = (404, "");
        }
        catch (Exception e)
        {
            reply = (500, new JObject { ["success"] = false, ["server_timestamp"] = Json.UnixNow, ["payload"] = new JObject { ["error"] = e.Message }, ["status_code"] = 500 }.ToString(Formatting.None));
        }
        Console.WriteLine($"{verb} {path} {reply.Status}");
        try
        {
            var bytes = Encoding.UTF8.GetBytes(reply.Json);
            context.Response.StatusCode = reply.Status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
        catch (Exception) { } // the caller went away
    }

    static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    static string FindDataDir()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            var data = Path.Combine(dir.FullName, "src", "Resources", "Data");
            if (Directory.Exists(data)) return data;
        }
        throw new DirectoryNotFoundException("No src/Resources/Data above " + AppContext.BaseDirectory + "; pass --data.");
    }
}

static class Json
{
    /// <summary>Parses without turning date strings into dates, so they go back out exactly as they came in.</summary>
    public static JToken Parse(string json) => JToken.ReadFrom(new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None });
    public static int UnixNow => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    public static string Now => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
}
