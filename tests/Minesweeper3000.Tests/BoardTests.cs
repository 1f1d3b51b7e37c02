/*
 * Checks Board's rules on a 16 by 9 board with 25 mines: a safe and replayable first click, the
 * flood fill through zeros, chording, mark cycling, winning, the forced win and the tile-state
 * string. The helpers read Board's arrays as [x, y] and walk tiles row by row. Most tests start
 * from Opened, which builds a board with no first click and reveals (8, 4), so the mines are laid
 * by that reveal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Minesweeper3000.Tests
{
    public class BoardTests
    {
        // Not square, so a swapped x and y or a column-major index shows.
        const int W = 16, H = 9, M = 25, Seed = 12345, Cx = 8, Cy = 4;
        static readonly (int x, int y) C = (Cx, Cy);

        static IEnumerable<(int x, int y)> Tiles(Board b) =>
            from y in Enumerable.Range(0, b.H) from x in Enumerable.Range(0, b.W) select (x, y);
        /// <summary>
        /// Tiles at a Chebyshev distance of 1 that lie on the board: 8 in the middle, 5 on an edge
        /// and 3 in a corner.
        /// </summary>
        static IEnumerable<(int x, int y)> Around(Board b, (int x, int y) t) =>
            Tiles(b).Where(n => Math.Max(Math.Abs(n.x - t.x), Math.Abs(n.y - t.y)) == 1);
        static Tile At(Board b, (int x, int y) t) => b.State[t.x, t.y];
        static bool Mine(Board b, (int x, int y) t) => b.Mine[t.x, t.y];
        static bool SafeHidden(Board b, (int x, int y) t) => At(b, t) == Tile.Hidden && !Mine(b, t);
        static void Mark(Board b, (int x, int y) t, bool q = false) => b.CycleMark(t.x, t.y, q);

        static Board Opened() { var b = new Board(W, H, M, Seed, -1, -1); b.Reveal(Cx, Cy); return b; }

        /// <summary>
        /// There are 144 tiles, so 120 mines leave 24 safe tiles for the 4 around a corner click,
        /// and 124 leave 20 for the 6 around (15, 3) on the right edge.
        /// </summary>
        [Theory]
        [InlineData(Seed, Cx, Cy, M)]
        [InlineData(7, 0, 0, 120)]      // a corner frees only 4 tiles
        [InlineData(99, 15, 3, 124)]
        public void FirstClickIsSafeAndTheLayoutReplays(int seed, int fx, int fy, int mines)
        {
            var b = new Board(W, H, mines, seed, -1, -1);
            // False means no mine was hit, as each safe reveal in WinsOnTheLastSafeTile shows.
            Assert.False(b.Reveal(fx, fy));
            Assert.Equal((fx, fy), (b.FirstX, b.FirstY));
            Assert.Equal(mines, Tiles(b).Count(t => Mine(b, t)));
            Assert.DoesNotContain(Tiles(b), t => Mine(b, t) && Math.Abs(t.x - fx) <= 1 && Math.Abs(t.y - fy) <= 1);
            // Adj holds the mine count around every tile, mines included.
            Assert.All(Tiles(b), t => Assert.Equal(Around(b, t).Count(n => Mine(b, n)), b.Adj[t.x, t.y]));
            // Laying mines on the first reveal and giving the click to the constructor must
            // produce the same layout, and the next seed must change it.
            Assert.Equal(b.Mine, new Board(W, H, mines, seed, fx, fy).Mine);
            Assert.NotEqual(b.Mine, new Board(W, H, mines, seed + 1, fx, fy).Mine);
        }

        [Fact]
        public void CascadeOpensThroughZerosAndStopsAtNumbersAndFlags()
        {
            var b = new Board(W, H, M, Seed, Cx, Cy);
            // The safe start opens every neighbour of the click, so a zero among them spreads.
            var zero = Around(b, C).First(n => b.Adj[n.x, n.y] == 0);
            // q gets two marks with question marks on, going Hidden to Flag to Question; the
            // cascade must open it but leave the flagged zero shut.
            var q = Around(b, C).First(n => n != zero);
            Mark(b, zero, true);
            Mark(b, q, true); Mark(b, q, true);

            Assert.False(b.Reveal(Cx, Cy));
            Assert.Equal((Tile.Flag, Tile.Revealed), (At(b, zero), At(b, q)));
            var open = Tiles(b).Where(t => At(b, t) == Tile.Revealed).ToList();
            Assert.Equal(open.Count, b.Revealed);
            // On a fresh board, LastOpened holds exactly the opened tiles as row-major indices y ×
            // W + x, in any order.
            Assert.Equal(open.Select(t => t.y * W + t.x), b.LastOpened.OrderBy(i => i));
            Assert.DoesNotContain(open, t => Mine(b, t));
            // Only a zero passes the cascade on, and a zero leaves nothing but flags shut around it.
            Assert.All(open.Where(t => t != C), t =>
                Assert.Contains(Around(b, t), n => At(b, n) == Tile.Revealed && b.Adj[n.x, n.y] == 0));
            Assert.All(open.Where(t => b.Adj[t.x, t.y] == 0), t =>
                Assert.All(Around(b, t), n => Assert.Contains(At(b, n), new[] { Tile.Revealed, Tile.Flag })));
        }

        [Fact]
        public void ChordNeedsMatchingFlagsThenOpensOrTrips()
        {
            var b = Opened();
            // A number of at least 2 with two hidden safe neighbours
            var e = Tiles(b).First(t => At(b, t) == Tile.Revealed && b.Adj[t.x, t.y] > 1 && Around(b, t).Count(n => SafeHidden(b, n)) > 1);
            var h = Around(b, e).First(n => At(b, n) == Tile.Hidden);
            // Chording a hidden tile does nothing, and a number without enough flags around it is
            // a BadGuess that opens nothing.
            Assert.Equal(ChordResult.None, b.Chord(h.x, h.y));
            int before = b.Revealed;
            Assert.Equal(ChordResult.BadGuess, b.Chord(e.x, e.y));
            Assert.Equal(before, b.Revealed);

            foreach (var n in Around(b, e).Where(n => Mine(b, n))) Mark(b, n);
            Assert.Equal(ChordResult.Opened, b.Chord(e.x, e.y));
            Assert.All(Around(b, e), n => Assert.Equal(Mine(b, n) ? Tile.Flag : Tile.Revealed, At(b, n)));
            // Once no hidden neighbour is left, the same chord does nothing.
            Assert.Equal(ChordResult.None, b.Chord(e.x, e.y));

            // Two flags moved from mines to safe tiles keep the count right but trip both mines.
            b = Opened();
            var mines = Around(b, e).Where(n => Mine(b, n)).ToList();
            // Every mine but the first two gets a flag, and so do two safe hidden tiles, so the
            // flag count equals Adj: with Adj 3 that is one mine flag and two safe flags. The
            // chord then opens both unflagged mines, and the trip is the first of them in row
            // order.
            foreach (var n in mines.Skip(2).Concat(Around(b, e).Where(n => SafeHidden(b, n)).Take(2)).ToList()) Mark(b, n);
            Assert.Equal(ChordResult.Tripped, b.Chord(e.x, e.y));
            Assert.True(b.Lost && b.Over && !b.Won);
            Assert.Equal(mines[0], (b.TripX, b.TripY));
            Assert.Equal((Tile.Revealed, Tile.Revealed), (At(b, mines[0]), At(b, mines[1])));
        }

        [Fact]
        public void MarksCycleWithAndWithoutQuestionMarks()
        {
            var b = Opened();
            var t = Tiles(b).First(n => At(b, n) == Tile.Hidden);
            Mark(b, t, true);
            // MinesLeft is M minus the flags: 24.
            Assert.Equal((Tile.Flag, 1, M - 1), (At(b, t), b.Flags, b.MinesLeft));
            Mark(b, t, true);
            Assert.Equal((Tile.Question, 0), (At(b, t), b.Flags));
            Mark(b, t, true);
            Assert.Equal(Tile.Hidden, At(b, t));
            // Without question marks a flag goes straight back to Hidden after two marks, and
            // marking a revealed tile changes nothing.
            Mark(b, t); Mark(b, t); Mark(b, C, true);
            Assert.Equal((Tile.Hidden, Tile.Revealed, 0), (At(b, t), At(b, C), b.Flags));
        }

        [Fact]
        public void WinsOnTheLastSafeTile()
        {
            var b = Opened();
            foreach (var t in Tiles(b).Where(n => SafeHidden(b, n)).ToList())
            {
                if (!SafeHidden(b, t)) continue;   // a cascade opened it already
                Assert.False(b.Won);
                int before = b.Revealed;
                Assert.False(b.Reveal(t.x, t.y));
                // LastOpened holds only the tiles of the latest reveal, whether one or a whole
                // cascade.
                Assert.Equal(b.Revealed - before, b.LastOpened.Count);
            }
            Assert.True(b.Won && b.Over && !b.Lost);
        }

        [Fact]
        public void ForceWinPlacesWhenNeededAndFlagsEveryMine()
        {
            var b = new Board(W, H, M, Seed, -1, -1);
            b.ForceWin();
            // With no first click yet, ForceWin lays the mines as if the centre (8, 4) had been
            // clicked.
            Assert.Equal((true, W / 2, H / 2), (b.Placed, b.FirstX, b.FirstY));
            Assert.Equal(new Board(W, H, M, Seed, W / 2, H / 2).Mine, b.Mine);

            // A flag on a safe tile, as the self-test plants, must not survive the win.
            b = Opened();
            Mark(b, Tiles(b).First(t => SafeHidden(b, t)));
            b.ForceWin();
            // All 16 × 9 − 25 = 119 safe tiles end revealed, and the stray flag on a safe tile is
            // replaced by an open tile.
            Assert.Equal((true, true, 0, W * H - M), (b.Won, b.Over, b.MinesLeft, b.Revealed));
            Assert.All(Tiles(b), t => Assert.Equal(Mine(b, t) ? Tile.Flag : Tile.Revealed, At(b, t)));
        }

        [Fact]
        public void StatesRoundTripAndRecount()
        {
            var b = Opened();
            var hidden = Tiles(b).Where(t => At(b, t) == Tile.Hidden).ToList();
            Mark(b, hidden[0]);
            Mark(b, hidden[1], true); Mark(b, hidden[1], true);

            string s = b.EncodeStates();
            Assert.Equal(W * H, s.Length);
            // The characters are row-major: 1 for a flag, 2 for a question mark, 3 for a revealed
            // tile.
            Assert.Equal("123", "" + s[hidden[0].y * W + hidden[0].x] + s[hidden[1].y * W + hidden[1].x] + s[Cy * W + Cx]);
            var c = new Board(W, H, M, b.Seed, b.FirstX, b.FirstY);
            c.ApplyStates(s);
            Assert.Equal(b.State, c.State);
            // ApplyStates recounts Revealed and Flags from the string; the question mark is not a
            // flag, so only 1 flag is counted.
            Assert.Equal((b.Revealed, 1), (c.Revealed, c.Flags));
        }
    }
}
