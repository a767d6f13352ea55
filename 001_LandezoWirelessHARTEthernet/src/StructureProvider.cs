/*
 * Supplies the OPC element list for the Swg70 data provider. Initialize only logs and stores the
 * application data folder. GetStructure takes the elements from the DataManager held by a
 * HartDataProvider's communication layer. It therefore returns data only after that data
 * provider's Initialize has loaded its configuration and started communication.
 */
using System.Collections.Generic;
using EH.OpcDa.Common.Attributes;
using EH.OpcDa.Common.DataTypes;
using EH.OpcDa.Common.Interfaces;
using EH.OpcDa.Common.Logging;
using Landezo.WirelessHART_Ethernet_Common.Data;

namespace Landezo.WirelessHART_Ethernet
{
    /// <summary>
    /// Represents a Structure Provider
    /// </summary>
    [StructureProvider("Swg70StructureProvider")]
    [ReferencedDataProvider("Swg70DataProvider")]
    public class StructureProvider : IStructureProvider
    {
        private const string _Name = "Swg70StructureProvider";

        public string Name { get { return _Name; } }

        private string ApplicationDataRootFolder { get; set; }

        #region IStructureProvider Members

        public void Initialize(string applicationDataRootFolder, IDataProvider[] dataProviders, IStructureProviderCallback callback, ILogProvider log)
        {
            Log.Debug(this, string.Format("StructureProvider: {0} initialized. ApplicationDataRootFolder: {1} - #DataProviders supported: {2}", Name, applicationDataRootFolder, dataProviders.Length));
            ApplicationDataRootFolder = applicationDataRootFolder;
        }

        public void GetStructure(IDataProvider dataProvider, out List<OpcElement> elements)
        {
            Log.Debug(this, string.Format("GetStructure from {0} called with data provider {1}", Name, dataProvider != null ? dataProvider.Name : "null"));

            // Starting with an empty list means the caller gets an empty, non-null list whenever
            // no elements can be read.
            elements = new List<OpcElement>();

            // The as cast gives null both for other provider types and for a null argument, so
            // both cases keep the empty list without logging.
            var provider = dataProvider as HartDataProvider;
            if (provider != null)
            {
                if (provider.Comm != null)
                {
                    elements = provider.Comm.DataManager.GetOpcElementList();
                }
                else
                {
                    // Comm stays null when HartDataProvider.Initialize could not load its
                    // configuration or has not been called.
                    Log.Error(this, "The communication drivers have not started probably because of wrong or corrupted configuration.");
                }
            }
        }

        public void Shutdown()
        {
            Log.Debug(this, string.Format("Shutdown called for provider: {0}", Name));
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
        }
        #endregion
    }
}
