/*
 * Base for matches against another networked client. It stores the match, builds a networked
 * processor bound to it, and gives the local account a user controller with an action queue and
 * every other player a remote controller. At game end it settles the match with the server, runs a
 * subclass hook, then the shared stats, dialogs and exit, in that order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CoreExtensions;
using TC.CCGEngine.Client;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;
using OBDALIA.ObjectRegistry;
using OBDALIA.Renrevel.Multiplayer;
using OBDALIA.Utils;

public abstract class BaseNetworkGame : BaseGameWrapper
{
    [System.NonSerialized]
    protected Match _match;

    protected BaseNetworkGame()
    {

    }

    protected virtual void Initialize(Match match, GameState initialState, GameEngineDirectives engineDirectives)
    {
        _match = match;
        // The match is stored before the shared initialization, so it is set by the time
        // OnSceneLoad reads it.
        Initialize(initialState, engineDirectives);
    }

    protected override void OnSceneLoad()
    {
        var processor = GameProcessor.Init<NetworkedGameProcessor>(_initialState, _engineDirectives);
        processor.Match = _match;

        CreateNetworkedControllers(processor, _initialState.Players);

        base.OnSceneLoad();
    }

    protected IEnumerator ResolveMatch()
    {
        // Only the winner resolves the match; the loser polls the game every 0.1 seconds until its
        // status is COMPLETED, with no time limit.
        if (_clientWon)
        {
            yield return this.WaitFor(_match.Resolve(Account.Instance.Id, "9299fef4-e739-41cb-b6e5-76b79a1fc3de"));
        }
		else
		{
			while (true)
			{
				var op = _match.GetGame();
				yield return this.WaitFor(op);
				if (op.Value.Status == GameStatus.COMPLETED)
				{
					break;
				}
				yield return new UnityEngine.WaitForSeconds(0.1f);
			}
		}
    }

    /// <summary>
    /// Sealed so that match settlement always runs before the subclass hook and the shared end
    /// flow.
    /// </summary>
    protected sealed override IEnumerator OnPhaseEnd()
    {
        yield return StartCoroutine(ResolveMatch());
        yield return StartCoroutine(InternalOnPhaseEnd());
        yield return StartCoroutine(base.OnPhaseEnd());
    }

    protected abstract IEnumerator InternalOnPhaseEnd();

    protected void CreateNetworkedControllers(NetworkedGameProcessor processor, List<RGamePlayer> players)
    {
        foreach (var p in players)
        {
            // Matches PlayerId to the account; that player alone gets the networked action queue,
            // and each other player gets a remote controller.
            if (p.PlayerId == Account.Instance.Id)
            {
                CreateGameController<GameProcessor, UserGameController>(processor, p, true);
            }
            else
            {
                CreateGameController<NetworkedGameProcessor, RemoteGameController>(processor, p);
            }
        }
    }

    protected override GameMode _mode
    {
        // Server when the first player's Id equals the account id, otherwise Client.
        get { return _initialState.Players[0].Id == Account.Instance.Id ? GameMode.Server : GameMode.Client; }
    }

    protected override string GameId
    {
        get { return _match.GameId; }
    }

}
