/*
 * Runs one deck-building tray that lists the cards of the deck being edited, either players (TEAMS
 * state) or action cards (PLAYBOOKS state), in a vertical column of drag-and-drop slots. A refresh
 * first tears down the old slots, then repositions the title bar and slot group, builds one slot
 * and background per allowed card, fills them from the DeckManager's local deck, and slides them
 * in with staggered tweens. Drops are checked against position, play-type, salary (300) and
 * action-point (25) limits. Adds and removals are passed to the DeckManager and followed by a
 * refresh of the page stats and the card-count bar. `_trayCardState`, `_slots`, `_slotBgs` and
 * `_draggableItems` are shared by every step, so slot building and clearing must stay paired.
 */
using UnityEngine.Events;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TC;
using TC.Core;
using OBDALIA.NBAEngine.Models;
using TC.CCGEngine.Models;
using OBDALIA.ObjectRegistry;
using Action = System.Action;

/// <summary>
/// Vertical drag-and-drop tray configured by DeckMgrTrayInitSettings; it also receives its services
/// through the object registry.
/// </summary>
public class DeckManagerTray : VerticalDragDropTray<DeckMgrTrayInitSettings>, IObjectRegistryClient
{
    public const string PREFAB_PATH = "DeckManagerTray";
    public const string TRAY_SLOT_PREFAB = "DeckManagerTraySlot";
    /// <summary>
    /// Extra distance beyond the slot's own width at which new slots start, so they begin fully off
    /// to the right before sliding in.
    /// </summary>
    private const float SLOT_OFFSCREEN_OFFSET = 100f;
    /// <summary>
    /// The card-count widget is placed this far below the tray Y in PLAYBOOKS mode; for a tray Y of
    /// 1000 it sits at 210.
    /// </summary>
    private const float CARD_COUNT_Y_OFFSET = 790F;
    /// <summary>
    /// ACTION_POINTS_MAX, not this value, is what caps the action cards that the shown code
    /// accepts.
    /// </summary>
    public const int ACTION_DECK_MAX = 12;
    /// <summary>
    /// Used as ceilings: a seventh forward or a fifth guard is refused by
    /// MeetsPositionRequirements.
    /// </summary>
    public const int REQUIRED_FORWARD_COUNT = 6;
    public const int REQUIRED_GUARD_COUNT = 4;
    /// <summary>
    /// Upper bound on the summed Cost of the action cards in the tray; it is also the denominator
    /// of the count label and the progress bar.
    /// </summary>
    private const int ACTION_POINTS_MAX = 25;

    public DeckManager DeckMgr;
    /// <summary>
    /// One background view per slot, kept index-aligned with _slots; it is rebuilt by CreateSlots
    /// and walked by the enter animation and the clear routine.
    /// </summary>
    private List<IBlankSlot> _slotBgs = new List<IBlankSlot>();
    public GameObject SlotBgs;
    public GameObject ModifyUI;
    public GameObject TeamsUI;
    public GameObject PlaybooksUI;
    public SalaryCapTrayUI SalaryUI;

    public GameObject PlayersTitleBarBg;
    public TextMeshProUGUI PlayerTitleBarText;
    public GameObject ActionsTitleBarBg;
    public TextMeshProUGUI ActionsTitleBarText;
    public GameObject CardCountUI;
    public TextMeshProUGUI CardCountText;
    public Image CardCountProgressBarImage;
    public ParticleSystem UpdatePlaybookSparkles;

    private float _modifySlotPadding;
    private float _modifySlotHeight;
    private float _selectSlotHeight;
    /// <summary>
    /// Allowed positions for TEAMS mode. Init does not create this list, so it must be set through
    /// SetRequiredPositionType before a TEAMS refresh, because CreateSlots reads its first entry.
    /// </summary>
    private List<Position> _requiredPositionTypes;
    private List<PlayType> _requiredPlayTypes;
    private bool _isSalaryUIAvailable;
    private int _cardMax;
    private Color _emptySlotBgColor;
    private float _trayY;
    private float _modifyMaxYOffset;
    /// <summary>
    /// True while the enter animation runs; MeetsLocalDropRequirements refuses every drop until
    /// AnimateSlotsIntoTray clears it.
    /// </summary>
    private bool _areSlotsAnimatingIn = false;
    /// <summary>
    /// These guard flags keep a repeated rejected drop from restarting the alert fade while one is
    /// already running.
    /// </summary>
    private bool _showingSalaryReqAlert = false;
    private bool _showingActionPointReqAlert = false;
    /// <summary>
    /// Colour the progress bar fades back to after each count update; it is set by
    /// SetActionCardProgressBarColor.
    /// </summary>
    private Color _originalProgressBarColor;

    private DeckManager.CardState _trayCardState;
    public DeckManager.CardState CardState
    {
        get { return _trayCardState; }
    }

    /// <summary>
    /// Filled by InjectObjectRegistryDependencies when Awake runs.
    /// </summary>
    [ObjectRegistryDependency] protected IDeckService _deckService;

    public void Awake()
    {
        this.InjectObjectRegistryDependencies();
    }

    /// <summary>
    /// Loads the tray prefab from Resources under Prefabs/DeckManager and returns its component;
    /// Init must be called before any refresh.
    /// </summary>
    public static DeckManagerTray Create()
    {
        GameObject trayObj = ObjMgr.InstantiateResource("Prefabs/DeckManager/" + PREFAB_PATH);
        DeckManagerTray tray = trayObj.GetComponent<DeckManagerTray>();

        return tray;
    }

