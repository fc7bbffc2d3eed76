/*
 * Swaps each configured eye between its open and closed sprites on a random timer, and keeps the
 * eyes' sorting order tied to a reference renderer. OnEnable shows open eyes and picks the first
 * delay. LateUpdate then counts that shared delay down, closes the eyes for about 0.1 seconds and
 * reopens them. Sometimes it schedules a quick second blink before going back to the normal delay
 * range.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Game.Scripts.Visual.Models
{
    public class BlinkingEyes : MonoBehaviour
    {
        [Serializable]
        private struct Eye
        {
            public SpriteRenderer Renderer;
            public Sprite Opened;
            public Sprite Closed;
        }

        [SerializeField]
        private Eye[] _eyes;
        [SerializeField]
        private float _minDelay;
        [SerializeField]
        private float _maxDelay;

        [SerializeField]
        private SpriteRenderer _sortingOrderRef;
        [SerializeField]
        private int _sortingOrderOffset;
        
        private Vector3 _lastHeroPosition;
        private bool _eyesOpened;
        private float _eyesDelay;
        private bool _doubleBlinked;

        private void OnEnable()
        {
            if (!_eyesOpened)
            {
                for (int i = 0; i < _eyes.Length; ++i)
                {
                    _eyes[i].Renderer.sprite = _eyes[i].Opened;
                }

                _eyesOpened = true;
            }
            
            _eyesDelay = Random.Range(_minDelay, _maxDelay);
            _doubleBlinked = false;
        }

        /// <summary>
        /// Starts at int.MaxValue, so the first comparison with the reference almost surely differs
        /// and triggers a copy. After that, the copy loop is skipped until the reference order
        /// changes.
        /// </summary>
        private int _refSortingOrderValue = int.MaxValue;
        private void LateUpdate()
        {
            if (_eyesDelay <= 0f)
            {
                if (_eyesOpened)
                {
                    for (int i = 0; i < _eyes.Length; ++i)
                    {
                        _eyes[i].Renderer.sprite = _eyes[i].Closed;
                    }

                    _eyesOpened = false;
                    _eyesDelay = 0.1f;
                }
                else
                {
                    for (int i = 0; i < _eyes.Length; ++i)
                    {
                        _eyes[i].Renderer.sprite = _eyes[i].Opened;
                    }

                    _eyesOpened = true;

                    // After reopening, a roll above 0.65 (about a 35% chance) schedules a second
                    // blink 0.2–0.4 seconds later. _doubleBlinked blocks a third blink, and the
                    // else branch clears it.
                    if (!_doubleBlinked && Random.Range(0f, 1f) > 0.65f)
                    {
                        _eyesDelay = Random.Range(0.2f, 0.4f);
                        _doubleBlinked = true;
                    }
                    else
                    {
                        _eyesDelay = Random.Range(_minDelay, _maxDelay);

                        if (_doubleBlinked)
                        {
                            _doubleBlinked = false;
                        }
                    }
                }
            }

            // Subtracted after the check, so a state holds until its delay has drained below zero.
            _eyesDelay -= Time.deltaTime;

            if (_sortingOrderRef == null)
                return;

            int sortingOrder = _sortingOrderRef.sortingOrder;
            if (sortingOrder == _refSortingOrderValue)
                return;

            for (int i = 0; i < _eyes.Length; ++i)
            {
                // For example, a reference order of 5 with an offset of 1 gives every eye order 6.
                _eyes[i].Renderer.sortingOrder = sortingOrder + _sortingOrderOffset;
            }

            _refSortingOrderValue = sortingOrder; 
        }
    }
}
