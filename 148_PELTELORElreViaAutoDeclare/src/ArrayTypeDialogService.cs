/*
 * Shows a modal array-type dialog seeded with the given type string and returns its result after
 * OK, or null otherwise. The dialog is disposed afterwards.
 */
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AutoDeclare
{
	[TypeGuid("{97E98211-CB1D-4607-9030-DF4499C7FB6B}")]
	public class ArrayTypeDialogService : IArrayTypeDialogService
	{
		#region IArrayTypeDialogService Members

		public string Invoke(System.Windows.Forms.IWin32Window owner, string stType)
		{
			using (ArrayTypeDialog dlg = new ArrayTypeDialog())
			{
				dlg.Initialize(stType);
				// The result is read inside the using block, before the dialog is disposed.
				return (dlg.ShowDialog(owner) == DialogResult.OK) ? dlg.Result : null;
			}
		}
		#endregion
	}
}
