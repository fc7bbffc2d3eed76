/*
 * Puzzle tile that always counts as movable and registers with the frame's PuzzleTilesController
 * while it is enabled. It plays effects and sounds when combined, when a combine fails and when
 * vaporized. Combined runs once: it marks the tile, plays a star effect and a sound, and
 * deactivates the object, so OnDisable removes it from the controller. Snapshots store the
 * combined and vaporized flags beside the base occupant state and write them back on restore.
 */
using Assets.Game.Scripts.Audio;
using Assets.Game.Scripts.Visual.Effects;
using UnityEngine;

namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// Party member: moves with the player's input and combines with adjacent tiles of the same id.
    /// </summary>
    public class PuzzleTile : ClusterableOccupant, IVaporizable
    {
        #region Fields

        [SerializeField] private bool _isBlank;
        [SerializeField] private bool _isCombinable = true;
        [SerializeField] private Color _mainColor = Color.white;
        [SerializeField] private SoundEffect _combinedSoundEffect;
        [SerializeField] private SoundEffect _combineFailedSoundEffect;

        /// <summary>
        /// Combined sets this flag; only CopyState or a snapshot restore clears it.
        /// </summary>
        private bool _alreadyCombined;
        private bool _alreadyVaporized;

        #endregion

        #region Properties

        public bool IsBlank => _isBlank;
        public bool IsCombinable => _isCombinable;
        public override bool IsMovable => true;
        public Color MainColor => _mainColor;
        public bool AlreadyCombined => _alreadyCombined;
        public bool AlreadyVaporized => _alreadyVaporized;

        #endregion

        #region Methods

        public void Combined()
        {
            // A second call does nothing, so the effect and sound play at most once until the flag
            // is reset.
            if (_alreadyCombined)
            {
                return;
            }

            _alreadyCombined = true;
            EffectsCollection.Instance.PlayStarParticleEffect(transform.position, _mainColor);
            _combinedSoundEffect?.Play();
            gameObject.SetActive(false);
        }

        public void CombineFailed()
        {
            _combineFailedSoundEffect?.Play();
        }

        public void Vaporize()
        {
            // Only marks the tile and plays the effect; unlike Combined, it leaves the object
            // active.
            _alreadyVaporized = true;
            EffectsCollection.Instance.PlayPuzzleTileVaporizeEffect(transform.position, _mainColor);
        }

        public override void CreateSnapshot(ref IEntityStateSnapshot snapshot)
        {
            // A null snapshot or one of another type is replaced by a new PuzzleTileSnapshot,
            // which the caller keeps through ref, so later snapshots reuse it.
            if (snapshot is not PuzzleTileSnapshot cache)
            {
                snapshot = cache = new PuzzleTileSnapshot();
            }

            cache.Take(this);
            cache.AlreadyCombined = _alreadyCombined;
            cache.AlreadyVaporized = _alreadyVaporized;
        }

        /// <summary>
        /// Takes over the look and rules of the tile this one duplicates.
        /// </summary>
        protected void CopyState(PuzzleTile source)
        {
            _isBlank = source._isBlank;
            _isCombinable = source._isCombinable;
            _mainColor = source._mainColor;
            // The copy always starts neither combined nor vaporized, whatever the source's flags
            // are.
            _alreadyCombined = false;
            _alreadyVaporized = false;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            var frame = GameplayFrame.Instance;
            // A tile enabled before the frame or its controller exists is not registered here.
            if (frame != null && frame.PuzzleTilesController != null)
            {
                frame.PuzzleTilesController.Add(this);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            var frame = GameplayFrame.Instance;
            if (Quitting || frame == null || frame.PuzzleTilesController == null)
            {
                return;
            }

            frame.PuzzleTilesController.Remove(this);
        }

        #endregion

        #region Nested Types

        private sealed class PuzzleTileSnapshot : OccupantSnapshot
        {
            public bool AlreadyCombined;
            public bool AlreadyVaporized;

            /// <summary>
            /// The cast holds because this private type is created only in
            /// PuzzleTile.CreateSnapshot; only the two tile flags are restored here.
            /// </summary>
            protected override void RestoreState(ClusterableOccupant occupant)
            {
                var tile = (PuzzleTile)occupant;
                tile._alreadyCombined = AlreadyCombined;
                tile._alreadyVaporized = AlreadyVaporized;
            }
        }

        #endregion
    }
}
