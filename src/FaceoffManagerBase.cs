/*
 * Stages the camera and court players for each faceoff stage. FaceoffManagerBase holds a static
 * Instance, which FaceoffManager<TPlayer> sets in Awake. FaceoffStageBegin chooses ActiveConfig
 * from ActivePlayType, and SetupFaceoffPhase, GetTransformSetForPlayer and StartDefensivePlay read
 * ActiveConfig, so begin must come first. Each phase tweens the camera rig and players to
 * transforms taken from the active config, and FaceoffStageEnd returns them to CameraHome and
 * their court spots. Subclasses supply the player list, locality and transforms through the
 * abstract members, and can extend the flow through the virtual coroutine hooks.
 */
using OBDALIA.NBAEngine.Events;
using UnityEngine;
using System.Collections.Generic;
using OBDALIA.NBAEngine.Models;
using DG.Tweening;
using TC.CCGEngine.Runtime;
using OBDALIA.NBAEngine.Interaction;
using System.Linq;
using TC;
using System;
using OBDALIA.ObjectRegistry;
using OBDALIA.NBAEngine.Runtime;
using System.Collections;

public class FaceoffManagerBase : MonoBehaviour
{
    public static IFaceoffManager<TPlayer> GetTypedInstance<TPlayer>()
    {
        // The as-cast yields null if no manager has woken yet or if the registered one uses a
        // different player type.
        return Instance as IFaceoffManager<TPlayer>;
    }

    /// <summary>
    /// Assigned in FaceoffManager.Awake; if several managers wake, the last one is kept.
    /// </summary>
    public static IFaceoffManager Instance { get; protected set; }
}

public abstract class FaceoffManager<TPlayer> : FaceoffManagerBase, IFaceoffManager, IFaceoffManager<TPlayer>
{
    #region Public Interface

    //The starting position faceoff configuration for the local user.
    public FaceoffConfig OffensivePlay;
    public FaceoffConfig DefensivePlay;
    /// <summary>
    /// Stays null until FaceoffStageBegin picks the offensive or defensive config.
    /// </summary>
    public FaceoffConfig ActiveConfig { get; private set; }
    /// <summary>
    /// True from FaceoffStageBegin until FaceoffStageEnd.
    /// </summary>
    public bool IsPrepped { get; protected set; }

    public Transform CameraHome;

    public GameCameraRig CameraContainer;
    public BallAnimations Animations;
    public ShotDiamondRig ShotDiamondRig;
    public GameObject ShotRigPrefab;

    /// <summary>
    /// Created on first use; it holds players waiting for the next team entrance.
    /// </summary>
    private List<TPlayer> _entranceList;

    /// <summary>
    /// Only the fanfare choice matters here: Player1 if the local player is active for matching,
    /// otherwise Player2; the jump ball data is not read.
    /// </summary>
    public YieldInstruction ShowJumpBallResult(JumpBall data)
    {
        int fanfareType;

        if (StateHandler.Instance.IsLocalPlayerActiveForMatching())
        {
            fanfareType = (int)Fanfare.FanfareType.Player1;
        }
        else
        {
            fanfareType = (int)Fanfare.FanfareType.Player2;
        }

        return Fanfare.Show((Fanfare.FanfareType)fanfareType);
    }

    public YieldInstruction FaceoffStageBegin()
    {
        IsPrepped = true;
        var activePlay = ActivePlayType;
        // Animations receives the same play type that chooses the config, so the ball animations
        // and the staging agree.
        Animations.PlayType = activePlay;

        var isLocal = activePlay == PlayType.Offense;
        ActiveConfig = isLocal ? OffensivePlay : DefensivePlay;

        this.ShotDiamondRig.transform.SetTransformData(new TransformData(ActiveConfig.Goal));

        // This fanfare is not awaited; the returned yield covers only the Prep staging coroutine.
        Fanfare.Show(isLocal ? Fanfare.FanfareType.LocalShoot : Fanfare.FanfareType.RemoteShoot,
            GameUI.Instance.GetComponent<RectTransform>());

        return StartCoroutine(FaceoffStageBeginCo());
    }

    public YieldInstruction FaceoffStageEnd()
    {
        IsPrepped = false;
        GameUI.Instance.LocalMeter.Hide(true);
        GameUI.Instance.RemoteMeter.Hide(true);

        // Hides both meters first, then returns the camera and player return-home sequence.
        return AnimateCameraAndPlayersForFaceoffStageEnd();
    }

