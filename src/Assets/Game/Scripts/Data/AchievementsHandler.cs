/*
 * Tracks achievement unlocks as bits in a single encoded uint, checks them against the player's
 * puzzle and hint records, and saves them through UserData. Code reaches the handler through
 * Instance, which finds or creates the component and runs Init once to set the thresholds, load
 * the saved bits and collect the badges. CheckForAchievements is the main path. It works on a
 * local copy of the bits, raises AchievementUnlocked for each new one, and only when something
 * changed stores, saves and shows the new bits before raising CheckForAchievementsFinished.
 * GetAchievementsProgress reads the same bits plus live player data to report completion
 * fractions.
 */
using System;
using System.Collections.Generic;
using Assets.Game.Scripts.GameLogic;
using Assets.Game.Scripts.Visual.UI;
using Assets.Utilities.Data;
using Assets.Utilities.Types.Encoded;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Game.Scripts.Data
{
    [DisallowMultipleComponent]
    public class AchievementsHandler : MonoBehaviour
    {
        /// <summary>
        /// Static events raised from OnEnable and OnDisable, so listeners can follow the handler
        /// without going through Instance.
        /// </summary>
        public static event Action<AchievementsHandler> Enabled;
        public static event Action<AchievementsHandler> Disabled;

        /// <summary>
        /// Raised once for each newly set bit during CheckForAchievements, before the new bits are
        /// stored and saved.
        /// </summary>
        public event Action<AchievementValue> AchievementUnlocked;
        /// <summary>
        /// Raised at the end of every CheckForAchievements call, whether or not anything was
        /// unlocked.
        /// </summary>
        public event Action<AchievementsHandler> CheckForAchievementsFinished;

        /// <summary>
        /// Each value is a distinct bit, so all unlocks fit in one uint. Area achievements use bits
        /// 0 to 7, the special ones start at bit 16, and a value is tested with (state &amp;
        /// (uint)value) != 0.
        /// </summary>
        public enum AchievementValue : uint
        {
            // area finished
            Area0Finished                              = 1 << 0,
            Area1Finished                              = 1 << 1,
            Area2Finished                              = 1 << 2,
            Area3Finished                              = 1 << 3,
            Area4Finished                              = 1 << 4,
            Area5Finished                              = 1 << 5,
            Area6Finished                              = 1 << 6,
            Area7Finished                              = 1 << 7,
            
            // special
            GameFinished                               = 1 << 16,
            PuzzleFinishedSecondTimeWithDifferentColor = 1 << 17,
            FinishedGameWithoutUsingHints              = 1 << 18,
            UsedHints3Times                            = 1 << 19,
            UsedHints30Times                           = 1 << 20,
            EveryoneSurvivedFinalPuzzle                = 1 << 21,
            BonusPuzzlesSolved                         = 1 << 22
        }

        /// <summary>
        /// Pairs an achievement with a completion fraction from 0 to 1, as filled in by
        /// GetAchievementsProgress.
        /// </summary>
        public struct AchievementProgress
        {
            public readonly AchievementValue AchievementValue;
            public readonly float Progress;

            public AchievementProgress(AchievementValue value, float progress)
            {
                AchievementValue = value;
                Progress = progress;
            }
        }
        
        /// <summary>
        /// Inspector entry tying an area bit to the puzzles that must all be finished;
        /// RequiredPuzzleIds is hidden in the inspector but still serialized.
        /// </summary>
        [Serializable]
        private struct AreaAchievement
        {
            public string Name;

            [HideInInspector]
            public long[] RequiredPuzzleIds;
            
            public AchievementValue AchievementValue;
        }

        [SerializeField]
        private AreaAchievement[] _areaAchievement;

        /// <summary>
        /// Searched in Init, inactive children included, for AchievementBadge components; if it is
        /// left unset, badge updates are skipped.
        /// </summary>
        [SerializeField]
        private GameObject _achievementBadgesContainer;

        private static AchievementsHandler _instance;
        /// <summary>
        /// Set in OnApplicationQuit; after that Instance returns null instead of finding or
        /// creating a handler, and OnDestroy leaves _instance untouched.
        /// </summary>
        private static bool _quitting;

        /// <summary>
        /// Thresholds built in Init from EncodedInt values; CheckForAchievements compares the
        /// player's counters with them, and GetAchievementsProgress divides by the two hint
        /// thresholds.
        /// </summary>
        private EncodedInt _finalPuzzleCount;
        private EncodedInt _allPuzzlesCount;
        private EncodedInt _3HintsCount;
        private EncodedInt _30HintsCount;

        /// <summary>
        /// Bit set of unlocked achievements, read and written through Value; zero means nothing
        /// unlocked.
        /// </summary>
        private EncodedUint _state;
        private AchievementBadge[] _badges;
        private bool _initialized;

        /// <summary>
        /// Returns the cached handler, or else one found in the scene, or else a new GameObject
        /// carrying the component.
        /// </summary>
        public static AchievementsHandler Instance
        {
            get
            {
                if (_quitting)
                {
                    return null;
                }

                if (_instance != null)
                {
                    return _instance;
                }

                // AddComponent runs Awake at once, which sets _instance and calls Init, so the ??=
                // below keeps that assignment and the following Init returns early.
                var result = FindObjectOfType<AchievementsHandler>() ?? new GameObject(nameof(AchievementsHandler)).AddComponent<AchievementsHandler>();
                
                return (_instance ??= result).Init();
            }
        }

        /// <summary>
        /// Unlike Instance, this never finds or creates a handler, and it is false while none is
        /// cached.
        /// </summary>
        public static bool IsEnabled => _instance != null && _instance.gameObject.activeInHierarchy && _instance.enabled;

        public void CheckForAchievements()
        {
            var gameplayFrame = GameplayFrame.Instance;
            var player = gameplayFrame.Player;
            var progressIsChanged = false;
            var stateValue = _state.Value;

            // An area bit is set only when every required puzzle id is finished; an entry with an
            // empty id list passes at once, since 0 equals its length.
            for (var i = 0; i < _areaAchievement.Length; i++)
            {
                var achievementMask = (uint) _areaAchievement[i].AchievementValue;

                if ((stateValue & achievementMask) != 0)
                {
                    continue;
                }

                var requiredPuzzleIds = _areaAchievement[i].RequiredPuzzleIds;
                var finishedPuzzles = 0;

                for (var j = 0; j < requiredPuzzleIds.Length; j++)
                {
                    if (player.HasFinished(requiredPuzzleIds[j]))
                    {
                        finishedPuzzles++;
                    }
                }

                if (finishedPuzzles != requiredPuzzleIds.Length)
                {
                    continue;
                }

                stateValue |= achievementMask;
                progressIsChanged = true;
                AchievementUnlocked?.Invoke((AchievementValue) achievementMask);
                
                Debug.Log($"Achievement unlocked: {(AchievementValue) achievementMask}");
            }

            // GameFinished needs at least _finalPuzzleCount finished puzzles.
            if ((stateValue & (uint) AchievementValue.GameFinished) == 0)
            {
                if (player.NumberOfFinishedPuzzles >= _finalPuzzleCount)
                {
                    stateValue |= (uint) AchievementValue.GameFinished;
                    progressIsChanged = true;
                    AchievementUnlocked?.Invoke(AchievementValue.GameFinished);
                    
                    Debug.Log($"Achievement unlocked: {AchievementValue.GameFinished}");
                    
                    // The no-hints bit is tested only inside the step that sets GameFinished, so
                    // it can be earned only in the call that unlocks GameFinished; after that the
                    // enclosing block is skipped. It does not set progressIsChanged itself,
                    // because the GameFinished step already has.
                    if ((stateValue & (uint) AchievementValue.FinishedGameWithoutUsingHints) == 0)
                    {
                        if (player.UsedHintsCounter == 0)
                        {
                            stateValue |= (uint) AchievementValue.FinishedGameWithoutUsingHints;
                            AchievementUnlocked?.Invoke(AchievementValue.FinishedGameWithoutUsingHints);
                            
                            Debug.Log($"Achievement unlocked: {AchievementValue.FinishedGameWithoutUsingHints}");
                        }
                    }
                }
            }

            if ((stateValue & (uint) AchievementValue.BonusPuzzlesSolved) == 0)
            {
                // Requires the finished count to equal _allPuzzlesCount exactly, unlike the >=
                // test used for GameFinished.
                if (player.NumberOfFinishedPuzzles == _allPuzzlesCount)
                {
                    stateValue |= (uint) AchievementValue.BonusPuzzlesSolved;
                    progressIsChanged = true;

                    AchievementUnlocked?.Invoke(AchievementValue.BonusPuzzlesSolved);
                    
                    Debug.Log($"Achievement unlocked: {AchievementValue.BonusPuzzlesSolved}");
                }
            }

            if ((stateValue & (uint)AchievementValue.PuzzleFinishedSecondTimeWithDifferentColor) == 0)
            {
                if (player.FoundAltSolution)
                {
                    stateValue |= (uint) AchievementValue.PuzzleFinishedSecondTimeWithDifferentColor;
                    progressIsChanged = true;
                    AchievementUnlocked?.Invoke(AchievementValue.PuzzleFinishedSecondTimeWithDifferentColor);

                    Debug.Log($"Achievement unlocked: {AchievementValue.PuzzleFinishedSecondTimeWithDifferentColor}");
                }
            }
            
            // Both hint achievements read the same counter, so one call can unlock both when the
            // counter has passed both thresholds.
            if ((stateValue & (uint)AchievementValue.UsedHints3Times) == 0)
            {
                if (player.UsedHintsCounter >= _3HintsCount)
                {
                    stateValue |= (uint) AchievementValue.UsedHints3Times;
                    progressIsChanged = true;
                    AchievementUnlocked?.Invoke(AchievementValue.UsedHints3Times);
                    
                    Debug.Log($"Achievement unlocked: {AchievementValue.UsedHints3Times}");
                }
            }
            
            if ((stateValue & (uint)AchievementValue.UsedHints30Times) == 0)
            {
                if (player.UsedHintsCounter >= _30HintsCount)
                {
                    stateValue |= (uint) AchievementValue.UsedHints30Times;
                    progressIsChanged = true;
                    AchievementUnlocked?.Invoke(AchievementValue.UsedHints30Times);
                    
                    Debug.Log($"Achievement unlocked: {AchievementValue.UsedHints30Times}");
                }
            }
            
            if ((stateValue & (uint)AchievementValue.EveryoneSurvivedFinalPuzzle) == 0)
            {
                var puzzleMap = gameplayFrame.PuzzleMap;

                // Checked only while the current puzzle is the map's final puzzle, and the
                // player's flags for it must equal the combined color flag value; with no puzzle
                // map the check is skipped.
                if (puzzleMap != null && gameplayFrame.PuzzleManager.CurrentPuzzleId == puzzleMap.FinalPuzzleId)
                {
                    if (player.GetFlags(puzzleMap.FinalPuzzleId) == PuzzleTileIdToColorFlagMap.Instance.ColorFlagSum)
                    {
                        stateValue |= (uint)AchievementValue.EveryoneSurvivedFinalPuzzle;
                        progressIsChanged = true;
                        AchievementUnlocked?.Invoke(AchievementValue.EveryoneSurvivedFinalPuzzle);
                    
                        Debug.Log($"Achievement unlocked: {AchievementValue.EveryoneSurvivedFinalPuzzle}");
                    }
                }
            }
            
            // Storing, saving and the badge refresh run once per call and only when a bit was
            // added, so repeated calls with nothing new never write UserData.
            if (progressIsChanged)
            {
                _state.Value = stateValue;
                SaveAchievements();
                UpdateBadges();
            }
            
            CheckForAchievementsFinished?.Invoke(this);
        }
        
        /// <summary>
        /// Resets the bits in memory and refreshes the badges.
        /// </summary>
        public void Clear()
        {
            _state.Value = 0u;
            UpdateBadges();
        }

        /// <summary>
        /// Empties the caller's list, then adds one entry per area achievement in _areaAchievement
        /// order, followed by the seven special achievements in a fixed order.
        /// </summary>
        public void GetAchievementsProgress([NotNull] IList<AchievementProgress> progress)
        {
            progress.Clear();
            var player = GameplayFrame.Instance.Player;
            var state = _state.Value;

            for (var i = 0; i < _areaAchievement.Length; i++)
            {
                var value = _areaAchievement[i].AchievementValue;
                var mask = (uint)value;
                
                if ((state & mask) != 0)
                {
                    progress.Add(new AchievementProgress(value, 1.0f));
                    continue;
                }

                var requiredPuzzleIds = _areaAchievement[i].RequiredPuzzleIds;
                var finishedPuzzles = 0;

                for (var j = 0; j < requiredPuzzleIds.Length; j++)
                {
                    if (player.HasFinished(requiredPuzzleIds[j]))
                    {
                        finishedPuzzles++;
                    }
                }

                // Locked areas report the finished share of their puzzles, for example 3 of 4
                // finished gives 0.75.
                progress.Add(new AchievementProgress(value, (float)finishedPuzzles / requiredPuzzleIds.Length));
            }

            progress.Add(new AchievementProgress(AchievementValue.GameFinished,
                (state & (uint) AchievementValue.GameFinished) != 0 ? 1 : 0));
            
            progress.Add(new AchievementProgress(AchievementValue.FinishedGameWithoutUsingHints,
                (state & (uint) AchievementValue.FinishedGameWithoutUsingHints) != 0 ? 1 : 0));
            
            progress.Add(new AchievementProgress(AchievementValue.PuzzleFinishedSecondTimeWithDifferentColor,
                (state & (uint) AchievementValue.PuzzleFinishedSecondTimeWithDifferentColor) != 0 ? 1 : 0));
            
            // The hint entries use the live counter rather than the stored bit. A counter at half
            // the threshold gives 0.5, and anything past the threshold is clamped to 1. The other
            // special entries are all or nothing: 1 when the bit is set, 0 otherwise.
            progress.Add(new AchievementProgress(AchievementValue.UsedHints3Times,
                Mathf.Clamp01((float)player.UsedHintsCounter / _3HintsCount)));
            
            progress.Add(new AchievementProgress(AchievementValue.UsedHints30Times,
                Mathf.Clamp01((float)player.UsedHintsCounter / _30HintsCount)));
            
            progress.Add(new AchievementProgress(AchievementValue.EveryoneSurvivedFinalPuzzle,
                (state & (uint) AchievementValue.EveryoneSurvivedFinalPuzzle) != 0 ? 1 : 0));
            
            progress.Add(new AchievementProgress(AchievementValue.BonusPuzzlesSolved,
                (state & (uint) AchievementValue.BonusPuzzlesSolved) != 0 ? 1 : 0));
        }

        /// <summary>
        /// Guarded by _initialized so the body runs once per component, although both Awake and the
        /// Instance getter call it.
        /// </summary>
        private AchievementsHandler Init()
        {
            if (_initialized)
            {
                return this;
            }

            _finalPuzzleCount = new EncodedInt(42) + new EncodedInt(23);
            _allPuzzlesCount = new EncodedInt(37) + new EncodedInt(36);
            _3HintsCount = new EncodedInt(2) + new EncodedInt(1);
            _30HintsCount = new EncodedInt(18) + new EncodedInt(12);
            
            // Without saved data, _state keeps its default value.
            if (UserData.HasAchievementsData)
            {
                LoadAchievements();
            }

            _badges = _achievementBadgesContainer?.GetComponentsInChildren<AchievementBadge>(true);
            UpdateBadges();

            _initialized = true;
            return this;
        }

        /// <summary>
        /// The first handler to register wins; any later one destroys its own GameObject.
        /// </summary>
        private void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }

            _instance = this;
            Init();
        }

        private void OnApplicationQuit()
        {
            _quitting = true;
        }

        /// <summary>
        /// Clears the cached reference only when this is the cached handler, so destroying a
        /// duplicate does not drop the registered one.
        /// </summary>
        private void OnDestroy()
        {
            if (_quitting)
            {
                return;
            }

            if (_instance == this)
            {
                _instance = null;
            }
        }

        private void OnDisable()
        {
            Disabled?.Invoke(this);
        }

        private void OnEnable()
        {
            Enabled?.Invoke(this);
        }

        /// <summary>
        /// Expects the layout SaveAchievements writes: two chunks, the first holding the single
        /// byte 1 and the second the encoded state. Any other shape, or any exception, resets the
        /// state to zero, so bad data means nothing is unlocked.
        /// </summary>
        private void LoadAchievements()
        {
            try
            {
                var unpacked = DataPacker.Unpack(UserData.PackedAchievements);

                if (unpacked == null || unpacked.Count != 2 || unpacked[0].Length != 1 || unpacked[0][0] != 1)
                {
                    _state = new EncodedUint(0);
                    return;
                }

                _state = EncodedUint.FromByteArray(unpacked[1]);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                _state = new EncodedUint(0);
            }
        }

        /// <summary>
        /// Errors are logged and swallowed; UserData is assigned only after packing succeeds, so it
        /// keeps its previous value on failure.
        /// </summary>
        private void SaveAchievements()
        {
            try
            {
                var source = new List<byte[]>(2);
                source.Add(new byte[] {1});
                source.Add(EncodedUint.ToByteArray(_state));

                UserData.PackedAchievements = DataPacker.Pack(source);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// Each badge shows as unlocked when its own Value bit is set in the state.
        /// </summary>
        private void UpdateBadges()
        {
            if (_badges == null)
            {
                return;
            }

            var state = _state.Value;

            for (var i = 0; i < _badges.Length; i++)
            {
                _badges[i].IsUnlocked = (state & (uint)_badges[i].Value) != 0;
            }
        }
    }
}
