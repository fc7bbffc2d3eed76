using Assets.Game.Scripts.Audio;
using Assets.Game.Scripts.PuzzleSystem;
using Assets.Game.Scripts.Utilities;
using Assets.Game.Scripts.Visual.Effects;
using UnityEngine;

namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// Disable baby seed and spawn associated puzzle tile.
    /// </summary>
    [DisallowMultipleComponent]
    public class BabySeed : Obstacle, IVaporizable
    {
        [SerializeField] private PuzzleTile _target;
        [SerializeField] private Color _mainColor;
        [SerializeField] private SoundEffect _combinedSoundEffect;

        public Color MainColor => _mainColor;

        /// <summary>
        /// Disable baby seed and spawn associated puzzle tile.
        /// </summary>
        public bool Collect(Cell targetCell)
        {
            // First: Make the baby seed inert to not call collect multiple times and...
            gameObject.SetActive(false);

            // Second: Spawn puzzle tile.
            GameplayFrame.Instance.SpawnableManager.SpawnPuzzleTile(_target, targetCell);
            // The appear effect takes the spawned tile's color, not this seed's _mainColor, and is
            // placed at the seed's position.
            EffectsCollection.Instance.PlayPuzzleTileAppearEffect(transform.position, _target.MainColor);
            _combinedSoundEffect?.Play();

            // Collect has no failing path, so it always reports success.
            return true;
        }

        /// <summary>
        /// Play vaporize effect.
        /// </summary>
        public void Vaporize()
        {
            EffectsCollection.Instance.PlayBabySeedVaporizeEffect(transform.position, _mainColor);
        }

        /// <summary>
        /// A seed the game rules already mark for collection keeps its current cell, because
        /// base.ApplyCell is skipped entirely.
        /// </summary>
        protected override void ApplyCell(Cell value)
        {
            if (GameplayFrame.Instance.GameRules.WillBeCollected(this))
            {
                return;
            }

            base.ApplyCell(value);
        }
    }
}
