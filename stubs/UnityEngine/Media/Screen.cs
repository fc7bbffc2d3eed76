// Stand-in for Unity's Screen (UnityEngine engine stand-in): a virtual display of 1920x1080 whose resolution can be set.
namespace UnityEngine
{
    public static class Screen
    {
        /// <summary>
        /// These modes are fixed here, while Unity lists the modes the monitor supports.
        /// </summary>
        private static readonly Resolution[] Modes =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
            new Resolution { width = 2560, height = 1440, refreshRate = 60 }
        };

        public static int width { get; private set; } = 1920;

        public static int height { get; private set; } = 1080;

        public static bool fullScreen { get; set; } = true;

        public static Resolution[] resolutions => (Resolution[])Modes.Clone();

        /// <summary>
        /// preferredRefreshRate is ignored here, unlike in Unity.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        internal static void Reset()
        {
            SetResolution(1920, 1080, true, 60);
        }
    }
}
