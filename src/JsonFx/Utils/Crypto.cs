/*
 * Encrypts and decrypts strings with DES, taking UTF-8 text and producing Base64 text. Both
 * directions build a fresh DES instance through Create, which sets the same constant bytes as both
 * key and IV. As a result, a string encrypted by DESEncrypt comes back unchanged through
 * DESDecrypt.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace JsonFx.Utils
{
    /// <summary>
    /// DES for strings stored by the client; the encrypted form is Base64 text.
    /// </summary>
    public static class Crypto
    {
        /// <summary>
        /// DES needs an 8-byte key; these eight ASCII characters give exactly that.
        /// </summary>
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("clientk1");

        private static DES Create()
        {
            var des = DES.Create();
            des.Key = Key;
            // Using the key as IV means equal plaintexts always give equal ciphertexts.
            des.IV = Key;
            return des;
        }

        public static string DESEncrypt(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            using (var des = Create())
            {
                return Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        public static string DESDecrypt(string base64)
        {
            // Text that is not valid Base64 throws here, before any decryption is attempted.
            var bytes = Convert.FromBase64String(base64);
            using (var des = Create())
            {
                return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }
    }
}
