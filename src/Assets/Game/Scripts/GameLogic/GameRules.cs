/*
 * Applies the puzzle's game rules to the grid after each move. CanMove decides whether a tile,
 * cherry or seed may enter a cell that another of these already occupies. UpdateState runs over
 * the moved entities: it burns anything standing on active lava, combines matching tiles, tells
 * blocked same-id neighbours that their combine failed, drops affected clusters and reports a win.
 * Before a beat action finishes, a separate handler resolves pending collisions between tiles and
 * cherries or seeds. The puzzle load and unload events switch `_playing` and `_gridAccessor` on
 * and off, and Start must run first so that those handlers are subscribed.
 */
using System;
using System.Collections.Generic;
using Assets.Game.Scripts.PuzzleSystem;
using Assets.Game.Scripts.PuzzleSystem.PuzzleTiles;
using UnityEngine;


namespace Assets.Game.Scripts.GameLogic
{
    [DisallowMultipleComponent]
    public class GameRules : GlobalBehaviour
    {
        /// <summary>
        /// Result of CanMove; Move lets the occupant enter a cell that is already occupied.
        /// </summary>
        public enum MovementDecision
        {
            Default,
            Block,
            Move
        }

        #region Fields

        /// <summary>
        /// Filled by SelectPuzzleTilesById alongside `_selectedBuffer`; the same-id orthogonal
        /// neighbours of each entry are told CombineFailed.
        /// </summary>
        private readonly List<PuzzleTile> _blockedBuffer = new List<PuzzleTile>(16);
        /// <summary>
        /// Tiles that will combine in the current UpdateState pass, gathered from every group of
        /// two or more matches.
        /// </summary>
        private readonly List<PuzzleTile> _combinedBuffer = new List<PuzzleTile>(16);
        private readonly List<PuzzleTile> _selectedBuffer = new List<PuzzleTile>(16);
        /// <summary>
        /// Clusters queued for removal from the ClusterManager, each paired with the member that is
        /// passed to Remove.
        /// </summary>
        private readonly List<ClusterPuzzleTilePair> _clustersBuffer = new List<ClusterPuzzleTilePair>(8);

        private BeatBasedActionManager _beatBasedActionManager;
        private PlayerInput _playerInput;
        private PuzzleManager _puzzleManager;
        private IGridAccessor _gridAccessor;
        private bool _playing;

        #endregion

        #region Events

        /// <summary>
        /// Both events start with an empty handler, so Invoke never meets a null delegate.
        /// </summary>
        public event Action<IEnumerable<PuzzleTile>> Combined = (puzzleTiles) => {};
        public event Action<bool> PuzzleFinished = (succeeded) => { };

        #endregion

        #region Properties

        /// <summary>
        /// True only while a puzzle is loaded, input is enabled in the Gameplay scheme, no beat
        /// action is running and no critical instance is still in action.
        /// </summary>
        public bool IsGameplayInputActive => 
            _playing && 
            _playerInput.InputEnabled && 
            _playerInput.InputScheme == PlayerInput.InputSchemes.Gameplay &&
            !_beatBasedActionManager.IsRunning &&
            !CriticalInstancesInActionCollection.HasEntries;
        
        #endregion

        #region Methods

        /// <summary>
        /// Only four pairings return Move: a blank tile into a seed, a non-blank tile into a
        /// cherry, and the reverse of each. For example, a blank tile moving onto a cherry returns
        /// Default, and so does a null target.
        /// </summary>
        public MovementDecision CanMove(ICellOccupant occupant, Cell targetCell)
        {
            if (targetCell == null)
                return MovementDecision.Default;

            if ((occupant is PuzzleTile tile && ((tile.IsBlank && targetCell.Occupant is BabySeed) || (!tile.IsBlank && targetCell.Occupant is Cherry))) || 
                (occupant is Cherry && targetCell.Occupant is PuzzleTile puzzleTile && !puzzleTile.IsBlank) || 
                (occupant is BabySeed && targetCell.Occupant is PuzzleTile blankTile && blankTile.IsBlank)) 
                return MovementDecision.Move;

            return MovementDecision.Default;
        }

