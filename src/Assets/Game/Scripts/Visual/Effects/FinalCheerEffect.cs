/*
 * Runs a shower of pooled GameObjects that drift down across the main camera's view. Awake fills
 * an inactive pool, and OnEnable centres the effect on the camera and sizes the area. LateUpdate
 * spawns at most one item per frame after a random delay, then sways, drops and recycles each
 * falling item. After Stop, the object switches itself off once no item is left falling.
 */
using System.Collections.Generic;
using Assets.Utilities.Attributes;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Effects {
    public class FinalCheerEffect : MonoBehaviour {
        [SerializeField]
        private GameObject[] _elementsToSpawn = default;
        [SerializeField]
        private int _numberPerElement = default;
        [SerializeField, Assets.Utilities.Attributes.Min(0.01f)]
        private float _fallDownSpeed = 2.00f;

        [SerializeField, Range(0.01f, 2.00f)]
        private float _minSpawnDelay = 0.50f;
        [SerializeField, Range(0.01f, 2.00f)]
        private float _maxSpawnDelay = 1.50f;
        
        [SerializeField, Range(0.01f, 5.00f)]
        private float _minScale = 1.00f;
        [SerializeField, Range(0.01f, 5.00f)]
        private float _maxScale = 2.50f;

        [SerializeField, Range(0.00f, 20.00f)]
        private float _noiseFrequency = 1.00f;
        [SerializeField, Range(0.00f, 90.00f)]
        private float _maxAngle = 1.00f;


        [SerializeField]
        private GlitterShowerParticleEffect _glitterShower = default;

        /// <summary>
        /// Items currently falling. LateUpdate returns each one to _inActive once it drops below
        /// the area, and OnDisable returns all of them at once.
        /// </summary>
        private List<Item> _active = default;
        private List<Item> _inActive = default;

        private Camera _mainCamera = default;
        /// <summary>
        /// Half-extents of the area in local space. x bounds the random spawn column, and y is both
        /// the spawn height and, negated, the recycle height.
        /// </summary>
        private Vector2 _size = default;

        private float _nextSpawnTimeStamp = default;

        private bool _done = default;


        /// <summary>
        /// Stop only blocks new spawns. Items already falling keep moving until they leave the
        /// area, and then LateUpdate deactivates this GameObject.
        /// </summary>
        public void Stop() {
            _done = true;
            _glitterShower.Stop();
        }

        private void Awake() {
            // Each serialized element counts as the first of its _numberPerElement copies. For
            // example, 3 elements with a value of 4 give 3 originals plus 9 clones, 12 items in
            // all.
            _inActive = new List<Item>(_elementsToSpawn.Length * _numberPerElement);
            _active = new List<Item>(_inActive.Count);

            for (int i = 0; i < _elementsToSpawn.Length; i++) {
                GameObject element = _elementsToSpawn[i];
                _inActive.Add(new Item(element));
                // This is cleared before cloning, so the clones below are made from an inactive
                // source and start inactive too.
                element.SetActiveSafe(false);

                for (int j = 1; j < _numberPerElement; j++) {
                    GameObject clone = Object.Instantiate(element, transform);
                    _inActive.Add(new Item(clone));
                }
            }
        }
        private void OnDisable() {
            for (int i = 0; i < _active.Count; i++) {
                _active[i].Target.SetActiveSafe(false);
                _inActive.Add(_active[i]);
            }

            _active.Clear();
        }
        private void OnEnable() {
            _mainCamera = Camera.main;

            Vector3 position = _mainCamera.transform.position;
            position.z = transform.position.z;
            transform.position = position;

            // With an orthographic size of 5, items spawn at y 5.5 with x in [-8.75, 8.75] and are
            // recycled below y -5.5.
            _size.x = _mainCamera.orthographicSize * 1.75f;
            _size.y = _mainCamera.orthographicSize * 1.10f;

            _nextSpawnTimeStamp = Time.time + Random.Range(_minSpawnDelay, _maxSpawnDelay);

            _done = false;
        }
        private void LateUpdate() {
            // Following the camera every frame keeps the items' local positions screen-relative,
            // while this object keeps its own depth.
            Vector3 position = _mainCamera.transform.position;
            position.z = transform.position.z;
            transform.position = position;

            if (!_done && _nextSpawnTimeStamp <= Time.time && _inActive.Count > 0) {
                int index = Random.Range(0, _inActive.Count);
                Item item = _inActive[index];
                item.Target.transform.localPosition = new Vector3(Random.Range(-_size.x, _size.x), _size.y);

                float scale = Random.Range(_minScale, _maxScale);
                item.Target.transform.localScale = new Vector3(scale, scale, 1.0f);
                item.Target.transform.localRotation = Quaternion.AngleAxis(Random.value * 360.0f, Vector3.forward);
                item.NoiseOffset = Random.Range(0.0f, 100.0f);
                item.Speed = Vector2.down;

                _nextSpawnTimeStamp = Time.time + Random.Range(_minSpawnDelay, _maxSpawnDelay);

                _inActive.RemoveAt(index);
                _active.Add(item);
                item.Target.SetActiveSafe(true);
            }

            // The loop runs backwards so that RemoveAt(i) does not skip the item that shifts into
            // slot i.
            for (int i = _active.Count - 1; i >= 0; i--) {
                Item item = _active[i];

                // Perlin noise of about [0, 1] is centred and scaled to a per-frame tilt of about
                // ±_maxAngle degrees. Each item's NoiseOffset samples its own row, so items sway
                // independently.
                Quaternion rotation = Quaternion.AngleAxis(((Mathf.PerlinNoise(Time.time * _noiseFrequency, item.NoiseOffset) - 0.5f) * _maxAngle * 2.0f), Vector3.forward);
                item.Target.transform.localRotation *= rotation;

                item.Speed = rotation * item.Speed;
                Vector3 speed = item.Speed;
                // Straight down (y = -1) with _fallDownSpeed 2 gives (-0.25 - 0.5) * 2 = -1.5
                // units per second. A direction turned fully upward still gives -0.5, so items
                // never rise.
                speed.y = (item.Speed.y * 0.25f - 0.50f) * _fallDownSpeed;
                Vector3 move = speed * Time.deltaTime;

                item.Target.transform.localPosition += move;

                if (item.Target.transform.localPosition.y < -_size.y) {
                    item.Target.SetActiveSafe(false);
                    _active.RemoveAt(i);
                    _inActive.Add(item);
                }
            }

            if (_done && _active.Count == 0) {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Item is a class, so changes made through a local Item variable persist in the lists.
        /// </summary>
        private class Item {
            public readonly GameObject Target = default;
            public float NoiseOffset;
            public Vector2 Speed;

            public Item(GameObject target) {
                Target = target;
                NoiseOffset = 0.0f;
                Speed = Vector2.zero;
            }
        }
    }
}
