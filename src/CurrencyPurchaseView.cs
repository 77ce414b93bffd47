/*
 * Sells four currency packs by product id. Configure fills in each pack's amount and localized
 * price. Each button then starts a chain of popups pushed over this view: a yes/no confirmation, a
 * please-wait around the store purchase, then a success or failure popup. OnReturn receives each
 * popup's answer and checks whether _selectedProduct or _purchaseAttempt is set to tell which step
 * just ended. While either is set, the view stays at zero scale and skips its own animations, and
 * _purchasing stops Escape from closing it.
 */
using System.Collections;
using System.Collections.Generic;
using OBDALIA.Renrevel;
using OBDALIA.ObjectRegistry;
using TC.Sound;
using TC.Title;
using OBDALIA.Utils;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using TC.Data;
using OBDALIA.Contests;

public class CurrencyPurchaseView : BaseView<bool, bool> {

  /// <summary>
  /// Product ids used both for the cached labels and for the store lookup at confirmation time.
  /// </summary>
  protected const string    CURRENCY_350_ID = "f721ceaa-e0d3-4fe1-9505-7741b5e017d3";
  protected const string    CURRENCY_700_ID = "5fa94351-b143-436f-82cb-86ee0254ba0a";
  protected const string    CURRENCY_1500_ID = "4bb68324-8b64-45ac-be8f-05b941f0259d";
  protected const string    CURRENCY_4000_ID = "f2ae57c4-35fe-43c6-adb6-42f2c036c955";

  public Button             BackButton;
  public Button             Button350;
  public Button             Button700;
  public Button             Button1500;
  public Button             Button4000;

  public TextMeshProUGUI    Amount350;
  public TextMeshProUGUI    Amount700;
  public TextMeshProUGUI    Amount1500;
  public TextMeshProUGUI    Amount4000;
  public TextMeshProUGUI    Price350;
  public TextMeshProUGUI    Price700;
  public TextMeshProUGUI    Price1500;
  public TextMeshProUGUI    Price4000;

  [ObjectRegistryDependency]
  protected IStoreService   _storeService;

  protected IAsyncOp<Purchase<CardPack>>
                            _purchaseAttempt;
  protected Product         _selectedProduct;
  /// <summary>
  /// Set from confirmation until the attempt's result is handled or the confirmation is declined;
  /// Update reads it.
  /// </summary>
  private bool              _purchasing;

  public override void Configure(bool data) {
    base.Configure(data);
    // Dependencies are injected before ConfigureProductLabels runs, because it uses _storeService
    // to get the price.
    Registry.InjectDependencies(this);
    BackButton.onClick.AddListener(OnBack);
    Button350.onClick.AddListener(OnPurchase350);
    Button700.onClick.AddListener(OnPurchase700);
    Button1500.onClick.AddListener(OnPurchase1500);
    Button4000.onClick.AddListener(OnPurchase4000);
    ConfigureProductLabels(CURRENCY_350_ID, Amount350, Price350);
    ConfigureProductLabels(CURRENCY_700_ID, Amount700, Price700);
    ConfigureProductLabels(CURRENCY_1500_ID, Amount1500, Price1500);
    ConfigureProductLabels(CURRENCY_4000_ID, Amount4000, Price4000);
  }

  private void ConfigureProductLabels(string productId, TextMeshProUGUI quantity, TextMeshProUGUI cost) {
    Product product = DataCache.Find<Product>(productId);
    // A missing product hides its two labels and logs an error, but its button stays wired.
    if (product == null) {
      quantity.gameObject.SetActive(false);
      cost.gameObject.SetActive(false);
      Debug.LogError("Could not find currency product for purchase view [" + productId + "]");
    } else {
      quantity.text = product.Quantity.ToString();
      cost.text     = _storeService.GetLocalizedPriceString(product);
    }
  }

