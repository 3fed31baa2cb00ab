using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
	/// <summary>
	/// supported functions of the deviceobject
	/// only object identification 0x1018 is supported as mandatory
	/// </summary>
	public class SupportedFunctions
	{
		/// <summary>
		/// true if the object may send heartbeat messages
		/// </summary>
		public bool bHeartbeatProducing = false;
		/// <summary>
		/// true if the object may receive heartbeat messages
		/// </summary>
		public bool bHeartbeatConsuming = false;
		/// <summary>
		/// true if the object should send node guarding messages
		/// </summary>
		public bool bNodeguarding = false;
		/// <summary>
		/// true if the object should send emergency messages
		/// </summary>
		public bool bEMCY = false;
		/// <summary>
		/// true if the object supports time synchronization
		/// </summary>
		public bool bTIME = false;
		/// <summary>
		/// true if the object supports sync messages
		/// </summary>
		public bool bSyncProducing = false;
		/// <summary>
		/// dictionary with the supported baud rates; the value must be stored in bits per seconds
		/// </summary>
		public Dictionary<uint, bool> dtBaudrateSupported = new Dictionary<uint, bool>();
	}

	/// <summary>
	/// summarize helper functions for the calculation of the CobID
	/// </summary>
	public class CobIDHelper
	{
		/// <summary>
		/// takes the string and try to convert the expression into a valid cobid
		/// </summary>
		/// <param name="stValue">string which must be converted</param>
		/// <returns>if all values are valid, the result of the calculation, otherwise 0 is returned</returns>
		public static uint CalcCobID(string stValue)
		{
			bool bCalcNeeded;
			return CalcCobID(stValue, out bCalcNeeded);
		}

		/// <summary>
		/// calculate the cobid
		/// cleans the string and tries to parse the value using the language interface
		/// breaks at the first error
		/// </summary>
		/// <param name="stValue">string containing the value which should be calculated (e.g. $81+[NodeID])</param>
		/// <param name="bCalcNeeded">is set to true if the calculation contains nodeid information (for correct cobid=node-id recalculation)</param>
		/// <returns>if all values are valid, the result of the calculation, otherwise 0 is returned</returns>
		public static uint CalcCobID(string stValue, out bool bCalcNeeded)
		{
			// get the Converter
			IConverterFromIEC theConverter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();

			TypeClass ResultType = default(TypeClass);
			object Result = null;
			uint uiCobId = 0;
			bCalcNeeded = false;

			try
			{
				// A null value throws here and ends in the outer catch with 0 and bCalcNeeded
				// false. The uppercase form is needed so that the NODEID and 0X matches below are
				// case-insensitive.
				stValue = stValue.ToUpperInvariant();
				if (stValue.Contains(" "))
				{
					stValue = stValue.Replace(" ", "");
				}
                // Brackets are dropped and, only in that case, everything from the first comma on
                // is cut off, so "16#180+[NODEID,5]" becomes "16#180+NODEID".
                if (stValue.Contains("["))
                {
                    // strip [nodeid] from the string
                    stValue = stValue.Replace("[", "");
                    stValue = stValue.Replace("]", "");
                    if (stValue.Contains(","))
                    {
                        stValue = stValue.Substring(0, stValue.IndexOf(','));
                    }
                }
				// Every NODEID occurrence is only removed and flagged here. The caller adds the
				// node id once, however often it appeared and whichever sign stood before it, so
				// "16#700-NODEID" also yields 0x700 plus the node id.
				if (stValue.Contains("NODEID"))
				{
					stValue = stValue.Replace("NODEID", "");
					bCalcNeeded = true;
				}
				if (stValue.Contains("$"))
				{
					stValue = stValue.Replace("$", "");
				}
				// C-style hex is rewritten to the IEC "16#" form that the converter parses. This
				// relies on the uppercase step above, so "0x" is matched as well.
				if (stValue.Contains("0X"))
				{
					stValue = stValue.Replace("0X", "16#");
				}

				if (stValue.StartsWith("+"))
				{
					stValue = stValue.Substring(1);
				}

				char[] cSeparator = {'+', '-', '|'};

				// loop for all alternatively calculated values of the pattern
				uiCobId = 0;
				int iIndex = 0;
				bool bMinus = false;
				// Splits at '+', '-' and '|', where '|' adds like '+'. Each sign applies to the
				// term after it. A term whose parsing or conversion throws is left out, and the
				// sum of the rest is kept rather than 0. With default unchecked arithmetic,
				// "16#10-16#20" wraps to 0xFFFFFFF0.
				while ((iIndex = stValue.IndexOfAny(cSeparator)) >= 0)
				{
					if (iIndex != 0)
					{
						String stSubValue = stValue.Substring(0, iIndex);
						try
						{
							theConverter.GetInteger(stSubValue, ref Result, ref ResultType);
							if (bMinus)
							{
								uiCobId = uiCobId - Convert.ToUInt32(Result);
							}
							else
							{
								uiCobId = uiCobId + Convert.ToUInt32(Result);
							}
						}
						catch { }
					}

					if (stValue[iIndex] == '-')
					{
						bMinus = true;
					}
					else
					{
						bMinus = false;
					}
					// remove parsed subvalue from stValue
					stValue = stValue.Substring(iIndex + 1);
				}

				// parse the remaining value
				if (stValue.Length > 0)
				{
					try
					{
						theConverter.GetInteger(stValue, ref Result, ref ResultType);
						if (bMinus)
						{
							uiCobId = uiCobId - Convert.ToUInt32(Result);
						}
						else
						{
							uiCobId = uiCobId + Convert.ToUInt32(Result);
						}
					}
					catch { }
				}
			}
			catch { }

			return uiCobId;
		}

		/// <summary>
		/// calculates the cobId of the given rpdo
		/// will only calculate cobid if cobid of pdo contains a variable
		/// </summary>
		/// <param name="con">the remote device (must have valid observer)</param>
		/// <param name="pdo">parameter cobid to which the cobid should be assigned</param>
		public static void CalcCobID(IConnector con, PDO pdo)
		{
			if (con == null)
				return;
			try
			{
                bool bCalcNeeded = false;
                string stRPDOCobID = pdo.stGenericCobID;
                uint usNodeId = 1;
                
                stRPDOCobID = stRPDOCobID.Replace("'", "");
                // convert string to uint; get flag for node ID
                uint uiCobID = CalcCobID(stRPDOCobID, out bCalcNeeded);
                     // get Node ID
                usNodeId = CANConfigurationManager.GetNodeID(con.GetDeviceObject());

                // Without a node id term the parsed value replaces the stored cobid as it is, bit
                // 31 included. Only with one is the node id added and bit 31 carried over.
                // Example: "16#200+[NODEID]" with node 3 gives 0x200 + 3 = 0x203.
                if (bCalcNeeded)
                {
                    // pattern calculation must be recalculated because PDOVariable or NodeID was changed
                    uiCobID += usNodeId;
                    // Bit 31 is carried over from the currently stored cobid in both directions:
                    // cleared here if the stored one is clear, set below if it is set. In CiA 301
                    // this bit marks the PDO as not valid, so a node id recalculation never
                    // toggles it.
                    if ((uiCobID & 0x80000000) != 0 && (pdo.pdodata.uiCobID & 0x80000000) == 0)
                        uiCobID &= 0x7FFFFFFF;
                    if ((pdo.pdodata.uiCobID & 0x80000000) != 0)
                        uiCobID |= 0x80000000;
                }
                // set cobid after calculation
                pdo.pdodata.uiCobID = uiCobID;
			}
			catch { }
		}

		/// <summary>
		/// get all cobids of all subelements of the given parent device
		/// </summary>
		/// <param name="master">parent device with remotedevices containing valid pdo information</param>
		/// <returns>list of pdos containing parameter set address, RPDO variable and PDO index or null</returns>
		public static List<PDO> GetAllCobID(IDeviceObject master)
		{
			List<PDO> aListOfPDOs = new List<PDO>();
			// A null master returns null rather than an empty list.
			if (master == null)
				return null;

			// check all items
            foreach (Guid guid in master.MetaObject.SubObjectGuids)
            {
                IMetaObject child = SystemInstances.ObjectMgr.GetObjectToRead(master.MetaObject.ProjectHandle, guid);
                if (child != null && child.Object is IDeviceObject)
                {
                    // A device open in an editor counts with the editor's object, as the bus check reads it.
                    IDeviceEditorFrame editor = Array.Find(SystemInstances.Engine.EditorManager.GetEditors(), e => e.ObjectGuid == guid) as IDeviceEditorFrame;
                    IDeviceObject Child = editor != null ? editor.GetDeviceObject(false) : child.Object as IDeviceObject;
                    if (Child != null)
                    {
                        // Remote and safe remote devices are read directly, and any other device
                        // is searched recursively. PDOs of nested remote devices are therefore
                        // collected depth first, in sub-object order.
                        List<PDO> aChildPDOs = ((Child != null && (Child.DeviceIdentification.Type == CANConstants.REMOTE_DEVICE || Child.DeviceIdentification.Type == CANConstants.SAFE_REMOTE_DEVICE)) ? GetAllCobIDFromDevice(Child) : GetAllCobID(Child));
                        if (aChildPDOs != null)
                            aListOfPDOs.AddRange(aChildPDOs);
                    }
                }
            }

			return aListOfPDOs;
		}
		
		/// <summary>
		/// fill list with all cobid of all subelements
		/// pdo are inserted in the list 
		/// </summary>
		/// <param name="device">device of the remote device containing information</param>
		/// <returns>list of pdos containing parameter set adress, RPDO variable and PDO index</returns>
		public static List<PDO> GetAllCobIDFromDevice(IDeviceObject device)
		{
			List<PDO> aListOfPDOs = new List<PDO>();
			IConverterFromIEC theConverter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();

			if (device == null)
				return null;

			TypeClass ResultType = default(TypeClass);
			object Result = null;
			IConnector con;
			con = CANHelper.GetRemoteDeviceConnector(device);

			if (con == null)
				return null;

            long rpdonumber, rpdotsaddress;
			string stValue;
               ushort usNodeId = 0;

			// this code assumes that the remote device contains only rpdo and tpdo settings, starting at the given index
			// the higher 8 bytes are the base adress, the lower 8 bytes an offset from the lower 8 bytes of the base
			// count must shrink to higher indices; 1. try with rpdo then with tpdo
            for (int i = 0; i < 2; i++)
            {
                if (i == 0)
                {
                    rpdonumber = CANConstants.CAN_PDORECEIVE_NUMBER_SUPPORTED;
                    rpdotsaddress = CANConstants.CAN_PDORECEIVE_START_ADDRESS;

                    if (con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_NODEID))
                    {
                        stValue = ((IDataElement)con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_NODEID)).Value;
                        if (stValue != null && stValue != "")
                        {
                            // The node id is read only in the RPDO pass and kept for the TPDO
                            // pass. Missing or unparsable text leaves 0.
                            ushort.TryParse(stValue, out usNodeId);
                        }
                    }
                }
                else
                {
                    rpdonumber = CANConstants.CAN_PDOTRANSMIT_NUMBER_SUPPORTED;
                    rpdotsaddress = CANConstants.CAN_PDOTRANSMIT_START_ADDRESS;
                }

                int iNumberOfRpdo = 0;
                if (con.HostParameterSet.Contains(rpdonumber))
                {
                    stValue = ((IDataElement)con.HostParameterSet.GetParameter(rpdonumber)).Value;
                    int.TryParse(stValue, out iNumberOfRpdo);
                }

                // create rpdo objects in the project
                int j = 0;
                for (int k = 0; k < iNumberOfRpdo; k++)
                {
                    long RPDO;
                    PDO pdoEntry = new PDO();
                    pdoEntry.pdodata = new PDOData();

                    // index of the general cobid for the rpdo
                    RPDO = rpdotsaddress + j * CANConstants.CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PDO;
                    // increment index until a valid index is found
                    while (!con.HostParameterSet.Contains(RPDO + 1) && j < 512)
                    {
                        j++;
                        RPDO = rpdotsaddress + j * CANConstants.CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PDO;
                    }

                    if (con.HostParameterSet.Contains(RPDO + 1))
                    {
                        pdoEntry.stGenericCobID = ((IDataElement)con.HostParameterSet.GetParameter(RPDO + 1)).Value;
                        pdoEntry.stGenericCobID = pdoEntry.stGenericCobID.ToUpperInvariant();
                        pdoEntry.stGenericCobID = pdoEntry.stGenericCobID.Replace("'", "");
                        if (pdoEntry.stGenericCobID.Contains("0X"))
                        {
                            pdoEntry.stGenericCobID = pdoEntry.stGenericCobID.Replace("0X", "16#");
                        }
                    }

                    pdoEntry.usNodeId = usNodeId;
                    pdoEntry.stDeviceName = device.MetaObject.Name;
                    // Dividing by 4096 drops the low 12 bits of the parameter id. The result is
                    // compared with object indices later, since Type treats 0x1800 and above as
                    // TPDO. For example, a parameter id of 0x1800000 yields 0x1800.
                    pdoEntry.uiPDOIndex = (uint)(RPDO / 4096);

                    // find actual index of rpdo
                    if (con.HostParameterSet.Contains(RPDO))
                    {

                        //decode value of rpdo; assumption: structure
                        IParameter rpdoParameter = con.HostParameterSet.GetParameter(RPDO);
                        if (rpdoParameter != null)
                        {
                            try // do nothing when exception is catched
                            {
                                stValue = ((IDataElement)rpdoParameter).SubElements[CANConstants.CAN_PARAMETER_PDO_COBID].Value;
                                if (!string.IsNullOrEmpty(stValue))
                                {
                                    theConverter.GetInteger(stValue, ref Result, ref ResultType);
                                    uint cobId = Convert.ToUInt32(Result);
                                    pdoEntry.pdodata.uiCobID = cobId;
                                }

                                stValue = ((IDataElement)rpdoParameter).SubElements[CANConstants.CAN_PARAMETER_PDO_TRANSMISSIONTYPE].Value;

                                if (!string.IsNullOrEmpty(stValue))
                                {
                                    theConverter.GetInteger(stValue, ref Result, ref ResultType);
                                    ushort transmissiontype = Convert.ToByte(Result);
                                    pdoEntry.pdodata.usTransmissionType = transmissiontype;
                                }

                                // An entry is added only when its structure parameter exists and
                                // every non-empty subelement parses. A transmission type above 255
                                // makes Convert.ToByte throw and drops the whole entry.
                                aListOfPDOs.Add(pdoEntry);
                            }
                            catch { }
                        }
                    }
                    j++;
                }
            }
			return aListOfPDOs;
		}

		/// <summary>
		/// examines cobid for values which are useable for rpdos and tpdos, as indicated in chapter 7.2.2.3 of CiA301
		/// </summary>
		/// <param name="uiCobID">cobid of the rpdo/tpdo</param>
		/// <returns>true, if the function code of the cobid lies in the pdo range or the cobid lies in the range 681hex to 6DFhex</returns>
		public static bool CheckPDOCobID(uint uiCobID)
		{
			// extract function code according CiA301
			uint uiFunctionCode = (uiCobID & 0x780) >> 7;
			// extract identifier
			uint uiIdentifier = uiCobID & 0x7FFF;
			// outside the pdo range (180hex to 57Fhex)?
			if ((uiFunctionCode < 0x3) || (uiFunctionCode > 0xA))
			{
				// Function codes 3 to 0xA in bits 7 to 10 cover 0x180 to 0x57F. Anything else
				// passes only if its low 15 bits lie in 0x681..0x6DF, and bits 30 and 31 never
				// count. Examples: 0x80000185 and 0x6A0 pass, 0x600 and 0 fail.
				if ((uiIdentifier < 0x681) || (uiIdentifier > 0x6DF))
					return false;
			}
			return true;
		}

		/// <summary>
		/// converts the given string into a common cob id by using the PCT function
		/// writes the given value to the specified subelement of param
		/// </summary>
		/// <param name="bCheckOnly">don't change parameters, only log cobid errors</param>
		/// <param name="stText">String to be converted</param>
		/// <param name="param">Parameter for</param>
		/// <param name="stSubElement">Subelement which receive the converted string</param>
		/// <param name="state">the MSB of COBID must be on/off/tristate (does not matter)</param>
		/// <param name="uiNodeId">Node ID of the node containing the parameter</param>
		/// <param name="uiCobId">contains the resulting cobid</param>
		/// <returns>true if no relevant error occurred</returns>
		internal static bool CalcCobID(bool bCheckOnly, string stText, IParameter param, string stSubElement, Tristate state, uint uiNodeId, out uint uiCobId)
		{
			// get Language converter for hex output
			IConverterToIEC theConverter = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Hexadecimal);
			try
			{
				bool bNodeIDFound = false;
				
				// Apostrophes around the generic expression are removed before parsing. Any
				// exception, such as from a null text or a missing subelement, returns false with
				// uiCobId 0.
				stText = stText.Replace("'", "");
				
				uint uiCobID = CalcCobID(stText, out bNodeIDFound);

				// The requested state is applied before the node id is added, and the stored bit
				// 31 is applied after both.
				if (state == Tristate.off)
				{
					uiCobID |= 0x80000000;
				}
				if (state == Tristate.@on)
				{
					uiCobID &= 0x7fffffff;
				}

				// adjust Node ID
				if (bNodeIDFound)
				{
					uiCobID += uiNodeId;
				}

                // get old cob id
                string oldCobId = ((IDataElement)param).SubElements[stSubElement].Value;
                //thecopied parameter; get object
                IConverterFromIEC theFromConverter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();

                TypeClass resultType = default(TypeClass);
                object result = null;
                uint oldUiCobId = 0;
                try
                {
                    theFromConverter.GetInteger(oldCobId, ref result, ref resultType);
                    oldUiCobId = Convert.ToUInt32(result);
                }
                catch { };

                // After this step and the next, bit 31 of the result always equals bit 31 of the
                // value already stored in the subelement. A stored value that cannot be parsed
                // counts as 0, so bit 31 then ends up clear.
                if ((oldUiCobId & 0x80000000) != 0)
                    uiCobID |= 0x80000000;
                // check if current rpdo cobid references node 
                if ((uiCobID & 0x80000000) != 0 && (oldUiCobId & 0x80000000) == 0)
                    uiCobID &= 0x7FFFFFFF;

				string stTmpValue;
				// The smallest type that holds the value picks the output width. For example,
				// 0x185 is formatted as UINT and 0x80000185 as UDINT.
				if (uiCobID < 256)
				{
					stTmpValue = theConverter.GetInteger(uiCobID, TypeClass.USInt);
				}
				else if (uiCobID < 65536)
				{
					stTmpValue = theConverter.GetInteger(uiCobID, TypeClass.UInt);
				}
				else
				{
					stTmpValue = theConverter.GetInteger(uiCobID, TypeClass.UDInt);
				}
				// the parameter contains a processed value
				uiCobId = uiCobID;
				if (((IDataElement)param).HasSubElements)
				{
					// Check mode never writes. Outside check mode, a difference between the old
					// and new value is not reported.
					if (bCheckOnly)
					{
						// compare only calculated cobid, ignore msb
						if ((oldUiCobId & 0x7FFFFFFF) != (uiCobID & 0x7FFFFFFF))
							return false;
					}
					else
					{
						if (CANConstants.CAN_PARAMETER_PDO_COBID == stSubElement)
						{
							// don' write invalid pdo cobid
							if (CheckPDOCobID(uiCobID))
							{
								((IDataElement)param).SubElements[stSubElement].Value = stTmpValue;
							}
						}
						else
							((IDataElement)param).SubElements[stSubElement].Value = stTmpValue;
					}
				}
				
				
				return true;
			}
			catch // invalid expressions 
			{
				uiCobId = 0;
				return false;
			}
		}

		/// <summary>
		/// tries to convert rpdo generic cobid into cobid (especially node calculation)
		/// changes old cobids into new ones if node id changed, old one will be lost
		/// writes parameter set if cobid changed
		/// </summary>
		/// <param name="uiNodeId">node-id of the remote device</param>
		/// <param name="bCheckOnly">if true, don't write cobids, else write</param>
		/// <param name="bEmergencyEnabled">true if emergency messages are enabled</param>
		/// <param name="con">the connector with observer to change cobids</param>
		/// <returns>true, if only checking and a critical cobid differs from the calculated one</returns>
		public static bool CheckAndChangeCobIds(uint uiNodeId, bool bCheckOnly, bool bEmergencyEnabled, IConnector con)
		{
			// Stays true while every cobid is accepted and turns false on the first difference, or
			// on one that cannot be worked out. Only that case, and only in check mode, makes the
			// method return true. In write mode the result is always false.
			bool bCobIdChanged = true;
			uint uiCobId = 0;
            if (con == null)
				return false;

            // emergency cobid; if enabled
            if (con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_EMERGENCY))
            {
                IParameter emergencyParameter = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_EMERGENCY);
                if (emergencyParameter != null)
                {
                    // An enabled emergency requests bit 31 clear and a disabled one requests it
                    // set. The bit 31 already stored still decides the final value inside
                    // CalcCobID.
                    Tristate state = Tristate.off;
                    if (bEmergencyEnabled)
                        state = Tristate.on;

                    if (con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_GENERICEMCYCOBID))
                    {
                        string stGenericCobIDEmergency = ((IDataElement)con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_GENERICEMCYCOBID)).Value;
                        // calculate generic cobid
                        if (stGenericCobIDEmergency != null && stGenericCobIDEmergency != "")
                        {
                            if (!(CobIDHelper.CalcCobID(bCheckOnly, stGenericCobIDEmergency, emergencyParameter, CANConstants.CAN_EMERGENCY_EMCYCOBID, state, uiNodeId, out uiCobId)))
                            {
                                bCobIdChanged = false;
                            }
                        }
                    }
                }
            }
    
            // rpdo; process
            if (con.HostParameterSet.Contains(CANConstants.CAN_PDORECEIVE_NUMBER_SUPPORTED))
            {
                string stNumberOfRpdo = ((IDataElement)con.HostParameterSet.GetParameter(CANConstants.CAN_PDORECEIVE_NUMBER_SUPPORTED)).Value;
                int iNumberOfRpdo;
                int.TryParse(stNumberOfRpdo, out iNumberOfRpdo);

                int j = 0;

                // rpdo; calculate cobid of rpdos
                for (int i = 0; i < iNumberOfRpdo; i++)
                {
                    // index of the general cobid for the rpdo
                    long RPDO = CANConstants.CAN_PDORECEIVE_START_ADDRESS + j * CANConstants.CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PDO;
                    // increment index until a valid index is found
                    while (!con.HostParameterSet.Contains(RPDO + 1) && j < 512)
                    {
                        j++;
                        RPDO = CANConstants.CAN_PDORECEIVE_START_ADDRESS + j * CANConstants.CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PDO;
                    }

                    if (con.HostParameterSet.Contains(RPDO + 1))
                    {
                        string stRPDOCobID = ((IDataElement)con.HostParameterSet.GetParameter(RPDO + 1)).Value;

                        //decode value of rpdo; assumption: structure
                        if (con.HostParameterSet.Contains(RPDO))
                        {
                            IParameter rpdoParameter = con.HostParameterSet.GetParameter(RPDO);
                            // calculate generic cobid
                            if (rpdoParameter != null)
                            {
                                if (!(CobIDHelper.CalcCobID(bCheckOnly, stRPDOCobID, rpdoParameter, CANConstants.CAN_PARAMETER_PDO_COBID, Tristate.tristate,uiNodeId,out uiCobId)))
                                {
                                    // A PDO difference only counts when the calculated cobid lies
                                    // in a PDO range. An expression that threw yields 0, which
                                    // fails CheckPDOCobID and is therefore not counted. The
                                    // emergency cobid above is counted without this filter.
                                    if (CheckPDOCobID(uiCobId))
                                    {
                                        bCobIdChanged = false;
                                    }
                                }
                            }
                        }
                        j++;
                    }
                }
            }

            // tpdo; process
            if (con.HostParameterSet.Contains(CANConstants.CAN_PDOTRANSMIT_NUMBER_SUPPORTED))
            {
                string stNumberOfRpdo = ((IDataElement)con.HostParameterSet.GetParameter(CANConstants.CAN_PDOTRANSMIT_NUMBER_SUPPORTED)).Value;
                int iNumberOfRpdo;
                int.TryParse(stNumberOfRpdo, out iNumberOfRpdo);

                int j = 0;

                // tpdo; calculate cobid of tpdos
                for (int i = 0; i < iNumberOfRpdo; i++)
                {
                    // index of the general cobid for the rpdo
                    long TPDO = CANConstants.CAN_PDOTRANSMIT_START_ADDRESS + j * CANConstants.CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PDO;
                    // increment index until a valid index is found
                    while (!con.HostParameterSet.Contains(TPDO + 1) && j < 512)
                    {
                        j++;
                        TPDO = CANConstants.CAN_PDOTRANSMIT_START_ADDRESS + j * CANConstants.CAN_PDORECEIVE_MAPPING_INCREMENT_PER_PDO;
                    }

                    if (con.HostParameterSet.Contains(TPDO + 1))
                    {
                        string stTPDOCobID = ((IDataElement)con.HostParameterSet.GetParameter(TPDO + 1)).Value;

                        //decode value of rpdo; assumption: structure
                        if (con.HostParameterSet.Contains(TPDO))
                        {
                            IParameter tpdoParameter = con.HostParameterSet.GetParameter(TPDO);
                            // calculate generic cobid
                            if (tpdoParameter != null)
                            {
                                if (!(CobIDHelper.CalcCobID(bCheckOnly, stTPDOCobID, tpdoParameter, CANConstants.CAN_PARAMETER_PDO_COBID, Tristate.tristate, uiNodeId,out uiCobId)))
                                {
                                    if (CheckPDOCobID(uiCobId))
                                    {
                                        bCobIdChanged = false;
                                    }

                                }
                            }
                        }
                        j++;
                    }
                }
            }


            if (!bCobIdChanged)
            {
                if (bCheckOnly)
                {
                    return true;
                }
            }

			return false;
		}

		/// <summary>
		/// convert the generic cobid into common cobid knowing emcy state and get the Node ID
		/// </summary>
		/// <param name="uiNodeId">node id </param>
		/// <param name="bCheckOnly">if true, do not change the values!</param>
		/// <param name="con">the connector with observer to change cobids</param>
		/// <returns>true, if only checking and a critical cobid differs from the calculated one</returns>
		public static bool CheckAndChangeCobIds(uint uiNodeId, bool bCheckOnly, IConnector con)
		{
			bool bEmergencyEnabled = false;
			if (con == null)
				return false;

			if (con.HostParameterSet.Contains(CANConstants.CAN_DEVICE_EMERGENCY))
			{
				IParameter emergencyParameter = con.HostParameterSet.GetParameter(CANConstants.CAN_DEVICE_EMERGENCY);
				if (emergencyParameter != null)
				{
					// parse emergency state
					string st = ((IDataElement)emergencyParameter).SubElements[CANConstants.CAN_EMERGENCY_ENABLE].Value;
					if (st != null && st != "")
					{
						// bool.TryParse accepts only "true" or "false" in any case. Any other
						// text, such as "1", leaves emergency disabled.
						bool.TryParse(st, out bEmergencyEnabled);
					}
				}
			}
			return CheckAndChangeCobIds(uiNodeId, bCheckOnly, bEmergencyEnabled, con);
		}

		/// <summary>
		/// Search algorithm for suggested cobids
		/// </summary>
		/// <param name="pdo">pdo, for which search</param>
		/// <param name="allpdos">list which contains all known pdos</param>
		/// <param name="uiStartCobID">the first id in list which is examined, if free found</param>
		/// <param name="uiLastCobId">maximum id number, on which the search stops</param>
		/// <returns>true if a free cobid was found</returns>
		private static bool SearchSuggestedCobId(PDO pdo, List<PDO> allpdos, uint uiStartCobID, uint uiLastCobId)
		{
			// Because this is a do-while, the start id is examined even when it exceeds the last
			// one, and equal bounds test exactly one id. Each candidate scans the whole list.
			do
			{
				bool bCobIdMixed = false;
				foreach (PDO tmpPdo in allpdos)
				{
					//if already used or suggested
					if (((tmpPdo.pdodata.uiCobID & 0xBFFFFFFF) == uiStartCobID) || ((tmpPdo.uiSuggestedCobID & 0xBFFFFFFF) == uiStartCobID))
					{
						bCobIdMixed = true;
						break;
					}
				}
				if (!bCobIdMixed)
				{
					pdo.uiSuggestedCobID = uiStartCobID;
					// The free id receives bit 30 of the generic expression's value. For example,
					// a generic value of 0x40000000 and a free id of 0x6A0 give 0x400006A0. A null
					// generic cobid adds nothing, because CalcCobID returns 0 for it.
					pdo.uiSuggestedCobID |= (CalcCobID(pdo.stGenericCobID) & 0x40000000); //take over bit 30 of the generic cobid
					return true;
				}
				uiStartCobID++;
			} while (uiStartCobID <= uiLastCobId);
			return false;
		}

		/// <summary>
		/// algorithm for the search of suggested cobids from CiA 301
		/// </summary>
		/// <param name="pdo">pdo, for which the search should be done</param>
		/// <param name="allpdos">list, contains all known pdos</param>
		public static void FindSuggestedCobId(PDO pdo, List<PDO> allpdos)
		{
			// Every PDO first tries 0x681..0x6DF, and the lowest free id there wins. If nothing is
			// found anywhere, uiSuggestedCobID keeps its previous value.
			if (SearchSuggestedCobId(pdo, allpdos, 0x681, 0x6DF))	// Suggested position for all devices
			{																									// share the default connection
				return;													// with lowest NodeID
			}
			else if (pdo.uiPDOIndex > 0x15FF)   // for all but first four TPDOs, search for free COBIDs
			{       // according
				// find (and avoid) SYNC (0x80), and could be EMCY (0x081) not necessary
				// find (and avoid) NMT (0x000) not necessary
				uint uiSearchCobID;
				// Indices 0x1600 and above probe the CiA 301 default TPDO bases 0x180, 0x280,
				// 0x380 and 0x480 with offsets running from 0x7F down to 0x40. The first
				// candidates are therefore 0x1FF, 0x2FF, 0x3FF and 0x4FF, and the last is 0x4C0.
				// Offsets 0x00..0x3F are never offered.
				uint uiStartCobID = 0x7F;
				do
				{
					uiSearchCobID = uiStartCobID + 0x180;
					if (SearchSuggestedCobId(pdo, allpdos, uiSearchCobID, uiSearchCobID))
						return;

					uiSearchCobID = uiStartCobID + 0x280;
					if (SearchSuggestedCobId(pdo, allpdos, uiSearchCobID, uiSearchCobID))
						return;

					uiSearchCobID = uiStartCobID + 0x380;
					if (SearchSuggestedCobId(pdo, allpdos, uiSearchCobID, uiSearchCobID))
						return;

					uiSearchCobID = uiStartCobID + 0x480;
					if (SearchSuggestedCobId(pdo, allpdos, uiSearchCobID, uiSearchCobID))
						return;
					uiStartCobID--;
				} while (uiStartCobID > 0x3F); // for all non used id
			}
			else   //only for first four TPDOs search for free COBIDs
			{
				uint uiSearchCobID;
				// Lower indices probe the default RPDO bases 0x200, 0x300, 0x400 and 0x500 in the
				// same order and over the same offsets.
				uint uiStartCobID = 0x7F;
				do
				{
					uiSearchCobID = uiStartCobID + 0x200;
					if (SearchSuggestedCobId(pdo, allpdos, uiSearchCobID, uiSearchCobID))
						return;
					
					uiSearchCobID = uiStartCobID + 0x300;
					if (SearchSuggestedCobId(pdo, allpdos, uiSearchCobID, uiSearchCobID))
						return;

					uiSearchCobID = uiStartCobID + 0x400;
					if (SearchSuggestedCobId(pdo, allpdos, uiSearchCobID, uiSearchCobID))
						return;

					uiSearchCobID = uiStartCobID + 0x500;
					if (SearchSuggestedCobId(pdo, allpdos, uiSearchCobID, uiSearchCobID))
						return;
					uiStartCobID--;
				} while (uiStartCobID > 0x3F); // for all non used id
			}
		}
}

	/// <summary>
	/// available remote modules containing the information taken from the device repository
	///    they can be used to parametrize the remote module
	/// </summary>
	public class RemoteModules
	{
		/// <summary>
		/// module name
		/// </summary>
		public string stModuleName;
		/// <summary>
		/// vendor name
		/// </summary>
		public string stModuleVendor;
		/// <summary>
		/// module id
		/// </summary>
		public uint uiModuleID = 0;
		public uint uiModuleNumber;

		/// <summary>
		/// string containing the name of the EDS configuration (and the revision info maybe)
		/// </summary>
		public string stConfigName;
		/// <summary>
		/// this is the projecthandle where the eds config is stored
		/// </summary>
		public int iProjectHandle = 0;
		/// <summary>
		/// this is the remote module config objectguids
		/// </summary>
		public Guid guidObject;
	}

	/// <summary>
	/// the element with channel name, global object tag, index, subindex, length and direction
	/// </summary>
	public class PDOITEM
	{
		/// <summary>
		/// tag of the global object, in the meta imported file the hidden tag
		/// </summary>
		public uint uiTag;
		/// <summary>
		/// index of the pdo mapping
		/// </summary>
		public uint uiIndex;
		/// <summary>
		/// subindex of the pdo mapping
		/// </summary>
		public ushort usSubIndex;
		/// <summary>
		/// name of the signal to map, usually the description
		/// </summary>
		public string stName;
		/// <summary>
		/// length of the signal
		/// </summary>
		public uint uiLength;
		/// <summary>
		/// true if the pdo object was defined read only
		/// </summary>
		public bool bReadOnly = false;
		/// <summary>
		/// (False) if the mapping may not be changed for this pdo object
		/// (True) if the mapping may be changed for this pdo object
		/// </summary>
		public bool bMappingReadOnly = false;
	}

	/// <summary>
	/// pdo I/O parameter object
	///	these parameters are managed in the devicenavigator
	/// they contain the pdo function e.g. node id, cobid and so on
	/// </summary>
	public class PDOData
	{
		/// <summary>
		/// base cobid of the pdo
		/// </summary>
		public uint uiCobID = 0;
		/// <summary>
		/// (False) if the remote module does not support the PDO inhibit time
		///	(True) if the remote module does support the PDO inhibit time
		/// </summary>
		public bool bPDOInhibitTimeAvailable = false;
		/// <summary>
		/// (False) if the PDO event timer is not available
		///	(True) if the PDO event timer is available
		/// </summary>
		public bool bPDOEventTimerAvailable = false;
		/// <summary>
		/// store the pdo inhibit time in ms
		/// </summary>
		public uint uiInhibitTime = 0;
		/// <summary>
		/// store the pdo event timer in ms
		/// </summary>
		public uint uiEventTimer = 0;
		/// <summary>
		/// store the transmission minimum value
		/// </summary>
		public uint uiTransmissionMinValue = 0;
		/// <summary>
		/// pdo transmission type
		/// </summary>
		public ushort usTransmissionType = 255;
		/// <summary>
		/// store the transmission maximum value
		/// </summary>
		public uint uiTransmissionMaxValue = 255;

	}

	/// <summary>
	/// class describing one pdodata object containing the mapping information: index, subindex. length
	///		the list of this object is comparable with the objects in the data dictionary
	///		[index, subindex, <object description>=channel-name]
	/// </summary>
	public class PDOMapping
	{
		/// <summary>
		/// index of the mapped pdo information
		/// </summary>
		public uint uiIndex;
		/// <summary>
		/// subindex of the mapped pdo information
		/// </summary>
		public ushort usSubIndex;
		/// <summary>
		/// length of the mapped pdo information
		/// </summary>
		public uint uiLength;
		/// <summary>
		/// name of the mapped pdo information
		/// </summary>
		public string stName;
		/// <summary>
		/// start bit position of the mapped bitfield
		/// </summary>
		public ushort usStartbit;
		/// <summary>
		/// end bit position of the mapped bitfield
		/// </summary>
		public ushort usEndbit;
		/// <summary>
		/// object containing the I/O channel descriptions
		/// </summary>
		public IOChannelDescription IoChannel;
	}

	/// <summary>
	/// a class containing various information about the defined device edit I/O element
	/// </summary>
	public class IOChannelDescription
	{
		/// <summary>
		/// the name of the io channel, which is usually identical to global io constants/ global variable name
		/// further it is used to create a pou for plc processing
		/// </summary>
		public string stName = string.Empty;
		/// <summary>
		/// the unit of the of the desired io channels
		/// </summary>
		public string stUnit = string.Empty;
		/// <summary>
		/// the description of the I/O channel
		/// </summary>
		public string stDescription = string.Empty;
		/// <summary>
		/// the user comment
		/// </summary>
		public string stUserComment = string.Empty;
		/// <summary>
		/// the name of the IEC data type
		/// </summary>
		public string stDataType = string.Empty;
		/// <summary>
		/// flag, if this channel element refers to global variables
		/// </summary>
		public bool bContainsChannelVariables = false;
		/// <summary>
		/// the variable name which represents the process image of this element in the plc
		/// </summary>
		public string stVariableName = string.Empty;
		/// <summary>
		/// flag for the automatic generation of plc variables
		/// </summary>
		public bool bMapToExistingVariable = false;
		/// <summary>
		/// list of subelements for this element
		/// </summary>
		public SubElementsList SubElements = null;
	}

	/// <summary>
	/// class describing one element containing the index, subindex and bitsize and additional channel information
	/// </summary>
	public class ExtendedIOChannelDescription : IOChannelDescription
	{
		/// <summary>
		/// length of the element
		/// </summary>
		public uint uiBitSize = 0;
	}

	/// <summary>
	/// A class containing a list of 16 bit elements as a module in a station
	/// </summary>
	public class IOChannelModuleDescription
	{
		/// <summary>
		/// list of inputs
		/// </summary>
		public List<ExtendedIOChannelDescription> lInputs = new List<ExtendedIOChannelDescription>();
		/// <summary>
		/// list of outputs
		/// </summary>
		public List<ExtendedIOChannelDescription> lOutputs = new List<ExtendedIOChannelDescription>();
	}

	/// <summary>
	/// class containing the description of a subelement
	/// </summary>
	public class SubElementsDescription
	{
		/// <summary>
		/// name of the subelement
		/// </summary>
		public string stName = string.Empty;
		/// <summary>
		/// the description of the I/O channel
		/// </summary>
		public string stDescription = string.Empty;
		/// <summary>
		/// the variable name which represents the process image of this element in the plc
		/// </summary>
		public string stVariableName = string.Empty;
		/// <summary>
		/// datatype of subElement
		/// </summary>
		public string stDatatype = string.Empty;
		/// <summary>
		/// flag for the automatic generation of plc variables
		/// </summary>
		public bool bMapToExistingVariable = false;
	}

	/// <summary>
	/// class containing a list of subElements in an element
	/// </summary>
	public class SubElementsList
	{
		private List<SubElementsDescription> aSubElements = new List<SubElementsDescription>();
		/// <summary>
		/// Counts non-null slots only, not the list length. The padding nulls added by
		/// SetSubElement are not counted.
		/// </summary>
		private int iCounter = 0;
		/// <summary>
		/// return the subelement on the specified index
		/// </summary>
		public SubElementsDescription GetSubElement(Int32 index)
		{
			if (aSubElements.Count > index)
				return aSubElements[index];
			else
				return null;
		}

		/// <summary>
		/// set the subelement on the specified index
		/// </summary>
		public void SetSubElement(Int32 index, SubElementsDescription SubElement)
		{
			if (aSubElements.Count <= index)
			{
				// Growing the list pads it with nulls up to the index. For example, setting index
				// 3 on an empty list makes 4 slots, 3 of them null, with a count of 1.
				for (int iPos = aSubElements.Count; iPos <= index; iPos++)
				{
					aSubElements.Insert(iPos, null);
				}
			}

			// The counter changes only when a slot goes from null to non-null or back, so
			// replacing one element with another keeps it.
			if ((aSubElements[index] == null) && (SubElement != null))
				iCounter++;
			else if ((aSubElements[index] != null) && (SubElement == null))
				iCounter--;

			aSubElements[index] = SubElement;
		}

		/// <summary>
		/// return flag, if this list has at minimum one entry
		/// </summary>
		public bool HasElements
		{
			get
			{
				return iCounter > 0;
			}
		}

		/// <summary>
		/// return number of entries in this list
		/// </summary>
		public int ElementCount
		{
			get
			{
				return iCounter;
			}

		}
	}




	/// <summary>
	/// this is a complete pdo object with all required information about sending device, cobid and its mappings
	/// </summary>
	public class PDO
	{
		/// <summary>
		/// pdo function object; if null: mapped to master
		/// </summary>
		public PDOData pdodata = null;

		/// <summary>
		/// the generic cobid; its what is stored in the parameterset of the remote device;
		/// node id is stored in the remote device
		/// PDO index is stored in the 25th to 32nd bit of the index
		/// </summary>
		public string stGenericCobID = null;

		public string stEDSCOBIDDefault = null;
		/// <summary>
		/// the index of the memory pos containing the pdo
		/// </summary>
		public uint uiPDOIndex = 0;

		/// <summary>
		/// (True) if the pdo callback may not change the cobid, may be read only - not used yet
		/// </summary>
		public bool bReadOnly = false;

		/// <summary>
		/// (False) if the pdo callback may not change the mapping, may be read only - not used yes
		/// </summary>
		public bool bMappingReadOnly = false;

		/// <summary>
		/// the I/O subitems mapped on the pdo
		/// </summary>
		public List<PDOMapping> pdomapping = new List<PDOMapping>();

		/// <summary>
		/// the remote device descriptive name
		/// </summary>
		public string stDeviceName = null;

		/// <summary>
		/// node id of the device containing the rpdo
		/// </summary>
		public ushort usNodeId = 0;

		/// <summary>
		/// suggested cobids; used only for user information
		/// </summary>
		public uint uiSuggestedCobID = 0;

		/// <summary>
		/// number of mapped items
		/// </summary>
		public uint uiNumberOfPdoMapping
		{
			get
			{
				uint uiCount = 0;
				// A null mapping list counts as 0 items.
				if (pdomapping != null)
				{
					uiCount = (uint)pdomapping.Count;
				}
				return uiCount;
			}
		}
		/// <summary>
		/// a compare operator for using Sort function
		/// </summary>
		/// <param name="pdo1">first operand</param>
		/// <param name="pdo2">second operand</param>
		/// <returns>negative value for the list item sequence change</returns>
		public static int CompareByPDOIndex(PDO pdo1, PDO pdo2)
		{
			// A null on either side compares as equal, so nulls get no defined place in a sort.
			if ((pdo1 == null) || (pdo2 == null))
				return 0;

			return pdo1.uiPDOIndex.CompareTo(pdo2.uiPDOIndex);
		}

		/// <summary>
		/// get the bit length of this pdo
		/// </summary>
		public uint PDOBitLength
		{
			get
			{
				uint uiLength = 0;
				if (pdomapping != null && pdomapping.Count > 0)
				{
					foreach (PDOMapping Pdo in pdomapping)
					{
						uiLength += Pdo.uiLength;
					}
				}
				return uiLength;
			}
		}

		/// <summary>
		/// get the length of this pdo in byte aligned values
		/// will return the length in bytes like it will be stored in state:
		///		all parts will be aligned byte wise
		///		e.g. 8 bit + 9 bit = 3 bytes, 7 bit + 1 bit = 1 byte
		/// </summary>
		public uint PDOLength
		{
			get
			{
				uint uiLength = PDOBitLength;
				// Partial bytes round up, so 1 to 8 bits give 1 byte and 0 bits give 0.
				if (uiLength % 8 != 0)
				{
					uiLength = uiLength / 8 + 1;
				}
				else
				{
					uiLength = uiLength / 8;
				}
				return uiLength;
			}
		}

		/// <summary>
		/// pdo type can be tpdo or rpdo
		/// </summary>
		public PDOType Type
		{
			get
			{
				// The default index 0 counts as RPDO.
				if (uiPDOIndex >= 0x00001800)
					return PDOType.TPDO;
				else
					return PDOType.RPDO;
			}
		}
	} // pdo class
}
