/*
 * Shows a modal init-value dialog for one variable, seeded with its name, its type, its current
 * initial value and the META object the request came from. Returns the edited value after OK, or
 * null otherwise.
 */
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AutoDeclare
{
	[TypeGuid("{B099B507-CD99-4274-BB21-10BFDDF19A05}")]
	public class InitValueDialogService : IInitValueDialogService
	{
		#region IInitValueDialogService Members

		public string Invoke(System.Windows.Forms.IWin32Window owner, string stVariable, string stType, string stInitValue, IMetaObjectStub invokedBy)
		{
			using (InitValueDialog dlg = new InitValueDialog())
			{
				dlg.Initialize(stVariable, stType, stInitValue, invokedBy);
				// GetInitValue is called before the using block disposes the dialog.
				return (dlg.ShowDialog(owner) == DialogResult.OK) ? dlg.GetInitValue() : null;
			}
		}
		#endregion
	}
}
