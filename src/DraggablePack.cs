/*
 * A draggable view for a tray of card packs. Configure stores the camera, the home position, the
 * packs and the tray index; Start adds an EventHandler with dragging enabled and registers the
 * view with Dragger. When a drag begins, the view moves in depth and is scaled by
 * ScaleWhileDragging. While dragging, it follows the pointer across a plane. On a drop or a cancel
 * it returns to DragOriginPosition, its scale is divided back, and the matching event is raised.
 * Configure must run before a drag, because OnDraggingUpdate uses the stored camera.
 */
using UnityEngine;
using System.Collections.Generic;
using TC;
using CoreExtensions;

public class DraggablePack : MonoBehaviour, IDraggable
{
    public event System.Action OnDragBeginCallback = delegate {};
    public event System.Action OnDragDroppedCallback = delegate {};
    public event System.Action OnDragCanceledCallback = delegate {};
    private EventHandler _eventHandler;
    private Camera _camera;

    public int TrayIndex;

    public float ScaleWhileDragging = 1.0f;
    public float LocalDepthOverride = -2.4f;

    public EventHandler Events {get{return _eventHandler;}}

    public bool RequiresDropZone {get{return true;}}

    public Transform ViewTransform {get{return this.transform;}}

    public List<CardPack> Packs = new List<CardPack>();

    public Vector3 DragOriginPosition { get; private set; }

    public void Configure(Camera camera, Vector3 resetPosition, CardPack[] packs, int trayIndex)
    {
        _camera = camera;
        DragOriginPosition = resetPosition;
        Packs.Clear(); Packs.AddRange(packs);
        TrayIndex = trayIndex;
    }

    public void OnDraggingBegins(UnityEngine.EventSystems.PointerEventData data)
    {
        Vector3 pos = ViewTransform.position;
        // Depth is taken from the origin's z, not the current one, so the offset does not build
        // up. With the origin at z 0 and the default override, the pack sits at z -2.4 while
        // dragged.
        pos.z = DragOriginPosition.z + LocalDepthOverride;
        ViewTransform.position = pos;

        // The scale is restored by dividing by the same factor on drop or cancel. This keeps the
        // original size only if each drag begin is matched by exactly one of them, and only if
        // ScaleWhileDragging is not zero.
        ViewTransform.localScale *= ScaleWhileDragging;

        OnDragBeginCallback.Invoke();
    }
    
    public void OnDraggingUpdate(UnityEngine.EventSystems.PointerEventData data)
    {
        Ray ray = _camera.ScreenPointToRay(data.position);
        // The plane passes through the pack's current position with its up axis as the normal, so
        // the pointer ray moves the pack within its own plane.
        Plane plane = new Plane(ViewTransform.up, ViewTransform.position);
        float dist = 0.0f;
        plane.Raycast(ray, out dist);
        Vector3 pos = ray.GetPoint(dist);

        ViewTransform.position = pos;

        
    }
    
    /// <summary>
    /// This overload does nothing; drop handling lives in the overload that takes a drop zone.
    /// </summary>
    public void OnDropped (UnityEngine.EventSystems.PointerEventData data)
    {
        
    }
    
    public void OnDropped(UnityEngine.EventSystems.PointerEventData data, IDropZone dropZone)
    {
        // Even an accepted drop sends the view back to its origin; what happens to the packs is
        // left to listeners of OnDragDroppedCallback.
        ResetPosition();
        ViewTransform.localScale /= ScaleWhileDragging;

        OnDragDroppedCallback.Invoke();
    }
    
    public void OnDropCanceled(UnityEngine.EventSystems.PointerEventData data)
    {
        ViewTransform.position = DragOriginPosition;
        ViewTransform.localScale /= ScaleWhileDragging;

        OnDragCanceledCallback.Invoke();
    }
    
    public void ResetPosition()
    {
        ViewTransform.position = DragOriginPosition;
    }
    
    private void Start()
    {
        _eventHandler = gameObject.GetOrAddComponent<EventHandler>();
        _eventHandler.DragEnabled = true;

        Dragger.Instance.Register(this);
    }

}
