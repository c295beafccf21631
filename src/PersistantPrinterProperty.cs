namespace Microsoft.RadioFrequencyIdentification.DeviceServiceProviderInterface.Telrivia
{
    /// <summary>
    /// Printer properties kept in the device id's xml file between connections
    /// </summary>
    public class PersistantPrinterProperty
    {
        /// <summary>
        /// This starts empty rather than null, so it can be compared without a null check.
        /// </summary>
        public string currentTemplate = "";
    }
}
