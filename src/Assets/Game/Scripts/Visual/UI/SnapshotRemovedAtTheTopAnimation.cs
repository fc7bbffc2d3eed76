/*
 * A pooled effect that throws a card off the top of the stack. Play places it with a z offset,
 * resets the picture's tint to white and starts a coroutine. The coroutine moves the card along a
 * randomised arc while it spins, then blends the picture toward _pictureColor after a delay. It
 * ends like the bottom-removal effect: the object is stored through the IStorable from Init, or
 * just deactivated. The object needs a SpriteRenderer on itself and one on its first child.
 */
using Assets.Utilities.Pool;
using Assets.Utilities.Types.Extensions;
using System.Collections;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.UI
{
    [DisallowMultipleComponent]
    public class SnapshotRemovedAtTheTopAnimation : MonoBehaviour, IPoolableGameObject
    {
        [SerializeField]
        private float _zOffset;
        [SerializeField]
        private float _duration;
        [SerializeField]
        private Color _pictureColor;
        [SerializeField]
        private float _colorFadeInDelay;
        [SerializeField]
        private float _colorFadeInDuration;
        [SerializeField]
        private bool _playOnEnable;

        private IStorable _storable;
        private SpriteRenderer _card;
        private SpriteRenderer _picture;
        private Coroutine _coroutine;

        public void Init(IStorable storable)
        {
            _storable = storable;
        }

        public void Deinit()
        {
        }

        public void Play(Vector3 position, float startAngle)
        {
            // The z offset is applied before the pose is stored, so the whole arc runs at the
            // shifted depth.
            position.z += _zOffset;
            _card = _card ?? GetComponent<SpriteRenderer>();
            _picture = _picture ?? transform.GetChild(0).GetComponent<SpriteRenderer>();
            transform.localPosition = position;
            transform.localRotation = Quaternion.AngleAxis(startAngle, Vector3.forward);
            // A reused instance may still have the previous run's tint, so each run starts from
            // white.
            _picture.color = Color.white;
            // Adding 10000 keeps the card above stack cards, whose order is y times 100, and the
            // picture sits one above the card.
            _card.sortingOrder = Mathf.RoundToInt(_picture.transform.position.y * 100f + 10000f);
            _picture.sortingOrder = _card.sortingOrder + 1;
            gameObject.SetActiveSafe(true);
            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }
            _coroutine = StartCoroutine(ExecutePlay(position, startAngle));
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

        private void OnEnable()
        {
            if (_playOnEnable)
            {
                Play(transform.localPosition, 0f);
            }
        }

        private IEnumerator ExecutePlay(Vector3 startPosition, float startAngle)
        {
            float remainingFadeInDelay = _colorFadeInDelay;
            bool colorBlended = false;
            float t = 0f;
            // One random value sets both the arc's height and, inversely, its horizontal reach.
            float yVariation = Random.Range(0.25f, 1f);
            // Total spin over the run is between 130 and 270 degrees.
            float angle = Random.Range(130f, 270f);
            while (t < _duration)
            {
                t += Time.deltaTime;

                float tNormalized = t / _duration;
                if(tNormalized > 1f)
                {
                    tNormalized = 1f;
                }

                // At tNormalized = 0.5, x = 1 - 0.25 = 0.75, so the card covers most of its path
                // early.
                float x = 1f - (tNormalized - 1f) * (tNormalized - 1f);    // ease qud out
                float speed = 2.5f - yVariation;
                // A parabola in x*speed that peaks where x*speed = 1. With yVariation 0.5, speed
                // is 2, so the peak is at x = 0.5 and y is 0 again at x = 1. With yVariation 1,
                // speed is 1.5 and the card ends at y = 0.75.
                float y = 1f - ((x * speed - 1f) * (x * speed - 1f));
                // Horizontal reach is 1 - yVariation/2: yVariation 0.5 sends the card 0.75 units
                // right and a peak height of 0.5.
                Vector3 position = new Vector3((1f - yVariation * 0.5f) * x, yVariation * y, 0f);
                transform.localPosition = startPosition + position;
                transform.localRotation = Quaternion.AngleAxis(startAngle + tNormalized * angle, Vector3.forward);
                // The delay counter is decremented after this check, so blending starts on the
                // frame after the delay runs out. Once progress reaches 1, colorBlended stops any
                // further blending.
                if(remainingFadeInDelay <= 0f && !colorBlended)
                {
                    // Progress is measured from the end of the delay: with a delay of 0.2, a fade
                    // of 0.4 and t = 0.4, progress is 0.5.
                    float colorFadeProgress = (t - _colorFadeInDelay) / _colorFadeInDuration;
                    if(colorFadeProgress >= 1f)
                    {
                        colorBlended = true;
                        colorFadeProgress = 1f;
                    }
                    _picture.color = Color.Lerp(Color.white, _pictureColor, colorFadeProgress);
                }
                remainingFadeInDelay -= Time.deltaTime;
                _card.sortingOrder = Mathf.RoundToInt(_picture.transform.position.y * 100f + 10000f);
                _picture.sortingOrder = _card.sortingOrder + 1;

                yield return new WaitForEndOfFrame();
            }

            // Cleared before storing, so OnDisable has nothing to stop.
            _coroutine = null;
            if (_storable == null)
            {
                gameObject.SetActiveSafe(false);
            }
            else
            {
                _storable.Store();
            }
        }
    }
}
