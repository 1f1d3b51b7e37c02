/*
 * Runs a Minesweeper-style game as one Unity MonoBehaviour that creates itself after scene load,
 * loads settings and statistics through Persist, and draws everything with immediate-mode OnGUI.
 * Mouse input (BoardMouse), keyboard input (HandleKey) and controller input (Pads.Poll into OnPad)
 * all end up in HandleCmd or in the reveal, chord and mark helpers. Those helpers call into Board
 * and then into OnWin or OnLose, which record statistics and schedule a result dialog for later.
 * Open dialogs form a stack whose top decides what OnGUI draws and where commands go, and keyboard
 * focus inside a dialog is rebuilt on every Repaint pass by counting widgets as they are drawn.
 * Command-line flags switch to a screenshot or self-test mode that stages a scene, writes a PNG or
 * a JSON report, and quits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Minesweeper3000
{
    /// <summary>
    /// A single instance holds all game, input, animation and UI state. Unity drives it through
    /// Awake, Start, Update, OnGUI and the Capture/SelfTest coroutines, so no locking is needed
    /// between these members.
    /// </summary>
    public class GameApp : MonoBehaviour
    {
        public const string AppName = "Minesweeper 3000";
        /// <summary>
        /// Shown in the About dialog next to AppName.
        /// </summary>
        public const string Version = "1.02";

        /// <summary>
        /// Production builds leave the Debug menu out of the menu bar.
        /// </summary>
        public const bool Production = true;

        // ---------------------------------------------------------------- state

        Settings settings;
        /// <summary>
        /// levels must hold exactly three entries (Beginner, Intermediate, Advanced). Awake
        /// replaces a loaded Stats that doesn't, and RecordResult and the stats dialogs index it
        /// with 0–2.
        /// </summary>
        Stats stats;
        Pads pads;
        Sfx sfx;

        /// <summary>
        /// Replaced rather than reset on every new game, restart or load; revealAt and explodeAt
        /// are reallocated alongside it so their sizes always match W×H.
        /// </summary>
        Board board;
        /// <summary>
        /// Ready until the first reveal, Playing while the timer runs, then Won or Lost;
        /// RequestNewGame, AbandonAsLoss, SaveCurrent and RequestExit all branch on Playing.
        /// </summary>
        Phase phase;
        /// <summary>
        /// 0–2 are the fixed levels and 3 is Custom, which RecordResult doesn't count. It is copied
        /// from settings.difficulty only in NewGame, so after Options it can differ from the
        /// setting until the next game starts.
        /// </summary>
        int curDiff;            // difficulty the board and stats refer to
        /// <summary>
        /// Seconds of play, advanced in Update with unscaled time only while timing is set and no
        /// dialog is open. It is floored for the HUD, lastTime and the statistics.
        /// </summary>
        float elapsed;
        /// <summary>
        /// Set on the first reveal or by LoadSaved for a game in progress; cleared by OnWin, OnLose
        /// and NewGame.
        /// </summary>
        bool timing;

        // input
        int selX, selY;                     // keyboard/controller selection (0-based)
        /// <summary>
        /// -1 means the cursor isn't over a tile; DrawBoard uses it for hover and press shading.
        /// </summary>
        int hoverX = -1, hoverY = -1;       // mouse tile under the cursor
        /// <summary>
        /// Set by every call to HandleCmd and cleared by real mouse movement or a click. It decides
        /// whether the pulsing board selection and the dialog focus rings are drawn.
        /// </summary>
        bool kbMode;
        /// <summary>
        /// Track which mouse buttons are held between MouseDown and MouseUp; OnGUI clears all of
        /// them when a release arrives while the board isn't accepting input.
        /// </summary>
        bool leftDown, rightDown, middleDown;
        /// <summary>
        /// chordMode is set when two buttons, Shift+left or the middle button start a chord;
        /// chordDone makes sure only one of the following releases runs ChordAt.
        /// </summary>
        bool chordMode, chordDone;
        /// <summary>
        /// Stack of open dialogs; only the last entry is drawn and receives commands.
        /// </summary>
        List<Dlg> dialogs = new List<Dlg>();

        // animation
        float[,] revealAt;      // time when a tile opens (flip animation)
        /// <summary>
        /// Both arrays hold Time.unscaledTime stamps; zero in revealAt means no flip animation.
        /// </summary>
        float[,] explodeAt;     // time when a tile explodes (red flash)
        /// <summary>
        /// Until this time DrawBoard tints the 3×3 block around (badX, badY) after a chord that had
        /// the wrong number of flags.
        /// </summary>
        float badUntil;
        int badX, badY;
        /// <summary>
        /// A result dialog that Update opens once unscaled time reaches pendingAt, so the win or
        /// explosion animation can play first.
        /// </summary>
        Dlg pendingDlg;
        float pendingAt;
        /// <summary>
        /// Kept for DlgWon and the result dialogs, which are drawn after OnWin/OnLose have already
        /// updated the statistics.
        /// </summary>
        bool lastWinWasBest;
        int lastTime;

        // debug
        bool cheatKeys;         // enabled from the Debug menu
        bool showMines;
        /// <summary>
        /// -1 means a random seed in NewGame; Demo and SelfTest set a fixed value so the board
        /// layout can be repeated.
        /// </summary>
        int fixedSeed = -1;
        bool screenshotMode, selfTestMode;
        string screenshotPath, selfTestPath;
        int frameCount;
        /// <summary>
        /// Frame number of the last Repaint that drew the HUD, which SelfTest reads to check the
        /// HUD is being drawn.
        /// </summary>
        int hudDrawnFrame = -1;

        // menu tips
        string tipText;
        float tipUntil;
        /// <summary>
        /// Remembered from the last DrawTip so OnGUI can keep a click on the tip's close button
        /// away from the board beneath it.
        /// </summary>
        Rect tipClose;

        // ---------------------------------------------------------------- UI state

        Settings optEdit;       // Options draft
        int statsLevel;         // Stats selection
        int appStyle, appBoard; // Appearance draft
        bool appRandom;
        string hudTimeText, hudMinesText;
        /// <summary>
        /// Read by DrawBoard for the Ctrl peek of the cheat keys.
        /// </summary>
        bool keyboardCtrl;      // Ctrl was held when the event arrived

        /// <summary>
        /// Checked by OnWantsToQuit; only Quit and the end of the test modes set it, so a native
        /// close request first goes through RequestExit.
        /// </summary>
        bool allowQuit;         // the native Close may go ahead

        /// <summary>
        /// focus is the index of the focused widget in the current dialog, and focusCount is how
        /// many widgets the last Repaint drew; WrapFocus uses it to wrap Up/Down.
        /// </summary>
        int focus, focusCount;  // dialog focus
        /// <summary>
        /// Counter handed out by NextId during a single OnGUI pass; widgets must be drawn in the
        /// same order each pass so indices stay stable.
        /// </summary>
        int fIndex;
        /// <summary>
        /// One entry per widget from the last Repaint, true for steppers, so Left/Right in
        /// HandleCmd can change a value instead of moving focus.
        /// </summary>
        readonly List<bool> focusIsStepper = new List<bool>();
        /// <summary>
        /// activate and adjust are one-shot requests from HandleCmd that the focused widget
        /// consumes during the next Repaint.
        /// </summary>
        bool activate; int adjust;

        /// <summary>
        /// -1 means no dropdown is open; otherwise it indexes menus.
        /// </summary>
        int openMenu = -1;      // -1 = closed
        /// <summary>
        /// Focused row in the open menu and in its submenu, -1 for none.
        /// </summary>
        int menuFocus = -1, subFocus = -1;
        Menu[] menus;
        /// <summary>
        /// GUI scale from OnGUI; vw and vh are the screen size in unscaled layout units, and every
        /// rectangle is laid out in those units.
        /// </summary>
        float scale = 1f;
        float vw, vh;

        /// <summary>
        /// Heights of the menu bar and the bottom HUD strip; BoardRect fits the board between them.
        /// </summary>
        const float MenuH = 32f, HudH = 66f;

        GUIStyle focusStyle, panelStyle, menuPanelStyle, hotStyle, pillStyle;
        GUIStyle centerSmall, rightSmall, leftLabel, boldNoWrap, centerBold, wrapLabel, gold;

        // ---------------------------------------------------------------- derived

        Palette Pal { get { return Theme.Boards[Mathf.Clamp(settings.boardStyle, 0, Theme.Boards.Length - 1)]; } }
        /// <summary>
        /// Game style 1 draws blossoms instead of mines and changes the wording through Thing and
        /// ThingIcon.
        /// </summary>
        bool Flowers { get { return settings.gameStyle == 1; } }
        string Thing { get { return Flowers ? "flower" : "mine"; } }
        Texture2D ThingIcon { get { return Flowers ? Theme.Blossom : Theme.Mine; } }
        /// <summary>
        /// Returns the last entry of dialogs, or Dlg.None when the stack is empty.
        /// </summary>
        Dlg Top { get { return dialogs.Count > 0 ? dialogs[dialogs.Count - 1] : Dlg.None; } }

        /// <summary>
        /// Indexed by curDiff; index 3 is only used in the HUD text, since the stats dialog shows
        /// the first three.
        /// </summary>
        static readonly string[] LevelNames = { "Beginner", "Intermediate", "Advanced", "Custom" };

        // ---------------------------------------------------------------- menu model

        class MI
        {
            /// <summary>
            /// Label, optional shortcut text shown on the right, and the action Run calls.
            /// </summary>
            public string text;
            public string key;
            public Action act;
            /// <summary>
            /// An item with sub opens a submenu instead of running act.
            /// </summary>
            public MI[] sub;
            /// <summary>
            /// Separator rows are skipped by StepItem and FirstItem and are drawn as a thin line.
            /// </summary>
            public bool sep;
            /// <summary>
            /// When set and returning true, the item is drawn with a check mark.
            /// </summary>
            public Func<bool> check;
            public static MI Sep() { return new MI { sep = true }; }
        }

        /// <summary>
        /// A top-level menu: its title and items, plus header, the title's rectangle in the menu
        /// bar.
        /// </summary>
        class Menu
        {
            public string title;
            public MI[] items;
            /// <summary>
            /// Written by DrawMenuBar on every pass; DrawMenuDropdown places the dropdown below it
            /// and uses it to tell header clicks from clicks outside.
            /// </summary>
            public Rect header;
        }

        // ---------------------------------------------------------------- start-up

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Boot()
        {
            // Creates the component only when the loaded scene has none, so a scene that already
            // contains one doesn't get a second copy.
            if (FindAnyObjectByType<GameApp>() == null)
            {
                var go = new GameObject("Minesweeper3000");
                go.AddComponent<GameApp>();
            }
        }

        void Awake()
        {
            // Keeps running when the window loses focus, at a fixed 60 frames per second with
            // vsync off so targetFrameRate takes effect.
            Application.runInBackground = true;
            Application.targetFrameRate = 60;
            QualitySettings.vSyncCount = 0;

            string[] args = Environment.GetCommandLineArgs();
            // Stops one short of the end so args[i + 1] always exists; a flag given as the last
            // argument is ignored.
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--screenshot") { screenshotMode = true; screenshotPath = args[i + 1]; }
                if (args[i] == "--self-test") { selfTestMode = true; selfTestPath = args[i + 1]; }
            }

            // Persist is told whether a test mode is active before any file is read.
            Persist.Init(screenshotMode || selfTestMode);
            settings = Persist.Load<Settings>("settings.json");
            stats = Persist.Load<Stats>("stats.json");
            // A stats file with a missing or wrong-length levels array is replaced with fresh
            // statistics, which keeps stats.levels[0..2] valid for every later use.
            if (stats.levels == null || stats.levels.Length != 3) stats = new Stats();
            if (screenshotMode || selfTestMode)
            {
                // firstPlay and tips are switched off so no difficulty prompt or tip appears in
                // the captures; allowQuit lets the test modes end without the exit dialog.
                settings = new Settings();           // captures always show an untouched first-start state
                settings.firstPlay = false;
                settings.tips = false;
                allowQuit = true;
            }
            // The input mode of the last session is restored; Quit stores it again.
            kbMode = settings.prefersKeyboard;

            // Theme is built before anything that reads Pal, ThingIcon or the styles, and
            // BuildMenus runs before NewGame so the menus exist when OnGUI first draws.
            Theme.Build();
            pads = new Pads();
            sfx = new Sfx(gameObject);
            // Sounds stay muted in the test modes whatever the settings say; Update applies the
            // same rule on every frame.
            sfx.Enabled = settings.sounds && !screenshotMode && !selfTestMode;
            BuildMenus();

            // Routes native close requests through OnWantsToQuit so a game in progress can be
            // saved or counted first.
            Application.wantsToQuit += OnWantsToQuit;

            // With a save on disk, autoContinue loads it straight away (falling back to a new game
            // if it can't be read); otherwise a new game starts under the SavedGame dialog.
            if (!screenshotMode && !selfTestMode && Persist.HasSave())
            {
                if (settings.autoContinue)
                {
                    if (!LoadSaved()) NewGame();
                }
                else { NewGame(); Open(Dlg.SavedGame); }
            }
            else
            {
                // Without a save, the difficulty prompt appears only on the first run.
                NewGame();
                if (settings.firstPlay) Open(Dlg.SelectDifficulty);
            }
        }

        void Start()
        {
            // The camera clears to the palette's bottom colour; Update keeps it in step when the
            // board style changes.
            var cam = Camera.main;
            if (cam != null)
            {
                cam.clearFlags = CameraClearFlags.SolidColor;
                cam.backgroundColor = Pal.bgBottom;
            }
            // Test runs push their window behind others; self-test starts its coroutine here,
            // after Awake has built the first game.
            if (screenshotMode || selfTestMode) WinApi.SendToBack();  // keep test windows out of the way
            if (selfTestMode) StartCoroutine(SelfTest());
            // The screenshot file name without its extension picks the scene, so "lost.png" stages
            // a lost game.
            if (screenshotMode) Demo(Path.GetFileNameWithoutExtension(screenshotPath));
        }

        /// <summary>Sets up a scene for the screenshots.</summary>
        void Demo(string which)
        {
            // A fixed seed keeps the staged board the same on every capture. The "lost" scene uses
            // Beginner, the others Intermediate, and "blossom" switches to game style 1 and board
            // style 1.
            fixedSeed = 777;
            settings.difficulty = which == "lost" ? 0 : 1;
            if (which == "blossom") { settings.gameStyle = 1; settings.boardStyle = 1; }
            NewGame();
            // The first click goes in the middle of the board.
            RevealAt(board.W / 2, board.H / 2);
            // Place flags on a few mines so the screenshot shows them
            for (int y = 0; y < board.H; y++)
                for (int x = 0; x < board.W; x++)
                    if (board.Mine[x, y] && board.State[x, y] == Tile.Hidden)
                    {
                        // Only hidden mines touching an opened tile get a flag, so the flags
                        // appear along the edge of the opened area.
                        bool nextToRevealed = false;
                        for (int dy = -1; dy <= 1; dy++)
                            for (int dx = -1; dx <= 1; dx++)
                                if (board.In(x + dx, y + dy) && board.State[x + dx, y + dy] == Tile.Revealed) nextToRevealed = true;
                        if (nextToRevealed && board.State[x, y] == Tile.Hidden) board.CycleMark(x, y, false);
                    }
            // Fixed clock value so the HUD shows the same time in every capture.
            elapsed = 42.3f;
            // Keeps revealing hidden mines until one detonates; the loop conditions stop as soon
            // as board.Lost is true.
            if (which == "lost")
            {
                // Reveal a mine
                for (int y = 0; y < board.H && !board.Lost; y++)
                    for (int x = 0; x < board.W && !board.Lost; x++)
                        if (board.Mine[x, y] && board.State[x, y] == Tile.Hidden) RevealAt(x, y);
                // Drops the result dialog that OnLose scheduled and opens it directly, so the
                // capture at frame 120 shows it no matter how long the explosion animation takes.
                pendingDlg = Dlg.None;
                Open(Dlg.Lost);
            }
            if (which == "options") OpenOptions();
            if (which == "stats") OpenStats();
            // Opens the Game menu with focus on its sixth entry (index 5, counting separators),
            // "Change Game Style", and on its first submenu row, "Mines".
            if (which == "menu") { openMenu = 0; menuFocus = 5; subFocus = 0; kbMode = true; }
            if (which == "appearance") OpenAppearance();
            // Puts the keyboard selection outline on tile (3, 3).
            if (which == "keys") { kbMode = true; selX = 3; selY = 3; }
        }

        void BuildMenus()
        {
            // Item order matters: the Demo "menu" scene and keyboard navigation address items by
            // index, with separators taking an index too.
            var all = new[]
            {
                new Menu { title = "Game", items = new[] {
                    new MI { text = "New Game", key = "F2", act = RequestNewGame },
                    MI.Sep(),
                    new MI { text = "Statistics", key = "F4", act = () => OpenStats() },
                    new MI { text = "Options", key = "F5", act = () => OpenOptions() },
                    new MI { text = "Change Appearance", key = "F7", act = () => OpenAppearance() },
                    new MI { text = "Change Game Style", sub = new[] {
                        new MI { text = "Mines", act = () => SetStyle(0), check = () => settings.gameStyle == 0 },
                        new MI { text = "Blossoms", act = () => SetStyle(1), check = () => settings.gameStyle == 1 },
                    }},
                    new MI { text = "Change Board", sub = new[] {
                        new MI { text = "Glacier Blue", act = () => SetBoard(0), check = () => settings.boardStyle == 0 },
                        new MI { text = "Jade Green", act = () => SetBoard(1), check = () => settings.boardStyle == 1 },
                    }},
                    MI.Sep(),
                    new MI { text = "Exit", act = RequestExit },
                }},
                new Menu { title = "Help", items = new[] {
                    new MI { text = "View Help", key = "F1", act = () => Open(Dlg.Help) },
                    MI.Sep(),
                    new MI { text = "About Minesweeper 3000", act = () => Open(Dlg.About) },
                }},
                new Menu { title = "Debug", items = new[] {
                    new MI { text = "Toggle Cheat Keys", act = ToggleCheats, check = () => cheatKeys },
                    MI.Sep(),
                    new MI { text = "Toggle Show Mines", act = () => showMines = !showMines, check = () => showMines },
                    new MI { text = "Test Text", act = () => Open(Dlg.TestText) },
                    new MI { text = "Win", act = DebugWin },
                }},
            };
            // In production only the first two menus (Game, Help) are kept.
            menus = Production ? new[] { all[0], all[1] } : all;
            // Both debug switches start off on every run; they aren't saved in settings.
            cheatKeys = false;           // cheat keys are off until enabled in the Debug menu
            showMines = false;
        }

        void ToggleCheats()
        {
            cheatKeys = !cheatKeys;
            // The tip text says what the cheat keys do: holding Ctrl tints the selected tile red
            // over a mine and green over a safe tile.
            ShowTip(cheatKeys ? "Cheat keys on: hold Ctrl to peek under the selected tile." : "Cheat keys off.");
        }

        // ---------------------------------------------------------------- game flow

        void Dims(int diff, out int w, out int h, out int m)
        {
            // Maps a difficulty to width, height and mine count. Custom values are clamped here
            // too, so an edited settings file can't produce an impossible board: width 40, height
            // 5, 500 mines becomes 30×9 with MaxMines(30, 9) = 245.
            switch (diff)
            {
                case 0: w = 9; h = 9; m = 10; break;
                case 1: w = 16; h = 16; m = 40; break;
                case 2: w = 30; h = 16; m = 99; break;
                default:
                    h = Mathf.Clamp(settings.customHeight, 9, 24);
                    w = Mathf.Clamp(settings.customWidth, 9, 30);
                    m = Mathf.Clamp(settings.customMines, 10, MaxMines(w, h));
                    break;
            }
        }

        /// <summary>
        /// Leaves 9 tiles out of the count, matching the 3×3 safe opening the self-test expects,
        /// then allows 94% of the rest and rounds down. For 9×9: 0.94 × 72 = 67.68, so 67.
        /// </summary>
        public static int MaxMines(int w, int h) { return Mathf.FloorToInt(0.94f * (w * h - 9)); }

        /// <summary>
        /// A plain new game: new seed, current difficulty and style settings.
        /// </summary>
        void NewGame() { NewGame(false); }

        void NewGame(bool restart)
        {
            // Restart rebuilds the board from the stored seed. A board that was already Placed
            // also gets its first-click position back so the same layout comes back; an unplaced
            // one is rebuilt with -1, -1 like a fresh board.
            if (restart && board != null)
            {
                board = board.Placed
                    ? new Board(board.W, board.H, board.Mines, board.Seed, board.FirstX, board.FirstY)  // same layout: mine stays detonated
                    : new Board(board.W, board.H, board.Mines, board.Seed, -1, -1);
                // The tip warns that on a repeated layout the first click can hit a mine.
                if (settings.tips && board.Placed) ShowTip("Same layout as last time. Careful: this time your first click can hit a " + Thing + ".");
            }
            else
            {
                // With random art, each new game picks style 0 or 1 (Range's upper bound is
                // exclusive) and any board palette. Restarts keep the current look.
                if (settings.randomArt)
                {
                    settings.gameStyle = UnityEngine.Random.Range(0, 2);
                    settings.boardStyle = UnityEngine.Random.Range(0, Theme.Boards.Length);
                }
                curDiff = settings.difficulty;
                int w, h, m; Dims(curDiff, out w, out h, out m);
                // Range(1, int.MaxValue) never yields 0, a negative value or int.MaxValue; a
                // fixedSeed of 0 or more overrides it.
                int seed = fixedSeed >= 0 ? fixedSeed : UnityEngine.Random.Range(1, int.MaxValue);
                board = new Board(w, h, m, seed, -1, -1);
                if (settings.tips) ShowTip("Click a tile to see how many " + Thing + "s touch it. Clear every safe tile to win.");
            }
            // Resets the round state for the new board, including the flip/explode timing arrays,
            // the centre selection, a pending result dialog, the bad-chord flash and any held
            // mouse buttons.
            phase = Phase.Ready;
            elapsed = 0f;
            timing = false;
            revealAt = new float[board.W, board.H];
            explodeAt = new float[board.W, board.H];
            selX = board.W / 2; selY = board.H / 2;
            pendingDlg = Dlg.None;
            badUntil = 0f;
            leftDown = rightDown = middleDown = chordMode = false;
        }

        /// <summary>
        /// A game in progress asks first through the NewGame dialog; otherwise a new game starts at
        /// once.
        /// </summary>
        void RequestNewGame()
        {
            CloseMenu();
            if (phase == Phase.Playing) Open(Dlg.NewGame);
            else NewGame();
        }

        /// <summary>Records an abandoned game (counts as a loss) when play is given up.</summary>
        void AbandonAsLoss()
        {
            // Counts a loss with 0 seconds, and only while Playing, so leaving a Ready, Won or
            // Lost board doesn't change the statistics.
            if (phase == Phase.Playing) RecordResult(false, 0);
        }

        void RevealAt(int x, int y)
        {
            // Flagged and already opened tiles are ignored, as is any tile once the game is over.
            if (board.Over || !board.In(x, y)) return;
            Tile t = board.State[x, y];
            if (t == Tile.Flag || t == Tile.Revealed) return;
            bool boom = board.Reveal(x, y);
            // The first reveal that reaches Board.Reveal starts the clock; OnLose then sets Lost
            // if that reveal hit a mine.
            if (phase == Phase.Ready) { phase = Phase.Playing; timing = true; }
            if (boom) { OnLose(); return; }
            Animate(x, y);
            // More than one opened tile means a cascade and plays the cascade sound instead of the
            // click.
            sfx.Play(board.LastOpened.Count > 1 ? sfx.Cascade : sfx.Click, 1f);
            if (board.Won) OnWin(true);
        }

        /// <summary>
        /// Chords around an opened tile: BadGuess flashes the 3×3 block for 0.35 s, Tripped loses
        /// the game, and Opened animates and checks for a win. Any other result does nothing.
        /// </summary>
        void ChordAt(int x, int y)
        {
            if (board.Over || !board.In(x, y)) return;
            ChordResult r = board.Chord(x, y);
            // The 0.35 s here is also the divisor of the fade in DrawBoard, so the tint goes from
            // 0.55 alpha to zero over exactly this time.
            if (r == ChordResult.BadGuess) { badUntil = Time.unscaledTime + 0.35f; badX = x; badY = y; sfx.Play(sfx.Bad, 1f); }
            else if (r == ChordResult.Tripped) OnLose();
            else if (r == ChordResult.Opened)
            {
                Animate(x, y);
                sfx.Play(board.LastOpened.Count > 1 ? sfx.Cascade : sfx.Click, 1f);
                if (board.Won) OnWin(true);
            }
        }

        /// <summary>
        /// Opened tiles can't be marked; the sound depends on whether the tile ended up flagged.
        /// </summary>
        void MarkAt(int x, int y)
        {
            if (board.Over || !board.In(x, y)) return;
            if (board.State[x, y] == Tile.Revealed) return;
            // With questionMarks on, cycling can include the question-mark state; Board decides
            // the order.
            board.CycleMark(x, y, settings.questionMarks);
            sfx.Play(board.State[x, y] == Tile.Flag ? sfx.Flag : sfx.Unflag, 1f);
        }

        /// <summary>
        /// The primary action on an opened tile is a chord and on any other tile a reveal, which is
        /// what Enter and controller A do.
        /// </summary>
        void PrimaryAt(int x, int y)
        {
            if (!board.In(x, y)) return;
            if (board.State[x, y] == Tile.Revealed) ChordAt(x, y);
            else RevealAt(x, y);
        }

        /// <summary>Schedules the flip animation of a reveal, radiating from where it started.</summary>
        void Animate(int cx, int cy)
        {
            // Delays each tile's flip by 0.025 s per tile of distance from the clicked tile,
            // capped at 0.6 s (reached at a distance of 24). A tile at distance 10 flips 0.25 s
            // later. With animations off the time is 0, which DrawBoard treats as no animation.
            float now = Time.unscaledTime;
            foreach (int i in board.LastOpened)
            {
                // LastOpened holds row-major indices: index 20 on a 9-wide board is x = 2, y = 2.
                int x = i % board.W, y = i / board.W;
                float d = Mathf.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy));
                revealAt[x, y] = settings.animations ? now + Mathf.Min(d * 0.025f, 0.6f) : 0f;
            }
        }

        /// <summary>
        /// Handles a loss: stops the clock, rumbles and plays the explosion, then staggers the
        /// detonation of the remaining mines, records the result and schedules the Lost dialog
        /// after the last flash.
        /// </summary>
        void OnLose()
        {
            phase = Phase.Lost;
            timing = false;
            pads.Rumble(0.6f, 0.5f);
            sfx.Play(sfx.Boom, 1f);

            // Every unflagged mine except the one that was hit, sorted by squared distance from
            // it, so the explosions spread outward.
            float now = Time.unscaledTime;
            var others = new List<Vector2Int>();
            int tx = board.TripX, ty = board.TripY;
            for (int y = 0; y < board.H; y++)
                for (int x = 0; x < board.W; x++)
                    if (board.Mine[x, y] && board.State[x, y] != Tile.Flag && !(x == tx && y == ty))
                        others.Add(new Vector2Int(x, y));
            others.Sort((a, b) =>
                ((a.x - tx) * (a.x - tx) + (a.y - ty) * (a.y - ty)).CompareTo((b.x - tx) * (b.x - tx) + (b.y - ty) * (b.y - ty)));
            // Spreads the chain over at most about two seconds. For 98 remaining mines the step is
            // 2/98 ≈ 0.020 s; for 9 it is min(0.06, 0.22) = 0.06 s, so the last one goes off at
            // 0.25 + 8 × 0.06 = 0.73 s.
            float step = others.Count > 0 ? Mathf.Min(0.06f, 2f / others.Count) : 0f;

            // The mine that was hit flashes immediately; with animations off every other mine
            // shows at once too.
            explodeAt[tx, ty] = now;
            for (int i = 0; i < others.Count; i++)
                explodeAt[others[i].x, others[i].y] = settings.animations ? now + 0.25f + i * step : now;

            // The result is recorded before the dialog appears, so ResultLines already shows the
            // updated counts.
            lastTime = Mathf.FloorToInt(elapsed);
            RecordResult(false, lastTime);
            pendingDlg = Dlg.Lost;
            // The dialog waits for the whole chain plus 0.6 s (0.4 s without animations).
            pendingAt = now + (settings.animations ? 0.25f + others.Count * step + 0.6f : 0.4f);
            // A lost game can't be continued, so any saved copy is removed.
            Persist.DeleteGame();
        }

        void OnWin(bool record)
        {
            phase = Phase.Won;
            timing = false;
            lastTime = Mathf.FloorToInt(elapsed);
            // record is false for DebugWin, and then the statistics are left alone and no best
            // time is claimed.
            lastWinWasBest = record && RecordResult(true, lastTime);
            sfx.Play(sfx.Win, 1f);
            pendingDlg = Dlg.Won;
            // The Won dialog appears 0.9 s later, or 0.3 s without animations.
            pendingAt = Time.unscaledTime + (settings.animations ? 0.9f : 0.3f);
            Persist.DeleteGame();
        }

        /// <summary>
        /// Debug and self-test shortcut. A Ready board is first moved to Playing so OnWin follows
        /// the normal path, then Board.ForceWin finishes it.
        /// </summary>
        void DebugWin()
        {
            CloseMenu();
            if (board.Over) return;
            if (phase == Phase.Ready) phase = Phase.Playing;
            board.ForceWin();
            OnWin(false);
        }

        /// <returns>true when this is the best time on that level</returns>
        bool RecordResult(bool win, int seconds)
        {
            // Custom games (curDiff 3) and out-of-range values are never recorded.
            if (curDiff < 0 || curDiff > 2) return false;
            LevelStats L = stats.levels[curDiff];
            // A loaded file may have no best list.
            if (L.best == null) L.best = new List<BestTime>();
            L.played++;
            bool best = false;
            if (win)
            {
                L.won++;
                // A streak continues while results repeat; a change of result restarts it at 1,
                // and the longest streak of each kind is kept.
                if (L.streakIsWin) L.streak++; else { L.streak = 1; L.streakIsWin = true; }
                L.longestWin = Mathf.Max(L.longestWin, L.streak);
                // Date in the current culture's short date format.
                var rec = new BestTime { seconds = seconds, date = DateTime.Now.ToString("d") };
                L.best.Add(rec);
                // Sorts fastest first and keeps five. The comparison is by reference, so it is
                // true only when this record itself ends up first, and false if it was cut or
                // sorted behind another entry.
                L.best.Sort((a, b) => a.seconds.CompareTo(b.seconds));
                if (L.best.Count > 5) L.best.RemoveRange(5, L.best.Count - 5);
                best = L.best.Count > 0 && L.best[0] == rec;
            }
            else
            {
                if (!L.streakIsWin) L.streak++; else { L.streak = 1; L.streakIsWin = false; }
                L.longestLose = Mathf.Max(L.longestLose, L.streak);
            }
            // Statistics are written after every result, not just on quit.
            Persist.Save("stats.json", stats);
            return best;
        }

        // ---------------------------------------------------------------- save / load

        void SaveCurrent()
        {
            // Only a game in progress is saved; Ready, Won and Lost boards are not.
            if (phase != Phase.Playing) return;
            // Stores the seed and first-click position from which Board rebuilds the layout, plus
            // the encoded tile states and the clock.
            var g = new SaveGame
            {
                width = board.W, height = board.H, mines = board.Mines,
                difficulty = curDiff, seed = board.Seed, firstX = board.FirstX, firstY = board.FirstY,
                elapsed = elapsed, tiles = board.EncodeStates()
            };
            Persist.Save("savegame.json", g);
        }

        /// <returns>false when the save is unusable (a new game is played instead)</returns>
        bool LoadSaved()
        {
            // Restores a saved game; LoadGame is expected to return null when the file can't be
            // used.
            SaveGame g = Persist.LoadGame();
            // An unreadable save is dropped, so it isn't offered again.
            if (g == null) { Persist.DeleteGame(); ShowTip("The saved game couldn't be read, so a new game was started."); return false; }
            curDiff = g.difficulty;
            // The layout is rebuilt from the seed and first click first, then the stored opened,
            // flagged and marked states are applied on top.
            board = new Board(g.width, g.height, g.mines, g.seed, g.firstX, g.firstY);
            board.ApplyStates(g.tiles);
            revealAt = new float[board.W, board.H];
            explodeAt = new float[board.W, board.H];
            elapsed = g.elapsed;
            // A save with no opened tiles resumes in Ready with the clock stopped.
            phase = board.Revealed > 0 ? Phase.Playing : Phase.Ready;
            timing = phase == Phase.Playing;
            selX = board.W / 2; selY = board.H / 2;
            // The file is deleted once loaded, so the same save isn't offered again.
            Persist.DeleteGame();
            return true;
        }

        // ---------------------------------------------------------------- exit / settings

        void RequestExit()
        {
            CloseMenu();
            if (phase == Phase.Playing && !screenshotMode && !selfTestMode)
            {
                if (settings.autoSave) { SaveCurrent(); Quit(); return; }
                // Repeated close requests don't stack a second Exit dialog.
                if (Top != Dlg.Exit) Open(Dlg.Exit);
            }
            else Quit();
        }

        /// <summary>
        /// Saves settings (with the current input mode), sets allowQuit so OnWantsToQuit lets the
        /// quit through, stops rumble, and asks Unity to quit.
        /// </summary>
        void Quit()
        {
            settings.prefersKeyboard = kbMode;
            Persist.Save("settings.json", settings);
            allowQuit = true;
            pads.StopRumble();
            Application.Quit();
        }

        /// <summary>
        /// Returns true when quitting is allowed. Otherwise it runs RequestExit; if that quit
        /// directly, allowQuit is now true and the close goes ahead, and if it opened the Exit
        /// dialog the close is refused until a button there calls Quit.
        /// </summary>
        bool OnWantsToQuit()
        {
            if (allowQuit) return true;
            RequestExit();
            return allowQuit;          // the native Close waits for the dialog
        }

        /// <summary>
        /// Picking a style or board from the menu turns random art off so the choice sticks, and
        /// saves right away.
        /// </summary>
        void SetStyle(int s) { settings.gameStyle = s; settings.randomArt = false; Persist.Save("settings.json", settings); CloseMenu(); }
        void SetBoard(int b) { settings.boardStyle = b; settings.randomArt = false; Persist.Save("settings.json", settings); CloseMenu(); }

        /// <summary>
        /// A tip stays for 7 s; DrawTip fades it out over the last 0.6 s.
        /// </summary>
        void ShowTip(string t) { tipText = t; tipUntil = Time.unscaledTime + 7f; }

        // ---------------------------------------------------------------- dialogs

        void Open(Dlg d)
        {
            // Any open menu closes and the new dialog gets fresh focus, with no pending activate
            // or adjust.
            CloseMenu();
            dialogs.Add(d);
            focus = 0; activate = false; adjust = 0;
        }

        /// <summary>
        /// Pops only the top dialog, so one that was opened from another (Reset from Stats) returns
        /// to it.
        /// </summary>
        void Close()
        {
            if (dialogs.Count > 0) dialogs.RemoveAt(dialogs.Count - 1);
            focus = 0; activate = false; adjust = 0;
        }

        /// <summary>
        /// Empties the whole stack; the result dialogs use this before starting a new game or
        /// quitting.
        /// </summary>
        void CloseAll() { dialogs.Clear(); focus = 0; activate = false; }

        void OpenOptions()
        {
            // A JSON round trip makes a separate copy, so edits to optEdit don't touch settings
            // before OK.
            optEdit = JsonUtility.FromJson<Settings>(JsonUtility.ToJson(settings));
            Open(Dlg.Options);
        }

        void OpenStats()
        {
            // Starts on the current level; a Custom game (3) shows Advanced.
            statsLevel = Mathf.Clamp(curDiff, 0, 2);
            Open(Dlg.Stats);
        }

        void OpenAppearance()
        {
            // Drafts of the appearance choices; only OK copies them back.
            appStyle = settings.gameStyle; appBoard = settings.boardStyle; appRandom = settings.randomArt;
            Open(Dlg.Appearance);
        }

        /// <summary>B/Escape: picks Beginner in the start-up dialog, discards a saved game when asked about it, closes any other dialog.</summary>
        void CancelDialog()
        {
            // The start-up prompt can't be left without a level, so cancelling picks Beginner,
            // saves, and starts that game. Cancelling the saved-game question deletes the save,
            // which the No button also does.
            switch (Top)
            {
                case Dlg.SelectDifficulty:
                    settings.difficulty = 0; settings.firstPlay = false;
                    Persist.Save("settings.json", settings);
                    Close();
                    NewGame();
                    break;
                case Dlg.SavedGame:
                    Persist.DeleteGame();
                    Close();
                    break;
                default: Close(); break;
            }
        }

        // ---------------------------------------------------------------- update

        void Update()
        {
            // frameCount drives the screenshot timing and the HUD check in SelfTest.
            frameCount++;
            float now = Time.unscaledTime;
            // The clock stops while any dialog is open but keeps running while a menu is open.
            if (timing && Top == Dlg.None) elapsed += Time.unscaledDeltaTime;
            // Opens the scheduled result dialog once its time comes. The entry is cleared even in
            // test modes, where the dialog isn't opened.
            if (pendingDlg != Dlg.None && now >= pendingAt) { Dlg d = pendingDlg; pendingDlg = Dlg.None; if (!selfTestMode && !screenshotMode) Open(d); }

            // Poll calls OnPad for each controller command; the same Update also reapplies the
            // sound switch so a change in Options takes effect on the next frame.
            pads.Poll(OnPad);
            sfx.Enabled = settings.sounds && !screenshotMode && !selfTestMode;

            var cam = Camera.main;
            // Follows board style changes made from the menu or the Appearance dialog.
            if (cam != null) cam.backgroundColor = Pal.bgBottom;

            // Frame 120 gives the staged scene about two seconds at 60 fps to draw before the
            // capture.
            if (screenshotMode && frameCount == 120) StartCoroutine(Capture());
        }

        /// <summary>
        /// Maps controller commands onto the shared Cmd set so controllers follow the same rules as
        /// the keyboard.
        /// </summary>
        void OnPad(PadCmd c)
        {
            switch (c)
            {
                case PadCmd.Up: HandleCmd(Cmd.Up); break;
                case PadCmd.Down: HandleCmd(Cmd.Down); break;
                case PadCmd.Left: HandleCmd(Cmd.Left); break;
                case PadCmd.Right: HandleCmd(Cmd.Right); break;
                case PadCmd.Reveal: HandleCmd(Cmd.Activate); break;
                case PadCmd.Flag: HandleCmd(Cmd.Mark); break;
                case PadCmd.Cancel: HandleCmd(Cmd.Cancel); break;
                case PadCmd.Menu: HandleCmd(Cmd.Menu); break;
            }
        }

        /// <summary>
        /// Routes a command: an open menu takes it first, then the top dialog, and only then the
        /// board. Any command switches to keyboard mode.
        /// </summary>
        public void HandleCmd(Cmd c)
        {
            kbMode = true;
            if (openMenu >= 0) { MenuCmd(c); return; }
            if (Top != Dlg.None)
            {
                // A focused stepper turns Left/Right into a value change that Stepper applies; for
                // other widgets they move focus like Up/Down.
                bool stepper = focus >= 0 && focus < focusIsStepper.Count && focusIsStepper[focus];
                switch (c)
                {
                    case Cmd.Up: focus = WrapFocus(focus - 1); break;
                    case Cmd.Down: focus = WrapFocus(focus + 1); break;
                    case Cmd.Left: if (stepper) adjust = -1; else focus = WrapFocus(focus - 1); break;
                    case Cmd.Right: if (stepper) adjust = 1; else focus = WrapFocus(focus + 1); break;
                    case Cmd.Activate: activate = true; break;
                    case Cmd.Mark: activate = true; break;        // Space also activates buttons
                    case Cmd.Cancel: CancelDialog(); break;
                }
                return;
            }
            switch (c)
            {
                case Cmd.Up: selY = Mathf.Max(0, selY - 1); break;
                case Cmd.Down: selY = Mathf.Min(board.H - 1, selY + 1); break;
                case Cmd.Left: selX = Mathf.Max(0, selX - 1); break;
                case Cmd.Right: selX = Mathf.Min(board.W - 1, selX + 1); break;
                // Blocked while a result dialog is scheduled so the finished board can't be
                // clicked during the animation.
                case Cmd.Activate: if (pendingDlg == Dlg.None) PrimaryAt(selX, selY); break;
                case Cmd.Mark: MarkAt(selX, selY); break;
                // Menu opens the first menu on its first non-separator item with no submenu open.
                case Cmd.Menu: openMenu = 0; menuFocus = FirstItem(0); subFocus = -1; break;
                case Cmd.Cancel: break;
            }
        }

        /// <summary>
        /// Wraps in both directions: with 3 widgets, -1 becomes ((-1 % 3) + 3) % 3 = 2. With no
        /// widgets counted yet, n is 1 and focus stays 0.
        /// </summary>
        int WrapFocus(int f) { int n = Mathf.Max(1, focusCount); return ((f % n) + n) % n; }

        /// <summary>
        /// Index of the first item that isn't a separator, or 0 if there are none.
        /// </summary>
        int FirstItem(int m) { var mi = menus[m].items; for (int i = 0; i < mi.Length; i++) if (!mi[i].sep) return i; return 0; }

        /// <summary>
        /// Steps in direction dir, wrapping around and skipping separators. It tries at most n
        /// positions and returns from unchanged when every item is a separator.
        /// </summary>
        static int StepItem(MI[] items, int from, int dir)
        {
            int n = items.Length, f = from;
            for (int i = 0; i < n; i++) { f = ((f + dir) % n + n) % n; if (!items[f].sep) return f; }
            return from;
        }

        /// <summary>
        /// Keyboard and controller handling for an open menu: Up/Down move within the menu or
        /// submenu, Right enters a submenu or moves to the next menu, Left leaves the submenu or
        /// moves to the previous menu.
        /// </summary>
        void MenuCmd(Cmd c)
        {
            var items = menus[openMenu].items;
            // it is the focused item or null when nothing is focused; inSub is true only when a
            // submenu row is focused under an item that has one.
            MI it = menuFocus >= 0 && menuFocus < items.Length ? items[menuFocus] : null;
            bool inSub = subFocus >= 0 && it != null && it.sub != null;
            switch (c)
            {
                case Cmd.Up:
                    if (inSub) subFocus = StepItem(it.sub, subFocus, -1);
                    else menuFocus = StepItem(items, menuFocus < 0 ? 0 : menuFocus, -1);
                    break;
                case Cmd.Down:
                    if (inSub) subFocus = StepItem(it.sub, subFocus, 1);
                    else menuFocus = StepItem(items, menuFocus < 0 ? items.Length - 1 : menuFocus, 1);
                    break;
                case Cmd.Right:
                    if (!inSub && it != null && it.sub != null) subFocus = 0;
                    else { openMenu = (openMenu + 1) % menus.Length; menuFocus = FirstItem(openMenu); subFocus = -1; }
                    break;
                case Cmd.Left:
                    if (inSub) subFocus = -1;
                    else { openMenu = (openMenu + menus.Length - 1) % menus.Length; menuFocus = FirstItem(openMenu); subFocus = -1; }
                    break;
                case Cmd.Activate:
                case Cmd.Mark:
                    // Activate runs a submenu row, opens a submenu that isn't open yet, or runs a
                    // plain item.
                    if (inSub) Run(it.sub[subFocus]);
                    else if (it != null && it.sub != null) subFocus = 0;
                    else if (it != null) Run(it);
                    break;
                case Cmd.Cancel:
                    // Cancel backs out one level: from a submenu to its parent, otherwise it
                    // closes the menu.
                    if (inSub) subFocus = -1; else CloseMenu();
                    break;
                case Cmd.Menu: CloseMenu(); break;
            }
        }

        /// <summary>
        /// The menu closes before the action runs, so an action that opens a dialog or another menu
        /// isn't undone afterward.
        /// </summary>
        void Run(MI it)
        {
            CloseMenu();
            if (it.act != null) it.act();
        }

        void CloseMenu() { openMenu = -1; menuFocus = -1; subFocus = -1; }

        /// <summary>
        /// Function keys work only with no dialog open. F10 opens the first menu or closes an open
        /// one, and all other keys become the shared commands.
        /// </summary>
        void HandleKey(Event e)
        {
            switch (e.keyCode)
            {
                case KeyCode.F1: if (Top == Dlg.None) Open(Dlg.Help); break;
                case KeyCode.F2: if (Top == Dlg.None) RequestNewGame(); break;
                case KeyCode.F4: if (Top == Dlg.None) OpenStats(); break;
                case KeyCode.F5: if (Top == Dlg.None) OpenOptions(); break;
                case KeyCode.F7: if (Top == Dlg.None) OpenAppearance(); break;
                case KeyCode.F10: if (Top == Dlg.None) { if (openMenu >= 0) CloseMenu(); else HandleCmd(Cmd.Menu); } break;
                case KeyCode.UpArrow: HandleCmd(Cmd.Up); break;
                case KeyCode.DownArrow: HandleCmd(Cmd.Down); break;
                case KeyCode.LeftArrow: HandleCmd(Cmd.Left); break;
                case KeyCode.RightArrow: HandleCmd(Cmd.Right); break;
                // Tab moves forward through widgets and Shift+Tab backward, the same as Down and
                // Up.
                case KeyCode.Tab: HandleCmd(e.shift ? Cmd.Up : Cmd.Down); break;
                case KeyCode.Return:
                case KeyCode.KeypadEnter: HandleCmd(Cmd.Activate); break;
                case KeyCode.Space: HandleCmd(Cmd.Mark); break;
                case KeyCode.Escape: HandleCmd(Cmd.Cancel); break;
            }
        }

        // ---------------------------------------------------------------- screenshot

        IEnumerator Capture()
        {
            // Waits for the end of the frame so the capture includes that frame's OnGUI drawing.
            yield return new WaitForEndOfFrame();
            try
            {
                var tex = ScreenCapture.CaptureScreenshotAsTexture();
                // Creates the target folder when the path names one; any error is logged and the
                // app still quits.
                string dir = Path.GetDirectoryName(Path.GetFullPath(screenshotPath));
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.WriteAllBytes(screenshotPath, tex.EncodeToPNG());
            }
            catch (Exception e) { Debug.LogError("Screenshot failed: " + e); }
            // allowQuit lets Application.Quit through OnWantsToQuit without a dialog.
            allowQuit = true;
            Application.Quit();
        }

        // ---------------------------------------------------------------- self-test

        IEnumerator SelfTest()
        {
            // Plays a short scripted Beginner game with a fixed seed through the same command path
            // as real input, checks movement, the first reveal, flagging, the clock and HUD, and a
            // forced win, then writes the results as JSON and quits.
            var steps = new List<string>();
            fixedSeed = 20261210;
            settings.difficulty = 0;
            NewGame();
            // Ten frames let OnGUI lay out the board before any input.
            for (int i = 0; i < 10; i++) yield return null;

            // Selection movement by keyboard
            int sx = selX, sy = selY;
            // From the 9×9 centre (4, 4), Right, Right, Down should end on (6, 5).
            HandleCmd(Cmd.Right); HandleCmd(Cmd.Right); HandleCmd(Cmd.Down);
            yield return null;
            bool moved = selX == sx + 2 && selY == sy + 1;
            steps.Add(Step("move", moved, "selection moved from (" + sx + "," + sy + ") to (" + selX + "," + selY + ") with Right, Right, Down"));

            // Activate reveals the selected tile. The step expects a 3×3 safe start, so at least 9
            // opened tiles, no loss, and phase Playing.
            HandleCmd(Cmd.Activate);
            yield return null;
            int safe = board.Revealed;
            bool opened = phase == Phase.Playing && !board.Lost && safe >= 9;
            // Plant a flag on a hidden tile using the keyboard
            int fx = -1, fy = -1;
            // break leaves only the inner loop; the outer condition fx < 0 then ends the scan at
            // the first hidden tile in row-major order.
            for (int y = 0; y < board.H && fx < 0; y++)
                for (int x = 0; x < board.W; x++)
                    if (board.State[x, y] == Tile.Hidden) { fx = x; fy = y; break; }
            bool flagged = false;
            if (fx >= 0)
            {
                while (selX > fx) HandleCmd(Cmd.Left);
                while (selX < fx) HandleCmd(Cmd.Right);
                while (selY > fy) HandleCmd(Cmd.Up);
                while (selY < fy) HandleCmd(Cmd.Down);
                HandleCmd(Cmd.Mark);
                // Flags == 1 also proves that no earlier step had planted a flag.
                flagged = board.State[fx, fy] == Tile.Flag && board.Flags == 1;
            }
            steps.Add(Step("act", opened && flagged, "first reveal opened " + safe + " tiles without a mine (3x3 safe start); flag planted at (" + fx + "," + fy + "): " + flagged));

            // The timer must advance while no dialog is open, and the HUD must show it
            float t0 = elapsed;
            // After 1.2 real seconds the clock must have moved at least one second, since no
            // dialog is open.
            yield return new WaitForSecondsRealtime(1.2f);
            bool ticking = elapsed - t0 >= 1f;
            int before = frameCount;
            // Three frames make sure at least one Repaint has drawn the HUD with current values;
            // the texts must match MinesLeft's count and the floored clock.
            yield return null; yield return null; yield return null;
            bool hudDrawn = hudDrawnFrame > before, hudOk = hudDrawn && hudMinesText == (board.Mines - board.Flags).ToString()
                && hudTimeText == Mathf.FloorToInt(elapsed).ToString();
            steps.Add(Step("hud", hudOk && ticking, "time shows " + hudTimeText + " s (ticking: " + ticking + "), mines left shows " + hudMinesText + " (expected " + (board.Mines - board.Flags) + "), drawn: " + hudDrawn));

            // Force a win
            DebugWin();
            yield return null;
            steps.Add(Step("win", phase == Phase.Won && board.Won && board.MinesLeft == 0, "board cleared, every mine flagged, phase " + phase));

            var sb = new StringBuilder();
            // The report is built by hand as {"version": 1, "steps": [...]}, with one object per
            // step from Step.
            sb.Append("{\"version\": 1, \"steps\": [").Append(string.Join(", ", steps)).Append("]}");
            try
            {
                string dir = Path.GetDirectoryName(Path.GetFullPath(selfTestPath));
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.WriteAllText(selfTestPath, sb.ToString());
            }
            catch (Exception e) { Debug.LogError("Self-test write failed: " + e); }
            allowQuit = true;
            Application.Quit();
        }

        /// <summary>
        /// Escapes backslashes first, then double quotes, so the detail text can sit inside a JSON
        /// string.
        /// </summary>
        static string Step(string name, bool ok, string detail)
        {
            return "{\"step\": \"" + name + "\", \"passed\": " + (ok ? "true" : "false") + ", \"detail\": \"" + detail.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"}";
        }

        // =================================================================== GUI

        void OnGUI()
        {
            // Theme styles are rebuilt (or checked) on each GUI pass before anything is drawn.
            Theme.BuildStyles();
            // The scale follows the display's DPI relative to 96 but never goes beyond what a
            // 640×560 layout allows, clamped to 0.75–3. At 1920×1080 and 96 DPI: min(1, 1.93, 3) =
            // 1; at 144 DPI it is 1.5. Screen.dpi of 0 counts as 96.
            float dpi = Screen.dpi > 0f ? Screen.dpi / 96f : 1f;
            scale = Mathf.Clamp(Mathf.Min(dpi, Mathf.Min(Screen.height / 560f, Screen.width / 640f)), 0.75f, 3f);
            GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f));
            // Every later rectangle is in these units, and GUI.matrix maps them to pixels.
            vw = Screen.width / scale; vh = Screen.height / scale;

            Event ev = Event.current;
            // Ctrl is sampled from every event, so the cheat peek follows the key without a
            // separate key handler.
            keyboardCtrl = ev.control;
            // Key presses are handled and used here, before any widget sees them, so arrow keys
            // and Enter don't also drive built-in GUI controls.
            if (ev.type == EventType.KeyDown && ev.keyCode != KeyCode.None)
            {
                HandleKey(ev);
                ev.Use();
            }

            // The board accepts the mouse only when no dialog, menu or scheduled result dialog is
            // present.
            bool play = Top == Dlg.None && openMenu < 0 && pendingDlg == Dlg.None;
            // The tip's close button may lie over the board, and the board would use its click.
            if (play && ev.isMouse && ev.mousePosition.y > MenuH && !(Time.unscaledTime <= tipUntil && tipClose.Contains(ev.mousePosition))) BoardMouse(ev);
            // rawType still reports a release that has already been filtered or used, so buttons
            // held when a dialog or menu appeared don't stay down.
            if (!play && ev.rawType == EventType.MouseUp) { leftDown = rightDown = middleDown = chordMode = false; }

            // Drawing order is stacking order: board, HUD, tip and menu bar first, then the
            // dialog, with the dropdown last so it lies over everything.
            GUI.DrawTexture(new Rect(0f, 0f, vw, vh), Pal.bg);
            DrawBoard();
            DrawHud();
            DrawTip();
            DrawMenuBar();
            if (Top != Dlg.None) DrawDialog();
            DrawMenuDropdown();
        }

        // ------------------------------------------------------------ board layout

        void BoardRect(out Rect r, out float tile)
        {
            // Fits square tiles between the menu bar and the HUD, floored and clamped to 10–64
            // units, and centres the board. At 640×560 a 9×9 board gets min(600/9, 438/9) ≈ 48.7,
            // so 48-unit tiles, and a 432-unit board at (104, 49).
            float top = MenuH + 14f, bottom = vh - HudH - 10f;
            float w = vw - 40f, h = bottom - top;
            tile = Mathf.Floor(Mathf.Clamp(Mathf.Min(w / board.W, h / board.H), 10f, 64f));
            float bw = tile * board.W, bh = tile * board.H;
            r = new Rect(Mathf.Round((vw - bw) / 2f), Mathf.Round(top + (h - bh) / 2f), bw, bh);
        }

        /// <summary>
        /// Turns a point into tile coordinates; outside the board both are -1.
        /// </summary>
        bool TileAt(Vector2 p, out int tx, out int ty)
        {
            tx = ty = -1;
            Rect r; float tile;
            BoardRect(out r, out tile);
            if (!r.Contains(p)) return false;
            tx = Mathf.FloorToInt((p.x - r.x) / tile);
            ty = Mathf.FloorToInt((p.y - r.y) / tile);
            // In catches a point on the far edge that rounds to W or H.
            return board.In(tx, ty);
        }

        // ------------------------------------------------------------ mouse

        void BoardMouse(Event e)
        {
            int tx, ty;
            bool on = TileAt(e.mousePosition, out tx, out ty);
            // Moves with a delta under 0.1 units don't count, so a still mouse doesn't take
            // keyboard mode away. In mouse mode the selection follows the hover tile.
            if (e.type == EventType.MouseMove || e.type == EventType.MouseDrag)
            {
                if (e.delta.sqrMagnitude > 0.01f) kbMode = false;
                hoverX = on ? tx : -1; hoverY = on ? ty : -1;
                if (on && !kbMode) { selX = tx; selY = ty; }
            }
            else if (e.type == EventType.MouseDown)
            {
                // A click always switches to mouse mode and moves the selection to the clicked
                // tile.
                kbMode = false;
                hoverX = on ? tx : -1; hoverY = on ? ty : -1;
                if (on) { selX = tx; selY = ty; }
                if (e.button == 0)
                {
                    leftDown = true;
                    // Left with right held, or with Shift, starts a chord that runs on release.
                    if (rightDown || e.shift) { chordMode = true; chordDone = false; }
                }
                else if (e.button == 1)
                {
                    rightDown = true;
                    if (leftDown) { chordMode = true; chordDone = false; }
                    else if (on) MarkAt(tx, ty);
                }
                else if (e.button == 2)
                {
                    // The middle button always starts a chord.
                    middleDown = true; chordMode = true; chordDone = false;
                }
                // The press is used so no other control reacts to it.
                e.Use();
            }
            else if (e.type == EventType.MouseUp)
            {
                if (e.button == 0)
                {
                    bool was = leftDown;
                    leftDown = false;
                    // In a chord, the first release runs ChordAt once and the other releases only
                    // clear their buttons. A plain left release opens the tile, or chords on a
                    // double-click over an opened tile.
                    if (chordMode) { if (!chordDone && on) ChordAt(tx, ty); chordDone = true; }
                    else if (was && on)
                    {
                        if (e.clickCount >= 2 && board.State[tx, ty] == Tile.Revealed) ChordAt(tx, ty);
                        else RevealAt(tx, ty);
                    }
                }
                else if (e.button == 1)
                {
                    rightDown = false;
                    // Releasing right first also completes a pending chord.
                    if (chordMode && !chordDone && on) { ChordAt(tx, ty); chordDone = true; }
                }
                else if (e.button == 2)
                {
                    middleDown = false;
                    if (chordMode && !chordDone && on) ChordAt(tx, ty);
                    // A middle release ends the chord even when it was released off the board.
                    chordDone = true;
                }
                // Chord mode lasts until every button is up, so releasing the second button
                // doesn't start a new action.
                if (!leftDown && !rightDown && !middleDown) chordMode = false;
                e.Use();
            }
        }

        // ------------------------------------------------------------ board drawing

        void DrawBoard()
        {
            // Draws every tile for its state, then the reveal and explosion animations, hover and
            // press shading, the bad-chord tint, the cheat peek, and finally the keyboard
            // selection outline.
            Rect r; float tile;
            BoardRect(out r, out tile);
            Palette P = Pal;
            float now = Time.unscaledTime;
            // Gap between tiles, about 7% of the tile and at least 1 unit: 3 units for 48-unit
            // tiles.
            float gap = Mathf.Max(1f, Mathf.Round(tile * 0.07f));

            // Board frame
            GUI.Box(new Rect(r.x - 10f, r.y - 10f, r.width + 20f, r.height + 20f), GUIContent.none, PanelStyle());

            // Hover and press shading only show while the board is playable.
            bool play = Top == Dlg.None && openMenu < 0 && !board.Over;
            // Numbers scale with the tile: 48 × 0.58 = 27.84, so 28 pt.
            Theme.Number.fontSize = Mathf.Max(8, Mathf.RoundToInt(tile * 0.58f));

            for (int y = 0; y < board.H; y++)
                for (int x = 0; x < board.W; x++)
                {
                    // Each tile is inset by half the gap on every side.
                    Rect tr = new Rect(r.x + x * tile + gap / 2f, r.y + y * tile + gap / 2f, tile - gap, tile - gap);
                    Tile st = board.State[x, y];
                    bool mine = board.Mine[x, y];

                    if (st == Tile.Revealed)
                    {
                        // The tile that caused the loss is tinted red and keeps its flash.
                        bool bang = board.Lost && x == board.TripX && y == board.TripY;
                        if (bang) GUI.color = new Color(1f, 0.35f, 0.4f);
                        GUI.DrawTexture(tr, P.tileRevealed);
                        GUI.color = Color.white;
                        if (mine) DrawIcon(tr, ThingIcon, 0.78f);
                        else if (board.Adj[x, y] > 0) DrawNumber(tr, board.Adj[x, y]);
                        if (bang) DrawFlash(tr, now - explodeAt[x, y]);
                        // During the flip the hidden texture is drawn over the opened tile. It is
                        // fully covered until its delay has passed, then fades and shrinks to 75%
                        // over 0.18 s. A time of 0 means the tile opened without animation.
                        float born = revealAt[x, y];
                        if (born > 0f && now < born + 0.18f)
                        {
                            float a = now < born ? 1f : 1f - (now - born) / 0.18f;
                            float s = 1f - 0.25f * (1f - a);
                            GUI.color = new Color(1f, 1f, 1f, a);
                            GUI.DrawTexture(Scale(tr, s), P.tileHidden);
                            GUI.color = Color.white;
                        }
                    }
                    else
                    {
                        // After a loss, mines that were never hit detonate in turn
                        if (board.Lost && mine && st != Tile.Flag && now >= explodeAt[x, y])
                        {
                            GUI.DrawTexture(tr, P.tileRevealed);
                            DrawIcon(tr, ThingIcon, 0.78f);
                            DrawFlash(tr, now - explodeAt[x, y]);
                            continue;
                        }
                        // hot shades the hovered tile in mouse mode. press shades the 3×3 block
                        // under the cursor during a chord, or the single tile under a held left
                        // button; flags never look pressed.
                        bool hot = play && !kbMode && x == hoverX && y == hoverY;
                        bool press = false;
                        if (play && st != Tile.Flag && hoverX >= 0)
                        {
                            if (chordMode && Mathf.Abs(x - hoverX) <= 1 && Mathf.Abs(y - hoverY) <= 1) press = true;
                            else if (leftDown && !chordMode && x == hoverX && y == hoverY) press = true;
                        }
                        GUI.DrawTexture(tr, press ? P.tilePressed : hot ? P.tileHover : P.tileHidden);
                        // Show Mines draws each mine faintly on top of its hidden tile.
                        if (showMines && mine) { GUI.color = new Color(1f, 1f, 1f, 0.4f); DrawIcon(tr, ThingIcon, 0.6f); GUI.color = Color.white; }
                        if (st == Tile.Flag)
                        {
                            DrawIcon(tr, Theme.Flag, 0.78f);
                            // After a loss, a flag on a safe tile gets a cross.
                            if (board.Lost && !mine) DrawIcon(tr, Theme.Cross, 0.9f);
                        }
                        else if (st == Tile.Question) Shadowed(tr, "?", Color.white);
                    }
                    // Covers the unopened tiles of the bad-chord block with a red wash that fades
                    // as badUntil approaches.
                    if (badUntil > now && Mathf.Abs(x - badX) <= 1 && Mathf.Abs(y - badY) <= 1 && st != Tile.Revealed)
                    {
                        GUI.color = new Color(1f, 0.3f, 0.35f, 0.55f * (badUntil - now) / 0.35f);
                        GUI.DrawTexture(tr, Theme.White);
                        GUI.color = Color.white;
                    }
                    // Cheat keys: holding Ctrl reveals what is under the selection
                    if (cheatKeys && keyboardCtrl && x == selX && y == selY && st != Tile.Revealed)
                    {
                        GUI.color = mine ? new Color(1f, 0.2f, 0.25f, 0.6f) : new Color(0.3f, 1f, 0.5f, 0.45f);
                        GUI.DrawTexture(tr, Theme.White);
                        GUI.color = Color.white;
                    }
                }

            // The outline pulses between 0.5 and 1.0 alpha, only in keyboard mode with no dialog
            // or menu.
            if (kbMode && Top == Dlg.None && openMenu < 0)
            {
                Rect sel = new Rect(r.x + selX * tile - 3f, r.y + selY * tile - 3f, tile + 6f, tile + 6f);
                GUI.color = new Color(1f, 1f, 1f, 0.75f + 0.25f * Mathf.Sin(now * 6f));
                GUI.Box(sel, GUIContent.none, FocusStyle());
                GUI.color = Color.white;
            }
        }

        /// <summary>
        /// Scales a rectangle about its centre: a 40×40 rectangle at s = 0.5 becomes 20×20 with the
        /// same centre.
        /// </summary>
        static Rect Scale(Rect r, float s)
        {
            float w = r.width * s, h = r.height * s;
            return new Rect(r.center.x - w / 2f, r.center.y - h / 2f, w, h);
        }

        /// <summary>
        /// Keeps the texture's aspect ratio and alpha blending.
        /// </summary>
        void DrawIcon(Rect r, Texture2D tex, float size)
        {
            GUI.DrawTexture(Scale(r, size), tex, ScaleMode.ScaleToFit, true);
        }

        /// <summary>
        /// A flash lasts 0.45 s, growing from 1.2 to 2.8 times the tile while fading out. Negative
        /// age means its time hasn't come; with animations off nothing is drawn.
        /// </summary>
        void DrawFlash(Rect r, float age)
        {
            if (!settings.animations || age < 0f || age > 0.45f) return;
            float t = age / 0.45f;
            GUI.color = new Color(1f, 1f, 1f, 1f - t);
            GUI.DrawTexture(Scale(r, 1.2f + 1.6f * t), Theme.Flash);
            GUI.color = Color.white;
        }

        /// <summary>
        /// Theme.NumberColors is indexed by the count itself, so it must cover every value passed
        /// in (1–8 here).
        /// </summary>
        void DrawNumber(Rect r, int n)
        {
            Shadowed(r, n.ToString(), Theme.NumberColors[n]);
        }

        /// <summary>
        /// Draws a half-transparent black copy offset by (1, 1.5) and then the text in colour c.
        /// Both change the shared Theme.Number style, so its text colour is left at c afterward.
        /// </summary>
        void Shadowed(Rect r, string s, Color c)
        {
            var st = Theme.Number;
            st.normal.textColor = new Color(0f, 0f, 0f, 0.55f);
            GUI.Label(new Rect(r.x + 1f, r.y + 1.5f, r.width, r.height), s, st);
            st.normal.textColor = c;
            GUI.Label(r, s, st);
        }

        // ------------------------------------------------------------ styles

        GUIStyle FocusStyle()
        {
            // These getters build each style on first use and keep it; the border values set how
            // much of the texture stays unstretched at the edges.
            if (focusStyle == null)
            {
                focusStyle = new GUIStyle { border = new RectOffset(14, 14, 14, 14) }; focusStyle.normal.background = Theme.Focus;
            }
            return focusStyle;
        }
        GUIStyle PanelStyle()
        {
            if (panelStyle == null)
            {
                panelStyle = new GUIStyle { border = new RectOffset(18, 18, 18, 18) }; panelStyle.normal.background = Theme.Panel;
            }
            return panelStyle;
        }
        GUIStyle MenuPanelStyle()
        {
            if (menuPanelStyle == null)
            {
                menuPanelStyle = new GUIStyle { border = new RectOffset(12, 12, 12, 12) }; menuPanelStyle.normal.background = Theme.MenuPanel;
            }
            return menuPanelStyle;
        }
        GUIStyle HotStyle()
        {
            if (hotStyle == null)
            {
                hotStyle = new GUIStyle { border = new RectOffset(8, 8, 8, 8) }; hotStyle.normal.background = Theme.MenuHot;
            }
            return hotStyle;
        }
        GUIStyle PillStyle()
        {
            if (pillStyle == null)
            {
                pillStyle = new GUIStyle { border = new RectOffset(22, 22, 22, 22) }; pillStyle.normal.background = Theme.Pill;
            }
            return pillStyle;
        }
        GUIStyle CenterSmall()
        {
            // Copies of Theme label styles with a different alignment or wrapping, built once;
            // callers that change them, as DrawMenuBar does, change every use.
            if (centerSmall == null) centerSmall = new GUIStyle(Theme.LabelSmall) { alignment = TextAnchor.MiddleCenter, wordWrap = false };
            return centerSmall;
        }
        GUIStyle RightSmall()
        {
            if (rightSmall == null) rightSmall = new GUIStyle(Theme.LabelSmall) { alignment = TextAnchor.MiddleRight, wordWrap = false, padding = new RectOffset(0, 12, 0, 0) };
            return rightSmall;
        }
        GUIStyle LeftLabel()
        {
            if (leftLabel == null) leftLabel = new GUIStyle(Theme.Label) { alignment = TextAnchor.MiddleLeft, wordWrap = false };
            return leftLabel;
        }
        GUIStyle BoldNoWrap()
        {
            if (boldNoWrap == null) boldNoWrap = new GUIStyle(Theme.LabelBold) { wordWrap = false };
            return boldNoWrap;
        }
        GUIStyle CenterBold()
        {
            if (centerBold == null) centerBold = new GUIStyle(Theme.LabelBold) { alignment = TextAnchor.MiddleCenter };
            return centerBold;
        }
        GUIStyle WrapLabel()
        {
            if (wrapLabel == null) wrapLabel = new GUIStyle(Theme.Label) { wordWrap = true };
            return wrapLabel;
        }
        GUIStyle Gold()
        {
            // Gold text for the best-time line in the Won dialog.
            if (gold == null) { gold = new GUIStyle(Theme.Label); gold.normal.textColor = Theme.Hex("#FFD54F"); }
            return gold;
        }

        // ------------------------------------------------------------ HUD

        void DrawHud()
        {
            // Draws the clock pill on the left and the remaining count on the right, with a level
            // summary between them when there is room.
            float y = vh - HudH + 10f, h = HudH - 22f;

            // Clamp to the counters' three-digit range
            int secs = Mathf.Clamp(Mathf.FloorToInt(elapsed), -99, 999);
            hudTimeText = secs.ToString();
            // A won game shows 0 left; otherwise MinesLeft is shown within -99..999.
            int left = Mathf.Clamp(phase == Phase.Won ? 0 : board.MinesLeft, -99, 999);
            GUI.Box(new Rect(20f, y, 150f, h), GUIContent.none, PillStyle());
            GUI.DrawTexture(new Rect(32f, y + (h - 28f) / 2f, 28f, 28f), Theme.Clock, ScaleMode.ScaleToFit);
            GUI.Label(new Rect(70f, y, 90f, h), hudTimeText, Theme.Hud);

            hudMinesText = left.ToString();
            GUI.Box(new Rect(vw - 170f, y, 150f, h), GUIContent.none, PillStyle());
            GUI.DrawTexture(new Rect(vw - 158f, y + (h - 30f) / 2f, 30f, 30f), ThingIcon, ScaleMode.ScaleToFit);
            GUI.Label(new Rect(vw - 118f, y, 90f, h), hudMinesText, Theme.Hud);

            // The summary line only fits when the layout is wider than 520 units.
            if (vw > 520f)
            {
                string info = LevelNames[Mathf.Clamp(curDiff, 0, 3)] + "  ·  " + board.W + " × " + board.H + "  ·  " + board.Mines + " " + Thing + "s";
                GUI.Label(new Rect(180f, y, vw - 360f, h), info, CenterSmall());
            }
            // Recorded only on Repaint, the pass that actually draws, for SelfTest.
            if (Event.current.type == EventType.Repaint) hudDrawnFrame = frameCount;
        }

        // ------------------------------------------------------------ tips

        void DrawTip()
        {
            // Nothing is shown when there is no tip, it has expired, or a dialog is open.
            if (string.IsNullOrEmpty(tipText) || Time.unscaledTime > tipUntil || Top != Dlg.None) return;
            float w = Mathf.Min(580f, vw - 40f), h = 60f;
            Rect r = new Rect((vw - w) / 2f, vh - HudH - h - 6f, w, h);
            // Alpha is 1 until the last 0.6 s, then falls to 0: with 0.3 s left it is 0.5.
            float a = Mathf.Clamp01((tipUntil - Time.unscaledTime) / 0.6f);
            GUI.color = new Color(1f, 1f, 1f, a);
            GUI.Box(r, GUIContent.none, PanelStyle());
            GUI.Label(new Rect(r.x + 16f, r.y + 8f, w - 64f, 26f), tipText, Theme.Tip);
            GUI.Label(new Rect(r.x + 16f, r.y + 33f, w - 64f, 20f), "You can turn tips off in Options.", Theme.LabelSmall);
            Rect close = new Rect(r.xMax - 40f, r.y + 15f, 28f, 28f);
            // Stored for OnGUI's next event, which tests clicks against it before the board gets
            // them.
            tipClose = close;
            // Closing sets the expiry to 0 so the tip is gone from the next pass.
            if (GUI.Button(close, "×", Theme.ButtonStyle)) tipUntil = 0f;
            GUI.color = Color.white;
        }

        // ------------------------------------------------------------ menu bar

        void DrawMenuBar()
        {
            // Draws the menu headers left to right from their measured title widths and handles
            // opening by mouse.
            Event e = Event.current;
            GUI.DrawTexture(new Rect(0f, 0f, vw, MenuH), Theme.MenuBar);
            float x = 8f;
            for (int i = 0; i < menus.Length; i++)
            {
                var sz = Theme.MenuItem.CalcSize(new GUIContent(menus[i].title));
                Rect r = new Rect(x, 3f, sz.x + 4f, 26f);
                // Saved each pass because DrawMenuDropdown and its outside-click test depend on
                // it.
                menus[i].header = r;
                bool hot = r.Contains(e.mousePosition);
                // A header is highlighted when its menu is open, or under the mouse while no
                // dialog is open.
                if (openMenu == i || (hot && Top == Dlg.None)) GUI.Box(r, GUIContent.none, HotStyle());
                GUI.Label(r, menus[i].title, Theme.MenuItem);
                if (Top == Dlg.None)
                {
                    // A left click toggles that menu. Headers ignore the mouse while a dialog is
                    // open.
                    if (e.type == EventType.MouseDown && hot && e.button == 0)
                    {
                        if (openMenu == i) CloseMenu(); else { openMenu = i; menuFocus = -1; subFocus = -1; }
                        kbMode = false;
                        e.Use();
                    }
                    else if (e.type == EventType.MouseMove && hot && openMenu >= 0 && openMenu != i)
                    {
                        openMenu = i; menuFocus = -1; subFocus = -1;
                    }
                }
                x += r.width + 2f;
            }
            // Game name at the right
            GUI.DrawTexture(new Rect(vw - 180f, 5f, 22f, 22f), Theme.Logo, ScaleMode.ScaleToFit);
            var st = RightSmall();
            // The shared style is changed for this one label and restored afterward so other
            // RightSmall labels keep their look.
            Color c0 = st.normal.textColor; FontStyle f0 = st.fontStyle;
            st.normal.textColor = new Color(0.62f, 0.75f, 1f); st.fontStyle = FontStyle.Bold;
            GUI.Label(new Rect(vw - 146f, 0f, 140f, MenuH), "MINESWEEPER 3000", st);
            st.normal.textColor = c0; st.fontStyle = f0;
        }

        /// <summary>
        /// Draws the open dropdown under its header, handles hover and clicks on its rows and on a
        /// submenu, and closes the menu on a click anywhere else.
        /// </summary>
        void DrawMenuDropdown()
        {
            if (openMenu < 0) return;
            Event e = Event.current;
            Menu m = menus[openMenu];
            var items = m.items;
            float w = 280f, row = MenuH, sep = 10f;
            float h = 12f;
            // Height is 12 plus 32 per row and 10 per separator: the Game menu's 7 rows and 2
            // separators give 256.
            foreach (var it in items) h += it.sep ? sep : row;
            Rect panel = new Rect(m.header.x, MenuH, w, h);
            GUI.Box(panel, GUIContent.none, MenuPanelStyle());

            float y = panel.y + 6f;
            bool hereHot = panel.Contains(e.mousePosition);
            for (int i = 0; i < items.Length; i++)
            {
                var it = items[i];
                if (it.sep)
                {
                    GUI.color = new Color(1f, 1f, 1f, 0.12f);
                    GUI.DrawTexture(new Rect(panel.x + 10f, y + sep / 2f, w - 20f, 1f), Theme.White);
                    GUI.color = Color.white;
                    y += sep;
                    continue;
                }
                Rect r = new Rect(panel.x + 4f, y, w - 8f, row);
                bool hot = r.Contains(e.mousePosition);
                // Hover or press focuses a row; moving to a different row closes its submenu.
                if (hot && (e.type == EventType.MouseMove || e.type == EventType.MouseDown))
                { if (menuFocus != i) subFocus = -1; menuFocus = i; kbMode = false; }
                if (menuFocus == i) GUI.Box(r, GUIContent.none, HotStyle());
                // Unchecked items get matching padding so all labels line up.
                string mark = it.check != null && it.check() ? "✓  " : "     ";
                GUI.Label(r, mark + it.text, Theme.MenuItem);
                if (it.sub != null) GUI.Label(r, "›", RightSmall());
                else if (it.key != null) GUI.Label(r, it.key, RightSmall());
                // Items run on release, not on press; a row with a submenu only opens it.
                if (hot && e.type == EventType.MouseUp && e.button == 0 && it.sub == null)
                {
                    e.Use(); Run(it); return;
                }
                if (it.sub != null && menuFocus == i)
                {
                    // The submenu sits beside the dropdown, level with its parent row.
                    Rect pr = new Rect(panel.xMax - 4f, r.y - 6f, 220f, 12f + it.sub.Length * row);
                    GUI.Box(pr, GUIContent.none, MenuPanelStyle());
                    for (int s = 0; s < it.sub.Length; s++)
                    {
                        Rect sr = new Rect(pr.x + 4f, pr.y + 6f + s * row, pr.width - 8f, row);
                        bool sh = sr.Contains(e.mousePosition);
                        if (sh && e.type == EventType.MouseMove) subFocus = s;
                        if (subFocus == s || sh) GUI.Box(sr, GUIContent.none, HotStyle());
                        var sub = it.sub[s];
                        string sm = sub.check != null && sub.check() ? "✓  " : "     ";
                        GUI.Label(sr, sm + sub.text, Theme.MenuItem);
                        if (sh && e.type == EventType.MouseUp && e.button == 0)
                        { e.Use(); Run(sub); return; }
                    }
                    // The submenu counts as inside the menu for the outside-click test.
                    if (pr.Contains(e.mousePosition)) hereHot = true;
                }
                y += row;
            }

            // A press inside the dropdown or submenu is used; a press on any header is left for
            // DrawMenuBar's toggle; any other press closes the menu and is used.
            if (e.type == EventType.MouseDown)
            {
                if (hereHot) { e.Use(); return; }
                bool onHeader = false;
                foreach (Menu other in menus) if (other.header.Contains(e.mousePosition)) onHeader = true;
                if (!onHeader) { CloseMenu(); e.Use(); }
            }
        }

        // ------------------------------------------------------------ dialog frames

        Rect Frame(float w, float h, string title)
        {
            // Dims the whole screen, centres a panel no larger than the screen minus 20 units,
            // draws the title, and returns the content area below it.
            GUI.DrawTexture(new Rect(0f, 0f, vw, vh), Theme.Dim);
            w = Mathf.Min(w, vw - 20f); h = Mathf.Min(h, vh - 20f);
            Rect r = new Rect(Mathf.Round((vw - w) / 2f), Mathf.Round((vh - h) / 2f), w, h);
            GUI.Box(r, GUIContent.none, PanelStyle());
            GUI.Label(new Rect(r.x + 24f, r.y + 16f, w - 48f, 30f), title, Theme.Title);
            return new Rect(r.x + 24f, r.y + 58f, w - 48f, h - 74f);
        }

        /// <summary>
        /// fIndex restarts on every event, but focusIsStepper is rebuilt only on Repaint so the
        /// list holds exactly one entry per drawn widget.
        /// </summary>
        void BeginWidgets() { fIndex = 0; if (Event.current.type == EventType.Repaint) focusIsStepper.Clear(); }
        /// <summary>
        /// The widget count comes from the Repaint pass, and focus is pulled back to the last
        /// widget if it went past the end.
        /// </summary>
        void EndWidgets() { if (Event.current.type == EventType.Repaint) { focusCount = fIndex; if (focus >= focusCount && focusCount > 0) focus = focusCount - 1; } }
        /// <summary>
        /// Widgets get indices in drawing order, so a dialog must draw the same widgets in the same
        /// order on every pass.
        /// </summary>
        int NextId(bool stepper) { int id = fIndex++; if (Event.current.type == EventType.Repaint) focusIsStepper.Add(stepper); return id; }
        /// <summary>
        /// Focus rings are only drawn in keyboard mode.
        /// </summary>
        bool Focused(int id) { return kbMode && id == focus; }
        /// <summary>
        /// A keyboard activation is used once, on Repaint, by the focused widget, and is cleared so
        /// it can't fire twice.
        /// </summary>
        bool TakeActivate(int id)
        {
            if (id == focus && activate && Event.current.type == EventType.Repaint) { activate = false; return true; }
            return false;
        }
        void DrawFocus(Rect r) { GUI.Box(new Rect(r.x - 4f, r.y - 4f, r.width + 8f, r.height + 8f), GUIContent.none, FocusStyle()); }

        /// <summary>
        /// A button that fires on a click or on keyboard activation, takes focus, and plays a tick.
        /// </summary>
        bool Btn(Rect r, string text)
        {
            int id = NextId(false);
            bool hit = GUI.Button(r, text, Theme.ButtonStyle);
            if (Focused(id)) DrawFocus(r);
            if (TakeActivate(id)) hit = true;
            if (hit) { focus = id; sfx.Play(sfx.Tick, 1f); }
            return hit;
        }

        /// <summary>
        /// Returns the new value: flipped when clicked or activated, otherwise unchanged.
        /// </summary>
        bool Check(Rect r, bool v, string text)
        {
            int id = NextId(false);
            bool hit = GUI.Button(r, GUIContent.none, GUIStyle.none);
            Rect box = new Rect(r.x, r.y + (r.height - 22f) / 2f, 22f, 22f);
            GUI.Box(box, GUIContent.none, Theme.FieldStyle);
            if (v) { GUI.color = new Color(0.36f, 0.75f, 1f); GUI.DrawTexture(Scale(box, 0.55f), Theme.White); GUI.color = Color.white; }
            GUI.Label(new Rect(r.x + 32f, r.y, r.width - 32f, r.height), text, LeftLabel());
            if (Focused(id)) DrawFocus(r);
            if (TakeActivate(id)) hit = true;
            if (hit) { focus = id; return !v; }
            return v;
        }

        /// <summary>
        /// Returns true when chosen; the caller sets its own selection.
        /// </summary>
        bool Radio(Rect r, bool on, string text, string sub)
        {
            int id = NextId(false);
            bool hit = GUI.Button(r, GUIContent.none, GUIStyle.none);
            Rect c = new Rect(r.x, r.y + 3f, 22f, 22f);
            GUI.DrawTexture(c, Theme.Ring);
            if (on) GUI.DrawTexture(Scale(c, 0.55f), Theme.Dot);
            GUI.Label(new Rect(r.x + 32f, r.y + 2f, r.width - 32f, 24f), text, BoldNoWrap());
            if (!string.IsNullOrEmpty(sub)) GUI.Label(new Rect(r.x + 32f, r.y + 24f, r.width - 32f, 20f), sub, Theme.LabelSmall);
            if (Focused(id)) DrawFocus(r);
            if (TakeActivate(id)) hit = true;
            if (hit) focus = id;
            return hit;
        }

        /// <summary>
        /// Returns the value clamped to min..max. The − and + buttons and keyboard Left/Right
        /// change it by one and only when enabled: at 10 with a minimum of 10, − gives 9, which
        /// comes back as 10.
        /// </summary>
        int Stepper(Rect r, string label, int v, int min, int max, bool enabled)
        {
            int id = NextId(true);
            bool was = GUI.enabled;
            GUI.enabled = enabled;
            GUI.Label(new Rect(r.x, r.y, r.width - 130f, r.height), label, LeftLabel());
            float bx = r.xMax - 128f;
            if (GUI.Button(new Rect(bx, r.y + 2f, 30f, r.height - 4f), "−", Theme.ButtonStyle)) { v--; focus = id; }
            GUI.Box(new Rect(bx + 34f, r.y + 2f, 58f, r.height - 4f), v.ToString(), Theme.FieldStyle);
            if (GUI.Button(new Rect(bx + 96f, r.y + 2f, 30f, r.height - 4f), "+", Theme.ButtonStyle)) { v++; focus = id; }
            GUI.enabled = was;
            if (Focused(id)) DrawFocus(r);
            // adjust is used up on Repaint whether or not the stepper is enabled.
            if (id == focus && adjust != 0 && Event.current.type == EventType.Repaint)
            {
                if (enabled) v += adjust;
                adjust = 0;
            }
            // Activation on a stepper does nothing but is still consumed.
            TakeActivate(id);
            return Mathf.Clamp(v, min, max);
        }

        /// <summary>Appearance card: preview + title, selectable like a radio button.</summary>
        bool Card(Rect r, bool on, string title, Action preview)
        {
            // preview draws the card's contents between the frame and the title; the highlight
            // frame marks the chosen card.
            int id = NextId(false);
            bool hit = GUI.Button(r, GUIContent.none, GUIStyle.none);
            GUI.Box(r, GUIContent.none, Theme.FieldStyle);
            preview();
            GUI.Label(new Rect(r.x, r.yMax - 34f, r.width, 28f), title, CenterBold());
            if (on) { GUI.color = new Color(0.36f, 0.75f, 1f); GUI.Box(new Rect(r.x - 2f, r.y - 2f, r.width + 4f, r.height + 4f), GUIContent.none, FocusStyle()); GUI.color = Color.white; }
            if (Focused(id)) DrawFocus(r);
            if (TakeActivate(id)) hit = true;
            if (hit) focus = id;
            return hit;
        }

        // ============================================================ Dialogs

        void DrawDialog()
        {
            // Only the top dialog is drawn, between BeginWidgets and EndWidgets, so focus counting
            // covers just that dialog.
            BeginWidgets();
            switch (Top)
            {
                case Dlg.SelectDifficulty: DlgSelectDifficulty(); break;
                case Dlg.Options: DlgOptions(); break;
                case Dlg.Stats: DlgStats(); break;
                case Dlg.ResetStats: DlgResetStats(); break;
                case Dlg.Appearance: DlgAppearance(); break;
                case Dlg.Won: DlgWon(); break;
                case Dlg.Lost: DlgLost(); break;
                case Dlg.NewGame: DlgNewGame(); break;
                case Dlg.Exit: DlgExit(); break;
                case Dlg.SavedGame: DlgSavedGame(); break;
                case Dlg.ChangedSettings: DlgChanged(); break;
                case Dlg.Help: DlgHelp(); break;
                case Dlg.About: DlgAbout(); break;
                case Dlg.TestText: DlgTestText(); break;
            }
            EndWidgets();
        }

        /// <summary>
        /// First-run prompt: a choice saves the level, clears firstPlay, and starts a game of that
        /// level.
        /// </summary>
        void DlgSelectDifficulty()
        {
            Rect r = Frame(480f, 340f, "Select difficulty");
            GUI.Label(new Rect(r.x, r.y, r.width, 24f), "Which difficulty would you like to play?", Theme.Label);
            string[] names = { "Beginner  —  10 " + Thing + "s, 9 × 9 grid",
                               "Intermediate  —  40 " + Thing + "s, 16 × 16 grid",
                               "Advanced  —  99 " + Thing + "s, 16 × 30 grid" };
            for (int i = 0; i < 3; i++)
            {
                if (Btn(new Rect(r.x + 20f, r.y + 40f + i * 56, r.width - 40f, 44f), names[i]))
                {
                    settings.difficulty = i; settings.firstPlay = false;
                    Persist.Save("settings.json", settings);
                    Close();
                    NewGame();
                    return;
                }
            }
            GUI.Label(new Rect(r.x, r.yMax - 24f, r.width, 22f), "You can change this later in Options (F5).", Theme.LabelSmall);
        }

        void DlgOptions()
        {
            // All edits go to optEdit; settings only change in ApplyOptions.
            Settings o = optEdit;
            Rect r = Frame(620f, 556f, "Options");

            GUI.Label(new Rect(r.x, r.y - 4f, 200f, 22f), "Difficulty", Theme.LabelBold);
            string[] dn = { "Beginner", "Intermediate", "Advanced" };
            string[] ds = { "10 " + Thing + "s · 9 × 9 tile grid", "40 " + Thing + "s · 16 × 16 tile grid", "99 " + Thing + "s · 16 × 30 tile grid" };
            for (int i = 0; i < 3; i++)
                if (Radio(new Rect(r.x + 6f, r.y + 24f + i * 54, 260f, 48f), o.difficulty == i, dn[i], ds[i])) o.difficulty = i;
            // Custom
            float cx = r.x + 290f;
            if (Radio(new Rect(cx, r.y + 24f, 270f, 28f), o.difficulty == 3, "Custom", null)) o.difficulty = 3;
            bool cust = o.difficulty == 3;
            // Height and width come first because the mine limit shown next depends on them; on
            // 9×9 it is 67.
            o.customHeight = Stepper(new Rect(cx + 6f, r.y + 60f, 270f, 34f), "Height (9–24)", o.customHeight, 9, 24, cust);
            o.customWidth = Stepper(new Rect(cx + 6f, r.y + 98f, 270f, 34f), "Width (9–30)", o.customWidth, 9, 30, cust);
            int maxM = MaxMines(o.customWidth, o.customHeight);
            // A mine count set earlier is clamped again when a smaller board lowers the limit.
            o.customMines = Stepper(new Rect(cx + 6f, r.y + 136f, 270f, 34f), (Flowers ? "Flowers" : "Mines") + " (10–" + maxM + ")", o.customMines, 10, maxM, cust);
            if (cust) GUI.Label(new Rect(cx + 6f, r.y + 174f, 270f, 40f), "The number of " + Thing + "s must be between 10 and " + maxM + " for this width and height.", Theme.LabelSmall);

            float yy = r.y + 220f;
            o.animations = Check(new Rect(r.x + 6f, yy, r.width - 12f, 30f), o.animations, "Display animations"); yy += 34f;
            o.sounds = Check(new Rect(r.x + 6f, yy, r.width - 12f, 30f), o.sounds, "Play sounds"); yy += 34f;
            o.tips = Check(new Rect(r.x + 6f, yy, r.width - 12f, 30f), o.tips, "Show tips"); yy += 34f;
            o.autoContinue = Check(new Rect(r.x + 6f, yy, r.width - 12f, 30f), o.autoContinue, "Always continue saved game"); yy += 34f;
            o.autoSave = Check(new Rect(r.x + 6f, yy, r.width - 12f, 30f), o.autoSave, "Always save game on exit"); yy += 34f;
            o.questionMarks = Check(new Rect(r.x + 6f, yy, r.width - 12f, 30f), o.questionMarks, "Allow question marks (on double right-click)");

            // Returns straight after OK because ApplyOptions may have replaced the top dialog.
            if (Btn(new Rect(r.xMax - 270f, r.yMax - 38f, 128f, 38f), "OK")) { ApplyOptions(); return; }
            if (Btn(new Rect(r.xMax - 130f, r.yMax - 38f, 128f, 38f), "Cancel")) Close();
        }

        /// <summary>
        /// Copies the draft into settings and decides whether the board must change.
        /// </summary>
        void ApplyOptions()
        {
            Settings o = optEdit;
            // A new game is needed when the level changes, or for Custom when its size or count
            // differs from the current board: Custom at 9×9 with 10 mines matches a Beginner
            // board's size and count but still needs one, because the level differs.
            bool needsNew = o.difficulty != curDiff ||
                (o.difficulty == 3 && (o.customWidth != board.W || o.customHeight != board.H || o.customMines != board.Mines));
            // Appearance has its own dialog
            o.gameStyle = settings.gameStyle; o.boardStyle = settings.boardStyle; o.randomArt = settings.randomArt;
            o.firstPlay = settings.firstPlay; o.prefersKeyboard = settings.prefersKeyboard;
            settings = o;
            Persist.Save("settings.json", settings);
            Close();
            if (needsNew)
            {
                // A game in progress isn't replaced without asking.
                if (phase == Phase.Playing) Open(Dlg.ChangedSettings);
                else NewGame();
            }
        }

        void DlgChanged()
        {
            Rect r = Frame(500f, 320f, "Changed game settings");
            GUI.Label(new Rect(r.x, r.y, r.width, 44f), "These settings won't apply to the game in progress. What do you want to do?", WrapLabel());
            // Close comes first while the phase is still Playing, so AbandonAsLoss counts the loss
            // before NewGame resets it.
            if (Btn(new Rect(r.x, r.y + 56f, r.width, 44f), "Quit and start a new game with the new settings"))
            { Close(); AbandonAsLoss(); NewGame(); return; }
            GUI.Label(new Rect(r.x + 8f, r.y + 102f, r.width, 20f), "This counts as a loss in your statistics.", Theme.LabelSmall);
            if (Btn(new Rect(r.x, r.y + 132f, r.width, 44f), "Finish this game")) { Close(); return; }
            GUI.Label(new Rect(r.x + 8f, r.y + 178f, r.width, 20f), "The new settings apply to your next game.", Theme.LabelSmall);
        }

        /// <summary>
        /// Shows the best times and counts for the level chosen with the radio buttons.
        /// </summary>
        void DlgStats()
        {
            Rect r = Frame(740f, 352f, "Minesweeper 3000 statistics");
            for (int i = 0; i < 3; i++)
                if (Radio(new Rect(r.x, r.y + i * 40, 170f, 32f), statsLevel == i, LevelNames[i], null)) statsLevel = i;

            LevelStats L = stats.levels[statsLevel];
            if (L.best == null) L.best = new List<BestTime>();
            Rect plate = new Rect(r.x + 190f, r.y - 4f, 240f, 224f);
            GUI.Box(plate, GUIContent.none, Theme.FieldStyle);
            GUI.Label(new Rect(plate.x + 14f, plate.y + 8f, 210f, 24f), "Best times", Theme.LabelBold);
            for (int i = 0; i < 5; i++)
            {
                string sec = i < L.best.Count ? L.best[i].seconds.ToString() : "—";
                string date = i < L.best.Count ? L.best[i].date : "--/--/--";
                GUI.Label(new Rect(plate.x + 14f, plate.y + 42f + i * 34, 60f, 26f), sec, Theme.Label);
                GUI.Label(new Rect(plate.x + 84f, plate.y + 44f + i * 34, 150f, 26f), date, Theme.LabelSmall);
            }

            float x = r.x + 452f, y = r.y;
            // Rounded: 7 wins of 9 games is 77.8, shown as 78%.
            int pct = L.played > 0 ? Mathf.RoundToInt(100f * L.won / L.played) : 0;
            // The streak is labelled with its kind and number, for example "3 wins" or "1 loss".
            string cur = L.streak == 0 ? "0" : L.streak + (L.streakIsWin ? (L.streak == 1 ? " win" : " wins") : (L.streak == 1 ? " loss" : " losses"));
            string[] lines = {
                "Games played: " + L.played,
                "Games won: " + L.won,
                "Win percentage: " + pct + "%",
                "Longest winning streak: " + L.longestWin,
                "Longest losing streak: " + L.longestLose,
                "Current streak: " + cur
            };
            for (int i = 0; i < lines.Length; i++)
                GUI.Label(new Rect(x, y + i * 32, r.xMax - x, 26f), lines[i], Theme.Label);

            if (Btn(new Rect(r.xMax - 270f, r.yMax - 38f, 128f, 38f), "Close")) { Close(); return; }
            // Reset opens a confirmation above this dialog, which is shown again after it closes.
            if (Btn(new Rect(r.xMax - 130f, r.yMax - 38f, 128f, 38f), "Reset")) Open(Dlg.ResetStats);
        }

        void DlgResetStats()
        {
            Rect r = Frame(460f, 210f, "Reset statistics");
            GUI.Label(new Rect(r.x, r.y, r.width, 44f), "Do you want to reset all your statistics to zero?", WrapLabel());
            // Yes replaces all statistics with new ones and saves them.
            if (Btn(new Rect(r.x, r.yMax - 40f, 150f, 38f), "Yes")) { stats = new Stats(); Persist.Save("stats.json", stats); Close(); return; }
            if (Btn(new Rect(r.x + 160f, r.yMax - 40f, 150f, 38f), "No")) Close();
        }

        /// <summary>
        /// Two rows of cards pick game style and board, plus the random-art box; OK copies the
        /// drafts to settings and saves.
        /// </summary>
        void DlgAppearance()
        {
            Rect r = Frame(660f, 500f, "Change appearance");
            GUI.Label(new Rect(r.x, r.y - 4f, 300f, 22f), "Select game style", Theme.LabelBold);
            string[] gn = { "Mines", "Blossoms" };
            for (int i = 0; i < 2; i++)
            {
                Rect cr = new Rect(r.x + i * 300, r.y + 24f, 280f, 130f);
                // Each lambda uses its own copy of the loop index.
                int style = i;
                if (Card(cr, appStyle == i, gn[i], () =>
                {
                    // The style cards use the board currently chosen below, so the preview matches
                    // the pending choice.
                    Palette P = Theme.Boards[appBoard];
                    for (int k = 0; k < 3; k++)
                    {
                        Rect rr = new Rect(cr.x + 44 + k * 64, cr.y + 20, 56, 56);
                        GUI.DrawTexture(rr, k == 1 ? P.tileRevealed : P.tileHidden);
                        if (k == 1) DrawIcon(rr, style == 0 ? Theme.Mine : Theme.Blossom, 0.78f);
                        if (k == 2) DrawIcon(rr, Theme.Flag, 0.78f);
                    }
                })) appStyle = i;
            }

            GUI.Label(new Rect(r.x, r.y + 170f, 300f, 22f), "Select board", Theme.LabelBold);
            for (int i = 0; i < Theme.Boards.Length; i++)
            {
                // One card per palette in Theme.Boards, 300 units apart.
                Rect cr = new Rect(r.x + i * 300, r.y + 198f, 280f, 130f);
                int boardStyle = i;
                if (Card(cr, appBoard == i, Theme.Boards[i].name, () =>
                {
                    Palette P = Theme.Boards[boardStyle];
                    GUI.DrawTexture(new Rect(cr.x + 10, cr.y + 10, cr.width - 20, 78), P.bg);
                    for (int k = 0; k < 4; k++)
                    {
                        Rect rr = new Rect(cr.x + 32 + k * 54, cr.y + 24, 48, 48);
                        GUI.DrawTexture(rr, k == 2 ? P.tileRevealed : P.tileHidden);
                        if (k == 2) DrawNumber(rr, 2);
                    }
                })) appBoard = i;
            }

            appRandom = Check(new Rect(r.x, r.y + 344f, r.width, 30f), appRandom, "Randomly choose game style and board");

            if (Btn(new Rect(r.xMax - 270f, r.yMax - 38f, 128f, 38f), "OK"))
            {
                settings.gameStyle = appStyle; settings.boardStyle = appBoard; settings.randomArt = appRandom;
                Persist.Save("settings.json", settings);
                Close();
                return;
            }
            if (Btn(new Rect(r.xMax - 130f, r.yMax - 38f, 128f, 38f), "Cancel")) Close();
        }

        /// <summary>
        /// "1 second", otherwise "N seconds".
        /// </summary>
        string Secs(int s) { return s + (s == 1 ? " second" : " seconds"); }

        /// <summary>
        /// The date is today's date at draw time; the lines below are for fixed levels only, which
        /// is also where RecordResult keeps statistics.
        /// </summary>
        void ResultLines(Rect r, float y)
        {
            float hw = r.width / 2f;
            GUI.Label(new Rect(r.x, y, hw, 26f), "Time: " + Secs(lastTime), Theme.Label);
            GUI.Label(new Rect(r.x + hw, y, hw, 26f), "Date: " + DateTime.Now.ToString("d"), Theme.Label);
            if (curDiff >= 0 && curDiff <= 2)
            {
                LevelStats L = stats.levels[curDiff];
                int pct = L.played > 0 ? Mathf.RoundToInt(100f * L.won / L.played) : 0;
                GUI.Label(new Rect(r.x, y + 28f, hw, 26f), L.best != null && L.best.Count > 0 ? "Best time: " + Secs(L.best[0].seconds) : "Best time: —", Theme.Label);
                GUI.Label(new Rect(r.x, y + 56f, hw, 26f), "Games played: " + L.played, Theme.Label);
                GUI.Label(new Rect(r.x, y + 84f, hw, 26f), "Games won: " + L.won, Theme.Label);
                GUI.Label(new Rect(r.x + hw, y + 84f, hw, 26f), "Percentage: " + pct + "%", Theme.Label);
            }
            else GUI.Label(new Rect(r.x, y + 28f, r.width, 26f), "Custom games aren't counted in your statistics.", Theme.LabelSmall);
        }

        void DlgWon()
        {
            Rect r = Frame(520f, 306f, "You won!");
            GUI.Label(new Rect(r.x, r.y, r.width, 26f), "Congratulations — every safe tile is clear!", Theme.LabelBold);
            // Only set when RecordResult put this win's record first.
            if (lastWinWasBest) GUI.Label(new Rect(r.x, r.y + 28f, r.width, 24f), "★ That's your fastest time for this difficulty!", Gold());
            ResultLines(r, r.y + 62f);
            // Play again starts a new game of the current settings; Exit saves settings and quits.
            if (Btn(new Rect(r.x, r.yMax - 40f, 140f, 38f), "Play again")) { CloseAll(); NewGame(); return; }
            if (Btn(new Rect(r.x + 150f, r.yMax - 40f, 110f, 38f), "Exit")) { CloseAll(); Quit(); return; }
        }

        void DlgLost()
        {
            Rect r = Frame(560f, 286f, "Game over");
            GUI.Label(new Rect(r.x, r.y, r.width, 26f), Flowers ? "You stepped into a flower bed. Better luck next time!" : "Boom! You hit a mine. Better luck next time!", Theme.LabelBold);
            ResultLines(r, r.y + 40f);
            if (Btn(new Rect(r.x, r.yMax - 40f, 150f, 38f), "Play again")) { CloseAll(); NewGame(); return; }
            // Restart rebuilds this board from its seed through NewGame(true).
            if (Btn(new Rect(r.x + 160f, r.yMax - 40f, 190f, 38f), "Restart this game")) { CloseAll(); NewGame(true); return; }
            if (Btn(new Rect(r.x + 360f, r.yMax - 40f, 100f, 38f), "Exit")) { CloseAll(); Quit(); return; }
        }

        void DlgNewGame()
        {
            Rect r = Frame(500f, 340f, "New game");
            GUI.Label(new Rect(r.x, r.y, r.width, 26f), "What do you want to do with the game in progress?", WrapLabel());
            // Both ways of giving up count as a loss first; restart keeps the layout.
            if (Btn(new Rect(r.x, r.y + 40f, r.width, 44f), "Quit and start a new game"))
            { Close(); AbandonAsLoss(); NewGame(); return; }
            GUI.Label(new Rect(r.x + 8f, r.y + 86f, r.width, 20f), "This counts as a loss in your statistics.", Theme.LabelSmall);
            if (Btn(new Rect(r.x, r.y + 114f, r.width, 44f), "Restart this game"))
            { Close(); AbandonAsLoss(); NewGame(true); return; }
            GUI.Label(new Rect(r.x + 8f, r.y + 160f, r.width, 20f), "This counts as a loss in your statistics.", Theme.LabelSmall);
            if (Btn(new Rect(r.x, r.y + 188f, r.width, 44f), "Keep playing")) Close();
        }

        void DlgExit()
        {
            Rect r = Frame(520f, 370f, "Exit game");
            GUI.Label(new Rect(r.x, r.y, r.width, 26f), "What do you want to do with the game in progress?", WrapLabel());
            if (Btn(new Rect(r.x, r.y + 40f, 240f, 40f), "Exit and save my game"))
            { Close(); SaveCurrent(); Quit(); return; }
            GUI.Label(new Rect(r.x + 8f, r.y + 82f, r.width, 20f), "This replaces any game you saved before.", Theme.LabelSmall);
            // Not saving counts the game as a loss before quitting.
            if (Btn(new Rect(r.x, r.y + 110f, 240f, 40f), "Exit and don't save")) { Close(); AbandonAsLoss(); Quit(); return; }
            GUI.Label(new Rect(r.x + 8f, r.y + 152f, r.width, 20f), "This counts as a loss in your statistics.", Theme.LabelSmall);
            if (Btn(new Rect(r.x, r.y + 180f, 240f, 40f), "Don't exit")) { Close(); return; }
            GUI.Label(new Rect(r.x, r.yMax - 20f, r.width, 20f), "You can skip this question with \"Always save game on exit\" in Options.", Theme.LabelSmall);
        }

        void DlgSavedGame()
        {
            Rect r = Frame(480f, 300f, "Saved game found");
            GUI.Label(new Rect(r.x, r.y, r.width, 26f), "Do you want to continue your saved game?", Theme.Label);
            if (Btn(new Rect(r.x, r.y + 44f, 150f, 40f), "Yes"))
            { Close(); if (!LoadSaved()) NewGame(); Persist.Save("settings.json", settings); return; }
            if (Btn(new Rect(r.x + 160f, r.y + 44f, 150f, 40f), "No"))
            { Persist.DeleteGame(); Close(); Persist.Save("settings.json", settings); return; }
            // The checkbox edits the live settings directly; it is only written to disk by Yes or
            // No.
            settings.autoContinue = Check(new Rect(r.x, r.y + 104f, r.width, 30f), settings.autoContinue, "Always continue saved game");
        }

        void DlgHelp()
        {
            Rect r = Frame(700f, 620f, "How to play");
            // The help text changes its wording with the game style.
            string legend = Flowers
                ? "Clear the field without stepping on a flower. Each number tells you how many flowers touch that tile."
                : "Clear the field without setting off a mine. Each number tells you how many mines touch that tile.";
            string txt = legend + "\n\n" +
                "<b>Mouse</b>\n" +
                "• Left-click a tile to reveal it. Your first click is always safe and opens an area.\n" +
                "• Right-click to plant a flag where you think a " + Thing + " is (right-click again for a question mark, if it's turned on in Options).\n" +
                "• Click both buttons, the middle button, Shift+click or double-click a number to clear around it once its flags are placed.\n\n" +
                "<b>Keyboard</b>\n" +
                "• Arrow keys move, Enter reveals (or clears around a number), Space plants a flag.\n" +
                "• F2 new game · F4 statistics · F5 options · F7 appearance · F1 help · F10 menu.\n\n" +
                "<b>Xbox or USB controller</b>\n" +
                "• D-pad or left stick move · A reveals · X flags · B or Back cancels · Start or Y opens the menu.\n" +
                "• Bumpers and triggers move left and right. The controller rumbles when you hit a " + Thing + ".";
            GUI.Label(new Rect(r.x, r.y, r.width, r.height - 50f), txt, WrapLabel());
            if (Btn(new Rect(r.xMax - 130f, r.yMax - 38f, 128f, 38f), "Close")) Close();
        }

        void DlgAbout()
        {
            // Shows the logo, AppName and Version with a short description.
            Rect r = Frame(480f, 330f, "About Minesweeper 3000");
            GUI.DrawTexture(new Rect(r.x, r.y, 84f, 84f), Theme.Logo, ScaleMode.ScaleToFit);
            GUI.Label(new Rect(r.x + 100f, r.y + 6f, r.width - 100f, 30f), AppName, Theme.Title);
            GUI.Label(new Rect(r.x + 100f, r.y + 40f, r.width - 100f, 24f), "Version " + Version, Theme.LabelSmall);
            GUI.Label(new Rect(r.x, r.y + 100f, r.width, 80f), "A fresh take on the classic tile-clearing logic puzzle, with three difficulty levels, custom boards, statistics and controller support.", WrapLabel());
            if (Btn(new Rect(r.xMax - 130f, r.yMax - 38f, 128f, 38f), "OK")) Close();
        }

        void DlgTestText()
        {
            Rect r = Frame(580f, 370f, "Test text");
            GUI.Label(new Rect(r.x, r.y, r.width, 30f), "Title — The quick brown fox jumps over the lazy dog.", Theme.Title);
            GUI.Label(new Rect(r.x, r.y + 40f, r.width, 24f), "Bold — The quick brown fox jumps over the lazy dog.", Theme.LabelBold);
            GUI.Label(new Rect(r.x, r.y + 68f, r.width, 24f), "Regular — 0123456789 ✓ × — · ★", Theme.Label);
            GUI.Label(new Rect(r.x, r.y + 96f, r.width, 24f), "Small — Mines remaining: " + board.MinesLeft + "   Time: " + Mathf.FloorToInt(elapsed), Theme.LabelSmall);
            // The font size set here holds only for this dialog, because DrawBoard sets it again
            // before drawing the board.
            Theme.Number.fontSize = 28;
            for (int i = 1; i <= 8; i++) DrawNumber(new Rect(r.x + (i - 1) * 54, r.y + 136f, 48f, 48f), i);
            if (Btn(new Rect(r.xMax - 130f, r.yMax - 38f, 128f, 38f), "OK")) Close();
        }
    }
}