    /// <summary>
    /// The base Init runs first because the salary UI id below is built from _config.TrayId. The
    /// required play types start empty; the required positions are not initialised here.
    /// </summary>
    public override void Init(DeckMgrTrayInitSettings config)
    {
        base.Init(config);

        DeckMgr = config.DeckManager;
        UpdatePlaybookSparkles.gameObject.SetActive(false);
        SalaryUI.SetId("SalaryUI_" + _config.TrayId);

        _requiredPlayTypes = new List<PlayType>();

        _modifySlotHeight = config.ModifySlotHeight;
        _selectSlotHeight = config.SelectSlotHeight;

        _modifySlotPadding = config.ModifySlotPadding;
    }

    public void SetModifySlotPadding(float value)
    {
        _modifySlotPadding = value;
    }

    public void SetModifyMaxYOffset(float modifyMaxYOffset)
    {
        _modifyMaxYOffset = modifyMaxYOffset;
    }

    public void SetSalaryUIAvailable(bool value)
    {
        _isSalaryUIAvailable = value;
        this.SalaryUI.gameObject.SetActive(value);
    }

    public void SetRequiredPositionType(List<Position> positionTypes)
    {
        _requiredPositionTypes = positionTypes;
    }

    public void SetRequiredPlayType(List<PlayType> playTypes)
    {
        _requiredPlayTypes = playTypes;
    }

    public void SetCardMax(int cardMax)
    {
        _cardMax = cardMax;
    }

    public int GetCardMax()
    {
        return _cardMax;
    }

    public void SetTrayY(float trayY)
    {
        _trayY = trayY;
    }

    public void SetEmptySlotBgColor(Color color)
    {
        _emptySlotBgColor = color;
    }

    public void SetTitleBar(string title)
    {
        this.PlayerTitleBarText.text = title;
    }

    /// <summary>
    /// Writes the actions title bar, while the one-argument overload writes the players title bar.
    /// </summary>
    public void SetTitleBar(string title, Color color)
    {
        this.ActionsTitleBarText.text = title;
    }

    public void SetActionCardProgressBarColor(Color color)
    {
        _originalProgressBarColor = color;
    }

    /// <summary>
    /// Stores the new mode even when the tray is inactive; the rebuild runs only when the tray is
    /// active in the hierarchy, otherwise a later RefreshTrayCo picks the mode up.
    /// </summary>
    public IEnumerator SetCardState(DeckManager.CardState cardState, bool refreshPages = true)
    {
        _trayCardState = cardState;

        if (this.gameObject.activeInHierarchy)
            yield return StartCoroutine(RefreshTrayCo(refreshPages));
    }

    /// <summary>
    /// The old slots are cleared before layout and population because ClearTrayCo walks the current
    /// _slotBgs and _slots, which CreateSlots replaces with new lists.
    /// </summary>
    public IEnumerator RefreshTrayCo(bool refreshPages = true)
    {
        if (!this.gameObject.activeInHierarchy)
            yield break;

        yield return StartCoroutine(this.ClearTrayCo());

        RefreshTrayY();
        RefreshSalaryUI();
        RefreshHeader();

        this.ModifyUI.SetActive(true);

        yield return StartCoroutine(PopulateTrayForModifyCo(refreshPages));
    }

    /// <summary>
    /// Destroys the background views first, skipping entries whose view is gone, then lets the base
    /// class destroy the slots themselves.
    /// </summary>
    public void DestroySlotBgs()
    {
        foreach (IBlankSlot slotBg in _slotBgs)
        {
            if (slotBg != null && slotBg.ViewTransform != null && slotBg.ViewTransform.gameObject != null)
            {
                GameObject.Destroy(slotBg.ViewTransform.gameObject);
            }
        }

        DestroySlots();
    }

