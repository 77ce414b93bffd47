/*
 * Arena screen that shows the active session's player deck and action deck side by side. Configure
 * loads both decks into DeckView and pushes the two deck containers apart by half the width of
 * DecksContainer. AnimateIn slides both containers to x = 0 while the title fades in. AnimateOut
 * slides them back out. Back returns STATUS, so ArenaMainController moves on to the status screen.
 */
using System.Collections;
using DG.Tweening;
using OBDALIA.ObjectRegistry;
using UnityEngine;

public class ArenaDeckView : ArenaMiniView
{
    public GameObject           ViewContainer2D;
    public ArenaDraftDeck       DeckView;
    
    public RectTransform        DecksContainer;
    public RectTransform        PlayerDeckUIContainer;
    public RectTransform        ActionDeckUIContainer;

    /// <summary>
    /// Lists the one object the base MiniView treats as this view's content.
    /// </summary>
    protected override GameObject[] _containerList
    {
        get { return new GameObject[] { ViewContainer2D }; }
    }
    
    public override void Configure(IArenaService data)
    {
        base.Configure(data);

        this.BackButton.onClick.AddListener(OnBack);

        DeckView.Setup(_data.ActiveArenaSession.PlayerDeck, _data.ActiveArenaSession.ActionDeck);
        
        DeckView.PlayerSlotContainer.SetActive(true);
        DeckView.ActionSlotContainer.SetActive(true);

        Title.text = "TOURNAMENT DECK";
        SubTitle.text = string.Empty;
        
        // The containers start half a width out to each side. For example, a 1000-wide
        // DecksContainer puts the player deck at x -500 and the action deck at x 500.
        PlayerDeckUIContainer.anchoredPosition = new Vector2(-DecksContainer.rect.width/2, PlayerDeckUIContainer.anchoredPosition.y);
        ActionDeckUIContainer.anchoredPosition = new Vector2(DecksContainer.rect.width/2, ActionDeckUIContainer.anchoredPosition.y);
    }

    protected override IEnumerator AnimateIn()
    {
        var animation = DOTween.Sequence();
        animation.Insert(0, Title.FadeIn());
        animation.Insert(0, WhiteBar.DOColor(new Color(0.8f, 0.8f, 0.8f), 0.2f));
        animation.Insert(0, PlayerDeckUIContainer.DOAnchorPos(new Vector2(0, PlayerDeckUIContainer.anchoredPosition.y),0.5f));
        animation.Insert(0, ActionDeckUIContainer.DOAnchorPos(new Vector2(0, ActionDeckUIContainer.anchoredPosition.y),0.5f));
        yield return animation.WaitForCompletion();
    }

    protected override IEnumerator AnimateOut()
    {
        var animation = DOTween.Sequence();
        animation.Insert(0, Title.FadeOut());
        // Restores the colour that ArenaMiniView.Configure saved before AnimateIn greyed the bar.
        animation.Insert(0, WhiteBar.DOColor(_whiteBarOriginalColor, 0.2f));
        animation.Insert(0, PlayerDeckUIContainer.DOAnchorPos(new Vector2(-DecksContainer.rect.width/2, PlayerDeckUIContainer.anchoredPosition.y),0.5f));
        animation.Insert(0, ActionDeckUIContainer.DOAnchorPos(new Vector2(DecksContainer.rect.width/2, ActionDeckUIContainer.anchoredPosition.y),0.5f));
        yield return animation.WaitForCompletion();
    }
    
    protected void OnBack()
    {
        Result = ArenaMiniView.ViewType.STATUS;
        Close();
    }

    protected override void OnDisplay(bool firstAppearance){}
}
