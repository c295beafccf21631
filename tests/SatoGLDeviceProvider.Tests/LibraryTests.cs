/*
 * Tests three parts of the provider library: the command verifier's checks of vendor command
 * parameters, the logger factory's handling of its log file, and the converter that hands each
 * command to a function class and answers through a response manager. Verify builds a fresh
 * verifier with a logger that discards its output. It turns name/value pairs into vendor
 * parameters through PrinterSession.Parameters. TextWith extends a base ADD_TEXT parameter set.
 * The two function classes at the end are reached through the assembly handed to the converter:
 * one answers GetTagData from fixed data, and one sleeps past the converter's wait.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.SensorServices.Rfid.Client;
using System.Reflection;
using System.Text;
using System.Threading;
using Microsoft.RadioFrequencyIdentification.DeviceServiceProviderInterface.Telrivia;
using Microsoft.SensorServices.Rfid.Dspi;
using Microsoft.SensorServices.Rfid.Dspi.ProviderLibrary;
using Microsoft.SensorServices.Rfid.Utilities;
using Xunit;

namespace SatoGLDeviceProvider.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Returns the verifier's message, which is an empty string when the command and its
        /// parameters pass. Each call builds a new verifier, so no state carries from one check to
        /// the next.
        /// </summary>
        private static string Verify(string command, params string[] namesAndValues)
        {
            return new CommandVerifier(new StreamLogger(TextWriter.Null, LogLevel.Info)).VerifyCommandParameters(command, PrinterSession.Parameters(namesAndValues));
        }

        /// <summary>
        /// A full ADD_TEXT parameter set except for FontType and Smoothing, which the tests add to
        /// choose the case under test.
        /// </summary>
        private static readonly string[] Text = { "Pos-X", "100", "Pos-Y", "200", "ChrPitch", "2", "Enlargement-H", "1",
            "Enlargement-V", "1", "Rotation", "0", "PrintText", "HELLO" };

        /// <summary>
        /// Extra pairs go after the base set. Parameters assigns by name, so a later pair replaces
        /// an earlier one. For example, TextWith("Rotation", "4") turns the base Rotation 0 into 4.
        /// </summary>
        private static string[] TextWith(params string[] namesAndValues)
        {
            List<string> all = new List<string>(Text);
            all.AddRange(namesAndValues);
            return all.ToArray();
        }

        [Fact]
        public void VerifierRejectsUnknownCommandsAndParameters()
        {
            // Command and parameter names match regardless of case, because lowercase
            // set_print_qty and qty pass.
            Assert.Equal("", Verify("set_print_qty", "qty", "5"));
            Assert.Equal("'FLY' does not exist in vendor defined commands", Verify("FLY"));
            // A parameter that is not part of the command's definition is rejected, even when
            // every required one is present.
            Assert.Equal("Invalid parameter 'Speed'", Verify("SET_PRINT_QTY", "Qty", "5", "Speed", "3"));
        }

        [Fact]
        public void VerifierChecksLengthTypeRangeAndListedValues()
        {
            // Each kind of failure gives its own message. A twenty-digit number fails on length,
            // "many" fails on type, and 1000000 fails on its allowed range.
            Assert.Equal("Invalid parameter data length. Name : 'Qty' Value : '12345678901234567890'", Verify("SET_PRINT_QTY", "Qty", "12345678901234567890"));
            Assert.Equal("Invalid parameter data type. Name : 'Qty' Value : 'many'", Verify("SET_PRINT_QTY", "Qty", "many"));
            Assert.Equal("Invalid parameter value. Name : 'Qty' Value : '1000000'", Verify("SET_PRINT_QTY", "Qty", "1000000"));
            // The overriding Rotation 4 falls outside the values the command allows.
            Assert.Equal("Invalid parameter value. Name : 'Rotation' Value : '4'", Verify("ADD_TEXT", TextWith("FontType", "XM", "Rotation", "4")));
            Assert.Equal("Invalid parameter value. Name : 'FontType' Value : 'XZ'", Verify("ADD_TEXT", TextWith("FontType", "XZ")));
            // ADD_EPC_TRADEMARK passes without PrintText, ChrPitch or FontType, so each command
            // has its own required set.
            Assert.Equal("", Verify("ADD_EPC_TRADEMARK", "Pos-X", "1", "Pos-Y", "1", "Enlargement-H", "1", "Enlargement-V", "1", "Rotation", "0", "LogoIDNo", "2"));
        }

        [Fact]
        public void VerifierRequiresMandatoryParametersAndConditionalOnesWhenTheirConditionHolds()
        {
            Assert.Equal("Parameter 'Qty' is missing", Verify("SET_PRINT_QTY"));
            Assert.Equal("", Verify("ADD_TEXT", TextWith("FontType", "XM")));
            // Smoothing becomes mandatory only when FontType is XB. With XM the same set passes,
            // as the line above shows.
            Assert.Equal("Parameter 'Smoothing' is missing", Verify("ADD_TEXT", TextWith("FontType", "XB")));
            Assert.Equal("", Verify("ADD_TEXT", TextWith("FontType", "XB", "Smoothing", "1")));
        }

        [Fact]
        public void LoggerFactoryWritesTheLogFileAndKeepsThePreviousOne()
        {
            // A unique name keeps runs apart. The prewritten text plays the part of an earlier
            // run's log, which should end up in the .bak file.
            string path = Path.Combine(Path.GetTempPath(), "satogl-" + Guid.NewGuid() + ".log");
            File.WriteAllText(path, "previous run");
            try
            {
                LoggerFactory factory = LoggerFactory.GetLoggerFactory();
                factory.InitLoggerFactory(path, "SatoGL", new Level(LogLevel.Info));
                ILogger logger = factory.GetLogger();
                // A second InitLoggerFactory on a live factory is expected to change nothing: the
                // same logger comes back and no .other file appears.
                factory.InitLoggerFactory(path + ".other", "Other", new Level(LogLevel.Info));
                Assert.Same(logger, factory.GetLogger());
                logger.Info("printer {0} connected", "SATO-1");
                factory.Dispose();

                Assert.Contains("[SatoGL] printer SATO-1 connected", File.ReadAllText(path));
                Assert.Equal("previous run", File.ReadAllText(path + ".bak"));
                Assert.False(File.Exists(path + ".other"));
                // After Dispose, GetLoggerFactory is expected to hand out a new instance, so later
                // tests can initialise it again.
                Assert.NotSame(factory, LoggerFactory.GetLoggerFactory());
            }
            finally
            {
                File.Delete(path);
                File.Delete(path + ".bak");
            }
        }

        [Fact]
        public void ConverterHandsCommandsToTheCallersFunctionsAndAnswersThroughTheResponseManager()
        {
            string path = Path.Combine(Path.GetTempPath(), "satogl-" + Guid.NewGuid() + ".log");
            LoggerFactory.GetLoggerFactory().InitLoggerFactory(path, "SatoGL", new Level(LogLevel.Info));
            List<ResponseEventArgs> responses = new List<ResponseEventArgs>();
            using (PrinterSession session = new PrinterSession())
            using (ResponseManager responseManager = new ResponseManager(10))
            {
                PhysicalDeviceProxy printer = session.Connect(PrinterSession.First);
                List<object> senders = new List<object>();
                // The list is locked because the polling loop below reads its count while this
                // handler may be adding to it.
                responseManager.ResponseEvent += delegate(object sender, ResponseEventArgs e)
                {
                    senders.Add(sender);
                    lock (responses)
                    {
                        responses.Add(e);
                    }
                };
                using (Command2SynchronousCallsConverter converter = new Command2SynchronousCallsConverter(
                    new ConnectionManager(System.Collections.Comparer.Default), responseManager, 1000, 10, Assembly.GetExecutingAssembly()))
                {
                    // The four commands are expected to answer in the order sent. GetTagData is
                    // served by TagDataFunction. LockTag has no function, so it gets
                    // FunctionUnsupported. Kill outlasts the wait and gets TimedOut. The last
                    // GetTagData is still answered after that timeout.
                    GetTagDataCommand first = new GetTagDataCommand(), last = new GetTagDataCommand();
                    converter.convert(printer, first);
                    converter.convert(printer, new LockTagCommand());
                    converter.convert(printer, new KillCommand());
                    converter.convert(printer, last);
                    // Polls for at most 100 × 100 ms, about ten seconds, stopping as soon as all
                    // four responses are in.
                    for (int wait = 0; wait < 100 && responses.Count < 4; wait++)
                    {
                        Thread.Sleep(100);
                    }
                }

                Assert.Equal(4, responses.Count);
                // Every event's sender must be the proxy passed to convert, not the converter or
                // the response manager.
                Assert.All(senders, delegate(object sender) { Assert.Same(printer, sender); });
                Assert.Equal("E2003412", Encoding.ASCII.GetString(((GetTagDataCommand)responses[0].Command).Response.GetTagData()));
                Assert.Null(responses[0].CommandError);
                Assert.Same(ErrorCode.FunctionUnsupported, responses[1].CommandError.ErrorCode);
                Assert.Same(ErrorCode.TimedOut, responses[2].CommandError.ErrorCode);
                Assert.IsType<KillCommand>(responses[2].Command);
                Assert.NotNull(((GetTagDataCommand)responses[3].Command).Response);
            }
            File.Delete(path);
        }
    }

    /// <summary>The caller's function for GetTagData: answers from its own table.</summary>
    public class TagDataFunction : IRSPIFunction
    {
        public void init(ILogger logger)
        {
        }

        /// <summary>
        /// Casts without a check, because it expects only the type its Command property reports.
        /// The fixed bytes are what the test reads back from the first response.
        /// </summary>
        public Command handleCommand(Command command, IReaderLayer reader, Command2SynchronousCallsConverter callsConverter, ResponseManager responseManager)
        {
            ((GetTagDataCommand)command).Response = new GetTagDataResponse(Encoding.ASCII.GetBytes("E2003412"));
            return command;
        }

        public Command createErrorResponse(Command command)
        {
            return command;
        }

        /// <summary>
        /// Names the command type that this function handles.
        /// </summary>
        public Type Command
        {
            get { return typeof(GetTagDataCommand); }
        }
    }

    /// <summary>The caller's function for Kill: takes longer than the converter waits.</summary>
    public class SlowKillFunction : IRSPIFunction
    {
        public void init(ILogger logger)
        {
        }

        public Command handleCommand(Command command, IReaderLayer reader, Command2SynchronousCallsConverter callsConverter, ResponseManager responseManager)
        {
            // Thirty seconds is far longer than the test waits, so Kill's response is expected to
            // be TimedOut and not this returned command.
            Thread.Sleep(30000);
            return command;
        }

        public Command createErrorResponse(Command command)
        {
            return command;
        }

        public Type Command
        {
            get { return typeof(KillCommand); }
        }
    }
}
