/*
 * Checks that account and collection JSON parse into the game's types and write back with
 * snake_case names, enum names and ISO dates, and that game messages come back as their own types.
 * Each test builds its input inline and needs no engine or server, so the class derives from
 * neither test base.
 */
using System;
using JsonFx.Utils;
using OBDALIA.Renrevel.Account;
using OBDALIA.Renrevel.Collection;
using TC.Serialization;
using Xunit;

/// <summary>Account and collection payloads as the game's "JsonFx" serializer reads and writes them, and game messages
/// as its "JsonDotNet" serializer does.</summary>
public class WireTests
{
    /// <summary>
    /// One instance is shared by the account and collection tests; every call goes through the
    /// EncryptedSerializer wrapper around JsonFx.
    /// </summary>
    static readonly ISerializer Json = new EncryptedSerializer<JsonFxSerializer>();

    [Fact]
    public void AccountPayloadUsesSnakeCaseNamesEnumNamesAndIsoDates()
    {
        var account = Json.DeserializeFromText<AccountResponse<Account>>(@"{""account"":{""id"":""a1"",""auth_token"":""t1"",
            ""created_at"":""2016-06-01T12:00:00Z"",""profile"":{""name"":""Fan"",""team_id"":""BOS""},""currencies"":{""common"":250},
            ""providers"":[{""provider"":""RENREVEL"",""uid"":""u1""}],""purchase_limits"":{""p1"":2}}}").Account;

        Assert.Equal("t1", account.AuthToken);
        Assert.Equal("BOS", account.Profile.TeamId);
        Assert.Equal(250, account.Currencies.Common);
        // Converting to UTC lets the check hold whatever time zone the machine runs in and
        // whatever kind the reader gives the date.
        Assert.Equal(new DateTime(2016, 6, 1, 12, 0, 0, DateTimeKind.Utc), account.CreatedAt.ToUniversalTime());
        Assert.Equal("u1", account.GetProvider(ProviderType.RENREVEL).Uid);
        Assert.Equal(2, account.GetProductPurchaseCount("p1"));

        // Writing the parsed account back checks the names survive the round trip, not just the
        // read.
        var text = Json.SerializeToText(account);
        Assert.Contains(@"""team_id"":""BOS""", text);
        Assert.Contains(@"""auth_token"":""t1""", text);
        Assert.Contains(@"""provider"":""RENREVEL""", text);
        Assert.Contains(@"""created_at"":""2016-06-01T12:00:00Z""", text);
        Assert.Contains(@"""purchase_limits"":{""p1"":2}", text);
    }

    [Fact]
    public void CollectionPayloadRoundTripsItsPropsAndCardInstances()
    {
        var text = @"{""collection"":{""id"":""c1"",""name"":""Roster 1"",""status"":""ACTIVE"",""server_managed"":false,
            ""props"":{""collection_type"":""PLAYER"",""team_id"":""BOS""},""card_instances"":[{""id"":""i1"",""card_id"":""p-1""}]}}";
        var collection = Json.DeserializeFromText<CollectionResponse<CardCollection, CardCollectionProps, CardReference>>(text).Collection;

        // The string "PLAYER" must be read into the enum member by name.
        Assert.Equal(CardCollectionType.PLAYER, collection.Props.CollectionType);
        Assert.Equal("i1", collection.CardReferences[0].Id);

        var written = Json.SerializeToText(collection);
        Assert.Contains(@"""collection_type"":""PLAYER""", written);
        Assert.Contains(@"""card_instances"":[{", written);
        Assert.Contains(@"""server_managed"":false", written);
        // Reading the written text again as a bare collection, without the response wrapper,
        // checks that card_id inside card_instances survives.
        Assert.Equal("p-1", Json.DeserializeFromText<CardCollection>(written).CardReferences[0].CardId);
    }

    [Fact]
    public void AGameMessageComesBackAsItsTypeAndDataNamingATypeOutsideTheGameIsRefused()
    {
        var games = new JsonDotNetSerializer();
        // Deserializing as object still yields the concrete message type, so the written text must
        // carry its type.
        Assert.IsType<GameReadyMessageData>(games.DeserializeFromText<object>(games.SerializeToText(new GameReadyMessageData("m1"))));
        // A type outside the game's messages must throw rather than be built.
        Assert.Throws<Newtonsoft.Json.JsonSerializationException>(() => games.DeserializeFromText<object>(games.SerializeToText(new System.Text.StringBuilder("x"))));
    }
}
