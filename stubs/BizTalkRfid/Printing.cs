// Stand-in for the BizTalk RFID SDK (System.IO.SensorServices.Rfid.Client): labels, print template
// fields and device events, written from the provider's calls only.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using Microsoft.SensorServices.Rfid.Management;

namespace System.IO.SensorServices.Rfid.Client
{
    public enum DataFormat
    {
        ASCII,
        Decimal,
        Hexadecimal,
        Binary
    }

    public enum FieldIncrementOption
    {
        None
    }

    public enum TagType
    {
        Unknown
    }

    /// <summary>How to increment a label field between labels: positions are 1-based and inclusive.</summary>
    public class FieldIncrementInfo
    {
        public FieldIncrementInfo(long startPosition, long endPosition, long increment, DataFormat incrementFormat)
        {
            StartPosition = startPosition;
            EndPosition = endPosition;
            Increment = increment;
            IncrementFormat = incrementFormat;
        }

        public long StartPosition { get; private set; }

        public long EndPosition { get; private set; }

        public long Increment { get; private set; }

        public DataFormat IncrementFormat { get; private set; }
    }

    public class PrintLabel
    {
        private readonly byte[] tagId;
        private readonly byte[] tagData;
        private readonly byte[] newAccessCode;
        private readonly byte[] newKillCode;

        public PrintLabel(byte[] tagId, byte[] tagData, byte[] newAccessCode, byte[] newKillCode,
            Dictionary<string, string> textFieldsAndBarcodes, object lockTargets)
        {
            this.tagId = tagId;
            this.tagData = tagData;
            this.newAccessCode = newAccessCode;
            this.newKillCode = newKillCode;
            TextFieldsAndBarcodes = new Dictionary<string, string>(textFieldsAndBarcodes);
            LockTargets = lockTargets;
        }

        public byte[] GetTagId() { return tagId; }

        public byte[] GetTagData() { return tagData; }

        public byte[] GetNewAccessCode() { return newAccessCode; }

        public byte[] GetNewKillCode() { return newKillCode; }

        public Dictionary<string, string> TextFieldsAndBarcodes { get; private set; }

        public object LockTargets { get; private set; }
    }

    public class VariableDataDescription
    {
        public VariableDataDescription(DataFormat format, bool variable, int maxLength, Regex pattern)
        {
        }
    }

    public abstract class PrintTemplateField
    {
        protected PrintTemplateField(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public string Name { get; private set; }

        public string Description { get; private set; }
    }

    /// <summary>A field printed at a position with a rotation in degrees.</summary>
    public abstract class PlacedField : PrintTemplateField
    {
        protected PlacedField(string name, string description, float verticalPosition, float horizontalPosition, long rotation)
            : base(name, description)
        {
            VerticalPosition = verticalPosition;
            HorizontalPosition = horizontalPosition;
            Rotation = rotation;
        }

        public float VerticalPosition { get; private set; }

        public float HorizontalPosition { get; private set; }

        public long Rotation { get; private set; }
    }

    public class BarcodeField : PlacedField
    {
        public BarcodeField(string name, string description, VariableDataDescription data, FieldIncrementOption increment,
            Collection<string> values, float verticalPosition, float horizontalPosition, long rotation,
            string font, long height, long width, VendorSpecificInformation vendorInformation)
            : base(name, description, verticalPosition, horizontalPosition, rotation)
        {
        }
    }

    public class TextField : PlacedField
    {
        public TextField(string name, string description, VariableDataDescription data, FieldIncrementOption increment,
            Collection<string> values, float verticalPosition, float horizontalPosition, long rotation,
            string font, long height, long width, long spacing, bool bold, bool italic, bool underline,
            bool strikeout, bool reverse, VendorSpecificInformation vendorInformation)
            : base(name, description, verticalPosition, horizontalPosition, rotation)
        {
        }
    }

    public class RfidField : PrintTemplateField
    {
        public RfidField(string name, string description, VariableDataDescription data, FieldIncrementOption increment,
            Collection<string> values, VendorSpecificInformation vendorInformation)
            : base(name, description)
        {
        }
    }

    public class TagDataSelector
    {
        public bool IsId { get; set; }
        public bool IsData { get; set; }
        public bool IsTime { get; set; }
        public bool IsType { get; set; }
        public bool IsNumberingSystemIdentifier { get; set; }
    }

    public class TagReadEvent
    {
        /// <summary>
        /// This stub stores none of its arguments. The SDK's TagReadEvent exposes the tag id, type,
        /// data, source and time it was built with.
        /// </summary>
        public TagReadEvent(byte[] id, TagType type, byte[] data, string source, DateTime time,
            VendorSpecificInformation vendorInformation, TagDataSelector selector)
        {
        }
    }

    public class TagPrintedEvent
    {
        public TagPrintedEvent(PrintLabel printLabel, bool success)
        {
            PrintLabel = printLabel;
        }

        public PrintLabel PrintLabel { get; private set; }
    }

    public class FirmwareUpgradeProgressEvent
    {
        public FirmwareUpgradeProgressEvent(EventLevel level, string description, float progress)
        {
            Progress = progress;
        }

        public float Progress { get; private set; }
    }

    /// <summary>A device notification carrying one event.</summary>
    public class Notification
    {
        public Notification(object notificationEvent)
        {
            Event = notificationEvent;
        }

        public object Event { get; private set; }
    }
}
