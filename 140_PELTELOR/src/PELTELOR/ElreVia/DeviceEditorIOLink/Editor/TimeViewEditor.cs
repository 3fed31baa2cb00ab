/*
 * Edits a DateTime variable with a picker for the date and whole seconds, plus millisecond,
 * microsecond and 100 ns fields, and keeps the edited result in Tag. Load decodes the stored value
 * and fills the controls through setDateTime. A change in any control or a key release rebuilds
 * Tag through valueChanged, Cancel sets Tag to null, and both OK and Cancel return focus to the
 * parent.
 */
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.DeviceEditor;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
    internal partial class TimeViewEditor : BaseViewEditor
    {
        private VariableNode variableNode;
        bool handlerEnabled = true;

        public TimeViewEditor(VariableNode variableNode)
		{
            this.variableNode = variableNode;

            InitializeComponent();
		}

        private void TimeViewEditor_Load(object sender, EventArgs e)
        {
            DateTime value = (DateTime)ValueEncoder.decodeObject(variableNode.variableInstance);
            Tag = value;
            setDateTime(value);
            btnSetDefault.Enabled = variableNode.variableInstance.DefaultValue != null;
        }

        void setDateTime(DateTime value)
        {
            // These are the ticks below one millisecond: rest 5678 gives ns 8 and µs 567, shown as
            // 800 in the ns field, while milliseconds come from value.Millisecond.
            long rest = (value.Ticks % 10000);
            long ns = (rest % 10);
            long µs = (rest - ns) / 10;

            handlerEnabled = false;
            DateTime d = new DateTime(value.Ticks / 10000000 * 10000000); // ticks truncated to whole seconds
            dateTimePicker.Value = d;
            upDown_ms.Value = value.Millisecond;
            upDown_µs.Value = µs;
            upDown_ns.Value = ns * 100;
            handlerEnabled = true;
        }

        #region event handling

        private void btnSetDefault_Click(object sender, EventArgs e)
        {
            if (variableNode.variableInstance.DefaultValue != null)
            {
                Tag = variableNode.variableInstance.DefaultValue;
                setDateTime((DateTime)Tag);
            }
        }
        private void btnOK_Click(object sender, EventArgs e)
        {
            Parent.Focus();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Tag = null;
            Parent.Focus();
        }

        private void valueChanged(object sender, EventArgs e)
        {
            if (!handlerEnabled)
                return;
            // The picker holds whole seconds only, so the sub-second fields are added back as
            // ticks; for example 567 * 10 + 800 / 100 gives 5678.
            decimal value = upDown_ms.Value * 10000;
            value += upDown_µs.Value * 10;
            value += upDown_ns.Value / 100;
            DateTime dt = dateTimePicker.Value;
            dt = dt.AddTicks((long)value);
            Tag = dt;
        }

        #endregion

        private void upDown_KeyUp(object sender, KeyEventArgs e)
        {
           valueChanged(null, null);
        }

    }
}
