/*
 * Concrete editor view for a database-file alarm storage template. It inherits all behaviour from
 * the abstract storage view and only names the template icon resource.
 */
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.DatabaseFileAlarmStorage
{
	[TypeGuid("{9E667F22-F22E-43C6-8E1D-EC709332D1DC}")]
	internal sealed class DatabaseFileAlarmStorageTemplateObjectEditorView : AbstractAlarmStorageObjectEditorView
	{
		#region private

		protected override string SmallIconName
		{
			get
			{
				return "PELTELOR.ElreVia.AlarmConfigurationEditors.Resources.AlarmStorageTemplateSmall.ico";
			}
		}

		#endregion
	}
}
