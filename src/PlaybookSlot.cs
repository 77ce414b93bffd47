/*
 * Shows one playbook as a tappable slot with its name, a card count out of 12 and the diamond art
 * of its most expensive card. The slot is grayed and covered when the deck is not complete.
 * Tapping it passes the deck to the callback given in Populate.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using OBDALIA.NBAEngine.Models;
using NBAActions;
using System;

public class PlaybookSlot : MonoBehaviour
{
	public Image Image;
	public TextMeshProUGUI Name;
	public TextMeshProUGUI CardCount;
	public Button Button;
    public GameObject Sheen;
    public GameObject Cover;

    public Color RedColor;
    public Color DarkGrayColor;

    private PlaybookSlotData _data;
    private ActionCardDeck _deck;
    private Action<ActionCardDeck> _callback;

    public void Populate(PlaybookSlotData data)
    {
        _data = data;

        if (_data.Deck.Items.Count > 0)
        {
            var card = _data.Deck.Items[0];
            // Among cards of equal cost the first one is kept, since only a strictly higher cost
            // replaces it.
            foreach (var c in _data.Deck.Items)
            {
                if (c.Cost > card.Cost)
                {
                    card = c;
                }
            }

            var diamondImage = Resources.Load<Sprite>("Textures/Cards/Action/Diamond/" + card.Card.Media);

            // If no sprite is found, the image from the prefab stays.
            if (diamondImage != null)
            {
                Image.sprite = diamondImage;
            }
        }

        // With ConsiderFullDeck off, every deck counts as complete. Otherwise a deck with 9 items
        // shows 9/12 in dark gray under the cover.
        var isDeckComplete = !_data.ConsiderFullDeck || _data.Deck.Items.Count == 12;
        Cover.SetActive(!isDeckComplete);
        Sheen.SetActive(isDeckComplete);

        Name.text = _data.Deck.Name.ToUpper();
        Name.color = !isDeckComplete ? DarkGrayColor : RedColor;

        CardCount.text = _data.Deck.Items.Count + "/12";
        CardCount.color = !isDeckComplete ? DarkGrayColor : Color.white;
        
        // Clearing first keeps a single listener when the slot is populated again.
        Button.onClick.RemoveAllListeners();
        Button.onClick.AddListener(OnTap);

        _deck = _data.Deck;
        _callback = _data.Callback;
    }

    public void OnTap()
    {
        if (_callback != null)
        {
            _callback(_deck);
        }
    }
}
