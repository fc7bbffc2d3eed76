/*
 * A lava cell property that starts active and is switched off for good by BecomeSolid, unless a
 * snapshot restore switches it back on. Its active flag drives an optional child decoration. When
 * the lava is added to a cell, it pushes its current state to that decoration. Its snapshot
 * records the flag so a restore can put it back and report the change.
 */
using System;
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.Visual.Models;
using UnityEngine;

namespace Assets.Game.Scripts.PuzzleSystem.PuzzleTiles
{
    /// <summary>
    /// Cell property that vaporizes what enters it while liquid; an ice or sticky block turns it solid.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class LavaTile : GameplayObject, ICellProperty
    {
        private DecoLavaTile _decoLavaTile;
        private bool _isActive = true;

        public MonoBehaviour Behaviour => this;
        public Cell Cell { get; set; }
        public bool IsActive => _isActive;

        public void OnAddedToACell()
        {
            SetActiveState(_isActive);
        }

        public void BecomeSolid()
        {
            SetActiveState(false);
        }

        public override void CreateSnapshot(ref IEntityStateSnapshot snapshot)
        {
            // Reuses the given snapshot when it is already a lava snapshot, so repeated snapshots
            // don't allocate; otherwise it replaces it with a new one.
            if (snapshot is not LavaTileSnapshot cache)
            {
                snapshot = cache = new LavaTileSnapshot();
            }

            cache.LavaTile = this;
            cache.IsActive = _isActive;
        }

        protected override void Awake()
        {
            base.Awake();
            // Inactive children are searched too, so a hidden decoration is still found. A tile
            // without a decoration is also handled.
            _decoLavaTile = GetComponentInChildren<DecoLavaTile>(true);
        }

        private void SetActiveState(bool value)
        {
            _isActive = value;
            if (_decoLavaTile != null)
            {
                _decoLavaTile.SetActiveState(value);
            }
        }

        private class LavaTileSnapshot : IEntityStateSnapshot
        {
            public LavaTile LavaTile;
            public bool IsActive;

            public void Clear()
            {
                LavaTile = null;
            }

            public void Restore(Action<IEntityState> hasChanged)
            {
                // Skips an unchanged flag, so the change callback fires only when the state really
                // differs.
                if (LavaTile._isActive == IsActive)
                {
                    return;
                }

                LavaTile.SetActiveState(IsActive);
                hasChanged(LavaTile);
            }
        }
    }
}
