/*
 * Shared base for the J1939 connector editors. It stores the connector id and the host frame that
 * the host assigns, leaves pages, reload and save to subclasses, and tells the host to hide its
 * generic parameter editor.
 */
using PELTELOR.ElreVia.DeviceEditor;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditorJ1939;

namespace PELTELOR.ElreVia.DeviceEditorJ1939
{
    internal abstract class J1939EditorBase : IConnectorEditor, PELTELOR.ElreVia.DeviceEditor.IBaseDeviceEditor
    {
        #region IConnectorEditor Members

        private IConnectorEditorFrame _ParentFrame;
        private int _ConnectorId;

        public abstract IEditorPage[] Pages { get; }

        public abstract void Reload();
        public abstract void Save(bool bCommit);

        /// <summary>
        /// A null filter means the host applies no parameter hiding for this editor.
        /// </summary>
        public HideParameterDelegate GetParameterFilter()
        {
            return (null);
        }

        public int ConnectorId
        {
            get
            {
                return _ConnectorId;
            }
            set
            {
                _ConnectorId = value;
            }
        }

        public IConnectorEditorFrame ConnectorEditorFrame
        {
            get
            {
                return _ParentFrame;
            }
            set
            {
                _ParentFrame = value;
            }
        }

        /// <summary>
        /// Always true, so only the custom pages of the subclasses are shown.
        /// </summary>
        public bool HideGenericEditor
        {
            get { return (true); }
        }
        #endregion
    }
}
