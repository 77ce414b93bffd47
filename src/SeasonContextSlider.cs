/*
 * Fills a horizontal container with game cards around the current game of the active season or,
 * once the season is finished, slides in a rewards summary instead. Configure stores the season,
 * hides the summary and destroys the container's children; AnimateIn then builds the chosen view,
 * and AnimateOut moves out whichever one was shown. Card building first creates a group of four
 * cards around the current game and fades them in one after another. It then adds the remaining
 * cards, already visible, at their list positions, adjusting the container's pivot as it goes.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using DG.Tweening;

using CoreExtensions;
using OBDALIA.ObjectRegistry;
using OBDALIA.NBAEngine.Models;
using TC.SeasonPacks;

using Color = UnityEngine.Color;
using Object = UnityEngine.Object;
using RectTransform = UnityEngine.RectTransform;
using Resources = UnityEngine.Resources;
using Sprite = UnityEngine.Sprite;

public class SeasonContextSlider : MonoBehaviour
{
    // Components
    public RectTransform Container;
    public SeasonRewardsSummaryCard SeasonRewardsSummary;
    // Components
    protected Season _season;

    // Main Methods:
    public void Configure(Season season)
    {
        _season = season;
        // Turn Off the Summary
        SeasonRewardsSummary.gameObject.SetActive(false);
        // Clear Contained Children
        foreach (Transform child in Container)
            Destroy(child.gameObject);
    }

    public IEnumerator AnimateIn()
    {
        // Turn On/Off Defaults
        SeasonRewardsSummary.gameObject.SetActive(
            _season.SeasonFinished
        );
        Container.gameObject.SetActive(
            !_season.SeasonFinished
        );
        // Going By Mode
        if (_season.SeasonFinished)
        {
            SeasonRewardsSummary.Bind(_season);
            RectTransform rt = SeasonRewardsSummary.gameObject.GetComponent<RectTransform>();
            // The summary starts at x -750 and slides to 0 over 0.75 s; AnimateOut moves it on to
            // +750.
            rt.anchoredPosition = new UnityEngine.Vector2(
                -750,
                rt.anchoredPosition.y
            );
            // WaitForCompletion gives a yield instruction that waits until the tween completes.
            yield return rt.DOLocalMoveX(0.0F, 0.75F).SetEase(Ease.OutCirc).WaitForCompletion();
        }
        else
        {
            // Helper Class
            List<MatchIndexPair> matches = new List<MatchIndexPair>();
            int currentGameIndex = 0;
            // Based On Game Mode
            switch (_season.Mode)
            {
                case Season.ModeType.REGULAR:
                    // One entry per scheduled match, each carrying the same current match index,
                    // which RegularSeasonGameCard compares with ScheduleOrder to decide which card
                    // stays uncovered.
                    currentGameIndex = _season.RegularSeasonMatchIndex;
                    foreach (Season.Match match in _season.RegularSeasonSchedule)
                        matches.Add(new MatchIndexPair() {
                            Match = match,
                            NeededIndex = _season.RegularSeasonMatchIndex
                        });
                    break;
                // Playoff
                case Season.ModeType.PLAYOFF:
                    // In a playoff series the same match is listed once per game, with NeededIndex
                    // running 0 to GameCount - 1.
                    Season.Match littleMatch = _season.CurrentMatch;
                    currentGameIndex = littleMatch.GameIndex;
                    for (int gameIndex = 0; gameIndex < littleMatch.GameCount; ++gameIndex)
                        matches.Add(new MatchIndexPair() {
                            Match = littleMatch,
                            NeededIndex = gameIndex
                        });
                    break;
            }
            yield return StartCoroutine(
                AnimateContextCardCreation(
                    currentGameIndex, matches
                )
            );
        }
    }

    public IEnumerator AnimateOut()
    {
        if (_season.SeasonFinished)
        {
            RectTransform rt = SeasonRewardsSummary.gameObject.GetComponent<RectTransform>();
            yield return rt.DOLocalMoveX(750.0F, 0.75F).SetEase(Ease.InCirc).WaitForCompletion();
        }
        else
        {
            // Each child that has a SeasonGameCard contributes its fade-out; the rest are skipped.
            List<IEnumerator> cardOutAnimations = new List<IEnumerator>();
            foreach (Transform child in Container)
            {
                SeasonGameCard card = child.GetComponent<SeasonGameCard>();
                if (card != null)
                {
                    cardOutAnimations.Add(card.AnimateOut());
                }
            }
            yield return this.StartAndWaitForParallelExecution(cardOutAnimations);
        }
    }

    // Helper Methods:
    protected IEnumerator AnimateContextCardCreation(int currentMatchIndex, List<MatchIndexPair> matches)
    {
        // The front case covers indices 0 and 1; the back case covers only the last index (count -
        // 1).
        bool frontEndCard = currentMatchIndex < 2;
        bool backEndCard = currentMatchIndex > matches.Count - 2;
        // Let's figure out where the card is
        int totalMatches = matches.Count;
        int centerGroupCount = 4;
        // Figure out the "Cool" true center
        int trueCenterGroupStartIndex = 0;
        // With 10 matches, index 5 starts the group at 3 (cards 3–6), indices 0 and 1 start it at
        // 0, and index 9 starts it at 6. GetRange then needs at least four matches from that
        // start.
        if (currentMatchIndex > 1 && currentMatchIndex < totalMatches - 1)
            trueCenterGroupStartIndex = currentMatchIndex - 2;
        else
            trueCenterGroupStartIndex = currentMatchIndex > 1 ?
                totalMatches - 4 : 0;
        // Before we do anything we want to create a match group in the order that would be of a card
        List<SeasonGameCard> centerGroup = new List<SeasonGameCard>();
        // The centre cards are appended in order; the other cards are inserted later at their list
        // positions.
        foreach (MatchIndexPair matchPair in matches.GetRange(trueCenterGroupStartIndex, 4))
            centerGroup.Add(AddGameCard(matchPair.NeededIndex, matchPair.Match, -1));
        // Adjusting the Container (This prevents the weird bubbling side effect)
        Vector2 newPivot = Container.pivot;
        Vector2 newPosition = Container.anchoredPosition;
        newPivot.x = 0.5F;
        // Pivot x is 0 near the front and 1 at the back, keeping the current anchored position.
        // Otherwise the container is centred at the anchor.
        if (frontEndCard)
            newPivot.x = 0.0F;
        else if (backEndCard)
            newPivot.x = 1.0F;
        else
        {
            newPosition = Vector2.zero;
            newPivot.x = 0.5F;
        }
        Container.pivot = newPivot;
        Container.anchoredPosition = newPosition;
        // Display the center group
        foreach (SeasonGameCard seasonGameCard in centerGroup)
        {
            // Each fade-in starts without being awaited, with 0.1 s between starts.
            StartCoroutine(seasonGameCard.AnimateIn());
            yield return new WaitForSeconds(0.1F);
        }
        // Lets create the rest of the cards
        for (int i = 0; i < totalMatches; ++i)
        {
            // Go In Order
            bool beforeCenterGroup = i < trueCenterGroupStartIndex;
            bool withinCenterGroup = i >= trueCenterGroupStartIndex && i < trueCenterGroupStartIndex + centerGroupCount;
            if (!withinCenterGroup)
            {
                // Load a game card and push to bottom
                SeasonGameCard gameCard = AddGameCard(matches[i].NeededIndex, matches[i].Match, i);
                // Display sets alpha to 1 at once, so these cards appear without a fade.
                gameCard.Display();
                // Rearrange the pivot
                if (!backEndCard && !frontEndCard) // If we are not in the front or end, we are wresstling for consistency
                {
                    newPivot = Container.pivot;
                    if (beforeCenterGroup) // Before, Put At End
                        newPivot.x = (Container.childCount - 2.0F) / Container.childCount;
                    else // After, Put at the current game index/numberOfCards
                        newPivot.x = currentMatchIndex / (float)Container.childCount;
                    Container.pivot = newPivot;
                }
                // One card is added per frame.
                yield return null;
            }
        }
    }

    // Factory Methods:
    protected SeasonGameCard AddGameCard(int gameIndex, Season.Match match, int siblingIndex = -1)
    {
        // Create returns a configured card with alpha 0.
        SeasonGameCard card = SeasonGameCard.Create(gameIndex, match);
        card.transform.SetParent(Container);
        // SetParent keeps the world position by default, so local position and scale are reset to
        // sit the card in the container.
        card.transform.localPosition = Vector3.zero;
        card.transform.localScale = Vector3.one;
        if (siblingIndex != -1)
            card.transform.SetSiblingIndex(siblingIndex);
        return card;
    }

    // Subclass
    protected class MatchIndexPair
    {
        /// <summary>
        /// Passed to SeasonGameCard.Create as its match and game index.
        /// </summary>
        public Season.Match Match;
        public int NeededIndex;
    }
}
