/*
 * Builds a team deck choice from a prefab at half scale and passes itself to a callback when
 * pressed. Create keeps the deck reference for the callback to read.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using OBDALIA.NBAEngine.Models;
using TMPro;

public class SelectTeamDeckSlot : PlayerCardView
{
    //----FIELDS

    public const string PREFAB_PATH = "SelectTeamDeckSlot";

    public Action<SelectTeamDeckSlot> ButtonCallback { get; set; }

    public TextMeshProUGUI TextField;

    /// <summary>
    /// The deck
    /// </summary>
    public PlayerCardDeck Deck { get; set; }

	public static SelectTeamDeckSlot Create(SelectTeamDeckSlotData data)
	{
        var go = ObjMgr.InstantiateResource("Prefabs/DeckManager/SelectTeamDeckSlot");
        var slot = go.GetComponent<SelectTeamDeckSlot>();
        slot.Deck = data.Deck;

        // Prefers the deck's own name and falls back to the data's Name when that is null or
        // empty; data.Deck must not be null here.
        var text = !string.IsNullOrEmpty(data.Deck.Name) ? data.Deck.Name : data.Name;
        slot.SetText(text);
        slot.ButtonCallback = data.ButtonCallback;
        slot.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);

		return slot;
	}

    public void SetText(string text)
    {
        TextField.text = text;
    }

    public void OnSlotPressed()
    {
        if (ButtonCallback != null)
        {
            ButtonCallback(this);
        }
    }
}
