/*
 * Drives the match HUD: score labels, the quarter label, shot clock, play indicators, player info
 * panels and the defensive strategy selector. It listens for NewQuarter, ScoreUpdated and
 * PlayerHandUpdated messages while enabled, and reads match state from StateHandler when each one
 * arrives. Start zeroes the scores, hides the sub-panels, caches the canvas components that the
 * fade and coordinate methods use, and starts the crowd and music sequence. Escape pauses the game
 * and opens the game menu, and the player concedes if the menu returns true.
 */
using TC;
using OBDALIA.NBAEngine.Models;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using TMPro;
using OBDALIA.ObjectRegistry;
using DG.Tweening;

public class GameUI : MonoBehaviour, IStatSource
{
	public TextMeshProUGUI LocalScore;
	public TextMeshProUGUI RemoteScore;
	public TextMeshProUGUI Quarter;
	public TextMeshProUGUI ShotsLeft;

	public ShotClock ShotClock;

	public CanvasGroup FadableFrame;
    public ActionCardHand CardHand;
    public Image[] LocalPlays;
    public Image[] RemotePlays;

    public GameObject JustTheTip;

    public GameObject DefenseSection;
	public CanvasGroup DefenseCorner;
	public GameObject DefenseCornerNoWhite;

	public GameObject OffenseSection;
	public CanvasGroup OffenseCorner;
	public GameObject OffenseCornerNoWhite;
    public RectTransform LeftToastAnchor;
    public RectTransform RightToastAnchor;

    public MultiHitMeter LocalMeter;
    public MultiHitMeter RemoteMeter;

    public PlayerInfoUI DefensePlayerInfo;
    public PlayerInfoUI OffensePlayerInfo;

    public StrategySelector StrategySelector;

    public Transform CardShowcase;
    public Transform CardActivation;

    private CanvasGroup _group;
    private Canvas _canvas;
    private AudioSource _ambientCrowd;

