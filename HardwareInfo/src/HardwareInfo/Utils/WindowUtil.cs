using HardwareInfo.Api.Interface;
using HardwareInfo.Utils.PickUpTopWin;
using HardwareInfo.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;

namespace HardwareInfo.Utils
{
    /// <summary>
    /// Finds the topmost user window by walking windows in z-order and skipping system,
    /// input-method, hidden and listed windows; the ignore lists are static and shared by every
    /// caller.
    /// </summary>
    public static class WindowUtil
    {
        public const int GWL_STYLE = -16;
        public const int GWL_EXSTYLE = -20;
        public const int WS_VISIBLE = 268435456;
        public const int WS_MINIMIZE = 536870912;
        public const int WS_EX_TRANSPARENT = 32;
        public const int GCL_STYLE = -26;
        public const int GW_HWNDPREV = 3;
        public const int GW_HWNDNEXT = 2;
        public const int GA_ROOTOWNER = 2;

        public const uint CS_IME = 65536u;

        private static IntPtr _currentTopWindow;

        public static string[] IgnoredSystemWindowClasses;
        public static string[] IgnoredProcessNames;
        public static string[] IgnoreWindowTitles;

        /// <summary>
        /// 需要过滤不进行抓拍的系统窗体 
        /// </summary>
        public static string[] SystemBackgroundWindowClasses;
        private static readonly IntPtr HwndBroadcast;
        static WindowUtil()
        {
            IgnoredSystemWindowClasses = new string[] {
                "Progman", // 程序管理器窗体
                "Shell_TrayWnd", // win10任务栏
                "Shell_SecondaryTrayWnd", // 主屏幕外的任务栏或第二个监视器的任务栏窗体，win10特有
                "EdgeUiInputTopWndClass", // win10开始菜单区域
                "NativeHWNDHost", // win10开始菜单方框，搜索方框等Modern菜单窗体
                "Button", // win10开始按钮窗体
                "IPTip_AutoHide_Window" ,// win11画中画模式窗体
                "ThumbnailDeviceHelperWnd" // win10画中画模式窗体
            };

            IgnoredProcessNames = new string[]
            {
                "ShellExperienceHost",
                "SollevoAirReceiver",
                "KeyBoardGuard",
                "TeamViewer",
                "WritingBoard",
                "TabTip",
            };

            IgnoreWindowTitles = new string[] {
                "HardwareInfoToast", // 系统弹窗
                "KeyboardGuard", // 拦截键盘
                "SOLLEVOSideBar", // 侧边栏窗体
                "ResidentSideBar",
                "SOLLEVO.WritingBoard",
                "SOLLEVO.ScreenRecorder.MainWindow",  // 录屏窗体
                "ScreenRecorder.Recorder" // 录屏保存中的窗体
            };

            SystemBackgroundWindowClasses = new string[] {
                "ApplicationFrameWindow", // win10的modern应用程序窗体，包括设置，闹钟
                "Windows.UI.Core.CoreWindow", // win10的modern应用托管程序窗体，计算器
                "PredictionWnd", // win11文本输入历史记录
            };

            // 广播消息的窗口句柄
            HwndBroadcast = new IntPtr(0xffff);

            // The registry only adds names to each default list, it never removes one, so a
            // built-in entry stays ignored whatever the registry holds.
            IgnoredSystemWindowClasses = IgnoredWindows("SOFTWARE\\SOLLEVO\\FilterableWindows\\SystemApplication", IgnoredSystemWindowClasses);
            IgnoreWindowTitles = IgnoredWindows("SOFTWARE\\SOLLEVO\\FilterableWindows\\Application", IgnoreWindowTitles);
            SystemBackgroundWindowClasses = IgnoredWindows("SOFTWARE\\SOLLEVO\\FilterableWindows\\OtherApplication", SystemBackgroundWindowClasses);
        }

        private static string[] IgnoredWindows(string registryPath, string[] defaultWindow)
        {
            // Only the value names under the key are used as window names; the value data is
            // ignored. A missing key gives null and the defaults are kept.
            var registryNames = RegistryHelper.GetAllRegistryList(registryPath);
            if (registryNames != null && registryNames.Any())
            {
                // Except also drops duplicates among the registry names, so each extra name is
                // added once. Defaults {A,B} plus registry {B,C,C} give {A,B,C}.
                var filterAppCheckList = registryNames.Except(defaultWindow);
                var res = defaultWindow.ToList();
                foreach (var item in filterAppCheckList)
                {
                    res.Add(item);
                }
                defaultWindow = res.ToArray();
            }
            return defaultWindow;
        }

        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }


