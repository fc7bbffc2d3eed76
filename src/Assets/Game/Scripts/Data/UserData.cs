using System;
using System.Collections.Generic;
using System.IO;
using Assets.Utilities.Data;
using Assets.Utilities.Types.Encoded;
using Assets.Utilities.Types.Extensions;
using UnityEngine;

namespace Assets.Game.Scripts.Data
{
    /// <summary>
    /// A static class used to manage the flow of user generated data.
    /// </summary>
    public static class UserData
    {
        private static string _userName = string.Empty;
        private static byte[] _userNameBytes = null;
        private static long _setUserNameTimeStamp;

        private static string _progressFilePath;
        private static Header _progressHeader;
        private static byte[] _packedProgress;

        private static string _achievementsFilePath;
        private static Header _achievementsHeader;
        private static byte[] _packedAchievements;

        private static string _gameDataFilePath;
        private static Header _gameDataHeader;

        private static EncodedLong _lastPlayedPuzzle;
        private static EncodedInt _undoExplained;
        private static EncodedInt _mapControlsExplained;
        private static EncodedInt _hintsUsed;

        #region Properties

        /// <summary>
        /// The currently active user name. Could be <see cref="string.Empty">empty</see>.
        /// </summary>
        public static string UserName
        {
            get => _userName;
            private set
            {
                _userName = value;
                _userNameBytes = string.IsNullOrEmpty(value) ? new byte[] { 0 } : System.Text.Encoding.ASCII.GetBytes(_userName);
                _setUserNameTimeStamp = DateTime.UtcNow.Ticks;
                _progressFilePath = null;
                _achievementsFilePath = null;
                _gameDataFilePath = null;
            }
        }

        /// <summary>
        /// Whether or not there exists some progress data.
        /// </summary>
        public static bool HasProgressData => _packedProgress != null;

        /// <summary>
        /// Whether or not the tutorials have been completed.
        /// </summary>
        public static bool TutorialsCompleted => _undoExplained.Value == 2;

        /// <summary>
        /// The packed progress data.
        /// </summary>
        public static byte[] PackedProgress
        {
            get
            {
                if (_packedProgress == null)
                {
                    LoadProgress();
                }
                return _packedProgress;
            }
            set
            {
                _packedProgress = value;
                SaveProgress();
            }
        }

        /// <summary>
        /// Whether or not there exists some achievements data.
        /// </summary>
        public static bool HasAchievementsData => _packedAchievements != null;

        /// <summary>
        /// The packed achievements data.
        /// </summary>
        public static byte[] PackedAchievements
        {
            get
            {
                if (_packedAchievements == null)
                {
                    LoadAchievements();
                }
                return _packedAchievements;
            }
            set
            {
                _packedAchievements = value;
                SaveAchievements();
            }
        }

        /// <summary>
        /// The Id of the last <see cref="Puzzle"/> that has been played by the user.
        /// </summary>
        public static long LastPlayedPuzzle
        {
            get
            {
                if (_lastPlayedPuzzle.Value == 0)
                {
                    LoadGameData();
                }
                return _lastPlayedPuzzle.Value;
            }
            set
            {
                _lastPlayedPuzzle.Value = value;
                SaveGameData();
            }
        }

        /// <summary>
        /// Whether or not the user has noticed that they can undo actions.
        /// </summary>
        public static bool UndoExplained
        {
            get
            {
                if (_undoExplained.Value == 0)
                {
                    LoadGameData();
                }
                return _undoExplained.Value == 2;
            }
            set
            {
                if (value && _undoExplained.Value != 2)
                {
                    _undoExplained.Value = 2;
                    SaveGameData();
                }
                else if (!value && _undoExplained.Value != 1)
                {
                    _undoExplained.Value = 1;
                    SaveGameData();
                }
            }
        }

        /// <summary>
        /// Whether or not the user knows how to use the map controls or not.
        /// </summary>
        public static bool MapControlsExplained
        {
            get
            {
                if (_mapControlsExplained.Value == 0)
                {
                    LoadGameData();
                }
                return _mapControlsExplained.Value == 2;
            }
            set
            {
                if (value && _mapControlsExplained.Value != 2)
                {
                    _mapControlsExplained.Value = 2;
                    SaveGameData();
                }
                else if (!value && _mapControlsExplained.Value != 1)
                {
                    _mapControlsExplained.Value = 1;
                    SaveGameData();
                }
            }
        }

