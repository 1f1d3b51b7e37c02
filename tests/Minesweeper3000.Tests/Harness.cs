using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

// The engine's state is static: one run at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Minesweeper3000.Tests
{
    /// <summary>Plays the game through the stand-in player, as a person would, with a data folder of its own.</summary>
    public sealed class Play : IDisposable
    {
        readonly string home = Path.Combine(Path.GetTempPath(), "ms3000-" + Guid.NewGuid().ToString("N"));

        public string DataPath { get { return Path.Combine(home, "unity3d", "DefaultCompany", "Minesweeper3000"); } }

        /// <summary>Runs the player in this process; the commands are read one a frame, so later ones may look at the game.</summary>
        public string Run(IEnumerable<string> commands, params string[] args)
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            var output = new StringWriter();
            Player.Program.Run(args.Length > 0 ? args : new[] { "-random-seed", "1" }, new Script(commands), output);
            return output.ToString();
        }

        /// <summary>Runs the player as its own process, for the game's command-line runs.</summary>
        public string Launch(string input, params string[] args)
        {
            var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardInput = true };
            psi.ArgumentList.Add(typeof(Player.Program).Assembly.Location);
            foreach (string a in args) psi.ArgumentList.Add(a);
            psi.Environment["XDG_CONFIG_HOME"] = home;
            using (Process p = Process.Start(psi))
            {
                p.StandardInput.Write(input);
                p.StandardInput.Close();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        /// <summary>Settings past the first-start question, as a player who has been here before has them.</summary>
        public void Seen(string settings = "") { Write("settings.json", "{\"firstPlay\":false" + settings + "}"); }

        public void Write(string file, string text)
        {
            Directory.CreateDirectory(DataPath);
            File.WriteAllText(Path.Combine(DataPath, file), text);
        }

        public string Read(string file)
        {
            string path = Path.Combine(DataPath, file);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public void Dispose() { if (Directory.Exists(home)) Directory.Delete(home, true); }

        // ---------------------------------------------------------------- the live game

        public static GameApp App { get { return UnityEngine.Object.FindAnyObjectByType<GameApp>(); } }

        public static T Field<T>(string name)
        {
            return (T)typeof(GameApp).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(App);
        }

        public static Board Live { get { return Field<Board>("board"); } }

        /// <summary>The screen pixel at the centre of a tile, from the game's own layout.</summary>
        public static string At(int x, int y)
        {
            var a = new object[2];
            typeof(GameApp).GetMethod("BoardRect", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(App, a);
            Rect r = (Rect)a[0];
            float tile = (float)a[1];
            return (int)(r.x + (x + 0.5f) * tile) + " " + (int)(r.y + (y + 0.5f) * tile);
        }

        /// <summary>The first tile that fits, row by row.</summary>
        public static (int x, int y) Find(Func<int, int, bool> fits)
        {
            Board b = Live;
            for (int y = 0; y < b.H; y++)
                for (int x = 0; x < b.W; x++)
                    if (fits(x, y)) return (x, y);
            return (-1, -1);
        }

        /// <summary>The centre of the button, box or label showing this text in the last frame.</summary>
        public static string On(string text)
        {
            foreach (GUI.Shown s in GUI.LastTexts)
                if (s.text.TrimStart(' ', '✓') == text) return (int)s.rect.center.x + " " + (int)s.rect.center.y;
            throw new InvalidOperationException("not shown: " + text);
        }

        sealed class Script : TextReader
        {
            readonly IEnumerator<string> next;

            // A person sees the first frame before the first command.
            public Script(IEnumerable<string> commands) { next = commands.Prepend("wait 0.02").GetEnumerator(); }

            public override string ReadLine() { return next.MoveNext() ? next.Current : null; }
        }
    }
}
