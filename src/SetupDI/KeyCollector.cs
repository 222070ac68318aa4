using System;
using System.Globalization;

using Microsoft.Win32;

namespace IXVEVO.Vision.HW.SetupDI
{
    /// <summary>
    /// Reads device, class and system information keys under HKEY_LOCAL_MACHINE. A missing key or
    /// value gives null.
    /// </summary>
    public static class KeyCollector
    {
        private const string ClassKeyPath = @"SYSTEM\CurrentControlSet\Control\Class\";
        private const string EnumKeyPath = @"SYSTEM\CurrentControlSet\Enum\";
        private const string SystemInformationKeyPath = @"SYSTEM\CurrentControlSet\Control\SystemInformation";

        public static RegistryKey GetClassRegistryKey(string classGUID)
        {
            return Registry.LocalMachine.OpenSubKey(ClassKeyPath + classGUID);
        }

        public static RegistryKey GetKeyFromDeviceInstanceIDPath(string path)
        {
            return Registry.LocalMachine.OpenSubKey(EnumKeyPath + path);
        }

        public static object GetSystemInformationValue(string keyName)
        {
            return ReadValue(Registry.LocalMachine.OpenSubKey(SystemInformationKeyPath), keyName);
        }

        public static object GetClassRegistryValue(string classGUID, string keyName)
        {
            return ReadValue(GetClassRegistryKey(classGUID), keyName);
        }

        public static object GetDeviceInstanceIDPathRegistryValue(string path, string keyName)
        {
            return ReadValue(GetKeyFromDeviceInstanceIDPath(path), keyName);
        }

        public static PropertyItem GetDeviceInstanceIDPathPropertyItemFromRegistry(string path, string keyName)
        {
            using (RegistryKey key = GetKeyFromDeviceInstanceIDPath(path))
            {
                object value = key?.GetValue(keyName);
                if (value == null)
                {
                    return null;
                }
                return new PropertyItem
                {
                    Name = keyName,
                    Value = PropertyItem.ToText(value),
                    Type = SetTypeFromRegType(key.GetValueKind(keyName).ToString())
                };
            }
        }

        /// <summary>
        /// The name of the type that a value of the named registry value kind is read as; null for
        /// a kind that holds no readable value.
        /// </summary>
        public static string SetTypeFromRegType(string inComing)
        {
            switch (inComing)
            {
                case nameof(RegistryValueKind.String):
                case nameof(RegistryValueKind.ExpandString):
                    return typeof(string).FullName;
                case nameof(RegistryValueKind.MultiString):
                    return typeof(string[]).FullName;
                case nameof(RegistryValueKind.DWord):
                    return typeof(int).FullName;
                case nameof(RegistryValueKind.QWord):
                    return typeof(long).FullName;
                case nameof(RegistryValueKind.Binary):
                    return typeof(byte[]).FullName;
                default:
                    return null;
            }
        }

        private static object ReadValue(RegistryKey key, string keyName)
        {
            using (key)
            {
                return key?.GetValue(keyName);
            }
        }
    }

    /// <summary>
    /// A registry value: its name, its value as text, and the name of the type it is read as.
    /// </summary>
    public class PropertyItem
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Type { get; set; }

        /// <summary>
        /// A registry value as text: a multi-string's lines joined by '\n', binary data as hex pairs.
        /// </summary>
        public static string ToText(object value)
        {
            string[] lines = value as string[];
            if (lines != null)
            {
                return string.Join("\n", lines);
            }
            byte[] bytes = value as byte[];
            return bytes != null ? BitConverter.ToString(bytes) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
