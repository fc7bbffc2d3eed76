/*
 * Plays a star burst. A ring of star sprites moves outward, scales, spins and changes color along
 * inspector curves over _duration. The stars are then shrunk by _disappearScale and the object is
 * returned through the IStorable given to Init, or deactivated when there is none. Awake builds
 * the sprites from one template, and Play restarts Execute with the tint to blend in.
 */
using System.Collections;
using Assets.Utilities.Pool;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Effects
{
    [DisallowMultipleComponent]
    public class StarParticleEffect : MonoBehaviour, IPoolableGameObject
    {
        [SerializeField]
        private SpriteRenderer _star;
        [SerializeField, Min(3)]
        private int _numberOfStars;
        [SerializeField, Min(0.1f)]
        private float _duration;
        [SerializeField]
        private AnimationCurve _movementDistance;
        [SerializeField]
        private AnimationCurve _starScale;
        [SerializeField]
        private AnimationCurve _starAngle;

        [SerializeField]
        private Gradient _gradient;
        [SerializeField]
        private AnimationCurve _colorGradientProportion;

        [SerializeField, Min(0f)]
        private float _disappearDelay;
        [SerializeField, Min(0f)]
        private float _disappearScale;

        /// <summary>
        /// Slot 0 is the serialized template; the rest are clones made in Awake.
        /// </summary>
        private SpriteRenderer[] _sprites;
        private Coroutine _coroutine;
        private IStorable _storable;

        public void Init(IStorable storable)
        {
            _storable = storable;
        }

        public void Deinit()
        {
        }

        /// <summary>
        /// Stops any pass in progress and hides all stars before starting a new one, so repeated
        /// calls restart the effect.
        /// </summary>
        public void Play(Vector3 position, Color color)
        {
            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }

            this.gameObject.transform.position = position;
            
            for (var i = 0; i < _sprites.Length; i++)
            {
                _sprites[i].gameObject.SetActive(false);
            }
            
            _coroutine = StartCoroutine(Execute(color));
        }

        /// <summary>
        /// Clones are made before the template is reparented and hidden, then each clone is hidden
        /// too, so all stars start as inactive children.
        /// </summary>
        private void Awake()
        {
            _sprites = new SpriteRenderer[_numberOfStars];

            for (var i = 1; i < _numberOfStars; i++)
            {
                var go = GameObject.Instantiate(_star.gameObject);
                _sprites[i] = go.GetComponent<SpriteRenderer>();
                go.transform.SetParent(transform);
                go.SetActive(false);
            }

            _sprites[0] = _star;
            _star.transform.SetParent(transform);
            _star.gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            if (_coroutine == null)
            {
                return;
            }

            StopCoroutine(_coroutine);
            _coroutine = null;
        }

        /// <summary>
        /// All stars share the same scale, rotation and color each frame and differ only in
        /// position around the ring.
        /// </summary>
        private IEnumerator Execute(Color color)
        {
            for (var i = 0; i < _sprites.Length; i++)
            {
                _sprites[i].gameObject.SetActive(true);
            }

            // Spaces the stars evenly around z: with 5 stars, each one sits 72 degrees from the
            // last.
            var moveAngle = Quaternion.AngleAxis(360f / _sprites.Length, Vector3.forward);

            float time = 0;
            while (time < _duration)
            {
                time += Time.deltaTime;
                // Clamped to 1 so the frame that overshoots _duration still samples the curves at
                // their final key, leaving stars in their end pose.
                var normTime = time / _duration;
                if (normTime > 1f) normTime = 1f;

                var normDistance = _movementDistance.Evaluate(normTime);
                var overallScale = _starScale.Evaluate(normTime);
                var angle = _starAngle.Evaluate(normTime);
                
                var position = new Vector3(0, normDistance, 0);
                var scale = new Vector3(overallScale, overallScale, 1f);
                var rotation = Quaternion.AngleAxis(angle, Vector3.forward);
                // Blends the passed color toward the gradient sample by the proportion curve: 0
                // keeps the passed color, 1 uses the gradient, 0.5 mixes them evenly.
                var gradientColor = Color.Lerp(color, _gradient.Evaluate(normTime), _colorGradientProportion.Evaluate(normTime));
                for (var i = 0; i < _sprites.Length; i++)
                {
                    _sprites[i].color = gradientColor;
                    _sprites[i].transform.localPosition = position;
                    _sprites[i].transform.localScale = scale;
                    _sprites[i].transform.localRotation = rotation;
                    // Steps the position to the next ring slot; the first star sits straight up at
                    // distance normDistance.
                    position = moveAngle * position;
                }

                yield return new WaitForEndOfFrame();
            }

            // Holds the final pose for _disappearDelay seconds when it is positive.
            if (_disappearDelay > 0)
            {
                yield return new WaitForSeconds(_disappearDelay);
            }
            
            // Multiplies the current scale, so a _disappearScale of 0 collapses every star and 1
            // leaves them unchanged.
            for (var i = 0; i < _sprites.Length; i++)
            {
                _sprites[i].transform.localScale *= _disappearScale;
            }
            
            yield return new WaitForEndOfFrame();

            _coroutine = null;

            // Unlike the sparkle effect, an unpooled instance is always deactivated here.
            if (_storable == null)
            {
                gameObject.SetActive(false);
            }
            else
            {
                _storable.Store();
            }
        }
    }
}
