/*
 * Runs printer discovery on a background thread and keeps a table of every printer seen, keyed by
 * PrinterInfo with the time it was last found. StartDiscovery sets the processDiscovery flag and
 * starts the thread. Discovery then calls the finder once per interval, raises Discovering and
 * DiscoveringCompleted around each search, and raises PrinterDiscovered for each printer not yet
 * in the table. StopDiscovery clears the flag, waits for the thread to notice, then empties the
 * table under the same lock the thread uses, so printers found after a restart are reported as new
 * again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Microsoft.SensorServices.Rfid.Utilities;

namespace Microsoft.RadioFrequencyIdentification.DeviceServiceProviderInterface.Telrivia
{
    internal class SatoPrinterDiscoverer : IDisposable
    {
        /// <summary>
        /// In seconds, because Discovery compares it with elapsed TotalSeconds.
        /// </summary>
        internal const int DISCOVERY_INTERVAL = 60;
        internal const string PropertyDiscoveryInterval = "Discovery Interval";
        public event PrinterDiscovered PrinterDiscovered;
        public event Discovering Discovering;
        public event DiscoveringCompleted DiscoveringCompleted;
        private ILogger logger;

        public SatoPrinterDiscoverer(ILogger logger)
            : this(logger, SatoPrinterDiscoverer.DISCOVERY_INTERVAL)
        {

        }

        /// <summary>
        /// Seconds to wait after one search pass finishes before the next pass begins.
        /// </summary>
        public int discoveryInterval = DISCOVERY_INTERVAL;  // 60s
        /// <summary>
        /// Keys are PrinterInfo objects and values are the DateTime each was last seen. Access is
        /// guarded by its SyncRoot.
        /// </summary>
        private Hashtable printers = new Hashtable();
        private Thread discoveryThread;
        /// <summary>
        /// Stop flag shared with the discovery thread, which reads it on each loop and before
        /// recording each printer.
        /// </summary>
        private bool processDiscovery;
        /// <summary>
        /// Counts completed search passes since the last StartDiscovery, and is reset to 0 when it
        /// reaches Int32.MaxValue.
        /// </summary>
        private int discoveryCycle;

        public SatoPrinterDiscoverer(ILogger logger, int discoveryInterval)
        {
            this.logger = logger;
            this.discoveryInterval = discoveryInterval;
        }

        public void Dispose()
        {
            // Only clears the flag, which ends the discovery loop at its next check. Unlike
            // StopDiscovery, it neither waits nor clears the table.
            this.processDiscovery = false;
        }

        /// <summary>
        /// Trigger discovery, cycle can be defined to control discovery interval. But
        /// technically it is unnecessary, just looking for one printer at the first 
        /// cycle, and discoveryCycle becomem zero immedeate. At the next cycle, start
        /// discovery process again.
        /// </summary>
        public void TriggerDiscovery(int triggerCycle)
        {
            // Does nothing while a discovery run is active, so repeated calls do not start a
            // second thread.
            if (this.processDiscovery) return;

            this.StartDiscovery();

            // StartDiscovery has just reset the counter to 0, so unless the new thread has already
            // finished a pass, this stops at once only for a triggerCycle of 0 or less.
            if (this.discoveryCycle >= triggerCycle)
            {
                this.StopDiscovery();
            }
        }

        public void StartDiscovery()
        {
            try
            {
                this.logger.Info("SatoGLPrinterDiscoverer, start discovery");

                this.discoveryCycle = 0;
                this.processDiscovery = true;

                this.discoveryThread = new Thread(Discovery);
                this.discoveryThread.Name = "GLDiscovery_Thread_Sato";
                this.discoveryThread.Start();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void StopDiscovery()
        {
            this.logger.Info("SatoGLPrinterDiscoverer, stop discovery");

            this.processDiscovery = false;

            DateTime startTime = DateTime.Now;
            // Polls for 3 seconds so the thread, which sleeps in 100 ms steps, can see the cleared
            // flag before the table is emptied.
            while ((System.DateTime.Now - startTime).TotalSeconds < 3)
            {
                System.Threading.Thread.Sleep(100);
            }

            if (this.printers != null)
            {
                lock (this.printers.SyncRoot)
                {
                    this.printers.Clear();
                }
            }
        }

        #region Discovery, Get primary port info and secondary port info
        private void Discovery()
        {
            // MinValue makes the first elapsed time huge, so the first search runs at once. With
            // an interval of 60, the next search starts 60 s after this pass ends.
            DateTime lastDiscoveryTime = DateTime.MinValue;
            while (this.processDiscovery)
            {
                if ((System.DateTime.Now - lastDiscoveryTime).TotalSeconds < this.discoveryInterval)
                {
                    Thread.Sleep(100);
                    continue;
                }

                int printerCount = 0;
                if (this.Discovering != null)
                {
                    this.Discovering();
                }
                System.Threading.Thread.Sleep(100);

                this.logger.Info("GLDiscovery, call search print server api");
                printerCount =  IxneVik.SATOGLFinder.Discover();
                List<string []> resultList = IxneVik.SATOGLFinder.ResultList;
                this.logger.Info("GLDiscovery, " + printerCount.ToString() + " print server(s) found");

                if (this.DiscoveringCompleted != null)
                {
                    this.DiscoveringCompleted();
                }
                System.Threading.Thread.Sleep(100);

                // Uses the count returned by Discover to index ResultList, which holds one string
                // array per printer with fields picked by eResultIdx.
                for (int index = 0; index < printerCount; index++)
                {
                    PrinterInfo printerInformation = new PrinterInfo();
                    printerInformation.printerName = resultList[index][(int)IxneVik.eResultIdx.eName];
                    printerInformation.printerType = resultList[index][(int)IxneVik.eResultIdx.eType];
                    // Colons become dashes, so a MAC such as 00:1A:2B is stored as 00-1A-2B and
                    // compared in that form.
                    printerInformation.macAddress = resultList[index][(int)IxneVik.eResultIdx.eMAC].Replace(':', '-');
                    printerInformation.ipAddress = System.Net.IPAddress.Parse(resultList[index][(int)IxneVik.eResultIdx.eIP]);

                    lock (this.printers.SyncRoot)
                    {
                        // Checked under the lock so that a stop arriving mid-pass skips the
                        // remaining printers. The break leaves the for loop, not only the lock.
                        if (!this.processDiscovery)
                        {
                            break;
                        }
                        if (this.IsPrinterExist(printerInformation))
                        {
                            // A printer already in the table only has its last-seen time
                            // refreshed, and no event is raised for it.
                            this.printers[printerInformation] = DateTime.Now;
                        }
                        else
                        {
                            this.printers.Add(printerInformation, DateTime.Now);

                            this.logger.Info("SatoGLPrinterDiscoverer, new printer found. Name : {0}, Type : {1}, Mac addr : {2}, Ip addr : {3}", printerInformation.printerName, printerInformation.printerType,
                                printerInformation.macAddress, printerInformation.ipAddress.ToString());

                            if (this.PrinterDiscovered != null)
                            {
                                this.PrinterDiscovered(printerInformation);
                            }
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                }

                lastDiscoveryTime = DateTime.Now;
                discoveryCycle++;
                if (discoveryCycle >= Int32.MaxValue)
                {
                    discoveryCycle = 0;
                }
            }
        }

        /// <summary>
        /// Scans every key and matches on MAC and the string form of the IP, the same pair that
        /// PrinterInfo.Equals compares.
        /// </summary>
        private bool IsPrinterExist(PrinterInfo information)
        {
            foreach (PrinterInfo printerInformation in this.printers.Keys)
            {
                if (printerInformation.macAddress == information.macAddress &&
                    printerInformation.ipAddress.ToString() == information.ipAddress.ToString())
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
