/*
 * Opens the screenshot light app if it is installed. Its launch target is read from a
 * local-machine registry value under the app manager key; an empty value is taken to mean the app
 * is absent, and then nothing is started.
 */
using Cvte.IO;
using HardwareInfo.Utils;

namespace HardwareInfo.Business
{
    public static class LightAppProcessor
    {
        /// <summary>
        /// 小程序截图包名
        /// </summary>
        private const string Crop = "com.cvte.sollevo.appwidget.crop";

        private const string AppManager = @"SOFTWARE\SOLLEVO\AppManager";

        public static void OpenScreenShotApp()
        {
            string processName = RegistryHelper.HklmRead(Crop, AppManager);
            if (string.IsNullOrEmpty(processName))
            {
                Log.Info("机器上未安装截图小工具,直接返回");
                return;
            }

            CommonSetup.TryToOpenProcess(processName, "open lightapp-capture-screen");
        }
    }
}
