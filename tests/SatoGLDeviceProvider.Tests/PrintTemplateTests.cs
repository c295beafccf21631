/*
 * Tests the provider's print-template commands, label printing with field increments, and tag data
 * writing and reading, against printers reached through PrinterSession. xUnit creates a new
 * instance for each test, so each test gets its own session, connected to the first printer in the
 * constructor and disposed afterwards. The tests rely on this: for example, the PrintTag test
 * expects no current template to exist yet. Add returns a command's error without failing.
 * Template and CurrentTemplateName go through Succeed, which fails the test on any error. Both
 * read the response event the proxy raised for that command.
 */
using System;
using System.Collections.Generic;
using System.IO.SensorServices.Rfid.Client;
using System.Text;
using System.Threading;
using Microsoft.SensorServices.Rfid.Dspi;
using Microsoft.SensorServices.Rfid.Dspi.ProviderLibrary;
using Xunit;

namespace SatoGLDeviceProvider.Tests
{
    public class PrintTemplateTests : IDisposable
    {
        /// <summary>
        /// Raw template bytes in the form the Add command sends them. Later assertions compare
        /// stored copies and standardized fields against these exact strings, so an edit here must
        /// keep those expectations in step.
        /// </summary>
        private const string Ship = "\u001bA\u001b/Y,SHIP\u001bYS,5\u001b/X,1,0,Product\u001b%0\u001bH0100\u001bV0050\u001bL0202\u001bXMProduct"
            + "\u001b/X,2,0,Serial\u001b%1\u001bH0100\u001bV0150\u001bB103100*1*\u001b/X,3,0,Epc\u001bIP0e:h,epc:0\u001bZ";
        private const string Box = "\u001bA\u001b/Y,BOX\u001bYS,5\u001b/X,1,0,Code\u001bH0200\u001bXMCode\u001bZ";

        private readonly PrinterSession session = new PrinterSession();
        private readonly PhysicalDeviceProxy printer;

        public PrintTemplateTests()
        {
            printer = session.Connect(PrinterSession.First);
        }

        public void Dispose()
        {
            session.Dispose();
        }

        /// <summary>
        /// Returns the command's error from its response event, which is null when the template was
        /// accepted.
        /// </summary>
        private CommandError Add(string template)
        {
            return session.Send(printer, new AddPrintTemplateCommand(Encoding.ASCII.GetBytes(template))).CommandError;
        }

        private string Template(string name)
        {
            // The template bytes come back as ASCII. For an unknown name this is an empty string,
            // not an error.
            return Encoding.ASCII.GetString(session.Succeed(printer, new GetPrintTemplateCommand(name)).Response.GetTemplate());
        }

        private string CurrentTemplateName()
        {
            return session.Succeed(printer, new GetCurrentPrintTemplateNameCommand()).Response.TemplateName;
        }

        [Fact]
        public void TemplatesAreAddedListedKeptAsCurrentAndRemoved()
        {
            Assert.Null(Add(Ship));
            Assert.Null(Add(Box));
            Assert.Equal(new[] { "SHIP", "BOX" }, session.Succeed(printer, new GetAllPrintTemplateNamesCommand()).Response.TemplateNames);
            Assert.Equal(Ship, Template("SHIP"));
            // SHIP is expected back unchanged, while BOX is expected back with YS,5 replaced by
            // YS,6.
            Assert.Equal(Box.Replace("YS,5", "YS,6"), Template("BOX"));
            Assert.Equal(2, session.Succeed(printer, new GetAllPrintTemplatesCommand()).Response.Templates.Count);

            // With no explicit choice, the first template added is expected to be current.
            Assert.Equal("SHIP", CurrentTemplateName());
            session.Succeed(printer, new SetCurrentPrintTemplateNameCommand("BOX"));
            // Closing and setting up the connection again must keep the current template name that
            // was set before.
            printer.Close();
            printer.SetupConnection(null);
            Assert.Equal("BOX", CurrentTemplateName());

            session.Succeed(printer, new RemovePrintTemplateCommand("BOX"));
            Assert.Equal(new[] { "SHIP" }, session.Succeed(printer, new GetAllPrintTemplateNamesCommand()).Response.TemplateNames);
            // Removing the current template leaves the current name empty.
            Assert.Equal("", CurrentTemplateName());
        }

