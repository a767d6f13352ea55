/*
 * Loads a checksummed INI description file into a table that maps manufacturer ids to
 * CIniFileManufacturer objects holding their device types, and answers lookups on that table. The
 * constructor runs four steps, each only if every earlier step succeeded. It verifies an MD5 hash
 * of the file's leading part against the hex string in the Checksum section, and reads exactly one
 * File Version entry. It reads the Manufacturers section together with each manufacturer's own
 * device section, then fills zero-valued device types from the entry of manufacturer 255, device
 * 0. Lookups accept manufacturer id 0 and then derive the id from the device id.
 */
using System;
using System.IO;
using System.Collections;
using System.Security.Cryptography;

namespace Landezo.WirelessHART_Ethernet_Common.Configuration.Descriptions
{
	#region Definition(s).

	public class CIniFileDataBase
	{
        private const string _csIniFileVersion = "File Version";
		private const string _csIniChecksum = "Checksum";
		private const string _csIniChecksumSection = "[Checksum]";
		private const string _csIniManfuSection = "Manufacturers";
		private const string _csDeviceSectionHead = "0x";
		private const string _csDeviceSectionTail = " Devices";
		private const string _csFormatHex = "x";
		private const char _ccNewLine = (char)10;
		private const char _ccCarriageReturn = (char)13;
		private const int _ciHexadecimalBase = 16;
		private const int _ciHexByteCharLen = 2;
		/// <summary>
		/// Eight hex digits, the width to which manufacturer ids are padded in device section
		/// names.
		/// </summary>
		private const int _ciHexDigitsUInt32 = 2 * sizeof(UInt32);
		private const char _ccNumberPadChar = '0';
		/// <summary>
		/// Manufacturer 255 and device 0 together locate the MIN_VALUE entry whose values fill gaps
		/// in other device types.
		/// </summary>
		private const uint _cuiManufacturerReserved = 255;
		private const uint _cuiMinimumDevice = 0;

		/// <summary>
		/// Value of the single File Version entry; stays null if that section has no usable
		/// key=value line.
		/// </summary>
		private string _sVersion;
		/// <summary>
		/// True only when all four constructor steps succeeded.
		/// </summary>
		private bool _bInitialized;
		/// <summary>
		/// Maps boxed uint manufacturer ids to CIniFileManufacturer objects.
		/// </summary>
		private Hashtable _htManufacturers = new Hashtable();

