using OBDALIA.Utils;
using UnityEngine;

namespace CoreExtensions
{
    public static class AsyncOpExtensions
    {
        /// <summary>Waits on the op from the given script: `yield return op.WaitFor(this)`.</summary>
        public static Coroutine WaitFor(this IAsyncOp op, MonoBehaviour host)
        {
            return host.WaitFor(op);
        }
    }
}
