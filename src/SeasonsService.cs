/*
 * Finds the player's current season, the one scheduled PVE of season type that is not COMPLETED,
 * and runs its lifecycle through the scheduled PVE, goal, store and server inbox services.
 * Initialize caches the season goal, runs InternalRefresh to pick the season and sync its status,
 * then hides season reward messages already in the inbox. The public read and write methods return
 * empty or failure results unless Status is READY. The write methods wrap coroutine workers whose
 * last yielded value is their result. Purchase and reward rerun InternalRefresh after their remote
 * updates, and event handlers keep ActiveSeason and inbox messages current in between.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CoreExtensions;
using OBDALIA.ObjectRegistry;
using OBDALIA.Renrevel.Store;
using OBDALIA.Renrevel.ScheduledPVE;
using OBDALIA.Renrevel.Goals;
using OBDALIA.Renrevel.Account;
using TC.Analytics;
using OBDALIA.Utils;

using Logger = OBDALIA.Utils.Logger;
using OBDALIA.Contests;

public class SeasonsService<TLocalAccount> : AuthenticatedBaseService<TLocalAccount>, ISeasonsService
    where TLocalAccount : BaseLocalAccount
{
    /// <summary>
    /// Id of the goal that holds all season stats and rewards; most methods look the goal up fresh,
    /// while GetStatValue and InternalRefresh use the copy cached in _goal.
    /// </summary>
    private const string SeasonModeGoalId = "ec7e4998-cb52-4856-8b5a-fd40ad9af833";

    [ObjectRegistryDependency]
    protected IStoreService _storeService;
    [ObjectRegistryDependency]
    protected IGoalService _goalService;
    [ObjectRegistryDependency]
    protected IScheduledPVEService _scheduledPVEService;
    [ObjectRegistryDependency]
    protected StatRouter _stats;
    [ObjectRegistryDependency]
    protected IServerMessageInbox _serverMessageInbox;
    [ObjectRegistryDependency]
    protected IAnalyticsService _analytics;
    
    /// <summary>
    /// Set once in Initialize and null if the goal service had no such goal then, in which case
    /// GetStatValue always returns 0.
    /// </summary>
    protected Goal _goal;

    public SeasonsService() : base()
    {

    }

    /// <summary>
    /// True only when the goal, its progress and a season all exist and the last reward predates
    /// the season. Example: a season created at T=100 with the last reward at T=50 gives true;
    /// after a reward at T=120 it gives false, so each season pays out once.
    /// </summary>
    protected bool ActiveSeasonCanBeRewarded
    {
        get
        {
            Goal goal = _goalService.GetGoal(SeasonModeGoalId);
            if (goal == null)
                return false;

            var goalProgress = _goalService.GetProgress(goal);
            if (goalProgress == null || ActiveSeason == null)
                return false;

            return goalProgress.LastRewardedAt < ActiveSeason.CreatedAt;
        }
    }

    /// <summary>
    /// First active inbox message of type reward:season aimed at the season goal, or null when
    /// there is none.
    /// </summary>
    protected ServerMessage ActiveSeasonRewardMessage
    {
        get
        {
            return _serverMessageInbox.FindActiveMessages(
                x => x.Type == "reward:season"
            ).FirstOrDefault(x => x.Data.GoalId == SeasonModeGoalId);
        }
    }

    // Method(s) - read
    public Season ActiveSeason { get; protected set; }

    /// <summary>
    /// Returns the stat's count from the season goal progress, or 0 when not READY, when the goal
    /// or progress is missing, or when the stat has never been recorded.
    /// </summary>
    public int GetStatValue(string statId)
    {
        if (Status != ServiceStatus.READY)
            return 0;

        if (_goal == null)
            return 0;

        var goalProgress = _goalService.GetProgress(_goal);
        if (goalProgress == null)
            return 0;
        return goalProgress.StatValues.ContainsKey(statId) ?
            goalProgress.StatValues[statId] : 0;
    }

    public bool IsComplete(string id)
    {
        if (Status != ServiceStatus.READY)
            return false;

        return _scheduledPVEService.IsComplete(id);
    }

    /// <summary>
    /// Wraps each match of the scheduled PVE in a Season.Match tagged with the PVE's "team" data
    /// entry, which InternalPurchaseAttempt stores at purchase.
    /// </summary>
    public Season.Match[] GetMatches(string id)
    {
        if (Status != ServiceStatus.READY)
            return null;

        var scheduledPVEMatches = _scheduledPVEService.GetScheduledPVEMatches(id);
        var team = _scheduledPVEService.GetScheduledPVE(id).Data["team"];
        var list = new List<Season.Match>();
        foreach (var match in scheduledPVEMatches)
        {
            list.Add(Season.Match.Create(id, team, match));
        }
        return list.ToArray();
    }

    // Method(s) - write
    public IAsyncOp<PurchaseStatus> PurchaseSeason(string productId, string teamId)
    {
        if (Status != ServiceStatus.READY)
            return new FailureOp<PurchaseStatus>(PurchaseStatus.FAILED);

        return this.AsyncOp<PurchaseStatus>(InternalPurchaseAttempt(productId, teamId));
    }

    public IAsyncOp<bool> UpdateMatch(Season.Match seasonMatch)
    {
        if (Status != ServiceStatus.READY)
            return new FailureOp<bool>(false);

        return this.AsyncOp<bool>(InternalMatchUpdate(seasonMatch));
    }

    public IAsyncOp<bool> RetireSeason()
    {
        if (Status != ServiceStatus.READY)
            return new FailureOp<bool>(false);

        return this.AsyncOp<bool>(InternalSeasonRetirement());
    }

    public IAsyncOp<Season.Rewards> RewardSeason()
    {
        if (Status != ServiceStatus.READY)
            return new FailureOp<Season.Rewards>(null);

        return this.AsyncOp<Season.Rewards>(InternalSeasonReward());
    }

    public void OnEnable()
    {
        // Handlers are added here and removed in OnDisable; C# events call a handler once per add,
        // so the two calls must stay paired.
        _scheduledPVEService.ScheduledPVEUpdated += OnScheduledPVEUpdated;
        _serverMessageInbox.NewMessagesReceived += OnNewMessagesReceived;
    }

    public void OnDisable()
    {
        _scheduledPVEService.ScheduledPVEUpdated -= OnScheduledPVEUpdated;
        _serverMessageInbox.NewMessagesReceived -= OnNewMessagesReceived;
    }

    protected override IEnumerator Initialize()
    {
        // Must run before InternalRefresh, which reads _goal to decide whether the season was
        // already rewarded.
        _goal = _goalService.GetGoal(SeasonModeGoalId);

        yield return StartCoroutine(InternalRefresh());
        // Applies the same hiding to messages that arrived before this service subscribed to
        // NewMessagesReceived.
        OnNewMessagesReceived(_serverMessageInbox.ActiveMessages);
    }

    protected void OnScheduledPVEUpdated(ScheduledPVE scheduledPVE)
    {
        // Only a refresh of the current season replaces it; updates for other PVEs, or any update
        // while no season is active, are ignored, so a new season shows up only through
        // InternalRefresh.
        if (ActiveSeason != null && (scheduledPVE.Id == ActiveSeason.Id))
        {
            ActiveSeason = new Season(scheduledPVE);
        }
    }

    protected void OnNewMessagesReceived(ServerMessage[] messages)
    {
        foreach (var message in messages)
        {
            if (message.Type == "reward:season")
            {
                // Only marks the message hidden; accepting it and granting its awards stays with
                // InternalSeasonReward.
                message.Hidden = true;
            }
        }
    }

    protected IEnumerator InternalPurchaseAttempt(string productId, string teamId)
    {
        var purchaseStatus = PurchaseStatus.FAILED;
        var seasonProduct = _storeService.GetProduct(productId);
        var sesasonData = new Dictionary<string, string>() { { "team", teamId } };
        // The cast to the generic store interface is what lets the team id travel as purchase
        // data, and it throws if the store service does not implement that interface.
        var purchaseAttempt = ((IStoreService<Product, MiscProductData, CardPack>)_storeService).Purchase(seasonProduct, sesasonData);
        yield return this.WaitFor(purchaseAttempt);

        // A null purchase result leaves the status at FAILED.
        if (purchaseAttempt.Value != null)
        {
            purchaseStatus = purchaseAttempt.Value.Status;
            if (purchaseAttempt.Value.Status == PurchaseStatus.SUCCESSFUL)
            {
                // The account and scheduled PVE lists are refreshed together so the bought season
                // is present before the goal reset and the refresh below.
                yield return this.WaitFor(new List<IAsyncOp> {
                    Registry.Find<IAccountService>().RefreshAccount(),
                    _scheduledPVEService.Refresh()
                });

                // Clears the goal progress so stats from an earlier season do not carry into the
                // new one.
                _goalService.ResetProgress(_goalService.GetGoal(SeasonModeGoalId));
                yield return StartCoroutine(InternalRefresh());
            }
        }

        yield return purchaseStatus;
    }

    protected IEnumerator InternalMatchUpdate(Season.Match seasonMatch)
    {
        bool result = false;

        // Only matches of the active, unfinished season are sent; anything else yields false
        // without any service call.
        if (ActiveSeason != null && seasonMatch.ParentId == ActiveSeason.Id && !ActiveSeason.SeasonFinished)
        {
            var updateOp = _scheduledPVEService.UpdateScheduledPVEMatch(seasonMatch.ParentId, seasonMatch.Id,
                                                                        seasonMatch.Status, seasonMatch.Score,
                                                                        seasonMatch.Win);
            yield return this.WaitFor(updateOp);
            result = updateOp.Value;
            // Goal stats move only when the update succeeded and the match is COMPLETED; a won
            // match adds 1 to its WinStatId stat and 1 to match:season:completed.
            if (updateOp.Value && (seasonMatch.Status == ScheduledPVEMatch.StatusType.COMPLETED))
            {
                var stat = seasonMatch.Win ? seasonMatch.WinStatId : seasonMatch.LossStatId;
                var goal = _goalService.GetGoal(SeasonModeGoalId);
                yield return this.WaitFor(_goalService.UpdateProgress(goal,
                    new Dictionary<string, int> { { stat, 1 },
                                                  { "match:season:completed", 1 }
                }));

                TrackSeasonGame(seasonMatch);
            }
        }

        yield return result;
    }

    protected void TrackSeasonGame(Season.Match seasonMatch)
    {
        // Any exception is logged and swallowed, so analytics problems never fail the match
        // update.
        try {
            var data = new Dictionary<string, object>{
                { "season_id", ActiveSeason.Id },
                { "match_id", seasonMatch.Id },
                { "team", seasonMatch.Team },
                { "opponent", seasonMatch.Opponent },
                { "mode", ActiveSeason.Mode.ToString() },
                { "difficulty", $"{seasonMatch.Difficulty}" },
                { "win", seasonMatch.Win },
                { "season_finished", ActiveSeason.SeasonFinished }
            };

            // Regular matches add the scheduled match count, and playoff scores are taken for the
            // current GameIndex; if the cast fails only the shared fields are sent.
            if(seasonMatch.Type == Season.ModeType.REGULAR) {
                var match = seasonMatch as Season.RegularMatch; 
                if(match != null) {
                    data.Add("team_score", match.TeamScore());
                    data.Add("opponent_score", match.OpponentScore());
                    data.Add("match_count", ActiveSeason.RegularMatchCount);
                    data.Add("matches_played", ActiveSeason.RegularMatchesPlayed);
                    data.Add("wins", ActiveSeason.RegularWins);
                    data.Add("losses", ActiveSeason.RegularLosses);
                }
            }
            else {
                var match = seasonMatch as Season.PlayoffMatch;
                if(match != null) {
                    data.Add("team_score", match.TeamScore(match.GameIndex));
                    data.Add("opponent_score", match.OpponentScore(match.GameIndex));
                    data.Add("matches_played", ActiveSeason.PlayoffMatchesPlayed);
                    data.Add("wins", ActiveSeason.PlayoffWins);
                    data.Add("losses", ActiveSeason.PlayoffLosses);
                }
            }

            _analytics.Track("season_updated", data, true);
        }
        catch(Exception ex) {
            Logger.LogError($"Exception while tracking Season Game: {ex}");
        }
    }

    protected IEnumerator InternalSeasonReward()
    {
        Season.Rewards rewards = null;
        Goal goal = _goalService.GetGoal(SeasonModeGoalId);
        // Yields null without a request when there is no season or goal, or the season was already
        // rewarded.
        if (ActiveSeason != null && goal != null && ActiveSeasonCanBeRewarded)
        {
            var rewardOp = _goalService.RequestAward(goal);
            yield return this.WaitFor(rewardOp);

            if (rewardOp.Value)
            {
                // The reward contents come from the inbox message; if none is found, rewards stay
                // null even though RequestAward reported success.
                var rewardMessage = ActiveSeasonRewardMessage;
                if (rewardMessage != null)
                {
                    rewards = new Season.Rewards(rewardMessage.Data.GoalReward.Awards);
                    var acceptRewardOp = _serverMessageInbox.AcceptMessage(rewardMessage);
                    yield return this.WaitFor(acceptRewardOp);

                    // Reloads account and packs to pick up the awards and marks the season PVE
                    // COMPLETED.
                    var updateList = new List<IAsyncOp> {
                        Registry.Find<IAccountService>().RefreshAccount(),
                        Registry.Find<IInventoryService>().RefreshPacks(),
                        _scheduledPVEService.SetScheduledPVEStatus(ActiveSeason.Id, ScheduledPVE.StatusType.COMPLETED)
                    };
                    yield return this.WaitFor(updateList);

                    // ActiveSeasonFilter skips COMPLETED PVEs, so once that status is stored the
                    // finished season is no longer picked as active.
                    yield return StartCoroutine(InternalRefresh());
                }
            }
        }

        yield return rewards;
    }

    protected IEnumerator InternalSeasonRetirement()
    {
        bool result = false;
        Goal goal = _goalService.GetGoal(SeasonModeGoalId);
        if (goal != null)
        {
            // Retiring only records a season:retired stat on the goal; it changes neither the PVE
            // status nor ActiveSeason here.
            var retireOp = _goalService.UpdateProgress(goal, "season:retired", 1);
            yield return this.WaitFor(retireOp);
            result = retireOp.Value;
        }

        yield return result;
    }

    protected IEnumerator InternalRefresh()
    {
        // With more than one match an error is logged but the first result is still used.
        var results = _scheduledPVEService.GetScheduledPVEs(this.ActiveSeasonFilter);
        if (results.Length > 1)
            Debug.LogError("There are too many scheduled pves that meet the Active Season criteria.");

        if (results.Length > 0)
        {
            var seasonScheduledPVE = results[0];
            ActiveSeason = new Season(seasonScheduledPVE);
            // A PENDING season is moved to IN_PROGRESS the first time it is found; ActiveSeason
            // keeps the status it was built with.
            if (seasonScheduledPVE.Status == ScheduledPVE.StatusType.PENDING)
            {
                yield return this.WaitFor(_scheduledPVEService.SetScheduledPVEStatus(ActiveSeason.Id,
                                          ScheduledPVE.StatusType.IN_PROGRESS));
            }

            var goalProgress = _goalService.GetProgress(_goal);
            // A last reward at or after the season's creation means it was already paid, so the
            // PVE is marked COMPLETED; this covers a reward that went through before the status
            // change did.
            if (goalProgress != null && goalProgress.LastRewardedAt >= ActiveSeason.CreatedAt)
            {
                yield return this.WaitFor(_scheduledPVEService.SetScheduledPVEStatus(ActiveSeason.Id,
                                          ScheduledPVE.StatusType.COMPLETED));
            }
        }
        else
        {
            // With no matching PVE the season is cleared, which makes every season method fall
            // back to its empty result.
            ActiveSeason = null;
        }
    }

    protected bool ActiveSeasonFilter(ScheduledPVE scheduledPVE)
    {
        var seasonModeFilter = (scheduledPVE.Type == ScheduledPVEType.SEASON);
        // True for any status other than COMPLETED, so PENDING and IN_PROGRESS seasons both pass.
        var isFinished = (scheduledPVE.Status != ScheduledPVE.StatusType.COMPLETED);
        return seasonModeFilter && isFinished;
    }
}
