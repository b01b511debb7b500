// Stand-in for Steamworks.NET: not Steamworks.NET's code; the Steam client is not on this machine, so every call answers as Steamworks does when no client runs (Init fails, stats calls fail).
using System;
using System.Text;

namespace Steamworks
{
    public struct AppId_t
    {
        public static readonly AppId_t Invalid = new AppId_t(0xFFFFFFFF);
        public uint m_AppId;
        public AppId_t(uint value) { m_AppId = value; }
    }

    public struct CSteamID
    {
        public static readonly CSteamID Nil = new CSteamID();
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
    }

    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }

    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

    public static class Packsize
    {
        public static bool Test() => true;
    }

    public static class DllCheck
    {
        public static bool Test() => true;
    }

    public static class SteamAPI
    {
        // With no client there is nothing to relaunch the game through; the game goes on and Init fails.
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID) => false;
        public static bool Init() => false;
        public static void Shutdown() { }
        public static void RunCallbacks() { }
    }

    public static class SteamClient
    {
        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) { }
    }

    public static class SteamUserStats
    {
        public static bool SetAchievement(string pchName) => false;
        public static bool SetStat(string pchName, int nData) => false;
        public static bool StoreStats() => false;

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            return false;
        }

        public static bool GetStat(string pchName, out int pData)
        {
            pData = 0;
            return false;
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => CSteamID.Nil;
    }

    public static class SteamUtils
    {
        public static bool IsSteamRunningOnSteamDeck() => false;
    }

    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        private readonly DispatchDelegate m_func;

        private Callback(DispatchDelegate func) { m_func = func; }

        // No client ever dispatches a callback, so the handler is only held.
        public static Callback<T> Create(DispatchDelegate func) => new Callback<T>(func);
    }
}
