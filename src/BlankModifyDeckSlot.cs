/*
 * Builds an empty deck-editing slot from a prefab and reports taps to its owner. Create
 * instantiates the prefab, copies the callback from BlankSlotData, sets the label and halves the
 * scale. OnSlotPressed passes the slot itself, as an IBlankSlot, to that callback. The label and
 * the plus sign are exclusive: ShowPlusSign shows one and hides the other.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;

public class BlankModifyDeckSlot : ActionCardView, IBlankSlot
{
    public const string PREFAB_PATH = "BlankModifyDeckSlot";

    /// <summary>
    /// Offense and defense slot colors, each with alpha 153/255 (about 60% opaque).
    /// </summary>
    public static Color ActionOffenseBlankSlotBg = new Color(193.0f/255.0f, 65.0f/255.0f, 65.0f/255.0f, 153.0f/255.0f);
    public static Color ActionDefenseBlankSlotBg = new Color(66.0f/255.0f, 112.0f/255.0f, 164.0f/255.0f, 153.0f/255.0f);
    public TextMeshProUGUI SlotText;
    public GameObject PlusSign;
    public Image SlotBg;
    public Image DiamondBg;

    public Action<IBlankSlot> ButtonCallback { get; set; }

    public Transform ViewTransform
    {
        get { 
            // Uses Unity's overloaded equality, so a destroyed slot yields null instead of
            // throwing on gameObject access.
            return this != null ? gameObject.transform : null;
        }
    }

	public static BlankModifyDeckSlot Create(BlankSlotData data)
	{
        var go = ObjMgr.InstantiateResource("Prefabs/DeckManager/BlankModifyDeckSlot");
        var cardView = go.GetComponent<BlankModifyDeckSlot>();
        cardView.ButtonCallback = data.ButtonCallback;

        // Both branches call SetText, so the plus sign is always hidden after Create, and a null
        // or empty text becomes an empty label.
        if (!string.IsNullOrEmpty(data.SlotText))
        {
            cardView.SetText(data.SlotText);
        }
        else
        {
            cardView.SetText(string.Empty);
        }

        cardView.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);

		return cardView;
	}

    public void SetText(string text)
    {
        ShowPlusSign(false);
        SlotText.gameObject.SetActive(true);
        SlotText.text = text;
    }

    public void OnSlotPressed()
    {
        if (ButtonCallback != null)
        {
            ButtonCallback(this);
        }
    }

    public void UpdateBgColor(Color color)
    {
        SlotBg.color = color;
        DiamondBg.color = color;
    }

    public void ShowPlusSign(bool value)
    {
        PlusSign.SetActive(value);
        SlotText.gameObject.SetActive(!value);
    }
}
