/*
 * Stores per-user flags that mark dialogs as hidden, under a current-user registry key named after
 * the product. The constructor opens that key for writing or creates it, and sets _isInitialized
 * only when it gets a key. If opening the key fails, reads report every dialog as shown and writes
 * do nothing. Dispose flushes and closes the key, and only when it was opened.
 */
using Microsoft.Win32;
using System;
namespace MeldeBex.Model
{
    public class UserPreferenceSvc : IDisposable, IUserPreferenceSvc
    {
        private bool _isInitialized;
        private RegistryKey _userPreferencesRegistryKey;
        private IOperatingSystem _os;
        public UserPreferenceSvc(IOperatingSystem os)
        {
            try
            {
                _os = os;
                // Opened writable so SetDialogAsHidden can write through the same key. A missing
                // key is created with read-write access to its whole subtree, and any exception
                // leaves the service uninitialised.
                _userPreferencesRegistryKey = Registry.CurrentUser.OpenSubKey(GetUserPreferencesKey(_os.PRODUCT_NAME), true);
                if (_userPreferencesRegistryKey == null)
                {
                    _userPreferencesRegistryKey = Registry.CurrentUser.CreateSubKey(GetUserPreferencesKey(_os.PRODUCT_NAME), RegistryKeyPermissionCheck.ReadWriteSubTree);
                }
                if (_userPreferencesRegistryKey != null)
                {
                    _isInitialized = true;
                }

            }
            catch { }
        }


        public bool IsDialogHidden(string dialogId)
        {
            if (!_isInitialized)
            {
                return false;
            }

            bool? isHidden = RegistryUtility.ReadBooleanFromRegistry(_userPreferencesRegistryKey, dialogId);
            // A missing value, a zero or an unreadable value all count as not hidden. Any nonzero
            // DWord counts as hidden.
            return (isHidden != null && isHidden == true);
        }

        public void SetDialogAsHidden(string dialogId)
        {
            if (!_isInitialized)
            {
                return;
            }

            // Only ever writes true, so this class offers no way to show a hidden dialog again.
            RegistryUtility.WriteBooleanToRegistry(_userPreferencesRegistryKey,dialogId, true);
        }

        private string GetUserPreferencesKey(string productName)
        {
            return "SOFTWARE\\Obrefen\\PrinterDriver\\V6.0\\UserPreferences\\" + productName;
        }
        public void Dispose()
        {
            if (_isInitialized && _userPreferencesRegistryKey != null)
            {
                _userPreferencesRegistryKey.Flush();
                _userPreferencesRegistryKey.Close();
            }
        }
    }
}
