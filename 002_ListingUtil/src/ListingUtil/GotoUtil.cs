/*
 * Encrypts ASCII text with DES and returns the result as Base64, and turns such Base64 back into
 * text. Each public method passes straight to a private core method. The overloads without a key
 * and IV use fixed built-in strings, so text made by GoToFront is read back only by a GoToBack
 * given the same key and IV.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ListingUtil
{
    public static class GotoUtil
    {
        /// <summary>
        /// Goto 'Backwards' : Decrypt 'ss' to get real-word string
        /// </summary>
        public static string GoToBack(string changedStr)
        {
            return GoToBackCore(changedStr);
        }

        private static string GoToBackCore(string changedStr)
        {
            return GoToBackCore(changedStr, "KEY_HERE", "IV__HERE");
        }

        /// <summary>
        /// Goto 'Backwards' : Decrypt 'ss' to get real-word string
        /// </summary>
        public static string GoToBack(string changedStr, string key, string iv)
        {
            return GoToBackCore(changedStr, key, iv);
        }

        private static string GoToBackCore(string changedStr, string key, string iv)
        {
            //把字符串放入byte数组
            byte[] inputByteArray = Convert.FromBase64String(changedStr);
            // Key and IV are taken as ASCII bytes, and DES needs exactly eight of each, so other
            // lengths make CreateDecryptor throw.
            byte[] rgbKey = Encoding.ASCII.GetBytes(key);
            byte[] rgbIV = Encoding.ASCII.GetBytes(iv);
            MemoryStream mStream = new MemoryStream(inputByteArray.Length);
            DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
            CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Read);
            // The ciphertext is written first and the position reset to zero, because the
            // CryptoStream reads from the memory stream's current position; without the reset it
            // would read nothing.
            mStream.Write(inputByteArray, 0, inputByteArray.Length);
            //输入流置零
            mStream.Position = 0;
            string stringa = new StreamReader(cStream).ReadToEnd();
            cStream.Close();
            return stringa;
        }

        /// <summary>
        /// Goto 'Forwards' : Encrypt to get a meaningless string
        /// </summary>
        public static string GoToFront(string original)
        {
            return GoToFrontCore(original);
        }

        /// <summary>
        /// Goto 'Forwards' : Encrypt to get a meaningless string
        /// </summary>
        public static string GoToFront(string original, string key, string iv)
        {
            return GoToFrontCore(original, key, iv);
        }

        private static string GoToFrontCore(string original)
        {
            return GoToFrontCore(original, "KEY_HERE", "IV__HERE");
        }

        private static string GoToFrontCore(string original, string key, string iv)
        {
            //把字符串放入byte数组
            byte[] inputByteArray = Encoding.ASCII.GetBytes(original);
            byte[] rgbKey = Encoding.ASCII.GetBytes(key);
            byte[] rgbIV = Encoding.ASCII.GetBytes(iv);
            MemoryStream mStream = new MemoryStream(1024);
            DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();

            CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
            cStream.Write(inputByteArray, 0, inputByteArray.Length);
            cStream.FlushFinalBlock();

            //返回
            //  输出流置零
            byte[] result = new byte[mStream.Position];
            // After FlushFinalBlock the position equals the padded ciphertext length: a 5-byte
            // input gives 8 bytes and 12 Base64 characters, while a 16-byte input gains a whole
            // padding block and gives 24 bytes.
            mStream.Position = 0;
            mStream.Read(result, 0, result.Length);
            cStream.Close();
            return Convert.ToBase64String(result); ;
        }
    }
}
