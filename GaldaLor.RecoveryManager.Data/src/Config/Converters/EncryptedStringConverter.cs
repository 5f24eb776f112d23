/*
 * Json.NET converter that stores string properties as Base64 ciphertext. Writing always encrypts
 * with one shared default encryptor. Reading tries that encryptor first and falls back to a second
 * one built from FallbackKey when decryption raises a CryptographicException. A value read through
 * the fallback is therefore re-encrypted with the default encryptor on the next save.
 */
using System;

using Newtonsoft.Json;

using GaldaLor.RecoveryManager.Util;

namespace GaldaLor.RecoveryManager.Data.Config.Converters {
    public class EncryptedStringConverter : JsonConverter {
        /// <summary>
        /// Static, so every read and write through this converter shares it.
        /// </summary>
        private static readonly AESEncryptor aes = new AESEncryptor();

        private static readonly byte[] FallbackKey = new byte[] {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        public override bool CanConvert(Type objectType) {
            return typeof(String).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            if (reader.TokenType == JsonToken.Null) {
                return null;
            }
            if (reader.TokenType == JsonToken.String) {
                try {
                    try {
                        // Only a CryptographicException triggers the fallback; any other exception
                        // goes straight to the outer handler.
                        return aes.DecryptFromBase64((String) reader.Value);
                    }
                    catch (System.Security.Cryptography.CryptographicException) {
                        // then use the fallback key
                        var fallbackAes = new AESEncryptor(FallbackKey);
                        // If this attempt also throws, the outer catch wraps the error together
                        // with the raw JSON value.
                        return fallbackAes.DecryptFromBase64((String) reader.Value);
                    }
                }
                catch (Exception ex) {
                    // all others, fail with a JSON error message
                    throw new JsonSerializationException(String.Format("Error parsing encrypted string: {0}", reader.Value), ex);
                }
            }
            // Reached for any token other than null or string, such as a number.
            throw new JsonSerializationException(String.Format("Unexpected token or value when parsing string. Token: {0}, Value: {1}", reader.TokenType, reader.Value));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            if (value == null) {
                writer.WriteNull();
                return;
            }

            if (!(value is String)) {
                throw new JsonSerializationException("Expected string value");
            }

            // encrypts the string
            String encrypted = aes.EncryptToBase64(value.ToString());
            writer.WriteValue(encrypted);
        }
    }
}
