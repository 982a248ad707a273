/*
 * Sends two pen gestures to drawing apps. RoundUp sends "r" to the screen-mirroring client when a
 * process named ScreenMirror is running; otherwise it sends "r" to the whiteboard if that owns the
 * top window, or to MarkProcessor. SquareUp sends "s" to the whiteboard whatever is on top. Each
 * method catches and logs its own exceptions, so a failing gesture is recorded instead of being
 * thrown to the caller.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Cvte.IO;
using HardwareInfo.Utils;
using ForegroundWindow = HardwareInfo.Utils.PickUpTopWin.ForegroundWindow;

namespace HardwareInfo.Business
{
    /// <summary>
    /// Sp05Pen方法
    /// </summary>
    public static class Sp05Pen
    {
        private const string ScreenMirrorName = "ScreenMirror";

        /// <summary>
        /// 主划功能
        /// </summary>
        public static void RoundUp()
        {
            try
            {
                Process[] processes = Process.GetProcessesByName(ScreenMirrorName);
                // Only the existence of a process with that name is checked; the window order does
                // not matter in this branch.
                if (processes.Length != 0)
                {
                    Log.Info("当前系统内存在传屏客户端，向传屏客户端发消息");
                    ScreenMirrorProcessor.SendClickMessageToScreenMirror("r");
                }
                else
                {
                    Log.Info("当前系统内不存在传屏客户端，找置顶窗口");
                    SendMsgToMarkOrWhiteBoard(); //发送到每页批注或者白板
                }
            }
            catch (Exception ex)
            {
                Log.Error($"执行SmartPenRoundUp方法出现异常:{ex.Message}", ex);
            }
        }

        /// <summary>
        /// 找置顶窗口
        /// </summary>
        public static void SendMsgToMarkOrWhiteBoard()
        {
            try
            {
                IntPtr hwnd = WindowUtil.GetTopWindow();
                string? processName = ForegroundWindow.GetProcessName(hwnd);
                Log.Info($"当前置顶窗口为：{processName}, 句柄为：{hwnd}");
                // Any other top window, including one whose process name is null, sends the
                // message to the mark app.
                if (processName == WhiteboardProcessor.WhiteboardName)
                {
                    WhiteboardProcessor.SendMessageToWhiteBoard("r");
                }
                else
                {
                    MarkProcessor.SendPenMsgToMark("r");
                }
            }
            catch (Exception e)
            {
                Log.Error($"SendMsgToMarkOrWhiteBoard 异常: {e}");
            }
        }

        /// <summary>
        /// 方划功能,只会给白板发消息
        /// </summary>
        public static void SquareUp()
        {
            try
            {
                Log.Info("发送消息给白板");
                // The top window is logged only for diagnosis; it does not change where the
                // message goes.
                Log.Info($"当前置顶窗口为：{ForegroundWindow.CurrentProcessName}");
                WhiteboardProcessor.SendMessageToWhiteBoard("s");
            }
            catch (Exception ex)
            {
                Log.Error($"执行SmartPenSquareUp方法出现异常:{ex.Message}", ex);
            }
        }
    }
}
