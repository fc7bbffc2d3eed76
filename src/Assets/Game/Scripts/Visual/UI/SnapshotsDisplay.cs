/*
 * Draws the snapshot stack on the left edge of the camera view and animates it in step with the
 * SnapshotManager. Start subscribes to the global managers once they are awake and builds the card
 * list when the SnapshotsRenderer is ready. Cards form a ring indexed by snapshot Version modulo
 * MaxNumberOfSnapshots. Created, Restored and Cleared events place, remove or reset cards, and
 * beat progress eases cards toward their targets. Show and Hide slide a background panel, and
 * camera zoom changes reposition and rescale the whole display.
 */
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.PuzzleSystem;
using Assets.Game.Scripts.Visual.Effects;
using Assets.Utilities.Pool;
using Assets.Utilities.Types.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Game.Scripts.Visual.UI
{
    [DisallowMultipleComponent]
    public class SnapshotsDisplay : MonoBehaviour
    {
        [Header("Stack")]
        [SerializeField]
        private SnapshotItem _snapshotItem;
        [SerializeField]
        private SnapshotRemovedAtTheTopAnimation _snapshotRemovedAtTheTopAnimation;
        [SerializeField]
        private SnapshotRemovedAtTheBottomAnimation _snapshotRemovedAtTheBottomAnimation;
        /// <summary>
        /// Vertical spacing between cards in local units; together with MaxNumberOfSnapshots it
        /// also fixes the stack height used for the background and the collider.
        /// </summary>
        [SerializeField]
        private float _distanceBetweenSnapshots = 0.25f;
        [SerializeField]
        private Vector3 _snapshotScale = new Vector3(0.8f, 0.8f, 1f);
        [SerializeField]
        private Vector3 _snapshotAppearScale = new Vector3(1.5f, 1.5f, 1f);
        [SerializeField]
        private Vector3 _offset = new Vector3(0f, 0f, 0f);
        [SerializeField]
        private int _referenceOrthographicSize = 4;
        /// <summary>
        /// When set, the zoom factor divides by _referenceOrthographicSize instead of the camera's
        /// own default size.
        /// </summary>
        [SerializeField]
        private bool _useReferenceOrthographicSize;

        [Header("Background")]
        [SerializeField]
        private SpriteRenderer _stackBackground;
        [SerializeField]
        private float _stackBackgroundYOffset;
        [SerializeField]
        private float _stackBackgroundAdditionalHeight;
        [SerializeField]
        private float _stackBackgroundFadeDuration;

        private BoxCollider2D _boxCollider2D;
        private CustomButton _customButton;
        private SnapshotManager _snapshotManager;
        private List<ItemWrapper> _items;
        private Camera _mainCamera;
        /// <summary>
        /// Active orthographic size over the default or reference size. It is 0 until UpdateOffset
        /// first runs.
        /// </summary>
        private float _zoomScale;
        /// <summary>
        /// World x of the background when slid out of view and when shown; both are recomputed on
        /// every zoom change.
        /// </summary>
        private float _xHidden;
        private float _xVisible;
        private GameObjectsPool _snapshotRemovedAtTheTopAnimationPool;
        private GameObjectsPool _snapshotRemovedAtTheBottomAnimationPool;

        private bool _isVisible = false;

        /// <summary>
        /// Only slides the background in; cards appear as later Created events arrive.
        /// </summary>
        public void Show()
        {
            if(_isVisible)
            {
                return;
            }

            StartCoroutine(FadeBackGround(_xHidden, _xVisible));
            _isVisible = true;
        }

        public void Hide()
        {
            if(!_isVisible)
            {
                return;
            }

            // Each active card is handed to a top-removal effect and hidden, so the cards fly away
            // while their slots stay in _items for reuse.
            for(int i = 0; i < _items.Count; i++)
            {
                ItemWrapper itemWrapper = _items[i];
                if(!itemWrapper.Item.gameObject.activeInHierarchy)
                {
                    continue;
                }

                _snapshotRemovedAtTheTopAnimationPool.Get().GetComponent<SnapshotRemovedAtTheTopAnimation>().Play(itemWrapper.Item.Position, itemWrapper.Item.Angle);
                itemWrapper.Item.gameObject.SetActive(false);
            }

            StartCoroutine(FadeBackGround(_xVisible, _xHidden));
            _isVisible = false;
        }

        private void Awake()
        {
            // Expects both components on this object; clicks stay off until a puzzle loads.
            _boxCollider2D = GetComponent<BoxCollider2D>();
            _customButton = GetComponent<CustomButton>();
            _boxCollider2D.enabled = false;
            _customButton.enabled = false;

            // Each removal effect gets its own pool under this transform, so Play can be called on
            // fresh instances while earlier ones are still animating.
            _snapshotRemovedAtTheTopAnimationPool = new GameObjectsPool(_snapshotRemovedAtTheTopAnimation.gameObject, transform, 8);
            _snapshotRemovedAtTheBottomAnimationPool = new GameObjectsPool(_snapshotRemovedAtTheBottomAnimation.gameObject, transform, 8);
        }

        private void Start()
        {
            GameplayFrame gameplay = GameplayFrame.Instance;
            if(gameplay == null)
            {
                return;
            }

            // The callback gets the global behaviour, and the type test ignores anything that
            // isn't a SnapshotManager.
            gameplay.SnapshotManager.ExecuteIfAwaken(globalBehaviour =>
            {
                if(globalBehaviour is SnapshotManager snapshotManager)
                {
                    _snapshotManager = snapshotManager;
                    _snapshotManager.Created += SnapshotManagerOnCreated;
                    _snapshotManager.Restored += SnapshotManagerOnRestored;
                    _snapshotManager.Cleared += SnapshotManagerOnCleared;

                    SnapshotsRenderer snapshotsRenderer = SnapshotsRenderer.Instance;
                    // Cards are built now if the renderer is ready, and otherwise when it raises
                    // Initialized.
                    if(snapshotsRenderer.IsInitialized)
                    {
                        Init(snapshotsRenderer);
                        return;
                    }
                    snapshotsRenderer.Initialized += Init;
                }
            });

            gameplay.BeatBasedActionManager.ExecuteIfAwaken(globalBehaviour =>
            {
                if(globalBehaviour is BeatBasedActionManager beatBasedActionManager)
                {
                    // move snapshot items smoothly towards their destinations
                    beatBasedActionManager.PuzzleTilesUpdateProgress += OnPuzzleTilesUpdateProgress;
                }
            });

            gameplay.PuzzleManager.ExecuteIfAwaken(globalBehaviour =>
            {
                if(globalBehaviour is PuzzleManager puzzleManager)
                {
                    // Loading a puzzle enables the click area and the background; unloading
                    // disables them again.
                    puzzleManager.PuzzleLoaded += puzzle =>
                    {
                        _boxCollider2D.enabled = true;
                        _customButton.enabled = true;
                        _stackBackground.gameObject.SetActiveSafe(true);
                    };

                    puzzleManager.PuzzleUnloaded += () =>
                    {
                        _boxCollider2D.enabled = false;
                        _customButton.enabled = false;
                        _stackBackground.gameObject.SetActiveSafe(false);
                    };
                }
            });

            // Position and scale are only set when CameraDirector reports an orthographic size
            // change; this method never calls UpdateOffset.
            _mainCamera = Camera.main;
            CameraDirector cameraDirector = _mainCamera.GetComponent<CameraDirector>();
            if(cameraDirector != null)
            {
                cameraDirector.OrthographicSizeChanged += UpdateOffset;
            }
            _stackBackground.gameObject.SetActiveSafe(false);
        }

        /// <summary>
        /// Called with beat progress. Each card moves and scales by a fraction of its remaining
        /// distance to its target, so repeated calls approach the target, and a progress of 1 lands
        /// on it. Only the first MaxNumberOfSnapshots slots are moved.
        /// </summary>
        private void OnPuzzleTilesUpdateProgress(float progress)
        {
            if(!_isVisible)
            {
                return;
            }

            int size = _snapshotManager.MaxNumberOfSnapshots;
            for(int i = 0; i < size; i++)
            {
                _items[i].Item.Position = Vector3.Lerp(_items[i].Item.Position, _items[i].Position + _items[i].PositionVariation, progress);
                _items[i].Item.Scale = Vector3.Lerp(_items[i].Item.Scale, _snapshotScale, progress);
            }
        }

        /// <summary>
        /// The scene's template card becomes slot 0 and is hidden. Clones under the same parent
        /// fill slots up to MaxPossibleNumberOfSnapshots, and SnapshotsRenderer.Apply receives each
        /// card with its index.
        /// </summary>
        private void Init(SnapshotsRenderer snapshotsRenderer)
        {
            int count = _snapshotManager.MaxPossibleNumberOfSnapshots;

            _snapshotItem.gameObject.SetActiveSafe(false);
            _items = new List<ItemWrapper>(count)
            {
                new ItemWrapper
                {
                    Item = _snapshotItem,
                },
            };
            snapshotsRenderer.Apply(0, _items[0].Item);

            for(int i = 1; i < count; i++)
            {
                SnapshotItem item = Instantiate(_snapshotItem.gameObject, _snapshotItem.transform.parent).GetComponent<SnapshotItem>();
                snapshotsRenderer.Apply(i, item);
                _items.Add(new ItemWrapper
                {
                    Item = item,
                });
            }
        }

        /// <summary>
        /// Worked example: with a maximum of 5 and Version 7 after creation, the new snapshot is
        /// version 6. It takes slot 6 % 5 = 1 and tilts positively, because 6 is even.
        /// </summary>
        private void SnapshotManagerOnCreated()
        {
            if(!_isVisible)
            {
                return;
            }

            int maxSnapshots = _snapshotManager.MaxNumberOfSnapshots;
            int lastAddedSnapshotVersion = _snapshotManager.Version - 1;
            int newItemIndex = lastAddedSnapshotVersion % maxSnapshots;
            int signX = lastAddedSnapshotVersion % 2 == 0 ? 1 : -1;
            ItemWrapper lastAddedItem = _items[newItemIndex];

            // remove bottom one
            if(_snapshotManager.SnapshotsCount == maxSnapshots)
            {
                // In a full ring the oldest card occupies the slot the new card is about to take,
                // so its current pose is given to the falling effect first.
                ItemWrapper lowestItem = _items[(newItemIndex - maxSnapshots).Mod(maxSnapshots)];
                _snapshotRemovedAtTheBottomAnimationPool.Get().GetComponent<SnapshotRemovedAtTheBottomAnimation>().Play(lowestItem.Item.Position, lowestItem.Item.Angle);
            }

            // update y
            float y = _snapshotManager.SnapshotsCount - 1;
            // Walks back from the newest slot through max slots and gives each a lower target.
            // With 3 snapshots, the newest gets 2 spacings, then 1, then 0, and the two empty
            // slots get -1 and -2.
            for(int i = newItemIndex; i > newItemIndex - maxSnapshots; i--)
            {
                _items[i.Mod(maxSnapshots)].Position = new Vector3(0f, y * _distanceBetweenSnapshots, 0f);
                y--;
            }

            // Random jitter of up to 0.1 in x and y is kept in the wrapper, so beat updates ease
            // toward the jittered target.
            lastAddedItem.PositionVariation = new Vector3(UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f), 0f);
            Vector3 position = lastAddedItem.Position + lastAddedItem.PositionVariation;
            // The new card starts one spacing above its target at the larger appear scale; later
            // beat updates bring it down and shrink it.
            lastAddedItem.Item.Position = position + new Vector3(0f, _distanceBetweenSnapshots, 0f);
            lastAddedItem.Item.Scale = _snapshotAppearScale;
            // Tilt direction alternates with version parity, and the size of the tilt is random
            // between 0 and 15 degrees.
            lastAddedItem.Item.Angle = signX * UnityEngine.Random.Range(0f, 15f);
            lastAddedItem.Item.gameObject.SetActiveSafe(true);

            // The particle position is the parent's world position plus the local target times
            // _zoomScale, matching the uniform scale set in UpdateOffset and ignoring rotation.
            Vector3 worldPosition = lastAddedItem.Item.transform.parent.position + (position * _zoomScale);
            EffectsCollection.Instance.PlaySnapshotAppearParticlesEffect(worldPosition, _zoomScale);
        }

        /// <summary>
        /// Version here addresses the slot of the snapshot just restored. With Version 6 and a
        /// maximum of 5, slot 1 flies off and is reset and hidden, and slot 0 becomes the top card.
        /// </summary>
        private void SnapshotManagerOnRestored()
        {
            if(!_isVisible)
            {
                return;
            }

            int index = _snapshotManager.Version % _snapshotManager.MaxNumberOfSnapshots;
            ItemWrapper itemWrapper = _items[index];
            _snapshotRemovedAtTheTopAnimationPool.Get().GetComponent<SnapshotRemovedAtTheTopAnimation>().Play(itemWrapper.Item.Position, itemWrapper.Item.Angle);
            itemWrapper.Item.Position = Vector3.zero;
            itemWrapper.Item.Scale = _snapshotScale;
            itemWrapper.Item.Angle = 0f;
            itemWrapper.Item.gameObject.SetActiveSafe(false);

            // The new top card is snapped to the resting scale, in case it was still shrinking
            // from its appear scale.
            if(_snapshotManager.SnapshotsCount > 0)
            {
                index = (_snapshotManager.Version - 1) % _snapshotManager.MaxNumberOfSnapshots;
                _items[index].Item.Scale = _snapshotScale;
            }
        }

        /// <summary>
        /// Every card in the list is reset without animation, and this happens even while the
        /// display is hidden.
        /// </summary>
        private void SnapshotManagerOnCleared()
        {
            for(int i = 0; i < _items.Count; i++)
            {
                ItemWrapper itemWrapper = _items[i];
                itemWrapper.Item.Position = Vector3.zero;
                itemWrapper.Item.Scale = _snapshotScale;
                itemWrapper.Item.Angle = 0f;
                itemWrapper.Item.gameObject.SetActiveSafe(false);
            }
        }

        private void UpdateOffset(float activeOrthographicSize, float defaultOrthographicSize)
        {
            if(_useReferenceOrthographicSize)
            {
                defaultOrthographicSize = _referenceOrthographicSize;
            }

            // Worked example: an active size of 5 over a default of 4 gives a zoom of 1.25.
            _zoomScale = activeOrthographicSize / defaultOrthographicSize;
            // Orthographic size is half the view height, so this is half the view width: 5 / 1080
            // * 1920 ≈ 8.89 units.
            float halfHorizontalSize = activeOrthographicSize / Screen.height * Screen.width;
            // Half the stack height in local units: 0.25 * 5 / 2 = 0.625.
            float halfVerticalSize = _distanceBetweenSnapshots * _snapshotManager.MaxNumberOfSnapshots / 2f;
            Vector3 cameraPosition = _mainCamera.transform.position;
            Vector3 backGroundStartPosition = new Vector3(cameraPosition.x - halfHorizontalSize, cameraPosition.y - (halfVerticalSize * _zoomScale), 0f);

            // Anchors the display at the view's left edge, with the stack centred vertically on
            // the camera and _offset scaled by the zoom.
            transform.position = (_offset * _zoomScale) + (backGroundStartPosition);

            if(_boxCollider2D != null)
            {
                // The collider is in local space, so it is not scaled here; it spans the stack
                // height, shifted to cancel _offset's vertical part.
                _boxCollider2D.offset = new Vector2(0f, halfVerticalSize - _offset.y);
                _boxCollider2D.size = new Vector2(0.8f, halfVerticalSize * 2f);
            }

            transform.localScale = new Vector3(_zoomScale, _zoomScale, 1f);

            backGroundStartPosition.y -= _stackBackgroundYOffset;
            _xVisible = backGroundStartPosition.x;
            // The hidden position is 1.6 units left of the visible one, scaled by the zoom.
            _xHidden = backGroundStartPosition.x - _zoomScale * 1.6f;
            // The background is always placed at the hidden x, and Show slides it in from there.
            backGroundStartPosition.x = _xHidden;
            _stackBackground.transform.position = backGroundStartPosition;

            Vector2 backgroundSize = _stackBackground.size;
            // The background covers the full stack height plus an extra margin.
            backgroundSize.y = halfVerticalSize * 2f + _stackBackgroundAdditionalHeight;
            _stackBackground.size = backgroundSize;
        }

        /// <summary>
        /// Moves only the background's x. With a zero duration the loop never runs and the
        /// background stays where it is.
        /// </summary>
        private IEnumerator FadeBackGround(float xFrom, float xTo)
        {
            float t = 0f;
            while (t < _stackBackgroundFadeDuration)
            {
                t += Time.deltaTime;

                float tNormalized = t / _stackBackgroundFadeDuration;
                if (tNormalized > 1f)
                {
                    tNormalized = 1f;
                }

                // Equals 3t² - 2t³: t = 0.25 gives 0.15625 and t = 0.5 gives 0.5.
                float progress = -tNormalized * tNormalized * (2f * tNormalized - 3f);   // smooth step
                Vector3 position = _stackBackground.transform.position;
                position.x = Mathf.Lerp(xFrom, xTo, progress);
                _stackBackground.transform.position = position;

                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// A reference type, so changes made through _items[i] persist. Position is the card's
        /// resting target and PositionVariation is its random jitter.
        /// </summary>
        private class ItemWrapper
        {
            public SnapshotItem Item;
            public Vector3 Position;
            public Vector3 PositionVariation;
        }
    }
}
