using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Commands;

using PELTELOR.ElreVia.IECTextEditor;
using PELTELOR.ElreVia.VisualObject;

namespace PELTELOR.ElreVia.VisualElem
{
    /// <summary>
    /// Configuration class for the dialog form
    /// </summary>
    internal sealed class DialogConfiguration
    {
        /// <summary>
        /// the parameters/parameter values
        /// 
        /// (parameter name, value)
        /// </summary>
        private Hashtable _parameters;

        /// <summary>
        /// the result values
        /// 
        /// (index, null)
        /// </summary>
        private Hashtable _resultValues;

        /// <summary>
        /// Convenience.
        /// </summary>
        internal Hashtable Parameters
        {
            get { return _parameters; }
            set { _parameters = value; }
        }

        /// <summary>
        /// Convenience.
        /// </summary>
        internal Hashtable ResultValues
        {
            // Only key presence matters here. ResultTreeTableModel.Selected fills and reads these
            // keys as boxed int row indices.
            get { return _resultValues; }
            set { _resultValues = value; }
        }

        /// <summary>
        /// Initializes a new instance of the DialogConfiguration class.
        /// </summary>
        public DialogConfiguration(){}
    }

    /// <summary>
    /// Editor for individual parameters.
    /// </summary>
    internal sealed class SingleLineIECCellEditor : ITreeTableViewEditor
    {
        /// <summary>
        /// Pixel width of the "..." button at the right of the cell; the text editor gets the rest.
        /// For example, a cell 200 wide gives the editor 176, and the button sits at x = 176.
        /// </summary>
        private const int BUTTON_WITH = 24;

#region data

        /// <summary>
        /// The IEC text editor used for editing the value.
        /// </summary>
        private ISingleLineIECTextEditor _iecTextEditor;

        /// <summary>
        /// Provides input asssistent properties for the IEC text editor.
        /// </summary>
        private Button _btnToAttachInputAssistant;

        /// <summary>
        /// The object on which the parameter check-up 
        /// is based on
        /// </summary>
        private Guid _gdCallingObject = Guid.Empty;

        /// <summary>
        /// The language model of this project is 
        /// needed for the input dialog
        /// </summary>
        private int       _nProjectHandle      = 0;

#endregion data

#region construction

        /// <summary>
        /// Initializes a new instance of the SingleLineIECCellEditor class.
        /// </summary>
		/// <param name="iecTextEditor">an IEC text editor</param>
		/// <param name="gdCallingObject">the concerning object</param>
		/// <param name="nProjectHandle">the project handle</param>
		internal SingleLineIECCellEditor(ISingleLineIECTextEditor iecTextEditor, Guid gdCallingObject, int nProjectHandle)
        {
            // Initialize can later retarget the same instance. The button is created only once,
            // here.
            Initialize(iecTextEditor, gdCallingObject, nProjectHandle);

            _btnToAttachInputAssistant = new Button();
            _btnToAttachInputAssistant.FlatStyle = FlatStyle.Standard;
            _btnToAttachInputAssistant.Text = "...";
            // The shared handler reads everything it needs from the button's Tag, which BeginEdit
            // renews on each edit.
            _btnToAttachInputAssistant.Click += InputAssistantUtilities.OnButtonClick;
        }

#endregion construction

#region methods

        /// <summary>
        /// Set the parameters
        /// </summary>
        /// <param name="iecTextEditor">an IEC text editor</param>
        /// <param name="gdCallingObject">the concerning object</param>
        /// <param name="nProjectHandle">the project handle</param>
        internal void Initialize(ISingleLineIECTextEditor iecTextEditor, Guid gdCallingObject, int nProjectHandle)
        {
            _iecTextEditor = iecTextEditor;
            _gdCallingObject = gdCallingObject;
            _nProjectHandle = nProjectHandle;
        }

        /// <summary>
        /// Callback.
        /// </summary>
        public object AcceptEdit(TreeTableViewNode node, Control control)
        {
            // The IEC editor's text is the only source of the value; node and control are not
            // read.
            return _iecTextEditor.Text;
        }

        /// <summary>
        /// Callback.
        /// </summary>
        public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            // lay the basis
            Panel panel = new Panel();
            panel.Bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.All);
            
