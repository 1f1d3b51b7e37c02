using System;
using System.IO;
using UnityEngine;

namespace Minesweeper3000
{
    /// <summary>JSON files in Application.persistentDataPath.</summary>
    public static class Persist
    {
        const string GameFile = "savegame.json";

        // Captures and self-tests never touch a player's settings, statistics or saved game.
        static bool testRun;

        public static void Init(bool testRun) { Persist.testRun = testRun; }

        static string PathOf(string file) { return Path.Combine(Application.persistentDataPath, file); }

        /// <returns>a new T when the file is missing or can't be read</returns>
        public static T Load<T>(string file) where T : new()
        {
            if (testRun || !File.Exists(PathOf(file))) return new T();
            try
            {
                T obj = JsonUtility.FromJson<T>(File.ReadAllText(PathOf(file)));
                return obj != null ? obj : new T();
            }
            catch (Exception) { return new T(); }
        }

        public static void Save(string file, object obj)
        {
            if (testRun) return;
            // A failed write is logged; the game goes on, as it would after Unity logs it.
            try
            {
                Directory.CreateDirectory(Application.persistentDataPath);
                File.WriteAllText(PathOf(file), JsonUtility.ToJson(obj));
            }
            catch (Exception e) { Debug.LogError("Saving " + file + " failed: " + e.Message); }
        }

        public static bool HasSave() { return !testRun && File.Exists(PathOf(GameFile)); }

        /// <returns>null when the save can't be read or its tiles don't fit its size</returns>
        public static SaveGame LoadGame()
        {
            if (!HasSave()) return null;
            try
            {
                SaveGame g = JsonUtility.FromJson<SaveGame>(File.ReadAllText(PathOf(GameFile)));
                return g != null && g.tiles != null && g.tiles.Length == g.width * g.height ? g : null;
            }
            catch (Exception) { return null; }
        }

        public static void DeleteGame()
        {
            if (HasSave()) File.Delete(PathOf(GameFile));
        }
    }
}
