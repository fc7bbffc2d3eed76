/*
 * Drives one beat of movement for all registered actions. Execute registers collisions, runs
 * detection and prepares both groups; ManagedUpdate then advances each group's own delay and
 * duration every frame. Once both groups are done, it completes every action and raises the
 * closing events. Puzzle tiles sit in the party group and other actions in the world group, and
 * each group has its own BeatDefinition, so the two can use different timings within one beat.
 * Membership can only change while no beat is running, and AllOperationsCompleted stays false from
 * Execute until the frame in which both groups end.
 */
using System;
using System.Collections.Generic;
using Assets.Utilities.Runtime;
using UnityEngine;
using Assets.Game.Scripts.PuzzleSystem;

namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// Manages Beat events.
    /// </summary>
    public class BeatBasedActionManager : GlobalBehaviour, IManagedUpdate
    {
        public event Action BeforeStart = () => { };
        public event Action Started = () => { };
        public event Action<float> PuzzleTilesUpdateProgress = (f) => { };
        public event Action<float> WorldUpdateProgress = (f) => { };
        public event Action BeforeFinishing = () => { };
        public event Action Finished = () => { };
        public event Action FinishDecoStates = () => { };

        [SerializeField] private BeatDefinition _puzzleTilesBeatDefinition;
        [SerializeField] private BeatDefinition _worldBeatDefinition;

        private UpdateGroup _puzzleTilesUpdateGroup;
        private UpdateGroup _worldUpdateGroup;
        private bool _isRunning;
        /// <summary>
        /// Starts true so callers see an idle manager before the first Execute.
        /// </summary>
        private bool _allOperationsCompleted = true;

        public MonoBehaviour Behaviour => this;
        public bool IsRunning => _isRunning;
        public bool AllOperationsCompleted => _allOperationsCompleted;
        public BeatDefinition PuzzleTilesBeatDefinition => _puzzleTilesBeatDefinition;
        public BeatDefinition WorldBeatDefinition => _worldBeatDefinition;

        /// <summary>
        /// BeatBasedActions linked to puzzle tiles should be registered here before Execute.
        /// </summary>
        public bool AddToPartyGroup(IBeatBasedAction action)
        {
            // Registration is locked while a beat runs, so the group lists never change
            // mid-iteration; callers get false instead.
            if (_isRunning)
            {
                return false;
            }

            _puzzleTilesUpdateGroup.Add(action);

            return true;
        }

        /// <summary>
        /// The rest of the BeatBasedActions should be registered here before Execute.
        /// </summary>
        public bool AddToWorldGroup(IBeatBasedAction action)
        {
            if (_isRunning)
            {
                return false;
            }

            _worldUpdateGroup.Add(action);

            return true;
        }

        /// <summary>
        /// BeatBasedActions linked to puzzle tiles should be unregistered here before Execute.
        /// </summary>
        public bool RemoveFromPartyGroup(IBeatBasedAction action)
        {
            if (_isRunning)
            {
                return false;
            }

            _puzzleTilesUpdateGroup.Remove(action);
            return true;
        }

        /// <summary>
        /// The rest of the BeatBasedActions should be unregistered here before Execute.
        /// </summary>
        public bool RemoveFromWorldGroup(IBeatBasedAction action)
        {
            if (_isRunning)
            {
                return false;
            }

            _worldUpdateGroup.Remove(action);
            return true;
        }

        /// <summary>
        /// Prepares and executes the updates all registered BeatBasedActions.
        /// </summary>
        public bool Execute()
        {
            if (_isRunning)
            {
                return false;
            }

            _allOperationsCompleted = false;

            // Every action of both groups registers with the CollisionManager before Detect runs,
            // and only then are actions prepared.
            _puzzleTilesUpdateGroup.RegisterForCollisionDetection();
            _worldUpdateGroup.RegisterForCollisionDetection();

            CollisionManager.Instance.Detect();

            BeforeStart();

            _puzzleTilesUpdateGroup.Prepare();
            _worldUpdateGroup.Prepare();

            Started();

            // Set last, after preparation and the Started event, so ManagedUpdate does nothing
            // until Execute has fully finished.
            _isRunning = true;
            return true;
        }

        /// <summary>
        /// Updates both groups and completes all actions once both have finished.
        /// </summary>
        public void ManagedUpdate()
        {
            if (!_isRunning)
            {
                return;
            }

            _puzzleTilesUpdateGroup.Update();
            PuzzleTilesUpdateProgress(_puzzleTilesUpdateGroup.Progress);
            _worldUpdateGroup.Update();
            WorldUpdateProgress(_worldUpdateGroup.Progress);
            // The beat keeps running until the slower group ends; a group that has already ended
            // just returns from Update while its Progress stays clamped at 1.
            _isRunning = _puzzleTilesUpdateGroup.IsRunning || _worldUpdateGroup.IsRunning;

            if (_isRunning)
            {
                return;
            }

            BeforeFinishing();

            // CompleteAction runs for both groups before puzzle events are evaluated and Finished
            // is raised; collision data is cleared only after that.
            _puzzleTilesUpdateGroup.Complete();
            _worldUpdateGroup.Complete();

            PuzzleEventManager.Instance.Evaluate();
            Finished();

            CollisionManager.Instance.Clear();
            FinishDecoStates();

            _allOperationsCompleted = true;
        }

        protected override void Awake()
        {
            base.Awake();
            // BeatDefinition is a struct, so each group keeps its own copy taken here; the ref
            // parameter does not link it to the serialized field, and later edits to that field
            // are not seen by the group.
            _puzzleTilesUpdateGroup = new UpdateGroup(ref _puzzleTilesBeatDefinition);
            _worldUpdateGroup = new UpdateGroup(ref _worldBeatDefinition);
        }

        protected override bool InstanceOfTheSameTypeAssigned(GameplayFrame frame)
        {
            // True only when the frame already holds a different manager instance.
            return frame.BeatBasedActionManager != null && frame.BeatBasedActionManager != this;
        }

        /// <summary>
        /// Helper class to handle update groups with shared timing values.
        /// </summary>
        private class UpdateGroup
        {
            /// <summary>
            /// Each group runs its own clock: _time counts up from 0 at Prepare, the first Delay
            /// seconds are idle, and the next Duration seconds drive the actions.
            /// </summary>
            private BeatDefinition _beatDefinition;
            private readonly List<IBeatBasedAction> _actions;
            private float _time;
            private bool _isRunning;
            private bool _isUpdating;

            /// <summary>
            /// Indicates whether there are still operations pending.
            /// </summary>
            public bool IsRunning => _isRunning;

            /// <summary>
            /// Indicates the process by 0 to 1 (0 = Right at the begin of operations, 1 = operations completed).
            /// </summary>
            public float Progress => Mathf.Clamp01((_time - _beatDefinition.Delay) / _beatDefinition.Duration);

            public UpdateGroup(ref BeatDefinition beatDefinition)
            {
                _beatDefinition = beatDefinition;
                // The capacity of 128 only avoids early reallocations; the list still grows beyond
                // it.
                _actions = new List<IBeatBasedAction>(128);
                _isRunning = false;
            }

            public void Add(IBeatBasedAction action)
            {
                // Duplicates are ignored, so an action added twice is still updated once per
                // frame; removing an absent action does nothing.
                if (_actions.Contains(action))
                {
                    return;
                }

                _actions.Add(action);
            }

            public void Remove(IBeatBasedAction action)
            {
                _actions.Remove(action);
            }

            public void Clear()
            {
                _isRunning = false;
                _isUpdating = false;
                _actions.Clear();
            }

            public void RegisterForCollisionDetection()
            {
                for (int i = 0; i < _actions.Count; i++)
                {
                    _actions[i].RegisterForCollisionDetection();
                }
            }

            public void Prepare()
            {
                for (int i = 0; i < _actions.Count; i++)
                {
                    _actions[i].PrepareAction();
                }

                _isRunning = true;
                _isUpdating = false;
                _time = 0f; // Set to 0 means delay is enabled.
            }

            public void Update()
            {
                if (!_isRunning)
                {
                    return;
                }

                // Frame time accumulates, so one long frame can step past the delay and even past
                // the end at once.
                _time += Time.deltaTime;

                if (!_isUpdating)
                {
                    // No action is touched during the delay; BeginAction is called for all actions
                    // on the first frame where _time is at or past Delay.
                    if (_time < _beatDefinition.Delay)
                    {
                        return;
                    }

                    for (int i = 0; i < _actions.Count; i++)
                    {
                        _actions[i].BeginAction();
                    }

                    _isUpdating = true;
                }

                // Reached on the frame where _time gets to Delay + Duration, which can be the same
                // frame as BeginAction; after it the group stops running.
                if (_time >= _beatDefinition.Duration + _beatDefinition.Delay)
                {
                    for (int i = 0; i < _actions.Count; i++)
                    {
                        _actions[i].UpdateAction(linear: 1f, easeInOut: 1f); // Make sure objects have reached their targets.
                        _actions[i].EndAction();
                    }

                    _isUpdating = false;
                    _isRunning = false;
                    return;
                }

                // Example with Delay 0.2 and Duration 0.5: at _time 0.45, linear is (0.45 - 0.2) /
                // 0.5 = 0.5.
                float linear = (_time - _beatDefinition.Delay) / _beatDefinition.Duration;
                // Equals 3t² - 2t³, an ease curve that is 0 at 0, 1 at 1 and flat at both ends;
                // linear 0.5 gives 0.5 and linear 0.25 gives 0.15625.
                float easeInOut = -linear * linear * (2f * linear - 3f);

                for (int i = 0; i < _actions.Count; i++)
                {
                    _actions[i].UpdateAction(linear, easeInOut);
                }
            }

            /// <summary>
            /// The manager calls this only after both groups have stopped, so for every action
            /// CompleteAction follows EndAction.
            /// </summary>
            public void Complete()
            {
                for (int i = 0; i < _actions.Count; i++)
                {
                    _actions[i].CompleteAction();
                }
            }
        }

        /// <summary>
        /// Values required to sync the update process with the beat.
        /// </summary>
        [Serializable]
        public struct BeatDefinition
        {
            /// <summary>
            /// Seconds, counted from Prepare, before the group's actions begin.
            /// </summary>
            public float Delay;
            /// <summary>
            /// Seconds over which linear rises from 0 to 1.
            /// </summary>
            public float Duration;
        }
    }
}
