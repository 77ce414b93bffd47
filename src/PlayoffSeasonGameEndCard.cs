/*
 * Shows the result of the game just played in a playoff series, then animates the series tally
 * and, once the series is over, a WIN or LOSS stamp. Configure reads the active season and match,
 * picks a round title, sets both team logos through the inherited ConfigureTeamLogo, and shows win
 * counts that leave out the last game. AnimateIn, run afterwards as a coroutine, slides the card
 * in, reveals the full counts with a bounce and plays the series-result sequence. CreateClone
 * calls Configure right away, so the card's fields are set before AnimateIn reads them.
 */
using OBDALIA.ObjectRegistry;
using OBDALIA.NBAEngine.Models;
using TC.SeasonPacks;
using TC.Audio;
using TMPro;
using UnityEngine;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;
using Resources = UnityEngine.Resources;
using Color = UnityEngine.Color;

/// <summary>
/// The explicit IEndCard members hand the component's own transform and gameObject to the end-view
/// protocol.
/// </summary>
public class PlayoffSeasonGameEndCard : PlayoffRunMatchPanel, SeasonGameEndView.IEndCard
{
    // Components
    public Color Green;
    public TextMeshProUGUI WinLossText;
    public Image LossCover;
    public AnimationCurve LossBounce;
    // Members
    protected int _gameIndex;
    /// <summary>
    /// Set in Configure and read in AnimateIn, so Configure must run first.
    /// </summary>
    protected bool _gameWon;
    protected int _teamWins;
    protected int _opponetWins;
    protected Season.PlayoffMatch _match;

    // End Card Protocol
    Transform SeasonGameEndView.IEndCard.transform
    {
        get { return transform; }
    }
    GameObject SeasonGameEndView.IEndCard.gameObject
    {
        get { return gameObject; }
    }

    // Main Methods.
    public override void Configure(Season.PlayoffMatch match, bool isCurrent)
    {
        // Pass Parameters
        _match = match;

        // Update The Title For The Game
        Season season = Registry.Find<ISeasonsService>().ActiveSeason;
        string gameTitle;
        // One is subtracted when the match is complete: PlayoffSeasonMatchIndex 2 gives "CONF.
        // SEMIFINALS" for a complete match and "CONF. FINALS" otherwise. Any result outside 0–3,
        // or a mode other than PLAYOFF, gives "MATCH COMPLETE".
        int matchIndex = season.PlayoffSeasonMatchIndex + (!match.IsComplete ? 0 : -1);
        // Preset Playoff Titles
        if (season.Mode == Season.ModeType.PLAYOFF && matchIndex == 0)
            gameTitle = "CONF. QUARTERFINALS";
        else if (season.Mode == Season.ModeType.PLAYOFF && matchIndex == 1)
            gameTitle = "CONF. SEMIFINALS";
        else if (season.Mode == Season.ModeType.PLAYOFF && matchIndex == 2)
            gameTitle = "CONF. FINALS";
        else if (season.Mode == Season.ModeType.PLAYOFF && matchIndex == 3)
            gameTitle = "THE FINALS";
        else
            gameTitle = "MATCH COMPLETE";
        GameTitle.text = gameTitle;

        // Update Teams
        _gameIndex = _match.GameIndex - 1;
        // Strict comparison, so equal scores count as not won.
        _gameWon = match.TeamScore(_gameIndex) > _match.OpponentScore(_gameIndex);
        // Load Player Team
        IStaticDataService staticService = Registry.Find<IStaticDataService>();
        Team playerTeam = staticService.FindTeam(match.Team);
        Team opponentTeam = staticService.FindTeam(match.Opponent);
        // Enable and Disable Main Modes
        UpcomingMatchBackground.gameObject.SetActive(false);
        PastMatchBackground.gameObject.SetActive(false);
        CurrentMatchBackground.gameObject.SetActive(true);
        // Updating Covering objects
        LossCover.gameObject.SetActive(false);
        WinLossText.gameObject.SetActive(false);
        // Updating Player Teams
        ConfigureTeamLogo(playerTeam, PlayerBackground, PlayerTeamLogo);
        // Updating Opponent Team
        ConfigureTeamLogo(opponentTeam, OpponentBackgroundImage, OpponentLogoImage);
        // Updating Previous Wins
        TeamWins.gameObject.SetActive(true);
        OpponentWins.gameObject.SetActive(true);
        // Element 0 is read as the team's wins and element 1 as the opponent's.
        int[] winInformation = match.NumberOfWins();
        _teamWins = winInformation[0];
        _opponetWins = winInformation[1];
        // The side that won this game is first shown one lower: with 3 team wins, 1 opponent win
        // and the game won, the texts read "2" and "1". AnimateIn later writes the full counts.
        TeamWins.text = (_teamWins + (_gameWon ? -1 : 0)).ToString();
        OpponentWins.text = (_opponetWins + (_gameWon ? 0 : -1)).ToString();
    }

