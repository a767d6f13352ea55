/*
 * Immutable pair of an integer result code and a ValueQt value, set only through the constructor.
 * A default instance has result 0 and a default value.
 */
using EH.OpcDa.Common.DataTypes;

namespace Landezo.WirelessHART_Ethernet_Common.Data
{
    public struct OpcResponseData
    {
        #region Ctor

        public OpcResponseData(int result, ValueQt valueQT)
        {
            this.result = result;
            this.valueQT = valueQT;
        }

        #endregion

        #region Properties

        public ValueQt ValueQT
        {
            get { return valueQT; }
        }

        public int Result
        {
            get { return result; }
        }

        #endregion

        #region Fields

        private readonly int result;
        private readonly ValueQt valueQT;

        #endregion
    }
}
