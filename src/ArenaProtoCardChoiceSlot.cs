/*
 * Holds one offered card and the UI controller displaying it.
 */
using UnityEngine;
using OBDALIA.NBAEngine.Models;

public class ArenaProtoCardChoiceSlot : MonoBehaviour
{
    public Card CardData;
    public ICardUIController UIContorller;
}
