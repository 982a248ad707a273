/*
 * Re-encodes a string by turning it into bytes with the source encoding, converting those bytes to
 * the target encoding, and decoding them back into a .NET string. The four helpers fix common
 * encoding pairs.
 */
using System.Text;
using JetBrains.Annotations;

namespace SOLLEVO.MDA.Communication.Utils
{
    public class EncodeUtil
    {
        public static string Convert([CanBeNull] string sourceString, Encoding sourceEncoding,
            Encoding targetEncoding)
        {
            // Null text or a null source encoding gives null instead of throwing.
            if (sourceString == null || sourceEncoding == null) return null;
            byte[] sourceBytes = sourceEncoding.GetBytes(sourceString);
            // Characters the target cannot represent take that encoding's replacement fallback, so
            // with Encoding.ASCII non-ASCII characters become '?'.
            byte[] convertedBytes = Encoding.Convert(sourceEncoding, targetEncoding, sourceBytes);
            return targetEncoding.GetString(convertedBytes);
        }

        public static string ConvertAsciiToUtf8([CanBeNull] string asciiString)
        {
            return Convert(asciiString, Encoding.ASCII, Encoding.UTF8);
        }

        public static string ConvertUtf8ToAscii([NotNull] string utf8String)
        {
            return Convert(utf8String, Encoding.UTF8, Encoding.ASCII);
        }

        public static string ConvertUnicodeToUtf8([NotNull] string unicodeString)
        {
            return Convert(unicodeString, Encoding.Unicode, Encoding.UTF8);
        }

        public static string ConvertUtf8ToUnicode([NotNull] string utf8String)
        {
            return Convert(utf8String, Encoding.UTF8, Encoding.Unicode);
        }
    }
}
