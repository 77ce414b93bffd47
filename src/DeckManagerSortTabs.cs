/*
 * Runs the row of deck manager sort tabs: which tabs are shown, which may sort, which one is
 * highlighted and drawn in front, and what a press does. It keeps the current scene state and card
 * state, because tab visibility and sorting depend on both. A pressed tab clears the search string
 * and has DeckManagerPages refresh by that tab's sort. After each accepted press, all presses are
 * locked for DeckManager.DECK_DISABLE_RESORTING_DELAY. Init must get the page manager before any
 * press is handled.
 */
using UnityEngine;
using UnityEngine.UI;
using OBDALIA.ObjectRegistry;

public class DeckManagerSortTabs : MonoBehaviour
{
	public DeckManagerSortTab[] SortTabs;
	public GameObject FirstTabGroup;
  
  private DeckManagerPages _cardPagesManager = null;
  
  private DeckManager.DeckSceneState _sceneState;
  private DeckManager.CardState _cardState;

	[ObjectRegistryDependency] protected AudioManager _audio;

  // prevents pressing again until the resorting delay has passed, since it resorts cards
  private bool _sortTabPressesEnabled = true;
  
  public void Init(DeckManagerPages cardPageManager)
  {
    _cardPagesManager = cardPageManager;
    // Every tab image starts white (1, 1, 1), and the Unhighlight call below then replaces it with
    // the tab's own UnhighightedTabColor.
    float greyColor = 1f;
    uint counter = 0;
    float modifiedGray = 0f;
    foreach (DeckManagerSortTab sortTab in SortTabs)
    {
      modifiedGray = greyColor;
      var image = sortTab.TabButtonUnhighlighted.GetComponent<Image>();
      image.color = new Color(modifiedGray, modifiedGray, modifiedGray);
      counter++;
      sortTab.Init(this, modifiedGray);
      sortTab.Unhighlight();
      // counter is 1 only for the first tab, so FirstTabGroup is moved to the end of its sibling
      // list then, and each later tab moves to the end after it. In Unity UI the last sibling
      // draws on top, so later tabs overlap earlier ones.
      if (counter < 2)
      {
        FirstTabGroup.transform.SetAsLastSibling();
      }
      else
      {
        sortTab.transform.SetAsLastSibling();
      }
    }
  }
  
  public void SetDeckType(DeckManager.CardState deckState)
  {
    _cardState = deckState;
    // Only PLAYBOOKS and TEAMS change anything; other states leave tab visibility as it was.
    switch (deckState)
    {
    case DeckManager.CardState.PLAYBOOKS:
      ShowTab(DeckManagerPages.PageSort.SALARY, false);
      ShowTab(DeckManagerPages.PageSort.ACTION_POINTS, true);
      break;
    case DeckManager.CardState.TEAMS:
      ShowTab(DeckManagerPages.PageSort.ACTION_POINTS, false);
      ShowTab(DeckManagerPages.PageSort.SALARY, true);
      break;
    }
  }
  
  public void SetSceneState(DeckManager.DeckSceneState sceneState)
  {
    _sceneState = sceneState;
    RefreshPerSceneState();
  }
  
  public void SetCardState(DeckManager.CardState cardState)
  {
    _cardState = cardState;
    RefreshPerCardState();
  }
  
  public void RefreshPerSceneState()
  {
    // TEAMS tab visibility in MY_CARDS reads _cardState, so the card state should be set before
    // this runs; SetCardState does not call it again.
    switch (_sceneState)
    {
    case DeckManager.DeckSceneState.DECK_BUILDING:
      ShowTab(DeckManagerPages.PageSort.LISTINGS, false);
      ShowTab(DeckManagerPages.PageSort.TEAMS, false);
      break;
    case DeckManager.DeckSceneState.MY_CARDS:
      ShowTab(DeckManagerPages.PageSort.LISTINGS, true);
      ShowTab(DeckManagerPages.PageSort.TEAMS, _cardState == DeckManager.CardState.TEAMS);
      break;
    }
  }
  
  public void RefreshPerCardState()
  {
    // Other card states leave OFFENSE and DEFENSE sorting untouched.
    switch (_cardState)
    {
    case DeckManager.CardState.TEAMS:
      EnableSortingForTab(DeckManagerPages.PageSort.OFFENSE, true);
      EnableSortingForTab(DeckManagerPages.PageSort.DEFENSE, true);
      break;
    case DeckManager.CardState.PLAYBOOKS:
      EnableSortingForTab(DeckManagerPages.PageSort.OFFENSE, false);
      EnableSortingForTab(DeckManagerPages.PageSort.DEFENSE, false);
      break;
    }
  }

