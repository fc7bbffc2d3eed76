/*
 * Cluster keeps a list of IClusterable members whose first entry acts as the source, and notifies
 * each member through AddedToCluster and RemovedFromCluster as membership changes. It listens to
 * puzzle manager events to hold the current grid accessor and whether a puzzle is active, emptying
 * itself when a puzzle loads or unloads. Build overloads replace the contents, Add and AddRange
 * append without duplicates, and removing the source dissolves the whole cluster. UpdateCluster
 * regrows a one-member cluster by asking the grid accessor to fill the list starting from the
 * source.
 */
using System;
using System.Collections.Generic;
using Assets.Game.Scripts.Visual.Effects;
using Assets.Utilities.AssetsReferences.ReferenceTypes;
using Assets.Utilities.Pool;
using JetBrains.Annotations;
using UnityEngine;
using Assets.Game.Scripts.PuzzleSystem;

namespace Assets.Game.Scripts.GameLogic
{
	public sealed class Cluster : IClearableCollection<IClusterable>
	{
		/// <summary>
		/// Initial capacity of both lists and fixed length of both arrays.
		/// </summary>
		public const int BufferCapacity = 64;
		
		private IGridAccessor _gridAccessor;
		
		private List<IClusterable> _entities;
		private List<IClusterable> _entitiesBuffer;
		private IClusterable[] _buffer0;
		private IClusterable[] _buffer1;

		/// <summary>
		/// True from BeforeLoadPuzzle until BeforeUnloadPuzzle or application quit; while false,
		/// UpdateCluster leaves a one-member cluster empty.
		/// </summary>
		private bool _activePuzzleExist;

		public int EntitiesCount => _entities.Count;
		
		public IReadOnlyList<IClusterable> Entities => _entities;

		public Cluster()
		{
			_entities = new List<IClusterable>(BufferCapacity);
			_entitiesBuffer = new List<IClusterable>(BufferCapacity);
			_buffer0 = new IClusterable[BufferCapacity];
			_buffer1 = new IClusterable[BufferCapacity];

			// Subscription waits until the puzzle manager is awake; the initial active flag counts
			// a puzzle as active when Ready, or Loading with an entity state already present.
			GameplayFrame.Instance.PuzzleManager.ExecuteIfAwaken(behaviour =>
			{
				if (behaviour is not PuzzleManager puzzleManager)
					return;
				
				// Clear runs before the flag is set, and the grid accessor stays null until
				// PuzzleLoaded supplies the puzzle.
				puzzleManager.BeforeLoadPuzzle += () =>
				{
					Clear();
					_activePuzzleExist = true;
				};
				
				puzzleManager.PuzzleLoaded += (puzzle) =>
				{
					_gridAccessor = puzzle;
				};

				puzzleManager.BeforeUnloadPuzzle += puzzle =>
				{
					_gridAccessor = null;
					_activePuzzleExist = false;
					Clear();
				};

				_activePuzzleExist =
					puzzleManager.PlayableState == PuzzleManager.PuzzlePlayableState.Ready 
					|| puzzleManager.PlayableState == PuzzleManager.PuzzlePlayableState.Loading && puzzleManager.EntityState != null;

				Application.quitting += () => _activePuzzleExist = false;
			});

		}

		#region Adding

		public void Build([NotNull] IClusterable a, [NotNull] IClusterable b)
		{
			if (_entities.Count > 0)
				Clear();

			_entities.Add(a);
			_entities.Add(b);
			
			a.AddedToCluster(this);
			b.AddedToCluster(this);
		}

		/// <summary>
		/// Lists with fewer than two entries are ignored, leaving current members in place.
		/// </summary>
		public void Build([NotNull] IReadOnlyList<IClusterable> entities)
		{
			if (entities.Count < 2)
				return;
			
			if (_entities.Count > 0)
				Clear();

			_entities.AddRange(entities);

			for (var i = 0; i < _entities.Count; i++)
				_entities[i].AddedToCluster(this);
		}

		/// <summary>
		/// Copies the half-open range [from, to); from 2 to 5 adds indices 2, 3 and 4.
		/// </summary>
		public void Build([NotNull] IReadOnlyList<IClusterable> entities, int from, int to)
		{
			if (entities.Count < 2)
				return;
			
			if (_entities.Count > 0)
				Clear();

			for (var i = from; i < to; i++)
			{
				var entity = entities[i];
				_entities.Add(entity);
				entity.AddedToCluster(this);
			}
		}

		/// <summary>
		/// If the entity is already the source, the cluster is only regrown; an immovable entity is
		/// ignored without clearing; otherwise the cluster is reduced to this entity and grown by
		/// UpdateCluster.
		/// </summary>
		public void Build([NotNull] IClusterable entity)
		{
			if (_entities.Count > 0 && _entities[0] == entity)
			{
				UpdateCluster();
				return;
			}

			if (!entity.IsMovable)
				return;
			
			Clear();
			_entities.Add(entity);
			UpdateCluster();
		}
		
		/// <summary>
		/// An entity whose Cluster already points here is not notified again; with
		/// removeFromExistingCluster it is detached from its previous cluster first.
		/// </summary>
		public void Add([NotNull] IClusterable clusterable, bool removeFromExistingCluster = false)
		{
			if (!_entities.Contains(clusterable))
				_entities.Add(clusterable);

			if (clusterable.Cluster == this)
				return;

			if (removeFromExistingCluster)
				clusterable.Cluster?.Remove(clusterable);
				
			clusterable.AddedToCluster(this);
		}

