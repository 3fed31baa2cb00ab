using System;
using System.Runtime.InteropServices;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TaskConfigUtilities;
using PELTELOR.ElreVia.PlcLogicObject;
using System.Text;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DataSourceObject.Obsolete
{   // Warning: This class is also compiled into static lib.
    /// <summary>
    /// Adds the application identity (code and data guids, application name) and the network-scan
    /// parameters for a StandardPLCDataSourceProvider.
    /// </summary>
    internal class PLCProviderLanguageModel_Textual : ProviderLanguageModel_Textual
    {
        #region Constructor

        internal PLCProviderLanguageModel_Textual(StandardPLCDataSourceProvider provider, XmlWriter xmlWriter)
            : base(provider, xmlWriter)
        {
        }

        #endregion

        #region Private

        private StandardPLCDataSourceProvider Provider
        {
            // The cast holds because the constructor only accepts a StandardPLCDataSourceProvider.
            get { return (StandardPLCDataSourceProvider)_provider; }
        }

        /// <summary>
        /// Escapes the characters that have IEC string escape sequences; every other character is
        /// copied unchanged. For example, "a'b$" becomes "a$'b$$". A null st throws at st.Length.
        /// </summary>
        private string IECEscapeString(string st)
        {
            // IEC Escape sequences: Escape Sequence Meaning $N, $n Newline $R, $r
            // Carriage return $L, $l Line Feed $P, $p Page Feed $T, $t Tabulator $'
            // Apostroph $" anführungszeichen $$ $ $hex dezimale darstellung mit 2
            // ziffern ODER $hex hex darstellung mit 4 ziffern
            StringBuilder sb = new StringBuilder(st.Length+10);
            foreach (char ch in st)
            {
                switch (ch)
                {
                    case '\n':
                        sb.Append("$N");
                        break;
                    case '\r':
                        sb.Append("$R");
                        break;
                    case '\t':
                        sb.Append("$T");
                        break;

                    case '\'':
                        sb.Append("$'");
                        break;
                    case '\"':
                        sb.Append("$\"");
                        break;
                    case '$':
                        sb.Append("$$");
                        break;
                    default:
                        sb.Append(ch);
                        break;
                }
            }
            return sb.ToString();
        }

        private void AppendIecInitializedGuidInst(StringBuilder sb, string stGuidInst, Guid gd)
        {
            // Definition of IEC's guid (driven from .NET Guid):
            //    : STRUCT
            //      data1 : UDINT;
            //      data2 : UINT;
            //      data3 : UINT;
            //      data4 : ARRAY [0..7] OF USINT;
            //    END_STRUCT;

            byte[] bytes = gd.ToByteArray();
            // Guid.ToByteArray stores the first three fields little-endian. BitConverter on a
            // little-endian host reads them back as they appear in the guid's text form:
            // "00112233-4455-6677-8899-aabbccddeeff" gives data1 16#112233, data2 16#4455, data3
            // 16#6677, since X drops leading zeros.
            uint data1 = BitConverter.ToUInt32(bytes, 0);
            ushort data2 = BitConverter.ToUInt16(bytes, 4);
            ushort data3 = BitConverter.ToUInt16(bytes, 6);

            sb.AppendFormat("{0} : Standard_Monitoring_Data_Server_Driver.Plc_Services.Guid := (data1 := 16#{1:X}, data2 := 16#{2:X}, data3 := 16#{3:X}, data4 := [",
                stGuidInst, data1, data2, data3);

            // Bytes 8 to 14 are written with a trailing comma, and byte 15 closes the array
            // literal, e.g. [16#88, ..., 16#FF].
            for (int i = 0; i < 7; ++ i) // 8 bytes (0 to 7)
                sb.AppendFormat("16#{0:X}, ", bytes[i+8]);
            sb.AppendFormat("16#{0:X}]);", bytes[15]);
        }

        #endregion

        #region Overrides

        protected override string AdditionalInitFbInterfaceCode
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                // This code is added to the FBInit instance. It
                // initializes the DriverInitInfo appropriately.
                Guid gdCodeId;
                Guid gdDataId;

                // From V34_1 the ids come from the provider. If both are empty, the generated code
                // carries a compile error, and the guid variables below are still declared with
                // all-zero values.
                if (CompilerVersions.GE_V34_1)
                {   // Since V34 2802: Changes in the communication download process (no timestamps, standard compile of the application)
                    gdCodeId = Provider.CodeGuid;
                    gdDataId = Provider.DataGuid;
                    // Before V34 2696: We didn't know the downloadIds until we started download just before the login
                    // phase, so we signaled to the driver to fetch the right values via interface in device login
                    // procedure.
                    // Since V34 2888: We take the downloadids at this place and let the dserver decide.
                    if (gdCodeId == Guid.Empty && gdDataId == Guid.Empty)
                    {   // Configuration problem:
                        System.Diagnostics.Debug.Assert(SystemInstances.Engine.Projects.PrimaryProject != null);
                        System.Diagnostics.Debug.Assert(SystemInstances.ObjectMgr.ExistsObject(SystemInstances.Engine.Projects.PrimaryProject.Handle, _provider.ApplicationGuid));
                        string stPath = _provider.GetApplicationPath(SystemInstances.Engine.Projects.PrimaryProject.Handle, _provider.ApplicationGuid);
                        string stCompileError = string.Concat(string.Format(Strings.AppNotCompiled_Error, stPath), " ", Strings.AppNotCompiled_SuffixCompileError);
                        sb.AppendLine(string.Format("{{error '{0}' show_compile}}", stCompileError));
                    }
                }
                else
                {   // Before V34:
                    // Before V34, the download ids come from the language model, falling back to
                    // the provider's guids when both are empty.
                    gdCodeId = gdDataId = Guid.Empty;
                    SystemInstances.LanguageModelMgr.GetDownloadIds(_provider.ApplicationGuid, ref gdCodeId, ref gdDataId);
                    if (gdCodeId == Guid.Empty && gdDataId == Guid.Empty)
                    {   // For resolution when not downloaded at least in the online mode, use the ObjectMgr Guids
                        gdCodeId = Provider.CodeGuid;
                        gdDataId = Provider.DataGuid;
                    }
                }

                // These variable names must match "__codeGuid" and "__dataGuid", which
                // AdditionalInitMethodCode assigns.
                AppendIecInitializedGuidInst(sb, "__codeGuid", gdCodeId);
                AppendIecInitializedGuidInst(sb, "__dataGuid", gdDataId);
                return sb.ToString();
            }
        }

        protected override string  AdditionalInitMethodCode(string stInitInstance)
        {
	        StringBuilder sb = new StringBuilder();
        	
            // Application Guids:
            sb.AppendFormat("\r\n" +
                "\t\t\t\t\t\t{0}.appIdentification.gdCode := {1};\r\n" +
                "\t\t\t\t\t\t{0}.appIdentification.gdData := {2};\r\n" +
                "\t\t\t\t\t\t{0}.appIdentification.stAppName := '{3}';",
                stInitInstance, "__codeGuid", "__dataGuid", _provider.ApplicationName); // This is not to be confused with _provider.ApplicationGuid!

            // Network-scan parameters are emitted only for NetworkScan address derivation; the
            // identity lines above are always emitted.
            if (_provider._Communication.AddressDerivationType == PlcCommAddressDerivation.NetworkScan)
            {
                string stNodeName;
                // Escaping applies only when V34_1_30 is active, because the name is then embedded
                // as a literal in the generated code.
                if (CompilerVersions.V34_1_30_ACTIVE)
                    stNodeName = IECEscapeString(_provider._Communication.NetworkScanNodeName);
                else    // before V34_1_30 the name is taken from the constants library at runtime, no need for escaping
                    stNodeName = _provider._Communication.NetworkScanNodeName;

                // The node name is put between double quotes as a wide-string literal, and the
                // search flags are written as the enum's unsigned value.
                string stt = string.Format("\r\n" +
                    "                        {0}.bUseDynamicAddressResolution := {1};\r\n" +
                    "                        {0}.addrResolutionInfo.udiSearchedDeviceId := {2};\r\n" +
                    "                        {0}.addrResolutionInfo.udiSearchedDeviceType := {3};\r\n" +
                    "                        {0}.addrResolutionInfo.udiSearchedDeviceVersion := {4};\r\n" +
                    "                        {0}.addrResolutionInfo.wsDeviceNodeName := {5};\r\n" +
                    "                        {0}.addrResolutionInfo.udiSearchFlags := {6};",
                    stInitInstance, "TRUE", _provider._Communication.TargetIdAsNumber,
                    _provider._Communication.NetworkScanTargetType, _provider._Communication.TargetVersionAsNumber, 
                    "\"" + stNodeName + "\"", (uint) _provider._Communication.NetworkScanFlags);
                sb.Append(stt);

                // Adds the parent-relations code only when SearchByNetworkLocation is set.
                AddNetworkLocationInitCode(stInitInstance, _provider._Communication.NetworkScanFlags, sb);
            }
            return sb.ToString();
        }

        #endregion
    }
}
