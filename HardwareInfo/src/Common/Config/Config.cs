/*
 * Wraps an INI-style settings file bound to one default section, with a shared instance at a fixed
 * path under the common application-data folder. Construction creates the folder and file if
 * needed, stamping CreationTime into a new file, and grants the Users group full control. On
 * request it watches the folder and raises ConfigChanged when the file's write time changes; Set
 * skips writes that would store the same text.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.AccessControl;
using System.Threading;

namespace Common.Config
{
    /// <summary>
    /// 配置文件操作类
    /// </summary>
    public class Config : ConfigBase
    {
        public static Config Default;

        static Config()
        {
            Default = new Config(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"SOLLEVO\DataLayer", "HardwareInfo.config"), "HardwareInfo");
        }

        public event EventHandler ConfigChanged;

        /// <summary>
        /// 配置文件操作类构造函数
        /// </summary>
        /// <param name="settingPath">配置文件路径</param>
        /// <param name="section">配置节名</param>
        public Config(string settingPath, string section, bool enableRaisingConfigChangedEvent = false)
            : base(settingPath, section)
        {
            FileInfo configFile = new FileInfo(settingPath);
            if (configFile.Directory != null && !configFile.Directory.Exists)
                configFile.Directory.Create();
            // Writing a key makes the profile API create the file, so the access-rule step below
            // has a file to work on; an existing file keeps its CreationTime.
            if (!configFile.Exists)
                SetSettingValue("CreationTime", DateTime.Now.ToString(CultureInfo.InvariantCulture));
            FileSecurity fileSecurity = configFile.GetAccessControl();
            fileSecurity.AddAccessRule(new FileSystemAccessRule("Users", FileSystemRights.FullControl, AccessControlType.Allow));
            configFile.SetAccessControl(fileSecurity);
            if (enableRaisingConfigChangedEvent && configFile.Directory != null)
            {
                var fileSystemWatcher = new FileSystemWatcher
                {
                    Path = configFile.Directory.FullName,
                    Filter = "*.config",
                    NotifyFilter = NotifyFilters.LastWrite,
                    EnableRaisingEvents = true
                };
                fileSystemWatcher.Changed += (s, e) =>
                {
                    // The watcher reports every .config file in the folder, so other files are
                    // dropped here. Times are compared as invariant-culture text, which keeps
                    // whole seconds only, so a second write within the same second raises no
                    // event; configFile is replaced so the next change compares against the new
                    // time.
                    if (e.FullPath == configFile.FullName)
                    {
                        var current = new FileInfo(configFile.FullName);
                        if (current.LastWriteTime.ToString(CultureInfo.InvariantCulture) !=
                            configFile.LastWriteTime.ToString(CultureInfo.InvariantCulture))
                        {
                            configFile = current;
                            // The event is raised a second later, on the thread the watcher used
                            // for Changed, not the one that built this Config.
                            Thread.Sleep(1000);
                            ConfigChanged?.Invoke(s, e);
                        }
                    }
                };
            }
        }

        public string Get(string key, string defaultValue = null)
        {
            return base.GetSettingValue(key, defaultValue);
        }

        public string Get(string section, string key, string defaultValue)
        {
            return base.GetSettingValue(key, defaultValue, section);
        }

        public void Set(string key, string value, bool coverSameValue = false)
        {
            // Get returns null for a missing or empty key, so writing null there is skipped unless
            // coverSameValue is true.
            if (!coverSameValue && (Get(key, null) == value)) return;
            SetSettingValue(key, value);
        }


        public void Set(string section, string key, string value, bool coverSameValue = false)
        {
            if (!coverSameValue && (Get(section, key, null) == value)) return;
            SetSettingValue(key, value, section);
        }
    }
}
