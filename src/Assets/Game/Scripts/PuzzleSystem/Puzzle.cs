/*
 * Builds a rectangular grid of cells from authored template cells, snaps child gameplay objects
 * onto it as occupants or cell properties, and answers neighbour, position-to-cell and flood-fill
 * cluster queries over it. Awake runs the setup in a fixed order: the grid is built first and
 * stores the I/J offset, object placement then uses that offset and the grid, and the center is
 * computed last from the non-blocked cells. Start launches a coroutine that polls at the end of
 * each frame until every gameplay object is active and ready. Cluster searches are recursive
 * four-neighbour flood fills that mark cells with Check while they are on the current path and
 * clear the mark on the way back. Adding or removing a cell property notifies the listeners
 * registered for that cell, and snapshots gather the snapshots of the active gameplay objects.
 */
using System;
using Assets.Game.Scripts.GameLogic;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Assets.Game.Scripts.Utilities;
using Assets.Utilities;
using Assets.Utilities.Runtime;

namespace Assets.Game.Scripts.PuzzleSystem
{
    [DisallowMultipleComponent]
    public sealed partial class Puzzle : MonoBehaviour, IGridAccessor, IEntityState, ICellPropertiesAccessor
    {
        /// <summary>
        /// Snapshot of the whole puzzle, held as a list of per-object snapshots that are restored
        /// together in the order they were added.
        /// </summary>
        private class PuzzleStateSnapshot : IEntityStateSnapshot
        {
            private readonly List<IEntityStateSnapshot> _snapshots;

            public PuzzleStateSnapshot()
            {
                _snapshots = new List<IEntityStateSnapshot>(128);
            }

            public void Add(IEntityStateSnapshot snapshot)
            {
                // Null entries and entries already in the list are ignored; the Contains check is
                // linear, so each Add costs O(n).
                if (snapshot == null || _snapshots.Contains(snapshot))
                    return;
                _snapshots.Add(snapshot);
            }

            public void Clear()
            {
                _snapshots.Clear();
            }

            public void Restore(Action<IEntityState> hasChanged)
            {
                for (var i = 0; i < _snapshots.Count; i++)
                {
                    _snapshots[i].Restore(hasChanged);
                }
                // The list is emptied after replay, so a second Restore does nothing until the
                // snapshot is filled again.
                _snapshots.Clear();
            }
        }

        [SerializeField, HideInInspector] private Int64 _id;
        [SerializeField] private TemplateCell[] _templateCells;
        [SerializeField] private Visual.BackgroundPatternSetup _backgroundPatternSetup;
        [SerializeField] private Material _shadowsMaterial;
        [SerializeField] private bool _drawGizmos;

        private PuzzlesSetup _setup;
        private int _iNumber;
        private int _jNumber;
        private int[] _ijGridOffset;
        /// <summary>
        /// Midpoint of the bounding box of the non-blocked cell positions, set once in Awake.
        /// </summary>
        private Vector2 _center;
        private GameplayObject[] _gameplayObjects;
        private List<ICellOccupant> _cellOccupants;
        private bool _isReady;
        /// <summary>
        /// Set by OnApplicationQuit so that OnDestroy skips its teardown during application
        /// shutdown.
        /// </summary>
        private bool _quitting;
        /// <summary>
        /// Invoked at the end of OnDestroy, except during application shutdown.
        /// </summary>
        public Action Destroyed;

        /// <summary>
        /// Listener lists keyed by cell; a list is created on the first add for a cell and the key
        /// stays even after the list becomes empty.
        /// </summary>
        private Dictionary<Cell, List<ICellPropertyChangedListener>> _listener =
            new Dictionary<Cell, List<ICellPropertyChangedListener>>(256);

        public Int64 Id => _id;
        public Vector2 Center => _center;
        public IReadOnlyList<ICellOccupant> CellOccupants => _cellOccupants;
        public bool IsReady => _isReady;
        public Material ShadowsMaterial { get => _shadowsMaterial; set => _shadowsMaterial = value; }
        public Visual.BackgroundPatternSetup BackgroundPatternSetup => _backgroundPatternSetup;

