/*
 * Encrypts and decrypts strings with DES in CBC mode with PKCS7 padding, turning text into UTF-8
 * bytes and carrying the ciphertext as base64. The key and IV strings must each come to 8 UTF-8
 * bytes.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Shearing
{
    /// <summary>
    /// DES 加解密 (CBC, PKCS7, base64)
    /// </summary>
    public static class NetCryptoHelper
    {
        // 8 位密钥和向量
        public const string Deskey = "Shear#K1";
        public const string DesIv = "Shear#V1";

        public static string EncryptDes(string text, string key, string iv)
        {
            using (DES des = DES.Create())
            {
                des.Key = Encoding.UTF8.GetBytes(key);
                byte[] bytes = des.EncryptCbc(Encoding.UTF8.GetBytes(text), Encoding.UTF8.GetBytes(iv), PaddingMode.PKCS7);
                return Convert.ToBase64String(bytes);
            }
        }

        public static string DecryptDes(string text, string key, string iv)
        {
            using (DES des = DES.Create())
            {
                des.Key = Encoding.UTF8.GetBytes(key);
                // Text that is not base64 throws here, and a wrong key or IV usually fails the
                // padding check.
                byte[] bytes = des.DecryptCbc(Convert.FromBase64String(text), Encoding.UTF8.GetBytes(iv), PaddingMode.PKCS7);
                return Encoding.UTF8.GetString(bytes);
            }
        }
    }
}
