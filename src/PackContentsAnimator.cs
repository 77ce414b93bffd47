/// <summary>
/// Lays out pooled card views for an opened pack and wires up their taps and flip counting. Start
/// links each pooled object's PackContentsItem to the shared tap callback and the flip counter, and
/// routes its tap handler's SingleTap to OnCardTapped. SetCards resolves the references through the
/// deck service, binds matching pool views in reference order and configures their items. OpenPack
/// then tweens the active views into a ring around this transform. Call SetCards before OpenPack,
/// since the spread reads the views and references it fills, and ClearOldCards hides every pool
/// object and resets the opened count.
/// </summary>
public class PackContentsAnimator : UnityEngine.MonoBehaviour, OBDALIA.ObjectRegistry.IObjectRegistryClient
{
    /// <summary>
    /// Filled by InjectObjectRegistryDependencies in Awake; SetCards needs it to resolve card
    /// instances.
    /// </summary>
    [OBDALIA.ObjectRegistry.ObjectRegistryDependency]
    protected IDeckService _deckService;

    public UnityEngine.GameObject Prefab;

    private float spacingFromCenter = 1f;

    private float scale = 1f;

    /// <summary>
    /// Angle in radians added to every card's ring angle, read from rotationOffsetCurve at the
    /// reference count when the spread starts.
    /// </summary>
    private float rotationOffset;

    public UnityEngine.AnimationCurve spacingCurve;

    public UnityEngine.AnimationCurve scaleCurve;

    public UnityEngine.AnimationCurve rotationOffsetCurve;

    /// <summary>
    /// Player views are taken by running index as player references match, so this pool must hold
    /// at least as many objects as matched player cards in one pack; ActionCardPool works the same
    /// way for action cards.
    /// </summary>
    public UnityEngine.GameObject[] PlayerCardPool;

    public UnityEngine.GameObject[] ActionCardPool;

    /// <summary>
    /// References from the latest SetCards; their count, including any that failed to resolve,
    /// selects the rotation offset.
    /// </summary>
    private System.Collections.Generic.List<CardReference> _cardReferences = new System.Collections.Generic.List<CardReference>();

    /// <summary>
    /// Bound views in the order of newCards; this order sets each card's place on the ring and is
    /// searched to map a tap back to its view.
    /// </summary>
    private System.Collections.Generic.List<ICardView> _activeCardViews = new System.Collections.Generic.List<ICardView>();

    /// <summary>
    /// Holds each item's OnTapped, added in Start, plus any outside subscribers; every tap is sent
    /// to all of them.
    /// </summary>
    private System.Action<ICardView> _cardTapCallback;

    /// <summary>
    /// Counts items that flipped to face-up since the last ClearOldCards, raised through each
    /// item's OnFlipped.
    /// </summary>
    public int NumberOfCardsOpened { get; protected set; }

    /// <summary>
    /// Builds a fresh list on each read, so changing it does not change the active views.
    /// </summary>
    public System.Collections.Generic.List<UnityEngine.GameObject> CardGameObjects
    {
        get
        {
            System.Collections.Generic.List<UnityEngine.GameObject> list;
            list = new System.Collections.Generic.List<UnityEngine.GameObject>();

            foreach (ICardView cardView in this._activeCardViews)
            {
                list.Add(((UnityEngine.Component)cardView.transform).gameObject);
            }

            return list;
        }
    }

    /// <summary>
    /// Subscribers get the tapped view, or null when the tap matches no active view.
    /// </summary>
    public event System.Action<ICardView> CardTapCallback
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        add
        {
            this._cardTapCallback = (System.Action<ICardView>)System.Delegate.Combine(this._cardTapCallback, value);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        remove
        {
            this._cardTapCallback = (System.Action<ICardView>)System.Delegate.Remove(this._cardTapCallback, value);
        }
    }

    public void Awake()
    {
        // Must run before SetCards uses _deckService; Unity calls Awake before Start.
        OBDALIA.ObjectRegistry.ObjectRegistryExtensions.InjectObjectRegistryDependencies((OBDALIA.ObjectRegistry.IObjectRegistryClient)this);
    }

