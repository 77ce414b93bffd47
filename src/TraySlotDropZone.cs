using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using OBDALIA.NBAEngine.Models;
using DG.Tweening;

/// <summary>
/// A base drop zone item for dragdroptray slots. It's kind of a cross between a DropZone and a TraySlot
/// </summary>
/// <typeparam name="TTrayConfig">What settings this slot uses</typeparam>
public abstract class TraySlotDropZone<TTray, TTrayConfig> : DropZone where TTray : VerticalDragDropTray<TTrayConfig>
{
    //----FIELDS
    protected TTray _tray;
    protected int _slotIndex;
    protected float _startingDragX;
    protected float _startingDragY;

    protected bool _isDraggingFromSlot;

    //Exposed public properties
    public int SlotIndex { get { return _slotIndex; } }

    //----SETUP

    public virtual void Init(TTray tray, int slotIndex)
    {
        _tray = tray;
        _slotIndex = slotIndex;
    }

    //----DROPZONE METHODS

    public override bool CanAcceptItem(IDraggable draggedItem)
    {
        //I don't know if tray should ever be null
        if(_tray == null)
        {
            return false;
        }

        // A drop needs both the slot's allowed type list and the tray's capacity, duplicate and
        // requirement checks to pass.
        return AllowsDraggable(draggedItem) && _tray.CanAcceptItem(draggedItem);
    }

    /// <summary>
    /// This just takes the draggable item from the slot.
    /// </summary>
    /// <returns>The drabbable item.</returns>
    public override IDraggable TakeDraggableItem()
    {
        // Always returns null, so items are never taken out through the drop-zone path.
        return null;
    }

    /// <summary>
    /// This just tells the tray to add this item controller.
    /// </summary>
    /// <param name="draggedItem"></param>
    /// <returns></returns>
    public override bool HandleDrop(IDraggable draggedItem)
    {
        _tray.AddItemToTray(draggedItem);

        return true;
    }

    //----SLOT HANDLING (hand off to the tray?)

    public virtual void AddItem(IDraggable draggedItem, bool animates = true)
    {
        Item = draggedItem;

        draggedItem.ViewTransform.SetParent(transform);
        draggedItem.ViewTransform.localPosition = Vector3.zero;
    }

    public virtual void AddItem(Transform itemTransform)
    {
        itemTransform.SetParent(transform);

        itemTransform.localPosition = Vector3.zero;
        itemTransform.localScale = Vector3.one;
    }

    /// <summary>
    /// Destroys the slotted item's GameObject and expects Item to be set.
    /// </summary>
    public virtual void ClearItem()
    {
        if (Item.ViewTransform.gameObject != null)
        {
            Destroy(Item.ViewTransform.gameObject);
        }

        Item = null;
    }
}
