/*
 * Decrypt base64-decodes the text and AES-decrypts it with the default CBC mode and PKCS7 padding.
 * It reads the plaintext as UTF-8. Key and IV both come from a single PBKDF2 instance over the
 * passphrase, with a fixed salt and 1000 iterations.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Utils
{
    /// <summary>
    /// Расшифровка строк, хранимых в базе (пароль SMTP): AES-256, ключ и вектор из пароля
    /// (PBKDF2), текст - base64
    /// </summary>
    public static class EncryptString
    {
        private static readonly byte[] Salt = Encoding.ASCII.GetBytes("ReaderTepl");

        public static string Decrypt(string cipherText, string passPhrase)
        {
            using (var key = new Rfc2898DeriveBytes(passPhrase, Salt, 1000))
            using (var aes = Aes.Create())
            {
                aes.Key = key.GetBytes(32);
                // The IV is the next 16 bytes of the same PBKDF2 output after the 32 key bytes, so
                // swapping these two calls changes both values.
                aes.IV = key.GetBytes(16);
                using (var stream = new CryptoStream(new MemoryStream(Convert.FromBase64String(cipherText)), aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                    return reader.ReadToEnd();
            }
        }
    }
}
