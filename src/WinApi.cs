#if UNITY_STANDALONE_WIN
using System;
using System.Runtime.InteropServices;
#endif

namespace Minesweeper3000
{
    /// <summary>Native window calls. Only a Windows player has a window to move.</summary>
    public static class WinApi
    {
#if UNITY_STANDALONE_WIN
        static readonly IntPtr HwndBottom = new IntPtr(1);
        const uint NoSize = 0x0001, NoMove = 0x0002, NoActivate = 0x0010;

        [DllImport("user32.dll")] static extern IntPtr GetActiveWindow();
        [DllImport("user32.dll")] static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);
#endif

        /// <summary>Sends the game's window to the bottom of the z-order, where there is one.</summary>
        public static void SendToBack()
        {
#if UNITY_STANDALONE_WIN
            SetWindowPos(GetActiveWindow(), HwndBottom, 0, 0, 0, 0, NoSize | NoMove | NoActivate);
#endif
        }
    }
}