        [Fact]
        public void CurrentTemplateIsKeptPerPrinterWhileAnotherIsConnected()
        {
            Assert.Null(Add(Ship));
            Assert.Null(Add(Box));
            session.Succeed(printer, new SetCurrentPrintTemplateNameCommand("SHIP"));
            // Connecting the second printer must not disturb the first printer's current template.
            // The name set afterwards is still the one read back after reconnecting.
            session.Connect(PrinterSession.Second);
            session.Succeed(printer, new SetCurrentPrintTemplateNameCommand("BOX"));
            printer.Close();
            printer.SetupConnection(null);
            Assert.Equal("BOX", CurrentTemplateName());
        }

        [Fact]
        public void StandardizedTemplateHoldsTextBarcodeAndRfidFields()
        {
            Assert.Null(Add(Ship));

            IList<PrintTemplateField> fields = session.Succeed(printer, new GetStandardizedPrintTemplateCommand("SHIP")).Response.StandardizedTemplate;

            // SHIP yields one field of each kind in template order: text, then barcode, then RFID.
            // The barcode reports a rotation of 90 where the text reports 0.
            Assert.Equal(3, fields.Count);
            TextField product = Assert.IsType<TextField>(fields[0]);
            Assert.Equal("Product", product.Name);
            Assert.Equal(50, product.VerticalPosition);
            Assert.Equal(100, product.HorizontalPosition);
            Assert.Equal(0, product.Rotation);
            BarcodeField serial = Assert.IsType<BarcodeField>(fields[1]);
            Assert.Equal("Serial", serial.Name);
            Assert.Equal("Barcode (CODE39 (Ratio 1:3)) Variable", serial.Description);
            Assert.Equal(150, serial.VerticalPosition);
            Assert.Equal(90, serial.Rotation);
            Assert.Equal("Epc", Assert.IsType<RfidField>(fields[2]).Name);

            Assert.Null(Add(Box));
            TextField code = Assert.IsType<TextField>(session.Succeed(printer, new GetStandardizedPrintTemplateCommand("BOX")).Response.StandardizedTemplate[0]);
            // The BOX field is expected at vertical position 0 and horizontal position 200.
            Assert.Equal(0, code.VerticalPosition);
            Assert.Equal(200, code.HorizontalPosition);
            Assert.Equal(0, code.Rotation);
        }

        [Fact]
        public void TemplateErrorsAreAnsweredAndUnknownNamesGiveEmptyTemplates()
        {
            Assert.Null(Add(Ship));

            Assert.Equal("The template name 'SHIP' already exist", Add(Ship).Message);
            // A duplicate name and malformed content are both answered with error messages on the
            // response, not with exceptions.
            Assert.Equal("Invalid template content", Add("\u001bA\u001bYS,7\u001bZ").Message);
            Assert.Equal("The template name 'NONE' does not exist",
                session.Send(printer, new RemovePrintTemplateCommand("NONE")).CommandError.Message);
            Assert.Equal("The template name 'NONE' does not exist",
                session.Send(printer, new GetStandardizedPrintTemplateCommand("NONE")).CommandError.Message);

            // Reading SHIP before and after looking up an unknown name shows that the empty result
            // for NONE leaves stored templates untouched.
            Assert.Equal(Ship, Template("SHIP"));
            Assert.Equal("", Template("NONE"));
            Assert.Equal(Ship, Template("SHIP"));
        }

