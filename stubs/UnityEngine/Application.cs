// Plain stand-in for Unity's Application. dataPath is the folder that the save files go to;
// a test or the example may point it elsewhere.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        LinuxPlayer = 13
    }

    public static class Application
    {
        private static string _dataPath = Path.Combine(Directory.GetCurrentDirectory(), "WandWars_Data");

        /// <summary>The game's data folder, made if it is not there yet, as the installed game's always is.</summary>
        public static string dataPath
        {
            get { return Directory.CreateDirectory(_dataPath).FullName; }
            set { _dataPath = value; }
        }

        public static int targetFrameRate = -1;

        public static bool isEditor { get { return false; } }

        /// <summary>The player platform of the system this process runs on.</summary>
        public static RuntimePlatform platform
        {
            get
            {
                return OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
                    : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
            }
        }

        /// <summary>True once the game asked to quit: the frame runner runs no more frames.</summary>
        internal static bool quitting;

        public static void Quit()
        {
            quitting = true;
        }
    }
}
