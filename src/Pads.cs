/*
 * Turns presses on every connected gamepad into game commands once per frame, and runs a timed
 * rumble. Rumble starts the motors on all pads and records an end time. Poll must run every frame,
 * because it is what stops the motors once that time passes. Both read unscaled time, so a change
 * of time scale neither freezes nor shortens a rumble.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace Minesweeper3000
{
    /// <summary>Controller input from every connected pad, through Unity's Input System.</summary>
    public class Pads
    {
        float rumbleUntil = -1f;    // -1 = not rumbling

        /// <summary>Sends one command for each control pressed this frame.</summary>
        public void Poll(Action<PadCmd> onCmd)
        {
            foreach (Gamepad g in Gamepad.all)
            {
                Send(onCmd, PadCmd.Up, g.dpad.up, g.leftStick.up);
                Send(onCmd, PadCmd.Down, g.dpad.down, g.leftStick.down);
                Send(onCmd, PadCmd.Left, g.dpad.left, g.leftStick.left, g.leftShoulder, g.leftTrigger);
                Send(onCmd, PadCmd.Right, g.dpad.right, g.leftStick.right, g.rightShoulder, g.rightTrigger);
                Send(onCmd, PadCmd.Reveal, g.buttonSouth);
                Send(onCmd, PadCmd.Flag, g.buttonWest);
                Send(onCmd, PadCmd.Cancel, g.buttonEast, g.selectButton);
                Send(onCmd, PadCmd.Menu, g.startButton, g.buttonNorth);
            }
            if (rumbleUntil >= 0f && Time.unscaledTime >= rumbleUntil) StopRumble();
        }

        static void Send(Action<PadCmd> onCmd, PadCmd cmd, params ButtonControl[] controls)
        {
            // Each control that went down counts on its own, so pressing the d-pad up and the
            // stick up in the same frame sends Up twice, and two pads send it once each.
            foreach (ButtonControl b in controls)
                if (b.wasPressedThisFrame) onCmd(cmd);
        }

        public void Rumble(float strength, float seconds)
        {
            foreach (Gamepad g in Gamepad.all) g.SetMotorSpeeds(strength, strength);
            rumbleUntil = Time.unscaledTime + seconds;
        }

        public void StopRumble()
        {
            foreach (Gamepad g in Gamepad.all) g.ResetHaptics();
            rumbleUntil = -1f;
        }
    }
}