    /// <summary>
    /// Accepts only when the DeckManager reports room, the item is not already in this tray, and
    /// the DeckManager's drop rules pass.
    /// </summary>
    public override bool CanAcceptItem(IDraggable draggedItem)
    {
        return !DeckMgr.AreTraysFull() && !Contains(draggedItem) && MeetsDropRequirements(draggedItem);
    }
    public override bool MeetsDropRequirements(IDraggable draggedItem)
    {
        return DeckMgr.MeetsDropRequirements(draggedItem);
    }
    /// <summary>
    /// Tray-local drop rules. In TEAMS mode the item must be a PlayerCardInstanceUIController, and
    /// in PLAYBOOKS mode an ActionCardInstanceUIController, because the casts below are used
    /// without a null check.
    /// </summary>
    public bool MeetsLocalDropRequirements(IDraggable draggedItem)
    {
        // Do not allow item to be accepted while there are animations in progress
        if (_areSlotsAnimatingIn)
        {
            return false;
        }
        // An empty required-position list means any position is allowed here. Example of the
        // salary check: 280 already used plus a 25-cost card gives 305, which is over 300, so the
        // drop is refused and the alert is shown.
        if (_trayCardState == DeckManager.CardState.TEAMS)
        {
            if (_requiredPositionTypes.Count > 0 && !_requiredPositionTypes.Contains((draggedItem as PlayerCardInstanceUIController).CardData.Position))
            {
                return false;
            }
            if (!MeetsPositionRequirements(draggedItem as PlayerCardInstanceUIController))
            {
                return false;
            }
            if (DeckMgr.GetPlayerSalaryTotal() + (draggedItem as PlayerCardInstanceUIController).CardData.Cost > 300)
            {
                DeckMgr.ShowSalaryRequirementAlert();
                return false;
            }

            // A second copy of the same card instance Id is refused even when every limit passes.
            if (ContainsCardId(draggedItem)) return false;
        }
        else if (_trayCardState == DeckManager.CardState.PLAYBOOKS)
        {
            if (_requiredPlayTypes.Count > 0 && !_requiredPlayTypes.Contains((draggedItem as ActionCardInstanceUIController).CardData.PlayType))
            {
                return false;
            }
            // Example: 20 points in the tray plus a 6-point card is 26, which is over 25, so the
            // alert flashes and the drop is refused; exactly 25 is allowed.
            if ((CurrentActionPointTotal + (draggedItem as ActionCardInstanceUIController).CardData.Cost) > ACTION_POINTS_MAX)
            {
                ShowActionPointReqAlert();
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Counts forwards and guards already in the tray and refuses a card of a position whose quota
    /// is full; other positions always pass.
    /// </summary>
    private bool MeetsPositionRequirements(PlayerCardInstanceUIController playerCardController)
    {
        Position newCardPosition = playerCardController.CardData.Position;
        List<IDraggable> currentForwards = _draggableItems.Where(x => (x as PlayerCardInstanceUIController).CardData.Position == Position.FORWARD).ToList();
        List<IDraggable> currentGuards = _draggableItems.Where(x => (x as PlayerCardInstanceUIController).CardData.Position == Position.GUARD).ToList();

        if (newCardPosition == Position.FORWARD && currentForwards.Count >= REQUIRED_FORWARD_COUNT)
        {
            return false;
        }
        if (newCardPosition == Position.GUARD && currentGuards.Count >= REQUIRED_GUARD_COUNT)
        {
            return false;
        }

        return true;
    }
    /// <summary>
    /// Builds _cardMax empty slots, then wraps each matching card of the local deck in a
    /// DeckSlot-view controller sized to the modify slot height. It stops once _cardMax cards are
    /// collected and sorts them the same way later adds are sorted, so their slot order matches.
    /// </summary>
    private IEnumerator PopulateTrayForModifyCo(bool refreshPages = true)
    {
        yield return StartCoroutine(CreateSlots(_cardMax, _modifySlotPadding));

        List<IDraggable> initialCards = new List<IDraggable>();
        if (_trayCardState == DeckManager.CardState.TEAMS)
        {
            UpdateMaxYOffset(0f);
            // Teams mode has no action-point counter, so the count widget stays hidden.
            CardCountUI.SetActive(false);

            foreach (PlayerCardInstance card in DeckMgr.LocalPlayerDeck.Items)
            {
                if (initialCards.Count >= _cardMax)
                {
                    break;
                }
                // Only cards whose position is in the required list are shown; with an empty list
                // no player is added.
                if (_requiredPositionTypes.Contains(card.Card.Position))
                {
                    PlayerCardInstanceUIController playerCardController =
                        CardFactory.Instance.CreatePlayerCard(card, CardViewType.DeckSlot,
                        null, Vector3.zero, ViewDynamics.CardFacing.Up);

                    // Resets rotation and height so that the card fits the slot, and sets a drag
                    // layer and scale so a dragged card is drawn above the tray.
                    playerCardController.ViewTransform.rotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
                    playerCardController.SetViewHeight(_modifySlotHeight);
                    (playerCardController.View as DeckSlotPlayerCardView).ScaleDiamondStatsToHeight();

                    playerCardController.SetOptionalDragLayer(DeckManagerDragLayer.Instance.transform);
                    playerCardController.SetOptionalDragScale(DeckManagerTraySlot.DraggingScale);

                    initialCards.Add(playerCardController);
                }
            }

            initialCards.Sort(SortPlayers);
            TeamsUI.SetActive(true);
            PlaybooksUI.SetActive(false);
        }
        else if (_trayCardState == DeckManager.CardState.PLAYBOOKS)
        {
            // The top offset differs by mode: 0 for teams, the configured _modifyMaxYOffset for
            // playbooks.
            UpdateMaxYOffset(_modifyMaxYOffset);
            foreach (ActionCardInstance card in DeckMgr.LocalActionDeck.Items)
            {
                if (initialCards.Count >= _cardMax)
                {
                    break;
                }
                if (_requiredPlayTypes.Contains(card.Card.PlayType))
                {
                    ActionCardInstanceUIController actionCardController =
                        CardFactory.Instance.CreateActionCard(card, CardViewType.DeckSlot,
                        null, Vector3.zero, ViewDynamics.CardFacing.Up);

                    actionCardController.ViewTransform.rotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
                    actionCardController.SetViewHeight(_modifySlotHeight);
                    (actionCardController.View as DeckSlotActionCardView).ScaleDiamondStatsToHeight();

                    actionCardController.SetOptionalDragLayer(DeckManagerDragLayer.Instance.transform);
                    actionCardController.SetOptionalDragScale(DeckManagerTraySlot.DraggingScale);
                    initialCards.Add(actionCardController);
                }
            }

            initialCards.Sort(SortActions);
            PlaybooksUI.SetActive(true);
            TeamsUI.SetActive(false);

            RectTransform cardCountRt = CardCountUI.GetComponent<RectTransform>();
            float cardCountAnchoredY = this._trayY - CARD_COUNT_Y_OFFSET;
            cardCountRt.anchoredPosition = new Vector2(cardCountRt.anchoredPosition.x, cardCountAnchoredY);
        }

        // Cards are placed without animation while their slots are still offscreen; they arrive
        // with the slot slide-in that starts after the short pause.
        AddItemsToSlots(initialCards, false);
        UpdateCardCountUI();
        yield return new WaitForSeconds(0.1f);

        yield return StartCoroutine(AnimateSlotsIntoTray());

        // Refresh the tray stats in case the decks were already populated
        UpdateTrayStats();

        // The pages are refreshed last so that they can reflect what the tray now holds.
        yield return StartCoroutine(DeckMgr.RefreshPagesFromTray(false, refreshPages));
    }

    /// <summary>
    /// Replaces _slots, _slotBgs and _draggableItems with fresh lists, so the previous contents
    /// must already be cleared. Each slot gets a matching background; both are placed off to the
    /// right and stacked downward. Example: height 120 and padding 10 put slot 2 at y = -260 and x
    /// = slot width + 100.
    /// </summary>
    private IEnumerator CreateSlots(int slotMax, float slotPadding)
    {
        _slots = new List<DeckManagerTraySlot>();
        _slotBgs = new List<IBlankSlot>();
        _draggableItems = new List<IDraggable>();
        float blankSlotHeight = 0;
        this._slotMax = slotMax;
        for (int i = 0; i < this._slotMax; i++)
        {
            GameObject deckTraySlotObj = ObjMgr.InstantiateResource("Prefabs/DeckManager/" + TRAY_SLOT_PREFAB);
            DeckManagerTraySlot slotClass = deckTraySlotObj.GetComponent<DeckManagerTraySlot>();
            slotClass.Init(this, i);
            _slots.Add(slotClass);
            deckTraySlotObj.transform.SetParent(SlotGroup.transform);
            deckTraySlotObj.transform.localScale = Vector3.one;

            RectTransform deckTraySlotRt = deckTraySlotObj.GetComponent<RectTransform>();
            RectTransformResizer.StretchWidthToParent(deckTraySlotRt);

            BoxCollider bc = deckTraySlotObj.GetComponent<BoxCollider>();
            // The collider is 50 units wider than the slot and has a fixed 200-unit height,
            // whatever the slot height.
            bc.size = new Vector3(deckTraySlotRt.rect.width + 50, 200, 20);

            BlankSlotData blankSlotData = new BlankSlotData();
            // The empty-slot label and tap action use the first required position or play type, so
            // the matching list must have at least one entry.
            if (_trayCardState == DeckManager.CardState.TEAMS)
            {
                blankSlotData.ButtonCallback = OnSuggestPositionPressed;

                blankSlotData.SlotText = "ADD " + _requiredPositionTypes[0].ToString().ToUpper();
            }
            else if (_trayCardState == DeckManager.CardState.PLAYBOOKS)
            {
                blankSlotData.ButtonCallback = OnSuggestActionPressed;

                blankSlotData.SlotText = "ADD " + _requiredPlayTypes[0].ToString().ToUpper();
            }
            IBlankSlot blankSlot = BlankModifyDeckSlot.Create(blankSlotData);
            BlankModifyDeckSlot blankModifySlot = blankSlot as BlankModifyDeckSlot;

            blankModifySlot.UpdateBgColor(_emptySlotBgColor);
            blankSlot.ShowPlusSign(false);
            blankSlotHeight = _modifySlotHeight;

            deckTraySlotRt.sizeDelta = new Vector2(deckTraySlotRt.sizeDelta.x, blankSlotHeight);
            // Backgrounds start hidden; AnimateSlotIntoTray activates each one as it slides in.
            blankSlot.ViewTransform.gameObject.SetActive(false);
            _slotBgs.Add(blankSlot);

            blankSlot.ViewTransform.SetParent(SlotBgs.transform);
            blankSlot.ViewTransform.localScale = Vector3.one;
            blankSlot.ViewTransform.localPosition = new Vector3(0, 0, 5);
            RectTransform blankRt = blankSlot.ViewTransform.GetComponent<RectTransform>();
            RectTransformResizer.StretchWidthToParent(blankRt);
            blankRt.sizeDelta = new Vector2(blankRt.sizeDelta.x, blankSlotHeight);

            float slotWidth = blankSlot.ViewTransform.GetComponent<RectTransform>().rect.width;

            // The background copies the slot's starting position so that the two stay aligned
            // during the enter tween.
            deckTraySlotObj.transform.localPosition = Vector3.zero + new Vector3(slotWidth + SLOT_OFFSCREEN_OFFSET, i * -(blankSlotHeight + slotPadding), 0f);
            blankSlot.ViewTransform.localPosition = deckTraySlotObj.transform.localPosition;
        }

        yield break;
    }

    /// <summary>
    /// Hides the button inside the pressed slot, then asks the DeckManager to create a playbook
    /// deck; the slot must be a BlankSelectDeckSlot.
    /// </summary>
    private void OnNewPlaybookPressed(IBlankSlot slot)
    {
        Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.BUTTONCLICK);

        // Hide the new playbook button wrapped in the pressed slot
        Button slotButton = (slot as BlankSelectDeckSlot).SlotButton;
        if (slotButton != null)
        {
            slotButton.gameObject.SetActive(false);
        }

        DeckMgr.CreatePlaybookDeck();
    }

    private void OnExistingPlaybookPressed(SelectPlaybookDeckSlot deckSlot)
    {
        Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.BUTTONCLICK);
        DeckMgr.ModifyPlaybookDeck(deckSlot.Deck, true);
    }

    /// <summary>
    /// Comparison used for player lists: between different positions, the larger Position enum
    /// value comes first. Within one position, or for the same instance Id, cost is descending, so
    /// a 40-cost forward precedes a 25-cost forward.
    /// </summary>
    private int SortPlayers(IDraggable x, IDraggable y)
    {
        PlayerCardInstanceUIController ax = ((PlayerCardInstanceUIController)x);
        PlayerCardInstanceUIController ay = ((PlayerCardInstanceUIController)y);

        if (ax.CardData.Id == ay.CardData.Id)
        {
            return ((CardInstance<PlayerCard>)(ay.CardData)).Cost.CompareTo(((CardInstance<PlayerCard>)ax.CardData).Cost);
        }

        if (ax.CardData.Position == ay.CardData.Position)
        {
            return ((CardInstance<PlayerCard>)(ay.CardData)).Cost.CompareTo(((CardInstance<PlayerCard>)ax.CardData).Cost);
        }
        else
        {
            return ay.CardData.Position.CompareTo(ax.CardData.Position);
        }
    }
    /// <summary>
    /// Comparison used for action lists: play types go in ascending enum order. Within a play type,
    /// or for the same instance Id, cost is descending, so a 5-cost card precedes a 3-cost card of
    /// the same type.
    /// </summary>
    private int SortActions(IDraggable x, IDraggable y)
    {
        ActionCardInstanceUIController ax = ((ActionCardInstanceUIController)x);
        ActionCardInstanceUIController ay = ((ActionCardInstanceUIController)y);

        if (ax.CardData.Id == ay.CardData.Id)
        {
            return ((CardInstance<ActionCard>)(ay.CardData)).Cost.CompareTo(((CardInstance<ActionCard>)ax.CardData).Cost);
        }

        if (ax.CardData.PlayType == ay.CardData.PlayType)
        {
            return ((CardInstance<ActionCard>)(ay.CardData)).Cost.CompareTo(((CardInstance<ActionCard>)ax.CardData).Cost);
        }
        else
        {
            return ax.CardData.PlayType.CompareTo(ay.CardData.PlayType);
        }
    }

    /// <summary>
    /// Changes only the top edge offset of this tray's RectTransform and keeps the horizontal
    /// value.
    /// </summary>
    public void UpdateMaxYOffset(float maxYOffset)
    {
        RectTransform thisTransform = gameObject.GetComponent<RectTransform>();
        thisTransform.offsetMax = new Vector2(thisTransform.offsetMax.x, maxYOffset);
    }

    /// <summary>
    /// Puts the title bar of the current mode at the tray Y and the slot group 65 units below it.
    /// Example: a tray Y of 400 gives a title bar at 400 and slots starting at 335. In playbooks
    /// mode the title bar height becomes 80% of the slot height.
    /// </summary>
    private void RefreshTrayY()
    {
        float titleBarYOffset = 0F;
        float extraYOffset = 65f;
        float actualTrayY = this._trayY - titleBarYOffset;

        if (_trayCardState == DeckManager.CardState.TEAMS)
        {
            RectTransform playersTitleBarRt = PlayersTitleBarBg.gameObject.GetComponent<RectTransform>();
            playersTitleBarRt.anchoredPosition = new Vector2(playersTitleBarRt.anchoredPosition.x, actualTrayY);
        }
        else if (_trayCardState == DeckManager.CardState.PLAYBOOKS)
        {
            RectTransform actionsTitleBarRt = ActionsTitleBarBg.GetComponent<RectTransform>();
            actionsTitleBarRt.sizeDelta = new Vector2(actionsTitleBarRt.sizeDelta.x, this._modifySlotHeight * .8f);

            RectTransform actionsTitleBarRtByObject = ActionsTitleBarBg.gameObject.GetComponent<RectTransform>();
            actionsTitleBarRtByObject.anchoredPosition = new Vector2(actionsTitleBarRtByObject.anchoredPosition.x, actualTrayY);
        }

        RectTransform slotGroupRt = SlotGroup.gameObject.GetComponent<RectTransform>();

		// Position the card slots a little lower so that the first card
		// doesn't overlap the title bar.
        slotGroupRt.anchoredPosition = new Vector2(slotGroupRt.anchoredPosition.x, actualTrayY - extraYOffset);
    }

    private void UpdateTrayStats()
    {
        // Let the DeckManager refresh the tray stats (salary used / action points used).
        DeckMgr.UpdateTrayStats();
    }

    /// <summary>
    /// Ignored unless the salary UI is enabled and the tray is in TEAMS mode.
    /// </summary>
    public void UpdateSalaryUI(float remainingSalary, float totalSalary)
    {
        if (_isSalaryUIAvailable && _trayCardState == DeckManager.CardState.TEAMS)
        {
            SalaryUI.Refresh(remainingSalary, totalSalary);
        }
    }

    private void RefreshHeader()
    {
    }

    private void RefreshSalaryUI()
    {
        SalaryUI.gameObject.SetActive(_isSalaryUIAvailable);
    }

    /// <summary>
    /// Matches by card instance Id against the items already in the tray. The type of the dragged
    /// item decides which cast is used for the stored items, so the tray must hold only that
    /// controller type.
    /// </summary>
    private bool ContainsCardId(IDraggable draggedItem)
    {
        String draggedId = string.Empty;

        if (draggedItem is PlayerCardInstanceUIController)
        {
            draggedId = (draggedItem as PlayerCardInstanceUIController).CardData.Id;
            foreach (IDraggable item in Items)
            {
                if (draggedId == (item as PlayerCardInstanceUIController).CardData.Id)
                {
                    return true;
                }
            }
        }
        else if (draggedItem is ActionCardInstanceUIController)
        {
            draggedId = (draggedItem as ActionCardInstanceUIController).CardData.Id;
            foreach (IDraggable item in Items)
            {
                if (draggedId == (item as ActionCardInstanceUIController).CardData.Id)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Raises the animating flag, shows the title bar or counter of the mode, then starts one enter
    /// tween per background with a delay of 0.05 s times its index. Each inner call returns at
    /// once, so the tweens overlap. Example: 8 slots wait 8 × 0.05 + 0.3 = 0.7 s, covering the last
    /// tween, which starts at 0.35 s and ends at 0.65 s.
    /// </summary>
    public IEnumerator AnimateSlotsIntoTray()
    {
        _areSlotsAnimatingIn = true;
        if (DeckMgr.GetSceneState() == DeckManager.DeckSceneState.MY_CARDS)
        {
            yield break;
        }

        if (_trayCardState == DeckManager.CardState.PLAYBOOKS)
        {
            ActionsTitleBarBg.SetActive(true);
            CardCountUI.SetActive(true);
        }
        else if (_trayCardState == DeckManager.CardState.TEAMS)
        {
            PlayersTitleBarBg.SetActive(true);
        }

        int slotBgIndex = 0;
        float delayDelta = 0.05f;
        float enterDuration = 0.3f;
        foreach (IBlankSlot slotBg in _slotBgs)
        {
            DeckManagerTraySlot slot = null;
            if (slotBgIndex < _slots.Count)
            {
                slot = _slots[slotBgIndex];
            }

            yield return StartCoroutine(AnimateSlotIntoTray(slotBg.ViewTransform.gameObject, slot, enterDuration, slotBgIndex * delayDelta));
            slotBgIndex++;
        }

        yield return new WaitForSeconds(slotBgIndex * delayDelta + enterDuration);
        // Other listeners learn here that the slide-in has ended; drops are re-enabled on the next
        // line.
        Messenger.Broadcast("DeckTrayAnimatedIn");
        _areSlotsAnimatingIn = false;
    }

    /// <summary>
    /// Parents the slot to its background so that both move together, slides the background's x to
    /// 0 with an OutExpo ease, and returns the slot to SlotGroup when the tween completes. The
    /// tween id carries the slot index so that EndSlotEnterTweens can kill it.
    /// </summary>
    public IEnumerator AnimateSlotIntoTray(GameObject slotBg, DeckManagerTraySlot slot, float enterDuration = 0, float delay = 0)
    {
        if (slot != null)
        {
            slot.transform.SetParent(slotBg.transform);
        }

        Vector3 originalPosition = slotBg.transform.localPosition;
        slotBg.SetActive(true);

        DOTween.To(() => slotBg.transform.localPosition, x => slotBg.transform.localPosition = x, new Vector3(0f, originalPosition.y, originalPosition.z), enterDuration)
            .SetId("EnterTween" + slot.SlotIndex)
            .SetEase(Ease.OutExpo)
            .SetDelay(delay)
            .OnComplete(delegate ()
            {
                if (slot != null)
                {
                    slot.gameObject.transform.SetParent(SlotGroup.transform);
                }
            });
        yield break;

    }

    public void AddToTrays(IDraggable cardController, bool animates = true)
    {
        DeckMgr.AddToTrays(cardController, animates);
    }

    /// <summary>
    /// Inserts the card into _draggableItems only to sort it and read its sorted index, then takes
    /// it back out before moving it into the slot at that index. Example: if it sorts second among
    /// three held cards, it goes to _slots[1].
    /// </summary>
    public override void AddItemToTray(IDraggable cardController, bool animates = true)
    {
        int index = 0;
        List<IDraggable> dragItems = _draggableItems;
        dragItems.Add(cardController);
        if (_trayCardState == DeckManager.CardState.TEAMS)
        {
            dragItems.Sort(SortPlayers);
        }
        else if (_trayCardState == DeckManager.CardState.PLAYBOOKS)
        {
            dragItems.Sort(SortActions);
        }
        index = dragItems.FindIndex(x => x == cardController);

        dragItems.Remove(cardController);
        MoveItemToSlot(cardController, _slots[index], true);

        UpdateCardCountUI();
        DeckMgr.RefreshPageStats();
    }

    /// <summary>
    /// Adds the card through the base class, then has the DeckManager refresh the salary and
    /// action-point stats.
    /// </summary>
    public override void AddItemToSlot(IDraggable cardController)
    {
        base.AddItemToSlot(cardController);
        UpdateTrayStats();
    }

    private void AddToLocalDeck(List<IDraggable> cardControllers)
    {
        foreach (var cardController in cardControllers)
        {
            AddToLocalDeck(cardController as ICardUIController);
        }
    }
    /// <summary>
    /// Updates the local deck first, then starts a page refresh without waiting for it.
    /// </summary>
    public void AddToLocalDeck(ICardUIController cardController)
    {
        DeckMgr.AddToLocalDeck(cardController);
        StartCoroutine(DeckMgr.RefreshPagesFromTray(false, true));
    }

    private void RemoveFromLocalDeck(IDraggable cardController)
    {
        // The search string is cleared before the removal so that the page refresh runs with no
        // search filter.
        DeckMgr.SetSearchString(string.Empty);
        DeckMgr.RemoveFromLocalDeck(cardController as ICardUIController);
        StartCoroutine(DeckMgr.RefreshPagesFromTray(false, true));
    }

    /// <summary>
    /// Order: update the local deck and pages, empty the slot, then refresh the stats and the count
    /// bar so both read the reduced contents.
    /// </summary>
    public void RemoveItem(IDraggable item, DeckManagerTraySlot slot)
    {
        RemoveFromLocalDeck(item);
        ClearSlot(slot, 0, 0, true);
        UpdateTrayStats();
        UpdateCardCountUI();
    }

    public void ClearTray()
    {
        StartCoroutine("ClearTrayCo");
    }
    /// <summary>
    /// Hides the title bars and counter, shrinks each background, and destroys it with its slot. It
    /// stops at the first background whose view is gone. It resets the item list so the totals read
    /// zero until cards are added again.
    /// </summary>
    public override IEnumerator ClearTrayCo()
    {
        StopCoroutine("AnimateSlotsIntoTray");
        ActionsTitleBarBg.SetActive(false);
        CardCountUI.SetActive(false);
        PlayersTitleBarBg.SetActive(false);

        int slotBgIndex = 0;
        foreach (IBlankSlot slotBg in _slotBgs)
        {
            if (slotBg == null || slotBg.ViewTransform == null)
            {
                yield break;
            }
            slotBg.ViewTransform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
            GameObject slotBgObj = slotBg.ViewTransform.gameObject;

            if (slotBgObj != null && slotBgIndex < _slots.Count)
            {
                ClearSlotBg(slotBgObj, _slots[slotBgIndex]);
            }
            slotBgIndex++;
        }

        _draggableItems = new List<IDraggable>();
        yield break;
    }

    /// <summary>
    /// The slot is moved under the background before the background is destroyed, so Unity destroys
    /// it as a child. Enter tweens are killed first so that a pending OnComplete cannot move the
    /// slot back to SlotGroup. Any held item is then cleared from the slot.
    /// </summary>
    public void ClearSlotBg(GameObject slotBg, DeckManagerTraySlot slot, float exitDuration = 0, float delay = 0)
    {
        slot.transform.SetParent(slotBg.transform);
        EndSlotEnterTweens();
        if (slotBg != null)
        {
            GameObject.Destroy(slotBg);
        }

        IDraggable item = slot.Item;
        if (item != null)
        {
            ClearSlot(slot, 0, 0, false);
        }
    }

    // The enter tweens run with delays, so they must be killed on each slot
    // before the slots are removed.
    private void EndSlotEnterTweens()
    {
        foreach (DeckManagerTraySlot slot in _slots)
        {
            DOTween.Kill("EnterTween" + slot.SlotIndex);
        }
    }

    /// <summary>
    /// Shows the points used as "used/25" with the maximum in grey, then tweens the fill to the
    /// used fraction over 0.5 s. Example: 10 points give a fill of 0.4. While the fraction is
    /// strictly between 0 and 1 on an active tray, the bar flashes white and fades back to the
    /// original colour over 0.6 s. The tween ids carry the tray id so that two trays do not share
    /// them.
    /// </summary>
    private void UpdateCardCountUI()
    {
        CardCountText.text = this.CurrentActionPointTotal.ToString() + "/<color=#AAAAAA>" + ACTION_POINTS_MAX.ToString() + "</color>";

        float toProgress = ((float)CurrentActionPointTotal / (float)ACTION_POINTS_MAX);

        if (this.gameObject.activeSelf && toProgress > 0 && toProgress < 1)
        {
            CardCountProgressBarImage.color = Color.white;
        }

        DOTween.To(() => CardCountProgressBarImage.fillAmount, x => CardCountProgressBarImage.fillAmount = x, toProgress, 0.5f)
            .SetEase(Ease.OutExpo)
            .SetId("AdjustCardCountProgress" + _config.TrayId)
            .OnComplete(() => { })
            .OnUpdate(() => { });

        DOTween.To(() => this.CardCountProgressBarImage.color, x => this.CardCountProgressBarImage.color = x, this._originalProgressBarColor, 0.6f)
            .SetEase(Ease.InExpo)
            .SetId("AdjustCardCountProgressColor" + _config.TrayId);
    }

    /// <summary>
    /// In TEAMS mode returns GUARD when forwards have reached 6, FORWARD when guards have reached
    /// 4, and null otherwise; always null in PLAYBOOKS mode. Forwards are checked first, so with
    /// both full the answer is GUARD.
    /// </summary>
    private Position? GetSuggestedPosition()
    {
        Position? suggestedPosition = null;
        List<IDraggable> currentForwards;
        List<IDraggable> currentGuards;
        if (_trayCardState == DeckManager.CardState.TEAMS)
        {
            currentForwards = _draggableItems.Where(x => x is PlayerCardInstanceUIController
                && (x as PlayerCardInstanceUIController).CardData.Position == Position.FORWARD).ToList();
            currentGuards = _draggableItems.Where(x => x is PlayerCardInstanceUIController
                && (x as PlayerCardInstanceUIController).CardData.Position == Position.GUARD).ToList();

            if (currentForwards.Count >= REQUIRED_FORWARD_COUNT)
            {
                suggestedPosition = Position.GUARD;
            }
            else if (currentGuards.Count >= REQUIRED_GUARD_COUNT)
            {
                suggestedPosition = Position.FORWARD;
            }
        }

        return suggestedPosition;
    }
    /// <summary>
    /// Does nothing until the tutorial is complete; otherwise asks the pages to suggest players of
    /// the first required position.
    /// </summary>
    public void OnSuggestPositionPressed(IBlankSlot suggestionSlot)
    {
        if (!Registry.Find<ITutorialTracker>().HasCompletedTutorial())
        {
            return;
        }

        Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.BUTTONCLICK);

        Position suggestedPosition = _requiredPositionTypes[0];

        DeckPages.SuggestPlayers(suggestedPosition);
    }

    /// <summary>
    /// Gated by tutorial completion like the position button, and suggests action cards of the
    /// first required play type.
    /// </summary>
    public void OnSuggestActionPressed(IBlankSlot suggestionSlot)
    {
        if (!Registry.Find<ITutorialTracker>().HasCompletedTutorial())
        {
            return;
        }

        Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.BUTTONCLICK);
        PlayType suggestedPlayType = _requiredPlayTypes[0];

        DeckPages.SuggestActions(suggestedPlayType);
    }

    private void OnSuggestAffordablePressed(IBlankSlot suggestionSlot)
    {
        if (!Registry.Find<ITutorialTracker>().HasCompletedTutorial())
        {
            return;
        }

        Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.BUTTONCLICK);

        // The budget is the 300 cap minus the player costs now in the tray; with 260 used, cards
        // are suggested against 40.
        float remainingSalary = 300 - CurrentSalaryTotal;

        DeckPages.SuggestAvailableCards(_trayCardState, remainingSalary);
    }

    /// <summary>
    /// Sums the Cost of player cards in the tray and skips other controller types; an empty tray
    /// gives 0.
    /// </summary>
    public int CurrentSalaryTotal
    {
        get
        {
            int total = 0;
            foreach (IDraggable controller in this._draggableItems)
            {
                if (controller is PlayerCardInstanceUIController)
                {
                    total += (controller as PlayerCardInstanceUIController).CardData.Cost;
                }
            }
            return total;
        }
    }

    /// <summary>
    /// Sums the Cost of action cards in the tray only; it drives the 25-point limit and the count
    /// label.
    /// </summary>
    public int CurrentActionPointTotal
    {
        get
        {
            int total = 0;
            foreach (IDraggable controller in this._draggableItems)
            {
                if (controller is ActionCardInstanceUIController)
                {
                    total += (controller as ActionCardInstanceUIController).CardData.Cost;
                }
            }
            return total;
        }
    }

    public DeckManagerPages DeckPages
    {
        get { return _config.PagesManager; }
    }

    public float GetModifySlotHeight()
    {
        return _modifySlotHeight;
    }

    public float GetSelectSlotHeight()
    {
        return _selectSlotHeight;
    }

    /// <summary>
    /// Passes both the card definition Id and the instance Id to the pages; taps on anything that
    /// is not a player or action card controller are ignored.
    /// </summary>
    public void OnSingleTap(IDraggable tappedDraggable)
    {
        string cardId = null;
        string cardInstanceId = null;
        if (tappedDraggable is ICardUIController)
        {
            ICardUIController cardUI = tappedDraggable as ICardUIController;
            if (cardUI is PlayerCardInstanceUIController)
            {
                cardId = ((PlayerCardInstanceUIController)cardUI).CardData.Card.Id;
                cardInstanceId = ((PlayerCardInstanceUIController)cardUI).CardData.Id;
            }
            else if (cardUI is ActionCardInstanceUIController)
            {
                cardId = ((ActionCardInstanceUIController)cardUI).CardData.Card.Id;
                cardInstanceId = ((ActionCardInstanceUIController)cardUI).CardData.Id;
            }
        }

        if (cardId != null)
        {
            DeckPages.OnSingleTap(cardId, cardInstanceId);
        }
    }

    /// <summary>
    /// Teams mode always exits after saving; playbooks mode exits only when saveAndExit is set. The
    /// save is awaited before Exit so that leaving never runs ahead of it.
    /// </summary>
    private IEnumerator SaveDecks(bool saveAndExit = false)
    {
        bool willExit = saveAndExit || _trayCardState == DeckManager.CardState.TEAMS;
        yield return StartCoroutine(DeckMgr.SaveModifications(willExit));
        if (willExit)
        {
            this.DeckMgr.Exit("MainMenu");
        }
    }

    /// <summary>
    /// Flashes the salary background white and fades it linearly to black over 1.75 s. A call
    /// during the fade is ignored until OnComplete clears the flag.
    /// </summary>
    public void ShowSalaryRequirementAlert()
    {
        if (_showingSalaryReqAlert)
        {
            return;
        }
        _showingSalaryReqAlert = true;

        Image salaryUIBg = SalaryUI.gameObject.GetComponent<Image>();
        salaryUIBg.color = Color.white;
        DOTween.To(
            () => salaryUIBg.color,
            x => salaryUIBg.color = x, Color.black, 1.75f)
            .SetId("FadeSalaryUIToBlack")
            .SetEase(Ease.Linear)
            .OnComplete(() =>
            {
                _showingSalaryReqAlert = false;
            });

    }

    /// <summary>
    /// Same flash-and-fade as the salary alert, applied to the card-count background, with its own
    /// guard flag so the two alerts are independent.
    /// </summary>
    private void ShowActionPointReqAlert()
    {
        if (_showingActionPointReqAlert)
        {
            return;
        }
        _showingActionPointReqAlert = true;

        Image cardCountBg = CardCountUI.gameObject.GetComponent<Image>();
        cardCountBg.color = Color.white;
        DOTween.To(
            () => cardCountBg.color,
            x => cardCountBg.color = x, Color.black, 1.75f)
            .SetId("FadeActionCardCountToBlack")
            .SetEase(Ease.Linear)
            .OnComplete(() =>
            {
                _showingActionPointReqAlert = false;
            });


    }
}
