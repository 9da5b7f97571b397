/*
 * Produces SHA-256 fingerprints as lowercase hex strings, either of a string's UTF-8 bytes or of a
 * file's whole contents, through the shared Instance. Both methods return the result in an out
 * parameter that starts as null. Both format the 32-byte digest the same way, so equal content
 * always gives equal 64-character strings.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CYTELOR.Helper
{
    /// <summary>
    /// 哈希散列指纹值帮助类
    /// </summary>
    public class HashHelper
    {
        #region 静态访问

        /// <summary>
        /// 该类的单例
        /// </summary>
        public static HashHelper Instance;

        /// <summary>
        /// 类构造函数
        /// </summary>
        static HashHelper()
        {
            Instance = new HashHelper();
        }
        /// <summary>
        /// 私有构造函数
        /// </summary>
        private HashHelper()
        {
        }

        #endregion

        #region 公共方法

        /// <summary>
        /// 计算文本内容的散列指纹值(SHA256算法)
        /// </summary>
        /// <param name="value"></param>
        /// <param name="textHashCode"></param>
        public void CalcTextSHA256HashCode(string value, out string textHashCode)
        {
            textHashCode = null;
            // Null or empty text leaves the result null instead of hashing zero bytes, so the
            // caller cannot tell an empty string from null.
            if (!string.IsNullOrEmpty(value))
            {
                var bytes = Encoding.UTF8.GetBytes(value);
                var sha256 = SHA256.Create();
                var hashData = sha256.ComputeHash(bytes);
                sha256.Clear();

                if (hashData != null)
                {
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < hashData.Length; i++)
                    {
                        // "x2" writes each byte as two lowercase hex digits with a leading zero,
                        // so 0x0A becomes "0a" and the 32-byte digest always gives 64 characters.
                        sb.Append(hashData[i].ToString("x2"));
                    }
                    textHashCode = sb.ToString();
                }
            }
        }

        /// <summary>
        /// 计算文件内容的散列指纹值(SHA256算法)
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <param name="fileHashCode"></param>
        public void CalcFileSHA256HashCode(FileInfo fileInfo, out string fileHashCode)
        {
            fileHashCode = null;
            //参数检查
            if (fileInfo == null) throw new ArgumentNullException("fileInfo");
            // Unlike the text variant, a missing file raises FileNotFoundException instead of
            // leaving the result null. An existing empty file is hashed normally.
            if (!fileInfo.Exists) throw new FileNotFoundException(string.Empty, fileInfo.FullName);

            //获取文件的Hash散列值
            byte[] hashData;
            using (var fs = fileInfo.OpenRead())
            {
                var sha256 = SHA256.Create();
                // ComputeHash reads the stream to its end in chunks, so a large file is never
                // loaded into memory at once.
                hashData = sha256.ComputeHash(fs);
                sha256.Clear();
            }
            //转换为Hex字符串
            if (hashData != null)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashData.Length; i++)
                {
                    sb.Append(hashData[i].ToString("x2"));
                }
                fileHashCode = sb.ToString();
            }
        }

        #endregion
    }
}
