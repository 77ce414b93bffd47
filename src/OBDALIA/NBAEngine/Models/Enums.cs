namespace OBDALIA.NBAEngine.Models
{
    /// <summary>
    /// Phases in the order a game runs through them (the processor compares them with &lt; and &gt;).
    /// Names that the client uses for the same step share its value.
    /// </summary>
    public enum GamePhase
    {
        Setup = 0, WAITING_FOR_START = Setup, PreGame = Setup,
        JumpBall = 10,
        PrepMatchup = 20, Preplay = PrepMatchup, ShotMatching = PrepMatchup,
        ShotSelection = 25,
        FaceoffStagePre = 30, AdvanceFaceoff = FaceoffStagePre,
        FaceoffStageCards = 40, Faceoff = FaceoffStageCards, FaceoffCards = FaceoffStageCards, OpenIsolation = FaceoffStageCards,
        InProgress = 45,
        Defense = 50, ApplyDeffenceEffects = Defense, FaceoffBlockDefense = Defense,
        Offense = 60, ApplyOffenceEffects = Offense, FaceoffShootOffense = Offense,
        FaceoffStageEnd = 70, Play = FaceoffStageEnd,
        GameEnd = 100, GAME_COMPLETE = GameEnd
    }

    /// <summary>
    /// The side a player or an action card plays. Deck files write OFFENSE/DEFENSE, the shooter is
    /// the offense, and the strategy view's PvP mode is the defense that picks.
    /// </summary>
    public enum PlayType
    {
        None, Offense, Defense, Special,
        OFFENSE = Offense, DEFENSE = Defense, Shot = Offense, PvE = Offense, PvP = Defense,
        Pass = Offense, Assist = Offense, Run = Defense, Rebound = Defense
    }

    public enum Position { GUARD, FORWARD, POINT, Guard = GUARD, Forward = FORWARD }

    /// <summary>
    /// Where a meter attempt landed. Normal is the 2-point zone (a block on defense), Bonus the
    /// 3-point zone, Hit an automatic hit in the normal zone; Shoot marks a successful block. The warm-ups read
    /// the meter's own hits as Score2, Score3 and (on defense) Blocked.
    /// </summary>
    public enum MeterHit { None, Miss, Normal, Bonus, Hit, Shoot, Score2 = Normal, Score3 = Bonus, Blocked = Normal }

    public enum CardLocation { Deck, RHand, InPlay, Discard, Bench, Court }

    public enum ActionCardType { Player, Alteration }

    public enum BuffType { OFFENSIVE_STAT, DEFENSIVE_STAT }

    public enum AbilityType { BUFF, SHOTCLOCK, SCORE }

    /// <summary>
    /// SELF and OPPONENT are the two players of the current faceoff, TEAM the player's court players.
    /// </summary>
    public enum AbilityTarget { SELF, OPPONENT, TEAM }
}
