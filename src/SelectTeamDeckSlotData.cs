/*
 * Input for SelectTeamDeckSlot.Create; Name is shown only when Deck has no name of its own.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using OBDALIA.NBAEngine.Models;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class SelectTeamDeckSlotData
{
    //----FIELDS

    public PlayerCardDeck Deck;
    public string Name;
    public Action<SelectTeamDeckSlot> ButtonCallback;
}
