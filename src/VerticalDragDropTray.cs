using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

/// <summary>
/// This is a tray that holds items that are dragged from the card stats view to the card stats. This one doesn't track index.
/// </summary>
public abstract class VerticalDragDropTray <ICardTraySettings> : MonoBehaviour
{
    //----FIELDS

    public RectTransform SlotGroup; // Reference to the game object where the item slots are parented under

    protected List<IDraggable> _draggableItems; // The list of the items currently in the dragdrop tray
    protected ICardTraySettings _config; // This is the config of the tray.
    protected int _slotMax; // How many slots this tray has to contain cards

    protected List<DeckManagerTraySlot> _slots = new List<DeckManagerTraySlot>();

    public List<IDraggable> Items { get { return _draggableItems; } }
    public ICardTraySettings Config { get { return _config; } }
    protected int SlotMax { get { return _slotMax; } }

    /// <summary>
    /// Items are reset here. _slots and _slotMax are populated elsewhere.
    /// </summary>
    public virtual void Init(ICardTraySettings config)
    {
        _config = config;
        _draggableItems = new List<IDraggable>();
    }

    public virtual bool CanAcceptItem(IDraggable draggableItem)
    {
        return !IsTrayFull && !Contains(draggableItem) && MeetsDropRequirements(draggableItem);
    }

    /// <summary>
    /// A util method that is used during can accept items to check extra data and not just the tray count.
    /// </summary>
    /// <param name="draggableItem"></param>
    /// <returns></returns>
    public virtual bool MeetsDropRequirements(IDraggable draggableItem)
    {
        return true;
    }

    /// <summary>
    /// Check to see if the item is already in the tray
    /// </summary>
    /// <param name="draggableItem">The item we are judging</param>
    /// <returns>Yes or no</returns>
    protected bool Contains(IDraggable draggableItem)
    {
        return _draggableItems.Contains(draggableItem);
    }

    /// <summary>
    /// Adds the item to the tray at the first empty slot
    /// </summary>
    /// <param name="draggableItem">The IDraggable item we are adding into our tray system.</param>
    public virtual void AddItemToTray(IDraggable draggableItem, bool animates = true)
    {
        // Targets the slot at index ItemCount. This assumes items occupy slots 0..Count-1 with no
        // gaps, which ShiftItemsUpTo maintains.
        MoveItemToSlot(draggableItem, _slots[_draggableItems.Count]);
    }

    /// <summary>
    /// Moves an item into a specific slot. Ideal for drag and drop.
    /// </summary>
    /// <param name="draggableItem"></param>
    /// <param name="slot"></param>
    public virtual void MoveItemToSlot(IDraggable draggableItem, DeckManagerTraySlot slot, bool animates = true)
    {
        foreach (var tmpSlot in _slots)
        {
            if (slot != tmpSlot)
            {
                continue;
            }
            else if (!tmpSlot.HasDraggableItem())
            {
                tmpSlot.AddItem(draggableItem, animates);
                AddItemToSlot(draggableItem);
                break;
            }
            //If the slot already has an item, but it's the one we're targeting.
            else if (slot == tmpSlot)
            {
                ShiftItemsDownFrom(slot.SlotIndex);
                slot.AddItem(draggableItem, animates);
                AddItemToSlot(draggableItem);
                break;
            }
        }
    }

    /// <summary>
    /// Walks from the bottom up so each item moves into an already-vacated slot. An item in the
    /// last slot would index past _slots.
    /// </summary>
    private void ShiftItemsDownFrom(int startIndex)
    {
        for (int i = SlotMax - 1; i >= startIndex; i--)
        {
            var slot = _slots[i];
            if (slot.HasDraggableItem())
            {
                // Events are detached before the item moves, so the old slot's handlers never fire
                // for it again.
                slot.ClearUIEvents();
                MoveItemToSlot(slot.Item, _slots[i + 1]);
                slot.Item = null;
            }
        }
    }

    /// <summary>
    /// Closes a gap by pulling up the next item. It stops at the first empty slot that has nothing
    /// under it.
    /// </summary>
    private void ShiftItemsUpTo(int startIndex)
    {
        for (int i = startIndex; i < SlotMax - 1; i++)
        {
            if (_slots[i].HasDraggableItem())
                continue;

            var slot = _slots[i + 1];
            if (slot.HasDraggableItem())
            {
                slot.ClearUIEvents();
                MoveItemToSlot(slot.Item, _slots[i]);
                slot.Item = null;
            }
            else
                break;
        }
    }

    /// <summary>
    /// Adds a group of items to the tray in order of the slots
    /// </summary>
    /// <param name="items">The items to add.</param>
    public virtual void AddItemsToSlots(List<IDraggable> items, bool animates = true)
    {
        // Items are placed in slots 0, 1, 2 and so on in list order, stopping once the tray is
        // full.
        int index = 0;
        foreach(var item in items)
        {
            if (IsTrayFull)
                break;

            MoveItemToSlot(item, _slots[index], animates);

            index++;
        }
    }

    /// <summary>
    /// Adding is idempotent, so moving an item between slots never double-counts it.
    /// </summary>
    public virtual void AddItemToSlot(IDraggable draggableItems)
    {
        if (!_draggableItems.Contains(draggableItems))
        {
            _draggableItems.Add(draggableItems);
        }
    }    

    public virtual void ClearSlot(DeckManagerTraySlot slot, float exitDuration = 0.0f, float delay = 0.0f, bool shiftUpToRefill = false)
    {
        // remove the card
        _draggableItems.Remove(slot.Item);
        // The item is removed from the list before ClearItem destroys its view and nulls Item.
        slot.ClearItem();

        if (shiftUpToRefill)
        {
            ShiftItemsUpTo(slot.SlotIndex);
        }
    }

    /// <summary>
    /// Clears every occupied slot without shifting, then destroys the slots themselves. Slots must
    /// be recreated before the tray is reused.
    /// </summary>
    public virtual IEnumerator ClearTrayCo()
    {
        // call clear slot for all slots
        foreach(var slot in _slots)
        {
            var item = slot.Item;
            if (item != null)
            {
                ClearSlot(slot, 0, 0, false);
            }
        }

        _draggableItems = new List<IDraggable>();

        DestroySlots();

        yield break;
    }

    public void DestroySlots()
    {
        foreach(var slot in _slots)
        {
            if(slot != null && slot.transform != null && slot.transform.gameObject != null)
            {
                Destroy(slot.transform.gameObject);
            }
        }

        _slots = new List<DeckManagerTraySlot>();
    }

    public int ItemCount
    {
        get { return _draggableItems.Count; }
    }

    /// <summary>
    /// Full when ItemCount reaches SlotMax. AddItemToTray relies on this check to keep
    /// _slots[Count] in range.
    /// </summary>
    public virtual bool IsTrayFull
    {
        get { return ItemCount >= SlotMax; }
    }
}
