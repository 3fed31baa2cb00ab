/*
 * Gives editor pages a view of the edited connector, its host device and the application that owns
 * its I/O, all reached through the editor's current frame and connector id. Only the editor is
 * stored, so every call reads the frame afresh, and each lookup returns null while no frame is
 * set.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using System;

namespace PELTELOR.ElreVia.DeviceEditorSoftMotion
{
    internal class SMDeviceContext : ISMDeviceContext
    {
        private SoftMotionEditor m_editor;

        public SMDeviceContext(SoftMotionEditor editor)
        {
            m_editor = editor;
        }

        public Guid GetAppGuid()
        {
            return GetAppGuid(m_editor);
        }

        public IDeviceObject GetDevice(bool bToModify)
        {
            if (m_editor.ConnectorEditorFrame == null)
                return null;
            return m_editor.ConnectorEditorFrame.GetAssociatedDeviceObject(bToModify);
        }

        public IConnector3 GetConnector(bool bToModify)
        {
            return GetConnector(m_editor, bToModify);
        }

        public IConnectorEditorFrame GetConnectorEditorFrame()
        {
            return m_editor.ConnectorEditorFrame;
        }

        /// <summary>
        /// The host device's driver info supplies the I/O application first. When that is empty,
        /// the primary project's active application is used, and Guid.Empty results if neither
        /// exists.
        /// </summary>
        private static Guid GetAppGuid(SoftMotionEditor editor)
        {
            Guid appGuid = Guid.Empty;
            IMetaObject host = GetHost(editor);
            if (host != null)
            {
                IDeviceObject2 dev = host.Object as IDeviceObject2;
                if (dev != null)
                    appGuid = (dev.DriverInfo as IDriverInfo2).IoApplication;
            }
            if (appGuid == Guid.Empty)
            {
                IProject primary = SystemInstances.Engine.Projects.PrimaryProject;
                if (primary != null)
                    appGuid = primary.ActiveApplication;
            }
            return appGuid;
        }

        private static IMetaObject GetHost(SoftMotionEditor editor)
        {
            // Read-only access is enough here, since only the host device is needed.
            IConnector3 conn = GetConnector(editor, false);
            IMetaObject metaObj = null;
            if (conn != null)
            {
                IDeviceObject host = conn.GetHost();
                if (host != null)
                    metaObj = host.MetaObject;
            }
            return metaObj;
        }

        private static IConnector3 GetConnector(SoftMotionEditor editor, bool bToModify)
        {
            if (editor.ConnectorEditorFrame == null)
                return null;
            // The as-cast yields null for a connector that does not implement IConnector3.
            return editor.ConnectorEditorFrame.GetConnector(editor.ConnectorId, bToModify) as IConnector3;
        }
    }
}