        #region Unity Event Functions

        /// <summary>
        /// On failed validation the GameObject is deactivated and Awake returns with the grid
        /// unset. CreateGrid must run before placement, because placement reads _grid and
        /// _ijGridOffset, and CalculateCenter needs the finished grid.
        /// </summary>
        private void Awake()
        {
            if (_templateCells == null || _templateCells.Length < 2)
            {
                gameObject.SetActive(false);
                Debug.LogError(name + " has not enough cells!");
                return;
            }

            _setup = GameSettings.PuzzlesSetup;
            if (_setup == null)
            {
                gameObject.SetActive(false);
                Debug.LogError("Puzzles Setup not found!");
                return;
            }

            CreateGrid();
            FindGameplayObjectsAndPlaceThemOnTheGrid();
            CalculateCenter();

            // Applies the puzzle's background pattern and shadow material, syncs the shadow speed
            // with the manager, and registers the material with the manager so OnDestroy can
            // release it.
            var backgroundManager = Visual.BackgroundPatternManager.Instance;
            backgroundManager.Apply(_backgroundPatternSetup);
            _backgroundPatternSetup.ApplyWithShadow(_shadowsMaterial);
            _backgroundPatternSetup.SetSpeedWithShadow(_shadowsMaterial, backgroundManager.BackgroundSpeed);
            backgroundManager.PuzzleShadowMaterial = _shadowsMaterial;
        }

        private void OnDestroy()
        {
            if (_quitting)
                return;

            _setup = null;
            // The manager's material is cleared only while it is still this puzzle's material, so
            // a material set by another puzzle is left in place.
            if (Visual.BackgroundPatternManager.Instance.PuzzleShadowMaterial == _shadowsMaterial)
            {
                Visual.BackgroundPatternManager.Instance.PuzzleShadowMaterial = null;
            }

            // _grid is only set when Awake passes validation, and the other arrays are created in
            // the same Awake run, so this one check guards all four clears.
            if (_grid != null)
            {
                Array.Clear(_grid, 0, _grid.Length);
                Array.Clear(_ijGridOffset, 0, _ijGridOffset.Length);
                Array.Clear(_gameplayObjects, 0, _gameplayObjects.Length);
                _cellOccupants.Clear();
            }
            
            Destroyed?.Invoke();
        }

        private void OnApplicationQuit()
        {
            _quitting = true;
        }

        private void Start()
        {
            StartCoroutine(UpdateReadyState());
        }

        #endregion

        #region Grid Creation

        /// <summary>
        /// Cell world positions are their template I*cellWidth and J*cellHeight. Example: templates
        /// at (-1,2) and (1,3) give min (-1,2), max (1,3), a 3x2 grid and xOffset = -cellWidth; the
        /// template at (-1,2) lands at grid (0,0) with x = 0*w - w = -w and y = 2h.
        /// </summary>
        private void CreateGrid()
        {
            var cellWidth = _setup.CellWidth;
            var cellHeight = _setup.CellHeight;
            // z comes from the puzzle's transform, while x and y ignore its position.
            var cellPosition = new Vector3(0f, 0f, transform.position.z);
            // Seeds min and max with the extreme int values so the first template cell sets both
            // of them.
            var minIJ = new[] { int.MaxValue, int.MaxValue };
            var maxIJ = new[] { int.MinValue, int.MinValue };
            GetMinAndMax(minIJ, maxIJ);

            _iNumber = maxIJ[0] - minIJ[0] + 1;
            _jNumber = maxIJ[1] - minIJ[1] + 1;
            _grid = new CheckableCell[_iNumber, _jNumber];

            var xOffset = minIJ[0] * cellWidth;
            var yOffset = minIJ[1] * cellHeight;
            for (var i = 0; i < _templateCells.Length; i++)
            {
                var templateCell = _templateCells[i];
                var gridI = templateCell.I - minIJ[0];
                var gridJ = templateCell.J - minIJ[1];
                cellPosition.x = gridI * cellWidth + xOffset;
                cellPosition.y = gridJ * cellHeight + yOffset;
                // The last constructor argument is true for template cells and false for the
                // filler cells made below. If two templates share coordinates, the later one
                // replaces the earlier.
                _grid[gridI, gridJ] = new CheckableCell(this, ref cellPosition, gridI, gridJ, true);
            }

            // Fills every slot no template covered, so after this loop no grid entry is null.
            for (var j = 0; j < _jNumber; j++)
            {
                for (var i = 0; i < _iNumber; i++)
                {
                    if (_grid[i, j] != null)
                        continue;

                    cellPosition.x = i * cellWidth + xOffset;
                    cellPosition.y = j * cellHeight + yOffset;
                    _grid[i, j] = new CheckableCell(this, ref cellPosition, i, j, false);
                }
            }

            // Stores the same array that GetMinAndMax filled.
            _ijGridOffset = minIJ;
        }

