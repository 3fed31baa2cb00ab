using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Windows.Forms;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Ethercat.EtherCATInfoClass;
using PELTELOR.ElreVia.Ethercat.EtherCATModuleClass;
using PELTELOR.ElreVia.Ethercat.Controls;
using PELTELOR.ElreVia.ApplicationObject;

namespace PELTELOR.ElreVia.Ethercat
{
	/// <summary>
	/// Class containing information from a ECXCC file
	/// </summary>
	public class ETCXmlDevice
	{
		/// <summary>
		/// Device Description
		/// </summary>
		public EtherCATInfoDescriptionsDevice Device;

		/// <summary>
		/// Vendor
		/// </summary>
		public EtherCATInfoVendor Vendor;

		/// <summary>
		/// Filename of the ECXtra file
		/// </summary>
		public string sFileName = string.Empty;
	}

	/// <summary>
	/// Helper class for Modules
	/// </summary>
	public class ETCModule
	{
		/// <summary>
		/// Vendor of module
		/// </summary>
		public EtherCATModuleVendor Vendor;

		/// <summary>
		/// Module element
		/// </summary>
		public ModuleType Module;

		/// <summary>
		/// Indicates, if module should be visualized
		/// </summary>
		public bool bHide;

		/// <summary>
		/// Returns a unique string for the module
		/// </summary>
		/// <returns></returns>
		public string GetDeviceIdString()
		{
            // Builds "<vendor hex>_<module ident padded to 8>_<class>_<value>", or "<vendor
            // hex>_<ident>_0" when hidden. For example, vendor 2, ident "1A", class "AI", value
            // "3" gives "2_0000001A_AI_3".
            StringBuilder sbID = new StringBuilder();
            int iTemp = 0;
            XMLFileHelper.GetHexValue(Vendor.Id, out iTemp);
            // "X" gives uppercase hex with no prefix or padding, so vendor 0x2 becomes "2" while
            // the module ident is padded.
            sbID.Append(iTemp.ToString("X")); // vendor ID
            sbID.Append("_");
            string stModuleIdent = EthercatDeviceDescriptionConverter.GetStringValueHex(Module.Type.ModuleIdent);  // module Ident
            // PadLeft only pads and never truncates, so an ident longer than 8 characters widens
            // this field.
            stModuleIdent = stModuleIdent.PadLeft(8, '0');
            sbID.Append(stModuleIdent);
            sbID.Append("_");
            // Hidden modules drop class and value, so two hidden modules with the same vendor and
            // ident get the same id.
            if (bHide)
            {
                sbID.Append("0");
            }
            else
            {
                stModuleIdent = Module.Type.ModuleClass;  // module class
                sbID.Append(stModuleIdent);
                sbID.Append("_");
                stModuleIdent = Module.Type.Value;  // numerical module value
                sbID.Append(stModuleIdent);
            }
            return sbID.ToString();
		}

		/// <summary>
		/// Filename of the ETC file
		/// </summary>
		public string sFileName = string.Empty;
	}

	/// <summary>
	/// Holds what is read for one device: identity, sync managers, FMMUs, process data, mailbox,
	/// distributed clock settings, watchdog, slots and timeouts.
	/// </summary>
	public class ETCDevice
	{
		/// <summary>
		/// Instance Name of device
		/// </summary>
		public string sInstanceName = string.Empty;

		/// <summary>
		/// Type
		/// </summary>
		public string sID;

		/// <summary>
		/// Vendor Name
		/// </summary>
		public string sVendorName;

		/// <summary>
		/// Name (Text)
		/// </summary>
		public string sName;

		/// <summary>
		/// Name (Type Attribute)
		/// </summary>
		public string sfullName;

		/// <summary>
		/// PhysAddr
		/// </summary>
		public string sdevicePhys;

		/// <summary>
		/// Is visible
		/// </summary>
		public bool bInvisible;

		/// <summary>
		/// Logical product Code
		/// </summary>
		public string sProductCode;

        /// <summary>
        /// Should the product code be checked during startup
        /// </summary>
        public bool bCheckProductCode;
	
		/// <summary>
		/// Logical ProductRevision
		/// </summary>
		public string sProductRevision;

		/// <summary>
		/// Logical ProductRevisionNo
		/// </summary>
		public string sProductRevisionNo;

		/// <summary>
		/// Logical Serial No
		/// </summary>
		public string sSerialNo;

