using System.Linq;
using UnityEngine;
using OBDALIA.NBAEngine.Runtime;

/// <summary>
/// Spots for the player cards on the court: five slots per side and a bench spot per side.
/// </summary>
public class GameCourt : MonoBehaviour
{
    public Transform[] LocalSlots;
    public Transform[] RemoteSlots;

    private Transform _localBench;
    private Transform _remoteBench;
    private static GameCourt _instance;

    public static GameCourt Instance
    {
        get
        {
            if (_instance == null)
                _instance = ObjMgr.GetOrCreateSingleton<GameCourt>();
            return _instance;
        }
    }

    protected void Awake()
    {
        // The local side sits in front of the camera, the remote side across the court.
        LocalSlots = Enumerable.Range(0, 5).Select(i => CreateSpot("LocalSlot" + i, (i - 2) * 3f, -4f)).ToArray();
        RemoteSlots = Enumerable.Range(0, 5).Select(i => CreateSpot("RemoteSlot" + i, (i - 2) * 3f, 4f)).ToArray();
        _localBench = CreateSpot("LocalBench", -10f, -4f);
        _remoteBench = CreateSpot("RemoteBench", 10f, 4f);
    }

    private Transform CreateSpot(string name, float x, float z)
    {
        var spot = new GameObject(name).transform;
        spot.SetParent(transform, false);
        spot.localPosition = new Vector3(x, 0f, z);
        return spot;
    }

    /// <summary>
    /// The card's court slot, or its bench spot when it is not on the court.
    /// </summary>
    public Transform GetTransformForPlayerCard(RPlayerCardInstance card)
    {
        var slot = StateHandler.Instance.State.Court.GetSlotForPlayerCardInstance(card);
        if (slot == null)
            return GetStandbyForPlayerCard(card);
        return (StateHandler.Instance.IsPlayerLocal(card.Player) ? LocalSlots : RemoteSlots)[slot.Index];
    }

    public Transform GetStandbyForPlayerCard(RPlayerCardInstance card)
    {
        return StateHandler.Instance.IsPlayerLocal(card.Player) ? _localBench : _remoteBench;
    }
}