        /// <summary>
        /// Writes the results into the caller's arrays in place; it expects them to be pre-seeded
        /// with the extreme values.
        /// </summary>
        private void GetMinAndMax(int[] min, int[] max)
        {
            for (var i = 0; i < _templateCells.Length; i++)
            {
                var cell = _templateCells[i];
                if (cell.I < min[0])
                    min[0] = cell.I;
                if (cell.J < min[1])
                    min[1] = cell.J;
                if (cell.I > max[0])
                    max[0] = cell.I;
                if (cell.J > max[1])
                    max[1] = cell.J;
            }
        }

        /// <summary>
        /// GetComponentsInChildren includes this GameObject itself and, by default, only active
        /// objects. Objects that have neither an occupant nor properties are not placed, but they
        /// stay in _gameplayObjects for the readiness checks and snapshots.
        /// </summary>
        private void FindGameplayObjectsAndPlaceThemOnTheGrid()
        {
            _gameplayObjects = gameObject.GetComponentsInChildren<GameplayObject>();
            _cellOccupants = new List<ICellOccupant>(_gameplayObjects.Length);
            if (_gameplayObjects.Length == 0)
                return;

            var cellWidth = _setup.CellWidth;
            var cellHeight = _setup.CellHeight;
            for (int i = 0, n = _gameplayObjects.Length; i < n; i++)
            {
                var go = _gameplayObjects[i];
                var occupant = go.GetComponent<ICellOccupant>();
                var properties = go.GetComponents<ICellProperty>();
                var hasProperties = properties != null && properties.Length > 0;
                if (occupant == null && !hasProperties)
                    continue;

                var position = go.transform.position;
                // World position to grid index. Example: with cellWidth 1 and offset -1, x = 2.6
                // rounds to 3 and gives index 4. Indices outside the grid are clamped, so an
                // object outside the grid snaps to the nearest edge cell.
                var gridI = Mathf.Clamp(Mathf.RoundToInt(position.x / cellWidth) - _ijGridOffset[0], 0, _iNumber - 1);
                var gridJ = Mathf.Clamp(Mathf.RoundToInt(position.y / cellHeight) - _ijGridOffset[1], 0, _jNumber - 1);
                var cell = _grid[gridI, gridJ];

                if (occupant != null)
                {
                    // The occupant and the cell are linked both ways, and the occupant is moved
                    // exactly onto the cell position.
                    occupant.Cell = cell;
                    occupant.Behaviour.transform.position = cell.Position;
                    cell.Occupant = occupant;
                    _cellOccupants.Add(occupant);
                }

                if (hasProperties)
                {
                    for (int j = 0, jn = properties.Length; j < jn; j++)
                    {
                        var property = properties[j];
                        property.Cell = cell;
                        property.Behaviour.transform.position = cell.Position;
                        // Each cell's property list is created lazily, only when the cell gets its
                        // first property.
                        if (cell.Properties == null)
                            cell.Properties = new List<ICellProperty>(4);
                        cell.Properties.Add(property);
                        // Called after the property is already in the cell's list.
                        property.OnAddedToACell();
                    }
                }
            }
        }

