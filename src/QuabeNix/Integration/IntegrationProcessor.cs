using Microsoft.Win32;

namespace QuabeNix.Integration
{
    /// <summary>
    /// The registry key where QuabeNix products register their integrations with each other.
    /// </summary>
    public static class IntegrationProcessor
    {
        public const string IntegrationsKey = @"SOFTWARE\QuabeNix\Integrations";

        /// <summary>
        /// Removes the product's entry from the integrations key.
        /// </summary>
        public static void Deregister(string productName)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(IntegrationsKey, true))
            {
                if (key != null)
                {
                    key.DeleteSubKeyTree(productName, false);
                }
            }
        }
    }
}
