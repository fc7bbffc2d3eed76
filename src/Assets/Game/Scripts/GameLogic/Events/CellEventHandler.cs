/*
 * Reacts to the Enter and Exit events of the CellEventTriggers listed in its sources. Each event
 * is first filtered by the matching source's trigger type. The configured condition is then
 * checked against the occupancy of all sources to decide whether the handler switches between
 * triggered and cleared. Only real transitions reach the abstract Triggered and Cleared hooks that
 * derived classes implement, and a trigger can optionally deactivate the occupant that caused it.
 * Snapshots save and restore the triggered flag and the active state of the handler's GameObject.
 */
using Assets.Game.Scripts.PuzzleSystem;
using UnityEngine;
using Assets.Utilities.Runtime;

namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// Element that reacts to events invoked by associated CellEventTrigger instances.
    /// </summary>
    public abstract class CellEventHandler : GameplayObject
    {
        [SerializeField] private EventCondition _condition;
        [SerializeField] private EventSource[] _sources;
        /// <summary>
        /// When set, reaching the triggered state deactivates the GameObject of the occupant whose
        /// event caused it.
        /// </summary>
        [SerializeField] private bool _disableTriggeringObject;

        private bool _triggered;
        /// <summary>
        /// The last occupant that passed IsValid in OnEnter or OnExit; it is stored even when the
        /// event changes nothing.
        /// </summary>
        private ICellOccupant _triggeringOccupant;

        public override void CreateSnapshot(ref IEntityStateSnapshot snapshot)
        {
            // A snapshot of the matching type is reused in place, and a new one is allocated only
            // otherwise.
            if (snapshot is CellEventHandlerSnapshot cellEventHandlerSnapshot)
            {
                cellEventHandlerSnapshot.IsActive = gameObject.activeInHierarchy;
                cellEventHandlerSnapshot.Triggered = _triggered;
                cellEventHandlerSnapshot.Handler = this;
            }
            else
            {
                snapshot = new CellEventHandlerSnapshot(this, _triggered, gameObject.activeInHierarchy);
            }
        }

        protected abstract void Triggered();
        protected abstract void Cleared();

        private bool HasTriggered
        {
            set
            {
                // The flag is stored before the hooks run, so Triggered and Cleared already see
                // the new state.
                _triggered = value;

                if (_triggered)
                {
                    if (_disableTriggeringObject)
                    {
                        // _triggeringOccupant belongs to the event being processed, since both
                        // event handlers store it before evaluating the condition.
                        _triggeringOccupant.Behaviour.gameObject.SetActive(false);
                    }

                    Triggered();
                }
                else
                {
                    Cleared();
                }
            }
        }

        private void OnEnable()
        {
            // A trigger listed in several sources is subscribed once per entry, so its events
            // reach this handler that many times.
            for (int i = 0; i < _sources.Length; i++)
            {
                _sources[i].Trigger.Enter += OnEnter;
                _sources[i].Trigger.Exit += OnExit;
            }
        }

        private void OnDisable()
        {
            for (int i = 0; i < _sources.Length; i++)
            {
                _sources[i].Trigger.Exit -= OnExit;
                _sources[i].Trigger.Enter -= OnEnter;
            }
        }

        private void OnEnter(CellEventTrigger trigger, ICellOccupant occupant)
        {
            if (!IsValid(trigger, occupant, out EventSource source))
            {
                return;
            }

            _triggeringOccupant = occupant;

            switch (_condition)
            {
                case EventCondition.AllEntered:
                    if (_triggered)
                    {
                        return; // If it has been triggered already no evaluation is required...
                    }
                    // Example with three sources, two of them occupied: the loop stops at the free
                    // one, allEntered is false and nothing changes; the enter that fills the third
                    // makes it true and triggers.
                    bool allEntered = true;
                    for (int i = 0; allEntered && i < _sources.Length; i++)
                    {
                        allEntered &= _sources[i].Trigger.IsOccupied;
                    }
                    UpdateTriggeredState(allEntered);
                    break;
                case EventCondition.AllExited:
                    // Under AllExited, a valid enter on any source while triggered clears the
                    // state at once.
                    if (!_triggered)
                    {
                        return; // If it has not been triggered yet no evaluation is required...
                    }
                    UpdateTriggeredState(false);
                    break;
                case EventCondition.AnyEntered:
                    if (_triggered)
                    {
                        return; // If it has been triggered already ignore further enter events...
                    }
                    HasTriggered = true; // The first enter event triggers the event...
                    break;
                case EventCondition.AnyExited:
                    if (!_triggered)
                    {
                        return; // If it has not been triggered yet no evaluation is required...
                    }
                    // Under AnyExited, which triggers on the first exit, an enter clears the state
                    // only once every source is occupied again.
                    bool allOccupied = true;
                    for (int i = 0; allOccupied && i < _sources.Length; i++)
                    {
                        // Just in case condition is defined as inverted... (Although currently unused)
                        allOccupied &= _sources[i].Trigger.IsOccupied;
                    }
                    UpdateTriggeredState(!allOccupied);
                    break;
                case EventCondition.Specific:
                    // Specific re-checks all sources on every valid enter or exit, whatever the
                    // current state.
                    TestForSpecificStates();
                    break;
            }
        }

        private void OnExit(CellEventTrigger trigger, ICellOccupant occupant)
        {
            if (!IsValid(trigger, occupant, out EventSource source))
            {
                return;
            }

            _triggeringOccupant = occupant;

            switch (_condition)
            {
                case EventCondition.AllEntered:
                    // Under AllEntered, any valid exit clears a triggered state; a later enter can
                    // trigger it again.
                    if (!_triggered)
                    {
                        return; // If it has not been triggered yet no evaluation is required...
                    }
                    UpdateTriggeredState(false);
                    break;
                case EventCondition.AllExited:
                    if (_triggered)
                    {
                        return; // If it has been triggered already no evaluation is required...
                    }
                    // Triggers only when the loop finds no occupied source; it stops at the first
                    // occupied one.
                    bool allExited = true;
                    for (int i = 0; allExited && i < _sources.Length; i++)
                    {
                        allExited &= !_sources[i].Trigger.IsOccupied;
                    }
                    UpdateTriggeredState(allExited);
                    break;
                case EventCondition.AnyEntered:
                    if (!_triggered)
                    {
                        return; // If it has not been triggered yet no evaluation is required...
                    }
                    // Under AnyEntered, an exit clears the state only when every source is free;
                    // while any source stays occupied the handler stays triggered.
                    bool allFree = true;
                    for (int i = 0; allFree && i < _sources.Length; i++)
                    {
                        // Just in case condition is defined as inverted... (Although currently unused)
                        allFree &= !_sources[i].Trigger.IsOccupied;
                    }
                    UpdateTriggeredState(!allFree);
                    break;
                case EventCondition.AnyExited:
                    if (_triggered)
                    {
                        return; // If it has been triggered already ignore further exit events...
                    }
                    HasTriggered = true;
                    break;
                case EventCondition.Specific:
                    TestForSpecificStates();
                    break;
            }
        }

        private void TestForSpecificStates()
        {
            // Example: source A with IfOccupied true and source B with false trigger only while A
            // is occupied and B is free; any other combination clears.
            bool specificStateReached = true;

            for (int i = 0; specificStateReached && i < _sources.Length; i++)
            {
                specificStateReached &= (_sources[i].Trigger.IsOccupied == _sources[i].IfOccupied);
            }

            UpdateTriggeredState(specificStateReached);
        }

        /// <summary>
        /// Goes through HasTriggered only when the value differs, so the hooks fire on transitions
        /// and never twice in a row for the same state.
        /// </summary>
        private void UpdateTriggeredState(bool triggered)
        {
            if (triggered)
            {
                if (!_triggered)
                {
                    HasTriggered = true;
                }
            }
            else
            {
                if (_triggered)
                {
                    HasTriggered = false;
                }
            }
        }

        private bool IsValid(CellEventTrigger trigger, ICellOccupant occupant, out EventSource source)
        {
            // Events from triggers not listed in _sources are rejected here.
            if (!GetSource(trigger, out source))
            {
                return false;
            }

            bool isValid = false;

            switch (source.TriggerType)
            {
                case EventTriggerType.Anything:
                    isValid = true;
                    break;
                case EventTriggerType.PartyMember:
                    isValid = occupant is PuzzleTile;
                    break;
                case EventTriggerType.SpecificGameplayObject:
                    // Ids are compared instead of references, so an occupant matches whenever its
                    // Id equals the configured object's Id.
                    isValid = occupant is GameplayObject gameplayObject && gameplayObject.Id == source.GameplayObject.Id;
                    break;
            }

            return isValid;
        }

        private bool GetSource(CellEventTrigger trigger, out EventSource source)
        {
            // Returns the first entry whose Trigger is this instance; later entries for the same
            // trigger are never used for filtering.
            for (int i = 0; i < _sources.Length; i++)
            {
                if (_sources[i].Trigger == trigger)
                {
                    source = _sources[i];
                    return true;
                }
            }

            source = null;
            return false;
        }

        private void OnDrawGizmosSelected()
        {
            // Drawing the gizmos for triggers in CellEventTrigger and drawing lines to the GameplayObject here
            // avoids issues with obscured gizmos...
            Gizmos.color = Color.magenta;

            // Magenta lines join the handler to each trigger, and cyan lines join a trigger to its
            // configured GameplayObject; entries without a trigger are skipped.
            for (int i = 0; i < _sources.Length; i++)
            {
                if (_sources[i].Trigger != null)
                {
                    // Draw trigger...
                    Vector3 triggerPos = _sources[i].Trigger.Behaviour.transform.position;

                    if (_sources[i].GameplayObject != null)
                    {
                        // Draw connected object...
                        Vector3 connectedObjectPosition = _sources[i].GameplayObject.transform.position;
                        Gizmos.color = Color.cyan;

                        Gizmos.DrawLine(triggerPos, connectedObjectPosition);
                        Gizmos.DrawSphere(connectedObjectPosition, 0.2f);
                        Gizmos.color = Color.magenta;
                    }

                    Gizmos.DrawLine(transform.position, triggerPos);
                    Gizmos.DrawSphere(triggerPos, 0.1f);
                }
            }

            Gizmos.DrawSphere(transform.position, 0.2f);
        }

        private enum EventCondition
        {
            AllEntered,
            AllExited,
            AnyEntered,
            AnyExited,
            Specific
        }

        private enum EventTriggerType
        {
            Anything,
            PartyMember,
            SpecificGameplayObject
        }

        /// <summary>
        /// Specifies an event source (triggering object) and the required/fulfilling triggering objet state.
        /// If not contradicting, trigger INSTANCES (not events) can also be combined.
        /// </summary>
        [System.Serializable]
        private class EventSource
        {
            public CellEventTrigger Trigger;
            public EventTriggerType TriggerType;
            /// <summary>
            /// Used for filtering only when TriggerType is SpecificGameplayObject; the gizmos also
            /// draw it.
            /// </summary>
            public GameplayObject GameplayObject;
            /// <summary>
            /// The occupancy this source must have for the Specific condition; the other conditions
            /// ignore it.
            /// </summary>
            public bool IfOccupied;
        }

        private class CellEventHandlerSnapshot : IEntityStateSnapshot
        {
            public CellEventHandler Handler;
            public bool Triggered;
            public bool IsActive;

            public CellEventHandlerSnapshot(CellEventHandler handler, bool triggered, bool isActive)
            {
                Handler = handler;
                Triggered = triggered;
                IsActive = isActive;
            }

            public void Clear()
            {
                Handler = null;
                Triggered = false;
                IsActive = false;
            }

            public void Restore(System.Action<IEntityState> hasChanged)
            {
                // Writes the flag directly instead of through HasTriggered, so a restore neither
                // calls Triggered or Cleared nor deactivates any occupant.
                Handler._triggered = Triggered;

                // hasChanged is reported only when the active state actually flips.
                if (Handler.gameObject.activeInHierarchy != IsActive)
                {
                    Handler.gameObject.SetActive(IsActive);
                    hasChanged(Handler);
                }
            }
        }
    }
}
