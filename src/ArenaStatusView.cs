/*
 * Drives the draft tournament status screen for the active arena session. Configure wires the
 * buttons, gives the session to the win, loss and trophy panels, and moves the description and
 * control containers away from their resting places. AnimateIn slides them into view before the
 * trophy appears, and AnimateOut removes the trophy first and then slides them back. Whether play
 * and retire or reward is shown depends on whether the session is finished, and this is refreshed
 * after a retirement. The screen is left by setting Result and calling Close.
 */
using System.Collections;
using OBDALIA.ObjectRegistry;
using UnityEngine;
using UnityEngine.UI;
using OBDALIA.Renrevel.Multiplayer;
using DG.Tweening;
using CoreExtensions;

public class ArenaStatusView : ArenaMiniView {

  public GameObject                        ViewContainer2D;
  public GameObject                        ViewContainer3D;
  public RectTransform                     DescriptionContainer;
  public RectTransform                     MainControlsContainer;

  public Button                            ViewDeckButton;
  public Button                            PlayButton;
  public Button                            RetireButton;
  public Button                            RewardButton;

  public ArenaStatusWinPanel               WinPanel;
  public ArenaStatusLossPanel              LossPanel;
  public ArenaStatusTrophyPanel            TrophyPanel;

  /// <summary>
  /// Gives both the 2D and 3D containers to the base view through this override.
  /// </summary>
  protected override GameObject[] _containerList {
    get { return new GameObject[] { ViewContainer2D, ViewContainer3D }; }
  }

  public override void Configure(IArenaService data) {
    base.Configure(data);
    BackButton.onClick.AddListener(OnBack);
    ViewDeckButton.onClick.AddListener(OnViewDeck);
    PlayButton.onClick.AddListener(OnPlay);
    RetireButton.onClick.AddListener(OnRetire);
    RewardButton.onClick.AddListener(OnReward);
    WinPanel.Configure(data.ActiveArenaSession);
    LossPanel.Configure(data.ActiveArenaSession);
    TrophyPanel.Configure(data.ActiveArenaSession);
    Title.text    = "DRAFT TOURNAMENT";
    SubTitle.text = "CHALLENGE OTHER PLAYERS AND SEE HOW YOUR DECK HOLDS UP!";
    // Only y changes: the description starts raised by its own height and the main controls at y
    // -630. AnimateOut returns them to these same positions.
    var desciptionContainerX = DescriptionContainer.anchoredPosition.x;
    DescriptionContainer.anchoredPosition = new Vector2(desciptionContainerX, DescriptionContainer.rect.height);
    MainControlsContainer.anchoredPosition = new Vector2(0.0F, -630.0F);
  }

  /// <summary>
  /// Play and retire show only while the run is unfinished, and reward only once it is finished.
  /// </summary>
  protected override IEnumerator AnimateIn() {
    PlayButton.gameObject.SetActive(!_data.ActiveArenaSession.Finished);
    RetireButton.gameObject.SetActive(!_data.ActiveArenaSession.Finished);
    RewardButton.gameObject.SetActive(_data.ActiveArenaSession.Finished);
    var animation = DOTween.Sequence();
    var desciptionContainerX = DescriptionContainer.anchoredPosition.x;
    animation.Insert(0.0F, Title.FadeIn(0.2F));
    animation.Insert(0.0F, SubTitle.FadeIn(0.2F));
    // The controls start 0.25 seconds after the description, so the sequence runs 1 second before
    // the trophy panel's own animation begins.
    animation.Insert(0.0F, DescriptionContainer.DOAnchorPos(new Vector2(desciptionContainerX, 0.0F), 0.75F).SetEase(Ease.OutExpo));
    animation.Insert(0.25F, MainControlsContainer.DOAnchorPos(new Vector2(0.0F, -500.0F), 0.75F).SetEase(Ease.OutExpo));
    yield return animation.WaitForCompletion();
    yield return StartCoroutine(TrophyPanel.AnimateIn());
  }

  protected override IEnumerator AnimateOut() {
    var desciptionContainerX = DescriptionContainer.anchoredPosition.x;
    // The trophy shrinks fully before the rest slides away, which reverses the order used in
    // AnimateIn.
    yield return StartCoroutine(TrophyPanel.AnimateOut());
    var animation = DOTween.Sequence();
    animation.Insert(0.0F, Title.FadeOut(0.2F));
    animation.Insert(0.0F, SubTitle.FadeOut(0.2F));
    animation.Insert(0.0F, DescriptionContainer.DOAnchorPos(new Vector2(desciptionContainerX, DescriptionContainer.rect.height), 0.5F).SetEase(Ease.InExpo));
    animation.Insert(0.0F, MainControlsContainer.DOAnchorPos(new Vector2(0.0F, -630.0F), 0.5F).SetEase(Ease.InExpo));
    yield return animation.WaitForCompletion();
  }

