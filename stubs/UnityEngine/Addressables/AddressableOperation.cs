// Stand-in only, not Unity API (UnityEngine engine stand-in): the shared state behind copies of an AsyncOperationHandle<T>.
using System;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    internal sealed class AddressableOperation<T>
    {
        internal AsyncOperationStatus Status;
        internal T Result;
        internal bool IsDone;
        internal bool Released;
        internal Action<AsyncOperationHandle<T>> Completed;

        internal void Complete(AsyncOperationStatus status, T result)
        {
            Status = status;
            Result = result;
            IsDone = true;
            var completed = Completed;
            Completed = null;
            completed?.Invoke(new AsyncOperationHandle<T>(this));
        }
    }
}
