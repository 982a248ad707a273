/*
 * Single, reused prompt window for a newly detected pen. ShowNewPen stores the device's vid, pid
 * and id in static fields, replacing earlier values. UseNewPen_Click connects the pen with those
 * values through Sp05Monitor and shows the connected UI on the application dispatcher. Closing is
 * turned into hiding, so the one instance stays usable.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Cvte.Composition;
using Container = Cvte.Composition.Container;
using HardwareInfo.Api.Interface;
using static HardwareInfo.Api.Service;
namespace HardwareInfo.UI.Sp05UI
{
    public partial class NewPenWindow : ISp05TipWindow
    {
        private static readonly NewPenWindow Instance = new NewPenWindow();
        private static ushort _vid;
        private static ushort _pid;
        private static string _deviceId;
        public NewPenWindow()
        {
            InitializeComponent();
        }

        public static void ShowNewPen(ushort vid, ushort pid, string deviceId)
        {
            _vid = vid;
            _pid = pid;
            _deviceId = deviceId;
            Instance.Show();
            Instance.Activate();
            // Setting Topmost to true and then to false brings the window to the front without
            // leaving it always on top.
            Instance.Topmost = true;
            Instance.Topmost = false;
        }

        public static void HideNewPen()
        {
            Instance.Hide();
        }

        private void UseNewPen_Click(object sender, RoutedEventArgs e)
        {
            Instance.Hide();
            Sp05Monitor.ConnectSp(_vid, _pid, _deviceId);
            Application.Current.Dispatcher.Invoke(Container.Current.Get<IUIProvider>().ShowConnected);
        }

        private void Ignore_Click(object sender, RoutedEventArgs e)
        {
            Instance.Hide();
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            Hide();
        }

        /// <summary>
        /// Cancelling the close keeps the static instance alive for later ShowNewPen calls.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            Hide();
            e.Cancel = true;
        }
    }
}
