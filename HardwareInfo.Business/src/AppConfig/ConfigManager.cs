/*
 * Exposes whether the XianShiPen feature is on, read through Service.Config from section
 * XianShiPen, key IsEnabled. A missing or non-boolean value such as "yes" gives false because
 * TryParse fails.
 */
using HardwareInfo.Api;

namespace HardwareInfo.Business.AppConfig
{
    /// <summary>
    /// 程序配置项（IAppPath.AppConfig 的 INI 文件）
    /// </summary>
    public static class ConfigManager
    {
        private const string XianShiPenSection = "XianShiPen";
        private const string IsEnabledKey = "IsEnabled";

        /// <summary>
        /// 是否启用现时笔；配置中没有该项时为关闭
        /// </summary>
        public static bool IsXianShiPenEnabled =>
            bool.TryParse(Service.Config.Read(XianShiPenSection, IsEnabledKey), out var isEnabled) && isEnabled;
    }
}
