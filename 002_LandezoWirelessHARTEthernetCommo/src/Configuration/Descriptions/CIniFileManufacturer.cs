/*
 * Holds one manufacturer's name and a table of its device types. Each device type is parsed from
 * its INI value text into a CIniFileDeviceType and keyed by its uint id.
 */
using System.Collections;

namespace Landezo.WirelessHART_Ethernet_Common.Configuration.Descriptions
{
    #region Definition(s).

    public class CIniFileManufacturer
    {
        private string _sManfacturerName = string.Empty;
        private Hashtable _htDeviceTypes = new Hashtable();

        #region Constructor(s)

        public CIniFileManufacturer(string sName)
        {
            _sManfacturerName = sName;
        }

        #endregion

        #region Method(s).

        public void Add(uint uiDeviceTypeId, string sDeviceData)
        {
            // The data string is parsed into a new object before the lookup, and an existing id is
            // overwritten with it.
            CIniFileDeviceType iniDt = new CIniFileDeviceType(sDeviceData);
            if (_htDeviceTypes.Contains(uiDeviceTypeId))
            {
                _htDeviceTypes[uiDeviceTypeId] = iniDt;
            }
            else
            {
                _htDeviceTypes.Add(uiDeviceTypeId, iniDt);
            }
        }

        public ICollection DeviceTypeKeys()
        {
            ICollection cId = null;
            if (_htDeviceTypes != null)
            {
                // The table is created with the object, so callers receive its live key collection
                // rather than a snapshot.
                cId = _htDeviceTypes.Keys;
            }
            return cId;
        }

        public bool ContainsId(uint uiDeviceTypeId)
        {
            return _htDeviceTypes.Contains(uiDeviceTypeId);
        }

        public CIniFileDeviceType DeviceData(uint uiDeviceTypeId)
        {
            CIniFileDeviceType idt = null;
            // Returns null for an unknown id.
            if (ContainsId(uiDeviceTypeId))
            {
                idt = _htDeviceTypes[uiDeviceTypeId] as CIniFileDeviceType;
            }

            return idt;
        }

        #endregion

        #region Propert(y/ies).

        public string ManfacturerName
        {
            get { return _sManfacturerName; }

            set { _sManfacturerName = value; }
        }

        #endregion
    }

    #endregion
}
