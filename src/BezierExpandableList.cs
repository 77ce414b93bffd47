using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Lays its items out along a quadratic Bezier curve (local space), centred on the curve's middle
/// and at most Spacing apart along it, so a full list fans out over the whole curve.
/// </summary>
public abstract class BezierExpandableList<T> : MonoBehaviour where T : Component
{
    public Vector3 StartPoint;
    public Vector3 ControlPoint;
    public Vector3 EndPoint;
    public float Spacing = 0.2f;
    public float Duration = 0.25f;

    protected List<T> _items = new List<T>();

    public List<T> Items
    {
        get { return _items; }
    }

    public virtual YieldInstruction AddItem(T item, bool animate = true)
    {
        item.transform.SetParent(transform, true);
        _items.Add(item);
        return Redraw(animate);
    }

    public virtual YieldInstruction RemoveItem(T item, bool animate = true)
    {
        _items.Remove(item);
        return Redraw(animate);
    }

    public YieldInstruction Redraw(bool animate = true)
    {
        PreLayout();
        var step = _items.Count > 1 ? Mathf.Min(Spacing, 1f / (_items.Count - 1)) : 0f;
        var sequence = DOTween.Sequence();
        for (var i = 0; i < _items.Count; i++)
        {
            var t = 0.5f + (i - (_items.Count - 1) * 0.5f) * step;
            var point = (1 - t) * (1 - t) * StartPoint + 2 * (1 - t) * t * ControlPoint + t * t * EndPoint;
            if (animate)
            {
                sequence.Insert(0f, _items[i].transform.DOLocalMove(point, Duration));
            }
            else
            {
                _items[i].transform.localPosition = point;
            }
        }
        sequence.OnComplete(PostLayout);
        return sequence.WaitForCompletion();
    }

    protected virtual void PreLayout()
    {
    }

    protected virtual void PostLayout()
    {
    }
}
