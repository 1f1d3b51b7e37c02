// Stand-in for Unity's Input System: only what the game's scripts call. The player has one pad;
// its `pad CONTROL` command presses a control for one frame, and each change of the motors is
// printed as `rumble LOW HIGH`.
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        public bool wasPressedThisFrame { get; internal set; }
    }

    public class DpadControl
    {
        public ButtonControl up { get; } = new ButtonControl();
        public ButtonControl down { get; } = new ButtonControl();
        public ButtonControl left { get; } = new ButtonControl();
        public ButtonControl right { get; } = new ButtonControl();
    }

    public class StickControl : DpadControl { }
}

namespace UnityEngine.InputSystem
{
    public class Gamepad
    {
        static readonly List<Gamepad> pads = new List<Gamepad>();
        float low, high;
        ButtonControl held;

        public static IReadOnlyList<Gamepad> all { get { return pads; } }

        public ButtonControl buttonSouth { get; } = new ButtonControl();
        public ButtonControl buttonWest { get; } = new ButtonControl();
        public ButtonControl buttonEast { get; } = new ButtonControl();
        public ButtonControl buttonNorth { get; } = new ButtonControl();
        public ButtonControl startButton { get; } = new ButtonControl();
        public ButtonControl selectButton { get; } = new ButtonControl();
        public ButtonControl leftShoulder { get; } = new ButtonControl();
        public ButtonControl rightShoulder { get; } = new ButtonControl();
        public ButtonControl leftTrigger { get; } = new ButtonControl();
        public ButtonControl rightTrigger { get; } = new ButtonControl();
        public DpadControl dpad { get; } = new DpadControl();
        public StickControl leftStick { get; } = new StickControl();

        public void SetMotorSpeeds(float lowFrequency, float highFrequency)
        {
            if (lowFrequency == low && highFrequency == high) return;
            low = lowFrequency; high = highFrequency;
            Engine.Out.WriteLine(string.Format(CultureInfo.InvariantCulture, "rumble {0} {1}", low, high));
        }

        public void ResetHaptics() { SetMotorSpeeds(0f, 0f); }

        internal static void Reset() { pads.Clear(); pads.Add(new Gamepad()); }

        /// <summary>Presses a control by its path, such as buttonSouth or dpad/up, for this frame.</summary>
        internal bool Press(string path)
        {
            object at = this;
            foreach (string part in path.Split('/'))
            {
                PropertyInfo p = at.GetType().GetProperty(part);
                at = p != null ? p.GetValue(at) : null;
                if (at == null) return false;
            }
            held = at as ButtonControl;
            if (held == null) return false;
            held.wasPressedThisFrame = true;
            return true;
        }

        /// <summary>The player releases the pressed control after its frame.</summary>
        internal void Release()
        {
            if (held != null) held.wasPressedThisFrame = false;
            held = null;
        }
    }
}
