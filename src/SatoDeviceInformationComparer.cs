/*
 * Decides whether two device descriptions point at the same connection. It returns 0 when both use
 * serial settings with equal port name and baud rate, or both use TCP settings with equal port and
 * host. Every other case returns -1, including a mismatch of connection-information types or a mix
 * of serial and non-serial settings.
 */
using System;
using System.Collections;
using Microsoft.SensorServices.Rfid.Dspi;

namespace Microsoft.RadioFrequencyIdentification.DeviceServiceProviderInterface.Telrivia
{
    internal class SatoDeviceInformationComparer : IComparer
    {
        /// <summary>
        /// Never returns a positive value, so the result works only as a same-connection test, with
        /// 0 for a match and -1 for anything else.
        /// </summary>
        public int Compare(object x, object y)
        {
            DeviceInformation firstDevice = x as DeviceInformation;
            DeviceInformation secondDevice = y as DeviceInformation;

            if (firstDevice.ConnectionInformation.GetType() != secondDevice.ConnectionInformation.GetType())
            {
                return -1;
            }

            SerialTransportSettings firstSerial = firstDevice.ConnectionInformation.TransportSettings as SerialTransportSettings;
            SerialTransportSettings secondSerial = secondDevice.ConnectionInformation.TransportSettings as SerialTransportSettings;

            if (firstSerial == null && secondSerial != null)
            {
                return -1;
            }
            if (firstSerial != null && secondSerial == null)
            {
                return -1;
            }

            // When both sides are serial the answer is settled here, so the TCP checks below only
            // run when neither side is serial.
            if (firstSerial != null && secondSerial != null)
            {
                if (firstSerial.PortName.Equals(secondSerial.PortName) && firstSerial.BaudRate.Equals(secondSerial.BaudRate))
                {
                    return 0;
                }
                return -1;
            }

            TcpTransportSettings firstTcp = firstDevice.ConnectionInformation.TransportSettings as TcpTransportSettings;
            TcpTransportSettings secondTcp = secondDevice.ConnectionInformation.TransportSettings as TcpTransportSettings;

            if (firstTcp != null && secondTcp != null)
            {
                if (firstTcp.Port.Equals(secondTcp.Port) && firstTcp.Host.Equals(secondTcp.Host))
                {
                    return 0;
                }
            }

            // Reached when the TCP settings differ, or when the transport is neither serial nor
            // TCP on both sides.
            return -1;
        }
    }
}
