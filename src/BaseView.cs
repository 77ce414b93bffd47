/*
 * Generic view base that keeps the typed input given to Configure and exposes it through Data. It
 * returns _result as the untyped result and forwards pushes of further typed views to the stack
 * assigned when the view is displayed.
 */
using UnityEngine;

public abstract class BaseView<TInputData, TOutputData> : BaseViewAbstract
{
    protected TOutputData _result;
    protected TInputData _data;
    
    public TInputData Data
    {
        get
        {
            return this._data;
        }
    }
    
    public virtual void Configure(TInputData data)
    {
        _data = data;
    }
    
    protected void PushView<TPushedInputData, TPushedOutputData>(ViewEnum viewType, TPushedInputData data, bool removeCurrentDialogFromStack = false)
    {
        _stack.Push<TPushedInputData, TPushedOutputData>(viewType, data, removeCurrentDialogFromStack);
    }
    
    public override object GetResult()
    {
        return _result;
    }
}
