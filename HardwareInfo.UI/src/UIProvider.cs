/*
 * Implements IUIProvider by running every call on the WPF dispatcher with a blocking Invoke.
 * Callers on timer or device threads, such as the SP05 Watch loop, therefore wait until the window
 * work is done. Two windows are kept in object fields, the alert dialog and the laser point
 * window, and are cast back to Window when used. Some calls keep a single instance: a new alert
 * closes the previous one, the recognize window is reused if already open, and each SP20 tip
 * closes the earlier tips. Other calls delegate to static show and hide methods on window classes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using AppUtility;
using Cvte.Windows.Localization;
using HardwareInfo.Api;
using HardwareInfo.Api.Interface;
using HardwareInfo.UI.Common;
using HardwareInfo.UI.PickUpPenUI;
using HardwareInfo.UI.Sp05UI;
using HardwareInfo.UI.Sp06UI;
using HardwareInfo.Utils;

namespace HardwareInfo.UI
{
    /// <summary>
    /// 所有窗口的入口，每个调用都切到 UI 线程执行
    /// </summary>
    public class UIProvider : IUIProvider
    {
        private object _alertDialog;
        private object _laserPointWindow;

        public void ShowAlertDialog(string title, string content, string buttonContent, Action okAction) => OnUiThread(() =>
        {
            // Dispatcher.Invoke from the dispatcher's own thread runs the delegate inline, so the
            // previous alert is closed before the new one is made.
            CloseAlertDialog();
            var dialog = new TextWindow(content, buttonContent, okAction) { Title = title };
            _alertDialog = dialog;
            dialog.Show();
        });

        public void CloseAlertDialog() => OnUiThread(() =>
        {
            (_alertDialog as Window)?.Close();
            _alertDialog = null;
        });

        /// <summary>
        /// 同一时间只有一个识别窗口
        /// </summary>
        public void ShowRecognizeWindow() => OnUiThread(() =>
        {
            // An open RecognizeWindow is reused, and Activate brings it to the front.
            var window = Application.Current.Windows.OfType<RecognizeWindow>().FirstOrDefault() ?? new RecognizeWindow();
            window.Show();
            window.Activate();
        });

        /// <summary>
        /// A new window is made on every call, so repeated losses stack windows.
        /// </summary>
        public void ShowVoiceServerLostWindow() => OnUiThread(() => new TextWindow(Lang.Get("Lang.VoiceServerLost")).Show());

        public void ShowHint(bool isShowRepairGrid) =>
            OnUiThread(() => new TextWindow(Lang.Get(isShowRepairGrid ? "Lang.Sp06RepairHint" : "Lang.Sp06Hint")).Show());

        public void ShowConnected() => OnUiThread(ConnectedWindow.ShowConnected);

        public void HideConnected() => OnUiThread(ConnectedWindow.HideConnected);

        public void ShowNewPen(ushort vid, ushort pid, string deviceId) => OnUiThread(() => NewPenWindow.ShowNewPen(vid, pid, deviceId));

        public void HideNewPen() => OnUiThread(NewPenWindow.HideNewPen);

        public void ShowTip(string text) => OnUiThread(() => TipWindow.ShowTip(text));

        public void ShowRepair() => OnUiThread(() =>
        {
            // IsPairing is set before the window opens so a pair answer from the receiver reaches
            // PairSuccess.
            Service.Sp05Monitor.IsPairing = true;
            new PairingWindow().Show();
        });

        public Task ShowShortcutMenu(int position) => ShowPenPickedUpWindow(position);

        /// <summary>
        /// Invoke with a Task-returning delegate hands back the Task that
        /// PickUpPenWindow.ShowWindow made on the UI thread. ShowShortcutMenu takes this same path.
        /// </summary>
        public Task ShowPenPickedUpWindow(int position) => Application.Current.Dispatcher.Invoke(() => PickUpPenWindow.ShowWindow(position));

        public void ClosePenPickedUpWindow(WindowCloseWay windowCloseWay) => OnUiThread(() => PickUpPenWindow.CloseWindow(windowCloseWay));

        /// <summary>
        /// Creates the window without showing it. The Closed handler clears the field so the next
        /// call builds a new one, while Hide keeps it alive.
        /// </summary>
        public void InitLaserPointWindow() => OnUiThread(() =>
        {
            if (_laserPointWindow != null)
            {
                return;
            }

            var window = new TextWindow(Lang.Get("Lang.LaserPoint"));
            window.Closed += (s, e) => _laserPointWindow = null;
            _laserPointWindow = window;
        });

        public void ShowLaserPoint() => OnUiThread(() =>
        {
            // The nested OnUiThread call runs inline on the UI thread, so the field is set before
            // it is cast.
            InitLaserPointWindow();
            ((Window)_laserPointWindow).Show();
        });

        /// <summary>
        /// Does nothing when the window was never created or has been closed.
        /// </summary>
        public void HideLaserPoint() => OnUiThread(() => (_laserPointWindow as Window)?.Hide());

        public void ShowSp20_PairingWindow() => ShowSp20Tip("Lang.Sp20Pairing");

        /// <summary>
        /// With the default false the instruction text is shown; true shows the pair-success text.
        /// </summary>
        public void ShowSp20_InstructionWindow(bool isShowSuccessTip = false) =>
            ShowSp20Tip(isShowSuccessTip ? "Lang.Sp20PairSuccess" : "Lang.Sp20Instruction");

        public void ShowSp20_LogoutWindow() => ShowSp20Tip("Lang.Sp20Logout");

        public void ShowSp20_PowerWindow() => ShowSp20Tip("Lang.Sp20Power");

        public void ShowSp20_PairTipWindow() => ShowSp20Tip("Lang.Sp20PairTip");

        /// <summary>
        /// SP20 的提示同一时间只显示一个
        /// </summary>
        private static void ShowSp20Tip(string textKey) => OnUiThread(() =>
        {
            // Every SP20 tip still open is closed first, so only one shows at a time.
            WindowUtil.TryCloseAllSp20TipWindow();
            new Sp20TipWindow(Lang.Get(textKey)).Show();
        });

        /// <summary>
        /// Needs Application.Current to exist, and blocks the caller until the action finishes.
        /// </summary>
        private static void OnUiThread(Action action) => Application.Current.Dispatcher.Invoke(action);
    }
}
