/*
 * Routes each tree/table cell edit to the editor a row supplies itself, falling back to a shared
 * text-box editor. Every call looks up the model node behind the view node. If that model node
 * implements IGenericTreeTableNode and returns a non-null TreeTableViewEditor, the call goes there
 * unchanged; otherwise it goes to the default. One shared instance is exposed through Common, so
 * several columns can use it.
 */
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.ResourceEditor
{
	/// <summary>
	/// Editor of the list view.
	/// </summary>
	public class CommonTreeTableViewEditor : ITreeTableViewEditor
	{
		#region Default Editors
		/// <summary>
		/// Common property
		/// </summary>
		public static ITreeTableViewEditor Common	
		{
			get	
			{
				return s_common;
			}
		}
		#endregion

		/// <summary>
		/// bEditComplete is passed by reference straight through, so whichever editor handles the
		/// call is the one that sets it for the caller.
		/// </summary>
		public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)	
		{
			IGenericTreeTableNode n = (node.View.GetModelNode(node) as IGenericTreeTableNode);

			if(n != null  &&  n.TreeTableViewEditor != null)	
			{
				return n.TreeTableViewEditor.BeginEdit(node, nColumnIndex, cImmediate, ref bEditComplete);
			}
			
			return _defaultEditor.BeginEdit(node, nColumnIndex, cImmediate, ref bEditComplete);
		}

		public object AcceptEdit(TreeTableViewNode node, Control control)	
		{
			IGenericTreeTableNode n = (node.View.GetModelNode(node) as IGenericTreeTableNode);
			if(n != null  &&  n.TreeTableViewEditor != null)	
			{
				return n.TreeTableViewEditor.AcceptEdit(node, control);
			}
			return _defaultEditor.AcceptEdit(node, control);
		}

		public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
		{
			IGenericTreeTableNode n = (node.View.GetModelNode(node) as IGenericTreeTableNode);
			if(n != null  &&  n.TreeTableViewEditor != null)	
			{
				return n.TreeTableViewEditor.OneClickEdit(node, nColumnIndex);
			}
			return _defaultEditor.OneClickEdit(node, nColumnIndex);
		}

		#region Fields
		private static ITreeTableViewEditor s_common = new CommonTreeTableViewEditor();
		private ITreeTableViewEditor _defaultEditor = TextBoxTreeTableViewEditor.TextBox;
		#endregion
	}

}
