/*
 * Holds a device type's description and five power figures: startup voltage, startup time, startup
 * current, operating voltage and operating time. An instance is built empty, from explicit values,
 * as a copy, or by parsing a semicolon-separated line whose first column is the label and whose
 * next five columns are numbers in German format. CalcMaxValues raises each figure to the larger
 * of its own value and another instance's, so one instance can collect the largest values over
 * several device types. ValuesZero tells whether all five figures are still zero.
 */
using System;
using EH.OpcDa.Common.Logging;
using System.Globalization;

namespace Landezo.WirelessHART_Ethernet_Common.Configuration.Descriptions
{
    public class CIniFileDeviceType
    {
        #region Constants

        private const int _ciDeviceColumnLabel = 0;
        private const int _ciDeviceColumnStartupVoltage = 1;
        private const int _ciDeviceColumnStartupTime = 2;
        private const int _ciDeviceColumnStartupCurrent = 3;
        private const int _ciDeviceColumnOperatingVoltage = 4;
        private const int _ciDeviceColumnOperatingTime = 5;
        private const int _ciDeviceColumnsNoData = 1;

        #endregion Constants

        #region Private variables

        string _strDescription = string.Empty;
        float _fStartupVoltage;
        UInt16 _uiStartupTime;
        float _fStartupCurrent;
        float _fOperatingVoltage;
        UInt16 _uiOperatingTime;

        readonly char[] _cacInfoSplitChar = {';'};

        #endregion Private variables

        #region Constructor

        public CIniFileDeviceType()
        {
        }

        public CIniFileDeviceType(string strDescription,
                                  float fStartupVoltage,
                                  UInt16 uiStartupTime,
                                  float fStartupCurrent,
                                  float fOperatingVoltage,
                                  UInt16 uiOperatingTime)
	    {
            _strDescription = strDescription;
            _fStartupVoltage = fStartupVoltage;
            _uiStartupTime = uiStartupTime;
            _fStartupCurrent = fStartupCurrent;
            _fOperatingVoltage = fOperatingVoltage;
            _uiOperatingTime = uiOperatingTime;
	    }
	 
        public CIniFileDeviceType(string sDeviceData)
	    {
            // A null line throws here; any other string yields at least one column, so the
            // description is always set.
            string[] asInfo = sDeviceData.Split(_cacInfoSplitChar);
            if (asInfo.Length >= 1)
            {
                _strDescription = asInfo[_ciDeviceColumnLabel];

                // Numbers are read only when index 5 exists, i.e. at least six columns;
                // "Sensor;12" keeps description "Sensor" and all figures zero.
                if (asInfo.Length > (_ciDeviceColumnOperatingTime))
                {
                    try
                    {
                        // German format uses a comma as decimal separator, so "12,5" gives 12.5.
                        System.Globalization.NumberFormatInfo nfiFormat = System.Globalization.CultureInfo.CreateSpecificCulture("de-DE").NumberFormat;

                        _fStartupVoltage = Convert.ToSingle(asInfo[_ciDeviceColumnStartupVoltage], nfiFormat);
                        // Times are parsed as float, then rounded to the nearest UInt16, so "2,7"
                        // gives 3; negative or too large values throw and land in the catch.
                        _uiStartupTime = Convert.ToUInt16(Convert.ToSingle(asInfo[_ciDeviceColumnStartupTime], nfiFormat));
                        _fStartupCurrent = Convert.ToSingle(asInfo[_ciDeviceColumnStartupCurrent], nfiFormat);
                        _fOperatingVoltage = Convert.ToSingle(asInfo[_ciDeviceColumnOperatingVoltage], nfiFormat);
                        _uiOperatingTime = Convert.ToUInt16(Convert.ToSingle(asInfo[_ciDeviceColumnOperatingTime], nfiFormat));
                    }
                    catch (Exception e)
                    {
                        // Figures parsed before the failing column keep their values; the rest
                        // stay zero.
                        Log.Error(this, "Conversion error in device data(" + sDeviceData + ")" + e.ToString());
                    }
                }
            }
	    }

        /// <summary>
        /// A null source leaves the empty description and all figures zero.
        /// </summary>
        public CIniFileDeviceType(CIniFileDeviceType src)
        {
            if (src != null)
            {
                _strDescription = src._strDescription;
                _fStartupVoltage = src.StartupVoltage;
                _uiStartupTime = src.StartupTime;
                _fStartupCurrent = src.StartupCurrent;
                _fOperatingVoltage = src.OperatingVoltage;
                _uiOperatingTime = src.OperatingTime;
            }
        }

        #endregion Constructor

        #region Public properties

        public string Description
        {
            get { return _strDescription; }
            set { _strDescription = value; }
        }

        public float StartupVoltage
        {
            get { return _fStartupVoltage; }
            set { _fStartupVoltage = value; }
        }

        public UInt16 StartupTime
        {
            get { return _uiStartupTime; }
            set { _uiStartupTime = value; }
        }

        public float StartupCurrent
        {
            get { return _fStartupCurrent; }
            set { _fStartupCurrent = value; }
        }

        public float OperatingVoltage
        {
            get { return _fOperatingVoltage; }
            set { _fOperatingVoltage = value; }
        }

        public UInt16 OperatingTime
        {
            get { return _uiOperatingTime; }
            set { _uiOperatingTime = value; }
        }

        public bool ValuesZero
        {
            get
            {
                // Exact comparisons, so a tiny nonzero float such as 0.001 makes this false.
                if (_fStartupVoltage == 0 &&
                    _uiStartupTime == 0 &&
                    _fStartupCurrent == 0 &&
                    _fOperatingVoltage == 0 &&
                    _uiOperatingTime == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        #endregion Public properties

        #region Public methods

        /// <summary>
        /// Throws if dtNewValues is null and leaves Description unchanged; with this at startup
        /// voltage 12 and startup time 5, and new values 24 and 3, the result is 24 and 5.
        /// </summary>
        public void CalcMaxValues(CIniFileDeviceType dtNewValues)
        {
            CalcMax(dtNewValues.StartupVoltage, ref _fStartupVoltage);
            CalcMax(dtNewValues.StartupTime, ref _uiStartupTime);
            CalcMax(dtNewValues.StartupCurrent, ref _fStartupCurrent);
            CalcMax(dtNewValues.OperatingVoltage, ref _fOperatingVoltage);
            CalcMax(dtNewValues.OperatingTime, ref _uiOperatingTime);
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// An equal or smaller value leaves fMax unchanged; a NaN new value never replaces it
        /// because the comparison is false.
        /// </summary>
        private void CalcMax(float fNewValue, ref float fMax)
        {
            if (fNewValue > fMax)
            {
                fMax = fNewValue;
            }
        }

        private void CalcMax(UInt16 uiNewValue, ref UInt16 uiMax)
        {
            if (uiNewValue > uiMax)
            {
                uiMax = uiNewValue;
            }
        }

        #endregion Private methods
    }
}
