/*
 * A WinForms base dialog and four text-entry dialogs built on it. Each subclass calls AddField in
 * its constructor to put labelled text boxes into the top-down field panel, and exposes their
 * texts as properties that turn null into an empty string.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.ScriptDriverSystem.UI
{
	/// <summary>
	/// Base of the query dialogs of system.ui: a message above the input fields, OK and (when
	/// cancellable) Cancel. Without Cancel, the dialog can only be closed with OK.
	/// </summary>
	class QueryDialog : Form
	{
		private readonly Label _message = new Label();
		private readonly FlowLayoutPanel _fields = new FlowLayoutPanel();
		private readonly Button _ok = new Button();
		private readonly Button _cancel = new Button();

		internal QueryDialog()
		{
			// The title is the running executable's file name without its extension.
			Text = System.IO.Path.GetFileNameWithoutExtension(Application.ExecutablePath);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			// AddField sizes boxes from this width: 400 - 24 = 376 pixels.
			ClientSize = new Size(400, 200);

			_message.Dock = DockStyle.Top;
			_message.Height = 40;
			_message.Padding = new Padding(6);

			_fields.Dock = DockStyle.Fill;
			_fields.FlowDirection = FlowDirection.TopDown;
			_fields.WrapContents = false;
			_fields.Padding = new Padding(6);

			FlowLayoutPanel buttons = new FlowLayoutPanel();
			buttons.Dock = DockStyle.Bottom;
			buttons.Height = 36;
			buttons.FlowDirection = FlowDirection.RightToLeft;
			_ok.Text = "OK";
			_ok.DialogResult = DialogResult.OK;
			_cancel.Text = "Cancel";
			_cancel.DialogResult = DialogResult.Cancel;
			// With right-to-left flow, Cancel is added first so it ends up rightmost, and OK sits
			// to its left.
			buttons.Controls.Add(_cancel);
			buttons.Controls.Add(_ok);

			// _fields is added first, so it is docked last and fills the space left by the top
			// message and the bottom buttons.
			Controls.Add(_fields);
			Controls.Add(buttons);
			Controls.Add(_message);
			AcceptButton = _ok;
			CancelButton = _cancel;
		}

		public string Message
		{
			get { return _message.Text; }
			set { _message.Text = value; }
		}

		public bool Cancellable
		{
			get { return _cancel.Visible; }
			set
			{
				// Hiding Cancel also removes the title-bar close box, and clearing CancelButton
				// stops Escape from closing the dialog.
				_cancel.Visible = value;
				ControlBox = value;
				CancelButton = value ? _cancel : null;
			}
		}

		/// <summary>
		/// The label is optional and sits above the box. A multiline box clears AcceptButton for
		/// the whole dialog, so afterwards Enter inserts a newline instead of pressing OK in any
		/// field.
		/// </summary>
		protected TextBox AddField(string stLabel, bool bHidden, bool bMultiline)
		{
			if (stLabel != null)
				_fields.Controls.Add(new Label { Text = stLabel, AutoSize = true });
			TextBox box = new TextBox { Width = ClientSize.Width - 24, UseSystemPasswordChar = bHidden, Multiline = bMultiline };
			if (bMultiline)
			{
				box.Height = 100;
				box.AcceptsReturn = true;
				box.ScrollBars = ScrollBars.Both;
				AcceptButton = null;
			}
			_fields.Controls.Add(box);
			return box;
		}
	}

	class TextDialog : QueryDialog
	{
		private readonly TextBox _text;

		internal TextDialog()
		{
			_text = AddField(null, false, false);
		}

		public string UserString
		{
			get { return _text.Text; }
			// A null value becomes an empty text; the other dialogs' properties do the same.
			set { _text.Text = value ?? ""; }
		}
	}

	class MultilineTextDialog : QueryDialog
	{
		private readonly TextBox _text;

		internal MultilineTextDialog()
		{
			_text = AddField(null, false, true);
		}

		public string UserString
		{
			get { return _text.Text; }
			set { _text.Text = value ?? ""; }
		}
	}

	class PasswordDialog : QueryDialog
	{
		private readonly TextBox _password;

		internal PasswordDialog()
		{
			_password = AddField(Resource1.PasswordEntry, true, false);
		}

		public string Password
		{
			get { return _password.Text; }
			set { _password.Text = value ?? ""; }
		}
	}

	class UsernamePasswordDialog : QueryDialog
	{
		private readonly TextBox _username;
		private readonly TextBox _password;

		internal UsernamePasswordDialog()
		{
			_username = AddField(Resource1.UserNameEntry, false, false);
			_password = AddField(Resource1.PasswordEntry, true, false);
		}

		public string Username
		{
			get { return _username.Text; }
			set { _username.Text = value ?? ""; }
		}

		public string Password
		{
			get { return _password.Text; }
			set { _password.Text = value ?? ""; }
		}
	}
}
