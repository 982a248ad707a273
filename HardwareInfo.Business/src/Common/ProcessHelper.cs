/*
 * Launches the app that RegistryHelper.HklmRead finds for appKey under the AppManager key, passing
 * a space-joined argument string that ends with this program's path so the app can call back.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using HardwareInfo.Utils;

namespace HardwareInfo.Business.Common
{
    public static class ProcessHelper
    {
        private const string AppManager = @"SOFTWARE\SOLLEVO\AppManager";

        /// <summary>
        /// 启动 appKey 注册的应用并传入动作和参数；isBack 时带上 --pairkey，应用以
        /// --pairkey &lt;key&gt; --result True|False 启动本程序回复
        /// </summary>
        public static void PStartWithParams(string appKey, string action, string pairKey, bool isBack, params string[] parameters)
        {
            // Example: action "open", parameters ["a"], isBack true and pairKey "k" give: open a
            // --pairkey k -path "<exe>". Items are joined without quoting, so a parameter
            // containing spaces splits into several arguments.
            var args = new List<string> { action };
            args.AddRange(parameters);
            if (isBack)
            {
                args.Add("--pairkey");
                args.Add(pairKey);
            }

            args.Add($"-path \"{Application.ExecutablePath}\"");
            CommonSetup.TryToOpenProcess(RegistryHelper.HklmRead(appKey, AppManager), string.Join(" ", args));
        }
    }
}
