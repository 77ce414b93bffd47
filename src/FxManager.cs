/*
 * Adds and removes visual effect components on this GameObject, reusing an existing component of
 * the requested type. Each call returns the effect's YieldInstruction so a coroutine can wait on
 * it.
 */
using UnityEngine;

public class FxManager : MonoBehaviour {

    public YieldInstruction AddEffect<T>() where T : FxBase {
        T fx = GetComponent<T>();
        if (fx == null) {
            fx = gameObject.AddComponent<T>();
        }

        return fx.Attach();
    }

    public YieldInstruction AddEffect<T,U>(U initData) where T : FxBase<U> {
        T fx = GetComponent<T>();
        if (fx == null) {
            fx = gameObject.AddComponent<T>();
            // Init runs only when the component is newly added. An already attached effect keeps
            // its earlier init data and is just attached again.
            fx.Init(initData);
        }

       return fx.Attach();
    }

    public YieldInstruction RemoveEffect<T>() where T : FxBase {
        T fx = GetComponent<T>();
        if (fx != null) {
            return fx.Dettach();
        }

        // Null is returned when no such effect is attached, so a coroutine yielding on it waits
        // only one frame.
        return null;
    }
}
