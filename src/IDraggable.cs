using UnityEngine.EventSystems;

/// <summary>
/// Interface for draggable.
/// </summary>
public interface IDraggable
{
    /// <summary>
    /// The event handler.
    /// </summary>
    EventHandler Events { get; }

    /// <summary>
    /// Indicates whether or not a drop drop requires a specific drop zone.
    /// </summary>
    bool RequiresDropZone { get; }

    /// <summary>
    /// The view transform.
    /// </summary>
    UnityEngine.Transform ViewTransform { get; }

    /// <summary>
    /// Raised when dragging begins.
    /// </summary>
    /// <param name="data"></param>
    void OnDraggingBegins(PointerEventData data);

    /// <summary>
    /// Called on every frame while the object is being dragged.
    /// </summary>
    /// <param name="data">The event data.</param>
    void OnDraggingUpdate(PointerEventData data);

    /// <summary>
    /// Raised when the draggable is dropped. Can be used as a null-drag after a 
    /// successful drop has been completed.
    /// </summary>
    /// <param name="data">The event data.</param>
    void OnDropped(PointerEventData data);

    /// <summary>
    /// Drops the specified into the given target zone.
    /// </summary>
    /// <param name="dropZone">Target zone to drop the drops item into.</param>
    void OnDropped(PointerEventData data, IDropZone dropZone);

    /// <summary>
    /// Raised when a drop is rejected.
    /// </summary>
    /// <param name="data">The event data.</param>
    void OnDropCanceled(PointerEventData data);
}
