/*
 * Grass tile decoration that switches its visuals when a CombinationBlocker property lands on or
 * leaves nearby grid cells. Once the puzzle manager is Ready, it listens to its own cell. It also
 * listens to the down, left and right neighbours, but only when the matching visual is assigned
 * and that neighbour exists and is not blocked. A blocker on its own cell swaps the free look for
 * the occupied look, shows a flower chosen by the source tile's tag and plays a particle effect.
 * Blockers on neighbour cells hide the grass or leaves facing them, and removal reverses each
 * change. OnDisable unregisters every cell that Init subscribed.
 */
using UnityEngine;
using UnityEngine.Rendering;

using System.Collections.Generic;
using System;

using Rand = UnityEngine.Random;
using Assets.Utilities.Types.Extensions;
using System.Collections;
using Assets.Game.Scripts.PuzzleSystem;
using Assets.Game.Scripts.Visual.Effects;

namespace Assets.Game.Scripts.Visual.Models
{
    [DisallowMultipleComponent]
    public class DecoGrassTile : MonoBehaviour, ICellPropertyChangedListener
    {
        /// <summary>
        /// Tint passed to the grass particle effect when the tile becomes occupied.
        /// </summary>
        [SerializeField, HideInInspector]
        Color _grassColor = Color.green;

        [SerializeField]
        DecoGrassTileTemplate _template = null;
        [SerializeField, HideInInspector]
        GameObject _free = null;
        [SerializeField, HideInInspector]
        GameObject _occupied = null;
        [SerializeField, HideInInspector]
        GameObject _grassDown = null;
        /// <summary>
        /// Leaves hidden while the left neighbour cell holds a blocker and shown again when it is
        /// removed; the right array mirrors this for the right neighbour.
        /// </summary>
        [SerializeField, HideInInspector]
        GameObject[] _hiddenLeafsLeft = null;
        [SerializeField, HideInInspector]
        GameObject[] _hiddenLeafsRight = null;
        [SerializeField, HideInInspector]
        GameObject _flowerYellow = null;
        [SerializeField, HideInInspector]
        GameObject _flowerBlue = null;
        [SerializeField, HideInInspector]
        GameObject _flowerRed = null;
        [SerializeField, HideInInspector]
        GameObject _flowerWhite = null;

        /// <summary>
        /// Stays null until Init runs, so OnDisable uses it to tell whether any listener was
        /// registered.
        /// </summary>
        ICellPropertiesAccessor _cellPropertiesAccessor;

        Cell _cell;
        /// <summary>
        /// Each neighbour cell is set only when Init subscribed to it; null means that side is not
        /// watched.
        /// </summary>
        Cell _downCell;
        Cell _leftCell;
        Cell _rightCell;

        void OnDisable()
        {
            // The tile was disabled before the puzzle became Ready, so nothing was registered.
            if(_cellPropertiesAccessor == null)
            {
                return;
            }
            _cellPropertiesAccessor.RemoveCellPropertyChangedListener(_cell, this);
            if(_downCell != null)
            {
                _cellPropertiesAccessor.RemoveCellPropertyChangedListener(_downCell, this);
            }
            if(_leftCell != null)
            {
                _cellPropertiesAccessor.RemoveCellPropertyChangedListener(_leftCell, this);
            }
            if(_rightCell != null)
            {
                _cellPropertiesAccessor.RemoveCellPropertyChangedListener(_rightCell, this);
            }
        }

        void OnEnable()
        {
            GameLogic.PuzzleManager puzzleManager = GameLogic.GameplayFrame.Instance.PuzzleManager;
            // Init runs on every enable, pairing with the removals in OnDisable so that
            // disable/enable cycles re-register the listeners.
            if(puzzleManager.PlayableState == GameLogic.PuzzleManager.PuzzlePlayableState.Ready)
            {
                Init(puzzleManager);
            }
            else
            {
                // Not ready yet: hands Init to the ExecuteIfTrue extension, with the Ready check
                // as its condition.
                this.ExecuteIfTrue(() => Init(puzzleManager), () => puzzleManager.PlayableState == GameLogic.PuzzleManager.PuzzlePlayableState.Ready);
            }
        }

