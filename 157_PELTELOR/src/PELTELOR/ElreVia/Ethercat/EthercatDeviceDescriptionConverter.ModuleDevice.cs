/*
 * Builds a device description for a single EtherCAT module and writes it to a stream.
 * CreateModuleDevice reads the module's XML-derived data (names, vendor, identity, PDOs and CoE
 * init commands) and feeds it step by step into one builder from CreateBuilder. That builder is
 * the shared state: the device, connector and parameter sections created early are what later
 * steps attach string refs, value types and parameters to. PDO and SDO structures are handed to
 * CreatePdoStructs, FillPdoStructs and CreateSdoStructs of this partial class, and
 * BuildDeviceDescription is called once at the end.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder;
using PELTELOR.ElreVia.DeviceScan;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Ethercat
{
	#region EthercatSlaveConverter
	/// <summary>
	/// Device Description Converter for Ethercat Slaves.
	/// </summary>
	/// <remarks>
	/// The Ethercat Device Description Converter converts Ethercat related
	/// data structures in a device description object.
	/// </remarks>
    public partial class EthercatDeviceDescriptionConverter : IDeviceDescriptionConverter4
	{
		#region Module support CreateModuleDevice

        /// <summary>
        /// Writes the finished description into stream. Nothing reaches the stream until the final
        /// BuildDeviceDescription call; every step before it only accumulates state in the builder.
        /// </summary>
        public void CreateModuleDevice( Stream stream, ETCModule module )
        {
			IBuilder3 builder = CreateBuilder();
			// The string, type and file namespaces are set on the builder before any refs are
			// added to it.
			builder.SetStringsNamespace( PREFIX_LOCAL );
			builder.SetTypesNamespace( PREFIX_LOCAL_TYPES );
			builder.SetFilesNamespace( PREFIX_LOCAL );
			// The import plugin version is recorded only when the builder also implements
			// IBuilder5; otherwise this step is skipped without error.
			if( builder is IBuilder5 )
			{
				(builder as IBuilder5).SetImportPluginVersion( EthercatImportVersion );
			}

			// Identifies the device by the module type constant, the module's own id string and
			// the version "0".
			IBuilderDeviceIdentification deviceIdentification =
				builder.CreateDeviceIdentification(
					ETCConstants.MODULE_TYPE,
					module.GetDeviceIdString(),
					"0" );

			string sAppendModuleClass = module.Module.Type.Value + ", ";
			foreach (EtherCATModuleClass.NameType namet in module.Module.Name)
			{
				if (namet.Value.StartsWith(sAppendModuleClass))
				{
					sAppendModuleClass = string.Empty;
				}
			}

			// Device name		
			IBuilderStringRef refDeviceName = CreateNameType(builder, "devicename", String.Empty, module.Module.Name);
			// Instance name
			IBuilderStringRef refInstanceName = builder.AddStringRef( ETCConstants.LANG_E, "instancename", module.Module.Type.Value );
				
			// Device description
			String sDesc = "EtherCAT Module imported from Slave XML: ";
			// Only the file name is kept, not the directory, e.g. "dir/ModuleFile.xml" becomes
			// "ModuleFile.xml".
			sDesc += System.IO.Path.GetFileName(module.sFileName);
			sDesc += " Device: ";
			// The description text ending in " Device: " is passed to CreateNameType together with
			// the module's names.
			IBuilderStringRef refTypeDesc = CreateNameType(builder, "typedevicedescription", sDesc, module.Module.Name);

			// Vendor and URL
			string strVendor = module.Vendor.Name[0].Value.Replace( " ", "" );
			// Stays null unless the module has a SafetyParaMapping and the icon could be built;
			// CreateDeviceInfo then receives null for the icon.
			IBuilderFileRef refSafetyIconFile = null;
			if ( module.Module.SafetyParaMapping != null )
			{
				string strSafetyFilePath;
				try
				{
					// Any failure while loading or writing the safety icon is swallowed, so the
					// import continues without the icon.
					strSafetyFilePath = this.CreateDeviceIconFile( Core.SystemInstances.Engine.ResourceManager.GetIcon( this.GetType(), "PELTELOR.ElreVia.Ethercat.Safety.Safety.ico" ), "Safety.ico" );
					refSafetyIconFile = this.BuildDeviceIcon( builder, strSafetyFilePath, false,true  );
				}
				catch{}
			}

			// Remove all characters from the vendor name which are not allowed for attribute names
			strVendor = Regex.Replace( strVendor, "[^a-zA-Z0-9]", "a" );
			// The cleaned vendor name is the string ref id, and the unmodified first vendor name
			// is the text. For example, "Acme & Co." loses its spaces to become "Acme&Co.", and
			// the regex then turns it into "AcmeaCoa". Only the first vendor name entry is used.
			IBuilderStringRef refVendor = builder.AddStringRef( ETCConstants.LANG_E, strVendor, module.Vendor.Name[0].Value );
			IBuilderDeviceInfo deviceInfo = builder.CreateDeviceInfo(
				refDeviceName,
				refTypeDesc,
				refVendor,
                "",
				null,
				refSafetyIconFile,
				refInstanceName );

			// module.bHide is passed as the first argument of CreateDevice2, ahead of the
			// identification and info built above.
			IBuilderDevice2 slave = builder.CreateDevice2(module.bHide,
				deviceIdentification,
				deviceInfo );

			// A single slot adapter, created with 1 and false, is the adapter the module connector
			// is attached to below.
			IBuilderSlotAdapter scanSlot = slave.CreateSlotAdapter( 1, false );

			IBuilderConnector2 conSlave = null;

			// The provides id is built as INTERFACE_ETHC + "_" + vendor id in hex + "_Module_" +
			// module class or module ident.
			string strProvidesId = INTERFACE_ETHC;

			int iNum = 0;
			XMLFileHelper.GetHexValue(module.Vendor.Id, out iNum);
			// The vendor id is printed in hex. For example, a vendor id parsed as 2 gives
			// "_2_Module_".
			strProvidesId = strProvidesId + "_" + iNum.ToString("X") + "_Module_";

			// A non-empty ModuleClass is preferred. Only when it is null or empty is the module
			// ident appended, and that is printed in decimal: an ident parsed as 0x1A appends
			// "26".
			if (module.Module.Type.ModuleClass != null && module.Module.Type.ModuleClass.Length > 0)
				strProvidesId += module.Module.Type.ModuleClass;
			else
			{
				int intidentValue;
				XMLFileHelper.GetHexValue(module.Module.Type.ModuleIdent, out intidentValue);
				strProvidesId += intidentValue.ToString();
			}

			conSlave = (IBuilderConnector2)slave.AddConnector(
				ETCConstants.MODULE_TYPE,	//required provides id (type of device)  
				strProvidesId,		// must be unique for each connector! If Device is the base of a TreeDevice and has code generation, the eds index (VendorID) and RevisionNo is used ( see DeviceCodeGeneration )
				scanSlot);					//required adapter

			// The connector is set up as a child connector that is not explicit, uses host path -1
			// and has connector id 1.
			conSlave.SetConnectorRole( ConnectorRole.Child );

			// "Explicit" means, the device is only scannable if the device is detected under this connector
			conSlave.SetExplicit( false );
			conSlave.SetHostPath( -1 );	// use default logical slot managment
			conSlave.SetConnectorId( 1 );

			IBuilderStringRef refName = builder.AddStringRef( ETCConstants.LANG_E, "EtherCATModule", "Module" );
			conSlave.SetInterfaceName( refName );

			// Group "General"		
			IBuilderStringRef refGrpName = builder.AddStringRef( ETCConstants.LANG_E, ETCConstants.ETC_PARAMETERSECTION_GENERAL, ETCConstants.ETC_PARAMETERSECTION_GENERAL );
			// The "General" section holds the module ident, the module class and, when present,
			// the PDO group.
			IBuilderParameterSection newSection = conSlave.AddParameterSection( refGrpName );

			// Module ident
			refName = builder.AddStringRef( ETCConstants.LANG_E, ETCConstants.ETC_PARAMETER_MODULEIDENT, ETCConstants.ETC_NAME_MODULEIDENT );
			IBuilderValueType type = builder.CreateValueType( PREFIX_STD_DWORD );
			// The module ident goes through ConvertToIEC and is then converted to text to become
			// the DWORD default.
			type.SetDefaultValue( System.Convert.ToString( ConvertToIEC( module.Module.Type.ModuleIdent ) ) );
			IBuilderParameter paraMdlIdent =
				newSection.AddParameter(
				(int)ETCConstants.ETC_MODULE_MODULEIDENT,
				PREFIX_STD_DWORD,
				refName,
				type );
			paraMdlIdent.SetAttributeOfflineAccess( AccessRight.ReadWrite );
			// The ident is downloaded, unlike the module class below, whose download attribute is
			// set to false.
			paraMdlIdent.SetAttributeDownload( true );

			// Module class
			refName = builder.AddStringRef( ETCConstants.LANG_E, ETCConstants.ETC_PARAMETER_MODULECLASS, ETCConstants.ETC_NAME_MODULECLASS );
			type = builder.CreateValueType( PREFIX_STD_STRING );
			// The class is wrapped in single quotes as a STRING literal. A null ModuleClass yields
			// "''", because C# concatenation treats null as empty.
			type.SetDefaultValue( "'" + module.Module.Type.ModuleClass + "'" );
			IBuilderParameter paraMdlClass =
				newSection.AddParameter(
				(int)ETCConstants.ETC_MODULE_MODULECLASS,
				PREFIX_STD_STRING,
				refName,
				type );
			paraMdlClass.SetAttributeOfflineAccess( AccessRight.ReadWrite );
			paraMdlClass.SetAttributeDownload( false );

			// Module PDO group
            if (module.Module.Type.ModulePdoGroupSpecified)
            {
                // This parameter is only created when ModulePdoGroupSpecified is set; otherwise
                // the description has no PDO group parameter at all rather than a default one.
                refName = builder.AddStringRef(ETCConstants.LANG_E, ETCConstants.ETC_PARAMETER_MODULEPDOGROUP, ETCConstants.ETC_NAME_MODULEPDOGROUP);
                type = builder.CreateValueType(PREFIX_STD_DINT);
                type.SetDefaultValue(System.Convert.ToString(module.Module.Type.ModulePdoGroup));
                IBuilderParameter paraMdlPdoGrp =
                    newSection.AddParameter(
                    (int)ETCConstants.ETC_MODULE_MODULEPDOGROUP,
                    PREFIX_STD_DINT,
                    refName,
                    type);
                paraMdlPdoGrp.SetAttributeOfflineAccess(AccessRight.ReadWrite);
                paraMdlPdoGrp.SetAttributeDownload(true);
            }
			
			// Create structures for PDOs
			CreatePdoStructs( builder );

			// RxPDOs 
			int iEntryIndex = (int) ETCConstants.ETC_RXPDO_ENTRIES;
			// The Rx entries and info entries start at the Rx base indices. These are passed to
			// FillPdoStructs and reset to the Tx bases before the Tx PDOs are filled.
			int iEntryInfoIndex = (int) ETCConstants.ETC_RXPDO_INFOENTRIES;
			
			refName = builder.AddStringRef( ETCConstants.LANG_E, ETCConstants.ETC_PARAMETERSECTION_RX, ETCConstants.ETC_PARAMETERSECTION_RX );
			IBuilderParameterSection newRxSection = conSlave.AddParameterSection( refName );
			
			// RxPdo count
			refName = builder.AddStringRef( ETCConstants.LANG_E, "Parameter_NumberOfRx", "Number of RxPDOs of the Slave" );
			type = builder.CreateValueType( PREFIX_STD_DWORD );
			// The count default is the RxPdo array length, or "0" when the array is null.
			// FillPdoStructs is only called for a non-null array.
			if( module.Module.RxPdo != null )
				type.SetDefaultValue( module.Module.RxPdo.Length.ToString() );
			else
				type.SetDefaultValue("0");
            // The Rx PDO count parameter is downloaded, is not functional, has an empty custom
            // type and uses its own name as its description.
            IBuilderParameter paraRxPdoCount = newRxSection.AddParameter( (int)ETCConstants.ETC_NORXPDO, PREFIX_STD_DWORD, refName, type );
            
			paraRxPdoCount.SetAttributeDownload( true );
			paraRxPdoCount.SetAttributeFunctional( false );
			paraRxPdoCount.AddCustomType( "" );
			paraRxPdoCount.SetDescription( refName );

			if( module.Module.RxPdo != null )
				FillPdoStructs( builder, conSlave, newRxSection, module.Module.RxPdo, iEntryIndex, iEntryInfoIndex );

			// TxPDOs 
			iEntryIndex = (int) ETCConstants.ETC_TXPDO_ENTRIES;
			// These are separate base indices so that Tx entry parameters do not collide with the
			// Rx ones.
			iEntryInfoIndex = (int) ETCConstants.ETC_TXPDO_INFOENTRIES;
			refName = builder.AddStringRef( ETCConstants.LANG_E, ETCConstants.ETC_PARAMETERSECTION_TX, ETCConstants.ETC_PARAMETERSECTION_TX );
			IBuilderParameterSection newTxSection = conSlave.AddParameterSection( refName );
			
			refName = builder.AddStringRef( ETCConstants.LANG_E, "Parameter_NumberOfTx", "Number of TxPDOs of the Slave" );
			type = builder.CreateValueType( PREFIX_STD_DWORD );
			if( module.Module.TxPdo != null )
				type.SetDefaultValue( module.Module.TxPdo.Length.ToString() );
			else
				type.SetDefaultValue("0");
            // Configured the same way as the Rx count; the Tx PDOs are filled only when TxPdo is
            // not null.
            IBuilderParameter paraTxPdoCount = newTxSection.AddParameter((int)ETCConstants.ETC_NOTXPDO, PREFIX_STD_DWORD, refName, type);
            
			paraTxPdoCount.SetAttributeDownload( true );
			paraTxPdoCount.SetAttributeFunctional( false );
			paraTxPdoCount.AddCustomType( "" );
			paraTxPdoCount.SetDescription( refName );

			if( module.Module.TxPdo != null )
				FillPdoStructs( builder, conSlave, newTxSection, module.Module.TxPdo, iEntryIndex, iEntryInfoIndex );

			// SDOs / InitCmds
			if (module.Module.Mailbox != null && module.Module.Mailbox.CoE != null &&
                module.Module.Mailbox.CoE.InitCmd != null && module.Module.Mailbox.CoE.InitCmd.Length > 0)
            {
				// The converters and the SDO section are created only when the module has at least
				// one CoE init command.
				IConverterFromIEC converterFromIEC = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
				IConverterToIEC converterToIEC = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Hexadecimal);
				// The SDO struct type is registered before any value of CAN_STRUCT_SDO is created
				// in the loop below.
				CreateSdoStructs( builder, true );

				IBuilderStringRef refSdoName = builder.AddStringRef( ETCConstants.LANG_E, ETCConstants.ETC_PARAMETERSECTION_SDO, ETCConstants.ETC_PARAMETERSECTION_SDO );
				IBuilderParameterSection newSdoSection = conSlave.AddParameterSection( refSdoName );

				refName = builder.AddStringRef( ETCConstants.LANG_E, ETCConstants.ETC_PARAMETER_SDO_CONFIG, ETCConstants.ETC_NAME_NUMBER_OF_SDO_CONFIGS );

				// The number of SDO configs equals the number of init commands, including those
				// that use complete access.
				string sanzSDO = System.Convert.ToString( module.Module.Mailbox.CoE.InitCmd.Length );
				type = builder.CreateValueType( PREFIX_STD_UINT );
				type.SetDefaultValue(sanzSDO);

				IBuilderParameter paraSdoCount =
					newSdoSection.AddParameter(
					(int)ETCConstants.ETC_NUMBER_OF_SDO_ADDRESS,
					PREFIX_STD_UINT,
					refName,
					type );
				paraSdoCount.SetAttributeDownload( true );
				paraSdoCount.SetAttributeFunctional( false );
				paraSdoCount.AddCustomType( "" );
				paraSdoCount.SetDescription( refName );
                // index counts the commands from 0. It offsets both parameter ids and forms the
                // "Name{index}" and "Comment{index}" string ref ids.
                int index = 0;
                foreach (EtherCATModuleClass.ModuleTypeMailboxCoEInitCmd EtherCATSDOConfigEntry in module.Module.Mailbox.CoE.InitCmd)
                {
                    uint iIndex = 0;
                    ushort uiSubIndex = 0;
                    uint uiData = 0;
                    ushort uiSize = 0;
                    bool bComplete = false;

                    int ivalue;
                    XMLFileHelper.GetHexValue(EtherCATSDOConfigEntry.Index.Value, out iIndex);
                    XMLFileHelper.GetHexValue(EtherCATSDOConfigEntry.SubIndex, out ivalue);
                    uiSubIndex = (ushort)ivalue;
                    // The size is in bits, computed from the byte count: 4 data bytes give 32.
                    uiSize = (ushort)(EtherCATSDOConfigEntry.Data.Value.Length * 8);

                    // Complete access applies only when the attribute is present and true.
                    if (EtherCATSDOConfigEntry.CompleteAccessSpecified && EtherCATSDOConfigEntry.CompleteAccess)
                        bComplete = true;

                    if (!bComplete)
                    {
                        // Up to four data bytes are packed little-endian into uiData, so the bytes
                        // 0x10, 0x27 give 0x2710 = 10000. Any bytes beyond the fourth are ignored
                        // here. For complete access, uiData stays 0 and the bytes are stored in
                        // the array parameter built further down.
                        for (int i = 0; i < EtherCATSDOConfigEntry.Data.Value.Length && i < sizeof(uint); i++)
                        {
                            uint uData = 0;
                            try
                            {
                                uData = ((uint)(EtherCATSDOConfigEntry.Data.Value[i])) << (i * 8);
                            }
                            catch { }
                            uiData = uiData | uData;
                        }
                    }
                    type = builder.CreateValueType(ETCConstants.CAN_STRUCT_SDO);
                    // The index is formatted as UINT and the subindex as USINT by the converter
                    // created with hexadecimal display mode.
                    type.AddElementValue(ETCConstants.CAN_PARAMETER_SDO_INDEX, converterToIEC.GetInteger(iIndex, TypeClass.UInt));
                    type.AddElementValue(ETCConstants.CAN_PARAMETER_SDO_SUBINDEX, converterToIEC.GetInteger(uiSubIndex, TypeClass.USInt));
                    type.AddElementValue(ETCConstants.CAN_PARAMETER_SDO_VALUE, System.Convert.ToString(uiData));
                    type.AddElementValue(ETCConstants.CAN_PARAMETER_SDO_SIZE, System.Convert.ToString(uiSize));
                    // Abort-on-error and jump-to-line are always FALSE, and the line is always 0,
                    // for imported init commands.
                    type.AddElementValue(ETCConstants.CAN_PARAMETER_SDO_ABORTIFERROR, "FALSE");
                    type.AddElementValue(ETCConstants.CAN_PARAMETER_SDO_JUMPTOLINE, "FALSE");
                    type.AddElementValue(ETCConstants.CAN_PARAMETER_SDO_LINE, System.Convert.ToString(0));

                    // The slot and slot-group dependency elements are added only when the XML
                    // specifies them.
                    if (EtherCATSDOConfigEntry.Index.DependOnSlotSpecified)
                    {
                        type.AddElementValue(ETCConstants.ETC_PARAMETER_ENTRY_DEPENDONSLOT, System.Convert.ToString(EtherCATSDOConfigEntry.Index.DependOnSlot));
                    }

					if(EtherCATSDOConfigEntry.Index.DependOnSlotGroupSpecified)
					{
						type.AddElementValue( ETCConstants.ETC_PARAMETER_ENTRY_DEPENDONSLOTGROUP, System.Convert.ToString( EtherCATSDOConfigEntry.Index.DependOnSlotGroup ) );
                    }

                    // Convert.ToString on a bool yields "True" or "False".
                    type.AddElementValue(ETCConstants.CAN_PARAMETER_SDO_COMPLETE, System.Convert.ToString(bComplete));
                    byte bTransition = 0;
                    // Only the first transition is used: PS=0, SO=1, SP=2, OP=3, OS=4, IP=5. An
                    // empty transition list, or any other value, leaves 0, the same as PS.
                    if (EtherCATSDOConfigEntry.Transition.Length > 0)
                    {
                        switch (EtherCATSDOConfigEntry.Transition[0])
                        {
                            case EtherCATModuleClass.ModuleTypeMailboxCoEInitCmdTransition.PS:
                                bTransition = 0;
                                break;
                            case EtherCATModuleClass.ModuleTypeMailboxCoEInitCmdTransition.SO:
                                bTransition = 1;
                                break;
                            case EtherCATModuleClass.ModuleTypeMailboxCoEInitCmdTransition.SP:
                                bTransition = 2;
                                break;
                            case EtherCATModuleClass.ModuleTypeMailboxCoEInitCmdTransition.OP:
                                bTransition = 3;
                                break;
                            case EtherCATModuleClass.ModuleTypeMailboxCoEInitCmdTransition.OS:
                                bTransition = 4;
                                break;
                            case EtherCATModuleClass.ModuleTypeMailboxCoEInitCmdTransition.IP:
                                bTransition = 5;
                                break;
                        }
                    }
                    type.AddElementValue(ETCConstants.CAN_PARAMETER_SDO_TRANSITION, System.Convert.ToString(bTransition));

                    string strComment = EtherCATSDOConfigEntry.Comment;
                    // Commands without a comment are named by position, so the third command
                    // becomes "Command_2".
                    if (string.IsNullOrEmpty(strComment))
                        strComment = string.Format("Command_{0}", index);

                    IBuilderStringRef refPara = builder.AddStringRef(ETCConstants.LANG_E, "Name" + index.ToString(),strComment);
                    IBuilderParameter paraSdo =
                        newSdoSection.AddParameter(
                        (int)ETCConstants.ETC_SDO_START_ADDRESS + index,
                        ETCConstants.CAN_STRUCT_SDO,
                        refPara,
                        type);
                    if (!string.IsNullOrEmpty(strComment))
                    {
                        // The description repeats the name text under a separate "Comment{index}"
                        // string ref id.
                        IBuilderStringRef refCom =
                            builder.AddStringRef(ETCConstants.LANG_E, "Comment" + index.ToString(),strComment);
                        paraSdo.SetDescription(refCom);
                    }
                    paraSdo.SetAttributeDownload(true);
                    paraSdo.SetAttributeFunctional(false);
                    paraSdo.AddCustomType("");

					// For complete access, a second parameter at ETC_SDO_START_ADDRESS_EXTENDED
					// plus the same index holds all data bytes. It shares the name ref with the
					// struct parameter.
					if( bComplete )
					{
						string strData = string.Empty;
						for( int i = 0; i < EtherCATSDOConfigEntry.Data.Value.Length; i++ )
						{
							if( strData.Length > 0 )
								strData += ",";
							// Builds an IEC array literal. For example, the bytes 0x01, 0xFF give
							// "16#1,16#FF", which is then wrapped as "[16#1,16#FF]".
							strData = strData + "16#" + ((byte) (EtherCATSDOConfigEntry.Data.Value[i])).ToString("X") + "";
						}
						strData = "[" + strData + "]";

						// The array bounds follow the data length: two bytes give "std:ARRAY[0..1]
						// OF BYTE".
						string strType = string.Format( "std:ARRAY[0..{0}] OF BYTE", EtherCATSDOConfigEntry.Data.Value.Length - 1);
						type = builder.CreateValueType( strType);
						type.SetDefaultValue( strData );
						paraSdo =
							newSdoSection.AddParameter(
							(int) ETCConstants.ETC_SDO_START_ADDRESS_EXTENDED + index,
							strType,
							refPara,
							type);
						paraSdo.SetAttributeDownload( true );
						paraSdo.SetAttributeFunctional( false );
						paraSdo.AddCustomType( "" );
					}
					// The increment comes last so that the struct parameter and the extended array
					// parameter of one command share the same offset.
					index++;
				}
			}

			// add reference for xml file
			IBuilderFileRef fileRef = builder.AddFileRef( null, "local", "XMLFile", module.sFileName );
			// The source XML file is attached to the device info under the common XML file key.
			deviceInfo.AddFileRef( ETCConstants.FILEKEY_COMMON_XML, fileRef );

			// The DeviceInformation and IoMappingEditor editors are added only when the connector
			// implements IBuilderConnector4.
			if ( conSlave is IBuilderConnector4 )
			{
				(conSlave as IBuilderConnector4).AddShowEditor("DeviceInformation");
				(conSlave as IBuilderConnector4).AddShowEditor("IoMappingEditor");
			}
			
			// Serializes everything accumulated in the builder into the caller's stream.
			builder.BuildDeviceDescription( stream );
		}              
        #endregion
	}
	#endregion
}