        [DllImport("user32.dll", CharSet = CharSet.Auto)]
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
        public static extern int GetWindowLong(IntPtr window, int index);
        [DllImport("user32.dll")]
        public static extern uint GetClassLong(IntPtr window, int index);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetAncestor(IntPtr hWnd, uint gaFlags);

        [DllImport("dwmapi.dll")]
        public static extern int DwmGetWindowAttribute(IntPtr hwnd, DWMWINDOWATTRIBUTE dwAttribute, out bool pvAttribute, int cbAttribute);

        /// <summary> 
        /// 获取最顶层的可用窗体句柄
        /// </summary>
        /// <returns>返回Window对象指针</returns>
        public static IntPtr GetTopWindow()
        {
            // EnumWindows walks top-level windows from the top of the z-order down and stops at
            // the first one for which TopWindow returns false; it returns true when none did.
            return Win32Wrapper.EnumWindows(TopWindow, 0) ? IntPtr.Zero : _currentTopWindow;
        }

        /// <summary>
        /// Returns true to keep walking past a window that must be skipped. The handle is stored
        /// before the checks; if every window is skipped, GetTopWindow returns zero.
        /// </summary>
        private static bool TopWindow(IntPtr hwnd, int lparam)
        {
            _currentTopWindow = hwnd;
            // The checks run cheapest first; the process-name check opens a Process object and so
            // comes near the end.
            if (IsMinimized(hwnd))
            {
                return true;
            }

            // 窗口不可见
            if (!IsVisibleStyle(hwnd))
            {
                return true;
            }

            if (!IsAvailableSize(hwnd))
            {
                return true;
            }
            // 窗口是透明的，一般是只能点击的蒙版程序
            if (IsTransparentStyle(hwnd))
            {
                return true;
            }
            // 忽略系统窗体
            if (IsIgnoreSystemWindow(hwnd))
            {
                return true;
            }

            // 设置的系统窗体
            if (IsInvisibleSystemWindow(hwnd))
            {
                return true;
            }
            // IME相关窗口类型
            if (IsImeStyle(hwnd))
            {
                return true;
            }

            // 忽略指定的窗体标题
            if (IsIgnoreTitleWindow(hwnd))
            {
                return true;
            }

            // Runs before the own-process check, so windows of this app whose process name is
            // listed are already skipped here.
            if (IsIgnoreProcessName(hwnd))
            {
                return true;
            }
            GetWindowThreadProcessId(hwnd, out var pid);
            var processId = Process.GetCurrentProcess().Id;
            // 忽略本进程窗口
            if (pid > 0 && pid == processId)
            {
                return true;
            }

            return false;
        }

        private static bool IsIgnoreProcessName(IntPtr hwnd)
        {
            // A window whose process has exited since it was seen gives an empty name, which is
            // not listed.
            var processName = ForegroundWindow.GetProcessName(hwnd);
            return IgnoredProcessNames.Contains(processName);
        }

        public static Rect GetWindowRect(IntPtr hwnd)
        {
            // The return value of GetWindowRect is not checked; on failure the rectangle stays all
            // zeros, so IsAvailableSize rejects the window for its zero width.
            RECT actualRect = new RECT();
            GetWindowRect(hwnd, out actualRect);

            double width = actualRect.right - actualRect.left;
            double height = actualRect.bottom - actualRect.top;

            return new Rect(actualRect.left, actualRect.top, width, height);
        }

        /// <summary>
        /// 判断窗体是否是最小化
        /// </summary>
        /// <param name="hwnd"></param>
        /// <returns></returns>
        public static bool IsMinimized(IntPtr hwnd)
        {
            return (WindowUtil.GetWindowLong(hwnd, WindowUtil.GWL_STYLE) & WindowUtil.WS_MINIMIZE) != 0;
        }

        /// <summary>
        /// 判断窗体是否是可见
        /// </summary>
        /// <param name="hwnd"></param>
        /// <returns></returns>
        public static bool IsVisibleStyle(IntPtr hwnd)
        {
            return (WindowUtil.GetWindowLong(hwnd, WindowUtil.GWL_STYLE) & WindowUtil.WS_VISIBLE) != 0;
        }

