/*
 * Opens a TCP connection to a device, writes outgoing bytes to it, and runs a background thread
 * that reads incoming bytes and passes them to PacketReceivedEvent subscribers. Init must supply
 * the host and port before Open is called. Open connects and then starts the receiver thread.
 * Close, which Dispose and the finalizer also reach, signals that thread to stop, waits for it,
 * and then closes the stream and the client. The receiver thread and the closing thread share the
 * shouldRun and online flags and the stopListeningEvent handle, and the completion of each
 * asynchronous read wakes the receiver through receiveEvent.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using Microsoft.SensorServices.Rfid.Utilities;

namespace Microsoft.SensorServices.Rfid.Dspi.ProviderLibrary
{
   /**
      * A class for creating the TCP transport object and sending and receiving data on it.
      * See ITransport interface for more information.
      */
   internal class TcpTransport : ITransport, IDisposable
   {
      /** 
       * Where all the actual tcp connection management is done 
       * 
       * */
      private TcpClient client;
      /// <summary>
      /// Obtained from client in Open and used by both Send and the receiver thread; it stays null
      /// until Open has run.
      /// </summary>
      private NetworkStream stream;
      /// <summary>
      /// Background thread that runs receive; InternalClose sets it back to null once the thread
      /// has stopped.
      /// </summary>
      private Thread receiver;
      /// <summary>
      /// Milliseconds the receiver waits before it re-checks its loop flags: 300000 ms is 5
      /// minutes.
      /// </summary>
      private static int RECEIVE_THREAD_SHOULDRUN_CHECK_PERIOD = 300000;
      // amount of time receipt thread will wait for a character (5 min)

      public event CharReceivedEvent CharReceivedEvent;
      public event PacketReceivedEvent PacketReceivedEvent;

      /// <summary>
      /// Set by Init and read by Open and by the log calls, so Init has to run first or those reads
      /// fail on null.
      /// </summary>
      private TcpTransportSettings settings;
      private ILogger logger;
      /// <summary>
      /// Lets Close do its work only once per open; Open clears it again so the same object can be
      /// reopened.
      /// </summary>
      private bool disposed = false;
      /// <summary>
      /// One receive buffer that every BeginRead reuses. PacketReceivedEvent handlers get this
      /// array along with a byte count, and the next read overwrites it, so a handler that keeps
      /// data past its own call must copy the first count bytes.
      /// </summary>
      private byte[] bytes = new byte[51200]; // can't allocate dynamically
      private bool shouldRun = true; // shared between producer & consumer. 
      /// <summary>
      /// Cleared by InternalClose, and by the receiver when it finds the connection dead; the
      /// Online property exposes it.
      /// </summary>
      private bool online = false;
      /// <summary>
      /// InternalClose signals this to wake the receiver out of its wait. Open resets it so that a
      /// signal left over from an earlier close cannot end a new receiver at once.
      /// </summary>
      private AutoResetEvent stopListeningEvent = new 
         AutoResetEvent(false);
      /// <summary>
      /// Created by the receiver thread and set by asyncReceive whenever a pending BeginRead
      /// completes.
      /// </summary>
      AutoResetEvent receiveEvent;

      /**
      * Constructor for creating the object and initializing it.
      * @param logger The logger interface to be used for logging.
      */
      public TcpTransport(ILogger logger)
      {
         this.logger = logger;
      }

      /// <summary>
      /// Open runs this hook after connecting, and a false result would make Open close and report
      /// failure; here it always allows startup.
      /// </summary>
      public bool AfterOpen()
      {
         return true;
      }

      public void BeforeClose(bool errorOccured)
      {

      }

      /// <summary>
      /// The stop order matters: the flags go first so the loop will not start another pass, then
      /// the stop event wakes the thread from WaitAny, then this method waits for the thread, and
      /// only after that does it close the stream, so in a normal shutdown the receiver is not left
      /// reading from a closed stream.
      /// </summary>
      public void InternalClose()
      {
         shouldRun = false;
         online = false;
         logger.Info("should run set to false for [ {0}:{1} ]", 
            settings.Host, settings.Port.ToString());
         if (receiver != null)
         {
            stopListeningEvent.Set();
            // Waits up to 90 seconds for the receiver to leave its loop before falling back to
            // Abort.
            receiver.Join(new TimeSpan(0, 1, 30));
            if (receiver.IsAlive)
            {
               receiver.Abort();
               logger.Info("receive thread aborted");
            }
            receiver = null;
         }
         logger.Info("receive thread finished");
         if (client != null)
         {
            logger.Info("closing stream");
            // The local port is read here, before client.Close runs, because the socket's endpoint
            // is gone after the close.
            string extraInfo = " :[" + 
               ((System.Net.IPEndPoint)client.Client.LocalEndPoint).Port.ToString() + "]";
            stream.Close();
            logger.Info("closing the client" + extraInfo);
            client.Close();
            client = null;
         }
         logger.Info("Exiting the receive() function");
      }
      /**
	  * Closes the transport.
	  */
      public void Close()
      {
         // A second Close, or a Dispose after Close, does nothing until Open runs again.
         if (!disposed)
         {
            if (logger.CurrentLevel >= LogLevel.Fine)
            {
               logger.Info("Closing the TCP Transport");
            }

            BeforeClose(false);
            InternalClose();

            if (logger.CurrentLevel >= LogLevel.Fine)
            {
               logger.Info("Closed the TCP Transport");
            }
            disposed = true;
         }
      }

      /**
      * Destructor.
      */
      ~TcpTransport()
      {
         // Exceptions are swallowed here because an exception that escapes a finalizer terminates
         // the process.
         try
         {
            Close();
         }
         catch
         {
         }
      }

      public void Dispose()
      {
         Close();
      }

      /**
      * Method used for sending data over the transport. 
      * See the interface for detailed description.
      */
      public void Send(byte[] byteData)
      {
         // Any failure, including a null stream when Open has not run, is logged and then rethrown
         // wrapped in TransportException.
         try
         {
            stream.Write(byteData, 0, byteData.Length);
            stream.Flush();
         }
         catch (Exception ex)
         {
            logger.Fatal("Exception in send method" + ex);
            throw new TransportException("Exception in send method", ex);
         }
      }

      /**
      * Helper fonction for raising the character recieved event.
      * @param ch The received character.
      */
      private void OnRxChar(byte ch)
      {
         if (CharReceivedEvent != null)
         {
            CharReceivedEvent(this, ch);
         }
      }

      /**
      * The function running on the receiver thread. Receives data from the device and 
      * raises the events.
      */
      private void receive()
      {
         logger.Info("Receive thread started for device at [{0}:{1}]", settings.Host, settings.Port.ToString());

         // Created on the receiver thread itself, so each run of the thread starts with a fresh,
         // unsignalled event.
         receiveEvent = new AutoResetEvent(false);

         AsyncCallback callback = new AsyncCallback(asyncReceive);

        // WaitHandle.WaitAny waits for one of the wait handles to signal.
        // we need to do wait because the client does not wake up here
        // if it receives data without an overlapped begin call. 

        IAsyncResult asyncResult = null;
        // Starts at -1 so the first pass always issues a read.
        int waitReturn = -1;
        while (shouldRun && online)
        {
             try
             {
                     // Begin async read
                     if (waitReturn != WaitHandle.WaitTimeout)
                     {
                         // A new read starts only if the previous wait did not time out. After a
                         // timeout the earlier read is still pending and will still set
                         // receiveEvent when it completes, so no second read into the same buffer
                         // is started.
                         asyncResult = stream.BeginRead(bytes, 0, bytes.Length, callback, null);
                     }
                     logger.Info("Going to wait for data to be received");
                      // A result of 0 means receiveEvent fired because a read finished, and 1
                      // means stopListeningEvent fired. WaitHandle.WaitTimeout means five minutes
                      // passed with neither, and the loop then re-checks shouldRun and online and
                      // waits again.
                      waitReturn =
                         WaitHandle.WaitAny(
                           new WaitHandle[] {
                receiveEvent, stopListeningEvent},
                           RECEIVE_THREAD_SHOULDRUN_CHECK_PERIOD, false);


                     if (waitReturn == 1) // stopListeningEvent 
                     {
                         break;
                     }
                     // Online is read again because InternalClose may have cleared it during the
                     // wait, and in that case EndRead is skipped.
                     if ((waitReturn == 0) && Online) // data is available 
                     {
                         logger.Info("Waking up because data received");
                         // EndRead returns the byte count and rethrows any error from the read,
                         // such as an IOException when the socket fails; the catch blocks below
                         // handle it.
                         int count = stream.EndRead(asyncResult);
                         logger.Info("{0} bytes recd", count);
                         // A count of 0 means the remote side closed its end, so the connection is
                         // probed before giving up.
                         if (0 < count)
                         {
                          
                             if (logger.CurrentLevel >= LogLevel.Verbose)
                             {
                                 logger.Verbose("Received TCP data");
                             }
                             if (PacketReceivedEvent != null)
                             {
                                 PacketReceivedEvent(this,
                                    new PacketReceivedEventArgs(count, bytes));
                             }
                         }
                         else
                         {
                             // If the probe fails, the loop exits and Online becomes false; if it
                             // succeeds, the next pass starts a new read.
                             if (!checkConnectionAndLogOnFailure())
                             {
                                 online = false;
                                 break;
                             }
                         }
                     }
                 }
                 catch (ThreadAbortException ex)
                 {

                    // This block only logs; the exception is rethrown so the abort requested by
                    // InternalClose, after the thread missed its timeout, still ends the thread.
                    if (logger.CurrentLevel >= LogLevel.Debug)
                    {
                        logger.Warning("TCP receiver thread " + Thread.CurrentThread.Name +
                            " is being aborted.");
                    }

                    if (logger.CurrentLevel >= LogLevel.Fine)
                    {
                        logger.Info(ex.StackTrace);
                    }

                    throw;
                }
                catch (System.IO.IOException ex)
                {
                    // An IOException while the connection can still be written is treated as
                    // passing, and the loop keeps reading; otherwise the thread marks the
                    // transport offline and stops.
                    if (checkConnectionAndLogOnFailure())
                    {
                        logger.Error("Exception occured in receiver thread." +
                                " Continuing ... " + ex.Message);
                        if (logger.CurrentLevel >= LogLevel.Fine)
                        {
                            logger.Verbose("Exception occured in receiver thread." +
                                " Continuing ... " + ex.StackTrace);
                        }
                    }
                    else
                    {
                        logger.Error("Fatal socket exception occured in receiver thread;" +
                            " Can't recover. Stopping ... " + ex.Message);
                        if (logger.CurrentLevel >= LogLevel.Verbose)
                        {
                            logger.Verbose("Fatal socket exception occured in receiver thread;" +
                                " Can't recover. Stopping ..." + ex.StackTrace);
                        }
                        online = false;
                        break;
                    }
                }
                catch (System.Exception ex)
                {
                    logger.Error("Exception occured in receiver thread." + ex.Message);
                    if (logger.CurrentLevel >= LogLevel.Fine)
                    {
                        logger.Info("Exception occured in receiver thread." + ex.StackTrace);
                    }
                    // Any other exception keeps the loop going while online is still true, and
                    // ends the thread once it is false.
                    if (online)
                    {
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
                finally
                {
                    logger.Info("Exiting the receive() function for device at [{0}:{1}]",
                         settings.Host, settings.Port.ToString());
                }
            }
        }

        /// <summary>
        /// Probes the connection by writing one zero byte to the device, so the device does receive
        /// that byte. A stream that cannot read, or a write that throws IOException, counts as a
        /// dead connection and the method returns false.
        /// </summary>
        private bool checkConnectionAndLogOnFailure()
        {
            logger.Info("Entering checkConnectionAndLogOnFailure ");

            if (stream.CanRead)
            {
                try
                {
                    stream.WriteByte(new byte());
                    return true;
                }
                catch (System.IO.IOException ex)
                {
                    // Socket send/receive errors would be caught here
                    logger.Error("Connection is closed by the device;" +
                        " Can't recover. Stopping ... " + ex.Message);
                    if (logger.CurrentLevel >= LogLevel.Verbose)
                    {
                        logger.Verbose("Connection is closed by the device;" +
                            " Can't recover. Stopping ... " + ex.StackTrace);
                    }
                    return false;
                }
                finally
                {
                    logger.Info("Exiting checkConnectionAndLogOnFailure");
                }
            }
            return false;
        }
      /// <summary>
      /// Runs when BeginRead completes and only wakes the receiver; the receiver thread calls
      /// EndRead itself.
      /// </summary>
      private void asyncReceive(IAsyncResult result)
      {
         receiveEvent.Set();
      }

      public void OnTxdone()
      {

      }

      /// <summary>
      /// The cast throws InvalidCastException if the settings are not TcpTransportSettings.
      /// </summary>
      public void Init(TransportSettings settings) {
         this.settings = (TcpTransportSettings)settings;
      }

      public bool Open()
      {
         int port = settings.Port;
         string deviceName = settings.Host;
         // This TcpClient constructor resolves the host and connects synchronously, and it throws
         // if the device cannot be reached, in which case no receiver thread is started.
         client = new TcpClient(deviceName, port);
         client.NoDelay = true;
         stream = client.GetStream();
         if (AfterOpen())
         {
            receiver = new Thread(new ThreadStart(receive));
            receiver.Name = "TCP_RECEIVER";
            // A background thread, so a receiver still blocked in its wait does not keep the
            // process alive.
            receiver.IsBackground = true;
            // The flags are set before Start so the receiver's loop condition is true on its first
            // check.
            shouldRun = true;
            online = true;
            disposed = false;
            stopListeningEvent.Reset();
            String extraInfo = " :[" + 
               ((System.Net.IPEndPoint)client.Client.LocalEndPoint).Port.ToString() + "]";
            logger.Info("Device at [{0}:{1}] is being opened" + extraInfo,
               settings.Host, settings.Port.ToString());

            receiver.Start();
            return true;
         }
         else
         {
            Close();
            return false;
         }
      }

      /**
      * See interface for detailed description.
      */
      public bool Online
      {
         get
         {
            return online;
         }
      }
   }
}
