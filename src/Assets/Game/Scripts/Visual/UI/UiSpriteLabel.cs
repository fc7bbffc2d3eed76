/*
 * Pops the label in by scaling it from its current scale to its rest scale. It pops it out by
 * scaling it to zero and then deactivating it, over the duration. The rest scale and visibility
 * are captured on the first Show or Hide. Each new call stops the running scale before starting
 * its own.
 */
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.UI
{
    /// <summary>
    /// A sprite caption (of a button) that pops in and out; both calls are safe to repeat, also while inactive.
    /// </summary>
    public class UiSpriteLabel : MonoBehaviour
    {
        [SerializeField, Range(0.01f, 1f)] private float _duration = 0.2f;

        private Vector3 _scale;
        private bool _visible;
        private bool _initialized;
        private Coroutine _coroutine;

        public void Show()
        {
            Init();
            // Returns only when the label is visible and active. A label that is still shrinking
            // counts as not visible, so Show turns it back.
            if (_visible && gameObject.activeSelf)
            {
                return;
            }

            _visible = true;
            gameObject.SetActive(true);
            ScaleTo(_scale, null);
        }

        public void Hide()
        {
            Init();
            if (!_visible && !gameObject.activeSelf)
            {
                return;
            }

            _visible = false;
            ScaleTo(Vector3.zero, () => gameObject.SetActive(false));
        }

        private void Init()
        {
            if (_initialized)
            {
                return;
            }

            _scale = transform.localScale;
            _visible = gameObject.activeSelf;
            _initialized = true;
        }

        private void ScaleTo(Vector3 target, System.Action done)
        {
            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
                _coroutine = null;
            }

            // An inactive object cannot run the scale coroutine, so the target scale is set at
            // once and done is called directly.
            if (!gameObject.activeInHierarchy)
            {
                transform.localScale = target;
                done?.Invoke();
                return;
            }

            var start = transform.localScale;
            _coroutine = this.ExecuteOverTime(f => transform.localScale = Vector3.Lerp(start, target, f), done, _duration);
        }
    }
}
