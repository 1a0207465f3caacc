/*
 * Reads and writes string settings under HKEY_CURRENT_USER\SOFTWARE\Treehouse\Treehouse plus the
 * version constant, and reads one numeric flag from the parent Treehouse key. Readers fall back to
 * an empty string, the caller's value or false when a key or value is absent.
 */
using Microsoft.Win32;
using System;

namespace TreehouseObjectLib
{
    public static class RegistryUtils
    {
        private const string version = "2019";
        public const string IsProductRegisteredKey = "IsProductRegistered";
        public static void SetRegistryValue(string key, string value)
        {
            // CreateSubKey opens the key or creates it when absent, so a write always has a
            // target.
            var treehouseKey = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Treehouse\Treehouse " + version);
            treehouseKey.SetValue(key, value);
        }

        public static string GetRegistryValue(string key)
        {
            var treehouseKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Treehouse\Treehouse " + version);
            if (treehouseKey != null)
            {
                var val = treehouseKey.GetValue(key);
                if (val != null)
                {
                    // A stored value that is not a string makes this cast throw.
                    return (string)val;
                }
            }
            return "";
        }

        public static void GetRegistryValue(string key, ref bool value)
        {
            var treehouseKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Treehouse\Treehouse " + version);
            if (treehouseKey != null)
            {
                var val = treehouseKey.GetValue(key);
                if (val != null)
                {
                    // Text other than True or False, ignoring case, throws FormatException; an
                    // absent key or value leaves the caller's value as passed in.
                    value = Convert.ToBoolean((string)val);
                }
            }
        }

        public static bool StandaloneInstanceEnabled()
        {
            var treehouseKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Treehouse");
            if (treehouseKey != null)
            {
                var val = treehouseKey.GetValue(@"StandaloneInstanceEnabled");
                if (val != null)
                {
                    // Any nonzero number counts as enabled, so 1 gives true and 0 gives false.
                    return Convert.ToBoolean(Convert.ToInt32(val));
                }
            }
            return false;
        }

    }
}
