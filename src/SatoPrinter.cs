/*
 * Represents one networked printer to the RFID device-provider framework: it accepts commands,
 * answers metadata, capability and source queries, and raises response and notification events.
 * The constructor builds the device identity from the transport settings. SetupConnection must run
 * next: it creates a SatoPrinterCommLayer, hands it to the provider's shared connection manager,
 * fills the capability, source and property-metadata tables that the query methods read, and
 * registers with the shared notifications manager. SendMessage passes each command, together with
 * the comm layer, to BaseCommand and turns the array it returns into a CmdResponseEvent. Close
 * unregisters from both managers and clears the connected flag that SendMessage and Dispose check.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.SensorServices.Rfid.Client;
using Microsoft.SensorServices.Rfid.Dspi;
using Microsoft.SensorServices.Rfid.Dspi.ProviderLibrary;
using Microsoft.SensorServices.Rfid.Utilities;

namespace Microsoft.RadioFrequencyIdentification.DeviceServiceProviderInterface.Telrivia
{
    // The PhysicalDeviceProxy (PDP) base class serializes the commands sent to the physical device.
    public class SatoPrinter : PhysicalDeviceProxy, IDisposable
    {
        /// <summary>
        /// Built once in the constructor with the id derived from the host there; it is not rebuilt
        /// when SetupConnection later replaces deviceId.
        /// </summary>
        internal readonly Microsoft.SensorServices.Rfid.Dspi.DeviceInformation deviceInfo;
        private string deviceId = "";
        /// <summary>
        /// Set by SetupConnection, cleared by Close, and overwritten by IsConnectionAlive with the
        /// connection manager's answer.
        /// </summary>
        private bool connected;
        private ILogger logger;
        private PropertyProfile currentPropertyProfile;
        private PropertyProfile defaultPropertyProfile;
        private Dictionary<string, SourceType> sourceNames;
        private List<DeviceCapability> deviceCapabilityList;
        /// <summary>
        /// Maps each group name to that group's property metadata. Only InitRfidEntityMetadata
        /// fills it, so metadata queries need SetupConnection to have run first.
        /// </summary>
        private Dictionary<string, Dictionary<PropertyKey,
           RfidDevicePropertyMetadata>> propertyMetaDatas;

        private ProviderHelper helper = ProviderHelper.getInstance();
        /// <summary>
        /// Created by SetupConnection; any method that logs myCommLayer.Name or forwards to it
        /// fails before then.
        /// </summary>
        private SatoPrinterCommLayer myCommLayer;
        private BaseCommand baseCommand;

        public override event EventHandler<ResponseEventArgs> CmdResponseEvent;
        public override event EventHandler<NotificationEventArgs> DeviceNotificationEvent;

        
        public SatoPrinter(ConnectionInformation deviceInfo, ILogger logger)
        {
            this.logger = logger;
            TcpTransportSettings transportSettings = (TcpTransportSettings)deviceInfo.TransportSettings;
            // The id is whatever helper.GetMacAddress returns for the configured host.
            deviceId = helper.GetMacAddress(transportSettings.Host);
            this.deviceInfo = new DeviceInformation(deviceId, deviceInfo, null);
            // defaultPropertyProfile has not been assigned yet, so this stores null; the
            // CurrentPropertyProfile getter replaces it from the comm layer once a comm layer
            // exists.
            CurrentPropertyProfile = DefaultPropertyProfile;
            baseCommand = new BaseCommand(this.logger);
        }
        /** This method communicates with the SatoPrinterCommLayer
         *  
         */
        public override FirmwareComparisonInformation CheckFirmwareCompatibility(string firmwareLocation)
        {
            logger.Info("CheckFirmwareCompatibility called.");
            // Forwards to myCommLayer, so it only works after SetupConnection.
            return myCommLayer.CheckFirmwareCompatibility(firmwareLocation);
        }

        /// <summary>
        /// This method returns the device information
        /// </summary>
        /// <returns>DeviceInformation</returns>
        public override DeviceInformation DeviceInformation
        {
            get { return deviceInfo; }
        }
        /// <summary>
        /// This method sends a command to defined source.
        /// </summary>
        /// <param name="sourceName">Source to which the message would be delivered.</param>
        /// <param name="command">Command object containing details of the command.</param>
        /// <returns>void</returns>
        public override void SendMessage(string sourceName, Command command)
        {
            logger.Info("SendMessage called with source {0} ", sourceName);
            // sourceName is only logged; every command goes down the same path whatever its
            // source.
            this.SendMessage(command);
        }
        /// <summary>
        /// This method sends a command to the Device
        /// </summary>
        /// <param name="command">Command object containing details of the command.</param>
        /// <returns>void</returns>
        public override void SendMessage(Command command)
        {
            logger.Info("SendMessage called for command {0}", command);
            if (connected)
            {
                // Locking on this object lets only one command at a time go through handleCommand
                // on this printer, and the response event is raised while the lock is held.
                lock (this)
                {
                    // The result is read as element 0 holding the Command and an optional element
                    // 1 holding a CommandError; a null or empty result raises no event.
                    object[] rsp = this.baseCommand.handleCommand(command, myCommLayer);
                    if (rsp != null && rsp.Length > 0)
                    {
                        // For example, {cmd, err} with a non-null err raises an error response,
                        // while {cmd} or {cmd, null} raises a plain response.
                        if (rsp.Length == 2 && rsp[1] != null)
                        {
                            raiseCommandEvent(new ResponseEventArgs((Command)rsp[0], (CommandError)rsp[1]));
                        }
                        else
                        {
                            raiseCommandEvent(new ResponseEventArgs((Command)rsp[0]));
                        }
                    }
                }
            }
            else
            {
                // Commands sent before SetupConnection or after Close fail with the shared
                // connection-down exception.
                throw ProviderConstants.connectionDownException;
            }
        }
        /// <summary>
        /// This method gets the property metadata.
        /// </summary> 
        /// <param name="propertyGroupName">PropertyGroupName.</param>
        /// <returns>PropertyMetadata containing property metadata for the specified property group.</returns>
        public override Dictionary<PropertyKey, RfidDevicePropertyMetadata> GetPropertyMetadata(string
           propertyGroupName)
        {
            logger.Info("GetPropertyMetadata called on Device {0} for group name {1}",
               myCommLayer.Name, propertyGroupName);

            // A null group name returns a new dictionary that merges every group's entries. For a
            // named group the stored dictionary is returned directly, so a caller that modifies it
            // changes this printer's table.
            if (propertyGroupName == null)
            {
                Dictionary<PropertyKey, RfidDevicePropertyMetadata> returnAll =
                   new Dictionary<PropertyKey,
                   RfidDevicePropertyMetadata>();
                foreach (string group in propertyMetaDatas.Keys)
                {
                    foreach (PropertyKey pkey in propertyMetaDatas[group].Keys)
                    {
                        // Dictionary.Add throws ArgumentException if two groups hold equal keys.
                        returnAll.Add(pkey, propertyMetaDatas[group][pkey]);
                    }
                }
                return returnAll;
            }
            else if (!propertyMetaDatas.ContainsKey(propertyGroupName))
            {
                // A group name that is not in the table fails with provider error code "1000".
                throw new RfidProviderException
                   ("Unknown Property Group Name",
                   "1000");
            }
            return propertyMetaDatas[propertyGroupName];
        }
        /// <summary>
        /// This method gets the property group names.
        /// </summary> 
        /// <returns>Collection of property group names.</returns>
        public override Collection<string> GetPropertyGroupNames()
        {
            logger.Info("GetPropertyGroupNames called on Device {0}", myCommLayer.Name);
            // These seven names match the groups that InitRfidEntityMetadata adds; Source, Tag
            // Read and Notification hold no properties.
            List<string> groups = new List<string>();
            groups.Add("General");
            groups.Add("RF");
            groups.Add("Source");
            groups.Add("Tag Read");
            groups.Add("Network");
            groups.Add("Command");
            groups.Add("Notification");

            return new Collection<string>(groups);
        }
        /// <summary>
        /// This method sets up the connection to the Device.
        /// </summary> 
        /// <param name="authenticationInfo">Object containing Authentication Information.</param>
        /// <returns>void.</returns>
        public override void SetupConnection(AuthenticationInformation authenticationInfo)
        {
            if (logger.CurrentLevel >= LogLevel.Fine)
            {
                logger.Info("Opening printer connection - " + deviceInfo.DeviceId);
            }
            // The comm layer is created with this printer's transport settings and the caller's
            // authentication info, then handed to the shared connection manager to connect.
            myCommLayer = new SatoPrinterCommLayer(this,
               deviceInfo.ConnectionInformation.TransportSettings, authenticationInfo, 
               logger);
            SatoPrinterProvider.connectionManager.SetupConnection(this, 
               myCommLayer, deviceInfo.ConnectionInformation.TransportSettings);
            // Replaces the id taken from the MAC address in the constructor with the comm layer's
            // id; deviceInfo keeps the earlier one.
            deviceId = myCommLayer.DeviceId;
            /*Get additional device specific information from comm layer*/
            deviceCapabilityList = myCommLayer.GetDeviceCapabilities();
            defaultPropertyProfile = myCommLayer.GetDefaultPropertyProfile();
            // Starts empty, so GetSources returns only entries that are later stored through
            // SourceNames.
            sourceNames = new Dictionary<string, SourceType>();
            InitRfidEntityMetadata();
            // this registers us for an event subscription
            SatoPrinterProvider.notificationsManager.RegisterForEvents(this);

            // connected is set last, so if any earlier step throws, the printer stays unconnected
            // and SendMessage keeps refusing commands.
            connected = true;
            logger.Info("Opened printer connection - " + deviceInfo.DeviceId);
        }
        /// <summary>
        /// This method closes a connection.
        /// </summary> 
        /// <returns>void.</returns>
        public override void Close()
        {
            if (logger.CurrentLevel >= LogLevel.Fine)
            {
                logger.Info("Closing Device connection - " + deviceInfo.DeviceId);
            }
            // Closing a printer that is not connected throws; Dispose checks connected first to
            // avoid that.
            if (connected)
            {
                // unregister ourselves from events
                SatoPrinterProvider.notificationsManager.UnregisterForEvents(this);
                SatoPrinterProvider.connectionManager.Close(this);
                connected = false;
            }
            else
            {
                throw ProviderConstants.connectionDownException;
            }
            if (logger.CurrentLevel >= LogLevel.Fine)
            {
                logger.Info("Closed Device connection - " + deviceInfo.DeviceId);
            }
        }
        /// <summary>
        /// This method checks if a connection is alive.
        /// </summary> 
        /// <returns>Connection status.</returns>
        public override bool IsConnectionAlive()
        {
            // The manager's answer also becomes the connected flag, so a false result makes later
            // SendMessage and Close calls throw until SetupConnection runs again.
            this.connected = SatoPrinterProvider.connectionManager.IsConnectionAlive(this);
            logger.Verbose("IsConnectionAlive called for device {0} returning {1}", 
                deviceInfo.DeviceId, this.connected);
            return this.connected;
        }
        /// <summary>
        /// This method reboots the device.
        /// </summary> 
        /// <returns>void.</returns>
        public override void Reboot()
        {
            logger.Info("Reboot called on Device {0} ", myCommLayer.Name);
            // Always throws with the FunctionUnsupported code; the log line before it already
            // fails if SetupConnection has not run.
            throw new RfidProviderException("Reboot is not supported", ErrorCode.FunctionUnsupported.ToString());
        }
        /// <summary>
        /// This method gets the device capabilities.
        /// </summary> 
        /// <returns>Collection of device capabilities.</returns>
        public override Collection<DeviceCapability> GetDeviceCapabilities()
        {
            // Collection<T> wraps the list from the comm layer without copying it, so changes to
            // that list show through the returned collection.
            return new Collection<DeviceCapability>(this.DeviceCapabilityList);
        }
        /// <summary>
        /// This method gets the supported sources.
        /// </summary> 
        /// <returns>Supported sources.</returns>
        public override Dictionary<string, PropertyProfile> GetSources()
        {
            Dictionary<string, PropertyProfile> returnDict = new Dictionary<string, PropertyProfile>();
            PropertyProfile pp;
            foreach (string key in this.SourceNames.Keys)
            {
                // Each source gets its own profile holding one entry: its SourceType under the
                // Source / Source Type key.
                pp = new PropertyProfile("sourceType");
                pp[new PropertyKey("Source", "Source Type")] = this.SourceNames[key];
                returnDict[key] = pp;
            }
            return returnDict;
        }
        /// <summary>
        /// This method gets the hash code representing the device
        /// </summary> 
        /// <returns>Hashcode.</returns>
        public override int GetHashCode()
        {
            // Two printers with equal transport settings produce the same hash.
            return deviceInfo.ConnectionInformation.
                 TransportSettings.GetHashCode();
        }
        /// <summary>
        /// Builds a new table on each call, so running SetupConnection again replaces the metadata
        /// rather than appending to it.
        /// </summary>
        internal void InitRfidEntityMetadata()
        {
            propertyMetaDatas = new Dictionary<string, Dictionary<PropertyKey, RfidDevicePropertyMetadata>>();
            //General
            logger.Info("InitRfidEntityMetadata, Vendor");
            PropertyKey pkey = new PropertyKey("General", "Vendor");
            RfidDevicePropertyMetadata metadata = new RfidDevicePropertyMetadata(typeof(string), "Provider vendor",
            PropertyTargets.Static, ProviderConstants.VENDOR, false, false, false, false);

            Dictionary<PropertyKey, RfidDevicePropertyMetadata> general =
                new Dictionary<PropertyKey, RfidDevicePropertyMetadata>();
            general.Add(pkey, metadata);

            logger.Info("InitRfidEntityMetadata, Name");
            pkey = new PropertyKey("General", "Name");
            metadata = new RfidDevicePropertyMetadata(typeof(string), "Name of the device",
            PropertyTargets.Static, "", true, false, false, false);
            general.Add(pkey, metadata);

            logger.Info("InitRfidEntityMetadata, FirmwareVersion");
            pkey = new PropertyKey("General", "Firmware version");
            metadata = new RfidDevicePropertyMetadata(typeof(string), "Version of the device firmware",
            PropertyTargets.Static, "", false, false, false, false);
            general.Add(pkey, metadata);

            logger.Info("InitRfidEntityMetadata, Location");
            pkey = new PropertyKey("General", "Location");
            metadata = new RfidDevicePropertyMetadata(typeof(string), "Location of the device",
            PropertyTargets.Static, "", true, false, false, false);
            general.Add(pkey, metadata);

            logger.Info("InitRfidEntityMetadata, Description");
            pkey = new PropertyKey("General", "Description");
            metadata = new RfidDevicePropertyMetadata(typeof(string), "Description of the device",
            PropertyTargets.Static, "", true, false, false, false);
            general.Add(pkey, metadata);
            propertyMetaDatas.Add("General", general);
            // general is reassigned rather than cleared because the previous dictionary is now
            // stored under General, and clearing it would empty that group.
            general = new Dictionary<PropertyKey, RfidDevicePropertyMetadata>();

            //RF Links
            logger.Info("InitRfidEntityMetadata, AirProtocolSupported");
            pkey = new PropertyKey("RF", "Air Protocols Supported");
            metadata = new RfidDevicePropertyMetadata(typeof(string[]), "Air protocol (tag types) supported",
            PropertyTargets.Static, new string[] { "" }, false, false, false, true);
            general.Add(pkey, metadata);

            logger.Info("InitRfidEntityMetadata, AirProtocolInUse");
            pkey = new PropertyKey("RF", "Air Protocols In Use");
            metadata = new RfidDevicePropertyMetadata(typeof(string[]), "Air protocol in use",
            PropertyTargets.Static, new string[] { "" }, true, false, false, true);
            general.Add(pkey, metadata);
            propertyMetaDatas.Add("RF", general);

            //Command
            general = new Dictionary<PropertyKey, RfidDevicePropertyMetadata>();
            logger.Info("InitRfidEntityMetadata, RequestTimeout");
            pkey = new PropertyKey("Command", "Request Timeout");
            // The default value is ProviderConstants.DEFAULT_DATA_WAIT_TIME.
            metadata = new RfidDevicePropertyMetadata(typeof(Int32), "Request timeout for any command",
                PropertyTargets.Static, ProviderConstants.DEFAULT_DATA_WAIT_TIME, true, false, false, false, 0, 99999);
            general.Add(pkey, metadata);
            propertyMetaDatas.Add("Command", general);

            //Network
            general = new Dictionary<PropertyKey, RfidDevicePropertyMetadata>();
            logger.Info("InitRfidEntityMetadata, IPAddress");
            pkey = new PropertyKey("Network", "IP Address");
            metadata = new RfidDevicePropertyMetadata(typeof(string), "IP address of the device",
            PropertyTargets.Static, "", false, false, false, true);
            general.Add(pkey, metadata);

            logger.Info("InitRfidEntityMetadata, SupportedTransportTypes");
            pkey = new PropertyKey("Network", "Supported Transport Types");
            metadata = new RfidDevicePropertyMetadata(typeof(string[]), "Supported connection type",
            PropertyTargets.Static, new string[] { "TCP" }, false, false, false, true);
            general.Add(pkey, metadata);

            logger.Info("InitRfidEntityMetadata, CommandPort");
            pkey = new PropertyKey("Network", "Command Port");
            metadata = new RfidDevicePropertyMetadata(typeof(int),
               "Port # for TCP connection type", PropertyTargets.Static, 
               ProviderConstants.PORT_NO, false, false, false, true, 1000, 99999);
            general.Add(pkey, metadata);
            propertyMetaDatas.Add("Network", general);

            //Source, Tag Read, Notification: advertised groups with no properties on this printer
            propertyMetaDatas.Add("Source", new Dictionary<PropertyKey, RfidDevicePropertyMetadata>());
            propertyMetaDatas.Add("Tag Read", new Dictionary<PropertyKey, RfidDevicePropertyMetadata>());
            propertyMetaDatas.Add("Notification", new Dictionary<PropertyKey, RfidDevicePropertyMetadata>());
        }

        /// <summary>
        /// The setter lets other code fill the source table after SetupConnection; before
        /// SetupConnection the getter returns null, and GetSources fails on it.
        /// </summary>
        internal Dictionary<string, SourceType> SourceNames
        {
            get
            {
                logger.Info("SourceNames Called");
                return sourceNames;
            }
            set
            {
                sourceNames = value;
            }
        }

        private List<DeviceCapability> DeviceCapabilityList
        {
            get
            {
                logger.Info("DeviceCapability Called");
                return deviceCapabilityList;
            }
        }

        private PropertyProfile DefaultPropertyProfile
        {
            get
            {
                return defaultPropertyProfile;
            }
        }

        private PropertyProfile CurrentPropertyProfile
        {
            //In case of providers which are shared like simulator or serial ports
            // the properties need to be refreshed for every access
            get
            {
                // Before SetupConnection myCommLayer is null, so the stored value is returned,
                // which is the null set in the constructor.
                if (myCommLayer != null)
                {
                    currentPropertyProfile = myCommLayer.GetCurrentPropertyProfile();
                }
                return currentPropertyProfile;
            }
            
            set { currentPropertyProfile = value; }
        }

        internal void raiseCommandEvent(ResponseEventArgs args)
        {
            // The handler is copied to a local so that an unsubscribe on another thread, between
            // the null check and the call, cannot leave a null delegate to invoke; handlers run on
            // the calling thread.
            EventHandler<ResponseEventArgs> del = CmdResponseEvent;
            if (del != null)
            {
                del(this, args);
            }
        }

        internal void raiseNotificationEvent(NotificationEventArgs args)
        {
            // If nobody has subscribed, the arguments are only logged.
            logger.Info("raiseNotificationEvent called {0}", args);
            EventHandler<NotificationEventArgs> del = DeviceNotificationEvent;
            if (del != null)
            {
                del(this, args);
                logger.Info("Notification event raised");
            }
        }

        private void handleNotificationEvent(NotificationEventArgs args)
        {
            // Only logs the arguments it is given.
            logger.Info("handleNotificationEvent called {0}", args);
        }

        public void Dispose()
        {
            // Close is skipped when the printer is not connected, because Close throws in that
            // state.
            if (connected)
            {
                Close();
            }
        }        
    }
}
