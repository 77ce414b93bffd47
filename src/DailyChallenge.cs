using System;
using JsonFx.Json;
using OBDALIA.Utils;

public class DailyChallenge : OBDALIA.Renrevel.Goals.Objective
{
    public DailyChallenge()
    {

    }

    /// <summary>
    /// Calendar day this challenge is active on
    /// </summary>
    public DayOfWeek Day { get; protected set; }

    /// <summary>
    /// True if challenge is enabled and today (server time) is its day
    /// </summary>
    [JsonIgnore]
    public override bool IsEnabled
    {
        get
        {
            // Both checks read the same server clock, so a challenge drops out exactly when the
            // server day changes.
            return base.IsEnabled && DateUtils.ServerTime.DayOfWeek == Day;
        }
    }

    /// <summary>
    /// True if challenge is active and has not been rewarded yet today
    /// </summary>
    [JsonIgnore]
    public override bool IsActive
    {
        get
        {
            // Rewarded only if the last reward came before today's server midnight, so a challenge
            // can pay out once per server day.
            return base.IsActive && _goalService.GetProgress(Goal).LastRewardedAt < DateUtils.ServerTime.Date;
        }
    }

    /// <summary>
    /// Time remaining until the end of the current server day
    /// </summary>
    [JsonIgnore]
    public TimeSpan TimeLeft
    {
        get
        {
            DateTime today = DateUtils.ServerTime.Date;
            // Measured from the next server midnight, e.g. at 22:15:30 this gives 01:44:30.
            return today.AddDays(1d).Subtract(DateUtils.ServerTime);
        }
    }

    /// <summary>
    /// Remaining time formatted as hh:mm:ss
    /// </summary>
    [JsonIgnore]
    public string TimeLeftString
    {
        get
        {
            TimeSpan timeLeft = TimeLeft;
            // Hours come from TotalHours rather than Hours, so a span of a full day still shows 24
            // instead of wrapping to 00.
            return string.Format("{0:00}:{1:00}:{2:00}", (int)Math.Floor(timeLeft.TotalHours), timeLeft.Minutes, timeLeft.Seconds);
        }
    }
}
