using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Minesweeper3000.Tests.Play;

namespace Minesweeper3000.Tests
{
    /// <summary>Playing a board: start, reveal, marks, chords, win, loss, new game.</summary>
    public class PlayTests
    {
        const string Beginner = "Beginner  —  10 mines, 9 × 9 grid", Intermediate = "Intermediate  —  40 mines, 16 × 16 grid";

        /// <summary>Clicks every safe tile still hidden, one a frame, until the board is won.</summary>
        public static IEnumerable<string> ClearBoard()
        {
            for (var t = Find(Safe); t.x >= 0 && !Live.Over; t = Find(Safe)) yield return "click " + At(t.x, t.y);
        }

        static bool Safe(int x, int y) { return Live.State[x, y] == Tile.Hidden && !Live.Mine[x, y]; }

        /// <summary>Arrow keys from the selection to (x, y).</summary>
        public static IEnumerable<string> KeysTo(int x, int y)
        {
            while (Field<int>("selX") != x) yield return Field<int>("selX") < x ? "key RightArrow" : "key LeftArrow";
            while (Field<int>("selY") != y) yield return Field<int>("selY") < y ? "key DownArrow" : "key UpArrow";
        }

        /// <summary>A revealed number with a hidden safe neighbour.</summary>
        static (int x, int y) Edge()
        {
            Board b = Live;
            return Find((x, y) => b.State[x, y] == Tile.Revealed && b.Adj[x, y] > 0 && Around(x, y).Any(n => Safe(n.x, n.y)));
        }

        static IEnumerable<(int x, int y)> Around(int x, int y)
        {
            for (int dy = -1; dy <= 1; dy++)
                for (int dx = -1; dx <= 1; dx++)
                    if ((dx != 0 || dy != 0) && Live.In(x + dx, y + dy)) yield return (x + dx, y + dy);
        }

        [Fact]
        public void FirstStartAsksTheDifficultyAndKeepsTheChoice()
        {
            using var play = new Play();
            string shown = play.Run(Choose());
            IEnumerable<string> Choose() { yield return "text"; yield return "click " + On(Intermediate); }
            Assert.Contains("Select difficulty", shown);
            Assert.Equal((16, 16, 40), (Live.W, Live.H, Live.Mines));
            Assert.Contains("\"difficulty\":1", play.Read("settings.json"));
            Assert.Contains("\"firstPlay\":false", play.Read("settings.json"));

            using var other = new Play();
            other.Run(new[] { "key Escape", "text" });
            Assert.Equal(9, Live.W);
            Assert.Contains("\"difficulty\":0,", other.Read("settings.json"));
            Assert.Contains("\"firstPlay\":false", other.Read("settings.json"));
        }
    }
}
