/*
 * Lists the commands a provider can be asked to run: firmware queries and upgrade, status, reboot,
 * print-template management and air-protocol selection, with Unknown as the last value.
 */
using System;

namespace Microsoft.RadioFrequencyIdentification.DeviceServiceProviderInterface.Telrivia
{
    /// <summary>
    /// Serializable with explicit values, so each command keeps its number.
    /// </summary>
    [Serializable]
    public enum ProviderCommand
    {
        GetFirmwareCommand = 0,
        GetTagDataCommand = 1,
        GetPrinterStatus = 2,
        GetModuleStatus = 3,
        UpgradeFirwareVersion_SendEOT = 4,
        UpgradeFirwareVersion_SendFirmwareContent = 5,
        Reboot = 6,

        GetCurrentPrintTemplateName = 7,
        SetCurrentPrintTemplateName = 8,

        GetAllPrintTemplateNames = 9,
        GetPrintTemplate = 10,
        GetAllPrintTemplates = 11,
        RemovePrintTemplate = 12,
        AddPrintTemplate = 13,

        GetSupportedAirProtocol = 14,
        GetCurrentAirProtocol = 15,
        SetCurrentAirProtocol = 16,

        Unknown = 17
    }
}
