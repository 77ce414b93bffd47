/*
 * Fills the end-of-season summary with the team's second colour and logo and its regular-season
 * and playoff win and loss counts, and shows the playoff lock while the season's mode is REGULAR.
 * SeasonContextSlider.AnimateIn calls Bind when the season is finished.
 */
using System;
using TMPro;
using OBDALIA.ObjectRegistry;
using OBDALIA.NBAEngine.Models;
using TC.SeasonPacks;
using Image = UnityEngine.UI.Image;

public class SeasonRewardsSummaryCard : UnityEngine.MonoBehaviour
{
    // Components
    public Image TeamBackground;
    public Image TeamLogo;
    public Image PlayoffLock;
    public TextMeshProUGUI RegularSeasonWinCount;
    public TextMeshProUGUI RegularSeasonLossCount;
    public TextMeshProUGUI PlayoffSeasonWinCount;
    public TextMeshProUGUI PlayoffSeasonLossCount;

    // Main Methods:
    public void Bind(Season season)
    {
        // Get Team
        OBDALIA.NBAEngine.Models.Team team = season.Team;
        // Update Backgorund
        try
        {
            // If reading the second colour throws, the error is logged and the background keeps
            // its current colour.
            OBDALIA.Utils.Color secondaryColor = team.Colors[1];
            TeamBackground.color = new UnityEngine.Color(
                secondaryColor.R / 255.0F,
                secondaryColor.G / 255.0F,
                secondaryColor.B / 255.0F,
                1.0F
            );
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.LogError(
                "The is an issue getting the colours for " +
                team.FullName + "\n" +
                e.Message
            );
        }
        // Update Logo
        TeamImage.AssignTeamLogoToImage(
            TeamLogo,
            team.Abbreviation
        );
        // Update Text
        PlayoffLock.gameObject.SetActive(season.Mode == Season.ModeType.REGULAR);
        // The four counts are copied straight from the season's totals.
        RegularSeasonWinCount.text = season.RegularWins.ToString();
        RegularSeasonLossCount.text = season.RegularLosses.ToString();
        PlayoffSeasonWinCount.text = season.PlayoffWins.ToString();
        PlayoffSeasonLossCount.text = season.PlayoffLosses.ToString();
    }
}