		public void AddRange([NotNull] IReadOnlyList<IClusterable> entities, bool removeFromExistingCluster = false)
		{
			for (var i = 0; i < entities.Count; i++)
			{
				var entity = entities[i];
				
				if (!_entities.Contains(entity))
					_entities.Add(entity);
				
				if (entity.Cluster == this)
					continue;
				
				if (removeFromExistingCluster)
					entity.Cluster?.Remove(entity);
				
				entity.AddedToCluster(this);
			}
		}

		#endregion

		#region Removing

		public void Remove([NotNull] IClusterable entity)
		{
			if (_entities.Count == 0)
				return;

			if (_entities[0] == entity)
			{
				Clear();
				return;
			}

			if (!_entities.Remove(entity))
				return;

			entity.RemovedFromCluster(this);
			UpdateCluster();
		}
		
		/// <summary>
		/// Every listed entity is notified even if it was not a member; regrowing happens only when
		/// updateCluster is true.
		/// </summary>
		public void Remove([NotNull]IReadOnlyList<IClusterable> entities, bool updateCluster = false)
		{
			if (_entities.Count == 0)
				return;

			for (var i = 0; i < entities.Count; i++)
			{
				var entity = entities[i];
				_entities.Remove(entity);
				entity.RemovedFromCluster(this);
			}
			
			if (updateCluster)
				UpdateCluster();
		}

		#endregion

		public bool Contains(IClusterable clusterable)
		{
			return _entities.Contains(clusterable);
		}

		/// <summary>
		/// With a single member, the occupant of the given clusterable's cell is added when it is a
		/// T, and the grid accessor may then add connected entities.
		/// </summary>
		public void SelectClusteredByType<T>([NotNull] IClusterable clusterable, List<T> selection)
		{
			if (selection.Count > 0)
				selection.Clear();

			if (_entities.Count < 1)
				return;

			if (_entities.Count < 2)
			{
				var candidate = clusterable.Cell.Occupant;

				if (candidate is T typed)
					selection.Add(typed);
			}
			
			_gridAccessor?.SelectConnectedByType(clusterable, selection);
		}

		public bool DoesContainInitialElement([NotNull] IClusterable[] selection)
		{
			if (_entities.Count == 0)
				return false;

			for (var i = 0; i < selection.Length; i++)
				if (selection[i] == _entities[0])
					return true;

			return false;
		}

		/// <summary>
		/// Removes and notifies the given entities without checking membership or regrowing.
		/// </summary>
		public void SplitOff([NotNull] IClusterable[] selection)
		{
			for (var i = 0; i < selection.Length; i++)
			{
				_entities.Remove(selection[i]);
				selection[i].RemovedFromCluster(this);
			}
		}

		/// <summary>
		/// Only one-member clusters are rebuilt: the source is detached, the list emptied, and
		/// CreateCluster fills it from the source; with no active puzzle, no accessor, or a false
		/// result the cluster stays empty.
		/// </summary>
		public void UpdateCluster()
		{
			if (_entities.Count == 0)
				return;

			var source = _entities[0];
			if (_entities.Count == 1)
			{
				_entities[0].RemovedFromCluster(this);
				_entities.Clear();

				if (!_activePuzzleExist || _gridAccessor == null || !_gridAccessor.CreateCluster(source, _entities))
					return;

				for (var i = 0; i < _entities.Count; i++) _entities[i].AddedToCluster(this);
			}
			else
				Debug.Log("CHECK!!!! cluster 218");
		}

		public void ReAddEntities()
		{
			if (_entities.Count == 0)
				return;

			for (var i = 0; i < _entities.Count; i++)
				_entities[i].AddedToCluster(this);
		}

		/// <summary>
		/// Members are notified before the list is emptied; the scratch buffers are zeroed on every
		/// call.
		/// </summary>
		public void Clear()
		{
			if (_entities.Count > 0)
			{
				for (var i = 0; i < _entities.Count; i++)
					_entities[i].RemovedFromCluster(this);

				_entities.Clear();
			}

			_entitiesBuffer.Clear();

			Array.Clear(_buffer0, 0, _buffer0.Length);
			Array.Clear(_buffer1, 0, _buffer1.Length);
		}

		public void AddTo(List<ICellOccupant> list)
		{
			for (var i = 0; i < _entities.Count; i++)
				if (!list.Contains(_entities[i]))
					list.Add(_entities[i]);
		}

		/// <summary>
		/// For each member, walks nextCell while the cell is occupied by this cluster and keeps the
		/// last such cell; members at x=1..3 with nextCell stepping +x all end at x=3, giving one
		/// cell.
		/// </summary>
		public List<Cell> SelectNextCells(Func<Cell, Cell> nextCell)
		{
			var result = new List<Cell>(16);
			for (var i = 0; i < _entities.Count; i++)
			{
				var cell = _entities[i].Cell;
				var first = cell;

				while (cell != null && cell.Occupant is IClusterable { Cluster: { } cluster } && cluster == this)
				{
					first = cell;
					cell = nextCell(cell);
				}

				if (first != null && !result.Contains(first))
					result.Add(first);
			}

			return result;
		}
	}
}
