/*
 * Finds the process name behind a window, and tests whether a window's screen rectangle has a
 * usable size and position. GetProcessName and CurrentProcessName go from a window handle to a
 * process id and then to a Process. IsAvailableSize relies on GetWindowRect turning the native
 * edges into a WPF Rect.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using HardwareInfo.Win32;

namespace HardwareInfo.Utils.PickUpTopWin
{
    public static class ForegroundWindow
    {
        /// <summary>
        /// Mirrors the native RECT, with four ints in left, top, right, bottom order, which is the
        /// layout GetWindowRect fills.
        /// </summary>
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        [DllImport("user32.dll")]
        static extern uint GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

        [DllImport("user32.dll")]
        static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// 当前前台进程名
        /// </summary>
        public static string CurrentProcessName => GetProcessName(Win32Wrapper.GetForegroundWindow());
        public static string GetProcessName(IntPtr hWnd)
        {
            GetWindowThreadProcessId(hWnd, out var pid);
            // A window that is gone, or whose process has exited, has no name.
            try
            {
                using (var pro = Process.GetProcessById(pid))
                    return pro.ProcessName;
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidOperationException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 获取指定句柄的窗口的可视区域在桌面坐标系上的坐标
        /// </summary>
        /// <param name="hwnd">窗口句柄</param>
        /// <returns></returns>
        public static Rect GetWindowRect(IntPtr hwnd)
        {
            RECT actualRect = new RECT();
            GetWindowRect(hwnd, out actualRect);

            // Turns edges into a size: left 100 and right 500 give a width of 400.
            double width = actualRect.right - actualRect.left;
            double height = actualRect.bottom - actualRect.top;

            return new Rect(actualRect.left, actualRect.top, width, height);
        }

        public static bool IsAvailableSize(IntPtr hWnd)
        {
            var rect = GetWindowRect(hWnd);
            if(rect.Width <= 0)
            {
                return false;
            }
            if (rect.Height <= 0)
            {
                return false;
            }
            // This check and the next reject a window lying wholly left of or above the screen
            // origin; for example, Left -800 with Right 0 is rejected. A window that only crosses
            // the origin passes.
            if (rect.Left < 0 && rect.Right <= 0)
            {
                return false;
            }
            if (rect.Top < 0 && rect.Bottom < 0)
            {
                return false;
            }
            return true;
        }
    }
}
