/*
 * Runs queued reader commands one at a time as synchronous calls on provider function objects,
 * with a time limit on each. The constructor scans the provider assembly for concrete
 * IRSPIFunction types, creates and registers one instance of each, and starts a background loop
 * thread. convert only enqueues reader/command pairs under a lock on the queue. The loop dequeues
 * each pair, drops it if the reader is disconnected, and otherwise runs processMessage on a fresh
 * thread that reads the shared commandToProcess and messageOwner fields, then joins that thread
 * with the timeout. Results, unsupported commands, errors and timeouts are all reported through
 * responseManager.AddResponse, with lock(this) and responseAdded deciding whether a timeout
 * response is still needed.
 */
using System;
using System.Collections;
using System.Reflection;
using System.IO.SensorServices.Rfid.Client;
using System.Threading;
using Microsoft.SensorServices.Rfid.Utilities;

namespace Microsoft.SensorServices.Rfid.Dspi.ProviderLibrary
{
    public class Command2SynchronousCallsConverter : IDisposable
    {
        /// <summary>
        /// Only the starting capacity; the table grows if the assembly supplies more functions.
        /// </summary>
        private const int INITIAL_FUNCTIONS_SIZE = 13;
        /// <summary>
        /// Keyed by each function's Command value and looked up by the incoming command's runtime
        /// type; it is filled only in the constructor.
        /// </summary>
        private Hashtable commands2Functions;
        private ILogger logger = LoggerFactory.GetLoggerFactory().GetLogger();
        /// <summary>
        /// Hand-off fields: the loop thread sets these before starting each worker thread, and
        /// processMessage copies them into locals when it starts.
        /// </summary>
        private System.IO.SensorServices.Rfid.Client.Command commandToProcess;
        private PhysicalDeviceProxy messageOwner;
        /// <summary>
        /// Set to true under lock(this) once the worker has posted a response, so the timeout path
        /// does not post a second one.
        /// </summary>
        private bool responseAdded;
        private Queue requests = new Queue();
        private ConnectionManager connectionManager;
        private ResponseManager responseManager;
        private Thread requestProcessor;
        /// <summary>
        /// Milliseconds passed to Thread.Join for each command.
        /// </summary>
        private int timeout;
        /// <summary>
        /// Milliseconds the loop sleeps when idle, after skipping a request and between commands.
        /// </summary>
        private int requestThreadPeriod;

        public Command2SynchronousCallsConverter(ConnectionManager connectionManager, ResponseManager responseManager, int timeout, int requestThreadPeriod, Assembly providerAssembly)
        {
            this.timeout = timeout;
            this.requestThreadPeriod = requestThreadPeriod;
            this.connectionManager = connectionManager;
            this.responseManager = responseManager;
            // In a constructor this field is always still null here, so the block always runs.
            if (commands2Functions == null)
            {
                commands2Functions = new Hashtable(INITIAL_FUNCTIONS_SIZE);
                Type[] types = providerAssembly.GetTypes();
                IRSPIFunction function;
                foreach (Type functionType in types)
                {
                    // Only concrete classes that implement IRSPIFunction are created; if two
                    // functions report the same Command, the later one replaces the earlier entry.
                    if ((!functionType.IsInterface) && (!functionType.IsAbstract) && typeof(IRSPIFunction).IsAssignableFrom(functionType))
                    {
                        function = (IRSPIFunction)providerAssembly.CreateInstance(functionType.FullName);
                        function.init(logger);
                        commands2Functions[function.Command] = function;
                    }
                }

                // A background thread, so it does not keep the process alive on shutdown.
                requestProcessor = new Thread(new ThreadStart(processMessages));
                requestProcessor.Name = "REQUEST_PROCESSOR";
                requestProcessor.IsBackground = true;
                requestProcessor.Start();
            }
        }

        /// <summary>
        /// The loop reads this at each Join, so a change applies from the next command onward.
        /// </summary>
        public int Timeout
        {
            get
            {
                return timeout;
            }
            set
            {
                timeout = value;
            }
        }

        /// <summary>
        /// Returns right away; the response arrives later through responseManager once the loop
        /// reaches this item.
        /// </summary>
        public void convert(PhysicalDeviceProxy reader, System.IO.SensorServices.Rfid.Client.Command command)
        {
            lock (requests)
            {
                requests.Enqueue(new QueueItem(reader, command));
            }
        }

        private class QueueItem
        {
            // reader device which will execute the command
            public readonly PhysicalDeviceProxy reader;

            // command to be executed
            public readonly System.IO.SensorServices.Rfid.Client.Command command;

            public QueueItem(PhysicalDeviceProxy reader, System.IO.SensorServices.Rfid.Client.Command command)
            {
                this.reader = reader;
                this.command = command;
            }
        }

        /// <summary>
        /// The loop ends once it next checks the flag, after any command it is running.
        /// </summary>
        public void stop()
        {
            shouldRun = false;
        }

