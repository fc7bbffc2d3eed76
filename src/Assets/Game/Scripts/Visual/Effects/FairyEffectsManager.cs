/*
 * Gives particle feedback around snapshot restores. Before a restore it records every cell
 * occupant's position. Afterwards it emits a burst at each recorded position whose occupant now
 * sits elsewhere, plus one burst at the fairy model. Each changed gameplay object also gets
 * repeated single-particle emissions. Event subscriptions follow OnEnable and OnDisable, while the
 * puzzle and fairy references follow puzzle load and unload.
 */
using System;
using System.Collections.Generic;
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.PuzzleSystem;
using Assets.Game.Scripts.Visual.Models;
using Assets.Utilities.Types.Extensions;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Game.Scripts.Visual.Effects
{
	public class FairyEffectsManager : MonoBehaviour
	{
		[SerializeField] private ParticleSystem _disappearEffect;
		[SerializeField] private ParticleSystem _stateRestoredEffect;
		[SerializeField] private ParticleSystem _fairyPowerUse;

		private Puzzle _puzzle;
		/// <summary>
		/// Occupant positions captured before a restore, indexed like CellOccupants. It starts with
		/// 64 slots.
		/// </summary>
		private Vector3[] _positionsBuffer;
		private Transform _fairyPosition;


		private void Awake() => _positionsBuffer = new Vector3[64];

		private void OnDisable()
		{
			GameplayFrame gameplayFrame = GameplayFrame.Instance;

			SnapshotManager snapshotManager = gameplayFrame.SnapshotManager;
			snapshotManager.BeforeRestoring -= SnapshotManagerOnBeforeRestoring;
			snapshotManager.HasChanged -= SnapshotManagerOnHasChanged;
			snapshotManager.Restored -= SnapshotManagerOnRestored;

			PuzzleManager puzzleManager = gameplayFrame.PuzzleManager;
			puzzleManager.PuzzleLoaded -= PuzzleManagerOnPuzzleLoaded;
			puzzleManager.PuzzleUnloaded -= PuzzleManagerOnPuzzleUnloaded;
		}

		private void OnEnable()
		{
			GameplayFrame gameplayFrame = GameplayFrame.Instance;

			SnapshotManager snapshotManager = gameplayFrame.SnapshotManager;
			snapshotManager.BeforeRestoring += SnapshotManagerOnBeforeRestoring;
			snapshotManager.HasChanged += SnapshotManagerOnHasChanged;
			snapshotManager.Restored += SnapshotManagerOnRestored;

			PuzzleManager puzzleManager = gameplayFrame.PuzzleManager;
			puzzleManager.PuzzleLoaded += PuzzleManagerOnPuzzleLoaded;
			puzzleManager.PuzzleUnloaded += PuzzleManagerOnPuzzleUnloaded;
		}

		private void PuzzleManagerOnPuzzleUnloaded()
		{
			_puzzle = null;
			_fairyPosition = null;
		}

		private void PuzzleManagerOnPuzzleLoaded(Puzzle puzzle)
		{
			_puzzle = puzzle;

			int size = _puzzle.CellOccupants.Count;
			// Grows the buffer to the count plus 8 once the count reaches capacity. For example,
			// 64 occupants give 72 slots.
			if (size >= _positionsBuffer.Length)
			{
				Array.Resize(ref _positionsBuffer, size + 8);
			}

			// The fairy is looked up once per load. If none is found, _fairyPosition stays null
			// and the power burst is skipped.
			FairyModelExtension fairyModel = FindObjectOfType<FairyModelExtension>();
			if (fairyModel != null)
			{
				_fairyPosition = fairyModel.transform;
			}
		}

		private void SnapshotManagerOnBeforeRestoring()
		{
			IReadOnlyList<ICellOccupant> occupants = _puzzle.CellOccupants;

			for (int i = 0; i < occupants.Count; i++)
			{
				_positionsBuffer[i] = occupants[i].Behaviour.transform.position;
			}
		}

		private void SnapshotManagerOnHasChanged(IEntityState state)
		{
			if (state is GameplayObject gameplayObject)
			{
				// The lambda captures gameplayObject and reads its position on each call, so the
				// emission follows the object if it moves.
				this.CallsOverTime(() =>
				{
					_stateRestoredEffect.transform.position = gameplayObject.transform.position;
					_stateRestoredEffect.Emit(1);
				}, 4, 0.3f);
			}
		}

		private void SnapshotManagerOnRestored()
		{
			IReadOnlyList<ICellOccupant> occupants = _puzzle.CellOccupants;

			for (int i = 0; i < occupants.Count; i++)
			{
				Vector3 oldPosition = _positionsBuffer[i];
				// Slot i is compared with occupant i, matching the order recorded in
				// SnapshotManagerOnBeforeRestoring.
				if (oldPosition != occupants[i].Behaviour.transform.position)
				{
					_disappearEffect.transform.position = oldPosition;
					_disappearEffect.Emit(8);
				}
			}

			if (_fairyPosition != null && _fairyPowerUse != null)
			{
				_fairyPowerUse.transform.position = _fairyPosition.position;
				_fairyPowerUse.Emit(1);
			}
		}
	}
}
