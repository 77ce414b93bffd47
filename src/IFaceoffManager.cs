/*
 * Defines the faceoff steps a gameplay screen drives; most return a YieldInstruction so a
 * coroutine can yield until each step ends. The generic interface adds player-specific entrance
 * queuing and per-phase transform lookup on top of the non-generic one.
 */
using TC;
using OBDALIA.NBAEngine.Events;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;
using UnityEngine;

/// <summary>
/// Interface pointing at the faceoff manager on the GameplayScreen.
/// </summary>
/// <typeparam name="TPlayer">The type of player.</typeparam>
public interface IFaceoffManager<TPlayer> : IFaceoffManager
{
    YieldInstruction QueuePlayerForEntrance(TPlayer player);
    TransformData GetTransformDataForPlayerForFaceoffPhase(TPlayer player, FaceoffConfig.FaceoffPhase phase);
}

public interface IFaceoffManager
{
    YieldInstruction ShowJumpBallResult(JumpBall data);
    YieldInstruction FaceoffStageBegin();

    YieldInstruction SetupCurrentFaceoff();
    /// <summary>
    /// ActivateFaceoff and UpdateMeters return void, so they give callers nothing to yield on.
    /// </summary>
    void ActivateFaceoff();

    YieldInstruction StartDefensivePlay();
    YieldInstruction StartOffensivePlay();
    YieldInstruction ShowShotResolution(ShotResolved data);

    YieldInstruction EndCurrentFaceoff();
    YieldInstruction FaceoffStageEnd();

    YieldInstruction SetupFaceoffPhase(FaceoffConfig.FaceoffPhase phase);
    void UpdateMeters(MultiHitMeter.MeterValueComponent comps);

    FaceoffConfig ActiveConfig { get; }
    bool IsPrepped { get; }
}
