// Does the BizTalk RFID server's part and no more: loads the SATO GL provider, discovers the printers,
// connects to each, prints every response and notification, asks for the property profile, closes.
using System;
using System.Collections.Generic;
using System.IO.SensorServices.Rfid.Client;
using System.Threading;
using Microsoft.RadioFrequencyIdentification.DeviceServiceProviderInterface.Telrivia;
using Microsoft.SensorServices.Rfid.Dspi;
using Microsoft.SensorServices.Rfid.Utilities;

namespace ProviderHost
{
    public static class Program
    {
        // discovery waits 5 s for printers to answer, then asks each of them
        private const int DiscoveryTime = 9000;

        public static void Main()
        {
            // The metadata comes from a static call, so it is printed before any provider instance
            // exists or is initialised.
            ProviderMetadata metadata = SatoPrinterProvider.GetProviderMetadata();
            Console.WriteLine("Provider: {0}, {1}, version {2}", metadata.Information.Vendor,
                metadata.Information.Description, metadata.Information.Version);
            // string.Join picks its IEnumerable<T> overload here, so each capability prints as its
            // enum name, for example "Discovery, TriggeredDiscovery, TcpTransport".
            Console.WriteLine("Capabilities: {0}", string.Join(", ", metadata.Capabilities));
            foreach (KeyValuePair<PropertyKey, RfidDevicePropertyMetadata> property in metadata.DevicePropertyMetadata)
            {
                Console.WriteLine("Device property {0}: {1}", property.Key, property.Value.Description);
            }

            // Init receives the General/Discovery Interval property set to 60 together with the
            // provider name "SatoGL". Both have to be in place before TriggerDiscovery is called.
            PropertyProfile initParameters = new PropertyProfile("init");
            initParameters.Add(new PropertyKey("General", "Discovery Interval"), 60);
            SatoPrinterProvider provider = new SatoPrinterProvider();
            provider.Init(new RfidProviderContext(new StreamLogger(Console.Out, LogLevel.Warning)), "SatoGL", initParameters);

            List<DeviceInformation> found = new List<DeviceInformation>();
            // The handler is attached before TriggerDiscovery so that early reports are not lost.
            // The lock keeps concurrent adds from the provider's event threads from interleaving
            // while Main sleeps.
            provider.DiscoveryEvent += delegate(object sender, DiscoveryEventArgs e)
            {
                Console.WriteLine("Discovered printer {0} at {1}", e.DeviceInformation.DeviceId, e.DeviceInformation.ConnectionInformation);
                lock (found)
                {
                    found.Add(e.DeviceInformation);
                }
            };
            provider.TriggerDiscovery();
            Thread.Sleep(DiscoveryTime);
            provider.StopDiscovery();

            foreach (DeviceInformation device in found)
            {
                PhysicalDeviceProxy printer = provider.GetDevice(device.ConnectionInformation);
                printer.CmdResponseEvent += PrintResponse;
                // printer is declared inside the loop body, so each lambda captures its own device
                // and labels notifications with the right id.
                printer.DeviceNotificationEvent += delegate(object sender, NotificationEventArgs e)
                {
                    Console.WriteLine("Notification from {0}: {1}", printer.DeviceInformation.DeviceId, e.Notification.Event);
                };
                // Handlers are attached before SetupConnection so that events raised while
                // connecting are printed too. Passing null sends no authentication information.
                printer.SetupConnection(null);
                Console.WriteLine("Connected to {0}", printer.DeviceInformation.DeviceId);
                printer.SendMessage(new GetCurrentPropertyProfileCommand());
                printer.Close();
            }
            provider.Shutdown();
        }

        private static void PrintResponse(object sender, ResponseEventArgs e)
        {
            // One handler serves every printer, so the device is recovered from sender. A sender
            // that is not a PhysicalDeviceProxy would throw InvalidCastException here.
            PhysicalDeviceProxy printer = (PhysicalDeviceProxy)sender;
            // A null CommandError adds nothing, giving for example "Response from P1 to
            // GetCurrentPropertyProfileCommand". Otherwise ": " and the error text are appended.
            Console.WriteLine("Response from {0} to {1}{2}", printer.DeviceInformation.DeviceId, e.Command.GetType().Name,
                e.CommandError == null ? "" : ": " + e.CommandError);
            GetCurrentPropertyProfileCommand profileCommand = e.Command as GetCurrentPropertyProfileCommand;
            if (profileCommand != null && profileCommand.Response != null)
            {
                foreach (KeyValuePair<PropertyKey, object> property in profileCommand.Response.PropertyProfile)
                {
                    // String arrays are joined with commas, so {"a","b"} prints "a,b". Any other
                    // value is formatted by its own ToString.
                    string[] values = property.Value as string[];
                    Console.WriteLine("  {0} = {1}", property.Key, values == null ? property.Value : string.Join(",", values));
                }
            }
        }
    }
}
