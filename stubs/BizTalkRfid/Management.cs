// Stand-in for the BizTalk RFID SDK (Microsoft.SensorServices.Rfid.Management), written from the
// provider's calls only.
namespace Microsoft.SensorServices.Rfid.Management
{
    public enum EventLevel
    {
        Normal
    }
}
