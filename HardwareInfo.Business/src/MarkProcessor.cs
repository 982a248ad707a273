/*
 * Forwards pen messages to the annotation app by launching it through CommonSetup with arguments
 * that include this program's path.
 */
using System.Windows.Forms;
using Cvte.IO;
using HardwareInfo.Utils;

namespace HardwareInfo.Business
{
    /// <summary>
    /// 批注消息处理
    /// </summary>
    public static class MarkProcessor
    {
        private const string Mark = "com.cvte.sollevo.writing.mark";
        public const string AppManager = @"SOFTWARE\SOLLEVO\AppManager";

        /// <summary>
        /// 发送笔消息到批注；批注以 -mark ms_open|ms_close 启动本程序回复状态
        /// </summary>
        public static void SendPenMsgToMark(string arg)
        {
            // For an arg value x this gives -pen x -path "<exe path>", and the exe path lets the
            // annotation app start this program to reply.
            string args = $"-pen {arg} -path \"{Application.ExecutablePath}\"";
            Log.Info(args);
            string processName = RegistryHelper.HklmRead(Mark, AppManager);
            CommonSetup.TryToOpenProcess(processName, args);
        }
    }
}
