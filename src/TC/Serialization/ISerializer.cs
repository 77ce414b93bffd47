namespace TC.Serialization
{
    /// <summary>
    /// Turns objects into text or into Base64 (optionally gzipped and encrypted) and back.
    /// </summary>
    public interface ISerializer
    {
        string SerializeToText(object obj);
        T DeserializeFromText<T>(string text);
        string SerializeToBase64(object obj, bool compress, bool encrypt);
        T DeserializeFromBase64<T>(string base64, bool compress, bool encrypt);
    }

    /// <summary>
    /// The JSON format behind a serializer.
    /// </summary>
    public interface ISerializationProvider
    {
        void SerializeToStream(System.IO.Stream s, object obj);
        T DeserializeFromStream<T>(System.IO.Stream s);
    }
}
