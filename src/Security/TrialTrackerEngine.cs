/*
 * Keeps trial state in three registry values. "trial_tracker" holds the AES-encrypted text
 * "install___lastUsed___writeTime___subsType" followed by a 32-character MD5 checksum of
 * ciphertext + "___" + key. "license_expiry" holds the expiry date as plain text.
 * "startup_tracker" holds the encrypted text "systemId___email___status___time", keyed by systemId
 * + "-IDSYSTEM". ValidateRegistryEntries verifies and parses the trial value, seeding it on first
 * read, and GetUsedDays builds on it to count days since install. Dates round-trip through
 * ToString and TryParse under the current culture, so a value that fails to parse counts as
 * invalid.
 */
using System.Text;

namespace SmartText.Security
{
    class TrialTrackerEngine : BaseRegistry
    {
        private const string subKeyName = "trial_tracker";
        private const string subKeyName_UserTracker = "startup_tracker";
        private const string expiryTimeKeyName = "license_expiry";
        private static int expectedHashLength = 32;
        private static int expectedDateValuesCount = 4;

        private const string separator = "___";

        /// <summary>
        /// First install date, last used date and subs type
        /// </summary>
        internal static void UpdateRegistryEntries(DateTime installDate, DateTime lastUsedDate, DateTime expiryDate, string key, short subsType)
        {
            var now = DateTime.Now;
            StringBuilder sb = new StringBuilder();
            sb.Append(installDate.ToString());
            sb.Append(separator);
            sb.Append(lastUsedDate.ToString());
            sb.Append(separator);
            // The third field is the write time, which ValidateRegistryEntries rejects if it lies
            // in the future.
            sb.Append(now.ToString());
            sb.Append(separator);
            sb.Append(subsType);
            string encryptedSbString = AESEncryption.EncryptData(sb.ToString(), key);

            var checksumString = MD5Hash.ComputeHash(encryptedSbString + separator + key);
            sb.Clear();
            sb.Append(encryptedSbString);
            sb.Append(checksumString);
            UpdateRegistryString(subKeyName, sb.ToString());
            // The expiry date is written unencrypted and is not covered by the checksum.
            UpdateRegistryString(expiryTimeKeyName, expiryDate.ToString());
        }

        /// <summary>
        /// Returns whether the trial value is valid, its subscription type, and whichever of the
        /// two keys matched the checksum (empty if neither did).
        /// </summary>
        internal static (bool, short subsType, string key) ValidateRegistryEntries(string key, string updatedKey)
        {
            // This default of 2 is returned on every failure path and used when seeding.
            short subsType = 2;
            var subKeyValue = string.Empty;

            var dkey = string.Empty;

            subKeyValue = GetRegistryString(subKeyName);
            // On first read, all three dates are set to now, encrypted with updatedKey and written
            // with subscription type 2.
            if (string.IsNullOrEmpty(subKeyValue))
            {
                //generate key based on OS Id
                UpdateRegistryEntries(DateTime.Now, DateTime.Now, DateTime.Now, updatedKey, subsType);
                subKeyValue = GetRegistryString(subKeyName);
            }

            if (subKeyValue.Length < expectedHashLength)
                return (false, subsType, dkey);

            int length = subKeyValue.Length;
            var hash = subKeyValue.Substring(length - expectedHashLength);
            var decrptedvalue = subKeyValue.Substring(0, length - expectedHashLength);

            // Unlike LicenseEngine.IsLicensed, a checksum that matches neither key returns invalid
            // instead of throwing.
            if (!MD5Hash.CompareHash(decrptedvalue + separator + key, hash) && !MD5Hash.CompareHash(decrptedvalue + separator + updatedKey, hash))
            {
                return (false, subsType, dkey);
            }

            if (MD5Hash.CompareHash(decrptedvalue + separator + key, hash))
            {
                dkey = key;
            }
            else if (MD5Hash.CompareHash(decrptedvalue + separator + updatedKey, hash))
            {
                dkey = updatedKey;
            }

            // The decrypted text must split on "___" into exactly four parts.
            var dateTimeValues = AESEncryption.DecryptData(decrptedvalue, dkey).Split(separator);
            if (dateTimeValues.Length != expectedDateValuesCount)
            {
                return (false, subsType, dkey);
            }

            DateTime dt = DateTime.MinValue;
            // Parses the first three parts; afterwards dt holds the third one, the write time.
            for (int i = 0; i < expectedDateValuesCount - 1; i++)
            {
                if (!DateTime.TryParse(dateTimeValues[i], out dt))
                {
                    return (false, subsType, dkey);
                }
            }

            // A write time later than now, for example after the clock is set back, marks the
            // entry invalid.
            if (dt > DateTime.Now)
            {
                return (false, subsType, dkey);
            }

            try
            {
                // A fourth part that is not numeric or falls outside the short range makes the
                // entry invalid.
                subsType = Convert.ToInt16(dateTimeValues[expectedDateValuesCount - 1]);
            }
            catch (Exception ex)
            {
                return (false, subsType, dkey);
            }

            return (true, subsType, dkey);
        }