        /// <summary>
        /// Example: non-blocked cells spanning x 0..2 and y 0..1 give the center (1, 0.5). If every
        /// cell is blocked, min and max keep their seed values, whose sum is 0, so the center is
        /// (0,0).
        /// </summary>
        private void CalculateCenter()
        {
            var min = new Vector2(float.MaxValue, float.MaxValue);
            var max = new Vector2(float.MinValue, float.MinValue);
            for (var j = 0; j < _jNumber; j++)
            {
                for (var i = 0; i < _iNumber; i++)
                {
                    var cell = _grid[i, j];
                    if (cell == null || cell.IsBlocked)
                        continue;

                    if (cell.Position.x < min.x)
                        min.x = cell.Position.x;
                    if (cell.Position.y < min.y)
                        min.y = cell.Position.y;
                    if (cell.Position.x > max.x)
                        max.x = cell.Position.x;
                    if (cell.Position.y > max.y)
                        max.y = cell.Position.y;
                }
            }

            _center = (min + max) / 2f;
        }

        /// <summary>
        /// Waits until the end of the frame before each check. _isReady is set to true and then
        /// cleared by any inactive or unready object. The coroutine stops once all objects pass, so
        /// IsReady stays true from then on; with no gameplay objects it becomes true after the
        /// first frame.
        /// </summary>
        private IEnumerator UpdateReadyState()
        {
            do
            {
                yield return new WaitForEndOfFrame();
                _isReady = true;
                for (var i = 0; i < _gameplayObjects.Length; i++)
                {
                    var obj = _gameplayObjects[i];
                    if (!obj.gameObject.activeInHierarchy || !obj.Ready)
                    {
                        _isReady = false;
                    }
                }
            } while (!_isReady);
        }

        #endregion

        #region Editor View

        /// <summary>
        /// Reads GameSettings directly instead of _setup, so the gizmos draw without Awake having
        /// run. Cubes sit at I*cellSize.x and J*cellSize.y, ignoring the puzzle transform.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (!_drawGizmos)
                return;

            var setup = GameSettings.PuzzlesSetup;
            if (setup == null)
                return;

            var position = new Vector3();
            var cellSize = setup.CellSize;
            Gizmos.color = new Color(1f, 0.45f, 0.95f, 0.25f);
            for (int i = 0, n = _templateCells.Length; i < n; i++)
            {
                var templateCell = _templateCells[i];
                position.x = templateCell.I * cellSize.x;
                position.y = templateCell.J * cellSize.y;
                Gizmos.DrawCube(position, cellSize);
            }
        }

        #endregion

        #region IGridAccessor

        /// <summary>
        /// Grid size along I, as counted by CreateGrid.
        /// </summary>
        public int NumberHorizontal => _iNumber;
        public int NumberVertical => _jNumber;

        public Cell Left(Cell source)
        {
            if (!InGrid(source) || source.I < 1)
                return null;
            return _grid[source.I - 1, source.J];
        }

        public Cell Right(Cell source)
        {
            if (!InGrid(source) || source.I > _iNumber - 2)
                return null;
            return _grid[source.I + 1, source.J];
        }

        /// <summary>
        /// Up is J+1, matching world y, which increases with J.
        /// </summary>
        public Cell Up(Cell source)
        {
            if (!InGrid(source) || source.J > _jNumber - 2)
                return null;
            return _grid[source.I, source.J + 1];
        }

        public Cell Down(Cell source)
        {
            if (!InGrid(source) || source.J < 1)
                return null;
            return _grid[source.I, source.J - 1];
        }

        /// <summary>
        /// Needs an active origin sitting in a CheckableCell inside the grid; otherwise it returns
        /// false and leaves entities untouched. On success, entities is replaced with the
        /// four-connected occupants sharing the origin's ClusterId.
        /// </summary>
        public bool CreateCluster(IClusterable origin, List<IClusterable> entities)
        {
            if (!origin.Behaviour.gameObject.activeInHierarchy || !(origin.Cell is CheckableCell cell) ||
                !InGrid(origin.Cell))
                return false;
            if (entities.Count > 0)
                entities.Clear();
            BuildCluster(origin.ClusterId, cell, entities);
            return true;
        }

