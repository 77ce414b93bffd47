/*
 * Fills one challenge card with either a description-and-progress layout or a reward layout. The
 * server-message overload always shows the completed reward taken from that message, while the
 * progress overload picks the layout by IsActive.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using OBDALIA.Renrevel.Goals;
using UnityEngine.UI;
using OBDALIA.Renrevel;

public class DailyChallengePanel : MonoBehaviour {

  public GameObject DescriptionPanel;
  public GameObject RewardPanel;
  public TextMeshProUGUI TitleText;
  public TextMeshProUGUI DescriptionText;
  public TextMeshProUGUI ProgressText;
  public TextMeshProUGUI RewardText;
  public Image Icon;

  public void SetChallenge(DailyChallenge challenge, ServerMessage rewardMessage) {
    DescriptionPanel.SetActive(false);
    RewardPanel.SetActive(true);
    TitleText.text    = challenge.Name;
    RewardText.text   = string.Format("X {0}", rewardMessage.Data.GoalReward.Awards.Currencies.Common);
    ProgressText.text = "COMPLETED";
    if (challenge.Icon != null) {
      Icon.sprite = challenge.Icon;
    }
  }

  public void SetChallenge(DailyChallenge challenge, GoalProgress goalProgress) {
    DescriptionPanel.SetActive(challenge.IsActive);
    RewardPanel.SetActive(!challenge.IsActive);
    TitleText.text = challenge.Name;
    if (challenge.IsActive) {
      DescriptionText.text = challenge.Description;
      // Progress follows only the first milestone's first criterion key, in dictionary enumeration
      // order, and uses that key's first entry as the target. Both indexes assume the collections
      // are non-empty.
      List<string> keys    = new List<string>(challenge.Goal.Milestones[0].Criteria.Keys);
      string key           = keys[0];
      int goal             = challenge.Goal.Milestones[0].Criteria[key][0].Value;
      int progress         = 0;
      // Missing progress or a missing stat counts as 0; for example, a target of 5 with a stat of
      // 2 shows "2/5".
      if (goalProgress != null && goalProgress.StatValues.ContainsKey(key)) {
        progress = goalProgress.StatValues[key];
      }
      ProgressText.text    = string.Format("{0}/{1}", progress, goal);
    } else {
      RewardText.text      = string.Format("X {0}", challenge.Goal.Milestones[0].Awards.Currencies.Common);
      ProgressText.text    = "COMPLETED";
    }
    // Without an icon, the card keeps whatever sprite it already had.
    if (challenge.Icon != null) {
      Icon.sprite          = challenge.Icon;
    }
  }
}
