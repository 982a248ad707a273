/*
 * Sends messages to the screen mirror app by launching it through CommonSetup. Click messages are
 * passed with -smartpen, and a state query is passed with -checkstate. Each argument string ends
 * with this program's path so the app can start it again to reply. The registry lookup runs on
 * every call.
 */
using System.Windows.Forms;
using Cvte.IO;
using HardwareInfo.Utils;

namespace HardwareInfo.Business
{
    /// <summary>
    /// 传屏消息处理
    /// </summary>
    public static class ScreenMirrorProcessor
    {
        private const string ScreenMirror = "com.cvte.sollevo.screenmirror";
        public const string AppManager = @"SOFTWARE\SOLLEVO\AppManager";

        /// <summary>
        /// 发送笔的点击消息到传屏
        /// </summary>
        public static void SendClickMessageToScreenMirror(string arg)
        {
            SendMessageToScreenMirror($"-smartpen {arg}");
        }

        /// <summary>
        /// 询问传屏的书写状态；传屏以 -screenmirror writing|unwriting 启动本程序回复
        /// </summary>
        public static void SendStateMessageToScreenMirror()
        {
            SendMessageToScreenMirror("-checkstate");
        }

        private static void SendMessageToScreenMirror(string message)
        {
            // Example: SendStateMessageToScreenMirror gives -checkstate -path "<exe path>".
            string args = $"{message} -path \"{Application.ExecutablePath}\"";
            Log.Info(args);
            string processName = RegistryHelper.HklmRead(ScreenMirror, AppManager);
            CommonSetup.TryToOpenProcess(processName, args);
        }
    }
}
