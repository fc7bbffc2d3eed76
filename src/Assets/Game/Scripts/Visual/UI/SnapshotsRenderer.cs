using System;
using Assets.Game.Scripts.GameLogic;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.UI
{
    /// <summary>
    /// Expects the camera that is tagged as 'MainCamera' to do the rendering.
    /// </summary>
    [DisallowMultipleComponent]
    public class SnapshotsRenderer : MonoBehaviour
    {
        public event Action<SnapshotsRenderer> Initialized = snapshotsRenderer => { };

        [SerializeField] private LayerMask _layerMask;
        [SerializeField] private Sprite _singleSnapshotTemplate;
        [SerializeField] [Range(0, 8)] private int _padding = 1;
        [SerializeField] [Range(0.1f, 1f)] private float _relativePictureWidth = 0.8f;
        [SerializeField] [Range(0.1f, 1f)] private float _relativePictureHeight = 0.7f;

        [Header("Debug")] [SerializeField] private bool _showAtlas;
        [SerializeField] private bool _colorize;

        private static SnapshotsRenderer _instance;
        private static bool _quitting;

        public static SnapshotsRenderer Instance
        {
            get
            {
                if (_quitting) return null;
                if (_instance != null) return _instance;
                var instance = new GameObject(typeof(SnapshotsRenderer).Name).AddComponent<SnapshotsRenderer>();
                return _instance ?? (_instance = instance);
            }
        }

        private SnapshotManager _snapshotManager;
        private Texture2D _atlas;
        private int _cellWidth;
        private int _cellHeight;
        private int _xMaxNum;
        private int _yMaxNum;
        private int _pictureXOffset;
        private int _pictureYOffset;
        private int _pictureWidth;
        private int _pictureHeight;
        private Vector2 _relSize;
        private RenderTexture _renderTexture;
        private Texture2D _picture;
        private bool _initialized;
        public bool IsInitialized => _initialized;

        public void Apply(int idx, SnapshotItem item)
        {
            if (!_initialized || _atlas == null) return;

            idx %= _snapshotManager.MaxNumberOfSnapshots;

            var xIdx = idx % _xMaxNum;
            var yIdx = Mathf.FloorToInt((float) idx / _xMaxNum);

            var xStart = xIdx * _cellWidth;
            var yStart = yIdx * _cellHeight;
            var rect = new Rect((float) xStart / _atlas.width, (float) yStart / _atlas.height, _relSize.x,
                _relSize.y);
            item.Init(_atlas, rect, _relSize);
        }

        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;
        }

        private void Start()
        {
            var gameplayFrame = GameplayFrame.Instance;
            if (gameplayFrame == null) return;
            gameplayFrame.SnapshotManager.ExecuteIfAwaken(behaviour =>
            {
                if (behaviour is SnapshotManager snapshotManager)
                {
                    _snapshotManager = snapshotManager;
                    _snapshotManager.BeforeCreating += CreateSnapshot;
                    CreateSnapshotsAtlas();
                    _initialized = true;
                    Initialized(this);
                }
            });
        }

        private void OnApplicationQuit()
        {
            _quitting = true;
        }

        private void OnDestroy()
        {
            if (_initialized && _atlas != null)
            {
                _snapshotManager = null;
                _renderTexture.Release();
                Destroy(_renderTexture);
                Destroy(_picture);
                Destroy(_atlas);
            }

            if (_quitting) return;
            if (_instance == this) _instance = null;
        }

        private void CreateSnapshot()
        {
            if (_atlas == null) return;

            var camera = Camera.main;
            var originalMask = camera.cullingMask;
            camera.cullingMask = _layerMask.value;
            var originalTexture = camera.targetTexture;
            camera.targetTexture = _renderTexture;
            camera.Render();
            var oldActive = RenderTexture.active;
            RenderTexture.active = _renderTexture;
            _picture.ReadPixels(new Rect(0, 0, _pictureWidth, _pictureHeight), 0, 0);
            RenderTexture.active = oldActive;
            camera.targetTexture = originalTexture;
            camera.cullingMask = originalMask;

            var nextInAtlas = _snapshotManager.Version % _snapshotManager.MaxNumberOfSnapshots;
#if UNITY_EDITOR
            Debug.Log("Render snapshot to index in atlas: " + nextInAtlas);
#endif
            var xIdx = nextInAtlas % _xMaxNum;
            var yIdx = Mathf.FloorToInt((float) nextInAtlas / _xMaxNum);

            var xStart = xIdx * _cellWidth + _pictureXOffset;
            var yStart = yIdx * _cellHeight + _pictureYOffset;
            var colors = _picture.GetPixels(0, 0, _pictureWidth, _pictureHeight, 0);
            _atlas.SetPixels(xStart, yStart, _pictureWidth, _pictureHeight, colors, 0);
            _atlas.Apply();
        }

        private void CreateSnapshotsAtlas()
        {
            if (_singleSnapshotTemplate == null)
            {
                Debug.LogError("Snapshot Template not defined!", this);
                return;
            }

            var maxNumberOfSnapshots = _snapshotManager.MaxPossibleNumberOfSnapshots;

            var template = _singleSnapshotTemplate.texture;
            _cellWidth = template.width + this._padding * 2; // [(w + padding)]
            _cellHeight = template.height + this._padding * 2; // [(h + padding)]

            var ln2 = Mathf.Log(2);
            var wExponent = Mathf.Ceil(Mathf.Log(Mathf.Sqrt(maxNumberOfSnapshots) * _cellWidth) / ln2);
            var wPower = Mathf.CeilToInt(Mathf.Pow(2, wExponent));

            _xMaxNum = Mathf.FloorToInt((float) wPower / this._cellWidth); // [w]
            _yMaxNum = Mathf.CeilToInt((float) maxNumberOfSnapshots / _xMaxNum); // [h]


            var hExponent = Mathf.Ceil(Mathf.Log(_yMaxNum * _cellHeight) / ln2);
            var hPower = Mathf.CeilToInt(Mathf.Pow(2, hExponent));

            _pictureWidth = Mathf.RoundToInt(template.width * _relativePictureWidth);
            _pictureHeight = Mathf.RoundToInt(template.height * _relativePictureHeight);
            if (_pictureWidth % 2 != template.width % 2) _pictureWidth++;
            if (_pictureHeight % 2 != template.height % 2) _pictureHeight++;
            _pictureXOffset = Mathf.FloorToInt((_cellWidth - _pictureWidth) / 2.0f);
            _pictureYOffset = Mathf.FloorToInt((_cellHeight - _pictureHeight) / 2.0f);
            if (_pictureXOffset < _pictureYOffset) _pictureYOffset = _pictureXOffset;
            _pictureYOffset = _cellHeight - _pictureYOffset - _pictureHeight;

            _atlas = new Texture2D(wPower, hPower, TextureFormat.RGBA32, false, true);
            var pixels = new Color[wPower * hPower];
            var placeholder = new Color(1f, 1f, 1f, 0f);
            for (var i = 0; i < pixels.Length; i++)
                pixels[i] = placeholder;
            _atlas.SetPixels(pixels);

            var snapWidth = template.width;
            var snapHeight = template.height;
            var colors = template.GetPixels(0, 0, snapWidth, snapHeight, 0);

            var snapIdx = 0;
            for (var y = 0; snapIdx < maxNumberOfSnapshots && y < _yMaxNum; y++)
            {
                var yIdx = y * _cellHeight + _padding;
                for (var x = 0; snapIdx < maxNumberOfSnapshots && x < _xMaxNum; snapIdx++, x++)
                {
                    var xIdx = x * this._cellWidth + _padding;
                    _atlas.SetPixels(xIdx, yIdx, snapWidth, snapHeight, colors, 0);
                }
            }

            _atlas.Apply();
            GC.Collect();

            _relSize = new Vector2(
                (float) _cellWidth / _atlas.width,
                (float) _cellHeight / _atlas.height);

            _renderTexture = new RenderTexture(_pictureWidth, _pictureHeight, 32, RenderTextureFormat.ARGB32);
            _picture = new Texture2D(_pictureWidth, _pictureHeight, TextureFormat.RGB24, false, true);
        }
    }
}
