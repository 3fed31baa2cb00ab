using System;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.AutoDeclare
{
	public partial class ArrayTypeDialog
	{
		/// <summary>
		/// Called when the user picks Input Assistant in the base type menu: the type picked among the
		/// types of the active application goes into the base type box. Nothing picked leaves the box.
		/// </summary>
		private void _inputAssistantMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				IProject project = SystemInstances.Engine.Projects.PrimaryProject;
				string stType = Common.InvokeInputAssistantForType(this, project != null ? project.ActiveApplication : Guid.Empty);
				if (stType != null)
					this._baseTypeTextBox.Text = stType;
			}
			catch
			{
			}
		}
	}
}
