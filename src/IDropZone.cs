using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Interface for DropZone.
/// </summary>
public interface IDropZone
{
    /// <summary>
    /// Invoked when the active draggables change.
    /// </summary>
    /// <param name="draggables">The updated list of active draggables.</param>
    void ActiveDraggablesUpdated(IList<IDraggable> draggables);

    /// <summary>
    /// Indicates whether the drop zone allows the specified draggable.
    /// </summary>
    /// <param name="draggable">The draggable object.</param>
    /// <returns>True if the drop zone allows draggable; otherwise false.</returns>
    bool AllowsDraggable(IDraggable draggable);

    /// <summary>
    /// Indicates whether or not the drop zone can be dropped into.
    /// </summary>
    /// <returns>True if the dozen can accept a drop.</returns>
    bool CanAcceptItem(IDraggable draggable);

    /// <summary>
    /// Performs a Drop operation.
    /// </summary>
    /// <param name="draggable">The draggable.</param>
    /// <returns>True if the drop is accepted.</returns>
    bool HandleDrop(IDraggable draggable);

    /// <summary>
    /// Checks to see if there is anything currently in the drop zone.
    /// </summary>
    /// <returns>True if the dropzone contains an item.</returns>
    bool HasDraggableItem();

    /// <summary>
    /// Checks to see if there is anything currently in the drop zone.
    /// </summary>
    /// <returns>True if the dropzone contains an item.</returns>
    bool HasDraggableItem(IDraggable draggable);

    /// <summary>
    /// Invoked when a draggable enters the drop zone.
    /// </summary>
    /// <param name="draggable">The draggable.</param>
    void OnDraggableEnter(IDraggable draggable);

    /// <summary>
    /// Invoked when a draggable leaves the drop zone.
    /// </summary>
    /// <param name="draggable">The draggable.</param>
    void OnDraggableLeave(IDraggable draggable);

    /// <summary>
    /// Takes the draggable item from the dropzone.
    /// </summary>
    /// <returns>Returns the draggable item.</returns>
    IDraggable TakeDraggableItem();
}