  public override IEnumerator AnimateIn() {
    // Scale is zeroed first, so when a purchase step is pending the early exit leaves the view
    // hidden behind the popup.
    gameObject.transform.localScale = Vector3.zero;
    if (_selectedProduct != null || _purchaseAttempt != null) {
      yield break;
    }
    yield return gameObject.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack).WaitForCompletion();
  }

  public override IEnumerator AnimateOut() {
    if (_selectedProduct != null || _purchaseAttempt != null) {
      yield break;
    }
    yield return gameObject.transform.DOScale(Vector3.zero, .2f).SetEase(Ease.InExpo).WaitForCompletion();
  }

  protected void OnBack() {
    Close();
  }

  protected void OnPurchase350() {
    ConfirmPurchase(CURRENCY_350_ID);
  }
  
  protected void OnPurchase700() {
    ConfirmPurchase(CURRENCY_700_ID);
  }

  protected void OnPurchase1500() {
    ConfirmPurchase(CURRENCY_1500_ID);
  }

  protected void OnPurchase4000() {
    ConfirmPurchase(CURRENCY_4000_ID);
  }

  public void OnReturn(bool accepted) {
    // This branch handles the confirmation answer. Accepting starts the purchase and clears the
    // product, so the next return goes to the attempt branch. Declining unlocks Escape and grows
    // the view back.
    if (_selectedProduct != null) {
      if (accepted) {
        AttemptPurchase(_selectedProduct);
        _selectedProduct = null;
      } else {
        _selectedProduct = null;
        _purchasing      = false;
        StartCoroutine(AnimateIn());
      }
    } else if (_purchaseAttempt != null) {
      // A status other than SUCCESSFUL or FAILED shows no popup, but the state is still cleared.
      if (_purchaseAttempt.Value.Status == PurchaseStatus.SUCCESSFUL) {
        HandlePurchaseSuccess();
      } else if (_purchaseAttempt.Value.Status == PurchaseStatus.FAILED) {
        HandlePurchaseFailure();
      }
      _purchaseAttempt = null;
      _purchasing      = false;
    }
  }

  protected void ConfirmPurchase(string productId) {
    _purchasing = true;
    // _selectedProduct is set before the popup is pushed so that OnReturn can recognise the
    // confirmation answer.
    _selectedProduct = _storeService.GetProduct(productId);
    PushView<GenericPopupData, bool>(PopupManagerViews.GENERIC_POPUP, new GenericPopupData { 
      YesNo           = true, 
      TitleText       = "Confirm Purchase", 
      MessageText     = "Please confirm you would like to purchase: " + _selectedProduct.Name + "." 
    }, false);
  }

  protected void AttemptPurchase(Product product) {
    _purchasing = true;
    // The attempt is stored before the please-wait popup is pushed, so OnReturn can read its
    // Status when that popup returns.
    _purchaseAttempt = _storeService.Purchase(product, null);
    PushView<PleaseWaitView.Input, bool>(PopupManagerViews.PLEASE_WAIT_VIEW, new PleaseWaitView.Input { Title = "Please Wait", Op = (IAsyncOp)_purchaseAttempt }, false);
  }

  protected void HandlePurchaseSuccess() {
    // On success the account is refreshed behind a please-wait popup titled "Purchase Success".
    // This push passes true as its last argument, where the other pushes pass false.
    var refreshOp = (IAsyncOp)Registry.Find<IAccountService>().RefreshAccount();
    PushView<PleaseWaitView.Input, bool>(PopupManagerViews.PLEASE_WAIT_VIEW, new PleaseWaitView.Input { Title = "Purchase Success", Op = refreshOp }, true);
  }

  protected void HandlePurchaseFailure() {
    PushView<GenericPopupData, bool>(PopupManagerViews.GENERIC_POPUP, new GenericPopupData { YesNo = false, TitleText = "Purchase Failed", MessageText = "An error occurred. Please try again in a moment." }, false);
  }

  public void Update() {
    // Escape closes the view only when no purchase step is underway.
    if (Input.GetKeyDown(KeyCode.Escape) && !_purchasing) {
      Close();
    }
  }

  public override void OnDisplay(bool firstAppearance) {}
  public override void WillDestroy() { }
}
