/*
 * Draws a dotted line between two map points using one template dot. The template itself becomes
 * the first dot, and the rest are clones under this transform. Place works out how many spacing
 * lengths fit and tells the caller through willCreateDots whether dots will appear. Only in that
 * case does it start CreateDots, which later calls onDone; on the other paths onDone is never
 * called. With animate set, the dots pop in one at a time, each with the sound.
 */
using System;
using System.Collections;
using Assets.Game.Scripts.Audio;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.UI
{
    public class MapEdge : MonoBehaviour
    {
        [SerializeField] private GameObject _dot;
        [SerializeField] private float _distanceBetweenDots;
        [SerializeField] private SoundEffect _soundEffect;
        
        public void Place(Vector3 from,
                          Vector3 to,
                          bool animate,
                          Action<bool> willCreateDots,
                          Action onDone)
        {
            if (_dot == null)
            {
                return;
            }

            // Both ends take the dot's z, so distance and positions are measured in the xy plane
            // only.
            from.z = to.z = _dot.transform.position.z;
            
            transform.position = from;
            
            var distance = Vector3.Distance(from, to);
            // Under two spacings, or under three whole spacings, no dots are drawn. With spacing
            // 1, a distance of 2.5 floors to 2 and hides the template.
            if (distance < _distanceBetweenDots * 2f)
            {
                _dot.SetActiveSafe(false);
                willCreateDots?.Invoke(false);
                return;
            }

            var dotsNumber = Mathf.FloorToInt(distance / _distanceBetweenDots);
            if (dotsNumber < 3)
            {
                _dot.SetActiveSafe(false);
                willCreateDots?.Invoke(false);
                return;
            }
            
            willCreateDots?.Invoke(true);
            StartCoroutine(CreateDots(from, to, animate, onDone, dotsNumber));
        }

        private IEnumerator CreateDots(Vector3 from, Vector3 to, bool animate, Action onDone, int dotsNumber)
        {
            var fromScale = new Vector3(0, 0, 1);
            var toScale = _dot.transform.localScale;

            if (animate)
            {
                yield return new WaitForSeconds(.2f);
            }
            
            // Exactly three whole spacings get a single dot at the midpoint, set in world space.
            if (dotsNumber == 3)
            {
                _dot.transform.position = (from + to) / 2;
                if (animate)
                {
                    _dot.transform.localScale = fromScale;
                    yield return FadeIn(_dot, fromScale, toScale);
                }
                else
                {
                    _dot.SetActiveSafe(true);
                }
                
                onDone?.Invoke();
                yield break;
            }

            // Dots sit at whole steps in this object's local space, which starts at from. With 6
            // spacings the template goes to step 2 and clones to steps 3 and 4, leaving steps 0,
            // 1, 5 and 6 empty.
            var step = (to - from) / dotsNumber;
            _dot.transform.localPosition = step * 2f;
            _dot.SetActiveSafe(true);
            if (animate)
            {
                _dot.transform.localScale = fromScale;
                yield return FadeIn(_dot, fromScale, toScale);
            }
            else
            {
                _dot.SetActiveSafe(true);
            }

            for (var i = 3; i < dotsNumber - 1; i++)
            {
                // When animating, each clone is placed and faded in before the next is created, so
                // dots appear in order from start to end.
                var dot = Instantiate(_dot, transform);
                dot.transform.localPosition = step * i;
                if (animate)
                {
                    dot.transform.localScale = fromScale;
                    yield return FadeIn(dot, fromScale, toScale);
                }
                else
                {
                    dot.SetActiveSafe(true);
                }
            }
            
            onDone?.Invoke();
        }

        /// <summary>
        /// Grows a dot to its target scale over 0.125 s with the ease-out 1-(f-1)², which reaches
        /// 0.75 of the way at half time. The caller's yield return waits for it to finish.
        /// </summary>
        private IEnumerator FadeIn(GameObject dot, Vector3 from, Vector3 to)
        {
            dot.SetActive(true);
            _soundEffect?.Play();
            var target = dot.transform;
            var duration = .125f;
            var t = 0f;
            while (t < duration)
            {
                t += Time.deltaTime;
                var f = t / duration;
                if (f > 1)
                {
                    f = 1;
                }
                var p = 1 - (f - 1) * (f - 1);
                target.localScale = Vector3.Lerp(from, to, p);
                
                yield return new WaitForEndOfFrame();
            }
        }
    }
}
