/*
 * Supplies the symbolic provider's additions to the Initialize method of the shared textual
 * generator. It always adds the monitoring mode assignment. For network-scan address derivation it
 * also adds the dynamic address resolution settings and the base class's optional network-location
 * code. Only AdditionalInitMethodCode is overridden, so the function block's interface and body
 * get no extra code from this class.
 */
using System;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.TaskConfigUtilities;
using System.Text;

namespace PELTELOR.ElreVia.DataSourceObject.Obsolete
{
    internal class SymbolicProviderLanguageModel_Textual : ProviderLanguageModel_Textual
    {
        #region Constructor

        internal SymbolicProviderLanguageModel_Textual(StandardSymbolicDataSourceProvider provider, XmlWriter xmlWriter)
            : base(provider, xmlWriter)
        {
        }

        #endregion

        #region Private

        private StandardSymbolicDataSourceProvider Provider
        {
            get { return (StandardSymbolicDataSourceProvider)_provider; }
        }

        /// <summary>
        /// Only RegisterVarList maps to VarListMonitoring; every other mode value falls through to
        /// Simple.
        /// </summary>
        private string MonitoringMode
        {
            get
            {
                SymbolicMonitoringMode mode = Provider.MonitoringMode;
                if (mode == SymbolicMonitoringMode.RegisterVarList)
                    return "Standard_Monitoring_Data_Server_Driver.Plc_Services.PlcSymbolicMonitoringType.VarListMonitoring";
                // else
                return "Standard_Monitoring_Data_Server_Driver.Plc_Services.PlcSymbolicMonitoringType.Simple";
            }
        }

        #endregion

        #region Overrides

        protected override string AdditionalInitMethodCode(string stInitInstance)
        {
            StringBuilder sb = new StringBuilder();

            // Monitoring Mode:
            sb.AppendLine(string.Format("{0}.monitoringMode := {1};",
                stInitInstance, MonitoringMode));


            // The node name goes between double quotes unchanged, without IEC escaping. The flags
            // are cast to uint so their numeric value appears in the generated code.
            if (Provider._Communication.AddressDerivationType == PlcCommAddressDerivation.NetworkScan)
            {
                // This code is added to the Init method:

                sb.AppendLine(string.Format("\r\n" +
                    "                        {0}.bUseDynamicAddressResolution := {1};\r\n" +
                    "                        {0}.addrResolutionInfo.udiSearchedDeviceId := {2};\r\n" +
                    "                        {0}.addrResolutionInfo.udiSearchedDeviceType := {3};\r\n" +
                    "                        {0}.addrResolutionInfo.udiSearchedDeviceVersion := {4};\r\n" +
                    "                        {0}.addrResolutionInfo.wsDeviceNodeName := {5};\r\n" +
                    "                        {0}.addrResolutionInfo.udiSearchFlags := {6};",
                    stInitInstance, "TRUE", Provider._Communication.TargetIdAsNumber,
                    Provider._Communication.NetworkScanTargetType, Provider._Communication.TargetVersionAsNumber,
                    "\"" + Provider._Communication.NetworkScanNodeName + "\"", (uint)Provider._Communication.NetworkScanFlags));

                // Appends to the same builder, so any network-location block follows the
                // resolution settings.
                AddNetworkLocationInitCode(stInitInstance, Provider._Communication.NetworkScanFlags, sb);
            }
            // The result always contains at least the monitoring mode line, so the base class
            // always inserts non-empty text into the Initialize body.
            return sb.ToString();
        }

        #endregion
    }
}
