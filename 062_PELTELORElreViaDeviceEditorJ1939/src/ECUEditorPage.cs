/*
 * Edits one ECU's general settings and 64-bit name by binding controls to an ECUConfigModel.
 * register builds an UpdateHandler over the editor and model, reloads the model, then points the
 * binding source at it. Reload and Save forward to that handler, and unregister disposes it.
 * Toggling the local-device box saves data and asks the editor frame to update its pages.
 */
#region using
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.DeviceEditor.Util;
#endregion

namespace PELTELOR.ElreVia.DeviceEditorJ1939
{
	[AssociatedOnlineHelpTopic("core_CANbus_Configuration_Editor.chm::/J1939_ECU_general.htm")]
	public partial class ECUEditorPage : System.Windows.Forms.UserControl, IEditorPage, IEditorPageAppearance
	{
        #region Members
        private UpdateHandler _updateHandler;
        private IConnectorEditor _editor;
        private ECUConfigModel _configModel = new ECUConfigModel();
        #endregion

        #region Constructor

		public ECUEditorPage()
		{
            InitializeComponent();
            // The designer binding shows ulName with format "X", so this parse step turns the
            // edited hex text back into a number.
            _tbName.DataBindings[0].Parse += new ConvertEventHandler(StringToUIn64_Parse);
            _cbIndustryGroup.DataSource = _configModel.IndustryGroupList;
            // Replaces the designer's DisplayMember of "Key" so the list shows each Value while
            // the bound SelectedValue stays the Key.
            _cbIndustryGroup.DisplayMember = "Value";
            _cbIndustryGroup.ValueMember = "Key";
        }

        void StringToUIn64_Parse(object sender, ConvertEventArgs e)
        {
            // Only conversions to UInt64 are handled; any other target type passes through
            // unchanged.
            if (e.DesiredType != typeof(UInt64))
                return;

            try
            {
                // AllowHexSpecifier takes hex digits with no prefix, so "1A" becomes 26.
                e.Value = UInt64.Parse(e.Value.ToString(), System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            catch (Exception)
            {
                // Text that is not hex or exceeds 64 bits falls back to the model's current
                // ulName, so the field reverts.
                e.Value = _configModel.ulName;          //reset old value
            }
        }

        #endregion

        internal void SetEditor(IConnectorEditor editor)
        {
            _editor = editor;
        }

        #region IEditorPage Members
        public string PageName
        {
            get { return Strings.DeviceGeneralPageName; }
        }
        public System.Drawing.Icon Icon
        {
            get { return null; }
        }
        public Control Control
        {
            get { return this; }
        }

        #endregion

        #region IBaseEditorPage Members
        public string PageIdentifier
        {
            get { return "DeviceEditorPage"; }
        }
        #endregion

        internal void register(IConnectorEditor editor)
        {
            ((System.ComponentModel.ISupportInitialize)this._slaveConfigBindingSource).BeginInit();
            _editor = editor;
            _updateHandler = new UpdateHandler(editor, _configModel);
            // Fills the model before it is bound, so controls start with stored values.
            _updateHandler.Reload();

            editor.ConnectorEditorFrame.GetConnector(editor.ConnectorId, false);

            this._slaveConfigBindingSource.DataSource = this._configModel;           

            ((System.ComponentModel.ISupportInitialize)this._slaveConfigBindingSource).EndInit();
        }

        internal void unregister()
        {
            _updateHandler.Dispose();
        }

        #region Event Handling
        public void Reload()
        {
            _updateHandler.Reload();
        }
        public void Save(bool bCommit)
        {
            _updateHandler.Save(bCommit);
        }

        private void _ckLocalDevice_CheckStateChanged(object sender, EventArgs e)
        {
            // Saves the new check state before the frame is asked to update its pages.
            _updateHandler.SaveData(false);
            IParameterSetEditorFrame2 g = (IParameterSetEditorFrame2)_editor.ConnectorEditorFrame;
            g.UpdatePages((IBaseDeviceEditor)_editor);            
        }
        #endregion
	
    }
}
