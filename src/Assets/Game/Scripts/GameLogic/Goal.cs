/*
 * Tracks which occupant stands on a goal's cell and raises the static Enter event when a new,
 * non-null occupant arrives. Evaluate compares the cell's current occupant with the remembered
 * one, and it runs whenever the puzzle manager reports a load. While enabled, the goal is also
 * registered with the puzzle event manager. Snapshots capture the remembered occupant so that
 * restoring can bring it back.
 */
using Assets.Game.Scripts.PuzzleSystem;
using UnityEngine;

namespace Assets.Game.Scripts.GameLogic
{
    [DisallowMultipleComponent]
    public class Goal : GameplayObject, ICellProperty, IEventTrigger
    {
        public bool IsOccupied => _occupant != null;

        public MonoBehaviour Behaviour => this;

        public Cell Cell { get; set; }

        /// <summary>
        /// Starts as an empty delegate so invoking Enter with no subscribers does not throw.
        /// </summary>
        public static event System.Action<Goal, ICellOccupant> Enter = delegate { };

        private ICellOccupant _occupant;

        public override void CreateSnapshot(ref IEntityStateSnapshot snapshot)
        {
            // Reuses a GoalSnapshot passed in by reference by overwriting its fields, and
            // allocates a new one only for a null or different snapshot.
            if (snapshot is GoalSnapshot goalSnapshot)
            {
                goalSnapshot.Occupant = _occupant;
                goalSnapshot.Goal = this;
            }
            else
                snapshot = new GoalSnapshot(this, _occupant);
        }

        public void OnAddedToACell()
        {
            // Seeds the remembered occupant, so one already on the cell when the goal is placed
            // does not raise Enter on the next Evaluate.
            _occupant = Cell.Occupant;
        }

        public void Evaluate()
        {
            var newOccupant = Cell.Occupant;
            if (newOccupant == _occupant)
                return;

            _occupant = newOccupant;

            // A departure only clears the field, so Enter fires for arrivals alone, including a
            // swap from one occupant to another.
            if (_occupant != null)
                Enter(this, _occupant);
        }

        protected override void Awake()
        {
            _occupant = null;
        }

        private void OnEnable()
        {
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

        #region Internal Types
        private class GoalSnapshot : IEntityStateSnapshot
        {
            public Goal Goal;
            public ICellOccupant Occupant;

            public GoalSnapshot(Goal goal, ICellOccupant occupant)
            {
                Goal = goal;
                Occupant = occupant;
            }

            public void Clear()
            {
                Goal = null;
                Occupant = null;
            }

            public void Restore(System.Action<IEntityState> hasChanged)
            {
                // Writes the field directly, so restoring never raises Enter.
                Goal._occupant = Occupant;
            }
        }
        #endregion Internal Types
    }
}
