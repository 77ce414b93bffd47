/*
 * Runs the arena entry screen. Depending on whether the account already owns one product, it shows
 * either two paid buttons (store price and in-game currency) or a single free-entry button. Each
 * button starts a coroutine chain: first a confirmation or notice popup, then AttemptPurchase,
 * which starts the purchase through the arena service and waits behind a please-wait popup. On
 * success the view sets Result to DRAFT and closes. On failure it shows an error popup, and any
 * other status does nothing. Configure must run first, because it injects the services and
 * attaches the button listeners that Reset removes.
 */
using System.Collections;
using DG.Tweening;
using OBDALIA.ObjectRegistry;
using UnityEngine;
using UnityEngine.UI;
using OBDALIA.Contests;

public class ArenaPurchaseView : ArenaMiniView, IObjectRegistryClient
{
  public GameObject ViewContainer;
  public RectTransform DescriptionContainer;
  public Button IAPurchaseButton;
  public TMPro.TextMeshProUGUI IAPPrice;
  public Button CurrencyPurchaseButton;
  public TMPro.TextMeshProUGUI CurrencyPrice;
  public Button FirstTimeButton;

  /// <summary>
  /// These stay null until Configure calls InjectObjectRegistryDependencies, so nothing may read
  /// them before that.
  /// </summary>
  [ObjectRegistryDependency] protected IAccountService _accountService = null;
  [ObjectRegistryDependency] protected IStoreService _storeService = null;

  protected override GameObject[] _containerList { get { return new GameObject[] {ViewContainer}; } }

  public override void Configure(IArenaService data)
  {
    base.Configure(data);
    // This must come before the first use of _accountService or _storeService below.
    this.InjectObjectRegistryDependencies();

    // True when the account does not yet own this product. In that case the free-entry button
    // shows and both paid buttons are hidden.
    bool hasPurchasedFirstEvent = !_accountService.Account.HasPurchasedProduct("d087146c-8878-4b90-865c-22c939302537");

    // AddListener stacks handlers, and only Reset removes them. Calling Configure twice without
    // Reset in between would make each click run its handler twice.
    IAPurchaseButton.onClick.AddListener(OnIAPPurchase);
    CurrencyPurchaseButton.onClick.AddListener(OnCurrencyPurchase);
    FirstTimeButton.onClick.AddListener(OnFirstTime);
    IAPurchaseButton.gameObject.SetActive(!hasPurchasedFirstEvent);
    CurrencyPurchaseButton.gameObject.SetActive(!hasPurchasedFirstEvent);
    FirstTimeButton.gameObject.SetActive(hasPurchasedFirstEvent);

    Product iap = _storeService.GetProduct("f72e96da-ed0c-479a-8037-963ad27fc045");
    Product currency = _storeService.GetProduct("9d235ae5-958f-407e-b709-8e0f6b73703f");
    IAPPrice.text = _storeService.GetLocalizedPriceString(iap);
    // The currency price is truncated to a whole number, so a price of 150.9 shows as "150".
    CurrencyPrice.text = ((int)currency.NonLocalizedPrice).ToString();

    // Clearing first leaves OnBack as the only handler on BackButton.
    BackButton.onClick.RemoveAllListeners();
    BackButton.onClick.AddListener(OnBack);

    Title.text = "DRAFT TOURNAMENT";
    SubTitle.text = "WELCOME TO THE DRAFT TOURNAMENT";
    // Puts the description back at y = 0 and makes the title and subtitle fully opaque, undoing
    // the slide and fades that AnimateOut applies.
    float descX = DescriptionContainer.anchoredPosition.x;
    DescriptionContainer.anchoredPosition = new Vector2(descX, 0.0f);
    Title.color = new Color(Title.color.r, Title.color.g, Title.color.b, 1.0f);
    SubTitle.color = new Color(SubTitle.color.r, SubTitle.color.g, SubTitle.color.b, 1.0f);
  }

  /// <summary>
  /// Both fades (0.2 s) and the slide (0.5 s) are inserted at time 0, so they run together and the
  /// coroutine ends after about 0.5 s. The slide moves the description to a y equal to its own
  /// height.
  /// </summary>
  protected override IEnumerator AnimateOut()
  {
    Sequence animation = DOTween.Sequence();

    float desciptionContainerX = DescriptionContainer.anchoredPosition.x;
    animation.Insert(0.0f, Title.FadeOut(0.2f));
    animation.Insert(0.0f, SubTitle.FadeOut(0.2f));
    animation.Insert(0.0f, DescriptionContainer.DOAnchorPos(new Vector2(desciptionContainerX, DescriptionContainer.rect.height), 0.5f, false));

    yield return animation.WaitForCompletion();
  }

