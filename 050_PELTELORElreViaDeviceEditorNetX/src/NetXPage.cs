/*
 * A WinForms page that shows and edits three host parameters of one connector: a board number, a
 * channel number and an on/off flag under a fixed parameter id. Reload reads the connector through
 * the editor's frame. For each of the two numbers it shows either a drop-down of enumeration names
 * or a numeric box. It sets _bReloadActive so that the change events it causes do not write back.
 * Each change handler fetches the connector again, passing true where Reload passes false, and
 * stores the edited value. The frame's ParameterChanged event only sets a flag, and the next Paint
 * does the reload.
 */
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceEditor;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core;
using System.ComponentModel;

namespace PELTELOR.ElreVia.DeviceEditorNetX
{
    class NetXPage : System.Windows.Forms.UserControl, IEditorPage, IEditorPageAppearance
    {
        #region members

        /// <summary>
        /// Frame whose ParameterChanged event marks the page for reload; the ConnectorEditorFrame
        /// setter moves that subscription from the old frame to the new one.
        /// </summary>
        private IConnectorEditorFrame _ParentFrame;
        /// <summary>
        /// Only stored and returned by ConnectorId; every parameter read and write below uses the
        /// editor's ConnectorId instead.
        /// </summary>
        private int _ConnectorId = 0;

        /// <summary>
        /// Supplies the frame and connector id for Reload and every handler, which use it without a
        /// null check, so it must be set before they run.
        /// </summary>
        private NetXEditor _editor;

        /// <summary>
        /// Set by ParameterChanged and cleared by the next Paint, which then reloads.
        /// </summary>
        private bool _bReload;
        /// <summary>
        /// True while Reload fills the controls, so the ValueChanged, SelectedIndexChanged and
        /// CheckedChanged events that filling raises do not write the shown values back into the
        /// connector.
        /// </summary>
        private bool _bReloadActive;
        #endregion
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ComboBox _comboChannelNumber;
        private System.Windows.Forms.NumericUpDown _numChannelNumber;
        private System.Windows.Forms.GroupBox _grpNetx;
        private System.Windows.Forms.ComboBox _comboBoardNumber;
        private System.Windows.Forms.Label _lblChannel;
        private System.Windows.Forms.NumericUpDown _numBoardNumber;
        private System.Windows.Forms.Label _lblBoard;
        private System.Windows.Forms.CheckBox autoInitCheckBox;

        #region constructors

        /// <summary>
        /// Only builds the controls; they show designer defaults until Reload runs.
        /// </summary>
        public NetXPage()
        {
            InitializeComponent();            
        }
        #endregion

        #region properties
        public System.Windows.Forms.Control Control
        {
            get { return this; }
        }
        public System.Drawing.Icon Icon
        {
            get { return null; }
        }
        public string PageName
        {
            get { return Strings.NetXPageName; }
        }

        public NetXEditor Editor
        {
            get { return _editor; }
            set { _editor = value; }
        }

        public IConnectorEditorFrame ConnectorEditorFrame
        {
            get { return _ParentFrame; }
            // Detaching before attaching means setting the same frame twice still leaves one
            // subscription.
            set
            {
                if (_ParentFrame != null)
                {
                    _ParentFrame.ParameterChanged -= _ehParameterChanged;
                }
                if (value != null)
                {
                    _ParentFrame = value;
                    _ParentFrame.ParameterChanged += _ehParameterChanged;
                }
            }

        }

        public int ConnectorId
        {
            get { return _ConnectorId; }
            set { _ConnectorId = value; }
        }
        #endregion