		/// <summary>
		/// TC Special: SM Class
		/// </summary>
		public string sTcSmClass;

		/// <summary>
		/// TC Special: Config Mode SafeOp
		/// </summary>
		public string sTcCfgModeSafeOp;

		/// <summary>
		/// Number of Fmmu
		/// </summary>
		public int nNumberofFMMUs;

		/// <summary>
		/// Number of Sync Managers
		/// </summary>
		public int nNumberofSYNCMs;

		/// <summary>
		/// Number of Rx PDOs
		/// </summary>
		public int nNumberofRxPDOs;

		/// <summary>
		/// Number of Tx PDOs
		/// </summary>
		public int nNumberofTxPDOs;

		/// <summary>
		/// SM
		/// </summary>
		public ArrayList sm = new ArrayList();

		/// <summary>
		/// FMMU
		/// </summary>
		public ArrayList fmmu = new ArrayList();

		/// <summary>
		/// RxPDO
		/// </summary>
		public ArrayList rxpdo = new ArrayList();

		/// <summary>
		/// TxPDO
		/// </summary>
		public ArrayList txpdo = new ArrayList();

		/// <summary>
		/// Mailbox
		/// </summary>
		public ArrayList mlbx = new ArrayList();

		/// <summary>
		/// Distributed Clocks
		/// </summary>
		public ArrayList dc = new ArrayList();

		/// <summary>
		/// Watchdogs
		/// </summary>
		public ArrayList watchdog = new ArrayList();

		/// <summary>
		/// Default output bitsize
		/// </summary>
		public UInt32 uidefaultOutputBitsize;

		/// <summary>
		/// Default input bitsize
		/// </summary>
		public UInt32 uidefaultInputBitsize;

		/// <summary>
		/// Default output description
		/// </summary>
		public string sdefaultOutputDesc;

        /// <summary>
        /// Output Type
        /// </summary>
        public string sOutpType;
		/// <summary>
		/// Default input description
		/// </summary>
		public string sdefaultInputputDesc;

		/// <summary>
		/// Filename
		/// </summary>
		public string sFileName;

		/// <summary>
		/// Mailbox state
		/// </summary>
		public bool bhasMailboxState;

		/// <summary>
		/// Mailbox state entries
		/// </summary>
		public UInt32 uiMlbxEntries;

        /// <summary>
        /// Hide in a selector
        /// </summary>
        public bool bHide = false;

        /// <summary>
        /// Infos to device
        /// </summary>
        public EtherCATInfoDescriptionsDevice descriptionDevice;

        /// <summary>
        /// Infos to module
        /// </summary>
        public EtherCATInfoDescriptionsModule descriptionModule;

        /// <summary>
        /// device infos
        /// </summary>
        public EtherCATInfoClass.EtherCATInfo ethercatInfo;

		/// <summary>
		/// Preop timeout value
		/// </summary>
		public UInt32 uiPreOpTimeout = 3000;

		/// <summary>
		/// SafeOp timeout value
		/// </summary>
		public UInt32 uiSafeOpTimeout = 10000;

		/// <summary>
		/// Mailbox timeout value
		/// </summary>
		public UInt32 uiMailboxTimeout = 1000;

		/// <summary>
		/// Back To Init timeout value
		/// </summary>
		public UInt32 uiBackToInitTimeout = 5000;

		/// <summary>
		/// Back To SafeOp timeout value
		/// </summary>
		public UInt32 uiBackToSafeopTimeout = 200;

		/// <summary>
		/// SlotModule identifications
		/// </summary>
		public List<ETCSlot> liSlotInfo = new List<ETCSlot>();

		/// <summary>
		/// List of Modul groups
		/// </summary>
		public List<ETCModulePdoGroup> liModulePdoGroup = new List<ETCModulePdoGroup>();

		/// <summary>
		/// List of sid-references for file infos
		/// </summary>
		public List<string> liInfoReferences = new List<string>();

		/// <summary>
		/// Name of the object dictionary, if it is stored in a separate file
		/// </summary>
		public string stDictionaryFile = string.Empty;

		/// <summary>
		/// List of safety module ids (if device supports safety modules)
		/// </summary>
		public List<ModuleType> liSafetyModuleIds = new List<ModuleType>();

