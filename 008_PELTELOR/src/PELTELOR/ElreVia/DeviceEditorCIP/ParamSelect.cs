/*
 * Shows a dialog where the user either picks one or more device parameters from a tree built from
 * the editor's EDS file, or defines a generic parameter by hand with a name, data type, bit
 * length, class, instance, attribute and value. SetFormData must run before the dialog is shown.
 * It loads the parameter and group lists, builds the tree through Refill, and then selects either
 * the first row for a new entry or the row whose link path matches the edited entry. Selecting a
 * row copies that parameter into the shared _itemholder and mirrors it into the inputs. The
 * generic checkbox swaps the tree for an empty model and unlocks the manual inputs. The OK handler
 * validates the value, writes the inputs back into _itemholder, and callers then read GetFormData,
 * or GetFormDataArray when several rows are selected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Controls.Controls;

using PELTELOR.ElreVia.DeviceEditorCIP.Ctrl;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.DeviceEditorCIP
{
    [AssociatedOnlineHelpTopic("core_EthernetIP_Configuration_Editor.chm::/ethernetip_target_userparameter.htm")]
    public class ParamSelect : Form
    {
        /// <summary>
        /// Editor passed to SetFormData. Its device's EDS file supplies every parameter and group
        /// shown, so it must be set before Refill runs.
        /// </summary>
        CIPTargetEditorBase _editor;
        /// <summary>
        /// _bUpdate is true only while SetFormData runs, so the show-groups handler does not
        /// rebuild the tree during setup. _bEditMode is true when an existing entry was passed in.
        /// _bItemHolderIsGeneric stops the generic checkbox handler from replacing _itemholder when
        /// it already holds a generic or unmatched entry.
        /// </summary>
        private bool _bUpdate = false, _bEditMode = false, _bItemHolderIsGeneric = false;
        /// <summary>
        /// Tree models built on demand by Refill and cached so that toggling the show-groups box
        /// only swaps models. SetFormData clears both caches so a new editor's file gets read.
        /// </summary>
        private ParamSelectModel _ModelWithGroups = null;
        private ParamSelectModel _ModelWithoutGroups = null;
        /// <summary>
        /// True only while SelectItemHolder runs. In that window the selection handler keeps the
        /// entry's value in _tbValue and copies it into _itemholder, instead of overwriting it with
        /// the parameter's default.
        /// </summary>
        private bool _bShowActive = false;
        private System.ComponentModel.IContainer components = null;
        private ExtendedTreeTableView _parametersTree;
        private System.Windows.Forms.Button _btOK;
        private System.Windows.Forms.Button _btCancel;
        private System.Windows.Forms.Label _lblValue;
        private System.Windows.Forms.NumericUpDown _numLength;
        private System.Windows.Forms.Label _lblLength;
        private System.Windows.Forms.TextBox _tbName;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox _comboDataType;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private System.Windows.Forms.NumericUpDown _numClass;
        private System.Windows.Forms.Label _lblClass;
        private System.Windows.Forms.NumericUpDown _numAttribute;
        private System.Windows.Forms.Label _lblAttribute;
        private System.Windows.Forms.NumericUpDown _numInstance;
        private System.Windows.Forms.Label _lblInstance;
        private System.Windows.Forms.ComboBox _cbEnum;
        private System.Windows.Forms.TextBox _tbValue;
        private System.Windows.Forms.CheckBox _ckShowGroups;
        private System.Windows.Forms.CheckBox _ckGenericParameter;
        /// <summary>
        /// Working copy that every input edits and that GetFormData returns. Selecting a parameter
        /// row clones that parameter into it, and generic mode may replace it with a fresh
        /// instance.
        /// </summary>
        private CIPParameter _itemholder = new CIPParameter();
        /// <summary>
        /// Replaced in SetFormData by the EDS file's full parameter list and group list, which
        /// Refill reads.
        /// </summary>
        private List<CIPParameter> _parameters = new List<CIPParameter>();
        private List<CIPParameterGroup> _groups = new List<CIPParameterGroup>();

        /// <summary>
        /// The designer's item list is cleared and refilled with a fixed set of elementary type
        /// names. The data type handler and the OK handler read the chosen name back as the
        /// parameter's data type.
        /// </summary>
        public ParamSelect()
        {
            InitializeComponent();
            _comboDataType.Items.Clear();
            this._comboDataType.Items.AddRange(new object[] {
            "BOOL",
            "BYTE",
            "INT",
            "UINT",
            "USINT",
            "SINT",
            "DINT",
            "UDINT",
            "LINT",
            "WORD",
            "DWORD",
            "LWORD",
            "REAL",
            "LREAL"}); 
        }
     
        /// <summary>
        /// Sizes each column to its content, then fits the columns to the control's width.
        /// </summary>
        private void AdjustColumnWidths()
        {
            for (int i = 0;i < _parametersTree.Columns.Count;i++)
            {
                _parametersTree.AdjustColumnWidth(i, true);
            }
            _parametersTree.FitToControl(true, false);
        }

        /// <summary>
        /// Returns the first selected row only when it is a parameter. A group row or a row without
        /// a ParamSelectNode gives null, so callers treat a selected group like no selection.
        /// </summary>
        private ParamSelectNode GetSelectedParamNode()
        {
            if (_parametersTree.SelectedNodes.Count == 0)
                return null;

            TreeTableViewNode TableNode = _parametersTree.SelectedNodes[0];
            if (TableNode == null)
                return null;

            ParamSelectNode ParamNode = _parametersTree.GetModelNode(TableNode) as ParamSelectNode;

            if (ParamNode != null)
            {
                if (ParamNode.IsParamGroup)
                    return null;
                return ParamNode;
            }

            return null;
        }

        /// <summary>
        /// Same as the overload above but for the selected row at iIndex. An index past the
        /// selection count returns null instead of throwing.
        /// </summary>
        private ParamSelectNode GetSelectedParamNode(int iIndex)
        {
            if (iIndex >= _parametersTree.SelectedNodes.Count)
                return null;

            TreeTableViewNode TableNode = _parametersTree.SelectedNodes[iIndex];

            if (TableNode == null)
                return null;

            ParamSelectNode ParamNode = _parametersTree.GetModelNode(TableNode) as ParamSelectNode;

            if (ParamNode != null)
            {
                if (ParamNode.IsParamGroup)
                    return null;
                return ParamNode;
            }

            return null;
        }

        /// <summary>
        /// Counts every selected row, group rows included. GetFormDataArray sizes its result by
        /// this number.
        /// </summary>
        public int GetNumberSelected()
        {
            if (_parametersTree.SelectedNodes != null)
                return _parametersTree.SelectedNodes.Count;
            return 0;
        }

        /// <summary>
        /// Picks the grouped or flat model from the show-groups box and builds it only if it is not
        /// cached. Only parameters that are writable and have a non-zero link path are shown.
        /// Example: with parameters A, B and C, and group G holding A and a read-only B, the tree
        /// shows G with A inside it and C at top level, and B appears nowhere.
        /// </summary>
        private void Refill()
        {
            // Column auto-adjusting is turned off while nodes are added and turned back on
            // afterwards. The BeginUpdate call pairs with the EndUpdate at the end.
            _parametersTree.BeginUpdate();
            _parametersTree.KeepColumnWidthsAdjusted = false;
            
            if (_ckShowGroups.Checked)
            {
                _parametersTree.ShowPlusMinus = true;
                if(_ModelWithGroups == null)
                {
                    // Copy of all parameters. Each group's members are taken out of it, so
                    // whatever is left becomes the ungrouped top-level rows.
                    List<CIPParameter> list = new List<CIPParameter>();
                    list.AddRange(_parameters);
                    _ModelWithGroups = new ParamSelectModel(_parametersTree);
                    foreach (CIPParameterGroup grp in _groups)
                    {
                        List<CIPParameter> paramfouradlist = _editor.device.EDSFile.GetParameterOfGroup(grp);
                        if(paramfouradlist != null && paramfouradlist.Count > 0)
                        {

                            // A member is removed from the ungrouped copy before it is filtered,
                            // so a filtered-out group member does not reappear at top level. The
                            // index steps back after RemoveAt so the element that slides into the
                            // freed slot is still checked. The list returned for the group is
                            // itself trimmed.
                            for (int i = 0; i < paramfouradlist.Count; i++)
                            {
                                if (list.Contains(paramfouradlist[i]))
                                {
                                    list.Remove(paramfouradlist[i]);
                                }
                                if (paramfouradlist[i].IsReadonly || paramfouradlist[i].LinkPath == null || paramfouradlist[i].LinkPath.IsZero)
                                {
                                    paramfouradlist.RemoveAt(i);
                                    i--;
                                }
                            }
                            // Groups with no remaining members get no node.
                            if (paramfouradlist.Count > 0)
                            {
                                _ModelWithGroups.AddParameterGroup(grp, paramfouradlist);
                            }                       
                        }
                    }
                    foreach (CIPParameter param in list)
                    {
                        if (!param.IsReadonly && param.LinkPath != null && !param.LinkPath.IsZero)
                        {
                                _ModelWithGroups.AddParameterNode(param);                         
                        }
                    }
                }
                _parametersTree.Model = _ModelWithGroups;   
            }
            else
            {
                _parametersTree.ShowPlusMinus = false;
                if(_ModelWithoutGroups == null)
                {
                   _ModelWithoutGroups = new ParamSelectModel(_parametersTree);
                    foreach (CIPParameter param in _parameters)
                    {
                        if (!param.IsReadonly && param.LinkPath != null && !param.LinkPath.IsZero)
                        {
                            _ModelWithoutGroups.AddParameterNode(param);
                        }
                    }
                }              
                _parametersTree.Model = _ModelWithoutGroups;   
            }

            _parametersTree.KeepColumnWidthsAdjusted = true;
            _parametersTree.EndUpdate();
        }
        
        /// <summary>
        /// Order matters here. _bUpdate is raised first so that setting the show-groups box below
        /// does not trigger Refill through its handler, and Refill is then called once explicitly.
        /// Class, instance and attribute are widened to 0 to 65535, replacing the designer's 1 to
        /// 64. Length is limited to 8 to 64 bits in steps of 8.
        /// </summary>
        public void SetFormData(CIPParameter entry, CIPTargetEditorBase _editor)
        {
            _bUpdate = true;
            this._ModelWithGroups = null;
            this._ModelWithoutGroups = null;
            this._editor = _editor;
            _parametersTree.MultiSelect = true;
            _numClass.Minimum = 0;
            _numClass.Increment = 1;
            _numClass.Maximum = 65535;
            _numAttribute.Minimum = 0;
            _numAttribute.Increment = 1;
            _numAttribute.Maximum = 65535;
            _numInstance.Minimum = 0;
            _numInstance.Increment = 1;
            _numInstance.Maximum = 65535;
            
            _numLength.Minimum = 8;
            _numLength.Maximum = 64;
            _numLength.Increment = 8;
     
            _parameters = _editor.device.EDSFile.GetAllParameters;
            _groups = _editor.device.EDSFile.GetParamGroupList();

            // Without groups the box is unchecked and locked, which gives the flat view.
            if (_groups.Count == 0)
            {
                _ckShowGroups.Checked = false;
                _ckShowGroups.Enabled = false;
            }
            else
            {
                _ckShowGroups.Checked = true;
                _ckShowGroups.Enabled = true;
            }
 
            _parametersTree.BeginUpdate();
            this.Refill();
     
            // For a new entry, an empty tree forces generic mode and locks the checkbox. Setting
            // Checked runs the generic handler, which builds a generic _itemholder. Otherwise the
            // first row is selected and focused.
            if (entry == null)
            {
                _bEditMode = false;  
                if (_parametersTree.VisibleRowCount == 0)
                {
                    _ckGenericParameter.Checked = true;
                    _ckGenericParameter.Enabled = false;
                }
                else
                {
                    _parametersTree.Nodes[0].Selected = true;
                    _parametersTree.Nodes[0].Focus(0);
                    _ckGenericParameter.Enabled = true;
                }
            }
            else
            {
                _bEditMode = true;
       
                // In edit mode the holder gets a fresh packed EPath before Clone copies the
                // entry's fields over it.
                _itemholder.LinkPath = new EPath(EPath.EPathType.PACKED);
                _itemholder.Clone(entry);         
            }
         
            // set _itemholder params
            _tbName.Text = _itemholder.stParameterName;
            _tbValue.Text = _itemholder.stValue;
            // A data size of 0 leaves the length unchanged. An out-of-range result is swallowed
            // and also leaves it unchanged: a size of 16 bytes gives 128 bits, which is above the
            // maximum of 64.
            try
            {
                if (_itemholder.byDataSize != 0)
                    _numLength.Value = _itemholder.byDataSize * 8;
            }
            catch { }
            _comboDataType.Text = _itemholder.stDatatype;

            if (_itemholder.LinkPath != null)
            {
                try
                {
                    // Only the first CIP object in the link path fills class, instance and
                    // attribute. Any exception while reading the path leaves those fields as they
                    // were.
                    CIPObject[] objects = _itemholder.LinkPath.GetCIPObjects();
                    if ((objects != null) && (objects.Length > 0))
                    {
                        _numInstance.Value = objects[0].uiInstance;
                        _numClass.Value = objects[0].usClass;
                        _numAttribute.Value = objects[0].usAttribute;
                    }
                }
                catch { }
            }
            // Runs after _tbValue is filled, because ShowEnum matches enum values against its
            // text.
            this.SelectItemHolder();
            this.ShowEnum();
            _parametersTree.EndUpdate();
            _bUpdate = false;
        }

        public CIPParameter GetFormData
        {
            get { return _itemholder; }
        }

        /// <summary>
        /// Returns one slot per selected row. Each parameter row yields a new copy of its
        /// parameter, with stValue set to the parameter's default. A group row leaves its slot
        /// null.
        /// </summary>
        public CIPParameter[] GetFormDataArray
        {
            get 
            {
                int iNumber = GetNumberSelected();
                CIPParameter[] retval = new CIPParameter[iNumber];
                for (int i = 0; i < retval.Length; i++)
                {
                    ParamSelectNode param = GetSelectedParamNode(i);
                    if (param != null)
                    {
                        retval[i] = new CIPParameter();
                        retval[i].Clone(param.ParamData);
                        retval[i].stValue = param.ParamData.stDefault;
                    }
                }
   
                return retval; 
            }
        }

        /// <summary>
        /// In generic mode the length stays disabled whatever bOn is, because there the length
        /// follows from the chosen data type.
        /// </summary>
        private void SwitchOnOffInputs(bool bOn)
        {
            _tbName.Enabled = bOn;
            _comboDataType.Enabled = bOn;
            _numAttribute.Enabled = bOn;
            _numClass.Enabled = bOn;
            _numInstance.Enabled = bOn;
            if (!_ckGenericParameter.Checked)
                _numLength.Enabled = bOn;  
            else
                _numLength.Enabled = false;
        }

        /// <summary>
        /// Handles three cases. One writable parameter row loads it into _itemholder. A read-only
        /// row only switches the inputs off. Anything else clears the inputs and decides whether OK
        /// is enabled. The fields of a tree parameter are shown but locked, and only the value is
        /// editable.
        /// </summary>
        private void OnTreeTableViewSelectionChanged(object sender, EventArgs e)
        {
            ParamSelectNode paramNode = GetSelectedParamNode();              
            if (paramNode != null && _parametersTree.SelectedNodes.Count == 1 && paramNode.IsParameter)
            {             
                SwitchOnOffInputs(false);
                if (paramNode.ParamData.IsReadonly == false)
                {
                    // A data size of 0 with a named data type is reported as an unsupported type.
                    // _itemholder and the OK button are then left unchanged.
                    if (paramNode.ParamData.byDataSize == 0 && paramNode.ParamData.stDatatype != "")
                    {
                        SystemInstances.Engine.MessageService.Error(Strings.UnsupportedDatatype);
                    }
                    else
                    {
                        _btOK.Enabled = true;
                        _tbValue.Enabled = true;
                        _cbEnum.Enabled = true;
                        _itemholder.Clone(paramNode.ParamData);

                        // Length is shown in bits. A data size of 4 gives 32, which is in range
                        // and is set. A size of 16 gives 128, which is skipped.
                        uint iSize = _itemholder.byDataSize * 8u;
                        if (iSize >= _numLength.Minimum && iSize <= _numLength.Maximum)
                            _numLength.Value = iSize;
                        _tbName.Text = _itemholder.stParameterName;
                        _comboDataType.SelectedItem = _itemholder.stDatatype;
              
                        try
                        {
                            if (_itemholder.LinkPath != null)
                            {
                                CIPObject[] objects = _itemholder.LinkPath.GetCIPObjects();
                                if ((objects != null) && (objects.Length > 0))
                                {
                                    _numClass.Value = objects[0].usClass;
                                    _numInstance.Value = objects[0].uiInstance;
                                    _numAttribute.Value = objects[0].usAttribute;
                                }
                            }
                
                        }
                        catch  {} 

                        //make sure to have datatype in combobox
                        if ((string)_comboDataType.SelectedItem != _itemholder.stDatatype)
                            _comboDataType.Text = _itemholder.stDatatype;

                        // Hex defaults are shown in IEC notation: "0x1f" becomes "0X1F" and then
                        // "16#1F". An empty default displays as "0".
                        string stValue = _itemholder.stDefault.ToUpperInvariant();
                        if (stValue.Contains("0X"))
                            stValue = stValue.Replace("0X", "16#");
                   
                        // In normal selection the default becomes the displayed value. During
                        // SelectItemHolder the edited entry's value already in _tbValue is kept
                        // and copied into the holder.
                        if (!_bShowActive)
                        {
                            if (stValue != "") 
                                _tbValue.Text = stValue;
                            else
                                _tbValue.Text = "0";
                        }
                        else
                            _itemholder.stValue = _tbValue.Text;
                    }
                }

                this.ShowEnum();
            }
            else
            {
                SwitchOnOffInputs(false);
                _tbValue.Enabled = false;
                _cbEnum.Enabled = false;
                _tbValue.Text = "";
                _tbName.Text = "";
                _numInstance.Value = 0;
                _numClass.Value = 0;
                _numAttribute.Value = 0;

                if (_parametersTree.SelectedNodes.Count > 0)
                {
                    bool bok = false;
                    for (int i = 0; i < _parametersTree.SelectedNodes.Count;i++)
                    {
                        ParamSelectNode param = GetSelectedParamNode(i);
                        if (param == null)
                        {
                            bok = false;
                            break;
                        }

                        if (param.IsParameter)
                            bok = true;
                        else
                        {
                            bok = false;
                            break;
                        }
                    }
                    _btOK.Enabled = bok;
                }
                else
                {
                    _btOK.Enabled = false;
                }
            }
        }

        /// <summary>
        /// When _itemholder has enum entries, the combo box replaces the text box. Its items are
        /// the enum names, and the item whose numeric value as text equals _tbValue is selected:
        /// value "1" selects TRUE in a FALSE/TRUE list. Selecting it raises the combo's
        /// index-changed event, which writes the value back.
        /// </summary>
        private void ShowEnum()
        {
            if (_itemholder.enumtypelist != null && _itemholder.enumtypelist.Count > 0)
            {
                _cbEnum.Visible = true;
                _tbValue.Visible = false;
                int iIndex = 0;
                _cbEnum.Items.Clear();
                foreach (EnumType entry in _itemholder.enumtypelist)
                {
                    _cbEnum.Items.Add(entry.stEnumString);
                    if (entry.usEnumValue.ToString() == _tbValue.Text)
                        _cbEnum.SelectedIndex = iIndex;
                    iIndex++;
                }
            }
            else
            {
                _cbEnum.Visible = false;
                _tbValue.Visible = true;
            }
        }

        /// <summary>
        /// Rounds the length down to a multiple of 8: 20 becomes 16. The reassignment raises this
        /// event again, but the value is then already a multiple of 8, so it stops. A result below
        /// the minimum, such as 0 from 5, throws, and the throw is swallowed.
        /// </summary>
        private void _numLength_ValueChanged(object sender, EventArgs e)
        {
            int iCorrect = (int)_numLength.Value / 8;
            try
            {
                _numLength.Value = iCorrect * 8;
            }
            catch
            { }
        }

        /// <summary>
        /// Only in generic mode does the data type rebuild the enum list and the size. BOOL gets
        /// FALSE=0 and TRUE=1 entries, and every other type an empty list. The size in bytes is the
        /// type's bit size divided by 8. Value errors from an earlier OK are cleared because the
        /// type they were checked against has changed.
        /// </summary>
        private void _comboDataType_SelectedIndexChanged(object sender, EventArgs e)
        {
            _itemholder.stDatatype = _comboDataType.SelectedItem.ToString();
            if (_ckGenericParameter.Checked == true)
            {
                if (_itemholder.stDatatype.ToUpperInvariant().Trim() == "BOOL")
                {
                    if (_itemholder.enumtypelist == null)
                        _itemholder.enumtypelist = new List<EnumType>();

                    EnumType entryF = new EnumType();
                    EnumType entryT = new EnumType(); 
                    entryF.stEnumString = "FALSE";
                    entryF.usEnumValue = 0;
                    entryT.stEnumString = "TRUE";
                    entryT.usEnumValue = 1;
                    _itemholder.enumtypelist.Add(entryF);
                    _itemholder.enumtypelist.Add(entryT);
                    _cbEnum.Enabled = true;
                }
                else
                {
                    _itemholder.enumtypelist = new List<EnumType>();
                }

                _itemholder.byDataSize = (byte)(DataTypeHelper.GetDataTypeBitSize(_itemholder.stDatatype) / 8);
                _numLength.Value = DataTypeHelper.GetDataTypeBitSize(_itemholder.stDatatype);
            }
            errorProvider1.SetError(_tbValue, null);
            errorProvider1.SetError(_cbEnum, null);
            ShowEnum();
        }

        /// <summary>
        /// Validates before closing. An empty data type is an error. The length in bits becomes
        /// bytes: 32 gives 4. The link path is rebuilt from class, instance and attribute only when
        /// the holder already had one. The value must pass Helper.CheckValues for the lower-cased
        /// type. A min/max range check follows only when both bounds are non-empty. Any error
        /// leaves the dialog open with the error icons set.
        /// </summary>
        private void _btOK_Click(object sender, EventArgs e)
        {
            bool bError = false;

            if (_comboDataType.Text == "")
            {
                errorProvider1.SetError(_comboDataType, Strings.ErrorDataType);
                bError = true;
            }
            else
                errorProvider1.SetError(_comboDataType, null);

            // Set data from fields
            _itemholder.byDataSize = (byte)(_numLength.Value / 8);

            if (_itemholder.LinkPath != null)
            {
                CIPObject obj = new CIPObject(CIPObject.CIPObjectType.GENERIC_OBJECT);
                obj.usClass = (ushort)_numClass.Value;
                obj.uiInstance = (uint)_numInstance.Value;
                obj.usAttribute = (ushort)_numAttribute.Value;
                _itemholder.LinkPath = obj.GetEPath(false, true, true);
            }

            _itemholder.stParameterName = _tbName.Text;
            _itemholder.stDatatype = _comboDataType.Text;

            string stDT = _itemholder.stDatatype.ToLowerInvariant();

            if (Helper.CheckValues(stDT,_tbValue.Text) == false)
            {   
                errorProvider1.SetError(_tbValue, string.Format(Strings.InvalidType, stDT.ToUpperInvariant()));
                errorProvider1.SetError(_cbEnum, string.Format(Strings.InvalidType, stDT.ToUpperInvariant()));
                bError = true;
            }
            else if(_itemholder != null && _itemholder.stMinimum != "" && _itemholder.stMaximum != "")
            {
                string[] values = null;
                // Array types take a comma-separated value, and each element is range-checked
                // alone: "1,2,300" against 0 to 255 fails on 300.
                if (stDT.Contains("array"))
                {
                    values = _tbValue.Text.Split(new Char[] { ',' });
                }
                else
                {
                    values = new string[] { _tbValue.Text };
                }

                for (int j = 0;j < values.Length;j++)
                {
                    string sValue = values[j];

                    if (stDT.Contains("real"))
                    {
                        double dMin, dMax, dValue;
                        // A bound or value that fails to parse counts as 0. Parsing uses the
                        // invariant culture.
                        double.TryParse(_itemholder.stMinimum, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dMin);
                        double.TryParse(_itemholder.stMaximum, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dMax);
                        double.TryParse(sValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dValue);

                        if (dValue < dMin || dValue > dMax)
                        {
                            errorProvider1.SetError(_tbValue, Strings.ValueOutsideLimits);
                            bError = true;
                        }
                    }
                    else
                    {
                        // Integer path. Bounds and value may be decimal or "16#" hex, so "16#FF"
                        // parses as 255. Any text that fails to parse counts as 0.
                        string stMin = _itemholder.stMinimum, stMax = _itemholder.stMaximum;
                        long lMin, lMax, value;
                        if (stMin.Contains("16#"))
                        {
                            stMin = stMin.Replace("16#", "");
                            long.TryParse(stMin, System.Globalization.NumberStyles.AllowHexSpecifier, null, out lMin);
                        }
                        else
                            long.TryParse(stMin, out lMin);
                        if (stMax.Contains("16#"))
                        {
                            stMax = stMax.Replace("16#", "");
                            long.TryParse(stMax, System.Globalization.NumberStyles.AllowHexSpecifier, null, out lMax);
                        }
                        else
                            long.TryParse(stMax, out lMax);
                        if (sValue.Contains("16#"))
                        {
                            sValue = sValue.Replace("16#", "");
                            long.TryParse(sValue, System.Globalization.NumberStyles.AllowHexSpecifier, null, out value);
                        }
                        else
                            long.TryParse(sValue, out value);

                        if (value < lMin || value > lMax)
                        {
                            errorProvider1.SetError(_tbValue, Strings.ValueOutsideLimits);
                            bError = true;
                        }
                    }
                }
            }
            else
            {
                errorProvider1.SetError(_tbValue, null);
                errorProvider1.SetError(_cbEnum, null);
            }
            
            // Only an error-free pass closes the dialog with an OK result.
            if (!bError)
            {
                this.Close();
                this.DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// Returns the model node behind the top-level row at iIndex. Child rows are reached
        /// through their parent.
        /// </summary>
        private ParamSelectNode GetNode(int iIndex)
        {
            TreeTableViewNode node = _parametersTree.Nodes[iIndex];
            return (_parametersTree.GetModelNode(node) as ParamSelectNode);
        }

        /// <summary>
        /// In edit mode, searches top-level rows and the children of group rows for a parameter
        /// whose link path equals _itemholder's. It expands the matching group and selects the row.
        /// When nothing matches, the flag is set before generic mode is switched on, so the generic
        /// handler keeps the edited entry instead of creating a fresh one.
        /// </summary>
        private void SelectItemHolder()
        {
            _bShowActive = true;
            if (_itemholder != null && _bEditMode == true)
            {
                bool bSelectionDone = false;
                for (int i = 0; i < _parametersTree.Nodes.Count;i++)
                {
                    ParamSelectNode tnode = GetNode(i);
                    if (tnode.HasChildren)
                    {
                        TreeTableViewNode gview = _parametersTree.GetViewNode(tnode);
                        for (int j = 0; j < tnode.ChildCount; j++)
                        {
                            ParamSelectNode tchild = tnode.GetChild(j) as ParamSelectNode;
                            if (tchild.ParamData != null && tchild.ParamData.LinkPath.Equals(_itemholder.LinkPath))
                            {
                                gview.Expand();
                                TreeTableViewNode pview = _parametersTree.GetViewNode(tchild);
                                if (pview != null)
                                {                                 
                                    pview.Selected = true;
                                    pview.Focus(0);
                                    bSelectionDone = true;
                                    break;
                                }
                            }
                        }
                        if (bSelectionDone)
                            break;
                    }
                    else
                    {
                        if (tnode.ParamData != null && tnode.ParamData.LinkPath.Equals(_itemholder.LinkPath))
                        {
                            TreeTableViewNode pview = _parametersTree.GetViewNode(tnode);
                            if (pview != null)
                            {
                                pview.Selected = true;
                                pview.Focus(0);
                                bSelectionDone = true;
                                break;
                            }
                        }
                    }
                }

                if (!bSelectionDone)
                {
                    _bItemHolderIsGeneric = true;
                    _ckGenericParameter.Checked = true;
                }
            }
            _bShowActive = false;
        }

        /// <summary>
        /// Keeps _itemholder's value in step with every edit. It also fires when code sets
        /// _tbValue.
        /// </summary>
        private void _tbValue_TextChanged(object sender, EventArgs e)
        {
            _itemholder.stValue = _tbValue.Text;
        }

        /// <summary>
        /// Maps the displayed enum name back to its number. Writing _tbValue also updates stValue
        /// through its text handler.
        /// </summary>
        private void _cbEnum_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_itemholder.enumtypelist != null)
            {
                foreach (EnumType param in _itemholder.enumtypelist)
                {
                    if (param.stEnumString == _cbEnum.Text)
                    {
                        _itemholder.stValue = param.usEnumValue.ToString();
                        _tbValue.Text = _itemholder.stValue;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds only outside SetFormData and outside generic mode, where the tree holds an
        /// empty model that must not be replaced.
        /// </summary>
        private void _ckShowGroups_CheckedChanged(object sender, EventArgs e)
        {
            if(!_bUpdate && !_ckGenericParameter.Checked) 
                Refill();
        }

        /// <summary>
        /// Checking the box disables the tree, shows an empty model, and unlocks the manual inputs
        /// except length. It creates a generic _itemholder unless one is already in place. BOOL
        /// gets its FALSE/TRUE list once. Unchecking restores the cached model through Refill and
        /// reruns the selection handler to resync the inputs.
        /// </summary>
        private void _ckGenericParameter_CheckedChanged(object sender, EventArgs e)
        {
            if (_ckGenericParameter.Checked)
            {
                _btOK.Enabled = true;
                _tbValue.Enabled = true;
                _numLength.Enabled = false;
                _parametersTree.Model = new ParamSelectModel(_parametersTree);              
                _parametersTree.Enabled = false;             
                if (!_bItemHolderIsGeneric)
                {
                    _itemholder = new CIPParameter();
                    _itemholder.GenericParameter();
                    _bItemHolderIsGeneric = true;
                }
                _tbName.Text = _itemholder.stParameterName;
                _tbValue.Text = _itemholder.stValue;
                try
                {
                    _numLength.Value = _itemholder.byDataSize * 8;
                }
                catch { }
                _comboDataType.Text = _itemholder.stDatatype;

                if (_itemholder.stDatatype.ToUpperInvariant().Trim() == "BOOL")
                {
                    if (_itemholder.enumtypelist == null || _itemholder.enumtypelist.Count == 0)
                    {
                        if (_itemholder.enumtypelist == null)
                            _itemholder.enumtypelist = new List<EnumType>();

                        EnumType entryF = new EnumType();
                        EnumType entryT = new EnumType(); 
                        entryF.stEnumString = "FALSE";
                        entryF.usEnumValue = 0;
                        entryT.stEnumString = "TRUE";
                        entryT.usEnumValue = 1;
                        _itemholder.enumtypelist.Add(entryF);
                        _itemholder.enumtypelist.Add(entryT);
                    }
                }

                if (_itemholder.LinkPath != null)
                {
                    try
                    {
                        CIPObject[] objects = _itemholder.LinkPath.GetCIPObjects();
                        if ((objects != null) && (objects.Length > 0))
                        {
                            _numInstance.Value = objects[0].uiInstance;
                            _numClass.Value = objects[0].usClass;
                            _numAttribute.Value = objects[0].usAttribute;
                        }
                    }
                    catch { }
                }

                // The value is typed in the text box even when an enum list exists, and the group
                // view is locked while in generic mode.
                SwitchOnOffInputs(true);
                _cbEnum.Visible = false;
                _tbValue.Visible = true;
                _ckShowGroups.Enabled = false;
            }
            else
            {
                _parametersTree.Enabled = true;
                _ckShowGroups.Enabled = true;
                Refill();
                this.OnTreeTableViewSelectionChanged(null, null);
                _bItemHolderIsGeneric = false;
            }
        }

        /// <summary>
        /// Disposes the designer's component container, which holds the error provider, before the
        /// base form cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls and wires every event handler. The numeric bounds set
        /// here, 1 to 64, are overridden by SetFormData. OK is the accept button and runs the
        /// validating click handler, while Cancel closes with a Cancel result.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ParamSelect));
            this._btOK = new System.Windows.Forms.Button();
            this._btCancel = new System.Windows.Forms.Button();
            this._lblValue = new System.Windows.Forms.Label();
            this._numLength = new System.Windows.Forms.NumericUpDown();
            this._lblLength = new System.Windows.Forms.Label();
            this._tbName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this._comboDataType = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this._numClass = new System.Windows.Forms.NumericUpDown();
            this._lblClass = new System.Windows.Forms.Label();
            this._numInstance = new System.Windows.Forms.NumericUpDown();
            this._lblInstance = new System.Windows.Forms.Label();
            this._numAttribute = new System.Windows.Forms.NumericUpDown();
            this._lblAttribute = new System.Windows.Forms.Label();
            this._cbEnum = new System.Windows.Forms.ComboBox();
            this._tbValue = new System.Windows.Forms.TextBox();
            this._ckShowGroups = new System.Windows.Forms.CheckBox();
            this._ckGenericParameter = new System.Windows.Forms.CheckBox();
            this._parametersTree = new ExtendedTreeTableView();
            ((System.ComponentModel.ISupportInitialize)(this._numLength)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._numClass)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._numInstance)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._numAttribute)).BeginInit();
            this.SuspendLayout();
            // 
            // _btOK
            // 
            resources.ApplyResources(this._btOK, "_btOK");
            this._btOK.Name = "_btOK";
            this._btOK.Click += new System.EventHandler(this._btOK_Click);
            // 
            // _btCancel
            // 
            resources.ApplyResources(this._btCancel, "_btCancel");
            this._btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btCancel.Name = "_btCancel";
            // 
            // _lblValue
            // 
            resources.ApplyResources(this._lblValue, "_lblValue");
            this._lblValue.Name = "_lblValue";
            // 
            // _numLength
            // 
            resources.ApplyResources(this._numLength, "_numLength");
            this._numLength.Maximum = new decimal(new int[] {
            64,
            0,
            0,
            0});
            this._numLength.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._numLength.Name = "_numLength";
            this._numLength.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._numLength.ValueChanged += new System.EventHandler(this._numLength_ValueChanged);
            // 
            // _lblLength
            // 
            resources.ApplyResources(this._lblLength, "_lblLength");
            this._lblLength.Name = "_lblLength";
            // 
            // _tbName
            // 
            resources.ApplyResources(this._tbName, "_tbName");
            this._tbName.Name = "_tbName";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // _comboDataType
            // 
            resources.ApplyResources(this._comboDataType, "_comboDataType");
            this._comboDataType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboDataType.Name = "_comboDataType";
            this._comboDataType.SelectedIndexChanged += new System.EventHandler(this._comboDataType_SelectedIndexChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // _numClass
            // 
            resources.ApplyResources(this._numClass, "_numClass");
            this._numClass.Maximum = new decimal(new int[] {
            64,
            0,
            0,
            0});
            this._numClass.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._numClass.Name = "_numClass";
            this._numClass.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // _lblClass
            // 
            resources.ApplyResources(this._lblClass, "_lblClass");
            this._lblClass.Name = "_lblClass";
            // 
            // _numInstance
            // 
            resources.ApplyResources(this._numInstance, "_numInstance");
            this._numInstance.Maximum = new decimal(new int[] {
            64,
            0,
            0,
            0});
            this._numInstance.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._numInstance.Name = "_numInstance";
            this._numInstance.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // _lblInstance
            // 
            resources.ApplyResources(this._lblInstance, "_lblInstance");
            this._lblInstance.Name = "_lblInstance";
            // 
            // _numAttribute
            // 
            resources.ApplyResources(this._numAttribute, "_numAttribute");
            this._numAttribute.Maximum = new decimal(new int[] {
            64,
            0,
            0,
            0});
            this._numAttribute.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this._numAttribute.Name = "_numAttribute";
            this._numAttribute.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // _lblAttribute
            // 
            resources.ApplyResources(this._lblAttribute, "_lblAttribute");
            this._lblAttribute.Name = "_lblAttribute";
            // 
            // _cbEnum
            // 
            resources.ApplyResources(this._cbEnum, "_cbEnum");
            this._cbEnum.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._cbEnum.FormattingEnabled = true;
            this._cbEnum.Name = "_cbEnum";
            this._cbEnum.SelectedIndexChanged += new System.EventHandler(this._cbEnum_SelectedIndexChanged);
            // 
            // _tbValue
            // 
            resources.ApplyResources(this._tbValue, "_tbValue");
            this._tbValue.Name = "_tbValue";
            this._tbValue.TextChanged += new System.EventHandler(this._tbValue_TextChanged);
            // 
            // _ckShowGroups
            // 
            resources.ApplyResources(this._ckShowGroups, "_ckShowGroups");
            this._ckShowGroups.Name = "_ckShowGroups";
            this._ckShowGroups.UseVisualStyleBackColor = true;
            this._ckShowGroups.CheckedChanged += new System.EventHandler(this._ckShowGroups_CheckedChanged);
            // 
            // _ckGenericParameter
            // 
            resources.ApplyResources(this._ckGenericParameter, "_ckGenericParameter");
            this._ckGenericParameter.Name = "_ckGenericParameter";
            this._ckGenericParameter.UseVisualStyleBackColor = true;
            this._ckGenericParameter.CheckedChanged += new System.EventHandler(this._ckGenericParameter_CheckedChanged);
            // 
            // _parametersTree
            // 
            resources.ApplyResources(this._parametersTree, "_parametersTree");
            this._parametersTree.BackColor = System.Drawing.SystemColors.Window;
            this._parametersTree.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._parametersTree.DoNotShrinkColumnsAutomatically = true;
            this._parametersTree.GridLines = true;
            this._parametersTree.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this._parametersTree.HideSelection = false;
            this._parametersTree.ImmediateEdit = true;
            this._parametersTree.Indent = 20;
            this._parametersTree.KeepColumnWidthsAdjusted = true;
            this._parametersTree.Model = null;
            this._parametersTree.MultiSelect = false;
            this._parametersTree.Name = "_parametersTree";
            this._parametersTree.OpenEditOnDblClk = true;
            this._parametersTree.ReadOnly = false;
            this._parametersTree.Scrollable = true;
            this._parametersTree.ShowLines = true;
            this._parametersTree.ShowPlusMinus = true;
            this._parametersTree.ShowRootLines = true;
            this._parametersTree.SelectionChanged += new System.EventHandler(this.OnTreeTableViewSelectionChanged);
            // 
            // ParamSelect
            // 
            this.AcceptButton = this._btOK;
            resources.ApplyResources(this, "$this");
            this.ControlBox = false;
            this.Controls.Add(this._ckGenericParameter);
            this.Controls.Add(this._ckShowGroups);
            this.Controls.Add(this._cbEnum);
            this.Controls.Add(this._numAttribute);
            this.Controls.Add(this._lblAttribute);
            this.Controls.Add(this._numInstance);
            this.Controls.Add(this._lblInstance);
            this.Controls.Add(this._numClass);
            this.Controls.Add(this._lblClass);
            this.Controls.Add(this._tbValue);
            this.Controls.Add(this._comboDataType);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this._tbName);
            this.Controls.Add(this._numLength);
            this.Controls.Add(this._lblLength);
            this.Controls.Add(this._lblValue);
            this.Controls.Add(this._btCancel);
            this.Controls.Add(this._btOK);
            this.Controls.Add(this._parametersTree);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ParamSelect";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this._numLength)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._numClass)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._numInstance)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._numAttribute)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
