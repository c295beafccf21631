/*
 * Event data holding a received byte buffer and a count; Data returns a fresh clone on each get,
 * so handlers cannot change the stored array.
 */
using System;

namespace Microsoft.SensorServices.Rfid.Dspi.ProviderLibrary
{
    public class PacketReceivedEventArgs : EventArgs
    {
        public readonly int count;
        private readonly byte[] data;

        public byte[] Data
        {
            get
            {
                return (byte[])this.data.Clone();
            }
        }

        public PacketReceivedEventArgs(int count, byte[] data)
        {
            this.count = count;
            this.data = data;
        }
    }
}
