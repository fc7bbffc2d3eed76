/*
 * Applies one step of gravity per Evaluate call. A first loop gathers each registered effect whose
 * cell holds a movable, active occupant. A second loop moves each gathered occupant one cell in
 * its effect's direction when the target exists, is not a wall, and is empty or holds an inactive
 * object. Effects join and leave through Add and Remove, and a reusable MoveEntity buffer carries
 * pending moves between the two loops. onFinished runs synchronously on both return paths.
 */
using System;
using System.Collections.Generic;
using Assets.Game.Scripts.PuzzleSystem;
using Assets.Utilities.Runtime;
using UnityEngine;

namespace Assets.Game.Scripts.GameLogic
{
    public class GravityManager : GlobalBehaviour, IManagedUpdate
    {
        public MonoBehaviour Behaviour => this;

        private IGridAccessor _gridAccessor;

        private List<GravityEffect> _collection;

        private MoveEntity[] _movements;

        private int _movementsCount;

        public void Add(GravityEffect entity)
        {
            // Ignores duplicates, so an effect enabled twice is not evaluated twice in one pass.
            if (_collection.Contains(entity))
                return;

            _collection.Add(entity);
        }

        public void Remove(GravityEffect entity)
        {
            _collection.Remove(entity);
        }

        public void Evaluate(Action onFinished)
        {
            // Grows the buffer to one slot per effect, which is the most moves a pass can gather.
            // The buffer never shrinks.
            if (_collection.Count > _movements.Length)
                Array.Resize(ref _movements, _collection.Count);

            _movementsCount = 0;
            for (var i = 0; i < _collection.Count; i++)
            {
                var gravityEffect = _collection[i];

                ICellOccupant cellOccupant = gravityEffect.Cell.Occupant;
                if (cellOccupant != null && cellOccupant.IsMovable && cellOccupant.Behaviour.gameObject.activeInHierarchy)
                {
                    _movements[_movementsCount].Occupant = cellOccupant;
                    _movements[_movementsCount].NextCell = DirectionToAction(gravityEffect.Direction);
                    _movementsCount++;
                }
            }

            if (_movementsCount == 0)
            {
                onFinished();
                return;
            }

            // Must be assigned before the loop, because the direction lambdas read this field when
            // they are invoked, not when they are created.
            _gridAccessor = GameplayFrame.PuzzleManager.GridAccessor;
            // Every move is gathered before any is performed, so an occupant pushed onto another
            // gravity cell waits until the next Evaluate to move again.
            for (var i = 0; i < _movementsCount; i++)
            {
                var occupant = _movements[i].Occupant;
                var nextCell = _movements[i].NextCell(occupant.Cell);
                if (nextCell != null && !nextCell.IsWall &&
                    (nextCell.Occupant == null || !nextCell.Occupant.Behaviour.gameObject.activeInHierarchy))
                {
                    occupant.Cell = nextCell;
                }

                // Clears the slot so the buffer holds no occupant or closure references after the
                // pass.
                _movements[i] = default;
            }

            _movementsCount = 0;
            onFinished();
        }

        private Func<Cell, Cell> DirectionToAction(Vector2 direction)
        {
            // Horizontal wins whenever |x| exceeds 0.001; otherwise only y > 0 means up. For
            // example, (0.5, 1) goes right and a zero vector goes down.
            if (Mathf.Abs(direction.x) > 0.001f)
            {
                if (direction.x > 0)
                    return cell => _gridAccessor.Right(cell);
                else
                    return cell => _gridAccessor.Left(cell);
            }
            else if (direction.y > 0)
                return cell => _gridAccessor.Up(cell);
            else
                return cell => _gridAccessor.Down(cell);
        }

        #region IManagedUpdate interface
        public void ManagedUpdate()
        { }
        #endregion IManagedUpdate interface

        #region MonoBehaviour functions
        protected override void Awake()
        {
            base.Awake();

            _collection = new List<GravityEffect>(32);

            _movements = new MoveEntity[_collection.Count];
            _movementsCount = 0;
        }
        #endregion MonoBehaviour functions

        #region Overrides
        protected override bool InstanceOfTheSameTypeAssigned(GameplayFrame frame) => false;
        #endregion Overrides

        #region Internal Types
        private struct MoveEntity
        {
            public ICellOccupant Occupant;
            public Func<Cell, Cell> NextCell;
        }
        #endregion Internal Types
    }
}
