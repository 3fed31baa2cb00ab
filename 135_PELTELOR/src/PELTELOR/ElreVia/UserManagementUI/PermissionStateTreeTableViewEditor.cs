using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using static PELTELOR.ElreVia.Core.SystemInstances;

namespace PELTELOR.ElreVia.UserManagementUI
{
	/// <summary>
	/// The editor for UserManagement implementing <see cref="ITreeTableViewEditor"/>.
	/// </summary>
	internal class PermissionStateTreeTableViewEditor : ITreeTableViewEditor
	{
		/// <summary>
		/// Resolved once at type initialisation. Their item order in BeginEdit gives index 0 Grant,
		/// 1 Deny, 2 Clear, which SetPermission relies on.
		/// </summary>
		private static readonly string STRING_GRANT = Engine.ResourceManager.GetString(typeof(Strings), "Grant");
		private static readonly string STRING_DENY = Engine.ResourceManager.GetString(typeof(Strings), "Deny");
		private static readonly string STRING_CLEAR = Engine.ResourceManager.GetString(typeof(Strings), "Clear");

		#region Class PermissionStateTreeTableViewEditor Implementation of ITreeTableViewEditor

		/// <summary>
		/// Starts an editing process for the specified node.
		/// </summary>
		/// <param name="node">The node for which editing is to be done.</param>
		/// <param name="nColumnIndex">The index of the column for which editing is to be done.</param>
		/// <param name="cImmediate">The char that was input to the <see cref="TreeTableView"/> which started the edit process or <c>'\0'</c> if the editing process should start immediately.</param>
		/// <param name="bEditComplete">Indicates whether the editing for the specified cell is finished; left unchanged by this editor.</param>
		/// <returns>The <see cref="Control"/> that should serve as editor for the cell.</returns>
		public Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
		{
			if(node == null)
				throw new ArgumentNullException("node");

			TreeTableView view = node.View;
			if(view == null)
				throw new ArgumentException("The node is not associated with a view.");

			object value = node.CellValues[nColumnIndex];
			//Map non exposed permission state not allowed in table to cleared granted state
			if((int) value == (int) TernaryPermissionState.NotSpecifiedClearedDenied)
				value = (int) TernaryPermissionState.NotSpecifiedClearedGranted;
			
			ComboBox editor = new ComboBox();
			editor.BackColor = view.BackColor;
			editor.Bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.Bounds);
			editor.DropDownStyle = ComboBoxStyle.DropDownList;
			editor.Font = view.Font;
			editor.ForeColor = view.ForeColor;
			editor.IntegralHeight = true;
			// Unsorted, so an item's index stays equal to the permission value it stands for.
			editor.Sorted = false;
			editor.Items.Add(STRING_GRANT);
			editor.Items.Add(STRING_DENY);
			editor.Items.Add(STRING_CLEAR);
			// A cell value of -1 leaves nothing selected.
			editor.SelectedIndex = (int)value;

			return editor;
		}

		/// <summary>
		/// Fetches the edited value out of the specified editor.
		/// </summary>
		/// <param name="node">The node in which a data value should be written later on.</param>
		/// <param name="control">The editing control.</param>
		public object AcceptEdit(TreeTableViewNode node, Control control)
		{
			// Returns -1 when nothing is selected; the model treats that as Clear.
			return ((ComboBox)control).SelectedIndex;
		}

		/// <summary>
		/// Gets the value indicating whether this node is editable in one click.
		/// </summary>
		/// <param name="node">The node which is to be queried.</param>
		/// <param name="nColumnIndex">The column to be queried.</param>
		/// <returns>true if the node is editable in one click, otherwise false.</returns>
		public bool OneClickEdit(TreeTableViewNode node, int nColumnIndex)
		{
			// Editing never starts on a single click.
			return false;
		}
		#endregion
	}
}
