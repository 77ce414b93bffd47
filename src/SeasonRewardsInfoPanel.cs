/*
 * Panel for collecting a finished season's rewards. Configure stores the season and re-arms the
 * collect button, and the panel slides in from the right and out to the left. Collecting asks the
 * seasons service for the reward while the button shrinks and the logo pulses. A non-null result
 * is bound to the reward groups and revealed. A null result restores the button and logo and shows
 * an error popup.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using OBDALIA.ObjectRegistry;
using UnityEngine.UI;
using TC.Data;
using CoreExtensions;

public class SeasonRewardsInfoPanel : MonoBehaviour, ISeasonInfoPanel {
	public SeasonRewardGroups RewardGroups;
	public Button CollectButton;
	public Image LogoBackground;
	public Image Logo;

	protected Season _season;

	public void Configure(Season season) {
		_season = season;

		CollectButton.gameObject.SetActive(true);
		// Listeners are cleared first so repeated Configure calls leave a single handler.
		CollectButton.onClick.RemoveAllListeners();
		CollectButton.onClick.AddListener(OnCollectReward);
	}

	public IEnumerator AnimateIn() {
		gameObject.SetActive(true);

		RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
		// Placed 750 units to the right, then slid to x = 0.
		rectTransform.anchoredPosition = new Vector2(750f, rectTransform.anchoredPosition.y);

		var fadeIn = rectTransform.DOLocalMoveX(0, .75f).SetEase(Ease.OutCirc);
		yield return fadeIn.WaitForCompletion();
	}

	public IEnumerator AnimateOut() {
		var fadeOut = gameObject.GetComponent<RectTransform>().DOLocalMoveX(-750f, .75f).SetEase(Ease.InCirc);
		yield return fadeOut.WaitForCompletion();
	}

	protected void OnCollectReward() {
		StartCoroutine(HandleRewardCollection());
	}

	protected IEnumerator HandleRewardCollection() {
		// Disabled so a second tap cannot send another reward request; it is re-enabled only on
		// failure.
		CollectButton.interactable = false;

		var rewardOp = Registry.Find<ISeasonsService>().RewardSeason();

		yield return CollectButton.transform.DOScale(Vector3.zero, 1f).SetEase(Ease.InBack).WaitForCompletion();

		// Loops back and forth forever (-1) until killed after the operation completes.
		var logoBounce = Logo.rectTransform.DOScale(Vector3.one * 1.10f, .5f).SetLoops(-1, LoopType.Yoyo);
		yield return this.WaitFor(rewardOp);

		logoBounce.Kill();
		if (rewardOp.Value != null) {
			RewardGroups.Bind(rewardOp.Value);
			LogoBackground.DOFade(0, .75f);
			yield return Logo.transform.DOScale(Vector3.zero, 1f).SetEase(Ease.InBack).WaitForCompletion();
			StartCoroutine(RewardGroups.AnimateIn());
		} else {
			CollectButton.interactable = true;
			Logo.rectTransform.DOScale(Vector3.one, .5f);
			yield return CollectButton.transform.DOScale(Vector3.one, 1f).SetEase(Ease.OutBack).WaitForCompletion();
			PopupManager.Instance.Display<GenericPopupData, bool>(PopupManagerViews.GENERIC_POPUP, new GenericPopupData {
                YesNo = false,
                TitleText = "Reward Failed",
                MessageText = "An error occurred. Please try again in a moment."
            });

		}

	}
}
