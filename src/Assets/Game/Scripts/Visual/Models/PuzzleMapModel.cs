/*
 * Shows and reveals map art areas by the puzzles they hold. Init activates each area that has any
 * unlocked puzzle, and sets the final area by whether the final puzzle is unlocked. Unlock and
 * UnlockFinalArea collect the areas that are still inactive and activate them. They then fade the
 * areas' sprites from transparent to their own colours and call done.
 */
using System;
using System.Collections.Generic;
using Assets.Game.Scripts.Visual.UI;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Models
{
    /// <summary>
    /// The art of the map, split in areas that are revealed as their puzzles get unlocked, and the final area.
    /// </summary>
    [DisallowMultipleComponent]
    public class PuzzleMapModel : MonoBehaviour
    {
        [Serializable]
        public class Area
        {
            public long[] PuzzleIds;
            public GameObject Root;
        }

        [SerializeField] private Area[] _areas = new Area[0];
        [SerializeField] private GameObject _finalArea;
        [SerializeField] private float _revealDuration = 1f;

        /// <summary>
        /// Shows the areas holding a puzzle that is not locked any more, hides the others (also on a reset).
        /// </summary>
        public void Init(PuzzleMap puzzleMap, bool reset)
        {
            for (int i = 0; i < _areas.Length; i++)
            {
                var unlocked = false;
                // Stops at the first unlocked puzzle. An area with no puzzle ids stays hidden.
                for (int j = 0; j < _areas[i].PuzzleIds.Length && !unlocked; j++)
                {
                    unlocked = !puzzleMap.IsLocked(_areas[i].PuzzleIds[j]);
                }

                _areas[i].Root.SetActiveSafe(unlocked);
            }

            _finalArea.SetActiveSafe(puzzleMap.IsFinalPuzzleUnlocked);
        }

        /// <summary>
        /// Reveals the hidden areas holding the puzzle; tells whether there were any, then calls done.
        /// </summary>
        public void Unlock(long puzzleId, Action<bool> hasAreasToUnlock, Action done)
        {
            var roots = new List<GameObject>();
            for (int i = 0; i < _areas.Length; i++)
            {
                // activeSelf skips areas already shown, so unlocking a puzzle a second time
                // reveals nothing. An area holding several puzzles is revealed by the first of
                // them to be unlocked.
                if (!_areas[i].Root.activeSelf && Array.IndexOf(_areas[i].PuzzleIds, puzzleId) >= 0)
                {
                    roots.Add(_areas[i].Root);
                }
            }

            // Reported before the fade starts, so the caller knows at once whether a visible
            // reveal follows.
            hasAreasToUnlock?.Invoke(roots.Count > 0);
            Reveal(roots, done);
        }

        public void UnlockFinalArea(Action done)
        {
            var roots = new List<GameObject>();
            if (_finalArea != null && !_finalArea.activeSelf)
            {
                roots.Add(_finalArea);
            }

            Reveal(roots, done);
        }

        private void Reveal(List<GameObject> roots, Action done)
        {
            var renderers = new List<SpriteRenderer>();
            for (int i = 0; i < roots.Count; i++)
            {
                roots[i].SetActive(true);
                renderers.AddRange(roots[i].GetComponentsInChildren<SpriteRenderer>());
            }

            // With no sprites to fade, or with this object inactive so no coroutine can run, done
            // is called at once; the areas are still activated.
            if (renderers.Count == 0 || !gameObject.activeInHierarchy)
            {
                done?.Invoke();
                return;
            }

            // The colours are saved before the fade, so each frame scales the saved alpha rather
            // than the last frame's. For example, alpha 0.8 at f = 0.5 becomes 0.4.
            var colors = new Color[renderers.Count];
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = renderers[i].color;
            }

            this.ExecuteOverTime(f =>
            {
                for (int i = 0; i < colors.Length; i++)
                {
                    var color = colors[i];
                    color.a *= f;
                    renderers[i].color = color;
                }
            }, done, _revealDuration);
        }
    }
}
