/*
 * Chooses and builds the connector editor for the EL6224 module. The factory accepts a connector
 * only when its module type is 0xA2 or 0xA3 and some ancestor in the I/O provider tree is a
 * connector of ETCConstants.MASTER_TYPE. The editor it creates shows one settings page. That page
 * is created anew on every Reload, which hands it the editor, the frame and the connector ID, so
 * Reload has to run before Pages or Save are used.
 */
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.OnlineUI;
using System;

namespace PELTELOR.ElreVia.Ethercat.EL6224
{
    [TypeGuid("{6AC51038-26C6-45cf-AE84-8BAD4908AB05}")]
    public class EL6224EditorFactory : IConnectorEditorFactory
    {
        #region IConnectorEditorFactory Members
        public int GetMatch(IDeviceObject deviceObject, IConnector connector)
        {
            if (connector.ModuleType == 0xa2 || connector.ModuleType == 0xA3)
            {
                IIoProvider node = (connector as IIoProvider).Parent;
                // Walks up the Parent links to the root. The first master connector found ends the
                // search with a score of 1000; a connector with no master above it falls through
                // to -1.
                while (node != null)
                {
                    if (node is IConnector && (node as IConnector).ModuleType == ETCConstants.MASTER_TYPE) return 1000;
                    node = node.Parent;
                }
            }
            return -1;
        }//GetMatch()

        public IConnectorEditor Create(IDeviceObject deviceObject, IConnector connector, HideParameterDelegate paramFilter)
        {
            return new EL6224ConnectorEditor();
        }
        #endregion
    }//class EL6224EditorFactory : IConnectorEditorFactory

    class EL6224ConnectorEditor : EthercatBaseEditor
    {
        EL6224SettingsPage _page;

        public override IEditorPage[] Pages
        {
            get
            {
                return new IEditorPage[] { _page };
            }// EditorPages
        }

        public override void Reload()
        {
            try
            {
                //固有のPageを設定

                _page = new EL6224SettingsPage();
                // The editor, frame and connector ID are copied onto the new page before the
                // page's own Reload, so the page loads from the same connector as this editor.
                _page.Editor = this;
                _page.ConnectorEditorFrame = ConnectorEditorFrame;
                _page.ConnectorId = ConnectorId;
                _page.Reload();
            }
            catch (Exception ex)
            {
                // Any failure while building or loading the page is reported as an error message
                // with the full exception text and is not rethrown.
                PELTELOR.ElreVia.Core.SystemInstances.Engine.MessageService.Error(ex.ToString());
            }
        }//Reload()

        public override void Save(bool bCommit)
        {
            // Forwards to the page created by the most recent Reload and passes bCommit through
            // unchanged.
            _page.Save(bCommit);
        }

    }//class EL6224ConnectorEditor : EthercatBaseEditor
}
