using CoreExtensions;
using DG.Tweening;
using NBAEngine.Models;
using System.Collections.Generic;
using TC;
using TC.Data;
using OBDALIA.NBAEngine.Models;
using UnityEngine;
using UnityEngine.UI;
using static ViewDynamics;

public class FTUERewardsData
{
    public string FocusedCardId;
    public List<string> SecondaryCardIds;
    public bool ShowPack;
    public float BackgroundAlpha = 0.85f;
}

public class FTUERewardsPopup : BaseView<FTUERewardsData, bool>
{
    public Transform CardContainer;

    public Image Star;

    public GameObject Pack;

    private ICardView _playerCard;
    
    private string _focusedCardId = string.Empty;
    private List<string> _secondaryCardIds = new List<string>();

    public override void Configure(FTUERewardsData data)
    {
        base.Configure(data);

        Star.gameObject.SetActive(false);
        Pack.SetActive(false);

        // An empty id keeps the previous focused id, and CreateCard skips empty ids without
        // logging.
        if (data.FocusedCardId != string.Empty)
        {
            _focusedCardId = data.FocusedCardId;
        }

        if (data.SecondaryCardIds != null)
        {
            _secondaryCardIds = data.SecondaryCardIds;
        }

        // Read through Data after base.Configure has stored the data.
        _clickBlockerAlphaOverride = Data.BackgroundAlpha;
    }
	
	public override void OnDisplay(bool firstAppearance)
	{
		// Cards are built only on first appearance so redisplays do not duplicate them.
		if(firstAppearance)
		{
			ConfigureCards();
		}
	}

    // Player and Team card(s)
	private void ConfigureCards()
	{
		StartCoroutine(ConfigureCardsCo());
	}

    private System.Collections.IEnumerator ConfigureCardsCo()
    {
        // Card(s) need a frame to configure appropriately, so wait a bit.
        yield return new WaitForSeconds(.1f);

        CreateCards();

        if (_data.ShowPack)
        {
            ShowPack();
        }

        // A player card takes the star from the pack, so the pack stays hidden even when ShowPack
        // was requested.
        if (_playerCard != null)
        {
            // Move star to player card...
            Star.transform.position = _playerCard.transform.position;
            // ...and remove pack.
            Pack.SetActive(false);
        }

        Canvas starCanvas = Star.GetComponent<Canvas>();

        // This is needed for popups
        starCanvas.overridePixelPerfect = true;
        starCanvas.overrideSorting = true;

        // This is set after the move because FTUE_Rewards is the first popup shown on the stack, and when the move happens
        // there's no way to know what the z index is.
        // We actually want this popup's content elements (such as the star, text, and card container), to be above the next popup.
        starCanvas.sortingOrder = 90;

        // Reset parent of card container so that it's always above popup.
        CardContainer.transform.SetParent(transform.parent.parent);
    }

    private void ShowPack()
    {
		Pack.SetActive(_data.ShowPack);

		Star.transform.SetParent(Pack.transform);
		Star.transform.localPosition = Vector3.zero;

		Star.transform.DOBlendableLocalRotateBy(new Vector3(0f, 0f, -360f), 8f, RotateMode.LocalAxisAdd).SetLoops(-1).SetEase(Ease.Linear);

		Star.gameObject.SetActive(true);
    }
	
