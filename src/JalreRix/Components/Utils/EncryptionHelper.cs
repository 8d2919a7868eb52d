/*
 * Encrypts strings with AES using a key and IV fixed in the class, and turns file names into
 * Base64 and back. Because Encrypt and Decrypt share the same Key and Iv, bytes written in one run
 * decrypt in any later run. PersistentProperty relies on this for its settings files.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;

namespace JalreRix.Components.Utils
{
    public static class EncryptionHelper
    {
        private static readonly string Key = "1234567890123456"; // 16 字节密钥
        private static readonly string Iv = "1234567890123456";  // 16 字节 IV

        // 加密字符串
        public static byte[] Encrypt(string plainText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(Key);
                aes.IV = Encoding.UTF8.GetBytes(Iv);
                using (ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV))
                using (MemoryStream ms = new MemoryStream())
                using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                using (StreamWriter sw = new StreamWriter(cs))
                {
                    sw.Write(plainText);
                    // Closing the writer flushes the text and the final padded block into the
                    // memory stream before ToArray. Without it the output would be missing its
                    // last block. With the default PKCS7 padding, "hello" (5 bytes) becomes 16
                    // bytes.
                    sw.Close();
                    return ms.ToArray();
                }
            }
        }

        // 解密字节流
        public static string Decrypt(byte[] cipherText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(Key);
                aes.IV = Encoding.UTF8.GetBytes(Iv);
                using (ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
                using (MemoryStream ms = new MemoryStream(cipherText))
                using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                using (StreamReader sr = new StreamReader(cs))
                {
                    // Data that was not produced by Encrypt, or was truncated, can fail the
                    // padding check and throw, so callers must catch.
                    return sr.ReadToEnd();
                }
            }
        }
        /// <summary>
        /// Plain Base64 of the UTF-8 bytes, reversed by DecryptFileName. Example: "a.file" becomes
        /// "YS5maWxl".
        /// </summary>
        public static string EncryptFileName(string fileName)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(fileName));
        }
    
        public static string DecryptFileName(string encryptedFileName)
        {
            // Throws FormatException when the input is not valid Base64.
            byte[] data = Convert.FromBase64String(encryptedFileName);
            return Encoding.UTF8.GetString(data);
        }
    }
}
