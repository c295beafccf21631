/*
 * Exercises the SATO printer provider through a PrinterSession, which each test class instance
 * creates and disposes. Provider state such as discovery handlers and open connections therefore
 * does not carry over between tests. Tests reach the provider through session.Provider. They open
 * devices either with GetDevice and SetupConnection or with session.Connect, and they check
 * command results with session.Succeed or session.Send. The discovery tests gather reports from
 * DiscoveryEvent into a locked list and wait with sleeps, so their outcome depends on how quickly
 * discovery reports arrive.
 */
using System;
using System.Collections.Generic;
using System.IO.SensorServices.Rfid.Client;
using System.Threading;
using Microsoft.RadioFrequencyIdentification.DeviceServiceProviderInterface.Telrivia;
using Microsoft.SensorServices.Rfid.Dspi;
using Xunit;

namespace SatoGLDeviceProvider.Tests
{
    /// <summary>
    /// xUnit builds a new instance for every test and calls Dispose afterwards, so each test gets
    /// its own session.
    /// </summary>
    public class ProviderTests : IDisposable
    {
        private readonly PrinterSession session = new PrinterSession();

        public void Dispose()
        {
            session.Dispose();
        }

        [Fact]
        public void ProviderMetadataDescribesTheProviderAndItsProperties()
        {
            // The metadata comes from a static call, so this test does not use the session's
            // connections.
            ProviderMetadata metadata = SatoPrinterProvider.GetProviderMetadata();

            Assert.Equal("SATO", metadata.Information.Vendor);
            Assert.Contains(ProviderCapability.TriggeredDiscovery, metadata.Capabilities);
            // The default discovery interval is 60; the next test sets it to 30 to show that a
            // known key is accepted.
            Assert.Equal(60, metadata.ProviderPropertyMetadata[new PropertyKey("General", "Discovery Interval")].DefaultValue);
            // The device property count of 11 matches GetPropertyMetadata(null) and the property
            // profile read back in PropertyProfileIsAppliedAndReadBackWhole.
            Assert.Equal(11, metadata.DevicePropertyMetadata.Count);
            Assert.Equal(9100, metadata.DevicePropertyMetadata[new PropertyKey("Network", "Command Port")].DefaultValue);
        }

        /// <summary>
        /// Returns a list that the subscribed handler fills as devices are reported. The event can
        /// be raised from another thread, so each add is locked, while callers read Count without
        /// the lock.
        /// </summary>
        private List<DeviceInformation> CollectDiscoveredPrinters()
        {
            List<DeviceInformation> found = new List<DeviceInformation>();
            // The anonymous handler cannot be removed here, so it stays subscribed until the
            // session is disposed.
            session.Provider.DiscoveryEvent += delegate(object sender, DiscoveryEventArgs e)
            {
                lock (found)
                {
                    found.Add(e.DeviceInformation);
                }
            };
            return found;
        }

        [Fact]
        public void SetProviderPropertyAcceptsKnownKeysOnlyAndShutdownCanBeRepeated()
        {
            session.Provider.SetProviderProperty(new EntityProperty(new PropertyKey("General", "Discovery Interval"), 30));

            RfidProviderException error = Assert.Throws<RfidProviderException>(() =>
                session.Provider.SetProviderProperty(new EntityProperty(new PropertyKey("General", "Colour"), "red")));
            // The message names the group before "groupname/" and the property before
            // "propertyname".
            Assert.Contains("General groupname/ Colour propertyname is not supported", error.Message);

            List<DeviceInformation> found = CollectDiscoveredPrinters();
            // Shutdown is called right after TriggerDiscovery, and the empty list later shows that
            // it stops the pending discovery.
            session.Provider.TriggerDiscovery();
            session.Provider.Shutdown();
            // A second Shutdown must not throw.
            session.Provider.Shutdown();
            // The seven-second wait gives any late discovery report time to arrive before
            // asserting that none did.
            Thread.Sleep(7000);
            Assert.Empty(found);
        }

