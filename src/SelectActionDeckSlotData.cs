/*
 * Input for SelectPlaybookDeckSlot.Create; MediaString names a texture loaded under the slot's
 * MediaPath.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using OBDALIA.NBAEngine.Models;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class SelectActionDeckSlotData
{
	public ActionCardDeck Deck;
	public int SlotIndex;
	public string Name;
	public string CardCount;
	public Action<SelectPlaybookDeckSlot> ButtonCallback;
	public string MediaString;
}
