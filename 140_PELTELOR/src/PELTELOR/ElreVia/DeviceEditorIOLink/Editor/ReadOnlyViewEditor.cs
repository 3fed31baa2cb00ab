using System.Windows.Forms;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.Editor
{
	/// <summary>The in-place editor of a read-only variable: shows its value, changes nothing (Tag stays null).</summary>
	class ReadOnlyViewEditor : BaseViewEditor
	{
		private TextBox txtValue;

		public ReadOnlyViewEditor(VariableNode variableNode)
		{
			txtValue = new TextBox();
			txtValue.ReadOnly = true;
			txtValue.Dock = DockStyle.Fill;
			object internalValue = ValueEncoder.decodeObject(variableNode.variableInstance);
			txtValue.Text = ValueConverter.getStringFromObject(internalValue, variableNode.variableRef, null);
			Controls.Add(txtValue);
			Height = txtValue.Height;
		}
	}
}