        [Fact]
        public void TriggerDiscoveryReportsEachPrinterByMacAddress()
        {
            List<DeviceInformation> found = CollectDiscoveredPrinters();
            session.Provider.TriggerDiscovery();
            // The test relies on no report arriving within the first second. Stopping discovery at
            // that point must suppress all reports, which the three-second wait and Assert.Empty
            // confirm.
            Thread.Sleep(1000);
            session.Provider.StopDiscovery();
            Thread.Sleep(3000);
            Assert.Empty(found);
            try
            {
                session.Provider.TriggerDiscovery();
                // Polls in 100 ms steps for up to 150 × 100 ms = 15 s and stops early once two
                // printers have reported.
                for (int wait = 0; wait < 150 && found.Count < 2; wait++)
                {
                    Thread.Sleep(100);
                }
            }
            finally
            {
                // Discovery is stopped before the assertions even if the wait ends early, so later
                // reports cannot change found while it is sorted.
                session.Provider.StopDiscovery();
            }

            Assert.Equal(2, found.Count);
            // The order of reports is not fixed, so the list is sorted by DeviceId. FirstId is
            // expected to sort before SecondId.
            found.Sort(delegate(DeviceInformation a, DeviceInformation b) { return a.DeviceId.CompareTo(b.DeviceId); });
            Assert.Equal(PrinterSession.FirstId, found[0].DeviceId);
            // ConnectionInformation.ToString puts "SatoGL " before address:port, while
            // TransportSettings alone gives only address:port.
            Assert.Equal("SatoGL 127.0.0.2:9100", found[0].ConnectionInformation.ToString());
            Assert.Equal(PrinterSession.SecondId, found[1].DeviceId);
            Assert.Equal("127.0.0.3:9100", found[1].ConnectionInformation.TransportSettings.ToString());
        }

        [Fact]
        public void DeviceConnectsAndDescribesItself()
        {
            PhysicalDeviceProxy printer = session.Provider.GetDevice(PrinterSession.Connection(PrinterSession.First));
            // GetDevice returns the same proxy for the same connection and a different proxy for
            // another printer.
            Assert.Same(printer, session.Provider.GetDevice(PrinterSession.Connection(PrinterSession.First)));
            Assert.NotSame(printer, session.Provider.GetDevice(PrinterSession.Connection(PrinterSession.Second)));
            Assert.Equal(PrinterSession.FirstId, printer.DeviceInformation.DeviceId);

            // SetupConnection is given null, and the connection is still expected to come up.
            printer.SetupConnection(null);
            Assert.True(printer.IsConnectionAlive());
            Assert.Contains(DeviceCapability.PrintTag, printer.GetDeviceCapabilities());
            Assert.Contains("RF", printer.GetPropertyGroupNames());
            foreach (string group in printer.GetPropertyGroupNames())
            {
                Assert.NotNull(printer.GetPropertyMetadata(group));
            }
            Assert.Equal(2, printer.GetPropertyMetadata("RF").Count);
            // A null group name returns all 11 properties, while an unknown group such as "Colour"
            // throws.
            Assert.Equal(11, printer.GetPropertyMetadata(null).Count);
            Assert.Throws<RfidProviderException>(() => printer.GetPropertyMetadata("Colour"));
            Assert.Empty(printer.GetSources());
            // The folder path is arbitrary, and the result is expected to be NewerVersion.
            Assert.Equal(FirmwareComparisonInformation.NewerVersion, printer.CheckFirmwareCompatibility("/tmp"));
            Assert.Contains("not supported", Assert.Throws<RfidProviderException>(() => printer.Reboot()).Message);

            // After Close, SendMessage throws ConnectionDownException. By contrast, a connection
            // dropped by the printer yields a ConnectionDown CommandError (see
            // SetPropertyAnswersConnectionDownOnceThePrinterDroppedTheConnection).
            printer.Close();
            Assert.False(printer.IsConnectionAlive());
            Assert.Throws<ConnectionDownException>(() => printer.SendMessage(new GetPropertyCommand(new PropertyKey("General", "Name"))));
        }

        private object GetProperty(PhysicalDeviceProxy printer, string group, string name)
        {
            // Sends a GetPropertyCommand through session.Succeed and returns only the property
            // value from the response.
            return session.Succeed(printer, new GetPropertyCommand(new PropertyKey(group, name))).Response.Property.PropertyValue;
        }

        [Fact]
        public void GetPropertyReadsThePrinter()
        {
            PhysicalDeviceProxy printer = session.Connect(PrinterSession.First);

            Assert.Equal("SATO", GetProperty(printer, "General", "Vendor"));
            Assert.Equal("GL408e V1.20.00", GetProperty(printer, "General", "Firmware version"));
            // Protocol lists come back as string arrays, even when only one protocol is in use.
            Assert.Equal(new[] { "EPC Class 1", "GEN 2" }, GetProperty(printer, "RF", "Air Protocols Supported"));
            Assert.Equal(new[] { "GEN 2" }, GetProperty(printer, "RF", "Air Protocols In Use"));
            Assert.Equal(PrinterSession.First, GetProperty(printer, "Network", "IP Address"));
            // The port read from the printer is the string "9100", while the metadata default and
            // the profile value are the integer 9100.
            Assert.Equal("9100", GetProperty(printer, "Network", "Command Port"));
        }

