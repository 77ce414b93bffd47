using UnityEngine;

public abstract partial class DeckSelectDialog<TCardInstance, TCard, TInput, TDeck>
{
    /// <summary>
    /// One selector from _prefabPath per deck, placed in the deck slots in order.
    /// </summary>
    private void CreateButtons()
    {
        var prefab = Resources.Load<GameObject>(_prefabPath);
        for (int i = 0; i < Data.DeckList.Length && i < DeckSlots.Count; i++)
        {
            var selector = Instantiate(prefab, DeckSlots[i]);
            SetupSelectorObject(selector, Data.DeckList[i], OnDeckSelected);
        }
    }
}
