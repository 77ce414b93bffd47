namespace OBDALIA.Renrevel.Multiplayer
{
    /// <summary>
    /// A challenge represents the equivalent of an account ranked queue ticket.
    /// </summary>
    public class Challenge
    {
        /// <summary>
        /// A queued request to be matched with a game type.
        /// </summary>
        public Challenge(string challengeId, GameType gameType, string accountId)
        {
            this.ChallengeId = challengeId;
            this.GameType = gameType;
            this.AccountId = accountId;
        }

        public string ChallengeId
        {
            get;
            protected set;
        }

        public GameType GameType
        {
            get;
            protected set;
        }

        public string AccountId
        {
            get;
            protected set;
        }
    }
}
