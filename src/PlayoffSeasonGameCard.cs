/*
 * Renders one game of a playoff series as a card, showing the score pair for its game index and
 * either a winner badge or an upcoming-game background. CreateClone instantiates the prefab and
 * stores the index and match, and SeasonGameCard.Create then calls Configure. Configure reads both
 * scores and the concession flag from the match, switches the images, tints the winner badge with
 * the winning team's second colour and loads that team's logo from Resources. A game counts as
 * complete when the two scores differ or the game was conceded.
 */
using System;

using TC.SeasonPacks;
using OBDALIA.ObjectRegistry;
using OBDALIA.NBAEngine.Models;

using TMPro;

using Color = UnityEngine.Color;
using Material = UnityEngine.Material;
using Object = UnityEngine.Object;
using Resources = UnityEngine.Resources;
using Sprite = UnityEngine.Sprite;

public class PlayoffSeasonGameCard : SeasonGameCard
{
    // Prefab Properties:
    protected const string PREFAB_PATH = "Prefabs/DialogUI/Seasons/Misc/PlayoffSeasonGameCard";
    // Match Game Index
    protected int _gameIndex;
    // Body Members
    protected Season.PlayoffMatch _match;
    // Components
    public UnityEngine.UI.Image Background;
    public TextMeshProUGUI Title;
    public UnityEngine.UI.Image UpcomingGameBackground;
    public UnityEngine.UI.Image WinnerBackground;
    public UnityEngine.UI.Image WinnerLogo;
    public UnityEngine.UI.Image TeamScoreBackground;
    public TextMeshProUGUI TeamScore;
    public UnityEngine.UI.Image OpponentScoreBackground;
    public TextMeshProUGUI OpponentScore;
    // Unity
    public Color Red;
    public Color Gray;

    // Main Methods:
    protected override void Configure()
    {
        // Gathering Information
        int teamScore = _match.TeamScore(_gameIndex);
        int opponentScore = _match.OpponentScore(_gameIndex);
        bool conceded = _match.Conceded(_gameIndex);
        // Equal scores without a concession, such as 0-0, are shown as an upcoming game; a
        // concession makes the game complete even with equal scores.
        bool completeGame = teamScore != opponentScore || conceded;
        // Drop all the "Completed Games" elements
        UpcomingGameBackground.enabled = false;
        WinnerBackground.enabled = false;
        WinnerLogo.enabled = false;
        TeamScoreBackground.enabled = false;
        OpponentScoreBackground.enabled = false;
        // Enable The Appropriate Game Configuration
        if (completeGame)
        {
            // A concession always gives the game to the opponent: 3-1 with conceded true still
            // highlights the opponent's score and shows the opponent's logo.
            bool teamWon = teamScore > opponentScore && !conceded;
            // Enabling Elements
            WinnerBackground.enabled = true;
            WinnerLogo.enabled = true;
            TeamScoreBackground.enabled = teamWon;
            OpponentScoreBackground.enabled = !teamWon;
            // Updating Element Colours
            TeamScoreBackground.color = new Color(
                TeamScoreBackground.color.r,
                TeamScoreBackground.color.g,
                TeamScoreBackground.color.b,
                1.0F
            );
            // Only the alpha is forced to 1; the RGB set on the prefab is kept, as with the other
            // elements below.
            OpponentScoreBackground.color = new Color(
                OpponentScoreBackground.color.r,
                OpponentScoreBackground.color.g,
                OpponentScoreBackground.color.b,
                1.0F
            );
            String winningTeam = !teamWon ? _match.Opponent : _match.Team;
            IStaticDataService service = Registry.Find<IStaticDataService>();
            Team winningTeamObject = service.FindTeam(winningTeam);
            // Updating Winner Logo
            OBDALIA.Utils.Color teamColor;
            try
            {
                // The second colour entry tints the badge, and dividing by 255 maps 0–255 channels
                // onto Unity's 0–1 range (255 becomes 1.0). If the read throws, the error is
                // logged and the badge keeps its current colour.
                teamColor = winningTeamObject.Colors[1];
                WinnerBackground.color = new Color(
                    (float)teamColor.R / 255.0F,
                    (float)teamColor.G / 255.0F,
                    (float)teamColor.B / 255.0F,
                    1.0F
                );
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(
                    "The is an issue getting the colours for " +
                    winningTeamObject.FullName + "\n" +
                    e.Message
                );
            }
            // Updating Logo
            Sprite logo = Resources.Load<Sprite>(
                "Textures/Teams/Secondary/" +
                winningTeamObject.Abbreviation +
                "_secondary"
            );
            // The path is built from the abbreviation plus "_secondary"; Resources.Load returns
            // null when no such sprite exists.
            WinnerLogo.sprite = logo;
            // Setting Layout
            WinnerLogo.color = new Color(
                WinnerLogo.color.r,
                WinnerLogo.color.g,
                WinnerLogo.color.b,
                1.0F
            );
            // Changing Colour Of Scores
            TeamScore.color = teamWon ? Red : Gray;
            // Together with the line above, the winning side's score is red and the losing side's
            // gray.
            OpponentScore.color = teamWon ? Gray : Red;
        }
        else
        {
            // Upcoming game: only this background is shown and both scores stay gray.
            UpcomingGameBackground.enabled = true;
            // Updating Element Colours
            UpcomingGameBackground.color = new Color(
                UpcomingGameBackground.color.r,
                UpcomingGameBackground.color.g,
                UpcomingGameBackground.color.b,
                1.0F
            );

            TeamScore.color = Gray;
            OpponentScore.color = Gray;
        }
        // Updating Background Colour
        Background.color = new Color(
            Background.color.r,
            Background.color.g,
            Background.color.b,
            1.0F
        );
        // Updating Cosmetics
        Title.color = new Color(
            Title.color.r,
            Title.color.g,
            Title.color.b,
            1.0F
        );
        // _gameIndex is zero-based, so index 0 is shown as "GAME 1".
        Title.text = "GAME " + (_gameIndex + 1).ToString();
        // "D2" pads to at least two digits: 7 becomes "07", while 105 stays "105".
        TeamScore.text = teamScore.ToString(format: "D2");
        OpponentScore.text = opponentScore.ToString(format: "D2");
    }

    // Main Methods:
    // This is used as a "constructor" since using a constructor initializes members too late
    public static PlayoffSeasonGameCard CreateClone(int gameIndex, Season.Match match)
    {
        // Configure is not called here; SeasonGameCard.Create calls it after these fields are set.
        PlayoffSeasonGameCard clone = ObjMgr
            .InstantiateResource(PlayoffSeasonGameCard.PREFAB_PATH)
            .GetComponent<PlayoffSeasonGameCard>();
        // We must set these before configuration
        clone._gameIndex = gameIndex;
        // The cast throws InvalidCastException if the match is not a PlayoffMatch.
        clone._match = (Season.PlayoffMatch)match;
        return clone;
    }
}
