using System;

namespace PELTELOR.ElreVia.AutoDeclare
{
	public partial class AutoDeclareDialog
	{
		/// <summary>
		/// Called when the user picks Input Assistant in the Type menu: the type picked among the types of
		/// the invoking object's application goes into the type box. Nothing picked leaves the box.
		/// </summary>
		private void _inputAssistantMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				Guid applicationGuid = this._autoDeclare.InvokedBy != null ? Common.GetAncestorApplicationGuid(this._autoDeclare.InvokedBy) : Guid.Empty;
				string stType = Common.InvokeInputAssistantForType(this, applicationGuid);
				if (stType != null)
					this._typeComboBox.Text = stType;
			}
			catch
			{
			}
		}
	}
}
