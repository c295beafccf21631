// Stand-in for the BizTalk RFID SDK (Microsoft.SensorServices.Rfid.Dspi): the device provider contract
// the RFID server loads, written from the provider's calls only.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.SensorServices.Rfid.Client;
using Microsoft.SensorServices.Rfid.Utilities;

namespace Microsoft.SensorServices.Rfid.Dspi
{
    public abstract class TransportSettings
    {
    }

    public class TcpTransportSettings : TransportSettings
    {
        public TcpTransportSettings(string host, int port)
        {
            Host = host;
            Port = port;
        }

        public string Host { get; private set; }

        public int Port { get; private set; }

        public override string ToString()
        {
            return Host + ":" + Port;
        }
    }

    public class SerialTransportSettings : TransportSettings
    {
        public SerialTransportSettings(string portName, int baudRate)
        {
            PortName = portName;
            BaudRate = baudRate;
        }

        public string PortName { get; private set; }

        public int BaudRate { get; private set; }
    }

    public class ConnectionInformation
    {
        public ConnectionInformation(string providerName, TransportSettings transportSettings)
        {
            ProviderName = providerName;
            TransportSettings = transportSettings;
        }

        public string ProviderName { get; private set; }

        public TransportSettings TransportSettings { get; private set; }

        public override string ToString()
        {
            return ProviderName + " " + TransportSettings;
        }
    }

    public class DeviceInformation
    {
        public DeviceInformation(string deviceId, ConnectionInformation connectionInformation, PropertyProfile properties)
        {
            DeviceId = deviceId;
            ConnectionInformation = connectionInformation;
        }

        public string DeviceId { get; private set; }

        public ConnectionInformation ConnectionInformation { get; private set; }
    }

    public class AuthenticationInformation
    {
    }

    public class RfidProviderContext
    {
        public RfidProviderContext(ILogger logger)
        {
            Logger = logger;
            ContextObjects = new Dictionary<string, object>();
        }

        public ILogger Logger { get; private set; }

        public Dictionary<string, object> ContextObjects { get; private set; }
    }

    public enum ProviderCapability
    {
        Discovery,
        TriggeredDiscovery,
        TcpTransport
    }

    public enum DeviceCapability
    {
        ApplyPropertyProfile,
        AutoDiscovery,
        AddPrintTemplate,
        GetCurrentPrintTemplateName,
        SetCurrentPrintTemplateName,
        GetAllPrintTemplateNames,
        GetPrintTemplate,
        GetAllPrintTemplates,
        GetStandardizedPrintTemplate,
        RemovePrintTemplate,
        GetProperty,
        GetTagData,
        PrintTag,
        SetProperty,
        TagPrintedNotificationEvent,
        VendorDefinedCommands,
        WriteTagData,
        FirmwareUpgrade,
        FirmwareUpgradeProgress,
        FirmwareCompatibilityCheck
    }

    public enum FirmwareComparisonInformation
    {
        NewerVersion
    }

    public enum PropertyTargets
    {
        PhysicalDevice,
        Static
    }

    public enum SourceType
    {
    }

    public class ProviderInformation
    {
        public ProviderInformation(string vendor, string description, string version)
        {
            Vendor = vendor;
            Description = description;
            Version = version;
        }

        public string Vendor { get; private set; }

        public string Description { get; private set; }

        public string Version { get; private set; }
    }

    public class VendorEntityKey
    {
    }

    public class VendorEntityMetadata
    {
    }

    public class RfidDevicePropertyMetadata
    {
        public RfidDevicePropertyMetadata(Type type, string description, PropertyTargets targets, object defaultValue,
            bool isWritable, bool isMandatory, bool requiresRestart, bool isSupported)
            : this(type, description, targets, defaultValue, isWritable, isMandatory, requiresRestart, isSupported, 0, 0)
        {
        }

        /// <summary>
        /// This stub keeps only the description and default value. It drops the type, targets,
        /// writable, mandatory, restart and supported flags and the min/max limits, which the SDK
        /// class exposes as properties.
        /// </summary>
        public RfidDevicePropertyMetadata(Type type, string description, PropertyTargets targets, object defaultValue,
            bool isWritable, bool isMandatory, bool requiresRestart, bool isSupported, double minValue, double maxValue)
        {
            Description = description;
            DefaultValue = defaultValue;
        }

        public string Description { get; private set; }

        public object DefaultValue { get; private set; }
    }

    public class RfidProviderPropertyMetadata
    {
        public RfidProviderPropertyMetadata(Type type, string description, object defaultValue,
            bool isWritable, bool isMandatory, bool requiresRestart)
        {
            DefaultValue = defaultValue;
        }

