/*
 * Looks up goals by filter or ID, reads progress and state checks, and sends progress updates,
 * awards and resets as IAsyncOp calls, raising events for progress updates, awards with
 * milestones, and resets.
 */
using System;
using System.Collections.Generic;
using OBDALIA.Renrevel.Goals;
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;

/// <summary>
/// Interface for accessing goals.
/// </summary>
public interface IGoalService : IObjectRegistryClient, IService
{
    event Action<Goal> GoalProgressUpdated;
    event Action<Goal, GoalMilestone[]> GoalAwarded;
    event Action<Goal> GoalProgressReset;

    Goal[] GetGoals(Predicate<Goal> goalFilter);
    Goal GetGoal(string id);
    GoalProgress GetProgress(Goal goal);

    bool CanRequestAward(Goal goal);
    bool IsEnabled(Goal goal);
    bool IsActive(Goal goal);

    IAsyncOp<bool> UpdateProgress(Goal goal, string stat, int amount);
    /// <summary>
    /// Dictionary overload sends several stat amounts in one call.
    /// </summary>
    IAsyncOp<bool> UpdateProgress(Goal goal, Dictionary<string, int> statValues);
    IAsyncOp<bool> RequestAward(Goal goal);
    IAsyncOp<bool> ResetProgress(Goal goal);
}
