/*
 * Full-card view that shows a card's market state and lets the player buy or sell at the best
 * listed price, or enter an offer of their own. Each display loads active offers, the card's asks
 * and, when a card instance id is given, its bids, then picks a view state. Every submission goes
 * through MarketSubmissionHandler, which reports the outcome in a popup whose accept and cancel
 * actions OnReturn later runs. Output.ChangeOccured tells the caller whether the market changed.
 * With HideMarketControls set, only the card is shown and no market data loads.
 */
using System.Collections;
using System.Collections.Generic;
using CoreExtensions;
using OBDALIA.ObjectRegistry;
using OBDALIA.Renrevel.Market;
using OBDALIA.Utils;
using TMPro;
using UnityEngine;
using Color = UnityEngine.Color;
using UnityEngine.Events;
using UnityEngine.UI;

public class MarketFullCardView : BaseFullCardView<MarketFullCardViewInput, MarketFullCardView.Output>
{
	[ObjectRegistryDependency]
	protected IMarketService _marketService;
	[ObjectRegistryDependency]
	protected IInventoryService _inventoryService;
	[ObjectRegistryDependency]
	protected IServerMessageInbox _serverMessageInbox;


	public Button CloseButton;
	public Button CancelOfferButton;
	public Button InfoButton;
	public LoadingBar LoadingBar;

	public ControlSet BuyControls;
	public ControlSet SellControls;
	public CanvasGroupControl ControlsCanvasGroup;
	public OfferView OfferViewer;
	public InputField OfferInputField;

	public Text PlaceholderSearchText;
	public Text SearchTextField;

	public GameObject RarityGlowUI;

	/// <summary>
	/// _offeredValue and _offeredType hold the amount and side typed into the offer prompt until
	/// OnOfferAccept sends them; _instaBuy marks a buy-now submission, so a failure can be checked
	/// against the buy price.
	/// </summary>
	protected int _offeredValue;
	protected MarketOffer _currentOffer;
	protected MarketOfferType _offeredType;
	protected bool _instaBuy;

	protected enum ViewState { NORMAL, EXISTINGOFFER, BLANK, LOADING, GETTINGOFFER, CARD_ONLY }
	protected bool _doneEditing;

	/// <summary>
	/// The prices are stored only in their labels: the setter adds a sign and the getter drops the
	/// first character before parsing, so 250 is written as "-250" and read back as 250.
	/// </summary>
	protected int _marketBuyPrice
	{
		get { return int.Parse(BuyControls.ValueText.text.Substring(1)); }
		set { BuyControls.ValueText.text = "-" + value.ToString(); }
	}
	protected int _marketSellPrice
	{
		get { return int.Parse(SellControls.ValueText.text.Substring(1)); }
		set { SellControls.ValueText.text = "+" + value.ToString(); }
	}

	[System.Serializable]
	public class ControlSet
	{
		public GameObject Container;
		public GameObject ValueContainer;
		public TextMeshProUGUI ValueText;
		public Button SubmitButton;
		public GameObject SubmitTint;
		public Button OfferButton;
		public GameObject OfferTint;

		/// <summary>
		/// CanSubmit decides whether an offer prompt starts filled in with the market price.
		/// </summary>
		public bool CanSubmit { get; protected set; }
		public bool CanOffer { get; protected set; }

		public void RemoveAllListeners()
		{
			SubmitButton.onClick.RemoveAllListeners();
			OfferButton.onClick.RemoveAllListeners();
		}

		public void Enabled(bool active)
		{
			Container.SetActive(active);
		}

		public void SubmitActive(bool active)
		{
			CanSubmit = active;
			ValueContainer.SetActive(active);
			SubmitButton.interactable = active;
			SubmitTint.SetActive(!active);
		}

		public void OfferActive(bool active)
		{
			CanOffer = active;
			OfferButton.interactable = active;
			OfferTint.SetActive(!active);
		}
	}

	[System.Serializable]
	public class OfferView
	{
		public TextMeshProUGUI AmountText;
		public TextMeshProUGUI DateText;
		public TextMeshProUGUI TypeText;
		public Color GreenColour;
		public Color RedColour;

