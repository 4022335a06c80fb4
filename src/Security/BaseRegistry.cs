using Microsoft.Win32;

namespace SmartText.Security
{
    /// <summary>
    /// All values are stored as strings under HKEY_CURRENT_USER\SOFTWARE\SmartText, so they are per
    /// user.
    /// </summary>
    class BaseRegistry
    {
        protected static string MainKey
        {
            get { return @"SOFTWARE\SmartText"; }
        }

        /// <summary>
        /// Get value of specified subKey inside SW Registry, under main key.
        /// </summary>
        /// <param name="subKeyName"></param>
        /// <returns></returns>
        protected static string GetRegistryString(string subKeyName)
        {
            // A missing main key and a missing value both yield an empty string, never null.
            string subKeyvalue = string.Empty;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(MainKey))
            {
                if (key != null)
                {
                    Object o = key.GetValue(subKeyName);
                    if (o != null)
                    {
                        subKeyvalue = o.ToString();
                    }
                }
            }

            return subKeyvalue;
        }

        /// <summary>
        /// Update SW registry key / value
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// </summary>
        protected static void UpdateRegistryString(string subKeyName, string value)
        {
            // CreateSubKey opens the key writable and creates it on first use.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(MainKey))
            {
                key.SetValue(subKeyName, value);
            }
        }
    }
}
