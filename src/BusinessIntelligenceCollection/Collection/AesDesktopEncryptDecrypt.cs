using System;
using System.Security.Cryptography;
using System.Text;

namespace BusinessIntelligenceCollection.Collection
{
    /// <summary>
    /// AES-CBC (PKCS7) text encryption; the 256-bit key is the SHA-256 of the key string.
    /// A record is Base64 of a fresh IV followed by the ciphertext, ending in a line break.
    /// </summary>
    internal sealed class AesDesktopEncryptDecrypt
    {
        private readonly byte[] _key;

        /// <summary>
        /// Initializes a new instance of the <see cref="AesDesktopEncryptDecrypt"/> class.
        /// </summary>
        /// <param name="key">Key string</param>
        public AesDesktopEncryptDecrypt(string key)
        {
            using (SHA256 sha = SHA256.Create())
            {
                _key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
        }

        /// <summary>
        /// Encrypt plain text to one record line.
        /// </summary>
        /// <param name="plainText">Plain text</param>
        /// <returns>Base64 record with a line break</returns>
        public string Encrypt(string plainText)
        {
            using (Aes aes = CreateAes())
            {
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    byte[] record = new byte[aes.IV.Length + cipher.Length];
                    Buffer.BlockCopy(aes.IV, 0, record, 0, aes.IV.Length);
                    Buffer.BlockCopy(cipher, 0, record, aes.IV.Length, cipher.Length);
                    return Convert.ToBase64String(record) + Environment.NewLine;
                }
            }
        }

        /// <summary>
        /// Decrypt one record; throws on a wrong key or bad text.
        /// </summary>
        /// <param name="cipherText">Base64 record, line break or not</param>
        /// <returns>Plain text</returns>
        public string Decrypt(string cipherText)
        {
            byte[] record = Convert.FromBase64String(cipherText.Trim());
            using (Aes aes = CreateAes())
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                Buffer.BlockCopy(record, 0, iv, 0, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(record, iv.Length, record.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private Aes CreateAes()
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = _key;
            return aes;
        }
    }
}
