/*
 * Offers the game client's fetch and update calls as IAsyncOp coroutines for reading a game, its
 * state and its action list, and for sending status, data or action changes. Each coroutine starts
 * the API call, waits for it with WaitFor, and then yields the value it extracted. If the call
 * fails, nothing more is yielded. State and actions go in and out as text through the serializer
 * registered as "JsonDotNet". Awake has to inject the dependencies before any other method runs.
 */
using System.Collections;
using System.Collections.Generic;
using CoreExtensions;
using TC.Analytics;
using OBDALIA.Renrevel;
using OBDALIA.Renrevel.Multiplayer;
using OBDALIA.NBAEngine.Events;
using OBDALIA.NBAEngine.Runtime;
using OBDALIA.ObjectRegistry;
using TC.Serialization;
using OBDALIA.Utils;
using UnityEngine;

public class GameService : MonoBehaviour, IObjectRegistryClient, IGameService, OBDALIA.Renrevel.Multiplayer.IGameService<Game, GameState, NBAPlayerAction>
{
    [ObjectRegistryDependency]
    protected IGameClient<Game, GameState, NBAPlayerAction> _gameClient;
    [ObjectRegistryDependency("JsonDotNet")]
    protected ISerializer _serializer;

    public GameService()
    {
    }

    public void Awake()
    {
        this.InjectObjectRegistryDependencies();
    }

    public IAsyncOp<Game> GetGame(string id)
    {
        return this.AsyncOp<Game>(GetGameCoroutine(id));
    }

    /// <summary>
    /// Get coroutines check HasResponse before reading the response, while update coroutines check
    /// !HasError.
    /// </summary>
    protected IEnumerator GetGameCoroutine(string id)
    {
        IAsyncAPICall<GetGameResponse<Game, GameState, NBAPlayerAction>> call = _gameClient.GetGame(id, null, null);
        yield return this.WaitFor(call);
        
        if (call.HasResponse)
        {
            yield return call.Response.Game;
        }
    }

    public IAsyncOp<GameState> GetGameData(string id)
    {
        return this.AsyncOp<GameState>(GetGameDataCoroutine(id));
    }

    protected IEnumerator GetGameDataCoroutine(string id)
    {
        IAsyncAPICall<GetGameResponse<Game, GameState, NBAPlayerAction>> call = _gameClient.GetGameData(id, null, null);
        yield return this.WaitFor(call);
        
        if (call.HasResponse)
        {
            yield return call.Response.Game.Data;
        }
    }

    public IAsyncOp<NBAPlayerAction[]> GetGameActions(string id, int index = 0)
    {
        return this.AsyncOp<NBAPlayerAction[]>(GetGameActionsCoroutine(id, index));
    }

    /// <summary>
    /// index is passed straight to the client as the place to start reading actions. Null or empty
    /// strings are removed before deserializing, so ["x", "", null] gives one action.
    /// </summary>
    protected IEnumerator GetGameActionsCoroutine(string id, int index)
    {
        IAsyncAPICall<GetGameActionsResponse> call = _gameClient.GetGameActions(id, index, null, null);
        yield return this.WaitFor(call);

        if (call.HasResponse)
        {
            List<string> actionList = new List<string>(call.Response.Actions);
            yield return actionList.FindAll(x => !string.IsNullOrEmpty(x))
                .ConvertAll(x => _serializer.DeserializeFromText<NBAPlayerAction>(x))
                .ToArray();
        }
    }

    public IAsyncOp<Game> UpdateGameStatus(string id, GameStatus status)
    {
        return this.AsyncOp<Game>(UpdateGameCoroutine(id, new UpdateStatusOperation(status)));
    }

    public IAsyncOp<Game> UpdateGameData(string id, GameState data)
    {
        return this.AsyncOp<Game>(UpdateGameCoroutine(id, new UpdateDataOperation(_serializer.SerializeToText(data))));
    }

    public IAsyncOp<Game> AddGameAction(string id, NBAPlayerAction action)
    {
        return this.AsyncOp<Game>(UpdateGameCoroutine(id, new AddActionOperation(_serializer.SerializeToText(action))));
    }

    /// <summary>
    /// Each action is serialized separately, and all of them go in a single UpdateGame call. An
    /// empty array still sends a call with no operations.
    /// </summary>
    public IAsyncOp<Game> AddGameActions(string id, NBAPlayerAction[] actions)
    {
        List<AddActionOperation> ops = new List<AddActionOperation>();
        foreach (NBAPlayerAction action in actions)
        {
            ops.Add(new AddActionOperation(_serializer.SerializeToText(action)));
        }
        return this.AsyncOp<Game>(UpdateGameCoroutine(id, ops.ToArray()));
    }

    /// <summary>
    /// This is not an iterator itself. It returns the array overload's coroutine, so the client
    /// call only happens once that coroutine is run.
    /// </summary>
    protected IEnumerator UpdateGameCoroutine(string id, GameOperation op)
    {
        return UpdateGameCoroutine(id, new GameOperation[]{op});
    }

    protected IEnumerator UpdateGameCoroutine(string id, GameOperation[] ops)
    {
        IAsyncAPICall<GetGameResponse<Game, GameState, NBAPlayerAction>> call = _gameClient.UpdateGame(id, ops, null, null);
        yield return this.WaitFor(call);

        if (!call.HasError)
        {
            yield return call.Response.Game;
        }
    }
}