		public void Bind(MarketOffer offer)
		{
			string signText;
			Color textColour;

			switch (offer.OfferType)
			{
				// Bids use the buy label's minus sign and show in red; asks use the sell label's
				// plus sign and show in green. A 300 bid reads "-300", and any other type shows
				// the bare amount in black.
				case MarketOfferType.BID:
					signText = "-";
					textColour = RedColour;
					break;
				case MarketOfferType.ASK:
					signText = "+";
					textColour = GreenColour;
					break;
				default:
					signText = string.Empty;
					textColour = Color.black;
					break;
			}

			AmountText.text = signText + offer.Amount;
			AmountText.color = textColour;
			TypeText.text = offer.OfferType.ToString();

			string dateText = offer.CreatedAt.ToShortDateString();
			// Removes the four-digit year's two leading digits, wherever the culture puts the year.
			int yearIndex = dateText.IndexOf(offer.CreatedAt.Year.ToString("D4"));
			if (yearIndex >= 0) dateText = dateText.Remove(yearIndex, 2);
			DateText.text = dateText;
		}
	}

	public class Output
	{
		/// <summary>
		/// Set to true once a submission returns a valid offer; set back to false on failure, or
		/// when the server message for a closed offer is found and accepted.
		/// </summary>
		public bool ChangeOccured;
	}

	public override void Configure(MarketFullCardViewInput data)
	{
		base.Configure(data);

		_result = new Output();
		Registry.InjectDependencies(this);

		InfoButton.onClick.AddListener(OnShowInfo);

		// Card-only mode hides every market control and leaves the trade buttons unwired, so only
		// close and info respond.
		if (data.HideMarketControls)
		{
			SetViewState(ViewState.CARD_ONLY);
			BuyControls.Container.SetActive(false);
			BuyControls.SubmitButton.gameObject.SetActive(false);
			BuyControls.SubmitTint.SetActive(false);
			BuyControls.OfferButton.gameObject.SetActive(false);
			BuyControls.OfferTint.SetActive(false);
			SellControls.Container.SetActive(false);
			SellControls.SubmitButton.gameObject.SetActive(false);
			SellControls.SubmitTint.SetActive(false);
			SellControls.OfferButton.gameObject.SetActive(false);
			SellControls.OfferTint.SetActive(false);
			CancelOfferButton.gameObject.SetActive(false);
			LoadingBar.gameObject.SetActive(false);

			// With the controls gone, the card container and the rarity glow move to fixed heights
			// of -480 and 95.
			RectTransform transform = CardContainer.GetComponent<RectTransform>();
			float yOffset = -480;
			transform.anchoredPosition = new Vector2(transform.anchoredPosition.x, yOffset);
			RarityGlowUI.transform.localPosition = new Vector3(RarityGlowUI.transform.localPosition.x, 95, RarityGlowUI.transform.localPosition.z);
		}
		else
		{
			// The card stays hidden until OnDisplay loads market data and picks the real state.
			SetViewState(ViewState.BLANK);
			BuyControls.SubmitButton.onClick.AddListener(OnBuyNow);
			BuyControls.OfferButton.onClick.AddListener(OnBuyOffer);
			SellControls.SubmitButton.onClick.AddListener(OnSellNow);
			SellControls.OfferButton.onClick.AddListener(OnSellOffer);
			CancelOfferButton.onClick.AddListener(OnCancelOffer);
		}

		CloseButton.onClick.AddListener(OnClose);

		_clickBlockerAlphaOverride = _data.AlphaOvveride;
	}

	protected override bool DoesAndroidBackButtonForceClose()
	{
		return true;
	}

	/// <summary>
	/// Each state turns on only its own controls. The card stays visible except in the blank state
	/// and while an offer is being entered.
	/// </summary>
	protected void SetViewState(ViewState state)
	{
		bool buyControlsEnabled = false;
		bool sellControlsEnabled = false;
		bool cancelButtonEnabled = false;
		bool loadingEnabled = false;
		bool offerInputEnabled = false;
		bool isCardActive = true;

		switch (state)
		{
			case ViewState.NORMAL:
				buyControlsEnabled = true;
				sellControlsEnabled = true;
				break;
			case ViewState.EXISTINGOFFER:
				cancelButtonEnabled = true;
				break;
			case ViewState.LOADING:
				loadingEnabled = true;
				break;
			case ViewState.GETTINGOFFER:
				offerInputEnabled = true;
				isCardActive = false;
				break;
			case ViewState.BLANK:
				isCardActive = false;
				break;
			case ViewState.CARD_ONLY:
				buyControlsEnabled = false;
				sellControlsEnabled = false;
				offerInputEnabled = false;
				cancelButtonEnabled = false;
				break;
		}

		BuyControls.Enabled(buyControlsEnabled);
		SellControls.Enabled(sellControlsEnabled);
		CancelOfferButton.gameObject.SetActive(cancelButtonEnabled);
		// The loading bar is also kept hidden in card-only mode, whatever the state.
		LoadingBar.gameObject.SetActive(loadingEnabled && !Data.HideMarketControls);
		OfferInputField.gameObject.SetActive(offerInputEnabled);
		CardContainer.gameObject.SetActive(isCardActive);
	}

