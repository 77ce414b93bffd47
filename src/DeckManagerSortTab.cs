/*
 * One deck manager sort tab that swaps between a highlighted and an unhighlighted button and
 * recolours its text and tab. When HasSorting is set, it shows an arrow for its own ascending or
 * descending order. Presses are gated by the tutorial tracker and by the owning
 * DeckManagerSortTabs, which decides the highlight and refreshes the pages. Init must run first so
 * the tab knows its owner. The tab's sort order is kept only in this component.
 */
using UnityEngine;
using UnityEngine.UI;
using OBDALIA.ObjectRegistry;
using TMPro;

public class DeckManagerSortTab : MonoBehaviour
{
  /// <summary>
  /// Divisor that turns the 0–255 gray values passed to SetTabColorToValue and SetFontColorValue
  /// into 0–1 colour channels.
  /// </summary>
  public const float HIGHLIGHTED_GRAY_PERCENTAGE = 255f;
  public const float HIGHLIGHTED_FONT_VALUE = 0;
  public const float UNHIGHLIGHTED_FONT_VALUE = 0;
  public DeckManagerPages.PageSort DeckSort;
  public Button TabButtonUnhighlighted;
  public Button TabButtonHighlighted;
  public TextMeshProUGUI ButtonName;
  public GameObject SortArrow;
  public bool HasSorting = false;
  public float UnhighlightedFontColor = UNHIGHLIGHTED_FONT_VALUE;
  /// <summary>
  /// Gray on the 0–255 scale for the unhighlighted tab image; unless it is set in the inspector it
  /// stays 0, which is black.
  /// </summary>
  public float UnhighightedTabColor;
  
  private DeckManagerSortTabs _deckManagerSortTabs;
  
	private bool _isHighlighted = false;
	private DeckManagerPages.SortOrder _currentSortOrder;
  
  public void Init(DeckManagerSortTabs deckTabManager, float grayValue)
  {
    _deckManagerSortTabs = deckTabManager;
    // A sorting tab starts DESCENDING with its arrow drawn for that order. SetArrowSortFor also
    // shows the arrow, and the Unhighlight call in DeckManagerSortTabs.Init hides it again.
    if (HasSorting)
    {
      _currentSortOrder = DeckManagerPages.SortOrder.DESCENDING;
      SetArrowSortFor(_currentSortOrder);
      SortArrow.SetActive(true);
    }
    else
    {
      SortArrow.SetActive(false);
    }
  }
  
  public void HandleTabPress()
  {

    //not enabled if tutorial is active
    if (!OBDALIA.ObjectRegistry.Registry.Find<ITutorialTracker>().HasCompletedTutorial())
    {
      return;
    }

    //not enabled for a little while after a resort to prevent spamming
    if (!_deckManagerSortTabs.ArePressesEnabled())
    {
      return;
    }

		var audioManager = OBDALIA.ObjectRegistry.Registry.Find<AudioManager> ();
		audioManager.PlaySound (AudioSourceEnum.BUTTONCLICK);		

		// The first press on an unhighlighted tab always selects DESCENDING. Each further press on
		// the highlighted tab flips the order: DESCENDING, then ASCENDING, then DESCENDING.
		if (HasSorting)
		{
			if (_isHighlighted)
			{
				if (_currentSortOrder == DeckManagerPages.SortOrder.DESCENDING)
				{
					_currentSortOrder = DeckManagerPages.SortOrder.ASCENDING;
				}
				else
				{
					_currentSortOrder = DeckManagerPages.SortOrder.DESCENDING;
				}
        SetArrowSortFor(_currentSortOrder);
			}
      else
      {
        _currentSortOrder = DeckManagerPages.SortOrder.DESCENDING;
        SetArrowSortFor(_currentSortOrder);
      }
		}
    
		// Comes after the order change, and the owner checks IsHighlighted before it
		// re-highlights, so a second press counts as a repeat.
		_deckManagerSortTabs.HandleTabPress(this);
		
  }
  
  public void Show(bool value)
  {
    // `this != null` uses Unity's overloaded equality, which is false once the component is
    // destroyed, so a stale reference is skipped instead of touching gameObject.
    if (this != null && gameObject != null)
    {
      gameObject.SetActive(value);
    }
  }
  
  public void EnableSorting(bool value)
  {
    HasSorting = value;
    // An unhighlighted tab keeps its arrow hidden, and the new setting only shows once Highlight
    // runs.
    if (_isHighlighted)
      SortArrow.SetActive(HasSorting);
  }
  
  public void Highlight()
  {
    _isHighlighted = true;

    // A value of 1 on the 0–255 scale gives about 0.004 per channel, so the unhighlighted button's
    // image goes nearly black while the highlighted button is the one shown.
    SetTabColorToValue(1f);
    SetFontColorValue(HIGHLIGHTED_FONT_VALUE); 
    
    TabButtonUnhighlighted.gameObject.SetActive(false);
    TabButtonHighlighted.gameObject.SetActive(true);
    
		//move the button text for the highlighted sorts
		RectTransform textRect = ButtonName.gameObject.GetComponent<RectTransform>();
		textRect.anchoredPosition = new Vector2(3f, 0f);

		SortArrow.SetActive(HasSorting);
  }
  
  public void Unhighlight()
  {
    _isHighlighted = false;
    
    SetTabColorToValue(UnhighightedTabColor);
    SetFontColorValue(UnhighlightedFontColor);
    
    TabButtonUnhighlighted.gameObject.SetActive(true);
    TabButtonHighlighted.gameObject.SetActive(false);
  
		RectTransform textRect = ButtonName.gameObject.GetComponent<RectTransform>();
		// Puts the text back at (11, -6) for the unhighlighted button.
		textRect.anchoredPosition = new Vector2(11f, -6f);
    
    SortArrow.SetActive(false);
  }

	/// <summary>
	/// Does nothing when HasSorting is false and leaves the arrow as it was. Otherwise it rotates
	/// and places the arrow for the order and makes it visible, even on an unhighlighted tab.
	/// </summary>
	public void SetArrowSortFor(DeckManagerPages.SortOrder sortOrder)
	{
		if (!HasSorting)
		{
			return;
		}

		RectTransform rect = SortArrow.gameObject.GetComponent<RectTransform>();

		switch (sortOrder)
		{
		case DeckManagerPages.SortOrder.ASCENDING:
			SortArrow.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -90f));
			rect.anchoredPosition = new Vector2(107f, 41f);
			break;
		case DeckManagerPages.SortOrder.DESCENDING:
			SortArrow.transform.localRotation = Quaternion.Euler(new Vector3(0, 0f, 90f));
			rect.anchoredPosition = new Vector2(110, 27f);
			break;
		}

    SortArrow.SetActive(true);
	}
  
  public bool IsHighlighted()
  {
    return _isHighlighted;
  }
  
  public void EnableButtons(bool value)
  {
    this.TabButtonUnhighlighted.enabled = value;
    this.TabButtonHighlighted.enabled = value;
  }
  
  private void SetTabColorToValue(float value)
  {
    value = value / HIGHLIGHTED_GRAY_PERCENTAGE;
    var image = TabButtonUnhighlighted.GetComponent<Image>();
    image.color = new Color(value, value, value);
  }
  
  private void SetFontColorValue(float value)
  {
    // For example, 0 gives black text and 255 gives white.
    value = value / HIGHLIGHTED_GRAY_PERCENTAGE;
    ButtonName.color = new Color(value, value, value);
  }
  
}
