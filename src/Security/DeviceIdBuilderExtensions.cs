using DeviceId.Components;

namespace SmartText.Security
{
    /// <summary>
    /// The two device id parts that FingerPrint adds and DeviceId 6.11 names otherwise or lacks.
    /// </summary>
    internal static class DeviceIdBuilderExtensions
    {
        internal static DeviceIdBuilder AddOSVersion(this DeviceIdBuilder builder)
        {
            return builder.AddOsVersion();
        }

        /// <summary>
        /// The motherboard's serial number, from WMI Win32_BaseBoard.
        /// </summary>
        internal static DeviceIdBuilder AddMotherboardSerialNumber(this DeviceIdBuilder builder)
        {
            return builder.AddComponent("MotherboardSerialNumber",
                new DeviceIdComponent(() => FingerPrint.ReadWmiProperty("Win32_BaseBoard", "SerialNumber")));
        }
    }
}
