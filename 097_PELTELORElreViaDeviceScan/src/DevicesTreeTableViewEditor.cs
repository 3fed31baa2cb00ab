/*
 * Column editor for the device-type column that hands each call to an editor chosen for the row.
 * For rows with device descriptions it uses the node's cached combo-box editor, and for other rows
 * the shared text-box editor. When no editor is found, BeginEdit and AcceptEdit return null and
 * OneClickEdit returns false.
 */
namespace PELTELOR.ElreVia.DeviceScan {
using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;

class DevicesTreeTableViewEditor : ITreeTableViewEditor {
	DeviceScanModel _model;
	public DevicesTreeTableViewEditor(DeviceScanModel model)
	{
		if (model == null)
			throw new ArgumentNullException("model");
		_model = model;
	}	

	#region ITreeTableViewEditor Members

	public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete) 
	{
		ITreeTableViewEditor editor = GetEditor(node);
		if (editor == null)
			return null;
		return editor.BeginEdit(node, nColumnIndex, cImmediate, ref bEditComplete);
	}

	public object AcceptEdit(TreeTableViewNode node, Control control)
	{
		ITreeTableViewEditor editor = GetEditor(node);
		if (editor == null)
			return null;
		return editor.AcceptEdit( node, control );
	}
    
	public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
	{
		ITreeTableViewEditor editor = GetEditor(node);
		if (editor == null)
			return false;
		return editor.OneClickEdit(node, nColumnIndex);
	}
	#endregion

	/// <summary>
	/// Maps the view node back to its model node through the node's own view. It throws if the node
	/// is null or not attached to a view, and returns null for rows that are not DeviceScanNodes.
	/// </summary>
	private ITreeTableViewEditor GetEditor ( TreeTableViewNode viewNode )
	{
		if (viewNode == null)
			throw new ArgumentNullException("viewNode");
		TreeTableView view = viewNode.View;
		if (view == null)
			throw new ArgumentException("This node is not associated with a view.");
		
		DeviceScanNode scanNode = view.GetModelNode(viewNode) as DeviceScanNode;
		if (scanNode == null)
			return null;
		

		// A single description still gets the combo editor here, but IsEditable allows type edits
		// only when there is more than one.
		if (scanNode.ItemData.DevDescCount > 0) {
			return scanNode.GetDevicesEditor();
		}
		else
			return TextBoxTreeTableViewEditor.TextBox;
	}

}
}
