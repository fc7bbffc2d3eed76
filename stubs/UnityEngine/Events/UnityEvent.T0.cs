// Stand-in for Unity's UnityEvent<T0> (UnityEngine engine stand-in): runtime listeners, invoked in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>
    /// Unlike Unity's, this has no RemoveListener and no Inspector-set listeners.
    /// </summary>
    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized] private List<UnityAction<T0>> _calls;

        public void AddListener(UnityAction<T0> call)
        {
            (_calls ??= new List<UnityAction<T0>>()).Add(call);
        }

        public void Invoke(T0 arg0)
        {
            if (_calls == null)
            {
                return;
            }

            foreach (var call in _calls.ToArray())
            {
                call(arg0);
            }
        }
    }
}
