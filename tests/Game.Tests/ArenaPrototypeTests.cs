/*
 * For each draft option of the ArenaPrototype scene's mixed and ordered styles, finds the deck
 * constructor registered under the option's partition and waits until it is ready. It then drafts
 * by always taking the first offered card, until no choices come or 22 cards are picked, and
 * checks the deck's make-up.
 */
using System.Collections.Generic;
using System.Linq;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;
using UnityEngine;
using Xunit;

/// <summary>The ArenaPrototype developer scene's drafts.</summary>
public class ArenaPrototypeTests : BackendTest
{
    [Fact]
    public void EachOptionsDeckConstructorFromTheRegistryDraftsAFullLegalDeck()
    {
        var scene = Resources.Load<ArenaPrototype>("Scenes/ArenaPrototype/ArenaPrototype");
        foreach (var option in scene.MixedStyle.Options.Concat(scene.OrderedStyle.Options))
        {
            var constructor = Registry.Find<IArenaProtoDeckConstructor>(option.RegistryPartition);
            RunUntil(() => constructor.IsReady);
            var players = new List<PlayerCard>();
            var actions = new List<ActionCard>();
            for (Card[] choices; (choices = constructor.NextChoicesFor(players, actions)) != null && choices.Length > 0 && players.Count + actions.Count < 22;)
            {
                // Every round must offer exactly three non-null cards; only the first is kept.
                Assert.Equal(3, choices.Count(c => c != null));
                if (choices[0] is PlayerCard player) players.Add(player);
                else actions.Add((ActionCard)choices[0]);
            }
            // A full draft is 10 players (six forwards, four guards) plus 12 action cards, so 22
            // in all, the loop's cap.
            Assert.Equal((10, 6, 4, 12), (players.Count, players.Count(p => p.Position == Position.FORWARD), players.Count(p => p.Position == Position.GUARD), actions.Count));
        }
    }
}