    public override IEnumerator AnimateIn()
    {
        RectTransform rt = base.gameObject.GetComponent<RectTransform>();
        // The card starts 600 units right of its resting x and tweens to local x 0 over 0.3 s.
        rt.anchoredPosition = new Vector2(
            600,
            rt.anchoredPosition.y
        );
        Tween slideIn = rt.DOLocalMoveX(0.0F, 0.3F).SetEase(Ease.OutCubic);
        yield return slideIn.WaitForCompletion();
        // Preparation for next animation stage
        TextMeshProUGUI winsText = !_gameWon ? OpponentWins : TeamWins;
        Color color = !_gameWon ? Red : Green;
        // The full counts are written here, so the increment appears at the moment the bounce
        // starts.
        TeamWins.text = _teamWins.ToString();
        OpponentWins.text = _opponetWins.ToString();
        // Victory Bounce
        Sequence winsEffect = DOTween.Sequence();
        // The punch and the colour flash all start at time 0: the colour reaches red or green in
        // 0.25 s and returns to gray over the next 0.25 s, within the 0.5 s punch.
        winsEffect.Insert(
            0.0F,
            winsText.rectTransform.DOPunchScale(
                Vector3.one * 1.5F, 0.5F, 1, 1.0F
            )
        );
        winsEffect.Insert(
            0.0F,
            DOTween.To(
                () => winsText.color,
                x => winsText.color = x,
                color,
                0.25F
            )
        );
        winsEffect.Insert(
            0.25F,
            DOTween.To(
                () => winsText.color,
                x => winsText.color = x,
                Gray,
                0.25F
            )
        );
        yield return winsEffect.WaitForCompletion();
        // Check To See If Won
        if (_match.IsComplete)
        {
            // Display Main
            WinLossText.gameObject.SetActive(true);
            // The stamp follows the series result in _match.Win, not _gameWon, which covers only
            // the last game.
            WinLossText.text = !_match.Win ? "LOSS" : "WIN";
            WinLossText.color = !_match.Win ? Red : Green;
            // Loss Animation
            Image fadeImage;
            if (_match.Win)
            {
                Sequence winEffect = DOTween.Sequence();
                // The stamp starts at zero scale so it can grow into view.
                WinLossText.rectTransform.localScale = Vector3.zero;
                // It grows to 1.2 while spinning a full turn about y, both starting at 0.25 s;
                // Append then scales it back to 1 after both end, about 0.95 s in total.
                winEffect.Insert(
                    0.25F,
                    WinLossText.rectTransform
                        .DOScale(Vector3.one * 1.2F, 0.5F)
                        .SetEase(Ease.OutCirc)
                );
                winEffect.Insert(
                    0.25F,
                    WinLossText.rectTransform
                        .DOLocalRotate(
                            new Vector3(0.0F, -360.0F, 0.0F),
                            0.5F,
                            RotateMode.LocalAxisAdd
                        )
                        .SetEase(Ease.OutQuart)
                );
                winEffect.Append(
                    WinLossText.rectTransform
                        .DOScale(Vector3.one, 0.2F)
                        .SetEase(Ease.InCirc)
                );
                yield return winEffect.WaitForCompletion();
                // After a series win the past-match background fades in over the team's tally;
                // after a loss the loss cover is used with the opponent's tally.
                fadeImage = PastMatchBackground;
                winsText = TeamWins;
            }
            else
            {
                // The text starts at local z -1000 and moves to 0 over 0.5 s using the LossBounce
                // curve as its easing.
                WinLossText.rectTransform.localPosition = new Vector3(0.0F, 0.0F, -1000.0F);
                yield return WinLossText.rectTransform
                    .DOLocalMoveZ(0.0F, 0.5F)
                    .SetEase(LossBounce)
                    .WaitForCompletion();
                fadeImage = LossCover;
                winsText = OpponentWins;
            }
            // Animate Win/Loss Letter and Cover
            fadeImage.gameObject.SetActive(true);
            Sequence letterEffect = DOTween.Sequence();
            // A copy of the stamp colour with alpha 0, so the stamp fades out while the cover
            // fades in.
            Color suffixFadeColor = WinLossText.color;
            suffixFadeColor.a = 0.0F;
            // All three tweens start at 0.25 s and last 0.5 s.
            letterEffect.Insert(
                0.25F,
                DOTween.To(
                    () => WinLossText.color,
                    x => WinLossText.color = x,
                    suffixFadeColor,
                    0.5F
                )
            );
            letterEffect.Insert(
                0.25F,
                fadeImage.FadeIn(0.5F)
            );
            // The chosen tally turns red whether the series was won or lost.
            letterEffect.Insert(
                0.25F,
                DOTween.To(
                    () => winsText.color,
                    x => winsText.color = x,
                    Red,
                    0.5F
                )
            );
            yield return letterEffect.WaitForCompletion();
        }
    }

    public override IEnumerator AnimateOut()
    {
        // Nothing to animate; this only waits one frame.
        yield return null;
    }

    // Factory Methods:
    public static PlayoffSeasonGameEndCard CreateClone(Season.Match match)
    {
        // Instantiate Clone
        PlayoffSeasonGameEndCard clone = ObjMgr
            .InstantiateResource("Prefabs/DialogUI/Seasons/Misc/PlayoffSeasonGameCardGameEnd")
            .GetComponent<PlayoffSeasonGameEndCard>();
        // The match is cast to PlayoffMatch and configured as current before the card is returned.
        clone.Configure((Season.PlayoffMatch)match, true);
        return clone;
    }
}
