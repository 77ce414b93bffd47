/*
 * Extends the base goal service with analytics for goal rewards and completed milestones. Rewards
 * are noticed through the server message inbox: when an accepted message names a known goal and
 * carries awards, a "goal_award_accepted" event is tracked. Milestone completion runs the base
 * handling first and then tracks "goal_milestone_completed". Both tracking methods build the same
 * kind of argument dictionary. They catch and log any exception so that a failure in analytics
 * does not spread to the caller.
 */
using System;
using System.Collections.Generic;
using TC.Analytics;
using TC.Data;
using OBDALIA.Renrevel;
using OBDALIA.Renrevel.Goals;
using OBDALIA.Renrevel.Pack;
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;

public class GoalService : GoalService<Account, ServerMessage>, IObjectRegistryClient, IService, IGoalService
{
    [ObjectRegistryDependency]
    protected IServerMessageInbox<ServerMessage> _serverMessageInbox;
    [ObjectRegistryDependency]
    protected IAnalyticsService _analytics;

    public GoalService()
    {
    }

    public void OnEnable()
    {
        _serverMessageInbox.AcceptedMessageProcessed += OnAcceptedMessageProcessed;
    }

    public void OnDisable()
    {
        _serverMessageInbox.AcceptedMessageProcessed -= OnAcceptedMessageProcessed;
    }

    /// <summary>
    /// Returns without tracking if the data, goal id, goal, reward or awards is missing. GetGoal
    /// returning null means the goal id is unknown here.
    /// </summary>
    protected void OnAcceptedMessageProcessed(ServerMessage message)
    {
        if (ReferenceEquals(message.Data, null) || string.IsNullOrEmpty(message.Data.GoalId))
        {
            return;
        }
        Goal goal = GetGoal(message.Data.GoalId);
        if (ReferenceEquals(goal, null) || ReferenceEquals(message.Data.GoalReward, null))
        {
            return;
        }
        GoalAward awards = message.Data.GoalReward.Awards;
        if (ReferenceEquals(awards, null))
        {
            return;
        }
        TrackGoalAwardAccepted(goal, awards);
    }

    /// <summary>
    /// Each pack series gets its own "pack_&lt;seriesId&gt;_count" key. Two awards for the same
    /// series overwrite that key but both add to the total. Packs (S1, 2) and (S1, 3) give
    /// pack_S1_count = 3 and pack_total_count = 5. Missing Currencies would throw, and the catch
    /// below logs it.
    /// </summary>
    protected void TrackGoalAwardAccepted(Goal goal, GoalAward awards)
    {
        try
        {
            Dictionary<string, object> args = new Dictionary<string, object>();
            args["goal_id"] = goal.Id;
            args["goal_type"] = goal.Type;
            args["currency_common"] = awards.Currencies.Common;
            int packCount = 0;
            if (!ReferenceEquals(awards.Packs, null))
            {
                foreach (PackAward packAward in awards.Packs)
                {
                    args["pack_" + packAward.CardSeriesId + "_count"] = packAward.Quantity;
                    packCount += packAward.Quantity;
                }
            }
            args["pack_total_count"] = packCount;
            _analytics.Track("goal_award_accepted", args, true);
        }
        catch (Exception e)
        {
            Logger.LogError("Error tracking goal awarded: " + e);
        }
    }

    /// <summary>
    /// The base handler runs first, so tracking happens after the milestone has been processed. A
    /// tracking failure cannot undo that processing.
    /// </summary>
    protected override void OnMilestoneCompleted(Goal goal, GoalMilestone milestone)
    {
        base.OnMilestoneCompleted(goal, milestone);
        TrackMilestoneCompleted(goal, milestone);
    }

    /// <summary>
    /// Builds the same arguments as TrackGoalAwardAccepted, plus milestone_id, from the milestone's
    /// own awards.
    /// </summary>
    protected void TrackMilestoneCompleted(Goal goal, GoalMilestone milestone)
    {
        try
        {
            Dictionary<string, object> args = new Dictionary<string, object>();
            args["goal_id"] = goal.Id;
            args["goal_type"] = goal.Type;
            args["milestone_id"] = milestone.Id;
            args["currency_common"] = milestone.Awards.Currencies.Common;
            int packCount = 0;
            if (!ReferenceEquals(milestone.Awards.Packs, null))
            {
                foreach (PackAward packAward in milestone.Awards.Packs)
                {
                    args["pack_" + packAward.CardSeriesId + "_count"] = packAward.Quantity;
                    packCount += packAward.Quantity;
                }
            }
            args["pack_total_count"] = packCount;
            _analytics.Track("goal_milestone_completed", args, true);
        }
        catch (Exception e)
        {
            Logger.LogError("Error tracking milestone completed: " + e);
        }
    }
}
