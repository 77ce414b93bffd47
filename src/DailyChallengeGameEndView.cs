/*
 * Shows a completed daily challenge and its reward after a game. Configure prepares the panel at
 * zero scale with transparent instructions. AnimateIn pops the panel in over 0.5 seconds and then
 * fades the instructions in over the next 0.5. AnimateOut slides the panel away.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using OBDALIA.Renrevel;
using OBDALIA.ObjectRegistry;
using TC.Sound;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DailyChallengeGameEndView : BaseView<DailyChallengeGameEndView.Input, bool> {

  public class Input {
    public DailyChallenge Challenge;
    public ServerMessage  RewardMessage;
  }

  public RectTransform        Panel;
  public DailyChallengePanel  ChallengePanel;
  public TextMeshProUGUI      Description;
  public TextMeshProUGUI      Instructions;

  public override void Configure(Input data) {
    base.Configure(data);
    ClickAnywhereToClose = true;
    Panel.localScale     = Vector3.zero;
    // Uses the reward-message overload, which always shows the completed layout.
    ChallengePanel.SetChallenge(_data.Challenge, _data.RewardMessage);
    Description.text     = _data.Challenge.Description.ToUpper();
    // Only alpha is cleared, so AnimateIn can restore the same colour at full opacity.
    Instructions.color   = new Color(Instructions.color.r, Instructions.color.g, Instructions.color.b, 0.0F);
  }

  public override IEnumerator AnimateIn() {
    var animateInSequence = DOTween.Sequence();
    var newColor          = Instructions.color;
    newColor.a            = 1.0F;
    animateInSequence.Insert(0.0F, Panel.DOScale(Vector3.one, 0.5F).SetEase(Ease.OutBack));
    animateInSequence.Insert(0.5F, DOTween.To(() => Instructions.color, x => Instructions.color = x, newColor, 0.5F));
    yield return animateInSequence.WaitForCompletion();
  }

  public override IEnumerator AnimateOut() {
    yield return Panel.DOLocalMoveX(-700.0F, 0.5F).SetEase(Ease.InCirc).WaitForCompletion();
    // An extra quarter-second pause follows the slide before the animation finishes.
    yield return new WaitForSeconds(0.25F);
  }

  public override void OnDisplay(bool firstAppearance) {}

  public override void WillDestroy() {}

}
