using System.IO;
using JsonFx.Json;
using TC.Serialization;

namespace JsonFx.Utils
{
    /// <summary>
    /// The JsonFx format (snake_case names) as a serialization provider.
    /// </summary>
    public class JsonFxSerializer : ISerializationProvider
    {
        public void SerializeToStream(Stream s, object obj)
        {
            // Disposing the writer also closes the caller's stream s.
            using (var writer = new StreamWriter(s))
            {
                new JsonWriter(writer).Write(obj);
            }
        }

        public T DeserializeFromStream<T>(Stream s)
        {
            // Disposing the reader also closes s; the whole stream is read before parsing.
            using (var reader = new StreamReader(s))
            {
                return JsonReader.Deserialize<T>(reader.ReadToEnd());
            }
        }
    }
}
