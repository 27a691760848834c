/*
 * Provides string-level Triple DES encryption and decryption with a shared passphrase, plus a hex
 * SHA-256 digest. Encrypt and Decrypt each derive the key the same way from the passphrase, so
 * text round-trips only when both get the same key string. Encrypt returns Base64 text, and
 * Decrypt expects exactly that form.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace CryptoLib
{
    /// <summary>
    /// これは幾つかの暗号類のユーティリティクラスです。
    /// </summary>
    public static class Crypto
    {

        /// <summary>
        /// 指定されたキーを使って、文字列を Triple DES で暗号化します。
        /// </summary>
        /// <param name="source">暗号化する文字列</param>
        /// <param name="key">任意の文字列</param>
        /// <returns>暗号化された文字列</returns>
        public static string Encrypt(string source, string key)
        {
            using (var tripleDES = new TripleDESCryptoServiceProvider())
            using (var md5 = new MD5CryptoServiceProvider())
            {
                // key を設定
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
                // The MD5 digest is 16 bytes, which Triple DES takes as a two-part key. The same
                // string always yields the same key.
                tripleDES.Key = hash;
                // ECB uses no IV, so the ciphertext depends only on the key and the plaintext.
                // Equal inputs give equal outputs.
                tripleDES.Mode = CipherMode.ECB;

                var bytes = Encoding.UTF8.GetBytes(source);
                // TransformFinalBlock pads to the 8-byte block size. For example, 5 UTF-8 bytes
                // become 8 cipher bytes, then 12 Base64 characters.
                return Convert.ToBase64String(tripleDES.CreateEncryptor().TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        /// <summary>
        /// 指定されたキーを使って、文字列を Triple DES で復号化します。
        /// </summary>
        /// <param name="encrypt">暗号化された文字列</param>
        /// <param name="key">任意の文字列</param>
        /// <returns>復号化された文字列</returns>
        public static string Decrypt(string encrypt, string key)
        {
            using (var tripleDES = new TripleDESCryptoServiceProvider())
            using (var md5 = new MD5CryptoServiceProvider())
            {
                // key を設定
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
                tripleDES.Key = hash;
                tripleDES.Mode = CipherMode.ECB;

                var bytes = Convert.FromBase64String(encrypt);
                // A wrong key or altered ciphertext usually fails the padding check and throws
                // rather than returning text.
                return Encoding.UTF8.GetString(tripleDES.CreateDecryptor().TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        /// <summary>
        /// 文字列をSHA256でハッシュ化(ソルト情報なし。総当たり攻撃に脆弱。パスワード用途不適切)
        /// </summary>
        public static string HashSha256(string plainValue)
        {
            using (var sha256 = SHA256.Create())
            {
                byte[] src = sha256.ComputeHash(Encoding.UTF8.GetBytes(plainValue));

                StringBuilder sb = new StringBuilder();

                // Each of the 32 digest bytes becomes two lowercase hex digits, so the result is
                // always 64 characters.
                for (int i = 0; i < src.Length; i++)
                {
                    //16進数に変換
                    sb.Append(src[i].ToString("x2"));
                }

                return sb.ToString();
            }
        }

    }
}
