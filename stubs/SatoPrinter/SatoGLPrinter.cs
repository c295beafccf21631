// Stand-in for a SATO GL printer: answers the SBPL exchanges a provider sends on TCP 9100 and the SNMP v1
// GetRequests of printer search on UDP 161 from its own state, and writes every job it prints.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SatoPrinterStandIn
{
    public class SatoGLPrinter : IDisposable
    {
        private const char SOH = (char)0x01, STX = (char)0x02, ETX = (char)0x03, EOT = (char)0x04,
            ENQ = (char)0x05, ACK = (char)0x06, NAK = (char)0x15, ESC = (char)0x1B;
        private const int SbplPort = 9100, SnmpPort = 161, QuietTime = 50;
        private static readonly string[] AirProtocols = { "EPC Class 0", "EPC Class 1", "GEN 2", "EPC Class 1.19(UCODE)" };

        private readonly IPAddress address;
        private readonly string mac, name, type;
        private readonly TextWriter output;
        private readonly object sync = new object();
        private readonly List<Socket> clients = new List<Socket>();
        private readonly List<KeyValuePair<string, string>> templates = new List<KeyValuePair<string, string>>();
        private TcpListener listener;
        private UdpClient snmp, snmpBroadcast;
        private volatile bool running;
        private bool downloading;
        private int printedCount;
        private string tagData;

        public string Firmware = "GL408e V1.20.00";
        public string[] SupportedProtocols = { "EPC Class 1", "GEN 2" };
        public string ProtocolInUse = "GEN 2";
        public char Status = 'A';
        public string[] ModuleStatus = { "RFMOD V2.01.00", "SN0000000000000042", "FP0103", "DS021", "PW270", "003" };
        /// <summary>Answer firmware content with a plain ACK in place of STX...ETX, as some firmware does.</summary>
        public bool AcknowledgeFirmwareContent;

        /// <param name="mac">12 hex digits</param>
        public SatoGLPrinter(string address, string mac, string name, string type, TextWriter output)
        {
            this.address = IPAddress.Parse(address);
            this.mac = mac.Replace("-", "").Replace(":", "").ToUpperInvariant();
            this.name = name;
            this.type = type;
            this.output = TextWriter.Synchronized(output);
        }

        public void Start()
        {
            running = true;
            listener = new TcpListener(address, SbplPort);
            listener.Start();
            snmp = new UdpClient(new IPEndPoint(address, SnmpPort));
            snmpBroadcast = new UdpClient();
            snmpBroadcast.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            string broadcast = Environment.GetEnvironmentVariable("SATOGL_DISCOVERY_ADDRESS") ?? "127.255.255.255";
            snmpBroadcast.Client.Bind(new IPEndPoint(IPAddress.Parse(broadcast), SnmpPort));
            Run(Accept);
            Run(delegate { ServeSnmp(snmp); });
            Run(delegate { ServeSnmp(snmpBroadcast); });
        }

        public void Dispose()
        {
            running = false;
            listener.Stop();
            snmp.Close();
            snmpBroadcast.Close();
            lock (clients)
            {
                foreach (Socket client in clients)
                {
                    client.Close();
                }
            }
        }

        private static void Run(ThreadStart work)
        {
            Thread thread = new Thread(work);
            thread.IsBackground = true;
            thread.Start();
        }

        private void Accept()
        {
            while (running)
            {
                Socket client;
                try
                {
                    client = listener.AcceptSocket();
                }
                catch (Exception)
                {
                    return;
                }
                lock (clients)
                {
                    clients.Add(client);
                }
                Run(delegate { Serve(client); });
            }
        }

        #region SBPL on TCP

        private void Serve(Socket client)
        {
            StringBuilder received = new StringBuilder();
            StringBuilder content = new StringBuilder();
            byte[] buffer = new byte[8192];
            client.ReceiveTimeout = QuietTime;
            try
            {
                while (running)
                {
                    int count;
                    try
                    {
                        count = client.Receive(buffer);
                    }
                    catch (SocketException e)
                    {
                        if (e.SocketErrorCode != SocketError.TimedOut && e.SocketErrorCode != SocketError.WouldBlock)
                        {
                            return;
                        }
                        EndContent(content, client);
                        continue;
                    }
                    if (count == 0)
                    {
                        return;
                    }
                    for (int i = 0; i < count; i++)
                    {
                        received.Append((char)buffer[i]);
                    }
                    int used;
                    while (received.Length > 0 && (used = Handle(received.ToString(), content, client)) > 0)
                    {
                        received.Remove(0, used);
                    }
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>Answers the exchange at the start of text; returns its length, 0 while more must arrive.</summary>
        private int Handle(string text, StringBuilder content, Socket client)
        {
            char first = text[0];
            if (first == SOH)
            {
                if (text.Length < 3)
                {
                    return 0;
                }
                if (text.Substring(1, 2) == "SB")
                {
                    Send(client, STX + Firmware.PadRight(16) + type.PadRight(34).Substring(0, 34) + ETX);
                }
                return 3;
            }
            if (first == ENQ)
            {
                lock (sync)
                {
                    Send(client, (STX + "01" + Status + (printedCount % 1000000).ToString("000000")).PadRight(31) + ETX);
                }
                return 1;
            }
            if (first == EOT)
            {
                if (text.Length < 2)
                {
                    return 0;
                }
                EndContent(content, client);
                if (text[1] == '1')
                {
                    Send(client, STX + "DL" + ETX);
                }
                return 2;
            }
            if (first == ESC)
            {
                int end = text.IndexOf(ESC + "Z", 1);
                if (end < 0)
                {
                    return 0;
                }
                EndContent(content, client);
                Job(text.Substring(0, end + 2), client);
                return end + 2;
            }
            if (first == '<')
            {
                int end = text.IndexOf("</labels>");
                if (end < 0)
                {
                    return 0;
                }
                Print(text.Substring(0, end + 9));
                return end + 9;
            }
            int next = text.IndexOfAny(new char[] { SOH, ENQ, EOT, ESC, '<' });
            if (next < 0)
            {
                next = text.Length;
            }
            if (downloading)
            {
                content.Append(text, 0, next);
            }
            return next;
        }

        /// <summary>Firmware content gets one answer once it stops arriving.</summary>
        private void EndContent(StringBuilder content, Socket client)
        {
            if (content.Length > 0)
            {
                output.WriteLine("{0} firmware content received: {1} bytes", name, content.Length);
                content.Length = 0;
                Send(client, AcknowledgeFirmwareContent ? ACK.ToString() : STX + "OK" + ETX);
            }
        }

        private void Job(string job, Socket client)
        {
            string body = job.Substring(2, job.Length - 4);
            string command = body.Length > 0 && body[0] == ESC ? body.Substring(1) : body;
            lock (sync)
            {
                if (body.Contains(ESC + "/Y,") && body.Contains(ESC + "YS,"))
                {
                    string templateName = Field(body, "/Y,");
                    templates.RemoveAll(delegate(KeyValuePair<string, string> t) { return t.Key == templateName; });
                    templates.Add(new KeyValuePair<string, string>(templateName, job));
                }
                else if (command == "/A,0")
                {
                    Send(client, STX + "[/A,0]" + string.Join(",", SupportedProtocols) + ETX);
                }
                else if (command == "/A,1")
                {
                    Send(client, STX + "[/A,1]" + ProtocolInUse + ETX);
                }
                else if (command.StartsWith("/A,2,"))
                {
                    int code;
                    bool known = int.TryParse(command.Substring(5), out code) && code >= 0 && code < AirProtocols.Length
                        && Array.IndexOf(SupportedProtocols, AirProtocols[code]) >= 0;
                    if (known)
                    {
                        ProtocolInUse = AirProtocols[code];
                    }
                    Send(client, (known ? ACK : NAK).ToString());
                }
                else if (command == "IP3")
                {
                    Send(client, STX + string.Concat(ModuleStatus) + ETX);
                }
                else if (command == "IP1")
                {
                    Send(client, STX + Hex(tagData ?? "EPC_Tag_Err") + ETX);
                }
                else if (command == "/G,1")
                {
                    List<string> names = templates.ConvertAll(delegate(KeyValuePair<string, string> t) { return t.Key; });
                    Send(client, names.Count == 0 ? NAK.ToString() : STX + "[/G,1]" + string.Join(",", names) + ETX);
                }
                else if (command.StartsWith("/G,4,"))
                {
                    KeyValuePair<string, string> found = templates.Find(delegate(KeyValuePair<string, string> t) { return t.Key == command.Substring(5); });
                    Send(client, found.Key == null ? NAK.ToString() : STX + "[/G,4]" + found.Value + ETX);
                }
                else if (command == "/G,2")
                {
                    StringBuilder all = new StringBuilder();
                    templates.ForEach(delegate(KeyValuePair<string, string> t) { all.Append(t.Value); });
                    Send(client, templates.Count == 0 ? NAK.ToString() : STX + "[/G,2]" + all + ETX);
                }
                else if (command.StartsWith("/R,1,"))
                {
                    int removed = templates.RemoveAll(delegate(KeyValuePair<string, string> t) { return FormatNumber(t.Value) == command.Substring(5).TrimStart('0'); });
                    Send(client, (removed > 0 ? ACK : NAK).ToString());
                }
                else if (command == "DL")
                {
                    downloading = true;
                }
                else if (command.StartsWith("RS"))
                {
                    downloading = false;
                    output.WriteLine("{0} reset", name);
                    Send(client, STX + "RS" + ETX);
                }
                else
                {
                    if (body.Contains(ESC + "IP0"))
                    {
                        tagData = Field(body, "IP0");
                    }
                    Print(job);
                }
            }
        }

        /// <summary>The text after ESC + key up to the next ESC.</summary>
        private static string Field(string body, string key)
        {
            int start = body.IndexOf(ESC + key) + 1 + key.Length;
            int end = body.IndexOf(ESC, start);
            return end < 0 ? body.Substring(start) : body.Substring(start, end - start);
        }

        private static string FormatNumber(string template)
        {
            return Field(template, "YS,").TrimStart('0');
        }

        private static string Hex(string text)
        {
            return BitConverter.ToString(Encoding.ASCII.GetBytes(text)).Replace("-", "");
        }

        private void Print(string job)
        {
            lock (sync)
            {
                printedCount++;
            }
            output.WriteLine("{0} printed: {1}", name, job.Replace(ESC.ToString(), "<ESC>"));
        }

        private static void Send(Socket client, string reply)
        {
            byte[] bytes = new byte[reply.Length];
            for (int i = 0; i < reply.Length; i++)
            {
                bytes[i] = (byte)reply[i];
            }
            client.Send(bytes);
        }

        #endregion

        #region SNMP on UDP

        private void ServeSnmp(UdpClient socket)
        {
            while (running)
            {
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                try
                {
                    byte[] reply = SnmpReply(socket.Receive(ref from));
                    if (reply != null)
                    {
                        snmp.Send(reply, reply.Length, from);
                    }
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException)
                {
                }
                catch (ArgumentException)
                {
                }
            }
        }

        /// <summary>A GetResponse with the request's id and OID and the value in place of the NULL.</summary>
        private byte[] SnmpReply(byte[] request)
        {
            List<byte[]> message = Items(request);
            List<byte[]> pdu = Items(message[2]);
            // Only a GetRequest (tag 0xA0) gets a reply here, whereas an SNMP v1 agent also
            // answers GetNextRequest and SetRequest.
            if (message[2][0] != 0xA0)
            {
                return null;
            }
            // Only the first variable binding is read and answered, whereas an SNMP v1 agent
            // answers every binding of a request in one response.
            byte[] oid = Items(Items(pdu[3])[0])[0];
            byte[] varbind = Tlv(0x30, Concat(oid, Value(DecodeOid(oid))));
            // message[1], the community string, is echoed back without any check, whereas an SNMP
            // v1 agent does not answer a request whose community it does not accept.
            return Tlv(0x30, Concat(message[0], message[1],
                Tlv(0xA2, Concat(pdu[0], pdu[1], pdu[2], Tlv(0x30, varbind)))));
        }

        private byte[] Value(string oid)
        {
            switch (oid)
            {
                case "1.3.6.1.2.1.1.5.0": return Text(name);
                case "1.3.6.1.2.1.43.5.1.1.17.1": return Text(mac);
                case "1.3.6.1.2.1.25.3.2.1.3.1": return Text(type);
                case "1.3.6.1.2.1.43.16.5.1.2.1.1": return Text("READY");
                case "1.3.6.1.2.1.43.16.5.1.2.1.5": return Text("ONLINE");
                case "1.3.6.1.2.1.2.1.0": return Tlv(0x02, new byte[] { 1 });
                case "1.3.6.1.2.1.2.2.1.6.1":
                    byte[] macBytes = new byte[6];
                    for (int i = 0; i < 6; i++)
                    {
                        macBytes[i] = Convert.ToByte(mac.Substring(2 * i, 2), 16);
                    }
                    return Tlv(0x04, macBytes);
                case "1.3.6.1.2.1.2.2.1.2.1": return Text("Ethernet");
                // An OID missing from this switch gets a NULL value, and the request's error
                // status (zero in a GetRequest) is kept. An SNMP v1 agent would instead answer
                // such a request with the noSuchName error.
                default: return Tlv(0x05, new byte[0]);
            }
        }

        private static byte[] Text(string value)
        {
            return Tlv(0x04, Encoding.ASCII.GetBytes(value));
        }

        /// <summary>The TLVs inside a constructed TLV (short form lengths only).</summary>
        private static List<byte[]> Items(byte[] tlv)
        {
            List<byte[]> items = new List<byte[]>();
            for (int pos = 2; pos < 2 + tlv[1]; pos += 2 + tlv[pos + 1])
            {
                byte[] item = new byte[2 + tlv[pos + 1]];
                Array.Copy(tlv, pos, item, 0, item.Length);
                items.Add(item);
            }
            return items;
        }

        private static byte[] Tlv(byte tag, byte[] content)
        {
            return Concat(new byte[] { tag, (byte)content.Length }, content);
        }

        private static byte[] Concat(params byte[][] parts)
        {
            List<byte> all = new List<byte>();
            foreach (byte[] part in parts)
            {
                all.AddRange(part);
            }
            return all.ToArray();
        }

        private static string DecodeOid(byte[] oid)
        {
            StringBuilder text = new StringBuilder(oid[2] / 40 + "." + oid[2] % 40);
            long component = 0;
            for (int i = 3; i < oid.Length; i++)
            {
                component = (component << 7) | (long)(oid[i] & 0x7f);
                if ((oid[i] & 0x80) == 0)
                {
                    text.Append("." + component);
                    component = 0;
                }
            }
            return text.ToString();
        }

        #endregion
    }
}
