/*
 * Shows a popup with one ArenaRewardUIController per reward: the currency if its amount is
 * positive, then each pack, then each single card. AnimateIn shuffles them, fades in the
 * background, lines them up along x and plays each intro in turn. After that, Update manages the
 * arrows and shows Done once every ball is revealed. ShowIndex slides all balls together so the
 * chosen one sits at x = 0. Done closes the view, and AnimateOut shrinks all balls in parallel.
 */
using System.Collections;
using System.Collections.Generic;
using CoreExtensions;
using DG.Tweening;
using OBDALIA.ObjectRegistry;
using UnityEngine;
using UnityEngine.UI;

public class ArenaRewardsView : BaseView<ArenaRewardsView.Input, bool>, IObjectRegistryClient
{
  public class Input
  {
    public ArenaSession.Reward Reward;
  }

  /// <summary>
  /// The x distance between neighbouring balls. ShowIndex truncates it to an int when it computes
  /// moves.
  /// </summary>
  protected const float SPACING = 3;

  public CanvasGroup Background;
  public ArenaRewardUIController RewardsBallPrefab;
  public Transform RewardsContainer;
  public Button ArrowLeft;
  public Button ArrowRight;
  public Button DoneButton;
  /// <summary>
  /// The index of the ball currently at x = 0.
  /// </summary>
  protected int _currentIndex;
  protected List<ArenaRewardUIController> _rewardUIControllers = new List<ArenaRewardUIController>();
  /// <summary>
  /// True only between the end of AnimateIn and the start of AnimateOut, and it gates Update.
  /// </summary>
  protected bool _runUpdate;
  /// <summary>
  /// Stops a second ShowIndex from starting while one is still sliding.
  /// </summary>
  protected bool _moving;

  [ObjectRegistryDependency] protected AudioManager _audioManager = null;

  public override void Configure(Input data)
  {
    base.Configure(data);
    this.InjectObjectRegistryDependencies();

    ArrowLeft.onClick.AddListener(OnArrowLeft);
    ArrowRight.onClick.AddListener(OnArrowRight);
    DoneButton.onClick.AddListener(OnDone);
    ArrowLeft.gameObject.SetActive(false);
    ArrowRight.gameObject.SetActive(false);
    DoneButton.gameObject.SetActive(false);
    _clickBlockerAlphaOverride = 0;

    // A currency amount of zero or less creates no ball.
    if (data.Reward.CurrencyAmount > 0)
    {
      ArenaRewardUIController rewardBall = CreateRewardUIController();
      rewardBall.BindAsCurrency(data.Reward.CurrencyAmount);
      _rewardUIControllers.Add(rewardBall);
    }

    if (data.Reward.Packs.Count > 0)
    {
      foreach (string productId in data.Reward.Packs)
      {
        ArenaRewardUIController rewardBall = CreateRewardUIController();
        rewardBall.BindAsPack(productId);
        _rewardUIControllers.Add(rewardBall);
      }
    }

    if (data.Reward.SingleCards.Count > 0)
    {
      foreach (string cardId in data.Reward.SingleCards)
      {
        ArenaRewardUIController rewardBall = CreateRewardUIController();
        rewardBall.BindAsCard(cardId);
        _rewardUIControllers.Add(rewardBall);
      }
    }

    Background.alpha = 0.0f;
  }

  public override IEnumerator AnimateIn()
  {
    // Shuffling before positioning means the build order in Configure does not set the row order.
    ShuffleRewards();
    Tween fadeIn = Background.DOFade(1.0f, 0.75f);
    yield return fadeIn.WaitForCompletion();

    int index = 0;
    while (index < _rewardUIControllers.Count)
    {
      ArenaRewardUIController uiController = _rewardUIControllers[index];
      // With three rewards the balls sit at x = 0, 3 and 6. Only the first is inside OUTSIDE_EDGE,
      // so only it enlarges and accepts taps.
      uiController.transform.localPosition = new Vector3(index * SPACING, 0, 0);
      yield return StartCoroutine(uiController.AnimateIn());
      index++;
    }

    _runUpdate = true;
    _currentIndex = 0;
  }