	// called by DeckManagerSortTab.HandleTabPress
	public void HandleTabPress(DeckManagerSortTab pressedTab)
	{

    if (!OBDALIA.ObjectRegistry.Registry.Find<ITutorialTracker>().HasCompletedTutorial())
    {
      return;
    }

		if (!_sortTabPressesEnabled)
		{
			return;
		}
		// Locks presses on every tab until ReenableTabPresses runs through Invoke after the delay.
		// CancelInvoke drops any pending earlier call, so only one re-enable is queued.
		_sortTabPressesEnabled = false;
		//this ensures a delay in pressing our sort tabs, otherwise users will spam sorts
		CancelInvoke("ReenableTabPresses");
    
    Invoke("ReenableTabPresses", DeckManager.DECK_DISABLE_RESORTING_DELAY);

    _cardPagesManager.DeckManager.SetSearchString(string.Empty);

    // sort descending unless the tab is clicked a second time
    if (!pressedTab.IsHighlighted())
    {
      _cardPagesManager.RefreshPages(pressedTab.DeckSort, DeckManagerPages.SortOrder.DESCENDING);
    }
    else
    {
      // On a repeat press RefreshPages gets true instead of an order; the tab itself has already
      // flipped its arrow in DeckManagerSortTab.HandleTabPress.
      _cardPagesManager.RefreshPages(pressedTab.DeckSort, true);
    }

		// Must come after the IsHighlighted check above, since highlighting first would make every
		// press look like a repeat.
		HighlightByPageSort(pressedTab.DeckSort);
	}

	public void HandleTabPress(DeckManagerPages.PageSort pageSort)
	{
		// Handles only the first tab with that sort, and does nothing if none matches.
		for (var i = 0; i < SortTabs.Length; ++i)
		{
			if (SortTabs[i].DeckSort == pageSort)
			{
				HandleTabPress(SortTabs[i]);
				break;
			}
		}
	}

	/// <summary>
	/// Highlights the tab matching pageSort and unhighlights the others, moving each in turn to the
	/// end of the sibling list. It then brings the matched tab to the front, or FirstTabGroup when
	/// the match is one of the first two. With ignoreCurrentHighlight false and the matched tab
	/// already highlighted, the loop stops there, so later tabs are neither unhighlighted nor
	/// reordered.
	/// </summary>
	public void HighlightByPageSort(DeckManagerPages.PageSort pageSort, bool ignoreCurrentHighlight = true)
	{
		DeckManagerSortTab currentTab = null;
		uint _tabCount = 0;
		uint count = 0;
		foreach (DeckManagerSortTab sortTab in SortTabs)
		{
			if (sortTab.DeckSort == pageSort)
			{
				currentTab = sortTab;
				// Writes the result back into the tab, so OFFENSE and DEFENSE stay without sorting
				// until EnableSorting is called for them again.
				currentTab.HasSorting = HasSorting(currentTab);
				_tabCount = count;
				if (sortTab.IsHighlighted() && ignoreCurrentHighlight == false)
				{
					break;
				}
				sortTab.Highlight();
			}
			else
			{
				sortTab.Unhighlight();
			}
			sortTab.transform.SetAsLastSibling();
			count++;
		}
		if (currentTab != null)
		{
			// A match at index 0 or 1 brings FirstTabGroup forward; a match at index 2 brings that
			// tab itself forward.
			if (_tabCount < 2)
			{
				FirstTabGroup.transform.SetAsLastSibling();
			}
			else
			{
				currentTab.transform.SetAsLastSibling();
			}
		}
	}

	private bool HasSorting(DeckManagerSortTab tab)
	{
		// In MY_CARDS with PLAYBOOKS, OFFENSE and DEFENSE never sort; otherwise the tab's own flag
		// decides.
		if ((_sceneState == DeckManager.DeckSceneState.MY_CARDS) && (_cardState == DeckManager.CardState.PLAYBOOKS))
		{
			if (tab.DeckSort == DeckManagerPages.PageSort.OFFENSE || tab.DeckSort == DeckManagerPages.PageSort.DEFENSE)
			{
				return false;
			}
		}
		return tab.HasSorting;
	}

  private void ShowTab(DeckManagerPages.PageSort deckSort, bool showValue)
  {
    foreach (DeckManagerSortTab sortTab in SortTabs)
    {
      if (sortTab.DeckSort == deckSort)
      {
        sortTab.Show(showValue);
        // Buttons are enabled even when the tab is being hidden.
        sortTab.EnableButtons(true);        
        break;
      }
    }
  }

  private void EnableSortingForTab(DeckManagerPages.PageSort deckSort, bool enableValue = true)
  {
    foreach (DeckManagerSortTab sortTab in SortTabs)
    {
      if (sortTab.DeckSort == deckSort)
      {
        sortTab.EnableSorting(enableValue);
        break;
      }
    }
  }

	private void ReenableTabPresses()
	{
		_sortTabPressesEnabled = true;
  }
  
  public bool ArePressesEnabled()
  {
    return _sortTabPressesEnabled;
  }
}
