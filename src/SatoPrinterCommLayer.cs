/*
 * Implements the reader layer for an RFID label printer reached over TCP. Each public Send*Command
 * method turns a server command into an escape-sequence string, writes it through the transport
 * and, when a reply is expected, blocks on callCompleteEvent until the receive callback has parsed
 * that reply. Replies arrive on the transport's packet event, are appended to rxString and are
 * routed by currentPrinterCommand to the matching Process*Response method, which clears rxString
 * and sets the event once a complete STX…ETX frame or an ACK/NAK is seen. Every public command
 * runs inside lock(this), and because that lock is re-entrant, template helpers can call other
 * Send* methods while the outer command still holds it. Open must succeed first: it reads the
 * firmware reply, which sets deviceId, and only then loads the per-device XML file that remembers
 * the current print template.
 */
using System;
using System.Threading;
using Microsoft.SensorServices.Rfid;
using Microsoft.SensorServices.Rfid.Dspi;
using Microsoft.SensorServices.Rfid.Dspi.ProviderLibrary;
using Microsoft.SensorServices.Rfid.Utilities;
using System.Text;
using System.IO;
using System.IO.SensorServices.Rfid.Client;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.SensorServices.Rfid.Management;

namespace Microsoft.RadioFrequencyIdentification.DeviceServiceProviderInterface.Telrivia
{
    /// <summary>
    /// This class handles all reader layer commands sent from the server 
    /// and client side.
    /// </summary>
    public class SatoPrinterCommLayer : IReaderLayer
    {
        #region Private members

        /// <summary>
        /// reader layer response handler
        /// </summary>
        public event ReaderLayerResponseEventHandler ResponseHandler;

        /// <summary>
        /// transport used by comm layer
        /// </summary>
        private ITransport transport;

        /// <summary>
        /// authentication information
        /// </summary>
        private AuthenticationInformation authInfo;

        /// <summary>
        /// reader identifier
        /// </summary>
        private string deviceId = "";

        /// <summary>
        /// reader name
        /// </summary>
        private string name = String.Empty;

        /// <summary>
        /// connection event
        /// </summary>
        private AutoResetEvent callCompleteEvent;

        /// <summary>
        /// logger
        /// </summary>
        private ILogger logger;

        /// <summary>
        /// opened status
        /// </summary>
        private bool opened = false;

        /// <summary>
        /// sync or async mode
        /// </summary>
        private bool asynchronousMode = true;

        /// <summary>
        /// TCP Transport settings
        /// </summary>
        private TcpTransportSettings tcpSettings;

        /// <summary>
        /// Wait time for serial command response in ms
        /// </summary> 
        internal int dataWaitTime = ProviderConstants.DEFAULT_DATA_WAIT_TIME; //default

        /// <summary>
        /// Wait time for listTemplates in ms
        /// </summary> 
        internal int dataWaitTime4ListTemplates = ProviderConstants.LISTTEMPLATES_REQUEST_TIMEOUT; //default

        /// <summary>
        /// Wait time for removeTemplate in ms
        /// </summary> 
        internal int dataWaitTime4RemoveTemplate = ProviderConstants.REMOVETEMPLATES_REQUEST_TIMEOUT; //default

        /// <summary>
        /// Event to signal if printer enquiry reply is received
        /// </summary>
        private AutoResetEvent enquiryEvent = new AutoResetEvent(false);

        /// <summary>
        /// Status of command acknowledgement
        /// </summary>
        private char ackStatus;

        /// <summary>
        /// Provider helper object
        /// </summary> 
        private ProviderHelper helper = ProviderHelper.getInstance();

        /// <summary>
        /// The current printer command in progress
        /// </summary>
        private ProviderCommand currentPrinterCommand = ProviderCommand.Unknown;

        /// <summary>
        /// Holds string pending processing, may not be a complete packet
        /// </summary> 
        private string rxString = "";

        /// <summary>
        /// Read tag data value
        /// </summary>
        private string readTagData = "";

        ///<summary>
        /// Command helper object
        /// </summary> 
        private CommandHelper cmdHelper;

        /// <summary>
        /// Printer print templates
        /// </summary>
        private Collection<String> printTempateNames = new Collection<string>();

        /// <summary>
        /// Printer print template
        /// </summary>
        private string printTemplate = "";

        /// <summary>
        /// Printer print templates
        /// </summary>
        private Collection<Byte[]> printTemplates = new Collection<byte[]>();

        /// <summary>
        /// SBPL command buffer
        /// </summary>
        private StringBuilder cmdBuffer = new StringBuilder();

        /// <summary>
        /// Command verifier object
        /// </summary> 
        private CommandVerifier cmdVerifier;

        /// <summary>
        /// Property profile
        /// </summary>
        private PropertyProfile currentProfile = new PropertyProfile();

        /// <summary>
        /// Printer status
        /// </summary>
        private string printerStatus = "";

        /// <summary>
        /// Module status
        /// </summary>
        private string moduleStatus = "";

        /// <summary>
        /// Printer properties
        /// </summary>
        private ProviderProperty properties = new ProviderProperty();

        /// <summary>
        /// RFID module properties
        /// </summary>
        private RfidModuleStatus rfidProps = new RfidModuleStatus();

        /// <summary>
        /// SBPL or NATIVE mode
        /// </summary>
        internal bool sbplMode = true;

        /// <summary>
        /// The delay in ms between setting the printer to/from SBPL/NATIVE mode
        /// </summary>
        private int switchModeDelay = 200;

        /// <summary>
        /// Whether is XML printer
        /// </summary>
        private bool xmlPrinter = true;

        /// <summary>
        /// Persistant property
        /// </summary>
        private PersistantPrinterProperty persistantProperty = new PersistantPrinterProperty();

        /// <summary>
        /// Printer object
        /// </summary>
        private SatoPrinter printer;

        #endregion

        #region Public methods
        /// <summary>
        /// SatoPrinterCommLayer Constructor
        /// </summary>
        /// <param name="printer">printer object</param>
        /// <param name="settings">printer settings</param>
        /// <param name="readerAuth">reader authentication</param>
        /// <param name="logger">logger</param>
        public SatoPrinterCommLayer( SatoPrinter printer, TransportSettings settings,
                       AuthenticationInformation readerAuth, ILogger logger)
        {
            // The printer object is used in this class only for the liveness check and for raising
            // notification events; the command helper and the command verifier share this class's
            // logger.
            this.printer = printer;
            this.logger = logger;
            this.cmdHelper = new CommandHelper(this.logger);
            this.cmdVerifier = new CommandVerifier(this.logger);

            // A missing authentication object is only logged as a warning; construction continues
            // and authInfo stays null.
            authInfo = readerAuth;
            if (authInfo == null)
            {
                logger.Warning("Null AuthenticationInfo Passed from Rfid Server");
            }

            // One unsignaled auto-reset event is shared by every request/reply command in this
            // class, so only one reply can be awaited at a time; lock(this) in the callers keeps a
            // second request from starting while one is outstanding.
            if (callCompleteEvent == null)
            {
                callCompleteEvent = new AutoResetEvent(false);
            }

            // The cast assumes TCP settings; any other TransportSettings subtype makes the
            // constructor throw InvalidCastException before a transport has been created.
            tcpSettings = (TcpTransportSettings)settings;

            logger.Info("Printer transport settings {0}", tcpSettings);

            // Host and port are cached in properties so GetProperty can answer "IP Address" and
            // "Command Port" without asking the printer, and so the host can later be used for the
            // MAC address lookup that sets deviceId.
            properties.ipAddress = tcpSettings.Host;
            properties.commandPort = tcpSettings.Port.ToString();

            // The transport is obtained from the factory and initialised before any handler is
            // attached, so no event can fire into this object before it is wired up.
            transport = TransportFactory.GetFactoryInstance(logger).GetTransport(settings);

            transport.Init(settings);

            // Printer replies reach this class only through these two events; all parsing happens
            // in OnReceivePacket, while OnReceiveChar merely logs a warning.
            transport.CharReceivedEvent += new CharReceivedEvent(OnReceiveChar);
            transport.PacketReceivedEvent += new PacketReceivedEvent(OnReceivePacket);
        }

        /// Current template name
        public string CurrentTemplate
        {
            get
            {
                // CurrentTemplate reads and writes properties.currentTemplate only; setting it
                // through this property does not touch persistantProperty or the XML file.
                return properties.currentTemplate;
            }
            set
            {
                properties.currentTemplate = value;
            }
        }

        /// <summary>
        /// Reader name
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        /// <summary>
        /// Reader identifier
        /// </summary>
        public string DeviceId
        {
            get
            {
                return deviceId;
            }
        }

        /// <summary>
        /// Reader mode
        /// </summary>
        public bool AsynchronousMode
        {
            get
            {
                return asynchronousMode;
            }
        }

        /// <summary>
        /// Whether printer is online 
        /// </summary>
        public bool Online
        {
            get
            {
                // Taking the same lock as the command methods means this getter waits while a
                // command is in progress, including any time that command spends blocked on a
                // printer reply.
                lock (this)
                {
                    return (transport != null) && transport.Online;
                }
            }
        }

        /// <summary>
        /// Open a connection.
        ///
        /// Assumes that already connected unless there is an exception.
        /// </summary>
        public void Open()
        {
            // Opening runs in three stages: open the transport, prove a printer is answering by
            // asking for its firmware version, then read the air protocol settings and the
            // persisted current template. Any failure closes the transport again.
            logger.Info("Open reader connection");
            bool success = false;
            lock (this)
            {
                try
                {
                    // A false result closes the transport and throws RfidProviderException; that
                    // type is not caught by the TransportException handler below, so it leaves
                    // Open unwrapped after the finally block has closed the transport once more.
                    success = transport.Open();
                    if (!success)
                    {
                        transport.Close();

                        throw new RfidProviderException("Opening the reader port failed.", "");
                    }

                    // Now we need to test for the port if we can not
                    // detect the printer.
                    try
                    {
                        // The firmware query is answered through enquiryEvent rather than
                        // callCompleteEvent; ProcessGetFirmwareResponse sets that event and, as a
                        // side effect, fills properties.firmware and deviceId, which the
                        // persistence step below depends on.
                        SendGetFirmwareVersionCommand();

                        //printer should send back the enquiry reply. If no enquiry reply is 
                        //received within the certain time a exception shud be thrown
                        if (!enquiryEvent.WaitOne(dataWaitTime, true))
                        {           
                            //Set the current command to unknown in case TryToConnect is continously called
                            currentPrinterCommand = ProviderCommand.Unknown;
                            // Before this error is logged, the command state is cleared so that a
                            // late firmware reply is discarded by the Unknown branch instead of
                            // setting enquiryEvent for a later Open attempt.
                            logger.Error("Setting connection to printer failed. No enquiry reply received.");
                            if (logger.CurrentLevel >= LogLevel.Trace)
                                logger.Info("Sending enquiry to printer failed.");

                            throw new ConnectionFailedException("Connected, but did not get enquiry reply back from printer", "");
                        }
                        
                        // Both air protocol queries refresh the cached protocol arrays; their
                        // returned error strings are ignored here, so a timeout on either one does
                        // not make Open fail.
                        SendGetSupportedAirProtocolCommand();
                        SendGetCurrentAirProtocolCommand();
                    }
                    catch (ConnectionFailedException)
                    {
                        // A ConnectionFailedException is rethrown unchanged so the general catch
                        // below does not wrap it a second time.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure during the handshake, such as a transport error while
                        // sending, is wrapped in ConnectionFailedException with the original as
                        // its inner exception.
                        throw new ConnectionFailedException("Setting connection to printer failed", ex, "");
                    }
                    success = true;

                    // opened is set only after the handshake has succeeded; Close depends on this
                    // flag to decide whether there is anything to close.
                    opened = true;
                }
                catch (TransportException e)
                {
                    // DeviceId may still be empty here when the failure happened before a firmware
                    // reply was parsed, so the message can show an empty identifier.
                    logger.Error("Printer " + DeviceId + "'s port could not be opened");
                    if (logger.CurrentLevel >= LogLevel.Trace)
                        logger.Info(e.StackTrace);

                    throw new ConnectionFailedException("Printer " + DeviceId + "'s port could not be opened", e, "");
                }
                finally
                {                    
                    //Set the current command to unknown in case TryToConnect is continously called
                    currentPrinterCommand = ProviderCommand.Unknown;
                    
                    // The finally block runs on every exit path, so both the command-state reset
                    // and the transport close on failure also apply to exceptions thrown from the
                    // nested handshake.
                    if (!success)
                    {
                        transport.Close();
                    }
                }

                // The order matters: DefaultPersistantProperty writes the file when it is absent,
                // and only then does RetrievePersistantProperty read it, because that method opens
                // the file with a StreamReader that throws when the file does not exist. With an
                // empty deviceId both steps skip the file and a fresh default object is used.
                DefaultPersistantProperty(persistantProperty);
                persistantProperty = RetrievePersistantProperty();
                // The template name loaded from the file is mirrored into properties so that
                // CurrentTemplate reflects the persisted value immediately after Open.
                properties.currentTemplate = persistantProperty.currentTemplate;
            }
        }

        /// <summary>
        /// True if device responds to status request
        /// </summary>
        /// <returns>true if alive, false otherwise</returns>
        public bool isConnectionAlive()
        {
            // Liveness is decided by the printer object, not by this class's transport state;
            // SendSetPropertyCommand uses this to refuse changes while the printer is unreachable.
            return printer.IsConnectionAlive();
        }

        /// <summary>
        /// Close the currently open connection
        /// </summary>
        public void Close()
        {
            lock (this)
            {
                // Closing a layer that was never opened, or closing it twice, throws the shared
                // connectionDownException instead of being ignored.
                if (transport != null && opened)
                {
                    transport.Close();
                    opened = false;
                }
                else
                {
                    throw ProviderConstants.connectionDownException;
                }
            }
        }

        /// <summary>
        /// Execute GetProperty command 
        /// </summary>
        /// <param name="command">Command received</param>
        /// <returns>GetPropertyResponse</returns>
        public object[] SendGetPropertyCommand(Command command)
        {
            // Property names are matched case-insensitively by upper-casing both sides. Most
            // answers come from the cached properties object without contacting the printer; only
            // the two air protocol properties trigger a fresh printer query. A name that matches
            // no branch leaves Response unset and still returns with no error.
            logger.Info("SendGetPropertyCommand called {0}", command);
            object[] ret = new object[2];
            lock (this)
            {
                try
                {
                    StringBuilder commandString = new StringBuilder();
                    GetPropertyCommand getCommand = (GetPropertyCommand)command;
                    String errorString = "";

                    //find command type 
                    if (getCommand.PropertyKey.PropertyName.ToUpper() == ("Vendor").ToUpper()) //getting vendor name
                    {
                        getCommand.Response = new GetPropertyResponse(
                          new EntityProperty(new PropertyKey("General", getCommand.PropertyKey.PropertyName), properties.vendor));
                    }
                    else if (getCommand.PropertyKey.PropertyName.ToUpper() == ("Name").ToUpper()) //getting printer name
                    {
                        getCommand.Response = new GetPropertyResponse(
                          new EntityProperty(new PropertyKey("General", getCommand.PropertyKey.PropertyName), properties.name));
                    }
                    else if (getCommand.PropertyKey.PropertyName.ToUpper() == ("Location").ToUpper()) // getting location
                    {
                        getCommand.Response = new GetPropertyResponse(
                          new EntityProperty(new PropertyKey("General", getCommand.PropertyKey.PropertyName), properties.location));
                    }
                    else if (getCommand.PropertyKey.PropertyName.ToUpper() == ("Description").ToUpper()) // getting description
                    {
                        getCommand.Response = new GetPropertyResponse(
                          new EntityProperty(new PropertyKey("General", getCommand.PropertyKey.PropertyName), properties.description));
                    }
                    else if (getCommand.PropertyKey.PropertyName.ToUpper() == ("Firmware version").ToUpper()) //getting firmware version
                    {
                        getCommand.Response = new GetPropertyResponse(
                          new EntityProperty(new PropertyKey("General", getCommand.PropertyKey.PropertyName), properties.firmware));
                    }
                    else if (getCommand.PropertyKey.PropertyName.ToUpper() == ("Air Protocols Supported").ToUpper()) //get air protocol supported
                    {
                        // If the query fails, errorString is non-empty, Response stays unset and
                        // the error is reported in ret[1] below.
                        errorString = SendGetSupportedAirProtocolCommand();
                        if (errorString == "")
                        {
                            getCommand.Response = new GetPropertyResponse(
                              new EntityProperty(new PropertyKey("RF", getCommand.PropertyKey.PropertyName), properties.airProtocolSupported));
                        }
                    }
                    else if (getCommand.PropertyKey.PropertyName.ToUpper() == ("Air Protocols In Use").ToUpper()) //get air protocol in use
                    {
                        // Same pattern as the supported-protocol query: the cache is refreshed
                        // from the printer first, and the response is built only when no error
                        // string came back.
                        errorString = SendGetCurrentAirProtocolCommand();
                        if (errorString == "")
                        {
                            getCommand.Response = new GetPropertyResponse(
                              new EntityProperty(new PropertyKey("RF", getCommand.PropertyKey.PropertyName), properties.airProtocolInUse));
                        }
                    }
                    else if (getCommand.PropertyKey.PropertyName.ToUpper() == ("Request Timeout").ToUpper()) //get request timeout
                    {
                        getCommand.Response = new GetPropertyResponse(
                          new EntityProperty(new PropertyKey("Command", getCommand.PropertyKey.PropertyName), properties.requestTimeout));
                    }
                    else if (getCommand.PropertyKey.PropertyName.ToUpper() == ("IP Address").ToUpper()) //get ip address
                    {
                        getCommand.Response = new GetPropertyResponse(
                          new EntityProperty(new PropertyKey("Network", getCommand.PropertyKey.PropertyName), properties.ipAddress));
                    }
                    else if (getCommand.PropertyKey.PropertyName.ToUpper() == ("Supported Transport Types").ToUpper()) //get supported transport type, always TCP
                    {
                        getCommand.Response = new GetPropertyResponse(
                          new EntityProperty(new PropertyKey("Network", getCommand.PropertyKey.PropertyName), properties.supportedConnType));
                    }
                    else if (getCommand.PropertyKey.PropertyName.ToUpper() == ("Command Port").ToUpper()) //get active command port 
                    {
                        getCommand.Response = new GetPropertyResponse(
                          new EntityProperty(new PropertyKey("Network", getCommand.PropertyKey.PropertyName), properties.commandPort));
                    }

                    // ret[0] always carries the command object and ret[1] carries either null or a
                    // CommandError; every public Send* method in this class returns this same
                    // two-element shape.
                    ret[0] = getCommand;

                    if (errorString == "")
                    {
                        ret[1] = null;
                    }
                    else
                    {
                        ret[1] = new CommandError(ErrorCode.UnknownError, errorString,
                            ErrorCode.UnknownError.Value.ToString());
                    }
                }
                catch (Exception e)
                {
                    logger.Error("Failed in sending set property command {0}", e);
                    throw;
                }
            }

            return ret;
        }