  public override IEnumerator AnimateOut()
  {
    // Update is stopped first so it cannot re-enable the arrows or Done while they are being
    // hidden.
    _runUpdate = false;
    ArrowLeft.gameObject.SetActive(false);
    ArrowRight.gameObject.SetActive(false);
    DoneButton.gameObject.SetActive(false);

    List<IEnumerator> _reel = new List<IEnumerator>();
    foreach (ArenaRewardUIController item in _rewardUIControllers)
      _reel.Add(item.AnimateOut());
    // Every ball shrinks at once, and this waits until all of them have finished.
    yield return this.StartAndWaitForParallelExecution(_reel);
  }

  private void Update()
  {
    if (_runUpdate)
    {
      // With a single reward, neither arrow ever shows.
      ArrowLeft.gameObject.SetActive(_currentIndex > 0 && _rewardUIControllers.Count > 1);
      ArrowRight.gameObject.SetActive(_currentIndex < _rewardUIControllers.Count -1 && _rewardUIControllers.Count > 1);
    
      // Once Done is visible the check stops. With no rewards the loop never runs, so Done appears
      // straight away.
      if (!DoneButton.gameObject.activeSelf)
      {
        bool shouldShowDone = true;
        foreach(ArenaRewardUIController item in _rewardUIControllers)
          shouldShowDone = shouldShowDone && item.Revealed;
        DoneButton.gameObject.SetActive(shouldShowDone);
      }
    }
  }

  /// <summary>
  /// Calls made while a slide is running, or while any ball is animating, are dropped rather than
  /// queued. The range of index is not checked here; only the arrow visibility keeps it valid.
  /// </summary>
  protected IEnumerator ShowIndex(int index)
  {
    bool move = !_moving;
    foreach (ArenaRewardUIController item in _rewardUIControllers)
      move = move && !item.Animating;

    if (move)
    {
      _moving = true;
      Sequence animation = DOTween.Sequence();
      foreach (ArenaRewardUIController item in _rewardUIControllers)
      {
        // Going from index 0 to 2 gives a movement of 6, so each ball's x drops by 6 over 6 / 6 =
        // 1 s.
        int movement = (index - _currentIndex) * (int)SPACING;
        animation.Insert(0, item.transform.DOLocalMoveX(item.transform.localPosition.x - movement, Mathf.Abs(movement)/6f));
      }

      // Updated before the wait, so Update shows the arrows for the new index while the slide is
      // still running.
      _currentIndex = index;
      yield return animation.WaitForCompletion();
      _moving = false;
    }

  }

  protected void OnArrowLeft()
  {
    StartCoroutine(ShowIndex(_currentIndex - 1));
  }

  protected void OnArrowRight()
  {
    StartCoroutine(ShowIndex(_currentIndex + 1));
  }

  protected void OnDone()
  {
    Close();
  }

  public override void OnDisplay(bool firstAppearance)
  {
  }

  public override void WillDestroy()
  {
  }

  /// <summary>
  /// Because j is drawn from i + 1 upward, every ball ends up at a different index than it started
  /// at. Two balls always swap.
  /// </summary>
  protected void ShuffleRewards()
  {
    System.Random random = new System.Random();
    for (int i = 0; i < _rewardUIControllers.Count - 1; i++)
    {
      int j = random.Next(i + 1, _rewardUIControllers.Count);
      ArenaRewardUIController temp = _rewardUIControllers[j];
      _rewardUIControllers[j] = _rewardUIControllers[i];
      _rewardUIControllers[i] = temp;
    }
  }
  
  protected ArenaRewardUIController CreateRewardUIController()
  {
    // Rotation and scale are reset here. Position is set later, in AnimateIn.
    ArenaRewardUIController result = GameObjectExtensions.Instantiate(RewardsBallPrefab.gameObject, true).GetComponent<ArenaRewardUIController>();
    result.transform.SetParent(RewardsContainer);
    result.transform.localEulerAngles = Vector3.zero;
    result.transform.localScale = Vector3.one;
    return result; 
  }
}
