/*
 * Provides a drop zone that holds at most one item and accepts any draggable whose runtime type is
 * T or derives from T.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class DropZone<T> : MonoBehaviour, IDropZone where T : class, IDraggable
{
    /// <summary>
    /// When true, Start registers the zone with Dragger.Instance.
    /// </summary>
    public bool AutoRegister = true;

    public T Item { get; set; }

    protected virtual void Start()
    {
        if (AutoRegister)
            Dragger.Instance.Register(this);
    }

    public bool HasDraggableItem()
    {
        return (Item != null);
    }

    public bool HasDraggableItem(IDraggable draggable)
    {
        // The object cast makes this a reference comparison with the given draggable.
        return ((object)Item == draggable);
    }

    /// <summary>
    /// Returns the held item and empties the zone. It returns null if the zone was empty.
    /// </summary>
    public virtual IDraggable TakeDraggableItem()
    {
        var item = (IDraggable) Item;
        Item = null;
        return item;
    }

    public virtual bool CanAcceptItem(IDraggable draggedItem)
    {
        // A zone accepts only while empty and only for allowed types.
        return !HasDraggableItem() && AllowsDraggable(draggedItem);
    }

    public bool AllowsType<U>()
    {
        return AllowsType(typeof(U));
    }

    public bool AllowsType(Type t)
    {
        // IsAssignableFrom lets subclasses pass. For example, if T is a base item class, a
        // draggable of a derived class is allowed.
        return (typeof(T).IsAssignableFrom(t));
    }

    public bool AllowsDraggable(IDraggable draggable)
    {
        return AllowsType(draggable.GetType());
    }

    public virtual bool HandleDrop(IDraggable draggedItem)
    {
        // The acceptance check is repeated here, so an occupied zone or a wrong type returns
        // false. Dragger then reports the drop as canceled.
        if (!CanAcceptItem(draggedItem))
        {
            return false;
        }

        // The as T cast succeeds because CanAcceptItem already confirmed the type is assignable to
        // T.
        Item = draggedItem as T;
        return true;
    }

    public virtual void DraggableEnter(IDraggable draggedItem) { }

    public virtual void DraggableLeave(IDraggable draggedItem) { }

    public virtual void ActiveDraggablesUpdated(IList<IDraggable> draggables) { }

    public virtual void OnDraggableEnter(IDraggable draggable) { }

    public virtual void OnDraggableLeave(IDraggable draggable) { }
}
