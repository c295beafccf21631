using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;

namespace Microsoft.RadioFrequencyIdentification.DeviceServiceProviderInterface.Telrivia
{
    /// <summary>
    /// Helper functions shared by the printer classes
    /// </summary>
    public class ProviderHelper
    {
        private const int PING_TIMEOUT = 1000;

        private static ProviderHelper instance = new ProviderHelper();

        private ProviderHelper()
        {
        }

        public static ProviderHelper getInstance()
        {
            return instance;
        }

        /// <summary>
        /// True if the host answers an ICMP echo request
        /// </summary>
        public bool canPingIPAddress(string ipAddress)
        {
            // Ping.Send throws for an unresolvable name or bad input, and that counts as
            // unreachable.
            try
            {
                using (Ping ping = new Ping())
                {
                    // This waits up to PING_TIMEOUT ms. Any status other than Success counts as
                    // unreachable.
                    return ping.Send(ipAddress, PING_TIMEOUT).Status == IPStatus.Success;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// MAC address of the printer asked over SNMP, bytes separated by '-' as discovery reports it
        /// </summary>
        public string GetMacAddress(string host)
        {
            List<IPAddress> ips = new List<IPAddress>();
            // Only the first resolved address is queried. Dns throws for an unknown host.
            ips.Add(Dns.GetHostAddresses(host)[0]);
            IxneVik.PrinterInfo.ProcessSNMPRequest(ips);
            // This takes the first result row. For example, "00:1A:2B:3C:4D:5E" becomes
            // "00-1A-2B-3C-4D-5E".
            return IxneVik.PrinterInfo.ResultList[0][(int)IxneVik.eResultIdx.eMAC].Replace(':', '-');
        }

        /// <summary>
        /// One byte per character
        /// </summary>
        public static byte[] GetBytes(string value)
        {
            byte[] bytes = new byte[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                // The cast keeps only the low 8 bits, so a character above U+00FF loses its high
                // byte. For example, U+0100 becomes 0x00.
                bytes[i] = (byte)value[i];
            }
            return bytes;
        }

        public string GetLoggingHexStrFromBytes(byte[] bytes)
        {
            // For example, {0x02, 0x1B} gives "02 1B".
            return BitConverter.ToString(bytes).Replace('-', ' ');
        }

        /// <summary>
        /// Replace the 1-based positions start..end of value with newValue, left-padded with '0' to that width
        /// </summary>
        public static string ReplaceString(string value, int start, int end, string newValue)
        {
            // For example, ReplaceString("ABCDEF", 2, 4, "7") gives "A007EF". A newValue wider
            // than the range is not cut, so the result grows.
            return value.Substring(0, start - 1) + newValue.PadLeft(end - start + 1, '0') + value.Substring(end);
        }

        public static long BaseToDecimal(string value, int fromBase)
        {
            // Convert.ToInt64 accepts only bases 2, 8, 10 and 16, and throws ArgumentException for
            // any other.
            return Convert.ToInt64(value, fromBase);
        }

        public static string DecimalToBase(int number, int toBase)
        {
            // Only bases 2, 8, 10 and 16 are accepted. A negative number in base 2, 8 or 16 comes
            // out in two's complement form.
            return Convert.ToString(number, toBase);
        }
    }
}
