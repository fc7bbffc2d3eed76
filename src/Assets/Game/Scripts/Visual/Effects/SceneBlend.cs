/*
 * Moves a group of sprites horizontally from _xStart to _xEnd over _duration seconds, spinning
 * each sprite and letting the smaller ones drift, then reports completion once through a callback.
 * Play resets the state and activates the object. LateUpdate then advances the animation every
 * frame until it is done, playing the sound effect once after its delay.
 */
using Assets.Game.Scripts.Audio;
using System;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Effects
{
    public class SceneBlend : MonoBehaviour
    {
        #region Serialized fields

        [SerializeField]
        private float _duration;
        [SerializeField]
        private float _xStart;
        [SerializeField]
        private float _xEnd;
        [SerializeField]
        private float _speed;
        [SerializeField]
        private SpriteRenderer[] _sprites;
        [SerializeField]
        private SoundEffect _soundEffect;
        [SerializeField, Range(0, 2)]
        private float _soundEffectDelay;

        #endregion

        #region Private fields

        private float _time;
        private Vector3 _position;
        /// <summary>
        /// Each sprite's local position as captured in Awake, used as the base point for its drift.
        /// </summary>
        private Vector3[] _offsets;
        private bool _soundEffectPlayed;
        private bool _done;
        private Action<SceneBlend> _onDone;

        #endregion

        #region Public interface

        public void Play(Action<SceneBlend> onDone)
        {
            _done = false;
            _time = 0;
            _position.x = _xStart;
            _soundEffectPlayed = false;
            _onDone = onDone;
            transform.localPosition = _position;
            gameObject.SetActive(true);
        }

        #endregion

        #region Monobehaviour callbacks

        private void Awake()
        {
            // Gives every later position a z of 1; afterwards only x is changed.
            _position = Vector3.forward;
            _offsets = new Vector3[_sprites.Length];
            for (int i = 0; i < _sprites.Length; i++)
            {
                _offsets[i] = _sprites[i].transform.localPosition;
            }
        }

        private void LateUpdate()
        {
            if (_done)
            {
                return;
            }

            _time += Time.deltaTime;
            if (!_soundEffectPlayed && _time >= _soundEffectDelay)
            {
                _soundEffect?.Play();
                _soundEffectPlayed = true;
            }
            // Normalised progress. Going past 1 clamps it and marks the run done, so the last
            // frame lands exactly on _xEnd. For example, with _duration 2 at 1 second, t is 0.5
            // and x is halfway.
            float t = _time / _duration;
            if (t > 1)
            {
                t = 1;
                _done = true;
            }
            _position.x = Mathf.Lerp(_xStart, _xEnd, t);
            transform.localPosition = _position;

            for (int i = 0; i < _sprites.Length; i++)
            {
                float scale = _sprites[i].transform.localScale.x;
                // Spin speed is divided by the sprite's x scale, so a sprite twice as large turns
                // half as fast. Sprites with a scale above 2 only spin and keep their position.
                _sprites[i].transform.localRotation = Quaternion.AngleAxis(-_time * _speed / scale, Vector3.forward);
                if (scale > 2)
                {
                    continue;
                }
                Vector3 offset = _offsets[i];
                // Drift grows with both time and t: a sprite with scale 1, at time 1 and t 0.5,
                // shifts 1 unit in x.
                offset.x += 2 * _time / scale * t;
                _sprites[i].transform.localPosition = offset;
            }

            if (_done)
            {
                // The callback is cleared after it fires, so it runs once per Play, and _done
                // keeps later frames idle.
                _onDone?.Invoke(this);
                _onDone = null;
            }
        }

        #endregion
    }
}
