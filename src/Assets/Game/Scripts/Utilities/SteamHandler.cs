/*
 * Connects the game to the Steam client once per run and mirrors game data into it. A single
 * persistent component, reached through Instance or Initialize, starts a coroutine that
 * initializes the client. On success it builds one SteamAchievement per achievement value, hooks
 * static UserData and AchievementsHandler events, and loads any cloud save files into UserData.
 * After that, each finished achievement check pushes progress into Steam stats and achievements,
 * and each UserData write or delete is copied to remote storage. OnDestroy does the unsubscribing
 * and client shutdown, and InitProgressState tells callers whether Steam calls are usable yet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Game.Scripts.Data;
using Assets.Utilities.Runtime;
using Steamworks;
using UnityEngine;

namespace Assets.Game.Scripts.Utilities {

    /// <inheritdoc/>
    /// <summary>
    /// Handles steam interactions.
    /// </summary>
    [DisallowMultipleComponent]
	public class SteamHandler : MonoBehaviour {

        #region Inner classes and structs
        
        /// <summary>
        /// Pairs one achievement value with its Steam stat name and achievement name. Either name
        /// may be null, and then that half is never touched.
        /// </summary>
        private struct SteamAchievement {
			#region Fields

			private string _statusId;
			private string _achievementId;
			private Steamworks.Data.Achievement _achievement;

			#endregion

			#region Properties



			#endregion

			/// <summary>
			/// The default achievement kept for a null name is never read, because Update checks
			/// the name before using it.
			/// </summary>
			public SteamAchievement(AchievementsHandler.AchievementValue value) {
				MapToSteamAchievementIds(value, out _statusId, out _achievementId);
				_achievement = default;
				if (_achievementId != null) {
					_achievement = new Steamworks.Data.Achievement(_achievementId);
				}
			}

			/// <summary>
			/// Updates achievement status upstream.
			/// </summary>
			/// <param name="progress"></param>
			public bool Update(float progress) {
				// Writes the stat only when it differs by more than 1e-05 from Steam's stored
				// value, so repeated reports of the same progress cost no write. The achievement
				// fires only while still locked and only above 0.9999: progress 0.5 updates just
				// the stat, while 1.0 also unlocks. Returns true when anything changed, so the
				// caller stores stats once per batch.
				var updated = false;
				if (_statusId != null &&  Math.Abs(SteamUserStats.GetStatFloat(_statusId) - progress) > 1e-05f) {
					SteamUserStats.SetStat(_statusId, progress);
					updated = true;
				}

				// Only update achievement completion when it is really complete.
				if (_achievementId != null && _achievement.State == false && progress > 0.9999f) {
					_achievement.Trigger();
					updated = true;
				}
				return updated;
			}

			/// <summary>
			/// Values that track progress get both names, and one-shot achievements get a null stat
			/// name. Any value not listed gets two nulls, so its SteamAchievement never does
			/// anything.
			/// </summary>
			private static void MapToSteamAchievementIds(AchievementsHandler.AchievementValue value, out string statusId, out string achievementId) {
				switch (value) {
					case AchievementsHandler.AchievementValue.Area0Finished:
						statusId = "STAT_0";
						achievementId = "ACH_0";
						break;
					case AchievementsHandler.AchievementValue.Area1Finished:
						statusId = "STAT_1";
						achievementId = "ACH_1";
						break;
					case AchievementsHandler.AchievementValue.Area2Finished:
						statusId = "STAT_2";
						achievementId = "ACH_2";
						break;
					case AchievementsHandler.AchievementValue.Area3Finished:
						statusId = "STAT_3";
						achievementId = "ACH_3";
						break;
					case AchievementsHandler.AchievementValue.Area4Finished:
						statusId = "STAT_4";
						achievementId = "ACH_4";
						break;
					case AchievementsHandler.AchievementValue.Area5Finished:
						statusId = "STAT_5";
						achievementId = "ACH_5";
						break;
					case AchievementsHandler.AchievementValue.Area6Finished:
						statusId = "STAT_6";
						achievementId = "ACH_6";
						break;
					case AchievementsHandler.AchievementValue.Area7Finished:
						statusId = "STAT_7";
						achievementId = "ACH_7";
						break;
					case AchievementsHandler.AchievementValue.GameFinished:
						statusId = null;
						achievementId = "ACH_FIN";
						break;
					case AchievementsHandler.AchievementValue.PuzzleFinishedSecondTimeWithDifferentColor:
						statusId = null;
						achievementId = "ACH_DIF";
						break;
					case AchievementsHandler.AchievementValue.FinishedGameWithoutUsingHints:
						statusId = null;
						achievementId = "ACH_WUH";
						break;
					case AchievementsHandler.AchievementValue.UsedHints3Times:
						statusId = "STAT_UH3";
						achievementId = "ACH_UH3";
						break;
					case AchievementsHandler.AchievementValue.UsedHints30Times:
						statusId = "STAT_UH30";
						achievementId = "ACH_UH30";
						break;
					case AchievementsHandler.AchievementValue.EveryoneSurvivedFinalPuzzle:
						statusId = null;
						achievementId = "ACH_ESFP";
						break;
					case AchievementsHandler.AchievementValue.BonusPuzzlesSolved:
						statusId = null;
						achievementId = "ACH_BPS";
						break;

					default:
						statusId = null;
						achievementId = null;
						break;
				}
			}
		}

		/// <summary>
		/// Initialization states of the steam connexion.
		/// </summary>
		public enum InitProgress {
			/// <summary>
			/// Not started.
			/// </summary>
			NotStarted = 0,

			/// <summary>
			/// Initializing the connexion.
			/// </summary>
			InProgress,

			/// <summary>
			/// Connexion succeeded.
			/// </summary>
			Succeeded,
			
			/// <summary>
			/// Connexion failed.
			/// </summary>
			Failed
		}
        #endregion

        #region Fields

        private const uint AppId = 0u;
		/// <summary>
		/// Seconds of game time ConnectToSteam waits for the client to become valid when the first
		/// init call neither threw nor produced a valid client.
		/// </summary>
		private const float InitTimeOut = 1f;
        /// <summary>
        /// Set by Awake or the Instance getter and cleared in OnDestroy. Running reads it without
        /// creating an instance.
        /// </summary>
        private static SteamHandler _instance;

        private AchievementsHandler _achievementsHandler;
        /// <summary>
        /// Reused list that AchievementsHandler fills on each check, so no list is allocated per
        /// check. It is created only in InitServices and stays null unless initialization
        /// succeeded.
        /// </summary>
        private List<AchievementsHandler.AchievementProgress> _progressBuffer;
        /// <summary>
        /// Holds an entry for every achievement value, filled once in InitServices.
        /// </summary>
        private Dictionary<AchievementsHandler.AchievementValue, SteamAchievement> _achievements;
        private InitProgress _initProgressState;
		/// <summary>
		/// Set by OnApplicationQuit so OnDestroy can tell application shutdown apart from a plain
		/// destroy.
		/// </summary>
		private bool _quitting;
        #endregion

        #region Utilities

        #endregion

        #region Properties

        /// <summary>
        /// Retrieves the instance of this singleton.
        /// </summary>
        public static SteamHandler Instance {
            // Finds an existing component in the scene or creates a new object with one. Adding a
            // component runs its Awake at once, which sets _instance and starts Init, so the ??
            // then returns that instance. Otherwise the found component is assigned here and
            // initialized. Init returns early once started, so a second call has no further
            // effect.
            get {
                if (_instance != null) {
                    return _instance;
                }
                var inScene = FindObjectOfType<SteamHandler>() ?? 
                    new GameObject(nameof(SteamHandler)).AddComponent<SteamHandler>();
                return _instance ?? 
                    (_instance = inScene).Init();
            }
        }
		public InitProgress InitProgressState => _initProgressState;
		#endregion

		#region Public interface

		/// <summary>
		/// Forces steam to initialize.
		/// </summary>
        public static void Initialize() {
	        // Reading Instance creates the component and starts the connection coroutine. The
	        // connection completes later, so callers should check Running before using Steam.
	        _ = Instance;
        }
        
        /// <summary>
        /// Indicates if the steam handler instance is initialized and running.
        /// </summary>
        public static bool Running => (_instance != null && _instance._initProgressState == InitProgress.Succeeded);

        /// <summary>
        /// Retrieves the language the user is running (from their Steam client; may be different from <see cref="System.Globalization.CultureInfo.CurrentCulture"/>).
        /// </summary>
        public string GameLanguage => SteamApps.GameLanguage;
        /// <summary>
        /// Indicates whether the current instance of Steam was launched in <a href="http://steamcommunity.com/bigpicture">Big Picture mode</a>.
        /// </summary>
        public bool IsSteamInBigPictureMode => SteamUtils.IsSteamInBigPictureMode;

        #endregion

        #region Utilities

        #endregion

        #region Unity Event Functions

        /// <summary>
        /// Keeps the first instance and destroys the game object of any later duplicate before it
        /// can start a second connection.
        /// </summary>
        private void Awake() {
            if (_instance != null && _instance != this) {
                Destroy(gameObject);
				return;
            }
            _instance = this;
            Init();
        }

		private void OnApplicationQuit() {
			_quitting = true;
		}
		
		/// <summary>
		/// On application quit, only the client is shut down, and only if it connected. Otherwise,
		/// when this is the singleton, the static UserData and AchievementsHandler events are
		/// unhooked so they stop calling into a destroyed component, and then the client is shut
		/// down.
		/// </summary>
		private void OnDestroy() {
			if (_quitting) {
				if (_initProgressState == InitProgress.Succeeded && SteamClient.IsValid) {
					SteamClient.Shutdown();
				}
				return;
			}
            if (_instance == this) {
                try {
                    if (_initProgressState == InitProgress.Succeeded) {
                        _progressBuffer.Clear();
                        _achievements.Clear();
                        
                        UserData.WriteProgressCompleted -= UserDataOnWriteProgressCompleted;
                        UserData.WriteAchievementsCompleted -= UserDataOnWriteAchievementsCompleted;
                        UserData.WriteGameDataCompleted -= UserDataOnWriteGameDataCompleted;
                        UserData.DeleteCompleted -= UserDataOnDeleteCompleted;

                        // Detatch achievement handler.
                        if (_achievementsHandler != null) {
                            _achievementsHandler.CheckForAchievementsFinished -= OnCheckForAchievementsFinished;
                            _achievementsHandler = null;
                        }
                        AchievementsHandler.Enabled -= AchievementsHandlerOnEnabled;
                        AchievementsHandler.Disabled -= AchievementsHandlerOnDisabled;
                    }
                    SteamClient.Shutdown();
                } finally {
                    // Cleared even if unsubscribing throws, so the next Instance read builds a
                    // fresh handler.
                    _instance = null;
                }
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Only the first call does anything; later calls return this while connecting or after
        /// finishing. DontDestroyOnLoad keeps the handler and its connection alive across scene
        /// loads.
        /// </summary>
        private SteamHandler Init() {
            if (_initProgressState != InitProgress.NotStarted) {
                return this;
            }
            _initProgressState = InitProgress.NotStarted;
            DontDestroyOnLoad(gameObject);
            StartCoroutine(ConnectToSteam());
            return this;
        }

        /// <summary>
        /// Sets InProgress before calling the client, so later Init calls return early. An
        /// exception marks Failed at once. A valid client marks Succeeded once services are set up.
        /// Otherwise the coroutine waits up to InitTimeOut seconds for the client to become valid,
        /// then settles on Succeeded or Failed.
        /// </summary>
        private IEnumerator ConnectToSteam() {
            _initProgressState = InitProgress.InProgress;
            // Step 1: Init from constructor.
            try {
                SteamClient.Init(AppId);
                if (SteamClient.IsValid) {
                    InitServices();
                    _initProgressState = InitProgress.Succeeded;
                }
            }
            catch (Exception) {
	            _initProgressState = InitProgress.Failed;
	            Debug.LogWarning("Could not connect to steam client");
            }
            // Step 2: Wait for timeout in init thread
            if (_initProgressState == InitProgress.InProgress) {
                var timeStamp = Time.time + InitTimeOut;
                yield return new WaitUntil(() => SteamClient.IsValid || timeStamp < Time.time);
                if (SteamClient.IsValid) {
                    InitServices();
                    _initProgressState = InitProgress.Succeeded;
                } else {
                    _initProgressState = InitProgress.Failed;
                }
            }
        }

        private void InitServices() {
            _progressBuffer = new List<AchievementsHandler.AchievementProgress>(32);
            _achievements = new Dictionary<AchievementsHandler.AchievementValue, SteamAchievement>();

            // Every enum value gets an entry, including values with no Steam names, so lookups by
            // value find a key.
            foreach (AchievementsHandler.AchievementValue v in Enum.GetValues(typeof(AchievementsHandler.AchievementValue))) {
                _achievements[v] = new SteamAchievement(v);
            }
            
            // Store stats so achievements get created.
            SteamUserStats.StoreStats();
            
            
            // Be notified when user data needs to be written.
            UserData.WriteProgressCompleted += UserDataOnWriteProgressCompleted;
            UserData.WriteAchievementsCompleted += UserDataOnWriteAchievementsCompleted;
            UserData.WriteGameDataCompleted += UserDataOnWriteGameDataCompleted;
            UserData.DeleteCompleted += UserDataOnDeleteCompleted;
            
            // Data attached to achievements handler
            if (AchievementsHandler.IsEnabled) {
                _achievementsHandler = AchievementsHandler.Instance;
                _achievementsHandler.CheckForAchievementsFinished += OnCheckForAchievementsFinished;
            }
            
            AchievementsHandler.Enabled += AchievementsHandlerOnEnabled;
            AchievementsHandler.Disabled += AchievementsHandlerOnDisabled;
            
            // Retrieve state of user data.
            {
	            // Add user data if any is available.
	            byte[] buffer = null, achBuffer = null, dataBuffer = null;
	            // Each buffer stays null when cloud storage is off or its file is missing, and is
	            // passed to UserData as null.
	            if (SteamRemoteStorage.IsCloudEnabled) {
		            if (SteamRemoteStorage.FileExists(StaticData.UserDataFileName)) {
			            buffer = SteamRemoteStorage.FileRead(StaticData.UserDataFileName);
		            }
		            if (SteamRemoteStorage.FileExists(StaticData.AchievementsFileName)) {
			            achBuffer = SteamRemoteStorage.FileRead(StaticData.AchievementsFileName);
		            }
		            if (SteamRemoteStorage.FileExists(StaticData.GameDataFileName)) {
			            dataBuffer = SteamRemoteStorage.FileRead(StaticData.GameDataFileName);
		            }
                }
                {
                    // Final check: the user must match.
                    var steamId = SteamClient.SteamId;
                    // The Steam account id, as text, identifies the user to UserData together with
                    // the loaded cloud buffers.
                    UserData.SwitchUser(steamId.Value.ToString(), buffer, achBuffer, dataBuffer);
                }
            }
        }

        /// <summary>
        /// Detaches only when the disabled handler is the one currently attached. Any other handler
        /// is ignored.
        /// </summary>
        private void AchievementsHandlerOnDisabled(AchievementsHandler handler) {
            if (handler == null || _achievementsHandler != handler) {
                return;
            }
            _achievementsHandler.CheckForAchievementsFinished -= OnCheckForAchievementsFinished;
            _achievementsHandler = null;
        }

        /// <summary>
        /// Ignores the handler that is already attached. Moves the subscription off any previous
        /// handler, so progress is never reported twice.
        /// </summary>
        private void AchievementsHandlerOnEnabled(AchievementsHandler handler) {
            if (handler == null || _achievementsHandler == handler) {
                return;
            }
            if (_achievementsHandler != null) {
                _achievementsHandler.CheckForAchievementsFinished -= OnCheckForAchievementsFinished;
            }
            _achievementsHandler = handler;
            _achievementsHandler.CheckForAchievementsFinished += OnCheckForAchievementsFinished;
        }

        private void OnCheckForAchievementsFinished(AchievementsHandler handler) {
            var storeStats = false;
            try {
                // The handler fills the reused buffer with current progress, and values without a
                // dictionary entry are skipped. An exception is logged rather than rethrown, and
                // changes made before it are still stored below.
                handler.GetAchievementsProgress(_progressBuffer);
                var c = _progressBuffer.Count;
                for (var i = 0; i < c; ++i) {
                    var progress = _progressBuffer[i];
                    if (_achievements.ContainsKey(progress.AchievementValue)) {
                        storeStats |= _achievements[progress.AchievementValue].Update(progress.Progress);
                    }
                }
            }
            catch (Exception e) {
                Debug.LogException(e);
            }
            // One StoreStats call per batch, made only when at least one stat or achievement
            // changed.
            if (storeStats) {
                SteamUserStats.StoreStats();
            }
        }
        
        /// <summary>
        /// Removes each cloud copy that exists, so InitServices finds no old files to load on the
        /// next start.
        /// </summary>
        private void UserDataOnDeleteCompleted() {
            // Remove backup files.
            if (SteamRemoteStorage.FileExists(StaticData.UserDataFileName)) {
	            SteamRemoteStorage.FileDelete(StaticData.UserDataFileName);
            }
            if (SteamRemoteStorage.FileExists(StaticData.AchievementsFileName)) {
	            SteamRemoteStorage.FileDelete(StaticData.AchievementsFileName);
            }
            if (SteamRemoteStorage.FileExists(StaticData.GameDataFileName)) {
	            SteamRemoteStorage.FileDelete(StaticData.GameDataFileName);
            }
        }

        /// <summary>
        /// Each write handler replaces its cloud file with the bytes UserData just wrote.
        /// </summary>
        private void UserDataOnWriteGameDataCompleted(byte[] bytes) {
            // Game data backup.
            SteamRemoteStorage.FileWrite(StaticData.GameDataFileName, bytes);
        }

        private void UserDataOnWriteAchievementsCompleted(byte[] bytes) {
            // Achievements backup.
            SteamRemoteStorage.FileWrite(StaticData.AchievementsFileName, bytes);
        }

        private void UserDataOnWriteProgressCompleted(byte[] bytes) {
            // User progress backup.
            SteamRemoteStorage.FileWrite(StaticData.UserDataFileName, bytes);
        }
        #endregion

	}
}
