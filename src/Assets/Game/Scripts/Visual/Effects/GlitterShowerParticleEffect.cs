/*
 * Runs a continuous shower of sprite particles that fall from the top of an area sized from the
 * main camera's orthographic size, using a fixed pool of renderers built once in Awake. Pooled
 * Items move between an inactive and an active list. LateUpdate takes at most one random inactive
 * Item per spawn interval, randomizes its motion and colour, then moves, spins and tints every
 * active Item each frame. An Item returns to the pool when its lifetime ends or it falls below the
 * area. Stop blocks further spawning, and once the active list drains the object deactivates
 * itself; OnEnable re-arms it and OnDisable returns every active Item.
 */
using System.Collections.Generic;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Effects {
    public class GlitterShowerParticleEffect : MonoBehaviour {
        [SerializeField, Range(0.01f, 2f)] private float _minSpawnDelay = 0.5f;
        [SerializeField, Range(0.01f, 2f)] private float _maxSpawnDelay = 1.5f;
        [SerializeField] private SpriteRenderer _particle = default;
        [SerializeField] private int _numberOfParticles = default;
        [SerializeField] private float _minRotationSpeed = default;
        [SerializeField] private float _maxRotationSpeed = default;
        [SerializeField] private float _minScale = default;
        [SerializeField] private float _maxScale = default;
        [SerializeField] private float _minSpeed = default;
        [SerializeField] private float _maxSpeed = default;
        [SerializeField] private float _minFallSpeed = default;
        [SerializeField] private float _maxFallSpeed = default;
        [SerializeField] private float _minLifeTime = default;
        [SerializeField] private float _maxLifeTime = default;
        [SerializeField] private Color _colorOffset = default;

        /// <summary>
        /// Items currently moved by LateUpdate; entries only move between this list and _inActive,
        /// so together they always hold _numberOfParticles + 1 Items.
        /// </summary>
        private List<Item> _active;
        private List<Item> _inActive;
        /// <summary>
        /// Half-extents of the spawn and cull area in local units, set in OnEnable: particles spawn
        /// at y = _size.y with x in ±_size.x and are culled below -_size.y.
        /// </summary>
        private Vector2 _size;
        /// <summary>
        /// Saturation and value taken from _colorOffset; each spawned particle gets a random hue
        /// with these two, so all share saturation and brightness.
        /// </summary>
        private float _s;
        private float _v;
        private float _nextSpawnTimeStamp;
        private bool _done;

        /// <summary>
        /// Only blocks new spawns; active particles keep falling until they expire, after which
        /// LateUpdate deactivates the object.
        /// </summary>
        public void Stop()
        {
            _done = true;
        }
    
        /// <summary>
        /// The serialized preset itself becomes the first pooled Item and _numberOfParticles clones
        /// are added beside it, so the pool holds one more renderer than the field says; all start
        /// hidden under this transform.
        /// </summary>
        private void Awake() {
            _inActive = new List<Item>(_numberOfParticles);
            _active = new List<Item>(_numberOfParticles);
            _inActive.Add(new Item(_particle));
            _particle.gameObject.transform.SetParent(transform);
            _particle.gameObject.SetActiveSafe(false);
            for(var i = 0; i < _numberOfParticles; i++) {
                var go = Instantiate(_particle.gameObject, transform);
                _inActive.Add(new Item(go.GetComponent<SpriteRenderer>()));
                go.SetActiveSafe(false);
            }

            // The hue of _colorOffset is discarded; only saturation and value are kept.
            Color.RGBToHSV(_colorOffset, out var _, out _s, out _v);
        }
    
        /// <summary>
        /// Hides every active particle and returns it to the pool, so the next enable starts with
        /// an empty sky.
        /// </summary>
        private void OnDisable() {
            for(int i = 0; i < _active.Count; i++) {
                _active[i].Particle.gameObject.SetActiveSafe(false);
                _inActive.Add(_active[i]);
            }
            _active.Clear();
        }

        /// <summary>
        /// With orthographicSize 5 the spawn x range is ±8.75 and particles spawn at y 5.5 and are
        /// culled below -5.5; a main camera must exist when this runs.
        /// </summary>
        private void OnEnable() {
            var cam = Camera.main;
            _size.x = cam.orthographicSize * 1.75f;
            _size.y = cam.orthographicSize * 1.1f;
            _nextSpawnTimeStamp = Time.time + Random.Range(_minSpawnDelay, _maxSpawnDelay);
            _done = false;
        }
    
        private void LateUpdate() {
            //Spawn new Particles
            if(!_done && _nextSpawnTimeStamp <= Time.time && _inActive.Count > 0) {
                // A random pooled index is used, so the order in which renderers are reused
                // varies.
                var idx = Random.Range(0, _inActive.Count);
                var item = _inActive[idx];
                item.Particle.transform.localPosition = new Vector3(Random.Range(-_size.x, _size.x), _size.y);
                var scale = Random.Range(_minScale, _maxScale);
                item.Particle.transform.localScale = new Vector3(scale, scale, 1f);
                // The axis is not normalized and can be any vector in the unit cube; it sets both
                // the starting tilt and the per-frame spin.
                item.RotationAxis = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f));
                item.Particle.transform.localRotation = Quaternion.AngleAxis(Random.Range(0f, 360f), item.RotationAxis);
                item.Color = Color.HSVToRGB(Random.Range(0f, 1f), _s, _v);
                item.RotationSpeed = Random.Range(_minRotationSpeed, _maxRotationSpeed);
                item.Speed = Random.Range(_minSpeed, _maxSpeed);
                item.FallSpeed = Random.Range(_minFallSpeed, _maxFallSpeed);
                // Maps the sprite's facing along z into 0..1, and the fourth power keeps the
                // colour except near full alignment: a dot of 0 gives factor 0.5, which blends
                // only 0.0625 toward white.
                var factor = 0.5f + Vector3.Dot(item.Particle.transform.forward, -Vector3.forward) * 0.5f;
                item.Particle.color = Color.Lerp(item.Color, Color.white, factor * factor * factor * factor);
                item.LifeTime = Random.Range(_minLifeTime, _maxLifeTime);
                item.Time = 0f;

                // The next spawn is scheduled from the current time, so a long frame spawns one
                // particle rather than a backlog.
                _nextSpawnTimeStamp = Time.time + Random.Range(_minSpawnDelay, _maxSpawnDelay);
                _inActive.RemoveAt(idx);
                _active.Add(item);
                item.Particle.gameObject.SetActiveSafe(true);
            }

            //UpdateExisting Particles
            for(var i = _active.Count - 1; i >= 0; i--) {
                // The loop runs from the end so RemoveAt(i) only shifts entries already visited.
                var item = _active[i];
                item.Time += Time.deltaTime;
                var fallSpeed = new Vector3(0f, item.FallSpeed);
                // Moves the particle against its own spinning up vector at Speed plus straight
                // down at FallSpeed, so it tumbles while it falls.
                item.Particle.transform.localPosition -= (item.Particle.transform.up * item.Speed + fallSpeed) * Time.deltaTime;
                item.Particle.transform.localRotation *= Quaternion.AngleAxis(item.RotationSpeed * Time.deltaTime, item.RotationAxis);

                // Recomputed every frame from the negated forward vector, so the white flash
                // follows the spin.
                var factor = 0.5f + Vector3.Dot(-item.Particle.transform.forward, -Vector3.forward) * 0.5f;
                item.Particle.color = Color.Lerp(item.Color, Color.white, factor * factor * factor * factor);

                // A particle leaves the shower by age or by falling below the area, whichever
                // comes first.
                if(item.Time > item.LifeTime || item.Particle.transform.localPosition.y < -_size.y) {
                    item.Particle.gameObject.SetActiveSafe(false);
                    _active.RemoveAt(i);
                    _inActive.Add(item);
                }
            }

            // Deactivating triggers OnDisable; the next enable clears _done and re-sizes the area
            // from the camera.
            if(_done && _active.Count == 0) {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// A reference type, so changes made through the local item variable in LateUpdate persist
        /// in the lists.
        /// </summary>
        private class Item {
            public readonly SpriteRenderer Particle;
            public Vector3 RotationAxis;
            public Color Color;
            public float RotationSpeed;
            public float Speed;
            public float FallSpeed;
            public float LifeTime;
            public float Time;

            public Item(SpriteRenderer target) {
                Particle = target;
            }
        }
    }
}
