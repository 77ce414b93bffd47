/*
 * Runs the deck screen. It picks a wide or narrow layout from the camera aspect, builds a top tray
 * and a bottom tray, and switches between a deck-building layout and a card-collection layout.
 * Each layout shows either player cards, split into forwards and guards, or action cards, split
 * into offense and defense. The trays and the paged card grid call back into this class to add and
 * remove cards in LocalPlayerDeck and LocalActionDeck. SaveModifications writes those decks to the
 * deck service before deck switches and on the back arrow, and static scene and card state carry
 * over to the next instance. A tutorial path locks controls until both decks are filled and then
 * starts a first game, while the team logo opens a paid or free team change.
 */
using CoreExtensions;
using DG.Tweening;
using Pathfinding.Serialization.JsonFx;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using OBDALIA.CCGEngine.Api;
using OBDALIA.CCGEngine.Models;
using OBDALIA.Data;
using TC.Data;
using OBDALIA.NBAEngine.Api;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;
using TMPro;
using UnityEngine;
using Color = UnityEngine.Color;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using OBDALIA.Contests;

/// <summary>
/// Services arrive through the ObjectRegistryDependency fields in Awake. Other collaborators, such
/// as the audio manager, popups and the tutorial tracker, are fetched on demand through
/// Registry.Find, PopupManager and TutorialManager.
/// </summary>
public class DeckManager : MonoBehaviour, IObjectRegistryClient
{
    [ObjectRegistryDependency]
    protected IDeckService _deckService;

    [ObjectRegistryDependency]
    protected IAccountService _accountService;

    [ObjectRegistryDependency]
    protected ITutorialTracker _tutorialTracker;

    [ObjectRegistryDependency]
    protected IStoreService _storeService;

    [ObjectRegistryDependency]
    protected IInventoryService _inventoryService;

    /// <summary>
    /// Card ids the user has already seen, split from the comma-joined strings stored under the
    /// SEEN_ keys below. Other code reads and replaces them through the Get and Set pairs near the
    /// end of the class.
    /// </summary>
    private List<string> _seenPlayerCardIds = new List<string>();
    private List<string> _seenActionCardIds = new List<string>();

    /// <summary>
    /// Store product whose purchase count tells whether the one free team change has been used; it
    /// is also the product bought for that free change.
    /// </summary>
    private const string FREE_NAME_CHANGE_PRODUCT_ID = "ca862655-16ce-48e6-b968-e086a5a3a4ed";

    /// <summary>
    /// Product bought for every team change after the free one has been used.
    /// </summary>
    private const string PAID_NAME_CHANGE_PRODUCT_ID = "93d51277-78cc-4b2f-a038-b26943e7725f";


    /// <summary>
    /// PlayerPrefs keys for the comma-joined seen-card id lists that UpdateCardIdPlayerPrefs loads
    /// and seeds.
    /// </summary>
    public const string SEEN_PLAYER_CARD_IDS = "deck_management:newPlayerCardsIds";
    public const string SEEN_ACTION_CARD_IDS = "deck_management:newActionCardsIds";

    /// <summary>
    /// Combined salary limit for both player trays; UpdateTrayStats passes it with the summed total
    /// to the bottom tray's salary display.
    /// </summary>
    public const float PLAYER_SALARY_CAP = 300;

    public const int ACTION_POINT_CAP = 25;

    public const string PREFABS_PREFIX = "Prefabs/DeckManager/";
    public const string PREFAB_NAME = "DeckManager";

    /// <summary>
    /// These are static, so the chosen layout and card type survive a scene reload and are what
    /// Init restores on the next instance. On first use both hold their first enum value,
    /// DECK_BUILDING and TEAMS.
    /// </summary>
    public static DeckSceneState CurrentSceneState;
    public static CardState CurrentCardState;

    /// <summary>
    /// Seconds after a search press before OnSearchCardsPressed accepts another one.
    /// </summary>
    public static float DECK_DISABLE_RESORTING_DELAY = 0.2f;

    /// <summary>
    /// Background for empty slots in the player trays; the playbook trays switch to their own
    /// offense and defense colours.
    /// </summary>
    public static Color EMPTY_TEAM_SLOT_COLOR = new Color(0, 0, 0, 0.3f);

    /// <summary>
    /// Holds null, an empty string or the entered search text, and is set only through
    /// SetSearchString.
    /// </summary>
    public string SearchString { get; private set; }
    public PlayerCardDeck LocalPlayerDeck { get; set; }
    public ActionCardDeck LocalActionDeck { get; set; }

    /// <summary>
    /// World-space amounts that place BuilderPageHolder to the left of LeftColumn. The first pair
    /// is for deck building and the second for the collection layout, each with a narrow and a wide
    /// value.
    /// </summary>
    public const float PAGES_DECKS_ALIGN_OFFSET = 1f;
    public const float PAGES_DECKS_WIDE_ALIGN_OFFSET = 2.55f;
    public const float PAGES_MY_CARDS_ALIGN_OFFSET = 5.45f;
    public const float PAGES_MY_CARDS_WIDE_ALIGN_OFFSET = 7.35f;
    /// <summary>
    /// Zero makes the collection layout's tweens jump straight to their end values.
    /// </summary>
    public const float MARKET_TRANSITION_DURATION = 0f;
    /// <summary>
    /// World y given to BuilderPageHolder in both layouts.
    /// </summary>
    public const float PAGE_HOLDER_Y = 4.9f;

    #region CacheProperties

    public Canvas SceneCanvas;
    public GameObject BuilderPageHolder;
    /// <summary>
    /// Each button's CardState decides whether HandleMenuButtonPress highlights it or removes its
    /// highlight.
    /// </summary>
    public DeckMenuButton[] MenuButtons;
    public DeckMenuButton TeamBasedButton;
    public DeckMenuButton PlaybookBasedButton;

    public DeckManagerDragLayer DragLayer;
    public DeckManagerPages DeckPages;

    public GameObject DeckTrayHolder;
    public GameObject NavArrowsHolder;
    public GameObject SortTabsBackground;

    public GameObject TopRow;
    public GameObject RightColumn;
    public GameObject LeftColumn;

    /// <summary>
    /// _currentTeam is the team whose logo is shown; _changedTeam is the team picked in the latest
    /// team-change dialog.
    /// </summary>
    private Team _currentTeam;
    private Team _changedTeam;

    public Image TeamLogo;
    public Button TeamLogoButton;
    public GameObject LoadingSpinner;
    public Image TeamSecondaryLogoBg;

    public GameObject PlaybookSortBgImage;
    public TextMeshProUGUI PlaybookName;

    public GameObject UnownedButton;
    public GameObject UnownedButtonCheckmark;

    public GameObject SearchButton;
    public TextMeshProUGUI SearchResultsText;

    public GameObject CollectionButton;

    public GameObject ManageButton;

    public TextMeshProUGUI MyCardsSceneTitleText;
    public GameObject SortTabsColumn;
    public GameObject SortTabsColumnBg;

    public GameObject ClickBlocker;

    /// <summary>
    /// Last search kept by SetSearchString when the search is cleared with an empty string; the
    /// search popup offers it back as its starting text.
    /// </summary>
    public string SearchStringPrevious;

    #endregion

    #region TrayProperties

    /// <summary>
    /// The top tray holds forwards or offense cards and the bottom tray holds guards or defense
    /// cards. Both are created once in Init.
    /// </summary>
    private DeckManagerTray _deckTopTray;
    private DeckManagerTray _deckBottomTray;

    #endregion

    #region Enums

    /// <summary>
    /// MARKET has no case in UpdateSceneState, so only the other two values load a layout.
    /// </summary>
    public enum DeckSceneState
    {
        DECK_BUILDING,
        MARKET,
        MY_CARDS
    }

    public enum CardState
    {
        TEAMS,
        PLAYBOOKS
    }

    public enum TrayManagementState
    {
        SELECT,
        MODIFY
    }

    #endregion

    /// <summary>
    /// _initComplete mutes the click sound during the first HandleMenuButtonPress run from Init.
    /// _suppressTabs makes HandleMenuButtonPress ignore tab presses while the tutorial needs the
    /// user to stay on one view.
    /// </summary>
    private bool _initComplete = false;
    private bool _suppressTabs = false;

    /// <summary>
    /// PurchaseTeamChangeCo sets this to null on a failed purchase, which tells OnTeamLogoPressedCo
    /// to skip the logo update.
    /// </summary>
    private Product _teamChangeProduct;
    private SwipeDetector _swiper;
    /// <summary>
    /// Set once in Init when the camera aspect is at least 0.7; it selects the larger page grids
    /// and the wide page offsets.
    /// </summary>
    private bool _usingWideUI = false;

    /// <summary>
    /// Press guards. The back arrow flag is cleared on a press and by tutorial steps, and the
    /// search flag is restored by ReenableSearchPresses.
    /// </summary>
    private bool _topLeftArrowEnabled = true;
    private bool _searchPressEnabled = true;

    public static DeckManager Create()
    {
        // Loads the prefab from the resource path Prefabs/DeckManager/DeckManager with no parent.
        return ObjMgr.InstantiateResource<DeckManager>(PREFABS_PREFIX + PREFAB_NAME, null);
    }

    #region BaseMethodOverrides

    public void Awake()
    {
        // Injection has to come before _tutorialTracker is read below. Until the tutorial is done,
        // the logo button is both non-interactable and disabled.
        this.InjectObjectRegistryDependencies();

        // disable button if not completed FTUE to prevent access
        if (!_tutorialTracker.HasCompletedTutorial())
        {
            TeamLogoButton.interactable = false;
            TeamLogoButton.enabled = false;
        }
    }

