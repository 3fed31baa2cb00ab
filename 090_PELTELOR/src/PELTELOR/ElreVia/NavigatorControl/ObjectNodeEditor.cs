/*
 * In-place text editor for navigator object cells. BeginEdit fills the text box with the node's
 * original name and keeps the node's cell data in the control's Tag. AcceptEdit reads that Tag
 * back to build a new cell value from the typed text, so the two calls must act on the same
 * control.
 */
using System;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.NavigatorControl
{
	/// <summary>
	/// Editor for ObjectNodes
	/// </summary>
	internal class ObjectNodeEditor : TextBoxTreeTableViewEditor
	{
		public static readonly ObjectNodeEditor Singleton = new ObjectNodeEditor();
		public ObjectNodeEditor() : base() { }

		public override System.Windows.Forms.Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
		{
			if (node == null) throw new ArgumentNullException("node");
			INavigatorControlObjectNodeData data = node.CellValues[nColumnIndex] as INavigatorControlObjectNodeData;

			System.Windows.Forms.Control control = base.BeginEdit(node, nColumnIndex, cImmediate, ref bEditComplete);
			// The edit starts from OrgName, not from the displayed Text.
			control.Text = data.OrgName;
			control.Tag = data;
			return control;
		}

		public override object AcceptEdit(TreeTableViewNode node, System.Windows.Forms.Control control)
		{
			if (control == null) throw new ArgumentNullException("control");
			if (!(control.Tag is INavigatorControlObjectNodeData)) throw new ArgumentException("Control does not have a valid tag.");
			INavigatorControlObjectNodeData data = (INavigatorControlObjectNodeData)control.Tag;
			// The new value carries over the original data's fields but passes null as the fourth
			// argument and the typed text for both name arguments.
			return new ObjectNodeData(data.ProjectHandle, data.ObjectGuid, data.Icon, null, data.DecoratingIcons, control.Text, control.Text, data.ForeColor, data.BackColor, data.FontStyle, data.Checkable, data.Checked, data.ActionButtonIcons, data.ActionButtonExecuteCallbacks);
		}
	}
}
