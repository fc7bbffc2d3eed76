/*
 * Draws one ice block tile: it colours the block by cluster, picks edge and corner sprites from
 * same-cluster neighbours, keeps its renderers layered by sorting order and z, animates small
 * sparkles, and shakes the block while a puzzle tile waits to spawn. OnEnable runs UpdateModel,
 * registers with a shared hidden BlinkUpdateProxy that flashes every registered block in step, and
 * subscribes to gameplay events that re-run UpdateModel; OnDisable undoes this. LateUpdate either
 * follows the background of the same-cluster block below or re-sorts from the cell's z offset
 * while the block moves. Later methods read the state Awake caches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Game.Scripts.Audio;
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.PuzzleSystem;
using Assets.Utilities.Types.Extensions;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Assets.Game.Scripts.Visual.Models
{
    public class IceBlockModel : MonoBehaviour
    {
        /// <summary>
        /// One hidden object is shared by all blocks. After a 5 s wait it plays a 0.125 s flash on
        /// every registered component, then waits again.
        /// </summary>
        private class BlinkUpdateProxy : MonoBehaviour
        {
            /// <summary>
            /// Resting shine alpha. The flash adds it to its ramp, and Awake and OnDisable reset
            /// the shine to it.
            /// </summary>
            public static float AlphaOffset = 0.09f;
            private static BlinkUpdateProxy _updateProxy;

            public static void Add(BlinkComponent component)
            {
                if (component == null)
                {
                    return;
                }

                // Created lazily on the first Add and hidden from hierarchy and inspector; a
                // Remove before any Add does nothing.
                if (_updateProxy == null)
                {
                    _updateProxy = new GameObject(nameof(BlinkUpdateProxy)).AddComponent<BlinkUpdateProxy>();
                    _updateProxy.gameObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
                }

                _updateProxy._blinkComponents.Add(component);
            }

            public static void Remove(BlinkComponent component)
            {
                if (_updateProxy == null || component == null)
                {
                    return;
                }

                _updateProxy._blinkComponents.Remove(component);
            }

            private List<BlinkComponent> _blinkComponents = new List<BlinkComponent>(16);
            private bool _waiting = true;
            private float _delay = 5f;

            private float _t;

            private void OnDisable()
            {
                // Clears the static only if it points at this instance, so the next Add builds a
                // new proxy.
                if (_updateProxy == this)
                {
                    _updateProxy = null;
                }
            }

            private void LateUpdate()
            {
                // The frame that ends the wait only resets _t, so the flash starts on the
                // following frame.
                if (_waiting)
                {
                    _delay -= Time.deltaTime;
                    if (_delay > 0)
                    {
                        return;
                    }

                    _t = 0f;
                    _waiting = false;
                    return;
                }

                _t += Time.deltaTime;
                // f runs from 0 to 1 over 0.125 s. On the frame it reaches 1 it is forced back to
                // 0, so that frame writes the resting colours and an alpha of 0.09. For example,
                // _t 0.1 gives f 0.8, a shine alpha of 0.89 and white renderers.
                float f = _t / 0.125f;
                bool done = f >= 1f;
                if (done)
                {
                    f = 0f;
                }

                for (int i = 0; i < _blinkComponents.Count; i++)
                {
                    BlinkComponent component = _blinkComponents[i];
                    component.HighlightsColor.a = Mathf.Clamp01(f + AlphaOffset);
                    component.Highlights.color = component.HighlightsColor;

                    // Past the halfway point of the flash the background, icon and blend element
                    // turn white; otherwise they get their stored colours. The blend element is
                    // touched only while active.
                    component.Background.color = f > 0.5f ? Color.white : component.BackgroundColor;
                    if (component.Icon != null)
                    {
                        component.Icon.color = f > 0.5f ? Color.white : component.IconColor;
                    }

                    if (component.BackgroundQuadBlendElement.gameObject.activeInHierarchy)
                    {
                        component.BackgroundQuadBlendElement.color =
                            f > 0.5f ? Color.white : component.BackgroundColor;
                    }
                }

                if (!done)
                {
                    return;
                }

                _delay = 5f;
                _waiting = true;
            }
        }

        /// <summary>
        /// The renderers one block hands to the proxy, with the colours to restore between flashes.
        /// </summary>
        private class BlinkComponent
        {
            public SpriteRenderer Highlights;
            public SpriteRenderer Background;
            public SpriteRenderer BackgroundQuadBlendElement;
            public SpriteRenderer Icon;
            public Color HighlightsColor;
            public Color BackgroundColor;
            public Color IconColor;
        }

        [SerializeField] private DecoGrassTileSetup _decoGrassTileSetup;
        [SerializeField] private IceBlockModelSetup _blockModelSetup;

        [Header("Renderer")] [SerializeField] private SpriteRenderer _background;
        [SerializeField] private SpriteRenderer _backgroundQuadBlendElement;
        [SerializeField] private SpriteRenderer _upBase;
        [SerializeField] private SpriteRenderer _upExtension;
        [SerializeField] private SpriteRenderer _downBase;
        [SerializeField] private SpriteRenderer _downExtension;
        [SerializeField] private SpriteRenderer _leftBase;
        [SerializeField] private SpriteRenderer _leftExtension;
        [SerializeField] private SpriteRenderer _rightBase;
        [SerializeField] private SpriteRenderer _rightExtension;
        [SerializeField] private SpriteRenderer _shine;
        [SerializeField] private SpriteRenderer _icon;
        /// <summary>
        /// Each sparkle has per-index state in _time, _delay and _scale, and those arrays exist
        /// only when this array is non-empty.
        /// </summary>
        [SerializeField] private Transform[] _sparkles;

        [Header("Audio")] [SerializeField] private SoundEffect _shakeSoundEffect;

        private IceBlock _iceBlock;
        private BlinkComponent _blinkComponent;
        /// <summary>
        /// Background of the same-cluster block directly below, set by UpdateModel. While set, this
        /// block's layers follow it instead of its own cell.
        /// </summary>
        private SpriteRenderer _sortingReference;
        /// <summary>
        /// Last sorting order copied from _sortingReference. int.MaxValue means no reference is
        /// currently being followed.
        /// </summary>
        private int _lastReferenceSortingOrder;
        private int[] _sortingOrderOffsets;
        private Vector3 _lastPosition;
        /// <summary>
        /// 0 when settled; 1 or 2 when a final plain SortSprites is still owed. The progress
        /// handler sets 2 at 85% progress or more.
        /// </summary>
        private int _moveState;
        private float[] _time;
        private float[] _delay;
        private float[] _scale;
        private int _sortingOrderRange;

        private Sprite _short;
        private Sprite _long;
        private Sprite _straight;
        private Sprite _inner;
        private Sprite _outer;
        private Color _iconColor;

        /// <summary>
        /// Set at the end of OnEnable and cleared in OnDisable; while false, UpdateModel skips its
        /// reset branch.
        /// </summary>
        private bool _initialized;

        private void Awake()
        {
            if (_decoGrassTileSetup == null)
            {
                Debug.LogWarning("DecoGrassTileSetup is null!", this);
                return;
            }

            if (_blockModelSetup == null)
            {
                Debug.LogWarning("IceBlockModelSetup is null!", this);
                return;
            }

            _iceBlock = GetComponentInParent<IceBlock>();

            _sortingOrderRange = _decoGrassTileSetup.SortingOrderRange;
            _short = _blockModelSetup.Short;
            _long = _blockModelSetup.Long;
            _straight = _blockModelSetup.Straight;
            _inner = _blockModelSetup.Inner;
            _outer = _blockModelSetup.Outer;
            if (_icon != null)
            {
                _iconColor = _icon.color;
            }

            // Cluster id 0 gets a colour-only id from position: x 3 and y 4 give round(|7 - 1000|)
            // = 993. UpdateModel still sees the block's own id of 0 and leaves the borders alone.
            int clusterId = _iceBlock.ClusterId;
            if (clusterId == 0)
            {
                clusterId = Mathf.RoundToInt(Mathf.Abs(transform.position.x + transform.position.y - 1000));
            }

            _background.color = _blockModelSetup.GetColor(clusterId);

            // The shine rests at the proxy's alpha offset, the same value each flash leaves it at.
            Color sparkeColor = _shine.color;
            sparkeColor.a = BlinkUpdateProxy.AlphaOffset;
            _shine.color = sparkeColor;

            // Colours are taken after the cluster colour is applied, so flashes restore that
            // colour.
            _blinkComponent = new BlinkComponent
            {
                Background = _background,
                BackgroundQuadBlendElement = _backgroundQuadBlendElement,
                Highlights = _shine,
                Icon = _icon,
                BackgroundColor = _background.color,
                HighlightsColor = _shine.color,
                IconColor = _icon != null ? _iconColor : Color.clear,
            };

            if (_sparkles.Length == 0)
            {
                return;
            }
            
            _time = new float[_sparkles.Length];
            _delay = new float[_sparkles.Length];
            _scale = new float[_sparkles.Length];

            for (int index = 0; index < _delay.Length; index++)
            {
                // Staggered by index, so sparkle 2 waits 2.5 to 3 s; the same formula is used when
                // a sparkle finishes.
                _delay[index] = index + UnityEngine.Random.Range(0.5f, 1f);
            }
        }

        private void OnDestroy()
        {
            _blinkComponent.Background = null;
            _blinkComponent.BackgroundQuadBlendElement = null;
            _blinkComponent.Highlights = null;
        }

        private void OnDisable()
        {
            // A stale neighbour is not followed; the UpdateModel call in OnEnable sets the
            // reference again.
            _sortingReference = null;
            _initialized = false;

            GameplayFrame.Instance.BeatBasedActionManager.FinishDecoStates -= UpdateModel;
            GameplayFrame.Instance.SnapshotManager.Restored -= UpdateModel;

            // Leaving the proxy mid-flash could keep a bright shine and a white background, so
            // both are put back to resting values.
            if (_shine != null)
            {
                BlinkUpdateProxy.Remove(_blinkComponent);

                Color c = _shine.color;
                c.a = BlinkUpdateProxy.AlphaOffset;
                _shine.color = c;
            }

            if (_blinkComponent != null)
            {
                _blinkComponent.Background.color = _blinkComponent.BackgroundColor;
            }

            if (_iceBlock?.Cell == null)
            {
                return;
            }

            GameplayFrame.Instance.BeatBasedActionManager.PuzzleTilesUpdateProgress -=
                BeatBasedActionManagerOnPuzzleTilesUpdateProgress;

            // Stops the Shake coroutine and snaps the block back, so a disable during a wobble
            // does not leave it offset.
            if (_iceBlock.HasPuzzleTileToSpawn)
            {
                StopAllCoroutines();
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
            }
        }

        /// <summary>
        /// Anchors the background to the cell's z offset minus 0.8 and any motion offset. The other
        /// renderers are then layered on the background's resulting order and z: borders and icon
        /// one order up and 0.01 lower z, shine two up and 0.02 lower.
        /// </summary>
        private void SortSprites(float motionOffset = 0f)
        {
            float zOffset = _iceBlock.Cell.ToZOffset() - 0.8f - motionOffset;
            _background.SortWithOffset(zOffset);

            _backgroundQuadBlendElement.SortWithOffset(zOffset);

            int sortingOrderReferenz = _background.sortingOrder;
            float zReferenz = _background.transform.position.z;
            SortSprite(_upBase, sortingOrderReferenz + 1, zReferenz - 0.01f);
            SortSprite(_upExtension, sortingOrderReferenz + 1, zReferenz - 0.01f);
            SortSprite(_downBase, sortingOrderReferenz + 1, zReferenz - 0.01f);
            SortSprite(_downExtension, sortingOrderReferenz + 1, zReferenz - 0.01f);
            SortSprite(_leftBase, sortingOrderReferenz + 1, zReferenz - 0.01f);
            SortSprite(_leftExtension, sortingOrderReferenz + 1, zReferenz - 0.01f);
            SortSprite(_rightBase, sortingOrderReferenz + 1, zReferenz - 0.01f);
            SortSprite(_rightExtension, sortingOrderReferenz + 1, zReferenz - 0.01f);
            SortSprite(_shine, sortingOrderReferenz + 2, zReferenz - 0.02f);
            if (_icon != null)
            {
                SortSprite(_icon, sortingOrderReferenz + 1, zReferenz - 0.01f);
            }
        }

        /// <summary>
        /// Sets only z and sorting order; x and y stay as they are.
        /// </summary>
        private void SortSprite(SpriteRenderer target, int sortingOrderReferenz, float zReferenz)
        {
            Vector3 p = target.transform.position;
            p.z = zReferenz;
            target.transform.position = p;
            target.sortingOrder = sortingOrderReferenz;
        }

        /// <summary>
        /// Same layering as the other overload, but anchored to a given order and z, which
        /// LateUpdate uses to follow the block below.
        /// </summary>
        private void SortSprites(int sortingOrderReferenz, float zReferenz)
        {
            SortSprite(_background, sortingOrderReferenz, zReferenz);
            SortSprite(_backgroundQuadBlendElement, sortingOrderReferenz, zReferenz);
            SortSprite(_upBase, sortingOrderReferenz + 1, zReferenz - 0.01f);
            SortSprite(_upExtension, sortingOrderReferenz + 1, zReferenz - 0.01f);
            SortSprite(_downBase, sortingOrderReferenz + 1, zReferenz - 0.01f);
            SortSprite(_downExtension, sortingOrderReferenz + 1, zReferenz - 0.01f);
            SortSprite(_leftBase, sortingOrderReferenz + 1, zReferenz - 0.01f);
            SortSprite(_leftExtension, sortingOrderReferenz + 1, zReferenz - 0.01f);
            SortSprite(_rightBase, sortingOrderReferenz + 1, zReferenz - 0.01f);
            SortSprite(_rightExtension, sortingOrderReferenz + 1, zReferenz - 0.01f);
            SortSprite(_shine, sortingOrderReferenz + 2, zReferenz - 0.02f);
            if (_icon != null)
            {
                SortSprite(_icon, sortingOrderReferenz + 1, zReferenz - 0.01f);
            }
        }

        private void OnEnable()
        {
            // The sentinel makes LateUpdate re-sort on the first frame it follows a reference.
            _lastReferenceSortingOrder = int.MaxValue;

            // Runs before _initialized is set, so a block with no cluster still goes through
            // UpdateBorder here rather than ResetBorder.
            UpdateModel();

            if (_shine != null)
            {
                BlinkUpdateProxy.Add(_blinkComponent);
            }

            GameplayFrame.Instance.SnapshotManager.Restored += UpdateModel;
            GameplayFrame.Instance.BeatBasedActionManager.FinishDecoStates += UpdateModel;

            _initialized = true;

            // Without a cell there is no z offset to sort by, no progress subscription and no
            // shake.
            if (_iceBlock?.Cell == null)
            {
                return;
            }

            SortSprites();
            GameplayFrame.Instance.BeatBasedActionManager.PuzzleTilesUpdateProgress +=
                BeatBasedActionManagerOnPuzzleTilesUpdateProgress;
            if (_iceBlock.HasPuzzleTileToSpawn)
            {
                StartCoroutine(Shake());
            }
        }

        private void LateUpdate()
        {
            if (_iceBlock == null)
            {
                return;
            }

            // While following a neighbour, re-sort only when that neighbour's sorting order
            // changes.
            if (_sortingReference != null)
            {
                if (_lastReferenceSortingOrder != _sortingReference.sortingOrder)
                {
                    _lastReferenceSortingOrder = _sortingReference.sortingOrder;
                    SortSprites(_lastReferenceSortingOrder, _sortingReference.transform.position.z);
                }
            }
            else
            {
                // Having just stopped following a neighbour owes one plain sort, unless the
                // progress handler has already set 2.
                if (_lastReferenceSortingOrder != int.MaxValue && _moveState < 2)
                {
                    _moveState = 1;
                }

                _lastReferenceSortingOrder = int.MaxValue;

                Vector3 currentPosition = transform.position;
                if (_lastPosition != currentPosition)
                {
                    if (_moveState == 0)
                    {
                        _moveState = 1;
                    }

                    Vector3 diff = currentPosition - _lastPosition;
                    // Mostly vertical motion pulls z one unit lower while moving. A step of (0.1,
                    // -0.3) gives offset 1, and a step of (0.3, 0.1) gives 0.
                    float offset = Mathf.Abs(diff.y) > Mathf.Abs(diff.x) ? 1f : 0f;
                    SortSprites(offset);
                }
                else if (_moveState > 0)
                {
                    SortSprites();
                    _moveState = 0;
                }

                _lastPosition = currentPosition;
            }

            if (_sparkles.Length == 0)
            {
                return;
            }

            for (int index = 0; index < _sparkles.Length; index++)
            {
                // A sparkle grows and shrinks over 0.5 s as sin(t * pi) times its rolled peak.
                // With a peak of 0.4 it measures 0.4 at t 0.5 and about 0 at t 1.
                if (_time[index] < 0.5f)
                {
                    _time[index] += Time.deltaTime;
                    float t = _time[index] / 0.5f;
                    if (t >= 1f)
                    {
                        // At the end the sparkle is hidden and a new delay starts. _time stays at
                        // or above 0.5, so the following frames count that delay down.
                        _sparkles[index].gameObject.SetActive(false);
                        _delay[index] = index + UnityEngine.Random.Range(0.5f, 1f);

                        t = 1f;
                    }

                    float scale = Mathf.Sin(t * Mathf.PI) * _scale[index];
                    _sparkles[index].localScale = new Vector3(scale, scale, 1);
                }
                else
                {
                    _delay[index] -= Time.deltaTime;
                    if (_delay[index] < 0)
                    {
                        _sparkles[index].localScale = Vector3.zero;
                        // Respawns at scale 0 with a rotation of 0 or 90 degrees, since the
                        // integer Range excludes 2. Its position falls within half a unit of the
                        // centre on x and y.
                        _sparkles[index].localRotation =
                            Quaternion.AngleAxis(UnityEngine.Random.Range(0, 2) * 90, Vector3.forward);
                        _sparkles[index].localPosition = new Vector3(UnityEngine.Random.Range(-0.5f, 0.5f),
                            UnityEngine.Random.Range(-0.5f, 0.5f));
                        _sparkles[index].gameObject.SetActive(true);
                        _time[index] = 0f;
                        _scale[index] = UnityEngine.Random.Range(0.25f, 0.5f);
                    }
                }
            }
        }

        private void BeatBasedActionManagerOnPuzzleTilesUpdateProgress(float progress)
        {
            // State 2 keeps LateUpdate from lowering the state to 1 when a neighbour is dropped.
            // Either non-zero value still ends in one plain re-sort once the block is still.
            _moveState = progress < 0.85f ? 1 : 2;
        }

        /// <summary>
        /// Rebuilds the borders, the blend element and the sorting reference from neighbouring
        /// cells. An id of 0 leaves all of them as they are.
        /// </summary>
        private void UpdateModel()
        {
            _sortingReference = null;

            int clusterId = _iceBlock.ClusterId;
            if (clusterId == 0)
            {
                return;
            }

            // After enable, a block without a cluster is drawn as a lone block with a full outer
            // outline.
            if (_initialized && _iceBlock.Cluster == null)
            {
                ResetBorder();
                return;
            }

            // Each call rotates the view clockwise: the edge being drawn acts as up, the next side
            // counter-clockwise as left, the diagonal between them as left-up, and the next side
            // clockwise as right. For the right edge these are Right, Up, Up.Right and Down.
            UpdateBorder(_iceBlock.Cell.Up, _iceBlock.Cell.Left, _iceBlock.Cell.Left?.Up, _iceBlock.Cell.Right,
                _upBase, _upExtension, _iceBlock.Cluster, clusterId);
            UpdateBorder(_iceBlock.Cell.Right, _iceBlock.Cell.Up, _iceBlock.Cell.Up?.Right, _iceBlock.Cell.Down,
                _rightBase, _rightExtension, _iceBlock.Cluster, clusterId);
            UpdateBorder(_iceBlock.Cell.Down, _iceBlock.Cell.Right, _iceBlock.Cell.Right?.Down, _iceBlock.Cell.Left,
                _downBase, _downExtension, _iceBlock.Cluster, clusterId);
            UpdateBorder(_iceBlock.Cell.Left, _iceBlock.Cell.Down, _iceBlock.Cell.Down?.Left, _iceBlock.Cell.Up,
                _leftBase, _leftExtension, _iceBlock.Cluster, clusterId);

            UpdateQuadBlendElement(_iceBlock.Cell.Right, _iceBlock.Cell.Up, _iceBlock.Cell.Up?.Right,
                _iceBlock.Cluster, clusterId);

            // If the block below is in the same cluster, LateUpdate makes this block follow its
            // background's order and z.
            if (_iceBlock.Cell.Down?.Occupant is IceBlock ice && clusterId == ice.ClusterId)
            {
                _sortingReference = ice.GetComponentInChildren<IceBlockModel>()._background;
            }
        }

        /// <summary>
        /// Lone-block outline: each edge gets a short base and an outer extension, and the quad
        /// blend element is hidden.
        /// </summary>
        private void ResetBorder()
        {
            _upBase.gameObject.SetActive(true);
            _upBase.sprite = _short;
            _upExtension.gameObject.SetActive(true);
            _upExtension.sprite = _outer;

            _rightBase.gameObject.SetActive(true);
            _rightBase.sprite = _short;
            _rightExtension.gameObject.SetActive(true);
            _rightExtension.sprite = _outer;

            _downBase.gameObject.SetActive(true);
            _downBase.sprite = _short;
            _downExtension.gameObject.SetActive(true);
            _downExtension.sprite = _outer;

            _leftBase.gameObject.SetActive(true);
            _leftBase.sprite = _short;
            _leftExtension.gameObject.SetActive(true);
            _leftExtension.sprite = _outer;

            if (_backgroundQuadBlendElement.gameObject.activeInHierarchy)
            {
                _backgroundQuadBlendElement.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Shows the blend element only when all three given cells, here Right, Up and Up.Right,
        /// hold obstacles with the same Cluster and ClusterId. A null cell or a non-Obstacle
        /// occupant fails the test.
        /// </summary>
        private void UpdateQuadBlendElement(Cell upCell, Cell leftCell, Cell leftUpCell, Cluster cluster,
            int clusterId)
        {
            if (upCell?.Occupant is Obstacle upCellObstacle && upCellObstacle.Cluster == cluster &&
                upCellObstacle.ClusterId == clusterId)
            {
                if (leftCell?.Occupant is Obstacle leftCellObstacle && leftCellObstacle.Cluster == cluster &&
                    leftCellObstacle.ClusterId == clusterId)
                {
                    if (leftUpCell?.Occupant is Obstacle leftUpObstacle && leftUpObstacle.Cluster == cluster &&
                        leftUpObstacle.ClusterId == clusterId)
                    {
                        if (!_backgroundQuadBlendElement.gameObject.activeInHierarchy)
                        {
                            _backgroundQuadBlendElement.gameObject.SetActive(true);
                        }

                        return;
                    }
                }
            }

            if (_backgroundQuadBlendElement.gameObject.activeInHierarchy)
            {
                _backgroundQuadBlendElement.gameObject.SetActive(false);
            }
        }

        private void UpdateBorder(Cell upCell, Cell leftCell, Cell leftUpCell, Cell rightCell, SpriteRenderer srBase,
            SpriteRenderer srExtension, Cluster cluster, int clusterId)
        {
            // A same-cluster neighbour on this edge's side makes the edge interior, so both of its
            // sprites are hidden.
            if (upCell?.Occupant is Obstacle upCellObstacle && upCellObstacle.Cluster == cluster &&
                upCellObstacle.ClusterId == clusterId)
            {
                srBase.gameObject.SetActive(false);
                srExtension.gameObject.SetActive(false);
                return;
            }

            // The extension is inner when left and left-up are both in the cluster, straight when
            // only left is, and outer otherwise. The base is long when right is in the cluster.
            // For example, left in cluster with left-up and right empty gives a straight extension
            // and a short base.
            if (leftCell?.Occupant is Obstacle leftCellObstacle && leftCellObstacle.Cluster == cluster &&
                leftCellObstacle.ClusterId == clusterId)
            {
                if (leftUpCell?.Occupant is Obstacle leftUpObstacle && leftUpObstacle.Cluster == cluster &&
                    leftUpObstacle.ClusterId == clusterId)
                {
                    srExtension.sprite = _inner;
                }
                else
                {
                    srExtension.sprite = _straight;
                }
            }
            else
            {
                srExtension.sprite = _outer;
            }

            if (rightCell?.Occupant is Obstacle rightCellObstacle && rightCellObstacle.Cluster == cluster &&
                rightCellObstacle.ClusterId == clusterId)
            {
                srBase.sprite = _long;
            }
            else
            {
                srBase.sprite = _short;
            }

            srBase.gameObject.SetActive(true);
            srExtension.gameObject.SetActive(true);
        }

        /// <summary>
        /// Repeats until stopped: waits 1.5 to 4.5 s, plays the optional sound, then wobbles for
        /// 0.3 s.
        /// </summary>
        private IEnumerator Shake()
        {
            while (true)
            {
                yield return new WaitForSeconds(Random.Range(1.5f, 4.5f));

                if (_shakeSoundEffect != null)
                {
                    _shakeSoundEffect.Play();
                }

                float duration = 0.3f,
                    t = 0f;

                while (t < duration)
                {
                    t += Time.deltaTime;
                    float f = t / duration;

                    // The last step snaps back to rest instead of using the curve.
                    if (f >= 1f)
                    {
                        transform.localPosition = Vector3.zero;
                        transform.localRotation = Quaternion.identity;
                    }
                    else
                    {
                        // Two full oscillations damped by (f - 1)^2 at 0.1 scale: f 0.125 gives 1
                        // * 0.1 * 0.766 = 0.077, moving x by 0.077, lifting y by 0.077 and
                        // rotating -7.7 degrees. y uses the absolute value, so the block only
                        // lifts.
                        float offset = Mathf.Sin(f * Mathf.PI * 4f) * 0.1f * (f - 1f) * (f - 1f);
                        transform.localPosition = new Vector3(offset, Mathf.Abs(offset), 0f);
                        transform.localRotation = Quaternion.AngleAxis(offset * -100, Vector3.forward);
                    }

                    yield return new WaitForEndOfFrame();
                }
            }
        }
    }
}