    public void Start()
    {
        // DragLayer.Init runs synchronously before the Init coroutine starts building trays and
        // pages.
        DragLayer.Init();
        this.StartCoroutine(Init());
    }

    #endregion

    /// <summary>
    /// The order matters here. The trays must exist before UpdateSceneState, because both layout
    /// loaders configure or hide them. _initComplete is set only afterwards, so the first tab load
    /// plays no click. The tutorial flow comes next, and SceneTransition.WaitForScene is released
    /// last.
    /// </summary>
    public IEnumerator Init()
    {
        // An aspect of 0.7 or more counts as wide: a 9:16 screen gives 0.5625 and stays narrow,
        // while 3:4 gives 0.75 and becomes wide.
        if (Camera.main.aspect >= 0.7f)
        {
            _usingWideUI = true;
        }

        UpdateCardIdPlayerPrefs();

        InitSwipeDetector();

        TeamBasedButton.Init(this);
        PlaybookBasedButton.Init(this);

        // Starts from the first player deck and the first action deck the service returns, so each
        // array needs at least one deck.
        LocalPlayerDeck = _deckService.GetPlayerCardDecks()[0];
        LocalActionDeck = _deckService.GetActionCardDecks()[0];

        // The top tray is stretched over all of DeckTrayHolder. The bottom tray is stretched too
        // and then cut to the lower half with anchorMax y 0.5, which LoadTeamView and
        // LoadPlaybooksView later set to 0.4.
        _deckTopTray = DeckManagerTray.Create();
        _deckTopTray.gameObject.name = "DeckTray-Top";
        _deckTopTray.transform.SetParent(DeckTrayHolder.transform);
        _deckTopTray.transform.localPosition = new Vector3(0, 0, 0);
        _deckTopTray.transform.localScale = Vector3.one;
        RectTransform topTrayRt = _deckTopTray.GetComponent<RectTransform>();
        RectTransformResizer.StretchToParent(topTrayRt);
        // The same settings object is reused for the bottom tray, with only TrayId changed between
        // the two Init calls.
        DeckMgrTrayInitSettings trayInitSettings = new DeckMgrTrayInitSettings();
        trayInitSettings.DeckManager = this;
        trayInitSettings.PagesManager = DeckPages;
        trayInitSettings.TrayId = "top";

        _deckTopTray.SetEmptySlotBgColor(EMPTY_TEAM_SLOT_COLOR);
        _deckTopTray.Init(trayInitSettings);

        _deckBottomTray = DeckManagerTray.Create();
        _deckBottomTray.gameObject.name = "DeckTray-Bottom";
        _deckBottomTray.transform.SetParent(DeckTrayHolder.transform);
        _deckBottomTray.transform.localPosition = new Vector3(0, 0, 0);
        _deckBottomTray.transform.localScale = Vector3.one;
        RectTransform bottomTrayRt = _deckBottomTray.GetComponent<RectTransform>();
        RectTransformResizer.StretchToParent(bottomTrayRt);
        bottomTrayRt.anchorMax = new Vector2(bottomTrayRt.anchorMax.x, .5f);
        _deckBottomTray.SetEmptySlotBgColor(EMPTY_TEAM_SLOT_COLOR);
        trayInitSettings.TrayId = "bottom";
        _deckBottomTray.Init(trayInitSettings);

        // The unowned filter starts unchecked; OnUnownedPressed toggles it.
        UnownedButtonCheckmark.SetActive(false);

        // Loads whichever layout the static CurrentSceneState names.
        yield return this.StartCoroutine(UpdateSceneState(CurrentSceneState));

        _initComplete = true;
        // InitFTUEFlow returns once the team-phase setup is done, or at once when it only starts
        // the playbook step.
        yield return this.StartCoroutine(InitFTUEFlow());

        // wait for possible fade in
        yield return new WaitForSeconds(0.1f);

        SceneTransition.WaitForScene = false;
    }

    /// <summary>
    /// Loads both seen-card lists from PlayerPrefs. When a list is missing or has no entries, it is
    /// seeded with the distinct card ids of every owned instance, so on first run all owned cards
    /// count as seen. For example, instances of cards A, A and B store the string A,B and give the
    /// list [A, B].
    /// </summary>
    private void UpdateCardIdPlayerPrefs()
    {
        string playerCardIdString = PlayerPrefs.HasKey(SEEN_PLAYER_CARD_IDS) ? PlayerPrefs.GetString(SEEN_PLAYER_CARD_IDS) : string.Empty;
        // RemoveEmptyEntries makes a missing key, an empty string or a string of bare commas all
        // count as having no ids.
        string[] playerCardIds = playerCardIdString.Split(new char[] { ","[0] }, StringSplitOptions.RemoveEmptyEntries);
        if (playerCardIds.Count() < 1)
        {
            PlayerCardInstance[] playerCardInstances = _deckService.GetPlayerCardInstances();
            // Grouping by card id keeps one instance per card, so a card owned several times adds
            // its id once.
            List<PlayerCardInstance> playerCardInstanceList = playerCardInstances.GroupBy(x => x.Card.Id)
                                        .Select(x => x.First()).ToList();
            int i = 0;
            string playerCardIdsStringTemp = string.Empty;
            foreach (PlayerCardInstance playerCardInstance in playerCardInstanceList)
            {
                // Adds a comma after every id except the last one: with three ids, the check i >=
                // 2 is true only on the third pass.
                playerCardIdsStringTemp += playerCardInstance.Card.Id.ToString() + (i >= playerCardInstanceList.Count() - 1 ? string.Empty : ",");
                i++;
            }

            PlayerPrefs.SetString(SEEN_PLAYER_CARD_IDS, playerCardIdsStringTemp);
            _seenPlayerCardIds = playerCardIdsStringTemp.Split(","[0]).ToList();
        }
        else
        {
            _seenPlayerCardIds = playerCardIds.ToList();
        }

        // The same seeding is done for action cards; the Count() == 0 test here matches the < 1
        // test above.
        string actionCardIdString = PlayerPrefs.HasKey(SEEN_ACTION_CARD_IDS) ? PlayerPrefs.GetString(SEEN_ACTION_CARD_IDS) : string.Empty;
        string[] actionCardIds = actionCardIdString.Split(new char[] { ","[0] }, StringSplitOptions.RemoveEmptyEntries);
        if (actionCardIds.Count() == 0)
        {
            ActionCardInstance[] actionCardInstances = _deckService.GetActionCardInstances();
            List<ActionCardInstance> actionCardInstanceList = actionCardInstances.GroupBy(x => x.Card.Id)
                                                .Select(x => x.First()).ToList();
            int i = 0;
            string actionCardIdsStringTemp = string.Empty;
            foreach (ActionCardInstance actionCardInstance in actionCardInstanceList)
            {
                actionCardIdsStringTemp += actionCardInstance.Card.Id.ToString() + (i >= actionCardInstanceList.Count() - 1 ? string.Empty : ",");
                i++;
            }

            PlayerPrefs.SetString(SEEN_ACTION_CARD_IDS, actionCardIdsStringTemp);
            _seenActionCardIds = actionCardIdsStringTemp.Split(","[0]).ToList();
        }
        else
        {
            _seenActionCardIds = actionCardIds.ToList();
        }
    }

    #region PublicHelpers

    public DeckManagerTray GetTopTray()
    {
        return _deckTopTray;
    }

    public DeckManagerTray GetBottomTray()
    {
        return _deckBottomTray;
    }

    /// <summary>
    /// Drops a card from the local deck of the current type when the service no longer lists that
    /// instance, then lets each visible tray redraw. The loop stops after the first removal, since
    /// removing from Items while enumerating it would throw. So one call removes at most one
    /// missing card.
    /// </summary>
    public IEnumerator RefreshLocalDeck()
    {
        switch (CurrentCardState)
        {
            case (CardState.TEAMS):
                List<PlayerCardInstance> allPlayerInstances = _deckService.GetPlayerCardInstances().ToList();
                foreach (PlayerCardInstance pci in LocalPlayerDeck.Items)
                {
                    if (!allPlayerInstances.Contains(pci))
                    {
                        this.RemoveLocalTeamCard(pci);
                        break;
                    }
                }
                break;
            case (CardState.PLAYBOOKS):
                List<ActionCardInstance> allActionInstances = _deckService.GetActionCardInstances().ToList();
                foreach (ActionCardInstance aci in LocalActionDeck.Items)
                {
                    if (!allActionInstances.Contains(aci))
                    {
                        this.RemoveLocalPlaybookCard(aci);
                        break;
                    }
                }
                break;
        }

        // Inactive trays, such as those in the collection layout, are skipped.
        if (_deckTopTray != null && _deckTopTray.gameObject != null
            && _deckTopTray.gameObject.activeSelf)
        {
            yield return this.StartCoroutine(_deckTopTray.RefreshTrayCo(false));
        }

        if (_deckBottomTray != null && _deckBottomTray.gameObject != null
            && _deckBottomTray.gameObject.activeSelf)
        {
            yield return this.StartCoroutine(_deckBottomTray.RefreshTrayCo(false));
        }
    }

    #endregion

    #region SceneState

    private IEnumerator UpdateSceneState(DeckSceneState sceneState)
    {
        // The state is stored in the static field first, so the layout loaders and
        // HandleMenuButtonPress read the new value.
        CurrentSceneState = sceneState;
        switch (CurrentSceneState)
        {
            case (DeckSceneState.DECK_BUILDING):

                // Entering deck building drops any search filter.
                SearchString = string.Empty;

                yield return this.StartCoroutine(LoadDeckBuildingUI());
                break;
            case (DeckSceneState.MY_CARDS):

                yield return this.StartCoroutine(LoadMyCardsUI());

                break;
        }

        // Runs for every state, MARKET included, after the layout has loaded.
        DeckPages.DeckTabsManager.SetSceneState(CurrentSceneState);
    }

