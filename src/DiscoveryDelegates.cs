/*
 * Declares callbacks for the start of a discovery, its completion and each printer it finds.
 */
namespace Microsoft.RadioFrequencyIdentification.DeviceServiceProviderInterface.Telrivia
{
    public delegate void Discovering();
    public delegate void DiscoveringCompleted();
    public delegate void PrinterDiscovered(PrinterInfo printerInfo);
}
