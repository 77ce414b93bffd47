/*
 * The text form is the provider's stream output read as UTF-8. For Base64, the text is optionally
 * gzipped. Then it is either DES-encrypted, with Crypto's output returned directly, or UTF-8
 * encoded and converted to Base64. Deserializing undoes those steps in reverse and needs the same
 * compress and encrypt flags.
 */
using System;
using System.IO;
using System.Text;
using JsonFx.Utils;

namespace TC.Serialization
{
    /// <summary>
    /// Serializer over a provider; its Base64 form may be gzipped and DES-encrypted.
    /// </summary>
    public class EncryptedSerializer<TProvider> : ISerializer where TProvider : ISerializationProvider, new()
    {
        private readonly TProvider _provider = new TProvider();

        public string Name { get; private set; }

        /// <summary>
        /// Name stays null until a derived class calls Init.
        /// </summary>
        protected void Init(string name)
        {
            Name = name;
        }

        public string SerializeToText(object obj)
        {
            var stream = new MemoryStream();
            _provider.SerializeToStream(stream, obj);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public T DeserializeFromText<T>(string text)
        {
            return _provider.DeserializeFromStream<T>(new MemoryStream(Encoding.UTF8.GetBytes(text)));
        }

        public string SerializeToBase64(object obj, bool compress, bool encrypt)
        {
            var text = SerializeToText(obj);
            if (compress)
            {
                text = GZip.Compress(text);
            }
            return encrypt ? Crypto.DESEncrypt(text) : Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public T DeserializeFromBase64<T>(string base64, bool compress, bool encrypt)
        {
            // Decrypt or decode first, then decompress, mirroring SerializeToBase64 in reverse.
            // Flags that differ from the ones used to serialize give wrong text or an exception.
            var text = encrypt ? Crypto.DESDecrypt(base64) : Encoding.UTF8.GetString(Convert.FromBase64String(base64));
            if (compress)
            {
                text = GZip.Decompress(text);
            }
            return DeserializeFromText<T>(text);
        }

        public T Clone<T>(T obj)
        {
            // Copies by a round trip through text, so the copy holds only what the provider
            // serializes.
            return DeserializeFromText<T>(SerializeToText(obj));
        }
    }
}
