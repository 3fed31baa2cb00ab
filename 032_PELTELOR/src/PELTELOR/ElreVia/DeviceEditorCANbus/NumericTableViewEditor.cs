using PELTELOR.ElreVia.Controls.Controls;
using System;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    /// <summary>
    /// Class for editing integer values in the tree
    /// </summary>
    internal class NumericTableViewEditor : ITreeTableViewEditor
    {
        public delegate void ValueChangedEventHandler(object sender, EventArgs e);
        /// <summary>
        /// Raised on every value or text change of the open control. The editors are shared static
        /// instances, so a subscriber hears changes from every table using that instance.
        /// </summary>
        public event ValueChangedEventHandler ValueChanged;

        /// <summary>
        /// static instance for HeartBeatNodeID edit
        /// </summary>
        public static readonly NumericTableViewEditor HeartbeatNodeID = new NumericTableViewEditor(0, 127, 1);

        /// <summary>
        /// static instance for DeviceNodeID edit
        /// </summary>
        public static readonly NumericTableViewEditor DeviceNodeID = new NumericTableViewEditor(1, 127, 1);

        /// <summary>
        /// static instance for HeartBeatguardTimeID edit
        /// </summary>
        public static readonly NumericTableViewEditor GuardTime = new NumericTableViewEditor(0, 65535, 10);

        /// <summary>
        /// The node being edited
        /// </summary>
        private TreeTableViewNode _node;

        /// <summary>
        /// One edit control per instance, so each shared instance supports only one open edit at a
        /// time.
        /// </summary>
        private NumericUpDown _num;

        /// <summary>
        /// minimum possible value
        /// </summary>
        private uint _minValue;

        /// <summary>
        /// maximum possible value
        /// </summary>
        private uint _maxValue;

        /// <summary>
        /// Increment value for Spinbox
        /// </summary>
        private uint _Increment;
        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="minValue">minimum value for the range to edit</param>
        /// <param name="maxValue">maximum value for the range to edit</param>
        public NumericTableViewEditor(uint minValue, uint maxValue, uint Increment)
        {
            _minValue = minValue;
            _maxValue = maxValue;
            _Increment = Increment;
        }

        /// <summary>
        /// Finish editing and use in control
        /// </summary>
        /// <param name="node">The node where the editing was started</param>
        /// <param name="control">the control that needs to be accepted</param>
        /// <returns>the new numeric value for the cell</returns>
        public object AcceptEdit(TreeTableViewNode node, Control control)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            try
            {
                NumericUpDown numericUpDown = (NumericUpDown)control;

                // Handlers are detached before the control is released, so later changes on it no
                // longer raise ValueChanged.
                _num.ValueChanged -= new System.EventHandler(this.num_ValueChanged);
                _num.TextChanged -= new System.EventHandler(this.num_ValueChanged);
                _num = null; //free resources;

                // Returned as UInt16 because the nodes unbox it as that type. The largest range,
                // 65535, still fits.
                return (UInt16)numericUpDown.Value;
            }
            catch
            {
                // no message: Happens while cancel when just descending with mouse wheel
            }
            // Reached only when the cast or the cleanup above throws.
            return (UInt16)0;
        }

        /// <summary>
        /// Intialize the edit control
        /// </summary>
        /// <param name="node">node to beginning the editing</param>
        /// <param name="nColumnIndex">column to begin editing</param>
        /// <param name="cImmediate">character that started the editing</param>
        /// <param name="bEditComplete">set to true if the editing is already complete</param>
        /// <returns>Control for editing</returns>
        public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            TreeTableView tableView = node.View;
            _node = node;
            if (tableView == null)
                throw new ArgumentException("The node is not associated with a view.");

            try
            {
                // The cell value must be a boxed UInt16. Any other type throws here, and the catch
                // makes BeginEdit return null, so no editor opens.
                UInt16 value = (UInt16)node.CellValues[nColumnIndex];
                // create the NumericUpDown Control
                _num = new NumericUpDown();
                _num.BackColor = System.Drawing.SystemColors.Window;
                _num.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
                // A row of an SDOChannelNode flagged by DoubleNodeID shows its number in red.
                if (_node != null)
                {
                    SDOChannelNode sdo = _node.View.GetModelNode(_node) as SDOChannelNode;
                    if (sdo != null)
                    {
                        if (sdo.DoubleNodeID == true)
                        {
                            _num.ForeColor = System.Drawing.Color.Red;
                        }
                        else
                        {
                            _num.ForeColor = System.Drawing.SystemColors.WindowText;
                        }
                    }
                    else
                        _num.ForeColor = System.Drawing.SystemColors.WindowText;
                }
                _num.Bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.Editable);
                // The limits are set before Value because NumericUpDown throws when Value lies
                // outside Minimum..Maximum.
                _num.Minimum = _minValue;
                _num.Maximum = _maxValue;
                _num.Increment = _Increment;
                _num.DecimalPlaces = 0;
                _num.Hexadecimal = false;
                _num.ValueChanged += new System.EventHandler(this.num_ValueChanged); 
                // TextChanged is wired as well, so typing reports changes before the value is
                // committed.
                _num.TextChanged += new System.EventHandler(this.num_ValueChanged); 

                // set value of our numeric control to the current one...
                if (value >= _minValue && value <= _maxValue)
                {
                    _num.Value = value;
                }
                else
                {
                    _num.Value = _minValue;
                }

                return _num;
            }
            catch
            {
                // no message: Happens while fast cancel when child tree node complaining about wrong value
            }
            return null;
        }

        private void num_ValueChanged(object sender, EventArgs e)
        {
            if (sender != null && sender is NumericUpDown)
            {
                NumericUpDown box = (NumericUpDown)sender;
                if (ValueChanged != null)
                { 
                    ValueChanged(sender, e);
                }
            }
            // The colour is refreshed on each change in case the duplicate flag changed meanwhile.
            if (_node != null)
            {
                SDOChannelNode sdo = _node.View.GetModelNode(_node) as SDOChannelNode;
                if (sdo != null)
                {
                    if (sdo.DoubleNodeID == true)
                    {
                        _num.ForeColor = System.Drawing.Color.Red;
                        return;
                    }
                    else
                        _num.ForeColor = System.Drawing.SystemColors.WindowText;
                }
            }

        }

        /// <summary>
        /// Begin the edit after one mouse click
        /// </summary>
        /// <param name="node"></param>
        /// <param name="nColumnIndex"></param>
        /// <returns></returns>
        public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
        {
            // A single click only selects the cell; it does not open the spin box.
            return false;
        }
    }
}
