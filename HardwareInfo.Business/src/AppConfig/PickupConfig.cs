/*
 * Loads the pickup menu entries from Config\PickupConfig.json in the startup folder into
 * PickupInfo objects, then attaches an image built from each entry's icon file.
 * GetPickupConfigInfos returns an empty list when the file is missing, when it holds JSON null, or
 * when reading, parsing or icon loading throws, so callers do not get null. NormalIcon is excluded
 * from JSON and is filled only by LoadIcon after deserialization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Cvte.IO;
using HardwareInfo.Api;
using Newtonsoft.Json;

namespace HardwareInfo.Business.AppConfig
{
    /// <summary>
    /// 提笔菜单的一个配置项
    /// </summary>
    public class PickupInfo
    {
        public string AppKey { get; set; }

        /// <summary>
        /// 按语言区域名的按钮文字，"en" 为缺省
        /// </summary>
        public Dictionary<string, string> LanguageDictionary { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// 图标文件路径，相对路径基于程序目录
        /// </summary>
        public string IconPath { get; set; }

        /// <summary>
        /// Set by PickupConfig.LoadIcon, and left null when IconPath is empty or its file does not
        /// exist.
        /// </summary>
        [JsonIgnore]
        public DrawingImage NormalIcon { get; set; }

        public string Params { get; set; }

        public string ExePath { get; set; }

        public bool IsNeedPosition { get; set; }
    }

    /// <summary>
    /// 读取程序目录下 Config\PickupConfig.json 中的提笔菜单配置
    /// </summary>
    public static class PickupConfig
    {
        public static List<PickupInfo> GetPickupConfigInfos()
        {
            var file = Path.Combine(Service.Path.ApplicationStartupPath, "Config", "PickupConfig.json");
            if (!File.Exists(file))
            {
                return new List<PickupInfo>();
            }

            try
            {
                // A file containing just null deserializes to null and becomes an empty list. An
                // exception from LoadIcon for a bad image also lands in the catch and discards
                // every entry.
                var infos = JsonConvert.DeserializeObject<List<PickupInfo>>(File.ReadAllText(file)) ?? new List<PickupInfo>();
                foreach (var info in infos)
                {
                    info.NormalIcon = LoadIcon(info.IconPath);
                }

                return infos;
            }
            catch (Exception e)
            {
                Log.Error("读取提笔配置失败", e);
                return new List<PickupInfo>();
            }
        }

        private static DrawingImage LoadIcon(string iconPath)
        {
            if (string.IsNullOrEmpty(iconPath))
            {
                return null;
            }

            // Path.Combine returns iconPath unchanged when it is absolute, so absolute icon paths
            // also work.
            var path = Path.Combine(Service.Path.ApplicationStartupPath, iconPath);
            if (!File.Exists(path))
            {
                Log.Warn($"提笔配置的图标不存在：{path}");
                return null;
            }

            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // OnLoad reads the whole image during EndInit, and Freeze makes the bitmap and the
            // image usable from threads other than the one that built them.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.UriSource = new Uri(path);
            bitmap.EndInit();
            bitmap.Freeze();
            // The drawing rectangle uses the bitmap's size in device-independent units, so a
            // 32-pixel image at 96 DPI gives a 32 by 32 rectangle.
            var icon = new DrawingImage(new ImageDrawing(bitmap, new Rect(0, 0, bitmap.Width, bitmap.Height)));
            icon.Freeze();
            return icon;
        }
    }
}