        private void processMessage()
        {
            try
            {
                System.IO.SensorServices.Rfid.Client.Command message = commandToProcess;
                logger.Error("Entered the DSPI library function ProcessMessage for command {0}", message.Id);
                PhysicalDeviceProxy messageOwner = this.messageOwner;
                try
                {
                    // When no function is registered for the type, the original message is echoed
                    // back with a FunctionUnsupported error.
                    IRSPIFunction function = (IRSPIFunction)commands2Functions[message.GetType()];

                    // check if the command is supported
                    if (function != null)
                    {
                        // execute command
                        System.IO.SensorServices.Rfid.Client.Command response = function.handleCommand(message, connectionManager.GetReaderlayer(messageOwner), this, responseManager);

                        // Holding the lock makes posting the response and setting the flag atomic
                        // with respect to the timeout check in processMessages.
                        lock (this)
                        {
                            // put response in queue
                            responseManager.AddResponse(messageOwner, message.Id, response, null);
                            responseAdded = true;
                        }
                    }
                    else
                    {
                        // the command is not supported
                        logger.Error("Message " + message + " from reader " + messageOwner.DeviceInformation.DeviceId +
                            "  is unsupported");
                        responseManager.AddResponse(messageOwner, message.Id, message, new CommandError(ErrorCode.FunctionUnsupported, null, ErrorCode.FunctionUnsupported.Value.ToString()));
                    }
                }
                catch (CommandProcessingException e)
                {
                    // The function supplied a specific CommandError, which is sent back as is.
                    logger.Error("There was a commandprocessingException for the command {0}", message.Id);
                    lock (this)
                    {
                        // add error response into responseQueue.
                        responseManager.AddResponse(messageOwner, message.Id, message, e.CommandError);
                        responseAdded = true;
                    }
                }
                catch (Exception e)
                {
                    // An abort comes from the loop's timeout handling, which deals with the
                    // response itself, so nothing is posted here.
                    if (!(e is ThreadAbortException))
                    {
                        logger.Error("Message " + message + " from reader " + messageOwner.DeviceInformation.DeviceId +
                            "  throwed an exception: " + e.Message);
                        if (logger.CurrentLevel >= LogLevel.Info)
                        {
                            logger.Info(e.StackTrace);
                        }
                        lock (this)
                        {
                            // add error response into responseQueue.
                            responseManager.AddResponse(messageOwner, message.Id, message,
                                                        new CommandError(ErrorCode.UnknownError, e.Message, ErrorCode.UnknownError.Value.ToString()));
                            responseAdded = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The outer catch logs any failure in the handlers above and rethrows it on the
                // worker thread.
                logger.Fatal("Internal server Error " + e);
                throw;
            }
        }

        private void processMessages()
        {
            bool processOK;
            try
            {
                while (shouldRun)
                {
                    // Polls instead of waiting on a signal: with an empty queue it sleeps one
                    // period and checks again.
                    if (requests.Count == 0)
                    {
                        Thread.Sleep(requestThreadPeriod);
                        continue;
                    }

                    QueueItem item = null;
                    lock (requests)
                    {
                        item = (QueueItem)requests.Dequeue();
                    }

                    if (item == null)
                    {
                        Thread.Sleep(requestThreadPeriod);
                        continue;
                    }

                    // Commands for a reader whose connection is not alive are dropped with no
                    // response.
                    this.messageOwner = item.reader;

                    // ignore requests sent to disconnected devices
                    if (!messageOwner.IsConnectionAlive())
                    {
                        Thread.Sleep(requestThreadPeriod);
                        continue;
                    }

                    commandToProcess = item.command;
                    responseAdded = false;
                    // Each command gets its own thread so that a call that hangs can be abandoned
                    // with Abort when the timeout expires.
                    Thread executeMessage = new Thread(new ThreadStart(processMessage));

                    executeMessage.Start();

                    // For example, with timeout 5000 the loop waits at most five seconds before
                    // checking whether a response exists.
                    processOK = executeMessage.Join(timeout);
                    if (!processOK)
                    {
                        lock (this)
                        {
                            // The worker posts under the same lock, so only one of the two paths
                            // posts: the worker's result or this TimedOut error.
                            if (!responseAdded)
                            {
                                executeMessage.Abort();
                                responseManager.AddResponse(messageOwner, commandToProcess.Id, commandToProcess, new CommandError(ErrorCode.TimedOut, null, ErrorCode.TimedOut.Value.ToString()));
                                logger.Error("Message " + commandToProcess + " from reader " + messageOwner.DeviceInformation.DeviceId + "  timed out");
                            }
                            else
                            {
                                // A response is already posted but the thread has not finished; it
                                // gets one more millisecond and is then aborted.
                                processOK = executeMessage.Join(1);
                                if (!processOK)
                                {
                                    executeMessage.Abort();
                                }
                                if (logger.CurrentLevel >= LogLevel.Info)
                                {
                                    logger.Info("Message " + commandToProcess + " from reader " + messageOwner.DeviceInformation.DeviceId + "  executed.");
                                }
                            }
                        }
                    }
                    else
                    {
                        if (logger.CurrentLevel >= LogLevel.Info)
                        {
                            logger.Info("Message " + commandToProcess + " from reader " + messageOwner.DeviceInformation.DeviceId + "  executed.");
                            logger.Error("Completed ProcessMessages for command {0}", commandToProcess.Id);
                        }
                    }

                    Thread.Sleep(requestThreadPeriod);
                }
            }
            catch (Exception e)
            {
                // Any exception that reaches here ends the loop thread, and commands queued later
                // are not processed.
                logger.Error("command processor exception {0}", e);
            }
        }

        /// <summary>
        /// Read by the loop at each iteration; stop and Dispose set it to false.
        /// </summary>
        private bool shouldRun = true;

        #region IDisposable Members

        public void Dispose()
        {
            shouldRun = false;
            // Sleeps two periods so the loop is likely to see the cleared flag; it does not join
            // the thread.
            Thread.Sleep(2 * requestThreadPeriod);
        }

        #endregion
    }
}
