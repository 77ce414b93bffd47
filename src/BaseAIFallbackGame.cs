/*
 * Starts a local match against an AI player, building the opposing side from the first action deck
 * and first player deck of the match's first account. At phase end it reports the winner to the
 * match, then runs the subclass step and the base step. Initialize must run first, because
 * OnPhaseEnd and GameId read the stored match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using CoreExtensions;
using OBDALIA.Utils;
using OBDALIA.NBAEngine.LoadoutGen;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;

public abstract class BaseAIFallbackGame : BaseLocalGame
{
    [NonSerialized]
    private Match _match;

    protected void Initialize(
        Match match,
        GamePlayer aiPlayer,
        GameEngineDirectives engineDirectives
    )
    {
        _match = match;

        // Use the head player card deck and head action deck to make a local match
        string actionDeckId = match.Account1Data.Player.ActionDecks[0].Id;
        // Both deck lists need at least one entry, or indexing [0] throws.
        string playerDeckId = match.Account1Data.Player.PlayerDecks[0].Id;

        GamePlayer account2Player = Match.CreateGamePlayer(actionDeckId, playerDeckId);

        Initialize(
            match.Id,
            account2Player,
            aiPlayer,
            engineDirectives
        );
    }

    protected override IEnumerator OnPhaseEnd()
    {
        // If the client did not win, the match's second account is the winner.
        string winnerId = _clientWon ? Account.Instance.Id : _match.Account2Id;

        // The match is resolved before the subclass and base phase-end steps run.
        yield return this.WaitFor(_match.Resolve(winnerId, "9299fef4-e739-41cb-b6e5-76b79a1fc3de"));
        yield return StartCoroutine(InternalOnPhaseEnd());
        yield return StartCoroutine(base.OnPhaseEnd());
    }

    protected abstract IEnumerator InternalOnPhaseEnd();

    protected override string GameId
    {
        get
        {
            return _match.GameId;
        }
    }
}