	private void CreateCards()
	{
        // May be null when the id is empty or unknown; the layout then starts secondary cards at
        // column 0.
        Transform focusedCardView = CreateCard(_focusedCardId, true); // The main rarer card

        List<Transform> secondaryCardViews = new List<Transform>(); // Smaller duplicate common cards
        int index = 0;
        foreach(string _id in _secondaryCardIds)
        {
            secondaryCardViews.Add(CreateCard(_id, false, index));
            index++;
        }

        // Set card parent if there is one. Some pack rewards don't have a focused card.
        if(focusedCardView != null)
        {
            focusedCardView.SetParent(CardContainer);
            focusedCardView.localPosition = new Vector3(15, 0, -100);
        }

        // A focused card reserves two columns of the first row, so secondaries begin at column 2.
        int cardsInFirstRow = focusedCardView != null ? 2 : 0;

        // Default card index is at 2, because we may have a focused card at 0 and another below that at 1.
        int elementCount = cardsInFirstRow;
		int rowCount = 0;
        int index2 = cardsInFirstRow;
        foreach(Transform card in secondaryCardViews)
        {
            card.SetParent(CardContainer);
            // Four columns per row, 100 apart, rows 200 apart; z steps -10 per card and +100 per
            // row so later cards draw in front.
            card.localPosition = new Vector3(elementCount * 100, -rowCount * 200, index2 * -10 + rowCount * 100);
            index2++;

            elementCount++;
            if(elementCount >= 4)
            {
                elementCount = 0;
                rowCount++;
            }
        }

        // Center rewards on screen...
        Vector3 xOffset = CardContainer.localPosition;
        int totalCardCount = secondaryCardViews.Count + cardsInFirstRow;
        // Shifts left by half the row width at 80 per column step. Example: 3 cards give
        // (3-1)*0.5*80 = 80; four or more cap at 160.
        float widthOfOnlyRow = totalCardCount < 4 ? ((totalCardCount - 1) *.5f) * 80 : 160; // 80 is the width offset. 160 is 80 * 2
        xOffset.x -= Mathf.FloorToInt(widthOfOnlyRow);

        // ...by adjusting CardContainer position's own X if stars and cards.
        CardContainer.localPosition = xOffset;
	}

    private Transform CreateCard(string cardId, bool focused = false, int secondaryCardIndex = 0)
    {
        GameObject cardGO = new GameObject(cardId);
        Transform viewTransform = cardGO.transform;

        // Looked up as both types; a player card wins if both are found.
        PlayerCard playerCard = DataCache.Find<PlayerCard>(cardId);
        ActionCard actionCard = DataCache.Find<ActionCard>(cardId);

        ICardView cardView;

        // If a player card - create player card
        if (playerCard != null)
        {
            cardView = CardFactory.Instance.CreatePlayerCard(playerCard, CardViewType.Full, viewTransform, Vector3.zero, CardFacing.Up).View;
            cardView.transform.localScale = Vector3.one;
            
            _playerCard = cardView;
        }
        else if(actionCard != null)
        { 
            cardView = CardFactory.Instance.CreateActionCard(actionCard, CardViewType.Full, viewTransform, Vector3.zero, CardFacing.Up).View;

            // Since we're showing 2 green actions, there is no need to show cost.
            if (secondaryCardIndex == 2)
            {
                (cardView as ActionCardView).Cost.gameObject.SetActive(false);
            }
        }
        else
        {
            if(cardId != string.Empty)
            { 
                Debug.LogError("Trying to create a full card view with a bad card id. [" + cardId + "]");
            }
            Destroy(cardGO);
            return null;
        }

        viewTransform.gameObject.SetLayerRecursively(LayerMask.NameToLayer("PopupManager"));

        // Set Rotation so that card is rotate -90 degrees on the Y
        viewTransform.eulerAngles = new Vector3(275f, 270f, 90f);
        
        // Matches Card Rewards exactly
        float scale = focused ? 1.3f : 1f;
        viewTransform.transform.localScale = Vector3.one * scale;

        if(focused)
        {
            // The focused card reuses the shared star, tinted by that card's rarity.
            Star.transform.DOBlendableLocalRotateBy(new Vector3(0f, 0f, -360f), 8f, RotateMode.LocalAxisAdd).SetLoops(-1).SetEase(Ease.Linear);
            Star.gameObject.SetActive(true);

            if (playerCard != null)
            {
                Star.color = NBAUtil.GetRarityColor(playerCard.Rarity);
            }
            else
            {
                Star.color = NBAUtil.GetRarityColor(actionCard.Rarity);
            }
        }

        return viewTransform;
    }

    public override void WillDestroy()
    {
		// The container was reparented out of this view, so it must be destroyed explicitly.
		Destroy(CardContainer.gameObject);
    }
}
