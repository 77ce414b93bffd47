/*
 * Compresses strings with gzip and carries the result as Base64 text. Compress writes the UTF-8
 * bytes through a GZipStream into memory. Decompress reverses the chain: it decodes the Base64,
 * unzips the stream and reads it back as UTF-8.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace JsonFx.Utils
{
    /// <summary>
    /// Gzip for strings; the compressed form is Base64 text.
    /// </summary>
    public static class GZip
    {
        public static string Compress(string text)
        {
            var output = new MemoryStream();
            using (var gzip = new GZipStream(output, CompressionMode.Compress))
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                gzip.Write(bytes, 0, bytes.Length);
            }
            // ToArray must come after the gzip stream is disposed, which writes the final block;
            // MemoryStream.ToArray still works once closed.
            return Convert.ToBase64String(output.ToArray());
        }

        public static string Decompress(string base64)
        {
            using (var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(base64)), CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
