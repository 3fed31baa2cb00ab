using PELTELOR.ElreVia.DeviceEditor.Util;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceEditor;
using System.Windows.Forms;
using System.Drawing;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DeviceEditorJ1939
{
    [AssociatedOnlineHelpTopic("core_CANbus_Configuration_Editor.chm::/J1939_Manager_database.htm")]
    public partial class DatabaseEditorPage : UserControl, IEditorPage, PELTELOR.ElreVia.DeviceEditor.IEditorPageAppearance
    {
        UpdateHandler _updateHandler = null;
        private PELTELOR.ElreVia.DeviceEditor.IConnectorEditor _editor;
        private ManagerConfigModel _configModel = new ManagerConfigModel();

        public DatabaseEditorPage()
        {
            InitializeComponent();
        }

        #region IEditorPage implementation
        /// <summary>
        /// Must run before Reload, Save or unregister, because _updateHandler stays null until
        /// then.
        /// </summary>
        internal void register(PELTELOR.ElreVia.DeviceEditor.IConnectorEditor editor)
        {
            // The binding source stays in initialisation until the model is attached, after the
            // first Reload call, so the controls bind only once.
            ((System.ComponentModel.ISupportInitialize)_managerConfigBindingSource).BeginInit();
            _editor = editor;
            _updateHandler = new UpdateHandler(editor, _configModel);
            _updateHandler.Reload();

            // Get the connector
            PELTELOR.ElreVia.DeviceObject.IConnector connector = editor.ConnectorEditorFrame.GetConnector(editor.ConnectorId, false);

            _managerConfigBindingSource.DataSource = _configModel;
            ((System.ComponentModel.ISupportInitialize)_managerConfigBindingSource).EndInit();
            // Mono drops the list's data member set while its source had no model yet: it is set again.
            databaseListBindingSource.DataMember = "DatabaseList";
        }
        /// <summary>
        /// Mono's combo box goes to the first database of its list when the page gets its binding context (shown
        /// again in the frame: the second opening of the editor showed another database than the one chosen); the
        /// chosen one is read again from the model.
        /// </summary>
        protected override void OnBindingContextChanged(System.EventArgs e)
        {
            base.OnBindingContextChanged(e);
            if (_updateHandler != null)
                _cbDatabase.DataBindings["SelectedValue"].ReadValue();
        }
        internal void unregister()
        {
            // Disposes the handler created in register; the page can't reload or save after this.
            _updateHandler.Dispose();
        }
        public string PageName
        {
            get { return Strings.DatabasePageName; }
        }
        public Icon Icon { get { return null; } }
        public Control Control { get { return this; } }
        public string PageIdentifier { get { return "DatabaseEditorPage"; } }
        public void Reload()
        {
            _updateHandler.Reload();
        }
        public void Save(bool bCommit)
        {
            _updateHandler.Save(bCommit);
        }
        #endregion
    }
}
