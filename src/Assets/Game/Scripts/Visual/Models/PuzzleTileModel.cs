/*
 * Animates a grid tile's body, face and hair, and keeps its sprites depth-sorted from its grid
 * cell. Awake caches the child sprite renderers with their starting sorting orders and resolves
 * the tile's clusterable parent and id. OnEnable and OnDisable join and leave the beat, snapshot
 * and tile-count events. Each LateUpdate compares the tile's position with last frame's. A still
 * tile wobbles, and in every frame the face is re-pinned and the renderers are re-sorted.
 */
using Assets.Game.Scripts.Data;
using Assets.Game.Scripts.GameLogic;
using Assets.Utilities.Attributes;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Models
{
    public class PuzzleTileModel : MonoBehaviour
    {
        [SerializeField]
        private DecoGrassTileSetup _setup;
        [Space]
        [SerializeField]
        private Transform _bodyRoot;
        [SerializeField]
        private Transform _body;
        [SerializeField]
        private Transform _faceShape;
        [SerializeField]
        private Vector2 _faceShapeOffset;
        [SerializeField]
        private Transform _face;
        [SerializeField]
        private Transform _sadFace;
        [Space]
        [SerializeField]
        private Transform _hair;
        [Space]
        [SerializeField]
        private float _speed = 1;
        [SerializeField]
        private Vector2 _offsetScale = Vector2.one;
        /// <summary>
        /// Wobble amplitude per axis; with an offset scale of one, the defaults swing the body's x
        /// scale between 0.95 and 1.05 while y swings the opposite way.
        /// </summary>
        [SerializeField]
        private Vector2 _strength = new Vector2(0.05f, 0.05f);

        [SerializeField]
        private Vector2 _faceShapeOffsetScale = Vector2.one;
        [SerializeField]
        private float _faceShapeStrength = 0.5f;

        /// <summary>
        /// Seconds added to time for the hair's wobble; with _speed 1 the hair lags the body by a
        /// quarter of the two-second cycle, and its amplitude of strength times _hairStrength gives
        /// 0.9 to 1.1 with the defaults.
        /// </summary>
        [SerializeField]
        private float _hairTimeOffset = -0.5f;
        [SerializeField]
        private float _hairStrength = 2f;

        /// <summary>
        /// Starts at zero, so a tile placed away from the origin counts as moving on its first
        /// frame.
        /// </summary>
        private Vector3 _lastHeroPosition;
        private bool _isMoving;

        private SpriteRenderer[] _spriteRenderer;
        /// <summary>
        /// Sorting orders as found in Awake, used every frame as each renderer's fixed base for the
        /// z offset.
        /// </summary>
        private int[] _sortingOrders;

        private IClusterable _clusterable;
        private int _moveState;
        private long _id;
        private bool _isQuitting;

        private void Awake()
        {
            _spriteRenderer = gameObject.GetComponentsInChildren<SpriteRenderer>(true);
            _sortingOrders = new int[_spriteRenderer.Length];
            for (int i = 0; i < _spriteRenderer.Length; i++)
            {
                _sortingOrders[i] = _spriteRenderer[i].sortingOrder;
            }
            _clusterable = GetComponentInParent<IClusterable>();
            _id = ((GameplayObject)_clusterable).Id;
            // Only tiles with a sad face are registered with the observer, which matches the
            // Changed subscription in OnEnable.
            if(_sadFace != null) PuzzleTilesObserver.Instance.AddIdToObserve(_id);
        }

        private void OnApplicationQuit()
        {
            _isQuitting = true;
        }

        private void OnDisable()
        {
            GameplayFrame gameplayFrame = GameplayFrame.Instance;
            // Once quitting has been flagged, unsubscribing is skipped, so no calls reach the
            // frame or the observer during shutdown.
            if (gameplayFrame == null || _clusterable == null || _isQuitting)
            {
                return;
            }

            gameplayFrame.BeatBasedActionManager.PuzzleTilesUpdateProgress -= BeatBasedActionManagerOnPuzzleTilesUpdateProgress;
            gameplayFrame.BeatBasedActionManager.FinishDecoStates -= UpdateHairVisibility;
            gameplayFrame.SnapshotManager.Restored -= UpdateHairVisibility;
            if (_sadFace != null)
            {
                PuzzleTilesObserver.Instance.Changed -= OnPuzzleTilesCountChanged;
            }
        }

        private void OnEnable()
        {
            GameplayFrame gameplayFrame = GameplayFrame.Instance;
            if (gameplayFrame == null || _clusterable == null)
            {
                return;
            }

            gameplayFrame.BeatBasedActionManager.PuzzleTilesUpdateProgress += BeatBasedActionManagerOnPuzzleTilesUpdateProgress;
            gameplayFrame.BeatBasedActionManager.FinishDecoStates += UpdateHairVisibility;
            gameplayFrame.SnapshotManager.Restored += UpdateHairVisibility;

            if (_sadFace != null)
            {
                PuzzleTilesObserver.Instance.Changed += OnPuzzleTilesCountChanged;
            }

            // Makes the hair match the board as soon as the tile is enabled instead of waiting for
            // the next FinishDecoStates or Restored event.
            UpdateHairVisibility();
        }

        private void LateUpdate()
        {
            Vector3 diff = ObserveMovement();

            if (!_isMoving)
            {
                // With _speed 1 this cosine completes a cycle every two seconds; the y term is
                // subtracted so height shrinks as width grows.
                float cos = Mathf.Cos(Mathf.PI * _speed * Time.time);
                _bodyRoot.localScale = new Vector3(_offsetScale.x + cos * _strength.x, _offsetScale.y - cos * _strength.y, 1);
                _faceShape.localScale = new Vector3(_faceShapeOffsetScale.x + cos * _strength.x * _faceShapeStrength, _faceShapeOffsetScale.y - cos * _strength.y * _faceShapeStrength, 1);

                if (_hair.gameObject.activeInHierarchy)
                {
                    cos = Mathf.Cos(Mathf.PI * _speed * (Time.time + _hairTimeOffset));
                    _hair.localScale = new Vector3(1 + cos * _strength.x * _hairStrength, 1 - cos * _strength.y * _hairStrength, 1);
                }
            }

            _faceShape.position = _body.position + (Vector3)_faceShapeOffset;
            if (_sadFace == null || _face.gameObject.activeSelf)
            {
                _face.position = _body.position - _body.localPosition;
            }
            else
            {
                _sadFace.position = _body.position - _body.localPosition;
            }

            if (_clusterable?.Cell == null)
            {
                return;
            }

            // Movement that is more vertical than horizontal pushes every renderer one extra unit;
            // e.g. order 3 on a vertical move gives the cell offset minus 0.3, 0.8 and 1, i.e.
            // minus 2.1.
            float sortingOffset = Mathf.Abs(diff.y) > Mathf.Abs(diff.x) ? 1f : 0;
            for (int i = 0; i < _spriteRenderer.Length; i++)
            {
                float zOffset = _clusterable.Cell.ToZOffset() - _sortingOrders[i] * 0.1f - 0.8f - sortingOffset;
                _spriteRenderer[i].SortWithOffset(zOffset);
            }
        }

        private void BeatBasedActionManagerOnPuzzleTilesUpdateProgress(float progress)
        {
            // Progress below 0.85 maps to state 1, and anything from 0.85 up, such as 0.9, maps to
            // state 2.
            _moveState = progress < 0.85f ? 1 : 2;
        }

        private Vector3 ObserveMovement()
        {
            Vector3 diff = Vector3.zero;
            Vector3 newPosition = transform.position;

            // Any change of position counts as movement, and the returned delta is the full
            // displacement since last frame; an unchanged position returns zero and ends the
            // moving state.
            if (_lastHeroPosition != newPosition)
            {
                if (!_isMoving)
                {
                    _isMoving = true;
                }

                diff = newPosition - _lastHeroPosition;
            }
            else if (_isMoving)
            {
                _isMoving = false;
            }

            _lastHeroPosition = newPosition;
            return diff;
        }

        private void UpdateHairVisibility()
        {
            if (_hair.gameObject.activeInHierarchy)
            {
                // Active hair is hidden only when the tile belongs to a cluster and the cell above
                // holds a sticky block; inactive hair comes back in every other case.
                if(_clusterable.Cluster == null || !(_clusterable.Cell.Up?.Occupant?.Behaviour is StickyBlock)) return;

                _hair.gameObject.SetActive(false);
            }
            else if(_clusterable.Cluster == null || !(_clusterable.Cell.Up?.Occupant?.Behaviour is StickyBlock))
            {
                _hair.gameObject.SetActive(true);
            }
        }

        private void OnPuzzleTilesCountChanged(long id, int count)
        {
            if (id != _id)
            {
                return;
            }

            // A count of 2 or more shows the normal face, and 0 or 1 shows the sad face, so only
            // one of the two is turned on.
            _face.gameObject.SetActiveSafe(count > 1);
            _sadFace.gameObject.SetActiveSafe(count < 2);
        }
    }
}