        [Fact]
        public void PrintTagPrintsEachLabelWithIncrementedFields()
        {
            Assert.Null(Add(Ship));
            Dictionary<string, string> fields = new Dictionary<string, string>();
            fields.Add("Product", "Widget");
            fields.Add("Serial", "SN0099");
            fields.Add("Lot", "L0E");
            fields.Add("Bits", "B011");
            fields.Add("Code", "ZZ");
            Dictionary<string, FieldIncrementInfo> increments = new Dictionary<string, FieldIncrementInfo>();
            // The first label keeps the given values, and each later label adds one within the
            // marked span of a field. Serial goes 0099→0100→0101 in decimal, Lot 0E→0F→10 in hex,
            // and Bits 011→100→101 in binary. Product has no increment, and Code keeps ZZ.
            increments.Add("Serial", new FieldIncrementInfo(3, 6, 1, DataFormat.Decimal));
            increments.Add("Lot", new FieldIncrementInfo(2, 3, 1, DataFormat.Hexadecimal));
            increments.Add("Bits", new FieldIncrementInfo(2, 4, 1, DataFormat.Binary));
            increments.Add("Code", new FieldIncrementInfo(1, 2, 1, DataFormat.Hexadecimal));

            session.Succeed(printer, new PrintTagCommand(new PrintLabel(null, null, null, null, fields, null), 3, increments));

            Assert.Equal(3, session.Notifications.Count);
            string[] expected = { "SN0099 L0E B011", "SN0100 L0F B100", "SN0101 L10 B101" };
            for (int i = 0; i < 3; i++)
            {
                Dictionary<string, string> label = ((TagPrintedEvent)session.Notifications[i].Event).PrintLabel.TextFieldsAndBarcodes;
                Assert.Equal(expected[i], label["Serial"] + " " + label["Lot"] + " " + label["Bits"]);
                Assert.Equal("Widget", label["Product"]);
                Assert.Equal("ZZ", label["Code"]);
            }
            string printed = session.FirstPrinted("SN0101");
            // Splitting on the marker and subtracting one counts how often it occurs. The test
            // expects three, matching the three labels printed.
            Assert.Equal(3, printed.Split(new[] { "_FORMAT=\"5\"" }, StringSplitOptions.None).Length - 1);
            Assert.Contains("<variable name = \"Serial\">SN0101</variable>", printed);
        }

        [Fact]
        public void PrintTagNeedsACurrentTemplateAndOrderedIncrementPositions()
        {
            PrintLabel label = new PrintLabel(null, null, null, null, new Dictionary<string, string>(), null);
            Assert.Equal("No current print template",
                session.Send(printer, new PrintTagCommand(label, 1, new Dictionary<string, FieldIncrementInfo>())).CommandError.Message);

            Dictionary<string, FieldIncrementInfo> reversed = new Dictionary<string, FieldIncrementInfo>();
            // A start position above the end position is rejected as InvalidParameter. No template
            // exists at this point, so this check yields InvalidParameter where the empty case
            // above reported a missing template.
            reversed.Add("Serial", new FieldIncrementInfo(6, 3, 1, DataFormat.Decimal));
            Assert.Same(ErrorCode.InvalidParameter,
                session.Send(printer, new PrintTagCommand(label, 1, reversed)).CommandError.ErrorCode);
            // Neither failed print raises a TagPrintedEvent.
            Assert.Empty(session.Notifications);
        }

        [Fact]
        public void WrittenTagDataIsReadBackAndNoTagIsTagNotFound()
        {
            // Before any write there is no tag data, which is reported as TagNotFound.
            Assert.Same(ErrorCode.TagNotFound, session.Send(printer, new GetTagDataCommand()).CommandError.ErrorCode);

            session.Succeed(printer, new WriteTagDataCommand(Encoding.ASCII.GetBytes("3034257BF400B7800004CB2F")));

            byte[] read = session.Succeed(printer, new GetTagDataCommand()).Response.GetTagData();
            // Each written byte comes back as two hex digits in ASCII. For example, '3' (0x33)
            // reads back as "33".
            Assert.Equal("333033343235374246343030423738303030303443423246", Encoding.ASCII.GetString(read));

            // Once the printer itself is gone, the short wait lets the connection drop.
            // SendMessage then throws a TransportException instead of raising a response event.
            session.FirstPrinter.Dispose();
            Thread.Sleep(1000);
            Assert.Throws<TransportException>(() => printer.SendMessage(new WriteTagDataCommand(Encoding.ASCII.GetBytes("30"))));
        }
    }
}
