/*
 * Drives one reward ball in the arena rewards row. A Bind call attaches a hidden coin, pack or
 * card as a child. AnimateIn grows the ball, and a tap while the ball is near the centre plays the
 * reveal, which shrinks the ball and grows the reward. Whenever no animation is running, Update
 * scales the whole object by its distance from x = 0 through ScaleCurve, so the centred item looks
 * largest. ArenaRewardsView reads Animating and Revealed to block scrolling and to decide when to
 * show Done.
 */
using System.Collections;
using System.Collections.Generic;
using CoreExtensions;
using DG.Tweening;
using TC.Data;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;
using UnityEngine;

public class ArenaRewardUIController : MonoBehaviour
{
  /// <summary>
  /// CENTER_SCALE is the largest scale, used at x = 0. OUTSIDE_EDGE is the distance |x| beyond
  /// which scale stays 1 and taps are ignored.
  /// </summary>
  protected const float CENTER_SCALE = 2.5f;
  protected const float OUTSIDE_EDGE = 3f;
  protected const string COIN_ICON_PATH = "Prefabs/Arena/Rewards/CoinIcon";
  protected const string PACK_PATH_PREFIX = "Prefabs/PackUI/Static Pack";

  public AnimationCurve ScaleCurve;
  public EventHandler Events;
  public Transform Ball;
  public ParticleSystem GlowEffect;
  public ParticleSystem OnClickEffect;
  protected Transform _rewardTransform;
  protected OBDALIA.NBAEngine.Models.Card _cardData = null;
  protected bool _readyForClick;

  public bool Animating { get; protected set; }
  public bool Revealed { get; protected set; }

  private void Start()
  {
    // Unsubscribing first keeps the handler attached only once.
    Events.SingleTap -= InternalOnBallSingleTap;
    Events.SingleTap += InternalOnBallSingleTap;
    Revealed = false;
    Animating = false;
  }

  public void BindAsCurrency(int amount)
  {
    GameObject coinIconGO = GameObjectExtensions.Instantiate(Resources.Load<GameObject>(COIN_ICON_PATH), true);
    // An amount of 250 shows as "+250".
    coinIconGO.GetComponent<ArenaRewardCoinIcon>().Text.text = "+" + amount.ToString();
    SetRewardTransform(coinIconGO.transform, Vector3.zero, Vector3.zero, Vector3.one);
  }

  public void BindAsPack(string packType)
  {
    GameObject packGO = ObjMgr.Instance.InstantiateFromResources(PACK_PATH_PREFIX);

    // A texture returned straight away is applied here. AssignPackTexture and the pack object are
    // also passed to GetPackTexture.
    Texture texture = AssetBundles.Instance.GetPackTexture(packType, AssignPackTexture, packGO);
    if (texture != null)
      AssignPackTexture(texture, packGO);

    SetRewardTransform(packGO.transform, Vector3.zero, new Vector3(-90, 0, 0), Vector3.one * 0.7f);
  }

  public void BindAsCard(string cardId)
  {
    _cardData = DataCache.Find<OBDALIA.NBAEngine.Models.Card>(cardId);
    ICardUIController cardUI = null;
    // Only PlayerCard and ActionCard get a view. Any other type logs an error and returns without
    // setting _rewardTransform.
    if (_cardData is PlayerCard)
      cardUI = CardFactory.Instance.CreatePlayerCard((PlayerCard)_cardData, CardViewType.Condensed, null, default(Vector3), ViewDynamics.CardFacing.Up);
    else if (_cardData is ActionCard)
      cardUI = CardFactory.Instance.CreateActionCard((ActionCard)_cardData, CardViewType.Condensed, null, default(Vector3), ViewDynamics.CardFacing.Up);
    else
    {
      Debug.LogError("Trying to create a full card view with a bad cardc. [" + _cardData.Id + "]");
      return;
    }

    SetRewardTransform(cardUI.ViewTransform, Vector3.zero, new Vector3(-90, 0, 0), Vector3.one * 0.7f);
  }

  public IEnumerator AnimateIn()
  {
    Animating = true;
    // The scale is set here directly because Update skips scaling while Animating is true.
    transform.localScale = Vector3.one * _positionBasedScale;
    Ball.gameObject.SetActive(true);
    Ball.localScale = Vector3.zero;
    // The ball grows from 0 to 2 over 0.5 s. The glow switches on at 0.3 s, while the growth is
    // still running.
    Tween tween = Ball.DOScale(2.0f, 0.5f).SetEase(Ease.OutQuart);
    yield return new WaitForSeconds(0.3f);
    GlowEffect.gameObject.SetActive(true);
    yield return tween.WaitForCompletion();
    // Taps are accepted only after the intro has finished.
    _readyForClick = true;
    Animating = false;
  }
  