        #region methods
        public void Reload()
        {            
            // Must be set before any control is touched, because changing Items, SelectedIndex,
            // Value or Checked below raises the handlers that write parameters.
            _bReloadActive = true;
            IConnector connector = _editor.ConnectorEditorFrame.GetConnector(_editor.ConnectorId, false);

            if (connector != null)
            {
                if (connector.HostParameterSet.Contains(NetXConstants.PARAMETER_BOARD_NUMBER))
                {
                    IDataElement boardNumber = connector.HostParameterSet.GetParameter(NetXConstants.PARAMETER_BOARD_NUMBER);
                    _lblBoard.Text = boardNumber.VisibleName;
                    // Enumerated parameters get the drop-down, and the numeric box is hidden; the
                    // other case does the reverse, so only one control per parameter is visible.
                    if (boardNumber.IsEnumeration)
                    {
                        _comboBoardNumber.Visible = true;
                        _numBoardNumber.Visible = false;
                        _comboBoardNumber.Items.Clear();
                        IEnumerationDataElement enumData = boardNumber as IEnumerationDataElement;

                        // Entries are added in enumeration order, and the entry whose visible name
                        // equals the current value's is selected. If no name matches, nothing
                        // stays selected after the Clear.
                        foreach (IEnumerationValue item in enumData.EnumerationValues)
                        {
                            int newIndex = _comboBoardNumber.Items.Add(item.VisibleName);
                            if (item.VisibleName == enumData.EnumerationValue.VisibleName)
                                _comboBoardNumber.SelectedIndex = newIndex;
                        }
                    }
                    else
                    {
                        _comboBoardNumber.Visible = false;
                        _numBoardNumber.Visible = true;
                        uint boardNumberValue;
                        // A failed parse leaves 0, so an empty or negative text such as "-1" shows
                        // as 0.
                        uint.TryParse(boardNumber.Value, out boardNumberValue);
                        // The range is the full uint range and is set before Value, because
                        // assigning a Value outside Minimum..Maximum throws; any parsed uint fits.
                        _numBoardNumber.Minimum = new decimal(0);
                        _numBoardNumber.Maximum = new decimal(4294967295);
                        _numBoardNumber.Value = boardNumberValue;
                    }
                }
                // Same steps as the board number, for the channel parameter.
                if (connector.HostParameterSet.Contains(NetXConstants.PARAMETER_CHANNEL_NUMBER))
                {
                    IDataElement channelNumber = connector.HostParameterSet.GetParameter(NetXConstants.PARAMETER_CHANNEL_NUMBER);
                    _lblChannel.Text = channelNumber.VisibleName;
                    if (channelNumber.IsEnumeration)
                    {
                        _comboChannelNumber.Visible = true;
                        _numChannelNumber.Visible = false;
                        _comboChannelNumber.Items.Clear();
                        IEnumerationDataElement enumData = channelNumber as IEnumerationDataElement;

                        foreach (IEnumerationValue item in enumData.EnumerationValues)
                        {
                            int newIndex = _comboChannelNumber.Items.Add(item.VisibleName);
                            if (item.VisibleName == enumData.EnumerationValue.VisibleName)
                                _comboChannelNumber.SelectedIndex = newIndex;
                        }
                    }
                    else
                    {
                        _comboChannelNumber.Visible = false;
                        _numChannelNumber.Visible = true;
                        uint channelNumberValue;
                        uint.TryParse(channelNumber.Value, out channelNumberValue);
                        _numChannelNumber.Minimum = new decimal(0);
                        _numChannelNumber.Maximum = new decimal(4294967295);
                        _numChannelNumber.Value = channelNumberValue;
                    }
                }
            }

            { //MasterID (AutoInit)
                // Runs even without a connector; then the box is disabled and keeps its last
                // checked state.
                IParameter iMasterID = connector != null ? connector.HostParameterSet.GetParameter(2147483650L) : null;
                autoInitCheckBox.Enabled = (iMasterID != null);
                if (iMasterID != null)
                {
                    bool bAutoInit = false;
                    bool.TryParse(iMasterID.Value, out bAutoInit);
                    // The box shows the inverse of the stored flag: "TRUE" (parsed
                    // case-insensitively) unchecks it, while "FALSE" or unparsable text leaves
                    // false and checks it.
                    autoInitCheckBox.Checked = !bAutoInit;
                }
            }

            _bReloadActive = false;
        }

        public void Save(bool bCommit)
        {
            // Under Mono a box takes the first change of its text after its value was set for its own, so a number
            // typed then is not taken when the box is left (no ValueChanged): the numbers shown are taken here,
            // and ValueChanged writes them before the editor commits.
            TakeTypedNumber(_numBoardNumber);
            TakeTypedNumber(_numChannelNumber);
        }

        /// <summary>
        /// Copies the box's text into Value only when it parses and lies within Minimum..Maximum;
        /// otherwise Value is left as is. For example, text "12" over a value of 5 sets 12 and
        /// raises ValueChanged, while text equal to the current value raises nothing.
        /// </summary>
        private static void TakeTypedNumber(NumericUpDown box)
        {
            decimal dValue;
            if (decimal.TryParse(box.Text, out dValue) && dValue >= box.Minimum && dValue <= box.Maximum)
                box.Value = dValue;
        }

        #region event handler

