/*
 * Device provider that discovers printers on the network and hands out cached device proxies. Init
 * must be called first: it takes the logger, loads provider property values (metadata defaults
 * overridden by init parameters), creates the discoverer with the configured interval, and creates
 * the static ConnectionManager and NotificationsManager. Each printer the discoverer reports
 * becomes a DeviceInformation keyed by MAC address, with a TCP connection to its IP on PORT_NO,
 * raised through DiscoveryEvent. GetDevice returns one SatoPrinter per distinct connection string,
 * and Shutdown, also reached through Dispose, tears everything down once.
 */
using System;
using System.Collections.Generic;
using System.IO.SensorServices.Rfid.Client;
using System.IO.SensorServices.Rfid;
using Microsoft.SensorServices.Rfid.Dspi;
using Microsoft.SensorServices.Rfid.Dspi.ProviderLibrary;
using Microsoft.SensorServices.Rfid.Utilities;

namespace Microsoft.RadioFrequencyIdentification.DeviceServiceProviderInterface.Telrivia
{
	public class SatoPrinterProvider: DeviceProvider, IDisposable
	{		
		/// <summary>
		/// Static, so it is filled once per process by PropertyGroupNames and shared by all
		/// provider instances.
		/// </summary>
		private static List<string> propertyGroupNames = new List<string>();	

		private ProviderInformation providerInfo = null;
		private ILogger logger = null;
		/// <summary>
		/// Static and set by Init, so newPrinterDiscovered uses the name given to the most recently
		/// initialized instance.
		/// </summary>
		private static string providerName = "";
		/// <summary>
		/// Set true by Init and false by Shutdown; Shutdown checks it so its teardown runs only
		/// once.
		/// </summary>
		private volatile bool alive = false; // providerstate - true means initialized
		private Dictionary<string, PhysicalDeviceProxy> deviceCache = null;
		private SatoPrinterDiscoverer discoverer;

        /// <summary>
        /// Static and replaced on every Init, so all instances share the managers from the last
        /// Init.
        /// </summary>
        internal static NotificationsManager notificationsManager = null;
		internal static ConnectionManager connectionManager = null;

		public	override event EventHandler<DiscoveryEventArgs> DiscoveryEvent;
		public	override event EventHandler<NotificationEventArgs> ProviderNotificationEvent;

		/// <summary>
		/// Current value per provider property key; InitProviderProperties creates it, so
		/// GetProviderProperty and SetProviderProperty must run after Init.
		/// </summary>
		private static Dictionary<PropertyKey, object> providerPropertyValues;

		public SatoPrinterProvider()
		{
		}

		/// <summary>
		/// Built fresh from SatoProviderMetaData's static helpers on each call, so no provider
		/// instance is needed.
		/// </summary>
		public static ProviderMetadata GetProviderMetadata()
		{
			return new ProviderMetadata(SatoProviderMetaData.ProviderInformation, 
				SatoProviderMetaData.GetProviderCapabilities(), 
				SatoProviderMetaData.GetProviderPropertyMetadata(), 
				SatoProviderMetaData.GetVendorExtensionsEntityMetadata(), 
				SatoProviderMetaData.GetDevicePropertyGroupMetadata());
		}

		public override PhysicalDeviceProxy GetDevice(ConnectionInformation connectionInformation)
		{
			logger.Info("GetDevice called for connection {0}", connectionInformation.ToString());

			// The cache key is the connection's ToString text, so two ConnectionInformation
			// objects that format the same share one SatoPrinter.
			string key = connectionInformation.ToString();
			PhysicalDeviceProxy device = null;

			try
			{
				logger.Info("Search for the device from the device cache");
				// On a miss a new SatoPrinter is created and cached; later calls with the same key
				// return that same object.
				if(!DeviceCache.TryGetValue(key, out device))
				{
					logger.Info("Device not found in the device cache");
					device = new SatoPrinter(connectionInformation, logger);
					DeviceCache.Add(key, device);
				}
				else
				{
					logger.Info("Device found in the device cache");
				}
				return device;
			}
			catch (Exception e)
			{
				logger.Info("GetDevice threw an exception: {0}", e.Message);
				// Logs the inner exception message as well, then rethrows the caught exception to
				// the caller.
				if (e.InnerException != null)
				{
					logger.Info("\t\tInner exception from exception thrown by GetDevice: {0}", e.InnerException.Message);
				}
				throw e;
			}
		}

