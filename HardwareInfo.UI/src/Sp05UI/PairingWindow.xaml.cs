/*
 * Pen pairing window. PairPen_Click sends the pairing request, shows the tip panels and starts a
 * 10-second timeout. A PairSuccess reply above 0x10 shows the success panels, and a timeout shows
 * the failure panels. While _isPairing is true, deactivation re-activates the window. Otherwise,
 * deactivation clears Sp05Monitor.IsPairing and closes the window.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Cvte.IO;
using static HardwareInfo.Api.Service;
using Image = System.Windows.Controls.Image;
using Button = System.Windows.Controls.Button;
using Application = System.Windows.Application;
namespace HardwareInfo.UI.Sp05UI
{
public partial class PairingWindow
    {
        private DispatcherTimer _timer;
        /// <summary>
        /// Reset on each pairing attempt, so only the first qualifying reply of that attempt
        /// switches the panels.
        /// </summary>
        private bool _isFirstSuccess = true;
        public PairingWindow()
        {
            InitializeComponent();
            // Added here and removed when the window closes.
            Sp05Monitor.PairSuccess += DataReceived;
            Closed += (s, e) => Sp05Monitor.PairSuccess -= DataReceived;
            Loaded += OnLoaded;
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Activate();
        }
        private bool _isPairing;

        private void PairPen_Click(object sender, RoutedEventArgs e)
        {
            Sp05Monitor.SendSp();
            _isFirstSuccess = true;
            _isPairing = true;
            PairPen.Visibility = Visibility.Hidden;
            SuccessPanel.Visibility = Visibility.Hidden;
            TipPanel.Visibility = Visibility.Visible;
            LineTipsGrid.Visibility = Visibility.Visible;

            RestartTimer(10);
        }



        /// <summary>
        /// On first use, creates the timer and attaches its handler once. Later calls stop and
        /// restart it, so the countdown starts over. The interval is in seconds.
        /// </summary>
        private void RestartTimer(int interval)
        {
            if (_timer == null)
            {
                _timer = new DispatcherTimer();
                _timer.Tick += Timer_Tick;
                _timer.Interval = TimeSpan.FromSeconds(interval);
                _timer.Start();
            }
            else
            {
                _timer.Stop();
                _timer.Interval = TimeSpan.FromSeconds(interval);
                _timer.Start();
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            HideToastInner();
        }

        /// <summary>
        /// The timer is dropped after it fires, so the next RestartTimer creates a new one.
        /// </summary>
        private void HideToastInner()
        {
            _timer?.Stop();
            _timer = null;
            Application.Current.Dispatcher.BeginInvoke(new Action(TimeOut));
        }
        /// <summary>
        /// Deactivation during pairing takes focus back instead of closing the window.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            if (_isPairing)
            {
                Activate();
                return;
            }
            Sp05Monitor.IsPairing = false;
            Close();
        }

        private void InUse_Click(object sender, RoutedEventArgs e)
        {
            // Hides rather than closes, so Closed is not raised and the PairSuccess handler stays
            // attached.
            Hide();
        }

        private void TimeOut()
        {
            SuccessPanel.Visibility = Visibility.Hidden;
            TipPanel.Visibility = Visibility.Hidden;
            FailedPanel.Visibility = Visibility.Visible;
            LineTipsGrid.Visibility = Visibility.Hidden;
            WarningTipsGrid.Visibility = Visibility.Visible;
            // Clearing the flag lets the next deactivation close the window.
            _isPairing = false;
        }

        /// <summary>
        /// May be raised off the UI thread, so panel changes are queued through the dispatcher. Only
        /// a reply that counts as success stops the timeout.
        /// </summary>
        public void DataReceived(object sender, byte e)
        {
            Log.Info($"接收到的信息：{e}");
            // For example, a reply of 0x10 is ignored and 0x11 counts as success.
            if (_isFirstSuccess && e > 0x10)
            {
                _timer?.Stop();
                Application.Current.Dispatcher.BeginInvoke(new Action(FirstSuccessPair));
                // Later replies are ignored until PairPen is clicked again.
                _isFirstSuccess = false;
            }
        }

        private void FirstSuccessPair()
        {
            LineTipsGrid.Visibility = Visibility.Hidden;
            WarningTipsGrid.Visibility = Visibility.Hidden;
            InstructionGrid.Visibility = Visibility.Visible;
            TipPanel.Visibility = Visibility.Hidden;
            FailedPanel.Visibility = Visibility.Hidden;
            SuccessPanel.Visibility = Visibility.Visible;
            InUse.Visibility = Visibility.Visible;
            _isPairing = false;
        }
    }
}
