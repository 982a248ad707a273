/*
 * Picks out the top-most user-facing window and offers helpers to find, close, raise or hide
 * windows. GetTopWindow and GetLowerTopWindowByPtr run each candidate through the same chain of
 * checks (minimized, invisible, empty or off-screen, click-through, listed classes, cloaked
 * background windows, IME classes, listed titles, listed process names, this process's own
 * windows) and keep the first that passes. The class, title and background lists start from
 * built-in defaults and are extended from registry lists in the static constructor. Closing
 * helpers find windows by process name and post a close command.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using HardwareInfo.Win32;

namespace HardwareInfo.Utils.PickUpTopWin
{
    public static class WindowUtil
    {
        /// <summary>
        /// Set by TopWindow for each window the enumeration visits, so after an early stop it holds
        /// the accepted window; shared by all callers.
        /// </summary>
        private static IntPtr _currentTopWindow;
        //需要忽略的 系统窗口
        public static string[] IgnoredSystemWindowClasses = 
            {
            "Progman", //Program Manager
            "Shell_TrayWnd", //开始菜单
            "Shell_SecondaryTrayWnd",//桌面切换区
            "EdgeUiInputTopWndClass", //PlayToUpdate
            "NativeHWNDHost",//UWP 桌面投屏控件
            "Button", // UWP 开始菜单按钮 搜索按钮
            "IPTip_AutoHide_Window", // 屏幕键盘类
            "ThumbnailDeviceHelperWnd", //投屏镜像窗口
            };
        // 需要忽略的发送进程名称
        public static string[] IgnoredProcessNames =
            {
            "ShellExperienceHost",//X键菜单
            "SollevoAirReceiver",//SOLLEVOAirReceiver
            "ExceedShareServer", //飞书投屏
            "KeyBoardGuard", //键盘防误触
            "TeamViewer",// TeamViewer
            "TabTip" // 手写平板
            };
        // 顶层窗口将其他指定窗口过滤
        public static string[] FilterWindowTitles =
            {
                "SOLLEVO.WritingBoard"
            };

        /// <summary>
        /// Exact window titles skipped by the checks; IsIgnoreTitleWindow rewrites this array on
        /// each call with FilterWindowTitles removed.
        /// </summary>
        public static string[] IgnoreWindowTitles =
            {
                "HardwareInfoToast",
                "KeyboardGuard",
                "SOLLEVOSideBar",
                "ResidentSideBar",
                "SOLLEVO.ScreenRecorder.MainWindow",
                "ScreenRecorder.Recorder"
            };


        /// <summary>
        /// Classes skipped only when DWM reports them cloaked, see IsInvisibleSystemWindow.
        /// </summary>
        public static string[] SystemBackgroundWindowClasses =
            {
            "ApplicationFrameWindow",
            "Windows.UI.Core.CoreWindow",
            "PredictionWnd"
            };


        /// <summary>
        /// These index and bit values are passed straight to the Win32 calls below and must match
        /// the platform headers.
        /// </summary>
        public const int GWL_STYLE = -16;
        public const int GWL_EXSTYLE = -20;

        public const int WS_VISIBLE = 0x10000000;
        public const int WS_MINIMIZE = 0x20000000;
        public const int WS_EX_TRANSPARENT = 0x00000020;
        public const int GCL_STYLE = -26;

        public const int GW_HWNDPREV = 3;
        public const int GW_HWNDNEXT = 2;
        public const uint CS_IME = 0x00010000;
        public const int GA_ROOTOWNER = 2;

        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOREDRAW = 0x0008;
        private const uint SWP_FRAMECHANGED = 0x0020;

        /// <summary>
        /// Members take implicit values counting up from 1, so their order must match the native
        /// enumeration; inserting one would shift Cloaked.
        /// </summary>
        public enum DWMWINDOWATTRIBUTE : uint
        {

            NCRenderingEnabled = 1,

            NCRenderingPolicy,

            TransitionsForceDisabled,

            AllowNCPaint,

            CaptionButtonBounds,

            NonClientRtlLayout,

            ForceIconicRepresentation,

            Flip3DPolicy,

            ExtendedFrameBounds,

            HasIconicBitmap,

            DisallowPeek,

            ExcludedFromPeek,

            Cloak,

            Cloaked,

            FreezeRepresentation
        }

        [DllImport("user32.dll", CharSet =
            CharSet.Auto)]
        public static extern int GetWindowTextLength(IntPtr hWnd);


        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll")]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);
        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);
        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        public static extern Int32 GetWindowLong(IntPtr window, Int32 index);

        [DllImport("user32.dll")]
        public static extern UInt32 GetClassLong(IntPtr window, Int32 index);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindow(IntPtr hWnd, UInt32 uCmd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetAncestor(IntPtr hWnd, UInt32 gaFlags);

        /// <summary>
        /// With cbAttribute from Marshal.SizeOf(bool), which is 4, the out bool receives the
        /// attribute as a Win32 BOOL.
        /// </summary>
        [DllImport("dwmapi.dll")]
        public static extern int DwmGetWindowAttribute(IntPtr hwnd, DWMWINDOWATTRIBUTE dwAttribute, out bool pvAttribute, int cbAttribute);

        /// <summary>
        /// Field initializers run before this body, so each list already holds its defaults when
        /// registry entries are merged in; IgnoredProcessNames and FilterWindowTitles are not
        /// extended.
        /// </summary>
        static WindowUtil()
        {
            IgnoredSystemWindowClasses = IgnoredWindows("SOFTWARE\\SOLLEVO\\FilterableWindows\\SystemApplication", IgnoredSystemWindowClasses);
            IgnoreWindowTitles = IgnoredWindows("SOFTWARE\\SOLLEVO\\FilterableWindows\\Application", IgnoreWindowTitles);
            SystemBackgroundWindowClasses = IgnoredWindows("SOFTWARE\\SOLLEVO\\FilterableWindows\\OtherApplication", SystemBackgroundWindowClasses);
        }

        /// <summary>
        /// Returns the defaults untouched when the registry list is null or empty; otherwise
        /// appends each registry entry not already present. Example: defaults {A, B} and registry
        /// {B, C, C} give {A, B, C}, since Except also drops repeats.
        /// </summary>
        private static string[] IgnoredWindows(String registryPath, string[] defaultWindow)
        {
            var registrylists = RegistryHelper.GetAllRegistryList(registryPath);
            if (registrylists != null && registrylists.Length > 0)
            {
                var extraNames = registrylists.Except(defaultWindow);
                var windows = new List<string>(defaultWindow);
                foreach (var x in extraNames)
                {
                    windows.Add(x);
                }
                defaultWindow = windows.ToArray();
            }
            return defaultWindow;
        }

        /// <summary>
        /// Walks the Z order downward from hWnd with GW_HWNDNEXT, applying TopWindow's checks, and
        /// returns the first window that passes. When the walk runs out, GetWindow has returned
        /// zero, so the result is IntPtr.Zero.
        /// </summary>
        public static IntPtr GetLowerTopWindowByPtr(IntPtr hWnd)
        {
            var checkedWindow = hWnd;
            while ((checkedWindow = GetWindow(checkedWindow, GW_HWNDNEXT)) != IntPtr.Zero)
            {
                if (IsMinimized(checkedWindow)) continue;
                if (!IsVisibleStyle(checkedWindow)) continue;
                if (!IsAvailableSize(checkedWindow)) continue;
                if (IsTransparentStyle(checkedWindow)) continue;
                if (IsIgnoreSystemWindow(checkedWindow)) continue;
                if (IsInvisibleSystemWindow(checkedWindow)) continue;
                if (IsImeStyle(checkedWindow)) continue;
                if (IsIgnoreTitleWindow(checkedWindow)) continue;
                if (IsIgnoreProcessName(checkedWindow)) continue;
                // Windows of this process are skipped; a process id of 0 from a failed lookup is
                // not treated as this process.
                var lpdwProcessId = 0;
                GetWindowThreadProcessId(checkedWindow, out lpdwProcessId);
                var processId = Process.GetCurrentProcess().Id;
                if (lpdwProcessId > 0 && lpdwProcessId == processId)
                {
                    continue;
                }
                return checkedWindow;
            }
            return checkedWindow;
        }

        /// <summary>
        /// TopWindow returns false to stop at the first acceptable window, leaving it in
        /// _currentTopWindow. A true result from Win32Wrapper.EnumWindows is treated as no window
        /// having stopped the walk, and gives IntPtr.Zero.
        /// </summary>
        public static IntPtr GetTopWindow()
        {
            return Win32Wrapper.EnumWindows(TopWindow, 0) ? IntPtr.Zero : _currentTopWindow;
        }

        /// <summary>
        /// Returns true to keep enumerating when hwnd is rejected and false once a window passes
        /// every check; the checks run in the same order as in GetLowerTopWindowByPtr.
        /// </summary>
        private static bool TopWindow(IntPtr hwnd, int lparam)
        {
            // Written before the checks, so the field holds the last window visited, not only an
            // accepted one.
            _currentTopWindow = hwnd;
            if (IsMinimized(hwnd) || !IsVisibleStyle(hwnd) || !IsAvailableSize(hwnd))
            {
                return true;
            }
            if (IsTransparentStyle(hwnd))
            {
                return true;
            }
            if (IsIgnoreSystemWindow(hwnd))
            {
                return true;
            }
            if (IsInvisibleSystemWindow(hwnd))
            {
                return true;
            }
            if (IsImeStyle(hwnd))
            {
                return true;
            }
            if (IsIgnoreTitleWindow(hwnd))
            {
                return true;
            }
            if (IsIgnoreProcessName(hwnd))
            {
                return true;
            }
            var lpdwProcessId = 0;
            GetWindowThreadProcessId(hwnd, out lpdwProcessId);
            var processId = Process.GetCurrentProcess().Id;
            if (lpdwProcessId > 0 && lpdwProcessId == processId)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The match is exact and case-sensitive against IgnoredProcessNames, using whatever name
        /// ForegroundWindow.GetProcessName returns.
        /// </summary>
        private static bool IsIgnoreProcessName(IntPtr hwnd)
        {
            string processName = ForegroundWindow.GetProcessName(hwnd);
            return IgnoredProcessNames.Contains(processName);
        }


        public static Rect GetWindowRect(IntPtr hwnd)
        {
            var rect = new RECT { left = 0, right = 0, top = 0, bottom = 0 };
            GetWindowRect(hwnd, out rect);
            // Turns edge coordinates into position plus size: left 100 and right 500 give width
            // 400.
            return new Rect(rect.left, rect.top, rect.right - rect.left, rect.bottom - rect.top);
        }

        public static bool IsMinimized(IntPtr hwnd)
        {
            return (GetWindowLong(hwnd, GWL_STYLE) & WS_MINIMIZE) != 0;
        }

        public static bool IsVisibleStyle(IntPtr hwnd)
        {
            return (GetWindowLong(hwnd, GWL_STYLE) & WS_VISIBLE) != 0;
        }

        public static bool IsTransparentStyle(IntPtr hwnd)
        {
            return (GetWindowLong(hwnd, GWL_EXSTYLE) & WS_EX_TRANSPARENT) != 0;
        }

        public static bool IsImeStyle(IntPtr hwnd)
        {
            // Tests the class style, not the window style, for the CS_IME bit.
            return (GetClassLong(hwnd, GCL_STYLE) & CS_IME) != 0;
        }

        /// <summary>
        /// Rejects windows with no area and windows lying wholly left of or above the screen
        /// origin. Example: left -800 and right -10 fail; left -10 and right 300 pass. Windows past
        /// the right or bottom edge are not checked.
        /// </summary>
        public static bool IsAvailableSize(IntPtr hwnd)
        {
            var rect = GetWindowRect(hwnd);
            if (rect.Width <= 0)
            {
                return false;
            }
            if (rect.Height <= 0)
            {
                return false;
            }
            if (rect.Left < 0 && rect.Right < 0)
            {
                return false;
            }
            if (rect.Top < 0 && rect.Bottom < 0)
            {
                return false;
            }
            return true;
        }

        public static bool IsIgnoreSystemWindow(IntPtr hwnd)
        {
            var @class = GetWindowClass(hwnd);
            return IgnoredSystemWindowClasses.Contains(@class);
        }

        public static bool IsIgnoreTitleWindow(IntPtr hwnd)
        {
            var sb = new StringBuilder(GetWindowTextLength(hwnd) * 2);
            GetWindowText(hwnd, sb, sb.Capacity);
            string strTitle = sb.ToString();
            // The filtered list is stored back, so titles in FilterWindowTitles are dropped for
            // good and a window with such a title is never skipped here, even if the registry
            // listed it.
            IgnoreWindowTitles = WindowTitleFilter(IgnoreWindowTitles);
            return IgnoreWindowTitles.Contains(strTitle);
        }

        private static string[] WindowTitleFilter(string[] ignoreWindowTitles)
        {
            ArrayList lists = new ArrayList(ignoreWindowTitles);
            foreach (var filterWindowTitle in FilterWindowTitles)
            {
                // ArrayList.Remove drops only the first match; the merged list holds each entry
                // once.
                lists.Remove(filterWindowTitle);
            }
            return (string[])lists.ToArray(typeof(string));
        }

        public static bool IsSystemBackgroundWindow(IntPtr hwnd)
        {
            var @class = GetWindowClass(hwnd);
            return SystemBackgroundWindowClasses.Contains(@class);
        }

        /// <summary>
        /// Only classes in SystemBackgroundWindowClasses are queried; such a window counts as
        /// invisible when DWM reports it cloaked, and a failed query (non-zero HRESULT) counts as
        /// not cloaked.
        /// </summary>
        public static bool IsInvisibleSystemWindow(IntPtr hwnd)
        {
            if (IsSystemBackgroundWindow(hwnd))
            {
                var dwAttrSize = Marshal.SizeOf(typeof(bool));
                bool cloaked;
                if (DwmGetWindowAttribute(hwnd, DWMWINDOWATTRIBUTE.Cloaked, out cloaked,
                        dwAttrSize) != 0)
                {
                    cloaked = false;
                }
                return cloaked;
            }
            return false;
        }

        public static string GetWindowClass(IntPtr hwnd)
        {
            var sb = new StringBuilder(256);
            GetClassName(hwnd, sb, sb.Capacity);
            return sb.ToString();
        }

        /// <summary>
        /// Field order left, top, right, bottom matches the native RECT layout that GetWindowRect
        /// fills; reordering the fields breaks the marshalling.
        /// </summary>
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// 遍历所有窗口句柄,找到含有特定数据的窗口句柄
        /// </summary>
        /// <param name="windowUserData">窗口自定义数据</param>
        /// <returns>返回含有特定数据的窗口句柄</returns>
        public static IntPtr FindWindow(int windowUserData)
        {
            // Stays IntPtr.Zero when no window's GWL_USERDATA value equals windowUserData;
            // otherwise holds the first match, since the callback then returns false to stop.
            IntPtr hwnd = IntPtr.Zero;
            Win32Wrapper.EnumDesktopWindows(IntPtr.Zero, (h, lParam) =>
            {
                // Exceptions for one window are swallowed so they don't end the walk.
                try
                {
                    if (Win32Wrapper.GetWindowLong(h, Win32Wrapper.GWL_USERDATA) == windowUserData)
                    {
                        hwnd = h;
                        return false;
                    }
                }
                catch
                { }
                return true;
            }, IntPtr.Zero);
            return hwnd;
        }

        // 通过进程名,杀死指定进程
        /// <summary>
        /// 使用进程名称查询进程并KillProcess
        /// </summary>
        /// <param name="processName"></param>
        public static void KillProcessByName(string processName)
        {
            // The extension is stripped, so "app.exe" and "app" both find processes named app.
            // After the kills, Execute looks the name up again and posts a close command only to
            // windows of processes still listed.
            foreach (var process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(processName)))
            {
                process.Kill();
            }
            Execute(processName, x => CloseWindow(x));
        }

        /// <summary>
        /// 关闭指定的窗口
        /// </summary>
        /// <param name="hwnd">指定窗口的句柄</param>
        /// <param name="force">是否强制直接退出 true表示是, false表示否</param>
        public static void CloseWindow(IntPtr hwnd, bool force = false)
        {
            // Force is sent only as lParam 1 or 0 of the posted WM_SYSCOMMAND with SC_CLOSE;
            // PostMessage returns at once, so the caller doesn't wait for the window to close.
            if (hwnd == IntPtr.Zero)
            {
                return;
            }
            Win32Wrapper.PostMessage(hwnd, Win32Wrapper.WM_SYSCOMMAND, Win32Wrapper.SC_CLOSE, force ? 1 : 0);
        }
        /// <summary>
        /// 通过进程名称寻找指定窗口并关闭
        /// </summary>
        /// <param name="processName">进程名称</param>
        /// <param name="force">是否强制直接退出 true表示是, false表示否</param>
        public static void CloseWindow(string processName, bool force = false)
        {
            // Only each process's main window is targeted; a process without one yields
            // IntPtr.Zero, which the overload above ignores.
            foreach (var process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(processName)))
            {
                CloseWindow(process.MainWindowHandle, force);
            }
        }

        /// <summary>
        /// 激活指定的窗口
        /// </summary>
        /// <param name="hWnd">窗口句柄</param>
        public static void BringWindowToTop(IntPtr hWnd)
        {
            // A zero handle is ignored. The SetWindowPos call passes IntPtr.Zero as insert-after
            // without SWP_NOZORDER, placing the window at the top of the Z order, while SWP_NOSIZE
            // and SWP_NOMOVE keep its size and position.
            if (hWnd == IntPtr.Zero)
            {
                return;
            }
            //激活窗口
            Win32Wrapper.SetWindowPos(hWnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOREDRAW | SWP_FRAMECHANGED);
        }

        // "Enum" all desktop windows to find our process window.
        private static void Execute(String processName, Action<IntPtr> action)
        {
            // Does nothing without an action or a matching process. The first process's main
            // window goes to the action first; the desktop walk then hands over every visible,
            // enabled window of any matching process, which can include that main window again.
            if (action == null) return;

            var ps = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(processName));
            if (ps.Length == 0)
            {
                return;
            }
            if (ps[0].MainWindowHandle != IntPtr.Zero)
            {
                action(ps[0].MainWindowHandle);
            }
            Win32Wrapper.EnumDesktopWindows(IntPtr.Zero, (hwnd, lParam) =>
            {
                try
                {
                    int id;
                    Win32Wrapper.GetWindowThreadProcessId(hwnd, out id);
                    if (ps.Any(x => x.Id == id) && Win32Wrapper.IsWindowVisible(hwnd) &&
                        Win32Wrapper.IsWindowEnabled(hwnd))
                    {
                        action(hwnd);
                    }
                }
                catch { }

                // Returning true every time makes the walk cover all desktop windows.
                return true;
            }, IntPtr.Zero);
        }

        // 获取当前窗口的句柄
        private static IntPtr GetHandle(this System.Windows.Window window)
        {
            // Before the window has a presentation source there is no HwndSource, and IntPtr.Zero
            // is returned.
            var src = PresentationSource.FromVisual(window) as HwndSource;
            if (src == null)
            {
                return IntPtr.Zero;
            }
            return src.Handle;
        }

        // 使当前窗口不出现在Alt + Tab键的切换列表中
        //   也不被显示在TaskBar中
        public static void HideInTaskView(this Window window)
        {
            // Without a handle yet, the call is retried from SourceInitialized, once the native
            // window exists.
            if (window.GetHandle() == IntPtr.Zero)
            {
                window.SourceInitialized += (s, e) => window.HideInTaskView();
                return;
            }
            window.ShowInTaskbar = false;
            var handle = window.GetHandle();
            var exStyleInt = Win32Wrapper.GetWindowLong(handle, WindowUtil.GWL_EXSTYLE);
            // ORing WS_EX_TOOLWINDOW into the existing extended style keeps the window out of the
            // Alt+Tab list while the other style bits stay as they were.
            exStyleInt = exStyleInt | Win32Wrapper.WS_EX_TOOLWINDOW;
            Win32Wrapper.SetWindowLong(handle, WindowUtil.GWL_EXSTYLE, exStyleInt);
        }

    }
}
