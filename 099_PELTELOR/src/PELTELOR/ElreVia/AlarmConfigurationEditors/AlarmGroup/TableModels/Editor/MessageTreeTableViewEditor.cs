using System.Windows.Forms;
using System.Diagnostics;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Textlist;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels.Editor
{
	/// <summary>
	/// Implements the ITreeTableViewEditor interface for editing a cell containing a text list row
	/// </summary>
	/// <remarks>
	/// Editing all columns:
	/// Uses a multiline TextBox to edit the value.
	/// Sets the default text of the ITextListRowAdapter in the column to the TextBox in BeginEdit.
	/// Retrieves the text from the TextBox again in AcceptEdit, returning a new ITextListRowAdapter instance depending on the state of the edited one.
	/// </remarks>
	internal sealed class MessageTreeTableViewEditor : MultiLineTextBoxTreeTableViewEditor
	{
	    /// <summary>
	    /// Set in BeginEdit and read in AcceptEdit, so each AcceptEdit depends on the state saved
	    /// by the BeginEdit before it.
	    /// </summary>
	    private ITextListRowAdapter _textListRowAdapter;

		/// <summary>
		/// Indicates that editing should start in this cell using the control at the given TreeTableViewNode. 
		/// The value of cImmediate specifies whether editing starts due to a user interaction that should immediately become part of 
		/// the returned control (e.g. due to pressing a character key while the cell is focused, 
		/// provided that cImmediate contains the pressed character in this particular case) 
		/// or whether editing started due to a double-click, or by manually starting editing using the F2 key 
		/// (in both last mentioned cases cImmediate is '\0').
		/// <para>If bEditComplete is set to true in the end of BeginEdit, the editing is considered completed immediately 
		/// and thus, does not occur. Instead, AcceptEdit is called directly after BeginEdit.</para>
		/// </summary>
		/// <param name="node">The TreeTableViewNode containing the value which should be edited</param>
		/// <param name="nColumnIndex">Specifies the column which should be edited</param>
		/// <param name="cImmediate">The character which was pressed to start editing immediately</param>
		/// <param name="bEditComplete">Specifies whether the editing is considered completed in BeginEdit (no character was pressed or the character is invalid for using in edit control)</param>
		/// <returns></returns>
		public override Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
		{
			Control control = base.BeginEdit(node, nColumnIndex, cImmediate, ref bEditComplete);
            _textListRowAdapter = node.CellValues[nColumnIndex] as ITextListRowAdapter;
            // When the cell holds an adapter, whatever text the base control set is replaced by
            // the adapter's default text.
            if (control is TextBox && null != _textListRowAdapter)
            {
                TextBox tb = (TextBox)control;
                tb.Text = _textListRowAdapter.Default;
                // A null default is shown as an empty string.
                if (null == _textListRowAdapter.Default)
                {
                    tb.Text = string.Empty;
                }
            }
			return control;
		}

		/// <summary>
		/// Indicates that the editing ist finished and the value changed in the control created in BeginEdit should be read now and returned.
		/// </summary>
		/// <param name="node">The TreeTableViewNode containing the value which has been edited</param>
		/// <param name="control">The control that was returned from BeginEdit before and created used to edit the value</param>
		/// <returns></returns>
		public override object AcceptEdit(TreeTableViewNode node, Control control)
		{
            // A new adapter is returned, built from the old adapter's ID and the edited text.
            // Existing rows become ModifiedTextListRowAdapter and NotExisting rows become
            // NewCreatedTextListRowAdapter. Any other state, or no adapter, yields null.
            object value = null;
		    // If the control is not a TextBox, the stored text is empty.
		    string stValue = string.Empty;
			if (control is TextBox)
			{
				TextBox tb = (TextBox)control;
				stValue = tb.Text;
			}
			if (null != _textListRowAdapter)
			{
				switch (_textListRowAdapter.State)
				{
				    case TextListRowState.Existing:
						value = new ModifiedTextListRowAdapter(_textListRowAdapter.ID, stValue);
						break;
				    case TextListRowState.NotExisting:
						value = new NewCreatedTextListRowAdapter(_textListRowAdapter.ID, stValue);
						break;
				    default:
				        Debug.Assert(false, "Unexpected state of modfied ITextListRowAdapter instance");
				        break;
				}
			}
			return value;
		}
	}
}
