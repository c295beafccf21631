/*
 * Static descriptions the host reads about this provider: identity from ProviderConstants, the
 * Discovery, TriggeredDiscovery and TcpTransport capabilities, no vendor extension entities, the
 * device properties grouped as General, RF, Command and Network, and one provider property for the
 * discovery interval. Every method builds a new collection on each call, so a caller changing what
 * it receives does not affect later calls. The provider property metadata also supplies the
 * defaults that SatoPrinterProvider.InitProviderProperties loads, and its key must match the one
 * SatoPrinterProvider.GetDiscovererInterval builds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.SensorServices.Rfid.Client;
using Microsoft.SensorServices.Rfid.Dspi;

namespace Microsoft.RadioFrequencyIdentification.DeviceServiceProviderInterface.Telrivia
{
	public class SatoProviderMetaData
	{
		public static ProviderInformation ProviderInformation
		{
			get
			{
                // Built anew on each get from the vendor, description and assembly version
                // constants.
                return new ProviderInformation(ProviderConstants.VENDOR, 
					ProviderConstants.DESCRIPTION, 
					ProviderConstants.VERSION);
			}
		}
		public static Collection<ProviderCapability> GetProviderCapabilities()
		{
			List<ProviderCapability> pc = new List<ProviderCapability>();
			pc.Add(ProviderCapability.Discovery);
			pc.Add(ProviderCapability.TriggeredDiscovery);
			pc.Add(ProviderCapability.TcpTransport);
			return new Collection<ProviderCapability>(pc);
		}

		/// <summary>
		/// Returns an empty map, so the provider defines no vendor extension entities.
		/// </summary>
		public static Dictionary<VendorEntityKey, VendorEntityMetadata> GetVendorExtensionsEntityMetadata()
		{
			return new Dictionary<VendorEntityKey, VendorEntityMetadata>();
		}

		public static Dictionary<PropertyKey, RfidDevicePropertyMetadata> GetDevicePropertyGroupMetadata()
		{
		    // Each entry pairs a group/name key with value type, description, target, default and
		    // four positional flags. The first flag is true only for Name, Location, Description,
		    // Air Protocols In Use and Request Timeout; the fourth only for the two RF entries and
		    // the three Network entries; the second and third are false in every entry.
		    Dictionary<PropertyKey, RfidDevicePropertyMetadata> dictionary = new Dictionary<PropertyKey, RfidDevicePropertyMetadata>();
		    PropertyKey vendorKey = new PropertyKey("General", "Vendor");
		    // The default is ProviderConstants.VENDOR, the same string ProviderInformation
		    // reports.
		    RfidDevicePropertyMetadata vendorMeta = new RfidDevicePropertyMetadata(typeof(string), "Provider vendor", PropertyTargets.PhysicalDevice, ProviderConstants.VENDOR, false, false, false, false);
		    dictionary.Add(vendorKey, vendorMeta);

		    PropertyKey nameKey = new PropertyKey("General", "Name");
		    RfidDevicePropertyMetadata nameMeta = new RfidDevicePropertyMetadata(typeof(string), "Name of the device", PropertyTargets.PhysicalDevice, "", true, false, false, false);
		    dictionary.Add(nameKey, nameMeta);

		    PropertyKey fwVersionKey = new PropertyKey("General", "Firmware version");
		    RfidDevicePropertyMetadata fwVersionMeta = new RfidDevicePropertyMetadata(typeof(string), "Version of the device firmware", PropertyTargets.PhysicalDevice, "", false, false, false, false);
		    dictionary.Add(fwVersionKey, fwVersionMeta);

		    PropertyKey locationKey = new PropertyKey("General", "Location");
		    RfidDevicePropertyMetadata locationMeta = new RfidDevicePropertyMetadata(typeof(string), "Location of the device", PropertyTargets.PhysicalDevice, "", true, false, false, false);
		    dictionary.Add(locationKey, locationMeta);

		    PropertyKey descriptionKey = new PropertyKey("General", "Description");
		    RfidDevicePropertyMetadata descriptionMeta = new RfidDevicePropertyMetadata(typeof(string), "Description of the device", PropertyTargets.PhysicalDevice, "", true, false, false, false);
		    dictionary.Add(descriptionKey, descriptionMeta);

		    PropertyKey airProtocolSupportedKey = new PropertyKey("RF", "Air Protocols Supported");
		    RfidDevicePropertyMetadata airProtocolSupportedMeta = new RfidDevicePropertyMetadata(typeof(string), "Air protocol (tag types) supported", PropertyTargets.PhysicalDevice, "", false, false, false, true);
		    dictionary.Add(airProtocolSupportedKey, airProtocolSupportedMeta);

		    PropertyKey airProtocolInUseKey = new PropertyKey("RF", "Air Protocols In Use");
		    RfidDevicePropertyMetadata  airProtocolInUseMeta = new RfidDevicePropertyMetadata(typeof(string), "Air protocol in use", PropertyTargets.PhysicalDevice, "", true, false, false, true);
		    dictionary.Add(airProtocolInUseKey, airProtocolInUseMeta);

			const string CommandPropGroup = "Command";
			PropertyKey requestTimeoutKey = new PropertyKey(CommandPropGroup, "Request Timeout");
            // The default is ProviderConstants.DEFAULT_DATA_WAIT_TIME; the trailing 0 and 99999
            // are passed as range bounds after the flags.
            RfidDevicePropertyMetadata requestTimeoutMeta = new RfidDevicePropertyMetadata(typeof(int), "Request timeout for any command", PropertyTargets.PhysicalDevice, ProviderConstants.DEFAULT_DATA_WAIT_TIME, true, false, false, false, 0, 99999);
			dictionary.Add(requestTimeoutKey, requestTimeoutMeta);

			const string NetworkPropGroup = "Network";
			PropertyKey transportTypeSupportedKey = new PropertyKey(NetworkPropGroup, "Supported Transport Types");
			// TCP is the only transport listed, matching the TcpTransport capability and the
			// TcpTransportSettings built for discovered printers.
			RfidDevicePropertyMetadata transportTypeSupportedMeta = new RfidDevicePropertyMetadata(typeof(string[]), "Supported connection type", PropertyTargets.PhysicalDevice, new string[] { "TCP" }, false, false, false, true);
			dictionary.Add(transportTypeSupportedKey, transportTypeSupportedMeta);

			PropertyKey portKey = new PropertyKey(NetworkPropGroup, "Command Port");
			// The default is PORT_NO, the port newPrinterDiscovered connects to; 1024 and 99999
			// follow the flags as range bounds.
			RfidDevicePropertyMetadata portMeta = new RfidDevicePropertyMetadata(typeof(int), "Port # for TCP connection type", PropertyTargets.PhysicalDevice, ProviderConstants.PORT_NO, false, false, false, true, 1024, 99999);
			dictionary.Add(portKey, portMeta);

			PropertyKey ipAddressKey = new PropertyKey(NetworkPropGroup, "IP Address");
			RfidDevicePropertyMetadata ipAddressMeta = new RfidDevicePropertyMetadata(typeof(string), "IP address of the device", PropertyTargets.PhysicalDevice, "", false, false, false, true);
			dictionary.Add(ipAddressKey, ipAddressMeta);

		    return dictionary;
		}

		public static Dictionary<PropertyKey, RfidProviderPropertyMetadata> GetProviderPropertyMetadata()
		{

		    Dictionary<PropertyKey, RfidProviderPropertyMetadata> dictionary = new Dictionary<PropertyKey, RfidProviderPropertyMetadata>();

		    // The key must keep the "General" group and
		    // SatoPrinterDiscoverer.PropertyDiscoveryInterval name that GetDiscovererInterval
		    // builds, or GetProviderProperty throws for an unsupported property.
		    PropertyKey idIntervalKey = new PropertyKey("General", SatoPrinterDiscoverer.PropertyDiscoveryInterval);
		    // Typed Int32 to match the unboxing cast in GetDiscovererInterval; the description
		    // gives the unit as seconds, and the default is
		    // SatoPrinterDiscoverer.DISCOVERY_INTERVAL.
		    RfidProviderPropertyMetadata idMeta = new RfidProviderPropertyMetadata(typeof(System.Int32), "Discovery interval in term of second", SatoPrinterDiscoverer.DISCOVERY_INTERVAL, true, false, false);
		    dictionary.Add(idIntervalKey, idMeta);

		    // Only this one provider property is defined, so InitProviderProperties starts from a
		    // single-entry map before merging init parameters.
		    return dictionary;
		}
	}
}
