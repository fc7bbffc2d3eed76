/*
 * Drives one puzzle spot on a map: how it looks in each state, its number labels, the flowers
 * shown once it is finished, and link objects to the spots it depends on. Init fills the labels
 * and builds the sway arrays. The State setter switches visuals, plays sounds and transition
 * effects, and registers the spot with a shared hidden UpdateProxy. That proxy's LateUpdate sways
 * finished spots and cycles the hue of ready star spots. Until FinishInit sets _initialized, state
 * changes make no sound or animation and the proxy skips the spot; ReInitState uses the same flag
 * to change state silently.
 */
using System;
using System.Collections.Generic;
using Assets.Game.Scripts.Audio;
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.Visual.Effects;
using Assets.Utilities.Attributes;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.UI
{
    [RequireComponent(typeof(Collider2D))]
    [DisallowMultipleComponent]
    public class MapSpot : MonoBehaviour
    {
        public enum MapSpotState : int
        {
            Hidden,
            LockedByDependency,
            Ready,
            Finished
        }
        
        /// <summary>
        /// Shared by all spots and created by the first Awake, so every spot that needs per-frame
        /// animation is driven from one list instead of its own Update.
        /// </summary>
        private static UpdateProxy _updateProxy;
        
        [SerializeField] private FlowerCollection _flowerCollection;
        
        [SerializeField] private GameObject _ready;
        [SerializeField] private SpriteRenderer _readyInnerSpot;
        [SerializeField] private SpriteRenderer _readyOuterSpot;
        [SerializeField] private SpriteRenderer _readySpecialStar;
        [SerializeField] private GameObject _finished;
        
        [SerializeField] private UintSpriteLabel[] _labels;
        [SerializeField] private SpriteRenderer[] _flowers;
        [SerializeField] private Transform[] _groupOneToAnimate;
        [SerializeField] private float _groupTwoTimeOffset;
        [SerializeField] private Transform[] _groupTwoToAnimate;

        [SerializeField] private float _animationSpeed;
        [SerializeField] private float _windStrength;
        
        [SerializeField] private PuzzleDependencyLink _dependencyLinkPrefab;
        
        [SerializeField] private Color _readyColor = Color.yellow;
        [SerializeField] private Color _bonusColor = Color.magenta;
        [SerializeField] private Color _lockedByDependencyColor = Color.gray;
        [SerializeField] private float _selectionMultiplier = 1.5f;
        
        [Header("Animations")]
        [SerializeField, Assets.Utilities.Attributes.Min(0.01f)] private float _appearDuration;
        [SerializeField] private AnimationCurve _appearScaleOverTime;
        
        [Header("Sound Effects")]
        [SerializeField] private SoundEffect _unlockedSoundEffect;
        [SerializeField] private SoundEffect _finishedSoundEffect;
        
        private long _puzzleId;
        private Collider2D _collider;
        
        private MapSpotState _state;
        
        /// <summary>
        /// Link objects keyed by the spot they point to, so each target gets at most one link; the
        /// dictionary is created on the first AddDependencyLinkTo.
        /// </summary>
        private Dictionary<MapSpot, GameObject> _dependencies;

        /// <summary>
        /// Init merges both animation groups into this array; _times and _angles run parallel to it
        /// and hold each transform's sine phase and its rest z angle.
        /// </summary>
        private Transform[] _toAnimate;
        private float[] _times;
        private float[] _angles;

        /// <summary>
        /// Sway boost set on selection or on finishing; LateUpdate adds it to the phase step and to
        /// the amplitude, then decays it toward zero.
        /// </summary>
        private float _speedAndStrengthMultiplier;
        private bool _starPuzzle;
        /// <summary>
        /// HSV of the spot color for star puzzles; only the hue advances, which cycles the inner
        /// spot color.
        /// </summary>
        private float _h, _s, _v;
        private Color _spotColor;
		private bool _initialized;
        
        public long PuzzleId => _puzzleId;

        public Collider2D Collider => _collider;

        private class UpdateProxy : MonoBehaviour
        {
            public List<MapSpot> List = new List<MapSpot>(128);

            private int _skipFlag;

            private void Awake()
            {
                name = nameof(UpdateProxy);
                // The object is hidden in the hierarchy and the inspector, is not saved, and
                // survives scene loads, so it stays valid for the static reference that points to
                // it.
                hideFlags = HideFlags.HideAndDontSave | HideFlags.HideInInspector;
                DontDestroyOnLoad(gameObject);
            }

            /// <summary>
            /// Only half of all finished-spot transforms are animated each frame. flip counts every
            /// transform across all spots, and _skipFlag alternates between 0 and 1 per frame, so
            /// even-numbered transforms update on one frame and odd-numbered ones on the next.
            /// </summary>
            private void LateUpdate()
            {
                var flip = 0;
                for (int index = 0; index < List.Count; index++)
                {
                    var spot = List[index];
                    
                    // A spot can be added to the list before FinishInit sets the flag, and its
                    // arrays come from Init, so spots that are not yet initialized are skipped.
                    if (!spot._initialized)
                        continue;
                    
                    if (spot._state == MapSpotState.Finished)
                    {
                        for (int counter = 0; counter < spot._toAnimate.Length; counter++)
                        {
                            if (flip % 2 == _skipFlag)
                            {
                                spot._times[counter] += Time.deltaTime + spot._speedAndStrengthMultiplier;

                                // Rest angle plus a sine sway; with a multiplier of 0 the
                                // amplitude is plain _windStrength, and a boost of 1 doubles it.
                                var angle = spot._angles[counter]
                                            + Mathf.Sin(spot._times[counter] * spot._animationSpeed) *
                                            spot._windStrength * (1 + spot._speedAndStrengthMultiplier);
                                spot._toAnimate[counter].localRotation = Quaternion.AngleAxis(angle, Vector3.forward);
                            }

                            flip++;
                        }

                        // Exponential decay of the boost: at 60 fps the factor is about 0.967 per
                        // frame, which halves the boost in roughly 0.35 s; the clamp keeps a long
                        // frame from making it negative.
                        spot._speedAndStrengthMultiplier *= Mathf.Clamp01(1f - Time.deltaTime * 2f);
                    }
                    else if (spot._state == MapSpotState.Ready && spot._starPuzzle)
                    {
                        // Hue advances by elapsed seconds and wraps at 1, so one full color cycle
                        // takes a second; saturation and value stay 0.1 below the base color.
                        spot._h += Time.deltaTime;
                        if (spot._h > 1)
                            spot._h -= 1;
                        spot._readyInnerSpot.color = Color.HSVToRGB(spot._h, spot._s - 0.1f, spot._v - 0.1f);
                    }
                }

                _skipFlag = 1 - _skipFlag;
            }
        }
        
        public MapSpotState State
        {
            get => _state;
            set
            {
                // Flower sprites are chosen from the puzzle's color flags before the switch below
                // shows the finished object.
                if (value == MapSpotState.Finished)
                {
                    IList<long> puzzleTileIds = null;
                    var flags = GameplayFrame.Instance.Player.GetFlags(_puzzleId);
                    PuzzleTileIdToColorFlagMap.Instance.ToPuzzleTileIds(flags, ref puzzleTileIds);

                    // With no tile ids or no collection, every flower is hidden.
                    if (puzzleTileIds == null || puzzleTileIds.Count == 0  || _flowerCollection == null)
                    {
                        for (int index = 0; index < _flowers.Length; index++)
                            _flowers[index].gameObject.SetActiveSafe(false);
                    }
                    else
                    {
                        // One id uses both variants of its entry; two ids take variant 0 of the
                        // first and variant 1 of the second; three or more fill three flowers from
                        // the first three ids.
                        if (puzzleTileIds.Count == 1)
                        {
                            var flowers = _flowerCollection.Get(puzzleTileIds[0]);
                            _flowers[0].sprite = flowers[0];
                            _flowers[1].sprite = flowers[1];
                        }
                        else if (puzzleTileIds.Count == 2)
                        {
                            _flowers[0].sprite = _flowerCollection.Get(puzzleTileIds[0])[0];
                            _flowers[1].sprite = _flowerCollection.Get(puzzleTileIds[1])[1];
                        }
                        else
                        {
                            _flowers[0].sprite = _flowerCollection.Get(puzzleTileIds[0])[0];
                            _flowers[1].sprite = _flowerCollection.Get(puzzleTileIds[1])[1];
                            _flowers[2].sprite = _flowerCollection.Get(puzzleTileIds[2])[1];
                        }

                        _flowers[0].gameObject.SetActiveSafe(true);
                        _flowers[1].gameObject.SetActiveSafe(true);
                        // The third flower is shown only when there are exactly three ids.
                        _flowers[2].gameObject.SetActiveSafe(puzzleTileIds.Count == 3);
                    }
                }
                
                switch (value)
                {
                    case MapSpotState.Hidden:
                        gameObject.SetActiveSafe(false);
                        break;
                    case MapSpotState.LockedByDependency:
                        _readyOuterSpot.color = _lockedByDependencyColor;
                        _readyInnerSpot.color = _lockedByDependencyColor;
                        
                        _ready.gameObject.SetActiveSafe(true);
                        _finished.gameObject.SetActiveSafe(false);
                        gameObject.SetActiveSafe(true);
                        
                        if (_initialized)
                        {
                            _unlockedSoundEffect?.Play();
                        }
                        break;
                    case MapSpotState.Ready:
                        _readyOuterSpot.color = Color.white;
                        _readyInnerSpot.color = _spotColor;
                        
                        // The unlock sound plays only if the ready visuals were not already
                        // showing, so going from locked to Ready or setting Ready again plays no
                        // second sound.
                        if (_initialized 
                            && !_ready.gameObject.activeInHierarchy)
                        {
                            _unlockedSoundEffect?.Play();
                        }

                        _ready.gameObject.SetActiveSafe(true);
                        _finished.gameObject.SetActiveSafe(false);
                        gameObject.SetActiveSafe(true);
                        break;
                    case MapSpotState.Finished:
                        _ready.gameObject.SetActiveSafe(false);
                        _finished.gameObject.SetActiveSafe(true);
                        gameObject.SetActiveSafe(true);

                        if (_initialized)
                        {
                            _finishedSoundEffect?.Play();
                        }
                        break;
                }

                // The star marker is switched on for star puzzles whatever the state.
                if (_starPuzzle)
                    _readySpecialStar.gameObject.SetActiveSafe(true);

                // Registers the spot with the proxy once it needs per-frame animation; the
                // Contains check keeps it from being added twice.
                if ((value == MapSpotState.Ready && _starPuzzle)
                    || value == MapSpotState.Finished)
                {
                    if (!_updateProxy.List.Contains(this))
                        _updateProxy.List.Add(this);
                }

                // Transition effects compare the old _state with the new value, so _state must be
                // assigned only after this block.
                if (_initialized)
                {
                    if (_state == MapSpotState.Hidden
                        && (value == MapSpotState.Ready || value == MapSpotState.LockedByDependency)
                        || _state == MapSpotState.LockedByDependency && value == MapSpotState.Ready)
                    {
                        // Turns the ready visual about the X axis by the curve value times 90
                        // degrees over _appearDuration: a value of 1 leaves it edge-on and 0
                        // leaves it unrotated.
                        this.ExecuteOverTime(f =>
                        {
                            var evaluated = _appearScaleOverTime.Evaluate(f);
                            _ready.transform.localRotation = Quaternion.AngleAxis(evaluated * 90f, Vector3.right);
                        }, _appearDuration);
                    }
                    else if (_state == MapSpotState.Ready && value == MapSpotState.Finished)
                    {
                        // This boost is larger than the one from plain selection: with
                        // _selectionMultiplier at 1.5, the finished spot starts swaying with a
                        // boost of 2.1.
                        _speedAndStrengthMultiplier = _selectionMultiplier * 1.4f;
                        EffectsCollection.Instance.PlayPuzzleFinishedEffect(_finished.transform.position + Vector3.back);
                    }
                }

                _state = value;
            }
        }

        /// <summary>
        /// Repeated calls before FinishInit overwrite the setup; after FinishInit they are ignored.
        /// </summary>
        public void Init(long puzzleId, int order, bool bonusPuzzle)
        {
            if (_initialized)
                return;
            
            _puzzleId = puzzleId;
            _spotColor = bonusPuzzle ? _bonusColor : _readyColor;
            
            // A negative order marks a star puzzle: the label shows its absolute value divided by
            // ten and floored, so -25 gives 2.
            if (order < 0)
            {
                order = Mathf.FloorToInt(Mathf.Abs(order) / 10f);
                for (int index = 0; index < _labels.Length; index++)
                    _labels[index].Value = (uint)order;
                _starPuzzle = true;

                if (_starPuzzle)
                    Color.RGBToHSV(_spotColor, out _h, out _s, out _v);
            }
            else
            {
                for (int index = 0; index < _labels.Length; index++)
                    _labels[index].Value = (uint)order;
            }

            _toAnimate = new Transform[_groupOneToAnimate.Length + _groupTwoToAnimate.Length];
            _times = new float[_toAnimate.Length];
            _angles = new float[_toAnimate.Length];

            // Seeding the phase from world x + y makes spots at different positions sway out of
            // step; group two gets an extra offset so it lags group one.
            for (int counter = 0; counter < _groupOneToAnimate.Length; counter++)
            {
                _toAnimate[counter] = _groupOneToAnimate[counter];
                _times[counter] = transform.position.x + transform.position.y;
                // The authored z rotation is stored so the sway oscillates around the pose set in
                // the prefab.
                _angles[counter] = _groupOneToAnimate[counter].localRotation.eulerAngles.z;
            }

            var firstGroupLength = _groupOneToAnimate.Length;

            for (int counter = 0; counter < _groupTwoToAnimate.Length; counter++)
            {
                int index = counter + firstGroupLength;
                _toAnimate[index] = _groupTwoToAnimate[counter];
                _times[index] = transform.position.x + transform.position.y + _groupTwoTimeOffset;
                _angles[index] = _groupTwoToAnimate[counter].localRotation.eulerAngles.z;
            }
        }

        /// <summary>
        /// Enables sounds, transition effects and proxy animation for this spot, and makes later
        /// Init calls no-ops.
        /// </summary>
        public void FinishInit()
        {
            _initialized = true;
        }

        public void AddDependencyLinkTo(MapSpot targetSpot)
        {
            if (_dependencies == null)
                _dependencies = new Dictionary<MapSpot, GameObject>(4);
            
            if (_dependencies.ContainsKey(targetSpot))
                return;

            // The link is spawned under this spot's parent and placed between the two spot
            // positions.
            _dependencies[targetSpot] = CreateDependencyLinkTo(targetSpot);
        }

        public void RemoveDependencyLinkTo(MapSpot targetSpot)
        {
            if (_dependencies == null || _dependencies.Count == 0)
                return;

            if (!_dependencies.ContainsKey(targetSpot))
                return;
            
            // The link object is destroyed before its entry is dropped, so it does not stay in the
            // scene.
            Destroy(_dependencies[targetSpot]);
            _dependencies.Remove(targetSpot);
        }

        public void HaveBeenChosen()
        {
            // Starts a sway boost that the proxy then decays.
            _speedAndStrengthMultiplier = _selectionMultiplier;
        }

        public void ReInitState(MapSpotState state)
        {
            // Clearing the flag applies the state without sound, flip animation or finish effect;
            // the flag is restored afterwards.
            _initialized = false;
            State = state;
            _initialized = true;
        }

        private void Awake()
        {
            _collider = GetComponent<Collider2D>();

            // The first spot to wake creates the shared proxy on its own GameObject, and later
            // spots reuse it through the static field.
            if (_updateProxy == null)
                _updateProxy = new GameObject().AddComponent<UpdateProxy>();
        }

        private GameObject CreateDependencyLinkTo(MapSpot spot)
        {
            var obj = Instantiate(_dependencyLinkPrefab.gameObject, transform.parent);
            obj.GetComponent<PuzzleDependencyLink>().Place(transform.position, spot.transform.position);
            return obj; 
        }
    }
}
