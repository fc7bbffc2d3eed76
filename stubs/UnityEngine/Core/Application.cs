// Stand-in for Unity's Application (UnityEngine engine stand-in): paths from GAME_DATA_DIR, events, Quit only sets EngineLoop.QuitRequested.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public delegate void LowMemoryCallback();

        public static event LogCallback logMessageReceived;

        public static event LowMemoryCallback lowMemory
        {
            // never raised: the stand-in has no memory pressure
            add { }
            remove { }
        }

        public static event Action quitting;

        public static int targetFrameRate { get; set; } = -1;

        public static bool isPlaying { get; internal set; }

        /// <summary>
        /// Always false here, whereas Unity reports true on Android and iOS.
        /// </summary>
        public static bool isMobilePlatform => false;

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(path))
                {
                    // Unity derives this path from the company and product names instead.
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GameStandIn");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo culture = CultureInfo.CurrentUICulture;
                if (culture.Name.StartsWith("zh"))
                {
                    return culture.Name.Contains("Hant") || culture.Name.EndsWith("TW") || culture.Name.EndsWith("HK") || culture.Name.EndsWith("MO")
                        ? SystemLanguage.ChineseTraditional
                        : SystemLanguage.ChineseSimplified;
                }
                CultureInfo neutral = culture.IsNeutralCulture ? culture : culture.Parent;
                return Enum.TryParse(neutral.EnglishName.Split(' ')[0], out SystemLanguage language) ? language : SystemLanguage.English;
            }
        }

        public static void Quit() => EngineLoop.QuitRequested = true;

        public static void OpenURL(string url)
        {
            // Records and prints the URL, whereas Unity opens it in the system's browser.
            EngineLoop.LastOpenedUrl = url;
            Console.Error.WriteLine($"[OpenURL] {url}");
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        internal static void RaiseQuitting() => quitting?.Invoke();

        internal static void Reset()
        {
            logMessageReceived = null;
            quitting = null;
            targetFrameRate = -1;
            isPlaying = false;
        }
    }
}