		/// <summary>
		/// List of safety module descriptions (if device supports safety modules)
		/// </summary>
		public List<EtherCATInfoDescriptionsModule> liSafetyModule = new List<EtherCATInfoDescriptionsModule>();

        /// <summary>
        /// These flags start false and are set only by code outside this class (a clone copies them).
        /// </summary>
        public bool bIsSafety;
        public bool bUseLrdLwr;
        public bool bAssignToPDI;
        public bool bSupportsSafeCRC;
        public bool bNoProductCheck;

        /// <summary>
        /// Contructor
        /// </summary>
        public ETCDevice()
		{
			// With these defaults GetDeviceIdString still works before parsing and returns
			// "unknown_0000000000000000".
			sID = "unknown";
			sVendorName = "unknown";
			sName = "unknown";
			sProductCode = "0";
			sProductRevisionNo = "0";
		}

        /// <summary>
        /// Returns a unique string for the device
        /// </summary>
        /// <returns></returns>
        public string GetDeviceIdString()
        {
            // Format is sID, "_", product code padded to 8, then revision padded to 8 with no
            // separator. For example, sID "2", code "1A2B", revision "10000" gives
            // "2_00001A2B00010000". Longer values are not cut, so the boundary between code and
            // revision shifts.
            StringBuilder sbID = new StringBuilder();
            sbID.Append(sID); // vendor ID
            sbID.Append("_");
            string stTemp = sProductCode.PadLeft(8, '0');  // module Ident
            sbID.Append(stTemp);
            stTemp = sProductRevisionNo.PadLeft(8, '0');  // Revision
            sbID.Append(stTemp);
            return sbID.ToString();
        }

        /// <summary>
        /// Converts the productrevision into the device version
        /// </summary>
        /// <returns></returns>
        public string GetDeviceVersionString()
        {
            // The revision is padded to eight digits as in GetDeviceIdString, then the characters
            // at index 2 and 3 are removed, so "12345678" becomes "125678" and "0" "000000".
            StringBuilder deviceVersion = new StringBuilder();
            deviceVersion.Append(sProductRevisionNo.PadLeft(8, '0'));
            deviceVersion.Remove(2, 2);
            return deviceVersion.ToString();
        }

		/// <summary>
		/// Clone constructor
		/// </summary>
		/// <param name="original">Device to be cloned</param>
		public ETCDevice(ETCDevice original)
		{
			// This copy is shallow. The ArrayLists, lists, arrays and info objects are shared by
			// reference, so changing sm, pdo, mailbox, slot, safety or EEPROM contents through the
			// clone also changes the original.
			sID = original.sID;
			sVendorName = original.sVendorName;
			sName = original.sName;
			sInstanceName = original.sInstanceName;
			sfullName = original.sfullName;
			sdevicePhys = original.sdevicePhys;
			bInvisible = original.bInvisible;
			sm = original.sm;
			fmmu = original.fmmu;
			rxpdo = original.rxpdo;
			txpdo = original.txpdo;
			mlbx = original.mlbx;
			dc = original.dc;
			sProductCode = original.sProductCode;
			bCheckProductCode = original.bCheckProductCode;
			sProductRevision = original.sProductRevision;
			sProductRevisionNo = original.sProductRevisionNo;
			sSerialNo = original.sSerialNo;
			sTcSmClass = original.sTcSmClass;
			sTcCfgModeSafeOp = original.sTcCfgModeSafeOp;
			nNumberofFMMUs = original.nNumberofFMMUs;
			nNumberofSYNCMs = original.nNumberofSYNCMs;
			nNumberofRxPDOs = original.nNumberofRxPDOs;
			nNumberofTxPDOs = original.nNumberofTxPDOs;
			uidefaultInputBitsize = original.uidefaultInputBitsize;
			uidefaultOutputBitsize = original.uidefaultOutputBitsize;
			sdefaultInputputDesc = original.sdefaultInputputDesc;
			sdefaultOutputDesc = original.sdefaultOutputDesc;
            sOutpType = original.sOutpType;
			sFileName = original.sFileName;
			bhasMailboxState = original.bhasMailboxState;
			uiMlbxEntries = original.uiMlbxEntries;
			watchdog = original.watchdog;
			bHide = original.bHide;
            bNoProductCheck = original.bNoProductCheck;

			// These lists are taken over only when they are non-empty. Otherwise the clone keeps
			// its own new empty list, so adding to it does not touch the original.
			if (original.liInfoReferences != null && original.liInfoReferences.Count > 0)
			{
				liInfoReferences = original.liInfoReferences;
			}

			if (original.liSlotInfo != null && original.liSlotInfo.Count > 0)
			{
				liSlotInfo = original.liSlotInfo;
			}

			if (original.liModulePdoGroup != null && original.liModulePdoGroup.Count > 0)
			{
				liModulePdoGroup = original.liModulePdoGroup;
			}

			stDictionaryFile = original.stDictionaryFile;
			ethercatInfo = original.ethercatInfo;
			descriptionDevice = original.descriptionDevice;
            bSupportsSafeCRC = original.bSupportsSafeCRC;
			descriptionModule = original.descriptionModule;
			uiPreOpTimeout = original.uiPreOpTimeout;
			uiSafeOpTimeout = original.uiSafeOpTimeout;
			uiMailboxTimeout = original.uiMailboxTimeout;
			uiBackToInitTimeout = original.uiBackToInitTimeout;
			uiBackToSafeopTimeout = original.uiBackToSafeopTimeout;
			liSafetyModuleIds = original.liSafetyModuleIds;
			liSafetyModule = original.liSafetyModule;
			bIsSafety = original.bIsSafety;
			bUseLrdLwr = original.bUseLrdLwr;
			bAssignToPDI = original.bAssignToPDI;
			uiEepromConfigData = original.uiEepromConfigData;
			uiEepromBootstrap = original.uiEepromBootstrap;
			uiEepromByteSize = original.uiEepromByteSize;
		}

