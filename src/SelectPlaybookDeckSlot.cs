/*
 * Builds a playbook deck choice from a prefab and passes the slot itself to a callback when
 * pressed. Create copies the deck, index, name, card count and callback from
 * SelectActionDeckSlotData, clears rotation, and tries to load a preview texture from Resources.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using OBDALIA.NBAEngine.Models;
using TMPro;
using DG.Tweening;

public class SelectPlaybookDeckSlot : ActionCardView
{
    //----FIELDS

    public const string PREFAB_PATH = "SelectPlaybookDeckSlot";

    public Action<SelectPlaybookDeckSlot> ButtonCallback { get; set; }

	public TextMeshProUGUI TextField;
	public TextMeshProUGUI CardCount;
	public RawImage PreviewImage;

	/// <summary>
    /// The deck
    /// </summary>
    public ActionCardDeck Deck { get; set; }

	public int SlotIndex { get; set; }

	public static SelectPlaybookDeckSlot Create(SelectActionDeckSlotData data)
	{
        var go = ObjMgr.InstantiateResource("Prefabs/DeckManager/SelectPlaybookDeckSlot");
		var slot = go.GetComponent<SelectPlaybookDeckSlot>();
		slot.Deck = data.Deck;
		slot.SlotIndex = data.SlotIndex;

		slot.SetText(data.Name);
		slot.SetCardCount(data.CardCount);
		slot.ButtonCallback = data.ButtonCallback;
		slot.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));

		// Joins the inherited MediaPath and MediaString with a slash, so "a" and "b" give "a/b", a
		// path relative to a Resources folder.
		string path = string.Format("{0}/{1}", slot.MediaPath, data.MediaString);
        var image = Resources.Load<Texture>(path);
		// When no texture is found, the preview keeps its prefab color and texture; white is set
		// so the loaded texture shows untinted.
		if(image != null)
		{
			slot.PreviewImage.color = UnityEngine.Color.white;
			slot.PreviewImage.texture = image;
		}

		return slot;
	}

    public void SetText(string text)
    {
        TextField.text = text;
    }

	public void SetCardCount(string text)
    {
        CardCount.text = text;
    }

    public void OnSlotPressed()
    {
        if (ButtonCallback != null)
        {
            ButtonCallback(this);
        }
    }
}