        public void UpdateState(List<ICellOccupant> movedEntities)
        {
            if (_gridAccessor == null)
                return;

            // Clears the buffers before the `_playing` check, so that nothing left over from an
            // earlier pass survives.
            ClearBuffer();

            if (!_playing)
                return;

            for (int i = 0; i < movedEntities.Count; i++)
            {
                PuzzleTile puzzleTile = movedEntities[i].Behaviour as PuzzleTile;
                if (puzzleTile == null)
                {
                    // A sticky block destroyed by lava also solidifies that lava, and its cluster
                    // is queued for removal.
                    if (movedEntities[i].Behaviour is StickyBlock stickyBlock)
                    {
                        if (TestForLava(stickyBlock, true))
                        {
                            _clustersBuffer.Add(new ClusterPuzzleTilePair(stickyBlock.Cluster, stickyBlock));
                        }
                    }
                    else if (movedEntities[i].Behaviour is IceBlock iceBlock)
                    {
                        // An ice block is queued only if lava destroyed it and it belongs to a
                        // cluster.
                        if (TestForLava(iceBlock, true) && iceBlock.Cluster != null)
                        {
                            _clustersBuffer.Add(new ClusterPuzzleTilePair(iceBlock.Cluster, iceBlock));
                        }
                    }
                    else if (movedEntities[i].Behaviour is BabySeed babySeed)
                    {
                        TestForLava(babySeed);
                    }
                    else if (movedEntities[i].Behaviour is Cherry cherry)
                    {
                        TestForLava(cherry);
                    }

                    continue;
                }

                // Skips tiles that are already deactivated and so no longer take part in matching.
                if (!puzzleTile.gameObject.activeInHierarchy)
                    continue;

                // Blank tiles are never tested for lava. A non-blank tile goes on to matching only
                // if no active lava burned it.
                if (puzzleTile.IsBlank || !TestForLava(puzzleTile))
                {
                    if (puzzleTile.IsCombinable && _gridAccessor.SelectPuzzleTilesById(puzzleTile, _selectedBuffer, _blockedBuffer))
                    {
                        // A single tile is not a combination, so a selection needs at least two
                        // entries; three connected tiles with the same id all go into
                        // `_combinedBuffer`.
                        if (_selectedBuffer.Count < 2)
                        {
                            _selectedBuffer.Clear();
                        }
                        else
                        {
                            _combinedBuffer.AddRange(_selectedBuffer);
                        }
                    }
                }
            }
            
            // For each blocked tile, every orthogonal neighbour with the same id fails too, unless
            // that neighbour combined in this pass. The blocked tile itself can receive
            // CombineFailed once for each matching side.
            for (int i = 0; i < _blockedBuffer.Count; i++)
            {
                var tile = _blockedBuffer[i];
                if (tile.Cell.Left?.Occupant is PuzzleTile leftTile && leftTile.Id == tile.Id)
                {
                    tile.CombineFailed();
                    if (!_combinedBuffer.Contains(leftTile))
                    {
                        leftTile.CombineFailed();
                    }
                }
                if (tile.Cell.Right?.Occupant is PuzzleTile rightTile && rightTile.Id == tile.Id)
                {
                    tile.CombineFailed();
                    if (!_combinedBuffer.Contains(rightTile))
                    {
                        rightTile.CombineFailed();
                    }
                }  
                if (tile.Cell.Up?.Occupant is PuzzleTile upTile && upTile.Id == tile.Id)
                {
                    tile.CombineFailed();
                    if (!_combinedBuffer.Contains(upTile))
                    {
                        upTile.CombineFailed();
                    }
                }                
                if (tile.Cell.Down?.Occupant is PuzzleTile downTile && downTile.Id == tile.Id)
                {
                    tile.CombineFailed();
                    if (!_combinedBuffer.Contains(downTile))
                    {
                        downTile.CombineFailed();
                    }
                }
            }

            if (_combinedBuffer.Count > 0)
            {
                for (int i = 0; i < _combinedBuffer.Count; i++)
                {
                    var pt = _combinedBuffer[i];
                    if (pt.Cluster != null)
                    {
                        // Queues each cluster only once, even when several of its members combine
                        // in the same pass.
                        if (_clustersBuffer.FindIndex((pair) => pair.Cluster == pt.Cluster) == -1)
                        {
                            _clustersBuffer.Add(new ClusterPuzzleTilePair(pt.Cluster, pt));
                        }
                    }
                    pt.Combined();
                }
                // Listeners receive the buffer itself, which is cleared at the end of this method,
                // so they must copy it if they need it later.
                Combined.Invoke(_combinedBuffer);
            }

            if (_clustersBuffer.Count > 0)
            {
                var updateSuperCluster = false;
                var cm = GameplayFrame.Instance.ClusterManager;
                // Drains the queue from the front. UpdateAllSuperCluster runs once at the end, and
                // only if some Remove call returned true.
                while (_clustersBuffer.Count > 0)
                {
                    if (cm.Remove(_clustersBuffer[0].Clusterable))
                    {
                        updateSuperCluster = true;
                    }
                    _clustersBuffer.RemoveAt(0);
                }
                if (updateSuperCluster)
                {
                    cm.UpdateAllSuperCluster();
                }
            }

            // The puzzle is won only when no tile members remain, no ice block still holds tiles,
            // and the player has made at least one combination. Setting `_playing` to false makes
            // later calls return early.
            if (GameplayFrame.PuzzleTilesController.MemberCount == 0)
            {
                if (!IceBlock.HasIceBlocksWithPuzzleTiles && GameplayFrame.Player.CombinationsCount > 0)
                {
                    _playing = false;
                    PuzzleFinished.Invoke(true);
                }
            }
            
            ClearBuffer();
        }
        
        
        /// <summary>
        /// Looks for a pending collision that starts at this cherry and ends on a non-blank tile.
        /// Collisions where the tile is the `From` side are not checked here.
        /// </summary>
        public bool WillBeCollected(Cherry cherry)
        {
            if (CollisionManager.Instance.CollisionCount > 0)
            {
                foreach (var col in CollisionManager.Instance.Collisions)
                {
                    if (col.From.Behaviour == cherry)
                    {
                        if (col.To.Behaviour is PuzzleTile occupant && !occupant.IsBlank)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same scan as the cherry overload, but the seed must be heading into a blank tile.
        /// </summary>
        public bool WillBeCollected(BabySeed babySeed)
        {
            if (CollisionManager.Instance.CollisionCount > 0)
            {
                foreach (var col in CollisionManager.Instance.Collisions)
                {
                    if (col.From.Behaviour == babySeed)
                    {
                        if (col.To.Behaviour is PuzzleTile occupant && occupant.IsBlank)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        protected override bool InstanceOfTheSameTypeAssigned(GameplayFrame frame) => frame.GameRules != null && frame.GameRules != this;

        /// <summary>
        /// Caches the frame's managers and subscribes the handlers. Until a puzzle loads,
        /// `_gridAccessor` stays null and UpdateState returns at once.
        /// </summary>
        private void Start()
        {
            _beatBasedActionManager = GameplayFrame.BeatBasedActionManager;
            _playerInput = GameplayFrame.PlayerInput;
            _puzzleManager = GameplayFrame.PuzzleManager;
            
            _beatBasedActionManager.BeforeFinishing += BeatBasedActionManagerOnBeforeFinishing;
            _puzzleManager.PuzzleLoaded += PuzzleManagerOnPuzzleLoaded;
            _puzzleManager.BeforeUnloadPuzzle += PuzzleManagerOnBeforeUnloadPuzzle;
        }

        #endregion
        
        #region Implementation

        /// <summary>
        /// Resolves every pending collision in both directions: a blank tile with a seed, and a
        /// non-blank tile with a cherry. The tile leaves its cluster first. A seed's Collect takes
        /// a cell and, if it succeeds, hides the blank tile, while a cherry's Collect takes the
        /// tile itself. The super clusters are rebuilt once if anything changed.
        /// </summary>
        private void BeatBasedActionManagerOnBeforeFinishing()
        {
            if (CollisionManager.Instance.CollisionCount > 0)
            {
                var cm = GameplayFrame.Instance.ClusterManager;
                var updateSuperCluster = false;
                foreach (var col in CollisionManager.Instance.Collisions)
                {
                    var from = col.From.Behaviour;
                    if (from is PuzzleTile occupant)
                    {
                        var to = col.To.Behaviour;
                        if (occupant.IsBlank)
                        {
                            if (to is BabySeed babySeed)
                            {
                                if (occupant.Cluster != null)
                                {
                                    if (cm.Remove(occupant))
                                    {
                                        updateSuperCluster = true;
                                    }
                                }
                                // On a successful collect the super clusters are rebuilt even when
                                // the tile had no cluster to leave.
                                if (babySeed.Collect(babySeed.Cell))
                                {
                                    occupant.gameObject.SetActive(false);
                                    updateSuperCluster = true;
                                }
                            }
                        }
                        else
                        {
                            if (to is Cherry cherry)
                            {
                                if (occupant.Cluster != null)
                                {
                                    if (cm.Remove(occupant))
                                    {
                                        updateSuperCluster = true;
                                    }
                                }

                                if (cherry.Collect(occupant))
                                {
                                    updateSuperCluster = true;
                                }
                            }
                        }
                    }
                    else if (from is Cherry)
                    {
                        var to = col.To.Behaviour;
                        if (to is PuzzleTile occ && !occ.IsBlank)
                        {
                            if (occ.Cluster != null)
                            {
                                if (cm.Remove(occ))
                                {
                                    updateSuperCluster = true;
                                }
                            }

                            if (((Cherry)from).Collect(occ))
                            {
                                updateSuperCluster = true;
                            }
                        }
                    }
                    else if (from is BabySeed seed)
                    {
                        var to = col.To.Behaviour;
                        if (to is PuzzleTile occ && occ.IsBlank)
                        {
                            if (occ.Cluster != null)
                            {
                                if (cm.Remove(occ))
                                {
                                    updateSuperCluster = true;
                                }
                            }

                            if (seed.Collect(occ.Cell))
                            {
                                occ.gameObject.SetActive(false);
                                updateSuperCluster = true;
                            }
                        }
                    }
                }

                if (updateSuperCluster)
                    cm.UpdateAllSuperCluster();
            }
        }

        /// <summary>
        /// Uses the first LavaTile found among the cell's properties. If that lava is active, the
        /// occupant is vaporized when it can be, then deactivated, and the lava solidifies when
        /// `hasIceEffect` is set. Returns false if the properties are not an IList or there is no
        /// active lava.
        /// </summary>
        private bool TestForLava(ICellOccupant occupant, bool hasIceEffect = false)
        {
            if (occupant.Cell.Properties is IList<ICellProperty> properties)
            {
                LavaTile lavaTile = null;
                for (var i = 0; i < properties.Count && lavaTile == null; i++)
                {
                    if (properties[i] is LavaTile lav)
                    {
                        lavaTile = lav;
                    }
                }

                if (lavaTile != null && lavaTile.IsActive)
                {
                    if (occupant.Behaviour is IVaporizable vaporizable)
                    {
                        vaporizable.Vaporize();
                    }
                    occupant.Behaviour.gameObject.SetActive(false);
                    if (hasIceEffect)
                    {
                        lavaTile.BecomeSolid();
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Enables rule processing with the grid of the newly loaded puzzle.
        /// </summary>
        private void PuzzleManagerOnPuzzleLoaded(Puzzle puzzle)
        {
            _gridAccessor = _puzzleManager.GridAccessor;
            _playing = true;
        }

        /// <summary>
        /// Disables rule processing before the grid goes away, so UpdateState returns early until
        /// the next load.
        /// </summary>
        private void PuzzleManagerOnBeforeUnloadPuzzle(Puzzle puzzle)
        {
            _playing = false;
            _gridAccessor = null;
        }

        /// <summary>
        /// Empties all four buffers, which are reused from one UpdateState call to the next.
        /// </summary>
        private void ClearBuffer()
        {
            if (_blockedBuffer.Count > 0)
            {
                _blockedBuffer.Clear();
            }
            if (_combinedBuffer.Count > 0)
            {
                _combinedBuffer.Clear();
            }
            if (_selectedBuffer.Count > 0)
            {
                _selectedBuffer.Clear();
            }
            if (_clustersBuffer.Count > 0)
            {
                _clustersBuffer.Clear();
            }
        }
        
        #endregion
        
        #region Nested Types
        
        /// <summary>
        /// Pairs a cluster with the member handed to ClusterManager.Remove when that cluster is
        /// dropped.
        /// </summary>
        private struct ClusterPuzzleTilePair
        {
            public Cluster Cluster;
            public IClusterable Clusterable;

            public ClusterPuzzleTilePair(Cluster cluster, IClusterable clusterable)
            {
                Cluster = cluster;
                Clusterable = clusterable;
            }
        }
        #endregion
    }
}
