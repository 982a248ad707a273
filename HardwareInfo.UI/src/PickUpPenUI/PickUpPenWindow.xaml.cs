/*
 * Shows a fan-shaped pen menu in the bottom-left or bottom-right corner of the primary screen,
 * with at most one window tracked at a time in static fields. ShowWindow asks the view model
 * whether to show, creates a new view model, builds the window, shows it and starts the shared
 * close timer. AddBtn and ClipWindow read the static view model, so it must be assigned before
 * CreateWindow runs. The timer, the close icon, deactivation and the keyboard path all go through
 * CloseWindow. CloseWindow stops the timer, reports how the window was closed, clears the current
 * window and plays the close storyboard. Menu buttons instead close their window at once.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Cvte.IO;

using HardwareInfo.Api.Interface;
using Button = System.Windows.Controls.Button;
using DispatcherPriority = System.Windows.Threading.DispatcherPriority;
using AppUtility;

namespace HardwareInfo.UI.PickUpPenUI
{
    public partial class PickUpPenWindow : ISp20TipWindow, ISp20DynamicWindow
    {
        private static readonly DispatcherTimer _closeTimer = new DispatcherTimer();
        private static PickUpPenWindow _pickUpPenWindow;
        private static PickUpPenViewModel _pickUpPenWindowVM;

        private PickUpPenWindow()
        {
            InitializeComponent();
        }

        #region --- Event ---

        /// <summary>
        /// A position of 1 puts the menu at the left corner, and any other value puts it at the
        /// right, both here and in ClipWindow.
        /// </summary>
        public static async Task ShowWindow(int position)
        {
            if (await PickUpPenViewModel.IsShowWindow())
            {
                _pickUpPenWindowVM = new PickUpPenViewModel();
                var win = CreateWindow(position);
                win.Topmost = true;
                win.ShowActivated = true;
                win.Show();

                _pickUpPenWindow = win;
                _closeTimer.Start();

                Report.ReportEvent("enter_pendetection", "path_enter_pen", position == 1 ? "left" : "right");
            }
        }

        /// <summary>
        /// Runs a nested dispatcher loop that ends once Background-priority work is reached, so
        /// queued higher-priority work is processed before focus is taken and the timer is set up.
        /// </summary>
        private void Win_Loaded(object sender, RoutedEventArgs e)
        {
            //这个方法解决Window.Create卡顿问题
            var frame = new DispatcherFrame();

            // ExitFrame is queued at Background priority, below layout and render priorities, so
            // PushFrame returns only after those queued items have run.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);

            Dispatcher.PushFrame(frame);

            //这2句是为了抢夺焦点
            var win = sender as PickUpPenWindow;
            win.Activate();
            win.Focus();

            // Moves keyboard focus to the next focusable element inside the window.
            win.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));

            InitTimer();
        }

        private void InitTimer()
        {
            _closeTimer.Interval = TimeSpan.FromMilliseconds(5000);
            // Runs on every Loaded; the handler is static and removed first, so the shared timer
            // holds it once and keeps no closed window alive.
            _closeTimer.Tick -= CloseTimerOnTick;
            _closeTimer.Tick += CloseTimerOnTick;
        }

        private static void CloseTimerOnTick(object sender, EventArgs e)
        {
            CloseWindow(WindowCloseWay.Time);
        }

        /// <summary>
        /// Setting Continue to false ends the PushFrame loop started in Win_Loaded; the return
        /// value is not used.
        /// </summary>
        public object ExitFrame(object f)
        {
            ((DispatcherFrame)f).Continue = false;
            return null;
        }

        private static PickUpPenWindow CreateWindow(int position)
        {
            var win = new PickUpPenWindow();
            win.AddBtn(win, position);
            win.ClipWindow(win, position);

            return win;
        }

        /// <summary>
        /// The timer is stopped even when no window is current, and a call with no current window
        /// does nothing more.
        /// </summary>
        public static void CloseWindow(WindowCloseWay windowCloseWay)
        {
            _closeTimer.Stop();

            if (_pickUpPenWindow != null)
            {
                var closeWay = string.Empty;

                // WindowCloseWay.Time has no case, so closeWay stays empty and a timeout reports
                // no hide event.
                switch (windowCloseWay)
                {
                    case WindowCloseWay.Place:
                        closeWay = "place_pen";
                        break;
                    case WindowCloseWay.Click:
                        closeWay = "icon";
                        break;
                    case WindowCloseWay.KeyPoad:
                        closeWay = "keyboard";
                        break;
                    case WindowCloseWay.Blank:
                        closeWay = "blank";
                        break;
                }

                if (!string.IsNullOrEmpty(closeWay))
                {
                    Report.ReportEvent("hide_pendetection", "path_hide_pen", closeWay);
                }

                // The field is cleared before the storyboard starts, so any CloseWindow call
                // during the animation finds no window and only stops the timer.
                var closeWindowStoryboard = (Storyboard)_pickUpPenWindow?.FindResource("Animation.CloseWindow");
                _pickUpPenWindow = null;
                closeWindowStoryboard.Begin();
                Log.Info("关闭提笔窗口");
            }
        }

        /// <summary>
        /// Calls Close to end the window.
        /// </summary>
        private void CloseWindowAnimation_OnCompleted(object sender, EventArgs e)
        {
            Close();
        }

        private void ShowStoryboard_Completed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// For each FanBtnList entry, creates a menu button and an icon button, both tagged with
        /// that entry, and places them on separate canvases.
        /// </summary>
        private void AddBtn(PickUpPenWindow win, int position)
        {
            BtnClose.Tag = _pickUpPenWindowVM.CloseBtnPathData;

            //挂载Btn
            var menuStyle = (Style)win.FindResource("Btn.Menu");
            var iconStyle = (Style)win.FindResource("Btn.Icon");
            foreach (var fanBtn in _pickUpPenWindowVM.FanBtnList)
            {
                var btn = new Button();
                var icon = new Button();

                btn.Style = menuStyle;
                icon.Style = iconStyle;

                btn.Click += (s, e) =>
                    {
                        //防止点击多个菜单时此方法执行2次，导致报行为BUG
                        Deactivated -= CloseWindowAnimation_OnDeactivated;
                        // The click passes the captured corner position to the entry's action.
                        fanBtn.ClickAction?.Invoke(position);
                        Report.ReportEvent("hide_pendetection", "path_hide_pen", "function");
                        // Closes at once, without the close animation; the shared timer stops and
                        // the window is no longer the current one.
                        _closeTimer.Stop();
                        _pickUpPenWindow = null;
                        win.Close();
                    };

                btn.Tag = fanBtn;
                icon.Tag = fanBtn;
                win.PickUpPenCanvas.Children.Add(btn);
                win.IconCanvas.Children.Add(icon);
            }
        }

        /// <summary>
        /// Offsets the window by BigCircularRadius so that its corner sits at the screen corner.
        /// For example, on a 1920x1080 screen with radius 200, the left menu is at (-200, 880) and
        /// the right one is at (1720, 880).
        /// </summary>
        private void ClipWindow(PickUpPenWindow win, int position)
        {
            // 窗口和画布的关系
            win.WindowStartupLocation = WindowStartupLocation.Manual;
            win.Top = SystemParameters.PrimaryScreenHeight - _pickUpPenWindowVM.BigCircularRadius;

            if (position == 1)
            {
                win.Left = -_pickUpPenWindowVM.BigCircularRadius;
                win.ParentsCanvas.Style = (Style)win.FindResource("LeftMenu");
            }
            else
            {
                win.Left = SystemParameters.PrimaryScreenWidth - _pickUpPenWindowVM.BigCircularRadius;
                win.ParentsCanvas.Style = (Style)win.FindResource("RightMenu");
            }
        }

        #endregion --- Event ---

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow(WindowCloseWay.Click);
        }

        /// <summary>
        /// Losing activation, for example by clicking elsewhere, closes the window as a blank
        /// close.
        /// </summary>
        private void CloseWindowAnimation_OnDeactivated(object sender, EventArgs e)
        {
            CloseWindow(WindowCloseWay.Blank);
        }

        /// <summary>
        /// Reports the close as a keyboard close.
        /// </summary>
        public void DynamicCloseWindow()
        {
            CloseWindow(WindowCloseWay.KeyPoad);
        }
    }
}