  protected override void Reset() {
    base.Reset();
    ViewDeckButton.onClick.RemoveAllListeners();
    PlayButton.onClick.RemoveAllListeners();
    RetireButton.onClick.RemoveAllListeners();
    RewardButton.onClick.RemoveAllListeners();
  }

  protected void OnBack() {
    // Back closes with ViewType.NULL and passes true to Close, while the deck button reports
    // ViewType.DECK and passes false.
    Result = ViewType.NULL;
    Close(true);
  }

  protected void OnViewDeck() {
    Result = ViewType.DECK;
    Close(false);
  }

  protected void OnPlay() {
    // Matchmaking receives the session's action and player decks, and the returned tracker is not
    // waited on here.
    FindOppPopupData popupData = new FindOppPopupData(GameType.ARENA);
    popupData.ActionDeck       = _data.ActiveArenaSession.ActionDeck;
    popupData.PlayerDeck       = _data.ActiveArenaSession.PlayerDeck;
    DialogManager.Instance.Display<FindOppPopupData, bool>(DialogManagerViews.FINDING_OPPONENT_VIEW, popupData);
  }

  protected void OnRetire() {
    StartCoroutine(RetireCo());
  }

  protected IEnumerator RetireCo() {
    GenericPopupData popupData     = new GenericPopupData();
    popupData.TitleText            = "Retire";
    popupData.MessageText          = "Would you like to retire? Retiring will end your tournament run now with your current progress.";
    popupData.YesNo                = true;
    var confirmationTracker        = PopupManager.Instance.Display<GenericPopupData, bool>(PopupManagerViews.GENERIC_POPUP, popupData);
    // Waits for the yes/no answer; answering no does nothing.
    yield return confirmationTracker.DialogCoroutine;
    if (confirmationTracker.DialogOutput) {
      var retireOp = _data.RetireArena();
      // The buttons are refreshed only after the retire operation has been waited on, so Finished
      // is read after it has run.
      yield return this.WaitFor(retireOp);
      PlayButton.gameObject.SetActive(!_data.ActiveArenaSession.Finished);
      RetireButton.gameObject.SetActive(!_data.ActiveArenaSession.Finished);
      RewardButton.gameObject.SetActive(_data.ActiveArenaSession.Finished);
    }
  }

  protected void OnReward() {
    StartCoroutine(RewardCo());
  }

  protected IEnumerator RewardCo() {
    // Disabling the button blocks repeat taps while the reward request, started on the next line,
    // is pending. The button shrinks over 1 second alongside that request.
    RewardButton.interactable = false;
    var rewardOp = Registry.Find<IArenaService>().RewardArena();
    yield return RewardButton.transform.DOScale(Vector3.zero, 1.0F).SetEase(Ease.InExpo).WaitForCompletion();
    // The please-wait popup is given the reward operation to track.
    var pleaseWaitTracker = PopupManager.Instance.Display<PleaseWaitView.Input, bool>(
      PopupManagerViews.PLEASE_WAIT_VIEW, 
      new PleaseWaitView.Input { Title = "Please Wait", Op = rewardOp }
    );
    yield return pleaseWaitTracker.DialogCoroutine;
    // A non-null reward shows the rewards view and, once that view closes, leaves with
    // ViewType.NULL. Otherwise the button is re-enabled and grown back, and an error popup is
    // shown without waiting on it.
    if (rewardOp.Value != null) {
      var viewTracker = PopupManager.Instance.Display<ArenaRewardsView.Input, bool>(
        PopupManagerViews.ARENA_REWARDS_VIEW,
      new ArenaRewardsView.Input { Reward = rewardOp.Value }
      );
      yield return viewTracker.DialogCoroutine;
      Result = ViewType.NULL;
      Close(true);
    } else {
      RewardButton.interactable = true;
      yield return RewardButton.transform.DOScale(Vector3.one, 1.0F).SetEase(Ease.OutBack).WaitForCompletion();
      PopupManager.Instance.Display<GenericPopupData, bool>(
        PopupManagerViews.GENERIC_POPUP,
        new GenericPopupData { YesNo = false, TitleText = "Reward Failed", MessageText = "An error occurred. Please try again in a moment." }
      );
    }
  }


}
