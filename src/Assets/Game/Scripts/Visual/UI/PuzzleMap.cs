/*
 * Lays out a puzzle map from a serialized node graph, tracks each puzzle's progression state, and
 * turns gamepad, mouse and confirm input into spot selection and drag events. Start runs Init,
 * which derives every node's state from the player's finished puzzles, creates one MapSpot per
 * node and draws edges, then subscribes to the puzzle-finished notification. A successful finish
 * only records the puzzle id; ManagedLateUpdate picks it up after a delay, marks it solved and
 * starts the Unlock coroutine. That coroutine reveals next nodes, dependents, the final puzzle or
 * the bonus puzzles with edge and camera animations, and map input is ignored while it runs
 * through the _unlocking flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Game.Scripts.Audio;
using Assets.Game.Scripts.Data;
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.PuzzleSystem;
using Assets.Game.Scripts.Visual.Animation;
using Assets.Game.Scripts.Visual.Effects;
using Assets.Game.Scripts.Visual.Models;
using Assets.Utilities.Runtime;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Visual.UI
{
	/// <summary>
	/// Includes puzzle spots and edges; position these game objects with respect of this game object.
	/// </summary>
	[DisallowMultipleComponent]
	public sealed class PuzzleMap : GlobalBehaviour, IManagedLateUpdate, IMonoBehaviourExtension
	{
		[SerializeField] private PuzzleCollection _collection;
		[SerializeField] private MapSpot _mapSpotPrefab;
		[SerializeField] private MapEdge _mapEdgePrefab;
		[SerializeField] private Vector2 _margin;
		/// <summary>
		/// Initialized in Init and ResetAllUpToFirstPuzzle, and asked to reveal map areas as
		/// puzzles unlock.
		/// </summary>
		[SerializeField] private PuzzleMapModel _puzzleMapModel;
		/// <summary>
		/// Marker that follows the selected spot; whether its GameObject is active is also the
		/// check ManagedLateUpdate uses to treat the map as shown or hidden.
		/// </summary>
		[SerializeField] private SpotSelectionMarker _selectedSpotMarker;
		
		[Header("Gameplay")]
		[SerializeField] [HideInInspector] private long _finalPuzzleId;
		/// <summary>
		/// Bonus puzzles stay locked until the final puzzle is solved, and are skipped both by
		/// normal next-node unlocking and by the final-puzzle readiness check.
		/// </summary>
		[SerializeField] [HideInInspector] private long[] _bonusPuzzleIds;
		
		/// <summary>
		/// Seconds counted down in ManagedLateUpdate after a successful finish before the solved
		/// spot is updated.
		/// </summary>
		[Assets.Utilities.Attributes.Min(0.1f)]
		[SerializeField] private float _updateSpotsDelay = 1.5f;
        
		[Header("Dependencies")]
		[SerializeField] private Tutorials _tutorials;
		[SerializeField] private MainMenuDisplay _mainMenuDisplay;
        
		#region Setup
		[Space]
		[SerializeField] private bool _snapToGrid = true;
		[SerializeField] [HideInInspector] private long _collectionUpdateTimeStamp;
		/// <summary>
		/// Graph of the map; every index array inside MapNode refers to positions in this array,
		/// and _mapSpots uses the same indexing.
		/// </summary>
		[SerializeField] [HideInInspector] private MapNode[] _nodes;
		/// <summary>
		/// Index into _nodes of the puzzle that starts unlocked and that selection falls back to.
		/// </summary>
		[SerializeField] [HideInInspector] private int _startNodeIdx;
		/// <summary>
		/// Map bounds in this object's local space; Awake sizes the drag collider from it.
		/// </summary>
		[SerializeField] [HideInInspector] private Rect _area;
		#endregion

		private Transform _spotsRoot;
		private Transform _edgesRoot;

		/// <summary>
		/// Runtime state per puzzle id, built by Init; MapNodeState is a class, so changes made
		/// through a reference taken from this dictionary show up here.
		/// </summary>
		private Dictionary<long, MapNodeState> _idToNodeState;
		/// <summary>
		/// Reverse dependency lookup: the key is a node index, the value lists indices of nodes
		/// naming it in DependencyPuzzleIndices, with no duplicates.
		/// </summary>
		private Dictionary<int, List<int>> _dependencies;

		private MapSpot[] _mapSpots;
		private MapSpot _selectedSpot;
		/// <summary>
		/// Drawn connections; Edge equality ignores direction and the model, so each node pair gets
		/// at most one edge.
		/// </summary>
		private HashSet<Edge> _edges;
		private PlayerInput _playerInput;
		private BoxCollider2D _boxCollider2D;
		private Camera _inputCamera;

		/// <summary>
		/// True while the left button or touch is held after a detected press, so each press is
		/// reported only once.
		/// </summary>
		private bool _mouseButtonDown;
		private bool _dragging;
		/// <summary>
		/// Set while the solve star and the Unlock coroutine run; it blocks all map input in
		/// ManagedLateUpdate.
		/// </summary>
		private bool _unlocking;
		/// <summary>
		/// Puzzle id waiting for its solved visuals; zero means none, and only positive ids are
		/// processed.
		/// </summary>
		private long _solvedPuzzleId;
		private float _remainingUpdateSpotsDelay;
		private bool _initialized;
		/// <summary>
		/// Recomputed every ManagedLateUpdate: true only on frames where all input gates pass, and
		/// cleared when the component is disabled.
		/// </summary>
		private bool _isActive;
		private bool _isFinalPuzzleUnlocked;

		private SoundManager _soundManager;

		/// <summary>
		/// Each event starts with an empty handler, so Invoke can be called without a null check.
		/// </summary>
		public event Action CancelDragging = () => { };
		public event Action<long> PuzzleSelected = puzzleId => { };
		public event Action<MapSpot> SpotSelected = selectedMapSpot => { };
		public event Action StartDragging = () => { };
		public event Action StopDragging = () => { };
		public event Action<MapSpot> SpotChangedToSolvedState = mapSpot => { };

		public MonoBehaviour Behaviour => this;
		public long FirstPuzzleId => _nodes[_startNodeIdx].PuzzleId;

		public Rect Area => _area;

		/// <summary>
		/// Setter only: records the selection, switches the music theme only while the Map input
		/// scheme is active, and raises SpotSelected. It reads _playerInput, so that field must be
		/// set before any selection is made.
		/// </summary>
		private MapSpot SelectedSpot
		{
			set
			{
				_selectedSpot = value;
				if (_playerInput.InputScheme == PlayerInput.InputSchemes.Map)
				{
					UpdateMusicTheme(value);
				}

				SpotSelected.Invoke(value);
			}
		}

		public bool Initialized => _initialized;

		/// <summary>
		/// Counts states marked Solved; returns 0 before Init has run.
		/// </summary>
		public uint SolvedPuzzlesCount
		{
			get
			{
				if (_idToNodeState == null || _idToNodeState.Count == 0) { return 0; }

				uint count = 0;
				foreach (MapNodeState mapNodeState in _idToNodeState.Values)
				{
					if (mapNodeState.PuzzleState == PuzzleState.Solved)
					{
						count++;
					}
				}

				return count;
			}
		}

		public uint TotalPuzzlesCount
		{
			get
			{
				// A negative PuzzlesCount is reported as 0 instead of wrapping around in the uint
				// cast.
				if (_collection == null || _collection.PuzzlesCount < 0) { return 0; }
				return (uint) _collection.PuzzlesCount;
			}
		}

		/// <summary>
		/// Only Locked counts as locked here, so a LockedByDependency puzzle still lets this return
		/// true when no puzzle is Locked.
		/// </summary>
		public bool AllPuzzlesUnlocked
		{
			get
			{
				if (_idToNodeState == null || _idToNodeState.Count == 0) { return false; }
				
				foreach (MapNodeState mapNodeState in _idToNodeState.Values)
				{
					if (mapNodeState.PuzzleState == PuzzleState.Locked)
					{
						return false;
					}
				}

				return true;
			}
		}

		public bool IsActive => _isActive;

		public bool IsFinalPuzzleUnlocked => _isFinalPuzzleUnlocked;
		public long FinalPuzzleId => _finalPuzzleId;

		/// <summary>
		/// Activates the map and, when asked, the selection marker. With an existing selection the
		/// marker is handed to ExecuteWithDelay with 1.0f; otherwise the start node is selected and
		/// the marker is shown before being placed, so placement takes the SetPosition path for an
		/// active marker.
		/// </summary>
		public void Show(bool showSelectedSpotMarker)
		{
			gameObject.SetActiveSafe(true);

			if (!showSelectedSpotMarker)
			{
				return;
            }

			if (_selectedSpot != null)
			{
				this.ExecuteWithDelay(ShowSelectedSpotMarker, 1.0f);
			}
			else
			{
				// _idToNodeState stays null until Init runs from Start; Debug.Break pauses the
				// editor player.
				if (_idToNodeState == null)
				{
					Debug.LogError("Map not initialized! (check if the mal is enabled in hierarchy)");
					Debug.Break();
					return;
                }

				_selectedSpot = _idToNodeState[_nodes[_startNodeIdx].PuzzleId].MapSpot;
				ShowSelectedSpotMarker();

				PlaceSelectedSpotMarker(_selectedSpot);
			}
		}

		public void Hide()
		{
			gameObject.SetActiveSafe(false);
		}

		/// <summary>
		/// Display this order to a user (play button text).
		/// </summary>
		public int IdToOrder(long puzzleId)
		{
			if (!_idToNodeState.ContainsKey(puzzleId))
			{
				return -1;
            }
			
			return _nodes[_idToNodeState[puzzleId].NodeIdx].Order;
		}

		/// <summary>
		/// Unknown ids count as not locked; LockedByDependency also returns false because only the
		/// Locked state is checked.
		/// </summary>
		public bool IsLocked(long puzzleId)
		{
			if (!_idToNodeState.ContainsKey(puzzleId))
			{
				return false;
            }
			
			return _idToNodeState[puzzleId].PuzzleState == PuzzleState.Locked;
		}

		/// <summary>
		/// Unknown ids count as not solved.
		/// </summary>
		public bool IsSolved(long puzzleId)
		{
			if (!_idToNodeState.ContainsKey(puzzleId))
			{
				return false;
            }
			
			return _idToNodeState[puzzleId].PuzzleState == PuzzleState.Solved;
		}

		/// <summary>
		/// Runs once per frame: first finishes any pending solve, then handles gamepad navigation,
		/// the confirm button, clicks and dragging, returning early at each gate.
		/// </summary>
		public void ManagedLateUpdate()
		{
			_isActive = false;
			
			if (_solvedPuzzleId > 0L)
			{
				// While the delay runs the method returns before any input handling, so the map
				// ignores input during the countdown.
				if (_remainingUpdateSpotsDelay > 0.0f)
				{
					_remainingUpdateSpotsDelay -= Time.deltaTime;
					return;
                }

				MapNodeState state = _idToNodeState[_solvedPuzzleId];
				if (state.PuzzleState == PuzzleState.Solved)
				{
					// The managed calling could happen after the document saves for the unlocked puzzle, but before the current puzzle is marked as 'solved'
					// So set the id for the solved puzzle to '0'
					_solvedPuzzleId = 0;
					// and show the selected spot marker
					ShowSelectedSpotMarker();
					return;
				}

				// Marks the puzzle solved and its spot Finished; the callback given to the star
				// effect starts the Unlock coroutine, and _unlocking keeps input blocked until
				// Unlock clears it.
				state.PuzzleState = PuzzleState.Solved;
				state.MapSpot.State = MapSpot.MapSpotState.Finished;
				SpotChangedToSolvedState.Invoke(state.MapSpot);

				CollectedStar.Instance.Show
				(
					state.MapSpot.transform.position,
					() => StartCoroutine(Unlock(state))
				);

				_unlocking = true;
				_idToNodeState[_solvedPuzzleId] = state;
				_solvedPuzzleId = 0;
			}

			// The solve handling above runs even while the map is hidden; only input handling
			// depends on the marker being visible.
			if (!_selectedSpotMarker.gameObject.activeInHierarchy)
			{
				// Map is hidden
				return;
            }
			
			if (CriticalInstancesInActionCollection.HasEntries)
			{
				return;
            }

			// Fetched lazily because the frame may not have provided it yet.
			_playerInput ??= GameplayFrame.Instance.PlayerInput;
			if
			(
				_playerInput == null ||
				!_playerInput.InputEnabled ||
				_playerInput.InputScheme != PlayerInput.InputSchemes.Map ||
				_unlocking ||
				_mainMenuDisplay != null && _mainMenuDisplay.IsOpen
			)
			{
				return;
            }
            
			_isActive = true;

			#region Gamepad

			// Among unlocked next and required neighbours, picks the one whose direction from the
			// selected node best matches the cursor direction by dot product, and moves the marker
			// only when that score exceeds 0.7. Example: cursor (1,0) and neighbour offset (4,3),
			// normalized (0.8,0.6), scores 0.8 and is chosen; offset (3,4) scores 0.6 and is not.
			if (_playerInput.HasNewCursorDirection)
			{
				Vector2 cursorDirection = _playerInput.CursorDirection;
				MapNode bestNode = null;
				float dirSimilarityToBestNode = -1.0f;

				MapNodeState selectedNodeState = _idToNodeState[_selectedSpot.PuzzleId];
				MapNode selectedNode = _nodes[selectedNodeState.NodeIdx];

				for (int i = 0; i < selectedNode.NextPuzzleIndices.Length; i++)
				{
					MapNode node = _nodes[selectedNode.NextPuzzleIndices[i]];
					if (_idToNodeState[node.PuzzleId].PuzzleState != PuzzleState.Locked)
					{
						Vector2 nodeNormDir = (node.Position - selectedNode.Position).normalized;
						float dirSimilarityToNode = Vector2.Dot(cursorDirection, nodeNormDir);
						if (dirSimilarityToNode > dirSimilarityToBestNode)
						{
							bestNode = node;
							dirSimilarityToBestNode = dirSimilarityToNode;
						}
					}
				}
				
				for (int i = 0; i < selectedNode.RequiredPuzzleIndices.Length; i++)
				{
					MapNode node = _nodes[selectedNode.RequiredPuzzleIndices[i]];
					if (_idToNodeState[node.PuzzleId].PuzzleState != PuzzleState.Locked)
					{
						Vector2 nodeNormDir = (node.Position - selectedNode.Position).normalized;
						float dirSimilarityToNode = Vector2.Dot(cursorDirection, nodeNormDir);
						if (dirSimilarityToNode > dirSimilarityToBestNode)
						{
							bestNode = node;
							dirSimilarityToBestNode = dirSimilarityToNode;
						}
					}
				}

				if (bestNode != null && dirSimilarityToBestNode > 0.7f)
				{
					PlaceSelectedSpotMarker(_idToNodeState[bestNode.PuzzleId].MapSpot);
				}

				// Gamepad navigation cancels any mouse drag in progress.
				if (_dragging)
				{
					CancelDragging.Invoke();
					_dragging = false;
				}
				
				return;
            }

			#endregion

			#region Mouse

			// During the Movement tutorial step all confirm, click and drag input is ignored.
			if (_tutorials != null)
			{
				if (_tutorials.CurrentMapTutorialState != Tutorials.MapTutorialState.Finished)
				{
					if (_tutorials.CurrentMapTutorialState == Tutorials.MapTutorialState.Movement)
					{
						return;
                    }
                }
			}

			// Confirm plays the selected puzzle only if its spot is Ready or Finished.
			if (_playerInput.ConfirmButton == PlayerInput.ButtonState.OnPress && _selectedSpot != null)
			{
				if (_selectedSpot.State == MapSpot.MapSpotState.Ready || _selectedSpot.State == MapSpot.MapSpotState.Finished)
				{
					HideSelectedSpotMarker();
					PuzzleSelected.Invoke(_selectedSpot.PuzzleId);

					EffectsCollection.Instance.PlayPuzzleChosenEffect(_selectedSpot.transform.position);

					_mouseButtonDown = false;
					return;
                }
            }
			
			// Any unfinished tutorial step blocks clicking and dragging, although confirm above
			// still works outside the Movement step.
			if (_tutorials != null)
			{
				if (_tutorials.CurrentMapTutorialState != Tutorials.MapTutorialState.Finished)
				{
					return;
                }
            }

			// GetClickPosition is true only on the frame the button goes down; on other frames a
			// drag ends once the button has been released.
			if (!GetClickPosition(out Vector2 clickPosition))
            {
				if (_dragging && !_mouseButtonDown)
				{
					StopDragging.Invoke();
					_dragging = false;
				}
				return;
            }

			// Screen position converted to world space for the 2D collider tests.
			Vector3 screenPoint = _inputCamera.ScreenToWorldPoint(clickPosition);

			if (_mainMenuDisplay != null && _mainMenuDisplay.IsTarget(screenPoint))
			{
				return;
            }
            
			// Hidden and LockedByDependency spots cannot be clicked; the first spot whose collider
			// contains the point is selected and played.
			for (int mapSpotIdx = 0; mapSpotIdx < _mapSpots.Length; mapSpotIdx++)
			{
				MapSpot mapSpot = _mapSpots[mapSpotIdx];

				if (mapSpot == null || mapSpot.State == MapSpot.MapSpotState.Hidden ||
				    mapSpot.State == MapSpot.MapSpotState.LockedByDependency)
				{
					continue;
                }
				
				if (mapSpot.Collider.OverlapPoint(screenPoint))
				{
					HideSelectedSpotMarker();

					PlaceSelectedSpotMarker(mapSpot);
					PuzzleSelected.Invoke(mapSpot.PuzzleId);

					EffectsCollection.Instance.PlayPuzzleChosenEffect(mapSpot.transform.position);
					_mouseButtonDown = false;
					return;
				}
			}

			// A press that hits no spot but lies inside the map bounds starts a drag.
			if (!_dragging && _boxCollider2D.OverlapPoint(screenPoint))
			{
				StartDragging.Invoke();
				_dragging = true;
			}

			#endregion
		}

		/// <summary>
		/// Resets progress to the initial layout: only the start node is Unlocked with a Ready
		/// spot, every other node is Locked and Hidden. All edge objects are destroyed and the set
		/// cleared with none recreated, and the marker moves to the first spot.
		/// </summary>
		public void ResetAllUpToFirstPuzzle()
		{
			MapSpot firstSpot = null;

			for (int i = 0; i < _nodes.Length; i++)
			{
				MapNode node = _nodes[i];

				if (i == _startNodeIdx)
				{
					_idToNodeState[node.PuzzleId].PuzzleState = PuzzleState.Unlocked;
					_mapSpots[i].ReInitState(MapSpot.MapSpotState.Ready);
					firstSpot = _mapSpots[i];
				}
				else
				{
					_idToNodeState[node.PuzzleId].PuzzleState = PuzzleState.Locked;
					_mapSpots[i].ReInitState(MapSpot.MapSpotState.Hidden);
				}
			}

			_unlocking = false;
			_solvedPuzzleId = 0;
            _isFinalPuzzleUnlocked = false;
			_puzzleMapModel.Init(this, true);

			foreach (Edge edge in _edges)
			{
				Destroy(edge.Model);
			}
			_edges.Clear();

			if (firstSpot != null)
			{
				PlaceSelectedSpotMarker(firstSpot);
            }
        }

		#region Lifecycle Methods
        
		/// <summary>
		/// Creates the Spots and Edges containers under this object and adds a BoxCollider2D
		/// matching _area, which ManagedLateUpdate uses to start dragging. The marker begins
		/// inactive, which ManagedLateUpdate treats as the map being hidden.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			_spotsRoot = new GameObject("Spots").transform;
			_spotsRoot.parent = transform;
			_spotsRoot.localPosition = Vector3.zero;
            
			_edgesRoot = new GameObject("Edges").transform;
			_edgesRoot.parent = transform;
			_edgesRoot.localPosition = Vector3.zero;
            
			// Calculate Box Bounds & Add BoxCollider
			BoxCollider2D boxCollider2D = gameObject.AddComponent<BoxCollider2D>();
			boxCollider2D.offset = new Vector2(_area.center.x, _area.center.y);
			boxCollider2D.size = new Vector2(_area.size.x, _area.size.y);
			_boxCollider2D = boxCollider2D;

			// Cached main camera used to convert clicks from screen to world space.
			_inputCamera = Camera.main;
			_selectedSpotMarker.gameObject.SetActive(false);
		}

		/// <summary>
		/// True when the frame already references a different PuzzleMap.
		/// </summary>
		protected override bool InstanceOfTheSameTypeAssigned(GameplayFrame frame)
		{
			return
				frame.PuzzleMap != null &&
				frame.PuzzleMap != this;
		}

		/// <summary>
		/// Init must run before subscribing, because the handler reads _idToNodeState.
		/// </summary>
		private void Start()
		{
			Init();
            
            GameplayFrame.GameRules.PuzzleFinished += GameRulesOnPuzzleFinished;
		}

		/// <summary>
		/// Stores the selection so Init can restore it on the next run, provided the map controls
		/// have been explained.
		/// </summary>
		private void OnApplicationQuit()
		{
			if (_selectedSpot != null)
			{
				UserData.LastPlayedPuzzle = _selectedSpot.PuzzleId;
			}
		}

		private void OnDisable() => _isActive = false;
        
		#endregion
        
		#region Routines

		/// <summary>
		/// Sequence after a solve: short pause, reveal next nodes or the final or bonus puzzles,
		/// unlock nodes whose dependencies this puzzle completed, pause again, then show the marker
		/// and re-enable input.
		/// </summary>
		private IEnumerator Unlock(MapNodeState state)
		{
			yield return new WaitForSeconds(0.25f);

			yield return UpdateStatesOfNextNodes(state);

			TryToUnlockDependentNodes(state.NodeIdx);

			yield return new WaitForSeconds(0.4f);

			ShowSelectedSpotMarker();
			_unlocking = false;
		}

		#endregion
        
		#region Methods

		/// <summary>
		/// Builds runtime state from _nodes and the player's progress in two passes: the first
		/// decides each node's state, records reverse dependencies and creates its spot; the second
		/// draws edges to revealed next nodes and dependency links. If no puzzle has been solved,
		/// the map object is deactivated.
		/// </summary>
		private void Init()
		{
			bool isProgress = false;
			Player player = GameplayFrame.Player;

			_idToNodeState = new Dictionary<long, MapNodeState>(_nodes.Length);
			_mapSpots = new MapSpot[_nodes.Length];
			_edges = new HashSet<Edge>();
			
			_dependencies = new Dictionary<int, List<int>>(8);

			bool isFinalPuzzleSolved = player.HasFinished(_finalPuzzleId);

			for (int i = 0; i < _nodes.Length; i++)
			{
				MapNode node = _nodes[i];
				// The start node begins Unlocked and all others Locked; a finished puzzle becomes
				// Solved regardless.
				PuzzleState state = i == _startNodeIdx
					? PuzzleState.Unlocked
					: PuzzleState.Locked;

				if (player.HasFinished(node.PuzzleId))
				{
					state = PuzzleState.Solved;
					isProgress = true;
					if (node.PuzzleId == _finalPuzzleId)
					{
						_isFinalPuzzleUnlocked = true;
                    }
				}
				else
				{
					// The final puzzle needs every other non-bonus puzzle finished, a bonus puzzle
					// needs the final puzzle finished, and any other node needs at least one
					// required puzzle finished, the loop stopping at the first. A node that is not
					// unlockable keeps its initial state, so the start node can stay Unlocked
					// without the dependency check below.
					bool unlockable = false;
					if (node.PuzzleId == _finalPuzzleId)
					{
						// every other regular puzzle solved, the nodes after this one included
						_isFinalPuzzleUnlocked = unlockable = Array.TrueForAll(_nodes, n => n.PuzzleId == _finalPuzzleId || IsBonusPuzzle(n.PuzzleId) || player.HasFinished(n.PuzzleId));
                    }
                    else if (IsBonusPuzzle(node.PuzzleId))
					{
						unlockable = isFinalPuzzleSolved;
                    }
					else if (node.RequiredPuzzleIndices != null && node.RequiredPuzzleIndices.Length > 0)
					{
						for (int j = 0; !unlockable && j < node.RequiredPuzzleIndices.Length; j++)
						{
							unlockable = player.HasFinished(_nodes[node.RequiredPuzzleIndices[j]].PuzzleId);
						}
					}
					
					// An unlockable node with any unfinished dependency becomes
					// LockedByDependency. Example: dependencies A and B with only A finished gives
					// one unresolved, so the node is locked by dependency.
					if (unlockable)
					{
						state = PuzzleState.Unlocked;
						// if at least one dependency has not been resolved, then it is locked by dependency
						if (node.DependencyPuzzleIndices != null && node.DependencyPuzzleIndices.Length > 0)
						{
							int unresolvedDependencies = 0;
							for (int j = 0; j < node.DependencyPuzzleIndices.Length; j++)
							{
								if (!player.HasFinished(_nodes[node.DependencyPuzzleIndices[j]].PuzzleId))
								{
									unresolvedDependencies++;
								}
							}

							if (unresolvedDependencies > 0)
							{
								state = PuzzleState.LockedByDependency;
							}
						}
                    }
                }
				#region Dependencies

				// Recorded for every node whatever its state, so TryToUnlockDependentNodes can
				// find the nodes a newly solved puzzle may free.
				if (node.DependencyPuzzleIndices != null && node.DependencyPuzzleIndices.Length > 0)
				{
					for (int j = 0; j < node.DependencyPuzzleIndices.Length; j++)
					{
						int dependencyIdx = node.DependencyPuzzleIndices[j];
						
						List<int> affectedNodes = 
							_dependencies.ContainsKey(dependencyIdx) ? _dependencies[dependencyIdx] 
									                                 : _dependencies[dependencyIdx] = new List<int>(4);

						if (!affectedNodes.Contains(i))
						{
							affectedNodes.Add(i);
						}
					}
				} 

				#endregion

				MapSpot mapSpot = null;
				if (_mapSpotPrefab != null)
				{
					GameObject spotObj = Instantiate(_mapSpotPrefab.gameObject);
					spotObj.transform.SetParent(_spotsRoot);
					// Spots go to the node position in world space, shifted 0.01 toward negative
					// z.
					Vector3 spotPos = node.Position;
					spotPos.z -= 0.01f;
					spotObj.transform.position = spotPos;
					mapSpot = spotObj.GetComponent<MapSpot>();
					mapSpot.Init(node.PuzzleId, node.Order, IsBonusPuzzle(node.PuzzleId));
					// Maps progression state to the spot's visual state before FinishInit.
					switch (state)
					{
						case PuzzleState.Locked:
							mapSpot.State = MapSpot.MapSpotState.Hidden;
							break;
						case PuzzleState.LockedByDependency:
							mapSpot.State = MapSpot.MapSpotState.LockedByDependency;
							break;
						case PuzzleState.Unlocked:
							mapSpot.State = MapSpot.MapSpotState.Ready;
							break;
						case PuzzleState.Solved:
							mapSpot.State = MapSpot.MapSpotState.Finished;
							break;
					}
					mapSpot.FinishInit();
				}

				// Keyed by puzzle id, so a repeated id among nodes would overwrite the earlier
				// entry.
				_idToNodeState[node.PuzzleId] = new MapNodeState(i, state, mapSpot);
				_mapSpots[i] = mapSpot;
			}

			// The second pass needs all states from the first, since edges and links look up other
			// nodes.
			for (int i = 0; i < _nodes.Length; i++)
			{
				MapNode node = _nodes[i];
				MapNodeState nodeState = _idToNodeState[node.PuzzleId];

				if (node.NextPuzzleIndices != null && node.NextPuzzleIndices.Length > 0)
				{
					for (int j = 0; j < node.NextPuzzleIndices.Length; j++)
					{
						// Edges lead only to next nodes that are already revealed, and are drawn
						// without animation on load.
						if (_idToNodeState[_nodes[node.NextPuzzleIndices[j]].PuzzleId].PuzzleState == PuzzleState.Locked)
						{
							continue;
                        }
						
						TryToCreateEdge(i, node.NextPuzzleIndices[j]);
					}
				}

				// A dependency-locked spot gets a link to each of its dependency spots, solved or
				// not.
				if (nodeState.PuzzleState == PuzzleState.LockedByDependency && node.DependencyPuzzleIndices != null && node.DependencyPuzzleIndices.Length > 0)
				{
					for (int j = 0; j < node.DependencyPuzzleIndices.Length; j++)
					{
						MapNode depNode = _nodes[node.DependencyPuzzleIndices[j]];
						nodeState.MapSpot.AddDependencyLinkTo(_idToNodeState[depNode.PuzzleId].MapSpot);
					}
				}
			}

			_puzzleMapModel.Init(this, false);

			// Assigned before placing the marker because the SelectedSpot setter reads its input
			// scheme.
			_playerInput = GameplayFrame.PlayerInput;
			_initialized = true;

			if (isProgress)
			{
				long puzzleId = UserData.LastPlayedPuzzle;

				// Falls back to the start node when the controls have not been explained, no
				// puzzle was recorded, or the recorded id is not on this map.
				if (!UserData.MapControlsExplained || puzzleId == 0 || !_idToNodeState.ContainsKey(puzzleId))
				{
					puzzleId = _nodes[_startNodeIdx].PuzzleId;
                }

				ShowSelectedSpotMarker();

				PlaceSelectedSpotMarker(_idToNodeState[puzzleId].MapSpot);
				UpdateMusicTheme(_idToNodeState[puzzleId].MapSpot);
			}
			else
			{
				gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Linear search over _bonusPuzzleIds.
		/// </summary>
		private bool IsBonusPuzzle(long puzzleId)
		{
			for (int i = 0; i < _bonusPuzzleIds.Length; i++)
			{
				if (_bonusPuzzleIds[i] == puzzleId)
				{
					return true;
                }
			}

			return false;
		}

		/// <summary>
		/// SoundManager.Instance is looked up lazily and cached; no theme is played while it is
		/// null.
		/// </summary>
		private void UpdateMusicTheme(MapSpot value)
		{
			_soundManager ??= SoundManager.Instance;
			if (_soundManager != null)
			{
				_soundManager.PlayMusicTheme(value.PuzzleId, false);
			}
		}

		/// <summary>
		/// Failures and puzzles not on this map are ignored. A success only queues the visual
		/// update for ManagedLateUpdate with a fresh delay, and makes sure some spot is selected.
		/// </summary>
		private void GameRulesOnPuzzleFinished(bool succeeded)
		{
			if (!succeeded)
			{
				return;
            }
			
			long solvedId = GameplayFrame.PuzzleManager.CurrentPuzzleId;

			if (!_idToNodeState.ContainsKey(solvedId))
			{
				return;
            }

			// We just set the id for the puzzle that was solved
			// then the managed calling will aware that the solved MapSpot needs to be updated with 'visual stuff'
			// like moving into solved position, play show star, update possible paths (lines to connect with another spot)
			_solvedPuzzleId = solvedId;
			_remainingUpdateSpotsDelay = _updateSpotsDelay;

			if (_selectedSpot == null)
			{
				MapSpot startSpot = _idToNodeState[_nodes[_startNodeIdx].PuzzleId].MapSpot;
				PlaceSelectedSpotMarker(startSpot);
			}
		}

		/// <summary>
		/// Turns the callback-based model unlock into a coroutine step that waits until the model
		/// reports done; hasAreasToUnlock is passed through to learn whether new areas open.
		/// </summary>
		private IEnumerator TryToUnlockArea(MapNodeState state, Action<bool> hasAreasToUnlock)
		{
			bool done = false;
			_puzzleMapModel.Unlock(state.MapSpot.PuzzleId, hasAreasToUnlock, () => { done = true; });
			yield return new WaitUntil(() => done);
		}

		/// <summary>
		/// For each node listing stateNodeIdx as a dependency and still LockedByDependency, removes
		/// links to dependencies now solved and unlocks the node only when all are solved. Example:
		/// three dependencies with two solved leaves it locked with one link remaining.
		/// </summary>
		private void TryToUnlockDependentNodes(int stateNodeIdx)
		{
			if (_dependencies.ContainsKey(stateNodeIdx))
			{
				List<int> affectedNodes = _dependencies[stateNodeIdx];
				for (int i = 0; i < affectedNodes.Count; i++)
				{
					MapNode affectedNode = _nodes[affectedNodes[i]];
					MapNodeState affectedState = _idToNodeState[affectedNode.PuzzleId];
					if (affectedState.PuzzleState != PuzzleState.LockedByDependency)
					{
						continue;
                    }
					
					bool canBeUnlocked = false;
					int[] dependencies = affectedNode.DependencyPuzzleIndices;
					if (dependencies != null && dependencies.Length > 0)
					{
						int fullfullledDependencies = 0;
						for (int j = 0; j < dependencies.Length; j++)
						{
							MapNodeState depState = _idToNodeState[_nodes[dependencies[j]].PuzzleId];
							if (depState.PuzzleState == PuzzleState.Solved)
							{
								affectedState.MapSpot.RemoveDependencyLinkTo(depState.MapSpot);
								fullfullledDependencies++;
							}
						}

						canBeUnlocked = fullfullledDependencies == dependencies.Length;
					}

					if (canBeUnlocked)
					{
						affectedState.PuzzleState = PuzzleState.Unlocked;
						affectedState.MapSpot.State = MapSpot.MapSpotState.Ready;
					}
				}
			}
		}

		/// <summary>
		/// Reveals the solved node's next nodes; solving the final puzzle reveals the bonus puzzles
		/// instead. Next nodes that are final, bonus, missing from the state map or not Locked are
		/// skipped, and dependency links are refreshed for each candidate. With no candidates, the
		/// final puzzle is unlocked once every regular puzzle is solved.
		/// </summary>
		private IEnumerator UpdateStatesOfNextNodes(MapNodeState targetState)
		{
			if (targetState.MapSpot.PuzzleId == _finalPuzzleId)
			{
				yield return UnlockBonusPuzzles(targetState.MapSpot);
				yield break;
            }
			
			var unlockInfos = new List<UnlockInfo>(4);

			int[] nextNodes = _nodes[targetState.NodeIdx].NextPuzzleIndices;

			if (nextNodes != null && nextNodes.Length > 0)
			{
				for (int i = 0; i < nextNodes.Length; i++)
				{
					int nextIdx = nextNodes[i];
					MapNode nextMapNode = _nodes[nextIdx];
					
					if (nextMapNode.PuzzleId == _finalPuzzleId || IsBonusPuzzle(nextMapNode.PuzzleId))
					{
						continue;
                    }
					
					if (!_idToNodeState.ContainsKey(nextMapNode.PuzzleId))
					{
						// Saved puzzles could contain different lists of the puzzles
						continue;
                    }
					
					MapNodeState nextMapNodeState = _idToNodeState[nextMapNode.PuzzleId];

					if (nextMapNodeState.PuzzleState != PuzzleState.Locked)
					{
						continue;
                    }
					
					bool isReadyToPlay = true;
					int[] dependencies = nextMapNode.DependencyPuzzleIndices;

					#region Dependencies

					if (dependencies != null && dependencies.Length > 0)
					{
						int fullfilledDependency = 0;
						for (int j = 0; j < dependencies.Length; j++)
						{
							MapNodeState otherState = _idToNodeState[_nodes[dependencies[j]].PuzzleId];
							if (otherState.PuzzleState == PuzzleState.Solved)
							{
								nextMapNodeState.MapSpot.RemoveDependencyLinkTo(otherState.MapSpot);
								fullfilledDependency++;
							}
							else
							{
								nextMapNodeState.MapSpot.AddDependencyLinkTo(otherState.MapSpot);
							}
						}

						// Ready only when every dependency is Solved; otherwise the node appears
						// but stays locked by dependency.
						isReadyToPlay = fullfilledDependency == dependencies.Length;
					}

					#endregion
					
					unlockInfos.Add(new UnlockInfo()
					{
						IsReadyToPlay = isReadyToPlay,
						MapNode = nextMapNode,
						MapNodeState = nextMapNodeState
					});
				}
			}

			if (unlockInfos.Count == 0)
			{
				if (ReadyToUnlockFinalPuzzle())
				{
					yield return UnlockFinalPuzzle(targetState);
				}
				yield break;
            }

			// Revealed in ascending Order so the animations follow the displayed numbering.
			if (unlockInfos.Count > 1)
			{
				unlockInfos.Sort((a, b) => a.MapNode.Order.CompareTo(b.MapNode.Order));
			}

			// Per node: animated edge from the solved node, edges to its other revealed required
			// nodes, a wait for the edge when it animates, area unlock, a camera move there when a
			// new area opened or the spot is more than 4 units away, the state change, then the
			// camera returns.
			for (int i = 0; i < unlockInfos.Count; i++)
			{
				UnlockInfo info = unlockInfos[i];
				
				bool willCreateDots = false;
				bool edgeCreated = false;

				// willCreateDots gets false at once when the edge already exists, so no wait
				// follows; onDone is not called in that case.
				TryToCreateEdge(targetState.NodeIdx, info.MapNodeState.NodeIdx, true,
					value => willCreateDots = value, () => edgeCreated = true);

				UpdateEdgesToRequiredPuzzles(info.MapNodeState.NodeIdx);

				if (willCreateDots)
				{
					yield return new WaitUntil(() => edgeCreated);
                }

				bool unlockedNewAreas = false;
				yield return TryToUnlockArea(info.MapNodeState, hasAreasToUnlock => unlockedNewAreas = hasAreasToUnlock);

				if (willCreateDots)
				{
					if (unlockedNewAreas || Vector3.Distance(info.MapNodeState.MapSpot.transform.position, targetState.MapSpot.transform.position) > 4.0f)
					{
						yield return CameraDirector.Instance.CreateMoveTo(info.MapNodeState.MapSpot.transform.position);
					}
				}

				if (info.IsReadyToPlay)
				{
					info.MapNodeState.PuzzleState = PuzzleState.Unlocked;
					info.MapNodeState.MapSpot.State = MapSpot.MapSpotState.Ready;
				}
				else
				{
					info.MapNodeState.PuzzleState = PuzzleState.LockedByDependency;
					info.MapNodeState.MapSpot.State = MapSpot.MapSpotState.LockedByDependency;
				}

				// MapNodeState is a class, so the state set above already applies to this entry.
				_idToNodeState[info.MapNode.PuzzleId] = info.MapNodeState;

				if (willCreateDots)
				{
					// Let the animation could play a bit
					yield return new WaitForSeconds(0.6f);
					yield return CameraDirector.Instance.CreateMoveTo(targetState.MapSpot.transform.position);
				}
			}
		}

		/// <summary>
		/// Needs at least one entry in the final node's RequiredPuzzleIndices and uses only the
		/// first as the edge source. Moves the camera to the final spot, waits for the model's
		/// final-area unlock, draws the edge, marks the puzzle Unlocked and Ready, returns the
		/// camera and sets the unlocked flag last.
		/// </summary>
		private IEnumerator UnlockFinalPuzzle(MapNodeState sourceMapSpotState)
		{
			MapNodeState finalMapNodeState = _idToNodeState[_finalPuzzleId];
			MapNode finalMapNode = _nodes[finalMapNodeState.NodeIdx];
			
			MapSpot finalMapSpot = finalMapNodeState.MapSpot;
			
			if (finalMapNode.RequiredPuzzleIndices.Length < 1)
			{
				Debug.LogWarning("One puzzle is required!", this);
				yield break;
			}
			if (finalMapNode.RequiredPuzzleIndices.Length > 1)
			{
				Debug.LogWarning("Ref. more than one puzzles; all > 1 will be ignored", this);
			}

			int requiredIdx = finalMapNode.RequiredPuzzleIndices[0];

			yield return CameraDirector.Instance.CreateMoveTo(finalMapSpot.transform.position);
            
			bool done = false;
			_puzzleMapModel.UnlockFinalArea(() => { done = true; });
			yield return new WaitUntil(() => done);
			
			bool willCreateDots = false;
			bool edgeCreated = false;

			TryToCreateEdge(requiredIdx, finalMapNodeState.NodeIdx, true, 
				value => willCreateDots = value, () => edgeCreated = true);

			UpdateEdgesToRequiredPuzzles(finalMapNodeState.NodeIdx);

			if (willCreateDots)
			{
				yield return new WaitUntil(() => edgeCreated);
			}
            
			finalMapNodeState.PuzzleState = PuzzleState.Unlocked;
			finalMapNodeState.MapSpot.State = MapSpot.MapSpotState.Ready;
			_idToNodeState[finalMapNode.PuzzleId] = finalMapNodeState;

			if (willCreateDots)
			{
				yield return new WaitForSeconds(1.2f);
				yield return CameraDirector.Instance.CreateMoveTo(sourceMapSpotState.MapSpot.transform.position);
			}

			_isFinalPuzzleUnlocked = true;
		}

		/// <summary>
		/// Walks _bonusPuzzleIds from last to first; for each one it moves the camera there, draws
		/// an animated edge from its first required node, unlocks it and pauses 0.6 seconds. Ends
		/// with the camera back at startSpot, the solved final puzzle's spot.
		/// </summary>
		private IEnumerator UnlockBonusPuzzles(MapSpot startSpot)
		{
			for (int i = _bonusPuzzleIds.Length - 1; i >= 0; i--)
			{
				MapNodeState state = _idToNodeState[_bonusPuzzleIds[i]];
				MapNode mapNode = _nodes[state.NodeIdx];
				MapSpot spot = state.MapSpot;
				
				yield return CameraDirector.Instance.CreateMoveTo(spot.transform.position);
                
				bool willCreateDots = false;
				bool edgeCreated = false;

				int requiredIdx = mapNode.RequiredPuzzleIndices[0];

				TryToCreateEdge(requiredIdx, state.NodeIdx, true,
					value => willCreateDots = value, () => edgeCreated = true);

				UpdateEdgesToRequiredPuzzles(state.NodeIdx);

				if (willCreateDots)
				{
					yield return new WaitUntil(() => edgeCreated);
				}
				
				state.PuzzleState = PuzzleState.Unlocked;
				spot.State = MapSpot.MapSpotState.Ready;
				
				// Let the animation could play a bit
				yield return new WaitForSeconds(0.6f);
			}

			yield return CameraDirector.Instance.CreateMoveTo(startSpot.transform.position);
		}

		/// <summary>
		/// False when the final puzzle is already past Locked; otherwise true only when every
		/// puzzle that is neither bonus nor final is Solved.
		/// </summary>
		private bool ReadyToUnlockFinalPuzzle()
		{
			if (_idToNodeState.ContainsKey(_finalPuzzleId) && _idToNodeState[_finalPuzzleId].PuzzleState != PuzzleState.Locked)
			{
				// Unlocked or Solved
				return false;
            }
			
			foreach (KeyValuePair<long, MapNodeState> idToMapNodeState in _idToNodeState)
			{
				if (!IsBonusPuzzle(idToMapNodeState.Key) &&
					idToMapNodeState.Value.PuzzleState != PuzzleState.Solved &&
					idToMapNodeState.Key != _finalPuzzleId)
				{
					return false;
                }
			}

			return true;
		}

		/// <summary>
		/// Adds animated edges from a newly revealed node to each required node that is not Locked;
		/// pairs already connected are skipped by TryToCreateEdge.
		/// </summary>
		private void UpdateEdgesToRequiredPuzzles(int idx)
		{
			MapNode node = _nodes[idx];

			if (node.RequiredPuzzleIndices == null || node.RequiredPuzzleIndices.Length == 0)
			{
				return;
            }
            
			for (int i = 0; i < node.RequiredPuzzleIndices.Length; i++)
			{
				int reqIdx = node.RequiredPuzzleIndices[i];
				MapNode reqNode = _nodes[reqIdx];

				if (_idToNodeState[reqNode.PuzzleId].PuzzleState == PuzzleState.Locked)
				{
					continue;
                }
                
				TryToCreateEdge(idx, reqIdx, true);
			}
		}

		/// <summary>
		/// Creates one edge object per unordered node pair, placed at the node positions offset by
		/// this object's world position. When the pair already exists, only willCreateDots(false)
		/// is called.
		/// </summary>
		private void TryToCreateEdge(int idx0, int idx1, bool animate = false, Action<bool> willCreateDots = null, Action onDone = null)
		{
			// Probe value with no model, since equality ignores the model.
			var edge = new Edge(idx0, idx1, null);
			if (_edges.Contains(edge))
			{
				willCreateDots?.Invoke(false);
				return;
			}

			Vector3 fromPos = _nodes[idx0].Position;
			Vector3 toPos = _nodes[idx1].Position;
			Vector3 rootPos = transform.position;

			GameObject obj = Instantiate(_mapEdgePrefab.gameObject, _edgesRoot);
			MapEdge mapEdge = obj.GetComponent<MapEdge>();
			mapEdge.Place(fromPos + rootPos, toPos + rootPos, animate, willCreateDots, onDone);

			_edges.Add(new Edge(idx0, idx1, obj));
		}

		/// <summary>
		/// Reports a click only on the frame the left button goes from up to down. Example: pressed
		/// in frame 1 returns true, held in frame 2 returns false, released in frame 3 clears the
		/// flag so the next press counts again.
		/// </summary>
		private bool GetClickPosition(out Vector2 clickPosition)
		{
			clickPosition = Vector2.zero;
			bool button0Pressed = false;

			if (!_mouseButtonDown)
			{
				bool button0IsPressed = Input.GetMouseButton(0);

				if (button0IsPressed)
				{
					button0Pressed = true;
					_mouseButtonDown = true;
				}
			}
			else
			{
				bool button0IsPressed = Input.GetMouseButton(0);

				if (!button0IsPressed)
				{
					_mouseButtonDown = false;
				}
			}

			if (button0Pressed)
			{
				clickPosition = Input.mousePosition;
			}

			return button0Pressed;
		}

		/// <summary>
		/// Touch counterpart of GetClickPosition: reports the first touch only in its Began phase,
		/// and clears the held flag when it ends, is canceled, or no touch is present.
		/// </summary>
		private bool GetTapPosition(out Vector2 clickPosition)
		{
			clickPosition = Vector2.zero;
            
			if (Input.touchCount < 1)
			{
				_mouseButtonDown = false;
				return false;
            }

			Touch touch = Input.GetTouch(0);

			switch (touch.phase)
			{
				case TouchPhase.Began:
					_mouseButtonDown = true;
					clickPosition = touch.position;
					return true;
				case TouchPhase.Ended :
					_mouseButtonDown = false;
					break;
				case TouchPhase.Canceled:
					_mouseButtonDown = false;
					break;
			}

			return false;
		}

		/// <summary>
		/// Calls HaveBeenChosen on the spot, then moves the marker through SetPosition with a
		/// playable flag when it is visible, or places it directly keeping its own z when hidden.
		/// Assigning SelectedSpot last updates the music and raises SpotSelected.
		/// </summary>
		private void PlaceSelectedSpotMarker(MapSpot spot)
		{
			spot.HaveBeenChosen();

			if (_selectedSpotMarker.gameObject.activeInHierarchy)
			{
				bool puzzleCanBePlayed = spot.State == MapSpot.MapSpotState.Ready || spot.State == MapSpot.MapSpotState.Finished;
				_selectedSpotMarker.SetPosition(spot.transform.position, puzzleCanBePlayed);
			}
			else
			{
				Vector3 pos = spot.transform.position;
				pos.z = _selectedSpotMarker.transform.position.z;
				_selectedSpotMarker.transform.position = pos;
			}
			
			SelectedSpot = spot;
		}

		private void ShowSelectedSpotMarker() => _selectedSpotMarker.gameObject.SetActive(true);

		private void HideSelectedSpotMarker() => _selectedSpotMarker.gameObject.SetActive(false);

		#endregion

		/// <summary>
		/// Undirected connection between two node indices; the stored GameObject lets
		/// ResetAllUpToFirstPuzzle destroy it.
		/// </summary>
		private struct Edge : IEquatable<Edge>, IEqualityComparer<Edge>
		{
			public readonly int Id0;
			public readonly int Id1;
			public readonly GameObject Model;

			public Edge(int id0, int id1, GameObject model)
			{
				Id0 = id0;
				Id1 = id1;
				Model = model;
			}

			/// <summary>
			/// Both equality forms accept the pair in either order, so (2,5) equals (5,2).
			/// </summary>
			public bool Equals(Edge a, Edge b) => (a.Id0 == b.Id0 && a.Id1 == b.Id1) || (a.Id0 == b.Id1 && a.Id1 == b.Id0);

			public bool Equals(Edge other) => (Id0 == other.Id0 && Id1 == other.Id1) || (Id0 == other.Id1 && Id1 == other.Id0);

			public override bool Equals(object obj)
			{
				if (obj is null) { return false; }

				return obj is Edge other && Equals(other);
			}

			/// <summary>
			/// XOR is symmetric, so (2,5) and (5,2) hash alike, matching the order-free equality;
			/// the model is part of neither.
			/// </summary>
			public override int GetHashCode() => Id0.GetHashCode() ^ Id1.GetHashCode();

			public int GetHashCode(Edge edge) => edge.GetHashCode();
		}

		/// <summary>
		/// Serialized graph node whose index arrays point into _nodes. It opens when any one
		/// required puzzle is finished, its next puzzles are revealed when it is solved, and all
		/// its dependencies must be solved before it is playable; Order is the number shown to the
		/// player.
		/// </summary>
		[Serializable]
		private class MapNode
		{
			#region Serialized Fields

			[SerializeField] public long PuzzleId;
			[SerializeField] public int[] RequiredPuzzleIndices;
			[SerializeField] public int[] NextPuzzleIndices;
			[SerializeField] public int[] DependencyPuzzleIndices;
			[SerializeField] public Vector2 Position;
			[SerializeField] public int Order;

			#endregion
		}

		/// <summary>
		/// Mutable runtime state for one node, shared by reference between _idToNodeState and the
		/// coroutines.
		/// </summary>
		private class MapNodeState
		{
			public int NodeIdx;
			public PuzzleState PuzzleState;
			public MapSpot MapSpot;

			public MapNodeState(int nodeIdx, PuzzleState state, MapSpot spot)
			{
				NodeIdx = nodeIdx;
				PuzzleState = state;
				MapSpot = spot;
            }
        }

		/// <summary>
		/// A next node chosen for reveal, with whether all its dependencies were already solved.
		/// </summary>
		private class UnlockInfo
		{
			public MapNode MapNode;
			public MapNodeState MapNodeState;
			public bool IsReadyToPlay;
        }
        
        /// <summary>
        /// Progression state; LockedByDependency means revealed but waiting on dependencies.
        /// </summary>
        private enum PuzzleState
		{
			Locked,
			LockedByDependency,
			Unlocked,
			Solved
		}
	}
}
