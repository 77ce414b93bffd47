using System;
using System.IO;
using JsonFx.Json;
using OBDALIA.Utils;

namespace JsonFx.Utils
{
    /// <summary>
    /// One-call JSON helpers over the JsonFx reader and writer.
    /// </summary>
    public static class JsonFxUtils
    {
        /// <summary>
        /// Errors are logged and give null, unless throwOnError is set.
        /// </summary>
        public static string GetJsonString(object obj, bool prettyPrint = false, bool throwOnError = false)
        {
            try
            {
                var text = new StringWriter();
                new JsonWriter(text, prettyPrint).Write(obj);
                return text.ToString();
            }
            catch (Exception e)
            {
                if (throwOnError)
                {
                    throw;
                }
                Logger.LogError("JSON write failed: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Text that fails to parse gives the default value.
        /// </summary>
        public static T GetObjectFromJson<T>(string json)
        {
            try
            {
                return JsonReader.Deserialize<T>(json);
            }
            catch (Exception e)
            {
                Logger.LogError("JSON read failed: " + e.Message);
                return default(T);
            }
        }
    }
}
