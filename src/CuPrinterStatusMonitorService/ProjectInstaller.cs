using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Win32;
using CuPrinterStatusMonitorServiceCDll;

namespace CuPrinterStatusMonitorService
{
    /// <summary>
    /// Registry helpers of the service's settings, and the packing of the pipe's answers.
    /// </summary>
    public static class ProjectInstaller
    {
        /// <summary>
        /// The bytes of one message on the pipe, as MessageData.DataReceiveFromPipe reads them: the
        /// length of the serialized message in 4 bytes, then the message. The two check arguments
        /// play no part.
        /// </summary>
        public static byte[] PackMessage(MessageData message, int check1, int check2)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                memory.Write(new byte[sizeof(int)], 0, sizeof(int));
                new BinaryFormatter().Serialize(memory, message);
                byte[] buffer = memory.ToArray();
                BitConverter.GetBytes(buffer.Length - sizeof(int)).CopyTo(buffer, 0);
                return buffer;
            }
        }

        public static void CreateNewRegistrySubKey(RegistryKey root, string subKeyPath)
        {
            root.CreateSubKey(subKeyPath).Close();
        }

        /// <summary>
        /// keyName begins with the root name, as Registry.SetValue takes it. A uint written as a
        /// DWORD keeps its 32 bits, so values above int.MaxValue read back as negative ints.
        /// </summary>
        public static void SetRegistryValue(string keyName, string valueName, object value, RegistryValueKind valueKind)
        {
            if (value is uint && valueKind == RegistryValueKind.DWord)
            {
                value = unchecked((int)(uint)value);
            }
            Registry.SetValue(keyName, valueName, value, valueKind);
        }

        public static RegistryKey OpenRegKey(RegistryKey root, string subKeyPath, bool writable)
        {
            return root.OpenSubKey(subKeyPath, writable);
        }

        public static RegistryKey OpenRegKey(RegistryKey root, string subKeyPath)
        {
            return root.OpenSubKey(subKeyPath);
        }

        public static bool KeyIsNullOrEmpty(string keyName)
        {
            return string.IsNullOrEmpty(keyName);
        }

        public static void DeleteRegistrySubKeyIfExists(RegistryKey key, string subKeyName)
        {
            key.DeleteSubKeyTree(subKeyName, false);
        }

        public static string[] GetSubregistryKeyNames(RegistryKey key)
        {
            return key.GetSubKeyNames();
        }

        public static RegistryKey GetRegistrySubkey(RegistryKey key, string subKeyName)
        {
            return key.OpenSubKey(subKeyName);
        }
    }
}
