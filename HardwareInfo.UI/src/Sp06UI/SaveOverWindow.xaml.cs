/*
 * Code-behind of a XAML window whose only behavior here is closing when its OK button is clicked.
 */
using System.Windows;

namespace HardwareInfo.UI.Sp06UI
{
    /// <summary>
    /// 导出完成窗口，显示保存的文件路径
    /// </summary>
    public partial class SaveOverWindow
    {
        public SaveOverWindow()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
