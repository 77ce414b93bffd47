namespace OBDALIA.NBAEngine.Runtime
{
    /// <summary>
    /// How a game is played: its length, who wins the jump ball, the AI's level and the meter bounds.
    /// </summary>
    public class GameEngineDirectives
    {
        /// <summary>
        /// SELF and PLAYER give the jump ball to the human player, OPPONENT to the other one.
        /// </summary>
        public enum JumpballWinner { RANDOM, SELF, PLAYER, OPPONENT }

        public JumpballWinner FirstToPlay { get; set; }
        public int Quarters { get; set; } = 4;
        public bool AllowOvertime { get; set; } = true;
        public int AiDifficulty { get; set; } = 2;
        public MeterDetails MeterDetails { get; set; } = new MeterDetails();
    }

    /// <summary>
    /// The Defense stat from MinDefense to MaxDefense maps onto the block zone from
    /// MinDefenseNormalRange to MaxDefenseNormalRange; the 3-point zone is kept between
    /// MinOffenseBonusRange and MaxOffenseBonusRange. Ranges are fractions of the meter.
    /// </summary>
    public class MeterDetails
    {
        public int MinDefense { get; set; } = 1;
        public int MaxDefense { get; set; } = 10;
        public float MinDefenseNormalRange { get; set; } = 0.05f;
        public float MaxDefenseNormalRange { get; set; } = 0.08f;
        public float MinOffenseBonusRange { get; set; } = 0.1f;
        public float MaxOffenseBonusRange { get; set; } = 0.3f;
    }

    public class MeterRange
    {
        public float Range { get; set; }
    }

    public class MeterMeta
    {
        public MeterRange OffenseNormalRange { get; set; }
        public MeterRange OffenseBonusRange { get; set; }
        public MeterRange DefenseNormalRange { get; set; }
        public float OffenseMeterSpeedMultiplier { get; set; } = 1f;
        public float DefenseMeterSpeedMultiplier { get; set; } = 1f;
    }
}
