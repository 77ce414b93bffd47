using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using JsonFx.Utils;
using OBDALIA.ObjectRegistry;
using OBDALIA.Renrevel;
using OBDALIA.Renrevel.Account;
using TC.AppConfig;
using TC.Serialization;
using UnityEngine;
using Xunit;

/// <summary>WWWConnection against a small HTTP listener standing in for the backend.</summary>
public class ConnectionTests : EngineTest
{
    [Fact]
    public void EnvelopeReachesTheCallbackAndAnErrorBodyTheErrorCallback()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        var methods = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                methods[context.Request.Url.AbsolutePath] = context.Request.Headers["x-http-method-override"];
                var conflict = context.Request.Url.AbsolutePath.EndsWith("/authenticate");
                context.Response.StatusCode = conflict ? 409 : 200;
                var body = conflict
                    ? @"{""success"":false,""server_timestamp"":1465000000,""payload"":{""error"":""provider in use""},""status_code"":409}"
                    : @"{""success"":true,""server_timestamp"":1465000000,""payload"":{""account"":{""id"":""a1"",""currencies"":{""common"":7}}},""messages"":[],""status_code"":200}";
                var bytes = Encoding.UTF8.GetBytes(body);
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        });

        var settings = ScriptableSingleton<AppSettings>.Instance;
        settings.ActiveBuildConfig.ApiServer = $"http://127.0.0.1:{port}/";
        Registry.Bind<AppSettings>().ToInstance(settings);
        Registry.Bind<ISerializer>("JsonFx").ToSingletonObject<EncryptedSerializer<JsonFxSerializer>>();
        var connection = new GameObject("connection").AddComponent<ServerConnection>();
        Registry.InjectDependencies(connection);

        Account account = null;
        var call = connection.GetObject<AccountResponse<Account>>("me", r => account = r.Account, e => { }, null);
        RunUntil(() => call.Done);
        Assert.Equal("GET", methods["/api/v1/me"]);
        Assert.Equal(7, account.Currencies.Common);

        APIError error = null;
        var failing = connection.UploadObject<AccountResponse<Account>>("authenticate", "POST", new { upsert = true }, r => { }, e => error = e, null);
        RunUntil(() => failing.Done);
        Assert.True(failing.HasError);
        Assert.Equal(HttpStatusCode.Conflict, error.StatusCode);
        Assert.Equal("provider in use", error.Message);
        Assert.Equal("POST", methods["/api/v1/authenticate"]);
    }
}