    public YieldInstruction QueuePlayerForEntrance(TPlayer player)
    {
        if (_entranceList == null)
        {
            _entranceList = new List<TPlayer>();
        }

        _entranceList.Add(player);

        // Players are brought in five at a time. For example, over seven calls the fifth starts
        // the entrance and the sixth and seventh wait for the next batch; calls that do not
        // complete a batch return null.
        if (_entranceList.Count == 5)
        {
            // The array is copied before the list is cleared because the coroutine walks it over
            // several frames while new players may already be queuing.
            var players = _entranceList.ToArray();
            _entranceList.Clear();
            return StartCoroutine(BringInTeam(players));
        }

        return null;
    }

    public YieldInstruction SetupCurrentFaceoff()
    {
        return StartCoroutine(SetupCurrentFaceoffCo());
    }

    /// <summary>
    /// The shot clock starts unless the "faceoff_cards" tutorial step is unseen and the remote
    /// player is AI. The card hand is enabled in every case.
    /// </summary>
    public void ActivateFaceoff()
    {
        var _tutorialTracker = Registry.Find<ITutorialTracker>();
        if (_tutorialTracker != null && !_tutorialTracker.HasSeenStep("faceoff_cards", true))
        {
            //Delay the timer until tutorial has clicked Fight and Choose a Card
            if (StateHandler.Instance.GetRemotePlayer().IsAI)
            {
                //wait for get-ready message to Finish before clicking FIGHT
            }
            else
            {
                //Start the clock, because this is not AI and not ready
                GameUI.Instance.ShotClock.StartClock(UserGameController.MATCHUP_TIME, (ShotClockFinalizer));
            }
        }
        else
        {
            //Tutorial complete or no tutorial - start the clock!
            GameUI.Instance.ShotClock.StartClock(UserGameController.MATCHUP_TIME, (ShotClockFinalizer));
        }
        GameUI.Instance.CardHand.SetEnabled(true);
    }

    public void UpdateMeters(MultiHitMeter.MeterValueComponent comps)
    {
        var meterData = GameProcessor.Instance.GetMeterDataForFaceoffIndex(StateHandler.Instance.State.FaceoffIndex);
        // When the local player is on offense, the local meter is the offense meter and the remote
        // meter is the defense meter; otherwise the roles swap.
        var isLocal = StateHandler.Instance.GetPlayTypeForLocalPlayer() == PlayType.Offense;
        var bar = isLocal ? GameUI.Instance.LocalMeter : GameUI.Instance.RemoteMeter;
        var me = isLocal ? GameUI.Instance.RemoteMeter : GameUI.Instance.LocalMeter;

        bar.SpeedModifier = meterData.OffenseMeterSpeedMultiplier;
        bar.SetHitSize(meterData.OffenseNormalRange.Range, meterData.OffenseBonusRange.Range);

        me.SpeedModifier = meterData.DefenseMeterSpeedMultiplier;
        // The defense meter gets no bonus range: its second hit size is 0.
        me.SetHitSize(meterData.DefenseNormalRange.Range, 0f);
    }

    public YieldInstruction StartDefensivePlay()
    {
        GameUI.Instance.CardHand.SetEnabled(false);
        GameUI.Instance.CardHand.Hide();

        var newMeterData = new TransformData(GameUI.Instance.LocalMeter.transform);
        // The meter's local position, with y set to -350, is taken as a point in GameUI space and
        // converted to world space for the tween target.
        newMeterData.WorldPosition = GameUI.Instance.transform.TransformPoint(GameUI.Instance.LocalMeter.transform.localPosition.SetY(-350f));
        newMeterData.LocalScale = Vector3.one * .8f;

        // The meter slides down and shrinks to 0.8 scale over 0.5s while the other panels hide.
        GameUI.Instance.LocalMeter.transform.TweenToTransform(newMeterData, .5f, ease: DG.Tweening.Ease.InOutQuart);

        GameUI.Instance.RemoteMeter.Hide(animate: true);
        GameUI.Instance.DefensePlayerInfo.Hide(animate: true);
        GameUI.Instance.OffensePlayerInfo.Hide(animate: true);

        if (StateHandler.Instance.GetPlayTypeForLocalPlayer() == PlayType.Defense)
        {
            GameUI.Instance.LocalMeter.Fanfare.PlayType = PlayType.Defense;
            GameUI.Instance.LocalMeter.Fanfare.Show();

            GameUI.Instance.LocalMeter.StartMeter(StateHandler.Instance.State.BlockCount,
                GameUI.Instance.LocalMeter.Fanfare.CountdownHandler);
            // Counts above 10 show the excess as overage: a block count of 13 shows 3.
            if (StateHandler.Instance.State.BlockCount > 10)
                GameUI.Instance.LocalMeter.Overage.Show(StateHandler.Instance.State.BlockCount - 10);
        }

        // Returns the Shot phase staging, so callers wait for the camera and player moves, not for
        // the meter.
        return SetupFaceoffPhase(FaceoffConfig.FaceoffPhase.Shot);
    }


