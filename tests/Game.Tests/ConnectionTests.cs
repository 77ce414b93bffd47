/*
 * Points the API server setting at a FakeBackend that answers 409 with an error envelope for paths
 * ending in /authenticate and 200 with an account envelope otherwise. It binds the settings and an
 * encrypted JsonFx serializer in the registry and injects them into a ServerConnection. It then
 * checks that a GET reaches the success callback with the account and that a POST reaches the
 * error callback with the status and message.
 */
using System.Net;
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
        using var backend = new FakeBackend(path => path.EndsWith("/authenticate")
            ? (409, FakeBackend.Envelope(@"{""error"":""provider in use""}", 409))
            : (200, FakeBackend.Envelope(@"{""account"":{""id"":""a1"",""currencies"":{""common"":7}}}")));
        var settings = ScriptableSingleton<AppSettings>.Instance;
        settings.ActiveBuildConfig.ApiServer = $"http://127.0.0.1:{backend.Port}/";
        Registry.Bind<AppSettings>().ToInstance(settings);
        Registry.Bind<ISerializer>("JsonFx").ToSingletonObject<EncryptedSerializer<JsonFxSerializer>>();
        var connection = new GameObject("connection").AddComponent<ServerConnection>();
        Registry.InjectDependencies(connection);

        Account account = null;
        var call = connection.GetObject<AccountResponse<Account>>("me", r => account = r.Account, e => { }, null);
        RunUntil(() => call.Done);
        // The connection turns the relative name "me" into the path /api/v1/me.
        Assert.Equal("GET", backend.Verbs["/api/v1/me"]);
        Assert.Equal(7, account.Currencies.Common);

        APIError error = null;
        var failing = connection.UploadObject<AccountResponse<Account>>("authenticate", "POST", new { upsert = true }, r => { }, e => error = e, null);
        RunUntil(() => failing.Done);
        Assert.True(failing.HasError);
        Assert.Equal(HttpStatusCode.Conflict, error.StatusCode);
        // The message comes from the envelope's "error" field, not from the HTTP reason phrase.
        Assert.Equal("provider in use", error.Message);
        Assert.Equal("POST", backend.Verbs["/api/v1/authenticate"]);
    }
}
