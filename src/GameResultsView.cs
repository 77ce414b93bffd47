/*
 * Shows the end-of-game results popup from a GameResultsPopupData. Configure fills in the outcome
 * text and both users' score rows. For non-casual games it also sets the rank label and sets the
 * star icons to their previous state. AnimateIn scales the view up, and on a win it spawns dancers
 * first. OnDisplay then runs on first appearance only: it plays win or loss audio and starts
 * coroutines that animate the stars to the new count and count the reward up.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TC.Data;
using TC.Module;
using OBDALIA.ObjectRegistry;
using UnityEngine;

public class GameResultsView : BaseView<GameResultsPopupData, bool> {
    [System.Serializable]
    public class UserSummaryUIGroup {
        public UnityEngine.UI.Image TeamLogo;

        public TMPro.TextMeshProUGUI ScoreLabel;
        public TMPro.TextMeshProUGUI UserNameLabel;
    }

    public TMPro.TextMeshProUGUI SummaryLabel;
    public List<StarIcon> StarIcons;
    public TMPro.TextMeshProUGUI RankLabel;
    public UserSummaryUIGroup User1UIGroup;
    public UserSummaryUIGroup User2UIGroup;

    public TMPro.TextMeshProUGUI RewardLabel;

    public GameObject Fireworks;
    public GameObject DancersPrefab;
    /// <summary>
    /// Spawned on a win under this view's parent, not under the view itself, so it has to be
    /// destroyed explicitly in WillDestroy.
    /// </summary>
    private GameObject _dancers;

    public override IEnumerator AnimateIn() {
        // Starts from zero scale so the DOScale tween below grows the view from nothing.
        this.gameObject.transform.localScale = Vector3.zero;

        // The null check keeps repeated AnimateIn calls from spawning a second set of dancers.
        if (_data.ClientWon && _dancers == null) {
            _dancers = Instantiate(DancersPrefab);
            _dancers.transform.SetParent(transform.parent, false);
            // As first sibling under a UI parent it renders behind its later siblings, this view
            // included; the one-second wait lets it show before the popup grows in.
            _dancers.transform.SetAsFirstSibling();
            yield return new WaitForSeconds(1.0f);
        }

        yield return this.gameObject.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack).WaitForCompletion();
    }

    public override IEnumerator AnimateOut() {
        Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.BUTTONCLICK);
        yield return gameObject.transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InExpo).WaitForCompletion();
    }

    public override void Configure(GameResultsPopupData data) {
        base.Configure(data);

        ClickAnywhereToClose = true;

        // Zero offsets put the rect's edges on its anchors; scale is set back to one here, though
        // AnimateIn later starts it from zero.
        RectTransform rect = (RectTransform)transform;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
        rect.localScale = Vector3.one;

        string resultLabel = string.Empty;
        // Concession only changes the text when the client won; a loss reads the same either way.
        if (Data.ClientWon) {
            if (Data.LoserConceded) {
                resultLabel = "OPPONENT CONCEDES";
            } else {
                resultLabel = "YOU  WIN";
            }
        } else {
            resultLabel = "YOU  LOSE";
        }
        SummaryLabel.text = resultLabel;

        ConfigureUserUIGroup(User1UIGroup, _data.User1Summary);
        ConfigureUserUIGroup(User2UIGroup, _data.User2Summary);

        if (_data.IsCasualGame == false)
        {
            RankLabel.text = "RANK " + data.Rank.ToString();
            // The rank label shows at once only when rank is unchanged; AnimateStars reveals it on
            // a rank change.
            RankLabel.gameObject.SetActive(_data.Rank == _data.PreviousRank);
            ConfigureStars();
        }

        // Fireworks stay hidden until OnDisplay turns them on for a win.
        Fireworks.SetActive(false);
    }

    /// <summary>
    /// Trims StarIcons to the star count of the progression entry for the current rank. It then
    /// shows each remaining icon filled or empty from the previous star count, so AnimateStars can
    /// animate from the old state to the new one.
    /// </summary>
    protected void ConfigureStars() {
        PvpProgression pvpProg = null;
        // Linear search for the first entry whose Rank matches; with no match the icon list is
        // left untouched.
        PvpProgression[] children = DataCache.Find<PvpProgression>().ToArray();
        foreach (PvpProgression prog in children) {
            if (prog.Rank == _data.Rank) {
                pvpProg = prog;
                break;
            }
        }

        if (pvpProg != null) {
            int totalCount = StarIcons.Count;
            // Walks backward so removing an icon never shifts indices still to visit; e.g. 5 icons
            // with Stars = 3 removes indices 4 and 3, leaving 3.
            for (int i = totalCount - 1; i >= pvpProg.Stars; --i) {
                StarIcon star = StarIcons[i];

                StarIcons.Remove(star);
                Destroy(star.gameObject);
            }
        }

        // If the rank number went up, every icon starts empty; otherwise the previous star count
        // is kept. E.g. PreviousStarCount 2 going from rank 4 to 5 gives all empty, while 5 to 4
        // or an unchanged rank fills icons 0 and 1.
        int animateStarBackCount = _data.PreviousStarCount;
        if (_data.PreviousRank != _data.Rank) {
            if (_data.Rank <= _data.PreviousRank) {
                animateStarBackCount = _data.PreviousStarCount;
            } else {
                animateStarBackCount = 0;
            }
        }

        for (int i = 0; i < StarIcons.Count; ++i) {
            if (i < animateStarBackCount) {
                StarIcons[i].ShowStar();
            } else {
                StarIcons[i].ShowEmpty();
            }
        }
    }

    /// <summary>
    /// Fills one user's score and name; the logo is assigned only when a team id is present, so an
    /// empty id leaves whatever image the group already had.
    /// </summary>
    protected void ConfigureUserUIGroup(UserSummaryUIGroup uiGroup, GameResultsPopupData.UserSummaryData summaryData) {
        uiGroup.ScoreLabel.text = summaryData.TeamScore.ToString();
        uiGroup.UserNameLabel.text = summaryData.Username;

        if (!string.IsNullOrEmpty(summaryData.TeamId)) {
            TeamImage.AssignTeamLogoToImage(uiGroup.TeamLogo, summaryData.TeamId);
        }
    }

    public override void OnDisplay(bool firstAppearance) {
        // Sounds, fireworks and the star and reward animations run once, on the first appearance
        // only.
        if (firstAppearance == false) {
            return;
        }

        if (this._data.ClientWon) {
            this.Fireworks.SetActive(true);
            Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.WIN);
            Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.CROWDCHEER1, 0.2f);
            Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.CROWDCHEER2, 1.0f);
            Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.CROWDCHEER3, 2.0f);
        }
        else {
            Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.CROWDBOO1);
            Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.CROWDBOO2,1.0f);
        }


        if (_data.IsCasualGame == false)
        {
            // The counter starts at zero; AnimateReward counts it up only when the reward is
            // positive.
            RewardLabel.text = "0";
            if (_data.RewardAmount > 0)
            {
                StartCoroutine(AnimateReward());
            }

            StartCoroutine(AnimateStars());
        }
    }

    /// <summary>
    /// After one second, animates in every empty icon below StarCount and animates out every filled
    /// icon at or above it, then reveals the reward and rank labels. A lower new rank number fades
    /// the rank label in over one second; a higher one shrinks it from five times size while fading
    /// in over half a second; an equal rank leaves it as is.
    /// </summary>
    private IEnumerator AnimateStars() {
        yield return new WaitForSeconds(1.0f);

        for (int i = 0; i < this._data.StarCount; ++i) {
            StarIcon star = StarIcons[i];
            if (star.IsEmpty()) {
                star.AnimateIn();
            }
        }

        for (int i = this._data.StarCount; i < StarIcons.Count; ++i) {
            StarIcon star = StarIcons[i];
            if (star.IsEmpty() == false) {
                star.AnimateOut();
            }
        }

        RewardLabel.gameObject.SetActive(true);
        RankLabel.gameObject.SetActive(true);
        if (_data.PreviousRank > _data.Rank) {
            RankLabel.FadeIn(1.0f);
        }
        else if (_data.Rank > _data.PreviousRank) {
            RankLabel.transform.localScale = Vector3.one * 5.0f;

            RankLabel.transform.DOScale(Vector3.one, 0.5f);
            RankLabel.FadeIn(0.5f);
        }

    }

    /// <summary>
    /// Counts the label from 1 to RewardAmount, one step per 0.2-second pop from 1.2 times size
    /// back to normal, so 50 takes about ten seconds; N0 adds the current culture's group
    /// separators, e.g. 1,000.
    /// </summary>
    private IEnumerator AnimateReward() {
        int total = _data.RewardAmount;

        for (int i = 1; i <= total; ++i) {
            RewardLabel.text = i.ToString("N0");

            RewardLabel.gameObject.transform.localScale = Vector3.one * 1.2f;

            var tween = RewardLabel.gameObject.transform.DOScale(Vector3.one, 0.2f);
            yield return tween.WaitForCompletion();
        }
    }

    public override void WillDestroy() {
        // Removes the dancers spawned by AnimateIn, if any.
        if (_dancers != null) {
            Destroy(_dancers);
        }
    }
}
