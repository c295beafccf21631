namespace Microsoft.RadioFrequencyIdentification.DeviceServiceProviderInterface.Telrivia
{
    /// <summary>
    /// RFID module status fields, as the printer reports them
    /// </summary>
    internal class RfidModuleStatus
    {
        /// <summary>
        /// Every field is held as text and starts as an empty string.
        /// </summary>
        internal string firmwareVersion = "";
        internal string swSerialNo = "";
        internal string fpgaVersion = "";
        internal string dspVersion = "";
        internal string outputPower = "";
        internal string internalRetry = "";
    }
}
