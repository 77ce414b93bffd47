/*
 * Presents a dialog where the player picks one team and returns that Team as the view result, or
 * null when closed. Configure sets text, builds a slot per cached team sorted by name, and parks
 * the contents off to the right. OnDisplay then reveals the slots and tweens the contents back
 * into place. Each slot tap calls OnTeamSelected, which recolours the slots and enables the
 * confirm button. OnOKPressed or OnClose sets the result and closes.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TC.BaseClassLibrary;
using TC.Data;
using OBDALIA.NBAEngine.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TeamSelectDialog : BaseView<TeamSelectDialog.ViewData, Team>
{
    /// <summary>
    /// Input options for the dialog. ShowOKButtonAtStart also controls whether the confirm button
    /// is visible after a selection.
    /// </summary>
    public class ViewData
    {
        public bool ShowOKButtonAtStart = true;
        public string TitleBarText { get; set; }
        public string CallToActionText { get; set; }
        public string Message { get; set; }
        public string SelectedTitleIntro { get; set; }
        public string SelectedMessage { get; set; }
        public Color TutorialTitleBarColor { get; set; }
        public bool HasCloseButton = true;
    }

    private static float DESELECTED_ALPHA;
    /// <summary>
    /// This is the alpha given to every slot button when the slots are built, before any team is
    /// chosen.
    /// </summary>
    private static float STARTING_ALPHA = 0.2f;
    public GameObject DialogContents;
    public GameObject TeamSlotHolder;
    public GameObject SlotPrefab;
    public TextMeshProUGUI TitleBarText;
    public TextMeshProUGUI CallToActionText;
    public Button YesButton;
    public TextMeshProUGUI YesButtonText;
    public Button CloseButton;
    public GameObject CloseButtonUI;
    public Image CourtBg;

    /// <summary>
    /// Holds every slot built by PopulateSlots. Selection, reveal and highlight logic iterate over
    /// this list.
    /// </summary>
    private List<TeamSlot> _slots = new List<TeamSlot>();
    private Team _selectedTeam;
    private Vector3 _originalPos;

    public override void Configure(ViewData data)
    {
        base.Configure(data);

        // Zero offsets on both corners make the dialog match its anchor rect, and the scale is
        // reset to 1.
        var rectTransform = transform as RectTransform;
        rectTransform.offsetMin = Vector2.zero;
        rectTransform.offsetMax = Vector2.zero;
        rectTransform.localScale = Vector3.one;


        TitleBarText.text = data.TitleBarText;
        CallToActionText.text = data.CallToActionText;

        // The resting position is saved before the contents are moved 900 units right. OnDisplay
        // tweens back to this saved value.
        _originalPos = DialogContents.transform.localPosition;
        var offsetPos = _originalPos + new Vector3(900, 0, 0);
        DialogContents.transform.localPosition = offsetPos;

        TeamSlotHolder.SetActive(false);
        // The button may be visible but is dimmed and disabled until a team is picked, so
        // confirming with no selection is not possible from here.
        YesButton.gameObject.SetActive(data.ShowOKButtonAtStart);
        YesButton.image.color = new Color(1, 1, 1, 0.5f);
        YesButtonText.color = new Color(1, 1, 1, 0.2f);
        YesButton.enabled = false;

        PopulateSlots();

        // Without a close button, the title is moved to x = 0 so it no longer makes room for the
        // button.
        if (!Data.HasCloseButton)
        {
            CloseButton.gameObject.SetActive(false);
            CloseButtonUI.SetActive(false);
            var pos = TitleBarText.gameObject.transform.localPosition;
            pos.x = 0;
            TitleBarText.gameObject.transform.localPosition = pos;
        }

        _clickBlockerAlphaOverride = 0.7f;
    }

    public override void OnDisplay(bool firstAppearance)
    {
        // Turns on every slot's contents, which PopulateSlots had hidden.
        AnimateInSlots();

        // Slides the contents from the offset set in Configure back to _originalPos over 0.4
        // seconds. OutExpo makes the motion fast at first and slow at the end.
        DOTween.To(
            () => DialogContents.transform.localPosition, 
            (x) => DialogContents.transform.localPosition = x, 
            _originalPos, 0.4f)
            .SetEase(Ease.OutExpo);
    }

    private void PopulateSlots()
    {
        // Teams are ordered with string.CompareTo on Name, which is a culture-sensitive
        // comparison.
        var teams = DataCache.Find<Team>().ToList();
        teams.Sort((x, y) => x.Name.CompareTo(y.Name));

        TeamSlotHolder.SetActive(true);
        foreach (var team in teams)
        {
            var teamSlotGO = GameObject.Instantiate(SlotPrefab);
            var teamSlot = teamSlotGO.GetComponent<TeamSlot>();
            teamSlot.Populate(team, OnTeamSelected);
            // Passing false keeps the slot's local layout values instead of preserving its world
            // position under the new parent.
            teamSlotGO.transform.SetParent(TeamSlotHolder.transform, false);
            teamSlot.gameObject.transform.localScale = Vector3.one;
            teamSlot.Contents.SetActive(false);
            // TeamSlot.Populate has just set the button to opaque white, so this keeps white and
            // only lowers the alpha to STARTING_ALPHA.
            var originalColor = teamSlot.Button.image.color;
            teamSlot.Button.image.color = new Color(originalColor.r, originalColor.g, originalColor.b, STARTING_ALPHA);

            _slots.Add(teamSlot);
        }
    }

    private void AnimateInSlots()
    {
        foreach (var slot in _slots)
        {
            slot.Contents.SetActive(true);
        }
    }

    private void OnTeamSelected(Team team)
    {
        _selectedTeam = team;
        foreach (var slot in _slots)
        {
            var color = slot.Button.image.color;
            // Slots are matched by Id, not by reference. The chosen slot becomes fully opaque and
            // its button is disabled so it cannot be re-selected. The other buttons stay enabled
            // so the choice can change.
            var alpha = (slot.GetTeam().Id == team.Id) ? 1f : DESELECTED_ALPHA;
            slot.Button.enabled = slot.GetTeam().Id != team.Id;
            slot.Button.image.color = new Color(color.r, color.g, color.b, alpha);
        }

        // Builds rich text with the team name bold and upper-cased. For example, an intro of
        // "Pick" and a team named Blue give "Pick <b>BLUE</b>?".
        CallToActionText.text = Data.SelectedTitleIntro + " <b>" +  team.Name.ToUpper() + "</b>?";
        // The button becomes fully opaque and enabled, but it stays hidden when
        // ShowOKButtonAtStart is false.
        YesButton.gameObject.SetActive(Data.ShowOKButtonAtStart);
        YesButton.image.color = new Color(1, 1, 1, 1);
        YesButtonText.color = new Color(1, 1, 1, 1);
        YesButton.enabled = true;
    }

    private void ShowOKButton()
    {
        YesButton.gameObject.SetActive(true);
    }

    private void HighlightTeam(Team team)
    {
        foreach(var slot in _slots)
        {
            // This compares Team references, unlike OnTeamSelected, which compares Ids.
            if(slot.GetTeam() == team)
            {
                slot.Highlight();
            }
            else
            {
                slot.Unhighlight();
            }
        }
    }

    public void OnClose()
    {
        // A null result means no team was chosen.
        _result = null;
        Close();
    }

    public void OnOKPressed()
    {
        // The button is disabled first so a second press cannot run while the dialog closes.
        YesButton.enabled = false;
        _result = _selectedTeam;
        Close();
    }

    public override void WillDestroy()
    {
        
    }
}