    private void Start()
    {
        int i;
        UnityEngine.GameObject card;
        PackContentsItem item;

        // Walks both pools as one index range; with 3 player and 2 action objects, i 0 to 2 reads
        // PlayerCardPool and i 3 and 4 read ActionCardPool at i - 3.
        for (i = 0; i < this.PlayerCardPool.Length + this.ActionCardPool.Length; i++)
        {
            card = null;

            if (i < this.PlayerCardPool.Length)
            {
                card = this.PlayerCardPool[i];
            }
            else
            {
                card = this.ActionCardPool[i - this.PlayerCardPool.Length];
            }

            item = card.GetComponent<PackContentsItem>();

            // Objects with no PackContentsItem take no part in taps or flip counting.
            if (null == item)
            {
                continue;
            }

            // Removing an equal delegate before adding it keeps one subscription per item if this
            // wiring runs again; OnFlipped below does the same.
            _cardTapCallback = (System.Action<ICardView>)System.Delegate.Remove(_cardTapCallback, new System.Action<ICardView>(item.OnTapped));
            _cardTapCallback = (System.Action<ICardView>)System.Delegate.Combine(_cardTapCallback, new System.Action<ICardView>(item.OnTapped));
            item.OnFlipped -= new System.Action(IncrementCardsFlipped);
            item.OnFlipped += new System.Action(IncrementCardsFlipped);
            item.Handler.SingleTap += new System.Action<EventHandler, UnityEngine.EventSystems.PointerEventData>(this.OnCardTapped);
        }
    }

    public void SetCards(CardReference[] newCards)
    {
        // Clearing first stops views and references from an earlier pack from carrying over.
        ClearOldCards();
        this._cardReferences.AddRange((System.Collections.Generic.IEnumerable<CardReference>)newCards);
        var actionCardInstances = this._deckService.GetActionCardInstances(this._cardReferences.ToArray());
        var playerCardInstances = this._deckService.GetPlayerCardInstances(this._cardReferences.ToArray());
        // Every reference whose id matches a resolved instance is removed, duplicates included;
        // whatever remains had no model and is logged.
        var cardReferences = System.Linq.Enumerable.ToList<CardReference>((System.Collections.Generic.IEnumerable<CardReference>)newCards);

        foreach (OBDALIA.NBAEngine.Models.ActionCardInstance card in actionCardInstances)
        {
            cardReferences.RemoveAll((System.Predicate<CardReference>)(x => x.CardId == card.Card.Id));
        }

        foreach (OBDALIA.NBAEngine.Models.PlayerCardInstance card in playerCardInstances)
        {
            cardReferences.RemoveAll((System.Predicate<CardReference>)(x => x.CardId == card.Card.Id));
        }

        foreach (CardReference cardReference in cardReferences)
        {
            UnityEngine.Debug.LogError((object)("Could not find card model for id [" + cardReference.CardId + "]"));
        }

        int playerIndex = 0;
        int actionIndex = 0;

        // A reference binds only when it equals the next unused instance's first id, so instances
        // must come back in the same relative order as newCards; references [P1, A1, P2] bind
        // player pool 0, action pool 0, then player pool 1. A reference matching neither takes no
        // slot.
        for (int k = 0; k < newCards.Length; k++)
        {
            CardReference cardReference2 = newCards[k];
            ICardView cardView = null;

            // Player cards are tried first, so a reference that matches both the next player and
            // the next action instance binds as a player.
            if (playerCardInstances != null && playerIndex < playerCardInstances.Length && string.Compare(playerCardInstances[playerIndex].CardIds[0], cardReference2.CardId) == 0)
            {
                PlayerCardView component = this.PlayerCardPool[playerIndex].GetComponent<PlayerCardView>();
                cardView = (ICardView)component;
                // The bound data comes from DataCache by reference id, not from the resolved
                // instance.
                OBDALIA.NBAEngine.Models.PlayerCard card2 = TC.Data.DataCache.Find<OBDALIA.NBAEngine.Models.PlayerCard>(cardReference2.CardId);
                component.Bind((OBDALIA.NBAEngine.Models.IPlayerCardData)card2, false);
                playerIndex++;
            }
            else if (actionCardInstances != null && actionIndex < actionCardInstances.Length && string.Compare(actionCardInstances[actionIndex].CardIds[0], cardReference2.CardId) == 0)
            {
                ActionCardView component2 = this.ActionCardPool[actionIndex].GetComponent<ActionCardView>();
                cardView = component2;
                OBDALIA.NBAEngine.Models.ActionCard card3 = TC.Data.DataCache.Find<OBDALIA.NBAEngine.Models.ActionCard>(cardReference2.CardId);
                component2.Bind(card3, false);
                actionIndex++;
            }

            if (cardView != null)
            {
                this._activeCardViews.Add(cardView);
                PackContentsItem component3 = ((UnityEngine.Component)cardView.transform).gameObject.GetComponent<PackContentsItem>();
                // Resets the item's flip state and points it at this view's tap handler and id.
                component3.Configure(cardView, cardReference2.CardId);
            }
        }
    }

