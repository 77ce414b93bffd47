/*
 * Exposes active achievements, lookup by goal ID, and an event raised on completion.
 */
using System;
using OBDALIA.ObjectRegistry;
using OBDALIA.Social;

public interface IAchievementService : IObjectRegistryClient, IService
{
    event Action<Achievement> AchievementCompleted;
    Achievement[] ActiveAchievements { get; }

    Achievement GetAchievementByGoalId(string goalId);
}