        /// <summary>
        /// 判断窗体是否是透明
        /// </summary>
        /// <param name="hwnd"></param>
        /// <returns></returns>
        public static bool IsTransparentStyle(IntPtr hwnd)
        {
            return (WindowUtil.GetWindowLong(hwnd, WindowUtil.GWL_EXSTYLE) & WS_EX_TRANSPARENT) != 0;
        }

        public static bool IsImeStyle(IntPtr hwnd)
        {
            return (WindowUtil.GetClassLong(hwnd, WindowUtil.GCL_STYLE) & CS_IME) != 0;
        }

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
            // A window is rejected only when it lies fully left of or fully above the primary
            // screen's origin; partly off-screen windows pass. Left -800 and right -10 is
            // rejected, left -800 and right 10 is kept.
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
            var className = GetWindowClass(hwnd);
            return IgnoredSystemWindowClasses.Contains(className);
        }

        public static bool IsIgnoreTitleWindow(IntPtr hwnd)
        {
            // The buffer is twice the reported text length, which leaves room for the terminating
            // null that GetWindowText counts in nMaxCount. An untitled window gives capacity 0 and
            // an empty title.
            StringBuilder sb = new StringBuilder(GetWindowTextLength(hwnd) * 2);
            GetWindowText(hwnd, sb, sb.Capacity);
            var title = sb.ToString();
            return IgnoreWindowTitles.Contains(title);
        }

        public static bool IsSystemBackgroundWindow(IntPtr hwnd)
        {
            var className = GetWindowClass(hwnd);
            return SystemBackgroundWindowClasses.Contains(className);
        }

        /// <summary>
        /// Only windows of the listed background classes are checked for cloaking, so that a
        /// cloaked frame such as a suspended modern app is skipped while a visible one can still be
        /// picked.
        /// </summary>
        public static bool IsInvisibleSystemWindow(IntPtr hwnd)
        {
            if (IsSystemBackgroundWindow(hwnd))
            {
                // Cloaked is a 4-byte UINT and the size passed is that of a marshalled bool, also
                // 4 bytes. Any nonzero cloak reason reads as true.
                var attrSize = Marshal.SizeOf(typeof(bool));
                bool isCloaked;
                // A failed call is treated as not cloaked, so the window stays a candidate.
                if (DwmGetWindowAttribute(hwnd, DWMWINDOWATTRIBUTE.Cloaked, out isCloaked, attrSize) != 0)
                {
                    isCloaked = false;
                }
                return isCloaked;
            }

            return false;
        }

        /// <summary>
        /// 获取窗体类名
        /// </summary>
        /// <param name="hwnd">窗体句柄</param>
        /// <returns></returns>
        public static string GetWindowClass(IntPtr hwnd)
        {
            // Class names are at most 256 characters, so this buffer holds any of them.
            StringBuilder className = new StringBuilder(256);
            GetClassName(hwnd, className, className.Capacity);
            return className.ToString();
        }

        #region 区分相同进程下指定应用窗口的句柄

        /// <summary>
        /// 根据挂靠在窗体上的任意长度的自定义数据查找窗体
        /// </summary>
        /// <param name="windowUserData">自定义数据值</param>
        /// <returns></returns>
        // ReSharper disable once InconsistentNaming
        public static IntPtr FindWindow(int windowUserData)
        {
            IntPtr windowHwnd = IntPtr.Zero;
            Win32Wrapper.EnumDesktopWindows(
                IntPtr.Zero,
                (h, lParam) =>
                {
                    try
                    {
                        if (Win32Wrapper.GetWindowLong(h, (int)Win32Wrapper.GWL.USERDATA) == windowUserData)
                        {
                            windowHwnd = h;
                            // Returning false stops the enumeration at the first match.
                            return false;
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }

                    return true;
                },
                IntPtr.Zero);
            return windowHwnd;
        }

        #endregion

        #region 操作窗体

        /// <summary>
        /// 结束进程 eg: "ahkScript.exe" or "ahkScript"
        /// </summary>
        public static void KillProcessByName(string processName)
        {
            // Processes are killed first; the close pass that follows only reaches windows of
            // processes that are still alive at that point.
            var processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(processName));
            foreach (var process in processes)
            {
                process.Kill();
            }

            Execute(processName, hwnd => { CloseWindow(hwnd); });
        }

        /// <summary>
        /// 关闭窗体，如果进程长时间没有响应，需要强制进程关闭
        /// </summary>
        /// <param name="hwnd">句柄</param>
        /// <param name="force">强制窗体关闭的标致</param>
        public static void CloseWindow(IntPtr hwnd, bool force = false)
        {
            if (hwnd == IntPtr.Zero)
            {
                return ;
            }

            // force = true 强制关闭窗口
            Win32Wrapper.PostMessage(hwnd, Win32Wrapper.WM_SYSCOMMAND, Win32Wrapper.SC_CLOSE, force ? 1 : 0);
        }
        /// <summary>
        /// 关闭窗体，如果进程长时间没有响应，需要强制进程关闭
        /// </summary>
        /// <param name="processName">进程名</param>
        /// <param name="force">强制窗体关闭的标致</param>
        public static void CloseWindow(string processName, bool force = false)
        {
            var processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(processName));
            foreach (var process in processes)
            {
                // Processes without a main window have a zero handle, which CloseWindow ignores.
                CloseWindow(process.MainWindowHandle, force);
            }
        }

        /// <summary>
        /// 将窗口带到前台
        /// </summary>
        /// <param name="hWnd"></param>
        public static void BringWindowToTop(IntPtr hWnd)
        {
            if (hWnd == IntPtr.Zero)
            {
                return;
            }
            // Flags 43 are SWP_NOSIZE, SWP_NOMOVE, SWP_NOREDRAW and SWP_FRAMECHANGED
            // (1|2|8|32), with insert-after 0 meaning HWND_TOP: the window moves to the top of
            // the z-order without moving or resizing.
            Win32Wrapper.SetWindowPos(hWnd, IntPtr.Zero, 0, 0, 0, 0, 43u);
        }

        private static void Execute(string processName, Action<IntPtr> action)
        {
            if (action == null) return;

            var processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(processName));
            if (processes.Length == 0) return;

            // 优化，先缓存当前主界面窗口，然后发送Close消息
            if (processes[0].MainWindowHandle != IntPtr.Zero)
            {
                // The main window of the first process found gets the action first; it may then
                // get it a second time in the enumeration below.
                action(processes[0].MainWindowHandle);
            }

            Win32Wrapper.EnumDesktopWindows(
                        IntPtr.Zero,
                        (hwnd, lParam) =>
                        {
                            try
                            {
                                Win32Wrapper.GetWindowThreadProcessId(hwnd, out var id);
                                // 当前窗口的进程Id与指定相同且窗口可见
                                if (processes.Any(x => x.Id == id) && Win32Wrapper.IsWindowVisible(hwnd) && Win32Wrapper.IsWindowEnabled(hwnd))
                                {
                                    action(hwnd);
                                }
                            }
                            catch (Exception)
                            {
                                // ignored
                            }


                            return true;
                        },
                        IntPtr.Zero);
        }
        #endregion

        private static IntPtr GetHandle(this Window window)
        {
            if (PresentationSource.FromVisual(window) is HwndSource interopSource)
            {
                return interopSource.Handle;
            }
            return IntPtr.Zero;
        }

        /// <summary> 在任务视图中隐藏Window </summary>
        /// <param name="window"></param>
        public static void HideInTaskView(this Window window)
        {

            // Before SourceInitialized there is no HWND, so the call is retried once the handle
            // exists.
            if (GetHandle(window) == IntPtr.Zero)
            {
                window.SourceInitialized += (sender, args) => window.HideInTaskView();
                return;
            }

            window.ShowInTaskbar = false;

            var handle = GetHandle(window);

            var exStyle = Win32Wrapper.GetWindowLong(handle, GWL_EXSTYLE);
            // WS_EX_TOOLWINDOW keeps the window out of Alt+Tab and task view in
            // addition to the taskbar.
            exStyle |= Win32Wrapper.WS_EX_TOOLWINDOW;
            Win32Wrapper.SetWindowLong(handle, GWL_EXSTYLE, exStyle);
        }

        /// <summary>
        /// 广播消息
        /// </summary>
        public static void BroadcastMessage(string actionMessage)
        {
            // Every process that registers the same string gets the same message number, so
            // receivers can match it across processes.
            var msgInt = Win32Wrapper.RegisterWindowMessage(actionMessage);
            // 返回真表示成功，返回假表示失败
            if (Win32Wrapper.PostMessage(HwndBroadcast, msgInt, 0, 0))
            {
                Cvte.IO.Log.Info($"广播窗体消息{actionMessage}---{msgInt}成功");
            }
            else
            {
                Cvte.IO.Log.Error($"广播窗体消息{actionMessage}---{msgInt}失败", new Exception());
            }
        }


        /// <summary> 关闭所有SP20弹窗 </summary>
        /// <returns>是否关闭了弹窗</returns>
        public static bool TryCloseAllSp20TipWindow()
        {
            var isClose = false;
            // Application.Current.Windows returns a snapshot, so closing windows inside the loop
            // is allowed. This must run on the UI thread.
            foreach (Window window in Application.Current.Windows)
            {
                if (window is ISp20TipWindow)
                {
                    if (window is ISp20DynamicWindow dynamicWindow)
                    {
                        dynamicWindow.DynamicCloseWindow();
                    }
                    else
                    {
                        window.Close();
                    }
                    Console.WriteLine("检测到SP20提示弹窗 " + window.Title + " 关闭");
                    isClose = true;
                }
            }

            return isClose;
        }
        
        /// <summary> 隐藏所有SP05弹窗 </summary>
        /// <returns>是否关闭了弹窗</returns>
        public static bool TryHideAllSp05TipWindow()
        {
            var isClose = false;
            foreach (Window window in Application.Current.Windows)
            {
                // Only visible windows are counted, so the result is true only when a window was
                // actually hidden.
                if (window is ISp05TipWindow && window.Visibility == Visibility.Visible)
                {
                    Console.WriteLine("检测到SP05提示弹窗 " + window.Title + " 关闭");
                    window.Hide();
                    isClose = true;
                }
            }

            return isClose;
        }

        public enum DWMWINDOWATTRIBUTE : uint
        {
            /// <summary>
            /// Specifies whether non-client content is rendered in
            /// the window's frame. 
            /// Use the <see cref="DwmGetWindowAttribute"/> function to retrieve the attribute
            /// value.
            /// Use the <see cref="DwmSetWindowAttribute"/> function to set the attribut value.
            /// Value type is BOOL.
            /// Minimum supported Windows version: Windows Vista
            /// </summary>
            NCRenderingEnabled = 1,

            /// <summary>
            /// Specifies the non-client rendering policy.
            /// Use the <see cref="DwmSetWindowAttribute"/> function to set this attribut value.
            /// Value type is <see cref="DWMNCRENDERINGPOLICY"/>.
            /// Minimum supported Windows version: Windows Vista
            /// </summary>
            NCRenderingPolicy,

            /// <summary>
            /// Specifies if enabling of transition is forced or not.
            /// Use the <see cref="DwmSetWindowAttribute"/> function to set this attribute value.
            /// Value type is BOOL.
            /// Minimum supported Windows version: Windows Vista
            /// </summary>
            TransitionsForceDisabled,

            /// <summary>
            /// Specifies whether non-client content is allowed in the window.
            /// Use the <see cref="DwmSetWindowAttribute"/> function to set this attribute value.
            /// Value type is BOOL.
            /// Minimum supported Windows version: Windows Vista
            /// </summary>
            AllowNCPaint,

            /// <summary>
            /// Specifies a rectangle reserved for caption buttons in a window.
            /// Use the <see cref="DwmGetWindowAttribute"/> function to retrieve the attribut value.
            /// Value type is RECT. Minimum supported Windows version:Windows Vista
            /// </summary>
            CaptionButtonBounds,

            /// <summary>
            /// Specifies if non-client content is right-to-left (RTL) mirrored.
            /// Use the <see cref="DwmGetWindowAttribute"/> function to retrieve the attribut value.
            /// Value type is BOOL.
            /// Minimum supported Windows version:Windows Vista
            /// </summary>
            NonClientRtlLayout,

            /// <summary>
            /// Force this window to display an iconic thumbnail peek representation.
            /// Use the <see cref="DwmSetWindowAttribute"/> function to set the attributeS value.
            /// Value type is BOOL.
            /// Minimum supported Windows version: Windows Vista
            /// </summary>
            ForceIconicRepresentation,

            /// <summary>
            /// Specifies how the window is going to present flip 3D visuals.
            /// Use the <see cref="DwmSetWindowAttribute"/> function to set the attribute value.
            /// Value type is <see cref="DWMFLIP3DWINDOWPOLICY"/>.
            /// Minimum supported Windows version : Windows Vista
            /// </summary>
            Flip3DPolicy,

            /// <summary>
            /// Specifies the window's "Extended Frame Bounds".
            /// Use the <see cref="DwmGetWindowAttribute"/> function to retrieve the attribut value.
            /// Value type is RECT.
            /// Minimum supported Windows version: Windows Vista
            /// </summary>
            ExtendedFrameBounds,

            /// <summary>
            /// Specifies if the window is to have an iconic bitmap or thumbnail.
            /// Use the <see cref="DwmSetWindowAttribute"/> function to set the attribut value.
            /// Value type is BOOL.
            /// Minimum supported Windows version: Windows Vista
            /// </summary>
            HasIconicBitmap,

            /// <summary>
            /// Specifies if the window is able to have a peek representation.
            /// Use the <see cref="DwmSetWindowAttribute"/> function to set the attribut vaue.
            /// Value type is BOOL.
            /// Minimum supported Windows version: Windows Vista
            /// </summary>
            DisallowPeek,

            /// <summary>
            /// Specifies if the window excldued from the flip3Dd selection page.
            /// Use the <see cref="DwmSetWindowAttribute"/> function to set the attribut vaue.
            /// Value type is BOOL.
            /// Minimum supported Windows version: Windows 7
            /// </summary>
            ExcludedFromPeek,

            /// <summary>
            /// Cloak or uncloak the window.
            /// Use the <see cref="DwmSetWindowAttribute"/> function to set the attribut vaue.
            /// Value type is BOOL.
            /// Minimum supported Windows version: Windows 8
            /// </summary>
            Cloak,

            /// <summary>
            /// Gets cloak state of the window. It represent whether the window is cloaked or not.
            /// Use the <see cref="DwmGetWindowAttribute"/> function to get the attribut vaue.
            /// Value type is UINT.
            /// Minimum supported Windows version: Windows 8
            /// </summary>
            Cloaked,

            /// <summary>
            /// Force this window to display a static representation.
            /// Use the <see cref="DwmSetWindowAttribute"/> function to set the attribut vaue.
            /// Value type is <see cref="DWMFREEZEREPRESENTATION"/>.
            /// Minimum supported Windows version: Windows 10
            /// </summary>
            FreezeRepresentation
        }
    }

    public static class TopmostExtension
    {
        /// <summary> 窗口置顶 </summary>
        /// <param name="window">窗体</param>
        public static void SetTopmost(this Window window)
        {
            //检查不为null
            if (window == null)
                throw new ArgumentNullException();
            // The setter keeps itself alive through the window's event handlers, so the returned
            // instance need not be kept.
            new TopmostSetter(window);
        }

        private class TopmostSetter
        {
            private const int GWL_EXSTYLE = -20;
            private const int WS_EX_TOPMOST = 0x00000008;
            private readonly Window _window;

            [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
            private static extern int GetWindowLong(IntPtr hwnd, int index);

            public TopmostSetter(Window window)
            {
                _window = window ?? throw new ArgumentNullException();
                _window.Loaded += _window_Loaded;
                _window.Closed += _window_Closed;
            }


            private void SetTopmost(bool isTopmost)
            {

                if (isTopmost)
                {
                    _window.Topmost = true;
                    var hwnd = new WindowInteropHelper(_window).Handle;
                    // The handle is read at Loaded, when it exists; the check is queued through
                    // the dispatcher so it runs after the current layout pass.
                    Application.Current.Dispatcher?.BeginInvoke(new Action(async () =>
                    {
                        await RetrySetTopMost(hwnd);
                    }));
                }
                else
                {
                    _window.Topmost = false;
                }
            }
            
            private void _window_Closed(object sender, EventArgs e)
            {
                _window.Loaded -= _window_Loaded;
                // Unhooking on Closed lets the window and the setter be collected together.
                _window.Closed -= _window_Closed;
            }
            private void _window_Loaded(object sender, RoutedEventArgs e)
            {
                SetTopmost(true);
            }

            private const int RetrySetTopMostMax = 20;
            private const int RetrySetTopMostDelay = 200;

            private async Task RetrySetTopMost(IntPtr hwnd)
            {
                int retryCount = 0;
                while (retryCount < RetrySetTopMostMax)
                {
                    // Checks at most 20 times, 200 ms apart, about 4 s in total, and toggles
                    // Topmost off and on while the native WS_EX_TOPMOST bit is still clear.
                    await Task.Delay(RetrySetTopMostDelay);
                    if ((GetWindowLong(hwnd, GWL_EXSTYLE) & WS_EX_TOPMOST) != 0)
                    {
                        break;
                    }

                    // Setting Topmost to true when it is already true has no effect, so it is
                    // cleared first to force WPF to apply it again.
                    _window.Topmost = false;
                    _window.Topmost = true;
                    retryCount++;
                }
            }
         }
    }
}