		/// <summary>
		/// Gets a copy of this device
		/// </summary>
		public ETCDevice Clone()
		{
			// Returns a shallow copy (see the clone constructor), not an independent device.
			ETCDevice ecxDevClone = new ETCDevice(this);

			return ecxDevClone;
		}

        /// <summary>
        /// EEPROM boot configuration
        /// </summary>
        public byte[] uiEepromConfigData;
        /// <summary>
        /// EEPROM bootstrap configuration
        /// </summary>
        public byte[] uiEepromBootstrap;
        /// <summary>
        /// EEPROM bytesize
        /// </summary>
        public uint uiEepromByteSize = 0;
    }

	/// <summary>
	/// Special class for logical devices
	/// </summary>
	public class ETCLogicalDevice : ETCDevice
	{
		/// <summary>
		/// The safety module assigned to this logical device
		/// </summary>
		public EtherCATInfoDescriptionsModule SafetyModule;

		/// <summary>
		/// Clone constructor
		/// </summary>
		/// <param name="original">Device to be cloned</param>
		/// <param name="module">Module to be set in this clone</param>
		public ETCLogicalDevice(ETCDevice original,EtherCATInfoDescriptionsModule module)
			: base(original)
		{
			// Shares all base data with the original in the same shallow way. Only the safety
			// module is specific to this instance.
			SafetyModule = module;
		}
	}

    /// <summary>
    /// Helper class for module classes
    /// </summary>
    public class ETCModuleClass
    {
        /// <summary>
        /// Standard class value
        /// </summary>
        public string stClass = string.Empty;
        /// <summary>
        /// All names of the specified indent in different languages
        /// </summary>
        public List<EtherCATInfoClass.NameType> liNames = new List<EtherCATInfoClass.NameType>();
    }

	/// <summary>
	/// Helper class for module identifications in slots
	/// </summary>
	public class ETCSlot
	{
		/// <summary>
		/// Min instances in slot
		/// </summary>
		public UInt32 uiMinInstances;
		
		/// <summary>
		/// Max instances in slot
		/// </summary>
        public UInt32 uiMaxInstances;

		/// <summary>
		/// Has default module
		/// </summary>
        public bool bHasDefault;

		/// <summary>
		/// Default module identification
		/// </summary>
        public int iDefaultModuleIndent;

		/// <summary>
		/// Default module
		/// </summary>
        public ETCModule defaultModule;

		/// <summary>
		/// Specified Module classes
		/// </summary>
        public List<ETCModuleClass> liClasses = new List<ETCModuleClass>();

		/// <summary>
		/// List of module indents for the specified module
		/// </summary>
        public List<string> liModuleIdent = new List<string>();

        /// <summary>
        /// Should slots be used?
        /// </summary>
        public bool bUseSlots;
    }

