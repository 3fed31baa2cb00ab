namespace PELTELOR.ElreVia.VisualElem
{
    using System;
    using System.Windows.Forms;
    using System.Drawing;
    using System.Collections.Generic;
    using System.Collections;
    #region using directives

    using PELTELOR.ElreVia.VisualObject;
    using PELTELOR.ElreVia.Core.Components;
    using PELTELOR.ElreVia.IECTextEditor;

    using PELTELOR.ElreVia.Controls.Controls;
    #endregion

    /// <summary>
    /// The control of plc open dialog input action.
    /// </summary>
    public partial class InputOpenDialogControl : UserControl, IInputActionControl
    {
        /// <summary>
        /// Container for dialog configurations made for different dialog names.
        /// </summary>
        private Dictionary<string, DialogConfiguration> _configuration = new Dictionary<string, DialogConfiguration>();

        /// <summary>
        /// Initializes a new instance of the InputOpenDialogControl class.
        /// </summary>
        public InputOpenDialogControl()
        {
            this.InitializeComponent();

            // The list is filled once, at construction, and leaves out numpads and keypads.
            string[] configuredDialogs = Utilities.GetAllDialogs(DialogSearchType.AllWithoutNumpadsKeypads);
            if (configuredDialogs.Length > 0)
            {
                this._cbDialog.Items.AddRange(configuredDialogs);
            }
            // One result model is kept for the life of the control, and its selection is reset
            // whenever the dialog changes.
            _resultTable.Model = new ResultTreeTableModel();
        }

        #region IInputActionControl Members

        /// <summary>
        /// Initializes the bounds of the control.
        /// </summary>
        /// <param name="nodeBounds">The bounds of the tree node the control belongs to.</param>
        /// <param name="viewBounds">The bounds of the tree view		.</param>
        public void InitializeBounds(Rectangle nodeBounds, Rectangle viewBounds)
        {
            //Set size of control
            Location = new Point(20, 30);
            BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            // Leaves a margin against the node and view bounds. For example, a node at X 100 with
            // Width 300 and a view 500 high give a 360 by 440 control.
            Size = new Size(nodeBounds.X + nodeBounds.Width - 40, viewBounds.Height - 60);

            this._pnConfiguration.Location = new Point(1, 1);
            // The panel sits 1 pixel inside on each side of the FixedSingle border, so it is 2
            // smaller: 358 by 438 in the example above.
            this._pnConfiguration.Size = new Size(nodeBounds.X + nodeBounds.Width - 40 - 2, viewBounds.Height - 60 - 2);
        }

        /// <summary>
        /// Sets the position offset of the IL input action.
        /// </summary>
        /// <param name="lPositionOffset">The position offset of the IL input action.</param>
        public void SetPositionOffset(long lPositionOffset, Control control)
        {
            //Not Supported
        }

        /// <summary>
        /// Gets the position offset of the input action.
        /// </summary>
        /// <returns>The position offset of the input action.</returns>
        public long GetPositionOffset(Control control)
        {
            //Not Supported
            return ControlPositionHelper.CombinePosition(0, 0);
        }
        #endregion

        ///<summary>
        ///Gets or sets the dialogname.
        ///</summary>
        public string Dialog
        {
            get
            {
                if (null != this._cbDialog.SelectedItem)
                    return this._cbDialog.SelectedItem.ToString();
                else
                    return string.Empty;
            }
            set
            {
                string stDialog = (null == value) ? string.Empty : value.ToString();
                bool bSelected = false;
                // There is no break, so if several items share the same text, the last match is
                // selected.
                for (int i = 0; i < _cbDialog.Items.Count; i++)
                {
                    if (_cbDialog.Items[i].ToString().Equals(stDialog))
                    {
                        _cbDialog.SelectedIndex = i;
                        bSelected = true;
                    }
                }
                // An empty or null name with no matching item falls back to the first entry, which
                // needs at least one item in the list. A non-empty name that is not in the list
                // leaves the selection unchanged.
                if (!bSelected && string.IsNullOrEmpty(stDialog))
                    _cbDialog.SelectedIndex = 0;
            }
        }

        ///<summary>
        ///Gets or sets the parameters, that are connected with a dialog call, those are shown left side.
        ///</summary>
        internal Hashtable Parameters
        {
            get
            {
                // Before any dialog is chosen there is no parameter model, and an empty table is
                // returned.
                if (this._parameterTable.Model is DialogParameterTreeTableModel)
                    return ((DialogParameterTreeTableModel)this._parameterTable.Model).Parameters;
                else
                    return new Hashtable();
            }
            set
            {
                if (this._parameterTable.Model is DialogParameterTreeTableModel)
                    ((DialogParameterTreeTableModel)this._parameterTable.Model).Parameters = value;
            }
        }

        ///<summary>
        ///Gets or sets the result values, that are shown on the right side.
        ///</summary>
        internal Hashtable ResultValues
        {
            get
            {
                if (this._resultTable.Model is ResultTreeTableModel &&
                    this._parameterTable.Model is DialogParameterTreeTableModel)
                {
                    // With no output parameters the result selection is reported as empty, so it
                    // is neither stored nor written back.
                    if (((DialogParameterTreeTableModel)this._parameterTable.Model).HasOutputParameters)
                        return ((ResultTreeTableModel)this._resultTable.Model).Selected;
                    else
                        return new Hashtable();
                }
                else
                    return new Hashtable();
            }
            set
            {
                if (this._resultTable.Model is ResultTreeTableModel)
                    ((ResultTreeTableModel)this._resultTable.Model).Selected = value;
            }
        }

        /// <summary>
        /// Some output parameters are configured.
        /// </summary>
        internal bool OutputParametersConfigured
        {
            get
            {
                return (this._parameterTable.Model is DialogParameterTreeTableModel &&
                    ((DialogParameterTreeTableModel)this._parameterTable.Model).OutputParametersConfigured);
            }
        }

        ///<summary>
        ///ralization of the SelectedIndexChanged event of the dialog combobox
        ///</summary>
        private void _cbDialog_SelectedIndexChanged(object sender, EventArgs e)
        {
            object item = this._cbDialog.SelectedItem;
            if (null != item)
            {
                string dialog = item.ToString();
                if (!string.IsNullOrEmpty(dialog))
                {
                    //save configuraion for previous dialog
                    if (!string.IsNullOrEmpty(this._stPrevDialog))
                    {
                        if (_configuration.ContainsKey(this._stPrevDialog))
                        {
                            // Dictionary.Add throws on an existing key, so any stored
                            // configuration for the previous dialog is removed before the fresh
                            // snapshot is added.
                            _configuration.Remove(this._stPrevDialog);
                        }
                        DialogConfiguration prevConfiguration = new DialogConfiguration();
                        // These getters still read the previous dialog's model, so this snapshot
                        // must be taken before the parameter model is replaced below.
                        prevConfiguration.Parameters = Parameters;
                        prevConfiguration.ResultValues = ResultValues;
                        _configuration.Add(this._stPrevDialog, prevConfiguration);
                    }
                    //parameters for new dialog model
                    IVisualInterfaceVariable[] arrVar = Utilities.DetermineDialogParameters(dialog,
                        this._nProjectHandle, this._gdCallingObject);
                    // Checked only in debug builds. A null array would otherwise reach the model
                    // constructor.
                    System.Diagnostics.Debug.Assert(null != arrVar);

                    DialogParameterTreeTableModel parameterModel = new DialogParameterTreeTableModel(
                        arrVar, this._iecTextEditor, this._gdCallingObject, this._nProjectHandle);
                    this._parameterTable.Model = parameterModel;
                    // A dialog without parameters hides the parameter table.
                    this._parameterTable.Visible = 0 < parameterModel.RowCount;
                    this._resultTable.Visible = parameterModel.HasOutputParameters;
                    this._lblUpdate.Visible = parameterModel.HasOutputParameters;

                    // Clears selections left over from the previous dialog; a stored configuration
                    // for the new dialog may set them again below.
                    if (null != this._resultTable.Model)
                        ((ResultTreeTableModel)this._resultTable.Model).Selected = new Hashtable();

                    //if new dialog already configured - take over configuration
                    if (_configuration.ContainsKey(dialog))
                    {
                        DialogConfiguration configuration = _configuration[dialog];
                        //sets Parameters and ResultValues
                        Parameters = configuration.Parameters;
                        ResultValues = configuration.ResultValues;
                    }

                    // Remembered so the next selection change knows which dialog's settings to
                    // save.
                    this._stPrevDialog = dialog;
                }
            }
        }

        /// <summary>
        /// Initialize the intellisenseitems for the table.
        /// </summary>
        /// <param name="nProjectHandle">Handle to the active project.</param>
        /// <param name="gdObject">Accesspath for where you need the intellisense items.</param>
        internal void InitializeIntellisense(int nProjectHandle, Guid gdObject)
        {
            // Only the first call takes effect. Later calls with another project handle or object
            // are ignored.
            if (null == _iecTextEditor)
            {
                this._iecTextEditor = (ISingleLineIECTextEditor)ComponentManager.Singleton.CreateInstance(Guids.SingleLineIECTextEditor);
                this._iecTextEditor.InputAssistantCategories = CommonInputAssistantCategories.Singleton.GetExpressionCategoriesWithContext(nProjectHandle, gdObject);
                this._iecTextEditor.SetIntelliSenseItemsCallback(new PELTELOR.ElreVia.IECTextEditor.IntelliSenseItemsCallback(this.EditorIntellisenseCallback));
                this._nProjectHandle = nProjectHandle;
                this._gdCallingObject = gdObject;
                // A model created before this call gets no editor through its constructor, so the
                // editor of column index 2 is initialized here instead.
                if (null != this._parameterTable.Model && 2 <= this._parameterTable.Model.ColumnCount)
                {
                    ITreeTableViewEditor editor = this._parameterTable.Model.GetColumnEditor(2);
                    if (null != editor && editor is SingleLineIECCellEditor)
                    {
                        SingleLineIECCellEditor cellEditor = (SingleLineIECCellEditor)editor;
                        cellEditor.Initialize(_iecTextEditor, _gdCallingObject, _nProjectHandle);
                    }
                }
            }
        }

        private void EditorIntellisenseCallback(string stAccessPath, out Icon[] icons, out string[] texts, out string[] descriptions, out bool bIncludeKeywordsIfAppropriate)
        {
            InputAssistantUtilities.GeneralIntellisenseCallbackHelper(stAccessPath, out icons, out texts, out descriptions, out bIncludeKeywordsIfAppropriate, _nProjectHandle, _gdCallingObject, false);
        }

        /// <summary>
        /// The columns are re-sized to the right value.
        /// </summary>
        private void _parameterTable_AfterEditAccepted(object sender, TreeTableViewEditEventArgs e)
        {
            if (null != this._iColWidths && null != _parameterTable.Columns && 
                0 < _parameterTable.Columns.Count)
            {
                // Uses the smaller count in case the number of columns changed between BeforeEdit
                // and AfterEditAccepted.
                int count = Math.Min(_parameterTable.Columns.Count, _iColWidths.Length);
                for (int i = 0; i < count; i++)
                    _parameterTable.Columns[i].Width = _iColWidths[i];
            }
        }

        /// <summary>
        /// Stores the size of the columns of the top table.
        /// </summary>
        private void _parameterTable_BeforeEdit(object sender, TreeTableViewEditEventArgs e)
        {
            // Reset first so widths from an earlier edit are not restored when the table has no
            // columns.
            this._iColWidths = null;
            if (null != _parameterTable.Columns && 0 < _parameterTable.Columns.Count)
            {
                this._iColWidths = new int[_parameterTable.Columns.Count];
                for (int i = 0; i < _parameterTable.Columns.Count; i++)
                    this._iColWidths[i] = _parameterTable.Columns[i].Width;
            }
        }
    }
}