    private static GameUI _instance;
    public static GameUI Instance
    {
        get
        {
            // The instance is searched for on first use, and again once the cached object has been
            // destroyed, because Unity's null check treats a destroyed object as null. The result
            // is null if no GameUI exists in the scene.
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<GameUI>();
            }
            return _instance;
        }
    }

    public void ShowMenu()
    {
        // The pause is set before the tutorial check, so the game is paused even when the menu is
        // not opened.
        StateHandler.Instance.IsPaused = true;
        var tutorialTracker = Registry.Find<ITutorialTracker>();
        if (tutorialTracker.HasCompletedTutorial())
        {
            StartCoroutine(WaitOnMenu());
        }
    }

    IEnumerator WaitOnMenu()
    {
        (Registry.Find<AudioManager>()).PlaySound(AudioSourceEnum.BUTTONCLICK);
        // Yielding on StackCoroutine holds this coroutine until the menu closes, so DialogOutput
        // holds the player's answer when it is read.
        var tracker = PopupManager.Instance.Display<bool, bool>(PopupManagerViews.GAME_MENU_VIEW, true);
        yield return tracker.StackCoroutine;
        if (tracker.DialogOutput)
        {
            UserGameController.Local.Concede();
        }
    }

    void Update()
    {
        // The menu only opens when no dialog is showing, so Escape never stacks it over another
        // view.
        if (Input.GetKeyDown(KeyCode.Escape) &&
            (DialogManager.Instance.CurrentView == null))
        {
            ShowMenu();
        }
    }

    public void Show()
    {
        ShowHide(true);
    }

    public void Hide()
    {
        ShowHide(false);
    }


    public void PositionPlayerInfo()
    {
        // The panel that matches the local player's role drops to -75 and the other sits at 86.
        // For example, when the local player is on offense, OffensePlayerInfo goes to -75 and
        // DefensePlayerInfo to 86.
        float threepointerBottomY = -75f;
        float playerInfoBottomY = 86f;
        var playType = StateHandler.Instance.GetPlayTypeForLocalPlayer();
        OffensePlayerInfo.transform.localPosition = OffensePlayerInfo.transform.localPosition.SetY(playType != PlayType.Offense ? playerInfoBottomY : threepointerBottomY);
        DefensePlayerInfo.transform.localPosition = DefensePlayerInfo.transform.localPosition.SetY(playType != PlayType.Defense ? playerInfoBottomY : threepointerBottomY);
    }

	protected void Start()
	{
		LocalScore.text = "0";
		RemoteScore.text = "0";
        ShotClock.StopClock();
        // Passing false hides the strategy selector at once, with no fade.
        StrategySelector.Hide(false);

        LocalMeter.Hide(false);
        RemoteMeter.Hide(false);
        OffensePlayerInfo.Hide(false);
        DefensePlayerInfo.Hide(false);

        // ShowHide and the two coordinate conversions use these cached components, so they need
        // Start to have run first.
        _group = GetComponent<CanvasGroup>();
        _canvas = GetComponent<Canvas>();

        StartCoroutine(UpdateLoopingSoundsForScene());
    }


    /// <summary>
    /// Each listener added here is removed in OnDisable with the same handler, so a disabled HUD
    /// gets no events.
    /// </summary>
    protected void OnEnable()
	{
		Messenger.AddListener("NewQuarter", OnNewQuarter);
		Messenger.AddListener("ScoreUpdated", OnScoreUpdated);
        Messenger.AddListener<OBDALIA.NBAEngine.Runtime.RGamePlayer>("PlayerHandUpdated", OnPlayerHandUpdated);
	}

    protected void OnDisable()
    {
		Messenger.RemoveListener("NewQuarter", OnNewQuarter);
		Messenger.RemoveListener("ScoreUpdated", OnScoreUpdated);
        Messenger.RemoveListener<OBDALIA.NBAEngine.Runtime.RGamePlayer>("PlayerHandUpdated", OnPlayerHandUpdated);
    }

    protected void OnDestroy()
    {
        // _ambientCrowd is only set once the sound coroutine has started, so it may still be null
        // here.
        if (_ambientCrowd != null)
        {
            (Registry.Find<AudioManager>()).StopLoopingSound(_ambientCrowd);
        }
    }

    /// <summary>
    /// This conversion goes through the canvas's world camera, so the canvas must have a camera
    /// assigned.
    /// </summary>
    public Vector3 GetCanvasPosFromScreenPos(Vector3 screenPos)
    {
        return _canvas.worldCamera.ScreenToWorldPoint(screenPos);
    }

    public Vector3 GetScreenPosFromCanvasPos(Vector3 worldPos)
    {
        return _canvas.worldCamera.WorldToScreenPoint(worldPos);
    }

    #region Private Methods
    private void ShowHide(bool show)
	{
        // Interactable changes at once while alpha fades over 0.25 s, so a hidden HUD stops taking
        // input before it has fully faded.
        _group.interactable = show;
        DOTween.To(() => _group.alpha, (x) => _group.alpha = x, !show ? 0.0f : 1f, 0.25f);
	}

    public void ShowHideFrame(bool show)
	{
        // The tip and the plain corner objects are switched to the opposite of the frame, so they
        // appear only while the frame is faded out.
        JustTheTip.SetActive(!show);
        DOTween.To(() => FadableFrame.alpha, (x) => FadableFrame.alpha = x, !show ? 0 : 1, 0.5f);
        
        OffenseCornerNoWhite.SetActive(!show);
        DOTween.To(() => OffenseCorner.alpha, (x) => OffenseCorner.alpha = x, !show ? 0 : 1, 0.5f);
        
        DefenseCornerNoWhite.SetActive(!show);
        DOTween.To(() => DefenseCorner.alpha, (x) => DefenseCorner.alpha = x, !show ? 0 : 1, 0.5f);
	}

    private void OnNewQuarter()
    {
        var quarter = StateHandler.Instance.State.Quarter;
        // The side that is active for matching sees the offense section and the other side sees
        // the defense section.
        var loc = StateHandler.Instance.IsLocalPlayerActiveForMatching();
        DefenseSection.SetActive(!loc);
        OffenseSection.SetActive(loc);

        string quarterText = string.Empty;
        // Quarter 1 shows "1ST HALF", 2 shows "2ND HALF" and anything above 4 shows "OT". Quarters
        // 3 and 4 leave the label empty.
        if (quarter > 4)
        {
            quarterText = "OT";
        }
        else
        {
            switch (quarter)
            {
                case 1:
                    quarterText = "1ST HALF";
                    break;
                case 2:
                    quarterText = "2ND HALF";
                    break;
            }
        }
        Quarter.text = quarterText;




        if (quarter > 1)
        {
            (Registry.Find<AudioManager>()).PlaySound(AudioSourceEnum.QUARTEREND);
        }
    }

    private void OnScoreUpdated()
    {
        // The starting values are parsed from the labels, which only ever hold whole numbers
        // written by Start or by PunchoutScore.
        StartCoroutine(PunchoutScore(LocalScore, int.Parse(LocalScore.text), StateHandler.Instance.GetLocalPlayer().Score));
        StartCoroutine(PunchoutScore(RemoteScore, int.Parse(RemoteScore.text), StateHandler.Instance.GetRemotePlayer().Score));
    }

    /// <summary>
    /// This animates the score up in at most ten pulses. For example, from 0 to 30 the difference
    /// is 30, the step is 3 and nine pulses show 3 to 27, then a final pulse shows 30. From 10 to
    /// 13 the step is 1, two pulses show 11 and 12, then the final pulse shows 13. If the score did
    /// not rise, the label is simply set.
    /// </summary>
    IEnumerator PunchoutScore(TextMeshProUGUI scoreUI, int fromScore, int toScore)
    {
        if (toScore > fromScore)
        {
            var difference = toScore - fromScore;
            var maxLoops = 10f;
            var incrementAmount = difference > maxLoops ? Mathf.RoundToInt(difference / maxLoops) : 1;
            for (int i = 0; i < Mathf.Min(difference, maxLoops)  - 1; i++)
            {
                yield return scoreUI.transform.parent.DOScale(Vector3.one * 1.19f, 0.1f).WaitForCompletion();
                fromScore += incrementAmount;
                scoreUI.text = fromScore.ToString();
                yield return scoreUI.transform.parent.DOScale(Vector3.one, 0.1f).WaitForCompletion();
            }
            // The extra pulse only runs when the stepped loop stopped short of the target.
            if (scoreUI.text != toScore.ToString())
            {
                yield return scoreUI.transform.parent.DOScale(Vector3.one * 1.19f, 0.1f).WaitForCompletion();
                scoreUI.text = toScore.ToString();
                yield return scoreUI.transform.parent.DOScale(Vector3.one, 0.1f).WaitForCompletion();
            }
        }
        scoreUI.text = toScore.ToString();
        yield return null;
    }

    IEnumerator UpdateLoopingSoundsForScene()
    {
        var aManager = Registry.Find<AudioManager>();

        // The intro music is faded out while the crowd ambience starts at zero volume and is faded
        // in. Game music joins one second later, also from zero.
        aManager.FadeOutLoopAndKill(AudioSourceEnum.INTROHIPHOPMUSIC, 3);

        _ambientCrowd = Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.CROWDAMBIENT, false);
        _ambientCrowd.volume = 0f;
        Registry.Find<AudioManager>().FadeAudio(_ambientCrowd, 0.05f, 3f);

        yield return new WaitForSeconds(1f);

        var gameMusic = Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.GAMEHIPHOPMUSIC);
        gameMusic.volume = 0f;
        Registry.Find<AudioManager>().FadeAudio(gameMusic, 0.6f, 3f);
    }

    /// <summary>
    /// One indicator is lit per playable card, capped at the array length. For example, with 2
    /// playable cards and 4 images, images 0 and 1 are shown and images 2 and 3 are hidden.
    /// </summary>
    void OnPlayerHandUpdated(OBDALIA.NBAEngine.Runtime.RGamePlayer player)
    {
        var count = StateHandler.Instance.GetPlayableActionCards(player).Count();
        var obj = StateHandler.Instance.IsPlayerLocal(player) ? LocalPlays : RemotePlays;
        for (int i = 0; i < obj.Length; i++)
        {
            obj[i].gameObject.SetActive(count > i);
        }
    }
    #endregion
}
