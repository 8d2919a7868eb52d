/*
 * Decrypts Base64 text laid out as a 12-byte nonce, the ciphertext, then a 16-byte tag, using
 * AES-256-GCM, and returns the plaintext read as UTF-8. The string-key overload turns the key into
 * UTF-8 bytes and fits them to 32 bytes. It then hands off to the byte-key overload, which checks
 * the key length, splits the buffer into its three parts and decrypts.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace JalreRix.Components.Utils
{
    /// <summary>
    /// AES解密工具类（GCM模式）
    /// </summary>
    public static class AesDecryptor
    {
        // 密文长度常量
        private const int IV_LENGTH = 12;         // GCM初始化向量长度（12字节）
        private const int TAG_LENGTH = 16;        // 认证标签长度（16字节）
        private const int AES_256_KEY_LENGTH = 32; // 256位密钥必须为32字节

        /// <summary>
        /// 使用AES-GCM模式解密Base64编码的密文
        /// </summary>
        /// <param name="base64EncryptedStr">Base64编码的密文（包含IV和Tag）</param>
        /// <param name="secretKey">解密密钥（建议32字节）</param>
        /// <returns>解密后的原始文本</returns>
        /// <exception cref="ArgumentException">参数为空或无效</exception>
        /// <exception cref="CryptographicException">解密失败或认证失败</exception>
        public static string Decrypt(string base64EncryptedStr, string secretKey)
        {
            // 参数校验
            if (string.IsNullOrWhiteSpace(base64EncryptedStr))
                throw new ArgumentException("加密字符串不能为空", nameof(base64EncryptedStr));
            if (string.IsNullOrWhiteSpace(secretKey))
                throw new ArgumentException("密钥不能为空", nameof(secretKey));

            // 转换密钥为字节数组（使用UTF-8编码）
            byte[] key = Encoding.UTF8.GetBytes(secretKey);
            // Array.Resize keeps the first 32 bytes of a longer key, or pads a shorter one with
            // zero bytes at the end. For example, a 20-character ASCII key becomes 20 key bytes
            // plus 12 zero bytes. Non-ASCII characters count as several UTF-8 bytes each.
            if (key.Length != AES_256_KEY_LENGTH)
            {
                // 自动截取或填充密钥至32字节
                Array.Resize(ref key, AES_256_KEY_LENGTH);
            }

            return Decrypt(base64EncryptedStr, key);
        }

        /// <summary>
        /// 使用字节数组密钥进行AES-GCM解密
        /// </summary>
        /// <param name="base64EncryptedStr">Base64编码的密文（包含IV和Tag）</param>
        /// <param name="secretKey">解密密钥（必须为32字节）</param>
        /// <returns>解密后的原始文本</returns>
        public static string Decrypt(string base64EncryptedStr, byte[] secretKey)
        {
            if (secretKey == null || secretKey.Length != AES_256_KEY_LENGTH)
            {
                throw new ArgumentException("密钥必须是32字节的数组（AES-256）", nameof(secretKey));
            }

            // Base64解码密文
            byte[] cipherData = Convert.FromBase64String(base64EncryptedStr);
            // The buffer must be longer than nonce plus tag, so at least 29 bytes. A 28-byte
            // buffer would leave an empty body and is rejected here.
            if (cipherData.Length <= (IV_LENGTH + TAG_LENGTH))
                throw new CryptographicException("加密字符串格式无效");

            // 分割IV、密文主体、认证标签
            byte[] iv = new byte[IV_LENGTH];
            byte[] encryptedBody = new byte[cipherData.Length - IV_LENGTH - TAG_LENGTH];
            byte[] tag = new byte[TAG_LENGTH];

            Buffer.BlockCopy(cipherData, 0, iv, 0, IV_LENGTH);
            Buffer.BlockCopy(cipherData, IV_LENGTH, encryptedBody, 0, encryptedBody.Length);
            // For a 40-byte buffer: nonce is bytes 0–11, body is bytes 12–23 (12 bytes), and the
            // tag is the last 16 bytes, 24–39.
            Buffer.BlockCopy(cipherData, cipherData.Length - TAG_LENGTH, tag, 0, TAG_LENGTH);

            // 创建AES-GCM解密器
            using (var aesGcm = new AesGcm(secretKey))
            {
                // GCM yields plaintext of the same length as the body. Decrypt throws
                // CryptographicException if the tag does not match the key, nonce and body, and no
                // associated data is authenticated.
                byte[] decryptedData = new byte[encryptedBody.Length];

                // 执行解密（自动验证认证标签）
                aesGcm.Decrypt(
                    nonce: iv,
                    ciphertext: encryptedBody,
                    tag: tag,
                    plaintext: decryptedData,
                    associatedData: null
                );

                return Encoding.UTF8.GetString(decryptedData);
            }
        }
    }
}
