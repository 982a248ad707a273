/*
 * Reads and writes key-value pairs in one INI file through the Windows private-profile API, with
 * the file path fixed at construction. Before writing, Write creates the file empty with Unicode
 * encoding if it does not exist.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using HardwareInfo.Api.Interface;
using Cvte.IO;

namespace HardwareInfo.Business.Implement
{
    public class Config : IConfig
    {
        private readonly string _configFilePath;

        /// <summary>
        /// 初始化操作辅助类
        /// </summary>
        /// <param name="configFilePath">INI配置文件路径</param>
        public Config(string configFilePath)
        {
            // An empty path is rejected the same way as null, with ArgumentNullException.
            if (string.IsNullOrEmpty(configFilePath))
            {
                throw new ArgumentNullException(nameof(configFilePath));
            }

            _configFilePath = configFilePath;
        }

        /// <summary>
        /// 读取INI配置项
        /// </summary>
        /// <param name="section">段落名</param>
        /// <param name="key">键</param>
        /// <returns>读取到的值</returns>
        public string Read(string section, string key)
        {
            // A value longer than the 2048-character buffer comes back truncated; a missing
            // section or key yields the empty default.
            var sb = new System.Text.StringBuilder(2048);
            GetPrivateProfileString(section, key, "", sb, 2048, _configFilePath);
            return sb.ToString();
        }

        /// <summary>
        /// 写入INI配置项
        /// </summary>
        /// <param name="section">段落名</param>
        /// <param name="key">键</param>
        /// <param name="value">值</param>
        public void Write(string section, string key, string value)
        {
            try
            {
                if (!File.Exists(_configFilePath))
                {
                    // When the file already exists in Unicode, the profile API keeps storing
                    // entries as UTF-16, so non-ASCII values are kept.
                    File.WriteAllText(_configFilePath, "", System.Text.Encoding.Unicode);
                }
            }
            catch (Exception ex)
            {
                // A failure to create the file is only logged; the write below is still attempted.
                Log.Error(ex);
            }

            WritePrivateProfileString(section, key, value, _configFilePath);
        }

        /// <summary>
        /// CharSet.Unicode binds these imports to the wide-character entry points, so strings cross
        /// the call as UTF-16.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern int GetPrivateProfileString
        (
            string section, string key, string def,
            System.Text.StringBuilder retVal, int size, string filePath
        );
    }
}
