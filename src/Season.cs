/*
 * Builds a season view from a ScheduledPVE record and answers progress questions by reading win,
 * loss, retirement and completion stats from an ISeasonsService on every property read, so no
 * progress is cached. Mode, SeasonFinished and CurrentMatch combine those live counts with the
 * fixed regular, special and qualifying counts to decide which phase is active and which scheduled
 * match comes next. Nested Match types wrap each ScheduledPVEMatch and keep results in its Score
 * dictionary. A regular match holds one game and a playoff match holds a series of numbered games.
 * Rewards sorts a GoalAward into a currency total and two pack totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBDALIA.Renrevel.Goals;
using OBDALIA.Renrevel.ScheduledPVE;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;

public class Season
{
    public enum ModeType
    {
        REGULAR,
        PLAYOFF
    }

    public const String IAP_PRODUCT_ID = "83944230-9f27-4223-b6a9-29b3d749b5ed";

    public const String CURRENCY_PRODUCT_ID = "d0d0dfe4-3adc-444c-81e7-504e246d9d65";
    public const String GOAL_ID = "ec7e4998-cb52-4856-8b5a-fd40ad9af833";

    public const String SEASON_RETIREDID = "season:retired";
    public const String MATCH_COMPLETEDID = "match:season:completed";
    public const String REGULAR_WINID = "match:season:regular:win";
    public const String REGULAR_LOSSID = "match:season:regular:loss";
    public const String PLAYOFF_WINID = "match:season:playoff:win";
    public const String PLAYOFF_LOSSID = "match:season:playoff:loss";

    /// <summary>
    /// Looked up once in the constructor; every stat-backed property below queries it again on each
    /// read.
    /// </summary>
    protected ISeasonsService _seasonService;

    public Season(ScheduledPVE scheduledPVE)
    {
        _seasonService = Registry.Find<ISeasonsService>(null);

        Id = scheduledPVE.Id;
        Name = scheduledPVE.Name;
        CreatedAt = scheduledPVE.CreatedAt;
        RegularMatchCount = scheduledPVE.RegularMatchCount;
        SpecialMatchCount = scheduledPVE.SpecialMatchCount;
        SpecialQualifyingCount = scheduledPVE.SpecialQualifyingCount;
        Data = scheduledPVE.Data;
    }

    #region interface
    public String Id { get; protected set; }
    public String Name { get; protected set; }
    public DateTime CreatedAt { get; protected set; }
    public int RegularMatchCount { get; protected set; }
    public int SpecialMatchCount { get; protected set; }
    public int SpecialQualifyingCount { get; protected set; }
    public Dictionary<String, String> Data { get; protected set; }

    /// <summary>
    /// Playoff mode needs both the full regular schedule played and at least SpecialQualifyingCount
    /// regular wins. For example, with 10 regular matches and 6 needed, a 6–4 record gives PLAYOFF,
    /// while 5–5 stays REGULAR and SeasonFinished then reports true.
    /// </summary>
    public ModeType Mode
    {
        get
        {
            bool allQualified = RegularWins >= SpecialQualifyingCount;
            bool finishedRegularSeason = RegularMatchesPlayed >= RegularMatchCount;
            return allQualified && finishedRegularSeason ? ModeType.PLAYOFF : ModeType.REGULAR;
        }
    }

    /// <summary>
    /// Derived from the win and loss stats, so it only moves when the service records a result.
    /// </summary>
    public int RegularMatchesPlayed { get { return RegularWins + RegularLosses; } }
    public int RegularWins { get { return _seasonService.GetStatValue(REGULAR_WINID); } }
    public int RegularLosses { get { return _seasonService.GetStatValue(REGULAR_LOSSID); } }

    public int PlayoffMatchesPlayed { get { return PlayoffWins + PlayoffLosses; } }
    public int PlayoffWins { get { return _seasonService.GetStatValue(PLAYOFF_WINID); } }
    public int PlayoffLosses { get { return _seasonService.GetStatValue(PLAYOFF_LOSSID); } }

    /// <summary>
    /// Resolves the team from the "team" entry of Data on each read; if Data lacks that key, the
    /// dictionary indexer throws.
    /// </summary>
    public Team Team { get { return Registry.Find<IStaticDataService>(null).FindTeam(Data["team"]); } }

    /// <summary>
    /// The service's match list is split by position: the first RegularMatchCount entries form the
    /// regular schedule and the next SpecialMatchCount form the playoff schedule, so the list order
    /// must follow that layout.
    /// </summary>
    public Match[] FullSchedule { get { return _seasonService.GetMatches(Id); } }
    public Match[] RegularSeasonSchedule { get { return FullSchedule.Take(RegularMatchCount).ToArray(); } }
    public Match[] PlayoffSeasonSchedule { get { return FullSchedule.Skip(RegularMatchCount).Take(SpecialMatchCount).ToArray(); } }

    /// <summary>
    /// Clamped to the last regular slot, so with 10 regular matches, 10 played still gives index 9
    /// rather than running past the array.
    /// </summary>
    public int RegularSeasonMatchIndex { get { return RegularMatchesPlayed < (RegularMatchCount - 1) ? RegularMatchesPlayed : (RegularMatchCount - 1); } }
    /// <summary>
    /// Indexed by playoff wins, because a single playoff loss ends the playoffs in SeasonFinished.
    /// With 4 playoff entries, 2 wins point at entry 2 and 4 wins clamp to 3.
    /// </summary>
    public int PlayoffSeasonMatchIndex { get { return PlayoffWins < (SpecialMatchCount - 1) ? PlayoffWins : (SpecialMatchCount - 1); } }

    /// <summary>
    /// Null once SeasonFinished is true; otherwise Mode picks which schedule and clamped index
    /// supply the match to play next.
    /// </summary>
    public Match CurrentMatch
    {
        get
        {
            Match match = null;

            if (!SeasonFinished)
            {
                switch (Mode)
                {
                    case ModeType.PLAYOFF: match = PlayoffSeasonSchedule[PlayoffSeasonMatchIndex]; break;
                    case ModeType.REGULAR: match = RegularSeasonSchedule[RegularSeasonMatchIndex]; break;
                }
            }

            return match;
        }
    }

    public bool SeasonFinished
    {
        get
        {
            // The season ends when the service marks it complete or it is retired. It also ends
            // when the regular schedule is played and the team either failed to qualify or the
            // playoffs are over by winning all SpecialMatchCount rounds or losing one. For
            // example, 6–4 with 6 needed and one playoff loss is finished.
            bool seasonFinished = RegularMatchesPlayed >= RegularMatchCount;
            bool seasonQualified = RegularWins >= SpecialQualifyingCount;
            bool playoffOver = PlayoffWins == SpecialMatchCount || PlayoffLosses > 0;
            return IsComplete || IsRetired || (seasonFinished && (!seasonQualified || playoffOver));
        }
    }

    public bool IsComplete { get { return _seasonService.IsComplete(Id); } }
    /// <summary>
    /// Any positive count of the retirement stat marks the season retired.
    /// </summary>
    public bool IsRetired { get { return _seasonService.GetStatValue(SEASON_RETIREDID) > 0; } }
    #endregion

    #region match classes
    /// <summary>
    /// Wraps a ScheduledPVEMatch and keeps results in the inherited Score dictionary under keys
    /// built from the base ids below; subclasses decide how those keys become a status and a win.
    /// </summary>
    public abstract class Match : ScheduledPVEMatch
    {
        protected const String TEAM_SCORE_BASE_ID = "team";
        protected const String OPPONENT_SCORE_BASE_ID = "opponent";
        protected const String CONCESSION_BASE_ID = "concession";

        public Match(String parentId, String team, ScheduledPVEMatch scheduledPVEMatch)
        {
            Id = scheduledPVEMatch.Id;
            // Status and Win are hidden below by abstract properties computed from Score, so the
            // inherited copies are assigned through base.
            base.Status = scheduledPVEMatch.Status;
            Difficulty = scheduledPVEMatch.Difficulty;
            Opponent = scheduledPVEMatch.Opponent;
            OpponentRoster = scheduledPVEMatch.OpponentRoster;
            // Any type other than REGULAR is recorded as PLAYOFF here.
            Type = scheduledPVEMatch.Type == ScheduledPVEMatchType.REGULAR ? ModeType.REGULAR : ModeType.PLAYOFF;
            GameCount = scheduledPVEMatch.GameCount;
            base.Win = scheduledPVEMatch.Win;
            Score = scheduledPVEMatch.Score;
            ScheduleOrder = scheduledPVEMatch.ScheduleOrder;
            CreatedAt = scheduledPVEMatch.CreatedAt;
            UpdatedAt = scheduledPVEMatch.UpdatedAt;

            ParentId = parentId;
            Team = team;
        }

        #region interface
        public String ParentId { get; protected set; }
        public String Team { get; protected set; }
        public ModeType Type { get; protected set; }
        public abstract int GameIndex { get; }
        public bool IsComplete { get { return Status == StatusType.COMPLETED; } }
        public abstract StatusType Status { get; }
        public abstract bool Win { get; }
        public abstract String WinStatId { get; }
        public abstract String LossStatId { get; }

        public abstract void SetScore(int teamScore, int opponentScore, bool concession = false);
        #endregion

        /// <summary>
        /// A missing key reads as 0, so an unrecorded side or an unset concession counts as no
        /// score.
        /// </summary>
        protected int GetScore(String sideId)
        {
            return !Score.ContainsKey(sideId) ? 0 : Score[sideId];
        }

        /// <summary>
        /// SPECIAL records become PlayoffMatch; REGULAR and any unlisted type fall back to
        /// RegularMatch.
        /// </summary>
        public static Match Create(String parentId, String team, ScheduledPVEMatch scheduledPVEMatch)
        {
            Match match = null;

            switch (scheduledPVEMatch.Type)
            {
                case ScheduledPVEMatchType.SPECIAL:
                    match = new PlayoffMatch(parentId, team, scheduledPVEMatch);
                    break;
                case ScheduledPVEMatchType.REGULAR:
                default:
                    match = new RegularMatch(parentId, team, scheduledPVEMatch);
                    break;
            }

            return match;
        }
    }

    public class RegularMatch : Match
    {
        public RegularMatch(String parentId, String team, ScheduledPVEMatch scheduledPVEMatch)
            : base(parentId, team, scheduledPVEMatch) { }

        #region interface
        public override StatusType Status
        {
            get
            {
                // A regular match is one game and is complete once both team and opponent scores
                // exist; the concession key is not required.
                bool complete = Score.ContainsKey(TEAM_SCORE_BASE_ID) && Score.ContainsKey(OPPONENT_SCORE_BASE_ID);
                return complete ? StatusType.COMPLETED : StatusType.INPROGRESS;
            }
        }

        /// <summary>
        /// Always 0, since only one game is stored.
        /// </summary>
        public override int GameIndex { get { return 0; } }
        /// <summary>
        /// A conceded match is a loss whatever the score, and a tie is not a win, so 3–3 gives
        /// false.
        /// </summary>
        public override bool Win { get { return !Conceded() && TeamScore() > OpponentScore(); } }
        public override String WinStatId { get { return Season.REGULAR_WINID; } }
        public override String LossStatId { get { return Season.REGULAR_LOSSID; } }

        public int TeamScore() { return GetScore(TEAM_SCORE_BASE_ID); }
        public int OpponentScore() { return GetScore(OPPONENT_SCORE_BASE_ID); }
        public bool Conceded() { return GetScore(CONCESSION_BASE_ID) != 0; }

        /// <summary>
        /// Overwrites any earlier result; concession is stored as 1 or 0 so GetScore can read it
        /// back as an int.
        /// </summary>
        public override void SetScore(int teamScore, int opponentScore, bool concession = false)
        {
            Score[TEAM_SCORE_BASE_ID] = teamScore;
            Score[OPPONENT_SCORE_BASE_ID] = opponentScore;
            Score[CONCESSION_BASE_ID] = (concession ? 1 : 0);
        }
        #endregion
    }

    /// <summary>
    /// A series of GameCount games whose scores are stored under keys with the game number
    /// appended, for example "team2" and "opponent2" for the third game.
    /// </summary>
    public class PlayoffMatch : Match
    {
        public const int CONFERENCE_QUATERFINALS_INDEX = 0;
        public const int CONFERENCE_SEMIFINALS_INDEX = 1;
        public const int CONFERENCE_FINALS_INDEX = 2;
        public const int FINALS_INDEX = 3;

        public PlayoffMatch(String parentId, String team, ScheduledPVEMatch scheduledPVEMatch)
            : base(parentId, team, scheduledPVEMatch) { }

        #region interface
        public override StatusType Status
        {
            get
            {
                // Complete once either side has won more than half of GameCount: in a 7-game
                // series, 4 wins give 4/7 ≈ 0.57 > 0.5, while 3 wins give 0.43 and the series
                // continues.
                int[] winLoss = NumberOfWins();
                float winPct = (float)winLoss[0] / (float)GameCount;
                float lossPct = (float)winLoss[1] / (float)GameCount;
                bool complete = (winPct > 0.5f) || (lossPct > 0.5f);
                return complete ? StatusType.COMPLETED : StatusType.INPROGRESS;
            }
        }

        /// <summary>
        /// Counts finished games, which is the slot the next SetScore fills when games are recorded
        /// in order.
        /// </summary>
        public override int GameIndex { get { int[] winLoss = NumberOfWins(); return winLoss[0] + winLoss[1]; } }
        /// <summary>
        /// The series is won only with more than half of all GameCount games, not half of those
        /// played so far.
        /// </summary>
        public override bool Win { get { int[] winLoss = NumberOfWins(); float winPct = (float)winLoss[0] / (float)GameCount; return winPct > 0.5f; } }
        public override String WinStatId { get { return Season.PLAYOFF_WINID; } }
        public override String LossStatId { get { return Season.PLAYOFF_LOSSID; } }

        public int TeamScore(int gameIndex) { return GetScore(ScoreId(TEAM_SCORE_BASE_ID, gameIndex)); }
        public int OpponentScore(int gameIndex) { return GetScore(ScoreId(OPPONENT_SCORE_BASE_ID, gameIndex)); }
        public bool Conceded(int gameIndex) { return GetScore(ScoreId(CONCESSION_BASE_ID, gameIndex)) != 0; }

        public override void SetScore(int teamScore, int opponentScore, bool concession = false)
        {
            // All three keys come from the same GameIndex value before any write, so one call
            // records one game. The next call moves to the next slot because this game now counts
            // as complete.
            String currentIndexTeamId = ScoreId(TEAM_SCORE_BASE_ID, GameIndex);
            String currentIndexOpponentId = ScoreId(OPPONENT_SCORE_BASE_ID, GameIndex);
            String currentIndexConcessionId = ScoreId(CONCESSION_BASE_ID, GameIndex);

            Score[currentIndexTeamId] = teamScore;
            Score[currentIndexOpponentId] = opponentScore;
            Score[currentIndexConcessionId] = concession ? 1 : 0;
        }

        /// <summary>
        /// Returns team wins at index 0 and opponent wins at index 1. It scans every slot up to
        /// GameCount and skips those without both scores; a concession or a tie counts for the
        /// opponent.
        /// </summary>
        public int[] NumberOfWins()
        {
            int teamWins = 0;
            int opponentWins = 0;

            for (int i = 0; i < GameCount; ++i)
            {
                if (IsGameComplete(i))
                {
                    if (!Conceded(i) && TeamScore(i) > OpponentScore(i))
                    {
                        ++teamWins;
                    }
                    else
                    {
                        ++opponentWins;
                    }
                }
            }

            return new int[] { teamWins, opponentWins };
        }

        /// <summary>
        /// A game counts as played only when both its team and opponent keys exist.
        /// </summary>
        protected bool IsGameComplete(int gameIndex)
        {
            return (Score.ContainsKey(ScoreId(TEAM_SCORE_BASE_ID, gameIndex))) && (Score.ContainsKey(ScoreId(OPPONENT_SCORE_BASE_ID, gameIndex)));
        }

        /// <summary>
        /// Appends the number directly, so game 0 of "team" becomes "team0".
        /// </summary>
        protected String ScoreId(String prefix, int gameIndex)
        {
            return prefix + gameIndex.ToString();
        }
        #endregion
    }
    #endregion

    /// <summary>
    /// Splits a GoalAward into its common currency amount and pack quantities summed by series.
    /// </summary>
    public class Rewards
    {
        public const string StandardPackSeriesId = "6c8cac99-7377-42fd-b0d2-7e199f7476b3";
        public const string SeasonPackSeriesId = "f5571abc-fd66-4fc7-bee1-80241f7231a4";

        public Rewards(GoalAward award)
        {
            CurrencyAmount = award.Currencies.Common;

            foreach(PackAward pack in award.Packs) {
                int amount = pack.Quantity;
                bool isSeasonPack = false;

                // Only the season series id sets the flag; the standard id and any other series
                // are added to StandardPackAmount.
                switch (pack.CardSeriesId)
                {
                    case Season.Rewards.SeasonPackSeriesId:
                        isSeasonPack = true;
                        break;
                    case Season.Rewards.StandardPackSeriesId:
                    default:
                        break;
                }
                
                if(isSeasonPack) {
                    SeasonPackAmountAmount += amount;
                }
                else {
                    StandardPackAmount += amount;
                }
            }
        }

        public int CurrencyAmount { get; protected set; }
        public int StandardPackAmount { get; protected set; }
        public int SeasonPackAmountAmount { get; protected set; }
    }
}

/// <summary>
/// Closes the generic service over Account, relying on the base constructor for all setup.
/// </summary>
public class SeasonsService : SeasonsService<Account>
{
    public SeasonsService() : base()
    {

    }
}
