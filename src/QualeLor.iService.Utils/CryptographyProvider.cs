/*
 * Turns Base64 DES ciphertext back into UTF-8 text, using a single ASCII key string as both key
 * and initialization vector.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace QualeLor.iService.Utils
{
    /// <summary>
    /// 加密解密提供者
    /// </summary>
    public class CryptographyProvider
    {
        /// <summary>
        /// 连接字符串密码的DES密钥
        /// </summary>
        public const string Key = "QualeLor";

        /// <summary>
        /// DES解密(Base64密文，CBC模式，PKCS7填充，密钥与向量均为key的ASCII字节)
        /// </summary>
        /// <param name="text">密文，空则原样返回</param>
        /// <param name="key">密钥</param>
        /// <returns>明文</returns>
        public static string DESDecrypt(string text, string key)
        {
            // Null or empty input comes back unchanged, with no decryption attempted.
            if (string.IsNullOrEmpty(text)) return text;

            // DES needs an 8-byte key and IV, so the key string must be 8 ASCII characters or
            // CreateDecryptor throws.
            byte[] keyBytes = Encoding.ASCII.GetBytes(key);
            using (DES des = DES.Create())
            using (ICryptoTransform decryptor = des.CreateDecryptor(keyBytes, keyBytes))
            using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(text)))
            using (CryptoStream crypto = new CryptoStream(stream, decryptor, CryptoStreamMode.Read))
            using (StreamReader reader = new StreamReader(crypto, Encoding.UTF8))
            {
                // Reading to the end drives the decryption and strips the PKCS7 padding; a wrong
                // key or damaged ciphertext throws here.
                return reader.ReadToEnd();
            }
        }
    }
}
