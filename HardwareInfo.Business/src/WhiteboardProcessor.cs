/*
 * Passes a pen command to the whiteboard by launching it with command-line arguments, using the
 * launch target stored in the registry. If no whiteboard window is showing, any process with the
 * whiteboard's name is killed first.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Cvte.IO;
using HardwareInfo.Utils;

namespace HardwareInfo.Business
{
    /// <summary>
    /// 白板消息处理
    /// </summary>
    public static class WhiteboardProcessor
    {
        /// <summary>
        /// With arguments "r", the launch arguments become -smartpen r -path followed by this
        /// executable's quoted path.
        /// </summary>
        private const string SmartPenHeader = "-smartpen";
        private const string Whiteboard = "com.cvte.sollevo.writing.whiteboard";
        /// <summary>
        /// The whiteboard window is found by this fixed user-data value, not by its title.
        /// </summary>
        private const int WhiteboardWindowUserData = 1000001;
        public const string WhiteboardName = "WhiteBoard";
        public const string AppManager = @"SOFTWARE\SOLLEVO\AppManager";

        /// <summary>
        /// 白板的窗口是不是已经显示了
        /// </summary>
        private static bool IsWhiteboardWindowShowed => WindowUtil.FindWindow(WhiteboardWindowUserData) != IntPtr.Zero;

        /// <summary>
        /// 发送消息到白板
        /// </summary>
        public static async void SendMessageToWhiteBoard(string arguments)
        {
            //白板用过滤字符串的方式来处理参数，需要和配置信息保持一致
            string args = $"{SmartPenHeader} {arguments} -path \"{Application.ExecutablePath}\"";

            //如果存在一个窗口停在系统的最上方，那么就需要将这个窗口给杀掉，防止白板先起，而我们的路径会被背挡住
            if (!IsWhiteboardWindowShowed)
            {
                // This runs only when no window with that user data exists, so a visible
                // whiteboard is reused and is not killed.
                WindowUtil.KillProcessByName(WhiteboardName);
            }

            Log.Info("begin to open whiteboard");
            //从注册表中读取写入的字符串，通过字符串打开，防止二次拉起
            string processName = RegistryHelper.HklmRead(Whiteboard, AppManager);
            // The launch runs on a pool thread. The method is async void, so its caller continues
            // at this await and never sees the result.
            await Task.Factory.StartNew(() => { CommonSetup.TryToOpenProcess(processName, args); });
            Log.Info("succeed to open whiteboard");
        }
    }
}
