/*
 * Loads each save file synchronously from the application data folder into the static Game fields,
 * then reports itself as loaded. Save takes a save file but its body is empty.
 */
using System;
using System.Collections;
using UnityEngine;

namespace WandWars
{
    public class PCSaveLoader : ISaveLoader
    {
        private bool isLoaded;

        public bool AsyncLoad
        {
            get
            {
                // All loading finishes inside the coroutine's first step, so callers need not wait
                // across frames.
                return false;
            }
        }
        public bool IsLoaded
        {
            get
            {
                return this.isLoaded;
            }
        }

        public IEnumerator Load()
        {
            // Keyboard bindings and settings are read as JSON, while progress, UI and score saves
            // are read as binary. All paths sit directly under Application.dataPath.
            Game.KeyboardSettings = SaveFile<KeyboardSettings>.Load(Application.dataPath + "/keyboard_bindings.txt", SaveFileStorageType.JSON);
            
            Game.Settings = SaveFile<GameSettings>.Load(Application.dataPath + "/settings.json", SaveFileStorageType.JSON);
            Game.Progress = SaveFile<GameProgress>.Load(Application.dataPath + "/save.dat", SaveFileStorageType.Binary);
            Game.UISettings = SaveFile<GameUISettings>.Load(Application.dataPath + "/ui_save.dat", SaveFileStorageType.Binary);
            Game.ScoreSave = SaveFile<GameScoreSave>.Load(Application.dataPath + "/score_save.dat", SaveFileStorageType.Binary);

            // The flag is set only after all five files have been assigned, so IsLoaded stays
            // false if any Load call throws.
            isLoaded = true;
            yield break;
        }

        public void Save<T>(SaveFile<T> saveFile) where T : SaveFile<T>, new()
        {
        }
    }
}
