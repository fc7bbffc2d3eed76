/*
 * Controls one card of the snapshot stack through its SpriteRenderer. Every Position write
 * recomputes sortingOrder from world height, so higher cards draw over lower ones. Scale is kept
 * as a factor on top of a base scale, and each Init overload sets that base scale. An Init
 * overload must run before Position is assigned, because the setter uses the renderer that Init
 * caches.
 */
using UnityEngine;

namespace Assets.Game.Scripts.Visual.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(SpriteRenderer))]
    public class SnapshotItem : MonoBehaviour
    {
        [SerializeField]
        private SpriteRenderer _image;
        [SerializeField]
        private float _zOffset;

        private SpriteRenderer _renderer;
        private Vector3 _initialScale;
        private float _angle;
        private bool _initialized;

        public bool Initialized
        {
            get
            {
                return _initialized;
            }
        }

        public Vector3 Position
        {
            get
            {
                return transform.localPosition;
            }
            set
            {
                value.z += _zOffset;
                transform.localPosition = value;
                // Sorting order is world y times 100, rounded, so y = 1.234 gives 123.
                _renderer.sortingOrder = Mathf.RoundToInt(transform.position.y * 100f);
            }
        }

        public Vector3 Scale
        {
            get
            {
                return _scale;
            }
            set
            {
                // Only x and y are multiplied by the base scale; z is taken from value directly. A
                // base of (2, 2) and a value of (0.8, 0.8, 1) give (1.6, 1.6, 1).
                transform.localScale = new Vector3(_initialScale.x * value.x, _initialScale.y * value.y, value.z);
                _scale = value;
            }
        }

        public float Angle
        {
            get
            {
                return _angle;
            }
            set
            {
                transform.localRotation = Quaternion.AngleAxis(value, Vector3.forward);
                _angle = value;
            }
        }

        /// <summary>
        /// Starts at one, so a Scale read before any write returns identity, and Init reapplies
        /// this stored factor.
        /// </summary>
        private Vector3 _scale = Vector3.one;

        public void SetImage(Sprite sprite)
        {
            // Writes to the separate _image renderer, not the card's own renderer; a null sprite
            // or a missing renderer leaves it unchanged.
            if(sprite == null || _image == null)
            {
                return;
            }

            _image.sprite = sprite;
        }

        public void Init(Sprite sprite)
        {
            // A second Init of either overload is ignored, so the first call fixes the base scale.
            if(_initialized)
            {
                return;
            }

            _renderer = _renderer ?? GetComponent<SpriteRenderer>();
            if(sprite != null)
            {
                _renderer.sprite = sprite;
            }

            _renderer.sortingOrder = Mathf.RoundToInt(transform.position.y * 100f);
            _initialScale = Vector3.one;
            Scale = _scale;
            _initialized = true;
        }

        public void Init(Texture2D texture, Rect rect, Vector2 scale)
        {
            if (_initialized)
            {
                return;
            }

            _renderer = _renderer ?? GetComponent<SpriteRenderer>();
            // Uses the whole texture with a centred pivot at 140 pixels per unit. The rect's x, y,
            // width and height become the renderer colour's r, g, b and a.
            _renderer.sprite = Sprite.Create(texture, new UnityEngine.Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 140f, 0u, SpriteMeshType.FullRect);
            _renderer.sortingOrder = Mathf.RoundToInt(transform.position.y * 100f);
            _renderer.color = new Color(rect.x, rect.y, rect.width, rect.height);
            // The base scale's z comes from the stored factor, and the Scale setter ignores it
            // anyway.
            _initialScale = new Vector3(scale.x, scale.y, _scale.z);
            Scale = _scale;
            _initialized = true;
        }
    }
}