        /// <summary>
        /// Whether or not the user has ever used the hints feature.
        /// </summary>
        public static bool HintsUsed
        {
            get
            {
                if (_hintsUsed.Value == 0)
                {
                    LoadGameData();
                }
                return _hintsUsed.Value == 2;
            }
            set
            {
                if (value && _hintsUsed.Value != 2)
                {
                    _hintsUsed.Value = 2;
                    SaveGameData();
                }
                else if (!value && _hintsUsed.Value != 1)
                {
                    _hintsUsed.Value = 1;
                    SaveGameData();
                }
            }
        }

        private static string ProgressFilePath
        {
            get
            {
                if (_progressFilePath != null)
                {
                    return _progressFilePath;
                }
                _progressFilePath = StaticData.UserDataFilePath;
                if (!string.IsNullOrEmpty(_userName))
                {
                    _progressFilePath = $"{StaticData.DirectoryPath}/{StaticData.UserDataFileName.Replace("000", BaseNumEncoding.Encode(_userName) + "_000")}";
                }
                return _progressFilePath;
            }
        }

        private static string GameDataFilePath
        {
            get
            {
                if (_gameDataFilePath != null)
                {
                    return _gameDataFilePath;
                }
                _gameDataFilePath = StaticData.GameDataFilePath;
                if (!string.IsNullOrEmpty(_userName))
                {
                    _gameDataFilePath = $"{StaticData.DirectoryPath}/{StaticData.GameDataFileName.Replace("001", BaseNumEncoding.Encode(_userName) + "_001")}";
                }
                return _gameDataFilePath;
            }
        }