        public object DefaultValue { get; private set; }
    }

    public class ProviderMetadata
    {
        public ProviderMetadata(ProviderInformation information, Collection<ProviderCapability> capabilities,
            Dictionary<PropertyKey, RfidProviderPropertyMetadata> providerPropertyMetadata,
            Dictionary<VendorEntityKey, VendorEntityMetadata> vendorEntityMetadata,
            Dictionary<PropertyKey, RfidDevicePropertyMetadata> devicePropertyMetadata)
        {
            Information = information;
            Capabilities = capabilities;
            ProviderPropertyMetadata = providerPropertyMetadata;
            DevicePropertyMetadata = devicePropertyMetadata;
        }

        public ProviderInformation Information { get; private set; }

        public Collection<ProviderCapability> Capabilities { get; private set; }

        public Dictionary<PropertyKey, RfidProviderPropertyMetadata> ProviderPropertyMetadata { get; private set; }

        public Dictionary<PropertyKey, RfidDevicePropertyMetadata> DevicePropertyMetadata { get; private set; }
    }

    public class DiscoveryEventArgs : EventArgs
    {
        public DiscoveryEventArgs(DeviceInformation deviceInformation, PropertyProfile propertyProfile)
        {
            DeviceInformation = deviceInformation;
        }

        public DeviceInformation DeviceInformation { get; private set; }
    }

    public class NotificationEventArgs : EventArgs
    {
        public NotificationEventArgs(Notification notification)
        {
            Notification = notification;
        }

        public Notification Notification { get; private set; }
    }

    public class ResponseEventArgs : EventArgs
    {
        public ResponseEventArgs(Command command)
            : this(command, null)
        {
        }

        public ResponseEventArgs(Command command, CommandError commandError)
        {
            Command = command;
            CommandError = commandError;
        }

        public Command Command { get; private set; }

        public CommandError CommandError { get; private set; }
    }

    /// <summary>An error raised by a provider; the message may hold {0}-style places for its arguments.</summary>
    public class RfidProviderException : Exception
    {
        public RfidProviderException(string message, string errorCode, params object[] args)
            : this(message, null, errorCode, args)
        {
        }

        public RfidProviderException(string message, Exception innerException, string errorCode, params object[] args)
            : base(args.Length > 0 ? string.Format(message, args) : message, innerException)
        {
        }
    }

    public class ConnectionFailedException : RfidProviderException
    {
        public ConnectionFailedException(string message, string errorCode)
            : base(message, errorCode)
        {
        }

        public ConnectionFailedException(string message, Exception innerException, string errorCode)
            : base(message, innerException, errorCode)
        {
        }
    }

    public class ConnectionDownException : RfidProviderException
    {
        public ConnectionDownException(string message)
            : this(message, "")
        {
        }

        public ConnectionDownException(string message, string errorCode)
            : base(message, errorCode)
        {
        }
    }

    /// <summary>What the RFID server calls on a provider.</summary>
    public abstract class DeviceProvider
    {
        public abstract event EventHandler<DiscoveryEventArgs> DiscoveryEvent;
        public abstract event EventHandler<NotificationEventArgs> ProviderNotificationEvent;

        public abstract void Init(RfidProviderContext providerContext, string providerName, PropertyProfile providerInitParameters);
        public abstract void SetProviderProperty(EntityProperty property);
        public abstract void Shutdown();
        public abstract void StartDiscovery();
        public abstract void StopDiscovery();
        public abstract void TriggerDiscovery();
        public abstract PhysicalDeviceProxy GetDevice(ConnectionInformation connectionInformation);
    }

    /// <summary>What the RFID server calls on one device of a provider.</summary>
    public abstract class PhysicalDeviceProxy
    {
        public abstract event EventHandler<ResponseEventArgs> CmdResponseEvent;
        public abstract event EventHandler<NotificationEventArgs> DeviceNotificationEvent;

        public abstract DeviceInformation DeviceInformation { get; }

        public abstract void SetupConnection(AuthenticationInformation authenticationInfo);
        public abstract void Close();
        public abstract bool IsConnectionAlive();
        public abstract void Reboot();
        public abstract void SendMessage(Command command);
        public abstract void SendMessage(string sourceName, Command command);
        public abstract FirmwareComparisonInformation CheckFirmwareCompatibility(string firmwareLocation);
        public abstract Collection<DeviceCapability> GetDeviceCapabilities();
        public abstract Collection<string> GetPropertyGroupNames();
        public abstract Dictionary<PropertyKey, RfidDevicePropertyMetadata> GetPropertyMetadata(string propertyGroupName);
        public abstract Dictionary<string, PropertyProfile> GetSources();
    }
}
