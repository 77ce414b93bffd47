/*
 * Finds an opponent while playing a spinning basketball animation. OnDisplay starts FindMatch on
 * first appearance, which clears waiting matches, then sends or accepts a challenge or tries
 * random matchmaking up to three times. Each attempt runs ProcessMatchOp and WaitForGame, which
 * poll until the server game is PLAYING. Player 1 then builds and uploads the initial game state,
 * while player 2 fetches it, and either way it lands in _match and _initialGameState.
 * TransitionToGame waits for the ball animation, plays the roll-off and white-out, then launches
 * the game for Data.GameType. The _canceled flag, set by the cancel button, ends the polling loops
 * early.
 */
using System;
using System.Collections;
using OBDALIA.Renrevel.Multiplayer;
using OBDALIA.NBAEngine.Runtime;
using OBDALIA.Pubsub;
using OBDALIA.Utils;
using UnityEngine;
using UnityEngine.UI;
using BallBouncer;
using DG.Tweening;
using TMPro;
using OBDALIA.NBAEngine.Models;
using Logger = OBDALIA.Utils.Logger;
using CoreExtensions;

public class FindingOpponentView : BaseView<FindOppPopupData, bool>
{
    /// <summary>
    /// Seconds of unscaled time allowed for each polling phase in WaitForGame, so pausing or
    /// slowing time does not stretch it.
    /// </summary>
    protected const int TIMEOUT = 10;

    public GameObject CancelGroup;
    public Button CancelButton;

    public LoadingBar LoadingBar;
    public TextMeshProUGUI StatusText;
    
    public TextMeshProUGUI HintText;

    public Image WoodFade;
    
    public Image Shadow;
    public Rigidbody BasketBall;
    public Image WhiteOut;

    /// <summary>
    /// Degrees per second that Update turns the ball by; negative values spin it the other way.
    /// </summary>
    private float _rotationSpeed;
    /// <summary>
    /// Set once the intro spin-up finishes; TransitionToGame waits on it so the game never starts
    /// before the ball is spinning.
    /// </summary>
    private bool _ballSpunUp;
    /// <summary>
    /// Chooses the rotation axis in Update: the vertical axis while finger-spinning, the forward
    /// axis while rolling off.
    /// </summary>
    private bool _fingerSpin;

    /// <summary>
    /// Checked by every polling loop, so cancelling stops the search at the next frame or poll
    /// rather than aborting a request in flight.
    /// </summary>
    private bool _canceled;

    /// <summary>
    /// Filled by WaitForGame and read by TransitionToGame, which needs both to launch a network
    /// match.
    /// </summary>
    [NonSerialized]
    private Match _match;
    [NonSerialized]
    private GameState _initialGameState;

