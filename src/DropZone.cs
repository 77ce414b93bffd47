/*
 * Provides a drop zone that holds at most one item and accepts only draggables whose exact runtime
 * type is in _allowedDraggableTypes. Subclasses fill that list, register through Start, and can
 * override occupancy, acceptance and drop handling.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class DropZone : MonoBehaviour, IDropZone
{
    public bool AutoRegister = true;

    /// <summary>
    /// Created empty in Awake, so CanAcceptItem is false for every item until a subclass adds
    /// types. An overriding Awake must call base first or this list stays null.
    /// </summary>
    protected List<System.Type> _allowedDraggableTypes;

    public IDraggable Item { get; set; }

    protected virtual void Awake()
    {
        _allowedDraggableTypes = new List<System.Type>();
    }

    protected virtual void Start()
    {
        if (AutoRegister)
            Dragger.Instance.Register(this);
    }

    /// <summary>
    /// This is virtual here, so subclasses can redefine occupancy. CanAcceptItem relies on it.
    /// </summary>
    public virtual bool HasDraggableItem()
    {
        return (Item != null);
    }

    public bool HasDraggableItem(IDraggable draggable)
    {
        return (Item == draggable);
    }

    /// <summary>
    /// Returns the held item and empties the zone. It returns null if the zone was empty.
    /// </summary>
    public virtual IDraggable TakeDraggableItem()
    {
        var item = Item;
        Item = null;
        return item;
    }

    public virtual bool CanAcceptItem(IDraggable draggedItem)
    {
        return !HasDraggableItem() && AllowsDraggable(draggedItem);
    }

    public bool AllowsType<T>()
    {
        return AllowsType(typeof(T));
    }

    public bool AllowsType(System.Type t)
    {
        // List.Contains needs the exact Type. A subclass of a listed type is not accepted unless
        // it is listed too.
        return _allowedDraggableTypes.Contains(t);
    }

    public bool AllowsDraggable(IDraggable draggable)
    {
        return AllowsType(draggable.GetType());
    }

    public virtual bool HandleDrop(IDraggable draggedItem)
    {
        // Stores the item without checking acceptance. Dragger only calls this on a zone that
        // GetFirstDropZone chose through CanAcceptItem.
        Item = draggedItem;
        return true;
    }

    public virtual void DraggableEnter(IDraggable draggedItem) { }

    public virtual void DraggableLeave(IDraggable draggedItem) { }

    public virtual void ActiveDraggablesUpdated(IList<IDraggable> draggables) { }

    public virtual void OnDraggableEnter(IDraggable draggable) { }

    public virtual void OnDraggableLeave(IDraggable draggable) { }
}
