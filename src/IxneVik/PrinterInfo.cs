/*
 * Polls printers over SNMP v1: for each IP address it sends a series of GetRequest messages to UDP
 * port 161 and turns the replies into a fixed eight-slot string array plus a readable report.
 * ProcessSNMPRequest opens one UdpClient per printer in the static _client field, and
 * RequestFromPrinter builds each packet through CreatePkgData and ConstructPKG, sends it and
 * decodes the value. The name, local MAC, type, status and mode are read first. The local MAC then
 * decides which of up to five network interfaces to query for its type and, for a Wlan interface,
 * its signal strength. All results and reports live in static members shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace IxneVik
{
    /// <summary>
    /// Indexes into each printer's result array and into the matching ListOfOID_infos labels; slots
    /// 1 to 5 follow the order of ListOfOIDs.
    /// </summary>
    public enum eResultIdx
    {
        eIP = 0,
        eName = 1,
        eMAC = 2,
        eType = 3,
        eStatus = 4,
        eMode = 5,
        eNICType = 6,
        eSignalStrength = 7
    }

    class PrinterInfo
    {            
        /// <summary>
        /// Report for the most recently queried printer only.
        /// </summary>
        public static string ResultString
        {
            get { return strResult; }
        }

        /// <summary>
        /// Reports of every printer in the last batch, each followed by a newline.
        /// </summary>
        public static string ResultStrings
        {
            get { return strResults; }
        }

        /// <summary>
        /// Queried in this order, filling result slots 1 to 5; RequestFromPrinter reformats the
        /// local MAC entry by exact match on its OID.
        /// </summary>
        static private string[] ListOfOIDs =
        {
            "1.3.6.1.2.1.1.5.0", // device name
            "1.3.6.1.2.1.43.5.1.1.17.1",// local MAC
            "1.3.6.1.2.1.25.3.2.1.3.1",// printer type
            "1.3.6.1.2.1.43.16.5.1.2.1.1",// status
            "1.3.6.1.2.1.43.16.5.1.2.1.5"// current mode
        };

        static private string OIDNoNICIf =
            "1.3.6.1.2.1.2.1.0";// Number of network IFs

        /// <summary>
        /// Has five entries, which is why the interface count is clamped to 5. RequestFromPrinter
        /// recognises these OIDs by dropping their last two characters, so the index must stay a
        /// single digit.
        /// </summary>
        static private string[] OIDsNetMAC =
        {
            "1.3.6.1.2.1.2.2.1.6.1",// MAC 1
            "1.3.6.1.2.1.2.2.1.6.2",// MAC 2
            "1.3.6.1.2.1.2.2.1.6.3",// MAC 3
            "1.3.6.1.2.1.2.2.1.6.4",// MAC 4
            "1.3.6.1.2.1.2.2.1.6.5" // MAC 5
        };

        /// <summary>
        /// Queried at the same index as the OIDsNetMAC entry whose value matched.
        /// </summary>
        static private string[] OIDsNetType =
        {
            "1.3.6.1.2.1.2.2.1.2.1",// MAC 1 Type
            "1.3.6.1.2.1.2.2.1.2.2",// MAC 2 Type
            "1.3.6.1.2.1.2.2.1.2.3",// MAC 3 Type
            "1.3.6.1.2.1.2.2.1.2.4",// MAC 4 Type
            "1.3.6.1.2.1.2.2.1.2.5" // MAC 5 Type
        };

        static private string OIDSignalStrength =
            "1.3.6.1.4.1.10504.2.3.1.1.1.2"; // WLAN Signal Strength

        /// <summary>
        /// Labels for the report lines, indexed by eResultIdx.
        /// </summary>
        static private string[] ListOfOID_infos =
        {
            "IP Address",
            "Printer Name",
            "MAC Address",
            "Printer Type",
            "Status",
            "Current Mode",
            "Network Type",
            "Signal Strength"
        };

        /// <summary>
        /// Holds a client only while one printer is being queried; RequestFromPrinter returns an
        /// empty string while it is null.
        /// </summary>
        static private UdpClient _client;


        static private string strResult = "";
        static private string strResults = "";
        /// <summary>
        /// Holds one eight-slot array per address, in the order of the list given to
        /// ProcessSNMPRequest.
        /// </summary>
        public static List<string[]> ResultList = new List<string[]>();


        public PrinterInfo()
        {
        }

        
        /// <summary>
        /// Clears both the combined report and ResultList, then for each address queries the
        /// printer and appends its array and its report; an empty list leaves both empty.
        /// </summary>
        public static void ProcessSNMPRequest(List<IPAddress> ips)
        {
            strResults = "";
            ResultList.Clear();
            foreach (IPAddress ip in ips)
            {
                ResultList.Add(ProcessSNMPRequest(ip));
                strResults += strResult + Environment.NewLine;
            }
        }

        /// <summary>
        /// Request ids start at 1 and rise by one per request, so the most this method sends, 6
        /// plus 3 for each of five matching interfaces, is 21 and fits in the byte. Slots that are
        /// never answered keep the empty string.
        /// </summary>
        private static string[] ProcessSNMPRequest(IPAddress ip)
        {
            byte Rid = 0x01;
            int i = 0;// OID type index

            strResult = "";
         
            _client = new UdpClient();
            // Local array that hides the static strResults field; it becomes this printer's entry
            // in ResultList.
            string[] strResults = {
                ip.ToString(), // Record the IP
                "", // 1
                "", // 2
                "", // 3
                "", // 4
                "", // 5
                "", // 6
                ""  // 7
            };
            // Slot 0 is the IP itself, so it is reported before any query.
            strResult += ListOfOID_infos[i] + " : " + strResults[i] + Environment.NewLine;
            i++;
            
            foreach (string OID in ListOfOIDs)
            {
                strResults[i] = RequestFromPrinter(Rid++, OID, ip);

                // Print the result
                strResult += ListOfOID_infos[i] + " : " + strResults[i] + Environment.NewLine;
                i++;

            }

            // Get number of interface (could be >1)
            int noNeIf = 1;
            // A reply that fails to convert leaves the count at 1; this includes the empty string
            // returned on a timeout.
            try
            {
                noNeIf = Convert.ToInt32(RequestFromPrinter(Rid++, OIDNoNICIf, ip));
            }
            catch
            {
            }
            // Capped at the five entries of OIDsNetMAC; a zero or negative count skips the
            // interface loop.
            noNeIf = (noNeIf > 5) ? 5 : noNeIf;


            // The interface whose MAC equals the local MAC in slot 2 is taken as the one in use.
            // The comparison is exact, so it depends on FormatMAC and FormatMACBytes producing the
            // same text. Each further match overwrites slots 6 and 7.
            for (int j = 0; j < noNeIf; j++)
            {
                // Check if MAC is match
                if (strResults[(int)eResultIdx.eMAC] == RequestFromPrinter(Rid++, OIDsNetMAC[j], ip))
                {
                    // Get the type
                    strResults[(int)eResultIdx.eNICType] = RequestFromPrinter(Rid++, OIDsNetType[j], ip);
                    strResult += ListOfOID_infos[(int)eResultIdx.eNICType] + " : " + strResults[(int)eResultIdx.eNICType] + Environment.NewLine;

                    // Get only the signal strength of WLAN, 
                    if (strResults[(int)eResultIdx.eNICType] == "Wlan")
                    {
                        // Only reached when the type text is exactly Wlan.
                        strResults[(int)eResultIdx.eSignalStrength] = RequestFromPrinter(Rid++, OIDSignalStrength, ip);
                        // Print the result
                        strResult += ListOfOID_infos[(int)eResultIdx.eSignalStrength] + " : " + strResults[(int)eResultIdx.eSignalStrength] + Environment.NewLine;

                    }


                }

            }


            // Released before the next address creates its own client.
            _client.Close();
            _client = null;


            return strResults;
        }

        /// <summary>
        /// Sends one GetRequest and waits up to 1000 ms for a reply. A timeout, or any other
        /// exception during the send, receive or decode, is swallowed, and the method returns
        /// whatever strResult held at that point. Decoding assumes the reply has the request's
        /// layout up to the value: the value's tag is then at data.Length - 2, its length at
        /// data.Length - 1, and its bytes start at data.Length.
        /// </summary>
        private static string RequestFromPrinter(byte Rid, string OID, IPAddress curIP)
        {
            if (_client == null)
            {
                return "";
            }

            SNMP_Struct SNMPRequest = CreatePkgData();
            SNMPRequest.RequestId = Rid;
            SNMPRequest.ObjID = OID;
            
            IPEndPoint ep = new IPEndPoint(curIP, 161);
            _client.Client.ReceiveTimeout = 1000;

            // Built outside the try, so an OID that ConstructPKG cannot parse throws to the
            // caller.
            byte[] data = ConstructPKG(SNMPRequest);

            string strResult = "";

            try
            {
                _client.Send(data, data.Length, ep);

                        byte[] reData = _client.Receive(ref ep);
                        if (reData.Length > 0)
                        {
                            // Interface MAC OIDs return raw six-byte values, which are formatted
                            // byte by byte when the length byte is non-zero.
                            if (OID.Remove(OID.Length - 2, 2) == "1.3.6.1.2.1.2.2.1.6" && reData[data.Length-1]>0)
                            {
                                strResult = FormatMACBytes(reData, data.Length);
                            }
                            else if (reData[data.Length - 2] == 0x04)
                            {
                                // ASCII format
                                strResult = System.Text.Encoding.ASCII.GetString(reData, data.Length, reData.Length - data.Length);
                            }
                            else if (reData[data.Length - 2] == 0x02)
                            {
                                // Integer32 format
                                int tmp = 0;
                                int counter;

                                // Bytes are combined big-endian: a length of 2 with bytes 0x01
                                // 0x2C gives 0x01 << 8 plus 0x2C = 300.
                                counter = reData[data.Length - 1] - 1;

                                for (int i = data.Length; i < data.Length+ reData[data.Length - 1]; i++)
                                {
                                    tmp += (reData[i] << ((8 * counter)));
                                    counter--;
                                }

                                strResult = tmp.ToString();
                                
                            }

                            // Special translation for Mac address
                            if (OID == "1.3.6.1.2.1.43.5.1.1.17.1")
                            {
                                // Inserts colons into the ASCII text. Text under ten characters
                                // makes Insert throw, so the catch returns the unformatted text.
                                strResult = FormatMAC(strResult);
                            }

                        }
            }
            catch (System.Exception)
            {

            }

            return strResult;
        }

        /// <summary>
        /// Adds a colon after every two characters, counting the colons already inserted, so
        /// 0011223344AA becomes 00:11:22:33:44:AA.
        /// </summary>
        private static string FormatMAC(string data)
        {
            data = data.Insert(2, ":");

            data = data.Insert(5, ":");

            data = data.Insert(8, ":");
            
            data = data.Insert(11, ":");

            data = data.Insert(14, ":");

            return data;
        }

        /// <summary>
        /// Reads six bytes from idx as two-digit uppercase hex joined by colons; fewer than six
        /// bytes after idx makes an index throw, which the caller's catch absorbs.
        /// </summary>
        private static string FormatMACBytes(byte[] data, int idx)
        {
            string template = "{0:X02}:{1:X02}:{2:X02}:{3:X02}:{4:X02}:{5:X02}";
            return string.Format(template, data[idx++], data[idx++], data[idx++], data[idx++], data[idx++], data[idx++]);
        }

        /// <summary>
        /// ConstructPKG writes Version 1 as 0; callers set RequestId and ObjID afterwards.
        /// </summary>
        internal static SNMP_Struct CreatePkgData()
        {
            return new SNMP_Struct
            {
                Version = 1,
                Community = "public",
                PDUtype = 0xa0,
                RequestId = 1,
                ErrorStatus = 0,
                ErrorIdx = 0
            };
        }


        /// <summary>
        /// Builds a BER-encoded SNMP GetRequest whose single variable binding carries the OID and a
        /// NULL value. Each nested length is first written as a placeholder byte, its position is
        /// kept in pkgLength_Idx, and it is patched once the whole packet is known. A single length
        /// byte is the short form only for values up to 127.
        /// </summary>
        internal static byte[] ConstructPKG(SNMP_Struct pkgdata)
        {
            List<byte> temppkgData = new List<byte>();
            List<int> pkgLength_Idx = new List<int>();

            String[] objid = pkgdata.ObjID.Split('.');     //objID is binary-encoded on 7-bit pieces
            int objidlength = objid.Length;

            // Counts the encoded OID bytes: one per component, plus one for each further 7-bit
            // group a value needs, so 10504 adds one.
            foreach (string o in objid)
            {
                int n = Convert.ToInt32(o);
                if (n > 0x7f) objidlength++;
                if (n > 0x3fff) objidlength++;
                if (n > 0x1fffff) objidlength++;
                if (n > 0xfffffff) objidlength++;
            }

            temppkgData.Add(0x30);
            pkgLength_Idx.Add(temppkgData.Count);

            temppkgData.Add(0); //Length Idx0

            temppkgData.Add(0x02);
            temppkgData.Add(0x01);
            temppkgData.Add((byte)(pkgdata.Version - 1));
            // OCTET STRING tag and length 6, followed by the fixed community bytes.
            temppkgData.Add(0x04);
            temppkgData.Add(0x06);
            temppkgData.Add(0x70);
            temppkgData.Add(0x75);
            temppkgData.Add(0x62);
            temppkgData.Add(0x6C);
            temppkgData.Add(0x69);
            temppkgData.Add(0x63);
            // GetRequest PDU tag; its length is patched at the end.
            temppkgData.Add(0xA0);
            pkgLength_Idx.Add(temppkgData.Count);

            temppkgData.Add(0x00); //Length Idx1

            temppkgData.Add(0x02);
            temppkgData.Add(0x01);
            temppkgData.Add(pkgdata.RequestId);
            temppkgData.Add(0x02);
            temppkgData.Add(0x01);
            temppkgData.Add(pkgdata.ErrorStatus);
            temppkgData.Add(0x02);
            temppkgData.Add(0x01);
            temppkgData.Add(pkgdata.ErrorIdx);
            // Opens the variable-binding list; the single binding's own sequence follows.
            temppkgData.Add(0x30);
            pkgLength_Idx.Add(temppkgData.Count);

            temppkgData.Add(0x00); //Length Idx2

            temppkgData.Add(0x30);
            pkgLength_Idx.Add(temppkgData.Count);

            temppkgData.Add(0x00); //Length Idx3

            temppkgData.Add(0x06);
            pkgLength_Idx.Add(temppkgData.Count);

            // One less than objidlength because the first two components, 1 and 3, share the
            // single byte 0x2B (40 * 1 + 3). The loop below starts at component 2, so every OID
            // must begin with 1.3.
            temppkgData.Add((byte)(objidlength - 1));    //Length Idx4
            temppkgData.Add(0x2B);

            // Splits each component into 7-bit groups, lowest first, and sets 0x80 on all but the
            // lowest. Appending in reverse puts the high group first, so 10504 becomes 0xD2 0x08.
            for (int i = 2; i < objid.Length; i++)
            {
                int n = Convert.ToInt32(objid[i]);
                List<byte> temp_encoded_char = new List<byte>();

                temp_encoded_char.Add((byte)(n & 0x7f));
                if (n > 0x7f) temp_encoded_char.Add((byte)((n >> 7 & 0x7f) | 0x80));
                if (n > 0x3fff) temp_encoded_char.Add((byte)((n >> 14 & 0x7f) | 0x80));
                if (n > 0x1fffff) temp_encoded_char.Add((byte)((n >> 21 & 0x7f) | 0x80));
                if (n > 0xfffffff) temp_encoded_char.Add((byte)((n >> 28 & 0x7f) | 0x80));

                for (int temp_insert_index = temp_encoded_char.Count - 1; temp_insert_index >= 0; temp_insert_index--)
                {
                    temppkgData.Add(temp_encoded_char[temp_insert_index]);
                }
            }

            // NULL value, which a GetRequest sends in place of data.
            temppkgData.Add(0x05);
            temppkgData.Add(0x00);

            // The outer length counts every byte after the first two; the others count the bytes
            // after their own placeholder. The OID length was already exact when it was written.
            temppkgData[pkgLength_Idx[0]] = (byte)(temppkgData.Count - 2);
            temppkgData[pkgLength_Idx[1]] = (byte)(temppkgData.Count - 1 - pkgLength_Idx[1]);
            temppkgData[pkgLength_Idx[2]] = (byte)(temppkgData.Count - 1 - pkgLength_Idx[2]);
            temppkgData[pkgLength_Idx[3]] = (byte)(temppkgData.Count - 1 - pkgLength_Idx[3]);

            return temppkgData.ToArray();
        }

    }

    /// <summary>
    /// ConstructPKG reads Version, RequestId, ErrorStatus, ErrorIdx and ObjID from this struct.
    /// </summary>
    struct SNMP_Struct
    {
        public byte Version;
        public string Community;
        public byte PDUtype;
        public byte RequestId;
        public byte ErrorStatus;
        public byte ErrorIdx;
        public string ObjID;
        public string Value;
    }
}
