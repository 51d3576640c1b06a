/*
 * Loads saves as a coroutine, reports IsLoaded, and saves one save file.
 */
using System.Collections;

namespace WandWars
{
    public interface ISaveLoader
    {
        bool IsLoaded { get; }

        IEnumerator Load();

        void Save<T>(SaveFile<T> saveFile) where T : SaveFile<T>, new();
    }
}
