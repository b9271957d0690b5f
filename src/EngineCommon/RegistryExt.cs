using Microsoft.Win32;

namespace EngineCommon
{
    public static class RegistryExt
    {
        /// <summary>
        /// A missing value reads as false.
        /// </summary>
        public static bool getBool(this RegistryKey key, string name)
        {
            return key.getDword(name).GetValueOrDefault() != 0;
        }

        public static void setBool(this RegistryKey key, string name, bool value)
        {
            key.setDword(name, value ? 1 : 0);
        }

        /// <summary>
        /// Null when the value is missing or not a DWORD.
        /// </summary>
        public static int? getDword(this RegistryKey key, string name)
        {
            return key.GetValue(name) as int?;
        }

        public static void setDword(this RegistryKey key, string name, int value)
        {
            key.SetValue(name, value, RegistryValueKind.DWord);
        }

        public static void deleteValue(this RegistryKey key, string name)
        {
            key.DeleteValue(name, false);
        }
    }
}
