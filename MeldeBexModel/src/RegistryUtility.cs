/*
 * Static helpers that read and write single named values on an already open registry key, turning
 * every failure into a null result or a write that is quietly skipped. Each read passes a sentinel
 * default to GetValue so that a missing value can be told apart from a stored one, and each write
 * flushes the key right after setting the value.
 */
using Microsoft.Win32;
using System;
namespace MeldeBex.Model
{
    public class RegistryUtility
    {
        public static bool? ReadBooleanFromRegistry(RegistryKey baseKey, string sRegKey)
        {

            try
            {
                // A stored -1 looks the same as a missing value and reads as null. A value that is
                // not an int fails the cast and also ends as null through the catch. Any other
                // nonzero number reads as true, not only 1.
                int value = (int)baseKey.GetValue(sRegKey, -1);
                if (value == -1)
                {
                    //Key not exist
                    return null;
                }
                else if (value == 0)
                {
                    //Key exist but value is 0
                    return false;
                }
                //Key exist and value is 1
                return true;
            }
            catch
            {

            }
            return null;
        }

        public static void WriteBooleanToRegistry(RegistryKey baseKey, string sRegKey, bool value)
        {
            try
            {
                // Exceptions from SetValue or Flush are swallowed, so callers get no sign when
                // nothing was written.
                baseKey.SetValue(sRegKey, value, RegistryValueKind.DWord);
                baseKey.Flush();
            }
            catch { }
        }

        public static string ReadStringFromRegistry(RegistryKey baseKey, string sRegKey)
        {
            try
            {
                // The as cast turns a value of any other registry type into null, and an empty
                // stored string is also reported as null, so callers never receive "".
                string value = baseKey.GetValue(sRegKey, "") as string;

                if (value == "") // String Empty or not exist
                {
                    return null;
                }
                return value;

            }
            catch { }
            return null;

        }

        public static void WriteStringToRegistry(RegistryKey baseKey, string sRegKey, string value)
        {
            try
            {
                baseKey.SetValue(sRegKey, value, RegistryValueKind.String);
                baseKey.Flush();
            }
            catch { }
        }

        public static int? ReadIntegerFromRegistry(RegistryKey baseKey, string sRegKey)
        {
            try
            {
                // Int32.MaxValue serves as the missing marker, so a stored Int32.MaxValue reads as
                // null. A non-int value throws on the cast and gives null through the catch.
                int value = (int)baseKey.GetValue(sRegKey, Int32.MaxValue);
                if (value == Int32.MaxValue)
                {
                    return null;
                }
                return value;
            }
            catch { }
            return null;
        }

        public static void WriteIntegerToRegistry(RegistryKey baseKey, string sRegKey, int value)
        {
            try
            {
                baseKey.SetValue(sRegKey, value, RegistryValueKind.DWord);
                baseKey.Flush();
            }
            catch { }
        }
    }
}
