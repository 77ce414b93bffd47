/*
 * Input for a playbook slot: its deck, tap callback and completeness rule.
 */
using OBDALIA.NBAEngine.Models;
using System;

public class PlaybookSlotData
{
    public ActionCardDeck Deck;
    public Action<ActionCardDeck> Callback;
    public bool ConsiderFullDeck = true;
}
