/*
 * Gives a WPF window the native WS_EX_NOACTIVATE extended style so it does not take focus. If the
 * native handle does not exist yet, the call defers itself to SourceInitialized and runs again
 * once the handle is there.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Control
{
    public static class WindowExtensions
    {
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_NOACTIVATE = 0x08000000;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// 窗口永不获得焦点：句柄创建后加上 WS_EX_NOACTIVATE
        /// </summary>
        public static void SetWindowNoActivate(Window window)
        {
            window.ShowActivated = false;
            var handle = new WindowInteropHelper(window).Handle;
            if (handle == IntPtr.Zero)
            {
                // The handle is zero until the window's source is created, and this handler
                // repeats the whole call at that point.
                window.SourceInitialized += (s, e) => SetWindowNoActivate(window);
                return;
            }

            // The new flag is OR-ed into the current extended styles, so the styles already set
            // are kept.
            SetWindowLong(handle, GWL_EXSTYLE, GetWindowLong(handle, GWL_EXSTYLE) | WS_EX_NOACTIVATE);
        }
    }
}
