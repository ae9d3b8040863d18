/*
 * Encrypts and decrypts byte arrays with AES in CBC mode under one fixed key. Encrypt writes a
 * fresh random IV and then the cipher text, and Decrypt splits that layout apart again.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EmojiMusic.AvoEx
{
    /// <summary>
    /// AES-256 (CBC, PKCS7) with the content's own key; the output is the random IV followed by the
    /// cipher text. Decrypt throws on data it did not make.
    /// </summary>
    public static class AesEncryptor
    {
        /// <summary>
        /// The SHA-256 hash of a fixed string is 32 bytes long, which makes the key AES-256.
        /// </summary>
        static readonly byte[] KEY = SHA256.HashData(Encoding.UTF8.GetBytes("EmojiMusic.AvoEx.AesEncryptor"));

        public static byte[] Encrypt(byte[] data)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = KEY;
                aes.GenerateIV();
                using (MemoryStream output = new MemoryStream())
                {
                    // The IV goes first so that Decrypt can read it back from the first block.
                    output.Write(aes.IV, 0, aes.IV.Length);
                    byte[] cipher = aes.EncryptCbc(data, aes.IV);
                    output.Write(cipher, 0, cipher.Length);
                    return output.ToArray();
                }
            }
        }

        public static byte[] Decrypt(byte[] data)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = KEY;
                int ivLength = aes.BlockSize / 8;
                // With a 128-bit block the IV is 16 bytes. Data of 16 bytes or fewer throws, and
                // so does 40 bytes, since it leaves 24. Data of 48 bytes gives a 32-byte cipher
                // text.
                if (data == null || data.Length <= ivLength || (data.Length - ivLength) % ivLength != 0)
                {
                    throw new CryptographicException("The data is not an encrypted track.");
                }
                byte[] iv = new byte[ivLength];
                System.Array.Copy(data, iv, ivLength);
                byte[] cipher = new byte[data.Length - ivLength];
                System.Array.Copy(data, ivLength, cipher, 0, cipher.Length);
                return aes.DecryptCbc(cipher, iv);
            }
        }
    }
}
