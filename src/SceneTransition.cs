/*
 * Scene loading behind an animated cover. A static request (LoadScene, LoadSceneWithText,
 * LoadSceneImmediately or ReturnToPreviousScene) records the target and instantiates a
 * SceneTransition prefab with an animation prefab as its child. That object's Start then runs the
 * steps one after another: initialize, show, animate in, optional memory cleanup, async load with
 * per-frame progress, and animate out. Static fields hold the shared state across these steps, and
 * _inProgress blocks new requests until Clear resets it. A stack of previously active scene names
 * lets ReturnToPreviousScene go back. Alias names are mapped to real scenes and set DeckManager
 * state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CoreExtensions;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

#region Base Script

/// <summary>
/// Hooks called by SceneTransition.Start in this order: Initialize, Display(true), AnimateIn,
/// AnimateLoop once per frame while loading, and AnimateOut.
/// </summary>
public abstract class BaseTransitionAnimation : MonoBehaviour
{
    public virtual void Initialize()
    {
    }

    public virtual IEnumerator Display(bool active)
    {
        gameObject.SetActive(active);
        yield return null;
    }

    /// <summary>
    /// Start always passes an explicit value, so the differing defaults here and in the override do
    /// not affect transitions.
    /// </summary>
    public virtual IEnumerator AnimateIn(bool showImmediately = true)
    {
        yield break;
    }

    public virtual void AnimateLoop(float progress)
    {
    }

    public virtual IEnumerator AnimateOut()
    {
        yield break;
    }
}

#endregion Base Script

#region Implementations

public class BlankTransitionAnimation : BaseTransitionAnimation
{
    public RawImage Background;    
    public RawImage Logo;

    public TextMeshProUGUI TransitionText;

    /// <summary>
    /// Fades Background and Logo to full alpha together over 0.5 seconds. With showImmediately set,
    /// both are set opaque at once.
    /// </summary>
    public override IEnumerator AnimateIn(bool showImmediately = false)
    {
        if (!showImmediately)
        {
            Sequence This = DOTween.Sequence();
            This.Insert(0.0f, DOTween.To(() => Background.color, x => Background.color = x, new Color(1.0f, 1.0f, 1.0f, 1.0f), 0.5f));
            This.Insert(0.0f, DOTween.To(() => Logo.color, x => Logo.color = x, new Color(1.0f, 1.0f, 1.0f, 1.0f), 0.5f));

            yield return This.WaitForCompletion();
        }
        else
        {
            Background.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            Logo.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        }
    }

    /// <summary>
    /// Text is cleared first, so the message disappears before the fade-out starts.
    /// </summary>
    public override IEnumerator AnimateOut()
    {
        SetText(string.Empty);

        Sequence This = DOTween.Sequence();
        This.Insert(0.0f, DOTween.To(() => Background.color, x => Background.color = x, new Color(1.0f, 1.0f, 1.0f, 0.0f), 0.5f));
        This.Insert(0.0f, DOTween.To(() => Logo.color, x => Logo.color = x, new Color(1.0f, 1.0f, 1.0f, 0.0f), 0.5f));

        yield return This.WaitForCompletion();
    }

    /// <summary>
    /// Sets both images transparent so that the fade-in starts from alpha 0.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();

        Background.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        Logo.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
    }

    public void SetText(string text)
    {
        TransitionText.text = text;
    }
}

#endregion Implementations

#region Scene Transition

public class SceneTransition : MonoBehaviour
{
    #region Transition Prefabs

    /// <summary>
    /// Resources folder that holds the "SceneTransition" prefab and every animation prefab, loaded
    /// by name.
    /// </summary>
    public static readonly string PrefabPath = "Prefabs/Transition/";
    public static readonly string BlankTransition = "BlankTransitionAnimation";

    #endregion Transition Prefabs

    #region Scenes

    public const string SCENE_SPLASH = "Splash";
    public const string SCENE_LOGIN = "Login";
    public const string SCENE_MAIN_MENU = "MainMenu";
    public const string SCENE_GAME = "Game";
    public const string SCENE_LOADING = "Loading";
    public const string SCENE_TEAM_MANAGER = "DeckManager";
    public const string SCENE_PLAYBOOK_MANAGER = "PlaybookManager";
    public const string SCENE_CATALOG_VIEW = "CardCatalogView";
    public const string SCENE_PACK_OPENING = "PackOpening";
    public const string SCENE_PRACTICE = "Practice";
    public const string SCENE_ARENA = "Arena";

    #endregion Scenes

    /// <summary>
    /// For example, BroadcastMessageKey("Game", true) gives "SceneTransition-inbound-Game", and a
    /// null scene with inbound false gives "SceneTransition-outbound".
    /// </summary>
    protected const string BROADCAST_MESSAGE_PREFIX = "SceneTransition-";

    /// <summary>
    /// Real name of the scene last loaded by a transition. It stays null until the first one
    /// completes.
    /// </summary>
    private static string _currentScene;
    /// <summary>
    /// Scene names to go back to. LoadScene pushes the name being left, and ReturnToPreviousScene
    /// pops it.
    /// </summary>
    private static Stack<string> _sceneStack = new Stack<string>();
    /// <summary>
    /// Holds the requested name until InitiateSceneTransition replaces it with the mapped real
    /// name.
    /// </summary>
    private static string _pendingScene;
    // Scene names as requested, before ProcessSceneName maps them to the real scene.
    private static string _pendingAlias;
    private static string _currentAlias;
    /// <summary>
    /// Consumed and reset by the next transition whose animation is a BlankTransitionAnimation.
    /// </summary>
    private static string _blankTransitionText = string.Empty;
    private static bool _inProgress = false;
    /// <summary>
    /// While true after the load, LoadLevelCo keeps waiting. Other code can set it to hold the
    /// transition open until the new scene is ready.
    /// </summary>
    public static bool WaitForScene = false;

    private static bool _forceGC = false;

    private static bool _showImmediately = false;

    private static AsyncOperation _levelLoader;

    /// <summary>
    /// Reads 0 when no load is running.
    /// </summary>
    public static float LevelProgress
    {
        get { return (_levelLoader != null) ? _levelLoader.progress : 0; }
    }

    public static bool InProgress
    {
        get { return _inProgress; }
    }

    private static void _LogStackTrace()
    {
    }

    public static string BroadcastMessageKey(string scene, bool inbound)
    {
        return BROADCAST_MESSAGE_PREFIX + ((inbound) ? "inbound" : "outbound") + ((scene != null) ? "-" + scene : string.Empty);
    }

    /// <summary>
    /// Ignored while a transition runs. Otherwise the name is mapped to check that the scene can be
    /// loaded, but the requested name is stored, because InitiateSceneTransition maps it again and
    /// records it as the alias. ProcessSceneName sets DeckManager state on both calls.
    /// </summary>
    public static void LoadScene(string scene, string animationPrefabPath = "", bool forceGC = true, bool waitForScene = false)
    {
        if (_inProgress)
        {
            return;
        }

        string sceneName = ProcessSceneName(scene);

        if (!string.IsNullOrEmpty(sceneName) && Application.CanStreamedLevelBeLoaded(sceneName))
        {
            _pendingScene = scene;
            string activeName = SceneManager.GetActiveScene().name;
            // If the active scene was reached through an alias, the alias is pushed. For example,
            // with _currentAlias "CardCatalogView" and active scene "DeckManager", going back
            // restores the catalog state rather than the team view.
            string previousScene = (_currentAlias != null && _currentScene == activeName) ? _currentAlias : activeName;
            // Skips the push if the same name is already on top, so repeated loads from one scene
            // do not stack duplicates.
            if (_sceneStack.Count == 0 || _sceneStack.Peek() != previousScene)
            {
                _sceneStack.Push(previousScene);
            }

            InitiateSceneTransition(animationPrefabPath, forceGC, waitForScene);
        }
    }

    /// <summary>
    /// The text stays stored until a transition that uses the blank animation picks it up.
    /// </summary>
    public static void LoadSceneWithText(string scene, string blankTransitionText = "", bool forceGC = true, bool waitForScene = false)
    {
        _blankTransitionText = blankTransitionText;

        LoadScene(scene, string.Empty, forceGC, waitForScene);
    }

    public static void LoadSceneImmediately(string scene)
    {
        // Read by Start and reset in Clear. It stays set if LoadScene ignores the request.
        _showImmediately = true;

        LoadScene(scene, string.Empty, true, false);
    }

    /// <summary>
    /// The popped name goes straight to InitiateSceneTransition without the loadability check that
    /// LoadScene does. Nothing happens when the stack is empty.
    /// </summary>
    public static void ReturnToPreviousScene(string animationPrefabPath = "", bool forceGC = true, bool waitForScene = false)
    {
        if (_inProgress)
        {
            return;
        }

        if (_sceneStack.Count > 0)
        {
            _pendingScene = _sceneStack.Pop();
            InitiateSceneTransition(animationPrefabPath, forceGC, waitForScene);
        }
    }

    /// <summary>
    /// Sets up a transition. Unity defers the new object's Start, so _animationScript, WaitForScene
    /// and _forceGC are all set before the sequence reads them.
    /// </summary>
    private static void InitiateSceneTransition(string pendingAnimationPrefab, bool forceGC, bool waitForScene)
    {
        // Set first so that any load request made from here on is ignored until Clear.
        _inProgress = true;

        // process scene name that may need changing.
        _pendingAlias = _pendingScene;
        _pendingScene = ProcessSceneName(_pendingScene);

        _LogStackTrace();
        pendingAnimationPrefab = (string.IsNullOrEmpty(pendingAnimationPrefab)) ? BlankTransition : pendingAnimationPrefab;

        SceneTransition transition = ObjMgr.Instance.Instantiate<SceneTransition>(Resources.Load<GameObject>(PrefabPath + "SceneTransition"));
        BaseTransitionAnimation animation = ObjMgr.Instance.Instantiate<BaseTransitionAnimation>(Resources.Load<GameObject>(PrefabPath + pendingAnimationPrefab));

        // Covers a missing prefab or one without a BaseTransitionAnimation component by loading
        // the blank animation instead.
        if (null == animation)
        {
            Debug.LogWarning("SceneTransition: animation prefab \"" + PrefabPath + pendingAnimationPrefab + "\" doesn't exist or is missing a BaseTransitionAnimation script. Defaulting to blank transition.");

            animation = ObjMgr.Instance.Instantiate<BaseTransitionAnimation>(Resources.Load<GameObject>(PrefabPath + BlankTransition));
        }
        else if (animation is BlankTransitionAnimation)
        {
            (animation as BlankTransitionAnimation).SetText(_blankTransitionText);
            _blankTransitionText = string.Empty;
        }

        transition._animationScript = animation;

        WaitForScene = waitForScene;

        _forceGC = forceGC;

        // Parenting makes the animation share the transition's DontDestroyOnLoad lifetime. Clear
        // then destroys both together.
        animation.transform.SetParent(transition.transform);
    }

    private BaseTransitionAnimation _animationScript;

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Each step starts only after the previous one finishes. For example, with _forceGC false the
    /// steps are Display, AnimateIn, LoadLevelAndSyncLoop and AnimateOut.
    /// </summary>
    private IEnumerator Start()
    {
        _animationScript.Initialize();

        List<IEnumerator> coroutines = new List<IEnumerator>();

        coroutines.Add(_animationScript.Display(true));

        coroutines.Add(_animationScript.AnimateIn(_showImmediately));

        if (_forceGC)
        {
            coroutines.Add(CleanUpMemory());
        }

        coroutines.Add(LoadLevelAndSyncLoop());

        coroutines.Add(_animationScript.AnimateOut());

        yield return this.StartAndWaitForSerialExecution(coroutines);

        yield return null;

        Clear();
    }

    /// <summary>
    /// Forces a collection and unloads unused assets before the new scene loads, finishing only
    /// when the unload completes.
    /// </summary>
    private IEnumerator CleanUpMemory()
    {
        GC.Collect();
        AsyncOperation unloadAssets = Resources.UnloadUnusedAssets();

        yield return this.WaitUntil(() => unloadAssets.isDone);
    }

    /// <summary>
    /// Refreshes static data if that service is registered, then runs the load and the progress
    /// animation together and waits for both.
    /// </summary>
    private IEnumerator LoadLevelAndSyncLoop()
    {
        List<Coroutine> coroutines = new List<Coroutine>();

        var staticData = OBDALIA.ObjectRegistry.Registry.Find<IStaticDataService>();
        if (staticData != null) {

            staticData.ConditionallyRefresh();
        }

        // Started first because StartCoroutine runs LoadLevelCo up to its first yield at once.
        // That sets _levelLoader before AnimateLoopCo first reads LevelProgress.
        coroutines.Add(StartCoroutine(LoadLevelCo()));

        coroutines.Add(StartCoroutine(AnimateLoopCo()));

        foreach (var coroutine in coroutines)
        {
            yield return coroutine;
        }
    }

    /// <summary>
    /// Passes the load progress to the animation each frame and stops once progress reaches 1.0.
    /// </summary>
    private IEnumerator AnimateLoopCo()
    {
        while (true)
        {
            _animationScript.AnimateLoop(SceneTransition.LevelProgress);

            if (SceneTransition.LevelProgress >= 1.0f)
            {
                break;
            }

            yield return null;
        }
    }

    private IEnumerator LoadLevelCo()
    {
        // Outbound is keyed by the scene being left and inbound by the new real scene name.
        // Listeners can react before unload and after load.
        TC.Messenger.Broadcast(BroadcastMessageKey(_currentScene, false));

        _levelLoader = SceneManager.LoadSceneAsync(_pendingScene);

        yield return this.WaitUntil(() => _levelLoader.isDone);

        TC.Messenger.Broadcast(BroadcastMessageKey(_pendingScene, true));

        _currentScene = _pendingScene;
        _currentAlias = _pendingAlias;

        while (WaitForScene)
        {
            yield return null;
        }
    }

    public static string GetCurrent()
    {
        return _currentScene;
    }

    /// <summary>
    /// Resets the per-transition statics so the next request can start. Destroying this object also
    /// removes the child animation.
    /// </summary>
    private void Clear()
    {
        _pendingScene = null;
        _inProgress = false;
        _levelLoader = null;
        _forceGC = false;
        _showImmediately = false;

        ObjMgr.Instance.Destroy(gameObject);
    }

    /// <summary>
    /// Maps alias names to real scenes and sets DeckManager's starting state. "CardCatalogView"
    /// becomes "DeckManager" in MY_CARDS. "PlaybookManager" becomes "DeckManager" in DECK_BUILDING
    /// with PLAYBOOKS. "DeckManager" keeps its name with TEAMS. Any other name passes through
    /// unchanged.
    /// </summary>
    private static string ProcessSceneName(string sceneName)
    {
            switch (sceneName) {
                case SCENE_TEAM_MANAGER:
                DeckManager.CurrentSceneState = DeckManager.DeckSceneState.DECK_BUILDING;
                DeckManager.CurrentCardState = DeckManager.CardState.TEAMS;
                break;

                case SCENE_CATALOG_VIEW:
                DeckManager.CurrentSceneState = DeckManager.DeckSceneState.MY_CARDS;
                sceneName = SCENE_TEAM_MANAGER;
                break;

                case SCENE_PLAYBOOK_MANAGER:
                DeckManager.CurrentSceneState = DeckManager.DeckSceneState.DECK_BUILDING;
                DeckManager.CurrentCardState = DeckManager.CardState.PLAYBOOKS;
                sceneName = SCENE_TEAM_MANAGER;
                break;
            }

        return sceneName;
    }
}

#endregion Scene Transition
