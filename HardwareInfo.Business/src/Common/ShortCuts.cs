/*
 * Simulates Page Up and Page Down by sending a key-down and then a key-up event through user32
 * keybd_event.
 */
using System;
using System.Runtime.InteropServices;

namespace HardwareInfo.Business.Common
{
    /// <summary>
    /// 模拟键盘按键
    /// </summary>
    public static class ShortCuts
    {
        private const byte VK_PRIOR = 0x21;
        private const byte VK_NEXT = 0x22;
        private const uint KEYEVENTF_KEYUP = 0x0002;

        [DllImport("user32.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

        public static void PressPageDown() => Press(VK_NEXT);

        public static void PressPageUp() => Press(VK_PRIOR);

        private static void Press(byte key)
        {
            // The key-up event is sent right after the key-down so the key is not left reported as
            // held.
            keybd_event(key, 0, 0, UIntPtr.Zero);
            keybd_event(key, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
        }
    }
}
