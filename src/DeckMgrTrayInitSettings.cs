using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Settings handed to a deck manager tray. The height and padding fields are read in view units,
/// with modify slots shorter than select slots.
/// </summary>
public class DeckMgrTrayInitSettings : ICardTraySettings
{
	public DeckManager DeckManager;
	public DeckManagerPages PagesManager;
	public string TrayId;

	public float ModifySlotHeight = 104; // The view height of modify slots
	public float SelectSlotHeight = 160; // The view height of select slots

	public float ModifySlotPadding = 25; // The slot padding of modify slots
	public float SelectSlotPadding = 16; // The slot padding of select slots
}