    public void ClearOldCards()
    {
        this._activeCardViews.Clear();
        this._cardReferences.Clear();
        // Hides every pool object, used or not; AnimateSpreadCo shows only the active ones.
        System.Linq.Enumerable.ToList<UnityEngine.GameObject>((System.Collections.Generic.IEnumerable<UnityEngine.GameObject>)this.PlayerCardPool).ForEach((System.Action<UnityEngine.GameObject>)(x => x.SetActive(false)));
        System.Linq.Enumerable.ToList<UnityEngine.GameObject>((System.Collections.Generic.IEnumerable<UnityEngine.GameObject>)this.ActionCardPool).ForEach((System.Action<UnityEngine.GameObject>)(x => x.SetActive(false)));
        this.NumberOfCardsOpened = 0;
    }

    public void OpenPack()
    {
        // Returns at once; the cards move over the next half second.
        this.StartCoroutine(this.AnimateSpreadCo());
    }

    private System.Collections.IEnumerator AnimateSpreadCo()
    {
        this.rotationOffset = this.rotationOffsetCurve.Evaluate((float)this._cardReferences.Count);
        // Spacing and scale always use the curve value at 5, whatever the card count.
        this.spacingFromCenter = this.spacingCurve.Evaluate(5f);
        this.scale = this.scaleCurve.Evaluate(5f);
        float duration = 0.5f;
        int i = 0;

        while (i < this._activeCardViews.Count)
        {
            ICardView card = this._activeCardViews[i];
            card.transform.localPosition = UnityEngine.Vector3.zero;
            card.transform.localRotation = UnityEngine.Quaternion.identity;
            ((UnityEngine.Component)card.transform).gameObject.SetActive(true);
            card.transform.localScale = UnityEngine.Vector3.one;
            // Spaces cards evenly on a full circle; with 5 cards, i = 2 gives 2/5 × 2π ≈ 2.513 rad
            // plus the offset.
            float rotation = (float)i / (float)this._activeCardViews.Count * 6.28318548f + this.rotationOffset;
            // Cards at index 1 and 4 sit 0.3 higher than the plain circle.
            float extraY = (i == 1 || i == 4) ? 0.3f : 0f;
            UnityEngine.Vector3 pos = this.transform.position;
            // The target is in world space around this object's position, and z keeps the card's
            // current world z after its local reset above.
            UnityEngine.Vector3 newPos = new UnityEngine.Vector3(pos.x + this.spacingFromCenter * UnityEngine.Mathf.Cos(rotation), this.transform.position.y + extraY + this.spacingFromCenter * UnityEngine.Mathf.Sin(rotation), card.transform.position.z);
            UnityEngine.Vector3 newScale = UnityEngine.Vector3.one * this.scale;
            global::DG.Tweening.TweenSettingsExtensions.SetEase<global::DG.Tweening.Tweener>(global::DG.Tweening.ShortcutExtensions.DOMove(card.transform, newPos, duration, false), global::DG.Tweening.Ease.OutExpo);
            global::DG.Tweening.TweenSettingsExtensions.SetEase<global::DG.Tweening.Tweener>(global::DG.Tweening.ShortcutExtensions.DOScale(card.transform, newScale, duration), global::DG.Tweening.Ease.OutExpo);
            // Set at once rather than tweened, while the move and scale tweens run.
            card.transform.localRotation = UnityEngine.Quaternion.Euler(-90f, 0f, 0f);
            ViewDynamics.EnableGlowEffect(card, ViewDynamics.CardViewGlowEffects.Gold);
            i++;
        }

        // Callers of OpenPack do not wait on this; it only ends the coroutine after the tween
        // time.
        yield return new UnityEngine.WaitForSeconds(duration);
    }

    private void IncrementCardsFlipped()
    {
        this.NumberOfCardsOpened++;
    }

    private void OnCardTapped(EventHandler handler, UnityEngine.EventSystems.PointerEventData data)
    {
        if (null == _cardTapCallback)
        {
            return;
        }

        // Matches by transform; if the tapped handler belongs to no active view, card is null and
        // is still passed on.
        ICardView card = this._activeCardViews.Find((System.Predicate<ICardView>)(x => handler.transform == x.transform));

        _cardTapCallback(card);
    }
}
