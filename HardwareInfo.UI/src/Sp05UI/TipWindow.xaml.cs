/*
 * Short-lived toast that shows text and closes itself after 2000 ms. Every size change places it
 * horizontally centred on the primary screen, 178 units above the bottom.
 */
using Cvte.Windows.Threading;
using System.Windows;
using HardwareInfo.Api.Interface;
using AppUtility;
namespace HardwareInfo.UI.Sp05UI
{
    public partial class TipWindow
    {
        public static void ShowTip(string text)
        {
            var tipWindow = new TipWindow(text)
            {
                TipTextBlock = { Text = text }
            };
            tipWindow.Show();
        }

        public TipWindow(string text)
        {
            InitializeComponent();
            SizeChanged += TipWindow_SizeChanged;
            TipTextBlock.Text = text;
            DispatcherTask.Start(2000, Close);
        }

        private void TipWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Top = SystemParameters.PrimaryScreenHeight - 178;
            // For example, with a screen width of 1920 and a window width of 400, Left is 760.
            Left = (SystemParameters.PrimaryScreenWidth - Width) * 0.5;
        }
    }
}