            // Column 2 is the value column of DialogParameterTreeTableModel (name, type, value). A
            // null cell is edited as empty text.
            object objMicroTypes = node.CellValues[2];
            if (objMicroTypes == null) objMicroTypes = String.Empty;

            _iecTextEditor.Text = objMicroTypes.ToString();
            _iecTextEditor.SelectAll();

            // The same editor and button are reused for every edit. Adding them to a new panel
            // removes them from the previous parent.
            Control txtEditor = (Control)_iecTextEditor;

            panel.Controls.Add(txtEditor);

            // setup the button which starts the input attachement properties (input assistant)
            _btnToAttachInputAssistant.Size = new Size(BUTTON_WITH, panel.Bounds.Height);
            txtEditor.Size = new Size(panel.Bounds.Width - BUTTON_WITH, panel.Bounds.Height);
            _btnToAttachInputAssistant.Location = new Point(panel.Bounds.Width - BUTTON_WITH, 0);
            // Rebuilt on each edit, so the handler sees the project handle and calling object set
            // by the latest Initialize.
            _btnToAttachInputAssistant.Tag = new InputAssistantButtonInfo(_iecTextEditor, _nProjectHandle, _gdCallingObject);
            panel.Controls.Add(_btnToAttachInputAssistant);

            return panel;
        }

        /// <summary>
        /// Callback.
        /// </summary>
        public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            // Editing never starts on a single click.
            return false;
        }
