/*
 * Lists up to three enabled daily challenges, each with its goal progress, in a popup. Configure
 * injects the services, closes at once if there are no challenges, and otherwise fills the fixed
 * card slots. The animations only scale the panel.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using OBDALIA.Renrevel;
using OBDALIA.Renrevel.Goals;
using OBDALIA.ObjectRegistry;
using TC.Sound;
using UnityEngine;
using UnityEngine.UI;

public class DailyQuestDialog : BaseView<bool, bool>, IObjectRegistryClient {

  public RectTransform        Panel;
  public Button               BackButton;
  public Button               CloseButton;
  public DailyChallengePanel[]ChallengePanels;

  [ObjectRegistryDependency]
  private IDailyChallengeService _dailyChallengeService;

  [ObjectRegistryDependency]
  private IGoalService _goalService;

  /// <summary>
  /// The Android back button always forces this dialog closed.
  /// </summary>
  protected override bool DoesAndroidBackButtonForceClose() {
    return true;
  }

  public void OnBackArrowPressed() {
    Close();
  }

  public void OnCloseButtonPressed() {
    Close();
  }

  public override void Configure(bool data) {
    base.Configure(data);
    this.InjectObjectRegistryDependencies();
    Panel.localScale  = Vector3.zero;
    var challenges    = _dailyChallengeService.CurrentChallenges;
    // A null or empty list closes the dialog before the panels or the click blocker alpha are
    // touched.
    if (challenges == null || challenges.Length == 0) {
      Close();
      return;
    }

    // All three slots start hidden so unused ones stay off; this needs at least three panels
    // assigned.
    for (int i = 0; i < 3; i++) {
      ChallengePanels[i].gameObject.SetActive(false);
    }

    // j counts filled slots, so disabled challenges take no slot. For example, enabled, disabled,
    // enabled, enabled fills slots 0, 1 and 2 with challenges 0, 2 and 3.
    for (int i = 0, j = 0; i < challenges.Length && j < 3; i++) {
      var challenge = challenges[i];
      if (challenge.IsEnabled) {
        GoalProgress goalProgress                = _goalService.GetProgress(challenge.Goal);
        DailyChallengePanel challengePanel       = ChallengePanels[j++];
        challengePanel.gameObject.SetActive(true);
        challengePanel.SetChallenge(challenge, goalProgress);
      }
    }
    _clickBlockerAlphaOverride = 0.8F;
  }

  public override IEnumerator AnimateIn() {
    yield return Panel.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack).WaitForCompletion();
  }

  public override IEnumerator AnimateOut() {
    yield return Panel.DOScale(Vector3.zero, .3f).SetEase(Ease.InCirc).WaitForCompletion();
  }

  public override void OnDisplay(bool firstAppearance) { }
  public override void WillDestroy() { }
}
