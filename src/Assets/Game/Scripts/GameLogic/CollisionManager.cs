/*
 * Collects the moves registered during a beat and lists the movers that enter a cell held by a
 * standing occupant yet are still allowed to move. Register is called once per mover, for example
 * by MoveToCellAction. Detect checks each target's occupant against all registered movers and asks
 * GameRules for a decision, and Clear resets both lists for the next beat. It is a lazily created
 * singleton that belongs to no scene object, so its lists persist until Clear is called.
 */
using System.Collections.Generic;
using Assets.Game.Scripts.PuzzleSystem;

namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// Finds the movers of a beat that enter a cell whose occupant they may overlap (see GameRules.CanMove).
    /// </summary>
    public sealed class CollisionManager
    {
        public struct CellCollision
        {
            public ICellOccupant From;
            public ICellOccupant To;
        }

        private struct Movement
        {
            public ICellOccupant Mover;
            public Cell Target;
        }

        #region Fields

        private static CollisionManager _instance;

        private readonly List<Movement> _movements = new List<Movement>(64);
        private readonly List<CellCollision> _collisions = new List<CellCollision>(8);

        #endregion

        #region Properties

        /// <summary>
        /// Created on first access.
        /// </summary>
        public static CollisionManager Instance => _instance ??= new CollisionManager();

        public int CollisionCount => _collisions.Count;

        public IReadOnlyList<CellCollision> Collisions => _collisions;

        #endregion

        #region Methods

        public void Register(ICellOccupant mover, Cell target)
        {
            _movements.Add(new Movement { Mover = mover, Target = target });
        }

        public void Detect()
        {
            _collisions.Clear();
            var gameRules = GameplayFrame.Instance.GameRules;
            for (var i = 0; i < _movements.Count; i++)
            {
                var movement = _movements[i];
                var occupant = movement.Target.Occupant;
                // Skips empty targets, the mover itself, inactive occupants and occupants that are
                // registered as movers in this beat.
                if (occupant == null || occupant == movement.Mover || !occupant.Behaviour.gameObject.activeInHierarchy ||
                    IsMoving(occupant))
                    continue;

                // Only a Move decision records a collision. Example: A moves onto B, which stays
                // put; if the rules answer Move, a collision from A to B is recorded.
                if (gameRules.CanMove(movement.Mover, movement.Target) == GameRules.MovementDecision.Move)
                    _collisions.Add(new CellCollision { From = movement.Mover, To = occupant });
            }
        }

        public void Clear()
        {
            _movements.Clear();
            _collisions.Clear();
        }

        private bool IsMoving(ICellOccupant occupant)
        {
            // Linear scan, so Detect is quadratic in the number of registered moves.
            for (var i = 0; i < _movements.Count; i++)
            {
                if (_movements[i].Mover == occupant)
                    return true;
            }

            return false;
        }

        #endregion
    }
}
