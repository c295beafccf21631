/*
 * Holds one printer's property values as plain fields, each with a starting default. Vendor and
 * request timeout come from ProviderConstants, TCP is the one supported connection type, and all
 * other fields start as empty strings or empty arrays.
 */
namespace Microsoft.RadioFrequencyIdentification.DeviceServiceProviderInterface.Telrivia
{
    /// <summary>
    /// Printer properties, defaults as in SatoProviderMetaData
    /// </summary>
    public class ProviderProperty
    {
        internal string vendor = ProviderConstants.VENDOR;
        internal string name = "";
        internal string location = "";
        internal string description = "";
        internal string firmware = "";
        internal string ipAddress = "";
        internal string commandPort = "";
        internal string currentTemplate = "";
        internal string[] airProtocolSupported = new string[] { };
        internal string[] airProtocolInUse = new string[] { };
        internal string[] supportedConnType = new string[] { "TCP" };
        internal int requestTimeout = ProviderConstants.DEFAULT_DATA_WAIT_TIME;
    }
}
