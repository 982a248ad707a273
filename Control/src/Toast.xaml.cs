/*
 * Shows queued floating messages in one window that runs on its own background STA thread. The
 * first static Show creates that window with its first message, and later Show, Clear and Disable
 * calls queue their work onto the window's dispatcher. A DispatcherTimer drives the queue: each
 * tick shows the oldest message for its seconds, hides the window when the list is empty, or
 * closes it after Disable, which resets the static flag so the next Show starts a new window.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Control
{
    /// <summary>
    /// 浮动消息框
    /// </summary>
    public partial class Toast
    {
        private static Toast _instance;
        private static bool _initialized;
        private DispatcherTimer _timer;
        /// <summary>
        /// Pending messages in arrival order, each paired with its display time in seconds, and
        /// touched only on the window's thread.
        /// </summary>
        private readonly List<KeyValuePair<string, int>> _messageList = new List<KeyValuePair<string, int>>();
        private readonly Storyboard _twinkleStoryboard;
        private readonly Storyboard _hideStoryboard;
        /// <summary>
        /// Set by Disable, so that the next tick closes the window instead of showing messages.
        /// </summary>
        private bool _isSwitchOff;

        /// <summary>
        /// 展示消息
        /// </summary>
        /// <param name="message">消息</param>
        /// <param name="seconds">保留时间</param>
        public static void Show(string message, int seconds = 3)
        {
            if (!_initialized)
            {
                _initialized = true;
                // The window runs on its own STA thread, and ShowDialog keeps that thread's
                // message loop alive until SwitchOff closes the window. Show waits until the
                // window exists, so a message right after this one is not dropped.
                var created = new ManualResetEventSlim();
                var thread = new Thread(() =>
                                        {
                                            _instance = new Toast();
                                            _instance.AddMessage(message, seconds);
                                            created.Set();
                                            _instance.ShowDialog();
                                        });
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                created.Wait();
            }
            else
            {
                // The message list and the timer belong to the window's thread, so the change is
                // queued there.
                var instance = _instance;
                instance?.Dispatcher.BeginInvoke(new Action(() => instance.AddMessage(message, seconds)));
            }
        }

        /// <summary>
        /// 立即清空消息列表
        /// </summary>
        public static void Clear()
        {
            var instance = _instance;
            instance?.Dispatcher.BeginInvoke(new Action(instance.ClearMessage));
        }

        public static void Disable()
        {
            var instance = _instance;
            instance?.Dispatcher.BeginInvoke(new Action(instance.SwitchOff));
        }

        private Toast()
        {
            InitializeComponent();
            WindowExtensions.SetWindowNoActivate(this);
            SizeChanged += Toast_SizeChanged;
            // Both keys must resolve to Storyboards, because Timer_Tick uses them with no null
            // check.
            _twinkleStoryboard = Resources["TwinkleStoryboard"] as Storyboard;
            _hideStoryboard = Resources["UnloadedStoryboard"] as Storyboard;
        }

        /// <summary>
        /// 关闭消息框
        /// </summary>
        private void SwitchOff()
        {
            _isSwitchOff = true;
            CheckTimer();
        }

        /// <summary>
        /// 检查并开启计时器
        /// </summary>
        private void CheckTimer()
        {
            // The 100 ms first interval lets a newly queued message show almost at once. A running
            // timer is left alone, so a new message, or a Disable, waits until the current
            // message's time ends.
            if (_timer == null)
            {
                _timer = new DispatcherTimer();
                _timer.Tick += Timer_Tick;
                _timer.Interval = TimeSpan.FromMilliseconds(100);
                _timer.Start();
            }
            else if (!_timer.IsEnabled)
            {
                _timer.Interval = TimeSpan.FromMilliseconds(100);
                _timer.Start();
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            if (_isSwitchOff)
            {
                _timer.Stop();
                // Reset so that a later Show builds a new window on a new thread once ShowDialog
                // returns.
                _initialized = false;
                DialogResult = true;
                Close();
            }
            else if (_messageList.Count > 0)
            {
                // For example, Show("a", 3) then Show("b", 5): after 100 ms "a" shows and the
                // interval becomes 3 s; at 3 s "b" shows for 5 s; at the next tick the list is
                // empty, the timer stops and the hide animation runs. The seconds are read before
                // RemoveAt drops the entry.
                TextBlock.Text = _messageList[0].Key;
                RestartTimer(_messageList[0].Value);
                _messageList.RemoveAt(0);
                // Stopping the hide animation first brings a fading window back for the new text.
                _hideStoryboard.Stop();
                _twinkleStoryboard.Begin();
            }
            else
            {
                _timer.Stop();
                _hideStoryboard.Begin();
            }
        }

        /// <summary>
        /// 重启计时器
        /// </summary>
        /// <param name="interval">时间</param>
        private void RestartTimer(int interval)
        {
            _timer.Stop();
            // Zero seconds give a zero interval, and a negative value makes the Interval setter
            // throw.
            _timer.Interval = TimeSpan.FromSeconds(interval);
            _timer.Start();
        }

        /// <summary>
        /// 增加消息
        /// </summary>
        /// <param name="message">消息</param>
        /// <param name="second">保留时间</param>
        private void AddMessage(string message, int second)
        {
            _messageList.Add(new KeyValuePair<string, int>(message, second));
            CheckTimer();
        }

        /// <summary>
        /// 清空消息列表
        /// </summary>
        private void ClearMessage()
        {
            // A message already on screen stays until its time runs out, and then the empty list
            // hides the window.
            _messageList.Clear();
        }

        private void Toast_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The window is centred on the primary screen and sits 200 units above its bottom; a
            // 1920-wide screen and a 400-wide toast give a Left of 760.
            Left = (SystemParameters.PrimaryScreenWidth - e.NewSize.Width) / 2;
            Top = SystemParameters.PrimaryScreenHeight - 200;
        }
    }
}
