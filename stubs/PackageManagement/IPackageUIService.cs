// Part of the stand-in for the platform: the package manager's user interface service (implemented
// by part 128, used by 012).
using System.Windows.Forms;

namespace PELTELOR.ElreVia.PackageManagement
{
	public interface IPackageUIService
	{
		void ShowPackageManager(IWin32Window owner);
		DialogResult ShowInstallationWizard(IWin32Window owner, IPackageInstallationContext context);
		DialogResult ShowUninstallationWizard(IWin32Window owner, IPackageInstallationContext[] contexts);
	}

	public interface IPackageUIService2 : IPackageUIService
	{
		DialogResult ShowInstallationWizard(IWin32Window owner, IPackageInstallationContext context, string packageFile);
	}
}
