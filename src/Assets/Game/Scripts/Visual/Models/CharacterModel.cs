/*
 * Drives a puzzle character's sprite rig. Each frame it detects movement from the transform's
 * position, squashes and stretches the model along that motion, and steps a named animation state
 * made of keyframes that pose a fixed list of sprite renderers and an eye. States switch between
 * Move, Idle and Sleep based on that movement, on the parent tile joining or leaving a cluster,
 * and on tile progress reports. Playback blends from the last reached keyframe into the current
 * one. Awake links every keyframe's sprite entries to the renderers by index and builds a
 * parent-child tree from the transform hierarchy, so parents are posed before their children. The
 * model also registers with the snapshot manager so its animation bookkeeping can be captured and
 * restored.
 */
using System;
using System.Collections.Generic;
using Assets.Game.Scripts.GameLogic;
using Assets.Utilities.Pool;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.Models
{
	/// <summary>
	/// A single model per object; as an IEntityState it hands its animation fields to the snapshot
	/// manager through CreateSnapshot.
	/// </summary>
	[DisallowMultipleComponent]
	public class CharacterModel : MonoBehaviour, IEntityState
	{
		[SerializeField]
		private SpriteRenderer _grabbed;

		[SerializeField]
		private SpriteRenderer _normal;

		[SerializeField]
		private Eye _eye;

		[SerializeField]
		private AnimatedStateNames _initialState;

		[SerializeField]
		private Transform _sleepIndicatorRoot;

		/// <summary>
		/// Speed in units per second at which the squash and stretch reaches full effect; faster
		/// motion is clamped to it.
		/// </summary>
		[SerializeField]
		private float _maxDistance = 0.5f;

		/// <summary>
		/// Largest scale change added along the movement axis at full speed; half of it is taken
		/// off the other axis.
		/// </summary>
		[SerializeField]
		private float _strength = 0.25f;

		/// <summary>
		/// Integer bounds in seconds for the idle time before sleeping; UnityEngine.Random.Range
		/// with ints excludes the upper bound, so the defaults give 1 to 9 seconds.
		/// </summary>
		[SerializeField]
		private int _sleepDelayMin = 1;

		[SerializeField]
		private int _sleepDelayMax = 10;

		/// <summary>
		/// Found above this object in Awake; when null, the progress subscription and the cluster
		/// checks are skipped.
		/// </summary>
		private PuzzleTile _puzzleTile;
		private bool _partOfACluster;
		/// <summary>
		/// Facing sign, +1 or -1, multiplied into the x scale while squashing; it changes only when
		/// movement starts with a non-zero x step.
		/// </summary>
		private float _xDirection = 1.0f;

		private AnimatedStateNames _currentState;

		/// <summary>
		/// Raised when a non-looping state plays past its last keyframe; the empty default handler
		/// lets Invoke run without a null check.
		/// </summary>
		public static event Action<CharacterModel, AnimatedStateNames> Finished = (model, animation) => { };

		public AnimatedStateNames CurrentState
		{
			get => _currentState;

			// The setter only rewinds the new state's playback without applying a pose, so
			// _lastKeyFrame still holds the previous state's pose and the first keyframe of the
			// new state blends out of it.
			set
			{
				if(value != AnimatedStateNames.Sleep)
				{
					// Any non-sleep state rerolls the idle countdown, so sleep only follows an
					// unbroken stretch of stillness.
					_remainingTimeUntilSleep = UnityEngine.Random.Range(_sleepDelayMin, _sleepDelayMax);

					// Waking from Sleep sets the eyelid state to 1 before the new state's
					// keyframes take over.
					if(_currentState == AnimatedStateNames.Sleep)
					{
						_eye.SetEyelidState(1f);
					}
				}

				_currentState = value;
				// _states is indexed by the enum value, so its inspector order must match
				// AnimatedStateNames.
				_state = _states[(int)_currentState];
				_state.Reset();
				UpdateSleepIndicator();
			}
		}

		private AnimatedState _state;
		/// <summary>
		/// Keyframe the current pose is blended from; set by Reset(model, idx) and each time Update
		/// moves past a keyframe.
		/// </summary>
		private KeyFrame _lastKeyFrame;
		private Vector3 _lastPosition;
		private bool _isMoving;
		private bool _isScaling;
		private float _remainingTimeUntilSleep;
		/// <summary>
		/// Fetched once in Awake from the pool named "SleepIndicator", so PoolManager.Instance must
		/// exist by then.
		/// </summary>
		private GameObjectsPool _sleepIndicatorPool;
		private GameObject _sleepIndicator;

		[SerializeField]
		private List<AnimatedState> _states;
        
		/// <summary>
		/// Renderers posed by the keyframes; entry i pairs with sprite state i of every keyframe.
		/// </summary>
		[SerializeField]
		private List<SpriteRenderer> _spriteRenderer;

		[SerializeField]
		private KeyFrame _initialKeyFrame;

		/// <summary>
		/// Builds the per-keyframe renderer links and trees once; every Apply and LerpFrom through
		/// the tree relies on them.
		/// </summary>
		private void Awake()
		{
			_puzzleTile = GetComponentInParent<PuzzleTile>();
			_partOfACluster = false;

			for(int i = 0; i < _states.Count; ++i)
			{
				_states[i].CreateUpdateTree(this);
			}

			_sleepIndicatorPool = PoolManager.Instance["SleepIndicator"];
		}

		/// <summary>
		/// The initial state is set on the field rather than the property, so no eyelid change or
		/// sleep indicator happens, and keyframe 1 (clamped) is applied at once.
		/// </summary>
		private void OnEnable()
		{
			transform.localScale = Vector3.one;
			_lastPosition = transform.position;
			_remainingTimeUntilSleep = UnityEngine.Random.Range(_sleepDelayMin, _sleepDelayMax);

			if(_puzzleTile != null)
			{
				// Only a model under a tile follows tile progress; OnDisable removes the same
				// handler.
				GameplayFrame.Instance.BeatBasedActionManager.PuzzleTilesUpdateProgress += OnPuzzleTilesUpdateProgress;
			}

			_currentState = _initialState;
			_state = _states[(int)_currentState];
			_state.Reset(this, 1);
			// Registration lasts while enabled; OnDisable removes it before anything else.
			GameplayFrame.Instance.SnapshotManager.Add(this);
		}

		private void OnDisable()
		{
			GameplayFrame.Instance.SnapshotManager.Remove(this);

			if(_puzzleTile != null)
			{
				GameplayFrame.Instance.BeatBasedActionManager.PuzzleTilesUpdateProgress -= OnPuzzleTilesUpdateProgress;
			}

			// A held sleep indicator is handed back through IStorable.Store and the reference
			// dropped, so a later Sleep fetches a fresh one.
			if(_sleepIndicator != null)
			{
				_sleepIndicator.GetComponent<IStorable>().Store();
				_sleepIndicator = null;
			}
		}

		/// <summary>
		/// Runs after other scripts have moved the transform this frame, so any change in position
		/// since the previous LateUpdate counts as movement.
		/// </summary>
		private void LateUpdate()
		{
			bool wasMoving = _isMoving;
			_isMoving = _lastPosition != transform.position;

			Vector2 normalizedDirection = Vector2.zero;
			float magnitude = 0.0f;

			if(_isMoving)
			{
				// Facing and the Move state are chosen only on the frame movement starts; a purely
				// vertical start keeps the previous facing.
				if(!wasMoving)
				{
					float xDirection = transform.position.x - _lastPosition.x;
                    
					if(xDirection < 0)
					{
						_xDirection = -1f;
					}
					else if(xDirection > 0)
					{
						_xDirection = 1f;
					}
                    
					CurrentState = AnimatedStateNames.Move;
					_isScaling = true;
				}

				// Casting to Vector2 drops z. Speed is step length over deltaTime, capped at
				// _maxDistance and scaled to 0..1: a 0.005 step in 0.02 s is 0.25 units per
				// second, giving 0.5 with the default cap of 0.5.
				Vector2 direction = transform.position - _lastPosition;
				normalizedDirection = direction.normalized;
				magnitude = Mathf.Min(direction.magnitude / Time.deltaTime, _maxDistance) / _maxDistance;
			}
			else if(_remainingTimeUntilSleep > 0)
			{
				_remainingTimeUntilSleep -= UnityEngine.Time.deltaTime;
			}
			else if(_currentState != AnimatedStateNames.Sleep)
			{
				CurrentState = AnimatedStateNames.Sleep;
			}

			if(_isScaling)
			{
				float sx = Mathf.Abs(normalizedDirection.x * magnitude) * _strength;
				float sy = Mathf.Abs(normalizedDirection.y * magnitude) * _strength;

				// Example: moving right at full speed with strength 0.25 gives sx 0.25 and sy 0,
				// so the scale becomes 1.25 by 0.875. On the first still frame direction and
				// magnitude are zero, so the scale returns to (±1, 1) while keeping the facing.
				float sidewaysBlend = 1f + sx - sy * 0.5f;
				float verticalBlend = 1f + sy - sx * 0.5f;

				transform.localScale = new Vector3(sidewaysBlend * _xDirection, verticalBlend, transform.localScale.z);

				// Scaling stays on while moving and for exactly one still frame, which undoes the
				// squash.
				_isScaling = _isMoving;
			}

			// Stored before animating so the next frame compares against this frame's position.
			_lastPosition = transform.position;
			Animate();

			if(_puzzleTile == null)
			{
				return;
			}

			// When the tile enters or leaves a cluster, the grabbed and normal renderers swap and
			// the state resets to Idle; keyframe recording through UpdateKeyFrame stores these two
			// without active-state override, so playback leaves their visibility to this check.
			bool hasCluster = _puzzleTile.Cluster != null;

			if(hasCluster != _partOfACluster)
			{
				_grabbed.gameObject.SetActive(hasCluster);
				_normal.gameObject.SetActive(!hasCluster);
				CurrentState = AnimatedStateNames.Idle;
			}

			_partOfACluster = hasCluster;
		}

		/// <summary>
		/// Near the end of tile progress (above 0.99) while still in Move, the model drops straight
		/// to Idle: Idle's keyframe 1 (clamped) is applied at once and the sleep timer rerolls.
		/// Because the property is bypassed, the sleep indicator is not updated.
		/// </summary>
		private void OnPuzzleTilesUpdateProgress(float progress)
		{
			if(_isMoving && progress > 0.99f && _currentState == AnimatedStateNames.Move)
			{
				_currentState = AnimatedStateNames.Idle;
				_state = _states[(int)_currentState];
				_state.Reset(this, 1);
				_remainingTimeUntilSleep = UnityEngine.Random.Range(_sleepDelayMin, _sleepDelayMax);
			}
		}

		/// <summary>
		/// Holds at most one indicator: entering Sleep fetches one and places it at
		/// _sleepIndicatorRoot, showing it after 1.5 seconds; any other state returns it.
		/// </summary>
		private void UpdateSleepIndicator()
		{
			if(_currentState == AnimatedStateNames.Sleep)
			{
				if(_sleepIndicator != null)
				{
					return;
				}

				_sleepIndicator = _sleepIndicatorPool.Get(false);
				_sleepIndicator.transform.position = _sleepIndicatorRoot.position;
                
				// The field is checked again inside the callback because the model may have woken,
				// and released the indicator, before the delay ends.
				this.ExecuteWithDelay(() =>
				{
					if(_sleepIndicator != null)
					{
						_sleepIndicator.SetActive(true);
					}
				}, 1.5f);
			}
			else
			{
				if(_sleepIndicator != null)
				{
					_sleepIndicator.GetComponent<IStorable>().Store();
					_sleepIndicator = null;
				}
			}
		}

		private void Animate()
		{
			_state.Update(this);
		}

		/// <summary>
		/// Reuses an existing snapshot object of this type by overwriting its fields; a null or
		/// different snapshot is replaced with a new one through the ref parameter.
		/// </summary>
		public void CreateSnapshot(ref IEntityStateSnapshot snapshot)
		{
			if(snapshot is CharacterModelSnapshot characterModelSnapshot)
			{
				characterModelSnapshot.CharacterModel = this;
				characterModelSnapshot.PartOfACluster = _partOfACluster;
				characterModelSnapshot.CurrentState = _currentState;
				characterModelSnapshot.LastPosition = _lastPosition;
				characterModelSnapshot.XDirection = _xDirection;
				characterModelSnapshot.RemainingTimeUntilSleep = _remainingTimeUntilSleep;
			}
			else
			{
				snapshot = new CharacterModelSnapshot(this);
			}
		}

		/// <summary>
		/// Holds one model's animation bookkeeping, not its pose; Restore rebuilds the pose from
		/// the stored state's keyframe.
		/// </summary>
		private class CharacterModelSnapshot : IEntityStateSnapshot
		{
			public CharacterModel CharacterModel;
			public bool PartOfACluster;
			public AnimatedStateNames CurrentState;
			public Vector3 LastPosition;
			public float XDirection;
			public float RemainingTimeUntilSleep;

			public CharacterModelSnapshot(CharacterModel model)
			{
				CharacterModel = model;
				PartOfACluster = model._partOfACluster;
				CurrentState = model._currentState;
				LastPosition = model._lastPosition;
				XDirection = model._xDirection;
				RemainingTimeUntilSleep = model._remainingTimeUntilSleep;
			}

			public void Clear()
			{
				// Drops the model reference and returns every field to its default.
				CharacterModel = null;
				PartOfACluster = false;
				CurrentState = AnimatedStateNames.Idle;
				LastPosition = Vector3.zero;
				XDirection = 1.0f;
				RemainingTimeUntilSleep = 0.0f;
			}

			/// <summary>
			/// Toggles the grabbed and normal renderers only when the stored flag differs, then
			/// restarts the stored state from keyframe 1 (clamped) so its pose is reapplied.
			/// </summary>
			public void Restore(Action<IEntityState> hasChanged)
			{
				if(CharacterModel._partOfACluster != PartOfACluster)
				{
					CharacterModel._grabbed.gameObject.SetActive(PartOfACluster);
					CharacterModel._normal.gameObject.SetActive(!PartOfACluster);
				}

				CharacterModel._partOfACluster = PartOfACluster;
				CharacterModel._currentState = CurrentState;
				CharacterModel._lastPosition = LastPosition;
				CharacterModel._xDirection = XDirection;
				CharacterModel._remainingTimeUntilSleep = RemainingTimeUntilSleep;
				CharacterModel._state = CharacterModel._states[(int)CurrentState];
				CharacterModel._state.Reset(CharacterModel, 1);
                
				// Making the x scale positive removes any mirroring; the restored _xDirection is
				// used again the next time movement scaling runs.
				Vector3 scale = CharacterModel.transform.localScale;
				scale.x = Mathf.Abs(scale.x);
				CharacterModel.transform.localScale = scale;
				CharacterModel.UpdateSleepIndicator();
			}
		}

		/// <summary>
		/// An animation clip: ordered keyframes plus one eye setup shared by all of them. A state
		/// with _inUse false or fewer than two keyframes never advances in Update.
		/// </summary>
		[Serializable]
		private class AnimatedState
		{
			[SerializeField]
			private bool _inUse;
            
			[SerializeField]
			private bool _loop;

			[SerializeField]
			private Eye.EyeSetup _eyeSetup;

			[SerializeField]
			private List<KeyFrame> _keyFrames;

			private float _time;
			private int _idx;

			public Eye.EyeSetup EyeSetup
			{
				get => _eyeSetup;
				set => _eyeSetup = value;
			}

			/// <summary>
			/// AddSprite and RemoveSpriteAtIndex keep every keyframe's sprite list aligned with the
			/// renderer list when a renderer is added or removed.
			/// </summary>
			public void AddSprite(SpriteRenderer spriteRenderer)
			{
				if(_keyFrames == null || _keyFrames.Count == 0)
				{
					return;
				}
                
				for(int i = 0; i < _keyFrames.Count; ++i)
				{
					_keyFrames[i].AddSprite(spriteRenderer);
				}
			}

			public void RemoveSpriteAtIndex(int idx)
			{
				if(_keyFrames == null || _keyFrames.Count == 0)
				{
					return;
				}
                
				for(int i = 0; i < _keyFrames.Count; ++i)
				{
					_keyFrames[i].RemoveSpriteAtIndex(idx);
				}
			}

			/// <summary>
			/// Rewinds playback only; with no keyframes nothing changes.
			/// </summary>
			public void Reset()
			{
				if(_keyFrames == null || _keyFrames.Count == 0)
				{
					return;
				}

				_time = 0.0f;
				_idx = 0;
			}

			/// <summary>
			/// Clamps the start index, so 1 on a one-keyframe state uses keyframe 0. The chosen
			/// keyframe is applied at once and becomes _lastKeyFrame while playback restarts at
			/// index 0, so with start 1 the next Update blends from keyframe 1 toward keyframe 0.
			/// </summary>
			public void Reset(CharacterModel model, int startKeyFrameIdx = 0)
			{
				if(_keyFrames == null || _keyFrames.Count == 0)
				{
					return;
				}

				_time = 0.0f;
				_idx = 0;
				KeyFrame keyFrame = _keyFrames[Mathf.Clamp(startKeyFrameIdx, 0, _keyFrames.Count - 1)];
				keyFrame.Apply();
				model._lastKeyFrame = keyFrame;
			}

			/// <summary>
			/// Gives each keyframe a back-link to this state, which EyeState follows to read the
			/// eye setup, and builds that keyframe's renderer tree.
			/// </summary>
			public void CreateUpdateTree(CharacterModel model)
			{
				if(_keyFrames == null || _keyFrames.Count == 0)
				{
					return;
				}

				for(int i = 0; i < _keyFrames.Count; ++i)
				{
					_keyFrames[i].AnimatedState = this;
					_keyFrames[i].CreateUpdateTree(model);
				}
			}

			/// <summary>
			/// Poses the renderers from one keyframe by list index rather than through the tree.
			/// </summary>
			public void ApplyKeyFrame(CharacterModel model, int idx)
			{
				if(_keyFrames == null || _keyFrames.Count == 0)
				{
					return;
				}

				if(idx < 0 || idx >= _keyFrames.Count)
				{
					Debug.LogWarning("Invalid key frame index", model);
					return;
				}

				KeyFrame.Apply(model._spriteRenderer, model._eye, _keyFrames[idx]);
			}

			/// <summary>
			/// Records the present renderers and eye into keyframe idx; the grabbed and normal
			/// renderers are stored without active-state override.
			/// </summary>
			public void UpdateKeyFrame(CharacterModel model, int idx)
			{
				InitKeyFramesList();
                
				if(idx < 0 || idx >= _keyFrames.Count)
				{
					Debug.LogWarning("Invalid key frame index", model);
					return;
				}

				KeyFrame keyFrame = _keyFrames[idx];

				KeyFrame.Update(
					model._spriteRenderer,
					spriteRenderer => spriteRenderer != model._grabbed && spriteRenderer != model._normal,
					model._eye,
					keyFrame);
			}

			/// <summary>
			/// Performs the same recording for every keyframe, overwriting all of them with the
			/// current rig pose.
			/// </summary>
			public void UpdateAllKeyFrames(CharacterModel model)
			{
				InitKeyFramesList();

				for(int i = 0; i < _keyFrames.Count; ++i)
				{
					KeyFrame.Update(
						model._spriteRenderer,
						spriteRenderer => spriteRenderer != model._grabbed && spriteRenderer != model._normal,
						model._eye,
						_keyFrames[i]);
				}
			}

			public void UpdateEyeState(int idxKeyFrame, Eye eye)
			{
				InitKeyFramesList();

				if(idxKeyFrame < 0 || idxKeyFrame >= _keyFrames.Count)
				{
					Debug.LogWarning("Invalid key frame index", eye);
					return;
				}

				_keyFrames[idxKeyFrame].UpdateEyeState(eye);
			}

			public void UpdateSpriteState(CharacterModel model, int idxKeyFrame, int idxTarget, SpriteRenderer spriteRenderer)
			{
				InitKeyFramesList();
                
				if(idxKeyFrame < 0 || idxKeyFrame >= _keyFrames.Count)
				{
					Debug.LogWarning("Invalid key frame index", spriteRenderer);
					return;
				}

                bool canOverrideActiveState = spriteRenderer != model._grabbed && spriteRenderer != model._normal;
                _keyFrames[idxKeyFrame].UpdateSpriteState(idxTarget, canOverrideActiveState, spriteRenderer);
			}

			public void UpdateTransformState(int idxKeyFrame, int idxTarget, Transform transform)
			{
				InitKeyFramesList();

				if(idxKeyFrame < 0 || idxKeyFrame >= _keyFrames.Count)
				{
					Debug.LogWarning("Invalid key frame index", transform);
					return;
				}

				_keyFrames[idxKeyFrame].UpdateTransformState(idxTarget, transform);
			}

			/// <summary>
			/// Advances time and blends into the keyframe at _idx from _lastKeyFrame. Example with
			/// durations 0.2 and 0.3: at _time 0.25 the loop moves to index 1, keeps 0.05, sets
			/// _lastKeyFrame to keyframe 0 and blends at 0.05/0.3, about 0.17.
			/// </summary>
			public void Update(CharacterModel model)
			{
				if(!_inUse || _keyFrames.Count < 2 || (!_loop && _idx >= _keyFrames.Count))
				{
					return;
				}

				KeyFrame keyFrame = _keyFrames[_idx];
				float duration = keyFrame.Duration;
				_time += Time.deltaTime;

				// One long frame can pass several keyframes. Without looping, running past the end
				// pins _time at the last duration so the blend lands at 1 and the loop exits.
				while(_time > duration)
				{
					_idx++;

					if(_loop && _idx >= _keyFrames.Count)
					{
						_idx = 0;
					}

					if(_idx < _keyFrames.Count)
					{
						_time -= duration;
						model._lastKeyFrame = keyFrame;
						keyFrame = _keyFrames[_idx];
						duration = keyFrame.Duration;
					}
					else
					{
						_time = duration;
					}
				}

				float blendFactor = _time / duration;
				float curveFactor = blendFactor;

				switch(keyFrame.Interpolation)
				{
					case InterpolationType.EaseInOut:
						// EaseInOut is 3b² − 2b³, so 0.25 maps to about 0.156 and 0.5 stays 0.5;
						// Linear keeps the raw factor.
						curveFactor = -blendFactor * blendFactor * (2f * blendFactor - 3f);
						break;

					case InterpolationType.Custom:
						curveFactor = keyFrame.AnimationCurve.Evaluate(blendFactor);

						break;
				}

				keyFrame.LerpFrom(model._lastKeyFrame, curveFactor);
                
				// Fires on the frame playback passes the end; later calls return at the guard
				// above, so it fires once per playthrough until a Reset.
				if(!_loop && _idx >= _keyFrames.Count)
				{
					Finished.Invoke(model, model._currentState);
				}
			}

			/// <summary>
			/// Editing methods call this so there is always at least one keyframe to write into.
			/// </summary>
			private void InitKeyFramesList()
			{
				if(_keyFrames == null)
				{
					_keyFrames = new List<KeyFrame>();
				}

				if(_keyFrames.Count == 0)
				{
					_keyFrames.Add(new KeyFrame());
				}
			}

			/// <summary>
			/// The copy is appended at the end, not inserted after idx, and needs CreateUpdateTree
			/// before it can be applied through the tree.
			/// </summary>
			public void DuplicateKeyframeAtAndAdd(int idx)
			{
				if(_keyFrames == null || _keyFrames.Count == 0)
				{
					return;
				}

				if(idx < 0 || idx >= _keyFrames.Count)
				{
					return;
				}

				KeyFrame keyFrame = _keyFrames[idx].Clone();
				_keyFrames.Add(keyFrame);
			}

			public void RemoveKeyframeAt(int idx)
			{
				if(_keyFrames == null || _keyFrames.Count == 0)
				{
					return;
				}

				if(idx < 0 || idx >= _keyFrames.Count)
				{
					return;
				}

				_keyFrames.RemoveAt(idx);
			}
		}

		/// <summary>
		/// One pose: a sprite state per renderer, an eye state, a duration and the curve shaping
		/// the blend into it.
		/// </summary>
		[Serializable]
		private class KeyFrame
		{
			[SerializeField]
			private EyeState _eyeState;

			[SerializeField]
			private float _duration;

			[SerializeField]
			private InterpolationType _interpolation;

			[SerializeField]
			private AnimationCurve _animationCurve;

			[SerializeField]
			private List<SpriteState> _spriteStates;

			[NonSerialized, HideInInspector]
			public AnimatedState AnimatedState;

			/// <summary>
			/// Sprite states with no posed ancestor; Apply and LerpFrom start here and recurse into
			/// children.
			/// </summary>
			private List<SpriteState> _rootNodes;

			public float Duration => _duration;
			public InterpolationType Interpolation => _interpolation;
			public AnimationCurve AnimationCurve => _animationCurve;

			public KeyFrame()
			{
				_spriteStates = new List<SpriteState>();
			}

			/// <summary>
			/// New entries record the renderer with override on, so later playback sets its active
			/// flag.
			/// </summary>
			public void AddSprite(SpriteRenderer spriteRenderer)
			{
				SpriteState spriteState = new SpriteState();
                SpriteState.Update(spriteRenderer, true, spriteState);
                _spriteStates.Add(spriteState);
			}

			/// <summary>
			/// Copies serialized data only; the AnimatedState link and tree stay empty in the copy.
			/// The curve is rebuilt from its keys so the copy can be edited separately.
			/// </summary>
			public KeyFrame Clone()
			{
				KeyFrame keyFrame = new KeyFrame()
				{
					_eyeState = _eyeState.Clone(),
					_duration = _duration,
					_interpolation = _interpolation,
					_animationCurve = new AnimationCurve(_animationCurve.keys)
				};
                
				for(int i = 0; i < _spriteStates.Count; ++i)
				{
					keyFrame._spriteStates.Add(_spriteStates[i].Clone());
				}

				return keyFrame;
			}

			public void RemoveSpriteAtIndex(int idx)
			{
				if(_spriteStates == null || idx >= _spriteStates.Count)
				{
					return;
				}

				_spriteStates.RemoveAt(idx);
			}

			/// <summary>
			/// Links sprite state i to renderer i and to the nearest ancestor transform that is
			/// also a listed renderer. Example: if renderer 2's parent is an unlisted transform
			/// whose parent is renderer 0, state 2 becomes a child of state 0.
			/// </summary>
			public void CreateUpdateTree(CharacterModel model)
			{
				_rootNodes = new List<SpriteState>(_spriteStates.Count);

				for(int i = 0; i < _spriteStates.Count; ++i)
				{
					SpriteState spriteState = _spriteStates[i];
					spriteState.Idx = i;
					spriteState.SpriteRenderer = model._spriteRenderer[i];
					spriteState.KeyFrame = this;
					spriteState.Parent = FindParentOf(model, spriteState.SpriteRenderer.transform);

					if(spriteState.Parent != null)
					{
						if(spriteState.Parent.Children == null)
						{
							spriteState.Parent.Children = new List<SpriteState>();
						}

						spriteState.Parent.Children.Add(spriteState);
					}
				}

				for(int i = 0; i < _spriteStates.Count; ++i)
				{
					SpriteState spriteState = _spriteStates[i];

					if(spriteState.Parent == null)
					{
						_rootNodes.Add(spriteState);
					}
				}

				_eyeState.Eye = model._eye;
				_eyeState.KeyFrame = this;
			}

			public void UpdateEyeState(Eye eye)
			{
				if(_eyeState != null)
				{
					EyeState.Update(eye, _eyeState);
				}
			}

			/// <summary>
			/// Out-of-range targets are ignored.
			/// </summary>
			public void UpdateSpriteState(int idxTarget, bool canOverrideActiveState, SpriteRenderer spriteRenderer)
			{
				if(idxTarget < _spriteStates.Count)
				{
					SpriteState.Update(spriteRenderer, canOverrideActiveState, _spriteStates[idxTarget]);
				}
			}

			public void UpdateTransformState(int idxTarget, Transform transform)
			{
				if(idxTarget < _spriteStates.Count)
				{
					_spriteStates[idxTarget].UpdateTransformState(transform);
				}
			}

			public void Apply()
			{
				for(int i = 0; i < _rootNodes.Count; ++i)
				{
					_rootNodes[i].Apply();
				}

				_eyeState.Apply();
			}

			/// <summary>
			/// Each sprite state looks up its counterpart in from by index, so both keyframes need
			/// matching sprite lists.
			/// </summary>
			public void LerpFrom(KeyFrame from, float f)
			{
				for(int i = 0; i < _rootNodes.Count; ++i)
				{
					_rootNodes[i].LerpFrom(from._spriteStates, f);
				}

				_eyeState.LerpFrom(from._eyeState, f);
			}

			/// <summary>
			/// Applies entries in list order and pairs sprites by position, without using the tree.
			/// </summary>
			public static void Apply(IReadOnlyList<SpriteRenderer> sprites, Eye eye, KeyFrame keyFrame)
			{
				for(int i = 0; i < keyFrame._spriteStates.Count; ++i)
				{
					SpriteState.Apply(sprites[i], keyFrame._spriteStates[i]);
				}

				EyeState.Apply(eye, keyFrame._eyeState);
			}

			/// <summary>
			/// Resizes the keyframe's sprite list to exactly the renderer count, adding new entries
			/// or trimming from the end, then records each renderer.
			/// </summary>
			public static void Update(IReadOnlyList<SpriteRenderer> sprites, Func<SpriteRenderer, bool> canOverrideActiveState, Eye eye, KeyFrame keyFrame)
			{
				if(keyFrame._spriteStates == null)
				{
					keyFrame._spriteStates = new List<SpriteState>(sprites.Count);
				}
				
				for(int i = 0; i < sprites.Count; ++i)
				{
					if(i >= keyFrame._spriteStates.Count)
					{
						keyFrame._spriteStates.Add(new SpriteState());
					}
					
					SpriteState spriteState = keyFrame._spriteStates[i];
					SpriteState.Update(sprites[i], canOverrideActiveState.Invoke(sprites[i]), spriteState);
					keyFrame._spriteStates[i] = spriteState;
				}
				
				while(keyFrame._spriteStates.Count > sprites.Count)
				{
					keyFrame._spriteStates.RemoveAt(keyFrame._spriteStates.Count - 1);
				}

				EyeState.Update(eye, keyFrame._eyeState);
			}

			/// <summary>
			/// Blends two keyframes directly onto an explicit renderer list; both need at least
			/// sprites.Count entries.
			/// </summary>
			public static void Lerp(IReadOnlyList<SpriteRenderer> sprites, Eye eye, KeyFrame from, KeyFrame to, float f)
			{
				for(int i = 0; i < sprites.Count; ++i)
				{
					SpriteState.Lerp(sprites[i], from._spriteStates[i], to._spriteStates[i], f);
				}

				EyeState.Lerp(eye, from._eyeState, to._eyeState, f);
			}

			/// <summary>
			/// Walks up the hierarchy recursively and returns the sprite state at the index of the
			/// first ancestor that is a listed renderer, or null at the scene root.
			/// </summary>
			private SpriteState FindParentOf(CharacterModel model, Transform target)
			{
				Transform parentTransform = target.parent;

				if(parentTransform == null)
				{
					return null;
				}

				for(int i = 0; i < model._spriteRenderer.Count; ++i)
				{
					if(model._spriteRenderer[i].transform == parentTransform)
					{
						return _spriteStates[i];
					}
				}

				return FindParentOf(model, parentTransform);
			}
		}

		/// <summary>
		/// The eye part of a keyframe: a posture plus runtime links used to reach the owning
		/// state's EyeSetup.
		/// </summary>
		[Serializable]
		private class EyeState
		{
			[SerializeField]
			private Eye.EyePosture _posture;

			[NonSerialized, HideInInspector]
			public Eye Eye;

			[NonSerialized, HideInInspector]
			public KeyFrame KeyFrame;

			public EyeState()
			{
				_posture = Eye.EyePosture.Default;
			}

			public EyeState Clone()
			{
				return new EyeState()
				{
					_posture = _posture,
				};
			}
            
			/// <summary>
			/// With a linked state, a procedural setup sets eyelid state 0, turns auto-blink on and
			/// returns before LookAt. Otherwise the eyelid comes from the posture unless auto-blink
			/// is on. Without a link, only the posture eyelid and look target are applied.
			/// </summary>
			public void Apply()
			{
				AnimatedState animatedState = KeyFrame?.AnimatedState;
                
                if(animatedState != null)
                {
                    Eye.EyeSetup eyeSetup = animatedState.EyeSetup;
					Eye.ProceduralBehaviour = eyeSetup.ProceduralBehaviour;
                    
					if(eyeSetup.ProceduralBehaviour)
					{
						Eye.SetEyelidState(0.0f);
						Eye.AutoBlink = true;
						return;
					}

					if(eyeSetup.AutoBlink)
					{
						Eye.SetEyelidState(0.0f);
						Eye.BlinkRate = eyeSetup.BlinkRate;
					}
					else
					{
						Eye.SetEyelidState(_posture.EyelidState);
					}
                    
					Eye.AutoBlink = eyeSetup.AutoBlink;
                }
                else
                {
					Eye.SetEyelidState(_posture.EyelidState);
                }

				Eye.LookAt(_posture.LookAtPosition);
			}

			public void LerpFrom(EyeState from, float f)
			{
				Lerp(this.Eye, from, this, f);
			}

			/// <summary>
			/// Static form of Apply for an explicit eye, with the same branches.
			/// </summary>
			public static void Apply(Eye target, EyeState state)
			{
				AnimatedState animatedState = state.KeyFrame?.AnimatedState;
				                
				if(animatedState != null)
				{
					Eye.EyeSetup eyeSetup = animatedState.EyeSetup;
					target.ProceduralBehaviour = eyeSetup.ProceduralBehaviour;
                    
					if(eyeSetup.ProceduralBehaviour)
					{
						target.SetEyelidState(0.0f);
						target.AutoBlink = true;
						return;
					}

					if(eyeSetup.AutoBlink)
					{
						target.SetEyelidState(0.0f);
						target.BlinkRate = eyeSetup.BlinkRate;
					}
					else
					{
						target.SetEyelidState(state._posture.EyelidState);
					}
                    
					target.AutoBlink = eyeSetup.AutoBlink;
				}
				else
				{
					target.SetEyelidState(state._posture.EyelidState);
				}

				target.LookAt(state._posture.LookAtPosition);
			}

			public static void Update(Eye source, EyeState state)
			{

			}

			/// <summary>
			/// Setup flags cannot be blended, so they switch from the from-setup to the to-setup at
			/// f 0.5; within one state both come from the same setup. Flags and blink rate are
			/// written only when they differ from the eye's current values. The eyelid is lerped
			/// only with auto-blink off, and the look target is lerped unless procedural mode
			/// returns early.
			/// </summary>
			public static void Lerp(Eye target, EyeState from, EyeState to, float f)
			{
				AnimatedState animatedStateFrom = from.KeyFrame?.AnimatedState;
				AnimatedState animatedStateTo = to.KeyFrame?.AnimatedState;

				if(animatedStateFrom != null && animatedStateTo != null)
				{
					Eye.EyeSetup eyeSetupFrom = animatedStateFrom.EyeSetup;
					Eye.EyeSetup eyeSetupTo = animatedStateTo.EyeSetup;
					bool isBlendingFrom = f < 0.5f;
					bool proceduralBehaviourValue = isBlendingFrom ? eyeSetupFrom.ProceduralBehaviour : eyeSetupTo.ProceduralBehaviour;

					if(target.ProceduralBehaviour != proceduralBehaviourValue)
					{
						target.ProceduralBehaviour = proceduralBehaviourValue;
					}
                    
					if(proceduralBehaviourValue)
					{
						if(!target.AutoBlink)
						{
							target.AutoBlink = true;
						}

						return;
					}

					bool autoBlinkValue = isBlendingFrom ? eyeSetupFrom.AutoBlink : eyeSetupTo.AutoBlink;
                
					if(target.AutoBlink != autoBlinkValue)
					{
						target.BlinkRate = isBlendingFrom ? eyeSetupFrom.BlinkRate : eyeSetupTo.BlinkRate;
						target.AutoBlink = autoBlinkValue;
					}

					if(!autoBlinkValue)
					{
						target.SetEyelidState(Mathf.Lerp(from._posture.EyelidState, to._posture.EyelidState, f));
					}
				}
				else
				{
					// Without state links, only the posture values are blended.
					target.SetEyelidState(Mathf.Lerp(from._posture.EyelidState, to._posture.EyelidState, f));
				}

				target.LookAt(Vector2.Lerp(from._posture.LookAtPosition, to._posture.LookAtPosition, f));
			}
		}
        
		/// <summary>
		/// The per-renderer part of a keyframe: discrete values (active flag and sprite) are taken
		/// from one side, while the transform is interpolated.
		/// </summary>
		[Serializable]
		private class SpriteState
		{
			[SerializeField]
			private bool _overrideActiveState;

			[SerializeField]
			private bool _active;

			[SerializeField]
			private Sprite _sprite;

			[SerializeField]
			private TransformState _transformState;

			[NonSerialized, HideInInspector]
			public int Idx;

			[NonSerialized, HideInInspector]
			public SpriteRenderer SpriteRenderer;

			[NonSerialized, HideInInspector]
			public KeyFrame KeyFrame;

			[NonSerialized, HideInInspector]
			public SpriteState Parent;

			[NonSerialized, HideInInspector]
			public List<SpriteState> Children;

			public SpriteState()
			{
				if(_transformState == null)
				{
					_transformState = new TransformState();
				}
			}

			public SpriteState Clone()
			{
				return new SpriteState()
				{
					_overrideActiveState = _overrideActiveState,
					_active = _active,
					_sprite = _sprite,
					_transformState = _transformState.Clone()
				};
			}

			public void UpdateTransformState(Transform transform)
			{
				TransformState.Update(transform, _transformState);
			}

			/// <summary>
			/// An inactive object or a null sprite stops here, so its transform and every child
			/// below it keep their current pose.
			/// </summary>
			public void Apply()
			{
				GameObject spriteGameObject = SpriteRenderer.gameObject;

				if(_overrideActiveState && spriteGameObject.activeSelf != _active)
				{
					spriteGameObject.SetActive(_active);
				}
                
				if(!spriteGameObject.activeSelf)
				{
					return;
				}

				if(SpriteRenderer.sprite != _sprite)
				{
					SpriteRenderer.sprite = _sprite;
				}

				if(_sprite == null)
				{
					return;
				}
                
                TransformState.Apply(spriteGameObject.transform, _transformState);

                if(Children == null)
				{
					return;
				}

				for(int i = 0; i < Children.Count; ++i)
				{
					Children[i].Apply();
				}
			}

			/// <summary>
			/// Below f 0.5 the from keyframe's active flag and sprite are used; from 0.5 on, this
			/// keyframe's are used.
			/// </summary>
			public void LerpFrom(IReadOnlyList<SpriteState> fromStates, float f)
			{
				SpriteState fromState = fromStates[Idx];
				

				SpriteState state = f < 0.5f ? fromState : this;

				if(state._overrideActiveState && SpriteRenderer.gameObject.activeSelf != state._active)
				{
					SpriteRenderer.gameObject.SetActive(state._active);
				}
                
				if(!SpriteRenderer.gameObject.activeSelf)
				{
					return;
				}

				if(SpriteRenderer.sprite != state._sprite)
				{
					SpriteRenderer.sprite = state._sprite;
				}

				if(SpriteRenderer.sprite == null)
				{
					return;
				}

				TransformState.Lerp(SpriteRenderer.transform, fromState._transformState, _transformState, f);

				if(Children == null)
				{
					return;
				}

				for(int i = 0; i < Children.Count; ++i)
				{
					Children[i].LerpFrom(fromStates, f);
				}
			}

			/// <summary>
			/// In play mode, inactive or spriteless renderers are skipped; outside play mode the
			/// sprite and transform are always written, so hidden parts can still be previewed.
			/// </summary>
			public static void Apply(SpriteRenderer target, SpriteState state)
			{
				if(state._overrideActiveState && target.gameObject.activeSelf != state._active)
				{
					target.gameObject.SetActive(state._active);
				}
                
				if(Application.isPlaying)
				{
					if(!target.gameObject.activeSelf)
					{
						return;
					}

					if(target.sprite != state._sprite)
					{
						target.sprite = state._sprite;
					}

					if(state._sprite == null)
					{ 
						return;
					}
				}
				else
				{
					target.sprite = state._sprite;
				}

				TransformState.Apply(target.transform, state._transformState);
			}

			/// <summary>
			/// In play mode, an inactive renderer records only its active flag, and one without a
			/// sprite records no transform, so the earlier values stay.
			/// </summary>
			public static void Update(SpriteRenderer source, bool overrideActiveState, SpriteState state)
			{
				state._overrideActiveState = overrideActiveState;
				state._active = source.gameObject.activeSelf;
                
				if(Application.isPlaying)
				{
					if(!state._active)
					{
						return;
					}

					state._sprite = source.sprite;

					if(state._sprite == null)
					{
						return;
					}
				}
				else
				{
					state._sprite = source.sprite;
				}
                
				TransformState.Update(source.transform, state._transformState);
			}

			public static void Lerp(SpriteRenderer target, SpriteState from, SpriteState to, float f)
			{
				SpriteState state = f < 0.5f ? from : to;

				if(state._overrideActiveState && target.gameObject.activeSelf != state._active)
				{
					target.gameObject.SetActive(state._active);
				}
                
				if(!target.gameObject.activeSelf)
				{
					return;
				}

				if(target.sprite != state._sprite)
				{
					target.sprite = state._sprite;
				}

				if(target.sprite == null)
				{
					return;
				}
                
				TransformState.Lerp(target.transform, from._transformState, to._transformState, f);
			}
		}

		/// <summary>
		/// Local 2D pose: z rotation in degrees, position and scale; z scale is forced to 1
		/// whenever it is applied.
		/// </summary>
		[Serializable]
		private class TransformState
		{
			[SerializeField]
			private float _rotation;
        
			[SerializeField]
			private Vector2 _position;

			[SerializeField]
			private Vector2 _scale;

			public TransformState Clone()
			{
				return new TransformState()
				{
					_rotation = _rotation,
					_position = _position,
					_scale = _scale
				};
			}
            
			public static void Apply(Transform target, TransformState state)
			{
				target.localRotation = Quaternion.Euler(0.0f, 0.0f, state._rotation);
				target.localPosition = state._position;
				Vector3 scale = state._scale;
				scale.z = 1f;
				target.localScale = scale;
			}

			/// <summary>
			/// Unity reports the z angle in 0..360; the transform is then rewritten with only that
			/// z rotation, removing any x or y tilt.
			/// </summary>
			public static void Update(Transform source, TransformState state)
			{
				state._rotation = source.localRotation.eulerAngles.z;
				state._position = source.localPosition;
				state._scale = source.localScale;
                
				source.localRotation = Quaternion.Euler(0.0f, 0.0f, state._rotation);
			}

			/// <summary>
			/// Only channels that differ between the keyframes are written, so equal channels keep
			/// whatever the transform already holds. Rotation takes the shorter way round: from 350
			/// to 10 differs by 340, so 10 becomes 370 and f 0.5 gives 360.
			/// </summary>
			public static void Lerp(Transform target, TransformState from, TransformState to, float f)
			{
				float deltaRotation = System.Math.Abs(from._rotation - to._rotation);

				if(deltaRotation > 0.001f)
				{
					float alignedToRotation = to._rotation;

					if(Mathf.Abs(deltaRotation) > 180.0f)
					{
						alignedToRotation += from._rotation < to._rotation ? -360.0f : 360.0f;
					}

					target.localRotation = Quaternion.Euler(0.0f, 0.0f, Mathf.Lerp(from._rotation, alignedToRotation, f));
				}

				if(from._position != to._position)
				{
					target.localPosition = Vector2.Lerp(from._position, to._position, f);
				}

				if(from._scale != to._scale)
				{
					Vector3 scale = Vector2.Lerp(from._scale, to._scale, f);
					scale.z = 1f;
					target.localScale = scale;
				}
			}
		}

		/// <summary>
		/// Shapes the blend factor in AnimatedState.Update; Custom evaluates the keyframe's
		/// AnimationCurve.
		/// </summary>
		public enum InterpolationType
		{
			EaseInOut,
			Linear,
			Custom
		}
	}
}