        /// <summary>
        /// Grows only through members of selection and removes each one it adds, so repeated calls
        /// can split a selection into connected groups.
        /// </summary>
        public bool CreateCluster(IClusterable origin, List<IClusterable> selection, List<IClusterable> entities)
        {
            if (!origin.Behaviour.gameObject.activeInHierarchy || !(origin.Cell is CheckableCell cell) ||
                !InGrid(origin.Cell))
                return false;
            if (entities.Count > 0)
                entities.Clear();
            BuildCluster(cell, selection, entities);
            return true;
        }

        /// <summary>
        /// Same fill as CreateCluster, but it collects occupants of type T; any occupant that is
        /// not a T stops the fill.
        /// </summary>
        public bool SelectConnectedByType<T>(IClusterable origin, List<T> entities)
        {
            if (!origin.Behaviour.gameObject.activeInHierarchy || !(origin.Cell is CheckableCell cell) ||
                !InGrid(origin.Cell))
                return false;
            if (entities.Count > 0)
                entities.Clear();
            BuildCluster(origin.ClusterId, cell, entities);
            return true;
        }

        /// <summary>
        /// Clears selected but not blocked, so blocked tiles accumulate across calls until the
        /// caller clears the list, and tiles already in it are skipped.
        /// </summary>
        public bool SelectPuzzleTilesById(PuzzleTile origin, List<PuzzleTile> selected, List<PuzzleTile> blocked)
        {
            if (!origin.Behaviour.gameObject.activeInHierarchy || !(origin.Cell is CheckableCell cell) ||
                !InGrid(origin.Cell))
                return false;
            if (selected.Count > 0)
                selected.Clear();
            BuildClusterByPuzzleTileId(origin.Id, cell, selected, blocked);
            return true;
        }

        /// <summary>
        /// Reassigns each entity's Cell from its current transform position, using the same
        /// rounding and clamping as initial placement. It does not update the cells' Occupant.
        /// </summary>
        public void UpdateCellsPosition(List<ICellOccupant> entities)
        {
            var cellWidth = _setup.CellWidth;
            var cellHeight = _setup.CellHeight;
            for (int i = 0, n = entities.Count; i < n; i++)
            {
                var entity = entities[i];
                var position = entity.Behaviour.transform.position;
                var gridI = Mathf.Clamp(Mathf.RoundToInt(position.x / cellWidth) - _ijGridOffset[0], 0, _iNumber - 1);
                var gridJ = Mathf.Clamp(Mathf.RoundToInt(position.y / cellHeight) - _ijGridOffset[1], 0, _jNumber - 1);
                entity.Cell = _grid[gridI, gridJ];
            }
        }

        /// <summary>
        /// Because of the clamping, any position maps to a cell and the result is never null.
        /// </summary>
        public Cell ToCell(Vector2 position)
        {
            int col = Mathf.Clamp(Mathf.RoundToInt(position.x / _setup.CellWidth) - _ijGridOffset[0], 0, _iNumber - 1),
                row = Mathf.Clamp(Mathf.RoundToInt(position.y / _setup.CellHeight) - _ijGridOffset[1], 0, _jNumber - 1);
            return _grid[col, row];
        }

        /// <summary>
        /// Resets every count, then counts active (activeSelf) occupants of type T in non-blocked
        /// cells by Id. Ids missing from the list are ignored, and duplicate ids in the list are
        /// each incremented.
        /// </summary>
        public void Count<T>(List<IdCountPair> list) where T : GameplayObject
        {
            for (int i = 0, n = list.Count; i < n; i++)
            {
                list[i].Count = 0;
            }

            for (var j = 0; j < _jNumber; j++)
            {
                for (var i = 0; i < _iNumber; i++)
                {
                    var cell = _grid[i, j];
                    if (cell == null || cell.IsBlocked)
                        continue;

                    if (cell.Occupant is not T go || !go.gameObject.activeSelf)
                        continue;

                    var id = go.Id;
                    for (int k = 0, n = list.Count; k < n; k++)
                    {
                        if (list[k].Id == id)
                            list[k].Count++;
                    }
                }
            }
        }

