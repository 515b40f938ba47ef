/*
 * Encrypts and decrypts files with DES, and Des builds the provider with both key and IV taken
 * from the same key string. EncryptFile streams one file into another through an encrypting
 * CryptoStream. DecryptFile reads the whole decrypted content into a MemoryStream and returns it
 * rewound, and the caller owns that stream.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CSEncryptDecrypt
{
    /// <summary>
    /// Шифрование файлов DES (CBC, PKCS7); ключ и вектор - первые 8 байт ключевой строки в ASCII.
    /// </summary>
    public static class EncryptDecrypt
    {
        private static DESCryptoServiceProvider Des(string key)
        {
            // Characters past the eighth are ignored, and a shorter string leaves the remaining
            // bytes zero. For example, "abc" gives 61 62 63 followed by five zero bytes. Non-ASCII
            // characters become the ASCII replacement byte.
            var k = new byte[8];
            Encoding.ASCII.GetBytes(key ?? "", 0, System.Math.Min((key ?? "").Length, 8), k, 0);
            return new DESCryptoServiceProvider { Key = k, IV = k };
        }

        public static void EncryptFile(string sInputFilename, string sOutputFilename, string sKey)
        {
            // Disposal runs innermost first, so the CryptoStream is closed and writes its final
            // padded block before the output file is closed.
            using (var des = Des(sKey))
            using (var input = File.OpenRead(sInputFilename))
            using (var output = File.Create(sOutputFilename))
            using (var crypto = new CryptoStream(output, des.CreateEncryptor(), CryptoStreamMode.Write))
                input.CopyTo(crypto);
        }

        /// <summary>
        /// Расшифрованное содержимое файла в памяти; неверный ключ даёт CryptographicException.
        /// </summary>
        public static Stream DecryptFile(string sInputFilename, string sKey)
        {
            var result = new MemoryStream();
            using (var des = Des(sKey))
            using (var input = File.OpenRead(sInputFilename))
            using (var crypto = new CryptoStream(input, des.CreateDecryptor(), CryptoStreamMode.Read))
                crypto.CopyTo(result);
            // CopyTo leaves the position at the end, so without this rewind the caller would read
            // nothing.
            result.Position = 0;
            return result;
        }
    }
}
