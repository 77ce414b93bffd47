/*
 * A grid slot that shows one stack of a card: a card controller under CardHolder, count and cost
 * labels, and blank, dimming and team-logo states. Init rebuilds the visuals from a
 * DeckPageSlotConfig, and AddController attaches the current controller and wires its tap and drag
 * events. A drag start takes one off the count and can add a clone through AddClonedCard. A drag
 * stop recounts through UpdateCardCount and trims the controller list. Counting, cloning and the
 * new-card badge are virtual hooks that subclasses fill.
 */
using OBDALIA.NBAEngine.Models;
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using UnityEngine.UI;

public abstract class DeckManagerPageSlot<TCardController, TCardData, TCardView, TViewData> : MonoBehaviour, ICardPageSlot
        where TCardController : CardUIController<TCardData, TCardView, TViewData>
        where TCardData : TViewData
        where TCardView : CardView<TViewData>
        where TViewData : OBDALIA.NBAEngine.Models.ICardData
{
    public TextMeshProUGUI CardCountValue;
    public TextMeshProUGUI CostValue;
    public GameObject CardHolder;
    public Canvas SlotCanvas;
    public GameObject DimmingOverlay;

    public GameObject CountBg;
    public GameObject SalaryBase;
    public GameObject BlankSlotBg;

    public UnityEngine.UI.Image TeamLogo;

    /// <summary>
    /// Init must find this already set, presumably by a subclass before it calls the base Init;
    /// otherwise the slot shows as blank.
    /// </summary>
    protected TCardController _cardController;
    protected DeckManagerPages _deckPages;

    /// <summary>
    /// Decremented here on drag start; HasCard and the page's badge pass read it.
    /// </summary>
    protected int _cardCount;

    /// <summary>
    /// Newest controller first, since AddController inserts at index 0.
    /// </summary>
    protected List<TCardController> _controllers;

    private Vector3 _cardScale;

    protected DeckPageSlotConfig _config;

    public Transform ViewTransform()
    {
        return this.gameObject.transform;
    }

	public virtual void Init(DeckPageSlotConfig config)
	{
		this._config = config;

		this.SlotCanvas.worldCamera = Camera.main;
		this.CardHolder.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));

        // A logo card only shows a team logo. Its CardData is then cleared so the slot takes the
        // blank path, and the page's badge pass also skips it.
        var logoCard = this._config.CardData as PlayerLogoCard;
        if (logoCard != null)
        {
            if  (TeamLogo != null)
            {
                TeamLogo.gameObject.SetActive(true);

                TeamImage.AssignTeamLogoToImage(
                    TeamLogo,
                    logoCard.TeamId);
            }

            this._config.CardData = null;
		} 
		else if(TeamLogo != null)
		{
			TeamLogo.gameObject.SetActive(false);
		}

		// The blank path returns before _deckPages and _cardScale are set.
		if (_config.CardData == null || _cardController == null)
		{
			this.ShowDimmingOverlay(false);

			this.CountBg.SetActive(false);
			this.SalaryBase.SetActive(false);

			this.CardHolder.SetActive(false);
			this.BlankSlotBg.SetActive(true);
			return;
		}

		this.BlankSlotBg.SetActive(false);
		this.CardHolder.SetActive(true);

		this.SalaryBase.SetActive(true);
		this.CountBg.SetActive(this._config.ShowCountTabs);

		this._deckPages = this._config.DeckPages;
		this._cardScale = this._config.CardScale;

		// Old controllers are destroyed, except the current one, which is kept and attached again
		// below.
		if (_controllers != null)
		{
			foreach (var controller in _controllers)
			{
				if (controller != null && controller != _cardController)
				{
					controller.Destroy();
				}
			}
		}

		_controllers = new List<TCardController>();

		this.ShowDimmingOverlay(false);

		// For example, a cost of 12 shows "$12m" for a player card and "<b>12</b> AP" for an
		// action card. Other data types leave the text as it was.
		if (_cardController.CardData is IPlayerCardData)
		{
			this.CostValue.text = "$" + _cardController.CardData.Cost + "m";
		}
		else if (_cardController.CardData is IActionCardData)
		{
			this.CostValue.text = "<b>" + _cardController.CardData.Cost + "</b>" + " AP";
		}

		AddController(_cardController, this._cardScale);
	}

	/// <summary>
	/// Duration 0 makes the move and the scale happen at once: the card sits at local z -2 as the
	/// first child of CardHolder, with its contents turned -90 degrees about x.
	/// </summary>
	public void AddController(TCardController cardController, Vector3 cardScale)
	{
        Dragger.Instance.Register(cardController);

		cardController.SetParent(this.CardHolder.transform);
		cardController.MoveTo(new Vector3(0, 0, -2.0f), 0, iTween.EaseType.linear, true);
		cardController.ViewTransform.SetAsFirstSibling();
        cardController.ScaleTo(cardScale, 0, iTween.EaseType.linear, true);

		if (this._cardController is PlayerCardInstanceUIController)
		{
			(cardController as PlayerCardInstanceUIController).SetDestroyOnRedock();
		}
		else if (this._cardController is ActionCardInstanceUIController)
		{
			(cardController as ActionCardInstanceUIController).SetDestroyOnRedock();
		}

		cardController.ViewContents.transform.localRotation = Quaternion.Euler(new Vector3(-90.0f, 0, 0));

		if (this._config.IsDraggingEnabled)
		{
			cardController.Events.DragEnabled = true;
			// Removing before adding keeps a controller from getting the handlers twice when it is
			// attached again.
			cardController.Events.DraggingStarts -= OnDraggingStarts;
			cardController.Events.DraggingStarts += OnDraggingStarts;
			cardController.Events.DraggingStops -= OnDraggingStops;
			cardController.Events.DraggingStops += OnDraggingStops;
		}
		else
		{
			cardController.Events.DragEnabled = false;
        }

		cardController.Events.SingleTap -= OnSingleTap;
		cardController.Events.SingleTap += OnSingleTap;

		// The attached controller becomes the current one and heads the list.
		_controllers.Insert(0, cardController);
		_cardController = cardController;

		UpdateCardCount();
	}

	/// <summary>
	/// Empty hook; subclasses set _cardCount and the label here.
	/// </summary>
	public virtual void UpdateCardCount()
	{
    }

	public void SetCardCount(int cardCount)
	{
		// For example, 3 is shown as "3x ".
		this.CardCountValue.text = cardCount.ToString() + "x ";
	}

	public int GetCardCount()
	{
		return this._cardCount;
	}

	public virtual void OnSingleTap(EventHandler handler, UnityEngine.EventSystems.PointerEventData data)
	{
        this.ShowNewUI(false);
    }

    /// <summary>
    /// With fewer than two children in the holder, a clone is added so a card stays in the slot
    /// under the dragged one. The count drops before the drop result is known.
    /// </summary>
    public virtual void OnDraggingStarts(EventHandler handler, UnityEngine.EventSystems.PointerEventData data)
	{
        this.ShowNewUI(false);

		if (this.CardHolder.transform.childCount < 2)
		{
			this.AddClonedCard();
		}

		_cardCount = _cardCount - 1;

		SetCardCount(_cardCount);

		// Trigger dragging event to refresh templayer deck hint.
		TC.Messenger.Broadcast("OnDeckManagerCardDrag");
	}

	/// <summary>
	/// Recounts through the hook, then drops the oldest controller (the last in the list) if there
	/// is more than one. Dragging is turned off once the count reaches 0.
	/// </summary>
	private void OnDraggingStops(EventHandler handler, UnityEngine.EventSystems.PointerEventData data)
	{
        UpdateCardCount();

		if (_controllers.Count > 1)
		{
			_controllers.RemoveAt(_controllers.Count - 1);
		}

		EnableDragForControllers(_cardCount > 0);

		// Trigger drop event to refresh templayer deck hint.
		TC.Messenger.Broadcast("OnDeckManagerCardDrop");
	}
			
	/// <summary>
	/// Does nothing when the slot config disables dragging, so a drag-disabled slot never turns it
	/// back on.
	/// </summary>
	protected void EnableDragForControllers(bool value)
	{
		if (!_config.IsDraggingEnabled)
		{
			return;
		}

		for (int i = 0; i < this.CardHolder.transform.childCount; i++)
		{
			var controllerGO = this.CardHolder.transform.GetChild(i);
			var eventHandler = controllerGO.GetComponent<EventHandler>();
			if (eventHandler != null)
			{
				eventHandler.DragEnabled = value;
			}
		}
	}

	public void ShowDimmingOverlay(bool value)
	{
        this.DimmingOverlay.SetActive(value);
	}

	public List<TCardController> GetControllers()
	{
		return this._controllers;
	}

	/// <summary>
	/// Disables the whole EventHandler component, so taps are blocked as well as drags.
	/// </summary>
	public void BlockClicks(bool value)
	{
		for (int i = 0; i < this.CardHolder.transform.childCount; i++)
		{
			var controllerGO = this.CardHolder.transform.GetChild(i);
			var eventHandler = controllerGO.GetComponent<EventHandler>();
			if (eventHandler != null)
			{
				eventHandler.enabled = !value;
			}
		}
	}

	public bool HasCard()
	{
		return this._cardCount > 0;
	}

	protected virtual void AddClonedCard()
	{
	}

	public DeckPageSlotConfig GetConfig()
	{
		return this._config;
	}

	public virtual void ShowNewUI(bool value)
	{
	}
}