		private Dictionary<string, PhysicalDeviceProxy> DeviceCache
		{
			get
			{
				// Created lazily on first access, so the cache exists even if nothing assigned it.
				if (deviceCache == null)
				{
					deviceCache = new Dictionary<string, PhysicalDeviceProxy>();
				}
				return deviceCache;
			}
			set
			{
				deviceCache = value;
			}
		}

		private static List<string> PropertyGroupNames
		{
			get
			{
				// Filled only when empty, so the four group names are added once and then shared.
				if (propertyGroupNames.Count == 0)
				{
					propertyGroupNames.Add("General");
					propertyGroupNames.Add("RF");
					propertyGroupNames.Add("Command");
					propertyGroupNames.Add("Network");
				}
				return propertyGroupNames;
			}
		}

        public override void Init(RfidProviderContext providerContext, string providerName, PropertyProfile providerInitParameters)
        {
			logger = providerContext.Logger;
            logger.Info("SatoPrinterProvider.Init called. Provider name : " + providerName);            

            SatoPrinterProvider.providerName = providerName;

			alive = true;

			string hostId = "";

            // Must come before GetDiscovererInterval below, which reads the discovery interval
            // from the values loaded here.
            InitProviderProperties(providerInitParameters);

            // The host id is only used in the log line below; it stays empty when the context has
            // no "host id" entry.
            if (providerContext != null && providerContext.ContextObjects.ContainsKey("host id"))
            {
                hostId = (string)providerContext.ContextObjects["host id"];
            }

            discoverer = new SatoPrinterDiscoverer(logger, GetDiscovererInterval());
            discoverer.PrinterDiscovered += newPrinterDiscovered;

            logger.Info("Init method called with HostId {0} Number of parameters {1}", hostId, providerInitParameters == null ? 0 : providerInitParameters.Count);

			// Recreated on every Init; the comparer decides which device proxy
			// ConnectionManager.GetReader matches for given device information.
			connectionManager = new ConnectionManager(new SatoDeviceInformationComparer(), logger);
            notificationsManager = new NotificationsManager(connectionManager);
            notificationsManager.NotificationEvent += notificationEventDespatcher;
        }

        /// <summary>
        /// Routes a notification to the SatoPrinter passed as sender by casting it; a null sender
        /// is dropped, and a sender of another type throws InvalidCastException.
        /// </summary>
        private void notificationEventDespatcher(object receivingReader, NotificationEventArgs e)
        {
            if (receivingReader != null)
            {
                ((SatoPrinter)receivingReader).raiseNotificationEvent(e);
            }
        }

        /// <summary>
        /// Same routing for command responses, sent to the printer's raiseCommandEvent.
        /// </summary>
        private void responseEventDespatcher(object receivingReader, ResponseEventArgs e)
        {
            if (receivingReader != null)
            {
                ((SatoPrinter)receivingReader).raiseCommandEvent(e);
            }
        }

		private int GetDiscovererInterval()
		{
			PropertyKey key = new PropertyKey("General", SatoPrinterDiscoverer.PropertyDiscoveryInterval);			
			// Unboxing cast, so the stored value must be a boxed Int32; a value of another type
			// set through SetProviderProperty or init parameters throws InvalidCastException.
			return (Int32)GetProviderProperty(key);
		}

		private object GetProviderProperty(PropertyKey propKey)
		{
			// Only keys present in the map are accepted; an unknown key raises
			// RfidProviderException naming the group and property.
			if (!providerPropertyValues.ContainsKey(propKey))
			{
				string message = "This {0} groupname/ {1} propertyname is not supported by the provider";
				throw new RfidProviderException(message, "", propKey.GroupName, propKey.PropertyName);
			}
			return providerPropertyValues[propKey];
		}


        public override void SetProviderProperty(EntityProperty property)
        {
            PropertyKey propKey = property.Key;

            // Setting is limited to keys already in the map; the new value replaces the old one
            // with no type or range check.
            if (!providerPropertyValues.ContainsKey(propKey))
            {
                string message = "This {0} groupname/ {1} propertyname is not supported by the provider";
                throw new RfidProviderException(message, "", property.Key.GroupName, property.Key.PropertyName);
            }
            providerPropertyValues[propKey] = property.PropertyValue;
        }

