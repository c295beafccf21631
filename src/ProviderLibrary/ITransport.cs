/*
 * Declares a byte transport that is initialized with settings, opened, sent to and closed. It
 * reports received data either byte by byte or packet by packet through two events.
 */
using Microsoft.SensorServices.Rfid.Dspi.ProviderLibrary;

namespace Microsoft.SensorServices.Rfid.Dspi.ProviderLibrary
{
	public delegate void CharReceivedEvent(object source, byte val);

	public delegate void PacketReceivedEvent(object source, PacketReceivedEventArgs args);

	public interface ITransport
	{
		void
		Init(TransportSettings settings);

		bool
		Open();
		void
		Close();

		void
		Send(byte[] byteData);
		void
		OnTxdone(); //Notification that data was transmitted by serial port

		bool
		Online
		{
			get;
		}

		event CharReceivedEvent
		CharReceivedEvent;

		event PacketReceivedEvent
		PacketReceivedEvent;
	};
}
