// Stand-in for the BizTalk RFID SDK (System.IO.SensorServices.Rfid.Client): command base, errors,
// properties and vendor information, written from the provider's calls only.
using System;
using System.Collections.Generic;

namespace System.IO.SensorServices.Rfid.Client
{
    /// <summary>A command sent to a device; the device answers by setting its Response.</summary>
    public abstract class Command
    {
        private readonly string id = Guid.NewGuid().ToString();

        public string Id
        {
            get { return id; }
        }

        public override string ToString()
        {
            return GetType().Name + " " + id;
        }
    }

    public class ErrorCode
    {
        public static readonly ErrorCode UnknownError = new ErrorCode(1, "UnknownError");
        public static readonly ErrorCode FunctionUnsupported = new ErrorCode(2, "FunctionUnsupported");
        public static readonly ErrorCode ConnectionDown = new ErrorCode(3, "ConnectionDown");
        public static readonly ErrorCode TimedOut = new ErrorCode(4, "TimedOut");
        public static readonly ErrorCode TagNotFound = new ErrorCode(5, "TagNotFound");
        public static readonly ErrorCode InvalidParameter = new ErrorCode(6, "InvalidParameter");

        private readonly int value;
        private readonly string name;

        public ErrorCode(int value, string name)
        {
            this.value = value;
            this.name = name;
        }

        public int Value
        {
            get { return value; }
        }

        public override string ToString()
        {
            return name;
        }
    }

    public class CommandError
    {
        private readonly ErrorCode errorCode;
        private readonly string message;
        private readonly string details;

        public CommandError(ErrorCode errorCode, string message, string details)
        {
            this.errorCode = errorCode;
            this.message = message;
            this.details = details;
        }

        public ErrorCode ErrorCode
        {
            get { return errorCode; }
        }

        public string Message
        {
            get { return message; }
        }

        public override string ToString()
        {
            return errorCode + ": " + message + " (" + details + ")";
        }
    }

    /// <summary>Vendor specific name/value pairs.</summary>
    public class VendorSpecificInformation : Dictionary<string, object>
    {
    }

    /// <summary>A property's group and name; equal by both.</summary>
    public class PropertyKey
    {
        private readonly string groupName;
        private readonly string propertyName;

        public PropertyKey(string groupName, string propertyName)
        {
            this.groupName = groupName;
            this.propertyName = propertyName;
        }

        public string GroupName
        {
            get { return groupName; }
        }

        public string PropertyName
        {
            get { return propertyName; }
        }

        public override bool Equals(object obj)
        {
            PropertyKey other = obj as PropertyKey;
            return other != null && other.groupName == groupName && other.propertyName == propertyName;
        }

        public override int GetHashCode()
        {
            return (groupName + "/" + propertyName).GetHashCode();
        }

        public override string ToString()
        {
            return groupName + "/" + propertyName;
        }
    }

    /// <summary>Property values by key, with an optional name.</summary>
    public class PropertyProfile : Dictionary<PropertyKey, object>
    {
        private readonly string name;

        public PropertyProfile()
            : this(null)
        {
        }

        public PropertyProfile(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }
    }

    public class EntityProperty
    {
        private readonly PropertyKey key;
        private readonly object propertyValue;

        public EntityProperty(PropertyKey key, object propertyValue)
        {
            this.key = key;
            this.propertyValue = propertyValue;
        }

        public PropertyKey Key
        {
            get { return key; }
        }

        public object PropertyValue
        {
            get { return propertyValue; }
        }
    }
}
