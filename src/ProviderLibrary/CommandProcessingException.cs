/*
 * Exception a provider function throws to report a specific CommandError, which the converter
 * catches and posts as that command's response.
 */
using System;
using System.IO.SensorServices.Rfid.Client;

namespace Microsoft.SensorServices.Rfid.Dspi.ProviderLibrary
{
    public class CommandProcessingException : Exception
    {
        private CommandError commandError;

        public CommandError CommandError
        {
            get { return commandError; }
        }

        public CommandProcessingException(CommandError commandError)
        {
            this.commandError = commandError;
        }
    }
}
