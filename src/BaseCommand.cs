/*
 * Routes each incoming RFID device command to the matching operation on a SatoPrinterCommLayer and
 * returns the result as an object array. handleCommand first pings the printer's IP address, and
 * if the ping fails it answers every command with a ConnectionDown error without dispatching it.
 * Otherwise the command's exact runtime type picks either a Send method on the comm layer or a
 * FunctionUnsupported error from handleFunctionNotSupportedResponse. Error results are two-slot
 * arrays holding the original command and a CommandError.
 */
using Microsoft.SensorServices.Rfid.Utilities;

namespace Microsoft.RadioFrequencyIdentification.DeviceServiceProviderInterface.Telrivia
{
    #region using

    using System;
    using System.IO.SensorServices.Rfid.Client;
    using Microsoft.SensorServices.Rfid.Dspi.ProviderLibrary;

    #endregion

    public class BaseCommand
    {
        /// <summary>
        /// Must be set before handleCommand runs, since most of its calls use this logger without a
        /// null check.
        /// </summary>
        protected internal ILogger baseLogger;

        /// <summary>
        /// Reassigned on every handleCommand call and returned by it, so it holds the result of the
        /// most recent command.
        /// </summary>
        protected internal object[] response = new object[2];

        public BaseCommand(ILogger logger)
        {
            init(logger);
        }

        /// <summary>
        /// The constructor calls this, and it is public so the logger can also be replaced after
        /// construction.
        /// </summary>
        public void init(ILogger logger)
        {
            baseLogger = logger;
        }

        /// <summary>
        /// Expects reader to be a SatoPrinterCommLayer, because the connection check casts it
        /// directly and any other reader type throws before dispatch. Results from the comm layer's
        /// Send methods are returned as they stand.
        /// </summary>
        public object[] handleCommand(System.IO.SensorServices.Rfid.Client.Command command, IReaderLayer reader)
        {
            baseLogger.Info("handleCommand called for command {0}", command);