	public override void OnDisplay(bool firstAppearance)
	{
		base.OnDisplay(firstAppearance);

		// This runs again each time a message popup returns through OnBackToView, so market data
		// reloads after every submission.
		if (!_data.HideMarketControls)
		{
			StartCoroutine(LoadMarketData());
		}

		if (_playerCardController != null)
		{
			InfoButton.gameObject.SetActive(true);

			// Only rarities above 3 get a glow. The glow is switched off before its tint is set
			// and back on afterwards, so it comes back with the new colour.
			if (_playerCardController.CardData.Rarity > 3)
			{
				RarityGlowUI.SetActive(false);
				Color rarityGlowColor = NBAUtil.GetRarityGlowColor(_playerCardController.CardData.Rarity);
				var cardTinter = RarityGlowUI.GetComponent<ParticleTinter>();
				cardTinter.TintColor = rarityGlowColor;
				RarityGlowUI.SetActive(true);
			}
			else
			{
				RarityGlowUI.SetActive(false);
			}
		}
		else
		{
			InfoButton.gameObject.SetActive(false);
			RarityGlowUI.SetActive(false);
		}
	}

	protected void OnClose()
	{
		// While the info overlay is open, the first press of close dismisses the overlay and
		// restores the controls; a second press closes the view.
		if (_playerCardController != null && _playerCardController.View.OverlayActive)
		{
			_playerCardController.View.ShowHideInfoOverlay(false);
			InfoButton.gameObject.SetActive(true);
			ControlsCanvasGroup.Show(true);
		}
		else
		{
			Close();
		}
	}

	protected IEnumerator LoadMarketData()
	{
		SetViewState(ViewState.LOADING);

		// Active offers and asks are requested before any wait, so they run alongside the bid
		// request. Bids are fetched only when a card instance id exists, which is the id OnSellNow
		// needs in order to sell.
		IAsyncOp<MarketOffer[]> listingsRequest = _marketService.GetActiveOffers();
		IAsyncOp<MarketOffer[]> asksRequest = _marketService.GetCardAsks(_data.CardId);

		MarketOffer bestAsk = null;
		MarketOffer bestBid = null;

		if (_data.CardInstanceId != null)
		{
			IAsyncOp<MarketOffer[]> bidsRequest = _marketService.GetCardBids(_data.CardId);

			yield return this.WaitFor(bidsRequest);

			// The first bid returned, and likewise the first ask, is taken as the best price.
			if (bidsRequest.Value != null && bidsRequest.Value.Length > 0)
				bestBid = bidsRequest.Value[0];
		}

		yield return this.WaitFor(asksRequest);
		if (asksRequest.Value != null && asksRequest.Value.Length > 0)
		{
			bestAsk = asksRequest.Value[0];
		}

		yield return this.WaitFor(listingsRequest);

		// The first active offer with the same card id is shown in the offer viewer and switches
		// the view to the cancel-offer state.
		if (listingsRequest.Value != null)
		{
			_currentOffer = null;
			foreach (MarketOffer offer in listingsRequest.Value)
			{
				bool isSameCard = offer.CardId == _data.CardId;

				if (isSameCard)
				{
					_currentOffer = offer;
					OfferViewer.Bind(_currentOffer);
					break;
				}
			}
		}

		ViewState viewState;
		if (_currentOffer != null)
		{
			viewState = ViewState.EXISTINGOFFER;
		}
		else
		{
			viewState = ViewState.NORMAL;
			// In this state both offer buttons are enabled. Buy now needs an ask to exist, and
			// sell now needs a bid to exist.
			BuyControls.OfferActive(true);
			BuyControls.SubmitActive(bestAsk != null);
			SellControls.OfferActive(true);
			SellControls.SubmitActive(bestBid != null);

			if (bestBid != null)
			{
				_marketSellPrice = bestBid.Amount;
			}
			if (bestAsk != null)
			{
				_marketBuyPrice = bestAsk.Amount;
			}
		}

		SetViewState(viewState);
	}

