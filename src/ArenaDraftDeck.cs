/*
 * Shows the cards drafted so far in fixed slots for each category: player cards go to forward or
 * guard slots by position, action cards to offense or defense slots by play type. Setup fills
 * slots from the starting decks with views shown at once, while later AddCard calls remember the
 * filled slot so that AnimateInNewCard can reveal it. ShowPlayerDeck and ShowActionDeck switch
 * which container is visible and set the heading text.
 */
using UnityEngine;
using System.Collections.Generic;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;
using TMPro;
using System.Collections;

public class ArenaDraftDeck : MonoBehaviour
{
    protected const string PlAYER_DECK_NAME = "ROSTER";
    protected const string ACTION_DECK_NAME = "PLAYBOOK";
    public GameObject PlayerSlotContainer;
    public List<ArenaDraftDeckSlot> ForwardSlots;
    public List<ArenaDraftDeckSlot> GuardSlots;
    public GameObject ActionSlotContainer;
    public List<ArenaDraftDeckSlot> OffenseSlots;
    public List<ArenaDraftDeckSlot> DefenseSlots;
    public TextMeshProUGUI DeckName;
    [HideInInspector]
    public ArenaDraftDeckSlot MostRecentDeckSlot;

    public void Setup(PlayerCardDeck initialPlayerDeck, ActionCardDeck initialActionDeck)
    {
        foreach (PlayerCardInstance pci in initialPlayerDeck.Items)
        {
            AddCard(pci.Card, true);
        }

        foreach (ActionCardInstance aci in initialActionDeck.Items)
        {
            AddCard(aci.Card, true);
        }
    }

    /// <summary>
    /// With instant false, the card view is created hidden and stays hidden until AnimateInNewCard
    /// runs on the most recent slot.
    /// </summary>
    public void AddCard(Card card, bool instant = false)
    {
        List<ArenaDraftDeckSlot> listOfSlots = null;
        if (card is PlayerCard)
        {
            PlayerCard playerCard = (PlayerCard)card;
            if (playerCard.Position == Position.FORWARD)
            {
                listOfSlots = ForwardSlots;
            }
            else if (playerCard.Position == Position.GUARD)
            {
                listOfSlots = GuardSlots;
            }
        }
        else if (card is ActionCard)
        {
            ActionCard actionCard = (ActionCard)card;
            if (actionCard.PlayType == PlayType.OFFENSE)
            {
                listOfSlots = OffenseSlots;
            }
            else if (actionCard.PlayType == PlayType.DEFENSE)
            {
                listOfSlots = DefenseSlots;
            }
        }
        // Slots fill in list order; the first slot with no card data is taken.
        ArenaDraftDeckSlot slot = NextAvailableSlot(listOfSlots);
        if (slot == null)
        {
            // When every slot in the category is already full, nothing is configured and
            // MostRecentDeckSlot keeps its earlier value.
            Debug.LogError("Trying to create a deck card view with a bad card or full slot list[" + card.Id + "] [" + listOfSlots + "]");
        }
        else
        {
            slot.Configure(card, instant);
            MostRecentDeckSlot = slot;
        }
    }

    public void ShowPlayerDeck()
    {
        ShowDeck(PlayerSlotContainer, ActionSlotContainer, PlAYER_DECK_NAME);
    }

    public void ShowActionDeck()
    {
        ShowDeck(ActionSlotContainer, PlayerSlotContainer, ACTION_DECK_NAME);
    }

    /// <summary>
    /// Only the last card added is animated, so this is meant to follow each AddCard made with
    /// instant false.
    /// </summary>
    public IEnumerator AnimateInNewCard()
    {
        yield return StartCoroutine(MostRecentDeckSlot.EntranceAnimation());
    }

    protected void ShowDeck(GameObject onSlotContainer, GameObject offSlotContainer, string name)
    {
        onSlotContainer.SetActive(true);
        offSlotContainer.SetActive(false);
        DeckName.text = name;
    }
    /// <summary>
    /// Returns null when every slot in the list already holds a card.
    /// </summary>
    protected ArenaDraftDeckSlot NextAvailableSlot(List<ArenaDraftDeckSlot> list)
    {
        ArenaDraftDeckSlot slot = null;
        foreach (var s in list)
        {
            if (s.CardData == null)
            {
                slot = s;
                break;
            }
        }
        return slot;
    }
}
