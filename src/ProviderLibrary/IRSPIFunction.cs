using System;
using System.IO.SensorServices.Rfid.Client;
using Microsoft.SensorServices.Rfid.Utilities;

namespace Microsoft.SensorServices.Rfid.Dspi.ProviderLibrary
{
	/// <summary>
	/// An RSPI function is a command that has been mapped to required methods for 
	/// executing it, preferably for asynchronously commands.
	/// </summary>
	public interface IRSPIFunction
	{
		///<summary>
		///Initializes the RSPI function with the provided logger.
		///</summary>
		///<param name="logger">The logger that the function can log to</param>
		void init(ILogger logger);

		/// <summary>
		/// This method executes the RSPI command and, if successful, returns the corresponding RSPI response.
		/// </summary>
		/// <param name="command">The RSPI command to execute, guarenteed match the command type this is configured to execute.</param>
		/// <param name="reader">The interface for sending bytes to the reader.</param>
		/// <param name="callsConverter">The converter for transforming Command objects into syncrhonous calls on the reader.</param>
		/// <param name="responseManager">The response manager for tracking asynchronous commands and correlating sent bytes with responses in order to produce an RSPI response.</param>
		/// <returns>+ RSPI response if command is executed successfully.</returns>
		/// <returns>! RSPI response if reader or host returns an error.</returns>
		/// <returns>- RSPI response if command is not supported by reader.</returns>
		/// <returns>null if either the command is not the correct type, or if it is handled syncrhonously.</returns>
		Command handleCommand
		(
			Command				command,
			IReaderLayer		reader,
			Command2SynchronousCallsConverter
								callsConverter,
			ResponseManager		responseManager
		);

		/// <summary>
		/// This method is the mapping for turning the command into an asynchronous error response.
		/// </summary>
		/// <param name="command">The command to turn into an error response.</param>
		/// <returns>!S on success.</returns>
		/// <returns>!R on failure.</returns>
		Command createErrorResponse(Command command);

		/// <summary>
		/// Tells what <see cref="Command"/> type it will create a response for.
		/// </summary>
		Type Command
		{
			// The type returned here decides which commands reach handleCommand, so it must match
			// the commands that method can process.
			get; 
		}
	};
}
