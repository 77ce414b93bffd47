/// <summary>
/// Drives one pooled card's flip in an opened pack and reports the first flip to face-up. Configure
/// binds the view and id, clears the flip state, takes the card's tap handler and deletes any burst
/// effect left from an earlier flip. OnTapped ignores taps for other views; a face-down card starts
/// FlipCardCo, while a flipped card opens the full card popup once the tutorial step has been seen.
/// FlipCardCo rotates the card and dips it along z, stretching the first phase for rarer cards,
/// then adds a tinted glow and a burst effect halfway. When the rotation ends it turns taps back on
/// and sets Flipped, which fires OnFlipped.
/// </summary>
public class PackContentsItem : UnityEngine.MonoBehaviour
{
    private ICardView _cardView;

    /// <summary>
    /// Replaced in Configure with the card's own EventHandler; OnEnable and FlipCardCo toggle its
    /// TapEnabled.
    /// </summary>
    public EventHandler Handler;

    private string _cardId;

    private bool _flipped;

    private System.Action _onFlipped;

    private float rotateAmount;

    private float rotateIntroDuration;

    private float rotateOutroDuration;

    private global::DG.Tweening.Ease rotateIntroEase;

    private global::DG.Tweening.Ease rotateOutroEase;

    private float translateDuration;

    private float translateDelay;

    private float globalTimeScale;

    /// <summary>
    /// Largest multiplier on the rarity-scaled durations, reached at rarity 6 or above.
    /// </summary>
    private float rarityMaxDurationScale;

    /// <summary>
    /// Rarities below this get no duration scaling.
    /// </summary>
    private int minRarityToScale;

    /// <summary>
    /// Values above zero replace the card's rarity; -1 keeps the real one.
    /// </summary>
    private int rarityOverride;

    /// <summary>
    /// How far the card moves along local z before returning.
    /// </summary>
    private float translateDelta;

    private global::DG.Tweening.Ease translateEase1;

    private global::DG.Tweening.Ease translateEase2;

    public bool Flipped
    {
        get
        {
            return this._flipped;
        }
        private set
        {
            // OnFlipped fires only on a change from false to true; setting true again or setting
            // false raises nothing.
            bool flag = value && value != this._flipped;

            if (flag && null != _onFlipped)
            {
                _onFlipped();
            }

            this._flipped = value;
        }
    }

    public event System.Action OnFlipped
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        add
        {
            _onFlipped = (System.Action)global::System.Delegate.Combine(_onFlipped, value);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        remove
        {
            _onFlipped = (System.Action)global::System.Delegate.Remove(_onFlipped, value);
        }
    }

    /// <summary>
    /// Sets the fixed tuning for the flip timing and rarity scaling.
    /// </summary>
    public PackContentsItem()
        : base()
    {
        this.rotateAmount = 90f;
        this.rotateIntroDuration = 0.5f;
        this.rotateOutroDuration = 0.5f;
        this.rotateIntroEase = global::DG.Tweening.Ease.InBack;
        this.rotateOutroEase = global::DG.Tweening.Ease.OutBack;
        this.translateDuration = 0.6f;
        this.translateDelay = 0.25f;
        this.globalTimeScale = 1f;
        this.rarityMaxDurationScale = 2.5f;
        this.minRarityToScale = 4;
        this.rarityOverride = -1;
        this.translateDelta = 0.9f;
        this.translateEase1 = global::DG.Tweening.Ease.InBack;
        this.translateEase2 = global::DG.Tweening.Ease.OutBounce;
    }

    public void OnEnable()
    {
        // Turns taps back on whenever the object is enabled, so Handler must already be set.
        this.Handler.TapEnabled = true;
    }

    public void Configure(ICardView card, string cardId)
    {
        this._cardView = card;
        this._cardId = cardId;
        // Resets to face-down without raising OnFlipped.
        this.Flipped = false;
        this.Handler = ((UnityEngine.Component)this._cardView.transform).GetComponent<EventHandler>();
        // Pool objects are reused between packs, so the burst named in FlipCardCo is removed here.
        UnityEngine.Transform burstEffect = card.transform.Find("BurstEffect");

        if ((null != (UnityEngine.Object)burstEffect))
        {
            ObjMgr.Instance.Destroy(((UnityEngine.Component)burstEffect).gameObject);
        }
    }

