/*
 * Shows the team's playoff path as four stage panels, from quarterfinals to finals.
 * PlayoffRunPopup.Configure hands each panel the schedule entry for its stage and a flag saying
 * whether that entry is the current one. Each PlayoffRunMatchPanel then picks one of three
 * backgrounds and, for played or current stages, fills in logos, colours and win counts. The back
 * button closes the popup through the base view.
 */
using static Season;
using System.Collections;
using System.Collections.Generic;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;
using TC.Unity.Adam;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayoffRunMatchPanel : MonoBehaviour
{
    public Image UpcomingMatchBackground;
    public Image CurrentMatchBackground;
    public Image PastMatchBackground;

    public TextMeshProUGUI GameTitle;

    public Image PlayerBackground;
    public Image PlayerTeamLogo;

    public Image OpponentBackgroundImage;
    public Image OpponentLogoImage;

    public TextMeshProUGUI TeamWins;
    public TextMeshProUGUI OpponentWins;

    public Color Red;
    public Color Gray;

    /// <summary>
    /// Exactly one background is active: the current flag wins over completion, a complete
    /// non-current match shows the past background, and anything else shows the upcoming one.
    /// </summary>
    public virtual void Configure(PlayoffMatch match, bool isCurrent)
    {
        IStaticDataService staticDataService = Registry.Find<IStaticDataService>();

        Team team1 = staticDataService.FindTeam(match.Team);
        Team team2 = staticDataService.FindTeam(match.Opponent);

        UpcomingMatchBackground.gameObject.SetActive(!isCurrent && !match.IsComplete);
        CurrentMatchBackground.gameObject.SetActive(isCurrent);
        PastMatchBackground.gameObject.SetActive(!isCurrent && match.IsComplete);

        // Upcoming stages leave the logo, colour and win fields as they already are in the scene.
        if(match.IsComplete || isCurrent)
        {
            ConfigureTeamLogo(team1, PlayerBackground, PlayerTeamLogo);
            ConfigureTeamLogo(team2, OpponentBackgroundImage, OpponentLogoImage);

            TeamWins.gameObject.SetActive(true);
            OpponentWins.gameObject.SetActive(true);

            // Win colours are set only for finished matches: Red goes to the team side when Win is
            // true and to the opponent side otherwise. A current unfinished match keeps its
            // existing text colours.
            if(match.IsComplete)
            {
                TeamWins.color = match.Win ? Red : Gray;
                OpponentWins.color = match.Win ? Gray : Red;
            }

            GameTitle.color = Gray;
            
            var wins = match.NumberOfWins();
            TeamWins.text = wins[0].ToString();
            OpponentWins.text = wins[1].ToString();
        }
    }

    /// <summary>
    /// These yield one frame and do nothing else; subclasses can override them to animate.
    /// </summary>
    public virtual IEnumerator AnimateIn()
    {
        yield return null;
    }

    public virtual IEnumerator AnimateOut()
    {
        yield return null;
    }

    protected void ConfigureTeamLogo(Team team, Image background, Image logo)
    {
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

public class PlayoffRunPopup : BaseView<Season, bool>
{
    public Button BackButton;
    public PlayoffRunMatchPanel FinalsPanel;
    public PlayoffRunMatchPanel ConferenceFinalsPanel;
    public PlayoffRunMatchPanel ConferenceSemifinalsPanel;
    public PlayoffRunMatchPanel ConferenceQuarterfinalsPanel;

    public override void Configure(Season data)
    {
        var schedule = data.PlayoffSeasonSchedule;
        var scheduleIndex = data.PlayoffSeasonMatchIndex;

        // Schedule entries 0 to 3 map to quarterfinals, semifinals, conference finals and finals,
        // so the schedule needs at least four entries. A match index outside 0 to 3 marks no panel
        // as current.
        ConferenceQuarterfinalsPanel.Configure((PlayoffMatch)schedule[0], scheduleIndex == 0);
        ConferenceSemifinalsPanel.Configure((PlayoffMatch)schedule[1], scheduleIndex == 1);
        ConferenceFinalsPanel.Configure((PlayoffMatch)schedule[2], scheduleIndex == 2);
        FinalsPanel.Configure((PlayoffMatch)schedule[3], scheduleIndex == 3);

        BackButton.onClick.AddListener(OnBack);

        base.Configure(data);
    }

    public override void OnDisplay(bool firstAppearance)
    {
        return;
    }

    public override void WillDestroy()
    {
        return;
    }

    protected void OnBack()
    {
        Close();
    }
}
