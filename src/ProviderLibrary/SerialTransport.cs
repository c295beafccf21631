/*
 * Serial-port transport: Init stores the settings, Open builds a SerialPort from their port name
 * and baud rate and opens it, Send writes raw bytes, and arriving bytes reach CharReceivedEvent
 * subscribers one at a time from the port's receive callback. Init must run before Open, because
 * Open reads the stored settings.
 */
using System;
using Microsoft.SensorServices.Rfid.Utilities;
using System.IO.Ports;


namespace Microsoft.SensorServices.Rfid.Dspi.ProviderLibrary
{
    internal class SerialTransport : ITransport, IDisposable
    {
        public event CharReceivedEvent CharReceivedEvent;
        public event PacketReceivedEvent PacketReceivedEvent;

        private SerialPort port;

        private bool isDisposed;

        private SerialTransportSettings settings;

        public bool Online
        {
            get
            {
                return port != null && port.IsOpen;
            }
        }

        public SerialTransport(ILogger logger)
        {
        }

        public void Init(TransportSettings settings)
        {
            // The cast throws InvalidCastException unless the settings are
            // SerialTransportSettings.
            this.settings = (SerialTransportSettings)settings;
        }

        public bool Open()
        {
            // Reopening closes and disposes the previous port first, so only one port is held at a
            // time.
            if (port != null)
            {
                Close();
            }

            port = new SerialPort(settings.PortName, settings.BaudRate);
            port.DataReceived += new SerialDataReceivedEventHandler(OnRxChar);
            port.RtsEnable = true;
            // Cleared so that a later Dispose disposes this new port and not just the old one.
            this.isDisposed = false;
            port.Open();

            return true;
        }

        public void Close()
        {
            if(port.IsOpen)
                port.Close();
            
            Dispose();
        }

        private void OnRxChar(object sender, SerialDataReceivedEventArgs args)
        {
            // Only SerialData.Chars events are handled, draining bytes while the port is open and
            // has data; with no subscriber nothing is read and bytes stay in the port buffer.
            if(CharReceivedEvent != null && SerialData.Chars == args.EventType)
                while(port.IsOpen && 0 < port.BytesToRead)
                    CharReceivedEvent(this, (byte)port.ReadByte());
        }

        private void OnReceivePacket(PacketReceivedEventArgs args)
        {
            if(PacketReceivedEvent != null)
                PacketReceivedEvent(this, args);
        }

        public void Send(byte[] bytes)
        {
            port.Write(bytes, 0, bytes.Length);
        }

        public void OnTxdone()
        {
        }

        public void Dispose()
        {
            if (!this.isDisposed)
            {
                if (this.port != null)
                {
                    this.port.Dispose();
                }

                // Repeated Dispose calls then do nothing until the next Open clears the flag.
                this.isDisposed = true;
            }
        }
    }
}
