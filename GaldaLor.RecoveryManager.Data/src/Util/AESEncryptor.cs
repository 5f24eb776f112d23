/*
 * Encrypts strings to Base64 and back with one key, laid out as IV, cipher text, then a MAC over
 * both. Decryption checks the MAC before any AES work, so any changed byte or a different key is
 * rejected first. The same _key serves both AES and the HMAC.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GaldaLor.RecoveryManager.Util
{
    /// <summary>
    /// AES-128 in CBC mode. The Base64 text holds a random IV followed by the cipher text and an
    /// HMAC-SHA256 of both, so text made with another key fails with a CryptographicException.
    /// </summary>
    public class AESEncryptor
    {
        private static readonly byte[] DefaultKey = {
            0x44, 0x4D, 0x4a, 0x38, 0x52, 0x6b, 0x0f, 0x48, 0x3A, 0x04, 0x08, 0x71, 0x31, 0x7b, 0x1F, 0x06
        };

        /// <summary>
        /// HMAC-SHA256 output length in bytes, which is always the last 32 bytes of a message.
        /// </summary>
        private const int MAC_SIZE = 32;

        private readonly byte[] _key;

        public AESEncryptor()
            : this(DefaultKey)
        {
        }

        public AESEncryptor(byte[] key)
        {
            // The array is stored by reference, not copied. Its length must be a valid AES key
            // size, or setting aes.Key fails.
            _key = key;
        }

        public string EncryptToBase64(string plainText)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = _key;
                // A fresh IV on every call makes equal plain texts encrypt differently.
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var encryptor = aes.CreateEncryptor())
                    {
                        byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                        output.Write(cipher, 0, cipher.Length);
                    }
                    // The MAC covers the IV and the cipher text written so far, so swapping the IV
                    // is detected.
                    byte[] mac = Mac(output.ToArray());
                    output.Write(mac, 0, mac.Length);
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        public string DecryptFromBase64(string base64)
        {
            byte[] data = Convert.FromBase64String(base64);
            using (var aes = Aes.Create())
            {
                // AES has a 128-bit block, giving a 16-byte IV.
                int ivSize = aes.BlockSize / 8;
                // The shortest accepted input is IV plus MAC, for example 16 + 32 = 48 bytes.
                if (data.Length < ivSize + MAC_SIZE)
                {
                    throw new CryptographicException("Encrypted text is too short");
                }
                byte[] body = new byte[data.Length - MAC_SIZE];
                Buffer.BlockCopy(data, 0, body, 0, body.Length);
                byte[] mac = Mac(body);
                // Folds every byte difference into one value with OR instead of stopping at the
                // first mismatch, so the time taken does not depend on where the bytes differ.
                int diff = 0;
                for (int i = 0; i < MAC_SIZE; i++)
                {
                    diff |= mac[i] ^ data[body.Length + i];
                }
                if (diff != 0)
                {
                    throw new CryptographicException("Encrypted text does not match the key");
                }
                byte[] iv = new byte[ivSize];
                Buffer.BlockCopy(body, 0, iv, 0, ivSize);
                aes.Key = _key;
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    // Decrypts from just past the IV to the end of body, which already leaves out
                    // the MAC.
                    byte[] plain = decryptor.TransformFinalBlock(body, ivSize, body.Length - ivSize);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private byte[] Mac(byte[] data)
        {
            using (var hmac = new HMACSHA256(_key))
            {
                return hmac.ComputeHash(data);
            }
        }
    }
}
