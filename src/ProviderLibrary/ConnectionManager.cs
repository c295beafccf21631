using System;
using System.IO.Ports;
using Microsoft.SensorServices.Rfid.Utilities;
using System.Collections;

namespace Microsoft.SensorServices.Rfid.Dspi.ProviderLibrary
{
	/// <summary>
	/// This keeps two maps, device to layer and layer to device, which are written and removed
	/// together so either side can be found from the other.
	/// </summary>
	public class ConnectionManager: IDisposable
	{
		internal static ConnectionDownException connectionDownException = 
            new ConnectionDownException("Connection down");    

		// This hastable maintains a mapping of the physical devices to their corresponding readerlayers.
		// ReaderLayerProxy are the physical devices that are discovered by the provider    
		Hashtable IReader2ReaderLayer = null;
		// This hastable maintains a mapping of the readerlayer to the physical device.
		// The processing done by the device is delegated to the corresponding
		// reader layer. It is through this mapping that the physical device information
		// is available to the layer    
		Hashtable ReaderLayer2IReader = null; 

		// This is used as the comparer to find a physical device from its device information                                                           	    
		IComparer deviceInformationComparer = null;

		private ILogger logger = LoggerFactory.GetLoggerFactory().GetLogger();

		// Constructor
		public ConnectionManager(IComparer deviceInformationComparer)
		{
			this.deviceInformationComparer = deviceInformationComparer;
			IReader2ReaderLayer = new Hashtable();
			ReaderLayer2IReader = new Hashtable();

		}


		public ConnectionManager(IComparer deviceInformationComparer, ILogger logger)
		{
			this.deviceInformationComparer = deviceInformationComparer;
			this.logger = logger;
			IReader2ReaderLayer = new Hashtable();
			ReaderLayer2IReader = new Hashtable();
		}

        // Opens a connection using the information in the given readerproxy    
        public void SetupConnection(PhysicalDeviceProxy reader, IReaderLayer layer, TransportSettings settings)
		{
			string deviceId = reader.DeviceInformation.DeviceId;            
			try
			{
				// Open the connection             
				layer.Open();

				// Store the mapping from the physical device to the reader layer
				IReader2ReaderLayer[reader] = layer;          

				// Store the mapping from the reader layer to the physical device
				ReaderLayer2IReader[layer] = reader; 


			}
			catch(Exception e)
			{
				logger.Error(@"opening connection to reader " + deviceId + " failed. Exception - " + e.Message);
				if (logger.CurrentLevel >= LogLevel.Detailed)                
					logger.Info(e.StackTrace);
				// Any failure, including one from Open, surfaces as ConnectionFailedException with
				// the original as its inner exception.
				throw new ConnectionFailedException("Connection failed", e, null);                
			}		    
		}

		// Close the connection information in the given reader proxy  
		public void Close(PhysicalDeviceProxy reader)
		{
			string deviceId = reader.DeviceInformation.DeviceId;        
			try
			{
                // The Hashtable indexer returns null for a missing key rather than throwing.
                IReaderLayer layer = (IReaderLayer) IReader2ReaderLayer[reader];                

				// If a mapping is not present then a connectiondown exception is thrown.    
				if (layer != null)
				{
					// Close runs before the entries are removed. If Close throws, both mappings
					// remain and the caller gets an RfidProviderException.
					layer.Close();
					IReader2ReaderLayer.Remove(reader);
					ReaderLayer2IReader.Remove(layer);
				}                
				else
					throw connectionDownException;    
			}
			catch(ConnectionDownException)
			{
				// This is rethrown unchanged so callers can tell "connection down" apart from a
				// failed close.
				throw;
			}
			catch(Exception e)
			{
				logger.Error(@"closing connection to reader " + deviceId + " failed. Exception - " + e.Message);
				if (logger.CurrentLevel >= LogLevel.Detailed)
					logger.Info(e.StackTrace);
				throw new RfidProviderException("Connection close failed", deviceId == null ? "" : deviceId);                
			}
		}


		// Check if connection to the reader is alive     
		public bool IsConnectionAlive(PhysicalDeviceProxy reader)
		{
			string deviceId = reader.DeviceInformation.DeviceId;        
			try
			{
                IReaderLayer layer = (IReaderLayer) IReader2ReaderLayer[reader];

				// A reader with no mapping counts as not alive rather than as an error.
				if (layer != null)
					return layer.Online;
				else
					return false;

			}    
			catch(Exception e)
			{
				logger.Error(@"checking connection status to reader " + deviceId + " failed. Exception - " + e.Message);
				if (logger.CurrentLevel >= LogLevel.Detailed) 
					logger.Info(e.StackTrace);
				throw new RfidProviderException("Connection status failed", reader.DeviceInformation.DeviceId);                
			}
		}

		// Check if the reader is in asynchronous mode    
		public bool IsAsynchronousModeReader(PhysicalDeviceProxy reader)
		{
            IReaderLayer layer = (IReaderLayer) IReader2ReaderLayer[reader];            
			if (layer == null)
				throw connectionDownException;
			return layer.AsynchronousMode;
		}

		// Return the reader layer attached to the physical device
		internal IReaderLayer GetReaderlayer(PhysicalDeviceProxy reader)
		{        
            // This returns null when the reader has no open connection, and callers must check for
            // it.
            return (IReaderLayer) IReader2ReaderLayer[reader];        
			
		}

		// Returns the physical device associated with a readerlayer
		internal PhysicalDeviceProxy GetReader(IReaderLayer layer)
		{        
            return (PhysicalDeviceProxy) ReaderLayer2IReader[layer];        
		}

		public PhysicalDeviceProxy GetReader(DeviceInformation deviceInformation)
		{    
			// The field is null only after Dispose, so this lookup then returns null.
			if(IReader2ReaderLayer != null && IReader2ReaderLayer.Keys != null)
			{                
                foreach (PhysicalDeviceProxy reader in IReader2ReaderLayer.Keys)
				{
					// This is a linear scan, and the first reader the comparer matches is
					// returned.
					if(deviceInformationComparer.Compare(reader.DeviceInformation, deviceInformation) == 0)                
						return reader;

				}
			}          
			return null;        
		}

		public void Dispose()
		{
			if(IReader2ReaderLayer != null)
			{
                // If one Close throws, the remaining layers are not closed and both maps stay set.
                foreach (IReaderLayer layer in IReader2ReaderLayer.Values)
				{                
					layer.Close();
				}

				IReader2ReaderLayer = null;
				ReaderLayer2IReader = null;
			}        
		}
	}
}