  public IEnumerator AnimateOut()
  {
    Animating = true;
    Tween tween = transform.DOScale(0.0f, 0.4f).SetEase(Ease.InQuart);
    yield return tween.WaitForCompletion();
    // Deactivated only after shrinking to 0 over 0.4 s.
    transform.gameObject.SetActive(false);
    Animating = false;
  }

  /// <summary>
  /// Timeline: sound, glow stops, click effect, a 1 s wait, the ball shrinks over 1 s, then the
  /// reward grows over 0.5 s. Revealed becomes true only at the end, about 2.5 s after the tap.
  /// </summary>
  protected IEnumerator AnimateInReward()
  {
    Animating = true;
    Registry.Find<AudioManager>(null).PlaySound(AudioSourceEnum.TRANSITIONTOEXPLOSION);
    GlowEffect.Stop();
    OnClickEffect.gameObject.SetActive(true);
    yield return new WaitForSeconds(1);
    Tween tween = Ball.DOScale(0.0f, 1).SetEase(Ease.InBack);
    yield return tween.WaitForCompletion();

    // The scale from SetRewardTransform (0.7 for packs and cards) is saved before zeroing, so the
    // tween returns the reward to it.
    Vector3 originalScale = _rewardTransform.localScale;
    _rewardTransform.localScale = Vector3.zero;
    _rewardTransform.gameObject.SetActive(true);

    Registry.Find<AudioManager>(null).PlaySound(AudioSourceEnum.REDFIRE);
    tween = _rewardTransform.DOScale(originalScale, 0.5f).SetEase(Ease.OutQuart);
    yield return tween.WaitForCompletion();
    Revealed = true;
    Animating = false;
  }

  private void Update()
  {
    // Skipped while Animating so the per-frame scale does not override tweens such as AnimateOut's
    // shrink.
    if (!Animating)
      transform.localScale = Vector3.one * _positionBasedScale;
  }

  public void InternalOnBallSingleTap(EventHandler handler, UnityEngine.EventSystems.PointerEventData data)
  {
    float xDistance = Mathf.Abs(transform.localPosition.x);
    // The comparison is strict, so a neighbour sitting exactly one SPACING (3) away is not
    // tappable. Clearing _readyForClick limits each ball to one reveal.
    if (_readyForClick && xDistance < OUTSIDE_EDGE)
    {
      StartCoroutine(AnimateInReward());
      _readyForClick = false;
    }
  }

  /// <summary>
  /// Example: at |x| = 1.5 the curve is read at 0.5. If it returns 0.4, the scale is 1 + 1.5 × 0.4
  /// = 1.6. At |x| &gt; 3 the scale is 1.
  /// </summary>
  protected float _positionBasedScale
  {
    get
    {
      float scale = 1.0f;
      float xDist = Mathf.Abs(transform.localPosition.x);
      if (xDist <= OUTSIDE_EDGE)
      {
        float percentOfMax = ScaleCurve.Evaluate(xDist / OUTSIDE_EDGE);
        scale = Mathf.Lerp(1.0f, CENTER_SCALE, percentOfMax);
      }
      return scale;
    }
  }

  /// <summary>
  /// Remembers the clone as the reward to reveal, so the latest bind wins. The clone is hidden
  /// until AnimateInReward and moved, with all its children, onto the given layer.
  /// </summary>
  protected void SetRewardTransform(Transform clone, Vector3 position, Vector3 rotation, Vector3 scale, string layer = "PopupManager")
  {
    _rewardTransform = clone;
    clone.transform.SetParent(transform);
    clone.transform.localPosition = position;
    clone.transform.localEulerAngles = rotation;
    clone.transform.localScale = scale;
    clone.gameObject.SetActive(false);
    clone.gameObject.SetLayerRecursively(LayerMask.NameToLayer(layer));
  }

  // Done to avoid possible race condition between texture loading and cloning the pack.
  private void AssignPackTexture(Texture texture, object packObj)
  {
    if (packObj == null)
      return;

    GameObject obj = packObj as GameObject;
    if (obj == null)
      return;

    // Passing true includes inactive children, which matters because SetRewardTransform may
    // already have hidden the pack.
    MeshRenderer[] meshRendererList = obj.GetComponentsInChildren<MeshRenderer>(true);
    foreach(MeshRenderer meshRenderer in meshRendererList)
      meshRenderer.material.SetTexture("_MainTex", texture);
  }
}
