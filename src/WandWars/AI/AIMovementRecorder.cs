/*
 * Component that holds only the name and full path of a movement-pattern JSON file in the
 * project's Resources folder.
 */
using UnityEngine;

namespace WandWars
{
    public class AIMovementRecorder : MonoBehaviour
    {
        public const string FileName = "movement_patterns";

        public const string Extension = ".json";

        public static string SavePath { get { return Application.dataPath + "/Resources/" + FileName + Extension; } }
    }
}
