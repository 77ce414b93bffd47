/*
 * Generic daily challenge layer on top of ObjectiveService that supplies the reward message type
 * and lists the currently enabled challenges sorted by Id. It raises DailyChallengeAwarded after
 * the base award handling and exposes PendingRewards through an explicit IDailyChallengeService
 * implementation.
 */
using JsonFx.Json;
using System;
using System.Collections.Generic;
using OBDALIA.Renrevel.Goals;
using OBDALIA.ObjectRegistry;
using TC.UnityUI.Messaging;
using OBDALIA.Utils;
using UnityEngine;

public abstract class DailyChallengeService<TServerMessage, TDailyChallenge> : ObjectiveService<TServerMessage, TDailyChallenge>, IDailyChallengeService<TServerMessage, TDailyChallenge> where TServerMessage : ServerMessage where TDailyChallenge : DailyChallenge
{
    /// <summary>
    /// Event fires when someone fulfills a daily challenge
    /// </summary>
    public event Action<TDailyChallenge> DailyChallengeAwarded;

    protected DailyChallengeService()
    {
    }

    protected override string RewardMessageType
    {
        get { return "reward:daily_quest"; }
    }

    /// <summary>
    /// Currently active challenges
    /// </summary>
    public TDailyChallenge[] CurrentChallenges
    {
        get
        {
            // Copying into a new list lets filtering and sorting run without touching the stored
            // objectives, and each call returns a fresh array.
            List<TDailyChallenge> challenges = new List<TDailyChallenge>(_objectivesByGoalId.Values);
            challenges = challenges.FindAll(x => x.IsEnabled);
            challenges.Sort((c1, c2) => c1.Id.CompareTo(c2.Id));

            return challenges.ToArray();
        }
    }

    protected override void OnObjectiveGoalAwarded(TDailyChallenge objective, GoalMilestone[] completedMilestones)
    {
        // The base handling finishes before any subscriber is notified.
        base.OnObjectiveGoalAwarded(objective, completedMilestones);

        // Dispatch event
        if (DailyChallengeAwarded != null)
            DailyChallengeAwarded(objective);
    }

    /// <summary>
    /// This explicit implementation is reachable only through the interface and returns the
    /// inherited PendingRewards.
    /// </summary>
    Dictionary<TDailyChallenge, TServerMessage[]> IDailyChallengeService<TServerMessage, TDailyChallenge>.PendingRewards
    {
        get
        {
            return PendingRewards;
        }
    }
}
