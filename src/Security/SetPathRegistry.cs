/*
 * Saves the full path of the running executable in the registry value "ExecutablePath" and reads
 * it back. Save failures are written to the console and not rethrown.
 */
using System.Diagnostics;

namespace SmartText.Security
{
    class SetPathRegistry : BaseRegistry
    {
        private const string ExecutablePathKey = "ExecutablePath";
        public static void SetExecutablePath()
        {
            try
            {
                string executablePath = Process.GetCurrentProcess().MainModule.FileName;
                UpdateRegistryString(ExecutablePathKey, executablePath);
                Console.WriteLine("Executable path saved to registry successfully: " + executablePath);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error saving executable path to registry: " + ex.Message);
            }
        }

        public static string GetExecutablePath()
        {
            // Returns an empty string when the path was never saved.
            return GetRegistryString(ExecutablePathKey);
        }
    }
}
