using System;
using System.Security.Cryptography;
using System.Text;

namespace EVMETOR.Common
{
    /// <summary>
    /// String helpers: lenient number reading and the decryption of stored settings.
    /// </summary>
    public static class SIString
    {
        /// <summary>
        /// Reads value as an int. Null, DBNull and text that is not an integer give 0; it never
        /// throws.
        /// </summary>
        public static int TryInt(object value)
        {
            int result;
            int.TryParse(Convert.ToString(value), out result);
            return result;
        }

        /// <summary>
        /// Decrypts a setting stored DES-encrypted: the text is Base64 of DES-CBC with PKCS7
        /// padding over the UTF-8 bytes of the plain text. The key and the IV are both the first 8
        /// bytes of the UTF-8 key text (padded with zero bytes when it is shorter). Null or empty
        /// text gives "".
        /// </summary>
        public static string DESDecrypt(this string value, string key)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            Array.Resize(ref keyBytes, 8);
            byte[] cipher = Convert.FromBase64String(value);
            using (DES des = DES.Create())
            using (ICryptoTransform decryptor = des.CreateDecryptor(keyBytes, keyBytes))
            {
                byte[] plain = decryptor.TransformFinalBlock(cipher, 0, cipher.Length);
                return Encoding.UTF8.GetString(plain);
            }
        }
    }
}
