/*
 * Encrypts and decrypts strings with AES, using the SHA-256 of the passphrase's UTF-8 bytes as the
 * 256-bit key. Encrypt writes a fresh IV before the cipher text, and Decrypt reads it back from
 * the first 16 bytes, so only texts made by Encrypt with the same passphrase decode.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Crypto {
    /// <summary>
    /// AES encryption of short texts with a key derived from a passphrase; the random IV is
    /// stored in front of the cipher text, all in Base64.
    /// </summary>
    public static class EncDec {
        static byte[] KeyOf(string key) {
            using (var sha = SHA256.Create()) {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
        }

        public static string Encrypt(string text, string key) {
            using (var aes = Aes.Create()) {
                aes.Key = KeyOf(key);
                aes.GenerateIV();
                using (var ms = new MemoryStream()) {
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write)) {
                        byte[] data = Encoding.UTF8.GetBytes(text ?? "");
                        cs.Write(data, 0, data.Length);
                    }
                    // The CryptoStream is disposed first, so the final padded block is flushed
                    // into ms before it is read.
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        public static string Decrypt(string text, string key) {
            // Null or empty input decodes to "", while input shorter than 16 bytes after Base64
            // decoding makes the IV copy throw.
            if (string.IsNullOrEmpty(text)) {
                return "";
            }
            byte[] data = Convert.FromBase64String(text);
            using (var aes = Aes.Create()) {
                aes.Key = KeyOf(key);
                byte[] iv = new byte[16];
                Array.Copy(data, iv, 16);
                aes.IV = iv;
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16));
            }
        }
    }
}
