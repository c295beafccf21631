using System;
using System.Collections.Generic;
using System.IO;
using System.IO.SensorServices.Rfid.Client;
using System.Threading;
using Microsoft.RadioFrequencyIdentification.DeviceServiceProviderInterface.Telrivia;
using Microsoft.SensorServices.Rfid.Dspi;
using Microsoft.SensorServices.Rfid.Utilities;
using SatoPrinterStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SatoGLDeviceProvider.Tests
{
    /// <summary>
    /// Two stand-in printers on loopback and a provider initialised as the RFID server does it.
    /// </summary>
    public class PrinterSession : IDisposable
    {
        /// <summary>
        /// Every session uses these fixed loopback addresses on port 9100 and sets the discovery
        /// address process-wide, so test parallelization is disabled for the assembly.
        /// </summary>
        public const string First = "127.0.0.2", Second = "127.0.0.3";
        /// <summary>
        /// The printers' MAC addresses in the dashed form the provider reports as DeviceId:
        /// "0080920A0B02" becomes "00-80-92-0A-0B-02".
        /// </summary>
        public const string FirstId = "00-80-92-0A-0B-02", SecondId = "00-80-92-0A-0B-03";

        public readonly StringWriter FirstOutput = new StringWriter(), SecondOutput = new StringWriter();
        public readonly SatoGLPrinter FirstPrinter, SecondPrinter;
        public readonly SatoPrinterProvider Provider = new SatoPrinterProvider();
        public readonly List<Notification> Notifications = new List<Notification>();
        private readonly List<ResponseEventArgs> responses = new List<ResponseEventArgs>();

        public PrinterSession()
        {
            Environment.SetEnvironmentVariable("SATOGL_DISCOVERY_ADDRESS", "127.255.255.255");
            FirstPrinter = new SatoGLPrinter(First, "0080920A0B02", "SATO-1", "GL408e RFID", FirstOutput);
            SecondPrinter = new SatoGLPrinter(Second, "0080920A0B03", "SATO-2", "GL408e RFID", SecondOutput);
            FirstPrinter.Start();
            SecondPrinter.Start();
            Provider.Init(new RfidProviderContext(new StreamLogger(TextWriter.Null, LogLevel.Trace)), "SatoGL", null);
        }

        public static ConnectionInformation Connection(string host)
        {
            return new ConnectionInformation("SatoGL", new TcpTransportSettings(host, 9100));
        }

        /// <summary>Vendor command parameters from names and values; a later value of a name replaces an earlier one.</summary>
        public static VendorSpecificInformation Parameters(params string[] namesAndValues)
        {
            VendorSpecificInformation parameters = new VendorSpecificInformation();
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                // An odd count throws on the final name, which has no value.
                parameters[namesAndValues[i]] = namesAndValues[i + 1];
            }
            return parameters;
        }

        /// <summary>GetDevice and SetupConnection, with the device's responses and notifications collected.</summary>
        public PhysicalDeviceProxy Connect(string host)
        {
            PhysicalDeviceProxy device = Provider.GetDevice(Connection(host));
            // Every connected device appends here, and Send reads only the newest entry.
            device.CmdResponseEvent += delegate(object sender, ResponseEventArgs e) { responses.Add(e); };
            device.DeviceNotificationEvent += delegate(object sender, NotificationEventArgs e)
            {
                lock (Notifications)
                {
                    Notifications.Add(e.Notification);
                }
            };
            device.SetupConnection(null);
            return device;
        }

        /// <summary>Sends the command as the host does and returns the response event it raised.</summary>
        public ResponseEventArgs Send(PhysicalDeviceProxy device, Command command)
        {
            device.SendMessage(command);
            // Assert.Same checks that SendMessage raised the response before returning. Otherwise
            // the last entry would belong to an earlier command.
            ResponseEventArgs response = responses[responses.Count - 1];
            Assert.Same(command, response.Command);
            return response;
        }

        /// <summary>Sends the command and checks that it succeeded.</summary>
        public T Succeed<T>(PhysicalDeviceProxy device, T command) where T : Command
        {
            CommandError error = Send(device, command).CommandError;
            Assert.True(error == null, command + " failed: " + error);
            // The command is returned so the caller can read its Response.
            return command;
        }

        /// <summary>Waits until the first printer has printed the text (print jobs get no answer), and returns all it printed.</summary>
        public string FirstPrinted(string text)
        {
            // Waits up to 50 × 100 ms = 5 s. The output is returned even if the text never
            // appeared, so the caller's assertion reports it.
            for (int wait = 0; wait < 50 && !FirstOutput.ToString().Contains(text); wait++)
            {
                Thread.Sleep(100);
            }
            return FirstOutput.ToString();
        }

        public void Dispose()
        {
            Provider.Shutdown();
            FirstPrinter.Dispose();
            SecondPrinter.Dispose();
        }
    }
}
