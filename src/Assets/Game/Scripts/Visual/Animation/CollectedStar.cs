/*
 * Plays a one-shot star-collected animation at a world position. After a delay and an appear
 * sound, the star scales up while its spin settles to face front, then it swings briefly. After
 * that the body parts hide and a collect effect plays with its sound. Instance returns the one
 * shared star, which is found in the scene or created on demand; Awake destroys duplicates, and
 * Init caches the body's sprite renderers once. Show registers the star in
 * CriticalInstancesInActionCollection and starts the coroutine. The coroutine unregisters it and
 * raises Finished and the caller's callback only once the collect effect's object is inactive.
 */
using System;
using System.Collections;
using Assets.Game.Scripts.Audio;
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.Visual.Effects;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Animation
{
    [DisallowMultipleComponent]
    public class CollectedStar : MonoBehaviour
    {
        #region Fields

        [SerializeField]
        private bool _playOnEnable;
        [SerializeField]
        private Transform _body;
        [SerializeField]
        private Transform _specular;
        [SerializeField]
        private Color _frontColor;
        [SerializeField]
        private Color _sideColor;
        [SerializeField]
        private float _appearDuration;
        [SerializeField]
        private float _appearRotationAngle;
        [SerializeField]
        private SpeedSparkleParticleEffect _speedSparkleParticleEffect;
        [SerializeField]
        private float _collectDelay;
        [SerializeField]
        private CherryCollectEffect _collectEffect;
        [SerializeField]
        private SoundEffect _appearSoundEffect;
        [SerializeField]
        private SoundEffect _collectSoundEffect;
        [SerializeField]
        private Transform _shineRoot;
        [SerializeField]
        private float _shineRotationSpeed;
        [SerializeField]
        private float _shineScaleSpeed;
        /// <summary>
        /// The coroutine first waits _startDelay - 0.15 and then a fixed 0.15, so the lower bound
        /// keeps the first wait from going negative.
        /// </summary>
        [SerializeField]
        [Range(0.15f, 2f)]
        private float _startDelay;
        /// <summary>
        /// Filled by Init, with inactive children included; every body sprite gets the same tint
        /// each animation frame.
        /// </summary>
        private SpriteRenderer[] _sprites;
        private static CollectedStar _instance;
        /// <summary>
        /// Set on application quit so that Instance returns null and no new star object is created
        /// during shutdown.
        /// </summary>
        private static bool _quitting;
        private bool _initialized;

        #endregion


        #region Events

        public event Action<CollectedStar> Finished;

        #endregion


        #region Properties

        /// <summary>
        /// Init is chained only on the find-or-create branch. A star added to a bare new GameObject
        /// has no _body, so it stays uninitialized and its Show completes at once.
        /// </summary>
        public static CollectedStar Instance =>
            _quitting
                ? null
                : _instance ? _instance : (_instance = (FindObjectOfType<CollectedStar>() ?? new GameObject(nameof(CollectedStar)).AddComponent<CollectedStar>())).Init();

        #endregion


        #region API Methods

        public void Show(Vector3 position, Action done)
        {
            if (!_body)
            {
                // A star made without its parts (none in the scene) shows nothing and is done at once.
                Finished?.Invoke(this);
                done?.Invoke();
                return;
            }

            // Stays registered until the coroutine reaches its end.
            CriticalInstancesInActionCollection.Add(this);

            position.z = -9;
            transform.position = position;
            // The star starts collapsed and turned by _appearRotationAngle, so the appear loop
            // grows it from nothing.
            _body.transform.localScale = Vector3.zero;
            _body.transform.localRotation = Quaternion.AngleAxis(_appearRotationAngle, Vector3.up);
            _specular.transform.localScale = Vector3.zero;
            _shineRoot.localScale = Vector3.zero;

            _body.gameObject.SetActiveSafe(true);
            _specular.gameObject.SetActiveSafe(true);
            _shineRoot.gameObject.SetActiveSafe(true);

            StartCoroutine(Execute(done));
        }

        #endregion


        #region Methods

        private IEnumerator Execute(Action done)
        {
            // PreAnimation
            yield return new WaitForSeconds(_startDelay - 0.15f);

            // With _startDelay 0.5, the sound plays after 0.35 s and the sparkle effect starts
            // 0.15 s later.
            _appearSoundEffect?.Play();

            yield return new WaitForSeconds(0.15f);

            _speedSparkleParticleEffect.gameObject.SetActiveSafe(true);

            // Appearing animation.
            var t = 0f;
            // If _appearDuration is zero or less, this loop is skipped and the body keeps the zero
            // scale set by Show.
            while (t < _appearDuration)
            {
                t += Time.deltaTime;
                var progress = t / _appearDuration;
                if (progress >= 1)
                {
                    progress = 1;
                }
                // Ease-out curve: progress 0.5 gives scale 0.75, and progress 1 gives 1.
                var scale = 1 - (progress - 1) * (progress - 1);

                _body.transform.localScale = new Vector3(scale, scale, scale);
                // The spin shrinks as the scale grows; for example, an angle of 360 at scale 0.75
                // gives 90.
                var angle = _appearRotationAngle * (1 - scale);
                _body.transform.localRotation = Quaternion.AngleAxis(angle, Vector3.up);
                // Equals 0.75 + 0.25·cos(angle·π/90), so it ranges from 0.5 to 1. At angle 0 it is
                // 1, and at angle 90 it is 0.5.
                var facing = Mathf.Sin(angle / 90 * Mathf.PI + Mathf.PI / 2) * 0.25f + 0.75f;
                _specular.transform.localScale = new Vector3(facing * scale, scale, 1);
                _shineRoot.localScale = new Vector3(progress, progress, 1);
                // The lerp factor maps facing 1 to the front color and facing 0.5 to the side
                // color.
                var color = Color.Lerp(_frontColor, _sideColor, 1 - (facing - 0.5f) * 2);
                for (var i = 0; i < _sprites.Length; i++)
                {
                    _sprites[i].color = color;
                }
                for (var i = 0; i < _shineRoot.childCount; i++)
                {
                    // Even shine children turn one way and odd ones the other. The phase comes
                    // from Time.time, so the shines keep moving independently of progress, and
                    // their scale stays between 3.0 and 4.0.
                    var phase = (i % 2 == 0 ? 1 : -1) * Time.time * Mathf.PI;
                    _shineRoot.GetChild(i).localRotation = Quaternion.AngleAxis(_shineRotationSpeed * phase, Vector3.forward);
                    var shineScale = 3.5f + Mathf.Sin(_shineScaleSpeed * phase) * 0.5f;
                    _shineRoot.GetChild(i).localScale = new Vector3(shineScale, shineScale, 1);
                }

                yield return new WaitForEndOfFrame();
            }

            t = 0f;
            while (t < _collectDelay)
            {
                t += Time.deltaTime;
                var progress = t / _collectDelay;
                if (progress >= 1)
                {
                    progress = 1;
                }

                // One full sine period over _collectDelay swings the body by up to ±15 degrees.
                var swing = Mathf.Sin(progress * Mathf.PI * 2);

                var angle = swing * 15;
                _body.transform.localRotation = Quaternion.AngleAxis(angle, Vector3.up);
                // The factor stays between 0 and 1/6, so the tint stays close to the front color
                // during the swing.
                var color = Color.Lerp(_frontColor, _sideColor, (swing + 1) / 2 * 15 / 90);
                for (var i = 0; i < _sprites.Length; i++)
                {
                    _sprites[i].color = color;
                }
                for (var i = 0; i < _shineRoot.childCount; i++)
                {
                    var phase = (i % 2 == 0 ? 1 : -1) * Time.time * Mathf.PI;
                    _shineRoot.GetChild(i).localRotation = Quaternion.AngleAxis(_shineRotationSpeed * phase, Vector3.forward);
                    var shineScale = 3.5f + Mathf.Sin(_shineScaleSpeed * phase) * 0.5f;
                    _shineRoot.GetChild(i).localScale = new Vector3(shineScale, shineScale, 1);
                }

                yield return new WaitForEndOfFrame();
            }

            _body.gameObject.SetActiveSafe(false);
            _specular.gameObject.SetActiveSafe(false);
            _shineRoot.gameObject.SetActiveSafe(false);
            _collectEffect.gameObject.SetActiveSafe(true);
            _speedSparkleParticleEffect.gameObject.SetActiveSafe(true);
            _collectSoundEffect?.Play();

            // Completion is polled every 0.2 s and depends on the collect effect's object becoming
            // inactive.
            while (_collectEffect.gameObject.activeInHierarchy)
            {
                yield return new WaitForSeconds(0.2f);
            }

            CriticalInstancesInActionCollection.Remove(this);

            Finished?.Invoke(this);
            done?.Invoke();
        }

        /// <summary>
        /// Returns this so it can be chained in Instance. It does nothing when it has already run
        /// or when there is no body.
        /// </summary>
        private CollectedStar Init()
        {
            if (_initialized || !_body)
            {
                return this;
            }
            _sprites = _body.GetComponentsInChildren<SpriteRenderer>(true);
            _body.gameObject.SetActiveSafe(false);
            _specular.gameObject.SetActiveSafe(false);
            _initialized = true;

            return this;
        }

        #region Unity Callbacks

        /// <summary>
        /// The first star keeps the shared slot; any later one destroys its whole GameObject.
        /// </summary>
        private void Awake()
        {
            if (_instance && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = this;
            Init();
        }

        private void OnApplicationQuit() => _quitting = true;

        /// <summary>
        /// During quit the static reference is left alone; otherwise it is cleared only if it
        /// points at this star.
        /// </summary>
        private void OnDestroy()
        {
            if (_quitting)
            {
                return;
            }
            if (_instance == this)
            {
                _instance = null;
            }
        }

        /// <summary>
        /// Replays at the star's own position each time it is enabled, with no completion callback.
        /// </summary>
        private void OnEnable()
        {
            if (_playOnEnable)
            {
                Show(transform.position, null);
            }
        }

        #endregion

        #endregion
    }
}
