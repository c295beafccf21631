/*
 * Finds printers by broadcasting one SNMP GetRequest for the device-name OID to UDP port 161 and
 * collecting the distinct addresses that answer before the provider's discovery wait time runs
 * out. Those addresses go to PrinterInfo.ProcessSNMPRequest, which queries each printer. The rows
 * it leaves in PrinterInfo.ResultList are copied into ResultList, which every Discover call
 * replaces.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace IxneVik
{
    class SATOGLFinder
    {
        private const string DiscoveryAddressVariable = "SATOGL_DISCOVERY_ADDRESS";
        private const string DefaultDiscoveryAddress = "255.255.255.255";
        private const string OIDDeviceName = "1.3.6.1.2.1.1.5.0";

        /// <summary>
        /// Printers found by the last Discover, as PrinterInfo reports them (indexed by eResultIdx)
        /// </summary>
        public static List<string[]> ResultList = new List<string[]>();

        /// <summary>
        /// Broadcast one SNMP request for the device name, query every printer that answers,
        /// and return how many answered
        /// </summary>
        public static int Discover()
        {
            string address = Environment.GetEnvironmentVariable(DiscoveryAddressVariable);
            // An unset or empty variable falls back to the broadcast default. A set value must
            // parse as an IP address, or IPAddress.Parse in the send throws.
            if (string.IsNullOrEmpty(address))
            {
                address = DefaultDiscoveryAddress;
            }

            SNMP_Struct request = PrinterInfo.CreatePkgData();
            request.ObjID = OIDDeviceName;
            byte[] data = PrinterInfo.ConstructPKG(request);

            List<IPAddress> ips = new List<IPAddress>();
            using (UdpClient client = new UdpClient())
            {
                client.EnableBroadcast = true;
                client.Send(data, data.Length, new IPEndPoint(IPAddress.Parse(address), 161));

                DateTime endTime = DateTime.Now.AddMilliseconds(
                    Microsoft.RadioFrequencyIdentification.DeviceServiceProviderInterface.Telrivia.ProviderConstants.DISCOVERY_CLIENT_WAIT_TIME);
                while (DateTime.Now < endTime)
                {
                    // The timeout is the time left to the deadline, so the wait as a whole stays
                    // within it. The 1 ms floor is needed because a ReceiveTimeout of 0 means
                    // waiting without limit. With 3000 ms of wait and a reply at 2200 ms, the next
                    // Receive waits 800 ms.
                    client.Client.ReceiveTimeout = Math.Max(1, (int)(endTime - DateTime.Now).TotalMilliseconds);
                    IPEndPoint ep = new IPEndPoint(IPAddress.Any, 0);
                    try
                    {
                        client.Receive(ref ep);
                    }
                    catch (SocketException)
                    {
                        // A timeout surfaces as a SocketException and ends collection; any other
                        // socket error ends it the same way.
                        break;
                    }
                    // Only the sender's address is kept, and the reply bytes are discarded. A
                    // printer that answers twice is listed once.
                    if (!ips.Contains(ep.Address))
                    {
                        ips.Add(ep.Address);
                    }
                }
            }

            PrinterInfo.ProcessSNMPRequest(ips);
            ResultList = new List<string[]>(PrinterInfo.ResultList);
            return ResultList.Count;
        }
    }
}