    public override void Configure(FindOppPopupData data)
    {
        base.Configure(data);

        // Stretches the view to fill its parent and undoes any scale left from instantiation.
        RectTransform rect = (transform as RectTransform);
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
        rect.localScale = Vector3.one;

        HintText.text = Hints.GetHint();

        // Cancel stays hidden until stale matches have been cleared at the start of FindMatch.
        CancelGroup.SetActive(false);
        CancelButton.onClick.AddListener(OnCancel);

        LoadingBar.gameObject.SetActive(true);

        WhiteOut.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the status to the player and mirrors it to the matchmaking log.
    /// </summary>
    protected void SetStatus( string status )
    {
        StatusText.text = status;

        LogMsg( status );
    }

    protected void LogMsg( string msg )
    {
        Logger.Log("<color=yellow>Matchmaking: " + msg + "</color>");
    }

    private IEnumerator FindMatch()
    {
        // Sends Console output to the debug log so console writes show up during matchmaking.
        Console.SetOut(new DebugLogWriter());
        LogMsg(string.Format("Finding match for account {0}", Account.Instance.Id));

        SetStatus("Clearing pending matches");
        // Clears stale match requests before making a new one, so an older request cannot pair the
        // player first.
        yield return this.WaitFor(Match.CancelWaitingMatches());

        ShowCancel();

        // if this is a challenge match
        if (Data != null && (Data.PendingChallenge != null || !string.IsNullOrEmpty(Data.OpponentId)))
        {
            // Taken when a challenge is pending or an opponent id is set; a null Data falls
            // through to random matchmaking.
            yield return this.StartAndWaitFor(FindChallengeMatch());
        }
        else
        {
            yield return this.StartAndWaitFor(FindRandomMatch());
        }
    }

    private IEnumerator FindChallengeMatch()
    {
        LogMsg("Finding challenge match");

        IAsyncOp<Match> matchOp = null;
        if (Data.PendingChallenge != null)
        {
            SetStatus("Accepting challenge");
            LogMsg(string.Format("Challenge {0} from {1}",
                Data.PendingChallenge.ChallengeId,
                Data.PendingChallenge.AccountId));
            // Accepting sends this player's deck ids along, just as sending a challenge does
            // below.
            matchOp = Match.AcceptChallenge(Data.PendingChallenge, _data.ActionDeckId, _data.PlayerDeckId);
        }
        else
        {
            SetStatus("Sending challenge");
            LogMsg(string.Format("Opponent id {0}", Data.OpponentId));
            matchOp = Match.SendChallenge(GameType.SCRIMMAGE, Data.OpponentId, _data.ActionDeckId, _data.PlayerDeckId);
        }

        // The routine's Value is the Game that ProcessMatchOp yields, or null when the op failed,
        // timed out or was cancelled.
        IAsyncRoutine<Game> matchRoutine = new AsyncRoutine<Game>(ProcessMatchOp(matchOp));
        yield return this.StartAndWaitFor(matchRoutine);

        HideCancel();

        // if match got created
        if (matchRoutine.Value != null)
        {
            // transition into the game
            yield return this.StartAndWaitFor(TransitionToGame());
        }
        else
        {
            // couldn't create match
            SetStatus("Unable to connect to opponent");

            // cancel matches
            yield return this.WaitFor(Match.CancelWaitingMatches());

            // Failure closes the view without a popup, unlike random matchmaking, which reports
            // failure in a popup.
            Close();
        }
    }

    private IEnumerator FindRandomMatch()
    {
        // At most three attempts; a cancel between attempts stops the loop. If all three yield no
        // game, the popup below is shown.
        for (int i = 0; i < 3 && !_canceled; ++i)
        {
            SetStatus("Searching for match");
            LogMsg(string.Format("Attempt {0}", (i + 1).ToString()));

            // ask for a match
            IAsyncOp<Match> matchOp = Match.New(Data.GameType, _data.ActionDeckId, _data.PlayerDeckId);
            // Each attempt issues a new match request and waits for it to reach a playing game.
            IAsyncRoutine<Game> matchRoutine = new AsyncRoutine<Game>(ProcessMatchOp(matchOp));
            yield return this.StartAndWaitFor(matchRoutine);

            // if match got created
            if (matchRoutine.Value != null)
            {
                LogMsg(string.Format("Random match {0} found", matchRoutine.Value.Id));

                HideCancel();

                // transition into the game
                yield return this.StartAndWaitFor(TransitionToGame());

                // Skips the failure handling below; TransitionToGame closes the view itself.
                yield break;
            }
        }

        HideCancel();

        // After a cancel the waiting request is withdrawn on the server so no match is made later.
        if (_canceled)
        {
            SetStatus("Search canceled");

            // cancel new match request
            yield return this.WaitFor(Match.CancelWaitingMatches());
        }
        else
        {
            // show error
            GenericPopupData popupData = new GenericPopupData();
            popupData.TitleText = "Match Unavailable";
            popupData.MessageText = "Unable to find an opponent. Please try again later.";
            popupData.YesNo = false;
            ViewTracker<GenericPopupData, bool> popupTracker =
                PopupManager.Instance.Display<GenericPopupData, bool>(PopupManagerViews.GENERIC_POPUP, popupData);
            // Waits until the player dismisses the popup before closing this view.
            yield return popupTracker.DialogCoroutine;
        }

        Close();
    }

    /// <summary>
    /// Yields a Game only when a match is found and WaitForGame produces a game; otherwise it ends
    /// without yielding one.
    /// </summary>
    private IEnumerator ProcessMatchOp(IAsyncOp<Match> matchOp)
    {
        LogMsg("Waiting for match op");

        // wait for a match to be found
        while (!matchOp.Done)
        {
            // Checked each frame, so a cancel ends the wait even though the match request itself
            // keeps running.
            if (_canceled)
            {
                yield break;
            }
            yield return null;
        }

        // if a match was found
        if (matchOp.Value != null)
        {
            LogMsg("Match found");

            // wait for game to enter PLAYING state
            Match match = matchOp.Value;
            SetStatus("Checking game status");
            IAsyncRoutine<Game> gameRoutine = new AsyncRoutine<Game>(WaitForGame(match));
            yield return this.StartAndWaitFor(gameRoutine);
            Game game = gameRoutine.Value;

            // if a game status was received
            if (game != null)
            {
                SetStatus("Game state initialized");
                // Yielding the game makes it the value read by the calling routine.
                yield return game;
            }
        }
    }

    /// <summary>
    /// Polls the game about once a second until it is PLAYING or the deadline passes, then sets up
    /// the initial state by role: AI match, host or client.
    /// </summary>
    private IEnumerator WaitForGame(Match match)
    {
        // wait for game to enter playing state
        Game game = null;
        // For example, starting at 5.0 s the polling stops at 15.0 s, allowing roughly ten polls
        // depending on request time.
        float endTime = Time.unscaledTime + TIMEOUT;
        while (Time.unscaledTime < endTime && !_canceled)
        {
            IAsyncOp<Game> getGameOp = match.GetGame();
            yield return this.WaitFor(getGameOp);

            // A missing game is a hard failure, so the routine ends at once instead of polling
            // again.
            if (getGameOp.Value == null)
            {
                Logger.LogError(string.Format("Unable to find game on server for match {0}", match.Id));
                yield break;
            }
            game = getGameOp.Value;

            // if game data has been received
            if (game.Status == GameStatus.PLAYING)
            {
                // Leaves the loop early with game set; the check below passes for the PLAYING
                // case.
                break;
            }

            // Waits a second between polls so the server is not queried every frame.
            yield return new WaitForSeconds(1f);
        }

        // If cancel came before the first poll, game is still null here and is treated as not
        // playing.
        if (game == null || game.Status != GameStatus.PLAYING)
        {
            Logger.LogWarning(string.Format("Timed out waiting for game status update for match {0}", match.Id));
            yield break;
        }

        // if match is against an AI
        if (match.IsAIOpponent)
        {
            // don't need to send game state over, the AI will send it over to us
            _match = match;
            // The AI side supplies the game state, so _initialGameState is not set here.
            yield return game;
        }
        // local user is player 1 (authoritative game server)
        else if (match.Account1Id == Account.Instance.Id)
        {
            // Account 1 builds the initial state and pushes it, so the two clients never create
            // competing states.
            LogMsg("Handling as authoritative game server");

            // Once this side starts writing game data, the cancel option is withdrawn.
            HideCancel();

            _match = match;

            // Create RGamePlayer for each account.
            RGamePlayer p1 = new RGamePlayer();
            // Each player is built from the player data of its own account on the match.
            p1.Load(_match.Account1Data.Player);

            RGamePlayer p2 = new RGamePlayer();
            p2.Load(_match.Account2Data.Player);

            // Create GameState with the converted Players and match ID.
            _initialGameState = new GameState();
            // Binds the match id and both players into a new game state.
            _initialGameState.Load(_match.Id, p1, p2);

            // start the game
            _initialGameState.Phase = GamePhase.PreGame;

            // push game state to game server
            SetStatus("Updating game data on server");
            // The uploaded state is what player 2 later reads back as game.Data.
            IAsyncOp<Game> updateGameOp = match.UpdateGameData(_initialGameState);
            yield return this.WaitFor(updateGameOp);

            if (updateGameOp.Value == null)
            {
                Logger.LogError(string.Format("Unable to initialize game data on server for match {0}", match.Id));
                yield break;
            }

            // notify other client
            SetStatus("Contacting opponent");
            // Tells player 2 the data is on the server so its wait can end.
            yield return this.WaitFor(match.SendGameReadyMessage());

            // Yields the server's copy of the game, not the locally built object.
            yield return updateGameOp.Value;
        }
        // local user is player 2 (game client)
        else
        {
            // Player 2 never writes the state; it waits for player 1's message and then reads the
            // uploaded data.
            LogMsg("Handling as game client");
            
            // wait for notification from player 1
            SetStatus("Waiting for opponent");
            // If player 1 already uploaded the data, the message wait and polling are skipped.
            if (game.Data == null)
            {
                IAsyncOp<Message> messageWaitOp = match.WaitForGameReadyMessage();
                // Stops on a cancel as well as on arrival; the outcome of the message is not
                // checked, and the polling below decides.
                while (!messageWaitOp.Done && !_canceled)
                {
                    yield return null;
                }

                // check for game data
                game = null;
                // A fresh deadline of the same length, separate from the PLAYING wait above.
                endTime = Time.unscaledTime + TIMEOUT;
                while (Time.unscaledTime < endTime && !_canceled)
                {
                    IAsyncOp<Game> getGameOp = match.GetGame();
                    yield return this.WaitFor(getGameOp);

                    if (getGameOp.Value == null)
                    {
                        Logger.LogError(string.Format("Unable to get game data for match {0}", match.Id));
                        yield break;
                    }

                    // if game data has been received
                    if (getGameOp.Value.Data != null)
                    {
                        // Only a game that already carries data ends the loop; an empty one is
                        // polled again.
                        game = getGameOp.Value;
                        break;
                    }

                    yield return new WaitForSeconds(1f);
                }

                // if canceled
                if (_canceled)
                {
                    // A cancel ends quietly without logging an error.
                    yield break;
                }

                // if timed out waiting for game data
                if (game == null || game.Data == null)
                {
                    // Reached when the deadline passes before player 1's data appears.
                    Logger.LogError(string.Format("Opponent failed to update game data for match {0}", match.Id));
                    yield break;
                }
            }

            SetStatus("Initializing local game data");

            _match = match;
            // The state comes from player 1's upload, so both sides start from the same data.
            _initialGameState = game.Data;
            yield return game;
        }
    }

    protected void ShowCancel()
    {
        CancelGroup.SetActive(true);
    }

    protected void HideCancel()
    {
        CancelGroup.SetActive(false);
    }
    
    /// <summary>
    /// The search starts only on first appearance, while the ball animation restarts on every
    /// display.
    /// </summary>
    public override void OnDisplay(bool firstAppearance)
    {
        if(firstAppearance)
        {
            StartCoroutine(FindMatch());
        }
        StartCoroutine(StartBallAnimation());
    }
    
    private IEnumerator StartBallAnimation()
    {
        // Resets the spin state so a repeated display starts from a still ball.
        _rotationSpeed = 0;
        _fingerSpin = true;
        _ballSpunUp = false;

        yield return new WaitForSeconds(1.0f);
        // Fades the wood overlay in over one second while the bounce runs, without waiting for it.
        DOTween.ToAlpha(
                () => WoodFade.color,
                (x) => WoodFade.color = x,
                1f,
                1f)
            .SetEase(Ease.InSine);
        // After half a second the shadow scales up as the ball bounces down to its rest height,
        // both over 1.5 seconds.
        Sequence bounceDown = DOTween.Sequence()
            .AppendInterval(0.5f)
            .Append(
                Shadow.rectTransform.DOScale(1f, 1.5f)
                    .SetEase(Ease.OutBounce)
            )
            .Join(
                BasketBall.transform.DOLocalMoveY(0f, 1.5f)
                    .SetEase(Ease.OutBounce)
            );
        yield return bounceDown.WaitForCompletion();


        // Eases the spin to -100 degrees per second around the vertical axis.
        Tween spinUp = DOTween.To(
                () => _rotationSpeed,
                (x) => _rotationSpeed = x,
                -100.0f, 
                1f)
            .SetEase(Ease.InOutCubic);
        yield return spinUp.WaitForCompletion();

        // Releases the wait in TransitionToGame.
        _ballSpunUp = true;
    }

    /// <summary>
    /// Plays the exit animation, then launches the match and closes this view.
    /// </summary>
    protected IEnumerator TransitionToGame()
    {
        SetStatus("Starting game");

        //the quickest anyone would want to see the matchmaken spin is 1 second, so just wait for that
        //to make sure all of the simulation is set correctly for the spinning ball
        yield return this.WaitUntil(new AsyncCondition(() => _ballSpunUp));

        // Slows the spin to zero before the axis switch in Update, so the ball changes axis at
        // rest.
        Tween spinUp = DOTween.To(
                () => _rotationSpeed,
                (x) => _rotationSpeed = x,
                0.0f, 
                1f)
            .SetEase(Ease.InOutCubic);
        yield return spinUp.WaitForCompletion();

        // From here Update turns the ball around the forward axis for the roll.
        _fingerSpin = false;
        // The ball and shadow roll 150 units while the spin speeds to -360, then slide on to 700;
        // this sequence is not awaited.
        Sequence rollOff = DOTween.Sequence()
            .Join(Shadow.rectTransform.DOLocalMoveX(150, 1.0f).SetEase(Ease.InQuint))
            .Join(BasketBall.transform.DOLocalMoveX(150, 1.0f).SetEase(Ease.InQuint))
            .Join(DOTween.To( () => _rotationSpeed, x => _rotationSpeed = x, -360f, 1).SetEase(Ease.InCubic))
            .Append(Shadow.rectTransform.DOLocalMoveX(700, 0.5f).SetEase(Ease.Linear))
            .Join(BasketBall.transform.DOLocalMoveX(700, 0.5f).SetEase(Ease.Linear));

        // The white-out runs alongside the roll-off; its two seconds set when the game launches.
        WhiteOut.gameObject.SetActive(true);
        Tween fadeout = DOTween.ToAlpha(
                () => WhiteOut.color,
                (x) => WhiteOut.color = x,
                1f,
                2f)
            .SetEase(Ease.InSine);
        // The game launches only once the screen is fully white.
        yield return fadeout.WaitForCompletion();

        // if AI opponent
        if (_match.IsAIOpponent)
        {
            // Rank above 15 gives difficulty 2, otherwise 3; for example rank 20 gives 2 and rank
            // 5 gives 3.
            int difficulty = 2; // default to medium
            int ranking = Account.Instance.Ranking.Rank;

            if (ranking > 15)
            {
                difficulty = 2;
            }
            else
            {
                difficulty = 3;
            }
            GameEngineDirectives directives = new GameEngineDirectives();
            directives.AiDifficulty = difficulty;

            // ai is true player 2
            if (Data.GameType == GameType.RANKED)
            {
                // Each known game type has its own AI launcher; the AI plays as player 2.
                RankedAIFallbackGame.Launch(_match, _initialGameState, directives);
            }
            else if (Data.GameType == GameType.CASUAL)
            {
                CasualAIFallbackGame.Launch(_match, _initialGameState, directives);
            }
            else if (Data.GameType == GameType.ARENA)
            {
                // Arena AI games get no directives, so the difficulty above is not passed on.
                ArenaAIFallbackGame.Launch(_match, _initialGameState, null);
            }
            else
            {
                Debug.LogError("A game type we do not recognize was found and missed. ["+Data.GameType+"]");
            }
        }
        // if match or initial state is missing
        else if (_match == null || _initialGameState == null)
        {
            // Guards network launches, which need both the match and the initial state from
            // WaitForGame.
            Debug.LogError("Something wasn't initialized correctly for a network match. match["+_match+"] initialState["+_initialGameState+"]");
        }
        else if (Data.GameType == GameType.RANKED)
        {
            RankedGame.Launch(_match, _initialGameState);
        }
        else if (Data.GameType == GameType.CASUAL)
        {
            CasualGame.Launch(_match, _initialGameState);
        }
        else if (Data.GameType == GameType.ARENA)
        {
            ArenaGame.Launch(_match, _initialGameState);
        }
        else
        {
            Debug.LogError("A game type we do not recognize was found and missed. ["+Data.GameType+"]");
        }

        // Closes the view after any launch or logged error, so it never remains over the game.
        Close();
    }

    /// <summary>
    /// Only raises the flag; the running routines notice it and clean up on their own.
    /// </summary>
    public void OnCancel()
    {
        HideCancel();

        _canceled = true;
    }

    /// <summary>
    /// Applies the spin each frame, e.g. -100 degrees per second at 60 frames is about -1.67
    /// degrees a frame.
    /// </summary>
    private void Update()
    {
        if(_fingerSpin)
        {
            BasketBall.transform.Rotate(Vector3.up, _rotationSpeed * Time.deltaTime);
        }
        else
        {
            BasketBall.transform.Rotate(Vector3.forward, _rotationSpeed * Time.deltaTime);
        }
    }

    public override void WillDestroy()
    {
    }
}
