/*
 * IOLinkTreeTableModel.cs
 *
 * Implementation of the tree table model for the IOLink device editor
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.DeviceEditorIOLink.Resources;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
    /// <summary>
    /// Provides an enumeration for actively shown columns
    /// </summary>
    public static class ColumnConfig
    {
        /// <summary>
        /// The order of these members fixes the column order, and each member's ordinal indexes the
        /// column and enableStates arrays below, so a new key must go where its column should
        /// appear and needs a matching AddColumn in the model constructor at the same position.
        /// </summary>
        public enum Key
        {
            NAME = 0,   // Name
            VALUE,      // Value
            DEFAULT,    // Default
            UNIT,       // Unit
            DIRECTION,  // Direction (ro / rw / ...)
            DESCRIPTION,    // Description
            INDEX,      // Index
            TYPE,       // Type
            BITOFFSET,  // BitOffset
            BITLENGTH,  // BitLength
            RAWVALUE    // RawValue
        }
        /// <summary>
        /// Maps each Key ordinal to the view column index it occupies, or Int32.MaxValue when that
        /// key is disabled, so a disabled key's index never equals a real column index.
        /// </summary>
        private static int[] column = new int[Enum.GetValues(typeof(Key)).Length];
        /// <summary>
        /// Starts with every entry false, so only the keys enabled in the static constructor or by
        /// later SetEnabledState calls get real column numbers.
        /// </summary>
        private static bool[] enableStates = new bool[Enum.GetValues(typeof(Key)).Length];
        public static int NAME { get { return column[(int)Key.NAME]; } }
        public static int VALUE { get { return column[(int)Key.VALUE]; } }
        public static int DEFAULT { get { return column[(int)Key.DEFAULT]; } }
        public static int UNIT { get { return column[(int)Key.UNIT]; } }
        public static int DIRECTION { get { return column[(int)Key.DIRECTION]; } }
        public static int DESCRIPTION { get { return column[(int)Key.DESCRIPTION]; } }
        public static int INDEX { get { return column[(int)Key.INDEX]; } }
        public static int TYPE { get { return column[(int)Key.TYPE]; } }
        public static int BITOFFSET { get { return column[(int)Key.BITOFFSET]; } }
        public static int BITLENGTH { get { return column[(int)Key.BITLENGTH]; } }
        public static int RAWVALUE { get { return column[(int)Key.RAWVALUE]; } }

        /// <summary>
        /// Enabling these five keys yields NAME=0, VALUE=1, UNIT=2, DIRECTION=3, DESCRIPTION=4,
        /// because DEFAULT sits between VALUE and UNIT but stays disabled and takes no number.
        /// </summary>
        static ColumnConfig()
        {
            // default choose
            SetEnabledState(Key.NAME, true);
            SetEnabledState(Key.VALUE, true);
            SetEnabledState(Key.UNIT, true);
            SetEnabledState(Key.DIRECTION, true);
            SetEnabledState(Key.DESCRIPTION, true);
        }

        private static void setColumnValues()
        {
            // Counts only enabled keys, so the indices stay contiguous from 0 with no gaps left by
            // disabled keys.
            int value = 0;
            for (int i = 0; i < Enum.GetValues(typeof(Key)).Length; i++)
            {
                // Walking keys in enum order, for example with only NAME and UNIT enabled, gives
                // NAME=0, VALUE=MaxValue, DEFAULT=MaxValue and UNIT=1.
                column[i] = enableStates[i] ? value++ : Int32.MaxValue;
            }
        }

        /// <summary>
        /// Only a real change triggers renumbering, and every index getter reflects it at once; the
        /// model constructor reads the states only while it runs, so states should be set before an
        /// IOLinkTreeTableModel is built for its columns and these indices to agree.
        /// </summary>
        public static void SetEnabledState(Key columnName, bool state)
        {
            if (enableStates[(int)columnName] != state)
            {
                enableStates[(int)columnName] = state;
                setColumnValues();
            }
        }

        public static bool GetEnabledState(Key columnName)
        {
            return enableStates[(int)columnName];
        }
    }

    /// <summary>
    /// The tree table model implementation for IOLink
    /// </summary>
    class IOLinkTreeTableModel : AbstractTreeTableModel
    {
        /// <summary>
        /// Stores the tree table view
        /// </summary>
        private TreeTableView view;

        /// <summary>
        /// Columns are added in the same order as the Key enum and only when enabled, which makes
        /// the n-th added column match the index setColumnValues gave that key; reordering these
        /// blocks would break that match.
        /// </summary>
        public IOLinkTreeTableModel(TreeTableView view)
        {
            this.view = view;

            // Adding columns to the underlying model, defines the column layout

            if(ColumnConfig.GetEnabledState(ColumnConfig.Key.NAME))
                UnderlyingModel.AddColumn(Strings.Name, HorizontalAlignment.Left, IconLabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            // The Value column is the only one that uses the IOLinkViewEditor singleton, so it is
            // the column where BeginEdit below opens the type-specific editors.
            if(ColumnConfig.GetEnabledState(ColumnConfig.Key.VALUE))
                UnderlyingModel.AddColumn(Strings.Value, HorizontalAlignment.Right, IOLinkViewRenderer.Singleton, IOLinkViewEditor.Singleton, true);
            if(ColumnConfig.GetEnabledState(ColumnConfig.Key.DEFAULT))
                UnderlyingModel.AddColumn(Strings.Default, HorizontalAlignment.Right, IOLinkViewRenderer.Singleton, TextBoxTreeTableViewEditor.TextBox, false);
            if(ColumnConfig.GetEnabledState(ColumnConfig.Key.UNIT))
                UnderlyingModel.AddColumn(Strings.Unit, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            if(ColumnConfig.GetEnabledState(ColumnConfig.Key.DIRECTION))
                UnderlyingModel.AddColumn(Strings.rw, HorizontalAlignment.Center, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            if(ColumnConfig.GetEnabledState(ColumnConfig.Key.DESCRIPTION))
                UnderlyingModel.AddColumn(Strings.Description, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            if(ColumnConfig.GetEnabledState(ColumnConfig.Key.INDEX))
                UnderlyingModel.AddColumn(Strings.Index, HorizontalAlignment.Center, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            if(ColumnConfig.GetEnabledState(ColumnConfig.Key.TYPE))
                UnderlyingModel.AddColumn(Strings.Datatype, HorizontalAlignment.Center, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            if(ColumnConfig.GetEnabledState(ColumnConfig.Key.BITOFFSET))
                UnderlyingModel.AddColumn(Strings.BitOffset, HorizontalAlignment.Center, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            if(ColumnConfig.GetEnabledState(ColumnConfig.Key.BITLENGTH))
                UnderlyingModel.AddColumn(Strings.BitLength, HorizontalAlignment.Center, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
            if(ColumnConfig.GetEnabledState(ColumnConfig.Key.RAWVALUE))
                UnderlyingModel.AddColumn(Strings.Rawvalue, HorizontalAlignment.Right, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, true);
        }

        /// <summary>
        /// Add a node to the model
        /// </summary>
        /// <param name="node"></param>
        public void AddNode(ITreeTableNode node, ITreeTableNode parent)
        {
            try
            {
                // A null parent means a root node, which goes straight into the underlying model;
                // a child is only announced to listeners through an inserted event.
                if(parent == null)
                {
                    view.BeginUpdate();
                    UnderlyingModel.AddRootNode(node);
                }
                else
                {
                    // The index comes from parent.GetIndex, which for IOLinkNode is
                    // children.IndexOf, so the node must already be in the parent's children list
                    // or the event carries -1.
                    RaiseInserted(new TreeTableModelEventArgs(parent, parent.GetIndex(node), node));
                }
            }
            finally
            {
                // Runs even if adding the root node throws, so the view leaves update mode in
                // every case.
                view.EndUpdate();
            }
        }

        /// <summary>
        /// The tree table view to be changed by the model
        /// </summary>
        public TreeTableView View
        {
            get { return view; }
        }
    }

    /// <summary>
    /// Provides an editor for the IOLink control
    /// </summary>
    class IOLinkViewEditor : ITreeTableViewEditor
    {
        /// <summary>
        /// One shared instance serves every cell, and the fields below keep the state of the
        /// current edit only, so AcceptEdit works on the variableNode stored by the latest
        /// BeginEdit.
        /// </summary>
        public static readonly ITreeTableViewEditor Singleton = new IOLinkViewEditor();

        /// <summary>
        /// The view associated with the current edit
        /// </summary>
        TreeTableView view;

        VariableNode variableNode;

        /// <summary>
        /// Stores the cell alignment for the current edit
        /// </summary>
        HorizontalAlignment alignment;

        /// <summary>
        /// Stores the cell bounds for the current edit
        /// </summary>
        Rectangle bounds;

        public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            if(node == null)
                throw new ArgumentNullException("node");
            else if(node.View == null)
                throw new ArgumentException("The node is not associated with a view.");
            // Only cells whose value is a VariableNode can be edited here; any other content is
            // rejected before a field is overwritten.
            if(!(node.CellValues[nColumnIndex] is VariableNode))
                throw new ArgumentException("Wrong cell value format.");

            view = node.View;

            variableNode = (VariableNode)node.CellValues[nColumnIndex];
            alignment = view.Columns[nColumnIndex].TextAlign;

            bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.AllText);

            IODD_generic.DatatypeT datatype = variableNode.variableInstance.Datatype;
            // Non-simple datatypes and variables with a button get no editor: an empty Control is
            // returned and the edit is marked complete at once.
            if(!(datatype is IODD_generic.SimpleDatatypeT))
            {
                bEditComplete = true;
                return new Control();
            }

            if(variableNode.variableRef.Button != null)
            {
                bEditComplete = true;
                return new Control();
            }

            // Stays a blank UserControl when the variable is not read-only and its datatype
            // matches none of the checks below.
            UserControl ctrl = new UserControl();
            // Read-only access is checked first, so a read-only variable gets the read-only editor
            // whatever its datatype.
            if(variableNode.VisibleAccessRights == IODD_generic.AccessRightsT.ro)
            {
                ctrl = new ReadOnlyViewEditor(variableNode);
            }
            else
            {
                if(datatype is IODD_generic.IntegerT || datatype is IODD_generic.UIntegerT || datatype is IODD_generic.Float32T || datatype is IODD_generic.BooleanT)
                {
                    ctrl = new NumericViewEditor(variableNode);
                }
                if(datatype is IODD_generic.StringT || datatype is IODD_generic.OctetStringT)
                {
                    ctrl = new StringViewEditor(variableNode);
                }
                if(datatype is IODD_generic.TimeT)
                {
                    ctrl = new TimeViewEditor(variableNode);
                }
                if(datatype is IODD_generic.TimeSpanT)
                {
                    ctrl = new TimeSpanViewEditor(variableNode);
                }
            }

            // The editor keeps its own size rather than the cell's, and is placed 3 pixels left of
            // and 14 pixels above the cell text; text bounds at (100, 50) put the control at (97,
            // 36).
            bounds.Size = ctrl.Size;
            Rectangle cellBounds = new Rectangle(bounds.X - 3, bounds.Y - 14, bounds.Width, bounds.Height);
            ctrl.Bounds = cellBounds;

            ctrl.Font = view.Font;
            ctrl.ForeColor = view.ForeColor;

            // A control reaching past the view's bottom is moved up, for example height 80 at
            // Y=150 in a 200-pixel view gives bottom 230, so Y becomes 120; the next check then
            // pins a control taller than the view to the top.
            if(node.View.Size.Height < ctrl.Location.Y + ctrl.Size.Height)
            {
                ctrl.Location = new Point(ctrl.Location.X, node.View.Size.Height - ctrl.Size.Height);
            }
            if(ctrl.Location.Y < 0)
            {
                ctrl.Location = new Point(ctrl.Location.X, 0);
            }
            return ctrl;
        }

        public object AcceptEdit(PELTELOR.ElreVia.Controls.Controls.TreeTableViewNode node, Control control)
        {
            // The editor controls leave the entered value in Tag; a null Tag means nothing to
            // store, and false is returned without touching the variable.
            if(control.Tag != null)
            {
                // Writes the value into the variable instance captured by the latest BeginEdit.
                ValueEncoder.encodeObject(control.Tag, variableNode.variableInstance);
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            // Returns false for every node and column.
            return false;
        }
    }
}
