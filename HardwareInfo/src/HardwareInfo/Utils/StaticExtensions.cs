/*
 * Hashes a string with MD5 over its UTF-8 bytes and returns the digest as uppercase hex.
 */
using System.Text;
using System.Security.Cryptography;
namespace HardwareInfo.Utils
{
    public static class StaticExtensions
    {
        /// <summary>
        /// 采用字符串MD5加密
        /// </summary>
        /// <param name="input">输入源字符串</param>
        public static string CreateMD5(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] inputBytes = Encoding.UTF8.GetBytes(input);
                byte[] hash = md5.ComputeHash(inputBytes);
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    // Each of the 16 hash bytes becomes two uppercase digits; for example, 10
                    // gives "0A". The result is therefore always 32 characters.
                    sb.Append(hash[i].ToString("X2"));
                }

                return sb.ToString();
            }
        }
    }
}
