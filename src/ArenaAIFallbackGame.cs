/*
 * Runs an Arena match against a locally generated AI opponent instead of a server-driven one.
 * Launch creates the wrapper object and initializes it before loading the game scene.
 * Initialization records the active arena session and builds the opponent by simulating a draft:
 * it picks a random card from each generated round until the decks are complete or 30 rounds pass,
 * then assigns a random team. At game end, the results dialog shows no stars, rank or reward, and
 * the phase-end coroutine reports a win or loss to the arena service. Exiting returns to the Arena
 * scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using TC.CCGEngine.Models;
using TC.CCGEngine.Runtime;
using TC.Data;
using OBDALIA.Renrevel.Multiplayer;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;
using UnityEngine;

using GamePlayer = OBDALIA.NBAEngine.Models.GamePlayer;

/// <summary>
/// Represents an Arena game session when you play against an AI
/// opponent that doesn't communicate with the server.
/// </summary>
public class ArenaAIFallbackGame : BaseAIFallbackGame {
    /// <summary>
    /// Session of the local player, taken from the arena service; the AI draft builds its own
    /// separate session instead.
    /// </summary>
    protected ArenaSession _arenaSession;

    public ArenaAIFallbackGame ()
    { }

    /// <summary>
    /// The wrapper must exist and be initialized before the scene loads, so these three steps stay
    /// in this order.
    /// </summary>
    public static void Launch (Match match, GameState initialState, GameEngineDirectives engineDirectives = null) {
        ArenaAIFallbackGame game = BaseGameWrapper.InstantiateWrapperObject<ArenaAIFallbackGame>();
        game.Initialize (match, initialState, engineDirectives);
        BaseGameWrapper.LaunchGameScene();
    }

    protected void Initialize (Match match, GameState initialState, GameEngineDirectives engineDirectives) {
        // Generate Opponent fake decks
        _arenaSession = Registry.Find<IArenaService>().ActiveArenaSession;
        GamePlayer remotePlayer = GenerateArenaAIDeck (3);
        // Passes the generated opponent to the overload that takes a GamePlayer.
        Initialize (match, remotePlayer, engineDirectives);
    }

    /// <summary>
    /// It generates random picks to represent a top level arena draft player.
    /// </summary>
    /// <param name="difficulty"></param>
    protected GamePlayer GenerateArenaAIDeck (int difficulty) {
        // Generate the draft
        Guid sessionId = Guid.NewGuid();
        string sessionIdStr = sessionId.ToString();
        DateTime sessionTime = DateTime.UtcNow;
        PlayerCardDeck pDeck = new PlayerCardDeck();
        ActionCardDeck aDeck = new ActionCardDeck();
        // A throwaway session built from the new empty decks lets Draft.GenerateRound and
        // CompleteDecks drive the AI draft without touching _arenaSession.
        ArenaSession arenaSession = new ArenaSession (sessionIdStr, sessionTime, pDeck, aDeck);
        // The 30-round cap ends the loop even if CompleteDecks never turns true, in which case the
        // AI decks may be short.
        int MAX_ARENA_DRAFT_LOOP_COUNT = 30;
        int arenaDraftLoopCount = 0;
        while ((arenaDraftLoopCount < MAX_ARENA_DRAFT_LOOP_COUNT) && !arenaSession.CompleteDecks) {
            ++arenaDraftLoopCount;
            ArenaSession.Draft.Round round = ArenaSession.Draft.GenerateRound (arenaSession);
            // The integer overload of Random.Range excludes its maximum, so the pick is index 0, 1
            // or 2 of the round's cards.
            Card choice = round.Cards[UnityEngine.Random.Range (0, 3)];
            if (choice is PlayerCard) {
                PlayerCard card = (choice as PlayerCard);
                PlayerCardInstance newInstance = new PlayerCardInstance();
                newInstance.Id = Guid.NewGuid().ToString();
                newInstance.CardIds = new string[]{ card.Id };
                // Each pick becomes a fresh instance with its own Guid that holds the single card
                // id, appended to a copy of the current items and loaded back into the deck.
                var currentPlayerDeck = new List<PlayerCardInstance> (pDeck.Items);
                currentPlayerDeck.Add (newInstance);
                arenaSession.PlayerDeck.Load (currentPlayerDeck);
            } else if (choice is ActionCard) {
                ActionCard card = (choice as ActionCard);
                ActionCardInstance newInstance = new ActionCardInstance();
                newInstance.Id = Guid.NewGuid().ToString();
                newInstance.CardIds = new string[]{ card.Id };
                var currentActionDeck = new List<ActionCardInstance> (aDeck.Items);
                currentActionDeck.Add (newInstance);
                arenaSession.ActionDeck.Load (currentActionDeck);
            } else {
                // An unknown card type is only logged, and that round still counts toward the cap.
                Debug.LogError ("Something went wrong in creating the dummy deck" + choice.Id);
            }
        }
        //Random team
        var teams = DataCache.Find<Team>().ToArray();
        // Next(n) returns 0 to n-1, so with 30 cached teams the index falls in 0–29.
        var teamNdx = new System.Random().Next (teams.Length);
        var team = teams[teamNdx];
        // The results dialog later reads this abbreviation back as the team id.
        pDeck.TeamId = team.Abbreviation;
        var remotePlayer = GamePlayer.New();
        remotePlayer.Name = "NBA Fan";
        remotePlayer.IsAI = true;
        remotePlayer.AddActionDeck (aDeck);
        remotePlayer.AddPlayerDeck (pDeck);
        return remotePlayer;
    }

    /// <summary>
    /// Marks the game casual with zero stars, rank and reward, and fills both summaries from each
    /// player's name, deck team id and score.
    /// </summary>
    protected override ViewTracker<GameResultsPopupData, bool> ShowGameResultsDialog () {
        GameResultsPopupData data = new GameResultsPopupData {
            ClientWon = _clientWon,
            LoserConceded = _loserConceded,
            StarCount = 0,
            Rank = 0,
            RewardAmount = 0,
            IsCasualGame = true,
            User1Summary = new GameResultsPopupData.UserSummaryData {
                Username = LocalPlayer.Name,
                TeamId = LocalPlayer.PlayerDeck.Deck.TeamId,
                TeamScore = LocalPlayer.Score
            },
            User2Summary = new GameResultsPopupData.UserSummaryData {
                Username = RemotePlayer.Name,
                TeamId = RemotePlayer.PlayerDeck.Deck.TeamId,
                TeamScore = RemotePlayer.Score
            },
        };

        return DialogManager.Instance.Display<GameResultsPopupData, bool> (DialogManagerViews.AI_GAME_RESULTS_VIEW, data);
    }

    protected override IEnumerator InternalOnPhaseEnd () {
        // Any outcome other than a client win is reported as a loss.
        string statToUpdate = (_clientWon == false) ? "match:arena:loss" : "match:arena:win";
        IArenaService service = Registry.Find<IArenaService>();

        Dictionary<string, int> ipdate = new Dictionary<string, int> { { statToUpdate, 1 } };
        IAsyncOp<bool> updateOp = service.UpdateProgress (ipdate);
        // The coroutine yields until the progress update finishes, so phase end waits for the
        // service.
        yield return CoreExtensions.MonoBehaviourExtensions.WaitFor (this, updateOp);
    }

    protected override void ExitGame () {
        SceneTransition.LoadScene ("Arena", string.Empty, true, true);
    }

    /// <summary>
    /// The enum name lower-cased plus a suffix, for example "arena_ai".
    /// </summary>
    protected override string GameTypeString { get { return (GameType.ARENA).ToString().ToLower() + "_ai"; } }
}
