using System.Collections;
using System.Collections.Generic;

public partial class ActionCardHand
{
    /// <summary>
    /// Rebuilds the hand from the local player's playable action cards, one diamond view each, laid
    /// out together once they are all added.
    /// </summary>
    private IEnumerator FillHand()
    {
        ClearHand();
        _controllers = new List<RActionCardInstanceUIController>();
        var state = StateHandler.Instance;
        foreach (var card in state.GetPlayableActionCards(state.GetLocalPlayer()))
        {
            var controller = CardFactory.Instance.CreateActionCard(card, CardViewType.Diamond, Container);
            _controllers.Add(controller);
            AddItem(controller.View, false);
        }
        yield return Redraw(true);
    }
}