        /// <summary>
        /// Check marks the cells on the current recursion path to stop cycles and is cleared on
        /// unwind so later searches start clean. Recursion depth can reach the cell count. Example:
        /// in a 2x2 same-id block started at (0,0), the fill adds (0,0), (1,0), (1,1) and (0,1).
        /// </summary>
        private void BuildCluster<T>(int id, CheckableCell cell, List<T> entities)
        {
            if (cell.Check || cell.Occupant == null || cell.IsBlocked)
                return;
            // && binds tighter than ||, so the first clause rejects only clusterable occupants
            // whose ClusterId differs; a non-clusterable T passes the id test.
            if (cell.Occupant is IClusterable clusterable && clusterable.ClusterId != id ||
                !cell.Occupant.Behaviour.gameObject.activeInHierarchy || cell.Occupant is not T entity ||
                entities.Contains(entity))
                return;

            entities.Add(entity);
            cell.Check = true;
            if (cell.I > 0)
                BuildCluster(id, _grid[cell.I - 1, cell.J], entities);
            if (cell.I < _iNumber - 1)
                BuildCluster(id, _grid[cell.I + 1, cell.J], entities);
            if (cell.J > 0)
                BuildCluster(id, _grid[cell.I, cell.J - 1], entities);
            if (cell.J < _jNumber - 1)
                BuildCluster(id, _grid[cell.I, cell.J + 1], entities);
            cell.Check = false;
        }

        private void BuildClusterByPuzzleTileId(Int64 id, CheckableCell cell, List<PuzzleTile> selected,
            List<PuzzleTile> blocked)
        {
            if (cell.Check || cell.Occupant == null || cell.IsBlocked || cell.Occupant is not PuzzleTile puzzleTile ||
                puzzleTile.Id != id || !puzzleTile.gameObject.activeInHierarchy ||
                selected.Contains(puzzleTile) || blocked.Contains(puzzleTile))
                return;

            // A tile blocked by a CombinationBlocker is recorded in blocked and not expanded, so
            // the fill does not pass through it.
            if (IsCombinationBlocked(puzzleTile))
            {
                blocked.Add(puzzleTile);
                return;
            }

            selected.Add(puzzleTile);
            cell.Check = true;
            if (cell.I > 0)
                BuildClusterByPuzzleTileId(id, _grid[cell.I - 1, cell.J], selected, blocked);
            if (cell.I < _iNumber - 1)
                BuildClusterByPuzzleTileId(id, _grid[cell.I + 1, cell.J], selected, blocked);
            if (cell.J > 0)
                BuildClusterByPuzzleTileId(id, _grid[cell.I, cell.J - 1], selected, blocked);
            if (cell.J < _jNumber - 1)
                BuildClusterByPuzzleTileId(id, _grid[cell.I, cell.J + 1], selected, blocked);
            cell.Check = false;
        }

        /// <summary>
        /// Returns true when any CombinationBlocker property in the tile's cell blocks this tile's
        /// Id; a cell without properties never blocks.
        /// </summary>
        private bool IsCombinationBlocked(PuzzleTile puzzleTile)
        {
            var properties = puzzleTile.Cell.Properties;
            if (properties == null || properties.Count == 0)
                return false;

            for (int i = 0; i < properties.Count; i++)
            {
                if (properties[i] is CombinationBlocker blocker && blocker.IsBlocked(puzzleTile.Id))
                    return true;
            }

            return false;
        }

        private void BuildCluster(CheckableCell cell, List<IClusterable> selection, List<IClusterable> entities)
        {
            if (cell.Check || cell.Occupant == null || cell.IsBlocked)
                return;
            if (cell.Occupant is not IClusterable clusterable ||
                !cell.Occupant.Behaviour.gameObject.activeInHierarchy ||
                !selection.Contains(clusterable) || entities.Contains(clusterable))
                return;

            entities.Add(clusterable);

            // Removing the tile from selection makes the Contains check fail on any later visit to
            // it.
            selection.Remove(clusterable);
            cell.Check = true;
            if (cell.I > 0)
                BuildCluster(_grid[cell.I - 1, cell.J], selection, entities);
            if (cell.I < _iNumber - 1)
                BuildCluster(_grid[cell.I + 1, cell.J], selection, entities);
            if (cell.J > 0)
                BuildCluster(_grid[cell.I, cell.J - 1], selection, entities);
            if (cell.J < _jNumber - 1)
                BuildCluster(_grid[cell.I, cell.J + 1], selection, entities);
            cell.Check = false;
        }

