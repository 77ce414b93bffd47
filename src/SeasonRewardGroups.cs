/*
 * Lays out the season rewards in one of three icon groups, sized for one, two or three rewards.
 * Bind turns each positive reward amount into icon parameters in a fixed order: coins, then
 * standard packs, then season packs. It binds them into the group whose size matches the count.
 * AnimateIn then pops the bound icons in one after another.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class SeasonRewardGroups : MonoBehaviour
{
    public SeasonRewardIcon[] SingleRewardGroup;
    public SeasonRewardIcon[] DoubleRewardGroup;
    public SeasonRewardIcon[] TripleRewardGroup;

    public Sprite CoinSprite;
    public Sprite StandardPackSprite;
    public Sprite SeasonPackSprite;

    protected Season.Rewards _seasonReward;
    protected SeasonRewardIcon[] _currentRewardGroup;

    public void Bind(Season.Rewards seasonReward)
    {
        _seasonReward = seasonReward;

        List<SeasonRewardIcon.Parameters> parameterList = new List<SeasonRewardIcon.Parameters>();

        // For example, 100 coins, no standard packs and 2 season packs give two entries, coins
        // "+100" then season packs "x2" with sheen, so the double group is used with coins in its
        // first slot.
        if (_seasonReward.CurrencyAmount > 0)
        {
            parameterList.Add(new SeasonRewardIcon.Parameters()
            {
                IconSprite = CoinSprite,
                Prefix = "+",
                Quanity = _seasonReward.CurrencyAmount,
            });
        }
        
        if (_seasonReward.StandardPackAmount > 0)
        {
            parameterList.Add(new SeasonRewardIcon.Parameters()
            {
                IconSprite = StandardPackSprite,
                Prefix = "x",
                Quanity = _seasonReward.StandardPackAmount,
            });
        }
        
        if (_seasonReward.SeasonPackAmountAmount > 0)
        {
            parameterList.Add(new SeasonRewardIcon.Parameters()
            {
                IconSprite = SeasonPackSprite,
                Prefix = "x",
                Quanity = _seasonReward.SeasonPackAmountAmount,
                Sheen = true
            });
        }

        // Each group's container is the parent of its first icon; all three are hidden so that a
        // group from an earlier Bind does not stay visible.
        SingleRewardGroup[0].gameObject.transform.parent.gameObject.SetActive(false);
        DoubleRewardGroup[0].gameObject.transform.parent.gameObject.SetActive(false);
        TripleRewardGroup[0].gameObject.transform.parent.gameObject.SetActive(false);

        // With no rewards no group is shown and _currentRewardGroup stays empty, so AnimateIn
        // has nothing to animate.
        _currentRewardGroup = new SeasonRewardIcon[0];
        if (parameterList.Count == 1)
        {
            BindIcons(SingleRewardGroup, parameterList);
        }
        else if(parameterList.Count == 2)
        {
            BindIcons(DoubleRewardGroup, parameterList);
        }
        else if(parameterList.Count == 3)
        {
            BindIcons(TripleRewardGroup, parameterList);
        }
    }

    protected void BindIcons(SeasonRewardIcon[] icons, List<SeasonRewardIcon.Parameters> parameterList)
    {
        icons[0].gameObject.transform.parent.gameObject.SetActive(true);

        for (int i = 0; i < parameterList.Count; i++)
        {
            icons[i].Bind(parameterList[i]);

            // Icons start at zero scale so that AnimateIn can grow them in.
            icons[i].transform.localScale = Vector3.zero;
        }

        _currentRewardGroup = icons;
    }

    public IEnumerator AnimateIn()
    {
        Sequence sequence = DOTween.Sequence();

        for (int i = 0; i < _currentRewardGroup.Length; i++)
        {
            // Each icon starts 0.5s after the previous one and grows for 0.75s, so three icons
            // finish at 1.75s.
            sequence.Insert(i * 0.5f, _currentRewardGroup[i].transform.DOScale(Vector3.one, 0.75f).SetEase(Ease.OutBack));
        }

        yield return sequence.WaitForCompletion();
    }
}
