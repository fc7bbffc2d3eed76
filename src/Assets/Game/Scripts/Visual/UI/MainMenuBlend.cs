/*
 * Plays a two-phase star transition. Stars grow and spin in, one after another, until they cover
 * the view; then a callback runs, and they shrink back in the same order before a final callback
 * and deactivation. Blend resets the stars and their clocks and starts the sequence, and both
 * phases share the _time array and the same stagger. A sound effect plays as it starts.
 */
using System;
using System.Collections;
using Assets.Game.Scripts.Audio;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.UI
{
    public class MainMenuBlend : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer[] _stars;
        [SerializeField] private float _angle;
        [SerializeField] private float _scale;
        [SerializeField] private float _starScaleDuration;
        [SerializeField] private float _starScaleDelay;
        
        [SerializeField] private SoundEffect _soundEffect;
        
        /// <summary>
        /// Per-star clock in seconds, allocated only in Awake with one slot per star, so Blend
        /// relies on Awake having run. A negative value is the wait left before that star starts.
        /// </summary>
        private float[] _time;

        public void Blend(Action fullCovered, Action done)
        {
            gameObject.SetActiveSafe(true);

            for (var i = 0; i < _stars.Length; i++)
            {
                _stars[i].transform.localScale = Vector3.zero;
                _stars[i].transform.localRotation = Quaternion.identity;
                // Star i starts _starScaleDelay*i seconds late. With a delay of 0.1 and four
                // stars, the clocks begin at 0, -0.1, -0.2 and -0.3.
                _time[i] = -_starScaleDelay * i;
            }
            
            StartCoroutine(ExecuteTopRightToBottomLeft(fullCovered, done));
            _soundEffect?.Play();
        }
        
        private void Awake()
        {
            _time = new float[_stars.Length];
        }
        
        private IEnumerator ExecuteTopRightToBottomLeft(Action fullCovered, Action done)
        {
            var scale = new Vector3(0, 0, 1);
            
            // toUpdate counts the stars still waiting or animating this frame. A star drops out
            // only after its clock passes the duration, so it always gets one last frame at f = 1.
            // The phase ends when no star remains, and with no stars both callbacks run at once.
            var toUpdate = _stars.Length;
            while (toUpdate > 0)
            {
                toUpdate = 0;
                for (var i = 0; i < _stars.Length; i++)
                {
                    if (_time[i] > _starScaleDuration)
                    {
                        continue;
                    }
                    
                    _time[i] += Time.deltaTime;
                    if (_time[i] < 0)
                    {
                        toUpdate++;
                        continue;
                    }
                    
                    var f = _time[i] / _starScaleDuration;
                    if (f > 1)
                    {
                        f = 1f;
                    }

                    // Scale and rotation both follow f, so at f = 0.5 a star is at half of _scale
                    // and turned half of _angle about z.
                    scale.x = scale.y = _scale * f;
                    _stars[i].transform.localScale = scale;
                    _stars[i].transform.localRotation = Quaternion.AngleAxis(_angle * f, Vector3.forward);
                    toUpdate++;
                }
                yield return new WaitForEndOfFrame();
            }
            
            fullCovered?.Invoke();
            
            /* transition to hide stars */
            for (var i = 0; i < _stars.Length; i++)
            {
                _time[i] = -_starScaleDelay * i;
            }
            
            toUpdate = _stars.Length;
            while (toUpdate > 0)
            {
                toUpdate = 0;
                for (var i = 0; i < _stars.Length; i++)
                {
                    if (_time[i] > _starScaleDuration)
                    {
                        continue;
                    }
                    
                    _time[i] += Time.deltaTime;
                    if (_time[i] < 0)
                    {
                        toUpdate++;
                        continue;
                    }

                    // Here f falls from 1 to 0, so each star shrinks and turns back to no
                    // rotation.
                    var f = 1 - _time[i] / _starScaleDuration;
                    if (f < 0)
                    {
                        f = 0f;
                    }

                    scale.x = scale.y = _scale * f;
                    _stars[i].transform.localScale = scale;
                    _stars[i].transform.localRotation = Quaternion.AngleAxis(_angle * f, Vector3.forward);
                    toUpdate++;
                }
                yield return new WaitForEndOfFrame();
            }
            
            // done runs before the object is turned off.
            done?.Invoke();
            gameObject.SetActiveSafe(false);
        }
    }
}
