/*
 * Reads the computer's model and single properties from WMI for the device fingerprint.
 */
using System.Management;

namespace SmartText.Security
{
    public partial class FingerPrint
    {
        /// <summary>
        /// The computer's model, from WMI Win32_ComputerSystem.
        /// </summary>
        private static string GetModel()
        {
            return ReadWmiProperty("Win32_ComputerSystem", "Model");
        }

        /// <summary>
        /// Runs a WQL query for one property and returns the first instance's value, trimmed. A
        /// null value, or a class with no instances, gives an empty string.
        /// </summary>
        internal static string ReadWmiProperty(string wmiClass, string property)
        {
            using var searcher = new ManagementObjectSearcher($"SELECT {property} FROM {wmiClass}");
            foreach (ManagementBaseObject item in searcher.Get())
            {
                // Returning inside the loop takes only the first instance and disposes it.
                using (item)
                    return item[property]?.ToString()?.Trim() ?? string.Empty;
            }
            return string.Empty;
        }
    }
}
