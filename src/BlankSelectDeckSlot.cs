/*
 * Builds an empty deck-selection slot from a prefab that forwards taps to a caller-supplied
 * callback. Create copies only the callback from BlankSlotData and ignores SlotText, then halves
 * the scale and clears rotation. Unlike the modify slot, ShowPlusSign here toggles only the plus
 * sign and leaves the text field's visibility alone.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;

public class BlankSelectDeckSlot : ActionCardView, IBlankSlot
{
    //----FIELDS

    public const string PREFAB_PATH = "BlankSelectDeckSlot";    

    public TextMeshProUGUI TextField;
    public Button SlotButton;
    public GameObject PlusSign;

    /// <summary>
    /// The deck
    /// </summary>
    public PlayerCardDeck Deck;

    //----PROPERTIES

    public Action<IBlankSlot> ButtonCallback { get; set; }

    public Transform ViewTransform
    {
        get { 
            // Unity's overloaded null check returns null for a destroyed slot rather than
            // throwing.
            return this != null ? gameObject.transform : null;
        }
    }

	public static BlankSelectDeckSlot Create(BlankSlotData data)
	{
        var go = ObjMgr.InstantiateResource("Prefabs/DeckManager/BlankSelectDeckSlot");
        var cardView = go.GetComponent<BlankSelectDeckSlot>();
        cardView.ButtonCallback = data.ButtonCallback;

        cardView.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        cardView.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));

		return cardView;
	}

    public void SetText(string text)
    {
        // Hides the plus sign before writing the text; the text field stays as active or inactive
        // as the prefab left it.
        ShowPlusSign(false);
        TextField.text = text;
    }

    public void OnSlotPressed()
    {
        if (ButtonCallback != null)
        {
            ButtonCallback(this);
        }
    }

    public void ShowPlusSign(bool value)
    {
        PlusSign.SetActive(value);
    }
}
