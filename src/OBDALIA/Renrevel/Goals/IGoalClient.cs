/*
 * Goal progress API client and its enums for comparison operators, goal periods and goal types.
 * GetGoalProgress fetches one goal by id or all goals. UpdateGoalProgress sends named integer
 * values with award and reset flags.
 */
using System;
using System.Collections.Generic;

namespace OBDALIA.Renrevel.Goals
{
    public enum ComparisonOperator
    {
        LT,
        LTE,
        EQ,
        GTE,
        GT
    }

    public enum GoalPeriod
    {
        NONE,
        ONCE,
        DAILY,
        WEEKLY,
        MONTHLY,
        /// <summary>
        /// DAY, WEEK and MONTH are aliases, so GoalPeriod.DAY == GoalPeriod.DAILY is true, and
        /// calling ToString on either may return either name.
        /// </summary>
        DAY = DAILY, WEEK = WEEKLY, MONTH = MONTHLY
    }

    public enum GoalType
    {
        DAILY_QUEST,
        LEAGUE_CHALLENGE,
        RANKED_MATCH,
        ACHIEVEMENT,
        SEASON,
        ARENA
    }

    // Interface methods that query the goal API
    public interface IGoalClient
    {
        IAsyncAPICall<GoalResponse> GetGoalProgress(string id, Action<GoalResponse> callback, Action<APIError> errorCallback);
        IAsyncAPICall<GoalsResponse> GetGoalProgress(Action<GoalsResponse> callback, Action<APIError> errorCallback);
        /// <summary>
        /// values maps string keys to integer amounts for one goal; award and reset are passed as
        /// independent flags.
        /// </summary>
        IAsyncAPICall<GoalResponse> UpdateGoalProgress(string id, Dictionary<string, int> values, bool award, bool reset, Action<GoalResponse> callback, Action<APIError> errorCallback);
    }
}
