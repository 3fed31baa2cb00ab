/*
 * Opens the package manager, installation and uninstallation dialogs modally for an optional owner
 * window. A null owner makes each dialog appear in the taskbar.
 */
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.PackageManagement;

namespace PELTELOR.ElreVia.PackageManagementUI
{
	[TypeGuid("{CCCE94F1-FD8D-433a-8BF5-1FD0EF68DDFD}")]
	public class PackageUIService
		: IPackageUIService2, IPackageUIService
	{
		#region IPackageUIService Members
		public void ShowPackageManager(IWin32Window owner)
		{
			// With an owner, the dialog uses per-user administration and shows the store controls.
			// Without one, it runs in computer-wide mode with the store controls hidden, which
			// also turns off automatic update search in PackageManagerDialog.OnLoad when the
			// engine implements IPackageEngine3.
			PackageManagerDialog dialog = new PackageManagerDialog(owner != null, owner != null
				? InstallationMode.AdministrationUser 
				: InstallationMode.AdministrationComputer);
			dialog.ShowInTaskbar = owner == null;
			dialog.ShowDialog(owner);
			dialog.Dispose();
		}

		public DialogResult ShowInstallationWizard(IWin32Window owner, IPackageInstallationContext context)
		{
			// Delegates to the three-argument overload with a null package file.
			return ShowInstallationWizard(owner, context, null);
		}

		public DialogResult ShowInstallationWizard(IWin32Window owner, IPackageInstallationContext context, string packageFile)
		{
			InstallationWizardDialog dlg = new InstallationWizardDialog();
			dlg.Initialize(context, packageFile);
			dlg.ShowInTaskbar = owner == null;
			return dlg.ShowDialog(owner);
		}

		public DialogResult ShowUninstallationWizard(IWin32Window owner, IPackageInstallationContext[] contexts)
		{
			// There is nothing to remove, so this returns OK without showing a dialog.
			if (contexts == null || contexts.Length == 0)
			{
				return DialogResult.OK;
			}
			UninstallationWizardDialog dlg = new UninstallationWizardDialog();
			dlg.Initialize(contexts);
			dlg.ShowInTaskbar = owner == null;
			return dlg.ShowDialog(owner);
		}
		#endregion
	}
}