	protected void OnShowInfo()
	{
		if (_playerCardController == null)
		{
			return;

		}
		_playerCardController.View.ShowHideInfoOverlay(true);
		ControlsCanvasGroup.Hide(true);
	}

	protected void OnBuyNow()
	{
		_instaBuy = true;
		var request = _marketService.CreateCardBid(_data.CardId, MarketOrderType.LIMIT, _marketBuyPrice);
		StartCoroutine(MarketSubmissionHandler(request));
	}

	protected void OnBuyOffer()
	{
		// A default of -1 leaves the offer field empty when there is no market price to start
		// from.
		StartCoroutine(GetOfferAmmount(MarketOfferType.BID, BuyControls.CanSubmit ? _marketBuyPrice : -1));
	}

	protected void OnSellNow()
	{
		var request = _marketService.CreateCardAsk(_data.CardInstanceId, MarketOrderType.LIMIT, _marketSellPrice);
		StartCoroutine(MarketSubmissionHandler(request));
	}

	protected void OnSellOffer()
	{
		StartCoroutine(GetOfferAmmount(MarketOfferType.ASK, SellControls.CanSubmit ? _marketSellPrice : -1));
	}

	protected void OnCancelOffer()
	{
		if (_currentOffer != null)
		{
			var request = _marketService.CancelOffer(_currentOffer.Id);
			StartCoroutine(MarketSubmissionHandler(request));
		}
		else
		{
			Debug.LogError("Trying to cancel offer that doesn't exists. Card Id [" + _data.CardId + "]");
		}
	}

	protected void OnEnterAmountDone(string value)
	{
		_doneEditing = true;
	}

	/// <summary>
	/// Shows the number field, filled in when defaultPrice is positive, and waits until onEndEdit
	/// sets _doneEditing. Listeners are cleared first, so repeated prompts don't stack handlers.
	/// </summary>
	protected IEnumerator GetOfferAmmount(MarketOfferType offerType, int defaultPrice)
	{
		_doneEditing = false;
		OfferInputField.text = string.Empty;

		OfferInputField.onEndEdit.RemoveAllListeners();
		OfferInputField.onEndEdit.AddListener(OnEnterAmountDone);
		SetViewState(ViewState.GETTINGOFFER);
		if (defaultPrice > 0)
		{
			OfferInputField.text = defaultPrice.ToString();
		}
		OfferInputField.ActivateInputField();
		yield return this.WaitUntil(() => _doneEditing);

		OfferInputField.DeactivateInputField();
		SetViewState(ViewState.BLANK);

		// An entered amount is confirmed through a yes/no popup; an empty or cancelled entry goes
		// back to the normal state.
		if (OfferInputField.text != string.Empty && !OfferInputField.wasCanceled)
		{
			_offeredType = offerType;
			_offeredValue = int.Parse(OfferInputField.text);
			string amountText = OfferInputField.text;
			string typeText = offerType.ToString();
			string title = "MARKET OFFER";
			string message = string.Format("Would like to make a market {0} for {1}?", typeText, amountText);
			ShowMessage(title, message, OnOfferAccept, OnBackToView);
		}
		else
		{
			SetViewState(ViewState.NORMAL);
		}

	}

