/*
 * Base for a small view whose visibility is the combined active state of its container objects.
 * Display configures it with the input, waits until the end of the frame, activates the containers
 * and runs AnimateIn, and returns a coroutine that lasts until the view is closed, so callers can
 * yield on it. Close runs Reset and AnimateOut before hiding; Hide only animates out and
 * deactivates, which leaves that returned coroutine running.
 */
using UnityEngine;
using System.Collections;

public abstract class MiniView<TInput, TOutput> : MonoBehaviour
{
    public TOutput Result { get; protected set; }

    private int _views = 0;

    protected TInput _data;

    protected abstract GameObject[] _containerList { get; }

    private bool _running;

    protected abstract void Reset();

    public virtual void Configure(TInput data)
    {
        _data = data;
        Result = default(TOutput);
    }

    protected virtual IEnumerator AnimateIn()
    {
        yield return null;
    }

    protected virtual void OnDisplay(bool firstAppearance)
    {

    }

    protected virtual IEnumerator AnimateOut()
    {
        yield return null;
    }

    protected virtual bool DoesAndroidBackButtonForceClose()
    {
        return false;
    }

    protected IEnumerator ViewTracker()
    {
        while (_running)
        {
            yield return null;
        }
    }

    protected void Update()
    {
    }

    void Awake()
    {
        // Containers start inactive, so the first Display passes the ActiveSelf check.
        SetActive(false);
    }

    public void SetActive(bool active)
    {
        foreach (GameObject obj in _containerList)
        {
            obj.SetActive(active);
        }
    }

    /// <summary>
    /// True only when every container is active; with no containers it is true.
    /// </summary>
    public bool ActiveSelf
    {
        get
        {
            bool active = true;
            foreach (GameObject obj in _containerList)
            {
                active = active && obj.activeSelf;
            }
            return active;
        }
    }

    public Coroutine Display(TInput data = default(TInput))
    {
        // A view that is already showing is not shown again, and the call returns null.
        if (!ActiveSelf)
        {
            StartCoroutine(DisplayCo(data));
            return StartCoroutine(ViewTracker());
        }
        return null;
    }

    private IEnumerator DisplayCo(TInput data)
    {
        _running = true;
        Configure(data);
        yield return new WaitForEndOfFrame();
        SetActive(true);
        _views++;
        yield return StartCoroutine(AnimateIn());
        // OnDisplay receives true only on the first display of this component.
        OnDisplay(_views == 1);
    }

    public virtual IEnumerator Hide()
    {
        yield return StartCoroutine(AnimateOut());
        SetActive(false);
    }

    public virtual Coroutine Close(bool immediate = false)
    {
        if (this != null && ActiveSelf)
        {
            return StartCoroutine(CloseCo(immediate));
        }
        return null;
    }

    private IEnumerator CloseCo(bool immediate)
    {
        if (immediate)
        {
            // immediate ends the tracker before the out animation, so a caller waiting on Display
            // resumes straight away.
            _running = false;
        }
        Reset();
        yield return StartCoroutine(AnimateOut());
        _running = false;
        SetActive(false);
    }
}
