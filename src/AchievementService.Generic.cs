/*
 * Links achievement assets to goals and drives their unlocking from stat and goal events.
 * Initialize fills a map from goal id to achievement, and OnEnable subscribes to stat increments,
 * goal progress updates and incoming server messages. A stat increment is forwarded to the goal
 * service for each active achievement whose milestones track that stat. A goal update then reports
 * a percentage to the signed-in social providers and, when the award can be requested, starts a
 * coroutine that claims it, resets progress, raises AchievementCompleted and sends analytics
 * events. Every handler does nothing until IsReady is true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CoreExtensions;
using OBDALIA.Renrevel.Goals;
using OBDALIA.ObjectRegistry;
using OBDALIA.Social;
using OBDALIA.Utils;

using UnityEngine;

public class AchievementService<TLocalAccount> : AuthenticatedBaseService<TLocalAccount>, IAchievementService where TLocalAccount : OBDALIA.Renrevel.Account.BaseLocalAccount
{
    #region Dependencies
    [ObjectRegistryDependency]
    protected IGoalService _goalService;

    [ObjectRegistryDependency]
    protected StatRouter _stats;

    [ObjectRegistryDependency]
    protected ISocialNetworkService _socialNetworkService;

    [ObjectRegistryDependency]
    protected IServerMessageInbox _serverMessageInbox;

    [ObjectRegistryDependency]
    protected TC.Analytics.IAnalyticsService _analytics;

    [ObjectRegistryDependency]
    protected OBDALIA.Social.FacebookService _fbService;
    #endregion

    /// <summary>
    /// Keyed by Goal.Id and filled in Initialize; if two achievements share a goal, the later one
    /// overwrites the earlier.
    /// </summary>
    protected Dictionary<string, Achievement> _achievementsByGoalId;

    /// <summary>
    /// Raised only after the award request succeeds, and after the goal's progress has already been
    /// reset.
    /// </summary>
    public event Action<Achievement> AchievementCompleted;

    /// <summary>
    /// Assumes the registry has already injected the dependencies; each handler added here must be
    /// removed in OnDisable to stop events reaching a disabled service.
    /// </summary>
    public void OnEnable()
    {
        _stats.StatsIncremented += OnStatIncremented;
        _goalService.GoalProgressUpdated += OnGoalUpdated;
        _serverMessageInbox.NewMessagesReceived += OnNewMessagesReceived;
    }

    public void OnDisable()
    {
        _stats.StatsIncremented -= OnStatIncremented;
        _goalService.GoalProgressUpdated -= OnGoalUpdated;
        _serverMessageInbox.NewMessagesReceived -= OnNewMessagesReceived;
    }

    /// <summary>
    /// Only messages that arrive after the service is ready are hidden; earlier ones keep their
    /// visibility.
    /// </summary>
    protected void OnNewMessagesReceived(ServerMessage[] messages)
    {
        if (IsReady)
        {
            foreach (ServerMessage message in messages)
            {
                if (message.Type == "reward:achievement")
                {
                    // Hide achievement reward messages.
                    message.Hidden = true;
                }
            }
        }
    }

    /// <summary>
    /// For each active achievement, each incremented stat is passed on at most once. For example,
    /// amounts {kills: 3} and a goal with two milestones that both list kills give a single
    /// UpdateProgress(goal, "kills", 3), because of the break below.
    /// </summary>
    protected void OnStatIncremented(Dictionary<string, int> amounts)
    {
        if (!IsReady)
        {
            return;
        }

        // ActiveAchievements builds a new array on each access, so it is read once here rather
        // than per stat.
        foreach (Achievement achievement in ActiveAchievements)
        {
            Goal goal = achievement.Goal;
            foreach (var record in amounts)
            {
                string stat = record.Key;
                int amount = record.Value;
                foreach (GoalMilestone milestone in goal.Milestones)
                {
                    if (milestone.Criteria.ContainsKey(stat))
                    {
                        _goalService.UpdateProgress(goal, stat, amount);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Goals with no paired achievement are ignored.
    /// </summary>
    protected void OnGoalUpdated(Goal goal)
    {
        if (!IsReady)
        {
            return;
        }

        // Is this goal an achievement?
        if (_achievementsByGoalId.ContainsKey(goal.Id))
        {
            Achievement achievement = _achievementsByGoalId[goal.Id];

            // Report progress
            ReportProgress(achievement);

            // Attempt to complete the achievement
            if (_goalService.CanRequestAward(goal))
            {
                // Runs as a coroutine because claiming the award waits on an asynchronous request.
                StartCoroutine(CompleteAchievement(achievement));
            }
        }
    }

    /// <summary>
    /// Sends the same percentage and reveal flag to every authenticated provider that has an id for
    /// this achievement.
    /// </summary>
    protected void ReportProgress(Achievement achievement)
    {
        // Find out the percentage completed.
        GoalProgress progress = _goalService.GetProgress(achievement.Goal);
        // A stat with no recorded progress counts as zero.
        int value = 0;
        if (progress.StatValues.ContainsKey(achievement.Stat))
        {
            value = progress.StatValues[achievement.Stat];
        }
        // The float cast keeps the fraction, so a value of 1 against a requirement of 3 gives
        // 33.33 instead of 33.
        float percentage = 100 * (float)value / achievement.Requirement;

        // Is the goal completeable?
        bool mustReveal = _goalService.CanRequestAward(achievement.Goal);

        // Report to each provider.
        foreach (var provider in _socialNetworkService.GetAuthenticatedProviders())
        {
            if (achievement.ProviderIds.ContainsKey(provider.ProviderType))
            {
                provider.ReportProgress(achievement.ProviderIds[provider.ProviderType], percentage, mustReveal);
            }
        }
    }

    /// <summary>
    /// Exits quietly when either the achievement or its goal is missing.
    /// </summary>
    protected IEnumerator CompleteAchievement(Achievement achievement)
    {
        if (achievement == null)
        {
            yield break;
        }
        
        OBDALIA.Utils.Logger.Log("AchievementService.CompleteAchievement: " + achievement.Name);

        Goal goal = achievement.Goal;
        if (goal == null)
        {
            yield break;
        }

        // Request the reward.
        IAsyncOp<bool> awardRequest = _goalService.RequestAward(goal);
        // Value is read only after the operation finishes; a false result skips the reset, the
        // event and the tracking.
        yield return this.WaitFor(awardRequest);

        // If we were able to complete the goal, reset its progress and report it to the user.
        if (awardRequest.Value)
        {
            // Clearing progress lets the goal start counting again for its next period.
            _goalService.ResetProgress(goal);

            if (AchievementCompleted != null)
            {
                AchievementCompleted(achievement);
            }

            // Track the achievement.
            Dictionary<string, object> eventParams = new Dictionary<string, object>();
            eventParams["achievement_id"] = achievement.Id;
            eventParams["achievement_name"] = achievement.Name;

            _analytics.Track("achievement_completed", eventParams, true);
            _fbService.TrackEvent("fb_mobile_achievement_unlocked", eventParams, 1f);
        }
    }

    public Achievement GetAchievementByGoalId(string goalId)
    {
        if (!IsReady)
        {
            return null;
        }

        if (!this._achievementsByGoalId.ContainsKey(goalId))
        {
            return null;
        }

        return this._achievementsByGoalId[goalId];
    }

    /// <summary>
    /// Returns null before the service is ready. A goal is included when it is active, has progress
    /// and one of these holds: it was never rewarded; it was rewarded and has no Limits; or its
    /// period is not ONCE and the last reward came before the period start. For example, with a
    /// WEEK period, a reward 10 days before server time is included, but one 3 days before is not.
    /// A rewarded ONCE goal is never included.
    /// </summary>
    public Achievement[] ActiveAchievements
    {
        get
        {
            if (!IsReady)
            {
                return null;
            }

            List<Achievement> achievements = new List<Achievement>();

            foreach (var current in _achievementsByGoalId.Values)
            {
                var goal = current.Goal;
                if (goal != null)
                {
                    if (_goalService.IsActive(goal))
                    {
                        var progress = _goalService.GetProgress(goal);
                        if (progress != null)
                        {
                            // Is the achievement new?
                            if (progress.LastRewardedAt == DateTime.MinValue)
                            {
                                achievements.Add(current);
                            }
                            else if (goal.Limits != null)
                            {
                                // Is the goal within its period?
                                if (goal.Limits.Period != GoalPeriod.ONCE)
                                {
                                    DateTime periodStart = DateUtils.ServerTime;
                                    switch (goal.Limits.Period)
                                    {
                                        case GoalPeriod.DAY:
                                            periodStart = periodStart.AddDays(-1);
                                            break;
                                        case GoalPeriod.WEEK:
                                            periodStart = periodStart.AddDays(-7);
                                            break;
                                        case GoalPeriod.MONTH:
                                            periodStart = periodStart.AddMonths(-1);
                                            break;
                                        // Any other period keeps the current server time as the
                                        // start, so any earlier reward passes the check.
                                        default:
                                            break;
                                    }

                                    if (progress.LastRewardedAt < periodStart)
                                    {
                                        achievements.Add(current);
                                    }
                                }
                            }
                            else
                            {
                                achievements.Add(current);
                            }
                        }
                    }
                }
            }

            return achievements.ToArray();
        }
    }

    #region IService implementation

    /// <summary>
    /// Pairs every Achievement asset in the collection with its goal; assets without a goal are
    /// left out of the map and so never become active.
    /// </summary>
    protected override IEnumerator Initialize()
    {
        // Find any goals that are marked as achievements, and pair them accordingly
        _achievementsByGoalId = new Dictionary<string, Achievement>();
        foreach (Achievement achievement in ScriptableObjectCollection.GetContents<Achievement>())
        {
            Goal goal = achievement.Goal;

            // Pair the achievement to the goal
            if (goal != null)
            {
                _achievementsByGoalId[goal.Id] = achievement;
            }
        }

        // Yields a single frame so that Initialize stays a coroutine.
        yield return null;
    }

    #endregion
}
