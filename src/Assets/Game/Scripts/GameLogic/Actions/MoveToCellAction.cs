/*
 * Beat action that slides the occupant's object toward a target cell and then commits the cell
 * change. SetTarget arms it, and each later phase (collision registration, prepare, begin, update,
 * end) does nothing while no target is set. The position is interpolated with the eased value and
 * keeps its original z. CompleteAction clears the target, so one SetTarget drives a single move.
 */
using Assets.Game.Scripts.PuzzleSystem;
using UnityEngine;

namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// Moves its cell occupant to the target cell given by the movement driver within one beat.
    /// </summary>
    [DisallowMultipleComponent]
    public class MoveToCellAction : BeatBasedAction
    {
        private Cell _target;
        private Cell _startCell;
        private Vector3 _startPosition;
        private Vector3 _targetPosition;

        public void SetTarget(Cell target)
        {
            _target = target;
        }

        public override void RegisterForCollisionDetection()
        {
            // Registers the move so CollisionManager.Detect can compare it against the occupant
            // already in the target cell.
            if (_target != null)
                CollisionManager.Instance.Register(CellOccupant, _target);
        }

        public override void PrepareAction()
        {
            if (_target == null)
                return;

            // The start cell is remembered so CompleteAction can tell whether game rules moved the
            // occupant elsewhere during the beat.
            _startCell = CellOccupant.Cell;
            _startPosition = transform.position;
            _targetPosition = _target.Position;
            // Keeps the current z, so the slide only changes x and y.
            _targetPosition.z = _startPosition.z;
        }

        public override void BeginAction()
        {
            // Re-reads the start position, so the interpolation starts from wherever the object is
            // when the beat begins.
            if (_target != null)
                _startPosition = transform.position;
        }

        public override void UpdateAction(float linear, float easeInOut)
        {
            if (_target != null)
                transform.position = Vector3.Lerp(_startPosition, _targetPosition, easeInOut);
        }

        public override void EndAction()
        {
            // Snaps exactly onto the target, whatever the last eased value was.
            if (_target != null)
                transform.position = _targetPosition;
        }

        /// <summary>
        /// Commits the target cell, unless the rules moved or removed the occupant meanwhile (e.g. a collected cherry).
        /// </summary>
        public override void CompleteAction()
        {
            var target = _target;
            var startCell = _startCell;
            // The fields are cleared before the check, so a rejected move also disarms the action.
            _target = null;
            _startCell = null;

            // Example: if a rule moved the occupant to another cell, CellOccupant.Cell no longer
            // equals startCell and the rule's cell is kept. An inactive object is never placed
            // either.
            if (target != null && gameObject.activeInHierarchy && CellOccupant.Cell == startCell)
                CellOccupant.Cell = target;
        }
    }
}