		public CIniFileDataBase(string sIniFile)
		{
			#region Variable(s).

			bool bSuccess = false;
			string[] sArray;
			string[] sDeviceArray;
			string sLine;
			string sPart;
			string sPart2;
			int iStart;
			int iIndex;
			char cValue;
			int i;
			int j;
			byte[] bChecksum;
			byte[] buffer;
			uint uiManufId;
			uint uiDeviceId;

			#endregion

			#region Validate checksum file content.

			bSuccess = false;
			// The first entry of the Checksum section is the expected hash in hex; an absent or
			// empty section leaves bSuccess false, so every later step is skipped.
			sArray = CIniFileReader.GetIniFileSection(sIniFile, _csIniChecksum);
			if ((sArray != null) && (sArray.Length > 0))
			{
				sLine = sArray[0];
				if ((sLine != null) && (sLine != string.Empty))
				{
                    buffer = null;
                    bChecksum = null;

					#region Read file; create checksum.

					try
					{
						// Any failure opening or reading the file is caught below and fails the
						// validation.
						FileStream fsFile = new FileStream(sIniFile, FileMode.Open, FileAccess.Read); 
						BinaryReader brFile = new BinaryReader(fsFile);

						// load entire file...
                        buffer = brFile.ReadBytes((int)fsFile.Length); 

						// close file handles
						brFile.Close();

						bSuccess = true;
					}
					catch
					{
						bSuccess = false;
					}

					if (bSuccess)
					{
                        // The bytes are decoded as UTF-8 only to locate the [Checksum] header; the
                        // hash itself is taken over the raw bytes.
                        string sFileContent = System.Text.Encoding.UTF8.GetString(buffer);
						// iStart first points just past the header text; the two loops then move
						// it over the rest of that line and over the line break characters that
						// follow it.
						iStart = sFileContent.IndexOf(_csIniChecksumSection) + _csIniChecksumSection.Length;
						cValue = (char)0;

						// skip the rest of the section header line
						do
						{
							if (iStart >= sFileContent.Length)
							{
								break;
							}
							cValue = sFileContent[iStart];
							++iStart;
						}
						while ((cValue != _ccNewLine) && (cValue != _ccCarriageReturn));

						// eliminate CR/LF
						do
						{
							if (iStart >= sFileContent.Length)
							{
								break;
							}
							cValue = sFileContent[iStart];
							++iStart;
						}
						while ((cValue == _ccNewLine) || (cValue == _ccCarriageReturn));

						// we skipped one too much...
						--iStart;

                        // The hash covers the first iStart bytes, everything up to and including
                        // the [Checksum] header line and its line breaks, so the stored hash text
                        // itself is not part of the hashed range.
                        bChecksum = new MD5CryptoServiceProvider().ComputeHash(buffer, 0, iStart);

						// compare checksums
						try
						{
							// MD5 yields 16 bytes, so only the first 32 characters of the line are
							// checked and anything after them is ignored.
							for (i = 0; i < bChecksum.Length; ++i)
							{
								// Each byte is compared with two hex characters at offset 2*i, e.g.
								// byte 3 with characters 6 and 7; a short or non-hex line fails the
								// validation.
								if (bChecksum[i] != Convert.ToByte(sLine.Substring(i + i, _ciHexByteCharLen), _ciHexadecimalBase))
								{
									// validation failed...
									bSuccess = false;
									break;
								}
							}
						}
						catch
						{
							bSuccess = false;
						}
					}
					#endregion
				}
			}

			#endregion			

			#region Get file version.

			if (bSuccess)
			{
				// The reader returns null when it reads no characters, so a missing or empty
				// version section fails the load.
				sArray = CIniFileReader.GetIniFileSection(sIniFile, _csIniFileVersion);
				if (sArray == null)
				{
					// no version entry found ==> abort...
					bSuccess = false;
				}
				else
				{

                    for (i = 0; i < sArray.Length; ++i)
					{
						sLine = sArray[i];
						if ((sLine != null) && (sLine != string.Empty))
						{
							iIndex = sLine.IndexOf(CIniFileReader._ccKeyValueDivider);
							// Requiring an index above 0 demands a key before the '='; it also
							// skips the empty strings and the trailing run of padding spaces left
							// by splitting the section buffer.
							if (iIndex > 0)
							{
								sPart = sLine.Substring(0, iIndex).Trim();
								sPart2 = sLine.Substring(iIndex + 1).Trim();
								if ((sPart != null) && (sPart != string.Empty) && 
									(sPart2 != null) && (sPart2 != string.Empty))
								{
									// A second valid entry fails the load rather than replacing
									// the first version.
									if (_sVersion == null)
									{
										_sVersion = sPart2;
									}
									else
									{
										// more that one element ... 
										bSuccess = false;
									}
								}
							}
						}
					}
				}
			}

			#endregion

			#region Obtain Manufacturer IDs and Names.

			if (bSuccess)
			{
				sArray = CIniFileReader.GetIniFileSection(sIniFile, _csIniManfuSection);
				if (sArray != null)
				{
					for (i = 0; i < sArray.Length; ++i)
					{
						sLine = sArray[i];
						if ((sLine != null) && (sLine != string.Empty))
						{
							iIndex = sLine.IndexOf(CIniFileReader._ccKeyValueDivider);
							if (iIndex > 0)
							{
								sPart = sLine.Substring(0, iIndex).Trim();
								sPart2 = sLine.Substring(iIndex + 1).Trim();
								if ((sPart != null) && (sPart != string.Empty) && 
									(sPart2 != null) && (sPart2 != string.Empty))
								{
									uiManufId = 0;
									// Ids may be decimal or 0x-prefixed hex; a line whose key does
									// not parse is skipped without failing the load.
									if (CIniFileReader.NbrString2uint(sPart, out uiManufId))
									{
										Add(uiManufId, sPart2);

										//
										// Now read related device enties
										// 
										sPart = _csDeviceSectionHead + 
												uiManufId.ToString(_csFormatHex).PadLeft(_ciHexDigitsUInt32, _ccNumberPadChar).ToUpper() + 
												_csDeviceSectionTail;

										// The section name built above has the form 0x, eight
										// uppercase hex digits, then " Devices"; for example,
										// manufacturer 17 reads "0x00000011 Devices".
										sDeviceArray = CIniFileReader.GetIniFileSection(sIniFile, sPart);
										if (sDeviceArray != null)
										{
											for (j = 0; j < sDeviceArray.Length; ++j)
											{
												sLine = sDeviceArray[j];
												if ((sLine != null) && (sLine != string.Empty))
												{
													iIndex = sLine.IndexOf(CIniFileReader._ccKeyValueDivider);
													if (iIndex > 0)
													{
														sPart = sLine.Substring(0, iIndex).Trim();
														sPart2 = sLine.Substring(iIndex + 1).Trim();
														if ((sPart != null) && (sPart != string.Empty) && 
															(sPart2 != null) && (sPart2 != string.Empty))
														{
															uiDeviceId = 0;
															// Device ids parse the same way, and a repeated id
															// replaces the earlier device entry inside
															// CIniFileManufacturer.Add.
															if (CIniFileReader.NbrString2uint(sPart, out uiDeviceId))
															{
																AddDevice(uiManufId, uiDeviceId, sPart2);
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}

			#endregion

            #region Copy values of dummy 'MIN_VALUE' device to missing counterparts.

            // Remarks:
            //	Devices may miss attributes being part of the
            //	definition of the 'MIN_VALUE' device. In such cases
            //	the per device missing values will be replaced by 
            //	those given by the 'MIN_VALUE' entry.

            if (bSuccess)
            {
                // Taken once before the loop; with no entry for manufacturer 255, device 0, a
                // default CIniFileDeviceType supplies the values.
                ICollection valueCollection = _htManufacturers.Values;
                CIniFileDeviceType minValueDeviceType = this.MinValueDeviceType;
                foreach (CIniFileManufacturer man in valueCollection)
                {
                    ICollection keyCollection = man.DeviceTypeKeys();
                    if (keyCollection != null)
                    {
                        foreach (uint uiDeviceTypeId in keyCollection)
                        {
                            CIniFileDeviceType dt = man.DeviceData(uiDeviceTypeId);

                            // Only device types flagged ValuesZero are filled, and they receive
                            // all five values from the same source.
                            if (dt != null && dt.ValuesZero)
                            {
                                dt.OperatingTime = minValueDeviceType.OperatingTime;
                                dt.OperatingVoltage = minValueDeviceType.OperatingVoltage;
                                dt.StartupCurrent = minValueDeviceType.StartupCurrent;
                                dt.StartupTime = minValueDeviceType.StartupTime;
                                dt.StartupVoltage = minValueDeviceType.StartupVoltage;
                            }
                        }
                    }
                }
            }

            #endregion

			// Set last, so it reflects the outcome of the whole chain of steps.
			_bInitialized = bSuccess;
		}

		protected void Add(uint uiManufId, string sManufName)
		{
			// A repeated manufacturer id keeps its device types and only takes the newer name.
			if (_htManufacturers.Contains(uiManufId))
			{
				CIniFileManufacturer iniMan = _htManufacturers[uiManufId] as CIniFileManufacturer;
				if (iniMan != null)
				{
					iniMan.ManfacturerName = sManufName;
				}
			}
			else
			{
				_htManufacturers.Add(uiManufId, new CIniFileManufacturer(sManufName));
			}
		}

		protected void AddDevice(uint uiManufId, uint uiDeviceId, string SDeviceData)
		{
			// A device for an unknown manufacturer still gets a holder, named by the decimal id;
			// for example, 17 gives "17".
			if (!_htManufacturers.Contains(uiManufId))
			{
				Add(uiManufId, uiManufId.ToString());
			}

			CIniFileManufacturer iniFm = _htManufacturers[uiManufId] as CIniFileManufacturer;
			iniFm.Add(uiDeviceId, SDeviceData);
		}

        public bool ContainsId(uint uiManufId)
        {
            return _htManufacturers.ContainsKey(uiManufId);
        }

		public string Name(uint uiManufId)
		{
			// Returns an empty string rather than null for an unknown id.
			string sName = string.Empty;
			if (ContainsId(uiManufId))
			{
				CIniFileManufacturer iniFm = _htManufacturers[uiManufId] as CIniFileManufacturer;
				if (iniFm != null)
				{
					sName = iniFm.ManfacturerName;
				}
			}

			return sName;
		}

		public bool ContainsDeviceId(uint uiManufId, uint uiDeviceId)
		{
			bool bContainsDevice = false;

			// Id 0 means the manufacturer comes from the device id's upper bits: device 0x112A
			// gives manufacturer 0x11, and the full 0x112A is then looked up within it.
			if (uiManufId == 0)
			{
				uiManufId = uiDeviceId >> 8;
			}

			if (ContainsId(uiManufId))
			{
				CIniFileManufacturer iniFm = _htManufacturers[uiManufId] as CIniFileManufacturer;
				if (iniFm != null)
				{
					bContainsDevice = iniFm.ContainsId(uiDeviceId);
				}
			}

			return bContainsDevice;
		}

		public CIniFileDeviceType DeviceData(uint uiManufId, uint uiDeviceId)
        {
            CIniFileDeviceType deviceData = null;
            CIniFileManufacturer manufData = null;

            // Same derivation as in ContainsDeviceId; returns null when the manufacturer or the
            // device type is unknown.
            if (uiManufId == 0)
            {
                uiManufId = uiDeviceId >> 8;
            }

            if (ContainsId(uiManufId))
            {
                manufData = _htManufacturers[uiManufId] as CIniFileManufacturer;
                if (manufData != null)
                {
                    deviceData = manufData.DeviceData(uiDeviceId);
                }
            }

            return deviceData;
        }

        public CIniFileDeviceType MinValueDeviceType
        {
            get
            {
                // An explicit 255 is passed, so the id-0 derivation in DeviceData does not apply
                // here.
                CIniFileDeviceType dt = DeviceData(_cuiManufacturerReserved, _cuiMinimumDevice);
                if (dt == null) 
                {
                    // Fallback so that callers receive an object even when the file has no
                    // MIN_VALUE entry.
                    dt = new CIniFileDeviceType();
                }

                return dt;
            }
        }
	}

	#endregion
}