    public DeckSceneState GetSceneState()
    {
        return CurrentSceneState;
    }

    /// <summary>
    /// Sets up the builder layout: the search button at x -75, the collection button in place of
    /// manage, the team logo only for player cards, and the left column narrowed to 0.58 of the
    /// width. The page grid has three rows and allows dragging. It ends by forcing a tab load for
    /// CurrentCardState so that trays and pages match it.
    /// </summary>
    private IEnumerator LoadDeckBuildingUI()
    {
        RectTransform cardCountRt = SearchButton.GetComponent<RectTransform>();
        cardCountRt.anchoredPosition = new Vector2(-75, cardCountRt.anchoredPosition.y);
        SearchButton.SetActive(true);
        SearchResultsText.text = string.Empty;

        UnownedButton.SetActive(false);

        SortTabsColumnBg.SetActive(false);

        CollectionButton.SetActive(true);
        ManageButton.SetActive(false);

        MyCardsSceneTitleText.gameObject.SetActive(false);
        if (CurrentCardState == CardState.TEAMS)
        {
            // Started without waiting. The account's own team is passed, so UpdateTeamLogo sets
            // the logo and _currentTeam without saving.
            this.StartCoroutine(UpdateTeamLogo(_accountService.GetTeam()));
            TeamLogo.gameObject.SetActive(true);
        }
        else
        {
            TeamLogo.gameObject.SetActive(false);
        }

        RightColumn.SetActive(true);

        TeamBasedButton.ButtonName.text = "TEAM";
        PlaybookBasedButton.ButtonName.text = "PLAYBOOKS...";

        RectTransform leftColumnTRt = LeftColumn.GetComponent<RectTransform>();
        // A zero-duration tween sets anchorMax x to 0.58 at once; the id lets DOTween find or kill
        // the tween by name.
        DOTween.To(() =>
        {
            return leftColumnTRt.anchorMax;
        }, x =>
        {
            leftColumnTRt.anchorMax = x;
        }, new Vector2(.58f, leftColumnTRt.anchorMax.y), 0f).SetId("ScaleLeftColumnForBuilding");

        DeckPagesConfig pagesConfig = new DeckPagesConfig();
        // Wide gives 3 columns and 9 cards, narrow gives 2 columns and 6 cards: three rows either
        // way.
        pagesConfig.CardPageMax = _usingWideUI ? 9 : 6;
        pagesConfig.ColumnCount = _usingWideUI ? 3 : 2;
        pagesConfig.CellSpacing = new Vector2(3.3f, 5.3f);
        pagesConfig.IsDraggingEnabled = true;
        pagesConfig.ShowCountTabs = false;

        DeckPages.Init(pagesConfig);

        float pagesXOffset = _usingWideUI ? PAGES_DECKS_WIDE_ALIGN_OFFSET : PAGES_DECKS_ALIGN_OFFSET;
        // Puts the page holder at PAGE_HOLDER_Y, the chosen offset left of the left column, and
        // keeps its own z.
        BuilderPageHolder.transform.position = new Vector3(LeftColumn.transform.position.x - pagesXOffset, PAGE_HOLDER_Y, BuilderPageHolder.transform.position.z);
        // forceLoad skips both the same-tab early exit and the playbook picker.
        yield return this.StartCoroutine(HandleMenuButtonPress(CurrentCardState, true));
    }

    /// <summary>
    /// Shows the team's logo and records it as current; a null team changes nothing. The account's
    /// team is saved only when its id differs, so showing the account's own team makes no service
    /// call.
    /// </summary>
    private IEnumerator UpdateTeamLogo(Team team)
    {
        if (team != null)
        {
            TeamImage.AssignTeamLogoToImage(TeamLogo, team.Abbreviation);
            _currentTeam = team;

            if (_accountService.GetTeam().Id != team.Id)
            {
                yield return this.StartCoroutine(_accountService.SaveTeamId(team));
            }
        }
    }

    #endregion

    public IEnumerator HandleMenuButtonPress(CardState cardState, bool forceLoad = false)
    {
        // Pressing the tab already shown is ignored unless forced. Playbooks are the exception,
        // because pressing them again opens the picker to switch decks.
        if (!forceLoad && CurrentCardState == cardState && CurrentCardState != CardState.PLAYBOOKS)
        {
            yield break;
        }

        // for ftue step only
        if (_suppressTabs)
        {
            yield break;
        }

        // not for first load
        if (_initComplete)
        {
            Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.BUTTONCLICK);
        }

        // After the tutorial, an unforced playbook press in deck building goes through the picker.
        // Any other press only saves the decks before switching.
        if (Registry.Find<ITutorialTracker>().HasCompletedTutorial() && !forceLoad && CurrentSceneState == DeckSceneState.DECK_BUILDING
            && cardState == CardState.PLAYBOOKS)
        {
            // show playbook picker panel
            IDeckService aDecks = Registry.Find<IDeckService>();
            ActionCardDeck[] actionDecks = aDecks.GetActionCardDecks();

            List<ActionCardDeck> filteredDeckList = new List<ActionCardDeck>();
            // When playbooks are already shown, the open playbook is left out of the list, so any
            // pick is a switch.
            foreach (ActionCardDeck deck in actionDecks)
            {
                // remove current playbook
                if (CurrentCardState == CardState.PLAYBOOKS && deck.Id == LocalActionDeck.Id)
                {
                    continue;
                }

                filteredDeckList.Add(deck);
            }

            PlaybookSelectDialogData playbookSelectData = new PlaybookSelectDialogData();
            playbookSelectData.ActionCardDecks = filteredDeckList;
            playbookSelectData.ShowAddPlaybookButton = true;
            playbookSelectData.ShowDecksWithCardsOnly = false;
            playbookSelectData.SlotsConsiderFullDeck = false;

            ViewTracker<PlaybookSelectDialogData,
                ActionCardDeck> tracker = PopupManager.Instance.Display<PlaybookSelectDialogData,
                ActionCardDeck>(PopupManagerViews.PLAYBOOK_SELECT_DIALOG, playbookSelectData);
            yield return tracker.DialogCoroutine;
            // A null output means the picker was cancelled and nothing changes. Otherwise the
            // current decks are saved before LocalActionDeck is replaced. A returned deck with an
            // empty Id leads to CreatePlaybookDeck making a new playbook instead.
            if (tracker.DialogOutput != null)
            {
                ViewTracker<PleaseWaitView.Input, bool> waitTracker =
                    PopupManager.Instance.Display<PleaseWaitView.Input, bool>(PopupManagerViews.PLEASE_WAIT_VIEW, new PleaseWaitView.Input { Title = "LOADING PLAYBOOK" });

                yield return this.StartCoroutine(SaveModifications(false));

                if (tracker.DialogOutput.Id == string.Empty)
                {
                    yield return this.StartCoroutine(CreatePlaybookDeck());
                }
                else
                {
                    LocalActionDeck = tracker.DialogOutput;
                }

                // Removes the loading popup shown above.
                PopupManager.Instance.Clear();
            }
            else
            {
                yield break;
            }
        }
        else
        {
            // In the collection layout a repeated actions press does nothing, since this branch
            // never shows the picker.
            if (CurrentSceneState == DeckSceneState.MY_CARDS &&
                CurrentCardState == CardState.PLAYBOOKS && cardState == CardState.PLAYBOOKS)
            {
                yield break;
            }
            yield return this.StartCoroutine(SaveModifications(false));
        }

        // From here the new tab is applied: the tutorial may lock tabs, the matching menu button
        // is highlighted, the view is loaded and the tab manager is refreshed.
        CurrentCardState = cardState;

        UpdateTabsPerFTUE();

        foreach (DeckMenuButton button in MenuButtons)
        {
            if (button.CardState == cardState)
            {
                button.Highlight();
            }
            else
            {
                button.Unhighlight();
            }
        }

        switch (cardState)
        {
            case (CardState.TEAMS):

                LoadTeamView();
                break;
            case (CardState.PLAYBOOKS):

                LoadPlaybooksView();
                break;
        }

