/*
 * Reads and writes string values in the 32-bit registry view under HKLM and HKCU, defaulting to
 * one fixed application key path. Both base keys are opened once when the class loads and are
 * shared by every method, and each call opens and disposes its own subkey. Errors are caught and
 * logged, so callers get false, an empty string or null instead of an exception. Writes and
 * deletes go only to HKLM.
 */
using Microsoft.Win32;
using System;

namespace HardwareInfo.Utils
{
    /// <summary> 注册表帮助类 </summary>
    public static class RegistryHelper
    {
        /// <summary> HKEY_LOCAL_MACHINE 的引用 </summary>
        private static readonly RegistryKey LocalMachineBaseRegistryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

        /// <summary> HKEY_CURRENT_USER 的引用 </summary>
        private static readonly RegistryKey CurrentUserBaseRegistryKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);

        /// <summary> 写(string)注册表,不存在时会创建 </summary>
        public static bool Write(string keyName, object value, string registryKeyPath = "SOFTWARE\\SOLLEVO\\Crius")
        {
            try
            {
                // CreateSubKey opens the path with write access and creates any missing keys along
                // it. A permission error or other failure is caught below and yields false.
                using (RegistryKey rk = LocalMachineBaseRegistryKey.CreateSubKey(registryKeyPath))
                {
                    if (rk != null)
                    {
                        // The stored value kind is always String, whatever type value has.
                        rk.SetValue(keyName, value, RegistryValueKind.String);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Cvte.IO.Log.Error("写注册表失败：" + ex.Message, ex);
            }
            return false;
        }

        /// <summary>
        /// HklmRead keeps the fixed default path. HkcuRead has no default, so callers must give the
        /// HKCU path.
        /// </summary>
        public static string HklmRead(string keyName, string registryKeyPath= "SOFTWARE\\SOLLEVO\\Crius") => Read(LocalMachineBaseRegistryKey, keyName, registryKeyPath);
        public static string HkcuRead(string keyName, string registryKeyPath) => Read(CurrentUserBaseRegistryKey, keyName, registryKeyPath);

        /// <summary> 读注册表 </summary>
        /// <param name="registryKey">e.g. LocalMachineBaseRegistryKey 或 CurrentUserBaseRegistryKey</param>
        /// <param name="keyName">key名</param>
        /// <param name="registryKeyPath">e.g. "SOFTWARE\\SOLLEVO\\Crius"</param>
        public static string Read(RegistryKey registryKey, string keyName, string registryKeyPath = "SOFTWARE\\SOLLEVO\\Crius")
        {
            try
            {
                using (RegistryKey rk = registryKey.OpenSubKey(registryKeyPath))
                {
                    // A missing key path gives an empty string. A missing value under an existing
                    // key gives null from the cast. A non-string value throws
                    // InvalidCastException, which the catch turns into an empty string.
                    if (rk == null)
                    {
                        return string.Empty;
                    }

                    return (string)rk.GetValue(keyName);
                }
            }
            catch (Exception ex)
            {
                Cvte.IO.Log.Error("读注册表失败：" + ex.Message, ex);
                return string.Empty;
            }
        }

        /// <summary> 删除键 </summary>
        public static bool DeleteKey(string keyName, string registryKeyPath = "SOFTWARE\\SOLLEVO\\Crius")
        {
            try
            {
                // This uses CreateSubKey, so a missing path is created even though only a value is
                // removed.
                using (RegistryKey rk = LocalMachineBaseRegistryKey.CreateSubKey(registryKeyPath))
                {
                    // Removes the value named keyName, not a subkey. DeleteValue throws when that
                    // value is absent, so a missing value logs an error and returns false.
                    rk?.DeleteValue(keyName);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Cvte.IO.Log.Error("删除注册表失败：" + ex.Message, ex);
                return false;
            }
        }

        /// <summary> 检查注册表项是否存在 </summary>
        /// <param name="keyName"></param>
        /// <param name="registryKeyPath"></param>
        /// <returns> 不存在该注册项 / ex: false</returns>
        public static bool CheckKeyIsExist(string keyName, string registryKeyPath = "SOFTWARE\\SOLLEVO\\Crius")
        {
            try
            {
                using (var rk = LocalMachineBaseRegistryKey.OpenSubKey(registryKeyPath))
                {
                    // True only when the key path exists and holds a value of that name, of any
                    // type.
                    return rk?.GetValue(keyName) != null;
                }
            }
            catch (Exception ex)
            {
                Cvte.IO.Log.Error("查找注册表失败：" + ex.Message, ex);
                return false;
            }
        }

        /// <summary> 读取ActualExePath </summary>
        public static string GetActualExePath(string processName) => HklmRead("ActualExePath", "SOFTWARE\\SOLLEVO\\" + processName);

        /// <summary> 读取OpenParam </summary>
        public static string GetAppOpenParam(string processName) => HklmRead("OpenParam", "SOFTWARE\\SOLLEVO\\" + processName);

        /// <summary> 读取过滤指定应用 </summary>
        public static string[] GetAllRegistryList(string path)
        {
            try
            {
                using (var key = LocalMachineBaseRegistryKey.OpenSubKey(path))
                {
                    // A missing key gives null and an info log entry. An existing key with no
                    // values gives an empty array, so callers must check for both.
                    if (key == null)
                    {
                        Cvte.IO.Log.Info($"注册表内 {path} 目录为空");
                        return null;
                    }

                    return key.GetValueNames();
                }
            }
            catch (Exception e)
            {
                Cvte.IO.Log.Error($"获取注册表列表出现异常：{e}");
                return null;
            }
        }

        public static string[] GetHklmSubKeyNames(string regPath) => GetAllSubkeyNames(LocalMachineBaseRegistryKey, regPath);
        public static string[] GetHkcuSubKeyNames(string regPath) => GetAllSubkeyNames(CurrentUserBaseRegistryKey, regPath);

        /// <summary>
        /// 获取指定注册表项下的所有子项名
        /// </summary>
        /// <param name="registryKey"></param>
        /// <param name="regPath"></param>
        /// <returns></returns>
        private static string[] GetAllSubkeyNames(RegistryKey registryKey, string regPath)
        {
            try
            {
                // This has the same shape as the value-name list: null for a missing key or any
                // error, otherwise only the direct subkey names.
                using (var regkey = registryKey.OpenSubKey(regPath))
                {
                    if (regkey == null)
                    {
                        Cvte.IO.Log.Info($"OpenSubKey {regPath} is null");
                        return null;
                    }

                    return regkey.GetSubKeyNames();
                }
            }
            catch (Exception e)
            {
                Cvte.IO.Log.Error($"获取注册表列表出现异常：{e}");
                return null;
            }
        }
    }
}