	/// <summary>
	/// Helper class to store Pdo groups of modules
	/// </summary>
	public class ETCModulePdoGroup
	{
		/// <summary>
		/// Alignment of module
		/// </summary>
		public string stAlignment;

		/// <summary>
		/// List of Rx-Pdos
		/// </summary>
		public string stRxPdo;

		/// <summary>
		/// List of Tx-Pdos
		/// </summary>
		public string stTxPdo;
	}

	/// <summary>
	/// Additional information for SMs (Sync Managers)
	/// </summary>
	public class ETCSM
	{
		/// <summary>
		/// remote minimum buffer size
		/// </summary>
		public string sMinSize;
		
		/// <summary>
		/// remote maximum buffer size
		/// </summary>
		public string sMaxSize;

		/// <summary>
		/// default buffer size which is used for standard process data mappings
		/// </summary>
		public string sDefaultSize;

		/// <summary>
		/// start address of the SM
		/// </summary>
		public string sStartAddress;

		/// <summary>
		/// control byte as defined in ISO/IEC 8802-3
		/// </summary>
		public string sControlByte;

		/// <summary>
		/// sync manager enable
		/// 1: Enabled - SM is enabled
		/// 0: Disabled - SM is disabled
		/// </summary>
		public string sEnable;

		/// <summary>
		/// Indicates, if SM is virtual
		/// </summary>
		public string sVirtual;

		public string sType;

		public short wPhysStartAdr;
		public uint uiLength;
		public byte byFlagTypeDir;
		public byte byFlagEvent;
		public byte byFlagCtrl;
		public byte byreserved;
	}

	/// <summary>
	/// Structure to keep fmmu informations
	/// </summary>
	public class ETCFMMU
	{
		/// <summary>
		/// Indicates, fmmu should only be operational
		/// </summary>
		public string sOpOnly;

		/// <summary>
		/// Type of fmmu
		/// </summary>
		public string sType;

		/// <summary>
		/// SM
		/// </summary>
		public string sSm;

		/// <summary>
		/// SU
		/// </summary>
		public string sSu;

		public UInt32 dwGlobStartAdr;
		public UInt32 uiLength;
		public byte byStartBit;
		public byte byEndBit;
		public UInt32 uiPhysStartAdr;
		public byte byLogicalStartBit;
		public byte byAccess;
		public UInt32 dwFlags;
	}

	/// <summary>
	/// Structure to hold pdo entries
	/// </summary>
	public class XMLPDOENTRY
	{
		/// <summary>
		/// Entry index
		/// </summary>
		public string sIndex;

		/// <summary>
		/// Subindex
		/// </summary>
		public string sSubIndex;

		/// <summary>
		/// Entry size
		/// </summary>
		public string sSize;

		/// <summary>
		/// Entry
		/// </summary>
		public string sOffs;

		/// <summary>
		/// Entry name
		/// </summary>
		public string sName;

		/// <summary>
		/// Entry data type
		/// </summary>
		public string sDataType;

		/// <summary>
		/// Default value
		/// </summary>
		public string sDefault;

		/// <summary>
		/// Comment
		/// </summary>
		public string sComment;

		/// <summary>
		/// Sync unit
		/// </summary>
		public string sSU;

		/// <summary>
		/// Indent, if entry depends on slot
		/// </summary>
		public bool bDependOnSlot;

		/// <summary>
		/// Indent, if entry depends on slot group
		/// </summary>
		public bool bDependOnSlotGroup;

		/// <summary>
		/// Clones an entity
		/// </summary>
		/// <param name="original">Entity that will be cloned</param>
		public void Clone(XMLPDOENTRY original)
		{
			// Every field is a string or a bool, so the copy shares nothing mutable with the
			// original.
			sIndex = original.sIndex;
			sSubIndex = original.sSubIndex;
			sSize = original.sSize;
			sOffs = original.sOffs;
			sName = original.sName;
			sDataType = original.sDataType;
			sDefault = original.sDefault;
			sComment = original.sComment;
			sSU = original.sSU;
			bDependOnSlot = original.bDependOnSlot;
			bDependOnSlotGroup = original.bDependOnSlotGroup;
		}
	}

	/// <summary>
	/// Helper: AddProperties Data
	/// </summary>
	public class RXTXPDO
	{
		/// <summary>
		/// Pdo count
		/// </summary>
		public int iPdoCount;

