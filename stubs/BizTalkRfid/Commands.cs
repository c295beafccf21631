// Stand-in for the BizTalk RFID SDK (System.IO.SensorServices.Rfid.Client): the commands the provider
// handles and their responses, written from the provider's calls only.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.IO.SensorServices.Rfid.Client
{
    public class WriteIdCommand : Command { }

    public class GetTagsCommand : Command { }

    public class LockTagCommand : Command { }

    public class KillCommand : Command { }

    public class GetTagDataCommand : Command
    {
        public GetTagDataResponse Response { get; set; }
    }

    public class GetTagDataResponse
    {
        private readonly byte[] tagData;

        public GetTagDataResponse(byte[] tagData)
        {
            this.tagData = tagData;
        }

        public byte[] GetTagData()
        {
            return tagData;
        }
    }

    public class WriteTagDataCommand : Command
    {
        private readonly byte[] tagData;

        public WriteTagDataCommand(byte[] tagData)
        {
            this.tagData = tagData;
        }

        public byte[] GetTagData()
        {
            return tagData;
        }
    }

    public class GetPropertyCommand : Command
    {
        public GetPropertyCommand(PropertyKey propertyKey)
        {
            PropertyKey = propertyKey;
        }

        public PropertyKey PropertyKey { get; private set; }

        public GetPropertyResponse Response { get; set; }
    }

    public class GetPropertyResponse
    {
        public GetPropertyResponse(EntityProperty property)
        {
            Property = property;
        }

        public EntityProperty Property { get; private set; }
    }

    public class SetPropertyCommand : Command
    {
        public SetPropertyCommand(EntityProperty property)
        {
            Property = property;
        }

        public EntityProperty Property { get; private set; }

        public SetPropertyResponse Response { get; set; }
    }

    public class SetPropertyResponse { }

    public class ApplyPropertyProfileCommand : Command
    {
        public ApplyPropertyProfileCommand(PropertyProfile propertyProfile)
        {
            PropertyProfile = propertyProfile;
        }

        public PropertyProfile PropertyProfile { get; private set; }

        public ApplyPropertyProfileResponse Response { get; set; }
    }

    public class ApplyPropertyProfileResponse { }

    public class GetCurrentPropertyProfileCommand : Command
    {
        public GetCurrentPropertyProfileResponse Response { get; set; }
    }

    public class GetCurrentPropertyProfileResponse
    {
        public GetCurrentPropertyProfileResponse(PropertyProfile propertyProfile)
        {
            PropertyProfile = propertyProfile;
        }

        public PropertyProfile PropertyProfile { get; private set; }
    }

    public class PrintTagCommand : Command
    {
        public PrintTagCommand(PrintLabel printLabel, int count, Dictionary<string, FieldIncrementInfo> fieldIncrements)
        {
            PrintLabel = printLabel;
            Count = count;
            FieldIncrements = fieldIncrements;
        }

        public PrintLabel PrintLabel { get; private set; }

        public int Count { get; private set; }

        public Dictionary<string, FieldIncrementInfo> FieldIncrements { get; private set; }

        public PrintTagResponse Response { get; set; }
    }

    public class PrintTagResponse { }

    public class VendorDefinedCommand : Command
    {
        public VendorDefinedCommand(string name, VendorSpecificInformation vendorDefinedParameters)
        {
            Name = name;
            VendorDefinedParameters = vendorDefinedParameters;
        }

        public string Name { get; private set; }

        public VendorSpecificInformation VendorDefinedParameters { get; private set; }

        public VendorDefinedResponse Response { get; set; }
    }

    public class VendorDefinedResponse
    {
        public VendorDefinedResponse(string name, VendorSpecificInformation vendorDefinedReplies)
        {
            Name = name;
            VendorDefinedReplies = vendorDefinedReplies;
        }

        public string Name { get; private set; }

        public VendorSpecificInformation VendorDefinedReplies { get; set; }
    }

    public class UpgradeFirmwareCommand : Command
    {
        public UpgradeFirmwareCommand(string firmwareUpgradePath)
        {
            FirmwareUpgradePath = firmwareUpgradePath;
        }

        public string FirmwareUpgradePath { get; private set; }

        public UpgradeFirmwareResponse Response { get; set; }
    }

    public class UpgradeFirmwareResponse { }

    public class GetCurrentPrintTemplateNameCommand : Command
    {
        public GetCurrentPrintTemplateNameResponse Response { get; set; }
    }

    public class GetCurrentPrintTemplateNameResponse
    {
        public GetCurrentPrintTemplateNameResponse(string templateName)
        {
            TemplateName = templateName;
        }

        public string TemplateName { get; private set; }
    }

    public class SetCurrentPrintTemplateNameCommand : Command
    {
        public SetCurrentPrintTemplateNameCommand(string templateName)
        {
            TemplateName = templateName;
        }

        public string TemplateName { get; private set; }

        public SetCurrentPrintTemplateNameResponse Response { get; set; }
    }

    public class SetCurrentPrintTemplateNameResponse { }

    public class GetAllPrintTemplateNamesCommand : Command
    {
        public GetAllPrintTemplateNamesResponse Response { get; set; }
    }

    public class GetAllPrintTemplateNamesResponse
    {
        public GetAllPrintTemplateNamesResponse(Collection<string> templateNames)
        {
            TemplateNames = new Collection<string>(new List<string>(templateNames));
        }

        public Collection<string> TemplateNames { get; private set; }
    }

    public class GetPrintTemplateCommand : Command
    {
        public GetPrintTemplateCommand(string templateName)
        {
            TemplateName = templateName;
        }

        public string TemplateName { get; private set; }

        public GetPrintTemplateResponse Response { get; set; }
    }

    public class GetPrintTemplateResponse
    {
        private readonly byte[] template;

        public GetPrintTemplateResponse(byte[] template)
        {
            this.template = template;
        }

        public byte[] GetTemplate()
        {
            return template;
        }
    }

    public class GetAllPrintTemplatesCommand : Command
    {
        public GetAllPrintTemplatesResponse Response { get; set; }
    }

    public class GetAllPrintTemplatesResponse
    {
        public GetAllPrintTemplatesResponse(Collection<byte[]> templates)
        {
            Templates = new Collection<byte[]>(new List<byte[]>(templates));
        }

        public Collection<byte[]> Templates { get; private set; }
    }

    public class RemovePrintTemplateCommand : Command
    {
        public RemovePrintTemplateCommand(string templateName)
        {
            TemplateName = templateName;
        }

        public string TemplateName { get; private set; }

        public RemovePrintTemplateResponse Response { get; set; }
    }

    public class RemovePrintTemplateResponse { }

    public class AddPrintTemplateCommand : Command
    {
        private readonly byte[] template;

        public AddPrintTemplateCommand(byte[] template)
        {
            this.template = template;
        }

        public byte[] GetTemplate()
        {
            return template;
        }

        public AddPrintTemplateResponse Response { get; set; }
    }

    public class AddPrintTemplateResponse { }

    public class GetStandardizedPrintTemplateCommand : Command
    {
        public GetStandardizedPrintTemplateCommand(string templateName)
        {
            TemplateName = templateName;
        }

        public string TemplateName { get; private set; }

        public GetStandardizedPrintTemplateResponse Response { get; set; }
    }

    public class GetStandardizedPrintTemplateResponse
    {
        public GetStandardizedPrintTemplateResponse(Collection<PrintTemplateField> standardizedTemplate)
        {
            StandardizedTemplate = standardizedTemplate;
        }

        public Collection<PrintTemplateField> StandardizedTemplate { get; private set; }
    }
}
