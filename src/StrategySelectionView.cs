/*
 * Runs the defensive strategy popup for one turn. Configure binds each player card to the strategy
 * card at its court slot and sets up the controls by play mode. In PvP the user picks Zone or
 * Man-to-Man, each pick goes to UserGameController.Local, and Ready unlocks two seconds later; in
 * PvE the controls are covered and an opponent-selecting message pulses. OnReady locks every
 * control and finalizes the turn, whether called from the Ready button or the PvP countdown.
 * Coroutines are started by name so StopCoroutine with the same name can cancel them.
 */
using System.Collections;
using System.Collections.Generic;
using CCGKit;
using DG.Tweening;
using NBA.TuningData;
using TC.Model;
using TC.Module;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;
using TC.ClientAI;
using TC.Message;
using OBDALIA.ObjectRegistry;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StrategySelectionView : BaseView<StrategySelectionView.Input, bool> {
    public enum StrategyType {
        NONE = 0,
        ZONE = 1,
        MAN_TO_MAN = 2,
    }

    public class Input {
        public IEnumerable<RPlayerCardInstanceUIController> PlayerCardEnumerable;
        public DefensiveStrategy DefaultStrategy;
        public PlayType Mode;
        public bool ShowFTUEIntro;
        public bool EnableCountdown = true;
    }

    public RectTransform Panel;
    public TextMeshProUGUI Title;
    public TextMeshProUGUI TimeTitle;
    public List<StrategySelectionPlayerCard> DefensePlayerCards;
    public List<StrategySelectionPlayerCard> OffensePlayerCards;
    public StrategyToggle ZoneButton;
    public StrategyToggle ManToManButton;
    public Button ReadyButton;
    public TextMeshProUGUI ReadyButtonText;
    public GameObject OpponentSelectingBg;
    public TextMeshProUGUI OpponentSelectingText;
    public GameObject ButtonCover;

    /// <summary>
    /// Anchored positions of the defense cards, indexed by court slot.
    /// </summary>
    protected Vector2[] _defensePlayerCardPositons;
    /// <summary>
    /// Strategy cards keyed by player card Id so RebindPlayer can find them; Add throws if two
    /// cards share an Id.
    /// </summary>
    protected Dictionary<string, StrategySelectionPlayerCard> _boundCards;
    private StrategyType _selectedStrategy = StrategyType.NONE;

    /// <summary>
    /// Once set, OnZone and OnManToMan ignore further clicks.
    /// </summary>
    private bool _onReadyPressed = false;
    /// <summary>
    /// Set by the first selection; CallOutButtons exits at once when it is set.
    /// </summary>
    private bool _hasSelected = false;

    /// <summary>
    /// The man-to-man highlight color with alpha forced to 1, used as the fully visible target for
    /// both highlights.
    /// </summary>
    private Color _originalButtonHighlightColor;

    private bool _seenConcession = false;

    private void Update() {
        // Polled every frame; the flag makes Close run only once.
        if (StateHandler.Instance.State.LoserConceded && !_seenConcession) {
            _seenConcession = true;
            Close();
        }
    }

    public override void Configure(Input data) {
        base.Configure(data);

        _selectedStrategy = StrategyType.NONE;
        Panel.localScale = Vector3.zero;

        _boundCards = new Dictionary<string, StrategySelectionPlayerCard>();

        // Both the dictionary and this array must exist before ConfigurePlayerCards writes into
        // them.
        _defensePlayerCardPositons = new Vector2[DefensePlayerCards.Count];
        ConfigurePlayerCards();
        ConfigureControls();

        ZoneButton.Enable();
        ManToManButton.Enable();

        Image selectedManHighlight = ManToManButton.SelectedHighlight.GetComponent<Image>();
        Image selectedZoneHighlight = ZoneButton.SelectedHighlight.GetComponent<Image>();

        Color tmp = selectedManHighlight.color;
        tmp.a = 1;
        _originalButtonHighlightColor = tmp;

        Title.text = _data.Mode == PlayType.PvP ? "SELECT DEFENSIVE STRATEGY" : "DEFENSIVE STRATEGY";
        switch (_data.Mode) {
            case PlayType.PvE:
                this.ShowOpponentSelectingUI(true);
                this.ShowReadyButtonUI(false);
                break;
            case PlayType.PvP:
            default:
                this.ShowOpponentSelectingUI(false);
                this.ShowReadyButtonUI(true);
                break;
        }

        // TimeTitle starts transparent; AutoComplete fades it in when the countdown begins.
        TimeTitle.color = new Color(1, 1, 1, 0);

        _clickBlockerAlphaOverride = 0.65f;
    }

    protected void ConfigurePlayerCards() {
        // Each card's court slot index picks the strategy card from the defense or offense list,
        // so the index must lie within that list.
        foreach (RPlayerCardInstanceUIController card in _data.PlayerCardEnumerable) {
            int courtIndex = GetCourtIndex(card.CardData);

            StrategySelectionPlayerCard strategyCard = null;
            if (card.IsDefense()) {
                strategyCard = DefensePlayerCards[courtIndex];
                _defensePlayerCardPositons[courtIndex] = strategyCard.GetComponent<RectTransform>().anchoredPosition;
            } else {
                strategyCard = OffensePlayerCards[courtIndex];
            }

            strategyCard.Bind(card);

            _boundCards.Add(strategyCard.PlayerCard.CardData.Id, strategyCard);
        }
    }

    protected void ConfigureControls() {

        // Only PvP wires up the buttons; Ready starts greyed out until a strategy is chosen.
        if (_data.Mode == PlayType.PvP) {
            ZoneButton.Button.onClick.AddListener(OnZone);
            ManToManButton.Button.onClick.AddListener(OnManToMan);
            ReadyButton.onClick.AddListener(OnReady);

            SetReadyButtonEnabled(false);
            ZoneButton.Enable();
            ManToManButton.Enable();
            ButtonCover.SetActive(false);
        } else if (_data.Mode == PlayType.PvE) {
            ReadyButton.gameObject.SetActive(false);
            ZoneButton.Disable();
            ManToManButton.Disable();
            ButtonCover.SetActive(true);
        } else {
            Debug.LogError("Strategy View showing in a play type mode that isn't known. [" + _data.Mode + "]");
        }
    }

    public override IEnumerator AnimateIn() {
        // With the intro on, the panel waits for the tutorial dialog's coroutine to finish before
        // scaling in.
        if (_data.ShowFTUEIntro) {
            TutorialViewData tvData = new TutorialViewData();
            tvData.AnnouncerDelay = 0f;
            tvData.Title = "PREPARE TO DEFEND";
            tvData.Message = "Time to select a <color=#FF0000>strategy</color> for your defense.";
            tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
            tvData.YOffset = 550f;
            tvData.BackgroundAlpha = 0;
            tvData.ShowCloseButton = true;
            var tracker = TutorialManager.ShowMessage(tvData);

            yield return tracker.DialogCoroutine;
        }

        yield return Panel.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack).WaitForCompletion();
    }

    public override IEnumerator AnimateOut() {
        yield return Panel.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InBack).WaitForCompletion();
    }

    public override void OnDisplay(bool firstAppearance) {
        if (_data.Mode == PlayType.PvP) {
            if (_data.EnableCountdown) {
                // Started by name so OnReady can stop it with StopCoroutine of the same name.
                StartCoroutine("AutoComplete");
            }
            StartCoroutine("CallOutButtons");
        }
    }

    /// <summary>
    /// Pulses both highlights to draw attention: they fade in over 0.3 s, 0.05 s apart, hold 0.7 s,
    /// then fade out over 1.2 s, 0.1 s apart. With the intro on it restarts itself about every 4.85
    /// s (0.05 + 0.7 + 0.1 + 4.0) until a selection stops it.
    /// </summary>
    private IEnumerator CallOutButtons() {
        if (_hasSelected) {
            yield break;
        }

        Image manToManImage = ManToManButton.SelectedHighlight.GetComponent<Image>();
        Image zoneImage = ZoneButton.SelectedHighlight.GetComponent<Image>();
        Color hiddenColor = new Color(_originalButtonHighlightColor.r, _originalButtonHighlightColor.g, _originalButtonHighlightColor.b, 0);

        ManToManButton.SelectedHighlight.SetActive(true);
        ZoneButton.SelectedHighlight.SetActive(true);

        manToManImage.color = hiddenColor;
        zoneImage.color = hiddenColor;

        // Tween ids let CleanupOnSelection kill these mid-fade.
        DOTween.To(() => manToManImage.color, x => manToManImage.color = x, _originalButtonHighlightColor, 0.3f).SetEase(Ease.InExpo).SetId("DOTween_Strat_Man_In");
        yield return new WaitForSeconds(0.05f);
        DOTween.To(() => zoneImage.color, x => zoneImage.color = x, _originalButtonHighlightColor, 0.3f).SetEase(Ease.InExpo).SetId("DOTween_Strat_Zone_In");

        yield return new WaitForSeconds(0.7f);

        DOTween.To(() => manToManImage.color, x => manToManImage.color = x, hiddenColor, 1.2f).SetId("DOTween_Strat_Man_Out");
        yield return new WaitForSeconds(0.1f);
        DOTween.To(() => zoneImage.color, x => zoneImage.color = x, hiddenColor, 1.2f).SetId("DOTween_Strat_Zone_Out");

        if (_data.ShowFTUEIntro) {
            yield return new WaitForSeconds(4.0f);
            StartCoroutine("CallOutButtons");
        }
    }

    public override void WillDestroy() {
    }

    /// <summary>
    /// After 5 s the title fades out and a 10 s countdown fades in, so OnReady is forced about 15 s
    /// after display unless the user is ready first.
    /// </summary>
    protected IEnumerator AutoComplete() {
        yield return new WaitForSeconds(5.0f);

        DOTween.To(() => Title.color, x => Title.color = x, TC.Util.ColorWithAlpha(Color.white, 0), 0.5f);
        DOTween.To(() => TimeTitle.color, x => TimeTitle.color = x, Color.white, 0.5f);

        // Starts 5 s in and loops 10 times at 0.5 s each, pulsing over roughly the last five
        // seconds of the countdown.
        Tweener scaler = TimeTitle.transform.DOScale(Vector3.one * 1.2f, 0.5f).SetLoops(10, LoopType.Yoyo).SetDelay(5.0f);

        float timeLeft = 10.0f;
        while (timeLeft > 0f) {
            TimeTitle.text = timeLeft.ToString("0.0");

            yield return null;
            // Subtracted after the frame, so the loop exits once time reaches zero or below; e.g.
            // 0.03 minus a 0.05 frame gives -0.02, which is never shown because the label is set
            // to 0.0 below.
            timeLeft -= Time.deltaTime;
        }

        ZoneButton.Disable();
        ManToManButton.Disable();

        // Jumps the pulse to its end; an even count of yoyo loops ends at the starting scale.
        scaler.Complete(false);

        TimeTitle.text = "0.0";
        OnReady();
    }

    public void OnZone() {
        // Repeat clicks on the current strategy and clicks after Ready are ignored.
        if (_onReadyPressed || _selectedStrategy == StrategyType.ZONE) {
            return;
        }

        CleanupOnSelection();

        _selectedStrategy = StrategyType.ZONE;

        UserGameController.Local.SelectDefensiveStrategy(DefensiveStrategy.Zone);

        ZoneButton.UpdateSelected(true);
        ManToManButton.UpdateSelected(false);

        // In PvP the chosen button is disabled and the other enabled, so the user can switch but
        // not reselect.
        if (_data.Mode == PlayType.PvP) {
            ManToManButton.Enable();
            ZoneButton.Disable();
        }

        // Greys out Ready and both toggles for two seconds, then unlocks them again.
        StartCoroutine("DelayedToggleReadyButton");
    }

    public void OnManToMan() {
        if (_onReadyPressed || _selectedStrategy == StrategyType.MAN_TO_MAN) {
            return;
        }

        CleanupOnSelection();

        _selectedStrategy = StrategyType.MAN_TO_MAN;

        UserGameController.Local.SelectDefensiveStrategy(DefensiveStrategy.ManToMan);

        ManToManButton.UpdateSelected(true);
        ZoneButton.UpdateSelected(false);

        if (_data.Mode == PlayType.PvP)
        {
            ZoneButton.Enable();
            ManToManButton.Disable();
        }

        StartCoroutine("DelayedToggleReadyButton");
    }

    /// <summary>
    /// Stops the attention pulse and restores both highlights to full alpha, so the highlight shown
    /// by UpdateSelected is not left mid-fade.
    /// </summary>
    private void CleanupOnSelection() {
        _hasSelected = true;

        StopCoroutine("CallOutButtons");

        DOTween.Kill("DOTween_Strat_Man_In");
        DOTween.Kill("DOTween_Strat_Zone_In");
        DOTween.Kill("DOTween_Strat_Man_Out");
        DOTween.Kill("DOTween_Strat_Zone_Out");

        Image manToManImage = ManToManButton.SelectedHighlight.GetComponent<Image>();
        Image zoneImage = ZoneButton.SelectedHighlight.GetComponent<Image>();

        manToManImage.color = _originalButtonHighlightColor;
        zoneImage.color = _originalButtonHighlightColor;
    }

    public void OnReady() {
        Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.BUTTONCLICK);
        Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.MAGENTAENERGY);
        _onReadyPressed = true;
        // Stopping these keeps a pending timer from re-enabling Ready after the turn is finalized,
        // and keeps the countdown from calling OnReady a second time.
        StopCoroutine("DelayedToggleReadyButton");
        ReadyButton.gameObject.SetActive(false);
        ReadyButton.interactable = false;
        ZoneButton.Button.interactable = false;
        ZoneButton.enabled = false;
        ManToManButton.Button.interactable = false;
        ManToManButton.enabled = false;
        ButtonCover.SetActive(true);

        if (_data.Mode == PlayType.PvP) {
            StopCoroutine("AutoComplete");
        }

        UserGameController.Local.FinalizeTurn();
    }

    public void RebindPlayer(RPlayerCardInstanceUIController playerController) {
        StrategySelectionPlayerCard strategyCard = null;
        // Cards that were never bound are ignored.
        _boundCards.TryGetValue(playerController.CardData.Id, out strategyCard);

        if (strategyCard != null) {
            strategyCard.Rebind();
        }
    }

    /// <summary>
    /// Returns the coroutine so a caller can yield until the defense card at toIndex finishes
    /// changing.
    /// </summary>
    public YieldInstruction MovePlayer(RPlayerCardInstanceUIController cardInstanceUIController, int toIndex) {
        StrategySelectionPlayerCard strategyCardToMove = DefensePlayerCards[toIndex];

        return StartCoroutine(strategyCardToMove.Change(cardInstanceUIController));
    }

    protected int GetCourtIndex(RPlayerCardInstance playerCard) {
        // The slot comes from the current game state, so the card must already be placed on the
        // court.
        CourtSlot courtSlot = StateHandler.Instance.State.Court.GetSlotForPlayerCardInstance(playerCard);
        return courtSlot.Index;
    }


    private IEnumerator DelayedToggleReadyButton() {

        // Does nothing while Ready is hidden, as in PvE or after OnReady.
        if (!ReadyButton.gameObject.activeSelf) {
            yield break;
        }

        SetReadyButtonEnabled(false);

        ZoneButton.Button.interactable = false;
        ManToManButton.Button.interactable = false;

        yield return new WaitForSeconds(2.0f);

        // Toggles are made interactable again only in PvP.
        if (_data.Mode == PlayType.PvP) {
            ZoneButton.Button.interactable = true;
            ManToManButton.Button.interactable = true;
        }

        SetReadyButtonEnabled(true);
    }

    private void SetReadyButtonEnabled(bool enabled) {
        // Enabled shows image and text at full alpha; disabled dims the image to 0.5 and the text
        // to 0.3.
        ReadyButton.GetComponent<Image>().color = TC.Util.ColorWithAlpha(Color.white, enabled ? 1.0f : 0.5f);
        ReadyButton.interactable = enabled;
        ReadyButtonText.color = TC.Util.ColorWithAlpha(Color.white, enabled ? 1.0f : 0.3f);
    }

    public void ShowOpponentSelectingUI(bool value) {
        // Killing the previous pulse first keeps repeated calls from stacking tweens; the new
        // pulse fades the text to grey and back forever.
        DOTween.Kill("DOTween_OpponentSelectingText");

        OpponentSelectingBg.SetActive(value);

        if (value) {
            DOTween.To(()=> OpponentSelectingText.color, x=> OpponentSelectingText.color = x, new Color(.3f, .3f, .3f, 1), 0.4f).SetId("DOTween_OpponentSelectingText").SetLoops(-1, LoopType.Yoyo);
        }
    }

    public void ShowReadyButtonUI(bool value) {
        ReadyButton.gameObject.SetActive(value);
    }
}
