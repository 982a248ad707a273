/*
 * Converts objects to JSON text and back with Json.NET, as extension methods. Null becomes an
 * empty string, and a string is returned as it is instead of being quoted.
 */
using Newtonsoft.Json;
namespace HardwareInfo.Utils
{
    public static class Serializer
    {
        public static string ToJson(this object obj)
        {
            if (obj == null)
            {
                return string.Empty;
            }

            if (obj is string)
            {
                return obj.ToString();
            }

            return JsonConvert.SerializeObject(obj);
        }

        public static T ToObject<T>(this string str)
        {
            return JsonConvert.DeserializeObject<T>(str);
        }
    }
}
