/*
 * Shows the next regular season game and the team's record so far. Configure takes the match at
 * RegularSeasonMatchIndex and resolves the opponent through the static data service. It then
 * writes the title and both teams' colour and logo slots, and fills the played, won, lost and win
 * percentage columns from the season totals. AnimateIn slides the panel in from the right, and
 * AnimateOut slides it out to the left.
 */
using DG.Tweening;
using static Season;
using System.Collections;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;
using TC.Unity.Adam;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RegularSeasonInfoPanel : MonoBehaviour, ISeasonInfoPanel
{
    public TextMeshProUGUI GameTitle;

    public Image PlayerBackground;
    public Image PlayerTeamLogo;

    public Image OpponentBackgroundImage;
    public Image OpponentLogoImage;

    public SeasonStatColumn GamesPlayed;
    public SeasonStatColumn GamesWon;
    public SeasonStatColumn GamesLost;
    public SeasonStatColumn WinPercentage;

    public void Configure(Season season)
    {
        Season.Match match = season.RegularSeasonSchedule[season.RegularSeasonMatchIndex];

        IStaticDataService staticDataService = Registry.Find<IStaticDataService>();

        Team playerTeam = season.Team;
        Team opponentTeam = staticDataService.FindTeam(match.Opponent);

        // ScheduleOrder is shown as stored, with no offset, followed by the opponent's full name
        // in capitals.
        GameTitle.text = "GAME " + match.ScheduleOrder + " - " + opponentTeam.FullName.ToUpper();

        ConfigureTeamLogo(playerTeam, PlayerBackground, PlayerTeamLogo);
        ConfigureTeamLogo(opponentTeam, OpponentBackgroundImage, OpponentLogoImage);

        GamesPlayed.Count = season.RegularMatchesPlayed;
        GamesWon.Count = season.RegularWins;
        GamesLost.Count = season.RegularLosses;

        // With no games played, the percentage shows a dash instead of dividing by zero. Otherwise
        // the value is truncated, e.g. 7 wins from 9 games gives 77.7 and shows 77.
        if (season.RegularMatchesPlayed != 0)
        {
            WinPercentage.Count = (int)((float)season.RegularWins / (float)season.RegularMatchesPlayed * 100);
        }
        else
        {
            WinPercentage.CountText.text = "-";
        }
    }

    public IEnumerator AnimateIn()
    {
        gameObject.SetActive(true);

        RectTransform rT = gameObject.GetComponent<RectTransform>();
        rT.anchoredPosition = new Vector2(750, rT.anchoredPosition.y);

        Tween fadeIn = rT.DOLocalMoveX(0, 0.75f).SetEase(Ease.OutCirc);

        yield return fadeIn.WaitForCompletion();
    }

    public IEnumerator AnimateOut()
    {
        RectTransform rT = gameObject.GetComponent<RectTransform>();
        Tween fadeOut = rT.DOLocalMoveX(-750, 0.75f).SetEase(Ease.InCirc);

        yield return fadeOut.WaitForCompletion();
    }

    protected void ConfigureTeamLogo(Team team, Image background, Image logo)
    {
        // A failure reading the team's second colour is logged and leaves the background colour
        // unchanged; the logo is assigned either way.
        try
        {
            OBDALIA.Utils.Color teamColor = team.Colors[1];
            background.color = new Color(teamColor.R / 255f, teamColor.G / 255f, teamColor.B / 255f, 1f);
        }
        catch (System.Exception ex)
        {
            Debug.LogError("The is an issue getting the secondary colour for " + team.FullName + "\n" + ex.Message);
        }

        TeamImage.AssignTeamLogoToImage(logo, team.Abbreviation);
    }
}
