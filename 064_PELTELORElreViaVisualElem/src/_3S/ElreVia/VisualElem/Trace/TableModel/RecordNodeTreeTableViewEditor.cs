/*
 * Edits a tree-table cell that holds TraceTreeData as plain text. BeginEdit fills the base text
 * box with the cell's text and remembers the data. AcceptEdit wraps the typed text in new
 * TraceTreeData, or returns null if the edited cell held no TraceTreeData.
 */
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.VisualElem.Trace.TableModel
{
	internal sealed class RecordNodeTreeTableViewEditor : TextBoxTreeTableViewEditor
	{
		private TraceTreeData _traceTreeData;

		public override Control BeginEdit(TreeTableViewNode node, int nColumnIndex, char cImmediate, ref bool bEditComplete)
		{
			Control editControl = base.BeginEdit (node, nColumnIndex, cImmediate, ref bEditComplete);
			this._traceTreeData = node.CellValues[nColumnIndex] as TraceTreeData;

			if(editControl is TextBox && _traceTreeData != null)
			{
				TextBox textBox = (TextBox)editControl;

				textBox.Text = this._traceTreeData.Text;

				// A null Text is shown as an empty box.
				if(_traceTreeData.Text == null)
					textBox.Text = string.Empty;
			}
			return editControl;
		}

		public override object AcceptEdit(TreeTableViewNode node, Control control)
		{
			string newName = string.Empty;
			if(control is TextBox)
			{
				TextBox textBox = (TextBox) control;
				newName = textBox.Text;
			}
			// The new data carries only the text. It is built with the text-only constructor, so
			// color display is off and visibility is true.
			if(this._traceTreeData != null)
				return new TraceTreeData(newName);
			return null;
		}
	}
}
