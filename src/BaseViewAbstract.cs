using UnityEngine;
using System.Collections;

/// <summary>
/// Base for views shown by a ViewStack. Display must run before AnimateIn, Close or Update, because
/// those read _stack.
/// </summary>
public abstract class BaseViewAbstract : MonoBehaviour
{
    /// <summary>
    /// All input is intercepted. Any click/tap will close the view.
    /// </summary>
    [Tooltip("All input is intercepted. Any click/tap will close the view.")]
    public bool ClickAnywhereToClose;
    /// <summary>
    /// If your view has a Canvas component, the view manager will assign it a sort order automatically based on the manager's settings. Set this property to true to override the assignment and use whatever sort order you specified in your view's Canvas.
    /// </summary>
    [Tooltip("If your view has a Canvas component, the view manager will assign it a sort order automatically based on the manager's settings. Set this property to true to override the assignment and use whatever sort order you specified in your view's Canvas.")]
    public bool ForceSortOrder;
    /// <summary>
    /// Specify if your view should not use a Canvas component. If true, the manager's default camera rig is used to display the view.
    /// </summary>
    [Tooltip("Specify if your view should not use a Canvas component. If true, the manager's default camera rig is used to display the view.")]
    public bool DoesNotUseCanvas;
    /// <summary>
    /// Counts how many times Display has run, so OnDisplay can tell the first appearance from later
    /// ones.
    /// </summary>
    private int _views;
    
    /// <summary>
    /// Limits input to the view only.
    /// </summary>
    [Tooltip("Limits input to the view only.")]
    public bool Modal = true;
    
    protected ViewStack _stack;
    protected bool _closed;
    private bool _backClosing;
    /// <summary>
    /// NaN means no override; Display then uses the manager's default click-blocker alpha.
    /// </summary>
    protected float _clickBlockerAlphaOverride = float.NaN;
    
    public virtual IEnumerator AnimateIn()
    {
        yield return StartCoroutine(_stack.Manager.AnimateIn(this));
    }
    
    public virtual IEnumerator AnimateOut()
    {
        yield return StartCoroutine(_stack.Manager.AnimateOut(this));
    }
    
    public abstract void OnDisplay(bool firstAppearance);
    
    protected virtual bool DoesAndroidBackButtonForceClose()
    {
        return false;
    }
    
    public virtual void Awake()
    {
    }
    
    protected void Update()
    {
        // Close if the Android Back button was pressed.
        if (!_backClosing && Input.GetKeyDown(KeyCode.Escape) && DoesAndroidBackButtonForceClose())
        {
            _backClosing = Close() != null;
        }
    }
    
    /// <summary>
    /// Input limiting and click-to-close are set on the manager before the view is activated and
    /// animated in.
    /// </summary>
    public IEnumerator Display(ViewStack stack)
    {
        _stack = stack;
        _backClosing = false;
        
        if (!float.IsNaN(_clickBlockerAlphaOverride))
        {
            _stack.Manager.LimitInputToViews(Modal, _clickBlockerAlphaOverride);
        }
        else
        {
            _stack.Manager.LimitInputToViews(Modal);
        }
        
        _stack.Manager.ClickAnywhereToClose(ClickAnywhereToClose);
        gameObject.SetActive(true);
        _views++;
        yield return StartCoroutine(AnimateIn());
        OnDisplay(_views == 1);
    }
    
    public virtual IEnumerator Hide()
    {
        yield return StartCoroutine(AnimateOut());
        
        gameObject.SetActive(false);
    }
    
    public virtual Coroutine Close()
    {
        // The first check guards against a destroyed Unity object, since Unity's equality treats a
        // destroyed object as null.
        if (this != null && gameObject.activeSelf)
        {
            return StartCoroutine(CloseCo());
        }
        
        return null;
    }
    
    private IEnumerator CloseCo()
    {
        // The stack learns of the close only after the out animation finishes. Done turns true at
        // the same point.
        yield return StartCoroutine(AnimateOut());
        _closed = true;
        _stack.OnClosed(this);
    }
    
    public bool Done
    {
        get
        {
            return _closed;
        }
    }
    
    public virtual object GetResult()
    {
        return null;
    }
    
    public abstract void WillDestroy();
}
