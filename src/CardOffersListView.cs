/*
 * Shows one card with the market offers on it, split into a bids tab and an asks tab, and lets the
 * player cancel the offers they select. Input splits the offers once, when it is built. Configure
 * wires the buttons, opens a tab and builds the card view, and each tab press rebuilds the row
 * list from the matching array. Cancelling goes through a yes/no popup. A true confirmation starts
 * a coroutine that sends one cancel request per selected row, polls until every request reports
 * Done, and then closes the view.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Collections;
using OBDALIA.NBAEngine.Models;
using OBDALIA.Utils;
using TC.Data;
using OBDALIA.ObjectRegistry;
using CoreExtensions;
using NCMB;
using I2.Loc;
using static ViewDynamics;
using DG.Tweening;
using NBAActions;
using OBDALIA.Renrevel.Market;

public class CardOffersListView : BaseView<CardOffersListView.Input, bool>
{
    /// <summary>
    /// Carries the card id and its offers already split by type, so switching tabs never filters
    /// the offers again.
    /// </summary>
    public class Input
    {
        public string CardId;
        public MarketOffer[] Bids;
        public MarketOffer[] Asks;

        public Input(string cardId, List<MarketOffer> offers)
        {
            CardId = cardId;
            var ownedBids = new List<MarketOffer>();
            var ownedAsks = new List<MarketOffer>();

            // Sort the given offers into bids and asks for the view display
            foreach(var offer in offers)
            {
                // Every offer whose type is not BID is counted as an ask.
                if (offer.OfferType == MarketOfferType.BID)
                {
                    ownedBids.Add(offer);
                }
                else
                {
                    ownedAsks.Add(offer);
                }
            }

            Bids = ownedBids.ToArray();
            Asks = ownedAsks.ToArray();
        }
    }
    public Button BackButton;
    public Button BidsTab;
    public Button AsksTab;
    public Button CancelOffersButton;
    public Transform CardContainer;
    public Transform RowContainer;
    public GameObject RowPrefab;
    public Image GrayCover;
    public LoadingBar LoadingBar;

    /// <summary>
    /// Rows shown for the open tab. DisplayOffers destroys and replaces them on each tab switch,
    /// and CancelSelectedOffers reads their selection state.
    /// </summary>
    protected List<CardOfferRow> _offerRows;

    protected ICardUIController _cardController;
    /// <summary>
    /// Filled by Registry.InjectDependencies in Configure and used by CancelSelectedOffers to send
    /// the cancel requests.
    /// </summary>
    [ObjectRegistryDependency]
    protected IMarketService _marketService;

    public override void Configure(Input data)
    {
        base.Configure(data);
        // The gray cover and loading bar start hidden and are switched on only by
        // CancelSelectedOffers.
        GrayCover.gameObject.SetActive(false);
        LoadingBar.gameObject.SetActive(false);
       
        // Injection runs before any button handler is attached, so the market service is set
        // before a cancel can be triggered.
        Registry.InjectDependencies(this);

        _offerRows = new List<CardOfferRow>();

        BackButton.onClick.AddListener(OnBackPressed);
        BidsTab.onClick.AddListener(OnBidsPressed);
        AsksTab.onClick.AddListener(OnAsksPressed);
        CancelOffersButton.onClick.AddListener(OnCancelOffersPressed);

        // Opens on asks when there are any, otherwise on bids, even when bids is empty too.
        if (_data.Asks.Length > 0)
        {
            OnAsksPressed();
        }
        else
        {
            OnBidsPressed();
        }

        CreateCardView();
    }

    public override void OnDisplay(bool firstAppearance)
    {
    }

    public override void WillDestroy()
    {
    }

    protected void OnBackPressed()
    {
        Close();
    }

    protected void OnBidsPressed()
    {
        OnTabPressed(_data.Bids, BidsTab.gameObject, AsksTab.gameObject);
    }

    protected void OnAsksPressed()
    {
        OnTabPressed(_data.Asks, AsksTab.gameObject, BidsTab.gameObject);
    }

    protected void OnCancelOffersPressed()
    {
        // Ask for confirmation before canceling the selected offers
        PushView<GenericPopupData, bool>(
                PopupManagerViews.GENERIC_POPUP,
                new GenericPopupData() {
                    YesNo = true,
                    TitleText = "Confirmation",
                    MessageText = "Are you want to cancel the selected offers?"
                },
                false
            );
    }

    protected void OnTabPressed(MarketOffer[] selectedOffers, GameObject SelectedTab, GameObject OtherTab)
    {
        // The first child of each tab serves as its selected marker: it is shown on the chosen tab
        // and hidden on the other.
        SelectedTab.transform.GetChild(0).gameObject.SetActive(true);
        OtherTab.transform.GetChild(0).gameObject.SetActive(false);
        DisplayOffers(selectedOffers);
    }

    protected void DisplayOffers(MarketOffer[] offers)
    {
        // Clear any previous view listings
        foreach (var oldRow in _offerRows)
        {
            Destroy(oldRow.gameObject);
        }
        _offerRows.Clear();

        // Create new views for given set of offers
        foreach(var offer in offers)
        {
            var newRow = ObjMgr.Instance.Instantiate(RowPrefab, null, Vector3.zero);
            // Parenting keeps the world position, so the scale and local position are reset
            // straight after to place the row in the container.
            newRow.transform.SetParent(RowContainer, true);
            newRow.transform.localScale = Vector3.one;
            newRow.transform.localPosition = Vector3.zero;

            var nboRow = newRow.GetComponent<CardOfferRow>();
            nboRow.Bind(offer);
            _offerRows.Add(nboRow);
        }
    }

    /// <summary>
    /// Cancellation starts only when confirmed is true; false leaves the view open and unchanged.
    /// </summary>
    public void OnReturn(bool confirmed)
    {
        if (confirmed)
        {
            StartCoroutine(CancelSelectedOffers());
        }
    }

    protected IEnumerator CancelSelectedOffers()
    {
        // Enable the loading UI to mask user input while canceling the offers
        GrayCover.gameObject.SetActive(true);
        LoadingBar.gameObject.SetActive(true);

        var cancelRequests = new List<IAsyncOp<MarketOffer>>();

        // Send cancel requests for all selected offers
        foreach(var row in _offerRows)
        {
            // Only selected rows get a request; with none selected the list stays empty.
            if (row.IsSelected)
            {
                var request = _marketService.CancelOffer(row.Offer.Id);
                cancelRequests.Add(request);
            }
        }

        // Wait until all cancel requests have finished
        int doneCount;
        // Counts the finished requests once per frame. The yield comes before the check, so with
        // zero requests the loop still waits one frame before closing. With three requests and two
        // done, it keeps waiting.
        do
        {
            doneCount = 0;
            foreach (var request in cancelRequests)
            {
                if (request.Done)
                {
                    doneCount++;
                }
            }

            yield return null;
        }
        while (doneCount != cancelRequests.Count);

        // Closes once every request reports Done, whatever the outcome; the returned offers are
        // not inspected.
        Close();
    }

    protected virtual void CreateCardView()
    {
        // The id is looked up as both card kinds, and exactly one of the two lookups must match.
        var player = DataCache.Find<PlayerCard>(_data.CardId);
        var action = DataCache.Find<ActionCard>(_data.CardId);

        if (player != null && action == null)
        {
            _cardController = CardFactory.Instance.CreatePlayerCard(player, CardViewType.DeckSlot, CardContainer, Vector3.zero, CardFacing.Up);
            _cardController.ViewTransform.localScale = Vector3.one;
            _cardController.ViewTransform.rotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, 0.0f));
            _cardController.StretchHorizontally();
            // After stretching to the container's width, the card gets a fixed height of 104, and
            // its diamond stats are then rescaled to that height.
            _cardController.SetViewHeight(104);
            ((_cardController as PlayerCardUIController).View as DeckSlotPlayerCardView).ScaleDiamondStatsToHeight();
        }
        else if (action != null && player == null)
        {
            _cardController = CardFactory.Instance.CreateActionCard(action, CardViewType.DeckSlot, CardContainer, Vector3.zero, CardFacing.Up);
            _cardController.ViewTransform.localScale = Vector3.one;
            _cardController.ViewTransform.rotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, 0.0f));
            _cardController.StretchHorizontally();
            _cardController.SetViewHeight(104);
            ((_cardController as ActionCardUIController).View as DeckSlotActionCardView).ScaleDiamondStatsToHeight();
        }
        else
        {
            // An id that matches neither kind, or both, is logged and no card is built, so the
            // layer change below is skipped.
            Debug.LogError("Trying to creat a full card view with a bad card id. [" + _data.CardId + "]"); return;
        }

        // Moves the container and everything under it onto the PopupManager layer.
        CardContainer.gameObject.SetLayerRecursively(LayerMask.NameToLayer("PopupManager"));
    }
}
