/*
 * Thin wrappers over the Windows kernel32 profile-string functions, using ANSI strings, for
 * reading and writing one key in one section of an INI-style file.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Common.Config
{
    /// <summary>
    /// INI文件读取操作类
    /// </summary>
    public class PrivateProfile
    {
        #region API函数声明

        /// <summary>
        /// 写INI文件函数API
        /// </summary>
        /// <param name="section">节点名</param>
        /// <param name="key">键名</param>
        /// <param name="val">键值</param>
        /// <param name="filePath">文件路径</param>
        /// <returns>是否写入成功</returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        public static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// 读INI文件函数API
        /// </summary>
        /// <param name="section">节点名</param>
        /// <param name="key">键名</param>
        /// <param name="def">默认键值</param>
        /// <param name="retVal">键值</param>
        /// <param name="size">长度</param>
        /// <param name="filePath">文件路径</param>
        /// <returns>有效字符长度，失败返回零</returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        public static extern int GetPrivateProfileString(string section, string key,
           string def, StringBuilder retVal, int size, string filePath);

        #endregion

        #region 公共方法

        /// <summary>
        /// Passing a null value makes the profile API delete the key instead of writing it.
        /// </summary>
        public static void Write(string section, string key, string value, string filePath)
        {
            WritePrivateProfileString(section, key, value, filePath);
        }

        /// <summary>
        /// A missing key comes back as the empty string because "" is passed as the default, and
        /// the 1024-character buffer cuts longer values short.
        /// </summary>
        public static string Read(string section, string key, string filePath)
        {
            var stringBuilder = new StringBuilder(1024);
            GetPrivateProfileString(section, key, "", stringBuilder, 1024, filePath);
            return stringBuilder.ToString();
        }
        #endregion
    }
}
