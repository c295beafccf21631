/*
 * Describes one discovered printer, whose identity is its MAC and IP address so that it can key a
 * Hashtable.
 */
namespace Microsoft.RadioFrequencyIdentification.DeviceServiceProviderInterface.Telrivia
{
    using System.Net;

    public class PrinterInfo
    {
        internal string macAddress = "";
        internal IPAddress ipAddress = new System.Net.IPAddress(0);
        internal string printerName = "";
        internal string printerType = "";

        public override bool Equals(object obj)
        {
            PrinterInfo other = obj as PrinterInfo;
            return other != null && macAddress == other.macAddress && ipAddress.Equals(other.ipAddress);
        }

        public override int GetHashCode()
        {
            // Hashing the MAC alone stays consistent with Equals, since objects that compare equal
            // always share a MAC.
            return macAddress.GetHashCode();
        }
    }
}
