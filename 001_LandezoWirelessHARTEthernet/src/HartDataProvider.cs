/*
 * Connects OPC DA read and write calls to a HART communication layer. Initialize loads a
 * DataManager from the application data folder and creates and starts CommBusinessLogic only if
 * that load succeeds, so a failed load leaves Comm null. Read and Write each put a request on the
 * matching manager's request queue, block until that manager's response event is signalled, and
 * then dequeue one result. Shutdown stops communication if it was started. Transaction pairs a
 * request with a non-negative tick count taken when it is created.
 */
using System;
using System.Collections.Concurrent;
using EH.OpcDa.Common.Attributes;
using EH.OpcDa.Common.DataTypes;
using EH.OpcDa.Common.Interfaces;
using EH.OpcDa.Common.Logging;
using Landezo.WirelessHART_Ethernet_Common.Communication.BO;
using Landezo.WirelessHART_Ethernet_Common.Data;

namespace Landezo.WirelessHART_Ethernet
{
    internal class Transaction
    {
        public Transaction(EH.Hart.Communication.Protocol.Requests.RequestBase request)
        {
            Request = request;
            // Masking with int.MaxValue clears the sign bit, so the value stays non-negative even
            // after Environment.TickCount wraps to negative numbers.
            RequestTime = Environment.TickCount & int.MaxValue;
        }

        public EH.Hart.Communication.Protocol.Requests.RequestBase Request { get; private set; }

        public int RequestTime { get; private set; }
    }

    /// <summary>
    /// Hart DataProvider
    /// </summary>
    [DataProvider("Swg70DataProvider")]
    public class HartDataProvider : IDataProvider
    {
        private const string _Name = "Swg70DataProvider";

        public string Name { get { return _Name; } }

        public CommBusinessLogic Comm { get; set; }

        #region IDataProvider Members

        public void Initialize(string applicationDataRootFolder, IDataProviderCallback callback, ILogProvider log)
        {
            Log.Info(this, string.Format("DataProvider: {0} initialized. ApplicationDataRootFolder: {1}", Name,
                applicationDataRootFolder));

            DataManager dataManager = null;

            try
            {
                dataManager = new DataManager();
                dataManager.DefaultPluginDataPath = applicationDataRootFolder;
                dataManager.Load();
            }
            catch (Exception ex)
            {
                Log.ErrorEx(this, ex, ex.Message);
                Log.ErrorEx(this, ex, ex.StackTrace);

                // Returning here leaves Comm null. Read and Write then return E_FAIL, and the
                // structure provider logs an error instead of returning elements.
                return;
            }

            // Comm is set only after a successful Load, so any non-null Comm has a loaded
            // DataManager behind it.
            Comm = new CommBusinessLogic(dataManager);
            Comm.StartCommunication();
        }

        /// <summary>
        /// Processes an OPC VTQ read request.
        /// </summary>
        /// <param name="nodeId">The node's unique id.</param>
        /// <param name="value">Return the value of the VTQ.</param>
        /// <returns>
        /// An OPC result code.
        /// -2147467259L = E_FAIL when the communication is not running.
        /// </returns>
        public int Read(int nodeId, out ValueQt value)
        {
            if (Comm == null)
            {
                value = new ValueQt(null, OPCQuality.Bad, DateTime.UtcNow);

                return -2147467259;
            }

            Comm.OpcReadManager.Requests.Enqueue(nodeId);
            // WaitOne has no timeout, so the caller's thread blocks until the communication layer
            // signals a response.
            Comm.OpcReadManager.ResponseEvent.WaitOne();

            Object result;
            // The response queue is not matched against nodeId, so which result belongs to which
            // request depends on the order responses are queued.
            Comm.OpcReadManager.Responses.Dequeue(out result);

            // The cast expects the read manager to queue OpcResponseData, which carries both the
            // VTQ value and the OPC result code.
            var data = (OpcResponseData) result;

            value = data.ValueQT;

            return data.Result;
        }

        /// <summary>
        /// Processes a write request.
        /// </summary>
        /// <param name="nodeId">The node's unique id.</param>
        /// <param name="value">The value to be written.</param>
        /// <returns>
        /// An OPC result code.
        /// -2147467259L = E_FAIL when the communication is not running or the response is invalid.
        /// </returns>
        public int Write(int nodeId, ValueQt value)
        {
            if (Comm == null)
            {
                return -2147467259;
            }

            // The node id and the value travel together as one OpcWriteData item, so the
            // communication layer receives everything needed for the write in a single queue
            // entry.
            Comm.OpcWriteManager.Requests.Enqueue(new OpcWriteData(nodeId, value));
            Comm.OpcWriteManager.ResponseEvent.WaitOne();

            Object result;
            Comm.OpcWriteManager.Responses.Dequeue(out result);

            try
            {
                // Unboxing succeeds only for a boxed Int32. Any other object, including null,
                // throws and is turned into E_FAIL below.
                return (Int32) result;
            }
            catch (Exception)
            {
                return -2147467259;
            }
        }

        public void Shutdown()
        {
            Log.Debug(this, string.Format("Shutdown called for provider: {0}", Name));

            // Comm is null when Initialize failed or never ran, and in that case there is nothing
            // to stop.
            if (Comm != null)
                Comm.StopCommunication();
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion
    }
}
