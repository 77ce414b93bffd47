using CoreExtensions;
using UnityEngine;

namespace OBDALIA.Utils
{
    public static class AsyncOpExtensions
    {
        /// <summary>
        /// Yield the result in a coroutine of host to wait until the operation is done.
        /// </summary>
        public static Coroutine WaitFor(this IAsyncOp op, MonoBehaviour host)
        {
            return host.WaitFor(op);
        }
    }
}
