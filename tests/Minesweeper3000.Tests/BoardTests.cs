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

        static IEnumerable<(int x, int y)> Tiles(Board b) =>
            from y in Enumerable.Range(0, b.H) from x in Enumerable.Range(0, b.W) select (x, y);

        static IEnumerable<(int x, int y)> Around(Board b, int x, int y) =>
            from n in Tiles(b) where Math.Max(Math.Abs(n.x - x), Math.Abs(n.y - y)) == 1 select n;

        static Board Opened()
        {
            var b = new Board(W, H, M, Seed, -1, -1);
            b.Reveal(Cx, Cy);
            return b;
        }

        // A revealed number of at least 2 with two hidden safe neighbours, for the chords.
        static (int x, int y) Edge(Board b) => Tiles(b).First(t => b.State[t.x, t.y] == Tile.Revealed && b.Adj[t.x, t.y] > 1
            && Around(b, t.x, t.y).Count(n => b.State[n.x, n.y] == Tile.Hidden && !b.Mine[n.x, n.y]) > 1);

        [Theory]
        [InlineData(Seed, Cx, Cy, M)]
        [InlineData(7, 0, 0, 120)]      // a corner keeps only 4 tiles free, and 120 of 140 leaves little slack
        [InlineData(99, 15, 3, 124)]
        public void FirstClickIsSafeAndTheLayoutReplays(int seed, int fx, int fy, int mines)
        {
            var b = new Board(W, H, mines, seed, -1, -1);
            Assert.False(b.Placed);
            Assert.False(b.Reveal(fx, fy));
            Assert.Equal((fx, fy), (b.FirstX, b.FirstY));
            Assert.Equal(mines, Tiles(b).Count(t => b.Mine[t.x, t.y]));
            Assert.DoesNotContain(Tiles(b), t => b.Mine[t.x, t.y] && Math.Abs(t.x - fx) <= 1 && Math.Abs(t.y - fy) <= 1);
            Assert.All(Tiles(b), t => Assert.Equal(Around(b, t.x, t.y).Count(n => b.Mine[n.x, n.y]), b.Adj[t.x, t.y]));

            Assert.Equal(b.Mine, new Board(W, H, mines, seed, fx, fy).Mine);
            Assert.NotEqual(b.Mine, new Board(W, H, mines, seed + 1, fx, fy).Mine);
        }

        [Fact]
        public void CascadeOpensThroughZerosAndStopsAtNumbersAndFlags()
        {
            var probe = Opened();
            var zero = Tiles(probe).First(t => probe.State[t.x, t.y] == Tile.Revealed && probe.Adj[t.x, t.y] == 0 && t != (Cx, Cy));
            var b = new Board(W, H, M, Seed, Cx, Cy);
            var q = Around(b, Cx, Cy).First(n => n != zero);
            b.CycleMark(zero.x, zero.y, true);
            b.CycleMark(q.x, q.y, true); b.CycleMark(q.x, q.y, true);

            Assert.False(b.Reveal(Cx, Cy));
            Assert.Equal(Tile.Flag, b.State[zero.x, zero.y]);
            Assert.Equal(Tile.Revealed, b.State[q.x, q.y]);
            var open = Tiles(b).Where(t => b.State[t.x, t.y] == Tile.Revealed).ToList();
            Assert.Equal(open.Count, b.Revealed);
            Assert.Equal(open.Select(t => t.y * W + t.x).OrderBy(i => i), b.LastOpened.OrderBy(i => i));
            Assert.DoesNotContain(open, t => b.Mine[t.x, t.y]);
            // Only a zero passes the cascade on, and a zero leaves nothing but flags shut around it.
            Assert.All(open.Where(t => t != (Cx, Cy)), t =>
                Assert.Contains(Around(b, t.x, t.y), n => b.State[n.x, n.y] == Tile.Revealed && b.Adj[n.x, n.y] == 0));
            Assert.All(open.Where(t => b.Adj[t.x, t.y] == 0), t =>
                Assert.All(Around(b, t.x, t.y), n => Assert.Contains(b.State[n.x, n.y], new[] { Tile.Revealed, Tile.Flag })));
        }

        [Fact]
        public void ChordNeedsMatchingFlagsThenOpensOrTrips()
        {
            var b = Opened();
            var (x, y) = Edge(b);
            var hidden = Around(b, x, y).First(n => b.State[n.x, n.y] == Tile.Hidden);
            Assert.Equal(ChordResult.None, b.Chord(hidden.x, hidden.y));
            int before = b.Revealed;
            Assert.Equal(ChordResult.BadGuess, b.Chord(x, y));
            Assert.Empty(b.LastOpened);
            Assert.Equal(before, b.Revealed);

            foreach (var n in Around(b, x, y).Where(n => b.Mine[n.x, n.y])) b.CycleMark(n.x, n.y, false);
            Assert.Equal(ChordResult.Opened, b.Chord(x, y));
            Assert.NotEmpty(b.LastOpened);
            Assert.All(Around(b, x, y), n => Assert.Equal(b.Mine[n.x, n.y] ? Tile.Flag : Tile.Revealed, b.State[n.x, n.y]));
            Assert.False(b.Over);
            Assert.Equal(ChordResult.None, b.Chord(x, y));

            // Two flags moved from mines to safe tiles keep the count right but trip both mines.
            b = Opened();
            var mines = Around(b, x, y).Where(n => b.Mine[n.x, n.y]).ToList();
            var safe = Around(b, x, y).Where(n => b.State[n.x, n.y] == Tile.Hidden && !b.Mine[n.x, n.y]).Take(2);
            foreach (var n in mines.Skip(2).Concat(safe)) b.CycleMark(n.x, n.y, false);
            Assert.Equal(ChordResult.Tripped, b.Chord(x, y));
            Assert.True(b.Lost && b.Over && !b.Won);
            Assert.Equal(mines[0], (b.TripX, b.TripY));
            Assert.Equal((Tile.Revealed, Tile.Revealed), (b.State[mines[0].x, mines[0].y], b.State[mines[1].x, mines[1].y]));
        }

        [Fact]
        public void MarksCycleWithAndWithoutQuestionMarks()
        {
            var b = Opened();
            var t = Tiles(b).First(n => b.State[n.x, n.y] == Tile.Hidden);
            b.CycleMark(t.x, t.y, true);
            Assert.Equal((Tile.Flag, 1, M - 1), (b.State[t.x, t.y], b.Flags, b.MinesLeft));
            b.CycleMark(t.x, t.y, true);
            Assert.Equal((Tile.Question, 0), (b.State[t.x, t.y], b.Flags));
            b.CycleMark(t.x, t.y, true);
            Assert.Equal(Tile.Hidden, b.State[t.x, t.y]);
            b.CycleMark(t.x, t.y, false); b.CycleMark(t.x, t.y, false);
            Assert.Equal((Tile.Hidden, 0), (b.State[t.x, t.y], b.Flags));

            b.CycleMark(Cx, Cy, true);
            Assert.Equal((Tile.Revealed, 0), (b.State[Cx, Cy], b.Flags));
        }

        [Fact]
        public void WinsOnTheLastSafeTile()
        {
            var b = Opened();
            var rest = Tiles(b).Where(t => b.State[t.x, t.y] == Tile.Hidden && !b.Mine[t.x, t.y]).ToList();
            foreach (var t in rest.Where(r => b.State[r.x, r.y] == Tile.Hidden))
            {
                Assert.False(b.Won);
                int before = b.Revealed;
                Assert.False(b.Reveal(t.x, t.y));
                Assert.Equal(b.Revealed - before, b.LastOpened.Count);
            }
            Assert.True(b.Won && b.Over && !b.Lost);
        }

        [Fact]
        public void ForceWinPlacesWhenNeededAndFlagsEveryMine()
        {
            var b = new Board(W, H, M, Seed, -1, -1);
            b.ForceWin();
            Assert.Equal((true, W / 2, H / 2), (b.Placed, b.FirstX, b.FirstY));
            Assert.Equal(new Board(W, H, M, Seed, W / 2, H / 2).Mine, b.Mine);

            // A flag on a safe tile, as the self-test plants, must not survive the win.
            b = Opened();
            var wrong = Tiles(b).First(t => b.State[t.x, t.y] == Tile.Hidden && !b.Mine[t.x, t.y]);
            b.CycleMark(wrong.x, wrong.y, false);
            b.ForceWin();
            Assert.True(b.Won && b.Over);
            Assert.Equal((0, W * H - M), (b.MinesLeft, b.Revealed));
            Assert.All(Tiles(b), t => Assert.Equal(b.Mine[t.x, t.y] ? Tile.Flag : Tile.Revealed, b.State[t.x, t.y]));
        }

        [Fact]
        public void StatesRoundTripAndRecount()
        {
            var b = Opened();
            var hidden = Tiles(b).Where(t => b.State[t.x, t.y] == Tile.Hidden).ToList();
            b.CycleMark(hidden[0].x, hidden[0].y, false);
            b.CycleMark(hidden[1].x, hidden[1].y, true); b.CycleMark(hidden[1].x, hidden[1].y, true);

            string s = b.EncodeStates();
            Assert.Equal(W * H, s.Length);
            Assert.Equal('1', s[hidden[0].y * W + hidden[0].x]);
            Assert.Equal('2', s[hidden[1].y * W + hidden[1].x]);
            Assert.Equal('3', s[Cy * W + Cx]);

            var c = new Board(W, H, M, b.Seed, b.FirstX, b.FirstY);
            c.ApplyStates(s);
            Assert.Equal(b.State, c.State);
            Assert.Equal((b.Revealed, 1), (c.Revealed, c.Flags));
            Assert.Equal(s, c.EncodeStates());
        }
    }
}
