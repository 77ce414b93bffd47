/*
 * Tracks the single league-challenge goal active in server time, feeds matching stat increments
 * into its progress and claims its award once complete. Initialize picks the goal with
 * ActiveChallengeFilter, wraps it in a LeagueChallenge and rewards it at once if already complete.
 * It then passes the existing inbox messages through the new-message handler. After OnEnable
 * subscribes the handlers, stat increments update goal progress, and progress on this goal starts
 * RewardActiveChallenge. New messages for this goal are marked hidden. Each handler does nothing
 * until the service is ready and a challenge is set.
 */
using System;
using System.Collections;
using System.Linq;
using CoreExtensions;
using OBDALIA.Renrevel;
using OBDALIA.Renrevel.Account;
using OBDALIA.Renrevel.Goals;
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;
using UnityEngine;

public class LeagueChallengeService<TLocalAccount> : AuthenticatedBaseService<TLocalAccount>,
    ILeagueChallengeService
    where TLocalAccount : BaseLocalAccount
{
    /// <summary>
    /// The three dependencies are filled by the object registry; the handlers use them without null
    /// checks.
    /// </summary>
    [ObjectRegistryDependency]
    protected IGoalService _goalService;

    [ObjectRegistryDependency]
    protected StatRouter _stats;

    [ObjectRegistryDependency]
    protected IServerMessageInbox _serverMessageInbox;

    public LeagueChallenge ActiveChallenge { get; protected set; }

    /// <summary>
    /// Returns the reset operation, or null when not ready or no challenge is active, so callers
    /// must handle null.
    /// </summary>
    public IAsyncOp<bool> RetireChallenge()
    {
        if (IsReady && ActiveChallenge != null)
        {
            var goal = _goalService.GetGoal(ActiveChallenge.Id);
            var resetPromise = _goalService.ResetProgress(goal);
            return resetPromise;
        }

        return null;
    }

    public ServerMessage ActiveChallengeRewardMessage
    {
        // The first active reward message whose GoalId matches the active challenge, or null.
        get { return !IsReady || ActiveChallenge == null ? null : AllChallengeRewardMessages.FirstOrDefault(x => x.Data.GoalId == ActiveChallenge.Id); }
    }

    public ServerMessage[] AllChallengeRewardMessages
    {
        // Before ready this gives an empty array rather than null, so callers can always iterate
        // it.
        get { return !IsReady ? new ServerMessage[0] : _serverMessageInbox.FindActiveMessages(x => x.Type == "reward:league_challenge"); }
    }

    public void OnEnable()
    {
        _stats.StatsIncremented += OnStatIncremented;
        _goalService.GoalProgressUpdated += OnGoalUpdated;
        _serverMessageInbox.NewMessagesReceived += OnNewMessagesReceived;
    }

    /// <summary>
    /// Unsubscribes exactly the handlers OnEnable added; the two lists must stay in step.
    /// </summary>
    public void OnDisable()
    {
        _stats.StatsIncremented -= OnStatIncremented;
        _goalService.GoalProgressUpdated -= OnGoalUpdated;
        _serverMessageInbox.NewMessagesReceived -= OnNewMessagesReceived;
    }

    protected override IEnumerator Initialize()
    {
        var filteredGoals = _goalService.GetGoals(ActiveChallengeFilter);
        // More than one match is only logged; the first goal is still used.
        if (filteredGoals.Length > 1)
        {
            Debug.LogError("There are too many goals that meet the League Challenge criteria.");
        }

        var challengeGoal = filteredGoals.Length > 0 ? filteredGoals[0] : null;

        if (challengeGoal != null)
        {
            var challenge = new LeagueChallenge(challengeGoal);
            ActiveChallenge = challenge;
            if (ActiveChallenge.IsComplete)
            {
                // A challenge already complete at start is rewarded before Initialize finishes.
                yield return this.StartAndWaitFor(RewardActiveChallenge());
            }

            // Existing inbox messages go through the same handler used for newly received ones.
            OnNewMessagesReceived(_serverMessageInbox.ActiveMessages);
        }
        else
        {
            Debug.LogError("There is an issue getting the League Challenge goal.");
        }
    }

    protected void OnStatIncremented(System.Collections.Generic.Dictionary<string, int> amounts)
    {
        if (!IsReady || ActiveChallenge == null)
        {
            return;
        }

        var goal = _goalService.GetGoal(ActiveChallenge.Id);
        if (goal != null && !ActiveChallenge.IsComplete)
        {
            foreach (var each in amounts)
            {
                var key = each.Key;
                var amount = each.Value;
                // The break stops at the first milestone naming the key, so each key updates
                // progress once per event. For amounts {points: 5} and two milestones listing
                // points, UpdateProgress is called once with 5.
                foreach (var milestone in goal.Milestones)
                {
                    if (milestone.Criteria.ContainsKey(key))
                    {
                        _goalService.UpdateProgress(goal, key, amount);
                        break;
                    }
                }
            }
        }
    }

    protected void OnGoalUpdated(Goal goal)
    {
        if (!IsReady || ActiveChallenge == null)
        {
            return;
        }

        // Updates for other goals, or for an unfinished challenge, are ignored.
        if (goal.Id == ActiveChallenge.Id && ActiveChallenge.IsComplete)
        {
            StartCoroutine(RewardActiveChallenge());
        }
    }

    protected void OnNewMessagesReceived(ServerMessage[] messages)
    {
        if (!IsReady || ActiveChallenge == null)
        {
            return;
        }

        foreach (var each in messages)
        {
            if (each.Data.GoalId == ActiveChallenge.Id)
            {
                // The message is marked hidden, not removed from the inbox.
                each.Hidden = true;
            }
        }
    }

    protected IEnumerator RewardActiveChallenge()
    {
        var goal = _goalService.GetGoal(ActiveChallenge.Id);
        if (goal == null)
        {
            yield break;
        }

        // A complete challenge is skipped if it is already rewarded or not rewardable; Initialize
        // and OnGoalUpdated both rely on this check.
        if (ActiveChallenge.IsComplete && !ActiveChallenge.Rewarded && ActiveChallenge.Rewardable)
        {
            var awardRequest = _goalService.RequestAward(goal);
            yield return this.WaitFor(awardRequest);
        }
    }

    protected bool ActiveChallengeFilter(Goal goal)
    {
        var onType = goal.Type == GoalType.LEAGUE_CHALLENGE;
        // The window is half-open: a goal starting exactly now counts, one ending exactly now does
        // not.
        var inTimeframe = goal.StartAt <= DateUtils.ServerTime &&
                          goal.EndAt > DateUtils.ServerTime;
        return onType && inTimeframe;
    }
}
