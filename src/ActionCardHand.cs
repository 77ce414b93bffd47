/*
 * Manages the player's hand of action cards laid out along a Bezier curve, adding tap handling and
 * draw-order control on top of the base list. Tapping a card records its index as the selection,
 * and ResetHierarchy reorders the card transforms so the selected card renders above the rest.
 * Dragging is switched off while the base list lays out and is restored to IsEnabled afterwards.
 * Show and Hide slide the container up or down with DOTween and redraw the layout on every tween
 * update.
 */
using System.Linq;
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using OBDALIA.MELTANIAEngine.Runtime;
using OBDALIA.Data;

public partial class ActionCardHand : BezierExpandableList<ActionCardView>
{
    public RectTransform Container;
    public GameObject Prefab;

    /// <summary>
    /// Controllers for the hand's cards. ClearHand destroys each one and sets the list to null, so
    /// any code that reads it must handle null.
    /// </summary>
    private List<RActionCardInstanceUIController> _controllers;
    private Tweener _showHideTween;
    /// <summary>
    /// Index into _items of the tapped card, or -1 for no selection. ResetHierarchy resets it to -1
    /// when it falls outside the list.
    /// </summary>
    private int _selectedIndex = -1;

    #region BezierExpandableList methods

    public override YieldInstruction AddItem(ActionCardView item, bool animate = true)
    {
        item.Events.SingleTap += OnSingleTap;
        // New cards start undraggable. SetDraggingEnabled and PostLayout turn dragging back on
        // according to IsEnabled.
        item.Events.DragEnabled = false;
        var yieldInstruction = base.AddItem(item, animate);
        ResetHierarchy();
        return yieldInstruction;
    }

    public override YieldInstruction RemoveItem(ActionCardView item, bool animate = true)
    {
        var yieldInstruction = base.RemoveItem(item, animate);
        ResetHierarchy();
        return yieldInstruction;
    }

    #endregion

    public bool IsEnabled { get; private set; }

    public void SetEnabled(bool enabled)
    {
        IsEnabled = enabled;
        SetDraggingEnabled(enabled);
        Redraw(true);
    }

    public YieldInstruction Show()
    {
        if (_showHideTween != null)
            _showHideTween.Kill();

        // The old tween is killed first so a Hide still running doesn't fight this one over the
        // container position. Redraw runs on each update so the curve layout follows the moving
        // container.
        _showHideTween = DOTween.To(() => Container.anchoredPosition3D, delegate (Vector3 x) { Container.anchoredPosition3D = x; }, new Vector3(0, 45, 0), 0.5f)
            .OnUpdate(() =>
            {
                Redraw(false);
            });

        return _showHideTween.WaitForCompletion();
    }

    public YieldInstruction Hide()
    {
        if (_showHideTween != null)
            _showHideTween.Kill();

        _showHideTween = DOTween.To(() => Container.anchoredPosition3D, delegate (Vector3 x) { Container.anchoredPosition3D = x; }, new Vector3(0, -500, 0), 0.5f)
            .OnUpdate(() =>
            {
                Redraw(false);
            });

        return _showHideTween.WaitForCompletion();
    }

    public void ClearHand()
    {
        if (_controllers != null)
        {
            foreach (var controller in _controllers)
                controller.Destroy();
            _controllers.Clear();
            _controllers = null;
        }

        _items.Clear();
    }

    public YieldInstruction Rebind()
    {
        // Returns the started Coroutine so callers can yield on the refill.
        return StartCoroutine(FillHand());
    }

    #region Unity Events

    protected override void PreLayout()
    {
        SetDraggingEnabled(false);
    }

    protected override void PostLayout()
    {
        SetDraggingEnabled(IsEnabled);
    }

    private void SetDraggingEnabled(bool enabled)
    {
        if (_items == null || _items.Count == 0)
            return;

        foreach (var item in _items)
            item.Events.DragEnabled = enabled;
    }

    private void ResetHierarchy()
    {
        foreach (var item in _items)
        {
            // Sending each card to the front of the sibling list in turn reverses the order. With
            // three cards, the third ends up first and the first ends up last, so earlier cards
            // draw on top.
            item.transform.SetAsFirstSibling();
        }

        if (_selectedIndex >= 0)
        {
            // Moving the selected card to the last sibling draws it above every other card.
            if (_selectedIndex >= _items.Count)
                _selectedIndex = -1;
            else
                _items[_selectedIndex].transform.SetAsLastSibling();
        }
    }

    private void OnSingleTap(EventHandler eh, PointerEventData data)
    {
        var item = eh.GetComponent<ActionCardView>();
        if (item != null)
        {
            // IndexOf gives -1 for a view that is not in the hand, which clears the selection.
            _selectedIndex = _items.IndexOf(item);
            ResetHierarchy();
        }
    }
    #endregion
}
