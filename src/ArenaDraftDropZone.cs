/*
 * Drop zone for the draft that accepts dragged player and action card controllers and reports
 * which card was dropped. HandleDrop lets the base class take the item, then finds the choice slot
 * that parents the dragged view, moves that view to the zone's position and passes the slot's card
 * to DropCallback before clearing Item.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using OBDALIA.NBAEngine.ArenaModels;
using OBDALIA.NBAEngine.Models;
using System;
using CoreExtensions;

public class ArenaDraftDropZone : DropZone
{
    public Action<Card> DropCallback;
    EventHandler _eventHandler;

    protected override void Awake()
    {
        base.Awake();

        // These two controller types are registered as allowed draggables for this zone.
        _allowedDraggableTypes.Add(typeof(PlayerCardUIController));
        _allowedDraggableTypes.Add(typeof(ActionCardUIController));

        _eventHandler = gameObject.GetOrAddComponent<EventHandler>();
        _eventHandler.DragEnabled = true;
    }

    public override void DraggableEnter(IDraggable draggedItem)
    {
        
    }

    public override void DraggableLeave(IDraggable draggedItem)
    {
        
    }

    public override void ActiveDraggablesUpdated(IList<IDraggable> draggables)
    {
        
    }

    public override void OnDraggableEnter(IDraggable draggable)
    {
        
    }

    public override void OnDraggableLeave(IDraggable draggable)
    {
        
    }

    public override bool HandleDrop(IDraggable draggedItem)
    {
        bool handled = base.HandleDrop(draggedItem);
        // Without a callback set, the dropped item stays in Item.
        if (Item != null && DropCallback != null)
        {
            ArenaDraftCardChoiceSlot slot = Item.ViewTransform.parent.gameObject.GetComponent<ArenaDraftCardChoiceSlot>();
            slot.UIControllerFor(slot.CardData).ViewTransform.position = transform.position;
            DropCallback(slot.CardData);
            // Clearing Item lets the zone take another drop.
            Item = null;
        }
        return handled;
    }

    public override IDraggable TakeDraggableItem()
    {
        IDraggable item = base.TakeDraggableItem();
        return item;
    }
}
