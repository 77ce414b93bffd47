/*
 * Chooses which season info panel to show and forwards the animation calls to it. A finished
 * season always uses the rewards panel, even in playoff mode. Otherwise, playoff mode uses the
 * playoff panel and any other mode uses the regular one.
 */
using static Season;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SeasonInfoView : MonoBehaviour
{
    public RegularSeasonInfoPanel RegularSeasonInfo;
    public PlayoffInfoPanel PlayoffInfo;
    public SeasonRewardsInfoPanel SeasonRewardsInfo;

    protected Season _season;
    protected ISeasonInfoPanel _activePanel;

    public void Configure(Season season)
    {
        _season = season;

        SeasonRewardsInfo.gameObject.SetActive(false);
        PlayoffInfo.gameObject.SetActive(false);
        RegularSeasonInfo.gameObject.SetActive(false);
        
        if(_season.SeasonFinished)
        {
            _activePanel = SeasonRewardsInfo;
        }
        else if(_season.Mode == Season.ModeType.PLAYOFF)
        {
            _activePanel = PlayoffInfo;
        }
        else
        {
            _activePanel = RegularSeasonInfo;
        }

        _activePanel.Configure(_season);
    }

    public IEnumerator AnimateIn()
    {
        // Before Configure has run there is no active panel, so the animations do nothing.
        if(_activePanel != null)
        {
            yield return StartCoroutine(_activePanel.AnimateIn());
        }
    }

    public IEnumerator AnimateOut()
    {
        if (_activePanel != null)
        {
            yield return StartCoroutine(_activePanel.AnimateOut());
        }
    }
}