#endregion methods
    } // class SingleLineIECCellEditor




    /// <summary>
    /// A node containing output parameters.
    /// </summary>
    internal sealed class ResultTreeTableNode : ITreeTableNode
    {
        /// <summary>
        /// Must match the column order added in ResultTreeTableModel: check box first, then the
        /// name.
        /// </summary>
        private const int COLIDX_SELECTED = 0;
        private const int COLIDX_RESULT_NAME = 1;

        #region data

        /// <summary>
        /// the output parameter
        /// </summary>
        private string _stResultName;

        /// <summary>
        /// Flag that indicates whether the 
        /// output parameter is wired to any variable 
        /// </summary>
        private bool _bSelected;

        /// <summary>
        /// Callback target.
        /// </summary>
        private ITreeTableModel _owningModel;

        #endregion data

        #region Construction
        /// <summary>
        /// Initializes a new instance of the ResultTreeTableNode class.
        /// </summary>
        internal ResultTreeTableNode(string stResultName, ITreeTableModel owningModel)
        {
            _stResultName = stResultName;
            _owningModel  = owningModel;
        }
        #endregion Construction

        #region Interface ITreeTableNode

        /// <summary>
        /// Setting this raises no change event. ResultTreeTableModel.Selected raises it for each
        /// row itself.
        /// </summary>
        internal bool Selected
        {
            get { return _bSelected; }
            set { _bSelected = value; }
        }

        /// <summary>
        /// Callback.
        /// </summary>
        public bool HasChildren { get { return false; } }

        /// <summary>
        /// Callback.
        /// </summary>
        public int ChildCount	{ get { return 0; } }

        /// <summary>
        /// Callback.
        /// </summary>
        public ITreeTableNode GetChild(int nIndex)
        {
            return null;
        }

        /// <summary>
        /// Callback.
        /// </summary>
        public int GetIndex(ITreeTableNode node)
        {
            return -1;
        }

        /// <summary>
        /// Callback.
        /// </summary>
        public object GetValue(int nColumnIndex)
        {
            object obj = null;
            switch (nColumnIndex)
            {
                case COLIDX_SELECTED:
                    obj = _bSelected;
                    break;
        
                case COLIDX_RESULT_NAME:
                    obj = _stResultName;
                    break;
        
                default:
                    // Unknown columns yield placeholder text instead of an exception.
                    obj = "???";
                    break;
            }
        
            return obj;
        }

        /// <summary>
        /// Callback.
        /// </summary>
        public bool IsEditable(int nColumnIndex)
        {
            // Only the check box column can be edited.
            return (COLIDX_SELECTED == nColumnIndex);
        }

        /// <summary>
        /// Callback.
        /// </summary>
        public ITreeTableNode Parent { get { return null; } }

        /// <summary>
        /// Callback.
        /// </summary>
        public void SetValue(int nColumnIndex, object value)
        {
            // Other columns and non-bool values are ignored. An accepted value notifies the owning
            // model, so it must not be null.
            if (nColumnIndex == COLIDX_SELECTED &&
                value is bool)
            {
                _bSelected = (bool)value;
                _owningModel.RaiseChanged(new TreeTableModelEventArgs(null, -1, this));
            }
        }

        /// <summary>
        /// Callback.
        /// </summary>
        public void SwapChildren(int nIndex1, int nIndex2) {}

        #endregion Interface ITreeTableNode
    } // class ResultTreeTableNode





    /// <summary>
    /// Model for function block dialog.
    /// </summary>
    internal sealed class ResultTreeTableModel : AbstractTreeTableModel
    {
        #region data
        List<ResultTreeTableNode> _rootNodes = new List<ResultTreeTableNode>();
        #endregion data

        #region Construction

        /// <summary>
        /// Initializes a new instance of the ResultTreeTableModel class.
        /// </summary>
        internal ResultTreeTableModel()
        {
            base.UnderlyingModel.AddColumn(Strings.ResultUse_Label, HorizontalAlignment.Center, CheckBoxTreeTableViewRenderer.CheckBox, CheckBoxTreeTableViewEditor.CheckBox, true);
            base.UnderlyingModel.AddColumn(Strings.ResultValue_Label, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);        


            // One row per entry of a localized string split on ';'. For example, "A;B" gives rows
            // 0 and 1, and an empty string still gives one row with an empty name.
            string stResult = Strings.InputDialog_Result;

            // initialize the model for the result tree table
            string[] aszResults = stResult.Split(new char[1] { ';' });

            // fill it with the read out output parameters
            if ((null != aszResults) && (0 < aszResults.Length))
            {
                for (int i = 0; i < aszResults.Length; i++)
                {
                    ResultTreeTableNode node = new ResultTreeTableNode(aszResults[i], this);
                    base.UnderlyingModel.AddRootNode(node);
                    _rootNodes.Add(node);
                }
            }
        }
        #endregion Construction

        #region Methods

        /// <summary>
        /// Keys are boxed int positions in _rootNodes order, with null values, matching
        /// DialogConfiguration.ResultValues. A key of another numeric type, such as long, never
        /// matches ContainsKey(i).
        /// </summary>
        internal Hashtable Selected
        {
            get
            {
                Hashtable ht = new Hashtable();
                int i = 0;
                foreach (ResultTreeTableNode node in _rootNodes)
                {
                    if (node.Selected)
                        ht.Add(i, null);
                    i++;
                }
                return ht;
            }
            set
            {
                // A null table leaves the rows as they are. Otherwise every row is rewritten: rows
                // missing from the table are cleared, and a change is raised for each row.
                if (null != value)
                {
                    Hashtable htSelected = value;
                    int i = 0;
                    foreach (ResultTreeTableNode node in _rootNodes)
                    {
                        node.Selected = htSelected.ContainsKey(i);
                        base.RaiseChanged(new TreeTableModelEventArgs(null, -1, node));
                        i++;
			        }
		        }
	        }
	    }
        #endregion Methods        
    } // class ResultTreeTableModel



    /// <summary>
    /// Model for function block dialog.
    /// </summary>
    internal sealed class DialogParameterTreeTableModel : AbstractTreeTableModel
    {
        #region data
        /// <summary>
        /// number of rows
        /// </summary>
        int _iRowCount;

        /// <summary>
        /// Flag indicating whether there is at least one output parameter
        /// </summary>
        bool _bHasOutputParameters;
        List<DialogParameterTreeTableNode> _rootNodes = new List<DialogParameterTreeTableNode>();
        #endregion data

        #region Construction

        /// <summary>
        /// Initializes a new instance of the DialogParameterTreeTableModel class.
        /// </summary>
        internal DialogParameterTreeTableModel(IVisualInterfaceVariable[] parameters, ISingleLineIECTextEditor iecTextEditor, Guid gdCallingObject, int nProjectHandle)
        {
            // Name, type, value. Only the value column is editable, through
            // SingleLineIECCellEditor, which reads column 2.
            base.UnderlyingModel.AddColumn(Strings.DialogParameterName_Label, HorizontalAlignment.Left, IconLabelTreeTableViewRenderer.NormalString, IconTextBoxTreeTableViewEditor.TextBox, false);
            base.UnderlyingModel.AddColumn(Strings.DialogParameterType_Label, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            base.UnderlyingModel.AddColumn(Strings.DialogParameterValue_Label, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, new SingleLineIECCellEditor(iecTextEditor, gdCallingObject, nProjectHandle), true);


            // With null or empty parameters, the row count stays 0 and the output flag stays
            // false.
            if (null != parameters && 0 < parameters.Length)
            {
                _iRowCount = 0;
                _bHasOutputParameters = false;

                // initialize the model for the parameters tree table
                for (int i = 0; i < parameters.Length; i++)
                {
                    // Only these variable types get a row, so RowCount can be smaller than
                    // parameters.Length.
                    if (Operator.VarInput == parameters[i].VariableType ||
                        Operator.VarInputOutput == parameters[i].VariableType ||
                        186 == (int)parameters[i].VariableType ||
                        Operator.VarOutput == parameters[i].VariableType ||
                        Operator.VarOutputRetain == parameters[i].VariableType )
                    {
                        DialogParameterTreeTableNode model = new DialogParameterTreeTableNode(parameters[i], this);
                        base.UnderlyingModel.AddRootNode(model);
                        _rootNodes.Add(model);
                        _iRowCount++;

                        // VarOutputRetain rows are shown but do not set HasOutputParameters.
                        if (Operator.VarInputOutput == parameters[i].VariableType ||
                            186 == (int)parameters[i].VariableType || 
                            Operator.VarOutput == parameters[i].VariableType)
                        {
                            _bHasOutputParameters = true;
                        }
                    }
                }
            }


        }
        #endregion Construction

        #region Methods
        internal int RowCount
        {
            get{ return _iRowCount; }
        }

        internal bool HasOutputParameters
        {
            get{ return _bHasOutputParameters; }
        }

        /// <summary>
        /// Flag.
        /// 
        /// true, if at least one output parameter of the FB is wired to a 
        /// variation point variable
        /// </summary>
        internal bool OutputParametersConfigured
        {
            get
            {
                bool bOneOutputParamConfigured = false;
                if (this.HasOutputParameters)
                {
                    foreach (DialogParameterTreeTableNode node in _rootNodes)
                    {
                        // The same type set as the constructor's output check. A row counts once
                        // its value text is not empty.
                        if (Operator.VarInputOutput == node.ParameterType ||
                            186                     == (int)node.ParameterType ||
                            Operator.VarOutput      == node.ParameterType)
                        {
                            if (!String.IsNullOrEmpty(node.ParameterValue))
                            {
                                bOneOutputParamConfigured = true;
                                break;
                            }
                        }
                    }
                }

                return bOneOutputParamConfigured;
            }
        }
        /// <summary>
        /// Keyed by parameter name. Hashtable.Add throws on a duplicate or null name, and values
        /// may be null.
        /// </summary>
        internal Hashtable Parameters
        {
            get
            {
                Hashtable ht = new Hashtable();
                foreach (DialogParameterTreeTableNode node in _rootNodes)
                {
                    ht.Add(node.ParameterName, node.ParameterValue);
                }
                return ht;
            }
            set
            {
                // Only names present with a string value overwrite a row; other rows keep their
                // value. A change is still raised for every row.
                if (null != value)
                {
                    Hashtable htParameters = value;
                    object obj;
                    foreach (DialogParameterTreeTableNode node in _rootNodes)
                    {
                        obj = htParameters[node.ParameterName];
                        if (null != obj && obj is string) 
                            node.ParameterValue   = (string)obj;

				        base.RaiseChanged(new TreeTableModelEventArgs(null, -1, node));
                    }
		        }
	        }
        }
        #endregion Methods  
    } // class DialogParameterTreeTableModel
}
