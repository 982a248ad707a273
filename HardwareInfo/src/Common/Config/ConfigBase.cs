/*
 * Reads and writes typed settings through PrivateProfile, binding a file path and a default
 * section at construction. Every read goes through the generic GetSettingValue: the raw text is
 * fetched, an empty result returns the caller's default, and otherwise a per-type converter turns
 * it into a string, int or bool. Writes mirror this, with converters producing the stored text.
 * Overloads without a section or path fill in the stored ones, so the two-argument forms use the
 * bound section and file.
 */
using System;
using System.Globalization;
using System.Resources;

namespace Common.Config
{
    /// <summary>
    /// 配置文件操作类
    /// </summary>
    public abstract class ConfigBase
    {
        readonly string _section;

        readonly string _settingPath;

        /// <summary>
        /// 初始化配置文件操作类
        /// </summary>
        /// <param name="settingPath">配置文件路径</param>
        protected ConfigBase(string settingPath, string section)
        {
            //获取配置文件路径
            _settingPath = settingPath;
            _section = section;
        }

        /// <summary>
        /// A missing key and a key stored with an empty value both come back empty from
        /// PrivateProfile.Read, so both yield defaultValue without calling convertFunc.
        /// </summary>
        public T GetSettingValue<T>(string key, T defaultValue, Func<string, T, T> convertFunc, string section, string path)
        {
            var strValue = PrivateProfile.Read(section, key, path);
            return string.IsNullOrEmpty(strValue) ? defaultValue : convertFunc(strValue, defaultValue);
        }

        public string GetSettingValue(string key, string defaultValue, string section, string path)
        {
            return GetSettingValue(key, defaultValue,
                (valueToConvert, defaultValueToConvert) => (string.IsNullOrEmpty(valueToConvert) ? defaultValueToConvert : valueToConvert), section, path);
        }

        public string GetSettingValue(string key, string defaultValue, string section)
        {
            return GetSettingValue(key, defaultValue, section, _settingPath);
        }

        public string GetSettingValue(string key, string defaultValue)
        {
            return GetSettingValue(key, defaultValue, _section, _settingPath);
        }

        /// <summary>
        /// Text that doesn't parse as an int falls back to the default: "12" gives 12, while "abc"
        /// or "1.5" gives defaultValue.
        /// </summary>
        public int GetSettingValue(string key, int defaultValue, string section, string path)
        {
            return GetSettingValue(key, defaultValue,
                (valueToConvert, defaultValueToConvert) =>
                {
                    int value;
                    return int.TryParse(valueToConvert, out value) ? value : defaultValueToConvert;
                }, section, path);
        }

        public int GetSettingValue(string key, int defaultValue, string section)
        {
            return GetSettingValue(key, defaultValue, section, _settingPath);
        }

        public int GetSettingValue(string key, int defaultValue)
        {
            return GetSettingValue(key, defaultValue, _section, _settingPath);
        }

        /// <summary>
        /// Booleans are stored as integers: "1" gives true, any other integer such as "0" or "2"
        /// gives false, and non-numeric text such as "true" gives defaultValue.
        /// </summary>
        public bool GetSettingValue(string key, bool defaultValue, string section, string path)
        {
            return GetSettingValue(key, defaultValue,
                (valueToConvert, defaultValueToConvert) =>
                {
                    int value;
                    return int.TryParse(valueToConvert, out value) ? (1 == value) : defaultValueToConvert;
                }, section, path);
        }

        public bool GetSettingValue(string key, bool defaultValue, string section)
        {
            return GetSettingValue(key, defaultValue, section, _settingPath);
        }

        public bool GetSettingValue(string key, bool defaultValue)
        {
            return GetSettingValue(key, defaultValue, _section, _settingPath);
        }



        /// <summary>
        /// The converter's text is written as-is; the typed overloads below supply the converter.
        /// </summary>
        public void SetSettingValue<T>(string key, T value, Func<T, string> convertFunc, string section, string path)
        {
            PrivateProfile.Write(section, key, convertFunc(value), path);
        }

        public void SetSettingValue(string key, string value, string section, string path)
        {
            SetSettingValue(key, value,
                (valueToConvert) => valueToConvert, section, path);
        }

        public void SetSettingValue(string key, string value, string section)
        {
            SetSettingValue(key, value, section, _settingPath);
        }

        public void SetSettingValue(string key, string value)
        {
            SetSettingValue(key, value, _section, _settingPath);
        }

        /// <summary>
        /// Invariant culture keeps the digits free of culture-specific formatting, so the int
        /// reader parses them back.
        /// </summary>
        public void SetSettingValue(string key, int value, string section, string path)
        {
            SetSettingValue(key, value,
                (valueToConvert) => valueToConvert.ToString(CultureInfo.InvariantCulture), section, path);
        }

        public void SetSettingValue(string key, int value, string section)
        {
            SetSettingValue(key, value, section, _settingPath);
        }

        public void SetSettingValue(string key, int value)
        {
            SetSettingValue(key, value, _section, _settingPath);
        }

        /// <summary>
        /// Writes "1" or "0", the forms the bool reader maps back to true and false.
        /// </summary>
        public void SetSettingValue(string key, bool value, string section, string path)
        {
            SetSettingValue(key, value,
                (valueToConvert) => valueToConvert ? "1" : "0", section, path);
        }

        public void SetSettingValue(string key, bool value, string section)
        {
            SetSettingValue(key, value, section, _settingPath);
        }

        public void SetSettingValue(string key, bool value)
        {
            SetSettingValue(key, value, _section, _settingPath);
        }


    }
}