    /// <summary>
    /// Always returns null, so callers never wait on it. The local offense starts its meter with
    /// ShotCount and shows any count beyond 10 as overage; otherwise the local faceoff players that
    /// define a ShotPhaseB set tween to their ShotPhase transform over 0.25s.
    /// </summary>
    public YieldInstruction StartOffensivePlay()
    {
        if (StateHandler.Instance.GetPlayTypeForLocalPlayer() == PlayType.Offense)
        {
            GameUI.Instance.LocalMeter.Fanfare.PlayType = PlayType.Offense;
            GameUI.Instance.LocalMeter.Fanfare.Show();

            GameUI.Instance.LocalMeter.StartMeter(StateHandler.Instance.State.ShotCount,
                GameUI.Instance.LocalMeter.Fanfare.CountdownHandler);
            if (StateHandler.Instance.State.ShotCount > 10)
                GameUI.Instance.LocalMeter.Overage.Show(StateHandler.Instance.State.ShotCount - 10);
        }
        else
        {
            foreach (var p in GetFaceoffPlayers().Where(IsPlayerLocal))
            {
                var target = GetPlayerTransform(p);
                var transformSet = GetTransformSetForPlayer(p);
                if (transformSet.ShotPhaseB != null)
                {
                    target.TweenToTransform(transformSet.ShotPhase, .25f, ease: DG.Tweening.Ease.InOutSine);
                }
            }
        }

        return null;
    }
    #endregion Public Interface

    protected void Awake()
    {
        FaceoffManagerBase.Instance = this;
    }

    #region Private Methods

    public YieldInstruction SetupFaceoffPhase(FaceoffConfig.FaceoffPhase phase)
    {
        // The rig is reset only when units-per-degree actually changes, so repeated phases do not
        // restart it.
        if (CameraContainer.UnitsPerDegree != GameCameraLocalSet.FACEOFF_UNITS_PER_DEGREE)
        {
            CameraContainer.UnitsPerDegree = GameCameraLocalSet.FACEOFF_UNITS_PER_DEGREE;
            CameraContainer.Reset();
        }

        var s = DOTween.Sequence();
        // The camera tween runs 1s from time 0; player tweens are also inserted at 0, so
        // everything runs in parallel and the sequence ends after the camera's 1s.
        s.InsertTweenToTransform(this.CameraContainer.transform, ActiveConfig.Camera.GetTransformDataForFaceoffPhase(phase), 1f, 0f, Ease.InOutQuart);

        // Prep and End move every player; the other phases move only the faceoff players.
        foreach (var p in GetPlayersForFaceoffPhase(phase))
        {
            var target = GetPlayerTransform(p);

            //Ensure we don't become a child of a player wrapper - we don't want to be
            //moved by the folders unintentionally.
            target.parent = null;

            //Get the appropriate transform set from the local or remote camera config
            var transformSet = GetTransformSetForPlayer(p);

            var data = transformSet.GetTransformDataForFaceoffPhase(phase);
            var moveRoot = transformSet.GetAnimatedContainerForPhase(phase);

            // When the phase defines an animated container, it is snapped to the phase's transform
            // and the player is parented to it, so anything that later moves the container carries
            // the player.
            if (moveRoot != null)
            {
                moveRoot.SetTransformData(data);
                target.parent = moveRoot;
            }

            //Animate directly to final target position and rotation.
            s.InsertTweenToTransform(target, data, .5f, ease: Ease.InOutQuart);

            // In the Shot phase a second move starts at 0.5s, after the first finishes, and ends
            // at 0.75s.
            if (phase == FaceoffConfig.FaceoffPhase.Shot && transformSet.ShotPhaseB != null)
            {
                s.InsertTweenToTransform(target, transformSet.ShotPhaseB, .25f, delay: .5f,
                    ease: Ease.InOutQuart);
            }
        }

        return s.WaitForCompletion();
    }

    private IEnumerable<TPlayer> GetPlayersForFaceoffPhase(FaceoffConfig.FaceoffPhase phase)
    {
        return phase == FaceoffConfig.FaceoffPhase.Prep || phase == FaceoffConfig.FaceoffPhase.End
            ? GetAllPlayers()
            : GetFaceoffPlayers();
    }

