/*
 * Wraps the Windows kernel32 private profile functions to read INI files, and converts number
 * strings. GetIniFileSection returns a section's raw lines, GetIniFileString a single value and
 * GetIniFileInt a value parsed as int. Each falls back to null or to the supplied default when the
 * call or the parsing fails. NbrString2uint parses decimal or 0x-prefixed hexadecimal text into a
 * uint and reports success as a bool.
 */
using System;
using System.Runtime.InteropServices;

namespace Landezo.WirelessHART_Ethernet_Common.Configuration.Descriptions
{
    [ComVisible(false)]
    public class CIniFileReader
    {
        /// <summary>
        /// Size in characters of the buffers handed to the profile functions; content longer than
        /// this does not fit.
        /// </summary>
        private const int _ciMaxValueLength = 32767;
        /// <summary>
        /// The profile functions separate returned entries with NUL characters, so splitting on
        /// this character yields one entry per line.
        /// </summary>
        private const char _ccKeyDivider = '\0';
        /// <summary>
        /// Public so that callers can split the returned key=value lines.
        /// </summary>
        public const char _ccKeyValueDivider = '=';
        private const int _ciBaseHex = 16;
        private const string _csHexHeader = "0X";

        [DllImport("KERNEL32.DLL", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault,
                                                          string lpReturnString, int nSize, string lpFilename);

        [DllImport("KERNEL32.DLL", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString,
                                                            string lpFilename);

        [DllImport("KERNEL32.DLL", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetPrivateProfileSection(string lpAppName, string lpReturnedString, uint nSize,
                                                           string lpFileName);

        public CIniFileReader()
        {
        }

        public static string[] GetIniFileSection(string sIniFile, string sCategory)
        {
            string[] sValues = null;
            try
            {
                // The buffer is pre-filled with spaces, so after the split its unused part remains
                // as trailing entries that callers have to skip.
                string sSection = new string(' ', _ciMaxValueLength);
                int i = GetPrivateProfileSection(sCategory, sSection, (uint) _ciMaxValueLength, sIniFile);
                // A return of 0 means nothing was read, as for a missing or empty section, and
                // yields null rather than an empty array.
                if (i > 0)
                {
                    sValues = sSection.Split(_ccKeyDivider);
                }
            }
            catch
            {
                sValues = null;
            }

            return sValues;
        }

        public static string GetIniFileString(string sIniFile, string sCategory, string sKey, string sDefaultValue)
        {
            string sValue = new string(' ', _ciMaxValueLength);
            try
            {
                GetPrivateProfileString(sCategory, sKey, sDefaultValue, sValue, _ciMaxValueLength, sIniFile);
                // Everything after the first NUL is unused buffer, so only the first piece is the
                // value.
                sValue = sValue.Split(_ccKeyDivider)[0];
            }
            catch
            {
                sValue = sDefaultValue;
            }

            return sValue;
        }

        public static int GetIniFileInt(string sIniFile, string sCategory, string sKey, int iValue)
        {
            // With a null default, a missing key reads as an empty string, which Convert.ToInt32
            // rejects, so the caller's iValue is returned.
            string sValue = GetIniFileString(sIniFile, sCategory, sKey, null);
            if (sValue != null)
            {
                try
                {
                    // Surrounding spaces are trimmed; any text that is not a valid Int32 leaves
                    // iValue as it was passed in.
                    iValue = Convert.ToInt32(sValue.Trim());
                }
                catch
                {
                }
            }

            return iValue;
        }

        public static bool NbrString2uint(string sNbr, out uint uiValue)
        {
            bool bSuccess = false;
            uiValue = 0;

            if (sNbr != null)
            {
                sNbr = sNbr.Trim().ToUpper();
                // Example: " 0x1a " becomes "0X1A" and then "1A", giving 26; "42" goes through the
                // decimal branch instead.
                if (sNbr.StartsWith(_csHexHeader))
                {
                    try
                    {
                        sNbr = sNbr.Substring(_csHexHeader.Length);
                        uiValue = Convert.ToUInt32(sNbr, _ciBaseHex);
                        bSuccess = true;
                    }
                    catch
                    {
                    }
                }
                else
                {
                    try
                    {
                        // Negative, overflowing or non-numeric text throws and is swallowed, which
                        // leaves the result false with uiValue 0.
                        uiValue = Convert.ToUInt32(sNbr);
                        bSuccess = true;
                    }
                    catch
                    {
                    }
                }
            }

            return bSuccess;
        }
    }
}
