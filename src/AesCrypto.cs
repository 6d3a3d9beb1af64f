/*
 * Encrypts text with AES and returns Base64, and decrypts it back to text. Encryption UTF-8
 * encodes the text, AES-encrypts it and Base64 encodes the result; decryption undoes each step in
 * reverse. Both methods derive the key and IV from the same passphrase. The key is its SHA-256
 * hash (32 bytes, so AES-256) and the IV is its MD5 hash (16 bytes, one AES block), so text
 * decrypts only with the passphrase that encrypted it. On any failure a message box appears and
 * the method returns an empty string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace WinMakeDeb
{
    /// <summary>
    /// AES 加解密
    /// </summary>
    public static class AesCrypto
    {
        /// <summary>
        /// AES加密
        /// </summary>
        /// <param name="SourceStr">加密文字</param>
        /// <param name="CryptoKey">加密Key</param>
        public static String aesEncryptBase64(String SourceStr, String CryptoKey)
        {
            // Stays empty only when a step below fails, since even empty input encrypts to one
            // padded block.
            string encryptStr = "";

            try
            {
                // AES實例化
                AesCryptoServiceProvider aesProvider = new AesCryptoServiceProvider();
                MD5CryptoServiceProvider MD5Provider = new MD5CryptoServiceProvider();
                SHA256CryptoServiceProvider SHA256Provider = new SHA256CryptoServiceProvider();

                // 密碼Key(轉換UTF8格式的位元數組Byte[]、SHA256加密)
                byte[] key = SHA256Provider.ComputeHash(Encoding.UTF8.GetBytes(CryptoKey));

                // 初始向量(轉換UTF8格式的位元數組Byte[]、MD5加密)
                byte[] IV = MD5Provider.ComputeHash(Encoding.UTF8.GetBytes(CryptoKey));

                // 實例化向量
                aesProvider.Key = key;
                aesProvider.IV = IV;

                // 加密文字轉換UTF8格式的位元數組
                byte[] bSource = System.Text.Encoding.UTF8.GetBytes(SourceStr);

                // AES加密轉換，轉成Base64格式
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, aesProvider.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(bSource, 0, bSource.Length);
                        // FlushFinalBlock pads and writes the last block; without it ms.ToArray
                        // would miss the final ciphertext bytes.
                        cs.FlushFinalBlock();
                        encryptStr = Convert.ToBase64String(ms.ToArray());
                    }
                }
            }
            catch(Exception ex)
            {
                // The error is only shown, not rethrown, so the caller receives the empty default.
                MessageBox.Show(ex.Message);
            }

            return encryptStr;
        }

        /// <summary>
        /// AES解密
        /// </summary>
        /// <param name="SourceStr">解密文字</param>
        /// <param name="CryptoKey">解密Key</param>
        public static String aesDecryptBase64(String SourceStr, String CryptoKey)
        {
            // Also the result for an empty plaintext, so an empty return cannot by itself tell
            // failure from empty content.
            string decryptStr = "";
            
            try
            {
                // AES實例化
                AesCryptoServiceProvider aesProvider = new AesCryptoServiceProvider();
                MD5CryptoServiceProvider MD5Provider = new MD5CryptoServiceProvider();
                SHA256CryptoServiceProvider SHA256Provider = new SHA256CryptoServiceProvider();

                // 密碼Key(轉換UTF8格式的位元數組Byte[]、SHA256加密)
                byte[] key = SHA256Provider.ComputeHash(Encoding.UTF8.GetBytes(CryptoKey));

                // 初始向量(轉換UTF8格式的位元數組Byte[]、MD5加密)
                byte[] IV = MD5Provider.ComputeHash(Encoding.UTF8.GetBytes(CryptoKey));

                // 實例化向量
                aesProvider.Key = key;
                aesProvider.IV = IV;

                // 解密文字轉換UTF8格式的位元數組
                byte[] bSource = Convert.FromBase64String(SourceStr);

                // AES解密轉換，轉成Base64格式
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, aesProvider.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(bSource, 0, bSource.Length);
                        // A wrong passphrase or damaged ciphertext usually fails here on the
                        // padding check and ends in the catch below.
                        cs.FlushFinalBlock();
                        decryptStr = Encoding.UTF8.GetString(ms.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            
            return decryptStr;
        }
    }
}
