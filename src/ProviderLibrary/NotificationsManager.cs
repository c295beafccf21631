using System;
using System.IO.SensorServices.Rfid.Client;
using Microsoft.Win32;
using Microsoft.SensorServices.Rfid;
using Microsoft.SensorServices.Rfid.Dspi;
using Microsoft.SensorServices.Rfid.Dspi.ProviderLibrary;
using Microsoft.SensorServices.Rfid.Utilities;

namespace Microsoft.SensorServices.Rfid.Dspi.ProviderLibrary
{
    /// <summary>
    /// This is the data a reader layer reports for one tag read. data may be null.
    /// </summary>
    public class ReaderLayerResponseEventArgs
    {
        public readonly byte[] id;
        public readonly byte[] data;
        public readonly TagType type;
        public readonly string source;
        public readonly int readCount;

        /// <summary>
        /// The arrays are stored as passed in, without copying.
        /// </summary>
        public ReaderLayerResponseEventArgs(byte[] id, byte[] data, TagType type, string source, int readCount)
        {
            this.id = id;
            this.data = data;
            this.type = type;
            this.source = source;
            this.readCount = readCount;
        }
    }


 
    /// @class  NotificationsManager
    /// @brief  Reader-based event notification class.  This class goes through all 
    /// active reader sessions to receive and propagate reader-specific 
    /// events ( reader events, gpi events, and tag events ).  Registration 
    /// for all (e.g., AddEvents) are added equally to all readers.
    public class NotificationsManager : IDisposable
    {
        ConnectionManager connectionManager;
        ReaderLayerResponseEventHandler eventHandler;

        public event EventHandler<NotificationEventArgs> NotificationEvent;

        ILogger logger = LoggerFactory.GetLoggerFactory().GetLogger();

        /// @brief  Constructor with reader session communication manager
        ///
        /// @param [in,out] connectionManager Manager of the reader sessions.
        public NotificationsManager(ConnectionManager connectionManager)
        {
            this.connectionManager = connectionManager;
            // One handler serves every reader. The source argument tells which layer raised the
            // event.
            eventHandler = new ReaderLayerResponseEventHandler(handleReaderLayerEvent);
        }

        public NotificationsManager(ConnectionManager connectionManager, ILogger logger)
        {
            this.logger = logger;
            this.connectionManager = connectionManager;
            eventHandler = new ReaderLayerResponseEventHandler(handleReaderLayerEvent);
        }

        public void RegisterForEvents(PhysicalDeviceProxy reader)
        {
            IReaderLayer readerlayer = connectionManager.GetReaderlayer(reader);
            if (readerlayer == null)
            {
                throw ConnectionManager.connectionDownException;
            }
            // Registering the same reader twice adds the handler twice, and each read is then
            // reported twice.
            readerlayer.ResponseHandler += eventHandler;
        }


        public void UnregisterForEvents(PhysicalDeviceProxy reader)
        {
            IReaderLayer readerlayer = connectionManager.GetReaderlayer(reader);
            if (readerlayer != null)
            {
                readerlayer.ResponseHandler -= eventHandler;
            }
            else
            {
                throw ConnectionManager.connectionDownException;
            }
        }


        /// @brief  Handles a ReaderLayerResponseEvent ( the method connected by a
        /// delegate of type ReaderLayerResponseEvent )
        ///
        /// @param [in,out] source Reader layer object.
        /// @param [in,out] args   Event such as reader event, gpi event, or a tag event.
        private void handleReaderLayerEvent(IReaderLayer source,
                                    ReaderLayerResponseEventArgs args)
        {
            // The reverse map gives the device. If the layer has been closed in the meantime, this
            // is null and the event is raised with a null sender.
            PhysicalDeviceProxy reader = connectionManager.GetReader(source);
            if (logger.CurrentLevel >= Microsoft.SensorServices.Rfid.Utilities.LogLevel.INFO)
                logger.Info("Received reader layer from reader "
                 + reader + " event - id " + BitConverter.ToString(args.id) + " data " + (args.data == null ? "" : BitConverter.ToString(args.data)));

            TagDataSelector selector = new TagDataSelector();
            selector.IsId = true;
            selector.IsData = true;
            selector.IsTime = true;
            selector.IsType = true;
            selector.IsNumberingSystemIdentifier = false;
            // The timestamp is taken when the event is handled here, not when the tag was read.
            TagReadEvent te = new TagReadEvent(args.id, args.type, args.data, args.source, DateTime.Now, null, selector);
            Notification notification = new Notification(te);

            // With no subscribers, the read is dropped.
            if (NotificationEvent != null)
            {
                NotificationEvent(reader, new NotificationEventArgs(notification));
            }
        }

        /// @brief  Dispose
        public void Dispose()
        {
        }
    }
}
