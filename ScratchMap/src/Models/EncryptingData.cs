/*
 * Encrypts and decrypts strings with a password. Both methods derive the key from the password and
 * the fixed salt with PasswordDeriveBytes, then run Rijndael in CBC mode with the fixed IV, so
 * Decrypt reverses Encrypt only when given the same password. Ciphertext travels as Base64 text
 * and plaintext as UTF-8. Null or empty input returns an empty string in both directions, and the
 * class keeps no state beyond its static fields.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ScratchMap.Models
{
    public static class EncryptingData
    {
        /// <summary>
        /// Salt, hash name, iteration count and IV are shared by both methods; changing any of them
        /// changes the key or first block, so text encrypted before the change no longer decrypts.
        /// </summary>
        private static string salt = "SALT_PLACEHOLDER";
        private static string cryptographicAlgorithm = "SHA1";
        private static int passIter = 2;
        /// <summary>
        /// Its ASCII bytes are the IV, which must be 16 bytes to match Rijndael's default 128-bit
        /// block.
        /// </summary>
        private static string initVec = "IV_PLACEHOLDER16";
        /// <summary>
        /// Key length in bits; keySize / 8 asks PasswordDeriveBytes for 32 key bytes.
        /// </summary>
        private static int keySize = 256;

        public static string Encrypt(string plainText, string pass)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                return "";
            }
            var initVecBytes = Encoding.ASCII.GetBytes(initVec);
            var saltBytes = Encoding.ASCII.GetBytes(salt);
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            var passwordBytes = new PasswordDeriveBytes(pass, saltBytes, cryptographicAlgorithm, passIter);
            var keyBytes = passwordBytes.GetBytes(keySize / 8);
            var symmetricKey = new RijndaelManaged();
            symmetricKey.Mode = CipherMode.CBC;
            byte[] cipherTextBytes = null;
            using (var encryptor = symmetricKey.CreateEncryptor(keyBytes, initVecBytes))
            {
                using (var memoryStream = new MemoryStream())
                {
                    using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                        // FlushFinalBlock pads and writes the last block, so the array must be
                        // read after it; for example, 5 UTF-8 bytes become one 16-byte block under
                        // the default PKCS7 padding, then 24 Base64 characters.
                        cryptoStream.FlushFinalBlock();
                        cipherTextBytes = memoryStream.ToArray();
                        memoryStream.Close();
                        cryptoStream.Close();
                    }
                }
            }
            symmetricKey.Clear();
            return Convert.ToBase64String(cipherTextBytes);
        }
        public static string Decrypt(string cipherText, string pass)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return "";
            }
            var initVecBytes = Encoding.ASCII.GetBytes(initVec);
            var saltBytes = Encoding.ASCII.GetBytes(salt);
            // Text that is not valid Base64 makes this throw FormatException before any
            // decryption.
            var cipherTextBytes = Convert.FromBase64String(cipherText);
            var passwordBytes = new PasswordDeriveBytes(pass, saltBytes, cryptographicAlgorithm, passIter);
            var keyBytes = passwordBytes.GetBytes(keySize / 8);
            var symmetricKey = new RijndaelManaged();
            symmetricKey.Mode = CipherMode.CBC;
            // Padding keeps the plaintext shorter than the ciphertext, so this buffer is always
            // large enough and its tail stays unused.
            var plainTextBytes = new byte[cipherTextBytes.Length];
            int readSize = 0;
            using (var decryptor = symmetricKey.CreateDecryptor(keyBytes, initVecBytes))
            {
                using (var memoryStream = new MemoryStream(cipherTextBytes))
                {
                    using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        int read;
                        // CryptoStream may return fewer bytes than requested, so reads repeat
                        // until zero, and readSize serves as both write offset and final length.
                        while ((read = cryptoStream.Read(plainTextBytes, readSize, plainTextBytes.Length - readSize)) > 0)
                        {
                            readSize += read;
                        }
                        memoryStream.Close();
                        cryptoStream.Close();
                    }
                }
            }
            symmetricKey.Clear();
            // Only the first readSize bytes are decoded, which drops the unused tail of the
            // buffer.
            return Encoding.UTF8.GetString(plainTextBytes, 0, readSize);
        }
    }
}
