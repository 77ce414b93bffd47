/*
 * Specializes the daily challenge service for ServerMessage and DailyChallenge, and reports
 * awarded challenges to analytics. When a goal is awarded, the generic base handling runs first,
 * including the DailyChallengeAwarded event. A tracking event is then built from the challenge and
 * its completed milestones and sent through the injected analytics service.
 */
using Common.Cards;
using JsonFx.Json;
using System;
using System.Collections.Generic;
using TC.Analytics;
using TC.Avatar;
using TC.CCG.Card;
using OBDALIA.Renrevel;
using OBDALIA.Renrevel.Goals;
using OBDALIA.Renrevel.Player;
using OBDALIA.ObjectRegistry;
using TC.Reward;
using TC.UnityUI.Messaging;
using OBDALIA.Utils;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class DailyChallengeService : DailyChallengeService<ServerMessage, DailyChallenge>, IDailyChallengeService
{
    [ObjectRegistryDependency]
    protected IAnalyticsService _analytics;

    public DailyChallengeService()
    {
    }

    protected override void OnObjectiveGoalAwarded(DailyChallenge challenge, GoalMilestone[] completedMilestones)
    {
        base.OnObjectiveGoalAwarded(challenge, completedMilestones);

        // Tracking runs after the base call, so subscribers are notified of the award even if
        // tracking throws.
        TrackDailyChallengeAwarded(challenge, completedMilestones);
    }

    protected void TrackDailyChallengeAwarded(DailyChallenge challenge, GoalMilestone[] completedMilestones)
    {
        // Any exception while building or sending the event is caught and logged, so an analytics
        // failure does not propagate out of award handling.
        try
        {
            Dictionary<string, object> eventData = new Dictionary<string, object>();

            eventData["challenge_id"] = challenge.Id;
            eventData["goal_id"] = challenge.Goal.Id;
            eventData["goal_type"] = challenge.Goal.Type;

            // Calculate and set reward data
            int currencyCommonTotal = 0;
            // Pack quantities are summed per card series id across all milestones. For example,
            // A×2 and A×1 in one milestone plus B×3 in another give A=3 and B=3.
            Dictionary<string, int> packCounts = new Dictionary<string, int>();
            foreach (GoalMilestone milestone in completedMilestones)
            {
                currencyCommonTotal += milestone.Awards.Currencies.Common;

                // Milestones without packs still count toward the common currency total.
                if (milestone.Awards.Packs != null)
                {
                    foreach (PackAward pack in milestone.Awards.Packs)
                    {
                        if (!packCounts.ContainsKey(pack.CardSeriesId))
                            packCounts[pack.CardSeriesId] = 0;

                        packCounts[pack.CardSeriesId] += pack.Quantity;
                    }
                }
            }

            eventData["currency_common"] = currencyCommonTotal;

            int packCountTotal = 0;
            foreach (KeyValuePair<string, int> entry in packCounts)
            {
                eventData["pack_" + entry.Key + "_count"] = entry.Value;
                packCountTotal += entry.Value;
            }

            eventData["pack_total_count"] = packCountTotal;

            // Add uniform event data fields
            eventData["challenge_day"] = challenge.Day;

            // Track event
            _analytics.Track("daily_challenge_awarded", eventData, sendToServer: true);
        }
        catch (Exception e)
        {
            OBDALIA.Utils.Logger.LogError("Error while tracking daily challenge reward: " + e);
        }
    }
}
