/*
 * Shows a borderless, topmost, semi-transparent dialog that sizes to its content and opens
 * centered on screen. It can close itself after a timer, switch to filling the screen, and close
 * when a mouse press lands outside its content. The constructor sets the window chrome and hooks
 * the preview mouse handler, so every press passes through the outside-click check.
 * SetCloseOnTouchOutside only flips the flag that the handler reads.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Control
{
    /// <summary>
    /// 无边框的内容对话框：可定时关闭、最大化铺满屏幕、点击内容以外的区域关闭
    /// </summary>
    public class ContentDialog : Window
    {
        private bool _isCloseOnTouchOutside;

        public ContentDialog()
        {
            // WPF allows AllowsTransparency only with WindowStyle.None, so the style is set before
            // transparency is turned on.
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            // Alpha 0x66 is 102 of 255, so the area around the content is about 40% opaque black.
            Background = new SolidColorBrush(Color.FromArgb(0x66, 0, 0, 0));
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Topmost = true;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/Control;component/src/Images.xaml")
            });
            PreviewMouseDown += OnPreviewMouseDown;
        }

        /// <summary>
        /// 显示对话框，到时自动关闭
        /// </summary>
        /// <param name="seconds">保留时间</param>
        public void Show(int seconds)
        {
            Show();
            // Each call makes its own timer, and stopping it inside Tick makes it fire only once.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(seconds) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                Close();
            };
            timer.Start();
        }

        /// <summary>
        /// 是否铺满整个屏幕，内容居中
        /// </summary>
        public void SetMaximize(bool isMaximize)
        {
            // Sizing is switched to Manual while maximized so the content size does not drive the
            // window size.
            SizeToContent = isMaximize ? SizeToContent.Manual : SizeToContent.WidthAndHeight;
            WindowState = isMaximize ? WindowState.Maximized : WindowState.Normal;
        }

        /// <summary>
        /// 是否在点击内容以外的区域时关闭
        /// </summary>
        public void SetCloseOnTouchOutside(bool isCloseOnTouchOutside)
        {
            _isCloseOnTouchOutside = isCloseOnTouchOutside;
        }

        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Closes only when the press starts neither on the content element nor inside it, that
            // is on the translucent background. Content that is not a Visual, such as a plain
            // string, never closes the window.
            if (_isCloseOnTouchOutside && Content is Visual content && e.OriginalSource is DependencyObject source
                && source != content && !content.IsAncestorOf(source))
            {
                Close();
            }
        }
    }
}
