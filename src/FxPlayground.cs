/*
 * Lets faceoff animations and effects be triggered by hand. Start spawns five local and five
 * remote placeholder players from one prefab and parks them off screen. Public methods then queue
 * entrances, switch the active play type, call the FaceoffManager stage steps and play named
 * animations. The base class queries the overrides for players, sides and court slots: slots
 * follow each player's index in its list, and a faceoff pairs the local and remote player at one
 * random index. Start must run before any other call, since it creates the lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TC;
using OBDALIA.NBAEngine;
using OBDALIA.NBAEngine.Models;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using StringBuilder = System.Text.StringBuilder;

public class FxPlayground : FaceoffManager<Transform>
{
    public GameObject PlayerDiamondPrefab;
    public InputField AnimName;
    private List<Transform> _localPlayers;
    private List<Transform> _remotePlayers;
    private PlayType _activePlayType;


    protected override bool IsPlayerLocal(Transform player)
    {
        return _localPlayers.Contains(player);
    }

    protected override PlayType GetPlayerPlayType(Transform player)
    {
        // Players carry no side of their own here; only ActivePlayType changes.
        return PlayType.None;
    }

    protected override Transform GetPlayerTransform(Transform player)
    {
        return player;
    }

    /// <summary>
    /// Player i of either list stands in slot i of the matching GameCourt slot list.
    /// </summary>
    protected override TransformData GetCourtTransformForPlayer(Transform player)
    {
        Transform value = null;
        if (IsPlayerLocal(player))
        {
            value = GameCourt.Instance.LocalSlots[_localPlayers.IndexOf(player)];
        }
        else
        {
            value = GameCourt.Instance.RemoteSlots[_remotePlayers.IndexOf(player)];
        }
        return new TransformData(value);
    }

    public override PlayType ActivePlayType
    {
        get { return _activePlayType; }
    }

    protected override IEnumerable<Transform> GetAllPlayers()
    {
        // Union drops duplicates and returns local players first, then any remote ones not already
        // listed.
        return _localPlayers.Union(_remotePlayers);
    }

    protected override IEnumerable<Transform> GetFaceoffPlayers()
    {
        // Random.Range with int bounds excludes the upper one, so the index is 0 to 4, matching
        // the five players per side created in Start.
        var index = Random.Range(0, 5);
        var players = new List<Transform>();
        players.Add(_localPlayers[index]);
        players.Add(_remotePlayers[index]);

        return players;
    }

    protected override IEnumerator SetupCurrentFaceoffCo()
    {
        // Every time is new faceoff, we destroy manual launcher.
        Animations.DestroyManualVfx();
        yield break;
    }

    public void TogglePlayType()
    {
        // Switches to Offense from any other value and to Defense from Offense.
        _activePlayType = (_activePlayType != PlayType.Offense ? PlayType.Offense : PlayType.Defense);
    }

    void MovePlayersOffScreen(List<Transform> players)
    {
        // Parking at (100, 100, 100) keeps players out of view before their entrance is queued.
        players.ForEach(x=> x.position = Vector3.one*100);
    }

    public void BringInLocal()
    {
        MovePlayersOffScreen(_localPlayers);
        _localPlayers.ForEach(x => QueuePlayerForEntrance(x));
    }

    public void BringInRemote()
    {
        MovePlayersOffScreen(_remotePlayers);
        _remotePlayers.ForEach(x => QueuePlayerForEntrance(x));
    }

    /// <summary>
    /// These four setters change the play type and then call a base stage step: the MatchupPhase
    /// ones call FaceoffStageEnd, the plain Phase ones FaceoffStageBegin.
    /// </summary>
    public void SetOffenseMatchupPhase()
    {
        _activePlayType = PlayType.Offense;
        base.FaceoffStageEnd();
    }

    public void SetDefenseMatchupPhase()
    {
        _activePlayType = PlayType.Defense;
        base.FaceoffStageEnd();
    }

    public void PlayAnimation()
    {
        // The animation name is read from the AnimName input field at call time.
        Animations.PlayAnimation(AnimName.text, true);
    }

    public void SetOffensePhase()
    {
        _activePlayType = PlayType.Offense;
        base.FaceoffStageBegin();
    }

    public void SetDefensePhase()
    {
        _activePlayType = PlayType.Defense;
        base.FaceoffStageBegin();
    }

    public void BeginFaceoff()
    {
        base.SetupCurrentFaceoff();
    }

    public void PlayIdle()
    {
        Animations.DestroyManualVfx();
        Animations.Idle();
    }

    public void PlayScore()
    {
        Animations.ShootAndScore();
    }

    public void PlayMiss()
    {
        Animations.ShootAndMiss();
    }

    public void PlayUnstoppable()
    {
        Animations.ShootUnstoppable();
    }

    public void PlayBlocked()
    {
        Animations.ShootBlocked();
    }
    
    /// <summary>
    /// Builds both five-player lists before anything else can use them, then hides all ten players.
    /// </summary>
    protected void Start()
    {
        _activePlayType = PlayType.Offense;
        _localPlayers = new List<Transform>();
        _remotePlayers = new List<Transform>();
        for (var i = 0; i < 5; i++)
        {
            _localPlayers.Add(ObjMgr.Instance.Instantiate<Transform>(PlayerDiamondPrefab));
            _remotePlayers.Add(ObjMgr.Instance.Instantiate<Transform>(PlayerDiamondPrefab));
        }
        MovePlayersOffScreen(_localPlayers);
        MovePlayersOffScreen(_remotePlayers);
    }

}
