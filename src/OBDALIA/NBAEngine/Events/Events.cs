using System.Collections.Generic;
using OBDALIA.NBAEngine.Events.Abilities;
using OBDALIA.NBAEngine.Models;

namespace OBDALIA.NBAEngine.Events
{
    public interface IEngineEventReceivable
    {
        void OnEngineEvent(EventData data);

        /// <summary>
        /// How long the engine waits before sending its next event, so playback can keep up.
        /// </summary>
        int GetMillisecondsToSleep();
    }

    public abstract class EventData
    {
    }

    public class PhaseAdvanced : EventData
    {
        public GamePhase Phase { get; set; }
    }

    /// <summary>
    /// The jump ball's winner is the first matchup assigner (State.MatchupAssignerRGamePlayerId).
    /// </summary>
    public class JumpBall : EventData
    {
    }

    /// <summary>
    /// DebuffEffects are the buffs removed as the quarter (1-based) starts.
    /// </summary>
    public class NewQuarter : EventData
    {
        public int Quarter { get; set; }
        public List<AbilityEffect> DebuffEffects { get; set; }
    }

    public class StrategyChosen : EventData
    {
        public string StrategyId { get; set; }
    }

    /// <summary>
    /// Faceoff FaceoffIndex got its pair (State.MatchupPairings).
    /// </summary>
    public class AssignMatchup : EventData
    {
        public int FaceoffIndex { get; set; }
    }

    /// <summary>
    /// The card phase began: the players may act.
    /// </summary>
    public class ActionablePlayersChanged : EventData
    {
    }

    /// <summary>
    /// Score is the points the shot made (0, 2 or 3); a blocked shot scores 0.
    /// </summary>
    public class ShotResolved : EventData
    {
        public bool PlayBlocked { get; set; }
        public int Score { get; set; }
    }

    /// <summary>
    /// Meter is Shoot for a successful block, Miss otherwise.
    /// </summary>
    public class DefenseMeterHit : EventData
    {
        public MeterHit Meter { get; set; }
    }

    public class PlayerAboutToBeBenched : EventData
    {
        public string RPlayerCardInstanceId { get; set; }
    }

    public class PlayerStatsUpdated : EventData
    {
        public string RPlayerCardInstanceId { get; set; }
    }

    public class PlayerCardLocationChanged : EventData
    {
        public string RCardInstanceId { get; set; }
        public CardLocation PreviousLocation { get; set; }
        public CardLocation NewLocation { get; set; }
        public int NewSlotIndex { get; set; }
    }

    public class ActionCardLocationChanged : EventData
    {
        public string RCardInstanceId { get; set; }
        public CardLocation PreviousLocation { get; set; }
        public CardLocation NewLocation { get; set; }
    }

    public class ActionCardActivated : EventData
    {
        public string RCardInstanceId { get; set; }
        public List<AbilityEffect> AbilityEffects { get; set; }
    }
}
