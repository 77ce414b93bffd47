/*
 * Drop target that accepts only DraggablePack items and passes drops to PackOpening through two
 * delegates, leaving the enter, leave and update hooks empty.
 */
using UnityEngine;
using System;
using CoreExtensions;

public class PackOpeningMainDropZone : DropZone
{
    public Transform PackAnchor;

    // called when a pack has been dropped on this DropZone
    public Action HandleDropCallback;
    public Action<IDraggable> OpenPackCallback;

    private EventHandler _eventHandler;

    #region Public Methods 
    protected override void Awake()
    {
        base.Awake();
        _allowedDraggableTypes.Add(typeof(DraggablePack));
        // The EventHandler is added if it is missing, with dragging turned on.
        _eventHandler = gameObject.GetOrAddComponent<EventHandler>();
        _eventHandler.DragEnabled = true;
    }

    public override void DraggableEnter(IDraggable draggedItem)
    {
    }

    public override void DraggableLeave(IDraggable draggedItem)
    {
    }

    public override void ActiveDraggablesUpdated(System.Collections.Generic.IList<IDraggable> draggables)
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
        // The drop callback runs on every drop, even one the base rejects; the open callback runs
        // only while the zone holds an Item.
        bool accepted = base.HandleDrop(draggedItem);

        if (HandleDropCallback != null)
        {
            HandleDropCallback();
        }

        if (Item != null && OpenPackCallback != null)
        {
            OpenPackCallback(Item);
        }

        return accepted;
    }

    public override IDraggable TakeDraggableItem()
    {
        // Returns what the base removed; PackOpening calls this to clear the zone after opening,
        // on errors, and on blocked drops.
        var power = base.TakeDraggableItem();
        return power;
    }
    #endregion
}
