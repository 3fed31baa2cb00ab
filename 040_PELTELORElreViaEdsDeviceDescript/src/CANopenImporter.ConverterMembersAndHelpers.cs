/*
 * Exposes the CANopen importer's result and version to the host and builds pieces of the device
 * description. The count and GetDeviceDescription report the single description held in _builder
 * and write it to a stream on request. The three-argument Import and ReImport both call the
 * two-argument Import and ignore their extra argument. CheckUpdateImportFile and
 * GetImportPluginVersion use CANopenImportVersion to decide whether an imported description should
 * be converted again. The helpers derive default PDO COB-IDs, map EDS data types to "std:" type
 * names, and add connectors, sections and parameters through _builder, which must be set before
 * they are called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder;
using PELTELOR.ElreVia.EdsFiles;
using PELTELOR.ElreVia.IniFiles;

namespace PELTELOR.ElreVia.EdsDeviceDescriptionConverter
{
    public partial class CANopenImporter : IDeviceDescriptionConverter3, IDeviceDescriptionConverterMessages
    {
        /// <summary>
        /// Raising this value makes CheckUpdateImportFile flag descriptions imported under an older
        /// plug-in version for update.
        /// </summary>
        private System.Version CANopenImportVersion = new System.Version(3, 5, 4, 0);

        /// <summary>
        /// Messages hands out this list itself, not a copy, so callers see later additions and can
        /// change it.
        /// </summary>
        private List<ConverterMessage> _lConverterMessage = new List<ConverterMessage>();

        /// <summary>
        /// At most one description exists: 1 once _builder is set, otherwise 0.
        /// </summary>
        public int DeviceDescriptionCount
        {
            get
            {
                if (_builder != null)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Index 0 with a builder writes the description to the stream and returns its name. Index
        /// 1, or index 0 without a builder, writes nothing and returns an empty string. Only values
        /// below 0 or above 1 throw.
        /// </summary>
        public string GetDeviceDescription(int nIndex, System.IO.Stream stream)
        {
            if (nIndex < 0 || nIndex > 1)
            {
                throw new ArgumentOutOfRangeException("nIndex", nIndex, "Index out of range");
            }
            if (this._builder != null && nIndex == 0)
            {
                this._builder.BuildDeviceDescription(stream);
                return _stSlaveDescriptionName;
            }
            return "";
        }

        /// <summary>
        /// The handler is not used, so no notifications reach the caller.
        /// </summary>
        public bool Import(Stream stream, string stStreamName, DeviceConverterNotificationHandler handler)
        {
            return this.Import(stream, stStreamName);
        }

        public void CleanUp()
        {
        }

#region IDeviceDescriptionConverter3 Implementation

        public uint[] ResponsibleDeviceTypes
        {
            get
            {
                // A new array is built on each read, so a caller changing it does not affect later
                // reads.
                uint[] rgDeviceTypes = new uint[] { (uint)CANOpenConstants.REMOTE_DEVICE, (uint)CANOpenConstants.CAN_MODULE };
                return rgDeviceTypes;
            }
        }

        public bool CheckUpdateImportFile (
          System.Version PluginVersionInstalled,
          IDeviceDescription devdesc)
        {
          // Newer plugin version available?
          //
          if (devdesc.DeviceIdentification.Version.StartsWith("ProductVersion=") ||
              devdesc.DeviceIdentification.Version.StartsWith("Revision=16#"))
          {
            // The as-cast yields null for descriptions without IDeviceDescription9, which ends the
            // check with false before GetFunctionalAttribute is reached.
            if ((devdesc as IDeviceDescription9) != null && 
                (devdesc as IDeviceDescription9).GetFunctionalAttribute("dtmProgID") == null 
                && PluginVersionInstalled < CANopenImportVersion)
            {
              return true;
            }
          }

          return false;
        }

        public void StartReImport()
        {
        }

        public void EndReImport()
        {
        }

        public System.Version GetImportPluginVersion(IDeviceDescription devdesc)
        {
            return CANopenImportVersion;
        }

        /// <summary>
        /// devdesc is not consulted; re-import is a plain import of the stream.
        /// </summary>
        public bool ReImport(System.IO.Stream stream, string stStreamName, IDeviceDescription devdesc)
        {
          return this.Import(stream, stStreamName); 
        }

        #endregion IDeviceDescriptionConverter3 Implementation

        #region Helper methods

        /// <summary>
        /// Indices 0x1400-0x1403 map to 0x200-0x500 and 0x1800-0x1803 to 0x180-0x480, while other
        /// indices in those two ranges get 0x80000000. bDisabled adds bit 31. For 0x1401 the
        /// formula is "'$NODEID+16#300'", and when disabled it is "'$NODEID+16#80000300'". Outside
        /// both ranges the result is 0x80000000 with an empty formula, and bDisabled has no effect.
        /// </summary>
        private void GetDefaultPDOCOBID(int uiIndex, out uint uiCobID, out string stFormula, bool bDisabled)
        {
            uiCobID = 0x80000000;
            stFormula = System.String.Empty;

            if (uiIndex >= 0x1400 && uiIndex <= 0x15FF) // RPDO communication parameters
            {
                switch (uiIndex)
                {
                    case 0x1400:   uiCobID = 0x200; break;
                    case 0x1401:   uiCobID = 0x300; break;
                    case 0x1402:   uiCobID = 0x400; break;
                    case 0x1403:   uiCobID = 0x500; break;
                    default:
                    uiCobID = (uint)(0x80000000);
                        break;
                }

                if (bDisabled == true)
                {
                    uiCobID |= (uint)(0x80000000);
                }

                stFormula = "'$NODEID+16#" + uiCobID.ToString("X") + "'";
            }
            else if (uiIndex >= 0x1800 && uiIndex <= 0x19FF) // TPDO communication parameters
            {
                switch (uiIndex)
                {
                    case 0x1800:   uiCobID = 0x180; break;
                    case 0x1801:   uiCobID = 0x280; break;
                    case 0x1802:   uiCobID = 0x380; break;
                    case 0x1803:   uiCobID = 0x480; break;
                    default:
                    uiCobID = (uint)(0x80000000);
                        break;
                }

                if (bDisabled == true)
                {
                    uiCobID |= (uint)(0x80000000);
                }

                stFormula = "'$NODEID+16#" + uiCobID.ToString("X") + "'";
            }
        }

        /// <summary>
        /// Returns the "std:" type name for the entry's EDS data type, or an empty string for
        /// strings, domains, time values and unknown types. The 24- to 56-bit types fall to the
        /// default of the first switch and are then set by the second. For example, Unsigned24
        /// becomes "std:ARRAY [1..3] OF USINT" and Integer48 becomes "std:ARRAY [1..6] OF SINT".
        /// </summary>
        private string GetDatatypeForChannel(int iIndex, int iSubIndex)
        {
            string sType = string.Empty;
            int iDataType = _edsFile.GetDataTypeIndex(iIndex, iSubIndex);

            switch (iDataType)
            {
                case (int)eDatatype_ASN1.ObjType_Boolean: sType = "std:BIT"; break;
                case (int)eDatatype_ASN1.ObjType_Integer8: sType = "std:SINT"; break;
                case (int)eDatatype_ASN1.ObjType_Integer16: sType = "std:INT"; break;
                case (int)eDatatype_ASN1.ObjType_Integer32: sType = "std:DINT"; break;
                case (int)eDatatype_ASN1.ObjType_Unsigned8: sType = "std:USINT"; break;
                case (int)eDatatype_ASN1.ObjType_Unsigned16: sType = "std:UINT"; break;
                case (int)eDatatype_ASN1.ObjType_Unsigned32: sType = "std:UDINT"; break;
                case (int)eDatatype_ASN1.ObjType_FloatingPoint4: sType = "std:REAL"; break;

                case (int)eDatatype_ASN1.ObjType_FloatingPoint8: sType = "std:LREAL"; break;
                case (int)eDatatype_ASN1.ObjType_Integer64: sType = "std:LINT"; break;
                case (int)eDatatype_ASN1.ObjType_Unsigned64: sType = "std:LWORD"; break;
                case (int)eDatatype_ASN1.ObjType_TimeOfDay: sType = "std:TIME_OF_DAY"; break;
                case (int)eDatatype_ASN1.ObjType_TimeDifference: sType = "std:TIME_DIFFERENCE"; break;

                case (int)eDatatype_ASN1.ObjType_VisibleString: sType = ""; break;
                case (int)eDatatype_ASN1.ObjType_OCTETSTRING: sType = ""; break;
                case (int)eDatatype_ASN1.ObjType_UNICODESTRING: sType = ""; break;
                case (int)eDatatype_ASN1.ObjType_TimeValue: sType = ""; break;
                case (int)eDatatype_ASN1.ObjType_Domain: sType = ""; break;
                default:
                sType = ""; break;
            }

            switch (iDataType)
            {
                case (int)eDatatype_ASN1.ObjType_Integer24: sType = "std:ARRAY [1..3] OF SINT"; break;
                case (int)eDatatype_ASN1.ObjType_Unsigned24: sType = "std:ARRAY [1..3] OF USINT"; break;
                case (int)eDatatype_ASN1.ObjType_Integer40: sType = "std:ARRAY [1..5] OF SINT"; break;
                case (int)eDatatype_ASN1.ObjType_Unsigned40: sType = "std:ARRAY [1..5] OF USINT"; break;
                case (int)eDatatype_ASN1.ObjType_Integer48: sType = "std:ARRAY [1..6] OF SINT"; break;
                case (int)eDatatype_ASN1.ObjType_Unsigned48: sType = "std:ARRAY [1..6] OF USINT"; break;
                case (int)eDatatype_ASN1.ObjType_Integer56: sType = "std:ARRAY [1..7] OF SINT"; break;
                case (int)eDatatype_ASN1.ObjType_Unsigned56: sType = "std:ARRAY [1..7] OF USINT"; break;
                default: break;
            }

            return sType;
        }

        /// <summary>
        /// Adds the connector through AddConnector2, then sets its id, explicit flag and role
        /// before returning it.
        /// </summary>
        private IBuilderConnector2 AddConnector(
            IBuilderDevice2 device,
            int nModuleType,
            string stInterface,
            IBuilderAdapter adapter,
            int nConnectorId,
            bool bExplicit,
            ConnectorRole role)
        {
            IBuilderConnector2 fieldbusconnector = device.AddConnector2(nModuleType, stInterface, adapter);

            fieldbusconnector.SetConnectorId(nConnectorId);
            fieldbusconnector.SetExplicit(bExplicit);
            fieldbusconnector.SetConnectorRole(role);

            return fieldbusconnector;
        }

        /// <summary>
        /// Adds a top-level parameter section to a connector, named through a string reference
        /// created by _builder.
        /// </summary>
        private IBuilderParameterSection AddParameterSection(
            IBuilderConnector2 connector,
            string stLanguage,
            string stIdentifier,
            string stValue)
        {
            IBuilderParameterSection ParameterSection = connector.AddParameterSection(
                _builder.AddStringRef(stLanguage, stIdentifier, stValue)
                );

            return ParameterSection;
        }

        /// <summary>
        /// Works like the connector overload but nests the new section inside an existing section.
        /// </summary>
        private IBuilderParameterSection AddParameterSection(
            IBuilderParameterSection ParameterSection,
            string stLanguage,
            string stIdentifier,
            string stValue)
        {
            IBuilderParameterSection _ParameterSection = ParameterSection.AddParameterSection(
                _builder.AddStringRef(stLanguage, stIdentifier, stValue)
                );

            return _ParameterSection;
        }

        /// <summary>
        /// The value type is named by the parameter id in decimal and carries DefaultValue.
        /// Functional is applied only when true and Download only when false, so otherwise the
        /// builder's own attribute values stay. Offline access is read-only for ReadOnly and
        /// read-write for every other access type, including None. Online access is always read.
        /// </summary>
        private IBuilderParameter AddParameter(
            int parameterid,
            IBuilderParameterSection ParameterSection,
            string DefaultValue,
            string stDataType,
            string stLanguage,
            string stIdentifier,
            string stValue,
            bool Download,
            bool Functional,
            AccessType access
            )
        {
            IBuilderValueType dataType = _builder.CreateValueType(parameterid.ToString());
            dataType.SetDefaultValue(DefaultValue);

            IBuilderParameter parameterStringInfo = ParameterSection.AddParameter(
                parameterid,
                stDataType,
                _builder.AddStringRef(stLanguage, stIdentifier, stValue),
                dataType);

            if (Functional == true)
            {
                parameterStringInfo.SetAttributeFunctional(true);
            }
            if (Download == false)
            {
                parameterStringInfo.SetAttributeDownload(false);
            }

            switch (access)
            {
                case AccessType.ReadOnly:
                    {
                        parameterStringInfo.SetAttributeOfflineAccess(AccessRight.READ);
                    }
                    break;
                default:
                    {
                        parameterStringInfo.SetAttributeOfflineAccess(AccessRight.READ | AccessRight.WRITE);
                    }
                    break;
            }


            parameterStringInfo.SetAttributeOnlineAccess(AccessRight.READ);

            return parameterStringInfo;
        }

        #endregion Helper methods

    #region ConverterMessages
    public List<ConverterMessage> Messages
        {
            get { return this._lConverterMessage; }
        }
    #endregion

    }
}
