/*
 * Holds the connection-down message text in a class that cannot be instantiated.
 */
namespace Microsoft.RadioFrequencyIdentification.DeviceServiceProviderInterface.Telrivia
{
	internal class SatoDeviceProviderStrings
	{
		internal const string ConnectionDown = "The connection to the printer is down";

		private SatoDeviceProviderStrings() { }
	}
}
