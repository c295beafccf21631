/*
 * Drives the vendor-defined commands of the session's first printer, which the constructor
 * connects for each test. Two helpers wrap VendorDefinedCommand: one returns the replies of a
 * successful command, and the other returns the CommandError of a failing one. Builder commands
 * append SBPL text to a command buffer that GET_CMD_BUFF reads back. PRINT sends that buffer
 * framed as a print job and then empties it. The other tests cover help text, status decoding,
 * vendor error codes, and a staged firmware upgrade that reports progress notifications.
 */
using System;
using System.IO;
using System.IO.SensorServices.Rfid.Client;
using Microsoft.SensorServices.Rfid.Dspi;
using Xunit;

namespace SatoGLDeviceProvider.Tests
{
    public class VendorCommandTests : IDisposable
    {
        private readonly PrinterSession session = new PrinterSession();
        private readonly PhysicalDeviceProxy printer;

        public VendorCommandTests()
        {
            printer = session.Connect(PrinterSession.First);
        }

        public void Dispose()
        {
            session.Dispose();
        }

        /// <summary>
        /// namesAndValues alternates names and values, for example "Qty", "2", and
        /// PrinterSession.Parameters turns the pairs into command parameters.
        /// </summary>
        private VendorSpecificInformation Vendor(string name, params string[] namesAndValues)
        {
            return session.Succeed(printer, new VendorDefinedCommand(name, PrinterSession.Parameters(namesAndValues))).Response.VendorDefinedReplies;
        }

        private CommandError VendorError(string name, params string[] namesAndValues)
        {
            return session.Send(printer, new VendorDefinedCommand(name, PrinterSession.Parameters(namesAndValues))).CommandError;
        }

        [Fact]
        public void BufferBuildersFillTheCommandBufferThatPrintSends()
        {
            // The buffer is cleared first, so the expected string below starts from empty.
            Vendor("CLR_CMD_BUFF");
            Vendor("ADD_TEXT", "Pos-X", "100", "Pos-Y", "200", "ChrPitch", "2", "Enlargement-H", "1", "Enlargement-V", "2",
                "Rotation", "0", "FontType", "XM", "PrintText", "HELLO");
            Vendor("ADD_QR_BARCODE", "Pos-X", "10", "Pos-Y", "20", "ErrCorrectionLevel", "2", "ConcatenationMode", "0",
                "CellSize", "5", "PrintData", "QRDATA");
            Vendor("RECALL_GRAPHIC", "Pos-X", "30", "Pos-Y", "40", "GraphicType", "BMP", "Enlargement-H", "2", "Enlargement-V", "3",
                "Rotation", "0", "CardSlot", "1", "RegisterNo", "5");
            Vendor("ADD_RFID_TAG", "PrintData", "TAG42", "SequentialNo", "0");
            Vendor("SET_PRINT_QTY", "Qty", "2");

            // Builder output is appended in call order. ADD_TEXT gives V200 before H100, P02 from
            // ChrPitch 2 and L0102 from enlargements 1 and 2. ADD_QR_BARCODE gives BQ2005 from
            // level 2, mode 0 and cell size 5. RECALL_GRAPHIC gives CC1 from card slot 1 and GC005
            // from register 5. SET_PRINT_QTY 2 gives Q2.
            string buffer = "[ESC]%0[ESC]V200[ESC]H100[ESC]P02[ESC]L0102[ESC]XMHELLO[ESC]V20[ESC]H10[ESC]BQ2005,QRDATA[ESC]%0[ESC]V40[ESC]H30[ESC]L0203[ESC]CC1[ESC]GC005[ESC]IP0TAG42[ESC]Q2";
            Assert.Equal(buffer, Vendor("GET_CMD_BUFF")["COMMAND_BUFFER"]);

            Vendor("PRINT");
            // PRINT wraps the buffer in [ESC]A and [ESC]Z, and the printer output shows each [ESC]
            // as <ESC>.
            string job = "printed: " + ("[ESC]A" + buffer + "[ESC]Z").Replace("[ESC]", "<ESC>");
            Assert.Contains(job, session.FirstPrinted(job));
            // The buffer is empty after PRINT, so the next job starts fresh.
            Assert.Equal("", Vendor("GET_CMD_BUFF")["COMMAND_BUFFER"]);

            // SND_SBPL_CMD sends its Cmd text in the same A…Z frame without going through the
            // buffer.
            Vendor("SND_SBPL_CMD", "Cmd", "[ESC]H0100[ESC]XMRAW");
            Assert.Contains("printed: <ESC>A<ESC>H0100<ESC>XMRAW<ESC>Z", session.FirstPrinted("XMRAW"));

            Vendor("RFID_CONFIGURATION", "TagBitArea", "0", "PulseLength", "2");
            // TagBitArea 0 becomes Tb:0, and PulseLength 2 is padded to three digits as Pl:002
            // after IP4.
            Assert.Contains("printed: <ESC>A<ESC>IP4Tb:0,Pl:002;<ESC>Z", session.FirstPrinted("IP4"));
        }