    /// <summary>
    /// Each player starts 30 units above its court spot and drops in over 0.5s, each start 0.1s
    /// after the last. With five players the last drop starts at 0.4s and ends at 0.9s, and the
    /// final waits finish at 1.0s.
    /// </summary>
    IEnumerator BringInTeam(TPlayer[] players)
    {
        foreach (var player in players)
        {
            var target = GetPlayerTransform(player);

            var dest = GetCourtTransformForPlayer(player);

            //Get data for destination position. Move vertically off screen.
            target.position = dest.WorldPosition.SetY(30f);
            target.TweenToTransform(dest, .5f, ease: Ease.OutQuart);

            yield return new WaitForSeconds(.1f);
        }

        yield return new WaitForSeconds(.5f);
    }

    protected YieldInstruction AnimateCameraAndPlayersForFaceoffStageEnd()
    {
        // As with the faceoff value, the rig is reset only when this value differs.
        if (CameraContainer.UnitsPerDegree != 0.088889f)
        {
            CameraContainer.UnitsPerDegree = 0.088889f;
            CameraContainer.Reset();
        }

        var s = DOTween.Sequence();
        // Camera and players all tween over 0.5s from time 0, so the returned yield completes
        // after 0.5s.
        s.InsertTweenToTransform(CameraContainer.transform, CameraHome, .5f, ease: Ease.InOutSine);

        //Animate each CourtPlayer.
        foreach (var p in GetAllPlayers())
        {
            var target = GetPlayerTransform(p);

            //Get data for destination position.
            var dest = GetCourtTransformForPlayer(p);

            s.InsertTweenToTransform(target, dest, .5f, ease: Ease.InOutSine);
        }

        return s.WaitForCompletion();
    }

    public TransformData GetTransformDataForPlayerForFaceoffPhase(TPlayer player, FaceoffConfig.FaceoffPhase phase)
    {
        return GetTransformSetForPlayer(player).GetTransformDataForFaceoffPhase(phase);
    }

    public FaceoffTransformSet GetTransformSetForPlayer(TPlayer player)
    {
        // Local players use the LocalPlayer set and others use RemotePlayer; this needs
        // ActiveConfig set by FaceoffStageBegin.
        return IsPlayerLocal(player) ? ActiveConfig.LocalPlayer : ActiveConfig.RemotePlayer;
    }


    #endregion Private Methods

    public YieldInstruction ShowShotResolution(ShotResolved data)
    {
        // In the base class the hook finishes at once; subclasses override ShowShotResolutionCo to
        // animate.
        return StartCoroutine(ShowShotResolutionCo(data));
    }

    public YieldInstruction EndCurrentFaceoff()
    {
        GameUI.Instance.DefensePlayerInfo.Hide(animate: true);
        GameUI.Instance.OffensePlayerInfo.Hide(animate: true);

        // The End phase moves every player, not only those in the faceoff.
        return SetupFaceoffPhase(FaceoffConfig.FaceoffPhase.End);
    }

    /// <summary>
    /// The callback for when the shot clock runs out: it cancels any drags and finalizes the turn
    /// only if the phase is not already finalized, so a player who finished in time is not
    /// finalized twice.
    /// </summary>
    private void ShotClockFinalizer()
    {
        Dragger.Instance.CancelAll();
        if (!UserGameController.Local.CurrentPhaseFinalized)
        {
            UserGameController.Local.FinalizeTurn();
        }
    }

    #region Abstract Methods
    /// <summary>
    /// Subclasses define which players exist, which are local, and where each one stands.
    /// </summary>
    protected abstract bool IsPlayerLocal(TPlayer player);
    protected abstract PlayType GetPlayerPlayType(TPlayer player);
    protected abstract IEnumerable<TPlayer> GetAllPlayers();
    protected abstract IEnumerable<TPlayer> GetFaceoffPlayers();
    protected abstract Transform GetPlayerTransform(TPlayer player);
    protected abstract TransformData GetCourtTransformForPlayer(TPlayer player);
    public abstract PlayType ActivePlayType { get; }
    #endregion

    private void MeterCountdown(int timeLeft)
    {
        // 2 shows READY, 1 shows GO, and any other value shows nothing.
        switch (timeLeft)
        {
            case 2:
                FloatingText.Show("READY", Vector3.zero);
                break;
            case 1:
                FloatingText.Show("GO", Vector3.zero);
                break;
        }
    }

    protected virtual IEnumerator FaceoffStageBeginCo()
    {
        // By default, beginning a stage only stages the Prep phase.
        yield return SetupFaceoffPhase(FaceoffConfig.FaceoffPhase.Prep);
    }

    protected virtual IEnumerator SetupCurrentFaceoffCo()
    {
        // These hooks do nothing unless a subclass overrides them.
        yield break;
    }

    protected virtual IEnumerator ShowShotResolutionCo(ShotResolved data)
    {
        yield break;
    }

    protected virtual void SetupStateForFaceoffStage()
    {
    }
}
