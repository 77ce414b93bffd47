/*
 * Drives a paged card browser for deck building and for the owned-card collection. It pulls player
 * and action cards from the deck service, collapses copies to one entry per card id, filters and
 * sorts them by the active tab, and optionally narrows them by a name search. The result is stored
 * as a viewable list that is cut into pages of CardPageMax cards. Init must run before any
 * refresh, because it sets the page config, the default salary-descending sort and the tab wiring.
 * RefreshPages reloads data and sorts it, then hands it to UpdateCollection, which resets to the
 * first page and reuses or rebuilds one page view matching the current card state. Inventory
 * updates, closing the store dialog and toggling unowned cards all loop back into RefreshPages.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using OBDALIA.NBAEngine.Models;
using TC.Data;
using TMPro;
using OBDALIA.ObjectRegistry;
using OBDALIA.Renrevel.Market;
using TC.CCGEngine.Models;
using OBDALIA.Renrevel.Inventory;
using OBDALIA.Renrevel.Settings;
using OBDALIA.Utils;
using CoreExtensions;

/// <summary>
/// Fields marked ObjectRegistryDependency are filled by InjectObjectRegistryDependencies in Awake,
/// so the services are not available before Awake has run.
/// </summary>
public class DeckManagerPages : MonoBehaviour, IObjectRegistryClient {

  public enum DeckTypeState {
    TEAMS,
    PLAYBOOKS
  }

  /// <summary>
  /// Cards per page. Init overwrites any inspector value with the config's value. Every page slice
  /// and page count in this class divides or slices by it.
  /// </summary>
  public int CardPageMax;
  public GameObject PagesHolder;
  public GameObject ClickBlocker;
  public Button LeftButton;
  public Button RightButton;
  public TextMeshProUGUI PageNumberText;
  public DeckManager DeckManager;
  public DeckManagerSortTabs DeckTabsManager;
  public Button PacksStoreButton;

  /// <summary>
  /// Applied as the local scale of a page view only when CreatePage builds a new one.
  /// </summary>
  public static Vector3 DECK_PAGE_CARD_SCALE = new Vector3(1.1f, 1.1f, 1.1f);

  /// <summary>
  /// Rebuilt by RefreshCards on every refresh. It holds owned instances, or catalog cards when
  /// unowned cards are shown in MY_CARDS, and the casts in the sorting code depend on which of the
  /// two it holds.
  /// </summary>
  protected List<IPlayerCardData> _playerCardData;
  protected List<IActionCardData> _actionCardData;
  protected DeckPagesConfig _pagesConfig;
  /// <summary>
  /// Chooses between player cards (TEAMS) and action cards (PLAYBOOKS). It decides which page type
  /// CreatePage builds, which sort path RepopulatePages takes and how GetCountForCard counts.
  /// </summary>
  protected DeckManager.CardState _cardState;
  protected PageSort _currentPageSort;
  protected SortOrder _currentSortOrder;
  protected bool _showCountTabs;

  /// <summary>
  /// The single page view, reused across refreshes and replaced only when its type no longer
  /// matches _cardState.
  /// </summary>
  protected ICardPage _page;
  protected int _currentPageIndex;
  /// <summary>
  /// Debounce flags: a press clears the flag, and an Invoke after
  /// DeckManager.DECK_DISABLE_RESORTING_DELAY sets it again, so presses made during the delay are
  /// ignored.
  /// </summary>
  protected bool _arrowNavPressesEnabled = true;
  protected bool _suggestPressesEnabled = true;
  /// <summary>
  /// The full filtered and sorted list currently browsable. Each page is a GetRange slice of it,
  /// and the page count comes from its Count.
  /// </summary>
  protected List<ICardData> _viewableCollection;

  [ObjectRegistryDependency] protected IDeckService _deckService;
  [ObjectRegistryDependency] protected IMarketService _marketService;
  [ObjectRegistryDependency] protected IInventoryService _inventoryService;

  public ICardPage CurrentPage => _page;

  public enum PageSort {
    ALL,
    OFFENSE,
    DEFENSE,
    SALARY,
    ACTION_POINTS,
    GUARDS,
    FORWARDS,
    AFFORDABLE,
    LISTINGS,
    ALL_LOCAL_IN_STOCK,
    BIDS,
    TEAMS
  }

  public enum PageFilter {
    ALL_CARDS, AVAILABLE_CARDS
  }

  public enum SortOrder {
    ASCENDING,
    DESCENDING
  }

  /// <summary>
  /// When true in MY_CARDS, the card lists hold catalog PlayerCard/ActionCard objects instead of
  /// instances, so id lookups cast to those types instead of reading Card.Id.
  /// </summary>
  protected bool _isShowingUnowned;

  /// <summary>
  /// Unity runs Awake before OnEnable, so the injected inventory service exists by the time
  /// OnEnable subscribes to it.
  /// </summary>
  public void Awake() {
    this.InjectObjectRegistryDependencies();
    _viewableCollection = new List<ICardData>();
  }

  public void OnEnable() {
    // Removing before adding keeps exactly one subscription even when OnEnable and Init both
    // subscribe, so a single update triggers only one refresh.
    _inventoryService.CardCollectionUpdated -= OnCardCollectionUpdated;
    _inventoryService.CardCollectionUpdated += OnCardCollectionUpdated;
  }

  public void OnDisable() {
    _inventoryService.CardCollectionUpdated -= OnCardCollectionUpdated;
  }

  /// <summary>
  /// Picks the data source by scene state. Any other scene state leaves both lists as they were.
  /// The new List copies mean that later Remove calls on working copies never alter what the
  /// service returned.
  /// </summary>
  public void RefreshCards() {
    switch (DeckManager.GetSceneState()) {
      case DeckManager.DeckSceneState.DECK_BUILDING:
        _actionCardData = new List<IActionCardData>(_deckService.GetActionCardInstances());
        _playerCardData = new List<IPlayerCardData>(_deckService.GetPlayerCardInstances());
      break;
      case DeckManager.DeckSceneState.MY_CARDS:
        if (_isShowingUnowned) {
          _actionCardData = new List<IActionCardData>(_deckService.GetAllActionCards());
          _playerCardData = new List<IPlayerCardData>(_deckService.GetAllPlayerCards());
        } else {
          _actionCardData = new List<IActionCardData>(_deckService.GetActionCardInstances());
          _playerCardData = new List<IPlayerCardData>(_deckService.GetPlayerCardInstances());
        }
      break;
    }
  }

  /// <summary>
  /// Must be called before any RefreshPages. It sets the starting sort to SALARY, DESCENDING and
  /// lets the tabs manager bind back to this instance.
  /// </summary>
  public void Init(DeckPagesConfig pagesConfig) {
    _pagesConfig = pagesConfig;
    _currentPageSort = PageSort.SALARY;
    _currentSortOrder = SortOrder.DESCENDING;
    CardPageMax = pagesConfig.CardPageMax;
    DeckTabsManager.Init(this);
    _inventoryService.CardCollectionUpdated -= OnCardCollectionUpdated;
    _inventoryService.CardCollectionUpdated += OnCardCollectionUpdated;
  }

  /// <summary>
  /// The refresh needs DeckManager.RefreshLocalDeck to finish across frames, so the handler defers
  /// the work to a coroutine.
  /// </summary>
  protected void OnCardCollectionUpdated(CardCollection collection) {
    StartCoroutine(OnCardCollectionUpdatedCo(collection));
  }

  IEnumerator OnCardCollectionUpdatedCo(CardCollection collection) {
    // Only the collection named "default" triggers a rebuild; updates to other collections are
    // ignored. The local deck is refreshed before the pages, so the deck-aware filters see current
    // deck contents.
    if (collection.Name == "default") {
      yield return StartCoroutine(DeckManager.RefreshLocalDeck());
      RefreshPages();
    }
  }

  /// <summary>
  /// GUARDS and FORWARDS are suggestion views that have no tab of their own, so the SALARY tab is
  /// lit for them. For example, GUARDS maps to SALARY, and OFFENSE returns whatever
  /// _currentPageSort holds.
  /// </summary>
  PageSort GetSortForTabs(PageSort pageSort) {
    if (pageSort == PageSort.GUARDS || pageSort == PageSort.FORWARDS) {
      return PageSort.SALARY;
    }
    return _currentPageSort;
  }

  /// <summary>
  /// Re-runs the last state and sort without flipping the direction; used after data changes such
  /// as inventory updates, unowned toggles and the store dialog.
  /// </summary>
  public void RefreshPages() {
    RefreshPages(_cardState, _currentPageSort, false);
  }

  /// <summary>
  /// Central refresh. RefreshCards runs first so that sorting works on fresh service data, and the
  /// nav buttons update last, after the collection is replaced.
  /// </summary>
  public void RefreshPages(DeckManager.CardState deckState, PageSort pageSort, bool toggleSortDirection = true) {
    RefreshCards();
    _cardState = deckState;
    // Because _currentPageSort is assigned here before sorting, UpdateSortOrder later sees the two
    // equal, so toggleSortDirection alone decides whether the direction flips.
    if (pageSort != _currentPageSort) {
      _currentPageSort = pageSort;
    }
    DeckTabsManager.SetDeckType(_cardState);
    // Tabs are re-highlighted only when the direction is kept. A toggling call leaves the current
    // highlight as it is.
    if (!toggleSortDirection) {
      PageSort tabPageSort = GetSortForTabs(_currentPageSort);
      DeckTabsManager.HighlightByPageSort(tabPageSort, false);
    }
    RepopulatePages(pageSort, toggleSortDirection);
    UpdateNavButtons();
  }

  public void RefreshPages(PageSort pageSort) {
    RefreshPages(_cardState, pageSort, false);
  }

  public void RefreshPages(PageSort pageSort, bool toggleSortDirection) {
    RefreshPages(_cardState, pageSort, toggleSortDirection);
  }

  /// <summary>
  /// Stores the requested order first, then refreshes with toggling off so that the stored order is
  /// what the sort uses.
  /// </summary>
  public void RefreshPages(PageSort pageSort, SortOrder sortOrder) {
    _currentSortOrder = sortOrder;
    RefreshPages(pageSort);
  }

  /// <summary>
  /// Builds the player list in stages: a copy of the loaded cards, one entry per card id, a base
  /// cost-descending order, removal of cards already placed in decks when building decks, and
  /// finally the tab's sort or position filter. It also records the sort through UpdateSortOrder,
  /// which can flip _currentSortOrder.
  /// </summary>
  public List<IPlayerCardData> GetSortedPlayerCards(PageSort pageSort, bool toggleSortDirection) {
    List<IPlayerCardData> newPlayerCards = new List<IPlayerCardData>(_playerCardData);
    List<IPlayerCardData> sortedPlayerCards = new List<IPlayerCardData>();
    List<IPlayerCardData> filteredPlayerCards = new List<IPlayerCardData>();
    DeckManager.DeckSceneState deckSceneState = this.DeckManager.GetSceneState();

    for (int i = 0; i < newPlayerCards.Count; i++) {
      IPlayerCardData pCard = newPlayerCards[i];
      IPlayerCardData foundPlayer = null;

      // Keeps the first card seen for each catalog id; for example, three owned copies of one
      // player become one entry. Instances compare through Card.Id and catalog cards through their
      // own Id, matching what RefreshCards loaded for the scene and unowned mode.
      if (deckSceneState == DeckManager.DeckSceneState.DECK_BUILDING) {
        foundPlayer =
        filteredPlayerCards.FirstOrDefault(
          x => ((PlayerCardInstance)x).Card.Id == ((PlayerCardInstance)pCard).Card.Id);
      }else if (deckSceneState == DeckManager.DeckSceneState.MY_CARDS) {
        if (_isShowingUnowned) {
          foundPlayer =
          filteredPlayerCards.FirstOrDefault(
            x => ((PlayerCard)x).Id == ((PlayerCard)pCard).Id);
        }else {
          foundPlayer =
          filteredPlayerCards.FirstOrDefault(
            x => ((PlayerCardInstance)x).Card.Id == ((PlayerCardInstance)pCard).Card.Id);
        }
      }

      if (foundPlayer == null) {
        filteredPlayerCards.Add(pCard);
      }
    }

    // Cost-descending is the base order, and the ALL case leaves it as is.
    sortedPlayerCards =
      filteredPlayerCards.OrderByDescending(x => x.Cost)
        .ToList<IPlayerCardData>();

    PageFilter filter = GetPageFilter();

    switch (filter) {
      // In deck building, copies already assigned to other decks or to the local deck are dropped.
      // List.Remove takes out the first equal element, so each deck entry removes at most one
      // matching card.
      case PageFilter.AVAILABLE_CARDS: {
        List<PlayerCardInstance> playerList = new List<PlayerCardInstance>(sortedPlayerCards.Cast<PlayerCardInstance>());
        List<PlayerCardDeck> playerCardDecks = _deckService.GetPlayerCardDecks().ToList();
        foreach (PlayerCardDeck playerCardDeck in playerCardDecks) {
          if (playerCardDeck.Id != DeckManager.LocalPlayerDeck.Id) {
            foreach (PlayerCardInstance card in playerCardDeck.Items) {
              playerList.Remove(card);
            }
          }
          foreach (PlayerCardInstance playerCard in DeckManager.LocalPlayerDeck.Items) {
            playerList.Remove(playerCard);
          }
        }
        sortedPlayerCards = new List<IPlayerCardData>(playerList.Cast<IPlayerCardData>());
      }
      break;
    }

    UpdateSortOrder(pageSort, toggleSortDirection);

    // Each stat sort uses rarity as the tie-breaker in the same direction as the main key, so
    // equal-cost cards show higher rarity first when descending.
    switch (this._currentPageSort) {
      case PageSort.ALL:
        break;
      case PageSort.OFFENSE:
        if (this._currentSortOrder == SortOrder.DESCENDING) {
          sortedPlayerCards =
            sortedPlayerCards.OrderByDescending(x => x.Offense)
            .ThenByDescending(x => x.Rarity)
            .ToList<IPlayerCardData>();
        }else {
          sortedPlayerCards =
            sortedPlayerCards.OrderBy(x => x.Offense)
            .ThenBy(x => x.Rarity)
            .ToList<IPlayerCardData>();
        }
        break;
      case PageSort.DEFENSE:
        if (this._currentSortOrder == SortOrder.DESCENDING) {
          sortedPlayerCards =
            sortedPlayerCards.OrderByDescending(x => x.Defense)
              .ThenByDescending(x => x.Rarity)
              .ToList<IPlayerCardData>();
        }else {
          sortedPlayerCards =
            sortedPlayerCards.OrderBy(x => x.Defense)
              .ThenBy(x => x.Rarity)
              .ToList<IPlayerCardData>();
        }
        break;
      case PageSort.SALARY:
        if (this._currentSortOrder == SortOrder.DESCENDING) {
          sortedPlayerCards =
            sortedPlayerCards.OrderByDescending(x => x.Cost)
              .ThenByDescending(x => x.Rarity)
              .ToList<IPlayerCardData>();
        }else {
          sortedPlayerCards =
            sortedPlayerCards.OrderBy(x => x.Cost)
              .ThenBy(x => x.Rarity)
              .ToList<IPlayerCardData>();
        }
        break;
      // Position views filter to guards and order by rarity, highest first, whatever the sort
      // direction. They also set the suggestion header, because SuggestPlayers reaches them
      // through this method.
      case PageSort.GUARDS:
        if (deckSceneState == DeckManager.DeckSceneState.DECK_BUILDING) {
          sortedPlayerCards =
            sortedPlayerCards.Where(
              x => ((PlayerCardInstance)x).Card.Position == OBDALIA.NBAEngine.Models.Position.GUARD)
              .OrderByDescending(x => ((PlayerCardInstance)x).Card.Rarity)
              .ToList<IPlayerCardData>();
        }else if (deckSceneState == DeckManager.DeckSceneState.MY_CARDS) {
          sortedPlayerCards =
            sortedPlayerCards.Where(
              x => ((PlayerCard)x).Position == OBDALIA.NBAEngine.Models.Position.GUARD)
              .OrderByDescending(x => ((PlayerCard)x).Rarity)
              .ToList<IPlayerCardData>();
        }
        this.DeckManager.SetSuggestedHeader("SUGGESTED GUARDS");
        break;
      case PageSort.FORWARDS:
        if (deckSceneState == DeckManager.DeckSceneState.DECK_BUILDING) {
          sortedPlayerCards =
            sortedPlayerCards.Where(
              x => ((PlayerCardInstance)x).Card.Position == OBDALIA.NBAEngine.Models.Position.FORWARD)
              .OrderByDescending(x => ((PlayerCardInstance)x).Card.Rarity)
              .ToList<IPlayerCardData>();
        }else if (deckSceneState == DeckManager.DeckSceneState.MY_CARDS) {
          sortedPlayerCards =
            sortedPlayerCards.Where(
              x => ((PlayerCard)x).Position == OBDALIA.NBAEngine.Models.Position.FORWARD)
              .OrderByDescending(x => ((PlayerCard)x).Rarity)
              .ToList<IPlayerCardData>();
        }
        this.DeckManager.SetSuggestedHeader("SUGGESTED FORWARDS");
        break;
      // Groups cards by TeamId, with the sort order picking the team direction and rarity
      // highest-first within each team. RepopulatePages depends on this grouping to start each
      // team with a logo card.
      case PageSort.TEAMS:
        if (this._currentSortOrder == SortOrder.DESCENDING) {
          sortedPlayerCards =
            sortedPlayerCards.OrderBy(x => x.TeamId)
              .ThenByDescending(x => x.Rarity)
              .ToList<IPlayerCardData>();
        }else {
          sortedPlayerCards =
            sortedPlayerCards.OrderByDescending(x => x.TeamId)
              .ThenByDescending(x => x.Rarity)
              .ToList<IPlayerCardData>();
        }
        break;
    }

    return sortedPlayerCards;
  }

  /// <summary>
  /// Runs as a coroutine so the refresh happens a frame after the flag changes.
  /// </summary>
  public void ShowUnowned(bool value) {
    StartCoroutine(ShowUnownedCo(value));
  }

  IEnumerator ShowUnownedCo(bool value) {
    _isShowingUnowned = value;
    // Yielding 0 waits one frame before RefreshPages reloads the data using the new flag.
    yield return 0;
    RefreshPages();
  }

  /// <summary>
  /// MY_CARDS lists everything the player has; every other scene state hides copies that are
  /// already in decks.
  /// </summary>
  PageFilter GetPageFilter() {
    if (DeckManager.GetSceneState() == DeckManager.DeckSceneState.MY_CARDS) {
      return PageFilter.ALL_CARDS;
    }
    return PageFilter.AVAILABLE_CARDS;
  }

  /// <summary>
  /// In deck building this removes copies held in other decks and in the local deck, then keeps one
  /// entry per card id, excluding any card id that already appears in the local action deck. For
  /// example, with three copies of a card and one of them in the local deck, that card does not
  /// appear at all. In MY_CARDS it only collapses copies to one entry per id.
  /// </summary>
  public List<IActionCardData> GetSortedActionCards(PageSort pageSort, bool toggleSortDirection) {
    List<IActionCardData> newActionCards = new List<IActionCardData>(_actionCardData);
    List<IActionCardData> tempFilteredCards = new List<IActionCardData>();
    List<IActionCardData> filteredActionCardData = new List<IActionCardData>();
    DeckManager.DeckSceneState deckSceneState = this.DeckManager.GetSceneState();

    if (deckSceneState == DeckManager.DeckSceneState.DECK_BUILDING) {
      List<ActionCardDeck> actionCardDecks = _deckService.GetActionCardDecks().ToList();
      foreach (ActionCardDeck actionCardDeck in actionCardDecks) {
        if (actionCardDeck.Id != DeckManager.LocalActionDeck.Id) {
          foreach (ActionCardInstance card in actionCardDeck.Items) {
            newActionCards.Remove(card);
          }
        }
      }
      foreach (ActionCardInstance actionCard in DeckManager.LocalActionDeck.Items) {
        newActionCards.Remove(actionCard);
      }
      foreach (IActionCardData aci in newActionCards) {
        List<IActionCardData> filtered =
          new List<IActionCardData>(tempFilteredCards.Where(x => ((ActionCardInstance)x).Card.Id == ((ActionCardInstance)aci).Card.Id));
        List<ActionCardInstance> filteredInDecks =
          new List<ActionCardInstance>(DeckManager.LocalActionDeck.Items.Where(x => x.Card.Id == ((ActionCardInstance)aci).Card.Id));
        if (filtered.Count == 0 && filteredInDecks.Count == 0) {
          tempFilteredCards.Add(aci);
        }
      }
    }else if (deckSceneState == DeckManager.DeckSceneState.MY_CARDS) {
      for (int i = 0; i < newActionCards.Count; i++) {
        IActionCardData aCard = newActionCards[i];
        IActionCardData found = null;
        if (_isShowingUnowned) {
          found =
          tempFilteredCards.FirstOrDefault(
              x => ((ActionCard)x).Id == ((ActionCard)aCard).Id);
        }else {
          found =
            tempFilteredCards.FirstOrDefault(
              x => ((ActionCardInstance)x).Card.Id == ((ActionCardInstance)aCard).Card.Id);
        }
        if (found == null) {
          tempFilteredCards.Add(aCard);
        }
      }
    }

    List<IActionCardData> newList2 = tempFilteredCards;

    filteredActionCardData = newList2;

    UpdateSortOrder(pageSort, toggleSortDirection);

    // OFFENSE and DEFENSE keep only cards of that play type, and ACTION_POINTS orders by cost.
    // Sorts with no case here, such as SALARY, keep the deduplicated order.
    switch (this._currentPageSort) {
      case PageSort.OFFENSE:
        filteredActionCardData = filteredActionCardData.Where(x => x.PlayType == PlayType.OFFENSE).ToList<IActionCardData>();
        if (this._currentSortOrder == SortOrder.DESCENDING) {
          filteredActionCardData =
            filteredActionCardData.OrderByDescending(x => x.PlayType == PlayType.OFFENSE)
              .ToList<IActionCardData>();
        }else {
          filteredActionCardData =
            filteredActionCardData.OrderBy(x => x.PlayType == PlayType.OFFENSE)
              .ToList<IActionCardData>();
        }
        break;
      case PageSort.DEFENSE:
        filteredActionCardData = filteredActionCardData.Where(x => x.PlayType == PlayType.DEFENSE).ToList<IActionCardData>();
        if (this._currentSortOrder == SortOrder.DESCENDING) {
          filteredActionCardData =
            filteredActionCardData.OrderByDescending(x => x.PlayType == PlayType.DEFENSE)
              .ToList<IActionCardData>();
        }else {
          filteredActionCardData =
            filteredActionCardData.OrderBy(x => x.PlayType == PlayType.DEFENSE)
              .ToList<IActionCardData>();
        }
        break;
      case PageSort.ALL:
        // ALL keeps the filtered list as built above from fresh service data.
        filteredActionCardData = newList2.ToList<IActionCardData>();
        break;
      case PageSort.ACTION_POINTS:
        if (this._currentSortOrder == SortOrder.DESCENDING) {
          filteredActionCardData =
            filteredActionCardData.OrderByDescending(x => x.Cost)
              .ToList<IActionCardData>();
        }else {
          filteredActionCardData =
            filteredActionCardData.OrderBy(x => x.Cost)
              .ToList<IActionCardData>();
        }
        break;
    }

    return filteredActionCardData;
  }

  /// <summary>
  /// Flips the direction only when the requested sort equals the stored one and toggling is asked
  /// for, then stores the requested sort. For example, SALARY DESCENDING with SALARY requested and
  /// toggle true becomes SALARY ASCENDING.
  /// </summary>
  void UpdateSortOrder(PageSort pageSort, bool toggleSortDirection) {
    if (pageSort == _currentPageSort) {
      if (toggleSortDirection) {
        this._currentSortOrder  = (this._currentSortOrder == SortOrder.DESCENDING)
          ? SortOrder.ASCENDING
          : SortOrder.DESCENDING;
      }
    }
    _currentPageSort = pageSort;
  }

  /// <summary>
  /// Shows affordable players for a position, sorted by rarity. Setting _currentPageSort before
  /// GetSortedPlayerCards makes UpdateSortOrder see a match, and with toggle false the direction
  /// stays the same. A null position leaves the list empty, so the view is cleared.
  /// </summary>
  public void SuggestPlayers(OBDALIA.NBAEngine.Models.Position? position) {
    if (!_suggestPressesEnabled) return;
    _suggestPressesEnabled = false;
    CancelInvoke("ReenableSuggestPresses");
    Invoke("ReenableSuggestPresses", DeckManager.DECK_DISABLE_RESORTING_DELAY);

    // Clears the search so that a later RepopulatePages does not name-filter the suggestions.
    DeckManager.SetSearchString(string.Empty);
    List<ICardData> filteredPlayers = new List<ICardData>();
    List<IPlayerCardData> sortedPlayerCards = new List<IPlayerCardData>();

    float remainingSalary = DeckManager.GetBottomTray().SalaryUI.GetRemainingSalary();

    if (position.HasValue) {
      // Positions other than GUARD and FORWARD match no case and leave the list empty.
      switch (position) {
        case OBDALIA.NBAEngine.Models.Position.GUARD:
          this._currentPageSort = PageSort.GUARDS;
          sortedPlayerCards = GetSortedPlayerCards(PageSort.GUARDS, false);
          break;
        case OBDALIA.NBAEngine.Models.Position.FORWARD:
          this._currentPageSort = PageSort.FORWARDS;
          sortedPlayerCards = GetSortedPlayerCards(PageSort.FORWARDS, false);
          break;
      }
    }

    // Keeps cards whose cost fits the remaining salary. With 12.5 remaining, a card costing 13 is
    // dropped and one costing 12.5 stays.
    sortedPlayerCards = sortedPlayerCards.Where(x => x.Cost <= remainingSalary).ToList<IPlayerCardData>();

    // The SALARY tab is lit because the suggestion views have no tab of their own (see
    // GetSortForTabs).
    this.DeckTabsManager.HighlightByPageSort(PageSort.SALARY, false);
    filteredPlayers = new List<ICardData>(sortedPlayerCards.Cast<ICardData>());

    UpdateCollection(filteredPlayers);
  }

  /// <summary>
  /// Offense suggestions budget against the top tray and defense against the bottom tray, as 25
  /// minus the tray's current action point total. With a total of 18, only cards costing 7 or less
  /// remain. Any other play type returns early; the press flag is then still restored by the
  /// pending Invoke.
  /// </summary>
  public void SuggestActions(PlayType playType) {
    if (!_suggestPressesEnabled) return;
    _suggestPressesEnabled = false;
    CancelInvoke("ReenableSuggestPresses");
    Invoke("ReenableSuggestPresses", DeckManager.DECK_DISABLE_RESORTING_DELAY);

    List<ICardData> filteredActions = new List<ICardData>();
    List<IActionCardData> sortedActionCards = new List<IActionCardData>();
    int remainingPoints = 0;
    // filteredActions is still empty here, so this reports zero results before the suggestions are
    // computed.
    DeckManager.SetSearchResultsText(filteredActions.Count, this.DeckManager.SearchString);

    switch (playType) {
      case PlayType.OFFENSE:
        remainingPoints = 25 - DeckManager.GetTopTray().CurrentActionPointTotal;
        sortedActionCards = GetSortedActionCards(PageSort.OFFENSE, false);
        this.DeckManager.SetSuggestedHeader("SUGGESTED OFFENSE");
        this.DeckTabsManager.HighlightByPageSort(PageSort.OFFENSE, false);
        break;
      case PlayType.DEFENSE:
        remainingPoints = 25 - DeckManager.GetBottomTray().CurrentActionPointTotal;
        sortedActionCards = GetSortedActionCards(PageSort.DEFENSE, false);
        this.DeckManager.SetSuggestedHeader("SUGGESTED DEFENSE");
        this.DeckTabsManager.HighlightByPageSort(PageSort.DEFENSE, false);
        break;
      default:
        return;
    }

    sortedActionCards = sortedActionCards.Where(x => x.Cost <= remainingPoints).ToList<IActionCardData>();
    filteredActions = new List<ICardData>(sortedActionCards.Cast<ICardData>());

    UpdateCollection(filteredActions);
  }

  /// <summary>
  /// RefreshPages first reloads the data and draws the normal view, which is then replaced by the
  /// cost-filtered list. Action costs are compared against availableCost truncated to int, so 4.9
  /// allows cards costing up to 4.
  /// </summary>
  public void SuggestAvailableCards(DeckManager.CardState cardState, float availableCost) {
    if (!_suggestPressesEnabled) return;
    _suggestPressesEnabled = false;
    CancelInvoke("ReenableSuggestPresses");
    Invoke("ReenableSuggestPresses", DeckManager.DECK_DISABLE_RESORTING_DELAY);

    RefreshPages();
    List<ICardData> filteredCards = new List<ICardData>();
    switch (cardState) {
      case DeckManager.CardState.TEAMS:
        List<IPlayerCardData> sortedPlayerCards = GetSortedPlayerCards(PageSort.SALARY, false);
        sortedPlayerCards = sortedPlayerCards.Where(x => x.Cost <= availableCost).ToList<IPlayerCardData>();
        filteredCards = new List<ICardData>(sortedPlayerCards.Cast<ICardData>());
      break;
      case DeckManager.CardState.PLAYBOOKS:
        List<IActionCardData> sortedActionCards = GetSortedActionCards(PageSort.ACTION_POINTS, false);
        sortedActionCards = sortedActionCards.Where(x => x.Cost <= (int)availableCost).ToList<IActionCardData>();
        filteredCards = new List<ICardData>(sortedActionCards.Cast<ICardData>());
      break;
    }

    UpdateCollection(filteredCards);
  }

  void ReenableSuggestPresses() {
    _suggestPressesEnabled = true;
  }

  /// <summary>
  /// Returns how many copies of a card to show. In deck building it returns owned instances minus
  /// copies already placed. For action cards that means copies in every action deck; for player
  /// cards it means only the local player deck, and only when considerIfAddedToDecks is true. For
  /// example, 4 owned action copies with 1 in another deck and 2 in the local deck give 1. In
  /// MY_CARDS it returns the total owned instances. Null input, or any other scene state, gives 0.
  /// </summary>
  public int GetCountForCard(ICardData cardData, bool considerIfAddedToDecks = true) {
    if (cardData == null) {
      return 0;
    }
    string cardId = string.Empty;
    int count = 0;
    int ownedCount = 0;
    List<ActionCardInstance> actionCardInstances = new List<ActionCardInstance>(_deckService.GetActionCardInstances());
    List<PlayerCardInstance> playerCardInstances =  new List<PlayerCardInstance>(_deckService.GetPlayerCardInstances());
    DeckManager.DeckSceneState deckSceneState = this.DeckManager.GetSceneState();
    switch (deckSceneState) {
      case DeckManager.DeckSceneState.DECK_BUILDING:
        if (_cardState == DeckManager.CardState.PLAYBOOKS) {
          cardId = ((ActionCardInstance)cardData).Card.Id;
          count = actionCardInstances.FindAll(x => ((ActionCardInstance)x).Card.Id == cardId).Count;
          ActionCardDeck[] acdInstances = _deckService.GetActionCardDecks();
          // Without a local action deck, nothing is subtracted and the full owned count is
          // returned.
          if (DeckManager.LocalActionDeck != null) {
            foreach (ActionCardDeck aCard in acdInstances) {
              if (aCard.Id == DeckManager.LocalActionDeck.Id) {
                continue;
              }
              ownedCount =
                ownedCount + aCard.Items.FindAll(
                  x => ((ActionCardInstance)x).Card.Id == cardId).Count;
            }
            ownedCount = ownedCount + DeckManager.LocalActionDeck.Items.FindAll(x => ((ActionCardInstance)x).Card.Id == cardId).Count;
          }
        }else if (_cardState == DeckManager.CardState.TEAMS) {
          cardId = ((PlayerCardInstance)cardData).Card.Id;
          count = playerCardInstances.FindAll(x => ((PlayerCardInstance)x).Card.Id == cardId).Count;
          ownedCount =
            considerIfAddedToDecks
            ? DeckManager.LocalPlayerDeck.Items.FindAll(x => ((PlayerCardInstance)x).Card.Id == cardId).Count
            : 0;
        }
        return count - ownedCount;
      case DeckManager.DeckSceneState.MY_CARDS:
        if (_cardState == DeckManager.CardState.PLAYBOOKS) {
          // In unowned mode the data is a catalog card; otherwise the type check accepts either a
          // catalog card or an instance, so callers can pass either.
          if (_isShowingUnowned) {
            cardId = ((ActionCard)cardData).Id;
          }else if (cardData is ActionCardInstance) {
            cardId = ((ActionCardInstance)cardData).Card.Id;
          }else if (cardData is ActionCard) {
            cardId = ((ActionCard)cardData).Id;
          }

          count =
            actionCardInstances.FindAll(x => ((ActionCardInstance)x).Card.Id == cardId).Count;
        }else if (_cardState == DeckManager.CardState.TEAMS) {
          if (_isShowingUnowned) {
            cardId = ((PlayerCard)cardData).Id;
          }else if (cardData is PlayerCardInstance) {
            cardId = ((PlayerCardInstance)cardData).Card.Id;
          }else if (cardData is PlayerCard) {
            cardId = ((PlayerCard)cardData).Id;
          }
          count =
            playerCardInstances.FindAll(x => ((PlayerCardInstance)x).Card.Id == cardId).Count;
        }
        return count;
    }
    return 0;
  }

  public void RefreshPageSlots() {
    _page.RefreshSlots();
  }

  /// <summary>
  /// Builds the list for one refresh along one of three paths: market offers loaded asynchronously,
  /// a team-grouped grid with logo and blank cards, or plain sorted player or action cards. A name
  /// search then applies on top, and the result goes to UpdateCollection.
  /// </summary>
  void RepopulatePages(PageSort pageSort, bool toggleSortDirection) {
    List<ICardData> cardData = new List<ICardData>();
    bool callUpdateCollection = false;

    bool showMarketListings = DeckManager.GetSceneState() == DeckManager.DeckSceneState.MY_CARDS
      && (pageSort == PageSort.LISTINGS || pageSort == PageSort.BIDS);

    if (showMarketListings) {
      // The coroutine runs until its first yield and then returns here, so cardData is still
      // empty. The view shows no cards until LoadMarketListings replaces the collection.
      StartCoroutine(LoadMarketListings(pageSort));
      callUpdateCollection = true;
    }else if (DeckManager.GetSceneState() == DeckManager.DeckSceneState.MY_CARDS
      && pageSort == PageSort.TEAMS) {
      // Lays cards out team by team so that each team starts a new grid row with a logo card.
      // rowLenCounter counts the slots filled in the current row and wraps to 0 at rowLen. With
      // rowLen 4 and a team of two cards, the row becomes logo, card, card, blank, and the next
      // team begins on a fresh row. A team of three fills its row exactly, so no blanks are added.
      List<IPlayerCardData> test = this.GetSortedPlayerCards(pageSort, toggleSortDirection);
      List<IPlayerCardData> insertedLogos = new List<IPlayerCardData>();
      IPlayerCardData lastCard = null;
      int rowLen = this.GetConfig().ColumnCount;
      int rowLenCounter = 0;
      foreach (IPlayerCardData card in test) {
        if (lastCard != null) {
          bool sameTeam = card.TeamId == lastCard.TeamId;

          if (!sameTeam || (lastCard is PlayerBlankCard)) {

            if (rowLenCounter > 0) {
              // fill gaps
              for (int i = rowLen - rowLenCounter; i > 0; i--) {
                var blank = new PlayerBlankCard();
                insertedLogos.Add(blank);
              }
              rowLenCounter = 0;
            }
            var logoCard = new PlayerLogoCard();
            logoCard.TeamId = card.TeamId;
            insertedLogos.Add(logoCard);
            rowLenCounter++;
            insertedLogos.Add(card);
          }else {
            insertedLogos.Add(card);
          }
        }else {
          var logoCard = new PlayerLogoCard();
          logoCard.TeamId = card.TeamId;
          insertedLogos.Add(logoCard);
          rowLenCounter++;
          insertedLogos.Add(card);
        }

        // lastCard is always the item most recently appended, so the next iteration compares team
        // ids against the previous real card.
        lastCard = insertedLogos[insertedLogos.Count - 1];
        rowLenCounter = rowLenCounter < rowLen - 1 ? rowLenCounter + 1 : 0;
      }

      cardData = new List<ICardData>(insertedLogos.Cast<ICardData>());
      callUpdateCollection = true;

    }else if (_cardState == DeckManager.CardState.TEAMS) {
      List<IPlayerCardData> playerData = GetSortedPlayerCards(pageSort, toggleSortDirection);
      cardData = new List<ICardData>(playerData.Cast<ICardData>());
    }else if (_cardState == DeckManager.CardState.PLAYBOOKS) {
      List<IActionCardData> actionData = GetSortedActionCards(pageSort, toggleSortDirection);
      cardData = new List<ICardData>(actionData.Cast<ICardData>());
    }

    // The search is a case-insensitive substring match done by upper-casing both strings, so "cur"
    // matches "Curry". Entries with a null or empty name are dropped. The ALL tab is lit and the
    // result count is shown.
    if (!string.IsNullOrEmpty(this.DeckManager.SearchString)) {
      List<ICardData> filteredCardData = new List<ICardData>();
      foreach (ICardData card in cardData) {
        if (card == null || string.IsNullOrEmpty(card.Name)) {
          continue;
        }
        string cardName = card.Name.ToUpper();
        string searchString = this.DeckManager.SearchString.ToUpper();
        if (cardName.Contains(searchString)) {
          filteredCardData.Add(card);
        }
      }
      cardData = filteredCardData;
      this.DeckManager.SetSearchResultsText(cardData.Count, this.DeckManager.SearchString);
      this.DeckTabsManager.HighlightByPageSort(PageSort.ALL, true);
      callUpdateCollection = false;
    }else if (this._currentPageSort != PageSort.GUARDS && this._currentPageSort != PageSort.FORWARDS) {
      callUpdateCollection = true;
    }

    if (callUpdateCollection) {
      this.DeckManager.SetSearchResultsText(0, string.Empty);
    }

    UpdateCollection(cardData);
  }

  /// <summary>
  /// Fetches active market offers behind a please-wait popup. It keeps ASK and BID offers whose
  /// card id resolves to exactly one card type matching the current card state, so each offer adds
  /// its card once and several offers for one card add it several times. A null result yields an
  /// empty collection.
  /// </summary>
  IEnumerator LoadMarketListings(PageSort pageSort) {
    List<ICardData> cardData = new List<ICardData>();
    IAsyncOp<MarketOffer[]> request = _marketService.GetActiveOffers();
    var tracker = PopupManager.Instance.Display<PleaseWaitView.Input, bool>(PopupManagerViews.PLEASE_WAIT_VIEW,
      new PleaseWaitView.Input() {
        Title = "LOADING OFFERS",
        Op = request
      }
    );
    yield return this.WaitFor(request);
    if (request.Value != null) {
      foreach (MarketOffer offer in request.Value) {
        if (offer.OfferType == MarketOfferType.ASK || offer.OfferType == MarketOfferType.BID) {
          var playerCard = DataCache.Find<PlayerCard>(offer.CardId);
          var actionCard = DataCache.Find<ActionCard>(offer.CardId);

          if (playerCard != null && actionCard == null && _cardState == DeckManager.CardState.TEAMS) {
            cardData.Add(playerCard);
          }else if (actionCard != null && playerCard == null && _cardState == DeckManager.CardState.PLAYBOOKS) {
            cardData.Add(actionCard);
          }
        }
      }
    }
    UpdateCollection(cardData);
    // The popup is closed only if it still exists and has not already finished on its own.
    if (tracker != null && tracker.View != null && !tracker.View.Done) {
      tracker.View.Close();
    }
  }

  /// <summary>
  /// Replaces the whole viewable list and always returns to the first page. The unowned toggle is
  /// shown only in MY_CARDS and not on LISTINGS.
  /// </summary>
  void UpdateCollection(List<ICardData> cardData) {

    DeckManager.UnownedButton.gameObject.SetActive(DeckManager.GetSceneState() == DeckManager.DeckSceneState.MY_CARDS && (_currentPageSort != PageSort.LISTINGS));

    _viewableCollection = cardData;
    // Mathf.Min keeps GetRange inside the list: 5 cards with 12 per page gives a range of 0 to 5,
    // and an empty list gives an empty page.
    List<ICardData> firstPageOfCards = new List<ICardData>(_viewableCollection.GetRange(0, Mathf.Min(CardPageMax, _viewableCollection.Count)));
    CreatePage(firstPageOfCards);

    _currentPageIndex = 0;
    UpdateNavButtons();

    // Resets this object's rotation to identity each time the collection changes.
    transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
  }

  /// <summary>
  /// Keeps the existing page when its type matches _cardState; otherwise it destroys the old view's
  /// GameObject and builds a player or action page. Cards are set before the new view is parented
  /// and placed.
  /// </summary>
  protected void CreatePage(List<ICardData> firstPageOfCards) {
    bool needsRecreate = false;
    if (_page != null)  {
      if (_cardState == DeckManager.CardState.TEAMS
        && !(_page is PlayerCardPage)) { needsRecreate = true; }
      else if (_cardState == DeckManager.CardState.PLAYBOOKS
        && !(_page is ActionCardPage)) { needsRecreate = true; }
    }else needsRecreate = true;
    if (needsRecreate)  {
      if (_page != null) Destroy(_page.ViewTransform().gameObject);
      _page = null;
      ICardPage newPage = null;
      if (_cardState == DeckManager.CardState.TEAMS) {
        newPage = PlayerCardPage.Create(this);
      }else if (_cardState == DeckManager.CardState.PLAYBOOKS) {
        newPage = ActionCardPage.Create(this);
      }
      _page = newPage;
    }
    _page.SetCards(firstPageOfCards);
    if (needsRecreate) {
      var pageTransform = _page.ViewTransform();
      pageTransform.SetParent(PagesHolder.transform);
      // As the first sibling, the page is drawn beneath later siblings under PagesHolder.
      pageTransform.SetAsFirstSibling();
      pageTransform.localScale = DECK_PAGE_CARD_SCALE;
      pageTransform.localPosition = Vector2.zero;
    }
  }

  /// <summary>
  /// Ignored during the debounce delay, before the tutorial is completed, or while the button is
  /// disabled. UpdateNavButtons disables it on the first page, so the index cannot go below 0
  /// through this path.
  /// </summary>
  public void OnClickLeft() {
    if (!_arrowNavPressesEnabled
        || !Registry.Find<ITutorialTracker>().HasCompletedTutorial()
        || LeftButton.enabled == false) {
      return;
    }

    _arrowNavPressesEnabled = false;
    CancelInvoke("ReenableArrowNavPresses");
    Invoke("ReenableArrowNavPresses", DeckManager.DECK_DISABLE_RESORTING_DELAY);

    Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.BUTTONCLICK);

    _currentPageIndex--;
    UpdateAfterClick();
  }

  /// <summary>
  /// Mirrors OnClickLeft. UpdateNavButtons disables this button on the last page, so clicks cannot
  /// move past totalPages - 1.
  /// </summary>
  public void OnClickRight() {
    if (!_arrowNavPressesEnabled
        || !Registry.Find<ITutorialTracker>().HasCompletedTutorial()
        || RightButton.enabled == false) {
      return;
    }

    _arrowNavPressesEnabled = false;
    CancelInvoke("ReenableArrowNavPresses");
    Invoke("ReenableArrowNavPresses", DeckManager.DECK_DISABLE_RESORTING_DELAY);

    Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.BUTTONCLICK);

    _currentPageIndex++;
    UpdateAfterClick();
  }

  void ReenableArrowNavPresses() {
    _arrowNavPressesEnabled = true;
  }

  void UpdateAfterClick() {
    UpdateViewedPage();
    UpdateNavButtons();
  }

  /// <summary>
  /// The page count rounds up: 25 cards at 12 per page gives 3 pages. On the first of them the
  /// label reads "1 / 3", the left arrow is hidden and the right arrow is shown. An empty
  /// collection gives 0 pages, so the arrows holder is hidden.
  /// </summary>
  void UpdateNavButtons() {
    int totalPages = Mathf.CeilToInt((float)_viewableCollection.Count / CardPageMax);
    PageNumberText.text = "PAGES  <b>" + (_currentPageIndex + 1) + "</b> / " + totalPages;

    DeckManager.NavArrowsHolder.SetActive(totalPages > 0);

    LeftButton.enabled = _currentPageIndex > 0 ? true : false;
    RightButton.enabled = _currentPageIndex < totalPages - 1 ? true : false;
    LeftButton.gameObject.SetActive(_currentPageIndex > 0);
    RightButton.gameObject.SetActive(_currentPageIndex < totalPages - 1);

    // The packs store button appears only after the tutorial, in deck building, when no cards are
    // available to show.
    if (!Registry.Find<ITutorialTracker>().HasCompletedTutorial()) {
      PacksStoreButton.gameObject.SetActive(false);
    }else {
      PacksStoreButton.gameObject.SetActive(DeckManager.GetSceneState() == DeckManager.DeckSceneState.DECK_BUILDING && _viewableCollection.Count == 0);
    }
  }

  /// <summary>
  /// Slices the page at _currentPageIndex. With 25 cards, 12 per page and index 2, the slice starts
  /// at 24 and holds 1 card. An index past the end leaves cardCount at 0 or below, so the page is
  /// set to an empty list.
  /// </summary>
  void UpdateViewedPage(bool includePageTurn = true) {
    int firstCardIndex = _currentPageIndex * CardPageMax;
    int remainingCards = _viewableCollection.Count - firstCardIndex;
    int cardCount = Mathf.Min(CardPageMax, remainingCards);
    List<ICardData> pageCards = new List<ICardData>();
    if (cardCount > 0) pageCards =
      new List<ICardData>(
        _viewableCollection.GetRange(firstCardIndex, cardCount));

    _page.SetCards(pageCards);
  }

  /// <summary>
  /// An index past the last page is reduced by one, so 3 with 3 pages becomes 2, and a negative
  /// result becomes 0. The page and the nav buttons are then redrawn for that index.
  /// </summary>
  public void JumpToPageIndex(int pageIndex) {
    int totalPages = Mathf.CeilToInt((float)_viewableCollection.Count / CardPageMax);
    if (pageIndex > totalPages - 1) {
      pageIndex--;
    }
    if (pageIndex < 0) pageIndex = 0;
    _currentPageIndex = pageIndex;
    UpdateViewedPage();
    UpdateNavButtons();
  }

  /// <summary>
  /// Taps are ignored until the tutorial is completed. Otherwise it plays the click sound and opens
  /// the full-card popup for the card id and the optional instance id.
  /// </summary>
  public void OnSingleTap(string cardId, string cardInstanceId = null) {

    var tutorial = Registry.Find<ITutorialTracker>();
    if (!tutorial.HasCompletedTutorial()) {
      return;
    }
    Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.BUTTONCLICK);

    StartCoroutine(ShowFullCardView(cardId, cardInstanceId));
  }

  protected IEnumerator ShowFullCardView(string cardId, string cardInstanceId = null) {
    var input = new MarketFullCardViewInput {
      CardId = cardId,
      CardInstanceId = cardInstanceId
    };
    var viewTracker =
      PopupManager.Instance.Display<MarketFullCardViewInput, MarketFullCardView.Output>(
        PopupManagerViews.MARKET_FULL_CARD_VIEW, input);

    // The coroutine ends when the popup's dialog coroutine finishes; its output is not read here.
    yield return viewTracker.DialogCoroutine;
  }

  /// <summary>
  /// Both show helpers, like both hide helpers, differ only in name and reveal or hide every card
  /// on the given page.
  /// </summary>
  void ShowPageFromLeft(ICardPage page) {
    page.ShowAllCards();
  }

  void ShowPageFromRight(ICardPage page) {
    page.ShowAllCards();
  }

  void HidePageToLeft(ICardPage page) {
    page.HideAllCards();
  }

  void HidePageToRight(ICardPage page) {
    page.HideAllCards();
  }

  public int GetCurrentPageIndex() {
    return _currentPageIndex;
  }

  public DeckPagesConfig GetConfig() {
    return _pagesConfig;
  }

  public bool UsingWideUI() {
    return DeckManager.UsingWideUI();
  }

  /// <summary>
  /// Does nothing before the first page has been created.
  /// </summary>
  public void BlockClicks(bool value = true) {
    if (_page != null) {
      _page.BlockClicks(value);
    }
  }

  public void OnPacksStore() {
    this.StartCoroutine(OnStoreCo());
  }

  /// <summary>
  /// Waits for the store dialog to close, then refreshes so that anything bought there shows up in
  /// the pages.
  /// </summary>
  IEnumerator OnStoreCo() {
    var tracker = DialogManager.Instance.Display<StoreDialogData, bool>(DialogManagerViews.STORE_DIALOG, null);
    yield return tracker.DialogCoroutine;
    this.RefreshPages();
  }

  /// <summary>
  /// Drops the inventory subscription, as OnDisable does; removing a handler that is not subscribed
  /// has no effect.
  /// </summary>
  public void CleanUp() {
    _inventoryService.CardCollectionUpdated -= OnCardCollectionUpdated;
  }
}
