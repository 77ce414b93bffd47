using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OBDALIA.NBAEngine.Events;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;
using OBDALIA.ObjectRegistry;
using OBDALIA.Renrevel.Account;
using OBDALIA.Renrevel.Multiplayer;
using OBDALIA.Utils;
using TC.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Ranked and casual games, the AI fallback, challenges and presence, from the main menu of a guest with its starter decks.
/// One process runs one engine, so the second player is a rival on another device: another account speaking to the
/// server and the relay as the game's clients do.
/// </summary>
public class OnlineTests : BackendTest
{
    /// <summary>The other player's device: its account, its requests to the server and its own channel on the relay.</summary>
    class Rival
    {
        static readonly HttpClient Http = new HttpClient();
        readonly string _host, _token;
        public readonly string Id, Uid = Guid.NewGuid().ToString();

        public Rival(int port, string provider = "RENREVEL")
        {
            _host = $"http://127.0.0.1:{port}/";
            var account = Send("POST", "authenticate", new { upsert = true, providers = new[] { new { provider, uid = Uid } } })["account"];
            (Id, _token) = ((string)account["id"], (string)account["auth_token"]);
        }

        public JToken Send(string verb, string action, object body = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(verb), _host + "api/v1/" + action) { Content = new StringContent(JsonConvert.SerializeObject(body ?? new { })) };
            request.Headers.Add("x-chaos-token", _token);
            return JObject.Parse(Http.Send(request).Content.ReadAsStringAsync().Result)["payload"];
        }

        /// <summary>The seat data the game sends for its player: a Bulls roster and playbook.</summary>
        public object Seat()
        {
            var player = new GamePlayer(Id, "Rival");
            Registry.Find<IStaticDataService>().PopulateAIPlayer(player, 2, "CHI");
            return new { data = new MatchAccountData(player)._data };
        }

        public void Relay(string op, string channel, object message = null) =>
            Http.PostAsync($"{_host}pubsub/{op}?uuid={Id}&channel={channel}", new StringContent(JsonConvert.SerializeObject(message))).Wait();

        public void Publish(string channel, object data) =>
            Relay("publish", channel, new { Message = new { SenderId = Id, Contents = Registry.Find<ISerializer>("JsonDotNet").SerializeToText(data) } });

        /// <summary>The messages the relay holds for this device's channels since it subscribed them.</summary>
        public IEnumerable<T> Received<T>() =>
            JArray.Parse(Http.GetStringAsync($"{_host}pubsub/poll?uuid={Id}&tt=0").Result)[0]
                .Select(m => Registry.Find<ISerializer>("JsonDotNet").DeserializeFromText<object>((string)m[0]["Message"]["Contents"])).OfType<T>();

