// Stand-in for Facepunch.Steamworks' SteamUtils (Steamworks stand-in): the client runs in desktop mode.
namespace Steamworks
{
    public static class SteamUtils
    {
        public static bool IsSteamInBigPictureMode => false;
    }
}
