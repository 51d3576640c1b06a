// Stand-in for Steamworks.NET's entry points: Steam is not running here, so Init fails and nothing is dispatched.
using System.Text;

namespace Steamworks
{
    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

    public static class SteamAPI
    {
        /// <summary>No Steam client to restart through: the game goes on as it is.</summary>
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
        {
            return false;
        }

        /// <summary>Steam is not running, so the API cannot start.</summary>
        public static bool Init()
        {
            return false;
        }

        public static void Shutdown()
        {
        }

        /// <summary>No Steam client, so no call results ever arrive to be handed to their CallResults.</summary>
        public static void RunCallbacks()
        {
        }
    }

    public static class SteamClient
    {
        internal static SteamAPIWarningMessageHook_t WarningMessageHook;

        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction)
        {
            WarningMessageHook = pFunction;
        }
    }

    public static class SteamApps
    {
        /// <summary>Without Steam no subscription can be confirmed.</summary>
        public static bool BIsSubscribedApp(AppId_t appID)
        {
            return false;
        }
    }

    /// <summary>Checks the wrapper's struct packing against the native library; the stand-in has no native side to differ.</summary>
    public static class Packsize
    {
        public static bool Test()
        {
            return true;
        }
    }

    /// <summary>Checks the Steam binaries' versions; the stand-in loads no binaries, so none can be of a wrong version.</summary>
    public static class DllCheck
    {
        public static bool Test()
        {
            return true;
        }
    }
}
