/*
 * Builds machine identifiers from device properties through DeviceIdBuilder and hashes them with
 * MD5Hash.ComputeHash into 32 uppercase hex characters. The three methods differ only in which
 * properties feed the hash. Any change to a builder chain yields a different id for the same
 * machine, so registry values checked against the old id stop matching.
 */
namespace SmartText.Security
{
    public partial class FingerPrint
    {
        private static bool isTest = false;
        private static int num = 56;
        public static string GetSystemId()
        {
            // Uses MAC address, machine name, OS version and motherboard serial number, so
            // renaming the machine or updating the OS changes this id.
            return MD5Hash.ComputeHash(new DeviceId.DeviceIdBuilder()
                                                    .AddMacAddress()
                                                    .AddMachineName()
                                                    .AddOSVersion()
                                                    .AddMotherboardSerialNumber()
                                                    .ToString());
        }

        public static string GetNewSystemId()
        {
            return MD5Hash.ComputeHash(new DeviceId.DeviceIdBuilder()
                                                    .AddMacAddress()
                                                    .AddMotherboardSerialNumber()
                                                    .ToString());
        }

        public static string GetNewSystemId2()
        {
            string id = string.Empty;
            // On a virtual machine the MAC address is added to the motherboard serial number; on
            // other machines only the motherboard serial number is used.
            if (IsVirtualMachine())
            {
                id = new DeviceId.DeviceIdBuilder()
                       .AddMacAddress()
                       .AddMotherboardSerialNumber()
                       .ToString();
            } else 
            {
                id = new DeviceId.DeviceIdBuilder()
                       .AddMotherboardSerialNumber()
                       .ToString();
            }
            id = MD5Hash.ComputeHash(id);
            return id;
        }

        private static bool IsVirtualMachine()
        {
            var model = GetModel();
            // A case-sensitive substring test on the model text; a model naming "Virtual" or
            // "VMware" anywhere counts as a virtual machine.
            if (model.Contains("Virtual") || model.Contains("VMware"))
            {
                return true;
            }
            return false;
        }
    }
}
