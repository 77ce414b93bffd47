/*
 * Plays the computer side of a match by reacting to the game phases routed in from GameController.
 * For each phase it answers with a defensive strategy, an action card, shots or blocks, then calls
 * FinalizeTurn so the game can move on. To choose a strategy it runs two what-if simulations
 * through EngineProxy on background threads and compares how many unblocked shots each leaves. The
 * coroutine polls each frame until the proxy reports Done. AiDifficulty from the processor's
 * EngineDirectives sets how good each choice is, and the meter ranges of the current faceoff scale
 * the shot and block odds.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading;
using TC;
using OBDALIA.NBAEngine;
using OBDALIA.NBAEngine.Events;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;
using UnityEngine;
using Mathf = UnityEngine.Mathf;
using Random = UnityEngine.Random;

public class AIGameController : GameController<GameProcessor>
{
    /// <summary>
    /// Cached result of the scene lookup done by Instance; stays null until Instance is first read.
    /// </summary>
    static AIGameController _instance;

    /// <summary>
    /// During matchup prep only the defending side has a choice, so the offense finalizes at once.
    /// The defense starts the strategy coroutine, which finalizes when it finishes.
    /// </summary>
    protected override void HandlePrepMatchup()
    {
        if (StateHandler.Instance.GetPlayTypeForPlayer(Player) == PlayType.Offense)
        {
            FinalizeTurn();
        }
        else
        {
            StartCoroutine(ChooseStrategy());
        }
    }

    IEnumerator ChooseStrategy()
    {
        // Each routine measures the unblocked shots the opponent would get under one strategy.
        // They run one after the other because each yield waits for its routine to finish.
        AsyncRoutine<int> zoneGet = new AsyncRoutine<int>(GetShotCountForStrategy(DefensiveStrategy.Zone));
        AsyncRoutine<int> manGet = new AsyncRoutine<int>(GetShotCountForStrategy(DefensiveStrategy.ManToMan));

        yield return StartCoroutine(zoneGet);
        yield return StartCoroutine(manGet);

        // Value holds the int the simulation coroutine yielded last; a lower count is better for
        // this defending player.
        var zone = zoneGet.Value;
        var man = manGet.Value;

        // Best is the strategy that leaves fewer unblocked shots and worst is the other; on a tie
        // best is Zone and worst is ManToMan. Example: zone 6, man 4 gives best ManToMan and worst
        // Zone.
        var best = zone > man ? DefensiveStrategy.ManToMan : DefensiveStrategy.Zone;
        var worst = zone <= man ? DefensiveStrategy.ManToMan : DefensiveStrategy.Zone;

        var chosen = worst;
        // Easy always takes the worse strategy, Hard the better, and Medium flips a fair coin; any
        // other difficulty keeps the default of worst set above.
        switch (_processor.EngineDirectives.AiDifficulty)
        {
            case DifficultySettings.Easy:
                chosen = worst;
                break;
            case DifficultySettings.Medium:
                chosen = Random.value < 0.5f ? best : worst;
                break;
            case DifficultySettings.Hard:
                chosen = best;
                break;
        }

    	SelectDefensiveStrategy(chosen);
        FinalizeTurn();
    }

    /// <summary>
    /// Builds a DefenseChoseStrategy action for this player carrying the fixed id of the given
    /// strategy, where anything other than Zone maps to the second id. It then runs that action
    /// through a fresh EngineProxy and scores the state it produces.
    /// </summary>
    IEnumerator GetShotCountForStrategy(DefensiveStrategy strategy)
    {
        var action = _processor.CreateAction<DefenseChoseStrategy>(Player.Id);
        switch (strategy)
        {
            case DefensiveStrategy.Zone:
                action.StrategyId = "k9579d74-1643-46ba-69ef-4ee82eg3e0fa";
                break;
            default:
                action.StrategyId = "l8439e63-2754-54cb-70fg-5ff83fh4f1gb";
                break;
        }

        var proxy = new EngineProxy(_processor.State, _processor.EngineDirectives);
        proxy.SimulateAction(action);

        // SimulateAction returns right after starting its thread, so the coroutine yields one
        // frame at a time until the thread sets Done.
        while (proxy.Done == false)
        {
            yield return null;
        }

        // Exceptions caught on the worker thread are rethrown here on the main thread.
        if (proxy.Exception != null)
        {
            throw proxy.Exception;
        }

        // Sums, over the five faceoffs, the shots that exceed blocks, skipping faceoffs where
        // blocks match or exceed shots. Example: shots 4,2,3,1,5 against blocks 2,3,3,0,4 add
        // 2+0+0+1+1 = 4.
        int result = 0;
        for (int i = 0; i < 5; i++)
        {
            var shots = proxy.State.GetShotCountForFaceoffIndex(i);
            var stops = proxy.State.GetBlockCountForFaceoffIndex(i);
            if (shots <= stops) continue;
            result += shots - stops;
        }
        // The caller reads this last yielded value through AsyncRoutine.Value.
        yield return result;
    }

    protected override void HandleFaceoffCards()
    {
        // Do not play action card on FTUE
        if(FTUEGame.Step == "first_game") {
            FinalizeTurn();
            return;
        }
        // Invoke calls PlayAndFinalize by name after a random delay of one to three seconds, so
        // any rename of that method must be matched in this string.
        Invoke("PlayAndFinalize", Random.Range(1f, 3f));
    }

    /// <summary>
    /// Mirrors the base handler: the defending side finalizes, while the shooting side plays out
    /// its shots in a coroutine that finalizes at the end.
    /// </summary>
    protected override void HandleFaceoffOffense()
    {
        if (StateHandler.Instance.GetPlayTypeForPlayer(Player) == PlayType.Defense)
        {
            FinalizeTurn();
        }
        else
        {
            StartCoroutine(HandleOffensiveFaceoffShots());
        }
    }

    /// <summary>
    /// The offense finalizes at once; the blocking side runs its block coroutine, which finalizes
    /// when done.
    /// </summary>
    protected override void HandleFaceoffDefense()
    {
        if (StateHandler.Instance.GetPlayTypeForPlayer(Player) == PlayType.Offense)
        {
            FinalizeTurn();
        }
        else
        {
            StartCoroutine(HandleDefensiveFaceoffBlocks());
        }
    }

    /// <summary>
    /// Shoots as many times as the engine grants this faceoff. Each shot first rolls whether to try
    /// a three, then rolls the make odds for that shot type, reporting Bonus or Normal on a make
    /// and Miss otherwise.
    /// </summary>
    IEnumerator HandleOffensiveFaceoffShots()
    {
        var shots = StateHandler.Instance.State.GetShotCountForFaceoffIndex(StateHandler.Instance.State.FaceoffIndex);
        float make2pt, make3pt, attempt3pt;
        // Higher difficulty makes more twos and threes but tries fewer threes; any setting other
        // than Hard or Medium uses the lowest odds.
        switch (_processor.EngineDirectives.AiDifficulty)
        {
            case DifficultySettings.Hard:
                make2pt = 0.95f;
                make3pt = 0.7f;
                attempt3pt = 0.1f;
                break;
            case DifficultySettings.Medium:
                make2pt = 0.9f;
                make3pt = 0.6f;
                attempt3pt = 0.2f;
                break;
            default:
                make2pt = 0.8f;
                make3pt = 0.5f;
                attempt3pt = 0.3f;
                break;
        }
    	
		var details = _processor.EngineDirectives.MeterDetails;
		var meter = StateHandler.Instance.State.GetMeterDataForFaceoffIndex(StateHandler.Instance.State.FaceoffIndex);
    	// Scales the three-point odds by where this faceoff's offense bonus range sits between the
    	// configured minimum and maximum. At the minimum the ratio is 0 and no threes are tried;
    	// at the maximum it is 1 and the difficulty odds stand. Only negative ratios are clamped.
    	var ratio = (meter.OffenseBonusRange.Range - details.MinOffenseBonusRange) / (details.MaxOffenseBonusRange - details.MinOffenseBonusRange);
    	ratio = ratio < 0 ? 0 : ratio;
    	make3pt *= ratio;
    	attempt3pt *= ratio;

        for (var i = 0; i < shots; i++)
        {
            if (Roll(attempt3pt))
            {
                ShotAttempt(Roll(make3pt) ? MeterHit.Bonus : MeterHit.Miss);
            }
            else
            {
                ShotAttempt(Roll(make2pt) ? MeterHit.Normal : MeterHit.Miss);
            }
            // Waits half a second between attempts, so five shots take about 2.5 seconds before
            // FinalizeTurn.
            yield return new WaitForSeconds(0.5f);
        }
        FinalizeTurn();
    }

    /// <summary>
    /// Attempts as many blocks as the engine grants this faceoff, each a single Normal-or-Miss roll
    /// at the difficulty's block odds.
    /// </summary>
    IEnumerator HandleDefensiveFaceoffBlocks()
    {
        var shots = StateHandler.Instance.State.GetBlockCountForFaceoffIndex(StateHandler.Instance.State.FaceoffIndex);
        float block;
        switch (_processor.EngineDirectives.AiDifficulty)
        {
            case DifficultySettings.Hard:
                block = 0.9f;
                break;
            case DifficultySettings.Medium:
                block = 0.75f;
                break;
            default:
                block = 0.65f;
                break;
        }

		var details = _processor.EngineDirectives.MeterDetails;
		var meter = StateHandler.Instance.State.GetMeterDataForFaceoffIndex(StateHandler.Instance.State.FaceoffIndex);
    	// Block odds are scaled the same way by the defense normal range, so they drop to zero at
    	// the configured minimum. Example: Hard's 0.9 stays 0.9 at the maximum range.
    	var ratio = (meter.DefenseNormalRange.Range - details.MinDefenseNormalRange) / (details.MaxDefenseNormalRange - details.MinDefenseNormalRange);
    	ratio = ratio < 0 ? 0 : ratio;
    	block *= ratio;
    	
        for (var i = 0; i < shots; i++)
        {
            if (Roll(block))
            {
                BlockAttempt(MeterHit.Normal);
            }
            else
            {
                BlockAttempt(MeterHit.Miss);
            }
            yield return new WaitForSeconds(0.5f);
        }
        FinalizeTurn();
    }

    /// <summary>
    /// Succeeds when Unity's Random.value, drawn from 0 to 1 inclusive, is at most the given
    /// chance. A chance of 1 always succeeds, and 0.25 succeeds about a quarter of the time.
    /// </summary>
    bool Roll(float value)
    {
        return Random.value <= value;
    }

    /// <summary>
    /// Runs from the delayed Invoke. With at least one playable card it plays one about 66% of the
    /// time, choosing by rating according to difficulty. With no cards, or on the other 34%, it
    /// plays nothing, and it finalizes the turn either way.
    /// </summary>
    void PlayAndFinalize()
    {
        var availableCards = StateHandler.Instance.GetPlayableActionCards(Player).ToArray();
        RActionCardInstance cardToPlay = null;
        if (availableCards.Length > 0 && Random.value < 0.66f)
        {
            switch (_processor.EngineDirectives.AiDifficulty)
            {
                case DifficultySettings.Easy:
                    {
                        // Keeps the lowest-rated card; on equal ratings the later card in the list
                        // wins because the comparison is strict.
                        var worstCard = availableCards[0];
                        foreach (var card in availableCards)
                        {
                            // testing rating by ActionCard Design
                            worstCard = (worstCard.GetRating() < card.GetRating()) ? worstCard : card;
                        }
                        cardToPlay = worstCard;
                    }
                    break;
                case DifficultySettings.Medium:
                    {
                        var sorted = availableCards.ToList();
						sorted.Sort((RActionCardInstance x, RActionCardInstance y) =>
						{
							// testing rating by ActionCard Design
							return x.GetRating().CompareTo(y.GetRating());
						});
                        // With ratings sorted ascending, this picks the middle card, or the higher
                        // of the two middle cards for even counts: 3 cards give index 1, 4 cards
                        // give index 2.
                        cardToPlay = sorted[Mathf.FloorToInt(sorted.Count / 2f)];
                    }
                    break;
                case DifficultySettings.Hard:
                    {
                        // Keeps the highest-rated card, with later cards winning ties.
                        var bestCard = availableCards[0];
                        foreach (var card in availableCards)
                        {
                            // testing rating by ActionCard Design
                            bestCard = (bestCard.GetRating() > card.GetRating()) ? bestCard : card;
                        }
                        cardToPlay = bestCard;
                    }
                    break;
                default:
                    // Difficulties other than the three named take the first playable card.
                    cardToPlay = availableCards[0];
                    break;
            }
        }
        if (cardToPlay != null)
        {
            PlayCard(cardToPlay);
        }
        FinalizeTurn();
    }

    void PlayActionCard(float oddsForBestCardChosen = -1)
    {
        if (oddsForBestCardChosen < 0)
        {

        }
    }

    void MakeShotAttemptAndFinalize()
    {
        
    }
    
    void MakeBlockAttemptAndFinalize()
    {
    
    }
    
    /// <summary>
    /// Splits one roll into bands: below bonusPercent is Bonus, below normalPercent plus
    /// bonusPercent is Normal, and the rest is Miss. Example: normal 0.5 and bonus 0.2 turn a roll
    /// of 0.1 into Bonus, 0.6 into Normal and 0.8 into Miss.
    /// </summary>
    MeterHit GetRandomMeterHit(float normalPercent, float bonusPercent)
    {
        var hitType = MeterHit.Miss;
        var randomRoll = Random.value;
        if (randomRoll < bonusPercent)
        {
            hitType = MeterHit.Bonus;
        }
        else if (randomRoll < normalPercent + bonusPercent)
        {
            hitType = MeterHit.Normal;
        }
        return hitType;
    }

    /// <summary>
    /// Finds the controller in the scene on first use and caches it; while none exists it returns
    /// null and searches again on the next read.
    /// </summary>
    public static AIGameController Instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<AIGameController>();
            return _instance;
        }
    }
}

/// <summary>
/// Runs one engine action on a background thread over a given state and directives. Callers poll
/// Done and then read Exception and State, which the worker thread writes.
/// </summary>
public class EngineProxy
{
    public Exception Exception { get; private set; }
    public bool Done { get; private set; }
    public GameState State { get; private set; }
    public GameEngineDirectives EngineDirectives { get; private set; }

    /// <summary>
    /// Rebuilt for each action, so the engine created in the constructor is replaced before it
    /// processes anything.
    /// </summary>
    GameEngine _engine;

    public EngineProxy(GameState state, GameEngineDirectives engineDirectives)
    {
        Done = false;
        Exception = null;
        State = state;
        EngineDirectives = engineDirectives;
        _engine = new GameEngine(state, engineDirectives);
    }

    /// <summary>
    /// Processes the action against State as it stands, on a new thread, and returns at once.
    /// Engine-reported errors become an ApplicationException that is stored in Exception instead of
    /// escaping the thread. Done is set in finally so pollers stop even after a failure.
    /// </summary>
    public void ProcessAction(NBAPlayerAction action, IEngineEventReceivable eventDelegate = null)
    {
        new Thread(() =>
        {
            try
        	{
            	Done = false;
            	Exception = null;
                _engine = new GameEngine(State, EngineDirectives);
                _engine.ProcessAction(action, eventDelegate);
                if (_engine.HasError)
                {
                    throw new ApplicationException(_engine.Error);
                }
        	}
            catch (Exception e)
            {
                Exception = e;
            }
            finally
            {
                Done = true;
            }
        }).Start();
    }
    
    /// <summary>
    /// Same as ProcessAction, except that State is first replaced by serializer.Clone of itself and
    /// the engine runs on that object. Callers such as GetShotCountForStrategy read their results
    /// from the replaced State.
    /// </summary>
    public void SimulateAction(NBAPlayerAction action, IEngineEventReceivable eventDelegate = null)
    {
        new Thread(() =>
        {
            try
            {
                Done = false;
                Exception = null;
                var serializer = new JsonDotNetSerializer();
                State = serializer.Clone(State);
                _engine = new GameEngine(State, EngineDirectives);
                _engine.ProcessAction(action, eventDelegate);
                if (_engine.HasError)
                {
                    throw new ApplicationException(_engine.Error);
                }
            }
            catch (Exception e)
            {
                Exception = e;
            }
            finally
            {
                Done = true;
            }
        }).Start();
    }

}