        public void OnPropertyAdded(ICellProperty property, ICellOccupant source)
        {
            // Only CombinationBlocker properties affect the visuals; every other property type is
            // ignored.
            if(property is GameLogic.CombinationBlocker combinationBlocker)
            {
                GameObject flower = null;
                // The flower colour comes from the source tile's tag. A source that is not a
                // PuzzleTile, or a tag other than yellow, blue or red, leaves flower null, so no
                // flower is shown.
                if(source is GameLogic.PuzzleTile puzzleTile)
                {
                    if(puzzleTile.tag == "yellow")
                    {
                        flower = _flowerYellow;
                    }
                    else if(puzzleTile.tag == "blue")
                    {
                        flower = _flowerBlue;
                    }
                    else if(puzzleTile.tag == "red")
                    {
                        flower = _flowerRed;
                    }
                }
                // The visual change runs as a coroutine so it can wait for the end of the frame.
                StartCoroutine(BlockerAdded(combinationBlocker, flower));
            }
        }

        void Init(GameLogic.PuzzleManager puzzleManager)
        {
            _cell = puzzleManager.GridAccessor.ToCell(transform.position);
            _cellPropertiesAccessor = puzzleManager.CellPropertiesAccessor;
            _cellPropertiesAccessor.AddCellPropertyChangedListener(_cell, this);

            // A neighbour is watched only if its visual is assigned, the cell exists and it is not
            // blocked; otherwise its field stays null.
            if(_grassDown != null && _cell.Down != null && !_cell.Down.IsBlocked)
            {
                _cellPropertiesAccessor.AddCellPropertyChangedListener(_downCell = _cell.Down, this);
            }

            if(_hiddenLeafsLeft != null && _cell.Left != null && !_cell.Left.IsBlocked)
            {
                _cellPropertiesAccessor.AddCellPropertyChangedListener(_leftCell = _cell.Left, this);
            }

            if(_hiddenLeafsRight != null && _cell.Right != null && !_cell.Right.IsBlocked)
            {
                _cellPropertiesAccessor.AddCellPropertyChangedListener(_rightCell = _cell.Right, this);
            }
        }

        IEnumerator BlockerAdded(GameLogic.CombinationBlocker combinationBlocker, GameObject flower)
        {
            // The blocker's Cell is read at the end of the current frame rather than at
            // notification time.
            yield return new WaitForEndOfFrame();

            // Cells are checked in order own, down, left, right, and the first match ends the
            // coroutine.
            if(combinationBlocker.Cell == _cell)
            {
                // Already occupied, so the swap and the particle effect are not repeated.
                if(_occupied.activeInHierarchy)
                {
                    yield break;
                }
                _free.SetActive(false);
                _occupied.SetActive(true);
                flower?.SetActive(true);

                EffectsCollection.Instance.PlayGrassParticleEffect(transform.position, _grassColor);
                yield break;
            }
            if(combinationBlocker.Cell == _downCell)
            {
                _grassDown.SetActive(false);
                yield break;
            }
            if(combinationBlocker.Cell == _leftCell)
            {
                for(int i = 0; i < _hiddenLeafsLeft.Length; i++)
                {
                    _hiddenLeafsLeft[i].SetActive(false);
                }
                yield break;
            }
            if(combinationBlocker.Cell == _rightCell)
            {
                for(int i = 0; i < _hiddenLeafsRight.Length; i++)
                {
                    _hiddenLeafsRight[i].SetActive(false);
                }
                yield break;
            }
        }

        public void OnPropertyRemoved(ICellProperty property)
        {
            // Mirrors OnPropertyAdded: only CombinationBlocker removals restore visuals.
            if(!(property is GameLogic.CombinationBlocker))
            {
                return;
            }

            if(property.Cell == _cell)
            {
                // Already free, so there is nothing to undo.
                if(_free.activeInHierarchy)
                {
                    return;
                }
                _free.SetActive(true);
                _occupied.SetActive(false);
                // All three tag flowers are hidden, because the flower shown earlier is not
                // recorded.
                _flowerYellow?.SetActive(false);
                _flowerBlue?.SetActive(false);
                _flowerRed?.SetActive(false);
                return;
            }
            if(property.Cell == _downCell)
            {
                _grassDown.SetActive(true);
                return;
            }
            if(property.Cell == _leftCell)
            {
                for(int i = 0; i < _hiddenLeafsLeft.Length; i++)
                {
                    _hiddenLeafsLeft[i].SetActive(true);
                }
                return;
            }
            if(property.Cell == _rightCell)
            {
                for(int i = 0; i < _hiddenLeafsRight.Length; i++)
                {
                    _hiddenLeafsRight[i].SetActive(true);
                }
                return;
            }
        }
    }
}