        /// <summary>Stores the action with the game on the server, then sends it on the game's channel, as a player's device does.</summary>
        public void Act(string gameId, NBAPlayerAction action, bool publish = true)
        {
            Send("PATCH", "games/" + gameId, new[] { new { op = "add", path = "/actions", value = Registry.Find<ISerializer>("JsonDotNet").SerializeToText(action) } });
            if (publish) Publish(gameId, new GameActionMessageData(gameId, action));
        }
    }

    /// <summary>Runs the game for that much game time, giving network replies real time as it goes.</summary>
    static void Wait(float seconds)
    {
        var until = Time.time + seconds;
        RunUntil(() => Time.time >= until);
    }

    static void Play(string mode)
    {
        Click("VersusButton");
        Engine.Run(1);
        Click(mode);
    }

    static void Until<T>() where T : UnityEngine.Object => RunUntil(() => UnityEngine.Object.FindObjectOfType<T>() != null);

    /// <summary>Concedes through the game's menu once the game is on and no dialog is up.</summary>
    static void Concede()
    {
        RunUntil(() => SceneManager.GetActiveScene().name == "Game" && !SceneTransition.InProgress && DialogManager.Instance.CurrentView == null);
        Assert.True(Engine.Key("escape"));
        Shows("ConcedeButton");
        Click("ConcedeButton");
    }

    /// <summary>
    /// The game's request for a match waits on the server first; the rival's request pairs with it, so the game holds seat 1,
    /// sets the game up and signals the rival; returns once the game is on.
    /// </summary>
    JToken JoinedByRival(Rival rival, string mode)
    {
        Play(mode);
        var games = Registry.Find<IGameClient<Game, GameState, NBAPlayerAction>>();
        RunUntil(() => Call<GetGamesResponse<Game, GameState, NBAPlayerAction>>((ok, fail) => games.GetGames(null, ok, fail)).Games.Length > 0);
        rival.Relay("subscribe", rival.Id);
        var match = rival.Send("POST", "matches", new { game_type = "RANKED", data = rival.Seat() })["match"];
        rival.Relay("subscribe", (string)match["game_id"]);
        rival.Publish((string)match["account_1_id"], new MatchJoinedMessageData((string)match["id"]));
        RunUntil(() => rival.Received<GameReadyMessageData>().Any(x => x.MatchId == (string)match["id"]));
        // The game's first heartbeat on the game's channel: it listens there now.
        RunUntil(() => rival.Received<PlayerHeartbeatMessageData>().Any());
        return match;
    }

    /// <summary>The rival in seat 1 sets the game up: both players from the match, the state on the server, then the ready signal; returns its player's id in the game.</summary>
    static string SetsUpTheGame(Rival rival, JToken match)
    {
        var players = new[] { "account_1_data", "account_2_data" }.Select(seat =>
        {
            var player = new RGamePlayer();
            player.Load(new MatchAccountData((string)match[seat]).Player);
            return player;
        }).ToArray();
        var state = new GameState();
        state.Load((string)match["id"], players[0], players[1]);
        state.Phase = GamePhase.PreGame;
        rival.Send("PATCH", "games/" + match["game_id"], new[] { new { op = "replace", path = "/data", value = Registry.Find<ISerializer>("JsonDotNet").SerializeToText(state) } });
        rival.Publish(Account.Instance.Id, new GameReadyMessageData((string)match["id"]));
        return players[0].Id;
    }

    [Fact]
    public void AloneInRankedTheServerSeatsAnAIAndTheConcededGameEndsInALossWithItsRewardAndRanking()
    {
        Server.MatchWait = TimeSpan.FromSeconds(0.2);
        StartPastTheTutorial(StarterDecks);
        Play("RankedPVPButton");
        Concede();
        Shows("YOU  LOSE");
        Shows("RewardLabel \"10\"");
        Assert.Equal(1, Account.Instance.Ranking.Losses);
        Click("ClickCatcher");
        RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu" && !SceneTransition.InProgress);
    }

    [Fact]
    public void ARankedResultThatMovesThePlayerUpARankShowsTheNewRank()
    {
        StartPastTheTutorial();
        // What a ranked game hands its results view after the fourth win at rank 20 (three stars).
        DialogManager.Instance.Display<GameResultsPopupData, bool>(DialogManagerViews.GAME_RESULTS_VIEW, new GameResultsPopupData
        {
            ClientWon = true, Rank = 19, PreviousRank = 20, StarCount = 1, PreviousStarCount = 3,
            User1Summary = new GameResultsPopupData.UserSummaryData(), User2Summary = new GameResultsPopupData.UserSummaryData()
        });
        Shows("RANK 19");
    }

    [Fact]
    public void ARankedOpponentWhoFallsSilentConcedesAfterTheTimeoutAndTheWinIsRanked()
    {
        StartPastTheTutorial(StarterDecks);
        var rival = new Rival(Server.Port);
        var match = JoinedByRival(rival, "RankedPVPButton");
        Assert.Equal(Account.Instance.Id, (string)match["account_1_id"]);
        Assert.NotNull((string)rival.Send("GET", "games/" + match["game_id"])["game"]["data"]);
        Engine.Run(12);
        Assert.DoesNotContain("Your opponent left.", Engine.Screen());
        Shows("Your opponent left.");
        Click("OKButton");
        Shows("OPPONENT CONCEDES");
        Wait(2);
        // Rank 20 has three stars; the win's star animates in.
        Assert.Equal(new[] { false, true, true }, UnityEngine.Object.FindObjectOfType<GameResultsView>().StarIcons.Select(x => x.IsEmpty()));
        Assert.Equal(1, Account.Instance.Ranking.Wins);
        Assert.Equal(0, (int)rival.Send("GET", "me")["account"]["ranking"]["wins"]);
    }

    [Fact]
    public void ARankedPlayerWhoJoinsSecondsAfterTheRivalGetsTheSetupItSentBeforeAndTheGameEndsForBoth()
    {
        StartPastTheTutorial(StarterDecks);
        var rival = new Rival(Server.Port);
        rival.Relay("subscribe", rival.Id);
        var seat = rival.Seat();
        var waiting = Task.Run(() => rival.Send("POST", "matches", new { game_type = "RANKED", data = seat })["match"]);
        RunUntil(() => rival.Send("GET", "games")["games"].Any());
        Wait(3);
        Play("RankedPVPButton");
        RunUntil(() => rival.Received<MatchJoinedMessageData>().Any());
        // The rival is in its game at once: its setup goes out on the game's channel before the player has joined that channel.
        var gameId = (string)waiting.Result["game_id"];
        var theirs = SetsUpTheGame(rival, waiting.Result);
        rival.Act(gameId, new EndTurn { RGamePlayerId = theirs, Phase = GamePhase.Setup });
        Until<RemoteGameController>();
        // Less than the silence after which the game fetches the actions from the server.
        Wait(6);
        Assert.NotEqual(GamePhase.Setup, StateHandler.Instance.State.Phase);
        rival.Act(gameId, new PlayerConceded { RGamePlayerId = theirs, Phase = StateHandler.Instance.State.Phase, UserActionIndex = 1 });
        Shows("OPPONENT CONCEDES");
        Assert.Equal(1, Account.Instance.Ranking.Wins);
        Assert.Equal(1, (int)rival.Send("GET", "me")["account"]["ranking"]["losses"]);
    }

    [Fact]
    public void TheOpponentsActionsArePlayedOnceEachInTheServersOrderWhetherPushedOrFetchedAfterSilence()
    {
        StartPastTheTutorial(StarterDecks);
        var rival = new Rival(Server.Port);
        var gameId = (string)JoinedByRival(rival, "RankedPVPButton")["game_id"];
        var played = new List<NBAPlayerAction>();
        GameProcessor.Instance.ActionExecuted += played.Add;
        var theirs = StateHandler.Instance.State.Players.Single(x => x.PlayerId == rival.Id).Id;
        var turns = Enumerable.Range(0, 3).Select(i => new EndTurn { RGamePlayerId = theirs, UserActionIndex = i }).ToArray();
        rival.Act(gameId, turns[0]);
        rival.Act(gameId, turns[1], false);
        rival.Act(gameId, turns[2], false);
        RunUntil(() => played.Any(x => x.Id == turns[0].Id));
        Engine.Run(11);
        Assert.DoesNotContain(played, x => x.Id == turns[1].Id);
        RunUntil(() => played.Any(x => x.Id == turns[2].Id));
        Assert.Equal(turns.Select(x => x.Id), played.Where(x => x.RGamePlayerId == theirs).Select(x => x.Id));
        Assert.Equal(played.Count, played.Select(x => x.Id).Distinct().Count());
    }

    [Fact]
    public void InCasualTheGameJoinsAWaitingPlayerAndItsConcessionReachesTheWinnerWhoEndsTheMatch()
    {
        StartPastTheTutorial(StarterDecks);
        var rival = new Rival(Server.Port);
        var seat = rival.Seat();
        var waiting = Task.Run(() => rival.Send("POST", "matches", new { game_type = "SCRIMMAGE", data = seat })["match"]);
        RunUntil(() => rival.Send("GET", "games")["games"].Any());
        Play("CasualPVPButton");
        RunUntil(() => waiting.IsCompleted);
        var match = waiting.Result;
        var gameId = (string)match["game_id"];
        SetsUpTheGame(rival, match);
        Until<CasualGame>();
        Concede();
        RunUntil(() => rival.Send("GET", $"games/{gameId}/actions")["actions"].Any(x => ((string)x).Contains(nameof(PlayerConceded))));
        Wait(3);
        Assert.DoesNotContain("LOSE", Engine.Screen());
        rival.Send("PATCH", "matches/" + match["id"], new object[] { new { op = "REPLACE", path = "/winner_id", value = rival.Id }, new { op = "AWARD", path = "", value = "9299fef4-e739-41cb-b6e5-76b79a1fc3de" } });
        Shows("YOU  LOSE");
    }

    [Fact]
    public void AChallengeReceivedOverTheRelayIsAcceptedIntoACasualGameWithTheChallenger()
    {
        StartPastTheTutorial(StarterDecks);
        var rival = new Rival(Server.Port);
        rival.Relay("subscribe", rival.Id);
        rival.Publish(Account.Instance.Id, new ChallengeMessageData("challenge-1", GameType.SCRIMMAGE));
        RunUntil(() => rival.Received<ChallengeAcceptMessageData>().Any());
        var accepted = rival.Received<ChallengeAcceptMessageData>().Single();
        Assert.Equal("challenge-1", accepted.ChallengeId);
        rival.Send("PATCH", "matches/" + accepted.MatchId, new[] { new { op = "replace", path = "/account_2_data", value = rival.Seat() } });
        rival.Publish(Account.Instance.Id, new MatchJoinedMessageData(accepted.MatchId));
        RunUntil(() => rival.Received<GameReadyMessageData>().Any(x => x.MatchId == accepted.MatchId));
        RunUntil(() => UnityEngine.Object.FindObjectOfType<RemoteGameController>() != null && !SceneTransition.InProgress);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<CasualGame>());
        Assert.Contains(StateHandler.Instance.State.Players, x => x.PlayerId == rival.Id);
    }

    /// <summary>Sets the Facebook user that the sign-in's stand-in signs in on this device, with the rivals as its friends.</summary>
    static void FacebookUser(string id, params Rival[] friends) =>
        System.IO.File.WriteAllText(System.IO.Path.Combine(Engine.PersistentDataPath, "facebook.json"),
            JsonConvert.SerializeObject(new { id, name = "Ann Lee", friends = friends.Select(f => new { id = f.Uid, name = "Rival" }) }));

    /// <summary>Links Facebook from the social view, as the player does.</summary>
    static void LinkFacebook()
    {
        Shows("FriendsButton [button]");
        Click("FriendsButton");
        Shows("FacebookConnectButton [button]");
        Click("FacebookConnectButton");
    }

    /// <summary>The friend comes online and the player opens the social view's list of friends.</summary>
    static void OpenTheFriendsListWith(Rival friend)
    {
        friend.Relay("subscribe", friend.Id);
        Shows("OnlineFriendCount \"01\"");
        Click("FriendsButton");
        Shows("FRIENDS - <#FF0000>1/1 ONLINE");
        Click("FriendSection/ClickButton");
        Engine.Run(1);
    }

    [Fact]
    public void LinkingFacebookListsTheFriendsWhoPlayHereAndTheirPresenceMovesTheMenusOnlineCount()
    {
        StartPastTheTutorial(StarterDecks);
        var rival = new Rival(Server.Port, "FACEBOOK");
        FacebookUser("1001", rival, new Rival(Server.Port));
        LinkFacebook();
        RunUntil(() => Registry.Find<IAccountService>().FriendAccounts.TryGetValue(ProviderType.FACEBOOK, out var f) && f.Length > 0);
        Assert.Equal(rival.Id, Registry.Find<IAccountService>().FriendAccounts[ProviderType.FACEBOOK].Single().Id);
        Assert.True(Call<AccountResponse<Account>>((ok, fail) => Registry.Find<IAccountClient<Account, Peer>>().GetAccount(ok, fail)).Account.HasProvider(ProviderType.FACEBOOK));
        Wait(11);
        Assert.Contains("OnlineFriendCount \"00\"", Engine.Screen());
        OpenTheFriendsListWith(rival);
        Assert.Contains("Name \"Guest\"\nStatusText \"ONLINE\"", Engine.Screen());
        Assert.DoesNotContain("FacebookConnectButton", Engine.Screen());
        rival.Relay("leave", rival.Id);
        Shows("FRIENDS - <#FF0000>0/1 ONLINE");
    }

    [Fact]
    public void APlayerChallengesAnOnlineFacebookFriendFromTheSocialViewAndWinsOnTheFriendsConcession()
    {
        StartPastTheTutorial(StarterDecks);
        var rival = new Rival(Server.Port, "FACEBOOK");
        FacebookUser("1001", rival);
        LinkFacebook();
        OpenTheFriendsListWith(rival);
        Click("InboxFriendRow(Clone)/ClickButton");
        Shows("Challenge [button]");
        Click("Challenge");
        RunUntil(() => rival.Received<ChallengeMessageData>().Any());
        Wait(1);
        // The friend accepts as the game's MainMenu.OnChallengeCo does: a match against the challenger, then the acceptance.
        var match = rival.Send("POST", "matches", new { game_type = "SCRIMMAGE", data = rival.Seat(), opponent_id = Account.Instance.Id })["match"];
        rival.Publish(Account.Instance.Id, new ChallengeAcceptMessageData(rival.Received<ChallengeMessageData>().Single().ChallengeId, (string)match["id"]));
        RunUntil(() => rival.Received<MatchJoinedMessageData>().Any());
        var theirs = SetsUpTheGame(rival, rival.Send("GET", "matches/" + match["id"])["match"]);
        Until<RemoteGameController>();
        rival.Act((string)match["game_id"], new PlayerConceded { RGamePlayerId = theirs });
        Shows("OPPONENT CONCEDES");
        RunUntil(() => (string)rival.Send("GET", "games/" + match["game_id"])["game"]["status"] == "COMPLETED");
    }

    [Fact]
    public void LinkingAFacebookUserOfAnotherAccountAsksToSwitchStaysOnCancelAndRestartsIntoThatAccountOnConfirm()
    {
        StartPastTheTutorial(StarterDecks);
        var guest = Account.Instance.Id;
        var owner = new Rival(Server.Port, "FACEBOOK");
        FacebookUser(owner.Uid);
        LinkFacebook();
        Shows("CancelButton [button]");
        Click("CancelButton");
        Shows("AUTHENTICATION ERROR");
        Click("OKButton");
        Assert.Equal(guest, Account.Instance.Id);
        Assert.False(Account.Instance.HasProvider(ProviderType.FACEBOOK));
        LinkFacebook();
        Shows("ConfirmButton [button]");
        Click("ConfirmButton");
        Shows("Restarting with your other account.");
        Click("RestartButton");
        RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu" && !SceneTransition.InProgress);
        Assert.Equal(owner.Id, Account.Instance.Id);
    }
}