        private void InitProviderProperties(PropertyProfile providerInitParameters)
        {
            logger.Info("InitProviderProperties called");
            // A new dictionary on each call, so running Init again resets every provider property
            // to its default plus the new parameters.
            providerPropertyValues = new Dictionary<PropertyKey, object>();
            
            Dictionary<PropertyKey, RfidProviderPropertyMetadata> meta = SatoProviderMetaData.GetProviderPropertyMetadata();

            foreach (PropertyKey key in meta.Keys)
            {
                // For example the General discovery-interval key gets
                // SatoPrinterDiscoverer.DISCOVERY_INTERVAL as its default; a null metadata entry
                // stores null.
                if (meta[key] != null)
                    providerPropertyValues.Add(key, meta[key].DefaultValue);
                else
                    providerPropertyValues.Add(key, null);
            }
            
            if (providerInitParameters != null)
            {
                foreach (PropertyKey key in providerInitParameters.Keys)
                {
                    // Init parameters overwrite defaults by key, and the indexer also adds keys
                    // the metadata does not define, which GetProviderProperty will then accept.
                    providerPropertyValues[key] = providerInitParameters[key];
                }
            }
 
        }


        public override void Shutdown()
        {

			logger.Info("Shutdown called");

			// The reason for this check is that if the provider is shut down for some reason such 
			// as once by the caller and then because of the Dispose call by the host then this
			// function is called again. When the function is called the second time, although nothing
			// should be done, it throws an exception because the hosts are already destroyed once during
			// the first call.. Hence this check
            if (alive)
            {
                // Unhooked before disposal so the discoverer no longer calls newPrinterDiscovered
                // during teardown.
                discoverer.PrinterDiscovered -= newPrinterDiscovered;
                discoverer.Dispose();
                connectionManager.Dispose();
                notificationsManager.Dispose();
            
                alive = false;

                logger.Info("Provider was shutdown");

                // The process-wide logger factory is disposed last, after the final log line
                // above.
                LoggerFactory.GetLoggerFactory().Dispose();
            }

        }

		public override void StartDiscovery()
		{
			logger.Info("StartDiscovery called");
			try
			{
				// Removing before adding keeps a single subscription, so repeated StartDiscovery
				// calls do not report each printer twice; any exception from the removal is
				// swallowed.
				discoverer.PrinterDiscovered -= newPrinterDiscovered;
			}
			catch { }
			discoverer.PrinterDiscovered += newPrinterDiscovered;
			discoverer.StartDiscovery();
		}

        public override void StopDiscovery()
        {
			logger.Info("StopDiscovery called");

			discoverer.StopDiscovery();
        }

        public override void TriggerDiscovery()
        {
			logger.Info("TriggerDiscovery called");

			discoverer.TriggerDiscovery(1);
        }

        internal void newPrinterDiscovered(PrinterInfo printerInfo)
        {
            DeviceInformation devInfoFromProvider = null;
            // The connection is TCP to the printer's IP on PORT_NO, the MAC address becomes the
            // device id, and the connection carries this provider's static name.
            TcpTransportSettings transport = new TcpTransportSettings(printerInfo.ipAddress.ToString(), ProviderConstants.PORT_NO);
            devInfoFromProvider = new DeviceInformation(printerInfo.macAddress, new ConnectionInformation(providerName, transport), null);
			PropertyProfile devPropProfile = new PropertyProfile();

            // The property profile is empty, so a discovered device reports no properties with the
            // discovery event.
            DiscoveryEventArgs discEventArgs = new DiscoveryEventArgs(devInfoFromProvider, devPropProfile);

            logger.Info("New printer found. Name : {0}, Type : {1}, Mac addr : {2}, Ip addr : {3}", printerInfo.printerName, printerInfo.printerType, printerInfo.macAddress, printerInfo.ipAddress.ToString());

            raiseDiscoveryEvent(discEventArgs);
        }

        internal void raiseDiscoveryEvent(DiscoveryEventArgs args)
        {
            // With no subscriber the discovery is dropped, leaving only the log line in
            // newPrinterDiscovered.
            if (DiscoveryEvent != null)
            {
                logger.Info("Raise discovery event {0}", args.ToString());
                DiscoveryEvent(this, args);
            }
        }

        public void Dispose()
        {
            // Delegates to Shutdown, whose alive check makes a later call do nothing beyond
            // logging.
            Shutdown();
        }
    }
}
