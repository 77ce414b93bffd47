/*
 * Shows one team as a tappable slot and reports the tap through the callback given to Populate.
 */
using System;
using OBDALIA.NBAEngine.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TeamSlot : MonoBehaviour
{
    public GameObject Contents;
    public Image Logo;
    public TextMeshProUGUI Name;
    public Button Button;
    public GameObject Bevel;
    public GameObject HighlightGlow;
    public GameObject SheenContainer;

    private Team _team;
    private Action<Team> _callback;

    public void Populate(Team team, Action<Team> callback)
    {
        TeamImage.AssignTeamLogoToImage(Logo, team.Abbreviation);
        // The button colour is reset to opaque white. TeamSelectDialog reads this colour right
        // after to set its starting alpha.
        Button.image.color = new Color(1, 1, 1);

        _team = team;
        _callback = callback;
    }

    public void OnTap()
    {
        // A slot that was never populated ignores taps.
        if (_callback != null)
        {
            _callback(_team);
        }
    }

    /// <summary>
    /// Highlighted is the state with bevel, button and sheen hidden. Unhighlight turns all three
    /// back on.
    /// </summary>
    public void Highlight()
    {
        Bevel.SetActive(false);
        Button.gameObject.SetActive(false);
        SheenContainer.SetActive(false);
    }

    public void Unhighlight()
    {
        Bevel.SetActive(true);
        Button.gameObject.SetActive(true);
        SheenContainer.SetActive(true);
    }

    public Team GetTeam()
    {
        return _team;
    }
}