            try
            {
                // Starts from a fresh two-slot array so that a result from an earlier call is
                // never returned.
                response = new object[2];

                // Only logs the comm layer's own liveness flag. The decision below rests on the
                // ping, not on this value.
                this.baseLogger.Info("Check for printer connection status. Online = " + ((SatoPrinterCommLayer)reader).isConnectionAlive().ToString());
                // Pings the address stored in the reader's Properties. A failed ping
                // short-circuits every command, including ones that would be unsupported anyway.
                bool isConnectionDown = !ProviderHelper.getInstance().canPingIPAddress(((SatoPrinterCommLayer)reader).Properties.ipAddress);

                if (isConnectionDown)
                {
                    // Slot 0 echoes the command so the caller can match the error to its request.
                    // Slot 1 carries the error, with the numeric code also passed as a string.
                    response[0] = command;
                    response[1] = new CommandError(ErrorCode.ConnectionDown, "Connection down", ErrorCode.ConnectionDown.Value.ToString());
                }
                else if (command.GetType() == typeof(WriteIdCommand))
                {
                    // Write ID is answered as unsupported, and so are GetTags, LockTag and Kill
                    // below.
                    response = handleFunctionNotSupportedResponse(command);
                }
                else if (command.GetType() == typeof(GetTagDataCommand))
                {
                    response = (reader as SatoPrinterCommLayer).SendGetTagDataCommand(command);
                }
                else if (command.GetType() == typeof(WriteTagDataCommand))
                {
                    response = (reader as SatoPrinterCommLayer).SendWriteTagDataCommand(command);
                }
                else if (command.GetType() == typeof(GetTagsCommand))
                {
                    response = handleFunctionNotSupportedResponse(command);
                }
                else if (command.GetType() == typeof(LockTagCommand))
                {
                    response = handleFunctionNotSupportedResponse(command);
                }
                else if (command.GetType() == typeof(KillCommand))
                {
                    response = handleFunctionNotSupportedResponse(command);
                }
                else if (command.GetType() == typeof(GetPropertyCommand))
                {
                    response = (reader as SatoPrinterCommLayer).SendGetPropertyCommand(command);
                }
                else if (command.GetType() == typeof(SetPropertyCommand))
                {
                    response = (reader as SatoPrinterCommLayer).SendSetPropertyCommand(command);
                }
                else if (command.GetType() == typeof(ApplyPropertyProfileCommand))
                {
                    response = (reader as SatoPrinterCommLayer).SendApplyPropertyProfileCommand(command);
                }
                else if (command.GetType() == typeof(GetCurrentPropertyProfileCommand))
                {
                    response = (reader as SatoPrinterCommLayer).SendGetCurrentPropertyProfileCommand(command);
                }
                else if (command.GetType() == typeof(PrintTagCommand))
                {
                    response = (reader as SatoPrinterCommLayer).SendPrintTagCommand(command);
                }
                else if (command.GetType() == typeof(VendorDefinedCommand))
                {
                    response = (reader as SatoPrinterCommLayer).SendVendorDefinedCommand(command);
                }
                else if (command.GetType() == typeof(UpgradeFirmwareCommand))
                {
                    response = (reader as SatoPrinterCommLayer).SendUpgradeFirmwareCommand(command);
                }
                else if (command.GetType() == typeof(GetCurrentPrintTemplateNameCommand))
                {
                    response = (reader as SatoPrinterCommLayer).SendGetCurrentPrintTemplateNameCommand(command);
                }
                else if (command.GetType() == typeof(SetCurrentPrintTemplateNameCommand))
                {
                    response = (reader as SatoPrinterCommLayer).SendSetCurrentPrintTemplateNameCommand(command);
                }
                else if (command.GetType() == typeof(GetAllPrintTemplateNamesCommand))
                {
                    response = (reader as SatoPrinterCommLayer).SendGetAllPrintTemplateNamesCommand(command);
                }
                else if (command.GetType() == typeof(GetPrintTemplateCommand))
                {
                    response = (reader as SatoPrinterCommLayer).SendGetPrintTemplateCommand(command);
                }
                else if (command.GetType() == typeof(GetAllPrintTemplatesCommand))
                {
                    response = (reader as SatoPrinterCommLayer).SendGetAllPrintTemplatesCommand(command);
                }
                else if (command.GetType() == typeof(RemovePrintTemplateCommand))
                {
                    response = (reader as SatoPrinterCommLayer).SendRemovePrintTemplateCommand(command);
                }
                else if (command.GetType() == typeof(AddPrintTemplateCommand))
                {
                    response = (reader as SatoPrinterCommLayer).SendAddPrintTemplateCommand(command);
                }
                else if (command.GetType() == typeof(GetStandardizedPrintTemplateCommand))
                {
                    response = (reader as SatoPrinterCommLayer).SendGetStandardisePrintTemplateCommand(command);
                }
                else
                {
                    // The tests compare exact types with ==, so a subclass of any listed command
                    // type also lands here and is reported as unsupported.
                    response = handleFunctionNotSupportedResponse(command);
                }

            }
            catch (Exception e)
            {
                // The stack trace is written only when the logger's level is Warning or higher,
                // and it is written at Info level.
                if ((this.baseLogger != null) && (this.baseLogger.CurrentLevel >= LogLevel.Warning))
                {
                    this.baseLogger.Info(e.StackTrace);
                }
                // A bare throw rethrows the original exception with its stack intact, so the
                // caller sees the same failure the comm layer raised.
                throw;
            }
            return response;
        }

        /// <summary>
        /// Builds a [command, FunctionUnsupported error] pair. Logging runs in its own try, so a
        /// logging failure is only reported and never stops the error response from being returned.
        /// </summary>
        private object[] handleFunctionNotSupportedResponse(Command command)
        {
            try
            {
                baseLogger.Info(command.GetType().ToString() + " command received {0}", command);
                baseLogger.Info("****** : " + ErrorCode.FunctionUnsupported.Value.ToString());
            }
            catch (Exception e)
            {
                baseLogger.Info("handleFunctionNotSupportedResponse error: " + e);
            }

            // This is a local array, not the response field. handleCommand stores the returned
            // reference in the field itself.
            object[] response = new object[2];
            response[0] = command;
            response[1] = new CommandError(ErrorCode.FunctionUnsupported, "Command not supported", ErrorCode.FunctionUnsupported.Value.ToString());

            return response;
        }

    }
}
