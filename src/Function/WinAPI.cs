/*
 * Declares the user32 functions and key constants the add-in calls: releasing an icon handle,
 * bringing a window forward, sending keystrokes and reading a window's DPI.
 */
using System;
using System.Runtime.InteropServices;

namespace ZenveRo.Function
{
    internal static class WinAPI
    {
        public const byte VK_ESCAPE = 0x1B;
        /// <summary>
        /// The keybd_event flag for a key release; a press of VK_ESCAPE followed by this flag makes
        /// one full Escape keystroke.
        /// </summary>
        public const int KEYEVENTF_KEYUP = 0x0002;

        [DllImport("user32.dll")]
        public static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern void keybd_event(byte bVk, byte bScan, int dwFlags, int dwExtraInfo);

        [DllImport("user32.dll")]
        public static extern int GetDpiForWindow(IntPtr hWnd);
    }
}
