/*
 * Starts other programs. TryToOpenProcess turns a process name into an executable path through
 * RegistryHelper.GetActualExePath and hands it to TryToOpenProcessByExePath. Both methods only log
 * on failure, so callers such as the Mark and ScreenMirror processors get neither an exception nor
 * a result.
 */
using System;
using System.Diagnostics;
using Cvte.IO;
using HardwareInfo.Utils;

namespace HardwareInfo.Business
{
    /// <summary>
    /// 启动其他应用
    /// </summary>
    public static class CommonSetup
    {
        /// <summary>
        /// 按注册表 SOFTWARE\SOLLEVO\&lt;processName&gt;\ActualExePath 找到程序并带参数启动；找不到或启动失败只记日志
        /// </summary>
        public static void TryToOpenProcess(string processName, string args)
        {
            // Empty names come from an HklmRead that found no entry, and they are logged instead
            // of being looked up.
            if (string.IsNullOrEmpty(processName))
            {
                Log.Error("进程名为空，无法启动");
                return;
            }

            var exePath = RegistryHelper.GetActualExePath(processName);
            if (string.IsNullOrEmpty(exePath))
            {
                Log.Error($"注册表中没有 {processName} 的 ActualExePath，无法启动");
                return;
            }

            TryToOpenProcessByExePath(exePath, args);
        }

        /// <summary>
        /// 带参数启动指定程序；启动失败只记日志
        /// </summary>
        public static void TryToOpenProcessByExePath(string exePath, string args)
        {
            try
            {
                // With UseShellExecute false, exePath must point to an executable, not a document
                // or URL. Disposing the returned Process only releases this side's handle, and the
                // started program keeps running.
                using (Process.Start(new ProcessStartInfo(exePath, args) { UseShellExecute = false }))
                {
                    Log.Info($"启动 {exePath} {args}");
                }
            }
            catch (Exception e)
            {
                Log.Error($"启动 {exePath} 失败", e);
            }
        }
    }
}