        [Fact]
        public void SetPropertyChangesNameAndAirProtocolAndReportsRefusal()
        {
            PhysicalDeviceProxy printer = session.Connect(PrinterSession.First);

            session.Succeed(printer, new SetPropertyCommand(new EntityProperty(new PropertyKey("General", "Name"), "Dock 4")));
            Assert.Equal("Dock 4", GetProperty(printer, "General", "Name"));

            session.Succeed(printer, new SetPropertyCommand(new EntityProperty(new PropertyKey("RF", "Air Protocols In Use"), "EPC Class 1")));
            // ProtocolInUse on the session's first printer shows that the change reached the
            // printer. The string that was set reads back as a one-element array.
            Assert.Equal("EPC Class 1", session.FirstPrinter.ProtocolInUse);
            Assert.Equal(new[] { "EPC Class 1" }, GetProperty(printer, "RF", "Air Protocols In Use"));

            // The printer refuses "EPC Class 0". The refusal arrives as a CommandError rather than
            // an exception, and the protocol stays "EPC Class 1".
            CommandError refused = session.Send(printer, new SetPropertyCommand(
                new EntityProperty(new PropertyKey("RF", "Air Protocols In Use"), "EPC Class 0"))).CommandError;
            Assert.Equal("NAK response from the printer", refused.Message);
            Assert.Equal("EPC Class 1", session.FirstPrinter.ProtocolInUse);
        }

        [Fact]
        public void SetPropertyAnswersConnectionDownOnceThePrinterDroppedTheConnection()
        {
            PhysicalDeviceProxy printer = session.Connect(PrinterSession.First);
            // The printer side is disposed while the proxy still counts as connected. The
            // one-second sleep gives the drop time to take effect before the command is sent.
            session.FirstPrinter.Dispose();
            Thread.Sleep(1000);

            CommandError error = session.Send(printer, new SetPropertyCommand(new EntityProperty(new PropertyKey("General", "Name"), "Dock 4"))).CommandError;
            // Assert.Same compares the ErrorCode instances by reference.
            Assert.Same(ErrorCode.ConnectionDown, error.ErrorCode);
        }

        [Fact]
        public void PropertyProfileIsAppliedAndReadBackWhole()
        {
            PhysicalDeviceProxy printer = session.Connect(PrinterSession.First);
            PropertyProfile profile = new PropertyProfile("site");
            profile.Add(new PropertyKey("General", "Location"), "Dock 4");
            profile.Add(new PropertyKey("General", "Description"), "Outbound labels");
            profile.Add(new PropertyKey("Command", "Request Timeout"), 5000);
            session.Succeed(printer, new ApplyPropertyProfileCommand(profile));
            PropertyProfile refused = new PropertyProfile("refused");
            refused.Add(new PropertyKey("RF", "Air Protocols In Use"), "EPC Class 0");
            // A profile with a refused value returns the printer's NAK message. The readback below
            // shows that the earlier profile values still hold.
            Assert.Equal("NAK response from the printer", session.Send(printer, new ApplyPropertyProfileCommand(refused)).CommandError.Message);

            PropertyProfile current = session.Succeed(printer, new GetCurrentPropertyProfileCommand()).Response.PropertyProfile;
            // The current profile holds all 11 device properties, not only the three that were
            // applied.
            Assert.Equal(11, current.Count);
            Assert.Equal("Dock 4", current[new PropertyKey("General", "Location")]);
            Assert.Equal("Outbound labels", current[new PropertyKey("General", "Description")]);
            Assert.Equal(5000, current[new PropertyKey("Command", "Request Timeout")]);
            Assert.Equal(9100, current[new PropertyKey("Network", "Command Port")]);
            Assert.Equal(new[] { "TCP" }, current[new PropertyKey("Network", "Supported Transport Types")]);
        }

        [Fact]
        public void CommandsThePrinterCannotDoAnswerFunctionUnsupported()
        {
            PhysicalDeviceProxy printer = session.Connect(PrinterSession.First);

            // Writing IDs, reading tags, locking and killing each come back as a
            // FunctionUnsupported CommandError, not an exception.
            foreach (Command command in new Command[] { new WriteIdCommand(), new GetTagsCommand(), new LockTagCommand(), new KillCommand() })
            {
                Assert.Same(ErrorCode.FunctionUnsupported, session.Send(printer, command).CommandError.ErrorCode);
            }
        }
    }
}
