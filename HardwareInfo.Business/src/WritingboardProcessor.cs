/*
 * Launches the drawing board with a -checkstate argument and this executable's quoted path, using
 * the launch target read from the registry.
 */
using System.Windows.Forms;
using Cvte.IO;
using HardwareInfo.Utils;

namespace HardwareInfo.Business
{
    /// <summary>
    /// 画板消息处理
    /// </summary>
    public static class WritingboardProcessor
    {
        private const string WritingBoard = "com.cvte.sollevo.writing";
        public const string AppManager = @"SOFTWARE\SOLLEVO\AppManager";

        /// <summary>
        /// 发送消息到画板
        /// </summary>
        public static void SendMsgToWritingBoard()
        {
            //白板用过滤字符串的方式来处理参数，需要和配置信息保持一致
            string args = $"-checkstate -path \"{Application.ExecutablePath}\"";
            Log.Info(args);

            //从注册表中读取写入的字符串，通过字符串打开，防止二次拉起
            string processName = RegistryHelper.HklmRead(WritingBoard, AppManager);
            // This runs synchronously on the caller's thread and, unlike the whiteboard path,
            // kills no process first.
            CommonSetup.TryToOpenProcess(processName, args);
        }
    }
}
