using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using System;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;

/// <summary>
/// A tray slot that accepts dropped player or action cards. It replaces the dragged view with a
/// deck-slot view and lets the card be tapped, or dragged left to remove it.
/// </summary>
public class DeckManagerTraySlot : TraySlotDropZone<DeckManagerTray, DeckMgrTrayInitSettings>
{
    //----FIELDS

    private const float DRAG_DELTA_TO_REMOVE = 110f; // How much the item needs to be dragged from the center of the slot to remove
    public static Vector3 DraggingScale = new Vector3(0.7f, 0.7f, 0.7f);

    //----UNITY EVENT METHODS

    protected override void Awake()
    {
        base.Awake();
        
        // Only these two controller types pass AllowsDraggable in CanAcceptItem.
        _allowedDraggableTypes.Add(typeof(PlayerCardInstanceUIController));
        _allowedDraggableTypes.Add(typeof(ActionCardInstanceUIController));
    }

    public override void Init(DeckManagerTray tray, int slotIndex)
    {
        base.Init(tray, slotIndex);
    }

    //----SLOT HANDLING

    public override bool HandleDrop(IDraggable draggedItem)
    {
        // create a clone of this card in the mini view
        ICardUIController minCardView = null;
        ICardData cardData = null;

        // The action and player branches below mirror each other. A change to one should be made
        // to the other.
        var dragLayer = DeckManagerDragLayer.Instance;
        // check if card is PlayerCard or ActionCard
        if (draggedItem is ActionCardInstanceUIController)
        {
            var actionCardController = draggedItem as ActionCardInstanceUIController;
            cardData = actionCardController.CardData;

            // The dragged view is hidden, and then destroyed once the deck-slot clone takes its
            // place.
            actionCardController.View.gameObject.SetActive(false);

            //This creates a new view for the deck builder, we do use the deck slot action card view.
            //Interacting with either deck preview card views and deck builder card views should allow interactions with all card domino displays.
            minCardView = CardFactory.Instance.CreateActionCard(cardData as ActionCardInstance, CardViewType.DeckSlot);
            minCardView.ViewTransform.SetParent(transform);
            minCardView.ViewTransform.localScale = Vector3.one;
            // The clone starts at the dragged card's world position, so the AddItem tween moves it
            // from where the drop happened.
            minCardView.ViewTransform.localPosition = actionCardController.ViewTransform.localPosition;
            minCardView.ViewTransform.position = actionCardController.ViewTransform.position;

            minCardView.StretchHorizontally();
            minCardView.SetViewHeight(_tray.GetModifySlotHeight());
            ((minCardView as ActionCardInstanceUIController).View as DeckSlotActionCardView).ScaleDiamondStatsToHeight();

            //This sets the drag layer for our new view as well since the new view is created outside of the drag layer.
            (minCardView as ActionCardInstanceUIController).SetOptionalDragLayer(dragLayer.transform);

            //This sets the drag scale for our new view
            (minCardView as ActionCardInstanceUIController).SetOptionalDragScale(DraggingScale);

            actionCardController.Destroy();
        }
        else if (draggedItem is PlayerCardInstanceUIController)
        {
            var playerCardController = draggedItem as PlayerCardInstanceUIController;
            cardData = playerCardController.CardData;

            playerCardController.View.gameObject.SetActive(false);

            //This creates a new view for the deck builder, we do use the deck slot player card view. However, it is still stored in the deck slot.
            //This will allow us to access all local min view, and display views externally, or just look through to see what we have.
            minCardView = CardFactory.Instance.CreatePlayerCard(cardData as PlayerCardInstance, CardViewType.DeckSlot);
            minCardView.ViewTransform.SetParent(transform);
            minCardView.ViewTransform.localScale = Vector3.one;
            minCardView.ViewTransform.localPosition = playerCardController.ViewTransform.localPosition;
            minCardView.ViewTransform.position = playerCardController.ViewTransform.position;

            minCardView.StretchHorizontally();
            minCardView.SetViewHeight(_tray.GetModifySlotHeight());
            ((minCardView as PlayerCardInstanceUIController).View as DeckSlotPlayerCardView).ScaleDiamondStatsToHeight();

            //This sets the drag layer for our new view as well since the new view is created outside of the drag layer.
            (minCardView as PlayerCardInstanceUIController).SetOptionalDragLayer(dragLayer.transform);

            //This sets the drag scale for our new view
            (minCardView as PlayerCardInstanceUIController).SetOptionalDragScale(DraggingScale);

            playerCardController.Destroy();
        }
        else
        {
            // Any other draggable type is refused, and nothing has been destroyed at this point.
            return false;
        }

        OBDALIA.ObjectRegistry.Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.SWISH01);
        minCardView.ViewTransform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));
        // Dragging stays off until EnableDragDelay runs after AddItem. This stops the fresh card
        // from being grabbed at once.
        minCardView.Events.DragEnabled = false;
        // AddToTrays runs before AddToLocalDeck.
        _tray.AddToTrays(minCardView as IDraggable, true);
        _tray.AddToLocalDeck(minCardView);

        return true;
    }

    /// <summary>
    /// Non-card draggables are ignored. Item is set immediately, even though the view only settles
    /// into the slot when the 0.25s tween completes.
    /// </summary>
    public override void AddItem(IDraggable draggedItem, bool animates = true)
    {
        if(!(draggedItem is ICardUIController))
        {
            return;
        }

        Item = draggedItem;

        //The draggable item is always a card view controller so we can just cast it safely
        var cardController = draggedItem as ICardUIController;

        //We are putting the entire card into the slot, so we are grabbing just the ViewTransform so it scales correctly
        //It's actually odd that the ICard Controller component has been applied to the DeckSlots, and would normally need to be dismantled, but it so far is not actually causing any problems.
        var itemTransform = cardController.ViewTransform;

        // Both branches end with the same parenting and sizing. The animated one defers this to
        // the tween's OnComplete.
        if (animates)
        {
            itemTransform.transform.SetAsLastSibling();

            float animationTime = 0.25f;

            DOTween.To(() => itemTransform.position, x => itemTransform.position = x, transform.position, animationTime).OnComplete( 
                () => 
                {
                    itemTransform.SetParent(transform);

                    itemTransform.SetAsLastSibling();
                    itemTransform.localPosition = Vector3.zero;

                    cardController.ViewTransform.localPosition = new Vector3(0, 0, 0);
                    cardController.ViewContents.transform.SetParent(itemTransform);

                    cardController.ViewContents.transform.localScale = Vector3.one;

                    cardController.StretchHorizontally();
                    cardController.SetViewHeight(_tray.GetModifySlotHeight());

                    itemTransform.transform.localScale = Vector3.one;
                } 
            );
        }
        else
        {
            itemTransform.SetParent(transform);

            itemTransform.SetAsLastSibling();
            itemTransform.localPosition = Vector3.zero;

            cardController.ViewTransform.localPosition = new Vector3(0, 0, 0);
            cardController.ViewContents.transform.SetParent(itemTransform);

            cardController.ViewContents.transform.localScale = Vector3.one;

            cardController.StretchHorizontally();
            cardController.SetViewHeight(_tray.GetModifySlotHeight());

            itemTransform.transform.localScale = Vector3.one;
        }

        if (cardController.Events != null)
        {
            // Drag and tap handlers are attached 0.2s later. ClearUIEvents cancels this invoke so
            // a cleared slot never re-enables them.
            Invoke("EnableDragDelay", 0.20f);
        }
    }

    /// <summary>
    /// Until the tutorial is completed, the slotted card stays locked, with no drag or tap and no
    /// handlers attached.
    /// </summary>
    private void EnableDragDelay()
    {
        if(Item == null)
        {
            return;
        }

        var tutTracker = Registry.Find<ITutorialTracker>();        

        if (!tutTracker.HasCompletedTutorial())
        {
            Item.Events.DragEnabled = false;
            Item.Events.TapEnabled = false;
        }
        else
        {
            Item.Events.DragEnabled = true;
            Item.Events.TapEnabled = true;

            Item.Events.SingleTap += OnSingleTap;
            Item.Events.DraggingStarts += OnDraggingStarts;
            Item.Events.DraggingUpdate += OnDraggingUpdate;
        }
    }

    public override void ClearItem()
    {
        ClearUIEvents();

        base.ClearItem();
    }

    /// <summary>
    /// Must run before Item is cleared or moved, because it unsubscribes from Item's events. It
    /// assumes Item is a non-null card controller.
    /// </summary>
    public void ClearUIEvents()
    {
        CancelInvoke("EnableDragDelay");

        var cardController = Item as ICardUIController;

        cardController.Events.DraggingStarts -= OnDraggingStarts;
        cardController.Events.DraggingUpdate -= OnDraggingUpdate;
        cardController.Events.TapEnabled = false;
        cardController.Events.SingleTap -= OnSingleTap;       
    }

    //----Event Callbacks

    /// <summary>
    /// Fires when the TCCard has its SingleTap callback invoked.
    /// </summary>
    /// <param name="data">The raw data from the event system's click callback. Position, delta, etc.</param>
    private void OnSingleTap(EventHandler handler, PointerEventData data)
    {
        _tray.OnSingleTap(Item);
    }

    //---DRAG ITEM OUT OF SLOTS

    /// <summary>
    /// Invoked when the drag begins.
    /// </summary>
    /// <param name="data">The raw data from the event system's click callback. Position, delta, etc.</param>
    private void OnDraggingStarts(EventHandler handler, PointerEventData data)
    {
        _isDraggingFromSlot = true;

        var cardController = Item as ICardUIController;

        if (cardController == null)
        {
            return;
        }

        // The start is recorded as screen-space mouse X. Only horizontal movement is tested
        // against the removal threshold.
        _startingDragX = Input.mousePosition.x;
        _startingDragY = cardController.ViewTransform.position.y;
    }

    /// <summary>
    /// Invoked when the drag is in progress.
    /// </summary>
    /// <param name="data">The callback data from the EventSystem.</param>
    private void OnDraggingUpdate(EventHandler handler, PointerEventData data)
    {
        if (_isDraggingFromSlot)
        {
            var cardController = Item as ICardUIController;

            if (cardController == null)
            {
                return;
            }

            //Check the current delta from the starting drag position, if it's past our set point
            //(dragged far enough to the left, and far enough fromt he center) then remove the card from the tray and return it to the stats view.
            if(Input.mousePosition.x < _startingDragX - DRAG_DELTA_TO_REMOVE)
            {
                _isDraggingFromSlot = false;
                _tray.RemoveItem(cardController as IDraggable, this);
                
                Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.BUTTONCLICK);
            }
        }
    }

    //----DoubleTap Handling

    private void OnDoubleTap(EventHandler handler, PointerEventData data)
    {
        //Handle the double tap to remove case
        if(Item != null)
        {
            _tray.RemoveItem(Item, this);
        }
    }
}
