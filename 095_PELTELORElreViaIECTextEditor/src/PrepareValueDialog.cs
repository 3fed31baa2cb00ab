/*
 * A modal dialog asks for a value to prepare for an expression, with the expression shown in its
 * label and the current value pre-filled. Ask builds the dialog, shows it over the owner and
 * returns the trimmed text on OK; on Cancel, Escape or closing the window it returns null. The
 * dialog is then disposed.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.IECTextEditor
{
	/// <summary>
	/// Asks for the value to prepare for a monitored expression: its text as an IEC literal (empty: no
	/// prepared value).
	/// </summary>
	internal class PrepareValueDialog : Form
	{
		private readonly TextBox _textBox = new TextBox();

		private PrepareValueDialog(string stExpression, string stValue)
		{
			Text = Strings.PrepareValueCaption;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(320, 96);
			// The label text is a format string whose {0} receives the expression.
			Label label = new Label { Text = string.Format(Strings.PrepareValueLabel, stExpression), Location = new Point(12, 12), Size = new Size(296, 18) };
			_textBox.Text = stValue;
			_textBox.Location = new Point(12, 34);
			_textBox.Size = new Size(296, 20);
			Button ok = new Button { Text = Strings.OK, DialogResult = DialogResult.OK, Location = new Point(152, 64), Size = new Size(75, 23) };
			Button cancel = new Button { Text = Strings.Cancel, DialogResult = DialogResult.Cancel, Location = new Point(233, 64), Size = new Size(75, 23) };
			// Besides the button's own DialogResult, the handler sets the form's result explicitly
			// before closing, which is what Ask compares against OK.
			ok.Click += delegate { DialogResult = DialogResult.OK; Close(); };
			cancel.Click += delegate { DialogResult = DialogResult.Cancel; Close(); };
			Controls.AddRange(new Control[] { label, _textBox, ok, cancel });
			// Enter presses OK and Escape presses Cancel.
			AcceptButton = ok;
			CancelButton = cancel;
		}

		/// <summary>The text entered, null where the user cancelled.</summary>
		internal static string Ask(IWin32Window owner, string stExpression, string stValue)
		{
			// The text is read while the dialog still exists; the using block disposes it right
			// after.
			using (PrepareValueDialog dialog = new PrepareValueDialog(stExpression, stValue))
				return dialog.ShowDialog(owner) == DialogResult.OK ? dialog._textBox.Text.Trim() : null;
		}
	}
}
