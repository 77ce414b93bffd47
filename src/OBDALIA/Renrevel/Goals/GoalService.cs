using CoreExtensions;
#pragma warning disable 168

namespace OBDALIA.Renrevel.Goals
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using UnityEngine;

    using OBDALIA.ObjectRegistry;
    using OBDALIA.Renrevel;
    using OBDALIA.Renrevel.Account;
    using OBDALIA.Utils;
    using TC.Serialization;
    using TC.Data;
    using TC.Logging;

    /// <summary>
    /// Handles the client-side aspects of game goals. 
    /// The most important goal methods are UpdateProgress and RequestAward.
    /// When UpdateProgress is called the server updates the current user's 
    /// goal progress, updates his/her account with any goal rewards and returns 
    /// the aggregate goal progress and account update to the client. On the 
    /// other hand, when RequestAward is called the server determines the 
    /// user's current progress towards the goal and validates against what 
    /// the server expects. Anyone changing the client will mismatch the server,
    /// and the submitted progress will be ignored in favour of the server's 
    /// calculated progress. If the goal is complete, the server will then 
    /// rewards the user for completing the goal.
    /// </summary>
    public class GoalService<TLocalAccount, TServerMessage>
        : AuthenticatedBaseService<TLocalAccount>, ObjectRegistry.IService, IGoalService
            where TLocalAccount : BaseLocalAccount
            where TServerMessage : ServerMessage
    {
        [ObjectRegistryDependency]
        protected IGoalClient _goalClient;

        [ObjectRegistryDependency]
        protected IStaticDataService _staticData;

        [ObjectRegistryDependency("JsonFx")]
        protected ISerializer _serializer;

        /// <summary>
        /// Null until Initialize runs. GetGoals and GetGoal then return null.
        /// </summary>
        protected Dictionary<string, Goal> _goals;

        /// <summary>
        /// Keyed by goal Id. A goal with no entry counts as disabled.
        /// </summary>
        protected Dictionary<string, GoalProgress> _goalProgress;

        /// <summary>
        /// Triggered when the user’s goal progress is updated.
        /// </summary>
        public event Action<Goal> GoalProgressUpdated;

        /// <summary>
        /// Triggered when a milestone is reached and a reward is awarded.
        /// </summary>
        public event Action<Goal, GoalMilestone[]> GoalAwarded;

        /// <summary>
        /// Triggered when a goal's progress has been reset.
        /// </summary>
        public event Action<Goal> GoalProgressReset;

        /// <summary>
        /// Returns the list currently available goals.
        /// </summary>
        /// <param name="goalFilter">If not null, this filter is used to filter the list of goals returned</param>
        /// <returns></returns>
        public Goal[] GetGoals(Predicate<Goal> goalFilter)
        {
            if (_goals == null)
                return null;

            var goals = new List<Goal>(_goals.Values);
            if (goalFilter == null)
                return goals.ToArray();

            return goals.FindAll(goalFilter).ToArray();
        }

        /// <summary>
        /// Returns a goal with the specified id or null if no such goal exists.
        /// </summary>
        public Goal GetGoal(string id)
        {
            if (_goals == null || !_goals.ContainsKey(id))
                return null;

            return _goals[id];
        }

        /// <summary>
        /// Gets the goal progress for the given goal.
        /// </summary>
        /// <param name="goal">The goal to get progress for.</param>
        /// <returns>The GoalProgress object containing the goal's progress or null if no goal progress exists for the given goal.</returns>
        public GoalProgress GetProgress(Goal goal)
        {
            if ((goal == null) || (_goalProgress == null) || !_goalProgress.ContainsKey(goal.Id))
                return null;

            return _goalProgress[goal.Id];
        }

        /// <summary>
        /// Is the goal currently available to the player in a user interface?
        /// </summary>
        public bool IsEnabled(Goal goal)
        {
            var progress = GetProgress(goal);
            if (progress == null)
                return false;

            var now = DateUtils.ServerTime;

            // DateTime.MinValue means no bound. StartAt is inclusive and EndAt is exclusive.
            if ((goal.StartAt > DateTime.MinValue) && (now < goal.StartAt))
                return false;

            if ((goal.EndAt > DateTime.MinValue) && (now >= goal.EndAt))
                return false;

            return true;
        }

        /// <summary>
        /// Is this goal active and interactive in a user interface?
        /// Active goals can be progressed and awarded.
        /// </summary>
        public bool IsActive(Goal goal)
        {
            if (!IsEnabled(goal))
                return false;

            if (goal.Limits == null)
                return true;

            var period = goal.Limits.Period;
            if (period == GoalPeriod.NONE)
                return true;

            var progress = GetProgress(goal);
            if (progress == null)
                return false;

            // Never rewarded: active under any period, including ONCE.
            if (progress.LastRewardedAt == DateTime.MinValue)
                return true;

            if (period == GoalPeriod.ONCE)
                return false;

            // Midnight at the start of tomorrow, moved back by one period. At 15:00 on day D,
            // DAILY gives D 00:00, so a reward at D 09:00 keeps the goal inactive and a reward at
            // D-1 23:00 does not. WEEKLY gives D-6 00:00.
            var exclusionTime = DateUtils.ServerTime.AddDays(1.0).Date;
            switch (period)
            {
                case GoalPeriod.DAILY: exclusionTime = exclusionTime.AddDays(-1.0); break;
                case GoalPeriod.WEEKLY: exclusionTime = exclusionTime.AddDays(-7.0); break;
                case GoalPeriod.MONTHLY: exclusionTime = exclusionTime.AddMonths(-1); break;
            }

            // A reward at exactly the cut-off time counts as belonging to the earlier period.
            return progress.LastRewardedAt <= exclusionTime;
        }

        /// <summary>
        /// Can the user request an award for this goal?
        /// </summary>
        /// <param name="goal">The goal to check for pending awards.</param>
        /// <returns>true if a milestone of the goal is complete for the current progress.</returns>
        public bool CanRequestAward(Goal goal)
        {
            if (goal == null)
                return false;

            // A goal without progress is checked against an empty stat map, so only milestones
            // complete with no stats pass.
            var statValues = (GetProgress(goal) != null) ? GetProgress(goal).StatValues : new Dictionary<string, int>();
            foreach (var milestone in goal.Milestones)
            {
                if (milestone.IsComplete(statValues))
                    return true;
            }

            return false;
        }

        protected override IEnumerator Initialize()
        {
            // Goal definitions come from the data cache. Only progress is fetched from the server.
            _goals = DataCache.Find<Goal>().ToMap();
            _goalProgress = new Dictionary<string, GoalProgress>();

            var call = _goalClient.GetGoalProgress(null, null);
            yield return this.WaitFor(call);

            // Any server error aborts initialization, leaving _goalProgress empty.
            if (call.HasError)
                throw new Exception("Unable to load goal progress from server.");

            var progressData = call.Response.Progress;
            foreach (var progress in progressData)
            {
                // Progress for goal ids missing from the data cache is dropped, so every loaded
                // progress entry has a matching goal.
                if (_goals.ContainsKey(progress.GoalId))
                    _goalProgress[progress.GoalId] = progress;
            }
        }

        /// <summary>
        /// Updates the goal with the specified statistic with the given amount.
        /// </summary>
        /// <param name="goal">Goal.</param>
        /// <param name="stat">The key of the stat.</param>
        /// <param name="amount">The amount of increment to apply to the goal.</param>
        /// <returns>IAsyncOp.</returns>
        public IAsyncOp<bool> UpdateProgress(Goal goal, string stat, int amount)
        {
            return UpdateProgress(goal, new Dictionary<string, int> { { stat, amount } });
        }

        /// <summary>
        /// Updates the goal with the specified statistics with the given amounts.
        /// </summary>
        /// <param name="goal">Goal.</param>
        /// <param name="statValues">The map of statistics to amounts to apply to the goal. If the amount is non-zero it will be applied to the goal.</param>
        /// <returns>IAsyncOp.</returns>
        public IAsyncOp<bool> UpdateProgress(Goal goal, Dictionary<string, int> statValues)
        {
            return this.AsyncOp<bool>(UpdateGoalProgressCo(goal, statValues));
        }

        protected IEnumerator UpdateGoalProgressCo(Goal goal, Dictionary<string, int> statValues)
        {
            // A goal that is null, has no loaded progress, or is outside its time window is left
            // untouched and no call is made.
            if (IsEnabled(goal))
            {
                // update goal progress
                var progressMade = false;

                foreach (var milestone in goal.Milestones)
                {
                    foreach (var criteria in milestone.Criteria)
                    {
                        // Only a non-zero amount for a stat named by some milestone criterion or
                        // by StatReset leads to a server call. Other stats are neither sent nor
                        // stored.
                        if (statValues.ContainsKey(criteria.Key) && (statValues[criteria.Key] != 0))
                        {
                            progressMade = true;
                            break;
                        }
                    }
                }

                if (!progressMade && (goal.StatReset != null))
                {
                    foreach (var stat in goal.StatReset)
                    {
                        if (statValues.ContainsKey(stat.Key) && (statValues[stat.Key] != 0))
                        {
                            progressMade = true;
                            break;
                        }
                    }
                }

                if (progressMade)
                {
                    // Taken before the server call so the difference below holds only the
                    // milestones this update newly reached.
                    var completedMilestones = goal.GetCompletedMilestones(GetProgress(goal));
                    var call = _goalClient.UpdateGoalProgress(goal.Id, statValues, false, false, null, null);
                    yield return this.WaitFor(call);

                    if (!call.HasError)
                    {
                        // Replaces the local entry with the server's aggregate progress rather
                        // than adding statValues locally.
                        _goalProgress[goal.Id] = call.Response.Progress;

                        if (GoalProgressUpdated != null)
                            GoalProgressUpdated(goal);

                        // Milestones already complete before the update are removed, so
                        // OnMilestoneCompleted fires once per milestone reached here.
                        var newMilestones = new HashSet<GoalMilestone>(goal.GetCompletedMilestones(call.Response.Progress));
                        newMilestones.ExceptWith(completedMilestones);

                        foreach (var milestone in newMilestones)
                        {
                            OnMilestoneCompleted(goal, milestone);
                        }
                    }

                    yield return call.HasResponse;
                }
            }
        }

        /// <summary>
        /// Resets the goal's stored progress to zero.
        /// </summary>
        /// <param name="goal">The goal whose progress is reset.</param>
        /// <returns>true if the progress was reset.</returns>
        public IAsyncOp<bool> ResetProgress(Goal goal)
        {
            return this.AsyncOp<bool>(ResetProgressCoroutine(goal));
        }

        protected IEnumerator ResetProgressCoroutine(Goal goal)
        {
            // The reset flag set and no stats, so the server clears progress instead of adding to
            // it.
            var call = _goalClient.UpdateGoalProgress(goal.Id, null, false, true, null, null);
            yield return this.WaitFor(call);
            if (!call.HasError)
            {
                _goalProgress[goal.Id] = call.Response.Progress;

                if (GoalProgressReset != null)
                    GoalProgressReset(goal);
            }

            yield return call.HasResponse;
        }

        /// <summary>
        /// Requests the server to grant the goal's award if appropriate.
        /// </summary>
        /// <param name="goal">The goal for which to request the award.</param>
        /// <returns>true if a new award was granted for the current progress.</returns>
        public IAsyncOp<bool> RequestAward(Goal goal)
        {
            return this.AsyncOp<bool>(RequestAwardCoroutine(goal));
        }

        protected IEnumerator RequestAwardCoroutine(Goal goal)
        {
            // Computed from locally held progress. The same array goes to GoalAwarded even though
            // the server decides the reward from its own progress.
            var completedMilestones = goal.GetCompletedMilestones(GetProgress(goal));
            // With no completed milestone the server is not called and the result is false.
            if (completedMilestones.Length > 0)
            {

                // The award flag set and no stats, so the server judges completion from its own
                // stored progress.
                var call = _goalClient.UpdateGoalProgress(goal.Id, null, true, false, null, null);
                yield return this.WaitFor(call);

                if (!call.HasError)
                {
                    _goalProgress[goal.Id] = call.Response.Progress;

                    if (GoalAwarded != null)
                        GoalAwarded(goal, completedMilestones);
                }

                yield return call.HasResponse;
            }
            else
            {
                yield return false;
            }
        }

        /// <summary>
        /// Hook for subclasses; called once for each newly completed milestone after
        /// GoalProgressUpdated has fired.
        /// </summary>
        protected virtual void OnMilestoneCompleted(Goal goal, GoalMilestone milestone)
        {
        }
    }
}
