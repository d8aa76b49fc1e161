// Stand-in for Steamworks.NET's SteamAPI, AppId_t, SteamFriends and SteamUtils (Steamworks): there is no Steam client, so initialisation fails.
namespace Steamworks
{
    public struct AppId_t
    {
        public static readonly AppId_t Invalid = new AppId_t(0);
        public uint m_AppId;
        public AppId_t(uint value) { m_AppId = value; }
        public static explicit operator AppId_t(uint value) => new AppId_t(value);
        public static explicit operator uint(AppId_t that) => that.m_AppId;
        public override string ToString() => m_AppId.ToString();
    }

    public static class SteamAPI
    {
        public static bool Init() => false;
        /// <summary>
        /// RunCallbacks and Shutdown do nothing in this stub, whereas Steamworks.NET dispatches
        /// pending Steam callbacks and shuts the Steam API down.
        /// </summary>
        public static void RunCallbacks() { }
        public static void Shutdown() { }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName() => "";
    }

    public static class SteamUtils
    {
        public static bool IsSteamRunningOnSteamDeck() => false;
    }
}
