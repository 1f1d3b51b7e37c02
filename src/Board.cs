using System;
using System.Collections.Generic;
using System.Text;

namespace Minesweeper3000
{
    /// <summary>
    /// The rules of one game: the mine layout, the tile states and what a reveal, chord or mark
    /// does to them. Drawing, timing and sound stay in GameApp.
    /// </summary>
    public class Board
    {
        // ---------------------------------------------------------------- state

        public readonly int W, H, Mines, Seed;
        public readonly bool[,] Mine;
        public readonly Tile[,] State;
        public readonly int[,] Adj;         // mines among the eight neighbours

        /// <summary>Row-major indices (y × W + x) opened by the last Reveal or Chord.</summary>
        public readonly List<int> LastOpened = new List<int>();

        // Placement replays from Seed and the first click, so both are kept for restarts and saves.
        public int FirstX { get; private set; }
        public int FirstY { get; private set; }
        public bool Placed { get; private set; }

        public int Revealed { get; private set; }
        public int Flags { get; private set; }
        public bool Won { get; private set; }
        public bool Lost { get; private set; }
        public int TripX { get; private set; }
        public int TripY { get; private set; }

        public int MinesLeft { get { return Mines - Flags; } }
        public bool Over { get { return Won || Lost; } }

        // Tiles whose Adj is 0 wait here until their neighbours are opened.
        readonly Queue<int> pending = new Queue<int>();

        /// <param name="firstX">below 0 when the first Reveal places the mines</param>
        public Board(int w, int h, int mines, int seed, int firstX, int firstY)
        {
            W = w; H = h; Mines = mines; Seed = seed;
            Mine = new bool[w, h];
            State = new Tile[w, h];
            Adj = new int[w, h];
            FirstX = FirstY = TripX = TripY = -1;
            if (firstX >= 0) Place(firstX, firstY);
        }

        public bool In(int x, int y) { return x >= 0 && y >= 0 && x < W && y < H; }

        // ---------------------------------------------------------------- placement

        void Place(int fx, int fy)
        {
            FirstX = fx; FirstY = fy; Placed = true;
            var free = new List<int>();
            for (int i = 0; i < W * H; i++)
                if (Math.Abs(i % W - fx) > 1 || Math.Abs(i / W - fy) > 1) free.Add(i);
            // A partial Fisher–Yates over a list built in a fixed order, so one seed and first
            // click always give one layout.
            var rng = new System.Random(Seed);
            for (int n = 0; n < Mines; n++)
            {
                int j = n + rng.Next(free.Count - n), i = free[j];
                free[j] = free[n]; free[n] = i;
                Mine[i % W, i / W] = true;
            }
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                    for (int dy = -1; dy <= 1; dy++)
                        for (int dx = -1; dx <= 1; dx++)
                            if ((dx != 0 || dy != 0) && In(x + dx, y + dy) && Mine[x + dx, y + dy]) Adj[x, y]++;
        }

        // ---------------------------------------------------------------- play

        /// <returns>true when the tile was a mine</returns>
        public bool Reveal(int x, int y)
        {
            LastOpened.Clear();
            if (!Placed) Place(x, y);
            Open(x, y);
            Spread();
            return Mine[x, y];
        }

        public ChordResult Chord(int x, int y)
        {
            LastOpened.Clear();
            if (State[x, y] != Tile.Revealed) return ChordResult.None;
            int flags = 0;
            for (int dy = -1; dy <= 1; dy++)
                for (int dx = -1; dx <= 1; dx++)
                    if (In(x + dx, y + dy) && State[x + dx, y + dy] == Tile.Flag) flags++;
            if (flags != Adj[x, y]) return ChordResult.BadGuess;
            for (int dy = -1; dy <= 1; dy++)
                for (int dx = -1; dx <= 1; dx++)
                    if (In(x + dx, y + dy) && Shut(x + dx, y + dy)) Open(x + dx, y + dy);
            Spread();
            if (Lost) return ChordResult.Tripped;
            return LastOpened.Count > 0 ? ChordResult.Opened : ChordResult.None;
        }

        public void CycleMark(int x, int y, bool questionMarks)
        {
            switch (State[x, y])
            {
                case Tile.Hidden: State[x, y] = Tile.Flag; Flags++; break;
                case Tile.Flag: State[x, y] = questionMarks ? Tile.Question : Tile.Hidden; Flags--; break;
                case Tile.Question: State[x, y] = Tile.Hidden; break;
            }
        }

        /// <summary>The debug win: every safe tile opens and every mine is flagged.</summary>
        public void ForceWin()
        {
            if (!Placed) Place(W / 2, H / 2);
            // A flag on a safe tile opens too, so the flags end up equal to the mines.
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                    State[x, y] = Mine[x, y] ? Tile.Flag : Tile.Revealed;
            Revealed = W * H - Mines;
            Flags = Mines;
            Won = true;
        }

        // A question mark is no promise, so it opens like a hidden tile. A flag stays shut.
        bool Shut(int x, int y) { return State[x, y] == Tile.Hidden || State[x, y] == Tile.Question; }

        void Open(int x, int y)
        {
            State[x, y] = Tile.Revealed;
            Revealed++;
            LastOpened.Add(y * W + x);
            if (Mine[x, y])
            {
                // A chord can open more than one mine. The first one is the one that went off.
                if (!Lost) { Lost = true; TripX = x; TripY = y; }
            }
            else if (Adj[x, y] == 0) pending.Enqueue(y * W + x);
        }

        // Breadth first, so LastOpened runs outward from the click.
        void Spread()
        {
            while (pending.Count > 0)
            {
                int i = pending.Dequeue(), x = i % W, y = i / W;
                for (int dy = -1; dy <= 1; dy++)
                    for (int dx = -1; dx <= 1; dx++)
                        if (In(x + dx, y + dy) && Shut(x + dx, y + dy)) Open(x + dx, y + dy);
            }
            // Revealed also counts an opened mine, but that game is lost already.
            if (!Lost && Revealed == W * H - Mines) Won = true;
        }

        // ---------------------------------------------------------------- save / load

        /// <summary>One digit a tile, row-major, the Tile's value.</summary>
        public string EncodeStates()
        {
            var sb = new StringBuilder(W * H);
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                    sb.Append((char)('0' + (int)State[x, y]));
            return sb.ToString();
        }

        public void ApplyStates(string s)
        {
            Revealed = Flags = 0;
            for (int i = 0; i < W * H; i++)
            {
                Tile t = (Tile)(s[i] - '0');
                State[i % W, i / W] = t;
                if (t == Tile.Revealed) Revealed++;
                else if (t == Tile.Flag) Flags++;
            }
        }
    }
}
