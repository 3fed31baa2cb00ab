using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceEditor;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    /// <summary>
    /// The "PDOs" page of a remote device: the receive and the send PDO mapping of the editor side
    /// by side. The mapping pages stay the editor's (it reloads and saves them); in expert mode the
    /// frame shows them on pages of their own instead.
    /// </summary>
    public class RemoteDevicePDOSimplePage : UserControl, IEditorPage, IEditorPageAppearance3
    {
        private CANopenRemoteDeviceConnectorEditor _editor;
        private IConnectorEditorFrame _ParentFrame;
        private int _ConnectorId;
        private readonly SplitContainer _split = new SplitContainer();

        public RemoteDevicePDOSimplePage()
        {
            _split.Dock = DockStyle.Fill;
            _split.Orientation = Orientation.Horizontal;
            Controls.Add(_split);
        }

        public CANopenRemoteDeviceConnectorEditor Editor
        {
            get { return _editor; }
            set { _editor = value; }
        }

        public IConnectorEditorFrame ConnectorEditorFrame
        {
            get { return _ParentFrame; }
            set { _ParentFrame = value; }
        }

        public int ConnectorId
        {
            get { return _ConnectorId; }
            set { _ConnectorId = value; }
        }

        /// <summary>Takes the editor's receive (page 2) and send (page 3) PDO pages.</summary>
        public void Reload()
        {
            _split.Panel1.Controls.Clear();
            _split.Panel2.Controls.Clear();
            if (_editor == null || _editor.ExpertPDOSettings)
                return;
            IEditorPage[] pages = _editor.AllPages;
            if (pages[2] != null)
            {
                pages[2].Control.Dock = DockStyle.Fill;
                _split.Panel1.Controls.Add(pages[2].Control);
            }
            if (pages[3] != null)
            {
                pages[3].Control.Dock = DockStyle.Fill;
                _split.Panel2.Controls.Add(pages[3].Control);
            }
        }

        /// <summary>The editor saves the mapping pages themselves.</summary>
        public void Save(bool bCommit)
        {
        }

        public Control Control
        {
            get { return this; }
        }

        public Icon Icon
        {
            get { return null; }
        }

        public string PageName
        {
            get { return Strings.RemoteDevicePDOSimpePageName; }
        }

        public string PageIdentifier
        {
            get { return "CANRemotePDOSimplePage"; }
        }

        public bool HasOnlineMode
        {
            get { return false; }
        }
    }
}
