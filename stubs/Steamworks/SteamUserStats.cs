// Stand-in for Facepunch.Steamworks' SteamUserStats (Steamworks stand-in): stats kept by the stand-in client, written by StoreStats.
namespace Steamworks
{
    public static class SteamUserStats
    {
        public static float GetStatFloat(string name)
        {
            return SteamStandInStore.Initialized && SteamStandInStore.Stats.TryGetValue(name, out var value) ? value : 0f;
        }

        public static bool SetStat(string name, float value)
        {
            if (!SteamStandInStore.Initialized)
            {
                return false;
            }

            SteamStandInStore.Stats[name] = value;
            return true;
        }

        public static bool StoreStats()
        {
            if (!SteamStandInStore.Initialized)
            {
                return false;
            }

            // Writes to a local file, whereas Steam's StoreStats uploads the stats to its servers.
            SteamStandInStore.Save();
            return true;
        }
    }
}
