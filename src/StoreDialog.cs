/*
 * Runs the pack store dialog. Configure groups the in-store, active pack products by category, or
 * builds dummy categories, and then builds one 3D pack model per category along a carousel, plus
 * invisible spacers inside a ScrollRect. Scrolling moves and scales the pack models, and snapping,
 * arrow buttons and swipes all change _productCategoryIndex, which refreshes the product text, the
 * purchase buttons and the pile of pack models for the selected product. The Buy button checks the
 * coin balance and then either opens the currency purchase popup or runs the purchase coroutine,
 * which shows a spinner and a result popup.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Color = UnityEngine.Color;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using TCGEngine;
using TC.Data;
using OBDALIA.Utils;
using OBDALIA.Renrevel;
using OBDALIA.ObjectRegistry;
using TMPro;
using DG.Tweening;
using CoreExtensions;
using OBDALIA.Contests;

public partial class StoreDialog : BaseView<StoreDialogData, bool> , IObjectRegistryClient
{
	public GameObject			CategoryItemPrefab;
	public Transform			CategoryItemList;
    public Button               ButtonDismiss;
    public Button               ButtonCurrency;
    public RectTransform        MainDialogRect;
    public ScrollRect           ScrollRect;
    public Button               ScrollProductLeftButton;
    public Button               ScrollProductRightButton;
    public Transform            CarouselCenter;
    
    /// <summary>
    /// Pack model transforms, one per category, in the same order as _productCategoryList, so a
    /// category index also indexes this array.
    /// </summary>
    private Transform[]         _carouselItems;
    private ScrollRectSnap      _scrollRectSnap;
    public float                CarouselSpacing;
    /// <summary>
    /// Local distance from the first to the last carousel item; a horizontal scroll value of 1
    /// shifts the items by this much.
    /// </summary>
    private float               _carouselLength;
    public float                CarouselMinScale = 1f;
    public float                CarouselMaxScale;
    public ToggleButton[]       PurchaseButtons;
    public Button               BuyButton;
    public Button               OpenButton;
    public TextMeshProUGUI      ProductName;
    public TextMeshProUGUI      ProductDescription;
    public TextMeshProUGUI      CurrencyBalanceLabel;

    /// <summary>
    /// Number of fake categories built when StoreDialogData.UseDummyData is set.
    /// </summary>
    private int _DEBUGnumCarouselItems = 5;
    /// <summary>
    /// Outer list holds one entry per product category, and each inner list holds that category's
    /// products. Lists built by Configure never start empty.
    /// </summary>
    private List<List<Product>> _productCategoryList;
    private int _productCategoryIndex;
    private Product _selectedProduct;
    /// <summary>
    /// Pack models currently shown in the pile for the selected product; SelectProduct clears it
    /// and fills it again.
    /// </summary>
    private List<GameObject> _cardPileList;
    public Transform[] CardPileSlots;
    private float _cardPileItemSpacing;
    public GameObject LoadingSpinner;

    /// <summary>
    /// The three service fields are filled by InjectObjectRegistryDependencies in Awake.
    /// </summary>
    [ObjectRegistryDependency]
    protected IAccountService _accountService;

    [ObjectRegistryDependency]
    protected IStoreService _storeService;
    
    [ObjectRegistryDependency]
    protected IInventoryService _inventoryService;

    private SwipeDetector _swiper;


    protected override bool DoesAndroidBackButtonForceClose()
    {
        return true;
    }

    public override void Awake()
    {
        base.Awake();
        // Unity calls Awake before OnEnable, so the services exist before OnEnable subscribes to
        // _accountService.
        this.InjectObjectRegistryDependencies();
    }

    public IEnumerator Start()
    {
        // The account refresh and then the pack refresh finish before the swipe detector is added,
        // so swipes are ignored until both have completed.
        yield return _accountService.RefreshAccount().WaitFor(this);
        yield return _inventoryService.RefreshPacks().WaitFor(this);

        InitSwipeDetector();
    }

    private void InitSwipeDetector()
    {
        // The null check keeps a second SwipeDetector and a second Swipe subscription from being
        // added.
        if (_swiper == null)
        {
            _swiper = gameObject.AddComponent<SwipeDetector>();
            _swiper.SwipeDistance = 10;
            _swiper.Swipe += OnFingerSwipe;
        }
    }

    public void OnEnable()
    {
        // Paired with the unsubscribe in OnDisable, so a disabled dialog gets no balance updates.
        _accountService.AccountUpdated += OnAccountUpdated;
    }

    public void OnDisable()
    {
        _accountService.AccountUpdated -= OnAccountUpdated;
    }

    protected void OnAccountUpdated(Account account)
    {
        if (account != null)
        {
            UpdateCurrencyLabel(account.Currencies.Common);
        }
    }

    public override void Configure(StoreDialogData data)
    {
        base.Configure(data);

        // Display account/currency info
        UpdateCurrencyLabel(_accountService.Account.Currencies.Common);

        // Stretches the dialog rect to fill its parent and resets its scale.
        MainDialogRect.offsetMin = Vector2.zero;
        MainDialogRect.offsetMax = Vector2.zero;
        MainDialogRect.transform.localScale = Vector3.one;

        _productCategoryList = new List<List<Product>>();

        // With no data, or UseDummyData false, the products come from DataCache.
        if (this.Data != null && this.Data.UseDummyData)
        {
            // Builds five categories of six products each. Odd i gives a COMMON price and even i
            // an IAP price, and the price is i + carouselIndex + 0.23, so category 1, product 2
            // costs 3.23.
            for(int carouselIndex = 0; carouselIndex < _DEBUGnumCarouselItems; carouselIndex++)
            {
                var tmpList = new List<Product>();
                for(int i = 0; i < 6; i++)
                {
                    var tmpProduct = new Product
                    {
                        ProductCategory = "pack_classic",
                        Name = "FAKE 0" + carouselIndex.ToString(),
                        Description = "This is a fake product #" + carouselIndex.ToString() + " for testing purposes only.",
                        Quantity = i + 1,
                        Currency = (i%2 > 0 ? CurrencyType.COMMON : CurrencyType.IAP),
                        NonLocalizedPrice = i + carouselIndex + 0.23f,
                        Data = new MiscProductData { CardSeriesId = CardSeries.CLASSIC_SERIES_ID },
                    };
                    tmpList.Add(tmpProduct);
                }
                _productCategoryList.Add(tmpList);
            }

        }
        else
        {
            // Keeps products marked InStore whose Type is "pack" and whose Status is "active",
            // compared case-insensitively through ToLower.
            List<Product> products = DataCache.Find<Product>()
                                    .ToList()
                                    .Where(x => x.InStore &&
                                                x.Type.ToLower() == "pack" &&
                                                x.Status.ToLower() == "active").ToList();

            // Groups products by ProductCategory in order of first appearance. A product joins the
            // first list whose first item has the same category, or else starts a new list.
            foreach (var uiProduct in products)
            {
                bool wasAdded = false;
                foreach (var productCategory in _productCategoryList)
                {
                    if (productCategory[0].ProductCategory == uiProduct.ProductCategory)
                    {
                        productCategory.Add(uiProduct);
                        wasAdded = true;
                        break;
                    }
                }

                if (!wasAdded)
                {
                    _productCategoryList.Add(new List<Product> { uiProduct });
                }
            }
        }
        
        _cardPileList = new List<GameObject>();

        // Enumerable.First throws on an empty sequence, so Configure needs at least one category.
        _selectedProduct = _productCategoryList.First().First();

        ButtonDismiss.onClick.AddListener(OnDismissPressed);
        ButtonCurrency.onClick.AddListener(OnCurrencyPressed);

        // With fewer than two categories the arrow buttons are hidden and get no listeners.
        if (_productCategoryList.Count < 2)
        {
            ScrollProductLeftButton.gameObject.SetActive(false);
            ScrollProductRightButton.gameObject.SetActive(false);
        }
        else
        {
            ScrollProductLeftButton.onClick.AddListener(OnScrollLeftPressed);
            ScrollProductRightButton.onClick.AddListener(OnScrollRightPressed);
        }

        BuyButton.onClick.AddListener(CheckForSufficientCurrency);
        OpenButton.onClick.AddListener(OnOpenPressed);

        // PopulateScrollItems must run first, because PopulateSelectedPackInfo reads
        // _carouselItems at the current category index.
        PopulateScrollItems();
        PopulateSelectedPackInfo();
    }

    private void OnOpenPressed()
    {
        // Loads the PackOpening scene only when it is not already active; the dialog closes either
        // way.
        if (SceneManager.GetActiveScene().name != "PackOpening")
        {
            SceneTransition.LoadScene("PackOpening");
        }

        Close();
    }

    private void OnCurrencyPressed()
    {
        PopupManager.Instance.Display<bool, bool>(PopupManagerViews.CURRENCY_PURCHASE_VIEW, true);
    }

    private int GetTotalPackCount()
    {
        int totalPackCount = 0;
        // Adds the array length of every entry in the inventory's CardPacks.
        foreach (var type in _inventoryService.CardPacks)
        {
            totalPackCount += type.Value.Length;
        }

        return totalPackCount;
    }

    /// <summary>
    /// Spins the loading spinner at 300 degrees per second about negative z until stopped. The loop
    /// never ends by itself, so MakePurchaseCo stops it with StopCoroutine.
    /// </summary>
    private IEnumerator AnimateSpinner()
    {
        this.LoadingSpinner.SetActive(true);
        while(true)
        {
            this.LoadingSpinner.transform.Rotate(Vector3.forward * Time.deltaTime * -300);
            yield return null;
        }
    }

    public override void OnDisplay(bool firstAppearance)
    {
        DialogManager.Instance.LimitInputToViews(false);
        // The spinner starts hidden and is shown only while a purchase runs.
        this.LoadingSpinner.SetActive(false);
    }

    protected void UpdateCurrencyLabel(int amount)
    {
        CurrencyBalanceLabel.text = amount.ToString();
    }

    private void PopulateScrollItems()
    {

        // Set up bumper/endcaps
        GameObject endcap1 = new GameObject("Endcap1", new Type[] { typeof(RectTransform) });
        // The padding objects at both ends of the scroll content are as large as each spacer, a
        // third of the dialog width.
        endcap1.transform.SetParent(ScrollRect.content);
        endcap1.transform.localScale = Vector3.one;
        var layout = endcap1.gameObject.AddComponent<LayoutElement>();
        layout.minWidth = MainDialogRect.rect.width * .33f;
        layout.minHeight = MainDialogRect.rect.width * .33f;
        // End set up bumper

        var transformList = new List<Transform>();
        for (int i = 0; i < this._productCategoryList.Count; i++)
        {
            // The first product of each category supplies the CardSeriesId, and so the pack art,
            // for that whole category.
            CardSeries cardSeries = DataCache.Find<CardSeries>(this._productCategoryList[i].First().Data.CardSeriesId);
            string prefabPath = string.Format("Prefabs/PackUI/{0}", "Static Pack");
            GameObject item = ObjMgr.Instance.InstantiateFromResources(prefabPath, null);

            // A non-null return is applied at once. AssignPackTexture is also passed in as a
            // callback, with the item as its argument.
            var texture = AssetBundles.Instance.GetPackTexture(cardSeries.PackType, AssignPackTexture, item);
            if (texture != null)
            {
                AssignPackTexture(texture, item);
            }

            item.name = "Pack_" + i.ToString();
            // The model shares CarouselCenter's parent, so its local position is measured in the
            // same space as the center. Item i starts i * CarouselSpacing to the right of it.
            item.transform.parent = CarouselCenter.parent;
            item.transform.localScale = Vector3.one;
            item.SetLayerRecursively(CarouselCenter.gameObject.layer);

            float increment = i * CarouselSpacing;
            item.transform.localPosition = CarouselCenter.localPosition + new Vector3(increment, 0, 0);
            transformList.Add(item.transform);

            // An empty RectTransform that gives the ScrollRect content its length; the visible
            // pack models are moved separately in TranslateProductTransforms.
            GameObject scrollItem = new GameObject("ScrollItem" + i.ToString(), new Type[] { typeof(RectTransform) });
            scrollItem.transform.SetParent(ScrollRect.content);
            scrollItem.transform.localScale = Vector3.one;
            var layoutLength = scrollItem.gameObject.AddComponent<LayoutElement>();
            layoutLength.minWidth = MainDialogRect.rect.width * .33f;
            layoutLength.minHeight = MainDialogRect.rect.width * .33f;
        }

        // Set up bumper/endcaps
        GameObject endcap2 = new GameObject("Endcap2", new Type[] { typeof(RectTransform) });
        endcap2.transform.SetParent(ScrollRect.content);
        endcap2.transform.localScale = Vector3.one;
        var layout2 = endcap2.gameObject.AddComponent<LayoutElement>();
        layout2.minWidth = MainDialogRect.rect.width * .33f;
        layout2.minHeight = MainDialogRect.rect.width * .33f;
        // End set up bumper

        _carouselLength = CarouselSpacing * (_productCategoryList.Count - 1);
        _carouselItems = transformList.ToArray();

        _scrollRectSnap = ScrollRect.gameObject.GetOrAddComponent<ScrollRectSnap>();
        // One snap screen per category, so the snap target index matches a category index.
        _scrollRectSnap.screens = _productCategoryList.Count;

        // Scrolling moves the models, and a finished snap changes the selected category.
        ScrollRect.onValueChanged.AddListener(TranslateProductTransforms);
        _scrollRectSnap.OnTargetChanged += OnCarouselDragEnd;
    }

    /// <summary>
    /// Sets _MainTex on every MeshRenderer under the object, including inactive ones. Null or
    /// non-GameObject arguments are ignored.
    /// </summary>
    private void AssignPackTexture(Texture texture, object packObj)
    {
        if (packObj == null)
    	{
    		return;
	   }

       GameObject go = packObj as GameObject;
       if (go==null)
    	{
    		return;
	   }

       MeshRenderer[] cachedRenderers = go.GetComponentsInChildren<MeshRenderer>(true);
       foreach (var rend in cachedRenderers)
        {
            rend.material.SetTexture("_MainTex", texture);
        }
    }

    private void TranslateProductTransforms(Vector2 scroll)
    {
        for (int i = 0; i < _carouselItems.Length; i++)
        {
            Vector3 noScrollPos = CarouselCenter.localPosition + (Vector3.right * (i * CarouselSpacing));
            // Items shift left by scroll.x * _carouselLength. With a length of 4 and scroll.x of
            // 0.5, the shift is 2, which puts item 1 (base offset 2) on the center.
            Vector3 scrollPos = noScrollPos - Vector3.right * (scroll.x * _carouselLength);
            // Distance is measured from the item's position before this update, so the scale
            // follows the previous scroll event.
            float distance = Mathf.Abs(_carouselItems[i].localPosition.x - CarouselCenter.localPosition.x);
            
            // Mathf.Lerp clamps its t to 0..1, so an item on the center gets CarouselMaxScale and
            // any item one or more units away gets CarouselMinScale.
            float scale = Mathf.Lerp(CarouselMaxScale, CarouselMinScale, Mathf.Clamp(distance, 0, CarouselSpacing));
            _carouselItems[i].localPosition = scrollPos;
            _carouselItems[i].localScale = Vector3.one * scale;
        }
    }

    private void OnDismissPressed()
    {
        this.Close();
    }
    
    private void PopulateSelectedPackInfo()
    {
        Product product = null;

        // Name and description come from the category's first product, not from the selected
        // button.
        if (_productCategoryList[_productCategoryIndex].Count > 0)
        {
            product = _productCategoryList[_productCategoryIndex][0];
            ProductName.text = product.Name.ToUpper();
            ProductDescription.text = product.Description;

            // Calculate the size for replicating cards in the pile
            if (_carouselItems[_productCategoryIndex].GetComponent<BoxCollider>() != null)
            {
                var box = _carouselItems[_productCategoryIndex].GetComponent<BoxCollider>();
                _cardPileItemSpacing = Mathf.Min(box.size.x, Mathf.Min(box.size.y, box.size.z));
            }
            else
            {
                _cardPileItemSpacing = 100;
            }
        }
        else
        {
            ProductName.text = string.Empty;
            ProductDescription.text = string.Empty;
        }

        // SelectProduct rebuilds the pile before the buttons are refreshed.
        SelectProduct(product);

        // Turns on the first button, so UpdatePurchaseButtons picks the first product unless
        // another button is also on.
        PurchaseButtons[0].isOn = true;
        UpdatePurchaseButtons();
    }

    public void UpdatePurchaseButtons()
    {
        // Rebuilt from the buttons' isOn state below. If none is on, it stays null and Buy does
        // nothing.
        _selectedProduct = null;
        for (int i = 0; i < PurchaseButtons.Length; ++i)
        {
            var btn = PurchaseButtons[i];
            if (null == btn)
            {
                continue;
            }

            // Buttons past the category's product count are hidden; null entries are skipped.
            if (i >= _productCategoryList[_productCategoryIndex].Count)
            {
                btn.gameObject.SetActive(false);
                continue;
            }
            else
            {
                btn.gameObject.SetActive(true);

                var product = _productCategoryList[_productCategoryIndex][i];
                if (btn.isOn)
                    _selectedProduct = product;

                var productBtn = btn.gameObject.GetOrAddComponent<ProductButton>();
                // Hands SelectProduct to the button component as its callback for this product.
                productBtn.Populate(product, SelectProduct);

                var quantityLabel = btn.transform.Find("PackQuantityLabel").GetComponent<TextMeshProUGUI>();
                quantityLabel.text = product.Quantity.ToString();

                var cashPriceLabel = btn.transform.Find("CashPriceLabel").GetComponent<TextMeshProUGUI>();
                var coinPriceLabel = btn.transform.Find("CurrencyPriceLabel").GetComponent<TextMeshProUGUI>();
                // IAP products show the store service's localized price; all other currencies show
                // the raw NonLocalizedPrice.
                if (product.Currency == CurrencyType.IAP)
                {
                    cashPriceLabel.gameObject.SetActive(true);
                    coinPriceLabel.gameObject.SetActive(false);
                    cashPriceLabel.text = _storeService.GetLocalizedPriceString(product);
                    cashPriceLabel.color = (btn.isOn) ? new Color(.5f, .5f, .5f) : new Color(.3f, .3f, .3f);
                }
                else
                {
                    coinPriceLabel.gameObject.SetActive(true);
                    cashPriceLabel.gameObject.SetActive(false);
                    coinPriceLabel.text = product.NonLocalizedPrice.ToString();
                    coinPriceLabel.color = (btn.isOn) ? new Color(.5f, .5f, .5f) : new Color(.3f, .3f, .3f);
                }

                btn.DeselectedColor = new Color32(167, 167, 167, 255);
                btn.SelectedColor = new Color32(255, 255, 255, 255);
            }
        }
    }

    /// <summary>
    /// Called by ScrollRectSnap when a snap picks a screen; the screen index is used directly as
    /// the category index.
    /// </summary>
    private void OnCarouselDragEnd(int target)
    {
        this._productCategoryIndex = target;
        this.PopulateSelectedPackInfo();
    }

    public void OnScrollLeftPressed()
    {
        if (_productCategoryList.Count < 2)
        {
            return;
        }

        // The clamp keeps the index inside 0 to Count - 1, so pressing left on the first category
        // keeps it there.
        this._productCategoryIndex = Mathf.Clamp(_productCategoryIndex - 1, 0, _productCategoryList.Count - 1);
        _scrollRectSnap.SnapToTarget(this._productCategoryIndex);
        this.PopulateSelectedPackInfo();
    }

    public void OnScrollRightPressed()
    {
        if (_productCategoryList.Count < 2)
        {
            return;
        }

        this._productCategoryIndex = Mathf.Clamp(_productCategoryIndex + 1, 0, _productCategoryList.Count - 1);
        _scrollRectSnap.SnapToTarget(this._productCategoryIndex);
        this.PopulateSelectedPackInfo();
    }

    private void CheckForSufficientCurrency()
    {
        if (_selectedProduct == null)
        {
            return;
        }

        // Disabled here until the prompt or purchase coroutine turns it back on, so repeated taps
        // start no extra purchases.
        BuyButton.enabled = false;

        bool isCoinPurchase = _selectedProduct.Currency == CurrencyType.COMMON;

        // Only COMMON prices are checked here. The price is cast to int, so 3.23 becomes 3 and a
        // balance of 3 passes.
        if (isCoinPurchase && _accountService.Account.Currencies.Common < (int)_selectedProduct.NonLocalizedPrice)
        {
            StartCoroutine(PromptCurrencyPurchaseCo("NOT ENOUGH COINS", "You don't have enough coins to complete this transaction.\n"));
        }
        else
        {
            StartCoroutine(MakePurchaseCo());
        }
    }

    private IEnumerator PromptCurrencyPurchaseCo(string title, string message)
    {
        var data = new GenericPopupData();
        data.YesNo = false;
        data.TitleText = title;
        data.MessageText = message;
        // The notice popup is shown, and then the currency purchase view; only the latter is
        // awaited before Buy is enabled again.
        PopupManager.Instance.Display<GenericPopupData, bool>(PopupManagerViews.GENERIC_POPUP, data);

        ViewTracker<bool, bool> buyTracker = PopupManager.Instance.Display<bool, bool>(PopupManagerViews.CURRENCY_PURCHASE_VIEW, true);
        yield return buyTracker.DialogCoroutine;

        BuyButton.enabled = true;
    }

    private IEnumerator MakePurchaseCo()
    {
		Coroutine spinnerCo = StartCoroutine(AnimateSpinner());

        // The spinner keeps running while the store purchase operation is awaited.
        IAsyncOp<Purchase<CardPack>> purchaseOp = _storeService.Purchase(_selectedProduct, null);
        yield return purchaseOp.WaitFor(this);
        
        Coroutine refreshCo = null;
        GenericPopupData popupData = new GenericPopupData();
        popupData.YesNo = false;
        // A missing result or any status other than SUCCESSFUL shows the error popup and leaves
        // _result unchanged.
        if (purchaseOp.Value == null || purchaseOp.Value.Status != PurchaseStatus.SUCCESSFUL)
        {
            popupData.TitleText = "Error";
            popupData.MessageText = "An error occurred. Please try again later.";
        }
        else
        {
            // The refresh starts with the purchased result, and the success popup offers the pack
            // opening link. _result becomes true, which is the dialog's output.
            refreshCo = StartCoroutine(RefreshAccountData(purchaseOp.Value.Result));
            popupData.TitleText = "SUCCESS";
            popupData.Deeplink = GenericPopup.DeeplinkOption.PACK_OPENING;
            popupData.MessageText = string.Format("Purchase complete.",
                                        (_selectedProduct.Quantity <= 1 ? "pack" : "packs"));
            _result = true;
        }
        
        var genericTracker = PopupManager.Instance.Display<GenericPopupData, bool>(PopupManagerViews.GENERIC_POPUP, popupData);
        
        // The spinner keeps running until the account refresh coroutine has finished.
        if (refreshCo != null)
        {
            yield return refreshCo;
        }

        StopCoroutine(spinnerCo);        
        this.LoadingSpinner.SetActive(false);

        BuyButton.enabled = true;

        // Go to Pack Opening
        yield return genericTracker.DialogCoroutine;

        // After the popup closes, the dialog closes only when a link is set and the popup returned
        // true.
        if (popupData.Deeplink != GenericPopup.DeeplinkOption.NONE && genericTracker.DialogOutput)
        {
            Close();
        }

        // Refreshes the buttons, which also sets _selectedProduct again from their isOn state.
        UpdatePurchaseButtons();
    }
    
    private void RemoveCardsFromPile(int num)
    {
        // Removes from the end of the list and stops early once the list is empty.
        for (int i = 0; i < num; ++i)
        {
            if (_cardPileList.Count == 0)
                break;

            var thingToRemove = _cardPileList.Last();
            _cardPileList.Remove(thingToRemove);
            ObjMgr.Instance.Destroy(thingToRemove);
        }
    }

    private void SelectProduct(Product product)
    {
        // Clears the whole pile first, so each call shows only the newly selected product.
        RemoveCardsFromPile(_cardPileList.Count);

        // A null product leaves the pile empty but still enables Buy.
        if (product == null)
        {
            _selectedProduct = product;
            BuyButton.enabled = true;
            return;
        }

        _selectedProduct = product;
        BuyButton.enabled = true;

        // Duplicate only the required number of cards
        for (int i = 0; i < _selectedProduct.Quantity; ++i)
        {
            // Pile items go round-robin through CardPileSlots, by the number already placed.
            var pileSlot = _cardPileList.Count % CardPileSlots.Length;
            var targetSlot = CardPileSlots[pileSlot];
            if (null == targetSlot)
                continue;

            CardSeries cardSeries = DataCache.Find<CardSeries>(product.Data.CardSeriesId);
            string prefabPath = string.Format("Prefabs/PackUI/{0}", "Static Pack");
            GameObject pileItem = ObjMgr.Instance.InstantiateFromResources(prefabPath, null) ?? new GameObject();

            var texture = AssetBundles.Instance.GetPackTexture(cardSeries.PackType, AssignPackTexture, pileItem);
            if (texture != null)
            {
                AssignPackTexture(texture, pileItem);
            }


            pileItem.transform.parent = targetSlot;

            // Place next to cards that have already been dealt, if needed
            float yPos = _cardPileItemSpacing * Mathf.FloorToInt((i + _cardPileList.Count - 1) / CardPileSlots.Length);
            pileItem.transform.localPosition = new Vector3(0, -yPos, 0);
            pileItem.transform.localScale = Vector3.one;
            // Adds a random tilt of -1 to 10 degrees about z around the item's own position.
            pileItem.transform.RotateAround(pileItem.transform.position, Vector3.forward, UnityEngine.Random.Range(-1f, 10f));

            _cardPileList.Add(pileItem);

            Vector3 finalPos = pileItem.transform.localPosition;
            // Starts the item one unit to the left and tweens it to its slot position over 0.4
            // seconds with OutExpo easing.
            pileItem.transform.localPosition -= new Vector3(1f, 0, 0);

            DOTween.To(() => pileItem.transform.localPosition, x => pileItem.transform.localPosition = x, finalPos, 0.4f)
                .SetEase(Ease.OutExpo);
        }
    }

    private void OnFingerSwipe(SwipeDetector.SwipeDirection swipeDirection)
    {
        // Swipe directions other than Left and Right are ignored.
        switch (swipeDirection)
        {
            // The direction of the swipe is the logical reverse of iOS/Android swiping controls (IE: The user is revealing the left item)
            case SwipeDetector.SwipeDirection.Left:
                OnScrollRightPressed();
                break;
            case SwipeDetector.SwipeDirection.Right:
                OnScrollLeftPressed();
                break;
        }
    }

    public override void WillDestroy()
    {
    }
}

public class StoreDialogData
{ 
    /// <summary>
    /// When true, Configure builds fake categories instead of reading products from DataCache.
    /// </summary>
    public bool UseDummyData;
}
