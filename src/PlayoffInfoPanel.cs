/*
 * Shows the upcoming playoff game for the season's team. Configure reads the match at
 * PlayoffSeasonMatchIndex, looks up the opponent through the registry's static data service, and
 * fills in the title, both teams' colour and logo slots, and the series win counts. It keeps the
 * season so that the button handler can open the playoff run popup with it. AnimateIn slides the
 * panel in from the right, and AnimateOut slides it out to the left.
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

public class PlayoffInfoPanel : MonoBehaviour, ISeasonInfoPanel
{
    public TextMeshProUGUI GameTitle;

    public Image PlayerBackground;
    public Image PlayerTeamLogo;

    public Image OpponentBackgroundImage;
    public Image OpponentLogoImage;

    public TextMeshProUGUI TeamWins;
    public TextMeshProUGUI OpponentWins;

    public Button PlayoffRunButton;

    protected Season _season;

    public void Configure(Season season)
    {
        _season = season;

        // The cast assumes the schedule entry is a PlayoffMatch, and any other entry type throws
        // here.
        PlayoffMatch match = (PlayoffMatch)season.PlayoffSeasonSchedule[season.PlayoffSeasonMatchIndex];

        IStaticDataService staticDataService = Registry.Find<IStaticDataService>();

        Team playerTeam = season.Team;
        Team opponentTeam = staticDataService.FindTeam(match.Opponent);

        // GameIndex counts from zero, so one is added for display; even indices use the player
        // team's city and odd ones the opponent's, e.g. index 0 gives "GAME 1 IN" plus the player
        // city and index 1 gives "GAME 2 IN" plus the opponent city.
        GameTitle.text = "GAME " + (match.GameIndex + 1) + " IN " + ((match.GameIndex % 2 == 0) ? playerTeam.City : opponentTeam.City).ToUpper();

        ConfigureTeamLogo(playerTeam, PlayerBackground, PlayerTeamLogo);
        ConfigureTeamLogo(opponentTeam, OpponentBackgroundImage, OpponentLogoImage);

        var wins = match.NumberOfWins();
        TeamWins.text = wins[0].ToString();
        OpponentWins.text = wins[1].ToString();

        // Listeners are cleared first so that repeated Configure calls do not stack handlers, and
        // one click opens one popup.
        PlayoffRunButton.onClick.RemoveAllListeners();
        PlayoffRunButton.onClick.AddListener(OnPlayoffRun);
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

    protected void OnPlayoffRun()
    {
        PopupManager.Instance.Display<Season, bool>(PopupManagerViews.PLAYOFF_RUN_POPUP, _season);
    }

    protected void ConfigureTeamLogo(Team team, Image background, Image logo)
    {
        // If reading the team's second colour fails, the error is logged, the background keeps its
        // current colour, and the logo is still assigned.
        try
        {
            OBDALIA.Utils.Color teamColor = team.Colors[1];
            background.color = new Color(teamColor.R / 255f, teamColor.G / 255f, teamColor.B / 255f, 1f);
        }
        catch(System.Exception ex)
        {
            Debug.LogError("The is an issue getting the secondary colour for " + team.FullName + "\n" + ex.Message);
        }

        TeamImage.AssignTeamLogoToImage(logo, team.Abbreviation);
    }
}
