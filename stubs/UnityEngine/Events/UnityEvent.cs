// Stand-in for Unity's UnityEvent (UnityEngine engine stand-in): runtime listeners, invoked in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>
    /// Unlike Unity's, this has no RemoveListener and no Inspector-set listeners.
    /// </summary>
    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] private List<UnityAction> _calls;

        public void AddListener(UnityAction call)
        {
            (_calls ??= new List<UnityAction>()).Add(call);
        }

        public void Invoke()
        {
            if (_calls == null)
            {
                return;
            }

            foreach (var call in _calls.ToArray())
            {
                call();
            }
        }
    }
}
