/*
 * Module startup hook that creates a XianShiPenMonitor and calls its Init, but only when the
 * configuration enables the pen.
 */
using Cvte.Composition;
using HardwareInfo.Business.AppConfig;

namespace HardwareInfo.Business.Module
{
    [Module]
    public class SpXianShiModule : IModule
    {
        public void Initialize()
        {
            if (!ConfigManager.IsXianShiPenEnabled)
            {
               return;
            }
            var starter = new XianShiPenMonitor();
            starter.Init();
        }
    }
}
