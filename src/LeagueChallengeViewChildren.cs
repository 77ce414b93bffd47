/*
 * Child panels of the league challenge screen, each configured from the same LeagueChallenge and
 * animated by the parent view. LCGameInfoView slides the previous opponent out and the next one
 * in. LCRewardsView sorts the reward tiers and derives the prompt and progress graph from a 30-win
 * scale. LCSeriesInfoView marks losses and the perfection state, and LCWelcomeMessage pops a
 * dismissible message box over a tint.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using OBDALIA.Renrevel.Platform;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;
using OBDALIA.NBAEngine;
using OBDALIA.NBAEngine.AI;
using OBDALIA.Utils;

public class LCGameInfoView : MonoBehaviour
{
	public RectTransform TeamContainer;
	public Image TeamBackgroundImage;
	public Image TeamLogoImage;
	public TextMeshProUGUI TeamNameText;
	public TextMeshProUGUI CompletedMessage;

	protected LeagueChallenge.Schedule.TeamConfiguration _previousTeam;
	protected LeagueChallenge.Schedule.TeamConfiguration _nextTeam;

	public LCGameInfoView() { }

	#region View Lifecycle

	public void Configure (LeagueChallenge challege)
	{
		// A complete challenge hides the team panel and shows the completed message instead.
		TeamContainer.gameObject.SetActive(!challege.IsComplete);
		CompletedMessage.gameObject.SetActive(challege.IsComplete);

		_previousTeam = challege.PreviousOpponent;
		_nextTeam = challege.NextOpponent;
	}

	public IEnumerator AnimateIn ()
	{
		// The previous opponent leaves to the left (x -600) before the next one enters from the
		// right (x 600 to 0); either step is skipped when its team is null.
		if (_previousTeam != null)
		{
			ConfigureTeamLogo(_previousTeam.Abbreviation);
			TeamContainer.anchoredPosition = Vector2.zero;
			yield return TeamContainer.DOLocalMoveX(-600, 0.5f).SetEase(Ease.InCirc).WaitForCompletion();
		}

		if (_nextTeam != null)
		{
			ConfigureTeamLogo(_nextTeam.Abbreviation);
			TeamContainer.anchoredPosition = new Vector2(600, 0);
			yield return TeamContainer.DOLocalMoveX(0, 0.5f).SetEase(Ease.OutCirc).WaitForCompletion();
		}

		yield return null;
	}

	protected void ConfigureTeamLogo (string teamAbbreviation)
	{
		var staticDataService = Registry.Find<IStaticDataService>();
		var teamData = staticDataService.FindTeam(teamAbbreviation);

		try 
		{
			// Colors[1] is the team's second colour, with 0-255 channels scaled to 0-1. On failure
			// the error is logged and the background keeps its colour, while the name and logo
			// still update.
			var secondaryColor = teamData.Colors[1];
			TeamBackgroundImage.color = new UnityEngine.Color((float)secondaryColor.R / 255.0f, (float)secondaryColor.G / 255.0f, (float)secondaryColor.B / 255.0f, 1.0f);
		}
		catch (Exception e )
		{
			Debug.LogError("The is an issue getting the secondary colour for " + teamData.FullName + "\n" + e.Message);
		}

		TeamNameText.text = teamData.Name.ToUpper();
		var teamImage = Resources.Load<Sprite>("Textures/Teams/Secondary/" + teamAbbreviation + "_secondary");
		TeamLogoImage.sprite = teamImage;
	}

	#endregion
}

public class LCRewardsView : MonoBehaviour
{
	[Serializable]
	public class RewardMarker
	{
		public TextMeshProUGUI AmountText;
		public TextMeshProUGUI ValueText;

		public RewardMarker () {}

		public void Bind (int amount, int value)
		{
			AmountText.text = amount.ToString();
			ValueText.text = value.ToString();
		}
	}

	public TextMeshProUGUI PromptText;
	public Image GraphFillBar;
	public Image GraphTip;
	public List<RewardMarker> RewardTierMarkers;

	protected List<LeagueChallenge.RewardTier> _rewardTiers;
	protected LeagueChallenge _challenge;

	public LCRewardsView () {}

	#region View Lifecycle

	public void Configure (LeagueChallenge challenge)
	{
		_challenge = challenge;
		// Markers must be set first, because ConfigurePrompt reads the _rewardTiers field stored
		// there.
		ConfigureRewardMarkers(challenge.RewardTiers);
		ConfigurePrompt(challenge.WinCount);
		ConfigureGraph(challenge.WinCount);
	}

	public IEnumerator AnimateIn ()
	{
		if (_challenge.IsComplete)
		{
			PromptText.gameObject.SetActive(false);
		}

		yield return null;
	}

	#endregion

	protected void ConfigureRewardMarkers (List<LeagueChallenge.RewardTier> rewardTiers)
	{
		// Sorts the challenge's own list in place by ascending win count, so the markers show the
		// three lowest tiers; at least three tiers and three markers are required.
		rewardTiers.Sort((LeagueChallenge.RewardTier x, LeagueChallenge.RewardTier y) => {
			return x.WinCount.CompareTo(y.WinCount);
		});

		_rewardTiers = rewardTiers;

		for (int i = 0; i < 3; i++)
		{
			var marker = RewardTierMarkers[i];
			var tier = rewardTiers[i];
			marker.Bind(tier.WinCount, tier.Value);
		}
	}

	protected void ConfigurePrompt (int winCount)
	{
		// Starts at the 30-win maximum and shrinks to the smallest positive gap to any tier above
		// winCount. Example: 7 wins with tiers at 5, 10 and 20 gives gaps 3 and 13, so the prompt
		// reads 3 WINS.
		var diffToNextTier = 30;

		foreach (var tier in _rewardTiers)
		{
			if (winCount < tier.WinCount)
			{
				diffToNextTier = Mathf.Min(diffToNextTier, tier.WinCount - winCount);
			}
		}

		// From 30 wins upward the prompt is blank; a gap of 1 uses the singular WIN.
		if (winCount < 30)
		{
			PromptText.text = "NEXT REWARD TIER IN <#00DD00>" + diffToNextTier + (diffToNextTier <= 1 ? " WIN" : " WINS");
		}
		else
		{
			PromptText.text = string.Empty;
		}
	}

	protected void ConfigureGraph (int winCount)
	{
		var fillAreaWidth = GraphFillBar.rectTransform.sizeDelta.x;
		var tipWidth = GraphTip.rectTransform.sizeDelta.x;
		var growableAreaWidth = fillAreaWidth;
		// Progress is linear over 30 wins. Example: a 300-wide bar at 10 wins puts the tip at x
		// 100, and with a 20-wide tip the fill is (100 - 20) / 300, about 0.27.
		var progressAmount = growableAreaWidth * ((float)winCount / 30f);

		// The tip's y is kept from its old anchored y.
		GraphTip.rectTransform.anchoredPosition = new Vector2(progressAmount, GraphTip.rectTransform.anchoredPosition.y);
		GraphFillBar.fillAmount = (progressAmount - tipWidth) / fillAreaWidth;
	}
}

public class LCSeriesInfoView : MonoBehaviour
{
	public TextMeshProUGUI WinCountText;
	public TextMeshProUGUI LossesTitleText;
	public Image LossCrossOne;
	public Image LossCrossTwo;
	public Image LossCrossThree;
	public TextMeshProUGUI PerfectionTitleText;
	public Image ActivePerfectionIcon;
	public UnityEngine.Color DarkGrayColor;
	public UnityEngine.Color LightGrayColor;

	public LCSeriesInfoView () {}

	#region View Lifecycle

	public void Configure (LeagueChallenge challenge)
	{
		WinCountText.text = challenge.WinCount.ToString();

		// The losses label darkens once any loss exists and the perfection label darkens only
		// while there are none; crosses appear one per loss, up to three.
		LossesTitleText.color = challenge.LossCount <= 0 ? LightGrayColor : DarkGrayColor;
		LossCrossOne.gameObject.SetActive(challenge.LossCount >= 1);
		LossCrossTwo.gameObject.SetActive(challenge.LossCount >= 2);
		LossCrossThree.gameObject.SetActive(challenge.LossCount >= 3);

		PerfectionTitleText.color = challenge.LossCount != 0 ? LightGrayColor : DarkGrayColor;
		ActivePerfectionIcon.gameObject.SetActive(challenge.LossCount == 0);
	}

	public IEnumerator AnimateIn ()
	{
		yield return null; 
	}

	#endregion
}

public class LCWelcomeMessage : MonoBehaviour
{
	public Image Tint;
	public GameObject MessageBox;
	public Button AcceptButton;

	public LCWelcomeMessage () { }

	#region Public

	public IEnumerator Show ()
	{
		// Clearing listeners first stops repeated Show calls from binding Hide more than once.
		AcceptButton.onClick.RemoveAllListeners();
        AcceptButton.onClick.AddListener(Hide);
		gameObject.SetActive(true);

		// The box starts collapsed and scales up only after the tint has faded in, because the
		// sequence runs appended steps one after another.
		MessageBox.transform.localScale = Vector3.zero;

		var animation = DOTween.Sequence();
		animation.Append(Tint.FadeIn(0.2f));
		animation.Append(MessageBox.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack));

		yield return animation.WaitForCompletion();
	}

	#endregion

	#region Protected

	protected void Hide ()
	{
		StartCoroutine(InternalHide());
	}

	protected IEnumerator InternalHide ()
	{
		var animation = DOTween.Sequence();
		animation.Append(MessageBox.transform.DOScale(Vector3.zero, 0.2f).SetEase(Ease.InExpo));
		animation.Append(Tint.FadeOut(0.2f));

		yield return animation.WaitForCompletion();
		gameObject.SetActive(false);
	}

	#endregion
}
