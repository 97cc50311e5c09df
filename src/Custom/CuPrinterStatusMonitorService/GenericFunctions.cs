using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Logging;

namespace Custom.CuPrinterStatusMonitorService
{
    public static class GenericFunctions
    {
        /// <summary>
        /// The kind of a log event, as the Windows event log names them.
        /// </summary>
        public enum WEvent
        {
            Error
        }

        /// <summary>
        /// Salt of the key that encrypts the e-mail password in the registry. Changing it makes the
        /// passwords already stored unreadable.
        /// </summary>
        public static readonly byte[] _saltRegistry = Encoding.ASCII.GetBytes("CuPrinterStatusMonitorService.Mail");

        /// <summary>
        /// The text of the value's [Description] attribute, or the value's name where it has none.
        /// </summary>
        public static string ToDescription(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute description = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return description == null ? value.ToString() : description.Description;
        }

        /// <summary>
        /// Writes the text and the exception to the status log, at the level the service logs its
        /// failures with.
        /// </summary>
        public static void SendLogs(string text, WEvent eventType, Exception exception)
        {
            StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, eventType + ": " + text + " (" + exception.GetType().Name + ": " + exception.Message + ")");
        }

        /// <summary>
        /// The index of the first entry equal to value, or -1 where there is none.
        /// </summary>
        public static int FindString(string[] values, string value, bool caseSensitive)
        {
            StringComparison comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            for (int i = 0; i < values.Length; i++)
            {
                if (string.Equals(values[i], value, comparison))
                {
                    return i;
                }
            }
            return -1;
        }

        public static int BooleanToInt(bool value)
        {
            return value ? 1 : 0;
        }

        public static bool IntToBoolean(int value)
        {
            return value != 0;
        }

        /// <summary>
        /// AES with a key derived from the shared secret and the salt. The result, in Base64, holds
        /// the length of the random IV, the IV and the cipher text.
        /// </summary>
        public static string EncryptStringAES(string plainText, string sharedSecret, byte[] salt)
        {
            using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, salt))
            using (Aes aes = Aes.Create())
            using (MemoryStream output = new MemoryStream())
            {
                aes.Key = key.GetBytes(aes.KeySize / 8);
                output.Write(BitConverter.GetBytes(aes.IV.Length), 0, sizeof(int));
                output.Write(aes.IV, 0, aes.IV.Length);
                using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                using (StreamWriter writer = new StreamWriter(crypto))
                {
                    writer.Write(plainText);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        /// <summary>
        /// Reverses EncryptStringAES; the same shared secret and salt are needed.
        /// </summary>
        public static string DecryptStringAES(string cipherText, string sharedSecret, byte[] salt)
        {
            byte[] bytes = Convert.FromBase64String(cipherText);
            using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, salt))
            using (Aes aes = Aes.Create())
            using (MemoryStream input = new MemoryStream(bytes))
            {
                aes.Key = key.GetBytes(aes.KeySize / 8);
                byte[] iv = new byte[BitConverter.ToInt32(bytes, 0)];
                input.Position = sizeof(int);
                input.Read(iv, 0, iv.Length);
                aes.IV = iv;
                using (CryptoStream crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (StreamReader reader = new StreamReader(crypto))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
