using System;
using System.Collections;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Options;

namespace PELTELOR.ElreVia.WorkspaceEditor
{
	public partial class WorkspaceEditor
	{
		/// <summary>
		/// Lets each option page that was shown save its values. The first page that refuses is
		/// shown with its message, its failed control gets the focus and the dialog stays open;
		/// otherwise it closes with OK. (The button carries no DialogResult: Mono closes a modal form
		/// as soon as a button sets it, before this handler runs.)
		/// </summary>
		private void OnOkButtonClick(object sender, EventArgs e)
		{
			foreach (DictionaryEntry entry in _editors)
			{
				IOptionEditor editor = (IOptionEditor)entry.Value;
				Control control = _editorControls[editor] as Control;
				if (control == null)
				{
					continue;
				}
				string stMessage = null;
				Control failedControl = null;
				if (!editor.Save(control, ref stMessage, ref failedControl))
				{
					((TreeTableViewNode)entry.Key).Selected = true;
					DisplayEditor(editor);
					if (!string.IsNullOrEmpty(stMessage))
					{
						SystemInstances.Engine.MessageService.Error(stMessage);
					}
					if (failedControl != null)
					{
						failedControl.Focus();
					}
					DialogResult = DialogResult.None;
					return;
				}
			}
			DialogResult = DialogResult.OK;
		}
	}
}
