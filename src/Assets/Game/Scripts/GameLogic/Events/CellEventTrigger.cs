using System;
using Assets.Game.Scripts.PuzzleSystem;
using Assets.Utilities.Runtime;
using UnityEngine;

namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// Element that propagates an event when the cell changes.
    /// </summary>
    [DisallowMultipleComponent]
    public class CellEventTrigger : GameplayObject, ICellProperty, IEventTrigger
    {
        [Header("Events"), SerializeField] private bool _onEnter;
        [SerializeField] private bool _onExit;
        [Header("Model"), SerializeField] private GameObject _released;
        [SerializeField] private GameObject _pressed;

        /// <summary>
        /// This holds the cell's occupant as of the last Evaluate or OnAddedToACell. It is not
        /// updated live.
        /// </summary>
        private ICellOccupant _occupant;

        /// <summary>
        /// This indicates whether trigger is currently occupied or not. To be used by CellEventHandler instances.
        /// </summary>
        public bool IsOccupied => _occupant != null;
        public MonoBehaviour Behaviour => this;
        public Cell Cell { get; set; }

        /// <summary>
        /// Store occupant and update trigger states based on it.
        /// </summary>
        private ICellOccupant Occupant
        {
            // Either model may be unassigned. Released shows when empty, pressed shows when
            // occupied.
            set
            {
                _occupant = value;

                if (_released != null)
                {
                    _released.SetActive(value == null);
                }

                if (_pressed != null)
                {
                    _pressed.SetActive(value != null);
                }
            }
        }

        public event Action<CellEventTrigger, ICellOccupant> Enter = (trigger, occupant) => { };
        public event Action<CellEventTrigger, ICellOccupant> Exit = (trigger, occupant) => { };

        public override void CreateSnapshot(ref IEntityStateSnapshot snapshot)
        {
            if (snapshot is CellEventTriggerSnapshot cellEventTriggerSnapshot)
            {
                cellEventTriggerSnapshot.IsActive = gameObject.activeInHierarchy;
                cellEventTriggerSnapshot.Occupant = _occupant;
                cellEventTriggerSnapshot.Trigger = this;
            }
            else
            {
                snapshot = new CellEventTriggerSnapshot(this, _occupant, gameObject.activeInHierarchy);
            }
        }

#region ICellProperty
        /// <summary>
        /// Automatically called when an ICellProperty has been added to a cell.
        /// </summary>
        public void OnAddedToACell()
        {
            // This syncs the occupant without raising Enter or Exit.
            Occupant = Cell.Occupant; // Important: is called after cell has been reset (cleared) during puzzle reload !
        }

#endregion

#region IEventTrigger

        /// <summary>
        /// Checks the current occupant and, on a change, invokes the exit event for the former and the enter event
        /// for the new occupant, each if enabled.
        /// </summary>
        public void Evaluate()
        {
            ICellOccupant currentOccupant = Cell.Occupant;

            // This is a reference comparison, so the same occupant raises no events.
            if (currentOccupant == _occupant)
            {
                return; // Nothing has changed...
            }

            ICellOccupant formerOccupant = _occupant;
            // The new occupant is stored before events are raised, so handlers reading IsOccupied
            // on any trigger see the current state.
            Occupant = currentOccupant;

            // When one occupant replaces another, Exit for the former always precedes Enter for
            // the new one.
            if (_onExit && formerOccupant != null)
            {
                Exit(this, formerOccupant);
            }

            if (_onEnter && _occupant != null)
            {
                Enter(this, _occupant);
            }
        }
#endregion

        protected override void Awake()
        {
            // Starting empty shows the released model until a cell is attached.
            Occupant = null;
            // Warning: Don't attach automatically to a cell here!
            // This is done whenever a puzzle is loaded to prevent multiple registrations when in editor.
        }

        private void OnEnable()
        {
            // Each loaded puzzle re-evaluates the trigger, raising events if the occupant differs
            // from the stored one.
            GameplayFrame.Instance.PuzzleManager.PuzzleLoaded += OnPuzzleLoaded;
            PuzzleEventManager.Instance.Add(this);
        }

        private void OnDisable()
        {
            PuzzleEventManager.Instance.Remove(this);
            GameplayFrame.Instance.PuzzleManager.PuzzleLoaded -= OnPuzzleLoaded;
        }

        private void OnPuzzleLoaded(Puzzle puzzle)
        {
            Evaluate();
        }

        private class CellEventTriggerSnapshot : IEntityStateSnapshot
        {
            public CellEventTrigger Trigger;
            public ICellOccupant Occupant;
            public bool IsActive;

            public CellEventTriggerSnapshot(CellEventTrigger trigger, ICellOccupant occupant, bool isActive)
            {
                Trigger = trigger;
                Occupant = occupant;
                IsActive = isActive;
            }

            public void Clear()
            {
                Trigger = null;
                Occupant = null;
                IsActive = false;
            }

            public void Restore(System.Action<IEntityState> hasChanged)
            {
                // Going through the setter updates the models, but no Enter or Exit events are
                // raised.
                Trigger.Occupant = Occupant;

                if (Trigger.gameObject.activeInHierarchy != IsActive)
                {
                    Trigger.gameObject.SetActive(IsActive);
                    hasChanged(Trigger);
                }
            }
        }
    }
}
