/*
 * Stores a license key in the registry value "license_tracker" and reads it back. RegisterWithKey
 * encrypts the key with AESEncryption using the system id, then appends a 32-character MD5
 * checksum of ciphertext + "___" + systemId. IsLicensed splits that value, accepts the checksum if
 * it matches either of two candidate ids, and decrypts with the id that matched.
 */
namespace SmartText.Security
{
    class LicenseEngine : BaseRegistry
    {
        private const string subKeyName = "license_tracker";
        private static int expectedHashLength = 32;
        private const string separator = "___";

        internal static bool RegisterWithKey(string licenseKey, string systemId)
        {
            // For example, ciphertext "C" and systemId "S" give a stored value of "C" followed by
            // MD5("C___S").
            string encryptLicenseKey = AESEncryption.EncryptData(licenseKey, systemId);
            var checksumString = MD5Hash.ComputeHash(encryptLicenseKey + separator + systemId);
            var subKeyValue = encryptLicenseKey + checksumString;

            BaseRegistry.UpdateRegistryString(subKeyName, subKeyValue.ToString());
            return true;
        }

        internal static void UnregisterKey()
        {
            // Writes an empty string rather than deleting the value, so a later IsLicensed call
            // throws instead of returning false.
            BaseRegistry.UpdateRegistryString(subKeyName, string.Empty);
        }

        internal static bool ValidateLicenseKey(string licenseKey)
        {
            return true;
        }

        /// <summary>
        /// Check whether SW is licensed or trial: Return (isLicensed, lkey)
        /// </summary>
        /// <returns></returns>
        internal static (bool, string) IsLicensed(string key, string updatedKey)
        {
            string lkey = string.Empty;
            lkey = GetRegistryString(subKeyName);
            // A missing value and an empty one are both treated as an error here.
            if (string.IsNullOrEmpty(lkey))
            {
                throw new Exception("Registry Key for License key not found.");
            }

            // Anything shorter than 32 characters cannot hold the checksum, so it is reported as
            // not licensed.
            if (lkey.Length < expectedHashLength)
                return (false, "");

            int length = lkey.Length;
            // For a 100-character value, hash is the last 32 characters and actualkey is the first
            // 68.
            var hash = lkey.Substring(length - expectedHashLength);
            var actualkey = lkey.Substring(0, length - expectedHashLength);

            if (!MD5Hash.CompareHash(actualkey + separator + key, hash) && !MD5Hash.CompareHash(actualkey + separator + updatedKey, hash))
            {
                throw new Exception("Invalid Registry Key for License key");
            }

            var dKey = string.Empty;
            // key is tried before updatedKey, so if both would match, key is used for decryption.
            if (MD5Hash.CompareHash(actualkey + separator + key, hash))
            {
                dKey = AESEncryption.DecryptData(actualkey, key);
            }
            else if (MD5Hash.CompareHash(actualkey + separator + updatedKey, hash))
            {
                dKey = AESEncryption.DecryptData(actualkey, updatedKey);
            }
            else {
                return (false, dKey);
            }



            // Licensed only when decryption yields a non-empty key, which is returned alongside
            // the flag.
            return (!string.IsNullOrEmpty(dKey), dKey);
        }
    }
}
