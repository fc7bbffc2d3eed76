/*
 * Cherry is an obstacle that, when collected with a puzzle tile, turns into copies of that tile at
 * its target positions. It moves the tile to the first target, spawns a copy at each remaining
 * target, and passes any cherry found at a target the tile or copy placed there, so collection can
 * chain. If any target cell is blocked or held by something other than a cherry, it resets its
 * scratch arrays, tells the tile the combine failed and returns false. A storable passed to Init
 * is wrapped in a snapshot, and the cherry registers with the snapshot manager on enable and
 * disable only while that storable is set.
 */
using System;
using System.Collections.Generic;
using Assets.Game.Scripts.PuzzleSystem;
using Assets.Game.Scripts.Visual.Effects;
using Assets.Utilities.Pool;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Game.Scripts.GameLogic
{
	[DisallowMultipleComponent]
	public class Cherry : Obstacle, IPoolableGameObject, IVaporizable
	{
		/// <summary>
		/// Each entry yields one grid cell: the first receives the collecting tile itself and each
		/// later one a spawned copy.
		/// </summary>
		[SerializeField] private Transform[] _targetPositions;
		[SerializeField] private Color _mainColor;
		
		/// <summary>
		/// Scratch arrays sized in Awake to match _targetPositions, filled during Collect and set
		/// back to null before it returns.
		/// </summary>
		private Cell[] _targetCells;
		private Cherry[] _otherCherries;
		private IStorable _storable;

		public Color MainColor => _mainColor;

		/// <summary>
		/// On restore, calls Store on the captured storable when one was given and reports the
		/// cherry as changed; Clear drops both references.
		/// </summary>
		private class CherrySnapshot: IEntityStateSnapshot
		{
			private Cherry _cherry;
			private IStorable _storable;
			
			public CherrySnapshot(Cherry cherry, IStorable storable)
			{
				_cherry = cherry;
				_storable = storable;
			}
			
			public void Clear()
			{
				_cherry = null;
				_storable = null;
			}

			public void Restore(Action<IEntityState> hasChanged)
			{
				if (_storable == null)
					return;

				_storable.Store();
				hasChanged(_cherry);
			}
		}
		
		/// <summary>
		/// The snapshot is added to the last snapshot collection before _storable is set, so
		/// enabling and disabling register with the manager only after Init.
		/// </summary>
		public void Init(IStorable storable)
		{
			GameplayFrame.Instance.SnapshotManager.AddToLastCollection(new CherrySnapshot(this, storable));
			_storable = storable;
		}

		public void Deinit()
		{
			_storable = null;
		}

		protected override void Awake()
		{
			base.Awake();
			_targetCells = new Cell[_targetPositions.Length];
			_otherCherries = new Cherry[_targetPositions.Length];
		}

		/// <summary>
		/// During application quit both base.OnDisable and snapshot removal are skipped.
		/// </summary>
		protected override void OnDisable()
		{
			if (Quitting)
				return;

			base.OnDisable();
			if (_storable == null)
				return;
			
			GameplayFrame.Instance.SnapshotManager.Remove(this);
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			if (_storable == null)
				return;

			GameplayFrame.Instance.SnapshotManager.Add(this);
		}

		/// <summary>
		/// Example: with three targets where cell 1 holds another cherry, the tile moves to cell 0,
		/// copies spawn at cells 1 and 2, and the cherry at cell 1 is collected with the copy
		/// spawned there.
		/// </summary>
		public bool Collect(PuzzleTile toDuplicate)
		{
			// Deactivating here runs OnDisable, which removes the cherry from the snapshot manager
			// when it has a storable.
			gameObject.SetActive(false);
			var allTargetsAreAvailable = true;
			var gridAccessor = GameplayFrame.Instance.PuzzleManager.GridAccessor;

			for (var i = 0; i < _targetPositions.Length; i++)
				_targetCells[i] = gridAccessor.ToCell(_targetPositions[i].position);

			// A blocked cell with no occupant fails too, because a null occupant falls to the
			// default case.
			for (var i = 0; i < _targetCells.Length; i++)
				if (_targetCells[i].IsBlocked || _targetCells[i].Occupant != null)
					switch (_targetCells[i].Occupant)
					{
						case Cherry cherry:
							_otherCherries[i] = cherry;
							break;

						default:
							allTargetsAreAvailable = false;
							break;
					}

			if (!allTargetsAreAvailable)
			{
				// Clears entries recorded before the failing cell was found, so the next Collect
				// starts empty.
				for (var i = 0; i < _targetPositions.Length; i++)
				{
					_targetCells[i] = null;
					_otherCherries[i] = null;
				}

				toDuplicate.CombineFailed();
				EffectsCollection.Instance.PlayDuplicateFailEffect(transform.position);
				return false;
			}

			toDuplicate.Cell = _targetCells[0];
			EffectsCollection.Instance.PlayPuzzleTileAppearEffect(toDuplicate.transform.position, toDuplicate.MainColor);
			
			for (var i = 1; i < _targetCells.Length; i++)
			{
				var puzzleTile = GameplayFrame.Instance.SpawnableManager.SpawnPuzzleTile(toDuplicate, _targetCells[i]);
				
				EffectsCollection.Instance.PlayPuzzleTileAppearEffect(puzzleTile.transform.position, puzzleTile.MainColor);
				_targetCells[i] = null;
				
				if (_otherCherries[i] != null)
				{
					_otherCherries[i].Collect(puzzleTile);
					_otherCherries[i] = null;
				}
			}

			// The cherry at the first target is collected last, after all copies have been placed.
			if (_otherCherries[0] != null)
			{
				_otherCherries[0].Collect(toDuplicate);
				_otherCherries[0] = null;
			}

			if (toDuplicate.Cluster != null)
				GameplayFrame.Instance.ClusterManager.Remove(toDuplicate);

			EffectsCollection.Instance.PlayCherryCollectedEffect(transform.position);
			return true;
		}

		public void Vaporize()
		{
			EffectsCollection.Instance.PlayCherryVaporizeEffect(transform.position, _mainColor);
		}

		/// <summary>
		/// Cherries the game rules will collect keep their current cell.
		/// </summary>
		protected override void ApplyCell(Cell value)
		{
			if (GameplayFrame.Instance.GameRules.WillBeCollected(this))
				return;

			base.ApplyCell(value);
		}
	}
}
