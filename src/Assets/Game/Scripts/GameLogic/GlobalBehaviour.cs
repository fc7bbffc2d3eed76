/*
 * Base for components that must be unique within their parent GameplayFrame. ExecuteIfAwaken runs
 * an action at once after a successful Awake, or queues it until then. Awake looks up the frame
 * and disables the object if there is no frame or the subclass reports an instance already
 * assigned; otherwise it runs the queue.
 */
using System;
using System.Collections.Generic;
using Assets.Game.Scripts.Visual.UI;
using UnityEngine;


namespace Assets.Game.Scripts.GameLogic
{
    [DisallowMultipleComponent()]
    public abstract class GlobalBehaviour : MonoBehaviour
    {
        #region Fields

        private readonly Stack<Action<GlobalBehaviour>> _onAwakenHandler = new Stack<Action<GlobalBehaviour>>();
        
        protected GameplayFrame GameplayFrame;
        
        private bool _awaken;
        #endregion

        #region Methods

        protected abstract bool InstanceOfTheSameTypeAssigned(GameplayFrame frame);

        public void ExecuteIfAwaken(Action<GlobalBehaviour> action)
        {
            if (_awaken)
            {
                action.Invoke(this);
            }
            else if (!_onAwakenHandler.Contains(action))
            {
                // An identical delegate is queued only once, and queued actions run in reverse
                // order of registration because a stack pops the newest first.
                _onAwakenHandler.Push(action);
            }
        }
        
        protected virtual void Awake()
        {
            GameplayFrame = GetComponentInParent<GameplayFrame>();        
            if (GameplayFrame == null || InstanceOfTheSameTypeAssigned(GameplayFrame))
            {
                Debug.LogError($"{GetType().Name} {(GameplayFrame == null ? "is null" : "already")} exist!");
                gameObject.SetActive(false);
                // On failure the queue is never run and _awaken stays false, so later actions keep
                // queueing.
                return;
            }
            
            while (_onAwakenHandler.Count > 0)
            {
                var action = _onAwakenHandler.Pop();
                action.Invoke(this);
            }

            // Set only after the loop, so an action that calls ExecuteIfAwaken during the loop is
            // pushed and still run by this same loop.
            _awaken = true;
        }
        #endregion
    }
}
