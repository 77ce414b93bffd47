/*
 * Shows the season store screen. Configure injects the services, hooks up the buttons and looks up
 * the cached products to decide which purchase buttons appear. A button starts a coroutine that
 * confirms through a popup, then calls the seasons service with a product id while a please-wait
 * popup follows the operation. On success the view sets _toSeason and pushes the season view. From
 * then on its own tweens are skipped and OnDisplay closes it. A player who has not recorded the
 * season_intro tutorial step sees only the first-season button, whose purchase records that step.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using OBDALIA.ObjectRegistry;
using DG.Tweening;
using TC.Data;
using System.Collections.Generic;
using TMPro;
using OBDALIA.NBAEngine;
using OBDALIA.Contests;

public class SeasonPurchaseView : BaseView<bool, bool> {
    /// <summary>
    /// Product id for the real-money season purchase. It is looked up in DataCache for its
    /// localized price label and passed to PurchaseSeason.
    /// </summary>
    const string SEASON_IAP_ID = "83944230-9f27-4223-b6a9-29b3d749b5ed";
    /// <summary>
    /// Product id for buying a season with in-game currency. Its label shows the product's
    /// non-localized price, not a store-localized string.
    /// </summary>
    const string SEASON_CURRENCY_ID = "d0d0dfe4-3adc-444c-81e7-504e246d9d65";

    public CanvasGroup 		Panel;
	public Button 			BackButton;
	public Button			IAPPurchaseButton;
	public Button			CurrencyPurchaseButton;
	public Button			FirstTimeButton;
	public RectTransform	CoinIconGroup;
	public RectTransform	ClassicPackGroup;
	public RectTransform	SeasonPackGroup;
	public TextMeshProUGUI	IapPriceLabel;
	public TextMeshProUGUI 	CurrencyPriceLabel;

	[ObjectRegistryDependency]
	protected ISeasonsService		_seasonsService;

	[ObjectRegistryDependency]
	protected IAccountService		_accountService;

	[ObjectRegistryDependency]
	protected IStoreService			_storeService;

	/// <summary>
	/// Set once a purchase succeeds and the season view is pushed. It makes AnimateIn and
	/// AnimateOut skip their tweens and makes OnDisplay close this view.
	/// </summary>
	bool							_toSeason;

    public override void Configure(bool data) {
        base.Configure(data);

        _clickBlockerAlphaOverride = 0f;

		// Dependencies must be injected before _accountService is read on the next line.
		Registry.InjectDependencies(this);
		// True while the season_intro step is not yet recorded; AttemptPurchase records it only
		// after the first-season product succeeds.
		bool introTutorialStep = !_accountService.CheckTutorialStep( "season_intro" );

		IAPPurchaseButton.onClick.AddListener(OnIAPPurchase);
		CurrencyPurchaseButton.onClick.AddListener(OnCurrencyPurchase);
		FirstTimeButton.onClick.AddListener(OnFirstTime);

		// A missing product leaves its label untouched and hides its button below.
		Product product = DataCache.Find<Product>(SEASON_IAP_ID);	
		if (product != null){
			IapPriceLabel.text = _storeService.GetLocalizedPriceString(product);
		}

		Product currencyProduct	= DataCache.Find<Product>(SEASON_CURRENCY_ID);	
		if (currencyProduct != null){
			CurrencyPriceLabel.text = currencyProduct.NonLocalizedPrice.ToString();
		}

		// Example: a new player (introTutorialStep true) sees only FirstTimeButton, while a
		// returning player sees each paid button whose product was found in the cache.
		IAPPurchaseButton.gameObject.SetActive( !introTutorialStep && product != null );
		CurrencyPurchaseButton.gameObject.SetActive( !introTutorialStep && currencyProduct != null );
		FirstTimeButton.gameObject.SetActive( introTutorialStep );

		BackButton.onClick.AddListener(OnBack);

		// Start hidden and collapsed so AnimateIn can fade and scale from zero.
		Panel.alpha = 0f;
		CoinIconGroup.localScale = Vector3.zero;
		ClassicPackGroup.localScale = Vector3.zero;
		SeasonPackGroup.localScale = Vector3.zero;
    }

	/// <summary>
	/// Panel fades over 0 to 0.25 s, then the three groups scale with overshoot starting at 0.25,
	/// 0.5 and 0.75 s, so the sequence ends at 1.5 s.
	/// </summary>
	public override IEnumerator AnimateIn() {
		if (!_toSeason){
			var animation = DOTween.Sequence();
			animation.Insert(0f, Panel.DOFade(1f, 0.25f));
			animation.Insert(0.25f, CoinIconGroup.DOScale(Vector3.one, 0.60f).SetEase(Ease.OutBack));
			animation.Insert(0.50f, ClassicPackGroup.DOScale(Vector3.one, 0.60f).SetEase(Ease.OutBack));
			animation.Insert(0.75f, SeasonPackGroup.DOScale(Vector3.one, 0.75f).SetEase(Ease.OutBack));
			yield return animation.WaitForCompletion();
		} else {
			// After a purchase the view stays invisible under the pushed season view.
			Panel.alpha = 0f;
		}
	}

	public override IEnumerator AnimateOut(){
		if (!_toSeason){
			yield return Panel.DOFade(0f, 0.25f).WaitForCompletion();
		}
	}

	/// <summary>
	/// When displayed with _toSeason set, the view closes at once instead of showing the store
	/// again.
	/// </summary>
	public override void OnDisplay(bool firstAppearance) {
		if ( _toSeason ){
			Close ();
		}
	}

    public override void WillDestroy() {

    }

	protected void OnBack(){
		Close();
	}

	protected void OnIAPPurchase(){
		StartCoroutine(ConfirmPurchase(SEASON_IAP_ID));
	}

	protected void OnCurrencyPurchase(){
		StartCoroutine(ConfirmPurchase(SEASON_CURRENCY_ID));
	}

	protected void OnFirstTime(){
		StartCoroutine(FirstTime());
	}

	/// <summary>
	/// Only a yes answer leads to AttemptPurchase; a no ends the coroutine with nothing changed.
	/// </summary>
	protected IEnumerator ConfirmPurchase(string productId){		
		var confirmationTracker = PopupManager.Instance.Display<GenericPopupData, bool>(PopupManagerViews.GENERIC_POPUP, new GenericPopupData {
            YesNo = true,
            TitleText = "Confirm Purchase",
            MessageText = "Would you like to purchase a season?"
        });

		yield return confirmationTracker.DialogCoroutine;

		if (confirmationTracker.DialogOutput) {
			StartCoroutine(AttemptPurchase(productId));
		}
	}

	/// <summary>
	/// The popup offers no yes/no choice, so the first-season purchase runs once it is dismissed,
	/// whatever it returns.
	/// </summary>
	protected IEnumerator FirstTime(){		
		var confirmationTracker = PopupManager.Instance.Display<GenericPopupData, bool>(PopupManagerViews.GENERIC_POPUP, new GenericPopupData {
            YesNo = false,
            TitleText = "Free Pass",
            MessageText = "Your first season is on us. Good luck and enjoy!"
        });

		yield return confirmationTracker.DialogCoroutine;

		StartCoroutine(AttemptPurchase(INTRO_TUT_PRODUCT_ID));
	}

	/// <summary>
	/// Product id for the first-season purchase; the season_intro step is recorded only when this
	/// id succeeds.
	/// </summary>
	const string INTRO_TUT_PRODUCT_ID = "df964a97-4ab4-474f-a61a-a0a22068aaa9";
	protected IEnumerator AttemptPurchase(string productId){
		var seasonTeam = _accountService.GetTeam();

		// The operation is handed to the please-wait popup, and its Value is read only after that
		// popup finishes.
		var purchaseAttempt = _seasonsService.PurchaseSeason(productId, seasonTeam.Abbreviation);

		var pleaseWaitTracker = PopupManager.Instance.Display<PleaseWaitView.Input, bool>(PopupManagerViews.PLEASE_WAIT_VIEW, new PleaseWaitView.Input { 
			Title = "Please Wait",
			Op = purchaseAttempt 
		});

		yield return pleaseWaitTracker.DialogCoroutine;

		// Statuses other than SUCCESSFUL and FAILED show nothing and leave the store open.
		if (purchaseAttempt.Value == PurchaseStatus.SUCCESSFUL) {
			if( productId == INTRO_TUT_PRODUCT_ID ){
				_accountService.TrackTutorialStep ( "season_intro" );
			}

			HandlePurchaseSuccess ();
		} else if (purchaseAttempt.Value == PurchaseStatus.FAILED) {
			HandlePurchaseFailure();
		}
	}

	protected void HandlePurchaseSuccess(){
		// Set before pushing so that the animation methods and OnDisplay treat the store as done.
		_toSeason = true;
		PushView<SeasonView.Input, bool>(DialogManagerViews.SEASON_VIEW, new SeasonView.Input(), false);
	}

	protected void HandlePurchaseFailure(){
		PopupManager.Instance.Display<GenericPopupData, bool>(PopupManagerViews.GENERIC_POPUP, new GenericPopupData {
            YesNo = false,
            TitleText = "Purchase Failed",
            MessageText = "An error occurred. Please try again in a moment."
        });
	}
}