        private static string AchievementsFilePath
        {
            get
            {
                if (_achievementsFilePath != null)
                {
                    return _achievementsFilePath;
                }
                _achievementsFilePath = StaticData.AchievementsFilePath;
                if (!string.IsNullOrEmpty(_userName))
                {
                    _achievementsFilePath = $"{StaticData.DirectoryPath}/{StaticData.AchievementsFileName.Replace("003", BaseNumEncoding.Encode(_userName) + "_003")}";
                }
                return _achievementsFilePath;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Invoked if progress file was written.
        /// </summary>
        public static event Action<byte[]> WriteProgressCompleted;

        /// <summary>
        /// Invoked if game data file was written.
        /// </summary>
        public static event Action<byte[]> WriteGameDataCompleted;

        /// <summary>
        /// Invoked if achievements file was written.
        /// </summary>
        public static event Action<byte[]> WriteAchievementsCompleted;

        /// <summary>
        /// Invoked if all files have been deleted.
        /// </summary>
        public static event Action DeleteCompleted;

        #endregion

        #region Initiate

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void OnBeforeSceneLoadRuntimeMethod()
        {
            // First ensure that we can access the data directory
            if (!Directory.Exists(StaticData.DirectoryPath))
            {
                Directory.CreateDirectory(StaticData.DirectoryPath);
            }

            // Check and set the last active user
            LoadLastActiveUsername();

            // Load data
            if (_packedProgress == null)
            {
                LoadProgress();
            }
            if (_packedAchievements == null)
            {
                LoadAchievements();
            }
            if (_lastPlayedPuzzle.Value == 0)
            {
                LoadGameData();
            }
        }

        private static void LoadLastActiveUsername()
        {
            string activeUserName = string.Empty;
            try
            {
                if (!File.Exists(StaticData.ActiveUserFilePath))
                {
                    return;
                }

                // Unpack active user file
                IList<byte[]> userNames = DataPacker.Unpack(BaseNumEncoding.FastDecoding(File.ReadAllText(StaticData.ActiveUserFilePath)));
                if (userNames.Count == 2)
                {
                    // The first byte array is the name in ascii and the second is the same name reversed
                    string userName = System.Text.Encoding.ASCII.GetString(userNames[0]);
                    string userNameReversed = System.Text.Encoding.ASCII.GetString(userNames[1]).Reverse();

                    if (userName == userNameReversed)
                    {
                        activeUserName = userName;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning(e);
            }
            finally
            {
                UserName = activeUserName;
            }
        }

        private static void SaveCurrentUsernameAsLastActiveUsername()
        {
            try
            {
                if (string.IsNullOrEmpty(_userName))
                {
                    return;
                }

                byte[] userNameBytes = System.Text.Encoding.ASCII.GetBytes(_userName);
                byte[] userNameReversedBytes = System.Text.Encoding.ASCII.GetBytes(_userName.Reverse());

                List<byte[]> userNames = new List<byte[]>();
                userNames.Add(userNameBytes);
                userNames.Add(userNameReversedBytes);

                File.WriteAllText(StaticData.ActiveUserFilePath, BaseNumEncoding.FastEncoding(DataPacker.Pack(userNames)));
            }
            catch (Exception e)
            {
                Debug.LogWarning(e);
            }
        }

        #endregion

        #region Methods

        private static bool UnpackWithHeader(byte[] packed, ref byte[] bytes, out Header header)
        {
            try
            {
                IList<byte[]> unpacked = DataPacker.Unpack(packed);

                // If the given packed bytes are invalid
                if (unpacked == null || unpacked.Count != 4)
                {
                    // Create an invalid header
                    header = Header.Invalid;

                    // Bail
                    return false;
                }

                header = new Header(unpacked[0], BitConverter.ToInt64(unpacked[1], 0), BitConverter.ToInt64(unpacked[2], 0));
                bytes = unpacked[3];
                return true;
            }
            catch
            {
                bytes = null;
                header = Header.Invalid;
                return false;
            }
        }

        private static void Merge(byte[] newPackedWithHeader, byte[] activeUserNameBytes, ref byte[] currentPacked, ref Header currentHeader, Action save, bool checkTimeStamp = false)
        {
            if (newPackedWithHeader == null)
            {
                // New is null and current is valid
                if (currentPacked != null)
                {
                    // Save current to file
                    save();
                }
                // Both new and current are null
                else
                {
                    // No point in saving current to file
                }
            }
            else
            {
                byte[] newPacked = null;

                // If unpack was successful 
                if (UnpackWithHeader(newPackedWithHeader, ref newPacked, out Header newHeader))
                {
                    // If the user names match
                    if (AreByteArraysEqual(activeUserNameBytes, newHeader.UserNameBytes))
                    {
                        // If you need to check for the timestamp
                        if (checkTimeStamp)
                        {
                            // If current existing data is older
                            if (currentHeader.CreatedTimeStamp < newHeader.CreatedTimeStamp)
                            {
                                // Overwrite
                                currentPacked = newPacked;
                                currentHeader = newHeader;

                                // Save new to file
                                save();
                            }
                            // The existing one is newer
                            else if (currentHeader.CreatedTimeStamp > newHeader.CreatedTimeStamp)
                            {
                                // Save current to file
                                save();
                            }
                        }
                        // Overwrite
                        else
                        {
                            currentPacked = newPacked;
                            currentHeader = newHeader;

                            // Save new to file
                            save();
                        }
                    }
                    else
                    {
                        // Don't save current
                    }
                }
                else
                {
                    // Save current to file
                    save();
                }
            }
        }

        private static void Overwrite(byte[] newPackedWithHeader, out byte[] currentPacked, out Header currentHeader, Action save)
        {
            if (newPackedWithHeader == null)
            {
                // Set current null
                currentPacked = null;
                // User name is the active one and created timestamp is for when the active one was set
                // and play time is zero
                currentHeader = new Header(_userNameBytes, _setUserNameTimeStamp, 0);
            }
            else
            {
                byte[] newPacked = null;
                if (UnpackWithHeader(newPackedWithHeader, ref newPacked, out Header newHeader))
                {
                    // Set current to new
                    currentPacked = newPacked;
                    currentHeader = newHeader;
                }
                else
                {
                    // Set current null
                    currentPacked = null;
                    // User name is the active one and created timestamp is for when the active one was set
                    // and play time is zero
                    currentHeader = new Header(_userNameBytes, _setUserNameTimeStamp, 0);
                }
            }

            // Save
            save();
        }

        private static void MergeGameData(byte[] packedGameDataWithHeader, bool checkTimeStamp = false)
        {
            if (packedGameDataWithHeader == null)
            {
                // New is null and current game data is valid
                if (_lastPlayedPuzzle != 0)
                {
                    // Save current data
                    SaveGameData(true);
                }
                // Both new and current are null
                else
                {
                    // No point in saving current to file
                }
            }
            else
            {
                byte[] newPacked = null;

                // If unpack was successful 
                if (UnpackWithHeader(packedGameDataWithHeader, ref newPacked, out Header newHeader))
                {
                    // If the user names match
                    if (AreByteArraysEqual(_userNameBytes, newHeader.UserNameBytes))
                    {
                        // If you need to check for the timestamp
                        if (checkTimeStamp)
                        {
                            // If current existing data is older
                            if (_gameDataHeader.CreatedTimeStamp < newHeader.CreatedTimeStamp)
                            {
                                // Update game data
                                UnpackGameData(newPacked);
                                _gameDataHeader = newHeader;

                                // Save up to date game data
                                SaveGameData(true);
                            }
                            // The existing one is newer
                            else if (_gameDataHeader.CreatedTimeStamp > newHeader.CreatedTimeStamp)
                            {
                                // Save current to file
                                SaveGameData(true);
                            }
                        }
                        // Overwrite
                        else
                        {
                            // Update game data
                            UnpackGameData(newPacked);
                            _gameDataHeader = newHeader;

                            // Save up to date game data
                            SaveGameData(true);
                        }
                    }
                    else
                    {
                        // Don't save current
                    }
                }
                else
                {
                    // Save up to date game data
                    SaveGameData(true);
                }
            }
        }

        private static void OverwriteGameData(byte[] newPackedWithHeader)
        {
            if (newPackedWithHeader == null)
            {
                // Reset game data
                _lastPlayedPuzzle.Value = 0;
                _undoExplained.Value = 0;
                _mapControlsExplained.Value = 0;
                _hintsUsed.Value = 0;
                _gameDataHeader = new Header(_userNameBytes, _setUserNameTimeStamp, 0);
            }
            else
            {
                byte[] newPacked = null;
                if (UnpackWithHeader(newPackedWithHeader, ref newPacked, out Header newHeader))
                {
                    // Unpack game data
                    UnpackGameData(newPacked);
                    _gameDataHeader = newHeader;
                }
                else
                {
                    // Reset game data
                    _lastPlayedPuzzle.Value = 0;
                    _undoExplained.Value = 0;
                    _mapControlsExplained.Value = 0;
                    _hintsUsed.Value = 0;
                    _gameDataHeader = new Header(_userNameBytes, _setUserNameTimeStamp, 0);
                }
            }

            SaveGameData(true);
        }

        private static byte[] AddHeaderAndPack(byte[] bytes, long playTime)
        {
            long now = DateTime.UtcNow.Ticks;
            List<byte[]> data = new List<byte[]>();
            data.Add(_userNameBytes);
            data.Add(BitConverter.GetBytes(now));
            data.Add(BitConverter.GetBytes(playTime + (now - _setUserNameTimeStamp)));
            data.Add(bytes);
            return DataPacker.Pack(data);
        }

        #endregion

        #region Progress data management

        private static void LoadProgress()
        {
            try
            {
                // If a progress file exists
                if (File.Exists(ProgressFilePath))
                {
                    // Read the file and save to cache
                    UnpackWithHeader(BaseNumEncoding.FastDecoding(File.ReadAllText(ProgressFilePath)), ref _packedProgress, out _progressHeader);
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning(e);
            }
        }

        private static void SaveProgress()
        {
            // Don't save empty packs
            if (_packedProgress == null || _packedProgress.Length == 0)
            {
                return;
            }

            try
            {
                byte[] pack = AddHeaderAndPack(_packedProgress, _progressHeader.PlayTime);
                // Save cache to the file
                File.WriteAllText(ProgressFilePath, BaseNumEncoding.FastEncoding(pack));
                // Invoke write progress completed event
                WriteProgressCompleted?.Invoke(pack);
            }
            catch (Exception e)
            {
                Debug.LogWarning(e);
            }
        }

        #endregion

        #region Achievements data management

        private static void LoadAchievements()
        {
            try
            {
                // If an achievements file exists
                if (File.Exists(AchievementsFilePath))
                {
                    // Read the file and save to cache
                    UnpackWithHeader(BaseNumEncoding.FastDecoding(File.ReadAllText(AchievementsFilePath)), ref _packedAchievements, out _achievementsHeader);
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning(e);
            }
        }

        private static void SaveAchievements()
        {
            // Don't save empty packs
            if (_packedAchievements == null || _packedAchievements.Length == 0)
            {
                return;
            }

            try
            {
                byte[] pack = AddHeaderAndPack(_packedAchievements, _achievementsHeader.PlayTime);
                // Save cache to the file
                File.WriteAllText(AchievementsFilePath, BaseNumEncoding.FastEncoding(pack));
                // Invoke write achievements completed event
                WriteAchievementsCompleted?.Invoke(pack);
            }
            catch (Exception e)
            {
                Debug.LogWarning(e);
            }
        }

        #endregion

        #region Game data management

        private static void LoadGameData()
        {
            try
            {
                if (File.Exists(GameDataFilePath))
                {
                    byte[] file = File.ReadAllBytes(GameDataFilePath);
                    byte[] packed = null;
                    UnpackWithHeader(file, ref packed, out _gameDataHeader);
                    if (packed != null)
                    {
                        UnpackGameData(packed);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning(e);
            }
        }

        private static void UnpackGameData(byte[] packed)
        {
            IList<byte[]> data = DataPacker.Unpack(packed);

            if (data.Count > 0)
            {
                _lastPlayedPuzzle = EncodedLong.FromByteArray(data[0]);
            }
            if (data.Count > 1)
            {
                _undoExplained = EncodedInt.FromByteArray(data[1]);
            }
            if (data.Count > 2)
            {
                _mapControlsExplained = EncodedInt.FromByteArray(data[2]);
            }
            if (data.Count > 3)
            {
                _hintsUsed = EncodedInt.FromByteArray(data[3]);
            }
        }

        private static void SaveGameData(bool checkForProgress = true)
        {
            // If the user has never played a single puzzle
            if (checkForProgress && (_packedProgress == null || _packedProgress.Length == 0))
            {
                // Prevent tutorial puzzles from modifying user's progress
                return;
            }

            try
            {
                List<byte[]> data = new List<byte[]>();
                data.Add(EncodedLong.ToByteArray(_lastPlayedPuzzle));
                data.Add(EncodedInt.ToByteArray(_undoExplained));
                data.Add(EncodedInt.ToByteArray(_mapControlsExplained));
                data.Add(EncodedInt.ToByteArray(_hintsUsed));

                byte[] gameData = AddHeaderAndPack(DataPacker.Pack(data), _gameDataHeader.PlayTime);

                // Write file
                File.WriteAllBytes(GameDataFilePath, gameData);
                // Invoke the write game data completed event
                WriteGameDataCompleted?.Invoke(gameData);
            }
            catch (Exception e)
            {
                Debug.LogWarning(e);
            }
        }

        #endregion

        #region Session management

        /// <summary>
        /// Checks whether or not a <see cref="Puzzle"/> hint has been unlocked or not.
        /// </summary>
        /// <param name="puzzleId">The puzzle Id.</param>
        /// <returns>Whether or not the hint has been unlocked.</returns>
        public static EncodedBool IsHintUnlocked(long puzzleId)
        {
            try
            {
                // If the session directory doesn't exist
                if (!Directory.Exists(StaticData.SessionStatisticsDirectory))
                {
                    // The user is a new user
                    return new EncodedBool(false);
                }

                // Hint unlocked file name for a puzzle
                string hintFileName = BaseNumEncoding.Encode(puzzleId) + ".h";

                string filePath = Path.Combine(StaticData.SessionStatisticsDirectory, hintFileName);

                // If the file doesn't exist
                if (!File.Exists(filePath))
                {
                    return new EncodedBool(false);
                }

                // Read the file and return hints used
                return EncodedBool.FromByteArray(File.ReadAllBytes(filePath));
            }
            catch (Exception e)
            {
                Debug.LogWarning(e);
                return new EncodedBool(false);
            }
        }

        /// <summary>
        /// Notifies the manager that a hint has been revealed on a <see cref="Puzzle"/>.
        /// </summary>
        public static void HintUnlocked(long puzzleId)
        {
            try
            {
                // If the session directory doesn't exist
                if (!Directory.Exists(StaticData.SessionStatisticsDirectory))
                {
                    // Create it
                    Directory.CreateDirectory(StaticData.SessionStatisticsDirectory);
                }

                // Hint unlocked file name for a puzzle
                string hintFileName = BaseNumEncoding.Encode(puzzleId) + ".h";

                // Write the file
                File.WriteAllBytes(Path.Combine(StaticData.SessionStatisticsDirectory, hintFileName), EncodedBool.ToByteArray(new EncodedBool(true)));
            }
            catch (Exception e)
            {
                Debug.LogWarning(e);
            }
        }

        #endregion

        #region Delete and Switch

        /// <summary>
        /// Deletes all the user data.
        /// </summary>
        public static void DeleteAll()
        {
            if (Directory.Exists(StaticData.DirectoryPath))
            {
                Directory.Delete(StaticData.DirectoryPath, true);
                Directory.CreateDirectory(StaticData.DirectoryPath);
            }

            long now = DateTime.UtcNow.Ticks;
            // Reset game data
            _progressHeader = new Header(_userNameBytes, now, 0);
            _packedProgress = null;
            _achievementsHeader = new Header(_userNameBytes, now, 0);
            _packedAchievements = null;
            _gameDataHeader = new Header(_userNameBytes, now, 0);
            _lastPlayedPuzzle.Value = 0;
            _undoExplained.Value = 2;
            _mapControlsExplained.Value = 2;
            _hintsUsed.Value = 0;

            DeleteCompleted?.Invoke();

            // Save up to date game data
            SaveGameData(false);
        }

        /// <summary>
        /// Switches users and resolves merge conflicts locally. 
        /// </summary>
        /// <param name="id">The new user id.</param>
        /// <param name="packedProgressWithHeader">The packed progress from the datacenter.</param>
        /// <param name="packedAchievementsWithHeader">The packed achievements from the datacenter.</param>
        /// <param name="packedGameDataWithHeader">The packed game data from the datacenter.</param>
        public static void SwitchUser(string id, byte[] packedProgressWithHeader, byte[] packedAchievementsWithHeader, byte[] packedGameDataWithHeader)
        {
            // If the target user id is not valid
            if (string.IsNullOrEmpty(id))
            {
                UnityEngine.Debug.LogWarning("Target user Id is invalid");
                return;
            }

            if (string.IsNullOrEmpty(_userName))
            {
                // Reset caches
                _progressFilePath = null;
                _achievementsFilePath = null;
                _gameDataFilePath = null;

                UserName = id;

                // Save new user name as last active before we do anything else
                SaveCurrentUsernameAsLastActiveUsername();

                // In-place merge if any data exists on the cloud
                Merge(packedProgressWithHeader, _userNameBytes, ref _packedProgress, ref _progressHeader, SaveProgress);
                Merge(packedAchievementsWithHeader, _userNameBytes, ref _packedAchievements, ref _achievementsHeader, SaveAchievements);
                MergeGameData(packedGameDataWithHeader);
            }
            else if (_userName == id)
            {
                // In-place merge if any data exists on the cloud and use the one with newer time stamp
                Merge(packedProgressWithHeader, _userNameBytes, ref _packedProgress, ref _progressHeader, SaveProgress, true);
                Merge(packedAchievementsWithHeader, _userNameBytes, ref _packedAchievements, ref _achievementsHeader, SaveAchievements, true);
                MergeGameData(packedGameDataWithHeader, true);
            }
            else
            {
                UserName = id;

                // Save new user name as last active before we do anything else
                SaveCurrentUsernameAsLastActiveUsername();

                // Overwrite with cloud instead of merging
                Overwrite(packedProgressWithHeader, out _packedProgress, out _progressHeader, SaveProgress);
                Overwrite(packedAchievementsWithHeader, out _packedAchievements, out _achievementsHeader, SaveAchievements);
                OverwriteGameData(packedGameDataWithHeader);
            }
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Checks whether the given byte arrays are the same or not.
        /// </summary>
        /// <param name="a0">The first byte array.</param>
        /// <param name="a1">The second byte array to compare to.</param>
        /// <returns>Whether the two byte arrays are the same or not.</returns>
        private static bool AreByteArraysEqual(byte[] a0, byte[] a1)
        {
            if (a0 == a1)
            {
                return true;
            }
            if (a0 == null || a1 == null || a0.Length != a1.Length)
            {
                return false;
            }
            for (int i = 0; i < a0.Length; i++)
            {
                if (a0[i] != a1[i])
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        private struct Header
        {
            public readonly byte[] UserNameBytes;
            public readonly long CreatedTimeStamp;
            public readonly long PlayTime;

            public static Header Invalid => new Header(null, 0, 0);

            public Header(byte[] userNameBytes, long createdTimeStamp, long playTime)
            {
                UserNameBytes = userNameBytes;
                CreatedTimeStamp = createdTimeStamp;
                PlayTime = playTime;
            }
        }
    }
}
