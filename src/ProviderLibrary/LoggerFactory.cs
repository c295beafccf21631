/*
 * Keeps one shared LoggerFactory that owns a file logger. GetLoggerFactory creates that instance
 * when it is absent or disposed. InitLoggerFactory backs up and empties the log file, and creates
 * the logger only when none exists or the factory was disposed. Dispose closes that logger, and
 * GetLogger returns null until initialization.
 */
using System;
using System.IO;
using Microsoft.SensorServices.Rfid.Dspi.ProviderLibrary;
using Microsoft.SensorServices.Rfid.Utilities;

namespace Microsoft.SensorServices.Rfid.Dspi.ProviderLibrary
{
	public class LoggerFactory : IDisposable
	{
		private static LoggerFactory factory;
		private ILogger logger;
		private bool disposed = false;

		/// <summary>
		/// Works on the static instance rather than this, so GetLoggerFactory must have run first.
		/// </summary>
		public void
		InitLoggerFactory(String loggingPath, String loggingComponent, Level level)
		{
			//Only init if it has not been setup yet!!!
			if(factory.logger == null || factory.disposed)
			{
				//First save the backup log
				StreamLogger.BackupLog(loggingPath);

				FileStream fileStream = new FileStream
				(
					loggingPath,
					System.IO.FileMode.OpenOrCreate,
					System.IO.FileAccess.Write
				);
				fileStream.SetLength(0);

				factory.logger = new FileLogger(loggingComponent,
												level,
												fileStream);

				factory.disposed = false;
			}
		}

		public static LoggerFactory
		GetLoggerFactory()
		{
			if(factory == null || factory.disposed)
			{
				factory = new LoggerFactory();
			}

			return factory;
		}

		public ILogger
		GetLogger()
		{
            return logger;
		}

		///This will clear the handle when we close.
		public void
		Dispose()
		{
			if(!this.disposed)
			{
				if(this.logger != null)
				{
					// The cast holds because FileLogger is the only type InitLoggerFactory
					// assigns.
					FileLogger log = (FileLogger)logger;
					log.Close();
				}
				this.disposed = true;
			}
		}

		~LoggerFactory()
		{
			Dispose();
		}
	}
}