	protected IEnumerator MarketSubmissionHandler(IAsyncOp<MarketOffer> request)
	{
		SetViewState(ViewState.LOADING);
		yield return this.WaitFor(request);

		string messageTitle = "SUCCESS";
		string messageBody = "Your market submission was successful.";
		bool refreshCollections = false;


		MarketOffer offer = request.Value;
		// A reply counts as a placed offer only when it is non-null and its type is neither ALL
		// nor the enum's default value.
		if (offer != null && offer.OfferType != MarketOfferType.ALL && offer.OfferType != default(MarketOfferType))
		{
			_result.ChangeOccured = true;
			// A closed status means the order matched at once, so the inbox is checked for its
			// purchase or sale message before the card is reported as sold or bought.
			if (offer.Status == MarketOfferStatus.CLOSED)
			{
				yield return StartCoroutine(CheckAndHandleImmediateOffer(offer));

				string verb = offer.OfferType == MarketOfferType.ASK ? "sold" : "bought";
				messageBody = string.Format("You successfully {0} the card.", verb);
			}
			else if (offer.Status == MarketOfferStatus.OPEN)
			{
				refreshCollections = true;
			}
			else if (offer.Status == MarketOfferStatus.CANCELED)
			{
				refreshCollections = true;
				messageBody = "Your listing was canceled.";
			}

			if (offer.OfferType == MarketOfferType.BID)
			{
				yield return Registry.Find<IAccountService>().RefreshAccount();
			}
		}
		else
		{
			refreshCollections = true;
			_result.ChangeOccured = false;
			// The failure text compares the Common balance with the attempted price. With a
			// balance of 100, a buy now at 150 or a bid offer of 150 reports not enough coins; any
			// other failure shows a generic error.
			int accountBalance = Registry.Find<IAccountService>().Account.Currencies.Common;

			if ((_instaBuy && accountBalance < _marketBuyPrice) ||
				(_offeredType == MarketOfferType.BID && accountBalance < _offeredValue))
			{
				messageTitle = "NOT ENOUGH COINS";
				messageBody = "You don't have enough coins to make this offer.";
			}
			else
			{
				messageTitle = "MARKET ERROR";
				messageBody = "Sorry, something went wrong with that submission.\nPlease try again.";
			}
		}

		// Cleared after each submission, so a later failure isn't judged against an old buy-now
		// price.
		_instaBuy = false;

		if (refreshCollections)
		{
			_inventoryService.RefreshCollections();
		}

		ShowMessage(messageTitle, messageBody, OnBackToView);
	}

	/// <summary>
	/// Looks through the refreshed inbox for a purchased message matching a bid, or a sold message
	/// matching an ask, with the same offer id. The first match is accepted, ChangeOccured is set
	/// back to false and the search stops.
	/// </summary>
	protected IEnumerator CheckAndHandleImmediateOffer(MarketOffer offer)
	{
		yield return this.WaitFor(_serverMessageInbox.Refresh());

		foreach (ServerMessage message in _serverMessageInbox.ActiveMessages)
		{
			bool possibleAutoBuy = message.Type == "marketplace:item:purchased" && offer.OfferType == MarketOfferType.BID;
			bool possibleAutoSell = message.Type == "marketplace:item:sold" && offer.OfferType == MarketOfferType.ASK;

			if (possibleAutoSell || possibleAutoBuy)
			{
				if (message.Data.Offer != null)
				{
					if (message.Data.Offer.Id == offer.Id)
					{
						_serverMessageInbox.AcceptMessage(message);
						_result.ChangeOccured = false;
						yield break;
					}
				}
			}
		}

		yield return null;
	}

	/// <summary>
	/// Blanks the view and pushes a generic popup; passing a cancel action turns the popup into a
	/// yes/no question.
	/// </summary>
	protected void ShowMessage(string title, string body, UnityAction OnAccept, UnityAction OnCancel = null)
	{
		SetViewState(ViewState.BLANK);
		_onMessageAccept = OnAccept;
		_OnMessageCancel = OnCancel;
		bool isQuestion = OnCancel != null;
		PushView<GenericPopupData, bool>(PopupManagerViews.GENERIC_POPUP, new GenericPopupData { TitleText = title, MessageText = body, YesNo = isQuestion });
	}

	protected void OnBackToView()
	{
		OnDisplay(false);
	}

	/// <summary>
	/// Sends the prompted offer as a limit bid by card id or a limit ask by card instance id; any
	/// other type sends nothing.
	/// </summary>
	protected void OnOfferAccept()
	{
		IAsyncOp<MarketOffer> request = null;
		switch (_offeredType)
		{
			case MarketOfferType.BID:
				request = _marketService.CreateCardBid(_data.CardId, MarketOrderType.LIMIT, _offeredValue);
				break;
			case MarketOfferType.ASK:
				request = _marketService.CreateCardAsk(_data.CardInstanceId, MarketOrderType.LIMIT, _offeredValue);
				break;
		}

		if (request != null)
		{
			StartCoroutine(MarketSubmissionHandler(request));
		}
	}

	protected UnityAction _onMessageAccept;
	protected UnityAction _OnMessageCancel;
	/// <summary>
	/// Runs the accept action when the popup is accepted and otherwise the cancel action, which
	/// also runs when accepted with no accept action set. Both are then cleared, so a later popup
	/// can't run them again.
	/// </summary>
	public void OnReturn(bool accepted)
	{
		if (accepted && _onMessageAccept != null)
		{
			_onMessageAccept();
		}
		else if (_OnMessageCancel != null)
		{
			_OnMessageCancel();
		}

		_onMessageAccept = null;
		_OnMessageCancel = null;
	}
}
