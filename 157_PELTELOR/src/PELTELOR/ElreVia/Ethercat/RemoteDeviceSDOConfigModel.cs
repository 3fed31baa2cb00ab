/*
 * Shows a device's SDO list as a flat, editable table. RemoteDeviceSDOConfigModel builds the
 * columns and keeps one root row per SDOITEM, and each row is an SDONode that reads and writes its
 * item's fields by column index. The simple view leaves out the abort, jump and next-line columns,
 * so the comment moves to column 5 and SDONode remaps that index on both read and write. Edits
 * pass through SDONode.SetValue, which checks them and calls the model's RaiseChanged to refresh
 * the row. Two renderers draw the cells: one centres check boxes and fades them on read-only rows,
 * the other lightens or darkens label text by read-only state and jump-on-error setting.
 */
using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.Ethercat
{
    internal class MyCheckBoxTreeTableViewRenderer : CheckBoxTreeTableViewRenderer
    {       
        /// <summary>
        /// Draws only boolean cells; any other value leaves the cell blank.
        /// </summary>
        public override void DrawCell(TreeTableViewNode node, int nColumnIndex, System.Drawing.Graphics g) {
            if(node == null) {
                throw new ArgumentNullException("node");
            }

            object value = node.CellValues[nColumnIndex];
            System.Drawing.Rectangle rect = node.GetBounds(nColumnIndex, CellBoundsPortion.Content);

            if(value is bool) {
                System.Drawing.Image image = (bool)value ? s_checkedImage : s_uncheckedImage;
                // Centres the image in the content rectangle: a 40 pixel wide cell with a 16 pixel
                // wide image starts it 12 pixels from the left edge.
                g.DrawImageUnscaled(image, rect.Left + (rect.Width - image.Width) / 2, rect.Top + (rect.Height - image.Height) / 2, image.Width, image.Height);

                SDONode sdoNode = node.View.GetModelNode(node) as SDONode;
                // A read-only row gets its check box covered by the background colour at alpha
                // 160, so the box shows faded but keeps its checked state visible.
                if (sdoNode != null && sdoNode.ReadOnly)
                {
                    using (System.Drawing.Brush brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(160, node.View.BackColor)))
                    {
                        g.FillRectangle(brush, rect.Left + (rect.Width - image.Width) / 2, rect.Top + (rect.Height - image.Height) / 2, image.Width, image.Height); 
                    }
                }
                
            }
        }

        public static ITreeTableViewRenderer CheckBox {
            get { 
                return s_checkBox; 
            }
        }

        /// <summary>
        /// Both bitmaps are loaded once per type from the resources of the TreeTableView assembly
        /// and shared by every cell draw.
        /// </summary>
        private static System.Drawing.Image s_checkedImage = Utilities.ResourceHelper.LoadBitmap(typeof(TreeTableView), "PELTELOR.ElreVia.Controls.Controls.Checked.bmp", System.Drawing.Point.Empty);
        private static System.Drawing.Image s_uncheckedImage = Utilities.ResourceHelper.LoadBitmap(typeof(TreeTableView), "PELTELOR.ElreVia.Controls.Controls.Unchecked.bmp", System.Drawing.Point.Empty);

        private static ITreeTableViewRenderer s_checkBox = new MyCheckBoxTreeTableViewRenderer();

    }

    internal class RemoteDeviceSDOConfigModel : AbstractTreeTableModel
    {
        /// <summary>
        /// Fixed at construction; it decides which columns exist and how SDONode maps column 5.
        /// </summary>
        bool _bSimpleView = false;

        public bool SimpleView{

            get { return this._bSimpleView; }
        }

        public RemoteDeviceSDOConfigModel(TreeTableView view):this(view,false)
        { 
        }

        public RemoteDeviceSDOConfigModel(TreeTableView view, bool bSimpleView)
        {
            this._bSimpleView = bSimpleView;

            _view = view;

            // Columns are added in the order of the SDONode COLUMN_ constants, and the trailing
            // flag is true for the same columns that IsEditable can allow.
            UnderlyingModel.AddColumn(Strings.TreetableColumnLine, System.Windows.Forms.HorizontalAlignment.Left, MyLabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Strings.TreetableColumnIndexSubIndex, System.Windows.Forms.HorizontalAlignment.Left, MyLabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Strings.TreetableColumnName, System.Windows.Forms.HorizontalAlignment.Left, MyLabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            UnderlyingModel.AddColumn(Strings.TreetableColumnValue, System.Windows.Forms.HorizontalAlignment.Left, MyLabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, true);
            UnderlyingModel.AddColumn(Strings.TreetableColumnBitLength, System.Windows.Forms.HorizontalAlignment.Left, MyLabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);

            // Without these three columns the comment lands at index 5 instead of 8.
            if (!bSimpleView)
            {
                UnderlyingModel.AddColumn(Strings.TreetableColumnAbort, System.Windows.Forms.HorizontalAlignment.Left, MyCheckBoxTreeTableViewRenderer.CheckBox, CheckBoxTreeTableViewEditor.CheckBox, true);
                UnderlyingModel.AddColumn(Strings.TreetableColumnJump, System.Windows.Forms.HorizontalAlignment.Left, MyCheckBoxTreeTableViewRenderer.CheckBox, CheckBoxTreeTableViewEditor.CheckBox, true);
                UnderlyingModel.AddColumn(Strings.TreetableColumnNextLine, System.Windows.Forms.HorizontalAlignment.Left, MyLabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, true);
            }

            UnderlyingModel.AddColumn(Strings.TreetableColumnComment, System.Windows.Forms.HorizontalAlignment.Left, MyLabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, true);
      }

        public void RaiseChanged(SDONode node)
        {
            if(node == null)
            {
                throw new ArgumentNullException("node");
            }
            // SDONode.Parent returns null, so for these rows the index comes from the sentinel
            // that holds the root rows.
            int nIndex = node.Parent != null ? node.Parent.GetIndex(node) : this.UnderlyingModel.Sentinel.GetIndex(node);
            base.RaiseChanged(new TreeTableModelEventArgs(node, nIndex, node));
        }

        public void RemoveNode(SDONode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // The index is taken before the removal, while the node is still in place.
            int nIndex = node.Parent != null ? node.Parent.GetIndex(node) : this.UnderlyingModel.Sentinel.GetIndex(node);

            if (node.Parent != null)
            {
                SDONode modelParent = ((SDONode)node.Parent);

                modelParent.RemoveChild(node);

                base.RaiseRemoved(new TreeTableModelEventArgs(modelParent, nIndex, node));
            }
            else
            {
                // SDONode rows have no parent, so this root branch is the one they take; the root
                // removal runs without the RaiseRemoved call made in the other branch.
                UnderlyingModel.RemoveRootNode(nIndex);
            }
        }

        public void Invalidate()
        {
            // With no rows nothing is raised; otherwise a structure change is reported with the
            // first root row at its index 0 and no parent.
            if (UnderlyingModel.Sentinel .ChildCount > 0)            
            {
                ITreeTableNode node = UnderlyingModel.Sentinel.GetChild(0);
                int index = node.Parent != null ? node.Parent.GetIndex(node) : this.UnderlyingModel.Sentinel.GetIndex(node);
                RaiseStructureChanged(new TreeTableModelEventArgs(null, index, node));
            }
        }

        /// <summary>Removes all rows.</summary>
        public void ClearAll()
        {
            // Always removes index 0, so the shrinking row count never leaves an index past the
            // end.
            while (UnderlyingModel.Sentinel.ChildCount > 0)
                UnderlyingModel.RemoveRootNode(0);
        }

        public SDONode AddSDONode(SDOITEM item)
        {
            
            SDONode myNode = null;

            myNode = new SDONode(item, this);

            // Appends at the end of the root rows, without the BeginUpdate and EndUpdate pair that
            // InsertSDONode uses.
            UnderlyingModel.AddRootNode(myNode);

            return myNode;
        }

        public void InsertSDONode(int iIndex, SDOITEM item)
        {
            try
            {
                // The update pair sits in try and finally so the view resumes drawing even if the
                // insertion throws.
                View.BeginUpdate();

                SDONode myNode = new SDONode(item, this);
                UnderlyingModel.InsertRootNode(iIndex, myNode);
            }
            finally
            {
                View.EndUpdate();
            }
        }

        public TreeTableView View
        {
            get { return _view; }
        }
        private TreeTableView _view;
    }

    /// <summary>
    /// A flat table row wrapping one SDOITEM. It has no children and its parent is always null, so it
    /// always lives at root level.
    /// </summary>
    internal class SDONode : ITreeTableNode
    {
        /// <summary>
        /// Indices as added in the full view; in the simple view index 5 is the comment column.
        /// </summary>
        public const int COLUMN_LINE = 0;
        public const int COLUMN_INDEX = 1;
        public const int COLUMN_NAME = 2;
        public const int COLUMN_VALUE = 3;
        public const int COLUMN_LENGTH = 4;
        public const int COLUMN_CHECKABORT = 5;
        public const int COLUMN_CHECKJUMP = 6;
        public const int COLUMN_JUMPLINE = 7;
        public const int COLUMN_COMMENT = 8;



        /// <summary>
        /// The wrapped item; GetValue and SetValue read and write its fields directly.
        /// </summary>
        SDOITEM _node;

        RemoteDeviceSDOConfigModel _model;

        /// <summary>
        /// A row-level lock set from outside, checked by IsEditable and both renderers in addition
        /// to the item's own bReadOnly.
        /// </summary>
        bool _bReadOnly = false;

        public SDONode(SDOITEM item,RemoteDeviceSDOConfigModel model)
        {
            this._node = item;
            this._model = model;

        }

        public SDOITEM ItemData
        {
            get { return this._node; }
            set { }
        }

        public bool ReadOnly
        {
            get { return this._bReadOnly; }
            set { this._bReadOnly = value; } 
        }



        #region ITreeTableNode Members

        public object GetValue(int nColumnIndex)
        {

            // Made on each call; it is used only for the index column text.
            IConverterToIEC toIec = SystemInstances.LanguageModelMgr.GetConverterToIEC(true, true, DisplayMode.Decimal);

            // In the simple view index 5 is the comment column, so it is read as COLUMN_COMMENT;
            // SetValue does the same.
            if (nColumnIndex == COLUMN_CHECKABORT && _model.SimpleView)
            {
                nColumnIndex = COLUMN_COMMENT;
            }


            switch (nColumnIndex)
            {
                case COLUMN_LINE: 
                    return _node.uiLine.ToString();
                case COLUMN_INDEX:
                string index = toIec.GetInteger(this._node.uiIndex, TypeClass.Integer);
                string subIndex = toIec.GetInteger(this._node .usSubIndex, TypeClass.UnsignedInteger);
                // A one-digit subindex gets a leading zero: 1 becomes "01", 12 stays "12".
                subIndex = subIndex.PadLeft(2, '0');
                index = index + ":" + subIndex;

                return index;
                
                case COLUMN_NAME: 
                    return _node.sName; 
                case COLUMN_VALUE: 
                    return _node.sValue; 
                case COLUMN_LENGTH: 
                    // Returns the raw number rather than text, unlike the line and index columns.
                    return _node.uiBitSize;
                case COLUMN_CHECKABORT: 
                    return _node.bAbortWhenError;
                case COLUMN_CHECKJUMP: 
                    return _node.bJumpLineWhenError ;
                case COLUMN_JUMPLINE:
                    return _node.uiJumpLine ;
                case COLUMN_COMMENT: 
                    return _node.sComment; 
                default:
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }            
        }


        public bool HasChildren{

            get { return false ; }
        }

        public int ChildCount
        {
            get { return 0; }
        }

        public virtual void RemoveChild(SDONode node)
        {
        }

        /// <summary>
        /// Whether the text is a value of the data type: arrays and strings are taken as written, any
        /// other type needs an IEC literal ("16#FF", "5", "TRUE"; "0x" is taken for "16#").
        /// </summary>
        private static bool CheckValue(string stDataType, string stValue)
        {
            // Arrays and string types are accepted without any parsing; the type text is compared
            // in upper case, so "array", "Array" and "ARRAY" match alike.
            string stType = (stDataType ?? string.Empty).Trim().ToUpperInvariant();
            if (stType.StartsWith("ARRAY") || stType.Contains("STRING"))
                return true;
            object literal = null;
            TypeClass typeClass = TypeClass.None;
            try
            {
                // The parsed value is thrown away; only whether it parses counts. "0x1f" becomes
                // "16#1F" before parsing. Only FormatException is caught here, so other
                // exceptions, such as one from a null value, reach the caller.
                SystemInstances.LanguageModelMgr.GetConverterFromIEC().GetLiteralValue(stValue.Trim().ToUpperInvariant().Replace("0X", "16#"), ref literal, ref typeClass);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        public void SetValue(int nColumnIndex, object value)
        {

            // The converter fetched here is never used below.
            IConverterFromIEC fromIec = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
            bool bChanged = false;

            if (nColumnIndex == COLUMN_CHECKABORT && _model.SimpleView)
            {
                nColumnIndex = COLUMN_COMMENT;
            }

            if (COLUMN_VALUE == nColumnIndex)
            {
                try
                {



                    // A null value throws here; the catch below turns that, like any other failure
                    // in checking, into a rejected edit.
                    string strtemp = value.ToString();

                    bChanged = CheckValue(_node.sDataType, strtemp);
                    if (bChanged)
                    {
                        // A rejected value leaves the item unchanged and raises no change event.
                        _node.sValue = strtemp;
                    }
                    
                }
                catch
                {
                    bChanged = false;
                }
            }
            if (COLUMN_COMMENT == nColumnIndex)
            {
                _node.sComment = value.ToString();
                bChanged = true;
            }
            if (COLUMN_CHECKABORT == nColumnIndex)
            {
                // Abort and jump are exclusive: turning one on clears the other, while turning one
                // off leaves the other as it is.
                if((bool)value)
                    _node.bJumpLineWhenError = false ;

                _node.bAbortWhenError = (bool)value;
  
                bChanged = true;
            }
            if (COLUMN_CHECKJUMP  == nColumnIndex)
            {
                if ((bool)value)
                    _node.bAbortWhenError = false;

                _node.bJumpLineWhenError  = (bool)value;

                bChanged = true;
            }
            if (COLUMN_JUMPLINE  == nColumnIndex)
            {
                // The value must already be a boxed uint; any other type makes this cast throw,
                // and nothing here catches it.
                _node.uiJumpLine = (uint)value ;

                bChanged = true;
            }
            
            // Only accepted edits redraw the row through the model.
            if (bChanged)
                _model.RaiseChanged(this);


        }

        public int GetIndex(ITreeTableNode node)
        {
            // Rows have no children, so no node is ever found here.
            return -1 ;
        }

        public void SwapChildren(int nIndex1, int nIndex2)
        {
            
        }

        public ITreeTableNode GetChild(int nIndex)
        {
            throw new ArgumentOutOfRangeException("nIndex");
        }

        public bool IsEditable(int nColumnIndex)
        {
            // A read-only node blocks every column. The value column is also blocked by the SDOITEM's
            // own read-only flag.
            if (this.ReadOnly) return false;
            if (COLUMN_VALUE == nColumnIndex)
            {
                if (_node.bReadOnly ) 
                    return false ;
                return true;
                
            }
            if (COLUMN_COMMENT == nColumnIndex)
            {
                return true ;
            }

            if (COLUMN_CHECKABORT == nColumnIndex)
            {
                return true;
            }

            if (COLUMN_CHECKJUMP == nColumnIndex)
            {
                return true;
            }

            if (COLUMN_JUMPLINE == nColumnIndex)
            {
                // The jump line can be edited only while jump on error is set, which matches the
                // renderer dimming this column otherwise.
                if (_node.bJumpLineWhenError)
                    return true;

            }


            return false;
        }

        public ITreeTableNode Parent
        {
            get { return null; }
        }

        #endregion
    }

    /// <summary>The label renderer of the SDO list (a copy of part 032's): the jump line column dark where the
    /// command jumps on an error, read-only entries light.</summary>
    class MyLabelTreeTableViewRenderer : LabelTreeTableViewRenderer
    {
        static ITreeTableViewRenderer s_normalString = new MyLabelTreeTableViewRenderer(false);

        public MyLabelTreeTableViewRenderer(bool bPathEllipses) : base(bPathEllipses) { }

        protected override System.Drawing.Brush GetForeColorBrush(TreeTableViewNode node, int nColumnIndex)
        {
            SDONode treeNode = node.View.GetModelNode(node) as SDONode;
            if (treeNode != null && treeNode.ItemData != null)
            {
                // Column 7 is the jump line, which exists only in the full view.
                if (nColumnIndex == 7)
                {
                    if (treeNode.ItemData.bJumpLineWhenError)
                        return new System.Drawing.SolidBrush(ControlPaint.DarkDark(node.View.ForeColor));
                    else
                        return new System.Drawing.SolidBrush(ControlPaint.LightLight(node.View.ForeColor));
                }
                // Either the row lock or the item's own read-only flag lightens the text.
                if (treeNode.ReadOnly == true || treeNode.ItemData.bReadOnly == true)
                    return new System.Drawing.SolidBrush(ControlPaint.LightLight(node.View.ForeColor));
            }
            return base.GetForeColorBrush(node, nColumnIndex);
        }

        public static ITreeTableViewRenderer NormalString
        {
            get { return s_normalString; }
        }
    }
}
