/*
 * Per-slot settings that a card page builds for each slot's Init call.
 */
using OBDALIA.NBAEngine.Models;
using UnityEngine;

public class DeckPageSlotConfig
{
	public DeckManagerPages DeckPages;
	public ICardData CardData;
    public Vector3 CardScale;

	public bool IsDraggingEnabled = true;
    public bool ShowCountTabs = true;
}