        [Fact]
        public void HelpAndListDescribeTheVendorCommands()
        {
            // Help for a single command starts with its syntax line and leaves out the other
            // commands.
            string help = (string)Vendor("VENDOR_COMMAND_HELP", "CommandName", "SET_PRINT_QTY")["VENDOR_COMMAND_HELP"];
            Assert.StartsWith("Syntax      : SET_PRINT_QTY(Integer Qty)", help);
            Assert.DoesNotContain("GET_MODULE_STATUS", help);

            // An empty CommandName returns the help for every vendor command.
            string all = (string)Vendor("VENDOR_COMMAND_HELP", "CommandName", "")["VENDOR_COMMAND_HELP"];
            Assert.Contains("Method Name : GET_MODULE_STATUS", all);
            Assert.Contains("Method Name : SET_PRINT_QTY", all);

            VendorSpecificInformation list = Vendor("VENDOR_COMMAND_LIST");
            Assert.Equal("Get module status", list["GET_MODULE_STATUS"]);
            Assert.Equal("Send the command in the buffer to the printer", list["PRINT"]);
        }

        [Fact]
        public void PrinterAndModuleStatusAreDecoded()
        {
            // The raw status code, here 41, is followed by its decoded text.
            Assert.Equal("41-Wait to receive data, no error", Vendor("GET_PRINTER_STATUS")["PRINTER_STATUS"]);

            VendorSpecificInformation module = Vendor("GET_MODULE_STATUS");
            Assert.Equal("RFMOD V2.01.00", module["RFID_MODULE_FW_VERSION"]);
            Assert.Equal("SN0000000000000042", module["RFID_MODULE_SW_SERIAL_NO"]);
            Assert.Equal("FP0103", module["RFID_MODULE_FPGA_VERSION"]);
            Assert.Equal("DS021", module["RFID_MODULE_DSP_VERSION"]);
            Assert.Equal("PW270", module["RFID_MODULE_OUTPUT_POWER"]);
            Assert.Equal("003", module["RFID_MODULE_INTERNAL_RETRY"]);
        }

        [Fact]
        public void BadVendorCommandsAnswerVendorErrors()
        {
            CommandError unknown = VendorError("FLY");
            // Unknown commands and invalid parameter values both use 0x40000001, and the message
            // tells them apart. Qty 0 is rejected as invalid.
            Assert.Equal(0x40000001, unknown.ErrorCode.Value);
            Assert.Equal("'FLY' does not exist in vendor defined commands", unknown.Message);

            CommandError badValue = VendorError("SET_PRINT_QTY", "Qty", "0");
            Assert.Equal(0x40000001, badValue.ErrorCode.Value);
            Assert.Equal("Invalid parameter value. Name : 'Qty' Value : '0'", badValue.Message);

            // The EPC data "123" fails the length check and yields the separate code 0x40000002.
            CommandError badEpc = VendorError("ADD_GEN2_RFID_TAG", "EPCType", "a", "EPCData", "123", "SequentialNo", "0",
                "FilterValue", "1", "SerialRef", "5", "CompanyPrefix", "6");
            Assert.Equal(0x40000002, badEpc.ErrorCode.Value);
            Assert.Equal("Invalid EPC data length", badEpc.Message);
        }

        [Fact]
        public void FirmwareUpgradeSendsEveryStageAndResetsThePrinter()
        {
            string folder = Path.Combine(Path.GetTempPath(), "satogl-firmware-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            try
            {
                foreach (string file in new[] { "GL4BOOT.RPU", "GL41.RPU", "GL42.RPU" })
                {
                    // Only three of the four stage files are written, each holding 1500
                    // characters, so the "*3.RPU" stage is missing.
                    File.WriteAllText(Path.Combine(folder, file), new string('F', 1500));
                }
                Assert.Equal("One of the firmware upgrade file is missing '" + Path.Combine(folder, "*3.RPU") + "'",
                    session.Send(printer, new UpgradeFirmwareCommand(folder)).CommandError.Message);
                // The missing file is detected before any progress notification is sent.
                Assert.Empty(session.Notifications);

                File.WriteAllText(Path.Combine(folder, "GL43.RPU"), new string('F', 1500));
                session.Succeed(printer, new UpgradeFirmwareCommand(folder));
                session.FirstPrinter.AcknowledgeFirmwareContent = true;
                // The upgrade runs a second time with AcknowledgeFirmwareContent set on the
                // printer, and both runs must succeed.
                session.Succeed(printer, new UpgradeFirmwareCommand(folder));
            }
            finally
            {
                Directory.Delete(folder, true);
            }

            // Progress starts at 0 and ends at 1.
            Assert.Equal(0f, ((FirmwareUpgradeProgressEvent)session.Notifications[0].Event).Progress);
            Assert.Equal(1f, ((FirmwareUpgradeProgressEvent)session.Notifications[session.Notifications.Count - 1].Event).Progress);
            // Two successful upgrades raise seven notifications each, giving 14. The failed
            // attempt adds none.
            Assert.Equal(2 * (1 + 6), session.Notifications.Count);
            // The printer output records a reset after the upgrade.
            Assert.Contains("SATO-1 reset", session.FirstOutput.ToString());
        }
    }
}
