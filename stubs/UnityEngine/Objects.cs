// Stand-in for Unity's engine API (objects, behaviours, application): only what the game's
// scripts call. The state that Unity's player keeps lives in Engine, for stubs/Player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, DontSave = 52 }

    public class Object
    {
        public string name;
        public HideFlags hideFlags;

        public static T FindAnyObjectByType<T>() where T : Object
        {
            foreach (Component c in Engine.Components) if (c is T t) return t;
            return null;
        }
    }

    public class GameObject : Object
    {
        public GameObject(string name) { this.name = name; }

        /// <summary>Awake runs at once, as in Unity.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this, name = name };
            Engine.Components.Add(c);
            Engine.Call(c, "Awake");
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class Behaviour : Component { }

    public sealed class Coroutine
    {
        internal IEnumerator routine;
        internal object wait;
        internal int frame;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs to the first yield at once; the player resumes it from then on.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { routine = routine };
            if (Engine.Step(co)) Engine.Coroutines.Add(co);
            return co;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class WaitForSecondsRealtime
    {
        internal readonly float until;

        public WaitForSecondsRealtime(float time) { until = Time.unscaledTime + time; }
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { }
    }

    public static class Application
    {
        public static bool runInBackground;
        public static int targetFrameRate;
        public static event Func<bool> wantsToQuit;

        public static string persistentDataPath { get; internal set; }

        /// <summary>As in a Unity player, wantsToQuit may cancel the quit.</summary>
        public static void Quit()
        {
            if (wantsToQuit != null)
                foreach (Func<bool> f in wantsToQuit.GetInvocationList())
                    if (!f()) return;
            Engine.Quitting = true;
        }

        internal static void Reset() { wantsToQuit = null; runInBackground = false; targetFrameRate = -1; }
    }

    public static class QualitySettings
    {
        public static int vSyncCount;
    }

    public enum CameraClearFlags { SolidColor = 2 }

    public class Camera : Behaviour
    {
        public CameraClearFlags clearFlags;
        public Color backgroundColor;

        /// <summary>There is no scene, so there is no main camera.</summary>
        public static Camera main { get { return null; } }
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1024;
        public static int height { get; internal set; } = 768;
        public static float dpi { get { return 96f; } }
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
    }

    public static class Debug
    {
        public static void LogError(object message) { Console.Error.WriteLine(message); }
    }

    /// <summary>What Unity's player keeps between frames; stubs/Player drives it.</summary>
    internal static class Engine
    {
        internal static readonly List<Component> Components = new List<Component>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly HashSet<Component> Started = new HashSet<Component>();
        internal static TextWriter Out = Console.Out;
        internal static bool Quitting;
        internal static int Frame;

        internal static void Reset()
        {
            Components.Clear(); Coroutines.Clear(); Started.Clear();
            Quitting = false; Frame = 0;
            Time.unscaledTime = 0f; Time.unscaledDeltaTime = 0f;
            Application.Reset();
            GUI.Reset();
            InputSystem.Gamepad.Reset();
        }

        /// <summary>Calls a message such as Awake or Update by name, at any access level, as Unity does.</summary>
        internal static void Call(object target, string message)
        {
            MethodInfo m = target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            // Unity logs a script's exception and goes on with the frame.
            try { if (m != null) m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
        }

        /// <returns>false when the coroutine has finished</returns>
        internal static bool Step(Coroutine co)
        {
            co.frame = Frame;
            try { if (!co.routine.MoveNext()) return false; }
            catch (Exception e) { Debug.LogError(e); return false; }
            co.wait = co.routine.Current;
            return true;
        }
    }
}
