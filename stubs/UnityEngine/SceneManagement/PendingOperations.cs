// Stand-in only, not Unity API (UnityEngine engine stand-in): runs the steps of the stand-in's asynchronous operations
// (scene loads, Addressables, web requests) in the Update pass of the following frames, from a hidden runner object.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal sealed class PendingOperations : MonoBehaviour
    {
        private static PendingOperations _runner;
        private readonly List<Func<bool>> _steps = new List<Func<bool>>();

        /// <summary>Polls the step once a frame, from the next frame on, until it returns true.</summary>
        internal static void Add(Func<bool> step)
        {
            if (_runner == null)
            {
                var go = new GameObject("EngineLoop.PendingOperations") { hideFlags = HideFlags.HideAndDontSave };
                DontDestroyOnLoad(go);
                _runner = go.AddComponent<PendingOperations>();
            }

            var frame = Time.frameCount;
            _runner._steps.Add(() => Time.frameCount > frame && step());
        }

        private void Update()
        {
            foreach (var step in _steps.ToArray())
            {
                bool done;
                try
                {
                    done = step();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                }

                if (done)
                {
                    _steps.Remove(step);
                }
            }
        }
    }
}
