/*
 * Keeps one shared window that the static calls show, bring to the front and hide. ShowConnected
 * shows and activates the single instance, then sets Topmost on and off so it rises above other
 * windows without staying pinned there. Losing focus or a close request only hides it, so the same
 * instance can be shown again. The constructor subscribes to Sp05Monitor.Connected, whose handler
 * only writes a log entry.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Cvte.IO;
using HardwareInfo.Api;
using HardwareInfo.Api.Interface;
using static HardwareInfo.Api.Service;
using HardwareInfo.Business;
using Timer = System.Timers.Timer;

namespace HardwareInfo.UI.Sp05UI
{
    /// <summary>
    /// Interaction logic for ConnectedWindow.xaml
    /// </summary>
    public partial class ConnectedWindow : Window, ISp05TipWindow
    {

        private static readonly ConnectedWindow Instance = new ConnectedWindow();

        public ConnectedWindow()
        {
            InitializeComponent();
            Sp05Monitor.Connected += Connected;

        }

        public static void ShowConnected()
        {
            Instance.Show();
            Instance.Activate();

            // Setting Topmost true then false raises the window once but leaves it as a normal
            // window.
            Instance.Topmost = true;
            Instance.Topmost = false;
        }

        public static void HideConnected()
        {
            Instance.Hide();
        }

        private void RePair_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                Cvte.Composition.Container.Current.Get<IUIProvider>().ShowRepair();
            });
        }
        private void Window_Deactivated(object sender, EventArgs e)
        {
            Hide();
        }

        #region 处理板卡返回的信息

        private void Connected(object sender, EventArgs e)
        {
            Cvte.IO.Log.Info("接收到已连接信息");
        }

        #endregion

        protected override void OnClosing(CancelEventArgs e)
        {
            Hide();
            // Cancelling the close keeps the static Instance usable, because a closed WPF window
            // cannot be shown again.
            e.Cancel = true;
        }
    }
}
