/*
 * Serves HTTP on a free loopback port, found by briefly binding a TCP listener to port 0. A
 * background loop answers each request with the status and body that the test's function returns
 * for the request path, and records the request's method-override header under that path. Envelope
 * wraps a payload in the JSON response shape, with the success flag set from the status.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

/// <summary>A loopback HTTP listener answering each request from the test's function of its path.</summary>
public sealed class FakeBackend : IDisposable
{
    readonly HttpListener _listener = new HttpListener();
    public readonly int Port;
    public readonly ConcurrentDictionary<string, string> Verbs = new ConcurrentDictionary<string, string>();

    public FakeBackend(Func<string, (int status, string body)> answer)
    {
        // Port 0 lets the operating system choose a free port; the probe is stopped so the HTTP
        // listener can bind that same port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
        _listener.Start();
        Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                var path = context.Request.Url.AbsolutePath;
                // Keyed by path, so a later request to the same path overwrites the earlier value;
                // the entry is null when the header is absent.
                Verbs[path] = context.Request.Headers["x-http-method-override"];
                var (status, body) = answer(path);
                context.Response.StatusCode = status;
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body));
                context.Response.Close();
            }
        });
    }

    /// <summary>
    /// Success is true below 400: Envelope("{}", 409) gives success false and status_code 409.
    /// </summary>
    public static string Envelope(string payload, int status = 200) =>
        $@"{{""success"":{(status < 400 ? "true" : "false")},""server_timestamp"":1465000000,""payload"":{payload},""messages"":[],""status_code"":{status}}}";

    public void Dispose() => _listener.Close();
}