		/// <summary>
		/// Pdo Entry count
		/// </summary>
		public int iPdoEntryCount;

		/// <summary>
		/// Exclude Pdo count
		/// </summary>
		public int iExcludeCount;

		/// <summary>
		/// Type of Pdo (Rx, Tx)
		/// </summary>
		public PDOTYPE Type;

		/// <summary>
		/// Pdo index
		/// </summary>
		public UInt32 uiIndex;

		/// <summary>
		/// Pdo name
		/// </summary>
		public string sName;

		/// <summary>
		/// Indicates, if the Pdo is fixed
		/// </summary>
		public bool bFixed;

		// if bFixed=false the pdo might be removed by user

		/// <summary>
		/// Indicates, if the Pdo is mandatory
		/// </summary>
		public bool bMandatory;
		// mandatory pdos are always part of the process image, if the corresponding 
		//SM can be mapped

		/// <summary>
		/// Indicates, if Pdo should include virtual Sm
		/// </summary>
		public bool bVirtual; // virtual sm should be included in the process image


		/// <summary>
		/// List of excluded Pdos
		/// </summary>
		public string[] Exclude;

		/// <summary>
		/// List of Pdo Entries
		/// </summary>
		public XMLPDOENTRY[] Entry;

		// association of pdo to sm
		// the sm has to be matched during sm find(i) operation
		/// <summary>
		/// Pdo Sm
		/// </summary>
		public int iSm = -1;

		/// <summary>
		/// SU
		/// </summary>
		public int iSu;

		/// <summary>
		/// Indent, if pdo depends on slot
		/// </summary>
		public bool bDependOnSlot;

        /// <summary>
        /// Indent, if pdo depends on slot group
        /// </summary>
        public bool bDependOnSlotGroup;

        /// <summary>
		/// Clone
		/// </summary>
		/// <param name="original">Object to be cloned</param>
		public void Clone(RXTXPDO original)
        {
            // Entries and excludes are copied into new arrays, unlike ETCDevice's shallow copy, so
            // editing the clone's PDO entries leaves the original unchanged.
            iPdoCount = original.iPdoCount;
            iPdoEntryCount = original.iPdoEntryCount;
            iExcludeCount = original.iExcludeCount;
            Type = original.Type;
            uiIndex = original.uiIndex;
            sName = original.sName;
            // When the original's array is null, this object's current array is kept, not cleared.
            // Cloning into a used instance can therefore keep stale entries.
            if (original.Entry != null)
            {
                Entry = new XMLPDOENTRY[original.Entry.Length];
                for (int idx = 0; idx < original.Entry.Length; idx++ )
                {
                    // A new XMLPDOENTRY is created for each slot, because Clone fills an existing
                    // instance and does not allocate one.
                    Entry[idx] = new XMLPDOENTRY();
                    Entry[idx].Clone(original.Entry[idx]);
                }
            }
            if (original.Exclude != null)
            {
                Exclude = new string[original.Exclude.Length];
                for (int idx = 0; idx < original.Exclude.Length; idx++)
                {
                    Exclude[idx] = original.Exclude[idx];
                }
            }
            bFixed = original.bFixed;
            bMandatory = original.bMandatory;
            bVirtual = original.bVirtual;
            // -1, the initial value, means no sync manager has been matched yet, and it is carried
            // over as is.
            iSm = original.iSm;
            iSu = original.iSu;
            bDependOnSlot = original.bDependOnSlot;
            bDependOnSlotGroup = original.bDependOnSlotGroup;
		}
	}

	/// <summary>
	/// Structure to hold mailbox informations
	/// </summary>
	public class MLBX
	{
		public string sDS402Channels;
		public string sSdoInfo;
		public string sPdoAssign;
		public string sPdoConfig;

        public XMLCOEINITCMDS[] CoeInitcomand;
        public SOEINITCMDS[] SoeInitcomand;
		public EOEINITCMDS[] EoeInitcomand;
		/// <summary>
		/// EDS File
		/// </summary>
		public string stEDSFile; 

		public string  sCompleteAccess;

		/// <summary>
		/// Indicates Sercos over ethercat
		/// </summary>
		public bool bIsSoE;

		/// <summary>
		/// Indicates Can over Ethercat
		/// </summary>
		public bool bIsCoE;
    }

