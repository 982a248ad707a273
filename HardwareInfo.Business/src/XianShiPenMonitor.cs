/*
 * Turns pen key codes from the device detector into actions on marking, screen-mirroring and
 * screenshot apps. Init subscribes to the detector's GetKey event and starts one long-running
 * consumer of a blocking queue, so each key only enqueues an action, and actions run one at a
 * time, in arrival order, off the reading thread. Actions choose a target by the process name of
 * the top window. In the waiting form, a random pair key is passed to the launched app; its answer
 * comes back as a new start of this single-instance app, matched by that key within three seconds.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Cvte.IO;
using Cvte.Windows;
using HardwareInfo.Business.Common;
using HardwareInfo.Utils;
using ForegroundWindow = HardwareInfo.Utils.PickUpTopWin.ForegroundWindow;

namespace HardwareInfo.Business
{
    /// <summary>
    /// 现时笔监听类
    /// </summary>
    public class XianShiPenMonitor
    {
        /// <summary>
        /// Call this once, on a thread where Application.Current is the SingleInstanceApp, before
        /// any key arrives. The cast throws if the current application is another type, and the
        /// reply-waiting paths need _singleInstanceApp.
        /// </summary>
        public void Init()
        {
            _singleInstanceApp = (SingleInstanceApp) Application.Current;

            //单线程,阻塞队列的消费方式
            Task.Factory.StartNew(DoPenAction, TaskCreationOptions.LongRunning);

            //初始化HID监听
            XianShiPenDetect xianShiPenDetect = new XianShiPenDetect();
            xianShiPenDetect.GetKey += XianShiPenDetect_GetKey;
        }

        /// <summary>
        /// 顺序执行消息队列的消息
        /// </summary>
        private void DoPenAction()
        {
            // GetConsumingEnumerable blocks while the queue is empty, so this loop waits for new
            // actions until adding is marked complete; an exception is logged and the next action
            // still runs.
            foreach (Action action in _blockingCollection.GetConsumingEnumerable())
            {
                try
                {
                    action.Invoke();
                }
                catch (Exception e)
                {
                    Log.Error($"执行操作出现异常:{e}");
                }
            }
        }

        /// <summary>
        /// 监听HID上来的消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="key"></param>
        private void XianShiPenDetect_GetKey(object sender, int key)
        {
            // This runs on the detector's reading thread and only enqueues, so a slow action does
            // not delay the next device read. For example, key 3 (MsgC) queues MsgAToEAction like
            // keys 1 to 5, key 12 queues the long-press export, and 6, 8 or 10 reach the error
            // log.
            switch (key)
            {
                case MsgA:
                case MsgB:
                case MsgC:
                case MsgD:
                case MsgE:
                    // The collection has no capacity limit, so TryAdd and Add both succeed at once
                    // while adding is open.
                    _blockingCollection.TryAdd(MsgAToEAction); //添加消息
                    break;
                case MsgBackspace:
                    _blockingCollection.TryAdd(MsgBackspaceAction);
                    break;
                case MsgPageDown:
                    _blockingCollection.TryAdd(MsgPageDownAction);
                    break;
                case MsgPageUp:
                    _blockingCollection.Add(MsgPageUpAction);
                    break;
                case MsgBackspaceLong:
                    _blockingCollection.Add(MsgBackspaceLongAction);
                    break;
                default:
                    Log.Error($"得到一个莫名奇妙的值:{key}");
                    break;
            }
        }

        /// <summary>
        /// ABCDE的相关事件
        /// </summary>
        private void MsgAToEAction()
        {
            try
            {
                // All five letter keys start a mark session; which app gets it depends on the top
                // window's process.
                string action = "startmark";
                IntPtr hwnd = WindowUtil.GetTopWindow();
                string? processName = ForegroundWindow.GetProcessName(hwnd);
                Log.Info($"当前置顶窗口为：{processName}, 句柄为：{hwnd}");
                // Because && binds tighter than ||, this means no name, or a name that is none of
                // ScreenMirror, MultipleMark and WhiteBoard; in that case the frozen-screen mark
                // starts without waiting for a reply.
                if (string.IsNullOrEmpty(processName) || !ScreenMirrorName.Equals(processName) &&
                    !MultipleMarkName.Equals(processName) && !WhiteboardProcessor.WhiteboardName.Equals(processName))
                {
                    SendMsgToSingleMark(action, false);
                    return;
                }

                // With multi-page mark on top, it is asked first and waited on; if it declines,
                // times out or is not running, the frozen-screen mark is started instead.
                if (MultipleMarkName.Equals(processName))
                {
                    Log.Info("本地多页批注窗口化置顶");
                    if (SendMsgToMultiMark(action, true))
                    {
                        return;
                    }

                    SendMsgToSingleMark(action, false);
                    return;
                }

                // ScreenMirror follows the same ask-then-fall-back pattern. With the whiteboard on
                // top, none of these branches runs and the key has no effect.
                if (ScreenMirrorName.Equals(processName))
                {
                    Log.Info("传屏窗口化置顶");
                    if (SendMsgToScreenMirror(action, true))
                    {
                        return;
                    }

                    SendMsgToSingleMark(action, false);
                }
            }
            catch (Exception e)
            {
                Log.Error($"执行MsgAToEAction方法出现异常:{e.Message}", e);
            }
        }

        /// <summary>
        /// 冻屏批注不需要回调
        /// </summary>
        /// <param name="action"></param>
        /// <param name="isBack"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private bool SendMsgToSingleMark(string action, bool isBack, params string[] parameters)
        {
            // Without a reply, the app is started with an empty pair key and true is returned at
            // once.
            if (!isBack)
            {
                ProcessHelper.PStartWithParams("com.cvte.sollevo.writing.mark", action, string.Empty, false, parameters);
                return true;
            }

            // The pair key is a GUID written as 32 hex digits without hyphens; the reply carries
            // it back, so overlapping requests are not mixed up.
            string guid = Guid.NewGuid().ToString("N");
            ManualResetEvent manualResetEvent = new ManualResetEvent(false);
            bool singleMarkResponse = false;
            // Subscribing before the start ensures a fast reply cannot arrive before the handler
            // is attached.
            _singleInstanceApp.OtherInstanceStartedUp += HelperWithSingleMark;
            Log.Info("当前系统内存在冻屏批注客户端，向冻屏批注客户端发消息");
            ProcessHelper.PStartWithParams("com.cvte.sollevo.writing.mark", action, guid, true, parameters);
            // This waits up to 3000 ms on the queue's consumer thread, so later pen keys wait
            // behind this request.
            if (manualResetEvent.WaitOne(3000))
            {
                if (singleMarkResponse)
                {
                    Log.Info("冻屏批注正确处理了该请求");
                    manualResetEvent.Dispose();
                    return true;
                }

                Log.Info("冻屏批注不处理该请求");
            }
            else
            {
                // On timeout the handler is detached here; after a matching reply, the handler
                // detached itself.
                _singleInstanceApp.OtherInstanceStartedUp -= HelperWithSingleMark;
                Log.Error("超时，不反应了");
            }

            manualResetEvent.Dispose();
            // False after a timeout, and also when the app answered with anything other than text
            // that parses as true.
            return singleMarkResponse;

            // Runs for every new start of this app; a start without --pairkey, or with another
            // request's key, is ignored.
            void HelperWithSingleMark(object sender, OtherInstanceStartedUpEventArgs e)
            {
                StartArgsParser startArgsParser = new StartArgsParser(e.CommandLineArgs);
                if (startArgsParser.HasInner("--pairkey"))
                {
                    //获取键
                    string? pairKey = (string) startArgsParser.GetInner("--pairkey").Take();

                    //键匹配才处理
                    if (!guid.Equals(pairKey))
                    {
                        return;
                    }

                    string result = (string) startArgsParser.GetInner("--result").Take();
                    Log.Info($"HardwareInfo收到{pairKey}的对应Response：{result}");

                    // bool.TryParse ignores case, so "True" and "true" count as accepted; text
                    // that does not parse leaves the response false, which the caller treats as
                    // declined.
                    bool.TryParse(result, out singleMarkResponse);
                    manualResetEvent.Set();
                    _singleInstanceApp.OtherInstanceStartedUp -= HelperWithSingleMark;
                }
            }
        }

        /// <summary>
        /// 传屏批注处理
        /// </summary>
        private bool SendMsgToScreenMirror(string action, bool isBack, params string[] parameters)
        {
            // When no ScreenMirror process exists, false is returned without launching anything,
            // which lets callers fall back to another app.
            Process[] processes = Process.GetProcessesByName(ScreenMirrorName);
            if (!processes.Any())
            {
                return false;
            }

            if (!isBack)
            {
                ProcessHelper.PStartWithParams("com.cvte.sollevo.screenmirror", action, string.Empty, false, parameters);
                return true;
            }

            string guid = Guid.NewGuid().ToString("N");
            ManualResetEvent manualResetEvent = new ManualResetEvent(false);
            bool screenMirrorResponse = false;
            _singleInstanceApp.OtherInstanceStartedUp += HelperWithScreenMirror;
            Log.Info("当前系统内存在传屏客户端，向传屏客户端发消息");
            ProcessHelper.PStartWithParams("com.cvte.sollevo.screenmirror", action, guid, true, parameters);
            // Uses the same 3000 ms reply wait and pair-key matching as the frozen-screen mark
            // path.
            if (manualResetEvent.WaitOne(3000))
            {
                if (screenMirrorResponse)
                {
                    Log.Info("传屏批注正确处理了该请求");
                    manualResetEvent.Dispose();
                    return true;
                }

                Log.Info("传屏批注不处理该请求");
            }
            else
            {
                _singleInstanceApp.OtherInstanceStartedUp -= HelperWithScreenMirror;
                Log.Error("超时，不反应了");
            }

            manualResetEvent.Dispose();
            return screenMirrorResponse;

            void HelperWithScreenMirror(object sender, OtherInstanceStartedUpEventArgs e)
            {
                StartArgsParser startArgsParser = new StartArgsParser(e.CommandLineArgs);
                if (startArgsParser.HasInner("--pairkey"))
                {
                    //获取键
                    string? pairKey = (string) startArgsParser.GetInner("--pairkey").Take();

                    //键匹配才处理
                    if (!guid.Equals(pairKey))
                    {
                        return;
                    }

                    string result = (string) startArgsParser.GetInner("--result").Take();
                    Log.Info($"HardwareInfo收到{pairKey}的对应Response：{result}");

                    bool.TryParse(result, out screenMirrorResponse);
                    manualResetEvent.Set();
                    _singleInstanceApp.OtherInstanceStartedUp -= HelperWithScreenMirror;
                }
            }
        }


        /// <summary>
        /// 多页批注处理
        /// </summary>
        /// <param name="action"></param>
        /// <param name="isBack"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private bool SendMsgToMultiMark(string action, bool isBack, params string[] parameters)
        {
            // A request is sent only to a MultipleMark process that is already running; false here
            // sends the caller to its fallback.
            if (!Process.GetProcessesByName(MultipleMarkName).Any())
            {
                return false;
            }

            if (!isBack)
            {
                ProcessHelper.PStartWithParams("com.cvte.sollevo.writing.multiplemark", action, string.Empty, false, parameters);
                return true;
            }

            string guid = Guid.NewGuid().ToString("N");
            ManualResetEvent manualResetEvent = new ManualResetEvent(false);
            bool multiMarkResponse = false;
            _singleInstanceApp.OtherInstanceStartedUp += HelperWithMultiMark;
            Log.Info("当前系统内存在本地多页批注客户端，向本地多页批注客户端发消息");
            ProcessHelper.PStartWithParams("com.cvte.sollevo.writing.multiplemark", action, guid, true, parameters);
            if (manualResetEvent.WaitOne(3000))
            {
                if (multiMarkResponse)
                {
                    Log.Info("本地多页批注正确处理了该请求");
                    manualResetEvent.Dispose();
                    return true;
                }

                Log.Info("本地多页批注不处理该请求");
            }
            else
            {
                _singleInstanceApp.OtherInstanceStartedUp -= HelperWithMultiMark;
                Log.Error("超时，不反应了");
            }

            manualResetEvent.Dispose();
            return multiMarkResponse;

            void HelperWithMultiMark(object sender, OtherInstanceStartedUpEventArgs e)
            {
                StartArgsParser startArgsParser = new StartArgsParser(e.CommandLineArgs);
                if (startArgsParser.HasInner("--pairkey"))
                {
                    //获取键
                    string? pairKey = (string) startArgsParser.GetInner("--pairkey").Take();

                    //键匹配才处理
                    if (!guid.Equals(pairKey))
                    {
                        return;
                    }

                    string result = (string) startArgsParser.GetInner("--result").Take();
                    Log.Info($"HardwareInfo收到{pairKey}的对应Response：{result}");

                    bool.TryParse(result, out multiMarkResponse);
                    manualResetEvent.Set();
                    _singleInstanceApp.OtherInstanceStartedUp -= HelperWithMultiMark;
                }
            }
        }

        /// <summary>
        /// 对后退键的处理
        /// </summary>
        private void MsgBackspaceAction()
        {
            // The back key exits marking only in the app whose process owns the top window,
            // without waiting for a reply; any other top window is ignored.
            string action = "exitmark";
            IntPtr hwnd = WindowUtil.GetTopWindow();
            string? processName = ForegroundWindow.GetProcessName(hwnd);
            Log.Info($"当前置顶窗口为：{processName}, 句柄为：{hwnd}");
            if (SingleMarkName.Equals(processName))
            {
                SendMsgToSingleMark(action, false);
                return;
            }

            if (MultipleMarkName.Equals(processName))
            {
                SendMsgToMultiMark(action, false);
                return;
            }

            if (ScreenMirrorName.Equals(processName))
            {
                // SendMsgToScreenMirror still checks that the process is running, so this can do
                // nothing.
                SendMsgToScreenMirror(action, false);
            }
        }

        /// <summary>
        /// 后退键的长按事件
        /// </summary>
        private void MsgBackspaceLongAction()
        {
            // A long back press asks the app on top to export with the save parameter. The
            // frozen-screen mark is told without waiting. Multi-page mark and screen mirror are
            // waited on and fall back to the screenshot app if they decline or time out, and any
            // other top window opens the screenshot app directly.
            string action = "export";
            string parameter = "save";
            IntPtr hwnd = WindowUtil.GetTopWindow();
            string? processName = ForegroundWindow.GetProcessName(hwnd);
            Log.Info($"当前置顶窗口为：{processName}, 句柄为：{hwnd}");
            if (SingleMarkName.Equals(processName))
            {
                SendMsgToSingleMark(action, false, parameter);
                return;
            }

            if (MultipleMarkName.Equals(processName))
            {
                if (SendMsgToMultiMark(action, true, parameter))
                {
                    return;
                }

                LightAppProcessor.OpenScreenShotApp();
                return;
            }

            if (ScreenMirrorName.Equals(processName))
            {
                if (SendMsgToScreenMirror(action, true, parameter))
                {
                    return;
                }

                LightAppProcessor.OpenScreenShotApp();
                return;
            }

            LightAppProcessor.OpenScreenShotApp();
        }

        /// <summary>
        /// 下翻页
        /// </summary>
        private void MsgPageDownAction()
        {
            ShortCuts.PressPageDown();
        }

        /// <summary>
        /// 上翻页
        /// </summary>
        private void MsgPageUpAction()
        {
            ShortCuts.PressPageUp();
        }

        /// <summary>
        /// 单线程 + 阻塞队列
        /// </summary>
        private readonly BlockingCollection<Action> _blockingCollection = new BlockingCollection<Action>();

        /// <summary>
        /// Set in Init. The reply-waiting paths subscribe to its OtherInstanceStartedUp event, and
        /// the key constants below are the KeyType values the device reports.
        /// </summary>
        private SingleInstanceApp _singleInstanceApp;

        /// <summary>
        /// 传屏批注名
        /// </summary>
        private const string ScreenMirrorName = "ScreenMirror";

        /// <summary>
        /// 本地多页批注名
        /// </summary>
        private const string MultipleMarkName = "MultipleMark";

        /// <summary>
        /// 冻屏批注名
        /// </summary>
        private const string SingleMarkName = "Mark";

        /// <summary>
        /// 现时笔的按键常量
        /// </summary>
        private const int MsgA = 1, MsgB = 2, MsgC = 3, MsgD = 4, MsgE = 5, MsgPageDown = 7,
            MsgPageUp = 9, MsgBackspace = 11, MsgBackspaceLong = 12;
    }
}