    public void OnTapped(ICardView card)
    {
        // The animator sends every tap to every item, so only the owner of the view reacts.
        if (card != this._cardView)
        {
            return;
        }

        OBDALIA.ObjectRegistry.Registry.Find<AudioManager>((string)null).PlaySound(AudioSourceEnum.BUTTONCLICK);
        ITutorialTracker tutorialTracker = OBDALIA.ObjectRegistry.Registry.Find<ITutorialTracker>((string)null);

        // Otherwise FlipCardCo starts, which exits at once if the card is already flipped.
        if (this.Flipped && tutorialTracker.HasSeenStep("store_reminder", false))
        {
            ViewTracker<MarketFullCardViewInput, MarketFullCardView.Output> output;
            MarketFullCardViewInput input = new MarketFullCardViewInput { CardId = this._cardId, CardInstanceId = null, AlphaOvveride = 0.2f, HideMarketControls = true };
            input.HideMarketControls = true;
            output = PopupManager.Instance.Display<MarketFullCardViewInput, MarketFullCardView.Output>(PopupManagerViews.MARKET_FULL_CARD_VIEW, input);
        }
        else
        {
            this.StartCoroutine(this.FlipCardCo(this._cardView));
        }
    }

    private System.Collections.IEnumerator FlipCardCo(ICardView card)
    {
        PlayerCardView playerCard;
        ActionCardView actionCard;
        int rarity;
        int trueRarity;
        int rarityRange;
        float rarityDurationScale;

        // Stops a second flip once the card is face-up.
        if (this.Flipped)
        {
            yield break;
        }

        playerCard = card as PlayerCardView;
        actionCard = card as ActionCardView;
        // Any view that is not a PlayerCardView is read as an ActionCardView.
        rarity = !((UnityEngine.Object)null != (UnityEngine.Object)playerCard) ? actionCard.CardData.Rarity : playerCard.CardData.Rarity;

        if (this.rarityOverride > 0)
        {
            rarity = this.rarityOverride;
        }

        trueRarity = rarity;
        // Shifts rarity so minRarityToScale maps to 1 and anything lower to 0; with the default 4,
        // rarity 3 gives 0, 4 gives 1 and 6 gives 3.
        rarity = UnityEngine.Mathf.Clamp(rarity >= this.minRarityToScale ? rarity - (this.minRarityToScale - 1) : 0, 0, rarity);
        rarityRange = 6 - (this.minRarityToScale - 1);
        // Mathf.Lerp clamps t to 0..1 and rarityRange is 3 by default, so rarity 4 gives 1.5, 5
        // gives 2.0 and 6 or more gives 2.5.
        rarityDurationScale = UnityEngine.Mathf.Lerp(1f, this.rarityMaxDurationScale, (float)rarity / (float)rarityRange);
        // Blocks taps until the flip finishes, when they are turned back on below.
        this.Handler.TapEnabled = false;
        UnityEngine.Vector3 newRotation = card.transform.localRotation.eulerAngles;
        UnityEngine.Vector3 originalPosition = card.transform.localPosition;
        UnityEngine.Vector3 newPosition = card.transform.localPosition;
        newPosition.z += this.translateDelta;
        global::DG.Tweening.Sequence rotateSequence = global::DG.Tweening.DOTween.Sequence();
        // The first rotation leg uses the rarity-scaled duration and the second the plain outro
        // duration, so rarer cards take longer on the first half.
        global::DG.Tweening.TweenSettingsExtensions.Append(rotateSequence, (global::DG.Tweening.Tween)global::DG.Tweening.TweenSettingsExtensions.SetEase<global::DG.Tweening.Tweener>(global::DG.Tweening.ShortcutExtensions.DOLocalRotate(card.transform, VectorExtensions.AddY(newRotation, this.rotateAmount), this.rotateIntroDuration * this.globalTimeScale * rarityDurationScale, global::DG.Tweening.RotateMode.Fast), this.rotateIntroEase));
        global::DG.Tweening.Tween rotateOutro = global::DG.Tweening.TweenSettingsExtensions.SetEase<global::DG.Tweening.Tweener>(global::DG.Tweening.ShortcutExtensions.DOLocalRotate(card.transform, VectorExtensions.AddY(newRotation, this.rotateAmount * 2f), this.rotateOutroDuration * this.globalTimeScale, global::DG.Tweening.RotateMode.Fast), this.rotateOutroEase);
        global::DG.Tweening.TweenSettingsExtensions.Append(rotateSequence, rotateOutro);
        global::DG.Tweening.Sequence seq = global::DG.Tweening.DOTween.Sequence();
        // Moves out by translateDelta over a rarity-scaled time, then back to the start z after
        // translateDelay at unscaled speed.
        global::DG.Tweening.TweenSettingsExtensions.Append(seq, (global::DG.Tweening.Tween)global::DG.Tweening.TweenSettingsExtensions.SetEase<global::DG.Tweening.Tweener>(global::DG.Tweening.ShortcutExtensions.DOLocalMoveZ(card.transform, newPosition.z, this.translateDuration * this.globalTimeScale * rarityDurationScale, false), this.translateEase1));
        global::DG.Tweening.TweenSettingsExtensions.Append(seq, (global::DG.Tweening.Tween)global::DG.Tweening.TweenSettingsExtensions.SetDelay<global::DG.Tweening.Tweener>(global::DG.Tweening.TweenSettingsExtensions.SetEase<global::DG.Tweening.Tweener>(global::DG.Tweening.ShortcutExtensions.DOLocalMoveZ(card.transform, originalPosition.z, this.translateDuration * this.globalTimeScale, false), this.translateEase2), this.translateDelay));
        global::DG.Tweening.TweenExtensions.Play<global::DG.Tweening.Sequence>(rotateSequence);
        global::DG.Tweening.TweenExtensions.Play<global::DG.Tweening.Sequence>(seq);
        // Waits for the first rotation leg, so the glow and burst appear at the midpoint.
        yield return new UnityEngine.WaitForSeconds(this.rotateIntroDuration * this.globalTimeScale * rarityDurationScale);
        UnityEngine.Color rarityColor = NBAUtil.GetRarityGlowColor(trueRarity);
        ViewDynamics.EnableGlowEffect(card, ViewDynamics.CardViewGlowEffects.RarityTinted, rarityColor);
        // The count of RarityColor entries serves as the top rarity; with 6 entries, rarity 6 or
        // more uses the _Legendary burst and 5 uses the plain one.
        int highestRarity = TC.Data.DataCache.Find<OBDALIA.NBAEngine.Models.RarityColor>().Count;
        string burstEffectPath = string.Format("Prefabs/CardEffects/Rarity_Burst{0}", trueRarity < highestRarity ? string.Empty : "_Legendary");
        UnityEngine.GameObject burstEffect = ObjMgr.Instance.InstantiateFromResources(burstEffectPath, card.transform, default(UnityEngine.Vector3));
        // Kept inactive until its layer, position and tint are set, then shown.
        burstEffect.SetActive(false);
        // Configure looks for this name when the view is reused.
        burstEffect.name = "BurstEffect";
        CoreExtensions.GameObjectExtensions.SetLayerRecursively(burstEffect, ((UnityEngine.Component)card.transform).gameObject.layer);
        burstEffect.transform.localPosition = UnityEngine.Vector3.zero;
        burstEffect.transform.localRotation = UnityEngine.Quaternion.Euler(90f, 0f, 0f);
        ParticleTinter burstTint = burstEffect.GetComponent<ParticleTinter>();
        burstTint.TintColor = rarityColor;
        burstEffect.SetActive(true);
        float time = UnityEngine.Time.realtimeSinceStartup;

        // Waits only for the rotation, for at most 10 seconds of real time; the z move may still
        // be finishing.
        while (global::DG.Tweening.TweenExtensions.IsPlaying((global::DG.Tweening.Tween)rotateSequence))
        {
            yield return null;

            if (UnityEngine.Time.realtimeSinceStartup - time > 10f)
            {
                break;
            }
        }

        this.Handler.TapEnabled = true;
        // Set last, so OnFlipped and the animator's opened count update only once the rotation has
        // finished or timed out.
        this.Flipped = true;
    }
}
