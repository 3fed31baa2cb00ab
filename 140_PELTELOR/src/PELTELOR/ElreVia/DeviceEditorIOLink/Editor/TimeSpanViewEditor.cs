/*
 * Edits a TimeSpan variable by splitting it into a sign and day, hour, minute, second,
 * millisecond, microsecond and 100 ns fields, and keeps the edited result in Tag. Load decodes the
 * stored value, fills the fields through setTimeSpan and enables the default button only when a
 * default exists. Every field change, key release or sign toggle rebuilds Tag through
 * valueChanged. Cancel leaves Tag null, OK leaves the last rebuilt value, and both hand focus back
 * to the parent.
 */
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.DeviceEditor;
using System;
using System.ComponentModel;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
    internal partial class TimeSpanViewEditor : BaseViewEditor
    {
        private VariableNode variableNode;
        /// <summary>
        /// Cleared while setTimeSpan writes the fields, so the ValueChanged events they raise don't
        /// rebuild Tag from a half-updated set of fields.
        /// </summary>
        bool handlerEnabled = true;
        public TimeSpanViewEditor(VariableNode variableNode)
		{
            this.variableNode = variableNode;

            InitializeComponent();
		}

        private void TimeViewEditor_Load(object sender, EventArgs e)
        {
            TimeSpan value = (TimeSpan)ValueEncoder.decodeObject(variableNode.variableInstance);
            Tag = value;
            setTimeSpan(value);
            btnSetDefault.Enabled = variableNode.variableInstance.DefaultValue != null;
        }

        void setTimeSpan(TimeSpan ts)
        {
            if (ts < TimeSpan.FromTicks(0))
            {
                lblSign.Text = "-";
                ts = ts.Negate();
            }
            else
                lblSign.Text = "+";
            
            // These are the ticks below one millisecond, and one tick is 100 ns: rest 1234 gives
            // ns 4 and µs 123, so the ns field shows 400.
            long rest = (ts.Ticks % 10000);
            long ns = (rest % 10);
            long µs = (rest - ns) / 10;

            handlerEnabled = false;
            upDown_days.Value = ts.Days;
            upDown_h.Value = ts.Hours;
            upDown_min.Value = ts.Minutes;
            upDown_sec.Value = ts.Seconds;
            upDown_ms.Value = ts.Milliseconds;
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
                setTimeSpan((TimeSpan)Tag);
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

        private void btnSign_Click(object sender, EventArgs e)
        {
            lblSign.Text = lblSign.Text == "-" ? "+" : "-";
            valueChanged(null,null);
        }

        private void valueChanged(object sender, EventArgs e)
        {
            if (!handlerEnabled)
                return;
            decimal value = 0;
            // Sums every field as ticks and applies the sign afterwards; with the example above,
            // 123 * 10 + 400 / 100 gives back 1234.
            value += upDown_days.Value * 24 * 60 * 60 * 10000000;
            value += upDown_h.Value * 60 * 60 * 10000000;
            value += upDown_min.Value * 60 * 10000000;
            value += upDown_sec.Value * 10000000;
            value += upDown_ms.Value * 10000;
            value += upDown_µs.Value * 10;
            value += upDown_ns.Value / 100;

            TimeSpan ts = TimeSpan.FromTicks((long)value);

            if (lblSign.Text == "-")
                ts = ts.Negate();

            Tag = ts;
        }

        #endregion

        /// <summary>
        /// Reading Value here lets typed digits reach Tag on each key release, not only when
        /// ValueChanged fires.
        /// </summary>
        private void upDown_KeyUp(object sender, KeyEventArgs e)
        {
           valueChanged(null, null);
        }

    }
}
