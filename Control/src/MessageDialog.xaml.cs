/*
 * Shows a short-lived message window. The static Show builds a new private instance, picks its
 * status icon from a named resource by the enum value, sets the text and passes the seconds on to
 * the instance Show overload, so each call makes its own window.
 */
using System;

namespace Control
{
    /// <summary>
    /// 带图标和文本的对话框
    /// </summary>
    public partial class MessageDialog
    {
        /// <summary>
        /// Message对话框
        /// </summary>
        /// <param name="text">文本</param>
        /// <param name="icon">图标</param>
        /// <param name="seconds">保留时间</param>
        public static void Show(string text, MessageDialogImage icon = MessageDialogImage.None, int seconds = 3)
        {
            var messageWindow = new MessageDialog();
            // FindResource throws when the key is missing, and the as cast leaves Source null when
            // the resource is not an ImageSource. A value outside the three enum members, such as
            // a cast integer, throws before any window is shown.
            switch (icon)
            {
                case MessageDialogImage.None:
                    messageWindow.StateIcon.Source = null;
                    break;
                case MessageDialogImage.Successed:
                    messageWindow.StateIcon.Source = messageWindow.FindResource("Image.Successed") as System.Windows.Media.ImageSource;
                    break;
                case MessageDialogImage.Failed:
                    messageWindow.StateIcon.Source = messageWindow.FindResource("Image.Failed") as System.Windows.Media.ImageSource;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("icon", icon, null);
            }
            messageWindow.StateText.Text = text;
            messageWindow.Show(seconds);
        }

        /// <summary>
        /// Private, so windows are made only through the static Show.
        /// </summary>
        private MessageDialog()
        {
            InitializeComponent();
            SetMaximize(true);
            SetCloseOnTouchOutside(true);
        }
    }

    public enum MessageDialogImage
    {
        /// <summary>
        /// 没有图标
        /// </summary>
        None,
        /// <summary>
        /// 成功
        /// </summary>
        Successed,
        /// <summary>
        /// 失败
        /// </summary>
        Failed
    }
}
