using System;
using System.Security.Cryptography;
using System.Text;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// Decryption of the texts that outside programs send.
    /// </summary>
    public static class SIEntrypt
    {
        /// <summary>
        /// Decrypts Base64 of AES-CBC with PKCS7 padding over the UTF-8 bytes of the plain text.
        /// The key and the IV are the UTF-8 bytes of their texts as they are (16, 24 or 32 bytes
        /// of key, 16 of IV). Throws when the key or the IV has another size, or the text is not
        /// such a cipher text under that key.
        /// </summary>
        public static string DecodeAES(string cipherText, string key, string iv)
        {
            byte[] cipher = Convert.FromBase64String(cipherText);
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.IV = Encoding.UTF8.GetBytes(iv);
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(cipher, 0, cipher.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }
    }
}
