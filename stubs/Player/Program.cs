// Stand-in for Unity's player: what it does for this game and no more. It loads the game's
// assembly, runs its [RuntimeInitializeOnLoadMethod] methods, and runs frames of 1/60 s of
// simulated time, one input command a frame, until the game quits. There is no window: see
// README for the commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Player
{
    public static class Program
    {
        /// <summary>
        /// Every frame advances time by exactly this step, however much real time passes, unlike
        /// Unity's player, whose frame times follow the clock.
        /// </summary>
        const float Step = 1f / 60f;
        const int FramesAfterInput = 30 * 60;

        static Vector2 mouse;
        static readonly bool[] buttons = new bool[3];

        public static int Main(string[] args) { return Run(args, Console.In, Console.Out); }

        /// <summary>One run of the game, from a clean engine state; input may be replaced by --input FILE.</summary>
        public static int Run(string[] args, TextReader input, TextWriter output)
        {
            Engine.Reset();
            Engine.Out = output;
            Screen.width = IntArg(args, "-screen-width", 1024);
            Screen.height = IntArg(args, "-screen-height", 768);
            UnityEngine.Random.InitState(IntArg(args, "-random-seed", Environment.TickCount));
            string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            if (string.IsNullOrEmpty(config)) config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
            Application.persistentDataPath = Path.Combine(config, "unity3d", "DefaultCompany", "Minesweeper3000");
            mouse = new Vector2(-1f, -1f);
            Array.Clear(buttons);
            int at = Array.IndexOf(args, "--input");
            if (at >= 0 && at + 1 < args.Length) input = new StreamReader(args[at + 1]);

            foreach (Type t in Assembly.Load("Minesweeper3000").GetTypes())
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null) m.Invoke(null, null);

            string line;
            while (!Engine.Quitting && (line = input.ReadLine()) != null)
                Command(line.Trim(), output);
            for (int i = 0; i < FramesAfterInput && !Engine.Quitting; i++) Frame(new List<Event>());
            return 0;
        }

        static int IntArg(string[] args, string name, int otherwise)
        {
            int at = Array.IndexOf(args, name);
            return at >= 0 && at + 1 < args.Length ? int.Parse(args[at + 1], CultureInfo.InvariantCulture) : otherwise;
        }

        // ---------------------------------------------------------------- commands

        static void Command(string line, TextWriter output)
        {
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return;
            bool shift = w.Contains("shift"), ctrl = w.Contains("ctrl"), dbl = w.Contains("double");
            int button = w.Contains("right") ? 1 : w.Contains("middle") ? 2 : 0;
            var events = new List<Event>();
            KeyCode key;
            switch (w[0])
            {
                case "key" when w.Length > 1 && Enum.TryParse(w[1], out key):
                    events.Add(new Event { type = EventType.KeyDown, keyCode = key, shift = shift, control = ctrl, pixelPosition = mouse });
                    events.Add(new Event { type = EventType.KeyUp, keyCode = key, shift = shift, control = ctrl, pixelPosition = mouse });
                    break;
                case "click" when w.Length > 2:
                    events.Add(Mouse(EventType.MouseDown, w, button, shift, dbl));
                    events.Add(Mouse(EventType.MouseUp, w, button, shift, dbl));
                    break;
                case "down" when w.Length > 2: events.Add(Mouse(EventType.MouseDown, w, button, shift, false)); break;
                case "up" when w.Length > 2: events.Add(Mouse(EventType.MouseUp, w, button, shift, false)); break;
                case "move" when w.Length > 2:
                    events.Add(Mouse(buttons.Any(b => b) ? EventType.MouseDrag : EventType.MouseMove, w, 0, shift, false));
                    break;
                case "pad" when w.Length > 1:
                    if (!Gamepad.all[0].Press(w[1])) { Console.Error.WriteLine("unknown control: " + w[1]); return; }
                    break;
                case "wait" when w.Length > 1:
                    int frames = (int)Math.Round(double.Parse(w[1], CultureInfo.InvariantCulture) * 60);
                    for (int i = 0; i < frames && !Engine.Quitting; i++) Frame(events);
                    return;
                case "close": Application.Quit(); break;
                case "text": case "shot": break;
                default: Console.Error.WriteLine("unknown command: " + line); return;
            }
            Frame(events);
            Gamepad.all[0].Release();
            if (w[0] == "text")
                foreach (GUI.Shown s in GUI.LastTexts)
                    output.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3} {4} {5}", s.kind,
                        Math.Round(s.rect.x), Math.Round(s.rect.y), Math.Round(s.rect.width), Math.Round(s.rect.height), s.text.Replace("\n", "\\n")));
            if (w[0] == "shot" && w.Length > 1)
            {
                string dir = Path.GetDirectoryName(Path.GetFullPath(w[1]));
                Directory.CreateDirectory(dir);
                File.WriteAllBytes(w[1], ScreenCapture.CaptureScreenshotAsTexture().EncodeToPNG());
            }
        }

        /// <summary>A mouse event at pixel (X, Y) of the command; the pointer moves there.</summary>
        static Event Mouse(EventType type, string[] w, int button, bool shift, bool dbl)
        {
            var to = new Vector2(float.Parse(w[1], CultureInfo.InvariantCulture), float.Parse(w[2], CultureInfo.InvariantCulture));
            var e = new Event { type = type, button = button, shift = shift, clickCount = dbl ? 2 : 1, pixelPosition = to, pixelDelta = to - mouse };
            mouse = to;
            if (type == EventType.MouseDown) buttons[button] = true;
            if (type == EventType.MouseUp) buttons[button] = false;
            return e;
        }

        // ---------------------------------------------------------------- frames

        /// <summary>One frame, in Unity's order: Start, Update, coroutines, OnGUI for each event and Repaint, end of frame.</summary>
        static void Frame(List<Event> events)
        {
            Engine.Frame++;
            Time.unscaledDeltaTime = Step;
            Time.unscaledTime += Step;
            foreach (Component c in Engine.Components.ToArray())
                if (Engine.Started.Add(c)) Engine.Call(c, "Start");
            foreach (Component c in Engine.Components.ToArray()) Engine.Call(c, "Update");
            Resume(co => !(co.wait is WaitForEndOfFrame) && co.frame < Engine.Frame
                && !(co.wait is WaitForSecondsRealtime w && Time.unscaledTime < w.until));

            // Only the command's events and one Repaint reach OnGUI; Unity's player also sends a
            // Layout event before each of them, which this stub never does.
            var passes = new List<Event>(events) { new Event { type = EventType.Repaint, pixelPosition = mouse } };
            foreach (Event e in passes)
            {
                e.rawType = e.type;
                foreach (Component c in Engine.Components.ToArray())
                {
                    GUI.BeginPass(e);
                    Engine.Call(c, "OnGUI");
                }
                // A release that no control took lets go of the pressed one, so it can't stay stuck.
                if (e.rawType == EventType.MouseUp) GUI.HotControl = 0;
            }
            GUI.EndFrame();
            Resume(co => co.wait is WaitForEndOfFrame);
        }

        static void Resume(Func<UnityEngine.Coroutine, bool> due)
        {
            foreach (UnityEngine.Coroutine co in Engine.Coroutines.ToArray())
                if (due(co) && !Engine.Step(co)) Engine.Coroutines.Remove(co);
        }
    }
}
