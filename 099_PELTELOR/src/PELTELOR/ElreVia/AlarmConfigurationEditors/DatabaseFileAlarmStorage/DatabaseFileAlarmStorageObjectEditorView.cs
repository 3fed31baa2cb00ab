/*
 * Concrete editor view for a database-file alarm storage object. It inherits all behaviour from
 * the abstract storage view and only names the filesystem icon resource used for its small and
 * large icons.
 */
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.DatabaseFileAlarmStorage
{
	[TypeGuid("{ACF0DE2E-D817-4307-BE4F-80C0CEC02099}")]
	internal sealed class DatabaseFileAlarmStorageObjectEditorView : AbstractAlarmStorageObjectEditorView
	{
		#region private

		protected override string SmallIconName
		{
			get
			{
				return "PELTELOR.ElreVia.AlarmConfigurationEditors.Resources.AlarmStorageFilesystemSmall.ico";
			}
		}

		#endregion
	}
}
