using System;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.FdtIntegration
{
    /// <summary>
    /// Factory for IConnectorEditors, creates an instance of DtmEditor and returns it.
    /// </summary>
    [TypeGuidAttribute("{5046B4F9-5D3C-48d8-B943-0C4FA918076A}")]
    public class DtmEditorFactory : IConnectorEditorFactory
    {
        /// <summary>
        /// Set by GetMatch and read by Create, so Create uses the bus type of the most recent
        /// successful match. A failed match leaves the earlier value unchanged.
        /// </summary>
        private int _nBusType;

        /// <summary>
        /// Creates a DtmEditor and returns it.
        /// </summary>
        /// <param name="deviceObject">DeviceObject of the editor to be created.</param>
        /// <param name="connector">Connector of the editor to be created.</param>
        /// <param name="paramFilter">Delegate for hiding parameters.</param>
        /// <returns>New DtmEditor instance.</returns>
        public IConnectorEditor Create(IDeviceObject deviceObject, IConnector connector, HideParameterDelegate paramFilter)
        {
            // The arguments are not used. The bus type comes from the GetMatch call before this
            // one, or is 0 if no match has succeeded yet.
            return new DtmEditor(_nBusType);
        }

        /// <summary>
        /// Provides information whether this editor fits the given device.
        /// </summary>
        /// <param name="deviceObject">The device on which to work.</param>
        /// <param name="connector">The connector on which to work.</param>
        /// <returns>Returns 100 if the device object carries the DTM attributes and the connector role fits the DTM type, otherwise -1.</returns>
        public int GetMatch(IDeviceObject deviceObject, IConnector connector)
        {
            string strDtmType = deviceObject.Attributes["dtmType"];
            string strDtmProgId = deviceObject.Attributes["dtmProgID"];
            string strDtmDeviceTypeInfo = deviceObject.Attributes["dtmDeviceTypeInfo"];
            string strSupportedFdtVersion = deviceObject.Attributes["supportedFdtVersion"];

            // All four DTM attributes must be present. If any is missing, or dtmType has an
            // unlisted value, the result is -1.
            if ((strDtmType != null) && (strDtmProgId != null) && (strDtmDeviceTypeInfo != null) && (strSupportedFdtVersion != null))
            {
                switch (strDtmType)
                {
                    case "communication":
                        // A communication DTM matches only a non-explicit upper connector.
                        if (connector.ConnectorRole != ConnectorRole.UpperConnector || connector.IsExplicit == true) return -1;

                        _nBusType = connector.ModuleType;
                        return 100;

                    case "gateway":
                        // Devices with identification type 18 match on the lower connector. All
                        // other gateways match on the upper connector.
                        if (deviceObject.DeviceIdentification.Type == 18)
                        {
                            if (connector.ConnectorRole != ConnectorRole.LowerConnector) return -1;

                            _nBusType = connector.ModuleType;
                            return 100;
                        }
                        else
                        {
                            if (connector.ConnectorRole != ConnectorRole.UpperConnector) return -1;

                            _nBusType = connector.ModuleType;
                            return 100;
                        }

                    case "device":
                    case "module":
                    case "block":
                        if (connector.ConnectorRole != ConnectorRole.LowerConnector) return -1;

                        _nBusType = connector.ModuleType;
                        return 100;
                }
            }

            return -1;
        }
    }
}
