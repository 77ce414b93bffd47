using System;
using System.Collections.Generic;
using System.Linq;
using TC.Data;
using TC.Data.Serialization;
using OBDALIA.Renrevel.Goals;
using OBDALIA.ObjectRegistry;
using UnityEngine;

/// <summary>
/// This is the class that will be in charge of managing the League Challenge.
/// </summary>
public class LeagueChallenge
{
  /// <summary>
  /// Stat ids
  /// </summary>
  public const string WINID = "match:league_challenge:win";
  public const string LOSSID = "match:league_challenge:loss";

  /// <summary> 
  /// Magic constants
  /// </summary>
  public const int TARGETWINS = 30;
  public const int MINIMUMWINS = 10;
  public const int MAXIMUMLOSSES = 3;

  protected IGoalService _goalService;

  /// <summary>
  /// Used to query the team to be faced in the next match given the current wincount
  /// </summary>
  public Schedule TeamSchedule;
  /// <summary>
  /// Reward tiers of this goal
  /// </summary>
  public List<RewardTier> RewardTiers;
  public RewardTier FlawlessBonus;

  /// <summary>
  /// Goal that is handling this class
  /// </summary>
  protected OBDALIA.Renrevel.Goals.Goal _goal;

  /// <summary>
  /// Generic constructor that takes the goal object from goal service and builds the data needed.
  /// The idea is to build thin wrappers around Goal for the different types of goals the server will
  /// provide 
  /// </summary>
  /// <param name="goal">TC.Renrevel.Goal</param>
  public LeagueChallenge(OBDALIA.Renrevel.Goals.Goal goal)
  {
    _goal = goal;
    _goalService = OBDALIA.ObjectRegistry.Registry.Find<IGoalService>();

    Id = goal.Id;
    Description = goal.Description;
    StartAt = goal.StartAt;
    EndAt = goal.EndAt;

    // Get the schedule
    foreach (var schedule in DataCache.Find<Schedule>())
    {
      // The first cached schedule with this challenge id wins; with none, TeamSchedule stays null
      // and the opponent getters would throw.
      if (schedule.ChallengeId == Id)
      {
        TeamSchedule = schedule;
        break;
      }
    }
    // Reward tiers
    RewardTiers = new List<RewardTier>();
    foreach (var milestone in goal.Milestones)
    {
      var tier = new RewardTier(milestone);
      // At most one flawless tier is kept; a later flawless milestone replaces an earlier one and
      // never joins RewardTiers.
      if (tier.Flawless)
      {
        FlawlessBonus = tier;
      } else {
        RewardTiers.Add(new RewardTier(milestone));
      }
    }
    // Do a sanity check, there should be 3 reward tiers besides the flawless bonus
    if (RewardTiers.Count != 3)
    {
      Debug.LogError("Unexpected setup in League Challenge goal rewards. ID [" + this.Id + "]");
    }
  }

  /// <summary>
  /// generic getters exposed directly
  /// </summary>
  public string Id
  {
    get; protected set;
  }
  public string Description
  {
    get; protected set;
  }
  public DateTime StartAt
  {
    get; protected set;
  }
  public DateTime EndAt
  {
    get; protected set;
  }

  public DateTime LastRewardedAt
  {
    get { return _goalService.GetProgress(_goal).LastRewardedAt; }
  }

  /// <summary>
  /// Was this reward claimed
  /// </summary>
  public bool Rewarded
  {
    // A reward stamp from before this goal's start counts as not claimed, so older payouts do not
    // carry over.
    get { return LastRewardedAt >= StartAt; }
  }
  /// <summary>
  /// Is this goal complete to be able to be rewarded
  /// </summary>
  public bool Rewardable
  {
    // Payout only needs the minimum wins; losses and completion are not checked here.
    get { return WinCount >= MINIMUMWINS; }
  }

  /// <summary>
  /// win count
  /// </summary>
  public int WinCount
  {
    get { return GetStatValue(WINID); }
  }

