/*
 * Represents one match from the signed-in account's side and forwards each request to a service,
 * keyed by the match's GameId or Id. Instance methods use the injected game, account and pubsub
 * services. Static factories look up the match service in the registry on each call and pass it a
 * MatchAccountData built from CreateGamePlayer. The ready handshake uses account ids as channels,
 * while Subscribe, Unsubscribe and Publish use the GameId.
 */
using System;
using OBDALIA.Renrevel.Multiplayer;
using OBDALIA.NBAEngine.Events;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;
using OBDALIA.ObjectRegistry;
using OBDALIA.Pubsub;
using OBDALIA.Utils;

public class Match : BaseMatch<MatchAccountData>, IObjectRegistryClient
{
    /// <summary>
    /// Default goal id that Resolve passes to the match service when the caller gives none.
    /// </summary>
    protected const string DEFAULT_GOAL_ID = "9299fef4-e739-41cb-b6e5-76b79a1fc3de";

    public Match()
        : base()
    {
        // The instance methods read the service fields marked ObjectRegistryDependency, so the
        // injection call runs here in the constructor.
        this.InjectObjectRegistryDependencies();
    }

    protected bool AiMatch { get; set; }
 
    public bool IsAIOpponent
    {
        get
        {
            return this.AiMatch;
        }
    }

    [ObjectRegistryDependency]
    protected IGameService _gameService;

    [ObjectRegistryDependency]
    protected IAccountService _accountService;

    [ObjectRegistryDependency]
    protected IPubsubService _pubsubService;

    public IAsyncOp<Game> GetGame()
    {
        return this._gameService.GetGame(this.GameId);
    }

    public string GetOpponentId()
    {
        // Returns whichever account id is not the signed-in one, and returns Account1Id if the
        // signed-in id matches neither. Example: with Account1Id "a", Account2Id "b" and signed-in
        // "b", the result is "a".
        return this._accountService.Account.Id == this.Account1Id ? this.Account2Id : this.Account1Id;
    }

    public OBDALIA.Renrevel.IAsyncAPICall<OBDALIA.Renrevel.Account.AccountResponse<Peer>> GetOpponent()
    {
        return _accountService.GetAccount(this.GetOpponentId());
    }

    public IAsyncOp<GameState> GetGameData()
    {
        return this._gameService.GetGameData(this.GameId);
    }

    public IAsyncOp<NBAPlayerAction[]> GetGameActions(int index)
    {
        return this._gameService.GetGameActions(this.GameId, index);
    }

    public IAsyncOp<Game> UpdateGameStatus(GameStatus status)
    {
        return _gameService.UpdateGameStatus(this.GameId, status);
    }
     
    public IAsyncOp<Game> UpdateGameData(GameState data)
    {
        return _gameService.UpdateGameData(this.GameId, data);
    }

    public IAsyncOp<Game> AddGameAction(NBAPlayerAction action)
    {
        return this._gameService.AddGameAction(this.GameId, action);
    }

    public IAsyncOp<Game> AddGameActions(NBAPlayerAction[] actions)
    {
        return this._gameService.AddGameActions(this.GameId, actions);
    }

    public IAsyncOp<Match> Resolve(string winnerId, string goalId = Match.DEFAULT_GOAL_ID)
    {
        return Registry.Find<IMatchService>().ResolveMatch(this, winnerId, goalId);
    }

    public IAsyncOp<bool> SendGameReadyMessage()
    {
        // Publishes on the opponent's account id as the channel, and the opponent's
        // WaitForGameReadyMessage listens on its own account id, so the two calls pair up.
        return this._pubsubService.Publish(GetOpponentId(), new GameReadyMessageData(this.Id));
    }

    public IAsyncOp<OBDALIA.Pubsub.Message> WaitForGameReadyMessage()
    {
        // The first filter keeps messages on the signed-in account's channel that the opponent
        // sent. The second keeps only ready data whose MatchId equals this match's Id, so a ready
        // signal from another match with the same opponent is ignored.
        return this._pubsubService.WaitForMessage<GameReadyMessageData>(x =>
            x.Channel == this._accountService.Account.Id && x.SenderId == this.GetOpponentId(),
            x => x.MatchId == this.Id, 10);
    }

    public static IAsyncOp<Match> New(GameType gameType, string actionDeckId, string playerDeckId)
    {
        return Registry.Find<IMatchService>().FindNewMatch(gameType, new MatchAccountData(CreateGamePlayer(actionDeckId, playerDeckId)));
    }

    public static IAsyncOp<Match> Find(string id)
    {
        return Registry.Find<IMatchService>().GetMatch(id);
    }

    public static IAsyncOp<Match> SendChallenge(GameType gameType, string accountId, string actionDeckId, string playerDeckId)
    {
        return Registry.Find<IMatchService>().SendChallenge(gameType, accountId, new MatchAccountData(CreateGamePlayer(actionDeckId, playerDeckId)));
    }

    public static IAsyncOp<Match> AcceptChallenge(Challenge challenge, string actionDeckId, string playerDeckId)
    {
        return Registry.Find<IMatchService>().AcceptChallenge(challenge, new MatchAccountData(CreateGamePlayer(actionDeckId, playerDeckId)));
    }

    public static IAsyncOp CancelWaitingMatches()
    {
        return Registry.Find<IMatchService>().CancelWaitingMatches();
    }

    public IAsyncOp<bool> Subscribe()
    {
        // Game traffic uses a channel named by GameId, separate from the per-account channels of
        // the ready handshake.
        return this._pubsubService.Subscribe(this.GameId);
    }

    public IAsyncOp<bool> Unsubscribe()
    {
        return this._pubsubService.Unsubscribe(this.GameId);
    }
    
    public IAsyncOp<bool> Publish(object data)
    {
        return this._pubsubService.Publish(this.GameId, data);
    }

    public static GamePlayer CreateGamePlayer(string actionDeckId = null, string playerDeckId = null)
    {

        // Get debug GamePlayer
        if(TC.AppConfig.AdminSettings.IsSet("use_local_gameplayer"))
        {
            // When the admin setting is present, the shared test player is returned and both deck
            // ids are ignored.
            return TestGamePlayerUtils.Player;
        }

        var account = Account.Instance;

        if (account == null)
        {
            // With no signed-in account, no player is built and callers receive null.
            return null;
        }

        var player = new GamePlayer(account.Id, account.Profile.Name);
        var deckService = Registry.Find<IDeckService>();
        ActionCardDeck actionDeck = null;
        if (!string.IsNullOrEmpty(actionDeckId))
        {
            actionDeck = deckService.GetActionCardDeck(actionDeckId);
        }
        if (actionDeck == null)
        {
            // A null or empty id, or a lookup that returns null, falls back to the first deck in
            // the list, and the player deck below follows the same rule.
            actionDeck = deckService.GetActionCardDecks()[0];
        }
        PlayerCardDeck playerDeck = null;
        if (!string.IsNullOrEmpty(playerDeckId))
        {
            playerDeck = deckService.GetPlayerCardDeck(playerDeckId);
        }
        if (playerDeck == null)
        {
            playerDeck = deckService.GetPlayerCardDecks()[0];
        }
        
        // The player carries exactly one deck of each kind.
        player.ActionDecks = new ActionCardDeck[] { actionDeck };
        player.PlayerDecks = new PlayerCardDeck[] { playerDeck };

        return player;
    }
}