        /// <summary>
        /// Does no reload work itself; the reload happens on the next Paint.
        /// </summary>
        private void _ehParameterChanged(object sender, ParameterChangedEventArgs e)
        {
            _bReload = true;
        }
        /// <summary>
        /// The flag is cleared before Reload, so one change causes one reload; a change arriving
        /// during Reload marks another one for a later paint.
        /// </summary>
        private void NetXPage_Paint(object sender, PaintEventArgs e)
        {
            if (_bReload)
            {
                _bReload = false;
                Reload();
            }
        }
        
        
        #endregion
        #endregion
        /// <summary>
        /// Fixed identifier of this page, independent of the localized PageName.
        /// </summary>
        public string PageIdentifier
        {
            get { return "NetXPage"; }
        }

        /// <summary>
        /// Detaches from the editor's frame when the window handle goes away, if an editor was set.
        /// </summary>
        protected override void OnHandleDestroyed(System.EventArgs e)
        {
            if (_editor != null)
            {
                _editor.ConnectorEditorFrame.ParameterChanged -= _ehParameterChanged;
            }
            base.OnHandleDestroyed(e);
        }

        /// <summary>
        /// Writes the box's decimal as text. A whole number such as 3 is stored as "3". Writes are
        /// skipped while Reload is filling the box or when the parameter is absent.
        /// </summary>
        private void _numBoardNumber_ValueChanged(object sender, System.EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector connector = _editor.ConnectorEditorFrame.GetConnector(_editor.ConnectorId, true);
                if (connector != null)
                {
                    if (connector.HostParameterSet.Contains(NetXConstants.PARAMETER_BOARD_NUMBER))
                    {
                        connector.HostParameterSet.GetParameter(NetXConstants.PARAMETER_BOARD_NUMBER).Value = _numBoardNumber.Value.ToString();
                    }
                }
            }

        }