  /// <summary>
  /// loss count
  /// </summary>
  public int LossCount
  {
    get { return GetStatValue(LOSSID); }
  }
  /// <summary>
  /// The team that was last faced
  /// </summary>
  public Schedule.TeamConfiguration PreviousOpponent
  {
    get
    {
      Schedule.TeamConfiguration toReturn = null;
      if (!IsComplete && WinCount != 0)
      {
        // Teams is indexed by win count, so entry n is the opponent faced after n wins; one win
        // means index 0 was the last opponent.
        toReturn = TeamSchedule.Teams[WinCount - 1];
      }
      return toReturn;
    }
  }

  /// <summary>
  /// The team to be faced next round
  /// </summary>
  public Schedule.TeamConfiguration NextOpponent
  {
    get
    {
      Schedule.TeamConfiguration toReturn = null;
      if (!IsComplete)
      {
        // While the challenge is open the win count stays below TARGETWINS, so Teams must hold at
        // least 30 entries or this index runs past the end.
        toReturn = TeamSchedule.Teams[WinCount];
      }
      return toReturn;
    }
  }

  /// <summary>
  /// Controls whether the challenge is over or not
  /// </summary>
  public bool IsComplete
  {
    get
    {
      int win_count = WinCount;
      int loss_count = LossCount;

      // Counts above the limits only log; the challenge still reads as complete and no value is
      // clamped.
      if (win_count > TARGETWINS || loss_count > MAXIMUMLOSSES)
      {
        Debug.LogError("WinCount[" + win_count + "] or LossCount[" + loss_count + "] of League challenge is too high.");
      }
      // Reaching either limit ends the challenge, e.g. 30 wins, or 3 losses at any win count.
      return (win_count >= TARGETWINS || loss_count >= MAXIMUMLOSSES);
    }
  }

  /// <summary>
  /// Gets the stat value of a given stat ID, defaults to 0
  /// </summary>
  /// <param name="statId"></param>
  /// <returns>int</returns>
  protected int GetStatValue(string statId)
  {
    int value = 0;
    var stat_values = _goalService.GetProgress(_goal)?.StatValues ?? new Dictionary<string, int>();
    
    // A stat missing from progress reads as 0, so a fresh challenge has no wins and no losses.
    if (stat_values.ContainsKey(statId))
    {
      value = stat_values[statId];
    }

    return value;
  }

  // Tracks the reward tier thresholds
  public class RewardTier
  {
    public RewardTier(GoalMilestone milestone)
    {
      Value = milestone.Awards.Currencies.Common;
      try
      {
        // Only the first criterion of each stat is read; a missing stat key leaves the tier's
        // counts at 0 and Flawless false.
        var win_goal = milestone.Criteria[WINID][0];
        var loss_goal = milestone.Criteria[LOSSID][0];
        WinCount = win_goal.Value;
        LossCount = loss_goal.Value;
        // Flawless needs a loss criterion of exactly zero; a bound such as "at most 0" does not
        // qualify.
        Flawless = (loss_goal.Value == 0 && loss_goal.Op == ComparisonOperator.EQ);
      }
      catch (System.Collections.Generic.KeyNotFoundException e)
      {
        Debug.LogError("Unexpected setup in League Challenge goal rewards.\n" + e.Message);
      }
    }

    public int WinCount
    {
      get; protected set;
    }

    public int LossCount
    {
      get; protected set;
    }

    public int Value
    {
      get; protected set;
    }

    public bool Flawless
    {
      get; protected set;
    }
  }

  /// <summary>
  /// Tracks the cache data from this challenge
  /// </summary>
  public class Schedule : IIdReferenceable, IDataObject
  {
    public Schedule()
    {
      // empty constructor so that they can be parsed from json
    }
    public string Id
    {
      get; protected set;
    }

    public string ChallengeId
    {
      get; protected set;
    }

    public List<TeamConfiguration> Teams
    {
      get; protected set;
    }

    public class TeamConfiguration
    {
      public string Abbreviation;
      public int Difficulty;
    }
  }
}
