/*
 * Holds fixed file locations under the persistent data path, the server endpoints and the current
 * AbtVersion, whose changes are announced through VersionChanged.
 */
using System;
using Assets.Utilities.Types.Encoded;
using UnityEngine;

namespace Assets.Game.Scripts.Data
{
    public static class StaticData
    {
        /// <summary>
        /// Read from the STATISTICS_URL environment variable when it is set, otherwise a fixed
        /// address; DataUploader posts to it.
        /// </summary>
        public static string StatisticsUploaderUrl = Environment.GetEnvironmentVariable("STATISTICS_URL") ?? "http://stats-host.example/tests/puzzle201901/statisticsuploader.php";

        public static string TicketUpdaterUrl = "http://stats-host.example/puzzle201901/ticketsys/ticketupdater.php";
        public static string TicketKey = "data0";

        /// <summary>
        /// All data files live in one folder under Application.persistentDataPath.
        /// </summary>
        public static readonly string DirectoryPath = $"{Application.persistentDataPath}/Data";
        
        public static readonly string ActiveUserFileName = "000.usr";
        public static readonly string ActiveUserFilePath = $"{DirectoryPath}/{ActiveUserFileName}";
        
        public static readonly string UserDataFileName = "000.data";
        public static readonly string UserDataFilePath = $"{DirectoryPath}/{UserDataFileName}";
        
        public static readonly string GameDataFileName = "001.data";
        public static readonly string GameDataFilePath = $"{DirectoryPath}/{GameDataFileName}";
        
        public static readonly string GeneralStatisticsDataFileName = "002.data";
        public static readonly string GeneralStatisticsDataFilePath = $"{DirectoryPath}/{GeneralStatisticsDataFileName}";
        
        /// <summary>
        /// Folder where DataUploader keeps its .sts files until they are posted.
        /// </summary>
        public static readonly string SessionStatisticsDirectory = $"{DirectoryPath}/002";
        
        public static readonly string AchievementsFileName = "003.data";
        public static readonly string AchievementsFilePath = $"{DirectoryPath}/{AchievementsFileName}";
        
        public static readonly string LogsFilePath = $"{Application.persistentDataPath}/log.txt";


        public static int AbtVersion
        {
            get => _abtVersion.Value;
            set
            {
                _abtVersion.Value = value;
                // Every assignment raises the event, even when the value does not change.
                VersionChanged.Invoke(value);
            }
        }

        
        /// <summary>
        /// Starts with an empty handler so the setter can call Invoke without a null check.
        /// </summary>
        public static event Action<int> VersionChanged = (int version) => { };


        private static EncodedInt _abtVersion = new EncodedInt(0);
    }
}
