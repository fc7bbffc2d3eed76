// Stand-in for Unity's Coroutine (UnityEngine engine stand-in): an IEnumerator stepped by EngineLoop, nested routines on a stack.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        private enum Wait
        {
            None,
            Frame,
            Seconds,
            EndOfFrame,
            Coroutine,
            Operation,
        }

        internal readonly MonoBehaviour Owner;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private readonly List<Coroutine> _waiters = new List<Coroutine>();
        private Wait _wait;
        private int _yieldFrame;
        private int _endOfFrame;
        private double _resumeTime;
        private Coroutine _awaited;
        private AsyncOperation _operation;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            _stack.Push(routine);
        }

        internal bool Done { get; private set; }

        internal bool Ready => !Done && (_wait switch
        {
            Wait.Frame => Time.frameCount > _yieldFrame,
            Wait.Seconds => Time.frameCount > _yieldFrame && Time._time >= _resumeTime - 1e-5,
            Wait.Coroutine => _awaited.Done,
            Wait.Operation => Time.frameCount > _yieldFrame && _operation.isDone,
            _ => false,
        });

        internal bool ReadyAtEndOfFrame => !Done && _wait == Wait.EndOfFrame && Time.frameCount >= _endOfFrame;

        internal void Stop()
        {
            Done = true;
            Owner._coroutines.Remove(this);
        }

        internal void Step()
        {
            _wait = Wait.None;
            while (!Done)
            {
                IEnumerator top = _stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, Owner);
                    Finish();
                    return;
                }
                if (Done)
                {
                    return;
                }
                if (!moved)
                {
                    _stack.Pop();
                    if (_stack.Count == 0)
                    {
                        Finish();
                        return;
                    }
                    continue;
                }
                _yieldFrame = Time.frameCount;
                switch (top.Current)
                {
                    case WaitForEndOfFrame _:
                        _wait = Wait.EndOfFrame;
                        _endOfFrame = EngineLoop.EndOfFrameTarget;
                        return;
                    case WaitForSeconds seconds:
                        _wait = Wait.Seconds;
                        _resumeTime = Time._time + seconds.Seconds;
                        return;
                    case Coroutine other:
                        if (other.Done)
                        {
                            continue;
                        }
                        _wait = Wait.Coroutine;
                        _awaited = other;
                        other._waiters.Add(this);
                        return;
                    case AsyncOperation operation:
                        _wait = Wait.Operation;
                        _operation = operation;
                        return;
                    case IEnumerator nested:
                        _stack.Push(nested);
                        continue;
                    default:
                        _wait = Wait.Frame;
                        return;
                }
            }
        }

        private void Finish()
        {
            Stop();
            foreach (Coroutine waiter in _waiters.ToArray())
            {
                if (waiter.Ready)
                {
                    waiter.Step();
                }
            }
            _waiters.Clear();
        }
    }
}