  /// <summary>
  /// Removes only the purchase and free-entry listeners. The handler added to BackButton is left in
  /// place.
  /// </summary>
  protected override void Reset()
  {
    base.Reset();
    
    IAPurchaseButton.onClick.RemoveAllListeners();
    CurrencyPurchaseButton.onClick.RemoveAllListeners();
    FirstTimeButton.onClick.RemoveAllListeners();
  }

  /// <summary>
  /// Sets Result to ViewType.NULL, unlike HandlePurchaseSuccess, which sets DRAFT.
  /// </summary>
  protected void OnBack()
  {
    Result = ViewType.NULL;
    Close(true);
  }

  protected void OnIAPPurchase()
  {
    // Uses the same product id whose localized price Configure shows on IAPPrice.
    StartCoroutine(ConfirmPurchase("f72e96da-ed0c-479a-8037-963ad27fc045"));
  }

  protected void OnCurrencyPurchase()
  {
    // Uses the same product id whose whole-number price Configure shows on CurrencyPrice.
    StartCoroutine(ConfirmPurchase("9d235ae5-958f-407e-b709-8e0f6b73703f"));
  }

  protected void OnFirstTime()
  {
    StartCoroutine(FirstTime());
  }

  /// <summary>
  /// The purchase starts only when the yes/no popup returns true. A false answer ends the coroutine
  /// with no effect.
  /// </summary>
  protected IEnumerator ConfirmPurchase(string productId)
  {
    ViewTracker<GenericPopupData, bool> confirmationTracker = PopupManager.Instance.Display<GenericPopupData, bool>(PopupManagerViews.GENERIC_POPUP, new GenericPopupData { YesNo = true, TitleText = "Confirm Purchase", MessageText = "Would you like to purchase admission into the Draft Tournament?" });
    yield return confirmationTracker.DialogCoroutine;

    if (confirmationTracker.DialogOutput)
      StartCoroutine(AttemptPurchase(productId));
  }

  /// <summary>
  /// The popup has no yes/no choice, so the free product is claimed whatever it returns.
  /// </summary>
  protected IEnumerator FirstTime()
  {
    ViewTracker<GenericPopupData, bool> confirmationTracker = PopupManager.Instance.Display<GenericPopupData, bool>(PopupManagerViews.GENERIC_POPUP, new GenericPopupData { YesNo = false, TitleText = "Free Pass", MessageText = "Your first time in the tournament is on us. Good luck and enjoy!" });
    yield return confirmationTracker.DialogCoroutine;

    StartCoroutine(AttemptPurchase("d087146c-8878-4b90-865c-22c939302537"));
  }

  protected IEnumerator AttemptPurchase(string productId)
  {
    // The operation is started before the popup appears and is passed in as Op, so the please-wait
    // view can follow it. Its Value is read only after that popup finishes.
    OBDALIA.Utils.IAsyncOp<PurchaseStatus> purchaseAttempt = _data.PurchaseArenaSession(productId);
    
    ViewTracker<PleaseWaitView.Input, bool> pleaseWaitTracker = PopupManager.Instance.Display<PleaseWaitView.Input, bool>(PopupManagerViews.PLEASE_WAIT_VIEW, new PleaseWaitView.Input { Title = "Please Wait", Op = purchaseAttempt });
    yield return pleaseWaitTracker.DialogCoroutine;

    if (purchaseAttempt.Value == PurchaseStatus.SUCCESSFUL)
    {
      // The tutorial step is recorded only for the free-entry product, not for either paid one.
      if (productId == "d087146c-8878-4b90-865c-22c939302537")
        _accountService.TrackTutorialStep("arena_intro");
      
      yield return StartCoroutine(HandlePurchaseSuccess());
    }
    else if (purchaseAttempt.Value == PurchaseStatus.FAILED)
      HandlePurchaseFailure();
  }
  
  protected IEnumerator HandlePurchaseSuccess()
  {
    Result = ViewType.DRAFT;
    yield return Close(false);
  }
  
  /// <summary>
  /// The view stays open after this popup, so the player can press a purchase button again.
  /// </summary>
  protected void HandlePurchaseFailure()
  {
    PopupManager.Instance.Display<GenericPopupData, bool>(PopupManagerViews.GENERIC_POPUP, new GenericPopupData { YesNo = false, TitleText = "Purchase Failed", MessageText = "An error occurred. Please try again in a moment." });
  }
}
