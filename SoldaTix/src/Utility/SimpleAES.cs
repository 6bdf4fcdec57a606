using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SoldaTix.Utility
{
    /// <summary>
    /// AES (CBC, PKCS7) with the program's own key, for the values the program itself stores
    /// (update credentials, patch markers, exported settings). Cipher text is Base64.
    /// </summary>
    public class SimpleAES
    {
        private static readonly byte[] Key =
        {
            99, 8, 96, 250, 194, 237, 56, 25, 62, 176, 160, 81, 12, 198, 32, 188,
            157, 13, 127, 154, 93, 45, 88, 24, 85, 93, 109, 175, 76, 180, 177, 44
        };

        private static readonly byte[] Vector = { 29, 104, 224, 181, 230, 255, 207, 147, 254, 255, 163, 250, 188, 28, 96, 3 };

        public string EncryptToString(string plainText)
        {
            return Convert.ToBase64String(Transform(Encoding.UTF8.GetBytes(plainText ?? string.Empty), true));
        }

        /// <summary>
        /// Throws FormatException or CryptographicException for text this class did not encrypt.
        /// </summary>
        public string DecryptString(string encryptedText)
        {
            return Encoding.UTF8.GetString(Transform(Convert.FromBase64String(encryptedText ?? string.Empty), false));
        }

        private static byte[] Transform(byte[] input, bool encrypt)
        {
            using (var aes = Aes.Create())
            using (var transform = encrypt ? aes.CreateEncryptor(Key, Vector) : aes.CreateDecryptor(Key, Vector))
            using (var stream = new MemoryStream())
            {
                using (var cryptoStream = new CryptoStream(stream, transform, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(input, 0, input.Length);
                }
                return stream.ToArray();
            }
        }
    }
}
