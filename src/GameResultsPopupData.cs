/// <summary>
/// Carries the end-of-game results shown by the results popup: the outcome, star count and rank
/// before and after, both users' summaries, the reward amount and whether the game was casual.
/// </summary>
public class GameResultsPopupData {
    public class UserSummaryData {
        public string Username;
        public string TeamId;
        public int TeamScore;
        public string BestPlayerId;
        public string BestPlayerScore;
    }

    public bool ClientWon;
    public bool LoserConceded;
    public int StarCount;
    public int Rank;
	public int PreviousStarCount;
    public int PreviousRank;
    public UserSummaryData User1Summary;
    public UserSummaryData User2Summary;

    public int RewardAmount;

    public bool IsCasualGame;
}
