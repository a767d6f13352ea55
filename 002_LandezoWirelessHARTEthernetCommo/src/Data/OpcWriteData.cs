/*
 * Immutable value pairing an OPC node id with the ValueQt to write to it; both are set only
 * through the constructor.
 */
using EH.OpcDa.Common.DataTypes;

namespace Landezo.WirelessHART_Ethernet_Common.Data
{
    /// <summary>
    /// As a struct it is copied on assignment, and a default instance has node id 0.
    /// </summary>
    public struct OpcWriteData
    {
        #region « Fields »

        private readonly int nodeId;

        private readonly ValueQt valueQt;

        #endregion

        #region « Constructor(s) »

        public OpcWriteData(int nodeId, ValueQt valueQt)
        {
            this.nodeId  = nodeId;
            this.valueQt = valueQt;
        }

        #endregion

        #region « Properties »

        public ValueQt ValueQt
        {
            get
            {
                return this.valueQt;
            }
        }

        public int NodeId
        {
            get
            {
                return this.nodeId;
            }
        }

        #endregion
    }
}
