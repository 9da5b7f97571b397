/*
 * Encrypts and decrypts strings with AES in ECB mode with PKCS7 padding, using a key derived from
 * a caller-chosen sign text, so only the same sign text reverses a cipher. Both public methods
 * rebuild the key through BuildAESKeyByMD5 and convert text to UTF-8 bytes. They exchange
 * ciphertext as Base64, so EncryptAESBySign output is exactly what DecryptAESBySign expects.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace CYTELOR.Helper
{
    /// <summary>
    /// 密码学加密帮助类
    /// </summary>
    public class EncryptHelper
    {
        #region 静态访问

        /// <summary>
        /// 该类的单例
        /// </summary>
        public static EncryptHelper Instance;

        /// <summary>
        /// 类构造函数
        /// </summary>
        static EncryptHelper()
        {
            Instance = new EncryptHelper();
        }
        /// <summary>
        /// 私有构造函数
        /// </summary>
        private EncryptHelper()
        {
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// 使用MD5构造AES密钥
        /// </summary>
        /// <param name="signText">签名文本字符串</param>
        /// <returns>AES密钥</returns>
        private byte[] BuildAESKeyByMD5(string signText)
        {
            //计算输入值的MD5签名得到密钥
            var plainBytes = Encoding.UTF8.GetBytes(signText);
            var md5 = new MD5CryptoServiceProvider();
            var md5Bytes = md5.ComputeHash(plainBytes);
            // The 16-byte digest becomes 32 lowercase hex characters, and their UTF-8 bytes form
            // the key. Every sign text therefore yields a 32-byte key, which makes RijndaelManaged
            // run AES-256.
            var md5String = string.Empty;
            for (int i = 0; i < md5Bytes.Length; i++)
            {
                byte signByte = md5Bytes[i];
                md5String += signByte.ToString("x2");
            }
            return Encoding.UTF8.GetBytes(md5String);
        }

        #endregion

        #region 公共方法

        /// <summary>
        /// 使用AES算法，ECB模式加密字符串
        /// </summary>
        /// <param name="signText">签名文本字符串(签名作用决定密钥的区分)</param>
        /// <param name="plainText">原始文本字符串</param>
        /// <returns></returns>
        public string EncryptAESBySign(string signText, string plainText)
        {
            //构建AES密钥
            var key = BuildAESKeyByMD5(signText);

            //构建AES算法实例
            var aesInstance = new RijndaelManaged
            {
                Key = key,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };
            //使用AES算法对源码进行加密
            var plainBytes = Encoding.UTF8.GetBytes(plainText);
            // RijndaelManaged keeps its default 128-bit block, which matches AES, and ECB mode
            // uses no IV. Identical sign text and plain text therefore always produce identical
            // Base64 output.
            var cryptoTransform = aesInstance.CreateEncryptor();
            var cipherBytes = cryptoTransform.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
            return Convert.ToBase64String(cipherBytes);
        }

        /// <summary>
        /// 使用AES算法，ECB模式解密字符串
        /// </summary>
        /// <param name="signText">签名文本字符串(签名作用决定密钥的区分)</param>
        /// <param name="cipherText">密文文本字符串</param>
        public string DecryptAESBySign(string signText, string cipherText)
        {
            //构建AES密钥
            var key = BuildAESKeyByMD5(signText);

            //AES密码解密
            var aesInstance = new RijndaelManaged
            {
                Key = key,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };
            // Text that is not Base64 throws FormatException here. A different sign text normally
            // fails the PKCS7 padding check in TransformFinalBlock with a CryptographicException.
            var cipherBytes = Convert.FromBase64String(cipherText);
            var cryptoTransform = aesInstance.CreateDecryptor();
            var plainBytes = cryptoTransform.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
            return Encoding.UTF8.GetString(plainBytes);
        }

        #endregion
    }
}
