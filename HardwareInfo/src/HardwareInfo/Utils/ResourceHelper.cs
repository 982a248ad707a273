using System.Windows;

namespace HardwareInfo.Utils
{
    public static class ResourceHelper
    {
        /// <summary>
        /// 在应用程序资源中按键查找指定类型的资源，找不到时为 null
        /// </summary>
        public static T GetResourceByKey<T>(string key) where T : class
        {
            // Null without a running Application, for a missing key, or for a resource of another
            // type.
            return Application.Current?.TryFindResource(key) as T;
        }
    }
}
