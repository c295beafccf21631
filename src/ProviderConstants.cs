/*
 * Shared constants for the provider: the vendor and description strings and assembly version that
 * SatoProviderMetaData reports, the TCP port and timeouts used for printers, printer control codes
 * in both byte and char form, and shared exception and error code instances. The private
 * constructor means the class only serves its static members.
 */
using System;
using System.Reflection;
using Microsoft.SensorServices.Rfid.Dspi;
using System.IO.SensorServices.Rfid.Client;

namespace Microsoft.RadioFrequencyIdentification.DeviceServiceProviderInterface.Telrivia
{
	internal class ProviderConstants
	{
		internal  const string VENDOR = "SATO";
		internal  const string DESCRIPTION = "Sato GL Device Service Provider Implementation";		
		
		/// <summary>
		/// Read once, when the type initializes, from the running assembly's version, so the
		/// reported version follows the build and not a literal.
		/// </summary>
		internal  static string VERSION =
			Assembly.GetExecutingAssembly().GetName().Version.ToString();

		internal const int PORT_NO = 9100;		
		internal const int DISCOVERY_CLIENT_WAIT_TIME = 5000;

		// Default timeout for any command
		internal const int DEFAULT_REQUEST_TIMEOUT = 1000;
		internal const int DEFAULT_DATA_WAIT_TIME = 8000;
		internal const int READ_WAIT_TIME = 8000;
		
			
		internal const int LISTTEMPLATES_REQUEST_TIMEOUT = 30000;
		internal const int REMOVETEMPLATES_REQUEST_TIMEOUT = 15000;

		// Printer control codes
		internal const byte UTF8_SOH = (byte)CommandConstants.SOH;
		/// <summary>
		/// Byte casts of the same CommandConstants codes that ACK, NAK and ETX below expose as
		/// chars, for matching against raw received bytes.
		/// </summary>
		internal const byte UTF8_STX = (byte)CommandConstants.STX;
		internal const byte UTF8_ETX = (byte)CommandConstants.ETX;
		internal const byte UTF8_ENQ = (byte)CommandConstants.ENQ;
		internal const byte UTF8_ACK = (byte)CommandConstants.ACK;
		internal const byte UTF8_NAK = (byte)CommandConstants.NAK;
		internal const byte UTF8_ESC = (byte)CommandConstants.ESC;

		internal const char ACK = CommandConstants.ACK;
		internal const char NAK = CommandConstants.NAK;
		internal const char ETX = CommandConstants.ETX;


		private ProviderConstants() { }

		internal static ConnectionDownException connectionDownException = 
            new ConnectionDownException(SatoDeviceProviderStrings.ConnectionDown, "ConnectionDown" );
		internal static ErrorCode unknownError = ErrorCode.UnknownError;
        internal static ErrorCode functionUnsupported = ErrorCode.FunctionUnsupported;

	}
}
