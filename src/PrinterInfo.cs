namespace Microsoft.RadioFrequencyIdentification.DeviceServiceProviderInterface.Telrivia
{
    using System.Net;

    public class PrinterInfo
    {
        internal string macAddress = "";
        internal IPAddress ipAddress = new System.Net.IPAddress(0);
        internal string printerName = "";
        internal string printerType = "";
    }
}
