/*
 * Runs the game flow between the puzzle map and gameplay. It reads input each frame through
 * ManagedUpdate, plays blend-out and blend-in animations for screen changes, and reacts to events
 * from the snapshot manager, puzzle manager, map and game rules. Start caches the shared frame
 * services and subscribes the handlers, so the other methods rely on it having run. A map round
 * trip goes like this: selecting a puzzle blends out and loads it, PuzzleLoaded blends in and
 * enables gameplay input, and finishing or leaving clears snapshots and spawnables, unloads the
 * puzzle and blends back to the map. Without a map, puzzles load one after another by index.
 */
using System;
using System.Collections;
using Assets.Game.Scripts.Audio;
using Assets.Game.Scripts.Data;
using Assets.Game.Scripts.PuzzleSystem;
using Assets.Game.Scripts.Utilities;
using Assets.Game.Scripts.Visual;
using Assets.Game.Scripts.Visual.Effects;
using Assets.Game.Scripts.Visual.UI;
using Assets.Utilities.Runtime;
using Assets.Utilities.Types;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.GameLogic
{
    public class GlobalController : MonoBehaviour, IManagedUpdate
    {
        public MonoBehaviour Behaviour => this;

        /// <summary>
        /// When set, and the player has not finished the map's first puzzle and tutorials are not
        /// completed, Start loads that puzzle directly instead of showing the map.
        /// </summary>
        [SerializeField]
        private bool _startWithFirstPuzzleWhenNotFinished;

        /// <summary>
        /// Start clears this when no user name is stored, so every later upload check sees only the
        /// effective value.
        /// </summary>
        [SerializeField]
        private bool _gatherGameStatistics;

        [SerializeField]
        private SceneBlend _blendIn;

        /// <summary>
        /// Map puzzle selection calls Play on this without a null check, so setups with a map need
        /// it assigned.
        /// </summary>
        [SerializeField]
        private SceneBlend _blendOut;

        [SerializeField]
        private MainMenuDisplay _mainMenuDisplay;

        [SerializeField]
        private Tutorials _tutorials;

        [SerializeField]
        private SoundEffect _puzzleResetSoundEffect;

        [SerializeField]
        private SoundEffect _openingUnlockedHint;

        [SerializeField]
        private SoundEffect _clickSoundEffect;

        private GameRules _gameRules;

        private Player _player;

        private PlayerInput _playerInput;

        private SnapshotManager _snapshotManager;

        private PuzzleManager _puzzleManager;

        private PuzzleMap _puzzleMap;

        private SpawnableManager _spawnableManager;

        private PuzzleCollection _puzzleCollection;

        /// <summary>
        /// Used only when there is no map: puzzles load by this index, starting at 0, and
        /// OnBlendOut advances it after each finished puzzle.
        /// </summary>
        private uint _puzzleIdx;

        /// <summary>
        /// Set just before a hint reload so the next PuzzleLoaded opens the puzzle with hints
        /// loaded. That handler clears it once used.
        /// </summary>
        private bool _startPuzzleWithHints;

        private DataUploader _dataUploader;

        /// <summary>
        /// Buttons are checked in priority order (back, undo, restart, hints), and each handled
        /// press returns, so at most one gameplay action runs per frame. The music toggle is
        /// checked first, so it still works while the main menu or a tutorial is open.
        /// </summary>
        public void ManagedUpdate()
        {
            if (_playerInput.InputEnabled)
            {
                if (_playerInput.ToggleMusicOnPress)
                {
                    // Sound effects follow the new music state, so mixed states collapse. For
                    // example, music on with effects off becomes both off.
                    var state = !_soundManager.MusicEnabled;
                    _soundManager.MusicEnabled = state;
                    _soundManager.SoundEffectsEnabled = state;
                    _clickSoundEffect?.Play();
                }
            }

            if (_mainMenuDisplay != null)
            {
                // Leaves before any gameplay button is read while the menu is open or a tutorial
                // runs.
                if (_mainMenuDisplay.IsOpen || _tutorials != null && _tutorials.IsRunning)
                    return;

                // The menu toggles only on the map scheme, on the press frame, and when no
                // critical instances are registered as in action.
                if (_playerInput.InputEnabled &&
                    _playerInput.InputScheme == PlayerInput.InputSchemes.Map &&
                    !CriticalInstancesInActionCollection.HasEntries &&
                    _playerInput.MainMenuButton == PlayerInput.ButtonState.OnPress)
                {
                    _mainMenuDisplay.ToggleState();
                    _clickSoundEffect?.Play();
                }
            }

            // Until tutorials are completed, gameplay buttons do nothing before the map's first
            // puzzle has been finished.
            if (!_gameRules.IsGameplayInputActive ||
                !UserData.TutorialsCompleted && _puzzleMap != null && !_player.HasFinished(_puzzleMap.FirstPuzzleId))
            {
                return;
            }

            if (_playerInput.BackToMapButton == PlayerInput.ButtonState.OnPress)
            {
                // Stops any repeating undo first, even when a tutorial or open hints then swallow
                // the press.
                StopAutoUndo();

                if (_tutorials != null && _tutorials.IsRunning)
                    return;

                // With hints showing, the back button cancels the hints instead of leaving the
                // puzzle.
                if (HintsManager.Instance.Active)
                {
                    HintsManager.Instance.Cancel();
                    return;
                }

                BackToMap();
                _clickSoundEffect?.Play();

                return;
            }

            if (_playerInput.UndoButton == PlayerInput.ButtonState.OnPress)
            {
                // The first undo happens at once. StartAutoUndo then keeps undoing while the
                // button is held, until the release below stops it.
                UndoStep();
                StartAutoUndo();
                return;
            }

            if (_playerInput.UndoButton == PlayerInput.ButtonState.OnRelease)
            {
                StopAutoUndo();
            }

            if (_playerInput.RestartButton == PlayerInput.ButtonState.OnPress)
            {
                StopAutoUndo();

                if (_tutorials != null && _tutorials.IsRunning)
                    return;

                // Restart and hints are ignored while hints are already active, but the press
                // still returns and ends this frame's handling.
                if (!HintsManager.Instance.Active)
                {
                    ResetPuzzle();
                    _clickSoundEffect?.Play();
                }

                return;
            }

            if (_playerInput.ShowHintsButton == PlayerInput.ButtonState.OnPress)
            {
                StopAutoUndo();
                if (_tutorials != null && _tutorials.IsRunning)
                    return;

                if (!HintsManager.Instance.Active)
                {
                    ShowHint();
                    _clickSoundEffect?.Play();
                }

                return;
            }
        }

        public void QuitTheGame()
        {
            Application.Quit();
        }

        /// <summary>
        /// Uploads statistics and disables input. It then chains blend-out, clearing and unloading
        /// the puzzle, showing the map and blend-in, and only the blend-in callback restores map
        /// input. The music call uses the current puzzle id before the unload runs.
        /// </summary>
        public void BackToMap()
        {
            if (!_gameRules.IsGameplayInputActive) return;

            if (_gatherGameStatistics)
                _dataUploader.Upload(Statistics.FinishAndPack());

            _playerInput.InputScheme = PlayerInput.InputSchemes.Undefined;
            AchievementsHandler.Instance.CheckForAchievements();
            UiManager.Instance.HideInGameUi();

            _blendOut?.Play(OnBlendOut);

            _soundManager.PlayMusicTheme(_puzzleManager.CurrentPuzzleId, false);

            void OnBlendOut(SceneBlend blend)
            {
                _snapshotManager.Clear();
                _spawnableManager.Clear();
                _puzzleManager.Unload();
                // Forces a collection once the puzzle's snapshots, spawned objects and content
                // have been released.
                GC.Collect();

                _blendOut?.gameObject.SetActive(false);
                BackgroundPatternManager.Instance.ApplyMapBackgroundPattern();
                _puzzleMap.Show(true);
                _blendIn?.Play(OnBlendIn);


                void OnBlendIn(SceneBlend source)
                {
                    UiManager.Instance.ShowMapUi();
                    _playerInput.InputScheme = PlayerInput.InputSchemes.Map;
                    source.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Reload receives GC.Collect as its callback, so the collection runs after the puzzle has
        /// reloaded.
        /// </summary>
        public void ResetPuzzle()
        {
            if (!_gameRules.IsGameplayInputActive) return;

            if (_gatherGameStatistics)
                _dataUploader.Upload(Statistics.FinishAndPack());

            _playerInput.InputScheme = PlayerInput.InputSchemes.Undefined;
            UiManager.Instance.HideInGameUi();

            _blendOut?.Play(OnBlendOut);

            void OnBlendOut(SceneBlend blend)
            {
                _snapshotManager.Clear();
                _spawnableManager.Clear();

                _puzzleManager.Reload(GC.Collect);
            }

            // Plays when the reset starts, not after the blend-out completes.
            _puzzleResetSoundEffect?.Play();
        }

        public void UndoStep()
        {
            if (!_gameRules.IsGameplayInputActive) return;
            _snapshotManager.Restore();
        }

        public void StartAutoUndo()
        {
            if (_tutorials != null && _tutorials.IsRunning || !_gameRules.IsGameplayInputActive)
                return;

            if (_undoCoroutine != null)
                StopCoroutine(_undoCoroutine);

            _undoCoroutine = StartCoroutine(AutoUndo());
        }

        public void StopAutoUndo()
        {
            if (_undoCoroutine == null)
                return;

            StopCoroutine(_undoCoroutine);
            _undoCoroutine = null;
        }

        /// <summary>
        /// Already-unlocked hints reload the puzzle at once. Otherwise the unlock animation plays
        /// first and reloads from its callback. Both paths set _startPuzzleWithHints before Reload
        /// so the loaded handler opens the hint displays.
        /// </summary>
        public void ShowHint()
        {
            var puzzleId = GameplayFrame.Instance.PuzzleManager.CurrentPuzzleId;

            if (!_gameRules.IsGameplayInputActive || !HintsManager.Instance.HasHints(puzzleId))
                return;

            // Input stays disabled from here until the reloaded puzzle blends in.
            _playerInput.InputScheme = PlayerInput.InputSchemes.Undefined;

            bool hintsUnlocked = UserData.IsHintUnlocked(puzzleId).Value;

            if (hintsUnlocked)
            {
                UiManager.Instance.HideInGameUi();

                _blendOut?.Play(OnBlendOut);

                _openingUnlockedHint?.Play();

                void OnBlendOut(SceneBlend blend)
                {
                    _startPuzzleWithHints = true;
                    _snapshotManager.Clear();
                    _spawnableManager.Clear();
                    _puzzleManager.Reload(GC.Collect);
                }
            }
            else
            {
                UiManager.Instance.ShowHintsUnlockAnimation(
                    () =>
                    {
                        _blendOut?.Play(OnBlendOut);

                        void OnBlendOut(SceneBlend effect)
                        {
                            UiManager.Instance.HideHintsUnlockAnimation();
                            _startPuzzleWithHints = true;
                            _snapshotManager.Clear();
                            _spawnableManager.Clear();
                            _puzzleManager.Reload(GC.Collect);
                        }
                    });
                // The unlock is recorded right away, before the animation callback runs.
                UserData.HintUnlocked(GameplayFrame.Instance.PuzzleManager.CurrentPuzzleId);
            }
        }

        private SoundManager _soundManager;

        private Coroutine _undoCoroutine;

        /// <summary>
        /// Without a map, the puzzle at index 0 loads directly. With a map, the first puzzle is
        /// loaded straight away only in the unfinished-tutorial case. Otherwise the map is shown
        /// and map input is enabled unless the controls tutorial asks to stop.
        /// </summary>
        private void Start()
        {
            var frame = GameplayFrame.Instance;
            _gameRules = frame.GameRules;
            _player = frame.Player;
            _playerInput = frame.PlayerInput;
            _snapshotManager = frame.SnapshotManager;
            _puzzleManager = frame.PuzzleManager;
            _puzzleMap = frame.PuzzleMap;
            _spawnableManager = frame.SpawnableManager;
            _puzzleCollection = GameSettings.PuzzleCollection;

            // A new snapshot being created stops repeating undo, so undo does not keep running
            // over new moves.
            _snapshotManager.BeforeCreating += StopAutoUndo;
            _puzzleManager.PuzzleLoaded += PuzzleManagerOnPuzzleLoaded;
            if (_puzzleMap != null)
                _puzzleMap.PuzzleSelected += PuzzleMapOnPuzzleSelected;
            _gameRules.PuzzleFinished += GameRulesOnPuzzleFinished;
            _playerInput.InputScheme = PlayerInput.InputSchemes.Undefined;

            _puzzleIdx = 0;

            _soundManager = SoundManager.Instance;

            AchievementsHandler.Instance.CheckForAchievements();

            if (_puzzleMap == null)
            {
                _puzzleManager.Load(_puzzleIdx);
            }
            else
            {
                var firstId = _puzzleMap.FirstPuzzleId;
                if (_startWithFirstPuzzleWhenNotFinished && !_player.HasFinished(firstId) && !UserData.TutorialsCompleted)
                {
                    _puzzleManager.Load(firstId);
                }
                else
                {
                    // The flag passed is false only when the first-puzzle option is set and
                    // tutorials are incomplete. This branch then runs only because the first
                    // puzzle is already finished.
                    _puzzleMap.Show(!_startWithFirstPuzzleWhenNotFinished || UserData.TutorialsCompleted);
                    BackgroundPatternManager.Instance.ApplyMapBackgroundPattern();
                    if (_tutorials == null || _tutorials.CheckForMapControlsTutorial() == Tutorials.TutorialInitFeedback.Continue)
                    {
                        _playerInput.InputScheme = PlayerInput.InputSchemes.Map;
                    }
                    // Plays the first puzzle's theme on the map only while that puzzle is still
                    // unfinished.
                    if (!_player.HasFinished(firstId))
                        _soundManager.PlayMusicTheme(firstId, false);
                }
            }




            if (_gatherGameStatistics)
            {
                _gatherGameStatistics = !string.IsNullOrEmpty(UserData.UserName);

                if (_gatherGameStatistics)
                {
                    _dataUploader = DataUploader.Instance;
                    Statistics.Init();
                }
            }
        }

        /// <summary>
        /// Ignored while the main menu is open. Otherwise it hides the map UI, disables input,
        /// starts the selected puzzle's theme with the true flag and records it as last played. The
        /// map is hidden and the puzzle loaded only after the blend-out.
        /// </summary>
        private void PuzzleMapOnPuzzleSelected(long puzzleId)
        {
            if (_mainMenuDisplay != null && _mainMenuDisplay.IsOpen)
                return;

            UiManager.Instance.HideMapUi();
            _playerInput.InputScheme = PlayerInput.InputSchemes.Undefined;

            _blendOut.Play(OnBlendOut);

            _soundManager.PlayMusicTheme(puzzleId, true);

            UserData.LastPlayedPuzzle = puzzleId;

            void OnBlendOut(SceneBlend source)
            {
                _puzzleMap.Hide();
                _puzzleManager.Load(puzzleId);
            }
        }

        /// <summary>
        /// If the tutorial check returns Stop, the blend-in is not played and the input scheme is
        /// left as it was.
        /// </summary>
        private void PuzzleManagerOnPuzzleLoaded(Puzzle puzzle)
        {
            _blendOut?.gameObject.SetActive(false);

            if (_tutorials != null && _tutorials.CheckForTutorial(puzzle) == Tutorials.TutorialInitFeedback.Stop)
                return;

            _blendIn?.Play(OnTransitionToGameStarted);

            void OnTransitionToGameStarted(SceneBlend source)
            {
                _playerInput.InputScheme = PlayerInput.InputSchemes.Gameplay;
                source.gameObject.SetActive(false);
                // Gameplay input is enabled either way, but the in-game UI is shown only after the
                // first-puzzle tutorial gate is passed.
                if (_puzzleMap == null || _player.HasFinished(_puzzleMap.FirstPuzzleId) || UserData.TutorialsCompleted)
                {
                    if (_startPuzzleWithHints)
                    {
                        HintsManager.Instance.LoadHints(puzzle.Id);
                        UiManager.Instance.ShowInGameUi(UiManager.InGameUiSetup.SnapshotsAndHintsDisplays);
                        _startPuzzleWithHints = false;
                    }
                    else
                    {
                        // Puzzles without hints get the layout without the hints button.
                        var setup = HintsManager.Instance.HasHints(puzzle.Id)
                            ? UiManager.InGameUiSetup.Default
                            : UiManager.InGameUiSetup.DefaultWithoutHintsButton;

                        UiManager.Instance.ShowInGameUi(setup);
                    }
                }
            }
        }


        /// <summary>
        /// Stops undo, disables input and removes hints at once. Saving progress and checking
        /// achievements wait one frame. The return to the map or the next puzzle runs through the
        /// local BlendOut.
        /// </summary>
        private void GameRulesOnPuzzleFinished(bool succeeded)
        {
            StopAutoUndo();

            _playerInput.InputScheme = PlayerInput.InputSchemes.Undefined;

            HintsManager.Instance.UnloadHints();
            UiManager.Instance.HideInGameUi();

            this.ExecuteWithDelayByFrameCount(
                () =>
                {
                    _player.SaveProgress();
                    AchievementsHandler.Instance.CheckForAchievements();
                },
                1);

            // Uploads statistics, then runs OnBlendOut right away when there is no blend, or from
            // the blend's callback.
            void BlendOut()
            {
                if (_gatherGameStatistics)
                    _dataUploader.Upload(Statistics.FinishAndPack());

                if (_blendOut == null)
                    OnBlendOut();
                else
                    _blendOut.Play(source => OnBlendOut());

                _soundManager.PlayMusicTheme(_puzzleManager.CurrentPuzzleId, false);
            }

            if (succeeded)
            {
                // After the final map puzzle, the well-done effect gets an empty callback and the
                // credits continue to BlendOut instead.
                if (_puzzleMap != null && _puzzleMap.FinalPuzzleId == _puzzleManager.CurrentPuzzleId)
                {
                    EffectsCollection.Instance.PlayWellDone(() => { });
                    Credits.Instance.Play(BlendOut);
                }
                else
                    EffectsCollection.Instance.PlayWellDone(BlendOut);
            }
            else
            {
                // A failed puzzle waits half a second before leaving.
                this.ExecuteWithDelay(BlendOut, 0.50f);
            }
        }

        /// <summary>
        /// Phase one repeats undo with a shrinking delay for about two seconds. Phase two repeats
        /// every 0.2 seconds until snapshots run out, gameplay input turns off, or StopAutoUndo
        /// clears the handle.
        /// </summary>
        private IEnumerator AutoUndo()
        {
            var startTimeStamp = Time.time;
            float timePassedInSeconds = 0;
            const float undoWaitTimeInit = 0.80f;
            const float finalUndoInitTime = 2f;
            while (timePassedInSeconds < finalUndoInitTime)
            {
                if (_snapshotManager.SnapshotsCount == 0 || !_gameRules.IsGameplayInputActive)
                    break;

                var corrected = timePassedInSeconds / finalUndoInitTime;
                // The delay falls quadratically from 0.8 toward 0.2. At 0 s it is 0.8, and at 1 s
                // corrected is 0.5, giving 0.8 - 0.25 * 0.6 = 0.65.
                var undoWaitTime = undoWaitTimeInit - corrected * corrected * 0.60f;
                yield return new WaitForSeconds(undoWaitTime);

                UndoStep();

                timePassedInSeconds = Time.time - startTimeStamp;
            }

            yield return new WaitForSeconds(0.2f);

            // Checking the handle lets StopAutoUndo end this loop, since it sets the handle to
            // null.
            while (_undoCoroutine != null && _snapshotManager.SnapshotsCount > 0 && _gameRules.IsGameplayInputActive)
            {
                UndoStep();
                yield return new WaitForSeconds(0.2f);
            }

            // Clears the handle when the coroutine ends by itself, so StartAutoUndo and
            // StopAutoUndo then see nothing running.
            if (_undoCoroutine != null)
            {
                var c = _undoCoroutine;
                _undoCoroutine = null;
                StopCoroutine(c);
            }

            yield break;
        }


        /// <summary>
        /// Runs after a finished puzzle. It hides the well-done effect and releases the puzzle,
        /// then either loads the next indexed puzzle or shows the map and restores map input after
        /// the blend-in.
        /// </summary>
        private void OnBlendOut()
        {
            EffectsCollection.Instance.HideWellDoneEffect();
            _snapshotManager.Clear();
            _spawnableManager.Clear();
            _puzzleManager.Unload();
            GC.Collect();

            if (_puzzleMap == null)
            {
                // When the collection has no puzzle at the new index, nothing is loaded and input
                // stays disabled.
                _puzzleIdx++;

                if (_puzzleCollection.HasPuzzleWithIdx(_puzzleIdx))
                    _puzzleManager.Load(_puzzleIdx);

                return;
            }

            _blendOut?.gameObject.SetActive(false);
            BackgroundPatternManager.Instance.ApplyMapBackgroundPattern();
            _puzzleMap.Show(true);
            _blendIn?.Play(OnBlendIn);

            void OnBlendIn(SceneBlend source)
            {
                UiManager.Instance.ShowMapUi();

                // Map input returns only if the map-controls tutorial lets play continue.
                if (_tutorials == null || _tutorials.CheckForMapControlsTutorial() == Tutorials.TutorialInitFeedback.Continue)
                {
                    _playerInput.InputScheme = PlayerInput.InputSchemes.Map;
                }
                source.gameObject.SetActive(false);
            }
        }
    }
}
