/*
 * Declares the reader contract: open, close, online and asynchronous-mode flags, and an event that
 * hands each response to subscribers together with its source layer.
 */
namespace Microsoft.SensorServices.Rfid.Dspi.ProviderLibrary
{
	public delegate void ReaderLayerResponseEventHandler(IReaderLayer source, ReaderLayerResponseEventArgs args);

	public interface IReaderLayer
	{
		void Open();
		void Close();
		bool Online
		{
			get;
		}
		bool AsynchronousMode
		{
			get;
		}

		event ReaderLayerResponseEventHandler ResponseHandler;
	}
}
