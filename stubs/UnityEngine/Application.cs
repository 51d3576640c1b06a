// Plain stand-in for Unity's Application. dataPath is the folder that the save files go to;
// a test or the example may point it elsewhere.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static string dataPath = Path.Combine(Directory.GetCurrentDirectory(), "WandWars_Data");

        public static int targetFrameRate = -1;

        public static bool isEditor { get { return false; } }

        /// <summary>True once the game asked to quit: the frame runner runs no more frames.</summary>
        internal static bool quitting;

        public static void Quit()
        {
            quitting = true;
        }
    }
}