        /// <summary>
        /// Checks only that the indices lie within this grid's size, not that the cell belongs to
        /// this puzzle.
        /// </summary>
        bool InGrid(Cell source)
        {
            if (source == null)
                return false;
            return source.I > -1 && source.I < _iNumber && source.J > -1 && source.J < _jNumber;
        }

        #endregion

        #region ICellPropertiesAccessor

        /// <summary>
        /// Duplicate registrations are kept, and such a listener is notified once per registration.
        /// </summary>
        public void AddCellPropertyChangedListener(Cell cell, ICellPropertyChangedListener listener)
        {
            if (cell == null || listener == null)
                return;

            if (!_listener.ContainsKey(cell))
                _listener[cell] = new List<ICellPropertyChangedListener>(8);
            _listener[cell].Add(listener);
        }

        public void RemoveCellPropertyChangedListener(Cell cell, ICellPropertyChangedListener listener)
        {
            if (cell == null || listener == null)
                return;
            if (!_listener.ContainsKey(cell))
                return;
            // List.Remove drops only the first matching registration.
            _listener[cell].Remove(listener);
        }

        #endregion

        #region IEntityState

        /// <summary>
        /// Reuses the passed snapshot when it is already a PuzzleStateSnapshot; otherwise it
        /// allocates one and writes it back through the ref. Inactive objects contribute nothing,
        /// so restoring leaves them untouched.
        /// </summary>
        public void CreateSnapshot(ref IEntityStateSnapshot snapshot)
        {
            if (snapshot is not PuzzleStateSnapshot cache)
                snapshot = cache = new PuzzleStateSnapshot();
            cache.Clear();

            for (int i = 0, n = _gameplayObjects.Length; i < n; i++)
            {
                var go = _gameplayObjects[i];
                if (!go.gameObject.activeInHierarchy)
                    continue;
                // Starts from null for each object, so each object creates its own snapshot
                // instead of reusing another's.
                IEntityStateSnapshot shot = null;
                go.CreateSnapshot(ref shot);
                if (shot != null)
                    cache.Add(shot);
            }
        }

        #endregion

        /// <summary>
        /// Does nothing for a null cell. Otherwise it creates a new GameObject parented to the
        /// puzzle, attaches the property to the cell, and then notifies that cell's listeners with
        /// the given source. The new object is not added to _gameplayObjects.
        /// </summary>
        public void AddProperty<T>(Cell cell, ICellOccupant source) where T : GameplayObject, ICellProperty
        {
            if (cell == null)
                return;

            var go = new GameObject(typeof(T).Name);
            var property = go.AddComponent<T>();
            property.transform.SetParent(transform);
            property.Cell = cell;
            property.Behaviour.transform.position = cell.Position;
            if (cell.Properties == null)
                cell.Properties = new List<ICellProperty>(4);
            cell.Properties.Add(property);
            property.OnAddedToACell();
            if (!_listener.ContainsKey(cell))
                return;
            var listeners = _listener[cell];
            for (var i = 0; i < listeners.Count; i++)
            {
                listeners[i].OnPropertyAdded(property, source);
            }
        }

        /// <summary>
        /// With no cell it returns without destroying anything. Otherwise listeners are notified
        /// before the Destroy call, and Unity delays the actual destruction until after the current
        /// update loop.
        /// </summary>
        public void RemoveProperty(ICellProperty property)
        {
            var cell = property.Cell;
            if (cell == null)
                return;
            cell.Properties.Remove(property);
            if (_listener.ContainsKey(cell))
            {
                var listeners = _listener[cell];
                for (var i = 0; i < listeners.Count; i++)
                {
                    listeners[i].OnPropertyRemoved(property);
                }
            }

            Destroy(property.Behaviour.gameObject);
        }
    }
}
