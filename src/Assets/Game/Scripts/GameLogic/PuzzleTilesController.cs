/*
 * Tracks the puzzle tiles registered in the frame and, on each new move direction, shifts them one
 * cell. Move groups the tiles into units, each a lone tile or its whole cluster. It then keeps
 * stopping units blocked by a grid edge, a wall or an occupant the rules refuse, until nothing
 * changes. Each entity still moving gets its MoveToCellAction target, and the
 * BeatBasedActionManager runs them. On Finished, gravity runs if present, then
 * GameRules.UpdateState receives the moved entities. Move refuses while the action manager runs,
 * so only one move is under way at a time.
 */
using System;
using System.Collections.Generic;
using Assets.Game.Scripts.PuzzleSystem;
using UnityEngine;

namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// Keeps the party (the active puzzle tiles) and moves it one cell in the direction the player chooses.
    /// </summary>
    [DisallowMultipleComponent]
    public class PuzzleTilesController : GlobalBehaviour
    {
        #region Fields

        /// <summary>
        /// Holds registered tiles, including inactive or combined ones, which every pass filters
        /// out.
        /// </summary>
        private readonly List<PuzzleTile> _members = new List<PuzzleTile>(32);
        /// <summary>
        /// CollectUnits rebuilds these on every Move, and Move clears them before it returns; the
        /// map lets CanAdvance tell whether the occupant ahead belongs to a moving unit.
        /// </summary>
        private readonly List<MovingUnit> _units = new List<MovingUnit>(32);
        private readonly Dictionary<ICellOccupant, MovingUnit> _unitByOccupant = new Dictionary<ICellOccupant, MovingUnit>(64);
        /// <summary>
        /// Filled by Move and kept until the action manager finishes, then handed to GameRules and
        /// cleared; an empty list means the last Move moved nothing, so Finished is ignored.
        /// </summary>
        private readonly List<ICellOccupant> _movedEntities = new List<ICellOccupant>(64);

        private GameRules _gameRules;
        private PlayerInput _playerInput;
        private BeatBasedActionManager _beatBasedActionManager;
        private GravityManager _gravityManager;

        #endregion

        #region Properties

        /// <summary>
        /// Number of active puzzle tiles not combined yet.
        /// </summary>
        public int MemberCount
        {
            get
            {
                var count = 0;
                for (var i = 0; i < _members.Count; i++)
                {
                    var tile = _members[i];
                    if (tile.gameObject.activeInHierarchy && !tile.AlreadyCombined)
                        count++;
                }

                return count;
            }
        }

        #endregion

        #region Methods

        public void Add(PuzzleTile tile)
        {
            if (!_members.Contains(tile))
                _members.Add(tile);
        }

        public void Remove(PuzzleTile tile)
        {
            _members.Remove(tile);
        }

        /// <summary>
        /// Moves every puzzle tile (with its cluster) one cell in the direction where it can go; false if nothing can move.
        /// </summary>
        public bool Move(Vector2 direction)
        {
            // A move requested while actions still run is dropped, not queued.
            if (_beatBasedActionManager.IsRunning || direction == Vector2.zero)
                return false;

            var next = ToNextCell(direction);
            CollectUnits(next);

            bool changed;
            do
            {
                changed = false;
                for (var i = 0; i < _units.Count; i++)
                {
                    var unit = _units[i];
                    // Stopping one unit can block the unit behind it, so passes repeat until one
                    // stops nothing; this ends because Moving only ever turns false. Example: A
                    // and B sit in a row moving right, with a wall past B. One pass stops B; the
                    // next stops A, whose target holds B, which no longer moves, unless the rules
                    // let A enter B's cell.
                    if (unit.Moving && !CanAdvance(unit, next))
                    {
                        unit.Moving = false;
                        changed = true;
                    }
                }
            } while (changed);

            _movedEntities.Clear();
            for (var i = 0; i < _units.Count; i++)
            {
                var unit = _units[i];
                if (!unit.Moving)
                    continue;

                for (var j = 0; j < unit.Entities.Count; j++)
                {
                    var entity = unit.Entities[j];
                    ((MoveToCellAction)((GameplayObject)entity.Behaviour).BeatBasedAction).SetTarget(next(entity.Cell));
                    _movedEntities.Add(entity);
                }
            }

            // The unit lists are discarded now; only _movedEntities lasts until the actions
            // finish.
            _units.Clear();
            _unitByOccupant.Clear();

            if (_movedEntities.Count == 0)
                return false;

            _beatBasedActionManager.Execute();
            return true;
        }

        protected override bool InstanceOfTheSameTypeAssigned(GameplayFrame frame) =>
            frame.PuzzleTilesController != null && frame.PuzzleTilesController != this;

        /// <summary>
        /// Dependencies are read here in Start, and no GravityManager is needed.
        /// </summary>
        private void Start()
        {
            _gameRules = GameplayFrame.GameRules;
            _playerInput = GameplayFrame.PlayerInput;
            _beatBasedActionManager = GameplayFrame.BeatBasedActionManager;
            _gravityManager = GameplayFrame.GetComponentInChildren<GravityManager>();

            _beatBasedActionManager.Finished += BeatBasedActionManagerOnFinished;
        }

        private void Update()
        {
            // MoveDirection is non-zero only in the Gameplay scheme on the frame a direction is
            // pressed, so holding a key moves the party once.
            if (_gameRules.IsGameplayInputActive && _playerInput.HasNewMoveDirection)
                Move(_playerInput.MoveDirection);
        }

        #endregion

        #region Implementation

        private static Func<Cell, Cell> ToNextCell(Vector2 direction)
        {
            // The dominant axis picks the neighbour, and a tie goes to horizontal: (1, 0) gives
            // Right, (0, -1) gives Down, and (0.5, 0.5) gives Right.
            if (Mathf.Abs(direction.x) >= Mathf.Abs(direction.y))
                return direction.x > 0f ? cell => cell.Right : cell => cell.Left;
            return direction.y > 0f ? cell => cell.Up : cell => cell.Down;
        }

        /// <summary>
        /// Groups the party into units that move together: a tile alone or the cluster it belongs to.
        /// </summary>
        private void CollectUnits(Func<Cell, Cell> next)
        {
            _units.Clear();
            _unitByOccupant.Clear();

            for (var i = 0; i < _members.Count; i++)
            {
                var tile = _members[i];
                // Skips inactive, combined or cell-less tiles, and tiles already placed through an
                // earlier tile's cluster, so each cluster forms a single unit.
                if (!tile.gameObject.activeInHierarchy || tile.AlreadyCombined || tile.Cell == null ||
                    _unitByOccupant.ContainsKey(tile))
                    continue;

                var unit = new MovingUnit();
                if (tile.Cluster != null)
                {
                    tile.Cluster.AddTo(unit.Entities);
                    // Inactive cluster members, such as combined tiles, are left out of the unit.
                    unit.Entities.RemoveAll(entity => !entity.Behaviour.gameObject.activeInHierarchy);
                    // The cluster supplies the cells CanAdvance checks ahead of; a lone tile
                    // checks only its own cell.
                    unit.LeadingCells = tile.Cluster.SelectNextCells(next);
                }
                else
                {
                    unit.Entities.Add(tile);
                    unit.LeadingCells = new List<Cell>(1) { tile.Cell };
                }

                unit.Moving = true;
                for (var j = 0; j < unit.Entities.Count; j++)
                {
                    var entity = unit.Entities[j];
                    _unitByOccupant[entity] = unit;
                    // One immovable entity, one without a cell, or one without a MoveToCellAction
                    // holds the whole unit in place.
                    if (!entity.IsMovable || entity.Cell == null ||
                        !(entity.Behaviour is GameplayObject { BeatBasedAction: MoveToCellAction }))
                        unit.Moving = false;
                }

                _units.Add(unit);
            }
        }

        /// <summary>
        /// A unit advances when each cell in front of its leading edge is free, left by a moving unit,
        /// or holds an occupant the rules let it enter.
        /// </summary>
        private bool CanAdvance(MovingUnit unit, Func<Cell, Cell> next)
        {
            for (var i = 0; i < unit.LeadingCells.Count; i++)
            {
                var cell = unit.LeadingCells[i];
                var target = next(cell);
                // A missing neighbour (the grid edge) or a wall blocks the unit.
                if (target == null || target.IsWall)
                    return false;

                var occupant = target.Occupant;
                // An empty cell, or one whose occupant is inactive, counts as free.
                if (occupant == null || !occupant.Behaviour.gameObject.activeInHierarchy)
                    continue;

                // An occupant in a unit still marked as moving is taken to leave its cell; if that
                // unit stops later, the loop in Move runs this check again.
                if (_unitByOccupant.TryGetValue(occupant, out var other) && other.Moving)
                    continue;

                // Otherwise the unit advances only if the leading cell has an occupant and
                // GameRules answers Move for that occupant entering the target.
                if (cell.Occupant == null || _gameRules.CanMove(cell.Occupant, target) != GameRules.MovementDecision.Move)
                    return false;
            }

            return true;
        }

        private void BeatBasedActionManagerOnFinished()
        {
            if (_movedEntities.Count == 0)
                return;

            // When gravity is present, it receives UpdateState as a callback; otherwise the state
            // is updated at once.
            if (_gravityManager != null)
                _gravityManager.Evaluate(UpdateState);
            else
                UpdateState();
        }

        private void UpdateState()
        {
            _gameRules.UpdateState(_movedEntities);
            // Cleared after the rules have read the list, which ends this move's bookkeeping.
            _movedEntities.Clear();
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// A tile or cluster that moves or stops as a whole; CollectUnits sets Moving to true, and
        /// after that it only ever turns false.
        /// </summary>
        private class MovingUnit
        {
            public readonly List<ICellOccupant> Entities = new List<ICellOccupant>(8);
            public List<Cell> LeadingCells;
            public bool Moving;
        }

        #endregion
    }
}
