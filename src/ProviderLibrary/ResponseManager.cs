/*
 * Queues reader responses and hands them to subscribers on a dedicated background thread. Callers
 * add items with AddResponse under a lock on the shared queue. The despatch loop wakes every
 * despatchPeriod milliseconds, takes at most one item per pass and raises ResponseEvent with the
 * reader as sender. Stop and Dispose clear the run flag, so the loop ends once its current sleep
 * finishes.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using Microsoft.SensorServices.Rfid.Dspi;
using System.IO.SensorServices.Rfid.Client;
using Microsoft.SensorServices.Rfid.Dspi.ProviderLibrary;
using Microsoft.SensorServices.Rfid.Utilities;

namespace Microsoft.SensorServices.Rfid.Dspi.ProviderLibrary
{
    public class ResponseManager:IDisposable
    {
        private Thread responseDespatcher;
        /// <summary>
        /// Sleep interval in milliseconds between despatch passes; Dispose also uses it to size its
        /// wait.
        /// </summary>
        private int despatchPeriod;
        private bool shouldRun = true;

        #region Construction

        public ResponseManager(int despatchPeriod)
        {
            this.despatchPeriod = despatchPeriod;
            // The thread starts inside the constructor, so despatching begins as soon as the
            // object exists.
            this.responseDespatcher = new Thread(despatch);
            this.responseDespatcher.Name = "RESPONSE_DESPATCHER";
            // As a background thread, it does not keep the process alive on exit.
            this.responseDespatcher.IsBackground = true;
            this.responseDespatcher.Start();
        }

        #endregion

        private Queue responses = new Queue();
        private class QueueItem
        {
            public readonly PhysicalDeviceProxy reader;
            public readonly string id;
            public readonly Command command;
            public readonly CommandError commandError;
            public QueueItem(PhysicalDeviceProxy reader, string id, Command command, CommandError commandError)
            {
                this.reader = reader;
                this.id = id;
                this.command = command;
                this.commandError = commandError;
            }
        }

        public void AddResponse(PhysicalDeviceProxy reader, string id, Command command, CommandError commandError)
        {
            lock (this.responses)
            {
                this.responses.Enqueue(new QueueItem(reader, id, command, commandError));
            }
        }

        #region Events
        public event EventHandler<ResponseEventArgs> ResponseEvent;
        #endregion

        #region Shutdown

        public void Stop()
        {
            this.shouldRun = false;
        }

        #endregion

        #region Threads

        /// <summary>
        /// Function that's being called by Despatch thread.
        /// </summary>
        private void despatch()
        {
            while (this.shouldRun)
            {
                if (this.responses.Count != 0)
                {
                    lock (this.responses)
                    {
                        // Only one item is taken per pass, so with a period of 100 ms at most
                        // about ten responses are delivered per second.
                        QueueItem response = (QueueItem) this.responses.Dequeue();
                        if (this.ResponseEvent != null)
                        {
                            // Chooses the ResponseEventArgs overload that carries the error only
                            // when an error was recorded.
                            if (response.commandError != null)
                            {
                                this.ResponseEvent(response.reader, new ResponseEventArgs(response.command, response.commandError));
                            }
                            else
                            {
                                this.ResponseEvent(response.reader, new ResponseEventArgs(response.command));
                            }
                        }
                    }
                }
                Thread.Sleep(this.despatchPeriod);
            }
        }

        #endregion
        #region IDisposable Members

        public void Dispose()
        {
            this.shouldRun = false;
            // Waits two periods so that a loop sleeping when the flag changed can wake and exit; a
            // 50 ms period blocks the caller for 100 ms.
            Thread.Sleep(2 * this.despatchPeriod);
        }

        #endregion
    }
}
