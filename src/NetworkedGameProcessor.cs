/*
 * A game processor bound to a networked Match: assigning Match subscribes it, and destroying the
 * component unsubscribes whichever match is then assigned.
 */
using System;

using TC.CoreExtensions;
using OBDALIA.Renrevel.Multiplayer;
using OBDALIA.NBAEngine.Events;
using OBDALIA.ObjectRegistry;
using UnityEngine;

using GameGen = OBDALIA.Renrevel.Multiplayer.Generated;

public class NetworkedGameProcessor : GameProcessor
{
    private Match _match;

    public bool IsAuthoritative { get; set; }

    public Match Match
    {
        get { return _match; }
        set
        {
            _match = value;
            _match.Subscribe();
        }
    }

    protected virtual void OnDestroy()
    {
        if (Match != null)
        {
            Match.Unsubscribe();
        }
    }
}