        /// <summary>
        /// Execute SetProperty command 
        /// </summary>
        /// <param name="command">Command received</param>
        /// <returns>SetPropertyResponse</returns>
        public object[] SendSetPropertyCommand(Command command)
        {
            // Property changes go through SetProperty, which knows a fixed set of names; names it
            // does not know are accepted and silently ignored, so the caller still gets a success
            // response.
            logger.Info("SendSetPropertyCommand called {0}", command);
            object[] ret = new object[2];
            lock (this)
            {
                try
                {
                    StringBuilder commandString = new StringBuilder();
                    SetPropertyCommand setCommand = (SetPropertyCommand)command;
                    String errorString = "";

                    // The connection is checked before anything is changed; when it is down, a
                    // ConnectionDown error is returned in ret[1] instead of an exception being
                    // thrown.
                    if (!isConnectionAlive())
                    {
                        ret[0] = setCommand;
                        ret[1] = new CommandError(ErrorCode.ConnectionDown, "Connection down", ErrorCode.ConnectionDown.Value.ToString());
                    }
                    else
                    {
                        // The value is converted with ToString before being applied, so a numeric
                        // request timeout arrives as text and is parsed again inside SetProperty,
                        // where a non-numeric value throws FormatException and is logged and
                        // rethrown below.
                        errorString = SetProperty(setCommand.Property.Key.PropertyName,
                            setCommand.Property.PropertyValue.ToString());

                        if (errorString != "")
                        {
                            ret[0] = setCommand;
                            ret[1] = new CommandError(ErrorCode.UnknownError, errorString,
                                ErrorCode.UnknownError.Value.ToString());
                        }
                        else
                        {
                            setCommand.Response = new SetPropertyResponse();
                            ret[0] = setCommand;
                            ret[1] = null;
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Error("Failed in sending set property command {0}", e);
                    throw;
                }
            }

            return ret;
        }

        /// <summary>
        /// Execute WriteTagData command 
        /// </summary>
        /// <param name="command">Command received</param>
        /// <returns>WriteTagDataResponse, error</returns>
        public object[] SendWriteTagDataCommand(Command command)
        {
            // Writing tag data is sent as a one-label print job whose body carries the tag data;
            // no reply is awaited and success is reported as soon as the bytes have been handed to
            // the transport.
            WriteTagDataCommand writeTagDataCommand = (WriteTagDataCommand)command;
            logger.Info("SendWriteTagDataCommand called {0}", writeTagDataCommand);
            object[] ret = new object[2];
            lock (this)
            {
                try
                {
                    StringBuilder commandString = new StringBuilder();

                    // The frame is ESC A, ESC IP0 followed by the tag data as ASCII, ESC Q1 for a
                    // quantity of one label, and ESC Z; for tag data "3000ABCD" the text between
                    // the escapes reads A, IP03000ABCD, Q1, Z.
                    commandString.Append((char)ProviderConstants.UTF8_ESC);
                    commandString.Append("A");

                    commandString.Append((char)ProviderConstants.UTF8_ESC);
                    commandString.Append("IP0");

                    commandString.Append(Encoding.ASCII.GetString(writeTagDataCommand.GetTagData()));

                    commandString.Append((char)ProviderConstants.UTF8_ESC);
                    commandString.Append("Q"); //Quantity
                    commandString.Append("1"); //1 label

                    commandString.Append((char)ProviderConstants.UTF8_ESC);
                    commandString.Append("Z");

                    // currentPrinterCommand is not changed here, so any reply is handled by
                    // whichever parser is active, which is normally the Unknown branch that
                    // discards it.
                    SendCommand(commandString.ToString());
                    logger.Info("command sent, no reponse is expected from the printer {0}", commandString.ToString());

                    ret[0] = writeTagDataCommand;
                    ret[1] = null;
                }
                catch (Exception e)
                {
                    logger.Error("Failed in sending write tag data command {0}", e);
                    throw;
                }
            }

            return ret;
        }

        /// <summary>
        /// Execute PrintTag command 
        /// </summary>
        /// <param name="command">Command received</param>
        /// <returns>PrintTagResponse, error</returns>
        public object[] SendPrintTagCommand(Command command)
        {
            // The cast inside this log call runs before the try block, so a command of the wrong
            // type throws InvalidCastException without passing through the error logging below.
            logger.Info("SendPrintTagCommand called {0}", command);
            logger.Info("Print count {0}", ((PrintTagCommand)command).Count.ToString());
            object[] ret = new object[2];
            lock (this)
            {
                try
                {
                    PrintTagCommand tagCommand = (PrintTagCommand)command;
                    // The tag id and tag data are only logged; they are not used to build anything
                    // in this method.
                    if (tagCommand.PrintLabel.GetTagId() != null)
                    {
                        logger.Info("Tag id : " + Encoding.ASCII.GetString(tagCommand.PrintLabel.GetTagId()));
                    }
                    else
                    {
                        logger.Info("tagCommand.PrintLabel.GetTagId() is null");
                    }

                    if (tagCommand.PrintLabel.GetTagData() != null)
                    {
                        logger.Info("Tad data : " + Encoding.ASCII.GetString(tagCommand.PrintLabel.GetTagData()));
                    }
                    else
                    {
                        logger.Info("tagCommand.PrintLabel.GetTagData() is null");
                    }

                    logger.Info("Text field and barcode field count : " + tagCommand.PrintLabel.TextFieldsAndBarcodes.Count);

                    #region Handle Field Increment

                    // When FieldIncrements is null, the validation loop is skipped and printing
                    // carries on with no increment checks.
                    if (tagCommand.FieldIncrements == null)
                    {
                        logger.Error("******** the fieldIncrement is null ***************");
                    }
                    else
                    {
                        foreach (KeyValuePair<string, FieldIncrementInfo> incField in tagCommand.FieldIncrements)
                        {
                            if (incField.Equals(null))
                            {
                                logger.Error("******** the incField is null ***************");
                            }

                            logger.Info("Increment field key : " + incField.Key);
                            logger.Info("Increment field value.startpos : " + incField.Value.StartPosition);
                            logger.Info("Increment field value.endpos : " + incField.Value.EndPosition);
                            logger.Info("Increment field value.increment : " + incField.Value.Increment);
                            logger.Info("Increment field value.incrementformat : " + incField.Value.IncrementFormat.ToString("G"));

                            // Validation stops at the first bad field and returns InvalidParameter
                            // before anything is sent; for example a field with StartPosition 5
                            // and EndPosition 3 is rejected, while equal positions are accepted.
                            if (incField.Value.StartPosition > incField.Value.EndPosition)
                            {
                                ret[0] = command;
                                ret[1] = new CommandError(ErrorCode.InvalidParameter,
                                    "Invalid increment start and end position. Start position must be <= end position",
                                    ErrorCode.InvalidParameter.Value.ToString());

                                return ret;
                            }
                        }
                    }
                    #endregion
                    
                    #region Get Template Format No
                    logger.Info("Check whether the current print template available '" + persistantProperty.currentTemplate + "'");
                    
                    // PrintTemplateNameExist asks the printer for its full list of template names,
                    // so an empty or stale current template name is caught here before any
                    // printing starts.
                    if (!PrintTemplateNameExist( persistantProperty.currentTemplate ))
                    {
                        logger.Info("Print template name not exist '" + persistantProperty.currentTemplate + "'");
                        ret[0] = command;
                        ret[1] = new CommandError(ErrorCode.UnknownError,
                                "No current print template",
                                ErrorCode.UnknownError.Value.ToString());

                        return ret;
                    }

                    // The return value of the standardization call is not examined; if it fails,
                    // standardizedCommand simply has no Response when it is passed on to
                    // BatchPrinting.
                    GetStandardizedPrintTemplateCommand standardizedCommand = new GetStandardizedPrintTemplateCommand(persistantProperty.currentTemplate);
                    SendGetStandardisePrintTemplateCommand(standardizedCommand);

                    //Get the current template format no
                    logger.Info("Get print template format no for template name '" + persistantProperty.currentTemplate + "'");
                    // The format number is read from a second fetch of the same template;
                    // GetTemplateFormatNo returns 0 when the template has no ESC YS, header.
                    int currentTemplFormatNo = GetTemplateFormatNo( persistantProperty.currentTemplate );
                    #endregion

                    // BatchPrinting receives this layer, the template format number and the parsed
                    // template fields, and performs the actual print sending.
                    BatchPrinting batchPrinting = new BatchPrinting(this,logger);
                    batchPrinting.PrintTag(tagCommand, currentTemplFormatNo, standardizedCommand);

                    tagCommand.Response = new PrintTagResponse();
                    ret[0] = tagCommand;
                    ret[1] = null;
                }
                catch (Exception e)
                {
                    logger.Error("Failed in sending print tag command {0}", e);
                    throw;
                }
                finally
                {
                    // sbplMode is forced back to true whatever happens, including the early
                    // validation returns, since finally runs on every exit from the try block.
                    sbplMode = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Execute GetTagData command 
        /// </summary>
        /// <param name="command">Command received</param>
        /// <returns>GetTagDataResponse, error</returns>
        public object[] SendGetTagDataCommand(Command command)
        {
            // Reading a tag is a request/reply command: the read frame is sent, and the reply is
            // parsed by ProcessGetTagDataResponse into readTagData before callCompleteEvent is
            // set.
            logger.Info("SendGetTagDataCommand called {0}", command);
            object[] ret = new object[2];
            lock (this)
            {
                try
                {
                    GetTagDataCommand tagCommand = (GetTagDataCommand)command;
                    StringBuilder commandString = new StringBuilder();

                    // The frame is ESC A, ESC IP1, ESC Z.
                    commandString.Append((char)ProviderConstants.UTF8_ESC);
                    commandString.Append("A");

                    commandString.Append((char)ProviderConstants.UTF8_ESC);
                    commandString.Append("IP1");

                    commandString.Append((char)ProviderConstants.UTF8_ESC);
                    commandString.Append("Z");

                    // readTagData is cleared before sending so that a value left over from an
                    // earlier read cannot be returned for this one.
                    readTagData = "";

                    // The command state must be set before SendCommand; otherwise a fast reply
                    // would be routed to the Unknown branch and discarded.
                    currentPrinterCommand = ProviderCommand.GetTagDataCommand;
                    SendCommand(commandString.ToString());

                    logger.Info("command sent, some reponse is expected from the printer {0}", commandString.ToString());

                    // A timeout is reported as TagNotFound rather than as a communication error,
                    // and the state is reset to Unknown so a late reply is discarded instead of
                    // setting the event for the next command.
                    if (!callCompleteEvent.WaitOne(dataWaitTime, true))
                    {
                        currentPrinterCommand = ProviderCommand.Unknown;
                        logger.Error("No response for GetTagDataCommand");
                        if (logger.CurrentLevel >= LogLevel.Trace)
                            logger.Info("No response for GetTagDataCommand");
                        ret[0] = tagCommand;
                        ret[1] = new CommandError(ErrorCode.TagNotFound,
                            "Tag not in field", ErrorCode.TagNotFound.Value.ToString());
                        return ret;
                    }
                    
                    // An empty readTagData means the parser saw the tag error marker, which is
                    // also reported as TagNotFound. The response holds the ASCII bytes of the hex
                    // text, so a reply "E200" yields the four bytes of 'E', '2', '0', '0'.
                    if (readTagData.Length > 0)
                    {
                        tagCommand.Response = new GetTagDataResponse(Encoding.ASCII.GetBytes(readTagData));
                        ret[0] = tagCommand;
                        ret[1] = null;
                    }
                    else
                    {
                        ret[0] = tagCommand;
                        ret[1] = new CommandError(ErrorCode.TagNotFound,
                            "Tag not in field", ErrorCode.TagNotFound.Value.ToString());
                    }
                }
                catch (Exception e)
                {
                    logger.Error("Failed in sending get tag data command {0}", e);
                    throw;
                }
            }

            return ret;
        }

        /// <summary>
        /// Execute ApplyPropertyProfile command 
        /// </summary>
        /// <param name="command">Command received</param>
        /// <returns>ApplyPropertyProfileResponse, error</returns>
        public object[] SendApplyPropertyProfileCommand(Command command)
        {
            // Every property in the profile is applied in turn through SetProperty, and error
            // strings are concatenated rather than stopping at the first failure.
            ApplyPropertyProfileCommand ppCommand = (ApplyPropertyProfileCommand)command;
            logger.Info("ApplyPropertyProfileCommand called {0}", ppCommand);
            object[] ret = new object[2];
            lock (this)
            {
                try
                {
                    String errorString = "";
                    foreach (KeyValuePair<PropertyKey, object> pair in ppCommand.PropertyProfile)
                    {
                        // Properties applied before a failing one are not rolled back, so an error
                        // result can still leave part of the profile in effect on the printer and
                        // in the cache.
                        errorString += SetProperty(pair.Key.PropertyName, pair.Value.ToString());
                    }

                    if (errorString != "")
                    {
                        ret[0] = ppCommand;
                        ret[1] = new CommandError(ErrorCode.UnknownError, errorString,
                            ErrorCode.UnknownError.Value.ToString());
                        return ret;
                    }

                    // The stored profile is replaced only when every property was applied without
                    // an error string.
                    currentProfile = ppCommand.PropertyProfile;
                    ppCommand.Response = new ApplyPropertyProfileResponse();
                    ret[0] = ppCommand;
                    ret[1] = null;
                }
                catch (Exception e)
                {
                    logger.Error("Failed in applying property profile command {0}", e);
                    throw;
                }
            }

            return ret;
        }

        /// <summary>
        /// Execute GetCurrentPropertyProfile command 
        /// </summary>
        /// <param name="command">Command received</param>
        /// <returns>GetCurrentPropertyProfileResponse, error</returns>
        public object[] SendGetCurrentPropertyProfileCommand(Command command)
        {
            GetCurrentPropertyProfileCommand ppCommand = (GetCurrentPropertyProfileCommand)command;
            logger.Info("GetCurrentPropertyProfileCommand called {0}", ppCommand);
            object[] ret = new object[2];
            lock (this)
            {
                try
                {
                    // The profile is rebuilt from cached values on each call;
                    // GetCurrentPropertyProfile does not query the printer.
                    currentProfile = GetCurrentPropertyProfile();
                    ret[0] = ppCommand;
                    ppCommand.Response = new GetCurrentPropertyProfileResponse(currentProfile);
                    ret[1] = null;
                }
                catch (Exception e)
                {
                    logger.Error("Failed in getting current property profile command {0}", e);
                    throw;
                }
            }

            return ret;
        }

        /// <summary>
        /// Execute invoke VendorDefinedCommand command 
        /// </summary>
        /// <param name="command">Command received</param>
        /// <returns>VendorDefinedResponse, error</returns>
        public object[] SendVendorDefinedCommand(Command command)
        {
            // Vendor-defined commands fall into three groups: ones that append printer commands to
            // cmdBuffer for a later send, ones that replace the buffer and send at once, and
            // queries that only fill the response. isSend records whether the buffer is sent at
            // the end.
            VendorDefinedCommand vdCommand = (VendorDefinedCommand)command;
            logger.Info("SendVendorDefinedCommand called {0}", vdCommand);
            bool isSend = false;
            object[] ret = new object[2];
            lock (this)
            {
                try
                {
                    // Parameters are checked by the verifier before anything else; a non-blank
                    // error string returns error code 0x40000001 and leaves cmdBuffer untouched.
                    String errorString = cmdVerifier.VerifyCommandParameters(vdCommand.Name,
                        vdCommand.VendorDefinedParameters);

                    if (errorString.Trim().Length > 0)
                    {
                        ret[0] = vdCommand;
                        ErrorCode errorCode = new ErrorCode(0x40000001, "Error in processing vendor defined command");
                        ret[1] = new CommandError(errorCode, errorString, errorCode.Value.ToString());
                        return ret;
                    }

                    //create the response
                    vdCommand.Response = new VendorDefinedResponse("SATO", new VendorSpecificInformation());

                    // Names are compared upper-cased, so matching is case-insensitive. A name that
                    // matches none of the branches sends nothing and still returns success with
                    // the default response created just above.
                    if (vdCommand.Name.ToUpper() == "SET_PRINT_QTY")
                    {
                        String cmdStr = cmdHelper.DeriveSetPrintQtyCommand(vdCommand.VendorDefinedParameters);
                        // SET_PRINT_QTY only appends; the quantity reaches the printer when a
                        // later command such as PRINT sends the buffer.
                        cmdBuffer.Append(cmdStr);
                    }
                    else if (vdCommand.Name.ToUpper() == "GET_PRINTER_STATUS")
                    {
                        // The printer status text has the form "xx-description" built by
                        // DecodeStatus, or "99-Response timeout" when the printer did not answer.
                        string statusStr = SendGetPrinterStatusCommand();

                        vdCommand.Response = new VendorDefinedResponse("PRINTER_STATUS", new VendorSpecificInformation());
                        logger.Info("Printer status = " + statusStr, vdCommand.Response);
                        vdCommand.Response.VendorDefinedReplies = new VendorSpecificInformation();
                        vdCommand.Response.VendorDefinedReplies.Add("PRINTER_STATUS", statusStr);
                    }
                    else if (vdCommand.Name.ToUpper() == "SND_SBPL_CMD")
                    {
                        // SND_SBPL_CMD discards anything accumulated so far and sends only the
                        // command derived from its own parameters.
                        cmdBuffer = new StringBuilder();
                        cmdBuffer.Append(cmdHelper.DeriveSndSbplCommand(vdCommand.VendorDefinedParameters));

                        isSend = true;
                    }
                    else if (vdCommand.Name.ToUpper() == "CLR_CMD_BUFF")
                    {
                        cmdBuffer = new StringBuilder();
                    }
                    else if (vdCommand.Name.ToUpper() == "GET_CMD_BUFF")
                    {
                        vdCommand.Response = new VendorDefinedResponse("COMMAND_BUFFER",
                            new VendorSpecificInformation());
                        vdCommand.Response.VendorDefinedReplies = new VendorSpecificInformation();
                        // The buffer is returned with each escape character shown as the text
                        // "[ESC]", the reverse of the substitution done just before sending.
                        vdCommand.Response.VendorDefinedReplies.Add("COMMAND_BUFFER", cmdBuffer.ToString().Replace(((char)ProviderConstants.UTF8_ESC).ToString(), "[ESC]"));
                    }
                    else if (vdCommand.Name.ToUpper() == "PRINT")
                    {
                        // PRINT adds nothing itself; it only marks the accumulated buffer for
                        // sending.
                        isSend = true;
                    }
                    else if (vdCommand.Name.ToUpper() == "VENDOR_COMMAND_HELP")
                    {
                        // Help text is looked up by the single parameter value given with the
                        // command.
                        string helpString = cmdVerifier.GetCommandHelp(cmdHelper.GetSingleParamValue(vdCommand.VendorDefinedParameters));
                        vdCommand.Response = new VendorDefinedResponse("VENDOR_COMMAND_HELP", new VendorSpecificInformation());
                        vdCommand.Response.VendorDefinedReplies = new VendorSpecificInformation();
                        vdCommand.Response.VendorDefinedReplies.Add("VENDOR_COMMAND_HELP", helpString);
                    }
                    else if (vdCommand.Name.ToUpper() == "VENDOR_COMMAND_LIST")
                    {
                        Hashtable commandList = cmdVerifier.GetCommandList();
                        vdCommand.Response = new VendorDefinedResponse("SATO", new VendorSpecificInformation());
                        vdCommand.Response.VendorDefinedReplies = new VendorSpecificInformation();
                        // Every entry of the verifier's command list becomes one reply, keyed by
                        // command name.
                        foreach (string cmdName in commandList.Keys)
                        {
                            vdCommand.Response.VendorDefinedReplies.Add(cmdName, commandList[cmdName].ToString());
                        }
                    }
                    else if (vdCommand.Name.ToUpper() == "ADD_BARCODE")
                    {
                        // This and the following ADD_* branches up to ADD_KANJI_TEXT all append
                        // their derived command to the buffer without sending, so a label can be
                        // assembled over many calls and sent later with PRINT.
                        String cmdStr = cmdHelper.DeriveAddBarcodeCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer.Append(cmdStr);
                    }
                    else if (vdCommand.Name.ToUpper() == "ADD_EAN128_BARCODE")
                    {
                        String cmdStr = cmdHelper.DeriveAddEAN128BarcodeCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer.Append(cmdStr);
                    }
                    else if (vdCommand.Name.ToUpper() == "ADD_CODE93_BARCODE")
                    {
                        String cmdStr = cmdHelper.DeriveAddCODE93BarcodeCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer.Append(cmdStr);
                    }
                    else if (vdCommand.Name.ToUpper() == "ADD_CODE128_BARCODE")
                    {
                        String cmdStr = cmdHelper.DeriveAddCODE128BarcodeCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer.Append(cmdStr);
                    }
                    else if (vdCommand.Name.ToUpper() == "ADD_BOOKLAND_BARCODE")
                    {
                        String cmdStr = cmdHelper.DeriveAddBooklandBarcodeCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer.Append(cmdStr);
                    }
                    else if (vdCommand.Name.ToUpper() == "ADD_POSTNET_BARCODE")
                    {
                        String cmdStr = cmdHelper.DeriveAddPostnetBarcodeCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer.Append(cmdStr);
                    }
                    else if (vdCommand.Name.ToUpper() == "ADD_QR_BARCODE")
                    {
                        String cmdStr = cmdHelper.DeriveAddQRBarcodeCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer.Append(cmdStr);
                    }
                    else if (vdCommand.Name.ToUpper() == "ADD_MAXI_BARCODE")
                    {
                        String cmdStr = cmdHelper.DeriveAddMaxiBarcodeCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer.Append(cmdStr);
                    }
                    else if (vdCommand.Name.ToUpper() == "ADD_PDF417_BARCODE")
                    {
                        String cmdStr = cmdHelper.DeriveAddPDF417BarcodeCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer.Append(cmdStr);
                    }
                    else if (vdCommand.Name.ToUpper() == "ADD_DATA_MATRIX_BARCODE")
                    {
                        String cmdStr = cmdHelper.DeriveAddDataMatrixBarcodeCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer.Append(cmdStr);
                    }
                    else if (vdCommand.Name.ToUpper() == "ADD_TEXT")
                    {
                        String cmdStr = cmdHelper.DeriveAddTextCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer.Append(cmdStr);
                    }
                    else if (vdCommand.Name.ToUpper() == "ADD_OUTLINE_TEXT")
                    {
                        String cmdStr = cmdHelper.DeriveAddOutlineTextCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer.Append(cmdStr);
                    }
                    else if (vdCommand.Name.ToUpper() == "ADD_CG_TEXT")
                    {
                        String cmdStr = cmdHelper.DeriveAddCGTextCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer.Append(cmdStr);
                    }
                    else if (vdCommand.Name.ToUpper() == "ADD_KANJI_TEXT")
                    {
                        String cmdStr = cmdHelper.DeriveAddKanjiTextCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer.Append(cmdStr);
                    }
                    else if (vdCommand.Name.ToUpper() == "MEM_CARD_DEFAULT")
                    {
                        // MEM_CARD_DEFAULT and the two memory card commands after it replace the
                        // buffer and send immediately, so any commands appended earlier are lost
                        // rather than sent with them.
                        String cmdStr = cmdHelper.DeriveMemCardDefaultCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer = new StringBuilder();
                        cmdBuffer.Append(cmdStr);

                        isSend = true;
                    }
                    else if (vdCommand.Name.ToUpper() == "PRINT_MEM_CARD_STATUS")
                    {
                        String cmdStr = cmdHelper.DerivePrintMemCardStautsCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer = new StringBuilder();
                        cmdBuffer.Append(cmdStr);

                        isSend = true;
                    }
                    else if (vdCommand.Name.ToUpper() == "CLEAR_MEM_CARD_CONTENT")
                    {
                        String cmdStr = cmdHelper.DeriveClearMemCardContentCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer = new StringBuilder();
                        cmdBuffer.Append(cmdStr);

                        isSend = true;
                    }
                    else if (vdCommand.Name.ToUpper() == "FORM_OVERLAY_REGISTER")
                    {
                        // The overlay register and recall commands append, so they become part of
                        // the next label sent from the buffer.
                        String cmdStr = cmdHelper.DeriveRegisterOverlayCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer.Append(cmdStr);
                    }
                    else if (vdCommand.Name.ToUpper() == "FORM_OVERLAY_RECALL")
                    {
                        String cmdStr = cmdHelper.DeriveRecallOverlayCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer.Append(cmdStr);
                    }
                    else if (vdCommand.Name.ToUpper() == "FORMAT_RECALL")
                    {
                        // FORMAT_RECALL replaces the buffer and sends at once, unlike the overlay
                        // commands just above.
                        String cmdStr = cmdHelper.DeriveRecallFormatCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer = new StringBuilder();
                        cmdBuffer.Append(cmdStr);

                        isSend = true;
                    }
                    else if (vdCommand.Name.ToUpper() == "CALENDAR_SETTING")
                    {
                        // CALENDAR_SETTING is sent at once on a fresh buffer, while CALENDAR_PRINT
                        // below only appends to the label being built.
                        String cmdStr = cmdHelper.DeriveCalendarSettingCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer = new StringBuilder();
                        cmdBuffer.Append(cmdStr);

                        isSend = true;
                    }
                    else if (vdCommand.Name.ToUpper() == "CALENDAR_PRINT")
                    {
                        String cmdStr = cmdHelper.DeriveCalendarPrintCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer.Append(cmdStr);
                    }
                    else if (vdCommand.Name.ToUpper() == "ADD_SEQUENTIAL_NUMBER")
                    {
                        // Sequential numbers, rulers and frames, and recalled graphics all append
                        // to the current label buffer.
                        String cmdStr = cmdHelper.DeriveAddSequentialNoCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer.Append(cmdStr);
                    }
                    else if (vdCommand.Name.ToUpper() == "RULER_AND_FRAME_PRINT")
                    {
                        String cmdStr = cmdHelper.DeriveRulerAndFramePrintCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer.Append(cmdStr);
                    }
                    else if (vdCommand.Name.ToUpper() == "RECALL_GRAPHIC")
                    {
                        String cmdStr = cmdHelper.DeriveRecallGraphicCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer.Append(cmdStr);
                    }
                    else if (vdCommand.Name.ToUpper() == "ADD_RFID_TAG")
                    {
                        String cmdStr = cmdHelper.DeriveAddRFIDTagCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer.Append(cmdStr);
                    }
                    else if (vdCommand.Name.ToUpper() == "ADD_GEN2_RFID_TAG")
                    {
                        // Only the Gen2 tag branch catches derivation failures itself, returning
                        // error code 0x40000002 with the exception message and leaving the buffer
                        // as it was; the other branches let such exceptions reach the outer catch,
                        // which logs and rethrows.
                        try
                        {
                            String cmdStr = cmdHelper.DeriveAddGen2RFIDTagCommand(vdCommand.VendorDefinedParameters);
                            cmdBuffer.Append(cmdStr);
                        }
                        catch (Exception ex)
                        {
                            ret[0] = vdCommand;
                            ErrorCode errorCode = new ErrorCode(0x40000002, "Error in processing vendor defined command");
                            ret[1] = new CommandError(errorCode, ex.Message, errorCode.Value.ToString());
                            return ret;
                        }
                    }
                    else if (vdCommand.Name.ToUpper() == "GET_MODULE_STATUS")
                    {
                        // The reply values come from rfidProps as last filled by the module status
                        // parser; on a timeout that parser does not run, so the previous values
                        // are returned and the timeout text is only logged.
                        string statusStr = SendGetModuleStatusCommand();

                        vdCommand.Response = new VendorDefinedResponse(vdCommand.Name, new VendorSpecificInformation());
                        logger.Info("Module status = " + statusStr, vdCommand.Response);
                        vdCommand.Response.VendorDefinedReplies = new VendorSpecificInformation();
                        vdCommand.Response.VendorDefinedReplies.Add("RFID_MODULE_FW_VERSION", rfidProps.firmwareVersion);
                        vdCommand.Response.VendorDefinedReplies.Add("RFID_MODULE_SW_SERIAL_NO", rfidProps.swSerialNo);
                        vdCommand.Response.VendorDefinedReplies.Add("RFID_MODULE_FPGA_VERSION", rfidProps.fpgaVersion);
                        vdCommand.Response.VendorDefinedReplies.Add("RFID_MODULE_DSP_VERSION", rfidProps.dspVersion);
                        vdCommand.Response.VendorDefinedReplies.Add("RFID_MODULE_OUTPUT_POWER", rfidProps.outputPower);
                        vdCommand.Response.VendorDefinedReplies.Add("RFID_MODULE_INTERNAL_RETRY", rfidProps.internalRetry);
                    }
                    else if (vdCommand.Name.ToUpper() == "SET_ANTENNA_OUTPUT_POWER")
                    {
                        // Antenna power, RFID configuration, label size and memory area
                        // enlargement are each sent at once on a fresh buffer.
                        String cmdStr = cmdHelper.DeriveSetAntennaOutputPowerCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer = new StringBuilder();
                        cmdBuffer.Append(cmdStr);

                        isSend = true;
                    }
                    else if (vdCommand.Name.ToUpper() == "RFID_CONFIGURATION")
                    {
                        String cmdStr = cmdHelper.DeriveRfidConfigurationCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer = new StringBuilder();
                        cmdBuffer.Append(cmdStr);

                        isSend = true;
                    }
                    else if (vdCommand.Name.ToUpper() == "ADD_EPC_TRADEMARK")
                    {
                        // The EPC trademark and the read-and-print start and end markers append to
                        // the buffer like the ADD_* commands.
                        String cmdStr = cmdHelper.DeriveAddEPCTrademarkCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer.Append(cmdStr);
                    }
                    else if (vdCommand.Name.ToUpper() == "START_READ_TAG_DATA_AND_PRINT")
                    {
                        String cmdStr = cmdHelper.DeriveStartReadTagDataAndPrintCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer.Append(cmdStr);
                    }
                    else if (vdCommand.Name.ToUpper() == "END_READ_TAG_DATA_AND_PRINT")
                    {
                        String cmdStr = cmdHelper.DeriveEndReadTagDataAndPrintCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer.Append(cmdStr);
                    }
                    else if (vdCommand.Name.ToUpper() == "SET_LABEL_SIZE")
                    {
                        String cmdStr = cmdHelper.DeriveSetLabelSizeCommand(vdCommand.VendorDefinedParameters);
                        logger.Info("Set label size command : " + cmdStr);
                        cmdBuffer = new StringBuilder();
                        cmdBuffer.Append(cmdStr);

                        isSend = true;
                    }
                    else if (vdCommand.Name.ToUpper() == "MEM_AREA_ENLARGE")
                    {
                        String cmdStr = cmdHelper.DeriveMemoryAreaEnlargeCommand(vdCommand.VendorDefinedParameters);
                        cmdBuffer = new StringBuilder();
                        cmdBuffer.Append(cmdStr);

                        isSend = true;
                    }
                    else if (vdCommand.Name.ToUpper() == "SET_SWITCH_MODE_DELAY")
                    {
                        string delayValue = cmdHelper.GetSingleParamValue(vdCommand.VendorDefinedParameters);
                        // Int32.Parse throws FormatException for a non-numeric value, which
                        // reaches the outer catch and is logged and rethrown.
                        switchModeDelay = Int32.Parse(delayValue);
                    }
                    else if (vdCommand.Name.ToUpper() == "SET_XML_PRINTER")
                    {
                        string xmlPrinterValue = cmdHelper.GetSingleParamValue(vdCommand.VendorDefinedParameters);
                        // Only the exact value "1" turns the flag on; any other value, including
                        // "true", turns it off.
                        xmlPrinter = xmlPrinterValue == "1" ? true : false;
                    }

                    if (isSend)
                    {
                        // The buffer is copied and cleared before sending, so its content is gone
                        // even if the send below throws.
                        StringBuilder commandBuilder = new StringBuilder();
                        commandBuilder.Append(cmdBuffer.ToString());
                        cmdBuffer = new StringBuilder();

                        // Callers may write the text "[ESC]" in their parameters; it is turned
                        // into the real escape character here before framing.
                        string tempCmdStr = commandBuilder.ToString().Replace("[ESC]", new String(CommandConstants.ESC,1));

                        commandBuilder = new StringBuilder();
                        StringBuilder cmdPattern1 = new StringBuilder();
                        cmdPattern1.Append((char)ProviderConstants.UTF8_ESC);
                        cmdPattern1.Append('A');
                        cmdPattern1.Append((char)ProviderConstants.UTF8_ESC);

                        // A leading ESC A is added only when the text contains no ESC A followed
                        // by another escape anywhere. For example, a buffer holding ESC H0100 ESC
                        // V0050 ESC XMABC gets ESC A in front and ESC Z at the end, while a buffer
                        // that already contains both is sent unchanged.
                        if (tempCmdStr.IndexOf(cmdPattern1.ToString()) < 0)
                        {
                            //first command
                            commandBuilder.Append((char)ProviderConstants.UTF8_ESC);
                            commandBuilder.Append('A');
                        }

                        commandBuilder.Append(tempCmdStr);

                        //last command
                        StringBuilder cmdPattern2 = new StringBuilder();
                        cmdPattern2.Append((char)ProviderConstants.UTF8_ESC);
                        cmdPattern2.Append('Z');

                        // The trailing ESC Z is added only when none appears anywhere in the text.
                        if (tempCmdStr.IndexOf(cmdPattern2.ToString()) < 0)
                        {
                            commandBuilder.Append(cmdPattern2.ToString());
                        }

                        tempCmdStr = commandBuilder.ToString();

                        // No reply is awaited and the command state is not changed, so any answer
                        // to a vendor command is handled by whichever parser is active, normally
                        // the Unknown branch that discards it.
                        SendCommand(tempCmdStr);
                        logger.Info("command sent, no reponse is expected from the printer {0}",
                            tempCmdStr);
                    }
                    else
                    {
                        logger.Info("no command need to be sent");
                    }

                    ret[0] = vdCommand;
                    ret[1] = null;
                }
                catch (Exception e)
                {
                    logger.Error("Failed in sending vendor defined command {0}", e);
                    throw;
                }
            }

            return ret;
        }

        /// <summary>
        /// Execute upgradeFirmware command 
        /// </summary>
        /// <param name="command">Command received</param>
        /// <returns>UpgradeFirmwareResponse, error</returns>        
        public object[] SendUpgradeFirmwareCommand(Command command)
        {
            // A firmware upgrade sends a download command, then an enable message followed by the
            // boot file, then three stages that each send the enable message, wait for a reply,
            // and stream one file in 1024-character chunks before waiting for the printer's reply.
            // Progress notifications are raised through the printer object, and the printer is
            // rebooted at the end.
            UpgradeFirmwareCommand upgradeFirmwareCommand = (UpgradeFirmwareCommand)command;
            logger.Info("UpgradeFirmwareCommand called {0}", upgradeFirmwareCommand);
            object[] ret = new object[2];
            lock (this)
            {
                try
                {
                    StringBuilder commandString = new StringBuilder();

                    String errorString = "";

                    FirmwareUpgradeProgressEvent progressEvent = null;
                    
                    String bootContentPath = "";
                    String rup1ContentPath = "";
                    String rup2ContentPath = "";
                    String rup3ContentPath = "";

                    // Each of the four files is found by a wildcard pattern in the upgrade folder,
                    // and the first match returned by Directory.GetFiles is used. Each missing
                    // file overwrites errorString, so only the last missing pattern is reported,
                    // but any missing file stops the upgrade before anything is sent.
                    if (Directory.GetFiles(upgradeFirmwareCommand.FirmwareUpgradePath, "*BOOT.RPU").Length == 0)
                    {
                        errorString = "One of the firmware upgrade file is missing '" +
                            System.IO.Path.Combine(upgradeFirmwareCommand.FirmwareUpgradePath, "*BOOT.RPU") + "'";
                        logger.Info(errorString);
                    }
                    else
                    {
                         bootContentPath = Directory.GetFiles(upgradeFirmwareCommand.FirmwareUpgradePath, "*BOOT.RPU")[0];
                    }

                    if (Directory.GetFiles(upgradeFirmwareCommand.FirmwareUpgradePath, "*1.RPU").Length == 0)
                    {
                        errorString = "One of the firmware upgrade file is missing '" +
                            System.IO.Path.Combine(upgradeFirmwareCommand.FirmwareUpgradePath, "*1.RPU") + "'";
                        logger.Info(errorString);
                    }
                    else
                    {
                         rup1ContentPath = Directory.GetFiles(upgradeFirmwareCommand.FirmwareUpgradePath, "*1.RPU")[0];
                    }

                    if (Directory.GetFiles(upgradeFirmwareCommand.FirmwareUpgradePath, "*2.RPU").Length == 0)
                    {
                        errorString = "One of the firmware upgrade file is missing '" +
                            System.IO.Path.Combine(upgradeFirmwareCommand.FirmwareUpgradePath, "*2.RPU") + "'";
                        logger.Info(errorString);
                    }
                    else
                    {
                         rup2ContentPath = Directory.GetFiles(upgradeFirmwareCommand.FirmwareUpgradePath, "*2.RPU")[0];
                    }

                    if (Directory.GetFiles(upgradeFirmwareCommand.FirmwareUpgradePath, "*3.RPU").Length == 0)
                    {
                        errorString = "One of the firmware upgrade file is missing '" +
                            System.IO.Path.Combine(upgradeFirmwareCommand.FirmwareUpgradePath, "*3.RPU") + "'";
                        logger.Info(errorString);
                    }
                    else
                    {
                         rup3ContentPath = Directory.GetFiles(upgradeFirmwareCommand.FirmwareUpgradePath, "*3.RPU")[0];
                    }

                    // Nothing has been sent to the printer at this point, so returning the error
                    // here leaves the printer untouched.
                    if (errorString.Length > 0)
                    {
                        ret[0] = upgradeFirmwareCommand;
                        ret[1] = new CommandError(ErrorCode.UnknownError, errorString,
                            ErrorCode.UnknownError.Value.ToString());
                        return ret;
                    }

                    // Derive firmware upgrade command
                    commandString.Append(CommandConstants.EOT);
                    // The enable message is EOT followed by "1"; it is reused before the boot
                    // content and again before each of the three stages.
                    commandString.Append("1");
                    String enableMsg = commandString.ToString();

                    // All four files are read completely as text before any command is sent, so a
                    // read failure aborts the upgrade while the printer is still untouched.
                    String bootMsg = GetFileContent(bootContentPath);
                    String rup1Msg = GetFileContent(rup1ContentPath);
                    String rup2Msg = GetFileContent(rup2ContentPath);
                    String rup3Msg = GetFileContent(rup3ContentPath);
                    
                    commandString = new StringBuilder();
                    commandString.Append((char)ProviderConstants.UTF8_ESC);
                    commandString.Append("A");
                    commandString.Append((char)ProviderConstants.UTF8_ESC);
                    commandString.Append("DL");
                    commandString.Append((char)ProviderConstants.UTF8_ESC);
                    commandString.Append("Z");

                    // The state is set before the download command is sent so that any framed
                    // reply is parsed by ProcessUpgradeFirmwareResponse; no wait follows this
                    // send.
                    currentPrinterCommand = ProviderCommand.UpgradeFirwareVersion_SendEOT;
                    
                    SendCommand(commandString.ToString());
                    logger.Info("command sent, no reponse is expected from the printer {0}",
                        commandString.ToString());

                    
                    //raise event to notify starting of upgrade process
                    progressEvent = new FirmwareUpgradeProgressEvent(EventLevel.Normal, "Start of firmware update", 0);

                    // The first notification reports progress 0 before any firmware byte has been
                    // sent.
                    handleAsynchronousFirmwareUpdate(progressEvent);

                    int currentStage = 1;
                    // The total counts characters of all four files and drives the progress
                    // fraction. Because the boot length is added to bytesSent before the first
                    // chunk event, the first fraction already includes it: with a 1000-character
                    // boot file and a 10000-character total, the first 1024-character chunk
                    // reports (1000 + 1024) / 10000 = 0.2024.
                    int totalByteSent = bootMsg.Length + rup1Msg.Length + rup2Msg.Length + rup3Msg.Length;
                    int bytesSent = 0;

                    // Execute firmware upgrade
                    // Delay first downloading for 0.1 ~ 1.0 sec
                    delay(100, 100);
                    // The preceding delay(100, 100) sleeps once for 100 ms. The enable message
                    // must be acknowledged within dataWaitTime before the boot content is sent.
                    SendCommand(enableMsg);

                    //wait till HH accepts download command                    
                    if (!callCompleteEvent.WaitOne(dataWaitTime, true))
                    {
                        
                        currentPrinterCommand = ProviderCommand.Unknown;

                        errorString = "No response for UpgradeFirmwareCommand after sending EOT command";
                        logger.Info(errorString);

                        ret[0] = upgradeFirmwareCommand;
                        ret[1] = new CommandError(ErrorCode.UnknownError, errorString,
                            ErrorCode.UnknownError.Value.ToString());
                        return ret;
                    }

                    //send only boot content
                    SendCommand(bootMsg);
                    // The boot content is sent in one piece, without chunking and without waiting
                    // for a reply.
                    bytesSent += bootMsg.Length;

                    // The three stages use the same sequence with files 1, 2 and 3 in turn; a
                    // timeout at any step returns an error naming that step and skips the reboot.
                    for (; currentStage <= 3; currentStage++)
                    {
                        String stageMsg = "";

                        if (currentStage == 1)
                        {
                            stageMsg = rup1Msg;
                        }
                        if (currentStage == 2)
                        {
                            stageMsg = rup2Msg;
                        }
                        if (currentStage == 3)
                        {
                            stageMsg = rup3Msg;
                        }
                        // Delay stages downloading for 0.1 ~ 1.0 sec
                        delay(100, 100);
                        // Enable DOWNLOAD mode
                        currentPrinterCommand = ProviderCommand.UpgradeFirwareVersion_SendEOT;
                        // The state is switched back to the enable step before sending, so the
                        // reply is parsed as an STX…ETX frame rather than as an ACK/NAK for
                        // firmware content.
                        SendCommand(enableMsg);
                        logger.Info("command sent, some reponse is expected from the printer {0}",
                            commandString.ToString());

                        // Stage waits use a fixed 8000 ms rather than the configurable
                        // dataWaitTime.
                        if (!callCompleteEvent.WaitOne(8000, true))
                        {

                            currentPrinterCommand = ProviderCommand.Unknown;

                            errorString = "No response for UpgradeFirmwareCommand after sending EOT command";
                            logger.Info(errorString);

                            ret[0] = upgradeFirmwareCommand;
                            ret[1] = new CommandError(ErrorCode.UnknownError, errorString,
                                ErrorCode.UnknownError.Value.ToString());
                            return ret;
                        }

                        // Delay starting to send firmware contents for 0.1 ~ 1.0 sec
                        delay(100, 100);

                        
                        // Send firmware contents (Max: 1024 bytes per each time)
                        currentPrinterCommand = ProviderCommand.UpgradeFirwareVersion_SendFirmwareContent;
                        // Each pass sends at most 1024 characters and raises a progress event; a
                        // 2500-character stage goes out as 1024, 1024 and 452 characters. An empty
                        // file skips the loop, so no progress event is raised and the total is
                        // never used as a divisor.
                        while (stageMsg.Length > 0)
                        {
                            String tempMsg = stageMsg.Substring(0, Math.Min(1024, stageMsg.Length));
                            SendCommand(tempMsg);
                            if (stageMsg.Length > tempMsg.Length)
                                stageMsg = stageMsg.Substring(tempMsg.Length);
                            else
                                stageMsg = "";

                            // Notify upgrade process
                            bytesSent += tempMsg.Length;

                            raiseFirmwareUpdateProgressEvent(totalByteSent, bytesSent);
                        }
                        SendCommand(stageMsg);

                        // The content reply is awaited for 8000 ms; a NAK makes the parser return
                        // without setting the event, so the stage ends here as a timeout that
                        // names the stage number.
                        if (!callCompleteEvent.WaitOne(8000, true))
                        {

                            currentPrinterCommand = ProviderCommand.Unknown;

                            errorString = "No response for UpgradeFirmwareCommand after sending RUP " + currentStage.ToString() + " content";
                            logger.Info(errorString);

                            ret[0] = upgradeFirmwareCommand;
                            ret[1] = new CommandError(ErrorCode.UnknownError, errorString,
                                ErrorCode.UnknownError.Value.ToString());
                            return ret;
                        }
                    }

                    // Wait until finished firmware downlndng
                    delay(100, 100);
                    
                    // The reboot is sent only after all three stages have been acknowledged; its
                    // error string becomes the command's error.
                    errorString = RebootPrinter();

                    if (errorString.Length > 0)
                    {
                        ret[0] = upgradeFirmwareCommand;
                        ret[1] = new CommandError(ErrorCode.UnknownError, errorString,
                            ErrorCode.UnknownError.Value.ToString());
                        return ret;
                    }

                    upgradeFirmwareCommand.Response = new UpgradeFirmwareResponse();
                    ret[0] = upgradeFirmwareCommand;
                    ret[1] = null;
                }
                catch (Exception e)
                {
                    logger.Error("Failed in sending upgrade firmware command {0}", e);
                    throw;
                }
                finally
                {
                    // The state is reset on every exit so that bytes arriving after the upgrade
                    // are discarded.
                    currentPrinterCommand = ProviderCommand.Unknown;
                }
            }

            return ret;
        }

        /// <summary>
        /// Execute GetCurrentPrintTemplateNameCommand command 
        /// </summary>
        /// <param name="command">Command received</param>
        /// <returns>GetCurrentPrintTemplateNameResponse, error</returns>
        public object[] SendGetCurrentPrintTemplateNameCommand(Command command)
        {
            // The current template name is held locally, not asked of the printer; the printer is
            // only asked which templates exist, and the name is cleared when it is not among them.
            logger.Info("SendGetCurrentPrintTemplateName called {0}", command);
            object[] ret = new object[2];
            lock (this)
            {
                try
                {
                    GetCurrentPrintTemplateNameCommand getCommand = (GetCurrentPrintTemplateNameCommand)command;
                    StringBuilder commandString = new StringBuilder();
                    
                    // PrintTemplateCount and PrintTemplateNameExist each send a template list
                    // request, so this method makes two round trips to the printer.
                    int templateQty = PrintTemplateCount();
                    
                    if (templateQty > 0)
                    {
                        if (PrintTemplateNameExist(persistantProperty.currentTemplate))
                        {
                            logger.Info("Print template found. Template name : " + persistantProperty.currentTemplate);
                        }
                        else
                        {
                            logger.Info("Print template not found. Template name : " + persistantProperty.currentTemplate);
                            // Clearing happens in memory only; SavePersistantProperty is not
                            // called, so the XML file keeps the previous name until a set or add
                            // command saves again.
                            persistantProperty.currentTemplate = "";
                            properties.currentTemplate = "";
                        }
                    }
                    else
                    {
                        persistantProperty.currentTemplate = "";
                        properties.currentTemplate = "";
                    }

                    logger.Info("Current print template name = " + persistantProperty.currentTemplate);
                    getCommand.Response = new GetCurrentPrintTemplateNameResponse(persistantProperty.currentTemplate);
                    ret[0] = getCommand;
                    ret[1] = null;
                }
                catch (Exception e)
                {
                    logger.Error("Failed in sending get current print template command {0}", e);
                    throw;
                }
                finally
                {
                    currentPrinterCommand = ProviderCommand.Unknown;
                }
            }

            return ret;
        }

        /// <summary>
        /// Execute SetCurrentPrintTemplateNameCommand command 
        /// </summary>
        /// <param name="command">Command received</param>
        /// <returns>SetCurrentPrintTemplateNameResponse, error</returns>
        public object[] SendSetCurrentPrintTemplateNameCommand(Command command)
        {
            logger.Info("SendSetCurrentPrintTemplateName called {0}", command);
            object[] ret = new object[2];
            lock (this)
            {
                try
                {
                    SetCurrentPrintTemplateNameCommand setCommand = (SetCurrentPrintTemplateNameCommand)command;
                    // The name is not checked against the printer's templates; an unknown name is
                    // stored and only rejected later, when printing checks whether it exists.
                    persistantProperty.currentTemplate = setCommand.TemplateName;
                    properties.currentTemplate = setCommand.TemplateName;

                    // The name is written to deviceId.xml at once, so it is restored by the next
                    // Open.
                    SavePersistantProperty(persistantProperty);

                    setCommand.Response = new SetCurrentPrintTemplateNameResponse();
                    ret[0] = setCommand;
                    ret[1] = null;
                }
                catch (Exception e)
                {
                    logger.Error("Failed in sending get current print template command {0}", e);
                    throw;
                }
                finally
                {
                    currentPrinterCommand = ProviderCommand.Unknown;
                }
            }

            return ret;
        }

        /// <summary>
        /// Execute GetAllPrintTemplateNames command 
        /// </summary>
        /// <param name="command">Command received</param>
        /// <returns>GetAllPrintTemplateNamesResponse, error</returns>
        public object[] SendGetAllPrintTemplateNamesCommand(Command command)
        {
            logger.Info("SendGetAllPrintTemplateNamesCommand called {0}", command);
            object[] ret = new object[2];
            lock (this)
            {
                try
                {
                    // The shared name collection is emptied before sending so the parser starts
                    // from an empty list; after a NAK it stays empty and an empty list is returned
                    // as success.
                    printTempateNames.Clear();
                    String errorString = "";
                    GetAllPrintTemplateNamesCommand getCommand = (GetAllPrintTemplateNamesCommand)command;
                    
                    StringBuilder commandString = new StringBuilder();
                    
                    // The frame is ESC A, ESC /G,1, ESC Z; the printer echoes "[/G,1]" ahead of
                    // the names, which the parser strips.
                    commandString.Append((char)ProviderConstants.UTF8_ESC);
                    commandString.Append("A");

                    commandString.Append((char)ProviderConstants.UTF8_ESC);
                    commandString.Append("/G");
                    commandString.Append(",1");

                    commandString.Append((char)ProviderConstants.UTF8_ESC);
                    commandString.Append("Z");

                    readTagData = "";
                    currentPrinterCommand = ProviderCommand.GetAllPrintTemplateNames;
                    SendCommand(commandString.ToString());

                    logger.Info("command sent, some reponse is expected from the printer {0}",
                        commandString.ToString());

                    // Listing uses its own timeout, dataWaitTime4ListTemplates, instead of the
                    // general dataWaitTime.
                    if (!callCompleteEvent.WaitOne(dataWaitTime4ListTemplates, true))
                    {
                        currentPrinterCommand = ProviderCommand.Unknown;
                        errorString = "No response for SendGetAllPrintTemplateNamesCommand";
                        logger.Error(errorString);
                        if (logger.CurrentLevel >= LogLevel.Trace)
                            logger.Info(errorString);

                        ret[0] = getCommand;
                        ret[1] = new CommandError(ErrorCode.UnknownError, errorString,
                            ErrorCode.UnknownError.Value.ToString());
                        return ret;
                    }
                    getCommand.Response = new GetAllPrintTemplateNamesResponse(printTempateNames);
                    ret[0] = getCommand;
                    ret[1] = null;
                }
                catch (Exception e)
                {
                    logger.Error("Failed in sending get all print template names command {0}", e);
                    throw;
                }
                finally
                {
                    currentPrinterCommand = ProviderCommand.Unknown;
                }
            }

            return ret;
        }

        /// <summary>
        /// Execute GetPrintTemplate command 
        /// </summary>
        /// <param name="command">Command received</param>
        /// <returns>GetPrintTemplateResponse, error</returns>
        public object[] SendGetPrintTemplateCommand(Command command)
        {
            logger.Info("SendGetPrintTemplateCommand called {0}", command);
            object[] ret = new object[2];
            lock (this)
            {
                try
                {
                    printTempateNames.Clear();
                    String errorString = "";
                    GetPrintTemplateCommand getCommand = (GetPrintTemplateCommand)command;

                    StringBuilder commandString = new StringBuilder();

                    // The frame is ESC A, ESC /G,4, followed by the template name, then ESC Z.
                    commandString.Append((char)ProviderConstants.UTF8_ESC);
                    commandString.Append("A");

                    commandString.Append((char)ProviderConstants.UTF8_ESC);
                    commandString.Append("/G");
                    commandString.Append(",4,");
                    commandString.Append(getCommand.TemplateName);

                    commandString.Append((char)ProviderConstants.UTF8_ESC);
                    commandString.Append("Z");

                    readTagData = "";
                    // ackStatus is cleared before sending so that the NAK check below refers only
                    // to this reply.
                    ackStatus = (char)0;
                    currentPrinterCommand = ProviderCommand.GetPrintTemplate;
                    SendCommand(commandString.ToString());

                    logger.Info("command sent, some reponse is expected from the printer {0}",
                        commandString.ToString());

                    if (!callCompleteEvent.WaitOne(dataWaitTime, true))
                    {
                        currentPrinterCommand = ProviderCommand.Unknown;
                        errorString = "No response for SendGetPrintTemplateCommand";
                        logger.Error(errorString);
                        if (logger.CurrentLevel >= LogLevel.Trace)
                            logger.Info(errorString);

                        ret[0] = getCommand;
                        ret[1] = new CommandError(ErrorCode.UnknownError, errorString,
                            ErrorCode.UnknownError.Value.ToString());
                        return ret;
                    }
                    // A NAK yields an empty template rather than an error, so callers that look
                    // for the ESC YS, header treat it as missing.
                    if (ackStatus == ProviderConstants.NAK) //template name not exist
                    {
                        getCommand.Response = new GetPrintTemplateResponse(new byte[0]);
                    }
                    else
                    {
                        // printTemplate holds the body extracted by
                        // ProcessGetPrintTemplateResponse, with the echo prefix removed and
                        // doubled escapes before Z collapsed.
                        getCommand.Response = new GetPrintTemplateResponse(Encoding.ASCII.GetBytes(printTemplate));
                    }
                    ret[0] = getCommand;
                    ret[1] = null;
                }
                catch (Exception e)
                {
                    logger.Error("Failed in sending get print template command {0}", e);
                    throw;
                }
                finally
                {
                    currentPrinterCommand = ProviderCommand.Unknown;
                }
            }

            return ret;
        }

        /// <summary>
        /// Execute GetAllPrintTemplate command 
        /// </summary>
        /// <param name="command">Command received</param>
        /// <returns>GetAllPrintTemplatesResponse, error</returns>
        public object[] SendGetAllPrintTemplatesCommand(Command command)
        {
            logger.Info("SendGetAllPrintTemplatesCommand called {0}", command);
            object[] ret = new object[2];
            lock (this)
            {
                try
                {
                    // The template collection is emptied before the request, and the parser adds
                    // one byte array per template found in the reply.
                    printTemplates.Clear();
                    String errorString = "";
                    GetAllPrintTemplatesCommand getCommand = (GetAllPrintTemplatesCommand)command;

                    StringBuilder commandString = new StringBuilder();

                    // The frame is ESC A, ESC /G,2, ESC Z.
                    commandString.Append((char)ProviderConstants.UTF8_ESC);
                    commandString.Append("A");

                    commandString.Append((char)ProviderConstants.UTF8_ESC);
                    commandString.Append("/G");
                    commandString.Append(",2");

                    commandString.Append((char)ProviderConstants.UTF8_ESC);
                    commandString.Append("Z");

                    readTagData = "";
                    currentPrinterCommand = ProviderCommand.GetAllPrintTemplates;
                    SendCommand(commandString.ToString());

                    logger.Info("command sent, some reponse is expected from the printer {0}",
                        commandString.ToString());

                    if (!callCompleteEvent.WaitOne(dataWaitTime, true))
                    {
                        currentPrinterCommand = ProviderCommand.Unknown;
                        errorString = "No response for SendGetAllPrintTemplatesCommand";
                        logger.Error(errorString);
                        if (logger.CurrentLevel >= LogLevel.Trace)
                            logger.Info(errorString);

                        ret[0] = getCommand;
                        ret[1] = new CommandError(ErrorCode.UnknownError, errorString,
                            ErrorCode.UnknownError.Value.ToString());
                        return ret;
                    }
                    getCommand.Response = new GetAllPrintTemplatesResponse(printTemplates);
                    ret[0] = getCommand;
                    ret[1] = null;
                }
                catch (Exception e)
                {
                    logger.Error("Failed in sending get print template command {0}", e);
                    throw;
                }
                finally
                {
                    currentPrinterCommand = ProviderCommand.Unknown;
                }
            }

            return ret;
        }

        /// <summary>
        /// Execute RemovePrintTemplate command 
        /// </summary>
        /// <param name="command">Command received</param>
        /// <returns>RemovePrintTemplateResponse, error</returns>
        public object[] SendRemovePrintTemplateCommand(Command command)
        {
            logger.Info("SendRemovePrintTemplateCommand called {0}", command);
            object[] ret = new object[2];
            lock (this)
            {
                try
                {
                    // Removal first checks that the name exists, then fetches the template to read
                    // its format number, because the printer deletes templates by number rather
                    // than by name.
                    ackStatus = (char)0;
                    String errorString = "";
                    RemovePrintTemplateCommand removeCommand = (RemovePrintTemplateCommand)command;

                    StringBuilder commandString = new StringBuilder();
                    String formatNoString = "";

                    if (!PrintTemplateNameExist(removeCommand.TemplateName))
                    {
                        errorString = "The template name '" + removeCommand.TemplateName + "' does not exist";
                        logger.Error(errorString);

                        ret[0] = removeCommand;
                        ret[1] = new CommandError(ErrorCode.UnknownError, errorString,
                                ErrorCode.UnknownError.Value.ToString());
                        return ret;
                    }

                    // A nested fetch runs inside the held lock; if it fails, formatNoString stays
                    // empty and the header check below reports invalid content.
                    GetPrintTemplateCommand tempateCmd = new GetPrintTemplateCommand(removeCommand.TemplateName);
                    SendGetPrintTemplateCommand(tempateCmd);

                    if (tempateCmd.Response != null)
                    {
                        formatNoString = Encoding.ASCII.GetString(tempateCmd.Response.GetTemplate());
                    }

                    int formatNo = 0;
                    string tempStr = "";
                    // The format number sits between "ESC YS," and the next escape. For a template
                    // containing ESC YS,12 ESC /Y,SHIP the slice is ESC YS,12, which becomes "12"
                    // and then 12. With no following escape the slice length is negative and
                    // Substring throws, which the catch logs and rethrows.
                    int formatNoHeader = formatNoString.IndexOf( ((char)ProviderConstants.UTF8_ESC).ToString() + "YS,");
                    
                    logger.Info("formatNoHeader : " + formatNoHeader.ToString());
                    
                    if (formatNoHeader < 0)
                    {
                        currentPrinterCommand = ProviderCommand.Unknown;
                        errorString = "Invalid template content";
                        logger.Error(errorString);

                        ret[0] = removeCommand;
                        ret[1] = new CommandError(ErrorCode.UnknownError, errorString,
                                ErrorCode.UnknownError.Value.ToString());
                        return ret;
                    }

                    tempStr = formatNoString.Substring(formatNoHeader, formatNoString.IndexOf((char)ProviderConstants.UTF8_ESC, formatNoHeader + 1) - formatNoHeader);
                    logger.Info("Format no string : " + tempStr);
                    tempStr = tempStr.Replace(((char)ProviderConstants.UTF8_ESC).ToString() + "YS,", "");
                    logger.Info("Format no string : " + tempStr);
                    formatNo = Int32.Parse(tempStr);

                    // The frame is ESC A, ESC /R,1,<format number>, ESC Z; for format 12 that is
                    // /R,1,12.
                    commandString.Append((char)ProviderConstants.UTF8_ESC);
                    commandString.Append("A");

                    commandString.Append((char)ProviderConstants.UTF8_ESC);
                    commandString.Append("/R");
                    commandString.Append(",1," + formatNo.ToString());
                    

                    commandString.Append((char)ProviderConstants.UTF8_ESC);
                    commandString.Append("Z");

                    currentPrinterCommand = ProviderCommand.RemovePrintTemplate;
                    SendCommand(commandString.ToString());

                    logger.Info("command sent, some reponse is expected from the printer {0}",
                        commandString.ToString());

                    // Removal has its own timeout, dataWaitTime4RemoveTemplate.
                    if (!callCompleteEvent.WaitOne(dataWaitTime4RemoveTemplate, true))
                    {
                        currentPrinterCommand = ProviderCommand.Unknown;
                        errorString = "No response for SendRemovePrintTemplateCommand";
                        logger.Error(errorString);
                        if (logger.CurrentLevel >= LogLevel.Trace)
                            logger.Info(errorString);

                        ret[0] = removeCommand;
                        ret[1] = new CommandError(ErrorCode.UnknownError, errorString,
                            ErrorCode.UnknownError.Value.ToString());
                        return ret;
                    }

                    // Only a NAK is treated as failure; an ACK, or a reply that is neither, counts
                    // as success because ackStatus was cleared before sending.
                    if (ackStatus == ProviderConstants.NAK)//template name not exist
                    {
                        errorString = "NAK response from the printer";
                        ret[0] = removeCommand;
                        ret[1] = new CommandError(ErrorCode.UnknownError, errorString,
                            ErrorCode.UnknownError.Value.ToString());
                        return ret;
                    }

                    removeCommand.Response = new RemovePrintTemplateResponse();
                    ret[0] = removeCommand;
                    ret[1] = null;
                }
                catch (Exception e)
                {
                    logger.Error("Failed in sending remove print template command {0}", e);
                    throw;
                }
                finally
                {
                    currentPrinterCommand = ProviderCommand.Unknown;
                }
            }

            return ret;
        }

        /// <summary>
        /// Execute AddPrintTemplate command 
        /// </summary>
        /// <param name="command">Command received</param>
        /// <returns>AddPrintTemplateResponse, error</returns>
        public object[] SendAddPrintTemplateCommand(Command command)
        {
            logger.Info("SendAddPrintTemplateCommand called {0}", command);
            object[] ret = new object[2];
            lock (this)
            {
                try
                {
                    // Adding parses the format number and template name out of the template text,
                    // rejects duplicate names, moves the template to a free format number if
                    // needed, and sends the text as it is.
                    ackStatus = (char)0;
                    String errorString = "";
                    AddPrintTemplateCommand addCommand = (AddPrintTemplateCommand)command;
                    String printTmplDataStr = Encoding.ASCII.GetString(addCommand.GetTemplate());

                    logger.Info("Print template string : " + printTmplDataStr);

                    int formatNo = 0;                    
                    int availableFormatNo = 0;
                    string tempStr = "";
                    string templateName = "";

                    // Both headers must be present: ESC YS, gives the format number and ESC /Y,
                    // gives the template name; if either is missing, nothing is sent.
                    int formatNoHeader = printTmplDataStr.IndexOf(((char)ProviderConstants.UTF8_ESC).ToString() + "YS,");                    
                    int templateNameHeader = printTmplDataStr.IndexOf(((char)ProviderConstants.UTF8_ESC).ToString() + "/Y,");

                    logger.Info("formatNoHeader : " + formatNoHeader.ToString());
                    logger.Info("templateNameHeader : " + templateNameHeader.ToString());

                    if ( formatNoHeader < 0 || templateNameHeader < 0)
                    {
                        currentPrinterCommand = ProviderCommand.Unknown;
                        errorString = "Invalid template content";
                        logger.Error(errorString);

                        ret[0] = addCommand;
                        ret[1] = new CommandError(ErrorCode.UnknownError, errorString,
                                ErrorCode.UnknownError.Value.ToString());
                        return ret;
                    }

                    // Both values run from their header to the next escape. For …ESC YS,005 ESC
                    // /Y,LABEL ESC… the format text is "005", parsed as 5, and the name is
                    // "LABEL". tempStr keeps the exact text "005" for the replacement below.
                    tempStr = printTmplDataStr.Substring(formatNoHeader, printTmplDataStr.IndexOf((char)ProviderConstants.UTF8_ESC, formatNoHeader + 1) - formatNoHeader);                    
                    logger.Info("Format no string : " + tempStr);
                    tempStr = tempStr.Replace(((char)ProviderConstants.UTF8_ESC).ToString() + "YS,", "");
                    logger.Info("Format no string : " + tempStr);
                    formatNo = Int32.Parse(tempStr);

                    templateName = printTmplDataStr.Substring(templateNameHeader, printTmplDataStr.IndexOf((char)ProviderConstants.UTF8_ESC, templateNameHeader + 1) - templateNameHeader);
                    logger.Info("Template name string : " + templateName);
                    templateName = templateName.Replace(((char)ProviderConstants.UTF8_ESC).ToString() + "/Y,", "");

                    logger.Info("Check for existent of the print template name '" + templateName + "'");
                    // Names are compared exactly against the printer's list, so a name differing
                    // only in case is treated as new.
                    if (PrintTemplateNameExist(templateName))
                    {
                        currentPrinterCommand = ProviderCommand.Unknown;
                        errorString = "The template name '" + templateName + "' already exist";
                        logger.Error(errorString);

                        ret[0] = addCommand;
                        ret[1] = new CommandError(ErrorCode.UnknownError, errorString,
                                ErrorCode.UnknownError.Value.ToString());
                        return ret;
                    }
                    logger.Info("Template name '" + templateName + "' does not exist");


                    logger.Info("Get available format no");
                    // If 5 is already taken by another template, GetAvailableTemplateFormatNo
                    // moves on to the next free number, for example 6 or 7.
                    availableFormatNo = GetAvailableTemplateFormatNo(formatNo);
                    logger.Info("Available format no : " + availableFormatNo.ToString() );

                    // The replacement uses the number text exactly as written, so ESC YS,005
                    // becomes ESC YS,7 when 7 is the free number; every occurrence of that header
                    // text is rewritten.
                    if (availableFormatNo != formatNo)
                    {
                        string findString = ((char)ProviderConstants.UTF8_ESC).ToString() + "YS," + tempStr;                        
                        string replaceString = ((char)ProviderConstants.UTF8_ESC).ToString() + "YS," + availableFormatNo.ToString();
                        logger.Info("findString : " + findString);
                        logger.Info("replaceString : " + replaceString);
                        printTmplDataStr = printTmplDataStr.Replace(findString, replaceString);
                    }


                    currentPrinterCommand = ProviderCommand.AddPrintTemplate;
                    // The template text is sent exactly as given, without added ESC A/ESC Z
                    // framing, and no reply is awaited; the AddPrintTemplate state makes the
                    // receive side keep any incoming bytes without signaling.
                    SendCommand(printTmplDataStr);

                    logger.Info("command sent, no reponse is expected from the printer {0}",
                        printTmplDataStr);
                    
                    // The count is read back after sending, so a template is made current only if
                    // the printer already lists it and it is the only one.
                    if (PrintTemplateCount() == 1)
                    {
                        persistantProperty.currentTemplate = templateName;
                        properties.currentTemplate = templateName;

                        SavePersistantProperty(persistantProperty);
                    }
                    addCommand.Response = new AddPrintTemplateResponse();
                    ret[0] = addCommand;
                    ret[1] = null;
                }
                catch (Exception e)
                {
                    logger.Error("Failed in sending add print template command {0}", e);
                    throw;
                }
                finally
                {
                    currentPrinterCommand = ProviderCommand.Unknown;
                }
            }

            return ret;
        }

        /// <summary>
        /// Execute GetStandardisePrintTemplate command 
        /// </summary>
        /// <param name="command">Command received</param>
        /// <returns>GetStandardizedPrintTemplateResponse, error</returns>
        public object[] SendGetStandardisePrintTemplateCommand(Command command)
        {
            // Standardizing fetches the template text and turns each ESC /X, field block into a
            // BarcodeField, TextField or RfidField, reading position, rotation and the two-digit L
            // values from the escape commands that follow.
            logger.Info("SendGetStandardisePrintTemplateCommand called {0}", command);
            object[] ret = new object[2];
            lock (this)
            {
                try
                {
                    GetStandardizedPrintTemplateCommand standardCommand =
                        (GetStandardizedPrintTemplateCommand)command;

                    GetPrintTemplateCommand getCommand =
                        new GetPrintTemplateCommand(standardCommand.TemplateName);

                    // The existence check and the fetch below are two separate round trips, both
                    // made while the lock is held.
                    if (!PrintTemplateNameExist(standardCommand.TemplateName))
                    {
                        ret[0] = standardCommand;
                        ret[1] = new CommandError(ErrorCode.UnknownError, 
                            "The template name '" + standardCommand.TemplateName + "' does not exist",
                            ErrorCode.UnknownError.Value.ToString());
                        return ret;
                    }

                    String printTmplDataStr = "";

                    
                    SendGetPrintTemplateCommand(getCommand);
                    // SendGetPrintTemplateCommand leaves Response unset on a timeout, which is
                    // reported here as a retrieval error; a NAK instead gives an empty template
                    // that yields no fields.
                    if (getCommand.Response != null)
                    {
                        printTmplDataStr = Encoding.ASCII.GetString(getCommand.Response.GetTemplate());
                    }
                    else
                    {
                        ret[0] = standardCommand;
                        ret[1] = new CommandError(ErrorCode.UnknownError,
                            "Error in retrieving template '" + standardCommand.TemplateName + "'",
                            ErrorCode.UnknownError.Value.ToString());
                        return ret;
                    }
                    
                    String xHeader = ((char)ProviderConstants.UTF8_ESC).ToString() + "/X,";
                    int xHeaderPos = 0;
                    string fieldString = "";
                    Collection<PrintTemplateField> fields = new Collection<PrintTemplateField>();

                    while (true)
                    {
                        fieldString = "";
                        // The search resumes from the last header position, and xHeaderPos is
                        // advanced by one at the end of each pass so the same header is not found
                        // again.
                        xHeaderPos = printTmplDataStr.IndexOf(xHeader, xHeaderPos);

                        if (xHeaderPos < 0)
                            break;

                        int xTailPos = printTmplDataStr.IndexOf(((char)ProviderConstants.UTF8_ESC).ToString() + "/X", xHeaderPos + 1);

                        //format : [1B]/X,1,Name,120,1,4,[1B]H0000[1B]V0476[1B]%0[1B]LTF11BTF11B0
                        fieldString = printTmplDataStr.Substring(xHeaderPos);
                        String fieldName = "";
                        String hPos = "0";
                        String vPos = "0";
                        String lValue = "";
                        String lSubValue = "";
                        String rotation = "0";
                        // The split covers the whole rest of the template from this header, but
                        // only the first four elements are used; the fourth holds the field name
                        // up to the first escape and the field's escape commands after it.
                        String[] tempStrArray = fieldString.Split(',');

                        String id = tempStrArray[1];
                        String format = tempStrArray[2];
                        // If the fourth element holds no escape, IndexOf returns -1 and Substring
                        // throws, which ends the whole request through the catch below.
                        fieldName = tempStrArray[3].Substring(0, tempStrArray[3].IndexOf(((char)ProviderConstants.UTF8_ESC)));

                        string commandString = tempStrArray[3].Substring(tempStrArray[3].IndexOf(((char)ProviderConstants.UTF8_ESC)));

                        // Fields whose command text starts with a rotation, horizontal or vertical
                        // position escape are parsed as text or barcode fields; otherwise only an
                        // RFID field is recognised, and anything else is skipped.
                        if (commandString.StartsWith(((char)ProviderConstants.UTF8_ESC).ToString() + "%") ||
                            commandString.StartsWith(((char)ProviderConstants.UTF8_ESC).ToString() + "H") ||
                            commandString.StartsWith(((char)ProviderConstants.UTF8_ESC).ToString() + "V"))
                        {
                            // Rotation codes 1, 2 and 3 become "90", "180" and "270"; "0" and any
                            // other value stay as they are and are parsed as an integer. Cutting
                            // at pos + 3 drops the escape, the percent sign and the single digit.
                            int pos = commandString.IndexOf(((char)ProviderConstants.UTF8_ESC).ToString() + "%");

                            if (pos >= 0)
                            {
                                
                                rotation = commandString.Substring(pos, commandString.IndexOf((char)ProviderConstants.UTF8_ESC, pos + 1) - pos);
                                rotation = rotation.Replace(((char)ProviderConstants.UTF8_ESC).ToString() + "%", "");

                                if (rotation == "1")
                                    rotation = "90";
                                else if (rotation == "2")
                                    rotation = "180";
                                else if (rotation == "3")
                                    rotation = "270";

                                commandString = commandString.Substring(pos + 3);
                            }

                            // Horizontal and vertical positions are read as escape, letter and
                            // four digits, so cutting at pos + 6 skips all six characters; ESC
                            // H0120 gives "0120", parsed as 120.
                            pos = commandString.IndexOf(((char)ProviderConstants.UTF8_ESC).ToString() + "H");

                            if (pos >= 0)
                            {
                                
                                hPos = commandString.Substring(pos, commandString.IndexOf((char)ProviderConstants.UTF8_ESC, pos + 1) - pos);
                                hPos = hPos.Replace(((char)ProviderConstants.UTF8_ESC).ToString() + "H", "");
                                commandString = commandString.Substring(pos + 6);
                            }

                            pos = commandString.IndexOf(((char)ProviderConstants.UTF8_ESC).ToString() + "V");

                            if (pos >= 0)
                            {
                                
                                vPos = commandString.Substring(pos, commandString.IndexOf((char)ProviderConstants.UTF8_ESC, pos + 1) - pos);
                                vPos = vPos.Replace(((char)ProviderConstants.UTF8_ESC).ToString() + "V", "");
                                commandString = commandString.Substring(pos + 6);
                            }

                            // The L value's four digits are split into two pairs: ESC L0203 gives
                            // lValue "02" and lSubValue "03". Without an L escape both default to
                            // "1".
                            pos = commandString.IndexOf(((char)ProviderConstants.UTF8_ESC).ToString() + "L");

                            if (pos >= 0)
                            {
                                
                                lValue = commandString.Substring(pos, commandString.IndexOf((char)ProviderConstants.UTF8_ESC, pos + 1) - pos);
                                lValue = lValue.Replace(((char)ProviderConstants.UTF8_ESC).ToString() + "L", "");

                                lSubValue = lValue.Substring(2);
                                lValue = lValue.Substring(0, 2);
                                commandString = commandString.Substring(pos + 6);
                            }
                            else
                            {
                                lSubValue = "1";
                                lValue = "1";
                            }

                            // What is left after removing the rotation, position and L escapes
                            // decides the type: ESC B, ESC D or ESC VC make a barcode, anything
                            // else a text field.
                            if (IsBarcodeField(commandString))
                            {
                                // The description combines the generic type with any recognised
                                // symbology, for example "Barcode (CODE39 (Ratio 1:3)) Variable";
                                // an unrecognised code gives "BarcodeVariable".
                                string barcodeTypeStr = "Barcode";
                                string barcodeType = getBarcodeType(commandString);
                                if (!barcodeType.Equals("")) //add barcode type information
                                {
                                    barcodeTypeStr += " (" + barcodeType + ") ";
                                }
                                barcodeTypeStr += "Variable";

                                // Positions are passed vertical first, then horizontal, as floats;
                                // a non-numeric position or rotation throws and ends the request
                                // through the catch below.
                                fields.Add(new BarcodeField(fieldName, barcodeTypeStr,
                                    new VariableDataDescription(DataFormat.ASCII, true, 99, new Regex("")),
                                    FieldIncrementOption.None,
                                    new Collection<String>(), float.Parse(vPos),
                                    float.Parse(hPos), Int64.Parse(rotation), "", 0, 0,
                                    new VendorSpecificInformation()));
                            }
                            else
                            {

                                logger.Info(hPos + ":" + vPos + ":" + rotation + ":" + lValue + ":" + lSubValue);
                                // Text fields also receive the two L values, passed as lSubValue
                                // and then lValue.
                                TextField textField = new TextField(fieldName, "Text Variable",
                                    new VariableDataDescription(DataFormat.ASCII, true, 99, new Regex("")),
                                    FieldIncrementOption.None,
                                    new Collection<String>(), float.Parse(vPos),
                                    float.Parse(hPos), Int64.Parse(rotation), "", Int64.Parse(lSubValue), Int64.Parse(lValue),
                                    0, false, false, false, false, false, new VendorSpecificInformation());
                                fields.Add(textField);
                            }
                        }
                        else if (IsRFIDField(commandString))
                        {
                            // RFID fields carry no position or rotation.
                            fields.Add(new RfidField(fieldName, "RFID Variable",
                                    new VariableDataDescription(DataFormat.ASCII, true, 99, new Regex("")),
                                    FieldIncrementOption.None,
                                    new Collection<String>(), new VendorSpecificInformation()));
                        }

                        xHeaderPos++;
                    }
                    standardCommand.Response =
                        new GetStandardizedPrintTemplateResponse(fields);

                    logger.Info("No of standardize print template field returned : {0}",
                        standardCommand.Response.StandardizedTemplate.Count);

                    ret[0] = standardCommand;
                    ret[1] = null;
                }
                catch (Exception e)
                {
                    logger.Error("Failed in sending get standardized print template command {0}", e);
                    throw;
                }
            }

            return ret;
        }
        
        /// <summary>
        /// Properties of the printer
        /// </summary>
        public ProviderProperty Properties
        {
            get
            {
                return properties;
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Send a command to the printer
        /// </summary>
        /// <param name="toSend"></param>
        internal void SendCommand(string toSend)
        {
            try
            {
                // Every outgoing frame passes through here; the text is converted to bytes by
                // ProviderHelper.GetBytes before sending.
                if (logger.CurrentLevel >= LogLevel.Trace)
                    logger.Info("Sending:" + toSend);

                transport.Send(ProviderHelper.GetBytes(toSend));
            }
            catch (Microsoft.SensorServices.Rfid.Dspi.ProviderLibrary.TransportException ex)
            {
                // The inner exception's message is preferred for the log when there is one; the
                // exception is then rethrown, and exceptions of other types pass through without
                // being logged here.
                if (ex.InnerException != null)
                    logger.Error("Transport Send:" + ex.InnerException.Message);
                else
                    logger.Error("Transport Send:" + ex.Message);

                throw;
            }
            finally
            {
                //this is important after the printer connection is down
                //and then connect again
                sbplMode = true;
            }
        }

        /// <summary>
        /// Send get version command
        /// </summary>
        private void SendGetFirmwareVersionCommand()
        {
            // The request is SOH followed by "SB". Called from Open, it runs while Open already
            // holds the lock, which the re-entrant lock allows.
            lock (this)
            {
                StringBuilder commandString = new StringBuilder();

                commandString.Append((char)ProviderConstants.UTF8_SOH);
                commandString.Append("SB");

                currentPrinterCommand = ProviderCommand.GetFirmwareCommand;
                SendCommand(commandString.ToString());
            }
        }

        /// <summary>
        /// Send get printer status command
        /// </summary>
        /// <returns>printer status or timeout message</returns>
        private String SendGetPrinterStatusCommand()
        {
            string errorString = "";
            StringBuilder commandString = new StringBuilder();
            
            // The status request is a single ENQ character sent without ESC A/ESC Z framing.
            commandString.Append((char)ProviderConstants.UTF8_ENQ);            

            currentPrinterCommand = ProviderCommand.GetPrinterStatus;
            SendCommand(commandString.ToString());
            // The fixed 500 ms sleep comes before the wait, so a reply can take up to dataWaitTime
            // plus 500 ms in total.
            System.Threading.Thread.Sleep(500);
            logger.Info("get printer status command sent, some reponse is expected from the printer {0}",
                        commandString.ToString());
            
            if (!callCompleteEvent.WaitOne(dataWaitTime, true))
            {
                currentPrinterCommand = ProviderCommand.Unknown;
                logger.Error("No response for GetPrinterStatusCommand");
                if (logger.CurrentLevel >= LogLevel.Trace)
                    logger.Info("No response for GetPrinterStatusCommand");

                // The timeout text follows the "code-description" form produced by DecodeStatus,
                // so callers can treat both results alike.
                errorString = "99-Response timeout";
            }
            else
            {
                errorString = printerStatus;
            }

            return errorString;
        }

        /// <summary>
        /// Send get module status command
        /// </summary>
        /// <returns>module status or timeout message</returns>
        private String SendGetModuleStatusCommand()
        {            
            string errorString = "";
            StringBuilder commandString = new StringBuilder();

            // The frame for the module status request comes from the command helper; its reply is
            // split into RFID module fields by ProcessGetModuleStatusResponse.
            commandString.Append(cmdHelper.DeriveGetModuleStatusCommand());
            
            currentPrinterCommand = ProviderCommand.GetModuleStatus;
            SendCommand(commandString.ToString());

            logger.Info("get module status command sent, some reponse is expected from the printer {0}",
                        commandString.ToString());

            if (!callCompleteEvent.WaitOne(dataWaitTime, true))
            {
                currentPrinterCommand = ProviderCommand.Unknown;
                logger.Error("No response for SendGetModuleStatusCommand");
                if (logger.CurrentLevel >= LogLevel.Trace)
                    logger.Info("No response for SendGetModuleStatusCommand");

                // The same "99-Response timeout" text is used as for printer status; the rfidProps
                // fields keep their earlier values in that case.
                errorString = "99-Response timeout";
            }
            else
            {
                errorString = moduleStatus;
            }

            return errorString;
        }

        /// <summary>
        /// Send get supported air protocol command
        /// </summary>
        /// <returns>empty string if no error otherwise error message</returns>
        private String SendGetSupportedAirProtocolCommand()
        {
            // The cache is reset to an empty array before the query, so a timeout or NAK leaves no
            // values from an earlier query behind.
            properties.airProtocolSupported = new String[] { };
            string errorString = "";
            StringBuilder commandString = new StringBuilder();
            try
            {
                // The frame is ESC A, ESC /A,0, ESC Z; the reply echoes "[/A,0]" ahead of a
                // comma-separated list.
                commandString.Append((char)ProviderConstants.UTF8_ESC);
                commandString.Append("A");
                commandString.Append((char)ProviderConstants.UTF8_ESC);
                commandString.Append("/A");
                commandString.Append(",0");
                commandString.Append((char)ProviderConstants.UTF8_ESC);
                commandString.Append("Z");

                currentPrinterCommand = ProviderCommand.GetSupportedAirProtocol;
                SendCommand(commandString.ToString());

                logger.Info("get supported air protocol command sent, some reponse is expected from the printer {0}",
                            commandString.ToString());

                if (!callCompleteEvent.WaitOne(dataWaitTime, true))
                {
                    errorString = "No response for SendGetSupportedAirProtocolCommand";
                    logger.Error(errorString);
                    return errorString;
                }
                if (properties.airProtocolSupported == null)
                {
                    return "NAK response received from the printer";
                }
            }
            catch (Exception e)
            {
                logger.Error("Failed in sending get supported air protocol command {0}", e);
                throw;
            }
            finally
            {
                // The state is reset on every exit, including timeouts, so a late reply is
                // discarded rather than setting the event for the next command.
                currentPrinterCommand = ProviderCommand.Unknown;
            }

            return "";
        }

        /// <summary>
        /// Send get current air protocol in use command
        /// </summary>
        /// <returns>empty string if no error otherwise error message</returns>
        private String SendGetCurrentAirProtocolCommand()
        {
            // Same reset as for the supported list: a failed query leaves an empty array rather
            // than the previous protocols.
            properties.airProtocolInUse = new String[] { };
            string errorString = "";
            StringBuilder commandString = new StringBuilder();
            try
            {
                // The frame differs from the supported-protocol query only in the ,1 selector, and
                // the reply echo is "[/A,1]".
                commandString.Append((char)ProviderConstants.UTF8_ESC);
                commandString.Append("A");
                commandString.Append((char)ProviderConstants.UTF8_ESC);
                commandString.Append("/A");
                commandString.Append(",1");
                commandString.Append((char)ProviderConstants.UTF8_ESC);
                commandString.Append("Z");

                currentPrinterCommand = ProviderCommand.GetCurrentAirProtocol;
                SendCommand(commandString.ToString());

                logger.Info("get current air protocol in use command sent, some reponse is expected from the printer {0}",
                            commandString.ToString());

                if (!callCompleteEvent.WaitOne(dataWaitTime, true))
                {
                    errorString = "No response for SendGetCurrentAirProtocolCommand";
                    logger.Error(errorString);
                    return errorString;
                }
                if (properties.airProtocolInUse == null)
                {
                    return "NAK response received from the printer";
                }
            }
            catch (Exception e)
            {
                logger.Error("Failed in sending get current air protocol in use command {0}", e);
                throw;
            }
            finally
            {
                currentPrinterCommand = ProviderCommand.Unknown;
            }

            return "";
        }

        /// <summary>
        /// Send set current air protocol in use command
        /// </summary>
        /// <param name="airProtocol">air protocol to use</param>
        /// <returns>empty string if success otherwise error message</returns>
        private String SendSetCurrentAirProtocolCommand(String airProtocol)
        {
            string errorString = "";
            StringBuilder commandString = new StringBuilder();
            try
            {
                // ackStatus is cleared so that only a NAK to this request can fail the command.
                ackStatus = (char)0;
                // Names must match exactly, including case and spacing: "EPC Class 0" is 0, "EPC
                // Class 1" is 1, "GEN 2" is 2 and "EPC Class 1.19(UCODE)" is 3; any other name
                // returns an error without sending, and the finally block still resets the state.
                int protocolCode = -1;

                //set index to correct
                if ("EPC Class 0".Equals(airProtocol))
                {
                    protocolCode = 0;
                }
                else if ("EPC Class 1".Equals(airProtocol))
                {
                    protocolCode = 1;
                }
                else if ("GEN 2".Equals(airProtocol))
                {
                    protocolCode = 2;
                }
                else if ("EPC Class 1.19(UCODE)".Equals(airProtocol))
                {
                    protocolCode = 3;
                }
                else
                {
                    errorString = "Wrong air protocol specified '" + airProtocol + "'";
                    return errorString;
                }
                commandString.Append((char)ProviderConstants.UTF8_ESC);
                commandString.Append("A");
                commandString.Append((char)ProviderConstants.UTF8_ESC);
                commandString.Append("/A");
                // For "GEN 2" the selector reads ,2,2, the first 2 selecting the set operation and
                // the second the protocol code.
                commandString.Append(",2," + protocolCode.ToString());
                commandString.Append((char)ProviderConstants.UTF8_ESC);
                commandString.Append("Z");

                currentPrinterCommand = ProviderCommand.SetCurrentAirProtocol;
                SendCommand(commandString.ToString());

                logger.Info("set current air protocol in use command sent, some reponse is expected from the printer {0}",
                            commandString.ToString());

                if (!callCompleteEvent.WaitOne(dataWaitTime, true))
                {
                    errorString = "No response for SendSetCurrentAirProtocolCommand";
                    logger.Error(errorString);
                    return errorString;
                }

                // Only a NAK is a failure; an ACK or any other reply is treated as success.
                if (ackStatus == ProviderConstants.NAK)
                {
                    errorString = "NAK response from the printer";
                    return errorString;
                }

            }
            catch (Exception e)
            {
                logger.Error("Failed in sending set current air protocol in use command {0}", e);
                throw;
            }
            finally
            {
                currentPrinterCommand = ProviderCommand.Unknown;
            }

            return "";
        }

        /// <summary>
        /// Check firmware compatibility
        /// </summary>
        /// <param name="firmwareLocation"></param>
        /// <returns></returns>
        internal FirmwareComparisonInformation CheckFirmwareCompatibility(string firmwareLocation)
        {
            // The firmware location is not inspected; the result is NewerVersion for any input.
            return FirmwareComparisonInformation.NewerVersion;
        }

        /// <summary>
        /// Reboot printer to make firmware upgrade complete
        /// </summary>
        /// <returns>empty string if success otherwise error message</returns>
        internal string RebootPrinter()
        {
            StringBuilder commandString = new StringBuilder();
            String errorString = "";

            // The frame is ESC A, ESC RS0, ESC Z, and the reply must arrive as an STX…ETX frame
            // within 8000 ms.
            commandString.Append((char)ProviderConstants.UTF8_ESC);
            commandString.Append("A");

            commandString.Append((char)ProviderConstants.UTF8_ESC);
            commandString.Append("RS");
            commandString.Append("0"); //use normal printer reset

            commandString.Append((char)ProviderConstants.UTF8_ESC);
            commandString.Append("Z");

            currentPrinterCommand = ProviderCommand.Reboot;
            SendCommand(commandString.ToString());

            logger.Info("Reboot command sent, some reponse is expected from the printer {0}",
                    commandString.ToString());

            if (!callCompleteEvent.WaitOne(8000, true))
            {
                currentPrinterCommand = ProviderCommand.Unknown;
                errorString = "No response for after sending Reboot command";
                logger.Info(errorString);

                return errorString;
            }
            return "";
        }

        /// <summary>
        /// Get content of specfied file
        /// </summary>
        /// <param name="fileName"></param>
        private String GetFileContent(String fileName)
        {
            // The whole file is read as text through a StreamReader using its default encoding;
            // closing the reader also closes the underlying FileStream.
            String sReturn = "";
            
            FileStream fsSource = new FileStream(fileName,
                FileMode.Open, FileAccess.Read, FileShare.Read);
            StreamReader srSource = new StreamReader(fsSource);
            sReturn = srSource.ReadToEnd();
            srSource.Close();
            return sReturn;
        }

        /// <summary>
        /// Delay for specified msecs
        /// </summary>
        /// <param name="miliseconds"></param>
        /// <param name="interval"></param>
        private void delay(int miliseconds, int interval)
        {
            // The loop sleeps once per interval until the requested time is reached or passed,
            // rounding up: delay(100, 100) sleeps once for 100 ms, and delay(250, 100) sleeps
            // three times for 300 ms.
            for (int i = 0; i < miliseconds; i += interval)
            {
                Thread.Sleep(interval);
            }
        }

        /// <summary>
        /// Event handler char received
        /// </summary>
        /// <param name="source">transport object</param>
        /// <param name="ch">character received</param>
        private void OnReceiveChar(object source, byte ch)
        {
            // Only packet events carry replies in this class; a character event is logged and its
            // byte is dropped.
            logger.Warning("Should not come to OnReceiveChar: Length");
        }

        /// <summary>
        /// Callback function when data receive
        /// </summary>
        /// <param name="source"></param>
        /// <param name="args"></param>
        private void OnReceivePacket(object source, PacketReceivedEventArgs args)
        {
            try
            {
                // This runs on the transport's thread and takes no lock, so it can parse a reply
                // while a command thread is blocked inside lock(this) waiting on
                // callCompleteEvent. Exceptions are logged and swallowed so one bad packet does
                // not stop later deliveries.
                logger.Info("In OnReceivePacket: Length {0}", args.count);
                // Encoding.ASCII turns any byte above 0x7F into '?', so only 7-bit data survives
                // into the parsers.
                ProcessReturnCommand(Encoding.ASCII.GetString(args.Data, 0, args.count));
            }
            catch (Exception ex)
            {
                logger.Error("In OnReceivePacket:" + ex.ToString());
            }
        }

        /// <summary>
        /// Process return command
        /// </summary>
        /// <param name="responseString">string received</param>
        private void ProcessReturnCommand(String responseString)
        {
            if (logger.CurrentLevel >= LogLevel.Trace)
            {
                logger.Info("received string :" + responseString + " time:" + DateTime.Now.ToString("H:m:s:ff"));
                logger.Info("received string in ascii code : " + helper.GetLoggingHexStrFromBytes(Encoding.ASCII.GetBytes(responseString)));
            }
            // Packets are accumulated because a reply can be split across several packets; each
            // parser returns without clearing when its frame is incomplete and is called again on
            // the next packet.
            rxString += responseString;
            // Routing depends on currentPrinterCommand having been set before the request was
            // sent.
            switch (currentPrinterCommand)
            {
                case ProviderCommand.GetFirmwareCommand:
                    ProcessGetFirmwareResponse();
                    break;
                case ProviderCommand.GetTagDataCommand:
                    ProcessGetTagDataResponse();
                    break;
                case ProviderCommand.GetPrinterStatus:
                    ProcessGetStatusResponse();
                    break;
                case ProviderCommand.GetModuleStatus:
                    ProcessGetModuleStatusResponse();
                    break;
                case ProviderCommand.UpgradeFirwareVersion_SendEOT:
                case ProviderCommand.UpgradeFirwareVersion_SendFirmwareContent:
                    ProcessUpgradeFirmwareResponse();
                    break;
                case ProviderCommand.Reboot:
                    ProcessRebootResponse();
                    break;
                case ProviderCommand.GetCurrentPrintTemplateName:
                    ProcessGetCurrentPrintTemplateNameResponse();
                    break;
                case ProviderCommand.SetCurrentPrintTemplateName:
                    ProcessSetCurrentPrintTemplateNameResponse();
                    break;
                case ProviderCommand.GetAllPrintTemplateNames:
                    ProcessGetAllPrintTemplateNamesResponse();
                    break;
                case ProviderCommand.GetPrintTemplate:
                    ProcessGetPrintTemplateResponse();
                    break;
                case ProviderCommand.GetAllPrintTemplates:
                    ProcessGetAllPrintTemplatesResponse();
                    break;
                case ProviderCommand.RemovePrintTemplate:
                    ProcessRemovePrintTemplateResponse();
                    break;
                case ProviderCommand.GetSupportedAirProtocol:
                    ProcessGetSupportedAirProtocolResponse();
                    break;
                case ProviderCommand.GetCurrentAirProtocol:
                    ProcessGetCurrentAirProtocolResponse();
                    break;
                case ProviderCommand.SetCurrentAirProtocol:
                    ProcessSetCurrentAirProtocolResponse();
                    break;
                case ProviderCommand.Unknown:
                    // Bytes that arrive with no command in progress are discarded so they cannot
                    // prefix the next reply.
                    rxString = ""; //discard
                    break;
                // While a template is being added, incoming bytes stay in rxString with no signal;
                // they are dropped when a packet arrives under Unknown or when a later parser
                // clears the buffer.
                case ProviderCommand.AddPrintTemplate://continue receiving more bytes to form the return cmd
                    break;
            }
        }
        /// <summary>
        /// Process get firmware response
        /// </summary>
        private void ProcessGetFirmwareResponse()
        {
            if (logger.CurrentLevel >= LogLevel.Trace)
                logger.Info("Processing get firmware message");

            // The version frame is taken from the last STX to the first ETX; until both are
            // present the method returns and waits for more data.
            int versionStartPos = rxString.LastIndexOf((char)ProviderConstants.UTF8_STX);
            int endPos = rxString.IndexOf((char)ProviderConstants.UTF8_ETX);

            if (versionStartPos < 0 || endPos < 0)
            {
                return;
            }

            // An ETX that comes before the last STX means the buffer starts with the tail of an
            // older frame, so everything received is dropped.
            if (endPos <= versionStartPos)//received metadata
            {
                rxString = "";
                return;
            }
            
            String systemVersion = rxString.Substring(versionStartPos, endPos - versionStartPos + 1);
            logger.Info("System version string : " + systemVersion); 
            logger.Info("Length : " + systemVersion.Length.ToString() );

            // Any frame other than exactly 52 characters, counting STX and ETX, is dropped without
            // setting enquiryEvent, which makes Open time out.
            if (systemVersion.Length != 52)
            {
                rxString = "";
                return;
            }
            
            // The markers become NUL characters, the string is trimmed and the NULs turned into
            // spaces; the first 16 characters of the result, trimmed again, are kept as the
            // firmware version.
            systemVersion = systemVersion.Replace((char)ProviderConstants.UTF8_STX, '\0');
            systemVersion = systemVersion.Replace((char)ProviderConstants.UTF8_ETX, '\0');
            systemVersion = systemVersion.Trim().Replace('\0', ' ');

            String printerFirmwareVersion = systemVersion.Substring(0, 16).Trim();

            properties.firmware = printerFirmwareVersion;
            logger.Info("Printer firmware : {0}", properties.firmware);

            // deviceId comes from a MAC address lookup of the configured host and also names the
            // persistence file, so it is in place before Open reads that file.
            deviceId = helper.GetMacAddress(tcpSettings.Host);
            logger.Info("Printer mac address {0}", deviceId);

            rxString = "";
            // The firmware reply is the only one signaled through enquiryEvent; all other parsers
            // set callCompleteEvent.
            enquiryEvent.Set();
        }

        /// <summary>
        /// Process get tag data response
        /// </summary>
        private void ProcessGetTagDataResponse()
        {
            if (logger.CurrentLevel >= LogLevel.Trace)
                logger.Info("Processing get tag data message");

            // Unlike most parsers here, this one takes the first STX rather than the last.
            int startPos = rxString.IndexOf((char)ProviderConstants.UTF8_STX);
            int endPos = rxString.IndexOf((char)ProviderConstants.UTF8_ETX);

            if (startPos < 0 || endPos < 0)
            {
                return;
            }

            if (endPos <= startPos)//received metadata
            {
                rxString = "";
                return;
            }

            string tagDataInHex = rxString.Substring(startPos + 1, endPos - (startPos + 1));
            logger.Info("tagDataInHex : {0}", tagDataInHex); 

            string tagDataInAsc = tagDataInHex;

            try
            {
                // The hex text is decoded only to look for the tag error marker; if decoding
                // throws, the raw hex text is searched instead.
                tagDataInAsc = Encoding.ASCII.GetString(Microsoft.SensorServices.Rfid.Utilities.HexUtilities.HexDecode(tagDataInHex));
            }
            catch { }
            logger.Info("tagDataInAsc : {0}", tagDataInAsc); 

            if (tagDataInAsc.IndexOf(CommandConstants.RES_EPC_TAG_ERR) >= 0)
            {
                readTagData = String.Empty;
            }
            else
            {
                // The hex text itself is kept, not its decoded form; SendGetTagDataCommand returns
                // it as ASCII bytes.
                readTagData = tagDataInHex;
            }
            rxString = "";
            callCompleteEvent.Set();
        }

        /// <summary>
        /// Process get module status response
        /// </summary>
        private void ProcessGetModuleStatusResponse()
        {
            try
            {
                // The whole body sits in try/finally, so every exit, including the early return
                // when markers are missing, clears rxString and sets the event; a reply split
                // across packets therefore completes on its first packet.
                if (logger.CurrentLevel >= LogLevel.Trace)
                    logger.Info("Processing get module status message");

                string tempmoduleStatus = "";

                // Fewer than 32 accumulated characters leaves the code empty, which clears
                // moduleStatus and leaves every rfidProps field as it was.
                if (rxString.Length >= 32)
                {
                    int startPos = -1;
                    int endPos = -1;

                    startPos = rxString.IndexOf((char)ProviderConstants.UTF8_STX);
                    endPos = rxString.IndexOf((char)ProviderConstants.UTF8_ETX);

                    logger.Info("Index of STX char " + startPos.ToString());
                    logger.Info("Index of ETX char " + endPos.ToString());

                    if (startPos < 0 || endPos < 0)
                    {
                        // Returning here still runs the finally block, so the command completes
                        // with moduleStatus unchanged from the previous call.
                        return;
                    }

                    tempmoduleStatus = rxString.Substring(startPos + 1, endPos - (startPos + 1));
                }
                
                logger.Info("Module status code : " + tempmoduleStatus);

                moduleStatus = tempmoduleStatus;

                // The code is cut into fixed-width fields of 14, 18, 6, 5, 5 and 3 characters, 51
                // in all; each field is taken only if enough text remains, so a 40-character code
                // fills the first three fields plus the DSP version, and the remaining fields keep
                // their old values.
                if (tempmoduleStatus.Length >= 14)//firmware version
                {
                    rfidProps.firmwareVersion = tempmoduleStatus.Substring(0, 14);
                    tempmoduleStatus = tempmoduleStatus.Substring(14);
                }

                if (tempmoduleStatus.Length >= 18)//software serial no
                {
                    rfidProps.swSerialNo = tempmoduleStatus.Substring(0, 18);
                    tempmoduleStatus = tempmoduleStatus.Substring(18);
                }

                if (tempmoduleStatus.Length >= 6)//fpga version
                {
                    rfidProps.fpgaVersion = tempmoduleStatus.Substring(0, 6);
                    tempmoduleStatus = tempmoduleStatus.Substring(6);
                }

                if (tempmoduleStatus.Length >= 5)//dsp version
                {
                    rfidProps.dspVersion = tempmoduleStatus.Substring(0, 5);
                    tempmoduleStatus = tempmoduleStatus.Substring(5);
                }

                if (tempmoduleStatus.Length >= 5)//output power
                {
                    rfidProps.outputPower = tempmoduleStatus.Substring(0, 5);
                    tempmoduleStatus = tempmoduleStatus.Substring(5);
                }

                if (tempmoduleStatus.Length >= 3)//internal retry
                {
                    rfidProps.internalRetry = tempmoduleStatus.Substring(0, 3);
                    tempmoduleStatus = tempmoduleStatus.Substring(3);
                }
            }
            finally
            {
                rxString = "";
                callCompleteEvent.Set();
            }
        }

        /// <summary>
        /// Process get status response
        /// </summary>
        private void ProcessGetStatusResponse()
        {
            if (logger.CurrentLevel >= LogLevel.Trace)
                logger.Info("Processing get status message");

            char statusCode = '\0';
            
            // Fewer than 32 accumulated characters makes the parser wait for more data without
            // clearing or signaling.
            if (rxString.Length >= 32)
            {
                logger.Info("Index of STX char " + rxString.IndexOf((char)ProviderConstants.UTF8_STX).ToString());
                // The status character is taken three positions after the first STX.
                statusCode = rxString[rxString.IndexOf((char)ProviderConstants.UTF8_STX) + 3];
            }
            else
            {
                return;
            }
            logger.Info("Status code : ", statusCode);

            // printerStatus is read by SendGetPrinterStatusCommand once the event below is set.
            printerStatus = DecodeStatus(statusCode);
            logger.Info("Printer status : " + printerStatus);

            rxString = "";
            callCompleteEvent.Set();
        }

        /// <summary>
        /// Process upgrade firmware response
        /// </summary>
        private void ProcessUpgradeFirmwareResponse()
        {
            logger.Info("Processing upgrade firware message");

            // During the enable step, a complete STX…ETX frame is required before the event is
            // set; its content is only logged.
            if (currentPrinterCommand == ProviderCommand.UpgradeFirwareVersion_SendEOT)
            {
                int startPos = rxString.LastIndexOf((char)ProviderConstants.UTF8_STX);
                int endPos = rxString.IndexOf((char)ProviderConstants.UTF8_ETX);

                if (startPos < 0 || endPos < 0)
                {
                    return;
                }

                if (endPos <= startPos)//received metadata
                {
                    rxString = "";
                    return;
                }

                string respString = rxString.Substring(startPos + 1, endPos - (startPos + 1));
                logger.Info("EOT command response : {0}", respString);


            }else if (currentPrinterCommand == ProviderCommand.UpgradeFirwareVersion_SendFirmwareContent)
            {
                logger.Info("Firware content command response : {0}",rxString); 


                // During content sending, an ACK is only logged; a NAK returns without clearing or
                // signaling so the caller's 8000 ms wait runs out, and any other reply falls
                // through and signals success.
                if (rxString.IndexOf((char)ProviderConstants.UTF8_ACK) >= 0)
                {
                    logger.Info("Download successful");
                }

                if (rxString.IndexOf((char)ProviderConstants.UTF8_NAK) >=0 )
                {
                    logger.Info("Download unsuccessful");
                    return;
                }
            }

            rxString = "";
            callCompleteEvent.Set();
        }

        /// <summary>
        /// Process reboot printer response
        /// </summary>
        private void ProcessRebootResponse()
        {
            logger.Info("Processing reboot printer message");

            // Same framing rule as the other parsers: wait for both markers, drop everything when
            // ETX precedes the last STX, otherwise log the frame and signal.
            int startPos = rxString.LastIndexOf((char)ProviderConstants.UTF8_STX);
            int endPos = rxString.IndexOf((char)ProviderConstants.UTF8_ETX);

            if (startPos < 0 || endPos < 0)
            {
                return;
            }

            if (endPos <= startPos)//received metadata
            {
                rxString = "";
                return;
            }

            string respString = rxString.Substring(startPos + 1, endPos - (startPos + 1));
            logger.Info("Reboot command response : {0}", respString);
            
            rxString = "";
            callCompleteEvent.Set();
        }

        /// <summary>
        /// Process getting current print template name response
        /// </summary>
        private void ProcessGetCurrentPrintTemplateNameResponse()
        {
            logger.Info("ProcessGetCurrentPrintTemplateNameResponse called");
            if (logger.CurrentLevel >= LogLevel.Trace)
                logger.Info("Processing get current print template name message");

            // A NAK completes the request at once; otherwise a complete STX…ETX frame is needed
            // before the event is set, and its content is only logged.
            if (rxString.IndexOf((char)ProviderConstants.UTF8_NAK) >= 0) //templates name not exist, send back NAK
            {
                logger.Info("NAK received for GetCurrentPrintTemplateName command");
                rxString = "";
                callCompleteEvent.Set();
                return;
            }

            int startPos = rxString.LastIndexOf((char)ProviderConstants.UTF8_STX);
            int endPos = rxString.IndexOf((char)ProviderConstants.UTF8_ETX);

            if (startPos < 0 || endPos < 0)
            {
                return;
            }

            if (endPos <= startPos)//received metadata
            {
                rxString = "";
                return;
            }

            string respString = rxString.Substring(startPos + 1, endPos - (startPos + 1));
            logger.Info("response : {0}", respString);

            respString = respString.Replace((char)ProviderConstants.UTF8_STX, '\0');
            respString = respString.Replace((char)ProviderConstants.UTF8_ETX, '\0');
            respString = respString.Trim().Replace('\0', ' ');
            
            rxString = "";
            callCompleteEvent.Set();
        }

        /// <summary>
        /// Process setting current print template name response
        /// </summary>
        private void ProcessSetCurrentPrintTemplateNameResponse()
        {
            if (logger.CurrentLevel >= LogLevel.Trace)
                logger.Info("Processing set current print template name message");
            // A NAK returns without clearing or signaling, so the caller times out; an ACK or any
            // other reply clears the buffer and signals.
            string respString = rxString;
            logger.Info("response : {0}", respString);

            if (respString.IndexOf((char)ProviderConstants.UTF8_NAK) >= 0)
            {
                logger.Info("NAK received for SetCurrentPrintTemplateName command");
                return;
            }

            if (respString.IndexOf((char)ProviderConstants.UTF8_ACK) >= 0)
            {
                logger.Info("ACK received for SetCurrentPrintTemplateName command");
            } 

            rxString = "";
            callCompleteEvent.Set();
        }

        /// <summary>
        /// Process get all print template names response
        /// </summary>
        private void ProcessGetAllPrintTemplateNamesResponse()
        {
            if (logger.CurrentLevel >= LogLevel.Trace)
            {
                logger.Info("Processing get all print template names message");
                logger.Info("rxString : " + rxString);
            }

            // A NAK means the printer has no templates; the event is set with the name list still
            // empty.
            if (rxString.IndexOf((char)ProviderConstants.UTF8_NAK) >= 0) //templates name not exist, send back NAK
            {
                logger.Info("NAK received for GetAllPrintTemplateNames command");
                rxString = "";
                ackStatus = ProviderConstants.ETX;
                callCompleteEvent.Set();
                return;
            }
            // Nothing is parsed until an ETX has arrived, so a list spread over several packets is
            // collected first.
            if (rxString.IndexOf((char)ProviderConstants.UTF8_ETX) < 0)
            {
                return;
            }

            int startPos = rxString.LastIndexOf((char)ProviderConstants.UTF8_STX);
            int endPos = rxString.IndexOf((char)ProviderConstants.UTF8_ETX);

            if (startPos < 0 || endPos < 0)
            {
                return;
            }

            if (endPos <= startPos)
            {
                logger.Info("trailer char appear before header, characters before header will be discarded");
                logger.Info("original rxString : " + rxString);
                // Dropping everything before the last STX also removes the early ETX; the
                // recursive call then either parses a complete frame or returns to wait for the
                // ETX that belongs to it.
                rxString = rxString.Substring(startPos);
                logger.Info("discarded rxString : " + rxString);
                ProcessGetAllPrintTemplateNamesResponse();
                return;
            }

            string respString = rxString.Substring(startPos + 1, endPos - (startPos + 1));
            logger.Info("response : {0}", respString);

            respString = respString.Replace((char)ProviderConstants.UTF8_STX, '\0');
            respString = respString.Replace((char)ProviderConstants.UTF8_ETX, '\0');
            respString = respString.Trim().Replace('\0', ' ');
            // The echoed "[/G,1]" prefix is removed and the rest split on commas; "[/G,1]A,B,"
            // yields "A" and "B", because empty entries such as the one after a trailing comma are
            // skipped.
            respString = respString.Replace("[/G,1]","");

            string[] templateNames = respString.Split(',');

            for (int i = 0; i < templateNames.Length; i++)
            {
                if (templateNames[i] != "")
                {
                    printTempateNames.Add(templateNames[i]);
                }
            }

            logger.Info("Template available : " + printTempateNames.Count.ToString());

            rxString = "";
            callCompleteEvent.Set();
        }

        /// <summary>
        /// Process get print template response
        /// </summary>
        private void ProcessGetPrintTemplateResponse()
        {
            if (logger.CurrentLevel >= LogLevel.Trace)
            {
                logger.Info("Processing get print template message");
                logger.Info("Response string : " + rxString);
            }

            // A NAK means the named template does not exist; ackStatus tells
            // SendGetPrintTemplateCommand to return an empty template.
            if (rxString.IndexOf((char)ProviderConstants.UTF8_NAK) >= 0) //templates name not exist, send back NAK
            {
                logger.Info("NAK received for GetPrintTemplate command");
                rxString = "";
                ackStatus = ProviderConstants.NAK;
                callCompleteEvent.Set();
                return;
            }

            // Parsing waits until an ETX is present so a long template spread over several packets
            // is received in full.
            if (rxString.IndexOf((char)ProviderConstants.UTF8_ETX) < 0)
            {
                logger.Info("No ETX received");
                return;
            }
            logger.Info("ETX received");

            int startPos = rxString.LastIndexOf((char)ProviderConstants.UTF8_STX);
            int endPos = rxString.IndexOf((char)ProviderConstants.UTF8_ETX);

            if (startPos < 0 || endPos < 0)
            {
                return;
            }

            if (endPos <= startPos)
            {
                logger.Info("trailer char appear before header, characters before header will be discarded");
                logger.Info("original rxString : " + rxString);
                rxString = rxString.Substring(startPos);
                logger.Info("discarded rxString : " + rxString);
                ProcessGetPrintTemplateResponse();
                return;
            }
            
            string respString = rxString.Substring(startPos + 1, endPos - (startPos + 1));
            logger.Info("response : {0}", respString);

            respString = respString.Replace((char)ProviderConstants.UTF8_STX, '\0');
            respString = respString.Replace((char)ProviderConstants.UTF8_ETX, '\0');
            respString = respString.Trim().Replace('\0', ' ');
            // The echoed "[/G,4]" prefix is removed so only the template text remains.
            printTemplate = respString.Replace("[/G,4]", "");

            logger.Info("Print template string : " + printTemplate);

            StringBuilder cmdPattern1 = new StringBuilder();
            cmdPattern1.Append((char)ProviderConstants.UTF8_ESC);
            cmdPattern1.Append((char)ProviderConstants.UTF8_ESC);
            cmdPattern1.Append("Z");

            StringBuilder cmdPattern2 = new StringBuilder();
            cmdPattern2.Append((char)ProviderConstants.UTF8_ESC);
            cmdPattern2.Append("Z");

            // Every doubled escape before Z is collapsed to a single escape before Z, so the
            // returned template ends in a normal ESC Z trailer.
            printTemplate = printTemplate.Replace(cmdPattern1.ToString(),cmdPattern2.ToString());
            logger.Info("Print template string : " + printTemplate);
            
            rxString = "";
            callCompleteEvent.Set();
        }

        /// <summary>
        /// Process get print all templates response
        /// </summary>
        private void ProcessGetAllPrintTemplatesResponse()
        {
            if (logger.CurrentLevel >= LogLevel.Trace)
                logger.Info("Processing get print all templates message");

            // After a NAK the event is set with printTemplates still empty, so the caller sees no
            // templates.
            if (rxString.IndexOf((char)ProviderConstants.UTF8_NAK) >= 0) //templates name not exist, send back NAK
            {
                logger.Info("NAK received for GetPrintTemplate command");
                rxString = "";
                ackStatus = ProviderConstants.ETX;
                callCompleteEvent.Set();
                return;
            }

            if (rxString.IndexOf((char)ProviderConstants.UTF8_ETX) < 0)
            {
                return;
            }

            int startPos = rxString.LastIndexOf((char)ProviderConstants.UTF8_STX);
            int endPos = rxString.IndexOf((char)ProviderConstants.UTF8_ETX);

            if (startPos < 0 || endPos < 0)
            {
                return;
            }

            if (endPos <= startPos)
            {
                logger.Info("trailer char appear before header, characters before header will be discarded");
                logger.Info("original rxString : " + rxString);
                rxString = rxString.Substring(startPos);
                logger.Info("discarded rxString : " + rxString);
                ProcessGetAllPrintTemplatesResponse();
                return;
            }

            string respString = rxString.Substring(startPos + 1, endPos - (startPos + 1));
            logger.Info("response : {0}", respString);

            respString = respString.Replace((char)ProviderConstants.UTF8_STX, '\0');
            respString = respString.Replace((char)ProviderConstants.UTF8_ETX, '\0');
            respString = respString.Trim().Replace('\0', ' ');
            // The echoed "[/G,2]" prefix is removed, leaving the templates back to back.
            string remainingString = respString.Replace("[/G,2]", "");
            string templateString = "";

            while (remainingString.Length > 0)
            {
                // Each template is cut from the start of the remaining text through its ESC Z
                // trailer, both trailer characters included.
                int headerPos = remainingString.IndexOf(((char)ProviderConstants.UTF8_ESC).ToString() + "A");

                int trailerPos = remainingString.IndexOf(((char)ProviderConstants.UTF8_ESC).ToString() + "Z");
                logger.Info("Remaining print templates string : " + remainingString);
                // When no trailer follows the header, the rest of the text is dropped; with ESC A
                // … ESC Z ESC A … ESC Z the loop produces two templates.
                if (trailerPos > headerPos)
                {
                    templateString = remainingString.Substring(0, trailerPos + 2);

                    StringBuilder cmdPattern1 = new StringBuilder();
                    cmdPattern1.Append((char)ProviderConstants.UTF8_ESC);
                    cmdPattern1.Append((char)ProviderConstants.UTF8_ESC);
                    cmdPattern1.Append("Z");

                    StringBuilder cmdPattern2 = new StringBuilder();
                    cmdPattern2.Append((char)ProviderConstants.UTF8_ESC);
                    cmdPattern2.Append("Z");

                    // Doubled escapes before Z are collapsed the same way as for a single fetched
                    // template.
                    templateString = templateString.Replace(cmdPattern1.ToString(), cmdPattern2.ToString());

                    printTemplates.Add(Encoding.ASCII.GetBytes(templateString));

                    // The rest starts just after the trailer; once the last template has been
                    // taken, the loop ends.
                    if (remainingString.Length > templateString.Length)
                        remainingString = remainingString.Substring(trailerPos + 2);
                    else
                    {
                        remainingString = "";
                    }
                    logger.Info("Print template string : " + templateString);

                }
                else
                {
                    remainingString = "";
                }
            }

            rxString = "";
            callCompleteEvent.Set();
        }

        /// <summary>
        /// Process remove print template response
        /// </summary>
        private void ProcessRemovePrintTemplateResponse()
        {
            if (logger.CurrentLevel >= LogLevel.Trace)
                logger.Info("Processing remove print template message");

            // ackStatus is set so SendRemovePrintTemplateCommand can tell NAK from ACK; a reply
            // holding neither still signals, leaving ackStatus at the cleared value the sender
            // treats as success.
            if (rxString.IndexOf((char)ProviderConstants.UTF8_NAK) >= 0) //templates name not exist, send back NAK
            {
                ackStatus = ProviderConstants.NAK;
                logger.Info("NAK received for RemovePrintTemplate command");
                rxString = "";
                callCompleteEvent.Set();
                return;
            }

            if (rxString.IndexOf((char)ProviderConstants.UTF8_ACK) >= 0)
            {
                ackStatus = ProviderConstants.ACK;
                logger.Info("ACK received for RemovePrintTemplate command");
                rxString = "";
                callCompleteEvent.Set();
                return;
            }

            rxString = "";
            callCompleteEvent.Set();
        }

        /// <summary>
        /// Decode status code
        /// </summary>
        /// <param name="statusCode"></param>
        /// <returns></returns>
        private String DecodeStatus(char statusCode)
        {
            // The result is the status byte as two lowercase hex digits, a hyphen and a
            // description: '0' gives "30-No error", 'b' gives "62-Head open", and an unlisted 'z'
            // gives "7a-Unknown error".
            StringBuilder sbFullCode = new StringBuilder();
            byte statusByte = (byte)statusCode;
            sbFullCode.AppendFormat("{0:x}", (statusByte >> 4));
            sbFullCode.AppendFormat("{0:x}", (statusByte & 0xF));
            sbFullCode.Append("-");
            switch (statusCode)
            {
                case '0':   // 0x30
                    sbFullCode.Append("No error");
                    break;
                case '1':   // 0x31
                    sbFullCode.Append("Ribbon near end");
                    break;
                case '2':   // 0x32
                    sbFullCode.Append("Buffer near full");
                    break;
                case '3':   // 0x33
                    sbFullCode.Append("Ribbon near end & buffer near full");
                    break;
                case '4':   // 0x34
                    sbFullCode.Append("Print stop (no error)");
                    break;
                case 'A':   // 0x41
                    sbFullCode.Append("Wait to receive data, no error");
                    break;
                case 'B':   // 0x42
                    sbFullCode.Append("Wait to receive data, ribbon near end");
                    break;
                case 'C':   // 0x43
                    sbFullCode.Append("Wait to receive data, buffer near full");
                    break;
                case 'D':   // 0x44
                    sbFullCode.Append("Wait to receive data, ribbon near end & buffer near full");
                    break;
                case 'E':   // 0x45
                    sbFullCode.Append("Wait to receive data, print stop (no error)");
                    break;
                case 'G':   // 0x47
                    sbFullCode.Append("Printing, no error");
                    break;
                case 'H':   // 0x48
                    sbFullCode.Append("Printing, ribbon near end");
                    break;
                case 'I':   // 0x49
                    sbFullCode.Append("Printing, buffer near full");
                    break;
                case 'J':   // 0x4a
                    sbFullCode.Append("Printing, ribbon near end & buffer near full");
                    break;
                case 'K':   // 0x4b
                    sbFullCode.Append("Printing, print stop (no error)");
                    break;
                case 'M':   // 0x4d
                    sbFullCode.Append("Standby, no error");
                    break;
                case 'N':   // 0x4e
                    sbFullCode.Append("Standby, ribbon near end");
                    break;
                case 'O':   // 0x4f
                    sbFullCode.Append("Standby, buffer near full");
                    break;
                case 'P':   // 0x50
                    sbFullCode.Append("Standby, ribbon near end & buffer near full");
                    break;
                case 'S':   // 0x53
                    sbFullCode.Append("Analysis, no error");
                    break;
                case 'T':   // 0x54
                    sbFullCode.Append("Analysis, ribbon near end");
                    break;
                case 'U':   // 0x55
                    sbFullCode.Append("Analysis, buffer near full");
                    break;
                case 'V':   // 0x56
                    sbFullCode.Append("Analysis, ribbon near end & buffer near full");
                    break;
                case 'W':   // 0x57
                    sbFullCode.Append("Analysis, print stop (no error)");
                    break;
                case 'b':   // 0x62
                    sbFullCode.Append("Head open");
                    break;
                case 'c':   // 0x63
                    sbFullCode.Append("Paper end");
                    break;
                case 'd':   // 0x64
                    sbFullCode.Append("Ribbon end");
                    break;
                case 'e':   // 0x65
                    sbFullCode.Append("Media error");
                    break;
                case 'f':   // 0x66
                    sbFullCode.Append("Sensor error");
                    break;
                case 'g':   // 0x67
                    sbFullCode.Append("Head error");
                    break;
                case 'i':   // 0x69
                    sbFullCode.Append("Card error");
                    break;
                case 'j':   // 0x6a
                    sbFullCode.Append("Cutter error");
                    break;
                case 'k':   // 0x6b
                    sbFullCode.Append("Other error");
                    break;
                default:   
                    sbFullCode.Append("Unknown error");
                    break;
            }

            return sbFullCode.ToString();
        }

        /// <summary>
        /// Process Get Supported Air Protocol Response
        /// </summary>
        private void ProcessGetSupportedAirProtocolResponse()
        {
            logger.Info("Processing get supported air protocol message");

            // After a NAK the event is set without touching properties.airProtocolSupported, which
            // keeps the empty array assigned before the request.
            if (rxString.IndexOf((char)ProviderConstants.UTF8_NAK) >= 0)
            {
                logger.Info("NAK received for ProcessGetSupportedAirProtocolResponse command");
                rxString = "";
                callCompleteEvent.Set();
                return;
            }

            int startPos = rxString.LastIndexOf((char)ProviderConstants.UTF8_STX);
            int endPos = rxString.IndexOf((char)ProviderConstants.UTF8_ETX);

            if (startPos < 0 || endPos < 0)
            {
                return;
            }

            if (endPos <= startPos)
            {
                rxString = "";
                return;
            }

            string respString = rxString.Substring(startPos + 1, endPos - (startPos + 1));
            logger.Info("response : {0}", respString);

            respString = respString.Replace((char)ProviderConstants.UTF8_STX, '\0');
            respString = respString.Replace((char)ProviderConstants.UTF8_ETX, '\0');
            respString = respString.Trim().Replace('\0', ' ');
            // The echoed "[/A,0]" prefix is removed and the rest split on commas; "[/A,0]P1,P2"
            // gives {"P1", "P2"}. Empty entries are kept here, unlike in the template name list.
            respString = respString.Replace("[/A,0]", "");

            properties.airProtocolSupported = respString.Split(',');

            rxString = "";
            callCompleteEvent.Set();
        }

        /// <summary>
        /// Process Get Current Air Protocol Response
        /// </summary>
        private void ProcessGetCurrentAirProtocolResponse()
        {
            logger.Info("Processing get current air protocol message");

            // Same handling as the supported-protocol reply, with the "[/A,1]" echo removed and
            // the result stored in airProtocolInUse.
            if (rxString.IndexOf((char)ProviderConstants.UTF8_NAK) >= 0)
            {
                logger.Info("NAK received for ProcessGetCurrentAirProtocolResponse command");
                rxString = "";
                callCompleteEvent.Set();
                return;
            }

            int startPos = rxString.LastIndexOf((char)ProviderConstants.UTF8_STX);
            int endPos = rxString.IndexOf((char)ProviderConstants.UTF8_ETX);

            if (startPos < 0 || endPos < 0)
            {
                return;
            }

            if (endPos <= startPos)
            {
                rxString = "";
                return;
            }

            string respString = rxString.Substring(startPos + 1, endPos - (startPos + 1));
            logger.Info("response : {0}", respString);

            respString = respString.Replace((char)ProviderConstants.UTF8_STX, '\0');
            respString = respString.Replace((char)ProviderConstants.UTF8_ETX, '\0');
            respString = respString.Trim().Replace('\0', ' ');
            respString = respString.Replace("[/A,1]", "");

            properties.airProtocolInUse = respString.Split(',');

            rxString = "";
            callCompleteEvent.Set();
        }

        /// <summary>
        /// Process Set Current Air Protocol Response
        /// </summary>
        private void ProcessSetCurrentAirProtocolResponse()
        {
            logger.Info("Processing set current air protocol message");

            // ackStatus is set from NAK or ACK; any other reply signals with the cleared value,
            // which the sender treats as success.
            if (rxString.IndexOf((char)ProviderConstants.UTF8_NAK) >= 0)
            {
                ackStatus = ProviderConstants.NAK;
                logger.Info("NAK received for SetCurrentAirProtocol command");
                rxString = "";
                callCompleteEvent.Set();
                return;
            }

            if (rxString.IndexOf((char)ProviderConstants.UTF8_ACK) >= 0)
            {
                ackStatus = ProviderConstants.ACK;
                logger.Info("ACK received for SetCurrentAirProtocol command");
                rxString = "";
                callCompleteEvent.Set();
                return;
            }

            rxString = "";
            callCompleteEvent.Set();
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Create the default printer profile
        /// </summary>
        internal PropertyProfile GetDefaultPropertyProfile()
        {
            // The default profile holds only the vendor and the request timeout from the cached
            // properties.
            PropertyProfile defaultProfile = new PropertyProfile("default");

            defaultProfile.Add(new PropertyKey("General", "Vendor"), properties.vendor);
            defaultProfile.Add(new PropertyKey("Command", "Request Timeout"), properties.requestTimeout);
            return defaultProfile;
        }

        /// <summary>
        /// The capability list is fixed in code and is not queried from the printer.
        /// </summary>
        internal List<DeviceCapability> GetDeviceCapabilities()
        {
            List<DeviceCapability> capabilities = new List<DeviceCapability>();

            capabilities.Add(DeviceCapability.ApplyPropertyProfile);
            capabilities.Add(DeviceCapability.AutoDiscovery);
            capabilities.Add(DeviceCapability.AddPrintTemplate);
            capabilities.Add(DeviceCapability.GetCurrentPrintTemplateName);
            capabilities.Add(DeviceCapability.SetCurrentPrintTemplateName);
            capabilities.Add(DeviceCapability.GetAllPrintTemplateNames);
            capabilities.Add(DeviceCapability.GetPrintTemplate);
            capabilities.Add(DeviceCapability.GetAllPrintTemplates);
            capabilities.Add(DeviceCapability.GetStandardizedPrintTemplate);
            capabilities.Add(DeviceCapability.RemovePrintTemplate);
            capabilities.Add(DeviceCapability.AddPrintTemplate);
            capabilities.Add(DeviceCapability.GetProperty);
            capabilities.Add(DeviceCapability.GetTagData);
            capabilities.Add(DeviceCapability.PrintTag);
            capabilities.Add(DeviceCapability.SetCurrentPrintTemplateName);
            capabilities.Add(DeviceCapability.SetProperty);
            capabilities.Add(DeviceCapability.TagPrintedNotificationEvent);
            capabilities.Add(DeviceCapability.VendorDefinedCommands);
            capabilities.Add(DeviceCapability.WriteTagData);
            capabilities.Add(DeviceCapability.FirmwareUpgrade);
            capabilities.Add(DeviceCapability.FirmwareUpgradeProgress);
            capabilities.Add(DeviceCapability.FirmwareCompatibilityCheck);

            return capabilities;
        }


        /// <summary>
        /// Fetches the named template and returns the number after its ESC YS, header; a missing
        /// template or header gives 0, and a non-numeric number throws FormatException.
        /// </summary>
        private int GetTemplateFormatNo(String templateName)
        {
            logger.Info("GetTemplateFormatNo called for template name : " + templateName);
            string printTmplDataStr = "";

            GetPrintTemplateCommand getCommand =
                new GetPrintTemplateCommand(templateName);

            SendGetPrintTemplateCommand(getCommand);
            if (getCommand.Response != null)
            {
                printTmplDataStr = Encoding.ASCII.GetString(getCommand.Response.GetTemplate());
            }
            int formatNo = 0;
            string tempStr = "";
            int formatNoHeader = printTmplDataStr.IndexOf(((char)ProviderConstants.UTF8_ESC).ToString() + "YS,");

            logger.Info("formatNoHeader : " + formatNoHeader.ToString());

            if (formatNoHeader < 0)
            {
                return 0;
            }

            tempStr = printTmplDataStr.Substring(formatNoHeader, printTmplDataStr.IndexOf((char)ProviderConstants.UTF8_ESC, formatNoHeader + 1) - formatNoHeader);
            logger.Info("Format no string : " + tempStr);
            tempStr = tempStr.Replace(((char)ProviderConstants.UTF8_ESC).ToString() + "YS,", "");
            logger.Info("Format no string : " + tempStr);
            formatNo = Int32.Parse(tempStr);

            return formatNo;
        }

        /// <summary>
        /// Each call sends a full template list request and checks the name with an exact,
        /// case-sensitive Contains; a timeout counts as not found.
        /// </summary>
        private bool PrintTemplateNameExist(String templateName)
        {
            logger.Info("PrintTemplateNameExist called : '" + templateName + "'");
            GetAllPrintTemplateNamesCommand all = new GetAllPrintTemplateNamesCommand();
            SendGetAllPrintTemplateNamesCommand(all);

            if (all.Response != null)
            {
                logger.Info("Response from SendGetAllPrintTemplateNamesCommand is null");
                foreach (string name in all.Response.TemplateNames)
                {
                    logger.Info("Template available : '" + name + "'");
                }

                if (all.Response.TemplateNames.Contains(templateName))
                {
                    return true;
                }
            }
            else
            {
                logger.Info("Response from SendGetAllPrintTemplateNamesCommand is null");
            }
            return false;
        }

        /// <summary>
        /// Counts templates with a fresh list request; a timeout counts as zero templates.
        /// </summary>
        private int PrintTemplateCount()
        {
            GetAllPrintTemplateNamesCommand all = new GetAllPrintTemplateNamesCommand();
            SendGetAllPrintTemplateNamesCommand(all);

            if (all.Response != null)
            {
                return all.Response.TemplateNames.Count;
            }
            
            return 0;
        }

        /// <summary>
        /// Starting from the requested number, steps upward until no stored template contains ESC
        /// YS, followed by the number as plain or three-digit text. With templates holding YS,1 and
        /// YS,002, a request for 1 moves to 2, then to 3, and returns 3. If no templates can be
        /// read, the requested number is returned unchanged.
        /// </summary>
        private int GetAvailableTemplateFormatNo(int formatNo)
        {
            GetAllPrintTemplatesCommand all = new GetAllPrintTemplatesCommand();
            SendGetAllPrintTemplatesCommand(all);

            Collection<string> allTemplates = null;

            if (all.Response != null)
            {
                allTemplates = new Collection<string>();
                
                for (int i = 0; i < all.Response.Templates.Count; i++)
                {
                    allTemplates.Add(Encoding.ASCII.GetString(all.Response.Templates[i]));
                }
            }

            if (allTemplates == null || allTemplates.Count == 0)
            {
                return formatNo;
            }

            bool found = false;

            while (!found)
            {
                for (int i = 0; i < allTemplates.Count; i++)
                {
                    // A match breaks out of the inner loop with found still false, so the outer
                    // loop increments formatNo and scans all templates again.
                    if (allTemplates[i].Contains(((char)ProviderConstants.UTF8_ESC).ToString() + "YS," + formatNo.ToString()) ||
                        allTemplates[i].Contains(((char)ProviderConstants.UTF8_ESC).ToString() + "YS," + formatNo.ToString("000")))
                    {
                        break;
                    }

                    // Reaching the last template without a match means the number is free.
                    if (i == allTemplates.Count - 1)
                        found = true;

                    if (found)
                        break;
                }

                if (!found)
                    formatNo++;
            }

            return formatNo;
        }

        /// <summary>
        /// Get Current Property Profile
        /// </summary>
        internal PropertyProfile GetCurrentPropertyProfile()
        {
            logger.Info("GetCurrentPropertyProfile called");
            PropertyProfile current = new PropertyProfile("current");
            // Entries are added in a fixed order, and any exception, such as a null value or a
            // non-numeric command port in Int32.Parse, stops further additions; the partial
            // profile is still returned after the error is logged.
            try
            {                
                current.Add(new PropertyKey("General", "Vendor"), properties.vendor);
                logger.Info("Vendor : " + properties.vendor.ToString());
                current.Add(new PropertyKey("General", "Name"), properties.name);
                logger.Info("Name : " + properties.name.ToString());
                current.Add(new PropertyKey("General", "Firmware version"), properties.firmware);
                logger.Info("Firmware version : " + properties.firmware.ToString());
                current.Add(new PropertyKey("General", "Location"), properties.location);
                logger.Info("Firmware version : " + properties.location.ToString());
                logger.Info("Firmware version : " + properties.description.ToString());
                current.Add(new PropertyKey("RF", "Air Protocols Supported"), properties.airProtocolSupported);
                logger.Info("Air Protocols Supported : " + properties.airProtocolSupported);
                current.Add(new PropertyKey("RF", "Air Protocols In Use"), properties.airProtocolInUse);
                logger.Info("Air Protocols In Use : " + properties.airProtocolInUse);
                current.Add(new PropertyKey("Command", "Request Timeout"), properties.requestTimeout);
                logger.Info("Request Timeout : " + properties.requestTimeout.ToString());
                current.Add(new PropertyKey("Network", "IP Address"), properties.ipAddress);
                logger.Info("IP Address : " + properties.ipAddress.ToString());
                current.Add(new PropertyKey("Network", "Supported Transport Types"),
                    properties.supportedConnType);
                logger.Info("Supported Transport Types : " + properties.supportedConnType.ToString());
                current.Add(new PropertyKey("Network", "Command Port"),
                    Int32.Parse(properties.commandPort));
                logger.Info("Command Port : " + properties.commandPort.ToString());
                current.Add(new PropertyKey("General", "Description"), properties.description);
                logger.Info("General : " + properties.description);
            }
            catch (Exception ex)
            {
                logger.Error("Error in getting current property profile {0}", ex);
            }
            
            return current;
        }

        /// <summary>
        /// Applies one named property, matched case-insensitively; only the air protocol contacts
        /// the printer. Returns an empty string on success, and also for names it does not know.
        /// </summary>
        private String SetProperty(String name, String value)
        {
            logger.Info("SetProperty called");
            logger.Info("Name : " + name + " Value : " + value);
            string errorString = "";

            if (name.ToUpper() == "Request Timeout".ToUpper())
            {
                // The new timeout applies at once to every later reply wait that uses
                // dataWaitTime; a non-numeric value throws FormatException before either field
                // changes.
                dataWaitTime = Int32.Parse(value);
                properties.requestTimeout = Int32.Parse(value);
            }
            else if (name.ToUpper() == "Air Protocols In Use".ToUpper())
            {
                // The cached value is updated only after the printer has accepted the change.
                errorString = SendSetCurrentAirProtocolCommand(value);
                if (errorString == "")
                {
                    properties.airProtocolInUse = value.Split(',');//put only 1 protocol
                }
            }
            else if (name.ToUpper() == "Description".ToUpper())
            {
                properties.description = value;
            }
            else if (name.ToUpper() == "Location".ToUpper())
            {
                properties.location = value;
            }
            else if (name.ToUpper() == "Name".ToUpper())
            {
                properties.name = value;
            }

            return errorString;
        }

        /// <summary>
        /// A field counts as a barcode when its remaining command starts with ESC B, ESC D or ESC
        /// VC.
        /// </summary>
        private Boolean IsBarcodeField(String fieldCmdString)
        {
            if (fieldCmdString.StartsWith(((char)ProviderConstants.UTF8_ESC).ToString() + "B") ||
                fieldCmdString.StartsWith(((char)ProviderConstants.UTF8_ESC).ToString() + "D") ||
                fieldCmdString.StartsWith(((char)ProviderConstants.UTF8_ESC).ToString() + "VC"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A field counts as RFID when its command starts with ESC IP0, the same command used to
        /// write tag data.
        /// </summary>
        private Boolean IsRFIDField(String fieldCmdString)
        {
            if (fieldCmdString.StartsWith(((char)ProviderConstants.UTF8_ESC).ToString() + "IP0"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Maps a barcode command prefix to a display name; the first matching prefix wins, and an
        /// unknown prefix returns an empty string so the caller leaves the type out.
        /// </summary>
        private String getBarcodeType(String cmdStr)
        {
            string esc = ((char)ProviderConstants.UTF8_ESC).ToString();

            if (cmdStr.StartsWith(esc + "B0"))
            {
                return "NW-7（Codabar) (Ratio 1:3)"; 
            }
            if (cmdStr.StartsWith(esc + "B1"))
            {
                return "CODE39 (Ratio 1:3)";
            }
            if (cmdStr.StartsWith(esc + "B2"))
            {
                return "Interleaved 2 of 5 (Ratio 1:3)";
            }
            if (cmdStr.StartsWith(esc + "B3"))
            {
                return "JAN/EAN-13 (Fixed)";
            }
            if (cmdStr.StartsWith(esc + "B4"))
            {
                return "JAN/EAN-8 (Fixed)";
            }
            if (cmdStr.StartsWith(esc + "B5"))
            {
                return "Industrial 2 of 5 (Ratio 1:3)";
            }
            if (cmdStr.StartsWith(esc + "B6"))
            {
                return "Matrix 2 of 5 (Ratio 1:3)";
            }
            if (cmdStr.StartsWith(esc + "BA"))
            {
                return "MSI (Fixed)";
            }
            if (cmdStr.StartsWith(esc + "BC"))
            {
                return "CODE93 (Fixed)";
            }
            if (cmdStr.StartsWith(esc + "BE"))
            {
                return "UPC-E (Fixed)";
            }
            if (cmdStr.StartsWith(esc + "BF"))
            {
                return "Bookland (Fixed)";
            }
            if (cmdStr.StartsWith(esc + "BG"))
            {
                return "CODE128 (Fixed)";
            }
            if (cmdStr.StartsWith(esc + "BH"))
            {
                return "UPC-A (Fixed)";
            }
            if (cmdStr.StartsWith(esc + "BI"))
            {
                return "UCC/EAN128 (Fixed)";
            }
            if (cmdStr.StartsWith(esc + "BP"))
            {
                return "Postnet (Ration 1:3)";
            }
            if (cmdStr.StartsWith(esc + "D0"))
            {
                return "NW-7（Codabar）(Ratio 1:2)";
            }
            if (cmdStr.StartsWith(esc + "D1"))
            {
                return "CODE39 (Ratio 1:2)";
            }
            if (cmdStr.StartsWith(esc + "D2"))
            {
                return "Interleaved 2 of 5 (Ratio 1:2)";
            }
            if (cmdStr.StartsWith(esc + "D3"))
            {
                return "JAN/EAN-13 (Fixed)";
            }
            if (cmdStr.StartsWith(esc + "D4"))
            {
                return "JAN/EAN-8 (Fixed)";
            }
            if (cmdStr.StartsWith(esc + "D5"))
            {
                return "Industrial 2 of 5 (Ratio 1:2)";
            }
            if (cmdStr.StartsWith(esc + "D6"))
            {
                return "Matrix 2 of 5 (Ratio 1:2)";
            }
            if (cmdStr.StartsWith(esc + "DH"))
            {
                return "UPC-A (Fixed)";
            }
            if (cmdStr.StartsWith(esc + "BD0"))
            {
                return "NW-7（Codabar）(Ratio 2:5)";
            }
            if (cmdStr.StartsWith(esc + "BD1"))
            {
                return "CODE39 (Ratio 2:5)";
            }
            if (cmdStr.StartsWith(esc + "BD2"))
            {
                return "Interleaved 2 of 5 (Ratio 2:5)";
            }
            if (cmdStr.StartsWith(esc + "BD3"))
            {
                return "JAN/EAN-13 (Fixed)";
            }
            if (cmdStr.StartsWith(esc + "BD4"))
            {
                return "JAN/EAN-8 (Fixed)";
            }
            if (cmdStr.StartsWith(esc + "BD5"))
            {
                return "Industrial 2 of 5 (Ratio 2:5)";
            }
            if (cmdStr.StartsWith(esc + "BD6"))
            {
                return "Matrix 2 of 5 (Ratio 2:5)";
            }
            if (cmdStr.StartsWith(esc + "BDH"))
            {
                return "UPC-A (Fixed)";
            }
            if (cmdStr.StartsWith(esc + "BT0"))
            {
                return "NW-7 CodeBar";
            }
            if (cmdStr.StartsWith(esc + "BT1"))
            {
                return "CODE39";
            }
            if (cmdStr.StartsWith(esc + "BT2"))
            {
                return "Interleaved 2 of 5";
            }
            if (cmdStr.StartsWith(esc + "BT5"))
            {
                return "Industrial 2 of 5";
            }
            if (cmdStr.StartsWith(esc + "BT6"))
            {
                return "Matrix 2 of 5";
            }
            if (cmdStr.StartsWith(esc + "BQ"))
            {
                return "2D QR Code";
            }
            if (cmdStr.StartsWith(esc + "VC"))
            {
                return "2D Veri Code";
            }
            if (cmdStr.StartsWith(esc + "BV"))
            {
                return "2D MAXI Code";
            }
            if (cmdStr.StartsWith(esc + "BK"))
            {
                return "2D PDF417 Code";
            }
            if (cmdStr.StartsWith(esc + "BX"))
            {
                return "2D Data Matrix Code";
            }
            
            return "";
        }

        /// <summary>
        /// Writes the property object as XML to deviceId.xml, a relative path resolved against the
        /// process's current directory, replacing any existing file. Length &gt; 4 means deviceId
        /// is not empty, since ".xml" alone is four characters.
        /// </summary>
        private void SavePersistantProperty(PersistantPrinterProperty persistantProperty)
        {
            logger.Info("SavePersistantProperty called for device id " + deviceId);
            logger.Info("Persistant current template = " + persistantProperty.currentTemplate);
            string file = "";
            
            file = deviceId + ".xml";
            logger.Info("Persistant file : " + file);

            if (file.Length > 4)
            {
                XmlSerializer s = new XmlSerializer(typeof(PersistantPrinterProperty));
                TextWriter w = new StreamWriter(file, false);

                s.Serialize(w, persistantProperty);
                w.Close();
            }
        }

        /// <summary>
        /// Reads deviceId.xml back; a missing file makes the StreamReader throw, which is why Open
        /// calls DefaultPersistantProperty first. With an empty deviceId the file is skipped and a
        /// new default object is returned.
        /// </summary>
        private PersistantPrinterProperty RetrievePersistantProperty()
        {
            logger.Info("RetrievePersistantProperty called for device id " + deviceId);

            string file = "";
            file = deviceId + ".xml";

            PersistantPrinterProperty cache = new PersistantPrinterProperty();

            if (file.Length > 4)
            {
                XmlSerializer s = new XmlSerializer(typeof(PersistantPrinterProperty));
                TextReader r = new StreamReader(file);

                cache = (PersistantPrinterProperty)s.Deserialize(r);
                r.Close();
            }

            logger.Info("Persistant current template = " + cache.currentTemplate);

            return cache;
        }

        /// <summary>
        /// Creates the persistence file from the given object only when it does not exist yet, so
        /// an existing saved template name is never overwritten; any exception is logged and
        /// swallowed.
        /// </summary>
        private void DefaultPersistantProperty(PersistantPrinterProperty persistantProperty)
        {
            logger.Info("DefaultPersistantProperty called");
            
            string file = "";

            try
            {
                file = deviceId + ".xml";

                //save default templates file if the file does not exist
                if (file.Length > 4 && !File.Exists(file))
                {
                    SavePersistantProperty(persistantProperty);
                }

            }  catch (Exception e)
            {
                logger.Error(e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Progress is a fraction between 0 and 1, not a percentage; 2024 of 10000 characters gives
        /// 0.2024.
        /// </summary>
        private void raiseFirmwareUpdateProgressEvent(int totalLen, int sentLen)
        {
            float progress = (float)sentLen / (float)totalLen;

            FirmwareUpgradeProgressEvent updateProcessEvent = new FirmwareUpgradeProgressEvent(EventLevel.Normal, 
                "Updating firmware ...", progress);

            handleAsynchronousFirmwareUpdate(updateProcessEvent);
        }

        /// <summary>
        /// Progress events are wrapped in a Notification and raised through the printer object; a
        /// null event is logged as fatal and dropped.
        /// </summary>
        private void handleAsynchronousFirmwareUpdate( FirmwareUpgradeProgressEvent updateProcessEvent )
        {
            if (updateProcessEvent != null)
            {
                Notification notification = new Notification(updateProcessEvent);
                printer.raiseNotificationEvent(new NotificationEventArgs(notification));
            }
            else
            {
                logger.Fatal("NULL FirmwareUpdateProgress event received");
            } 
        }

        /// <summary>
        /// Declared internal so other classes in the assembly can raise tag-printed notifications
        /// through the same printer object; a null event is logged and dropped.
        /// </summary>
        internal void handleAsynchronousTagPrintedEvent(TagPrintedEvent tagPrintedEvent)
        {
            if (tagPrintedEvent != null)
            {
                Notification notification = new Notification(tagPrintedEvent);
                printer.raiseNotificationEvent(new NotificationEventArgs(notification));
            }
            else
            {
                logger.Fatal("NULL TagPrintedEvent event received");
            }
        }


        #endregion
    }    
}