        DeckPages.DeckTabsManager.RefreshPerSceneState();
        DeckPages.DeckTabsManager.SetCardState(CurrentCardState);
    }

    /// <summary>
    /// Sets both trays up for players: forwards on top with up to 6 cards at y -365, and guards
    /// below with up to 4 cards at y 20 plus the salary display. The bottom tray takes the lower
    /// 0.4 of the holder. Pages are refreshed sorted by salary first, and then ModifyTeamDeck
    /// reloads the trays without refreshing the pages again.
    /// </summary>
    private void LoadTeamView()
    {
        if (CurrentSceneState == DeckSceneState.DECK_BUILDING)
        {
            TeamLogo.gameObject.SetActive(true);
        }
        else if (CurrentSceneState == DeckSceneState.MY_CARDS)
        {
            TeamLogo.gameObject.SetActive(false);
        }

        PlaybookSortBgImage.SetActive(false);

        DeckPages.RefreshPages(CardState.TEAMS, DeckManagerPages.PageSort.SALARY, false);
        DeckPages.DeckTabsManager.HighlightByPageSort(DeckManagerPages.PageSort.SALARY, true);

        // forwards column
        RectTransform topTrayRt = _deckTopTray.GetComponent<RectTransform>();
        RectTransformResizer.StretchToParent(topTrayRt);
        // After stretching, the top edge offset is reset to zero.
        topTrayRt.offsetMax = new Vector2(topTrayRt.offsetMax.x, 0);

        _deckTopTray.SetTitleBar("FORWARDS");
        _deckTopTray.SetRequiredPositionType(new List<Position>() { Position.FORWARD });
        _deckTopTray.SetTrayY(-365);
        _deckTopTray.SetModifySlotPadding(25f);
        _deckTopTray.SetCardMax(6);
        _deckTopTray.SetModifyMaxYOffset(0);
        _deckTopTray.SetSalaryUIAvailable(false);
        _deckTopTray.SetEmptySlotBgColor(EMPTY_TEAM_SLOT_COLOR);

        // guards column
        _deckBottomTray.SetTitleBar("GUARDS");
        _deckBottomTray.SetRequiredPositionType(new List<Position>() { Position.GUARD });
        _deckBottomTray.SetCardMax(4);
        _deckBottomTray.SetTrayY(20);
        _deckBottomTray.SetModifySlotPadding(25f);
        _deckBottomTray.SetModifyMaxYOffset(0);
        _deckBottomTray.SetSalaryUIAvailable(true);
        _deckBottomTray.SetEmptySlotBgColor(EMPTY_TEAM_SLOT_COLOR);
        RectTransform bottomTrayRt = _deckBottomTray.GetComponent<RectTransform>();
        RectTransformResizer.StretchToParent(bottomTrayRt);
        bottomTrayRt.anchorMax = new Vector2(bottomTrayRt.anchorMax.x, .4f);

        PlaybookName.gameObject.SetActive(false);

        ModifyTeamDeck(LocalPlayerDeck, false);
    }

    /// <summary>
    /// Pages are refreshed sorted by action points. The trays are configured only in deck building,
    /// both holding up to 6 cards, with offense in red on top and defense in blue below. In the
    /// collection layout both trays are hidden instead.
    /// </summary>
    private void LoadPlaybooksView()
    {
        TeamLogo.gameObject.SetActive(false);

        PlaybookName.gameObject.SetActive(false);

        DeckPages.RefreshPages(CardState.PLAYBOOKS, DeckManagerPages.PageSort.ACTION_POINTS, false);

        // offense column
        if (CurrentSceneState == DeckSceneState.DECK_BUILDING)
        {
            _deckTopTray.SetTitleBar("OFFENSE", Color.red);
            _deckTopTray.SetRequiredPlayType(new List<PlayType>() { PlayType.OFFENSE });
            _deckTopTray.SetSalaryUIAvailable(false);
            _deckTopTray.SetCardMax(6);
            _deckTopTray.SetModifySlotPadding(24);
            _deckTopTray.SetTrayY(-180f);
            _deckTopTray.SetActionCardProgressBarColor(Color.red);
            _deckTopTray.SetEmptySlotBgColor(BlankModifyDeckSlot.ActionOffenseBlankSlotBg);

            // defense column
            _deckBottomTray.SetCardMax(6);
            _deckBottomTray.SetTitleBar("DEFENSE", Color.blue);
            _deckBottomTray.SetRequiredPlayType(new List<PlayType>() { PlayType.DEFENSE });
            _deckBottomTray.SetSalaryUIAvailable(false);
            _deckBottomTray.SetModifySlotPadding(24);
            _deckBottomTray.SetTrayY(80);
            _deckBottomTray.SetModifyMaxYOffset(0f);
            _deckBottomTray.SetActionCardProgressBarColor(new Color(0.1843137f, 0.3411765f, .9450980f));
            _deckBottomTray.SetEmptySlotBgColor(BlankModifyDeckSlot.ActionDefenseBlankSlotBg);
            RectTransform bottomTrayRt = _deckBottomTray.GetComponent<RectTransform>();
            RectTransformResizer.StretchToParent(bottomTrayRt);
            bottomTrayRt.anchorMax = new Vector2(bottomTrayRt.anchorMax.x, .4f);
            // While the tutorial's playbook phase is unseen, UpdatePlaybooksPerFTUE loads the
            // first deck itself and returns true, so LocalActionDeck is not loaded here.
            bool playbookOverride = UpdatePlaybooksPerFTUE();

            if (!playbookOverride)
            {
                ModifyPlaybookDeck(LocalActionDeck, false);
            }
        }
        else
        {
            _deckTopTray.gameObject.SetActive(false);
            _deckBottomTray.gameObject.SetActive(false);
        }

        PlaybookName.gameObject.SetActive(false);

        if (CurrentSceneState == DeckSceneState.DECK_BUILDING)
        {
            PlaybookBasedButton.ReenablePress();
        }
    }

    /// <summary>
    /// Acts only in deck building, where the trays are shown. Each coroutine runs on its own tray,
    /// so it stops if that tray is deactivated or destroyed. Only the top tray is given
    /// refreshPages, so the pages refresh once and not twice.
    /// </summary>
    public void RefreshTrayCardStates(bool refreshPages = true)
    {
        if (CurrentSceneState == DeckSceneState.DECK_BUILDING)
        {
            _deckTopTray.StartCoroutine(_deckTopTray.SetCardState(CurrentCardState, refreshPages));
            _deckBottomTray.StartCoroutine(_deckBottomTray.SetCardState(CurrentCardState, false));
        }
    }

    public IEnumerator CreatePlaybookDeck()
    {
        yield return this.StartCoroutine(CreatePlaybookDeckCoroutine());
    }

    protected IEnumerator CreatePlaybookDeckCoroutine()
    {
        // Names the deck from the current count plus one: with two existing decks, the new one is
        // Playbook 3.
        string name = "Playbook " + (_deckService.GetActionCardDecks().Length + 1);

        IAsyncOp<ActionCardDeck> createOp = _deckService.CreateActionCardDeck(name);
        yield return this.WaitFor(createOp);
        // If the service returns no deck, LocalActionDeck keeps its previous value.
        if (createOp.Value != null)
        {
            LocalActionDeck = createOp.Value;
        }
    }

    /// <summary>
    /// Makes deck the working player deck and sets CurrentCardState to TEAMS before the trays
    /// reload, because RefreshTrayCardStates passes that state on to them.
    /// </summary>
    public void ModifyTeamDeck(PlayerCardDeck deck, bool refreshPages = true)
    {
        LocalPlayerDeck = deck;
        CurrentCardState = CardState.TEAMS;
        this.RefreshTrayCardStates(refreshPages);

        if (refreshPages)
        {
            DeckPages.RefreshPages();
        }
    }

    /// <summary>
    /// The playbook version of ModifyTeamDeck: it sets LocalActionDeck and the PLAYBOOKS state
    /// before the trays reload.
    /// </summary>
    public void ModifyPlaybookDeck(ActionCardDeck deck, bool refreshPages = true)
    {
        LocalActionDeck = deck;
        CurrentCardState = CardState.PLAYBOOKS;
        this.RefreshTrayCardStates(refreshPages);

        if (refreshPages)
        {
            DeckPages.RefreshPages();
        }
    }

    #region LocalDeck
    public void ClearLocalDeck(CardState deckTypeState)
    {
        switch (deckTypeState)
        {
            case (CardState.TEAMS):

                this.ClearLocalPlayerDeck();
                break;
            case (CardState.PLAYBOOKS):

                this.ClearLocalActionDeck();
                break;
        }
    }

    /// <summary>
    /// Adds a free copy of the dragged card. It gathers every owned instance of the same card,
    /// removes those already placed in any deck, and adds the first one left. For example, three
    /// instances of card X, one used in another deck and one in the local deck, leave one free
    /// instance, which is added. With none left, nothing changes.
    /// </summary>
    public void AddToLocalDeck(ICardUIController controller)
    {
        if (controller is PlayerCardInstanceUIController)
        {
            PlayerCardInstance card = (controller as PlayerCardInstanceUIController).CardData;

            List<PlayerCardDeck> playerDecks = _deckService.GetPlayerCardDecks().ToList();
            // The local deck replaces its stored copy in the list, so unsaved edits count and the
            // saved version does not.
            playerDecks.RemoveAll(x => x.Id == LocalPlayerDeck.Id);
            playerDecks.Add(LocalPlayerDeck);

            List<PlayerCardInstance> localPlayerInstancesList = _deckService.GetPlayerCardInstances().Where(x => x.Card.Id == card.Card.Id).ToList();
            foreach (PlayerCardDeck deck in playerDecks)
            {
                for (int i = 0; i < deck.Items.Count; i++)
                {
                    PlayerCardInstance used = deck.Items[i];
                    if (used.Card.Id == card.Card.Id)
                    {
                        localPlayerInstancesList.RemoveAll(x => x.Id == used.Id);
                    }
                }
            }

            if (localPlayerInstancesList.Count > 0)
            {
                this.AddLocalTeamCard(localPlayerInstancesList[0]);
            }
        }
        else if (controller is ActionCardInstanceUIController)
        {
            ActionCardInstance card = (controller as ActionCardInstanceUIController).CardData;

            List<ActionCardDeck> actionDecks = _deckService.GetActionCardDecks().ToList();
            actionDecks.RemoveAll(x => x.Id == LocalActionDeck.Id);
            actionDecks.Add(LocalActionDeck);

            List<ActionCardInstance> localActionInstancesList = _deckService.GetActionCardInstances().Where(x => x.Card.Id == card.Card.Id).ToList();
            foreach (ActionCardDeck deck in actionDecks)
            {
                for (int i = 0; i < deck.Items.Count; i++)
                {
                    ActionCardInstance used = deck.Items[i];
                    if (used.Card.Id == card.Card.Id)
                    {
                        localActionInstancesList.RemoveAll(x => x.Id == used.Id);
                    }
                }
            }

            if (localActionInstancesList.Count > 0)
            {
                this.AddLocalPlaybookCard(localActionInstancesList[0]);
            }
            else
            {
                // Only the action branch logs when no free copy remains.
                UnityEngine.Debug.LogWarning(string.Format("None available"));
            }
        }
    }

    /// <summary>
    /// True only when both trays report full.
    /// </summary>
    public bool AreTraysFull()
    {
        return _deckTopTray.IsTrayFull && _deckBottomTray.IsTrayFull;
    }

    /// <summary>
    /// Refuses a card whose own tray is full: offense cards and forwards go to the top tray,
    /// defense cards and guards to the bottom tray. Otherwise the drop is allowed if either tray's
    /// own rules accept it.
    /// </summary>
    public bool MeetsDropRequirements(IDraggable draggedItem)
    {
        if (draggedItem is ActionCardInstanceUIController)
        {
            if ((draggedItem as ActionCardInstanceUIController).CardData.PlayType == PlayType.OFFENSE && _deckTopTray.IsTrayFull)
            {
                return false;
            }

            if ((draggedItem as ActionCardInstanceUIController).CardData.PlayType == PlayType.DEFENSE && _deckBottomTray.IsTrayFull)
            {
                return false;
            }
        }

        if (draggedItem is PlayerCardInstanceUIController)
        {
            if ((draggedItem as PlayerCardInstanceUIController).CardData.Position == Position.FORWARD && _deckTopTray.IsTrayFull)
            {
                return false;
            }

            if ((draggedItem as PlayerCardInstanceUIController).CardData.Position == Position.GUARD && _deckBottomTray.IsTrayFull)
            {
                return false;
            }
        }

        return _deckTopTray.MeetsLocalDropRequirements(draggedItem) || _deckBottomTray.MeetsLocalDropRequirements(draggedItem);
    }

    /// <summary>
    /// Tries the top tray first, so a card both trays accept goes on top; a card neither tray
    /// accepts is not added.
    /// </summary>
    public void AddToTrays(IDraggable cardController, bool animates = true)
    {
        if (_deckTopTray.MeetsLocalDropRequirements(cardController))
        {
            _deckTopTray.AddItemToTray(cardController, animates);
        }
        else if (_deckBottomTray.MeetsLocalDropRequirements(cardController))
        {
            _deckBottomTray.AddItemToTray(cardController, animates);
        }
    }

    private void AddLocalTeamCard(PlayerCardInstance pci)
    {
        // Contains uses the instance's equality, while removal below matches by Id.
        if (!LocalPlayerDeck.Items.Contains(pci))
        {
            LocalPlayerDeck.Items.Add(pci);
        }
    }

    private void RemoveLocalTeamCard(PlayerCardInstance pci)
    {
        // Removes every entry that has the same instance Id.
        LocalPlayerDeck.Items.RemoveAll(x => x.Id == pci.Id);
    }

    /// <summary>
    /// Empties the list of the deck object held so far, then replaces it with a new empty deck; the
    /// action version below does the same.
    /// </summary>
    private void ClearLocalPlayerDeck()
    {
        LocalPlayerDeck.Items.Clear();
        LocalPlayerDeck = new PlayerCardDeck();
    }

    private void AddLocalPlaybookCard(ActionCardInstance aci)
    {
        if (!LocalActionDeck.Items.Contains(aci))
        {
            LocalActionDeck.Items.Add(aci);
        }
    }

    private void RemoveLocalPlaybookCard(ActionCardInstance aci)
    {
        LocalActionDeck.Items.RemoveAll(x => x.Id == aci.Id);
    }

    private void ClearLocalActionDeck()
    {
        LocalActionDeck.Items.Clear();
        LocalActionDeck = new ActionCardDeck();
    }

    /// <summary>
    /// Controllers of any other type are ignored.
    /// </summary>
    public void RemoveFromLocalDeck(ICardUIController controller)
    {
        if (controller is PlayerCardInstanceUIController)
        {
            PlayerCardInstance card = (controller as PlayerCardInstanceUIController).CardData;
            RemoveLocalTeamCard(card);
        }
        else if (controller is ActionCardInstanceUIController)
        {
            ActionCardInstance card = (controller as ActionCardInstanceUIController).CardData;
            RemoveLocalPlaybookCard(card);
        }
    }
    #endregion

    /// <summary>
    /// Returns the Id of the first owned instance of cardId, or null when none is owned; the action
    /// version below works the same way.
    /// </summary>
    public string GetInstanceIdFromPlayerCardId(string cardId)
    {
        string instanceId = null;
        foreach (PlayerCardInstance cardInstance in _deckService.GetPlayerCardInstances())
        {
            if (string.Equals(cardInstance.Card.Id, cardId))
            {
                instanceId = cardInstance.Id;
                break;
            }
        }

        return instanceId;
    }

    public string GetInstanceIdFromActionCardId(string cardId)
    {
        string instanceId = null;
        foreach (ActionCardInstance cardInstance in _deckService.GetActionCardInstances())
        {
            if (string.Equals(cardInstance.Card.Id, cardId))
            {
                instanceId = cardInstance.Id;
                break;
            }
        }

        return instanceId;
    }

    /// <summary>
    /// Salary is summed across both player trays and shown only on the bottom tray, the one with
    /// salary UI enabled in LoadTeamView. For example, 180 on top and 90 below shows 270 against
    /// the 300 cap. Playbooks show nothing.
    /// </summary>
    public void UpdateTrayStats()
    {
        if (CurrentCardState == CardState.TEAMS)
        {
            float combinedSalaryTotal = _deckTopTray.CurrentSalaryTotal + _deckBottomTray.CurrentSalaryTotal;
            _deckBottomTray.UpdateSalaryUI(combinedSalaryTotal, PLAYER_SALARY_CAP);
        }
    }

    /// <summary>
    /// Blocks page clicks at once; RefreshPagesFromTrayCo unblocks them when it finishes.
    /// </summary>
    public IEnumerator RefreshPagesFromTray(bool resetSort = false, bool refreshPages = true)
    {
        DeckPages.BlockClicks();
        yield return this.StartCoroutine(RefreshPagesFromTrayCo(resetSort, refreshPages));
    }

    private IEnumerator RefreshPagesFromTrayCo(bool resetSort, bool refreshPages = true)
    {
        yield return new WaitForSeconds(0.37f);

        // The page index is read before the rebuild so the user is put back on the same page.
        int currentPage = DeckPages.GetCurrentPageIndex();

        // resetSort goes back to the default tab for the current type: salary for players, action
        // points for playbooks.
        if (resetSort)
        {
            switch (CurrentCardState)
            {
                case (CardState.TEAMS):

                    DeckPages.DeckTabsManager.HandleTabPress(DeckManagerPages.PageSort.SALARY);
                    break;

                case (CardState.PLAYBOOKS):

                    DeckPages.DeckTabsManager.HandleTabPress(DeckManagerPages.PageSort.ACTION_POINTS);
                    break;
            }
        }

        if (refreshPages)
        {
            DeckPages.RefreshPages();
            DeckPages.JumpToPageIndex(currentPage);
        }

        DeckPages.BlockClicks(false);
    }

    public void RefreshPageStats()
    {
        DeckPages.RefreshPageSlots();
    }

    /// <summary>
    /// Returns zero outside the player view.
    /// </summary>
    public float GetPlayerSalaryTotal()
    {
        if (CurrentCardState == CardState.TEAMS)
        {
            return _deckTopTray.CurrentSalaryTotal + _deckBottomTray.CurrentSalaryTotal;
        }

        return 0f;
    }

    public void ShowSalaryRequirementAlert()
    {
        if (CurrentCardState == CardState.TEAMS)
        {
            _deckBottomTray.ShowSalaryRequirementAlert();
        }
    }

    #region Button

    /// <summary>
    /// The flag is cleared before the save starts, so further presses and Escape are ignored. Only
    /// EnableTopLeftArrow sets it again.
    /// </summary>
    public void OnTopLeftArrowPressed()
    {
        if (!_topLeftArrowEnabled)
        {
            return;
        }
        _topLeftArrowEnabled = false;

        this.StartCoroutine(SaveAndExitSceneCo());
    }

    public void OnCollectionButtonPressed()
    {
        // Leaves through Exit without saving, unlike the back arrow.
        this.Exit("CardCatalogView");
    }

    public void OnManageButtonPressed()
    {
        // Loads the scene named after this prefab through Exit, also without saving.
        this.Exit(DeckManager.PREFAB_NAME);
    }

    private IEnumerator SaveAndExitSceneCo()
    {
        // Saves with the wait dialog before leaving for MainMenu.
        yield return this.StartCoroutine(this.SaveModifications(true));
        this.Exit("MainMenu");
    }

    private void Update()
    {
        // Escape is handled like the back arrow, press guard included.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnTopLeftArrowPressed();
        }
    }

    private void EnableTopLeftArrow()
    {
        _topLeftArrowEnabled = true;
    }

    /// <summary>
    /// True for the duration of a save; it stops a second save from running at the same time.
    /// </summary>
    private bool _savingDecks = false;
    /// <summary>
    /// Writes the local player deck and then the local action deck to the service, waiting for each
    /// in turn. A call made while a save is running waits for that save to end and returns without
    /// saving again. The wait dialog appears only when requested and at least one deck is present.
    /// </summary>
    public IEnumerator SaveModifications(bool showWaitDialog = false)
    {
        if (_savingDecks)
        {
            while (_savingDecks)
            {
                yield return null;
            }

            yield break;
        }

        _savingDecks = true;
        showWaitDialog = showWaitDialog && (LocalPlayerDeck != null || LocalActionDeck != null);
        ViewTracker<PleaseWaitView.Input, bool> tracker = null;
        if (showWaitDialog)
        {
            tracker = PopupManager.Instance.Display<PleaseWaitView.Input, bool>(PopupManagerViews.PLEASE_WAIT_VIEW, new PleaseWaitView.Input { Title = "SAVING DECKS", WaitImageType = PleaseWaitView.WaitImageType.SAVING_DECK });
        }

        if (LocalPlayerDeck != null)
        {
            yield return this.StartCoroutine(SavePlayerDeck(LocalPlayerDeck));
        }

        if (LocalActionDeck != null)
        {
            yield return this.StartCoroutine(SaveActionDeck(LocalActionDeck));
        }

        // Clear is called only when this call opened the dialog.
        if (tracker != null)
        {
            PopupManager.Instance.Clear();
        }

        _savingDecks = false;

        yield break;
    }

    protected IEnumerator SavePlayerDeck(PlayerCardDeck deck)
    {
        yield return this.WaitFor(_deckService.UpdatePlayerCardDeck(deck));
    }

    protected IEnumerator SaveActionDeck(ActionCardDeck deck)
    {
        yield return this.WaitFor(_deckService.UpdateActionCardDeck(deck));
    }

    /// <summary>
    /// Flips the checkmark and passes its new state to the pages, so the checkmark is the only
    /// record of the filter.
    /// </summary>
    public void OnUnownedPressed()
    {
        Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.BUTTONCLICK);
        UnownedButtonCheckmark.SetActive(!UnownedButtonCheckmark.activeSelf);
        DeckPages.ShowUnowned(UnownedButtonCheckmark.activeSelf);
    }

    /// <summary>
    /// Presses are ignored until ReenableSearchPresses runs DECK_DISABLE_RESORTING_DELAY seconds
    /// later. CancelInvoke first drops any earlier pending call, so only one is scheduled.
    /// </summary>
    public void OnSearchCardsPressed()
    {
        if (!_searchPressEnabled)
        {
            return;
        }

        _searchPressEnabled = false;

        CancelInvoke("ReenableSearchPresses");
        Invoke("ReenableSearchPresses", DECK_DISABLE_RESORTING_DELAY);

        this.StartCoroutine(OnSearchCardsPressedCo());
    }

    private void ReenableSearchPresses()
    {
        _searchPressEnabled = true;
    }

    private IEnumerator OnSearchCardsPressedCo()
    {
        // defensive
        Button searchButton = SearchButton.GetComponent<Button>();
        // The button stays disabled while the popup is open and the results load.
        searchButton.enabled = false;

        Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.BUTTONCLICK);

        GenericSearchPopupData data = new GenericSearchPopupData();
        data.CallToAction = "SEARCH MY CARDS";
        data.PlaceHolderSearchText = "TYPE TO SEARCH";
        data.PreviousSearchString = SearchStringPrevious;

        ViewTracker<GenericSearchPopupData, string> tracker = PopupManager.Instance.Display<GenericSearchPopupData, string>(PopupManagerViews.GENERIC_SEARCH_POPUP, data);
        yield return tracker.DialogCoroutine;

        string searchableString = string.Empty;

        ViewTracker<PleaseWaitView.Input, bool> waitTracker = null;

        // A new, non-empty entry is applied after a 0.2 second loading popup. An empty entry, or
        // one equal to SearchStringPrevious, leaves searchableString empty, which
        // OnSearchTextEntered treats as clearing the search.
        if (!string.IsNullOrEmpty(tracker.DialogOutput) && SearchStringPrevious != tracker.DialogOutput)
        {
            waitTracker = PopupManager.Instance.Display<PleaseWaitView.Input, bool>(PopupManagerViews.PLEASE_WAIT_VIEW, new PleaseWaitView.Input { Title = "LOADING RESULTS" });
            yield return new WaitForSeconds(0.2f);
            searchableString = tracker.DialogOutput;
        }

        OnSearchTextEntered(searchableString);

        if (waitTracker != null)
        {
            waitTracker.View.Close();
        }

        searchButton.enabled = true;
    }

    /// <summary>
    /// Saves with the wait dialog and then loads the catalogue scene directly. Unlike Exit, it
    /// doesn't call DeckPages.CleanUp and passes false as the last LoadScene argument.
    /// </summary>
    private IEnumerator StartOnMarketPressedCo()
    {
        yield return this.StartCoroutine(this.SaveModifications(true));

        SceneTransition.LoadScene("CardCatalogView", string.Empty, true, false);
    }

    /// <summary>
    /// Sets up the collection layout: the unowned filter and manage button are shown, the trays are
    /// hidden, and the tabs are renamed PLAYERS and ACTIONS. The left column widens to 1.02. The
    /// grid allows no dragging and shows count tabs, with 4 columns and 12 cards, or 5 and 15 when
    /// wide. It forces the players tab before placing and showing the page holder.
    /// </summary>
    private IEnumerator LoadMyCardsUI()
    {
        UnownedButton.SetActive(true);

        RectTransform cardCountRt = SearchButton.GetComponent<RectTransform>();
        cardCountRt.anchoredPosition = new Vector2(-100, cardCountRt.anchoredPosition.y);
        SearchButton.SetActive(true);
        SearchResultsText.text = string.Empty;

        TeamLogo.gameObject.SetActive(false);

        PlaybookSortBgImage.SetActive(false);

        MyCardsSceneTitleText.gameObject.SetActive(false);

        CollectionButton.SetActive(false);
        ManageButton.SetActive(true);

        SortTabsColumnBg.SetActive(true);

        TeamBasedButton.ButtonName.text = "PLAYERS";
        PlaybookBasedButton.ButtonName.text = "ACTIONS";

        _deckBottomTray.gameObject.SetActive(false);
        _deckTopTray.gameObject.SetActive(false);

        RectTransform leftColumnTRt = LeftColumn.GetComponent<RectTransform>();
        DOTween.To(() =>
        {
            return leftColumnTRt.anchorMax;
        }, x =>
        {
            leftColumnTRt.anchorMax = x;
        }, new Vector2(1.02f, leftColumnTRt.anchorMax.y), MARKET_TRANSITION_DURATION).SetId("ScaleLeftColumnForMarket");

        // Tweens the secondary logo background's colour to an alpha of 0.05.
        DOTween.To(() =>
        {
            return TeamSecondaryLogoBg.color;
        }, x =>
        {
            TeamSecondaryLogoBg.color = x;
        }, new Color(255f, 255f, 255f, .05f), MARKET_TRANSITION_DURATION).SetId("FadeSecLogoBgForMarket");

        RectTransform secondaryLogoBgRt = TeamSecondaryLogoBg.GetComponent<RectTransform>();
        // The secondary logo background is stretched to anchorMax x 1.8, with its right offset
        // zeroed.
        secondaryLogoBgRt.anchorMax = new Vector2(1.8f, .5f);
        secondaryLogoBgRt.offsetMax = new Vector2(0, secondaryLogoBgRt.offsetMax.y);

        DeckPagesConfig pagesConfig = new DeckPagesConfig();
        pagesConfig.CardPageMax = _usingWideUI ? 15 : 12;
        pagesConfig.ColumnCount = _usingWideUI ? 5 : 4;
        pagesConfig.CellSpacing = new Vector2(3.2f, 5.3f);
        pagesConfig.IsDraggingEnabled = false;
        pagesConfig.ShowCountTabs = true;

        DeckPages.Init(pagesConfig);

        // Players are always loaded first in this layout, whatever CurrentCardState held before.
        yield return this.StartCoroutine(HandleMenuButtonPress(CardState.TEAMS, true));

        float pagesXOffset = _usingWideUI ? PAGES_MY_CARDS_WIDE_ALIGN_OFFSET : PAGES_MY_CARDS_ALIGN_OFFSET;
        BuilderPageHolder.transform.position = new Vector3(LeftColumn.transform.position.x - pagesXOffset, PAGE_HOLDER_Y, BuilderPageHolder.transform.position.z);

        BuilderPageHolder.SetActive(true);
    }

    private void ClearDeckTrays()
    {
        _deckTopTray.ClearTray();
        _deckBottomTray.ClearTray();
    }

    /// <summary>
    /// An active ClickBlocker blocks clicks; pass false to remove it.
    /// </summary>
    public void BlockClicks(bool value = true)
    {
        ClickBlocker.SetActive(value);
    }

    /// <summary>
    /// Only an empty string saves the current search as SearchStringPrevious before replacing it;
    /// null or any other text just replaces it.
    /// </summary>
    public void SetSearchString(string searchString = "")
    {
        if (searchString == string.Empty)
        {
            SearchStringPrevious = SearchString;
        }

        SearchString = searchString;
    }

    /// <summary>
    /// Prefixes a grey colour tag to the text without closing it.
    /// </summary>
    public void SetSuggestedHeader(string suggestedString = "")
    {
        SearchResultsText.text = "<color=#888888>" + suggestedString;
    }

    /// <summary>
    /// Shows the hit count in grey and the upper-cased query in black quotes: a count of 1 or 0
    /// gives HIT, and 5 gives 5 HITS. A null or empty query clears the text.
    /// </summary>
    public void SetSearchResultsText(int cardCount, string searchString = "")
    {
        if (!string.IsNullOrEmpty(searchString))
        {
            SearchResultsText.text = "<color=#888888>" + cardCount + " " + (cardCount <= 1 ? "HIT" : "HITS") + ":" + "</color>"
                                        + " " + "<color=#000000>" + "\"" + searchString.ToUpper() + "\"" + "</color>";
        }
        else
        {
            SearchResultsText.text = string.Empty;
        }
    }

    #endregion

    /// <summary>
    /// An empty value is stored as null, so SearchStringPrevious isn't updated; the pages are then
    /// rebuilt with the new filter.
    /// </summary>
    public void OnSearchTextEntered(string value)
    {
        if (!string.Equals(value, string.Empty))
        {
            SetSearchString(value);
        }
        else
        {
            SetSearchString(null);
        }

        DeckPages.RefreshPages();
    }

    /// <summary>
    /// The getters return the live lists, so a caller that changes a returned list changes this
    /// object's state.
    /// </summary>
    public List<string> GetSeenPlayerCardIds()
    {
        return _seenPlayerCardIds;
    }

    public void SetSeenPlayerCardIds(List<string> playerCardIds)
    {
        _seenPlayerCardIds = playerCardIds;
    }

    public List<string> GetSeenActionCardIds()
    {
        return _seenActionCardIds;
    }

    public void SetSeenActionCardIds(List<string> actionCardIds)
    {
        _seenActionCardIds = actionCardIds;
    }

    public bool UsingWideUI()
    {
        return _usingWideUI;
    }

    /// <summary>
    /// Shows a searching popup for five seconds, then closes it.
    /// </summary>
    protected IEnumerator SearchCards(string expression)
    {
        ViewTracker<PleaseWaitView.Input, bool> tracker = PopupManager.Instance.Display<PleaseWaitView.Input, bool>(PopupManagerViews.PLEASE_WAIT_VIEW, new PleaseWaitView.Input { Title = "Searching Cards" });
        yield return new WaitForSeconds(5f);
        tracker.View.Close();
    }

    #region ExitScene
    /// <summary>
    /// Cleans up the pages before loading the destination scene, which defaults to MainMenu.
    /// </summary>
    public void Exit(string destinationScene = "MainMenu")
    {
        DeckPages.CleanUp();
        SceneTransition.LoadScene(destinationScene, string.Empty, true, true);
    }
    #endregion

    /// <summary>
    /// Adds the detector only once; a swipe needs a distance of 10 and is routed to OnFingerSwipe.
    /// </summary>
    void InitSwipeDetector()
    {
        if (_swiper == null)
        {
            _swiper = gameObject.AddComponent<SwipeDetector>();
            _swiper.SwipeDistance = 10;
            _swiper.Swipe += OnFingerSwipe;
        }
    }

    /// <summary>
    /// Only the collection layout pages by swipe: a left swipe acts like the right arrow and moves
    /// to the next page, and a right swipe moves back.
    /// </summary>
    void OnFingerSwipe(SwipeDetector.SwipeDirection swipeDirection)
    {
        if (CurrentSceneState == DeckSceneState.MY_CARDS)
        {
            switch (swipeDirection)
            {
                case SwipeDetector.SwipeDirection.Left:
                    DeckPages.OnClickRight();
                    break;
                case SwipeDetector.SwipeDirection.Right:
                    DeckPages.OnClickLeft();
                    break;
            }
        }
    }

    #region FTUE
    /// <summary>
    /// Picks the tutorial step: the team phase if it is unseen, otherwise the playbook phase if
    /// that is unseen. The playbook step isn't awaited, so Init goes on while its dialog is up.
    /// </summary>
    private IEnumerator InitFTUEFlow()
    {
        ITutorialTracker tuts = Registry.Find<ITutorialTracker>();

        if (!tuts.HasSeenTeamPhase())
        {
            yield return this.StartCoroutine(AddPlayerFTUEDeck());
        }
        else if (!tuts.HasSeenPlaybookPhase())
        {
            this.StartCoroutine(GoToPlaybookFTUEDeckCo(false));
        }
    }

    /// <summary>
    /// Locks the collection button, back arrow, search and tabs, then shows the drag hint. It then
    /// waits for the UserAddedPlayerToDeck message, which moves on to the playbook step.
    /// </summary>
    private IEnumerator AddPlayerFTUEDeck()
    {
        CollectionButton.SetActive(false);
        _topLeftArrowEnabled = false;
        _searchPressEnabled = false;
        _suppressTabs = true;

        yield return new WaitForSeconds(0.5f);
        TutorialViewData tvData = new TutorialViewData();
        tvData.Title = "DRAG AND DROP PLAYER";
        tvData.Message = "Add the new Player to your Team deck.";
        tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
        tvData.ShowCloseButton = false;
        tvData.AllowClickThroughs = true;
        tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
        tvData.YOffset = -10;
        tvData.PlayWhoosh = false;
        TutorialManager.ShowMessage(tvData);

        // The pointer is shown only once the pages have built a current page.
        while (DeckPages.CurrentPage == null)
        {
            yield return null;
        }

        DeckManagerTutorialReferences refs = GameObject.FindObjectOfType<DeckManagerTutorialReferences>();
        refs.ShowDragPlayerPointer();

        // GoToPlaybookFTUEDeckCo removes this listener again.
        TC.Messenger.AddListener("UserAddedPlayerToDeck", GoToPlaybookFTUEDeck1);
    }

    private void GoToPlaybookFTUEDeck1()
    {
        this.StartCoroutine(GoToPlaybookFTUEDeckCo(true));
    }

    /// <summary>
    /// Marks deck1 seen and points the user at the playbook button. The top row gets an extra
    /// Canvas with sorting order 50 on the Tutorial layer, and the playbook button's listeners are
    /// replaced by OnFTUEPlaybookPressed. When the dialog closes, the sorting override is turned
    /// off and the row goes back to the UI layer.
    /// </summary>
    private IEnumerator GoToPlaybookFTUEDeckCo(bool saveDecks = false)
    {
        CollectionButton.SetActive(false);
        _topLeftArrowEnabled = false;
        _searchPressEnabled = false;
        // Tabs are unlocked here because the user has to press the playbook button.
        _suppressTabs = false;

        if (saveDecks)
        {
            // Saves only when reached from the player-added message; the path from InitFTUEFlow
            // passes false.
            yield return this.StartCoroutine(SaveModifications());
        }

        Registry.Find<ITutorialTracker>().MarkStepAsSeen("deck1");
        TutorialManager.Instance.Clear();
        TC.Messenger.RemoveListener("UserAddedPlayerToDeck", GoToPlaybookFTUEDeck1);

        Canvas tempTopRowCanvas = TopRow.AddComponent<Canvas>();
        tempTopRowCanvas.overrideSorting = true;
        tempTopRowCanvas.sortingOrder = 50;

        SceneUtils.SetLayerRecursively(tempTopRowCanvas.transform, "Tutorial");
        // RemoveAllListeners drops the listeners added at runtime, so the usual tab handling no
        // longer fires from this button.
        PlaybookBasedButton.MenuButton.onClick.RemoveAllListeners();
        PlaybookBasedButton.MenuButton.onClick.AddListener(OnFTUEPlaybookPressed);

        List<GameObject> targets = new List<GameObject> { PlaybookBasedButton.gameObject };

        TutorialViewData tvData = new TutorialViewData();
        tvData.Title = "ADD ACTIONS TO PLAYBOOK";
        tvData.Message = "\nTap <color=#FF0000>Playbooks...</color> to add your new Action cards.";
        tvData.Anchor = TutorialViewData.TutorialAnchor.TOP;
        tvData.ShowCloseButton = false;
        tvData.AllowClickThroughs = false;
        tvData.TargetObjects = targets;
        tvData.BackgroundAlpha = .8f;

        ArrowTarget arrowTarget = new ArrowTarget(PlaybookBasedButton.gameObject, ArrowTarget.Direction.UP, new Vector2(5, -2));

        List<ArrowTarget> arrowTargets = new List<ArrowTarget>() { arrowTarget };

        tvData.ArrowTargets = arrowTargets;
        tvData.YOffset = 700;

        var tracker = TutorialManager.ShowMessage(tvData);

        yield return tracker.DialogCoroutine;

        tempTopRowCanvas.overrideSorting = false;
        SceneUtils.SetLayerRecursively(tempTopRowCanvas.transform, "UI");
    }

    private void OnFTUEPlaybookPressed()
    {
        this.StartCoroutine(OnFTUEPlaybookPressedCo());
    }

    /// <summary>
    /// Makes sure at least one action deck exists, since UpdatePlaybooksPerFTUE reads the first
    /// one. It then clears the hint and loads the playbook view directly, without going through
    /// HandleMenuButtonPress.
    /// </summary>
    private IEnumerator OnFTUEPlaybookPressedCo()
    {
        if (_deckService.GetActionCardDecks().Count() == 0)
        {
            yield return this.StartCoroutine(CreatePlaybookDeck());
        }

        TutorialManager.Instance.Clear();

        LoadPlaybooksView();
    }

    /// <summary>
    /// While the playbook phase is unseen, it loads the first action deck, sorts the pages by
    /// offense and starts the drag hint. The true result tells LoadPlaybooksView not to load
    /// LocalActionDeck.
    /// </summary>
    private bool UpdatePlaybooksPerFTUE()
    {
        ITutorialTracker tuts = Registry.Find<ITutorialTracker>();
        if (!tuts.HasSeenPlaybookPhase())
        {
            ModifyPlaybookDeck(_deckService.GetActionCardDecks()[0]);
            DeckPages.RefreshPages(DeckManagerPages.PageSort.OFFENSE);
            this.StartCoroutine(DragActionCardsFTUEDeck());
            return true;
        }

        return false;
    }

    /// <summary>
    /// While either phase is unseen, it clears any tutorial message and locks the tabs. That
    /// happens when the team phase is unseen, or when only the playbook phase is left and playbooks
    /// are shown. It never unlocks them; in this class only GoToPlaybookFTUEDeckCo does.
    /// </summary>
    private void UpdateTabsPerFTUE()
    {
        ITutorialTracker tuts = Registry.Find<ITutorialTracker>();
        if (!tuts.HasSeenTeamPhase() || !tuts.HasSeenPlaybookPhase())
        {
            TutorialManager.Instance.Clear();
            if (tuts.HasSeenTeamPhase() && !tuts.HasSeenPlaybookPhase() && CurrentCardState == CardState.PLAYBOOKS)
            {
                _suppressTabs = true;
            }
            else if (!tuts.HasSeenTeamPhase())
            {
                _suppressTabs = true;
            }
        }
    }

    private IEnumerator DragActionCardsFTUEDeck()
    {
        // Deactivating and then reactivating TopRow runs its components' disable and enable
        // handlers before the hint appears half a second later.
        TopRow.SetActive(false);
        TopRow.SetActive(true);

        yield return new WaitForSeconds(0.5f);
        TutorialViewData tvData = new TutorialViewData();
        tvData.Title = "DRAG INTO PLAYBOOK";
        tvData.Message = "\nAdd <color=#FF0000>all cards</color> to complete your playbook.";

        tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
        tvData.YOffset = -10;
        tvData.ShowCloseButton = false;
        tvData.AllowClickThroughs = true;
        tvData.PlayWhoosh = false;
        TutorialManager.ShowMessage(tvData);

        while (DeckPages.CurrentPage == null)
        {
            yield return null;
        }

        DeckManagerTutorialReferences refs = GameObject.FindObjectOfType<DeckManagerTutorialReferences>();
        refs.ShowDragActionPointer();

        // OnActionsAddedFTUEDeck1Co removes this listener first.
        TC.Messenger.AddListener("UserAddedActionsToDeck", OnActionsAddedFTUEDeck1);
    }

    private void OnActionsAddedFTUEDeck1()
    {
        this.StartCoroutine(OnActionsAddedFTUEDeck1Co());
    }

    /// <summary>
    /// The save runs while the completion message is shown, and both must finish before deck2 is
    /// marked seen. It then waits for the deck service to be ready and launches the first game with
    /// the first action deck: the user wins the jump ball, two quarters are played and there is no
    /// overtime.
    /// </summary>
    private IEnumerator OnActionsAddedFTUEDeck1Co()
    {
        TC.Messenger.RemoveListener("UserAddedActionsToDeck", OnActionsAddedFTUEDeck1);
        Coroutine saveRoutine = this.StartCoroutine(SaveModifications());

        TutorialManager.Instance.Clear();
        TutorialViewData tvData = new TutorialViewData();
        tvData.Anchor = TutorialViewData.TutorialAnchor.BOTTOM;
        tvData.HideBackground = false;
        tvData.AllowClickThroughs = false;
        tvData.ShowCloseButton = true;
        tvData.YOffset = 500;
        tvData.BackgroundAlpha = .6f;
        tvData.Title = "YOUR DECKS ARE COMPLETE";
        tvData.Message = "Your Team and Playbook look solid. Time for a <color=#FF0000>scrimmage</color>.";

        var tracker = TutorialManager.ShowMessage(tvData);
        yield return tracker.DialogCoroutine;
        yield return saveRoutine;

        Registry.Find<ITutorialTracker>().MarkStepAsSeen("deck2");
        ViewTracker<PleaseWaitView.Input, bool> pleaseWaitTracker = PopupManager.Instance.Display<PleaseWaitView.Input, bool>(PopupManagerViews.PLEASE_WAIT_VIEW, new PleaseWaitView.Input { Title = "LOADING SCRIMMAGE", WaitImageType = PleaseWaitView.WaitImageType.SAVING_DECK });

        yield return this.WaitUntil(() =>
        {
            return _deckService.IsReady;
        });

        GameEngineDirectives directives = new GameEngineDirectives();
        directives.FirstToPlay = GameEngineDirectives.JumpballWinner.SELF;
        directives.Quarters = 2;
        directives.AllowOvertime = false;

        // The wait popup stays up until IsReady, and is cleared just before the launch.
        PopupManager.Instance.Clear();

        FTUEGame.Launch("first_game", _deckService.GetActionCardDecks()[0].Id, null, directives);
    }
    #endregion

    public void OnTeamLogoPressed()
    {
        this.StartCoroutine(OnTeamLogoPressedCo());
    }


    /// <summary>
    /// The free change counts as used once its product has been bought at least once; until then a
    /// notice says it is free. Picking the shown team, nothing at all, or the account's own team
    /// ends without a purchase.
    /// </summary>
    private IEnumerator OnTeamLogoPressedCo()
    {
        Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.BUTTONCLICK);

        bool hasUsedFreeTeamChange = Account.Instance.GetProductPurchaseCount(FREE_NAME_CHANGE_PRODUCT_ID) > 0;

        if (!hasUsedFreeTeamChange)
        {
            GenericPopupData popupData = new GenericPopupData();
            popupData.YesNo = false;
            popupData.TitleText = "FREE TEAM CHANGE";
            popupData.MessageText = "The first time you change your team and logo is free.";
            var tracker = PopupManager.Instance.Display<GenericPopupData, bool>(PopupManagerViews.GENERIC_POPUP, popupData);
            yield return tracker.DialogCoroutine;
        }

        TeamSelectDialog.ViewData viewData = new TeamSelectDialog.ViewData();
        viewData.CallToActionText = "CHANGE TEAM LOGO";
        viewData.TitleBarText = "SELECT A TEAM";
        viewData.SelectedTitleIntro = "CHANGE LOGO TO";

        ViewTracker<TeamSelectDialog.ViewData, Team> teamSelectTracker = DialogManager.Instance.Display<TeamSelectDialog.ViewData, Team>(DialogManagerViews.TEAM_SELECT_DIALOG, viewData);
        yield return teamSelectTracker.DialogCoroutine;

        // Compares references with the team currently shown.
        if (teamSelectTracker.DialogOutput == _currentTeam)
        {
            // nothing to do
            yield break;
        }

        if (teamSelectTracker.DialogOutput != null)
        {
            _changedTeam = teamSelectTracker.DialogOutput;

            if (_accountService.GetTeam().Id == _changedTeam.Id)
            {
                // nothing to do here
                yield break;
            }

            List<Product> products = DataCache.Find<Product>().ToList();
            string teamChangeProductId = string.Empty;

            if (!hasUsedFreeTeamChange)
            {
                teamChangeProductId = FREE_NAME_CHANGE_PRODUCT_ID;
            }
            else
            {
                teamChangeProductId = PAID_NAME_CHANGE_PRODUCT_ID;
            }

            // The free product is bought for the first change and the paid one after that.
            _teamChangeProduct = DataCache.Find<Product>(teamChangeProductId);

            yield return this.StartCoroutine(PurchaseTeamChangeCo(teamSelectTracker.DialogOutput));

            // A failed purchase nulls _teamChangeProduct, which skips the logo update and the
            // success popup. UpdateTeamLogo runs with the spinner turning, and it saves only if
            // the account's team id still differs.
            if (_teamChangeProduct != null)
            {
                this.StartCoroutine("AnimateSpinner");
                yield return this.StartCoroutine(UpdateTeamLogo(_changedTeam));
                this.StopCoroutine("AnimateSpinner");
                LoadingSpinner.SetActive(false);

                GenericPopupData popupData = new GenericPopupData();
                popupData.YesNo = false;
                // The title mentions a purchase only for the paid change.
                popupData.TitleText = hasUsedFreeTeamChange ? "SUCCESSFUL PURCHASE" : "TEAM UPDATED";
                popupData.MessageText = string.Format("Your Team is now the\n<color=#FF0000>{0}</color>.", _accountService.GetTeam().FullName);
                PopupManager.Instance.Display<GenericPopupData, bool>(PopupManagerViews.GENERIC_POPUP, popupData);
            }
        }
    }

    /// <summary>
    /// Buys _teamChangeProduct. A null operation ends here with no popup and leaves the product
    /// set. On success the team id is saved, the account is refreshed and free_team_change is
    /// marked seen; otherwise the product is nulled and an error popup is shown.
    /// </summary>
    private IEnumerator PurchaseTeamChangeCo(Team team)
    {
        IAsyncOp<Purchase<CardPack>> purchaseOp = _storeService.Purchase(_teamChangeProduct, null);

        if (purchaseOp == null)
        {
            yield break;
        }

        yield return this.WaitFor(purchaseOp);

        // Started by name, because Unity's StopCoroutine with a string stops only coroutines that
        // were started with that string.
        this.StartCoroutine("AnimateSpinner");

        Coroutine refreshCo = null;

        if (purchaseOp == null || purchaseOp.Value == null || purchaseOp.Value.Status != PurchaseStatus.SUCCESSFUL)
        {
            _teamChangeProduct = null;
            GenericPopupData popupData = new GenericPopupData();
            popupData.YesNo = false;
            popupData.TitleText = "PURCHASE ERROR";
            popupData.MessageText = "An error occurred.\nPlease try again later.";
            PopupManager.Instance.Display<GenericPopupData, bool>(PopupManagerViews.GENERIC_POPUP, popupData);
        }
        else
        {
            yield return this.StartCoroutine(_accountService.SaveTeamId(team));

            yield return this.WaitFor(_accountService.RefreshAccount());
            Registry.Find<ITutorialTracker>().MarkStepAsSeen("free_team_change");
        }

        this.StopCoroutine("AnimateSpinner");
        LoadingSpinner.SetActive(false);
    }

    /// <summary>
    /// Shows the spinner and turns it clockwise around z at 300 degrees a second until it is
    /// stopped by name. It never ends by itself, so callers hide the spinner after stopping it.
    /// </summary>
    private IEnumerator AnimateSpinner()
    {
        LoadingSpinner.SetActive(true);
        while (true)
        {
            LoadingSpinner.transform.Rotate(Vector3.forward * Time.deltaTime * -300);
            yield return null;
        }
    }
}
