// Stand-in for Unity Addressables' AsyncOperationHandle<T> (UnityEngine engine stand-in): a handle on an operation that
// completes on a following frame; it can be yielded in a coroutine.
using System;
using System.Collections;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        private readonly AddressableOperation<TObject> _operation;

        internal AsyncOperationHandle(AddressableOperation<TObject> operation)
        {
            _operation = operation;
        }

        internal AddressableOperation<TObject> Operation => _operation;

        public AsyncOperationStatus Status => IsValid() ? _operation.Status : AsyncOperationStatus.None;

        public TObject Result => IsValid() ? _operation.Result : default;

        public bool IsDone => !IsValid() || _operation.IsDone;

        /// <summary>Raised when the operation completes; added after that, on the next frame (as Addressables defers it).</summary>
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                if (!IsValid())
                {
                    return;
                }

                if (!_operation.IsDone)
                {
                    _operation.Completed += value;
                    return;
                }

                var handle = this;
                PendingOperations.Add(() =>
                {
                    value(handle);
                    return true;
                });
            }
            remove
            {
                if (IsValid())
                {
                    _operation.Completed -= value;
                }
            }
        }

        public bool IsValid()
        {
            return _operation != null && !_operation.Released;
        }

        object IEnumerator.Current => null;

        bool IEnumerator.MoveNext()
        {
            return !IsDone;
        }

        void IEnumerator.Reset()
        {
        }
    }
}
