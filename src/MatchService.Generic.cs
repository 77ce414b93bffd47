/*
 * Handles matchmaking for the local account: finding an open match, accepting or sending a direct
 * challenge, fetching a match and recording its winner. Most public methods wrap a coroutine in an
 * async op, and the coroutines call the match client and send pubsub messages on account channels
 * to signal challenges and joins. The find, accept and send coroutines count themselves in
 * _opCount. CancelWaitingMatches sets _cancel and waits for that count to reach zero, which cuts
 * short the waits in WaitForOpponent. ChallengeReceived is raised only from the pubsub handler
 * that OnEnable subscribes.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using CoreExtensions;
using OBDALIA.Utils;
using OBDALIA.ObjectRegistry;
using OBDALIA.Data;
using OBDALIA.Serialization;
using TC.Serialization;
using OBDALIA.Pubsub;
using OBDALIA.Renrevel;
using OBDALIA.Renrevel.Goals;
using OBDALIA.Renrevel.Account;
using OBDALIA.Renrevel.Multiplayer;
using CCG.GameSimulation;
using Logger = OBDALIA.Utils.Logger;

public class MatchService<TMatch, TMatchAccountData, TGame, TGameData, TGameAction, TLocalAccount, TRemoteAccount> : BaseService, IMatchService<TMatch, TMatchAccountData>
	where TMatch : BaseMatch<TMatchAccountData>
	where TGame : BaseGame<TGame, TGameData, TGameAction>
	where TGameData : new()
	where TGameAction : new()
	where TLocalAccount : BaseLocalAccount
	where TRemoteAccount : BaseRemoteAccount
{
	/// <summary>
	/// Serves as the pubsub wait timeout and as the length of the unscaled-time polling loop in
	/// WaitForOpponent, which treats it as seconds.
	/// </summary>
	protected const int TIMEOUT = 10;
	
	[ObjectRegistryDependency] protected IMatchClient<TMatch, TMatchAccountData> _matchClient;
	[ObjectRegistryDependency] protected IGameClient<TGame, TGameData, TGameAction> _gameClient;
	[ObjectRegistryDependency] protected IAccountService<TLocalAccount, TRemoteAccount> _accountService;
	[ObjectRegistryDependency] protected IPubsubService _pubsubService;
	[ObjectRegistryDependency("JsonDotNet")] protected ISerializer _serializer;

	/// <summary>
	/// Counts the find, accept and send coroutines still running; their finally blocks decrement
	/// it, so an early yield break still releases the count.
	/// </summary>
	protected int _opCount;
	/// <summary>
	/// True only while CancelWaitingMatchesCoroutine runs; WaitForOpponent checks it to leave its
	/// waiting loops early.
	/// </summary>
	protected bool _cancel;

	public event System.Action<Challenge> ChallengeReceived;

	public void OnEnable()
	{
		_pubsubService.MessageReceived += OnPubsubMessage;
	}

	public void OnDisable()
	{
		_pubsubService.MessageReceived -= OnPubsubMessage;		
	}

	/// <summary>
	/// Only challenge messages on this account's own channel raise the event, and the message
	/// sender becomes the challenger's account id in the Challenge.
	/// </summary>
	protected void OnPubsubMessage(Message message)
	{
		if (message != null && message.Channel == _accountService.Account.Id && message.Data is ChallengeMessageData)
		{
			var data = (ChallengeMessageData)message.Data;
			if (ChallengeReceived != null)
			{
				ChallengeReceived(new Challenge(data.ChallengeId, data.GameType, message.SenderId));
			}
		}
	}

	public IAsyncOp CancelWaitingMatches()
	{
		return this.AsyncOp(CancelWaitingMatchesCoroutine());
	}

	/// <summary>
	/// Keeps _cancel true until every counted operation has ended, then clears it so later searches
	/// are not cut short at once; an operation started in the meantime also sees the flag.
	/// </summary>
	protected System.Collections.IEnumerator CancelWaitingMatchesCoroutine()
	{
		_cancel = true;
		while (_opCount > 0) yield return null;
		_cancel = false;
	}

	public IAsyncOp<TMatch> FindNewMatch(GameType gameType, TMatchAccountData matchAccountData)
	{	
		var coroutine = FindNewMatchCoroutine(gameType, matchAccountData);
		
		return this.AsyncOp<TMatch>(coroutine);
	}

	/// <summary>
	/// Yields nothing on a call error or a null match; otherwise it waits in WaitForOpponent and
	/// then yields the match from the find call.
	/// </summary>
	protected System.Collections.IEnumerator FindNewMatchCoroutine(GameType gameType, TMatchAccountData matchAccountData)
	{
		_opCount++;

		try
		{
			var matchCall = _matchClient.FindMatch(gameType, matchAccountData, null, null);

			yield return this.WaitFor(matchCall);

			if (matchCall.HasError)
			{
				yield break;
			}
			
			var match = matchCall.Response.Match;

			if (match == null)
			{
				yield break;
			}

			// Any match that WaitForOpponent yields is not captured here; the match from FindMatch
			// is yielded after it instead.
			yield return WaitForOpponent(match);

			yield return match;
		}
		finally
		{
			_opCount--;
		}
	}

	public IAsyncOp<TMatch> GetMatch(string id)
	{
		return this.AsyncOp<TMatch>(GetMatchCoroutine(id));
	}

	/// <summary>
	/// A call error yields nothing, so the caller gets no match.
	/// </summary>
	protected System.Collections.IEnumerator GetMatchCoroutine(string id)
	{
		var matchCall = _matchClient.GetMatch(id, null, null);

		yield return this.WaitFor(matchCall);

		if (!matchCall.HasError)
		{
			yield return matchCall.Response.Match;
		}
	}

	public IAsyncOp<TMatch> AcceptChallenge(Challenge challenge, TMatchAccountData matchAccountData)
	{
		var coroutine = AcceptChallengeCoroutine(challenge, matchAccountData);

		return this.AsyncOp<TMatch>(coroutine);
	}

	protected System.Collections.IEnumerator AcceptChallengeCoroutine(Challenge challenge, TMatchAccountData matchAccountData)
	{
		// challenge:
		// create the match against the challenger
		// respond to challenger

		_opCount++;

		try
		{
			// The challenger's account id is passed to CreateMatch, so the accepting side creates
			// the match and the challenger later joins it.
			var matchCall = _matchClient.CreateMatch(challenge.GameType, matchAccountData, challenge.AccountId, null, null);
	
			yield return this.WaitFor(matchCall);
	
			if (matchCall.HasError)
			{
				yield break;
			}
	
			var match = matchCall.Response.Match;
	
			// The acceptance goes to the challenger's account channel and carries the new match's
			// id.
			var publishOp = _pubsubService.Publish(
				challenge.AccountId, 
				new ChallengeAcceptMessageData(challenge.ChallengeId, match.Id)
			);

			yield return this.WaitFor(publishOp);
	
			//wait for opponent (handled by challenger still) for now.
			var joined = this.AsyncOp<TMatch>(WaitForOpponent(match));
			// The wait runs as its own op so that its value, the match WaitForOpponent yields
			// (possibly refreshed or replaced by an AI match), is returned rather than the created
			// match.
			yield return this.WaitFor(joined);

			yield return joined.Value;
		}
		finally
		{
			_opCount--;
		}
	}

	/// <summary>
	/// Publishes the decline to the challenger's channel and returns the publish op directly, with
	/// no match call and no coroutine.
	/// </summary>
	public IAsyncOp<bool> DeclineChallenge(Challenge challenge)
	{
		var op = _pubsubService.Publish(
			challenge.AccountId, 
			new ChallengeDeclineMessageData(challenge.ChallengeId)
		);

		return op;
	}

	public IAsyncOp<TMatch> SendChallenge(GameType gameType, string accountId, TMatchAccountData matchAccountData)
	{
		var coroutine = SendChallengeCoroutine(gameType, accountId, matchAccountData);

		return this.AsyncOp<TMatch>(coroutine);
	}

	protected System.Collections.IEnumerator SendChallengeCoroutine(GameType gameType, string accountId, TMatchAccountData matchAccountData)
	{
		_opCount++;

		try
		{
			// A fresh GUID ties the reply to this challenge, so the filter below ignores responses
			// to any other challenge.
			var challengeId = System.Guid.NewGuid().ToString();
			var messageData = new ChallengeMessageData(challengeId, gameType);

			var publishOp = _pubsubService.Publish(accountId, messageData);

			yield return this.WaitFor(publishOp);

			// A failed publish ends the challenge without waiting for a reply.
			if (!publishOp.Value)
			{
				yield break;
			}

			// Registered right after publishing, so a quick response is not missed.
			var messageWaitOp = _pubsubService.WaitForMessage<ChallengeResponseMessageData>(
				(m) => m.SenderId == accountId && m.Channel == _accountService.Account.Id,
				(d) => d.ChallengeId == challengeId,
				TIMEOUT
			);

			// Polls once per frame; WaitForMessage ends by itself after TIMEOUT, so this loop does
			// not check _cancel.
			while (!messageWaitOp.Done)
			{
				yield return null;
			}

			// Only an acceptance continues the challenge; a decline or a timeout ends it here.
			var responseData = messageWaitOp.Value != null ? messageWaitOp.Value.Data as ChallengeAcceptMessageData : null;

			if (responseData == null)
			{
				yield break;
			}
			// The challenged side created the match, so this side joins it by the match id carried
			// in the acceptance.
			var matchCall = _matchClient.AcceptMatch(responseData.MatchId, matchAccountData, null, null);

			yield return this.WaitFor(matchCall);

			if (matchCall.HasError)
			{
				yield break;
			}

			var match = matchCall.Response.Match;

			if (match == null)
			{
				yield break;
			}

			yield return WaitForOpponent(match);

			yield return match;
		}
		finally
		{
			_opCount--;
		}
	}

	/// <summary>
	/// If this account is Account1 of the match, it waits for the opponent's join message, then
	/// polls the match about once a second until it no longer awaits an opponent, and otherwise
	/// asks for an AI match. If not, it tells Account1 that it joined and yields the match
	/// unchanged.
	/// </summary>
	protected System.Collections.IEnumerator WaitForOpponent(TMatch match)
	{
		var account = _accountService.Account;
		var accountId = account.Id;

		if (match.Account1Id == accountId)
		{			
			var messageWaitOp = _pubsubService.WaitForMessage<MatchJoinedMessageData>(
				(x) => x.Channel == accountId,
				(x) => x.MatchId == match.Id,
				TIMEOUT
			);

			//HACK: wait for opponent takes precendence over cancel request
			while (!messageWaitOp.Done && !_cancel)
			{
				yield return null;
			}

			// Polling runs even when the join message never came. For example, a join wait that
			// times out after 10 seconds is followed by up to 10 more seconds of GetMatch calls,
			// one per second plus request time. When _cancel is set, both loops exit at once and
			// the code still goes on to ForceAIMatch.
			var endTime = Time.unscaledTime + TIMEOUT;
			while (Time.unscaledTime < endTime && !_cancel)
			{
				var matchCall = _matchClient.GetMatch(match.Id, null, null);

				yield return this.WaitFor(matchCall);

				if (matchCall.HasError)
				{
					yield break;
				}

				var newMatch = matchCall.Response.Match;

				// The refreshed match is yielded as soon as it stops awaiting an opponent.
				if (!newMatch.AwaitingOpponent)
				{
					yield return matchCall.Response.Match;
					yield break;
				}

				yield return new WaitForSeconds(1f);
			}

			// Reached on timeout or cancel; asks the match client to fill the match with an AI
			// opponent, and if that fails nothing is yielded.
			var aiMatchCall = _matchClient.ForceAIMatch(match.Id, null, null);

			yield return this.WaitFor(aiMatchCall);

			if (!aiMatchCall.HasError && aiMatchCall.HasResponse && aiMatchCall.Response.Match != null)
			{
				yield return aiMatchCall.Response.Match;
				yield break;
			}
		}
		else
		{
			// The joining side announces itself on Account1's channel with the match id, which is
			// what the Account1 side's message filter matches on.
			var publishOp = _pubsubService.Publish(match.Account1Id, new MatchJoinedMessageData(match.Id));

			yield return this.WaitFor(publishOp);
			
			yield return match;
		}
	}

	/// <summary>
	/// Only the match id is passed on, together with the winner and goal ids for UpdateWinner; an
	/// error yields no match.
	/// </summary>
	public IAsyncOp<TMatch> ResolveMatch(TMatch match, string winnerId, string goalId)
	{		
		return this.AsyncOp<TMatch>(ResolveMatchCoroutine(match.Id, winnerId, goalId));
	}

	protected System.Collections.IEnumerator ResolveMatchCoroutine(string matchId, string winnerId, string goalId)
	{
		var matchCall = _matchClient.UpdateWinner(matchId, winnerId, goalId, null, null);

		yield return this.WaitFor(matchCall);

		if (!matchCall.HasError)
		{
			yield return matchCall.Response.Match;
		}
	}
}