        /// <summary>
        /// Same as the board handler, for the channel parameter.
        /// </summary>
        private void _numChannelNumber_ValueChanged(object sender, System.EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector connector = _editor.ConnectorEditorFrame.GetConnector(_editor.ConnectorId, true);
                if (connector != null)
                {
                    if (connector.HostParameterSet.Contains(NetXConstants.PARAMETER_CHANNEL_NUMBER))
                    {
                        connector.HostParameterSet.GetParameter(NetXConstants.PARAMETER_CHANNEL_NUMBER).Value = _numChannelNumber.Value.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Maps the selected visible name back to an enumeration value. The first value with that
        /// name wins because of the break, and a name with no match leaves the parameter unchanged.
        /// </summary>
        private void _comboBoardNumber_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector connector = _editor.ConnectorEditorFrame.GetConnector(_editor.ConnectorId, true);
                if (connector != null)
                {
                    if (connector.HostParameterSet.Contains(NetXConstants.PARAMETER_BOARD_NUMBER))
                    {
                        IDataElement boardNumber = connector.HostParameterSet.GetParameter(NetXConstants.PARAMETER_BOARD_NUMBER);
                        if (boardNumber != null && boardNumber.IsEnumeration)
                        {
                            IEnumerationDataElement enumData = boardNumber as IEnumerationDataElement;

                            foreach (IEnumerationValue item in enumData.EnumerationValues)
                            {
                                if (item.VisibleName == _comboBoardNumber.SelectedItem.ToString())
                                {
                                    enumData.EnumerationValue = item;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same as the board handler, for the channel drop-down.
        /// </summary>
        private void _comboChannelNumber_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector connector = _editor.ConnectorEditorFrame.GetConnector(_editor.ConnectorId, true);
                if (connector != null)
                {
                    if (connector.HostParameterSet.Contains(NetXConstants.PARAMETER_CHANNEL_NUMBER))
                    {
                        IDataElement channelNumber = connector.HostParameterSet.GetParameter(NetXConstants.PARAMETER_CHANNEL_NUMBER);
                        if (channelNumber != null && channelNumber.IsEnumeration)
                        {
                            IEnumerationDataElement enumData = channelNumber as IEnumerationDataElement;

                            foreach (IEnumerationValue item in enumData.EnumerationValues)
                            {
                                if (item.VisibleName == _comboChannelNumber.SelectedItem.ToString())
                                {
                                    enumData.EnumerationValue = item;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the inverse of the box, the mirror of Reload's mapping: checked writes "FALSE",
        /// unchecked writes "TRUE". Nothing is written when the parameter id is absent.
        /// </summary>
        private void autoInitCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            if (!_bReloadActive)
            {
                IConnector connector = _editor.ConnectorEditorFrame.GetConnector(_editor.ConnectorId, true);
                if (connector != null)
                {
                    IParameter iMasterID = connector.HostParameterSet.GetParameter(2147483650L);
                    if(iMasterID != null)
                    {
                        if(autoInitCheckBox.Checked)
                            iMasterID.Value = "FALSE";
                        else
                            iMasterID.Value = "TRUE";
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the designer container when there is one, then the base control with its child
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Designer setup. Layout and text come from the resources, and each control's change
        /// handler is wired here. The check box starts checked, so until Reload runs it shows the
        /// state that means a false flag. The numeric boxes are wrapped in BeginInit/EndInit and
        /// the layouts are suspended while properties are set.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NetXPage));
            this._comboChannelNumber = new System.Windows.Forms.ComboBox();
            this._numChannelNumber = new System.Windows.Forms.NumericUpDown();
            this._grpNetx = new System.Windows.Forms.GroupBox();
            this._lblChannel = new System.Windows.Forms.Label();
            this._numBoardNumber = new System.Windows.Forms.NumericUpDown();
            this._lblBoard = new System.Windows.Forms.Label();
            this._comboBoardNumber = new System.Windows.Forms.ComboBox();
            this.autoInitCheckBox = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this._numChannelNumber)).BeginInit();
            this._grpNetx.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numBoardNumber)).BeginInit();
            this.SuspendLayout();
            // 
            // _comboChannelNumber
            // 
            this._comboChannelNumber.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboChannelNumber.FormattingEnabled = true;
            resources.ApplyResources(this._comboChannelNumber, "_comboChannelNumber");
            this._comboChannelNumber.Name = "_comboChannelNumber";
            this._comboChannelNumber.SelectedIndexChanged += new System.EventHandler(this._comboChannelNumber_SelectedIndexChanged);
            // 
            // _numChannelNumber
            // 
            resources.ApplyResources(this._numChannelNumber, "_numChannelNumber");
            this._numChannelNumber.Name = "_numChannelNumber";
            this._numChannelNumber.ValueChanged += new System.EventHandler(this._numChannelNumber_ValueChanged);
            // 
            // _grpNetx
            // 
            this._grpNetx.Controls.Add(this._numChannelNumber);
            this._grpNetx.Controls.Add(this._lblChannel);
            this._grpNetx.Controls.Add(this._numBoardNumber);
            this._grpNetx.Controls.Add(this._lblBoard);
            this._grpNetx.Controls.Add(this._comboBoardNumber);
            this._grpNetx.Controls.Add(this._comboChannelNumber);
            resources.ApplyResources(this._grpNetx, "_grpNetx");
            this._grpNetx.Name = "_grpNetx";
            this._grpNetx.TabStop = false;
            // 
            // _lblChannel
            // 
            resources.ApplyResources(this._lblChannel, "_lblChannel");
            this._lblChannel.Name = "_lblChannel";
            // 
            // _numBoardNumber
            // 
            resources.ApplyResources(this._numBoardNumber, "_numBoardNumber");
            this._numBoardNumber.Name = "_numBoardNumber";
            this._numBoardNumber.ValueChanged += new System.EventHandler(this._numBoardNumber_ValueChanged);
            // 
            // _lblBoard
            // 
            resources.ApplyResources(this._lblBoard, "_lblBoard");
            this._lblBoard.Name = "_lblBoard";
            // 
            // _comboBoardNumber
            // 
            this._comboBoardNumber.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboBoardNumber.FormattingEnabled = true;
            resources.ApplyResources(this._comboBoardNumber, "_comboBoardNumber");
            this._comboBoardNumber.Name = "_comboBoardNumber";
            this._comboBoardNumber.SelectedIndexChanged += new System.EventHandler(this._comboBoardNumber_SelectedIndexChanged);
            // 
            // autoInitCheckBox
            // 
            resources.ApplyResources(this.autoInitCheckBox, "autoInitCheckBox");
            this.autoInitCheckBox.Checked = true;
            this.autoInitCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.autoInitCheckBox.Name = "autoInitCheckBox";
            this.autoInitCheckBox.UseVisualStyleBackColor = true;
            this.autoInitCheckBox.CheckedChanged += new System.EventHandler(this.autoInitCheckBox_CheckedChanged);
            // 
            // NetXPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.autoInitCheckBox);
            this.Controls.Add(this._grpNetx);
            this.Name = "NetXPage";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.NetXPage_Paint);
            ((System.ComponentModel.ISupportInitialize)(this._numChannelNumber)).EndInit();
            this._grpNetx.ResumeLayout(false);
            this._grpNetx.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._numBoardNumber)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
