using OBDALIA.NBAEngine.Models;

namespace OBDALIA.NBAEngine.Events.Abilities
{
    /// <summary>
    /// What an activated card (or a quarter change) did, for the client to show.
    /// </summary>
    public abstract class AbilityEffect
    {
    }

    public abstract class PlayerTargetedAbilityEffect : AbilityEffect
    {
        public string TargetRPlayerCardInstanceId { get; set; }
    }

    public abstract class BuffEffect : PlayerTargetedAbilityEffect
    {
        public BuffType Type { get; set; }
        public int Amount { get; set; }
    }

    public class BuffAdded : BuffEffect
    {
    }

    public class BuffRemoved : BuffEffect
    {
    }

    public class ShotclockAdjusted : AbilityEffect
    {
        public int SecondsDelta { get; set; }
    }

    public class ScoreEffect : AbilityEffect
    {
        public string RGamePlayerId { get; set; }
        public int Points { get; set; }
    }

    /// <summary>
    /// An ability that found nothing to act on.
    /// </summary>
    public class NoEffect : AbilityEffect
    {
    }
}
