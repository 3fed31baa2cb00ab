/*
 * Supplies the connector editor for devices whose identification mentions twinsafe or fsoe. The
 * factory scores a connector with GetMatch, and the editor it creates shows a single
 * EtherCATSafetyParameterPage only when the connector has the FSoE address parameter, passing
 * reload, save and selection on to that page.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceScan;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Ethercat
{
    [TypeGuid("{08B707CA-9525-4a82-B9AA-AB030F3A4CA7}")]
    public class FSoEEditorFactory : IConnectorEditorFactory
    {
        int IConnectorEditorFactory.GetMatch(IDeviceObject deviceObject, IConnector connector)
        {
            if (deviceObject != null && deviceObject.DeviceIdentification != null)
            {
                // Matching ignores case and looks for either text anywhere in the device id; the
                // connector must also have module type 150 to score 1000, and anything else scores
                // -1.
                if (deviceObject.DeviceIdentification.Id.ToLowerInvariant().Contains("twinsafe") ||
                    deviceObject.DeviceIdentification.Id.ToLowerInvariant().Contains("fsoe"))
                {
                    if (connector.ModuleType == 150)
                    {
                        return 1000;
                    }
                }
            }
            return -1;
        }

        IConnectorEditor IConnectorEditorFactory.Create(IDeviceObject deviceObject, IConnector connector, HideParameterDelegate paramFilter)
        {
            // None of the arguments are passed on to the new editor.
            return new FSoEConnectorEditor();
        }
    }

    /// <summary>
    /// Connector editor instanciated by the above factory.
    /// </summary>
    class FSoEConnectorEditor : EthercatBaseEditor, IBaseDeviceEditor2
    {
        private EtherCATSafetyParameterPage _safetyPage;

        public override IEditorPage[] Pages
        {
            get
            {
                IConnector Connector = ConnectorEditorFrame.GetConnector(ConnectorId, false);

                // only for safety connector
                if (Connector.HostParameterSet.Contains(ETCConstants.ETC_FSOE_ADDRESS))
                {
                    // Returns the page built by the last Reload; before Reload has run, this array
                    // holds null.
                    return new IEditorPage[] {_safetyPage};
                }

                return new IEditorPage[0];
            }
        }

        public override void Reload()
        {
            try
            {
                // The XML helper is created once and reused across reloads.
                if (XmlHelper == null)
                {
                    XmlHelper = new XMLFileHelper(ConnectorEditorFrame.GetAssociatedDeviceObject(false));
                }

                // A new page is built on every reload and has to receive its frame, connector id
                // and owning editor before its own Reload runs; any failure is reported through
                // the message service instead of being thrown.
                _safetyPage = new EtherCATSafetyParameterPage();

                _safetyPage.ConnectorEditorFrame = ConnectorEditorFrame;
                _safetyPage.ConnectorId = ConnectorId;
                _safetyPage.Editor = this;
                _safetyPage.Reload();
            }
            catch (Exception ex)
            {
                SystemInstances.Engine.MessageService.Error(ex.ToString());
            }
        }

        public override void Save(bool bCommit)
        {
            // safety page save
            if (_safetyPage != null)
            {
                _safetyPage.Save(bCommit);
            }
        }

        public IEditorPage Select(long lPosition, int nOffset, int nLength)
        {
            // Position is safety position
            if ((lPosition & ETCConstants.SAFETYPOSITIONID) == ETCConstants.SAFETYPOSITIONID)
            {
                // All bits of SAFETYPOSITIONID must be set in the position; the page receives the
                // position and length, and the offset is not used.
                _safetyPage.Select(lPosition, nLength);
                return _safetyPage;
            }

            return null;
        }

        public int ComparePositions(long nPosition1, int nOffset1, long nPosition2, int nOffset2)
        {
            // Treats every pair of positions as equal.
            return 0;
        }
    }
}
