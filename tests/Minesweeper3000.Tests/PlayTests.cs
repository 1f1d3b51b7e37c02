/*
 * Plays scripted games on the default board to check revealing, flags and question marks, chords,
 * winning, losing and starting again, by mouse and by keyboard. ClearBoard and KeysTo recompute
 * their next command from Live and the selection each time Run pulls. They only work because each
 * command is applied before the next one is asked for. Edge and Around pick a revealed number and
 * its neighbours, which the flag and chord tests use to decide where to click and what to expect.
 */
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
        /// <summary>
        /// The exact button text of the difficulty choice on the first-start dialog.
        /// </summary>
        const string Intermediate = "Intermediate  —  40 mines, 16 × 16 grid";

        /// <summary>Clicks every safe tile still hidden, one a frame, until the board is won.</summary>
        public static IEnumerable<string> ClearBoard()
        {
            // Find is asked again after every click, because one reveal can open a whole area; the
            // loop ends when no safe hidden tile is left, shown by a negative x, or when the board
            // is over.
            for (var t = Find(Safe); t.x >= 0 && !Live.Over; t = Find(Safe)) yield return "click " + At(t.x, t.y);
        }

        /// <summary>
        /// Only plain hidden tiles count, so flagged or question-marked tiles are never clicked.
        /// </summary>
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
            // Requires Adj above zero, so the tile is a number and not a blank, and at least one
            // hidden safe neighbour, so a chord on it can still open something.
            return Find((x, y) => b.State[x, y] == Tile.Revealed && b.Adj[x, y] > 0 && Around(x, y).Any(n => Safe(n.x, n.y)));
        }

        static IEnumerable<(int x, int y)> Around(int x, int y)
        {
            // Yields the tiles around (x, y) that lie on the board: 3 at a corner, 5 along an
            // edge, 8 inside.
            for (int dy = -1; dy <= 1; dy++)
                for (int dx = -1; dx <= 1; dx++)
                    if ((dx != 0 || dy != 0) && Live.In(x + dx, y + dy)) yield return (x + dx, y + dy);
        }

        [Fact]
        public void FirstStartAsksTheDifficultyAndKeepsTheChoice()
        {
            using var play = new Play();
            // No Seen call, so this run starts as a first play and shows the difficulty choice.
            string shown = play.Run(Choose());
            IEnumerable<string> Choose() { yield return "text"; yield return "click " + On(Intermediate); }
            Assert.Contains("Select difficulty", shown);
            Assert.Equal((16, 16, 40), (Live.W, Live.H, Live.Mines));
            Assert.Contains("\"difficulty\":1", play.Read("settings.json"));
            Assert.Contains("\"firstPlay\":false", play.Read("settings.json"));

            // A second, separate data folder checks the other answer.
            using var other = new Play();
            // Escape dismisses the choice, which leaves Beginner, 9 wide, yet still records that
            // the first play is done.
            other.Run(new[] { "key Escape", "text" });
            Assert.Equal(9, Live.W);
            Assert.Contains("\"difficulty\":0,", other.Read("settings.json"));
            Assert.Contains("\"firstPlay\":false", other.Read("settings.json"));
        }

        [Fact]
        public void FirstRevealIsSafeOpensAnAreaAndStartsTheClockOnTheHud()
        {
            using var play = new Play();
            play.Seen();
            play.Run(Reveal());
            IEnumerable<string> Reveal()
            {
                // The first reveal at (4, 4) is never a mine and opens an area, so at least the
                // tile and its eight neighbours are revealed.
                yield return "click " + At(4, 4);
                Assert.True(Live.Revealed >= 9 && !Live.Lost);
                yield return "wait 2.1";
                // After 2.1 seconds the clock shows whole seconds, so 2.
                Assert.Equal("2", Field<string>("hudTimeText"));
                Assert.Equal("10", Field<string>("hudMinesText"));
                Assert.Contains(GUI.LastTexts, t => t.text == "Beginner  ·  9 × 9  ·  10 mines");
            }
        }

        [Fact]
        public void MouseAndKeyboardRevealFlagAndChordShowOnBoardAndHud()
        {
            // The same game is played once by mouse and once by keyboard.
            foreach (bool keys in new[] { false, true })
            {
                using var play = new Play();
                play.Seen();
                play.Run(Moves());
                IEnumerable<string> Moves()
                {
                    // Return reveals the selected tile, which the next assertion expects to be (4,
                    // 4).
                    yield return keys ? "key Return" : "click " + At(4, 4);
                    Assert.Equal(Tile.Revealed, Live.State[4, 4]);
                    var (x, y) = Edge();
                    var mines = Around(x, y).Where(n => Live.Mine[n.x, n.y]).ToList();
                    // Keyboard flags need the selection moved onto each mine first, then Space.
                    foreach (var m in mines)
                        if (keys) { foreach (string k in KeysTo(m.x, m.y)) yield return k; yield return "key Space"; }
                        else yield return "click " + At(m.x, m.y) + " right";
                    Assert.All(mines, m => Assert.Equal(Tile.Flag, Live.State[m.x, m.y]));
                    yield return "text";
                    // Each flag takes one off the counter, so two flagged mines show 8.
                    Assert.Equal((10 - mines.Count).ToString(), Field<string>("hudMinesText"));
                    // With every mine beside (x, y) flagged, a chord on it opens all the other
                    // neighbours.
                    if (keys) { foreach (string k in KeysTo(x, y)) yield return k; yield return "key Return"; }
                    else yield return "click " + At(x, y) + " shift";
                    Assert.All(Around(x, y), n => Assert.Equal(Live.Mine[n.x, n.y] ? Tile.Flag : Tile.Revealed, Live.State[n.x, n.y]));
                }
            }
        }

        [Fact]
        public void QuestionMarksOnlyWhenOptionsAllowThem()
        {
            foreach (bool allowed in new[] { false, true })
            {
                using var play = new Play();
                // Appends one setting to what Seen writes, so each pass starts with question marks
                // off or on.
                play.Seen(",\"questionMarks\":" + (allowed ? "true" : "false"));
                play.Run(Marks());
                IEnumerable<string> Marks()
                {
                    yield return "click " + At(0, 0) + " right";
                    // The first right-click flags the tile and drops the counter to 9.
                    Assert.Equal((Tile.Flag, "9"), (Live.State[0, 0], Field<string>("hudMinesText")));
                    yield return "click " + At(0, 0) + " right";
                    // The second right-click turns the flag into a question mark only when
                    // allowed, otherwise back to hidden.
                    Assert.Equal(allowed ? Tile.Question : Tile.Hidden, Live.State[0, 0]);
                    yield return "text";
                    // A question mark does not count as a flag, so the counter is back at 10.
                    Assert.Equal("10", Field<string>("hudMinesText"));
                }
            }
        }

        [Theory]
        [InlineData("both")]
        [InlineData("middle")]
        [InlineData("double")]
        public void EveryChordGestureOpensTheNeighbours(string gesture)
        {
            using var play = new Play();
            play.Seen();
            play.Run(Chord());
            IEnumerable<string> Chord()
            {
                yield return "click " + At(4, 4);
                var (x, y) = Edge();
                // Flags every mine beside (x, y) first so the chord is allowed to open the rest.
                foreach (var m in Around(x, y).Where(n => Live.Mine[n.x, n.y])) yield return "click " + At(m.x, m.y) + " right";
                string at = At(x, y);
                // Both buttons are pressed and released on the tile, the left one first each time.
                if (gesture == "both") { yield return "down " + at; yield return "down " + at + " right"; yield return "up " + at; yield return "up " + at + " right"; }
                if (gesture == "middle") yield return "click " + at + " middle";
                // The double click follows a plain click on the same revealed tile.
                if (gesture == "double") { yield return "click " + at; yield return "click " + at + " double"; }
                // Every safe neighbour must be open afterwards, whichever gesture was used.
                Assert.DoesNotContain(Around(x, y), n => Safe(n.x, n.y));
            }
        }

        [Fact]
        public void AChordWithTheWrongFlagsFlashesAndOpensNothing()
        {
            using var play = new Play();
            play.Seen();
            string said = play.Run(Chord());
            IEnumerable<string> Chord()
            {
                yield return "click " + At(4, 4);
                var (x, y) = Edge();
                int open = Live.Revealed;
                // No flags are placed, so the shift-click chord does not match the number at (x,
                // y).
                yield return "click " + At(x, y) + " shift";
                Assert.Equal(open, Live.Revealed);
                // badUntil lies ahead of the current unscaled time, so the failed chord is still
                // being flashed when checked.
                Assert.True(Field<float>("badUntil") > Time.unscaledTime);
            }
            Assert.Contains("sound Bad", said);
        }

        [Fact]
        public void AWonBoardShowsTimeAndTheBestTimeStarThenPlaysAgain()
        {
            using var play = new Play();
            play.Seen();
            play.Run(Win());
            IEnumerable<string> Win()
            {
                foreach (string c in ClearBoard()) yield return c;
                // The result dialog appears only after a delay, so the script waits before reading
                // texts.
                yield return "wait 1.5";
                string[] shown = GUI.LastTexts.Select(t => t.text).ToArray();
                Assert.Contains("You won!", shown);
                Assert.Contains("★ That's your fastest time for this difficulty!", shown);
                Assert.Contains("Games won: 1", shown);
                Assert.Contains(shown, t => t.StartsWith("Time: "));
                yield return "click " + On("Play again");
                // Play again leaves a fresh board with nothing revealed and the game ready for its
                // first click.
                Assert.Equal((0, Phase.Ready), (Live.Revealed, Field<Phase>("phase")));
            }
        }

        [Fact]
        public void ALossExplodesInTurnThenGameOverAndRestartBringsTheSameLayout()
        {
            using var play = new Play();
            play.Seen();
            string said = play.Run(Lose());
            IEnumerable<string> Lose()
            {
                yield return "click " + At(4, 4);
                // Holds the mine array from before the loss to compare with the restarted game.
                bool[,] layout = Live.Mine;
                var mine = Find((x, y) => Live.Mine[x, y]);
                yield return "click " + At(mine.x, mine.y);
                float[,] at = Field<float[,]>("explodeAt");
                // Walks all 81 tiles of the 9 by 9 board, with index i giving x = i % 9 and y = i
                // / 9 (i = 20 is (2, 2)), and collects each mine's explosion time; ten distinct
                // times mean no two mines explode together.
                var times = Enumerable.Range(0, 81).Where(i => layout[i % 9, i / 9]).Select(i => at[i % 9, i / 9]).Distinct();
                Assert.Equal(10, times.Count());
                yield return "text";
                // Right after the loss the game-over dialog is not shown yet; two seconds later it
                // is.
                Assert.DoesNotContain(GUI.LastTexts, t => t.text == "Game over");
                yield return "wait 2";
                Assert.Contains(GUI.LastTexts, t => t.text == "Game over");
                yield return "click " + On("Restart this game");
                // Restart keeps the mine layout and returns to the ready phase.
                Assert.Equal(layout, Live.Mine);
                Assert.Equal(Phase.Ready, Field<Phase>("phase"));
            }
            Assert.Contains("sound Boom", said);
        }

        [Fact]
        public void NewGameDuringAGameAsksAndCountsAnAbandonedGameAsALoss()
        {
            using var play = new Play();
            play.Seen();
            play.Run(Asked());
            IEnumerable<string> Asked()
            {
                yield return "click " + At(4, 4);
                Board first = Live;
                yield return "key F2";
                yield return "click " + On("Keep playing");
                // Keep playing leaves the very same Board object in place.
                Assert.Same(first, Live);
                yield return "key F2";
                yield return "click " + On("Restart this game");
                Assert.Equal(first.Mine, Live.Mine);
                // Restarting abandons the running game, which counts as one played.
                Assert.Contains("\"played\":1,", play.Read("stats.json"));
                yield return "click " + At(4, 4);
                yield return "key F2";
                yield return "click " + On("Quit and start a new game");
                // Quit gives a new board whose mines are not placed yet, and adds a second played
                // game.
                Assert.False(Live.Placed);
                Assert.Contains("\"played\":2,", play.Read("stats.json"));
            }
        }
    }
}
