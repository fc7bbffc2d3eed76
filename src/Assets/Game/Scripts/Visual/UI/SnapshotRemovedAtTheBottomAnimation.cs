/*
 * A pooled effect that drops a card off the bottom of the stack. Play places it at the given pose
 * and sets its draw order. A coroutine then accelerates it downward over _duration while tilting
 * it by a random angle. When the coroutine finishes, the object goes back through the IStorable
 * passed to Init, or is only deactivated if Init was never given one. The object needs a
 * SpriteRenderer on itself and one on its first child.
 */
using Assets.Utilities.Pool;
using Assets.Utilities.Types.Extensions;
using System.Collections;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.UI
{
    [DisallowMultipleComponent]
    public class SnapshotRemovedAtTheBottomAnimation : MonoBehaviour, IPoolableGameObject
    {
        [SerializeField]
        private float _duration;
        [SerializeField]
        private float _fallDistance;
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
            // Both renderers are looked up on the first Play and then cached.
            _card = _card ?? GetComponent<SpriteRenderer>();
            _picture = _picture ?? transform.GetChild(0).GetComponent<SpriteRenderer>();
            transform.localPosition = position;
            transform.localRotation = Quaternion.AngleAxis(startAngle, Vector3.forward);
            // Adding 10000 to y times 100 keeps the falling card above stack cards, whose order is
            // only y times 100. At y = 2 the card gets 10200 and the picture gets 10201.
            _card.sortingOrder = Mathf.RoundToInt(_picture.transform.position.y * 100f + 10000f);
            _picture.sortingOrder = _card.sortingOrder + 1;
            gameObject.SetActiveSafe(true);
            // Restarting stops any run already in progress, so two coroutines never move the same
            // transform.
            if(_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }
            _coroutine = StartCoroutine(ExecutePlay(position, startAngle));
        }

        private void OnDisable()
        {
            // Deactivation, for example on return to the pool, stops the run and clears the
            // handle.
            if(_coroutine == null)
            {
                return;
            }

            StopCoroutine(_coroutine);
            _coroutine = null;
        }

        private void OnEnable()
        {
            if(_playOnEnable)
            {
                // With _playOnEnable set, the effect plays from wherever the object already is,
                // with no starting tilt.
                Play(transform.localPosition, 0f);
            }
        }

        private IEnumerator ExecutePlay(Vector3 startPosition, float startAngle)
        {
            float t = 0f;
            // The extra tilt, between -30 and 30 degrees, is picked once per run and reached at
            // the end.
            float angle = Random.Range(-30f, 30f);
            while(t < _duration)
            {
                t += Time.deltaTime;

                float tNormalized = t / _duration;
                // The final frame can overshoot _duration, so progress is clamped to exactly 1.
                if(tNormalized > 1f)
                {
                    tNormalized = 1f;
                }

                // Quadratic ease-in: at half time the card has fallen only a quarter of
                // _fallDistance.
                float fallProgress = tNormalized * tNormalized;
                transform.localPosition = startPosition + new Vector3(0f, -_fallDistance * fallProgress, 0f);
                transform.localRotation = Quaternion.AngleAxis(startAngle + tNormalized * angle, Vector3.forward);
                // Order is recomputed each frame, because the picture's height changes as the card
                // falls.
                _card.sortingOrder = Mathf.RoundToInt(_picture.transform.position.y * 100f + 10000f);
                _picture.sortingOrder = _card.sortingOrder + 1;

                yield return new WaitForEndOfFrame();
            }

            // The handle is cleared before storing, so OnDisable finds no coroutine to stop.
            _coroutine = null;
            if(_storable == null)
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
