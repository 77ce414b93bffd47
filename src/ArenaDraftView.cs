/*
 * Arena draft screen. Configure wires the buttons, hands CardChoices the OnCardChosen callback,
 * loads the current decks and picks the starting deck tab. OnDisplay shows the first round and
 * slides the draft ribbon in. Each chosen card switches to the matching deck and runs the
 * rejected-card animation alongside the service call that records the pick. The card is then added
 * to the deck view and the next round is generated. When no round remains, the view closes,
 * returning STATUS if the session's decks are complete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CoreExtensions;
using DG.Tweening;
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;
using UnityEngine;
using Color = UnityEngine.Color;
using UnityEngine.UI;
using static ArenaSession.Draft;
using OBDALIA.NBAEngine.Models;

public class ArenaDraftView : ArenaMiniView
{
    public GameObject           ViewContainer2D;
    public GameObject           ViewContainer3D;
    
    public ArenaDraftCardChoices CardChoices;
    public ArenaDraftDeck       DeckView;
   
    public TMPro.TextMeshProUGUI DraftIndex;

    public Button               PlayerDeckButton;
    public TMPro.TextMeshProUGUI  PlayerDeckButtonText;
    public Button               ActionDeckButton;
    public TMPro.TextMeshProUGUI  ActionDeckButtonText;

    public Color                Gray;
    public RectTransform        DraftRibbon;
    
    public RectTransform        ConstructionContainer;
    public RectTransform        CardChoiceUIContainer;
    public RectTransform        DeckUIContainer;
    
    protected override GameObject[] _containerList
    {
        // Both the 2D and the 3D containers belong to this view.
        get { return new GameObject[] { ViewContainer2D, ViewContainer3D }; }
    }
    
    public override void Configure(IArenaService data)
    {
        base.Configure(data);

        this.BackButton.onClick.AddListener(OnBack);
        this.PlayerDeckButton.onClick.AddListener(OnPlayerDeck);
        this.ActionDeckButton.onClick.AddListener(OnActionDeck);

        CardChoices.Setup(OnCardChosen);
        
        DeckView.Setup(_data.ActiveArenaSession.PlayerDeck, _data.ActiveArenaSession.ActionDeck);

        Title.text = "THE DRAFT";
        SubTitle.text = string.Empty;
        
        // Offsets the ribbon by its own height. OnDisplay and AnimateOut tween its y between 0 and
        // this value.
        DraftRibbon.anchoredPosition = new Vector2(DraftRibbon.anchoredPosition.x, DraftRibbon.sizeDelta.y);
        
        // Choices start half the construction width to the left and decks half the width to the
        // right. For example, 800 wide gives -400 and 400, and AnimateIn slides both to 0.
        CardChoiceUIContainer.anchoredPosition = new Vector2(-ConstructionContainer.rect.width/2, CardChoiceUIContainer.anchoredPosition.y);
        DeckUIContainer.anchoredPosition = new Vector2(ConstructionContainer.rect.width/2, DeckUIContainer.anchoredPosition.y);

        var playerAudit = new PlayerCardDeckAudit(_data.ActiveArenaSession.PlayerDeck);
        var actionAudit = new ActionCardDeckAudit(_data.ActiveArenaSession.ActionDeck);
        // When exactly one deck is full, the other deck is shown. When both or neither are full,
        // the player deck is shown.
        if (playerAudit.DeckFull && !actionAudit.DeckFull)
        {
            DeckView.ShowActionDeck();
        }
        else if(actionAudit.DeckFull && !playerAudit.DeckFull)
        {
            DeckView.ShowPlayerDeck();
        }
        else
        {
            DeckView.ShowPlayerDeck();
        }
    }

    protected override IEnumerator AnimateIn()
    {
        var animation = DOTween.Sequence();
        animation.Insert(0, Title.FadeIn());
        animation.Insert(0, WhiteBar.DOColor(new Color(0.8f, 0.8f, 0.8f), 0.2f));
        animation.Insert(0, CardChoiceUIContainer.DOAnchorPos(new Vector2(0, CardChoiceUIContainer.anchoredPosition.y),0.5f));
        animation.Insert(0, DeckUIContainer.DOAnchorPos(new Vector2(0, DeckUIContainer.anchoredPosition.y),0.5f));
        yield return animation.WaitForCompletion();
    }

    protected override IEnumerator AnimateOut()
    {
        var animation = DOTween.Sequence();
        animation.Insert(0, Title.FadeOut());
        animation.Insert(0, WhiteBar.DOColor(_whiteBarOriginalColor, 0.2f));

        animation.Insert(0, DraftRibbon.DOAnchorPos(new Vector2(DraftRibbon.anchoredPosition.x, DraftRibbon.sizeDelta.y), 0.5f));

        animation.Insert(0, CardChoiceUIContainer.DOAnchorPos(new Vector2(-ConstructionContainer.rect.width/2, CardChoiceUIContainer.anchoredPosition.y),0.5f));
        animation.Insert(0, DeckUIContainer.DOAnchorPos(new Vector2(ConstructionContainer.rect.width/2, DeckUIContainer.anchoredPosition.y),0.5f));
        yield return animation.WaitForCompletion();
    }

    /// <summary>
    /// Removes the deck-button listeners that Configure added. The base call clears the back
    /// button.
    /// </summary>
    protected override void Reset()
    {
        base.Reset();
        this.PlayerDeckButton.onClick.RemoveAllListeners();
        this.ActionDeckButton.onClick.RemoveAllListeners();
    }

    protected void OnBack()
    {
        // NULL is the result for leaving the draft. ArenaMainController loads the main menu unless
        // its Views list maps NULL to a view.
        Result = ArenaMiniView.ViewType.NULL;
        Close(true);
    }

    protected override void OnDisplay(bool firstAppearance)
    {
        ShowNextDraftRound();
        DraftRibbon.DOAnchorPos(new Vector2(DraftRibbon.anchoredPosition.x, 0),0.5f);
    }

    protected void OnCardChosen(Card card, List<Card> rejectedCards)
    {
        StartCoroutine(OnCardChosenCo(card, rejectedCards));
    }

    protected IEnumerator OnCardChosenCo(Card card, List<Card> rejectedCards)
    {
        if(card is PlayerCard)
        {
            DeckView.ShowPlayerDeck();
        }

        if(card is ActionCard)
        {
            DeckView.ShowActionDeck();
        }

        // Both the rejected-card animation and the service call must finish before the chosen card
        // is added locally, so the deck view only changes once the pick has been recorded.
        yield return this.StartAndWaitForParallelExecution(
            new List<IEnumerator>()
            {
                CardChoices.AnimateOutRejected(),
                InternalAddCardAPICall(card, rejectedCards),
            });

        DeckView.AddCard(card, false);
        yield return StartCoroutine(CardChoices.AnimateOutChosen());
        yield return StartCoroutine(DeckView.AnimateInNewCard());

        // Each pick ends by starting the next round, which loops until GenerateRound returns null.
        ShowNextDraftRound();
    }

    protected void ShowNextDraftRound()
    {
        var nextRound = GenerateRound(_data.ActiveArenaSession);
        if(nextRound != null)
        {
            DraftIndex.text = nextRound.Index.ToString();
            CardChoices.ConfigureChoices(nextRound);
            StartCoroutine(CardChoices.AnimateInChoices());

            var playerAudit = new PlayerCardDeckAudit(_data.ActiveArenaSession.PlayerDeck);
            var actionAudit = new ActionCardDeckAudit(_data.ActiveArenaSession.ActionDeck);
            // This check has no else, so when both decks or neither are full, the tab chosen in
            // OnCardChosenCo stays.
            if(playerAudit.DeckFull && !actionAudit.DeckFull)
            {
                DeckView.ShowActionDeck();
            }
            else if(actionAudit.DeckFull && !playerAudit.DeckFull)
            {
                DeckView.ShowPlayerDeck();
            }
        }
        else
        {
            // If the decks are not complete, Result keeps whatever value it already has, and the
            // view still closes.
            if(_data.ActiveArenaSession.CompleteDecks)
            {
                Result = ArenaMiniView.ViewType.STATUS;
            }
            Close();
        }
    }

    public void OnPlayerDeck()
    {
        // The selected tab turns red with white text, and the other tab turns white with gray
        // text. OnActionDeck does the reverse.
        PlayerDeckButton.image.color = Color.red;
        PlayerDeckButtonText.color = Color.white;
        ActionDeckButton.image.color = Color.white;
        ActionDeckButtonText.color = Gray;

        DeckView.ShowPlayerDeck();
    }

    public void OnActionDeck()
    {
        PlayerDeckButton.image.color = Color.white;
        PlayerDeckButtonText.color = Gray;
        ActionDeckButton.image.color = Color.red;
        ActionDeckButtonText.color = Color.white;

        DeckView.ShowActionDeck();
    }

    protected IEnumerator InternalAddCardAPICall(Card card, List<Card> rejectedCards)
    {
        // Holds this coroutine until the service's AddCard finishes, so the parallel wait in
        // OnCardChosenCo covers the server call.
        yield return this.WaitFor(_data.AddCard(card, rejectedCards));
    }
}