	/// <summary>
	/// Helper class for Coe init commands
	/// </summary>
	public class COEINITCMDS
	{
		/// <summary>
		/// State transition I = PI,A = AS,S= SP,O = SO
		/// </summary>
		public string sTransition;

		/// <summary>
		/// IndexD
		/// </summary>
		public UInt32 uiIndex;

		/// <summary>
		/// ubSub-Index
		/// </summary>
		public UInt16 usSubIndex;

		/// <summary>
		/// SMOffs
		/// </summary>
		public UInt32 uiOffs;

		/// <summary>
		/// Data
		/// </summary>
		public string sData;

		/// <summary>
		/// Comment
		/// </summary>
		public string sComment;
	}

	/// <summary>
	/// Helper class for Coe InitCommands store in XML
	/// </summary>
	public class XMLCOEINITCMDS
	{  
		/// <summary>
		/// State
		/// </summary>
		public string sTransition = "PS";

		/// <summary>
		/// Index
		/// </summary>
		public string sIndex;

		/// <summary>
		/// SubIndex
		/// </summary>
		public string sSubIndex;

		/// <summary>
		/// SMOffs
		/// </summary>
		public string sOffs;

		/// <summary>
		/// Data
		/// </summary>
		public string sData;

		/// <summary>
		/// Comment
		/// </summary>
		public string sComment;

		/// <summary>
		/// Indicates complete access to an index
		/// </summary>
		public bool bCompleteAccess;
	}

	/// <summary>
	/// Helper class for Soe InitCommands
	/// </summary>
	public class SOEINITCMDS
	{
		/// <summary>
		/// State
		/// </summary>
		public string sTransition = "PS";

		/// <summary>
		/// IDN
		/// </summary>
		public string sIDN;

		/// <summary>
		/// Data
		/// </summary>
		public string sData;

		/// <summary>
		/// Comment
		/// </summary>
		public string sComment;

		/// <summary>
		/// Channel number
		/// </summary>
		public int iChn;
	}

	/// <summary>
	/// Helper class for Eoe InitCommands
	/// </summary>
	public class EOEINITCMDS
	{
		/// <summary>
		/// State
		/// </summary>
		public string sTransition;

		/// <summary>
		/// Data
		/// </summary>
		public string sData;

		/// <summary>
		/// Comment
		/// </summary>
		public string sComment;
	}

	/// <summary>
	/// Opmode
	/// </summary>
	public class DCOPMODE
	{
		/// <summary>
		/// Name
		/// </summary>
		public string sName;

		/// <summary>
		/// Description
		/// </summary>
		public string sDesc;

		/// <summary>
		/// Assigns Activate
		/// </summary>
		public string sAssignActivate;

		/// <summary>
		/// SYNC0 cycle time
		/// </summary>
		public string sCycleTSync0;

		/// <summary>
		/// SYNC0 shift time
		/// </summary>
		public string sShiftTSync0;

		/// <summary>
		/// SYNC1 cycle time
		/// </summary>
		public string sCycleTSync1;

		/// <summary>
		/// SYNC1 shift time
		/// </summary>
		public string sShiftTSync1;
	}

	/// <summary>
	/// Implements watchdog
	/// </summary>
	public class WATCHDOG
	{
		/// <summary>
		/// Register 0400
		/// </summary>
		public string stReg0400;

		/// <summary>
		/// Register 0410
		/// </summary>
		public string stReg0410;

		/// <summary>
		/// Register 0420
		/// </summary>
		public string stReg0420;
	}

	/// <summary>
	/// Helpe class for module type id's
	/// </summary>
	internal abstract class ModuleTypeIds
	{
		/// <summary>
		/// Equivalence to runtime TID_EtMaster in stationtype.h
		/// </summary>
		public static readonly int EthMaster = 64;

		/// <summary>
		/// Equivalence to runtime TID_EtSlave in stationtype.h
		/// </summary>
		public static readonly int EthSlave = 65;

		/// <summary>
		/// Equivalence to runtime TID_EtExplicit in stationtype.h
		/// </summary>
		public static readonly int EthExplicit = 67;

		/// <summary>
		/// Equivalence to runtime TID_CxDevice in stationtype.h
		/// </summary>
		public static readonly int PciMaster = 256;

		/// <summary>
		/// Equivalence to runtime TID_CxSlave in stationtype.h
		/// </summary>
		public static readonly int PciSlave = 257;
	}
}
