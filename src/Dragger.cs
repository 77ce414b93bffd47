/*
 * Coordinates drag-and-drop between draggable items and drop zones that register themselves here.
 * Each registered draggable's EventHandler is subscribed so its start, update and stop events run
 * through this class. On each update, the zones under the pointer are diffed against the previous
 * set to send enter and leave notices. On stop, the first zone that can accept the item decides
 * whether the drop succeeds or is canceled. Every zone is told the current list of active
 * draggables after each start, end and cancel.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;

/// <summary>
/// Keeps track and manager dragging and dropping states between draggable items and drop zones 
/// </summary>
public class Dragger : MonoBehaviour
{
    /// <summary>
    /// This is the cached singleton. It is filled lazily by Instance.
    /// </summary>
    private static Dragger _instance;

    private List<IDraggable> _dragging;
    /// <summary>
    /// The dictionary is keyed by each item's EventHandler, so incoming events can be mapped back
    /// to their draggable.
    /// </summary>
    private Dictionary<EventHandler, IDraggable> _draggableRegistry;
    private List<IDropZone> _dropZoneRegistry;
    /// <summary>
    /// Holds the zones that were sent OnDraggableEnter during the current drag. It is compared with
    /// the next update's zones to work out who to notify of a leave.
    /// </summary>
    private List<IDropZone> _enterNotified;

    public Dragger()
    {
        _draggableRegistry = new Dictionary<EventHandler, IDraggable>();
        _dropZoneRegistry = new List<IDropZone>();
        _dragging = new List<IDraggable>();
        _enterNotified = new List<IDropZone>();
    }

    public static Dragger Instance
    {
        get
        {
            if (_instance == null)
                _instance = ObjMgr.GetOrCreateSingleton<Dragger>();
            return _instance;
        }
    }

    public void Register(IDraggable draggableItem)
    {
        // An item whose EventHandler is already a key is ignored, so registering twice does not
        // add a second entry.
        if (_draggableRegistry.ContainsKey(draggableItem.Events))
            return;

        var events = draggableItem.Events;
        // Unsubscribing before subscribing keeps each handler attached once, even if these events
        // were hooked earlier.
        events.DraggingStarts -= OnDraggingBegins;
        events.DraggingStarts += OnDraggingBegins;
        events.DraggingUpdate -= OnDraggingUpdate;
        events.DraggingUpdate += OnDraggingUpdate;
        events.DraggingStops -= OnDraggingEnds;
        events.DraggingStops += OnDraggingEnds;

        _draggableRegistry.Add(events, draggableItem);
    }

    public void Register(IDropZone dropZone)
    {
        _dropZoneRegistry.Add(dropZone);
    }

    /// <summary>
    /// Only the registry entry is removed. Later events from this item's handler fail the lookup in
    /// the OnDragging methods and are ignored.
    /// </summary>
    public void Unregister(IDraggable draggable)
    {
        _draggableRegistry.Remove(draggable.Events);
    }

    public void Unregister(IDropZone dropZone)
    {
        _dropZoneRegistry.Remove(dropZone);
    }

    /// <summary>
    /// Cancels every item being dragged by passing null pointer data. It then empties the list and
    /// tells all zones that nothing is active.
    /// </summary>
    public void CancelAll()
    {
        foreach (var draggable in _dragging)
        {
            draggable.OnDropCanceled(null);
        }
        _dragging.Clear();
        NotifyDraggingUpdated();
    }

    public bool IsDragging(IDraggable draggable)
    {
        return _dragging.Contains(draggable);
    }

    private void OnDraggingBegins(EventHandler handler, PointerEventData data)
    {
        IDraggable item = null;
        if (!_draggableRegistry.TryGetValue(handler, out item))
            return;

        _dragging.Add(item);

        item.OnDraggingBegins(data);
        // Zones under the pointer that currently hold this item release it. Lifting an item out of
        // its zone leaves that zone empty, so it can accept again.
        foreach (var zone in GetDropZones(data))
        {
            if (zone.HasDraggableItem(item))
                zone.TakeDraggableItem();
        }

        NotifyDraggingUpdated();
    }

    /// <summary>
    /// Forwards the move to the item, then sends enter and leave notices based on which zones are
    /// under the pointer now versus last time.
    /// </summary>
    private void OnDraggingUpdate(EventHandler handler, PointerEventData data)
    {
        IDraggable item = null;
        if (!_draggableRegistry.TryGetValue(handler, out item))
            return;

        item.OnDraggingUpdate(data);

        // check for zones that stopped receiving
        var newNotified = GetDropZones(data);
        // For example, if the previous zones were A and B and the new ones are B and C, A gets
        // OnDraggableLeave and C gets OnDraggableEnter. B gets nothing.
        foreach (var oldZone in _enterNotified.Where(x => !newNotified.Contains(x)))
        {
            oldZone.OnDraggableLeave(item);
        }

        foreach (var newZone in newNotified.Where(x => !_enterNotified.Contains(x)))
        {
            newZone.OnDraggableEnter(item);
        }
        // The current set becomes the baseline for the next update.
        _enterNotified = newNotified;
    }

    private void OnDraggingEnds(EventHandler handler, PointerEventData data)
    {
        IDraggable item = null;
        if (!_draggableRegistry.TryGetValue(handler, out item))
            return;

        // There are three outcomes. An accepting zone under the pointer takes the drop, or cancels
        // it if HandleDrop refuses. With no such zone, a RequiresDropZone item is canceled.
        // Otherwise the item is dropped with no zone.
        var prospectZone = GetFirstDropZone(item, data);
        if (prospectZone != null)
        {
            if (!prospectZone.HandleDrop(item))
            {
                item.OnDropCanceled(data);
            }
            else
            {
                item.OnDropped(data, prospectZone);
            }
        }
        else if (item.RequiresDropZone)
        {
            item.OnDropCanceled(data);
        }
        else
        {
            item.OnDropped(data);
        }

        // Cleanup runs whatever the outcome. Clearing the enter list means the next drag starts
        // with no zones considered entered.
        _dragging.Remove(item);
        _enterNotified.Clear();
        NotifyDraggingUpdated();
    }

    private void NotifyDraggingUpdated()
    {
        // Every registered zone gets the same live list, not a copy.
        _dropZoneRegistry.ForEach(x => x.ActiveDraggablesUpdated(_dragging));
    }

    /// <summary>
    /// Raycasts through the scene's EventSystem at the pointer position. Each hit is mapped to the
    /// nearest IDropZone on the hit object or its parents. The list follows raycast order and can
    /// hold the same zone more than once when several of its children are hit.
    /// </summary>
    public List<IDropZone> GetDropZones(PointerEventData data)
    {
        // get list of objects we're over and find the drop zone part (if any) and put into overlap list
        var results = new List<RaycastResult>();
        var eventSystem = GameObject.FindObjectOfType<EventSystem>();
        eventSystem.RaycastAll(data, results);
        var overlaps = new List<IDropZone>();
        foreach (var result in results)
        {
            var dropZone = result.gameObject.GetComponentInParent<IDropZone>();
            if (dropZone != null)
                overlaps.Add(dropZone);
        }
        return overlaps;
    }

    private IDropZone GetFirstDropZone(IDraggable draggable, PointerEventData data)
    {
        // Takes the first zone in raycast order whose CanAcceptItem is true, or null when none
        // accepts.
        return GetDropZones(data).FirstOrDefault(x => x.CanAcceptItem(draggable));
    }
}