        /// <summary>
        /// First install date and last used date
        /// </summary>
        internal static (int UsedDays, short subsType, DateTime fdt) GetUsedDays(string systemId, string newSystemId)
        {
            var (isValidRegistryKey, subsType, validKeyForSubs) = ValidateRegistryEntries(systemId, newSystemId);
            if (!isValidRegistryKey)
            {
                throw new Exception("Invalid Registry Keys");
            }

            // Re-reads and decrypts the trial value with the key that passed validation.
            var values = GetDateValues(validKeyForSubs);
            var firstInstallDate = values[0];
            var lastUsedDate = values[1];
            // Truncates toward zero, so 2.9 days since install counts as 2.
            var days = (int)(DateTime.Now - firstInstallDate).TotalDays;
            if (days < 0)
            {
                // An install date in the future returns 0 days and also forces the subscription
                // type to 0.
                return (0, 0, firstInstallDate);
            }

            return (days, subsType, firstInstallDate);
        }

        internal static DateTime GetExpiryDate()
        {
            var dt = DateTime.MinValue;
            var subKeyValue = string.Empty;
            var dKey = string.Empty;
            subKeyValue = GetRegistryString(expiryTimeKeyName);
            if (!string.IsNullOrEmpty(subKeyValue))
            {
                DateTime.TryParse(subKeyValue, out dt);
            }

            return dt;
        }

        /// <summary>
        /// Expects a value that has already passed ValidateRegistryEntries; it skips the checksum
        /// check and uses Convert.ToDateTime, which throws on bad text.
        /// </summary>
        private static DateTime[] GetDateValues(string key)
        {
            string value = GetRegistryString(subKeyName);
            value = value.Substring(0, value.Length - expectedHashLength);
            value = AESEncryption.DecryptData(value, key);
            var values = value.Split(separator);
            var dates = new DateTime[values.Length];
            // The last part (subscription type) is not converted, so with four parts dates[3]
            // stays at DateTime.MinValue.
            for (int i = 0; i < values.Length - 1; i++)
            {
                dates[i] = Convert.ToDateTime(values[i]);
            }

            return dates;
        }

        internal static void UpdateRegistry_UserTracker(string systemId, string emailId, string app_status)
        {
            var now = DateTime.Now;
            StringBuilder sb = new StringBuilder();
            // The key is derived from systemId alone, so reading back needs the same systemId.
            var key = systemId + "-IDSYSTEM";
            sb.Append(systemId);
            sb.Append(separator);
            sb.Append(emailId);
            sb.Append(separator);
            sb.Append(app_status);
            sb.Append(separator);
            sb.Append(now.ToString());
            string encryptedSbString = AESEncryption.EncryptData(sb.ToString(), key);

            var checksumString = MD5Hash.ComputeHash(encryptedSbString + separator + key);

            sb.Clear();
            sb.Append(encryptedSbString);
            sb.Append(checksumString);
            // Unlike UpdateRegistryEntries, this writes only the startup value and leaves the
            // trial and expiry values as they are.
            UpdateRegistryString(subKeyName_UserTracker, sb.ToString());
        }


        internal static (string systemId, string emailId, string app_status) ReadRegistry_UserTracker(string systemId)
        {
            var key = systemId + "-IDSYSTEM";
            var subKeyValue = string.Empty;
            var dKey = string.Empty;

            subKeyValue = GetRegistryString(subKeyName_UserTracker);
            if (string.IsNullOrEmpty(subKeyValue))
            {
                // On first read, the value is seeded with an empty email and status for this
                // systemId.
                UpdateRegistry_UserTracker(systemId, string.Empty, string.Empty);
                subKeyValue = GetRegistryString(subKeyName_UserTracker);
            }

            if (subKeyValue.Length < expectedHashLength)
                return (string.Empty,string.Empty, string.Empty);

            int length = subKeyValue.Length;
            var hash = subKeyValue.Substring(length - expectedHashLength);
            var decrptedvalue = subKeyValue.Substring(0, length - expectedHashLength);

            // Only the key for this systemId is accepted; a mismatch returns three empty strings.
            if (!MD5Hash.CompareHash(decrptedvalue + separator + key, hash))
            {
                return (string.Empty, string.Empty, string.Empty);
            }


            var dateTimeValues = AESEncryption.DecryptData(decrptedvalue, key).Split(separator);


            // At least four parts are required; parts beyond the fourth are ignored.
            if (dateTimeValues != null && dateTimeValues.Length >= 4)
            {
                var emailId = dateTimeValues[1];
                var app_status = dateTimeValues[2];
                return (dateTimeValues[0], emailId, app_status);
            } else 
            {
                return (string.Empty,string.Empty, string.Empty);
            }
        }
    }
}
