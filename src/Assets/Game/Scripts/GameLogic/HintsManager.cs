/*
 * Stores the solution hints for each puzzle and, once LoadHints finds a list for the loaded
 * puzzle, tracks the player's progress along it. Each beat start is logged as a solution move, a
 * wrong move or another beat. Each snapshot restore pops the last entry and reverses its count, so
 * undo walks back along the log. The display shows the next solution direction while no wrong move
 * is outstanding, and Undefined otherwise. LoadHints subscribes to the beat and restore events and
 * UnloadHints unsubscribes, so the two must be paired.
 */
using System.Collections.Generic;
using Assets.Game.Scripts.Data;
using Assets.Game.Scripts.Visual.UI;
using UnityEngine;

namespace Assets.Game.Scripts.GameLogic
{
    /// <summary>
    /// Holds the hints (the solution's moves) of the puzzles. While active, it shows the next move of the loaded
    /// puzzle's solution and moves on as the player makes it; a move off the solution asks to be undone first.
    /// </summary>
    [DisallowMultipleComponent]
    public class HintsManager : MonoBehaviour
    {
        /// <summary>
        /// Entry kinds stored in _steps. Count adds or subtracts according to the kind.
        /// </summary>
        private const sbyte SolutionMove = 1;
        private const sbyte WrongMove = -1;
        private const sbyte OtherBeat = 0;

        [SerializeField] private List<HintsList> _hintsLists = new List<HintsList>();
        [SerializeField] private HintsDisplay _hintsDisplay;

        private static HintsManager _instance;

        /// <summary>
        /// One entry per beat started since loading, in order. Restores pop from the end.
        /// </summary>
        private readonly List<sbyte> _steps = new List<sbyte>(64);
        private HintsList _hints;
        private int _solutionMoves;
        private int _wrongMoves;
        private PlayerInput _playerInput;
        private BeatBasedActionManager _beatBasedActionManager;
        private SnapshotManager _snapshotManager;

        public static HintsManager Instance => _instance != null ? _instance : (_instance = FindObjectOfType<HintsManager>());

        public bool Active => _hints != null;

        public bool HasHints(long puzzleId)
        {
            var hints = Find(puzzleId);
            // A list whose first entry is Undefined counts as having no hints.
            return hints != null && hints.Get(0) != HintsList.InputDirection.Undefined;
        }

        public void LoadHints(long puzzleId)
        {
            // Any previous hints are unloaded first, so the handlers are never subscribed twice.
            UnloadHints();
            _hints = Find(puzzleId);
            if (_hints == null)
            {
                return;
            }

            var frame = GameplayFrame.Instance;
            _playerInput = frame.PlayerInput;
            _beatBasedActionManager = frame.BeatBasedActionManager;
            _snapshotManager = frame.SnapshotManager;
            _beatBasedActionManager.Started += OnBeatStarted;
            _snapshotManager.Restored += OnRestored;
            // Reported on every LoadHints call that finds hints.
            frame.Player.HintUsed();
            ShowNextMove();
        }

        public void UnloadHints()
        {
            if (_hints == null)
            {
                return;
            }

            _beatBasedActionManager.Started -= OnBeatStarted;
            _snapshotManager.Restored -= OnRestored;
            _hints = null;
            _steps.Clear();
            _solutionMoves = 0;
            _wrongMoves = 0;
        }

        /// <summary>
        /// Leaves the hints: the puzzle goes on with the default in-game UI.
        /// </summary>
        public void Cancel()
        {
            UnloadHints();
            UiManager.Instance.SwitchToDefaultInGameUi();
        }

        private HintsList Find(long puzzleId)
        {
            for (int i = 0; i < _hintsLists.Count; i++)
            {
                if (_hintsLists[i] != null && _hintsLists[i].PuzzleId == puzzleId)
                {
                    return _hintsLists[i];
                }
            }

            return null;
        }

        private void OnBeatStarted()
        {
            var step = OtherBeat;
            if (_playerInput.HasNewMoveDirection)
            {
                // A move counts as a solution move only if no wrong move is outstanding and it
                // matches the next entry. Example: after 3 solution moves, entry 3 is compared.
                // Once a wrong move is logged, every further move is wrong until it is undone.
                step = _wrongMoves == 0 && ToInputDirection(_playerInput.MoveDirection) == _hints.Get(_solutionMoves)
                    ? SolutionMove
                    : WrongMove;
            }

            // Every beat is logged, even one without a new move, so the entries line up one-to-one
            // with beats.
            _steps.Add(step);
            Count(step, 1);
        }

        private void OnRestored()
        {
            // A restore with an empty log leaves the counters untouched.
            if (_steps.Count == 0)
            {
                return;
            }

            Count(_steps[_steps.Count - 1], -1);
            _steps.RemoveAt(_steps.Count - 1);
        }

        private void Count(sbyte step, int change)
        {
            if (step == OtherBeat)
            {
                return;
            }

            if (step == SolutionMove)
            {
                _solutionMoves += change;
            }
            else
            {
                _wrongMoves += change;
            }

            // The display is refreshed only when a counter has changed.
            ShowNextMove();
        }

        private void ShowNextMove()
        {
            if (_hintsDisplay != null)
            {
                // A missing display is skipped. _hints must be set here.
                _hintsDisplay.SetCursorOrientation(_wrongMoves > 0 ? HintsList.InputDirection.Undefined : _hints.Get(_solutionMoves));
            }
        }

        private static HintsList.InputDirection ToInputDirection(Vector2 direction)
        {
            // The larger axis wins, and equal magnitudes go horizontal: (1, 1) gives Right, and
            // (0, 0) gives Left.
            if (Mathf.Abs(direction.x) >= Mathf.Abs(direction.y))
            {
                return direction.x > 0f ? HintsList.InputDirection.Right : HintsList.InputDirection.Left;
            }

            return direction.y > 0f ? HintsList.InputDirection.Up : HintsList.InputDirection.Down;
        }
    }
}
