/*
 * Fills a play-by-play row with random values for both users; nothing here reads game data.
 */
using TC.Module;
using UnityEngine;
using UnityEngine.UI;

public class PlayByPlayRow : MonoBehaviour {
    [System.Serializable]
    public class UserInfo {
        public Image Background;
        public Image PlayerImage;
        public Image ActionImage;
        public TMPro.TextMeshProUGUI ActionCost;
        public Image ScoreBackground;
        public TMPro.TextMeshProUGUI ScoredPoints;

        public void Configure() {
            // The action is 0 or 1, so the action image and cost show about half the time.
            int action = Random.Range(0, 2); // Random.Range (inclusive, exclusive)
            ActionImage.gameObject.SetActive(action == 0);
            ActionCost.gameObject.SetActive(action == 0);
            if (action == 0) {
                // Cost ranges from 1 to 6; the points below range from 0 to 14, and each user's
                // side is rolled independently.
                ActionCost.text = Random.Range(1, 7).ToString();
            }

            int points = Random.Range(0, 15);
            ScoredPoints.text = ("+" + points);
        }
    }

    public UserInfo User1Info;
    public UserInfo User2Info;

    public void Configure() {
        User1Info.Configure();
        User2Info.Configure();
    }
}
