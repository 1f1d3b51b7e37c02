/*
 * Plain serialisable records of the settings, per-level statistics, a saved game and one board
 * look; they hold no behaviour, so every rule on their values lives in the code that fills and
 * reads them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Minesweeper3000
{
    // Saved as JSON by Persist; GameApp reads the fields under these names.

    [Serializable]
    public class Settings
    {
        // A new Settings is a first start.
        public int difficulty;              // 0 Beginner, 1 Intermediate, 2 Advanced, 3 Custom
        public int customWidth = 9, customHeight = 9, customMines = 10;
        public int gameStyle;               // 0 mines, 1 blossoms
        public int boardStyle;
        public bool randomArt;
        public bool firstPlay = true;
        public bool tips = true;
        public bool prefersKeyboard;
        public bool sounds = true;
        public bool animations = true;
        public bool autoContinue;
        public bool autoSave;
        public bool questionMarks;
    }

    [Serializable]
    public class Stats
    {
        // Beginner, Intermediate, Advanced
        public LevelStats[] levels = { new LevelStats(), new LevelStats(), new LevelStats() };
    }

    [Serializable]
    public class LevelStats
    {
        public int played, won;
        public int streak;
        public bool streakIsWin;
        public int longestWin, longestLose;
        public List<BestTime> best = new List<BestTime>();
    }

    [Serializable]
    public class BestTime
    {
        public int seconds;
        public string date;
    }

    [Serializable]
    public class SaveGame
    {
        public int width, height, mines, difficulty;
        /// <summary>
        /// The tests show that width, height, mines, seed and first click rebuild the same mine
        /// layout through the Board constructor, so these fields stand in for the mine positions.
        /// </summary>
        public int seed, firstX, firstY;
        public float elapsed;
        /// <summary>
        /// One character per tile, row by row, so the string is width × height long.
        /// </summary>
        public string tiles;                // Board.EncodeStates
    }

    /// <summary>One board look; Theme.MakeBoard fills it.</summary>
    [Serializable]
    public class Palette
    {
        public string name;
        public Color bgTop, bgBottom, hiddenTop, hiddenBottom, hoverTop, hoverBottom, pressed;
        public Color revealed, revealedEdge, accent, glow, hiddenEdge;
        public Texture2D bg, tileHidden, tileHover, tilePressed, tileRevealed;
    }
}
