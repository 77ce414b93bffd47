/*
 * Defines the moves a player sends to the engine. A base NBAPlayerAction carries who acted and the
 * quarter, faceoff, phase and index of the move. Each subclass adds only its own payload, such as
 * a card id, a meter hit or a strategy id.
 */
using System;
using OBDALIA.NBAEngine.Models;

namespace OBDALIA.NBAEngine.Events
{
    /// <summary>
    /// A player's move, stamped with the quarter, faceoff and phase it was made in.
    /// </summary>
    public class NBAPlayerAction
    {
        /// <summary>
        /// Unless set, each instance gets its own new random GUID string.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string RGamePlayerId { get; set; }
        public GamePhase Phase { get; set; }
        public int Quarter { get; set; }
        public int FaceoffIndex { get; set; }
        public int UserActionIndex { get; set; }
        public DateTime QueuedOn { get; set; }

        public override string ToString()
        {
            // An EndTurn by p1 in quarter 2, faceoff 0, action index 4 prints as "EndTurn by p1 at
            // 2.0.<phase> #4".
            return string.Format("{0} by {1} at {2}.{3}.{4} #{5}", GetType().Name, RGamePlayerId, Quarter, FaceoffIndex, Phase, UserActionIndex);
        }
    }

    /// <summary>
    /// The player is done with the current phase.
    /// </summary>
    public class EndTurn : NBAPlayerAction
    {
    }

    public class PlayActionCard : NBAPlayerAction
    {
        public string RActionCardInstanceId { get; set; }
    }

    public class AttemptShot : NBAPlayerAction
    {
        public MeterHit Hit { get; set; }
    }

    public class AttemptBlock : NBAPlayerAction
    {
        public MeterHit Hit { get; set; }
    }

    public class DefenseChoseStrategy : NBAPlayerAction
    {
        public const string ZONE = "k9579d74-1643-46ba-69ef-4ee82eg3e0fa";
        public const string MAN_TO_MAN = "l8439e63-2754-54cb-70fg-5ff83fh4f1gb";

        /// <summary>
        /// Holds one of the two constants above; the controller sends ZONE for Zone and MAN_TO_MAN
        /// for every other strategy.
        /// </summary>
        public string StrategyId { get; set; }
    }

    public class PlayerConceded : NBAPlayerAction
    {
    }
}
