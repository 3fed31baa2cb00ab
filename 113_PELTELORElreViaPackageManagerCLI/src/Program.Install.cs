/*
 * Installs a package from the command line and returns 0 on success or 1 on any failure. It loads
 * the package, builds an installation context and then fills that context in a fixed order:
 * components, target profiles, target directories and prerequisites. Each of these checks stops
 * the run with an error before anything is installed. The progress handlers stay attached only
 * while the install and post-install actions run, and the restart and option-protection flags are
 * passed to the output even when installing fails or throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PELTELOR.ElreVia.PackageManagement;
using PELTELOR.ElreVia.PackageManagerCLI.Properties;

namespace PELTELOR.ElreVia.PackageManagerCLI
{
	internal partial class Program
	{
		/// <summary>
		/// Loads the package (a ".package" file compressed, any other file as the manifest of an
		/// extracted package in its folder), refuses one already installed in this version,
		/// selects the components (ids, or -1 complete, -2 typical; none given keeps the package's
		/// default selection), the target profiles and the target directories, checks the
		/// prerequisites, installs and runs the post-install actions.
		/// </summary>
		private static int Install(IPackageEngine packageEngine, String packageFile, int[] componentIds, String[] targetProfileNames, Dictionary<int, String> targetDirs, bool hideInUI, bool internalMode)
		{
			IPackage package;
			// The stream is closed as soon as the package is loaded, so loading has to finish
			// inside this block.
			using (Stream stream = File.OpenRead(packageFile))
			{
				// The comparison ignores case, so "Setup.PACKAGE" also loads as compressed; the
				// extracted case passes the folder of the full path, so a relative path still
				// works.
				if (Path.GetExtension(packageFile).ToLowerInvariant() == ".package")
					package = packageEngine.LoadCompressedPackage(stream);
				else
					package = packageEngine.LoadExtractedPackage(stream, Path.GetDirectoryName(Path.GetFullPath(packageFile)));
			}

			// Only the same id and version are refused; another installed version of the package
			// passes.
			if (packageEngine.GetInstalledPackage(package.Id, package.Version) != null)
			{
				s_output.WriteError(String.Format(Resources.PackageAlreadyInstalled, package.Name.LocalizedString));
				return 1;
			}

			// Only an IPackageEngine5 receives internalMode and hideInUI; other engines ignore
			// both.
			IPackageInstallationContext context = (packageEngine is IPackageEngine5)
				? ((IPackageEngine5)packageEngine).CreateContext(package, internalMode ? InstallationMode.Internal : InstallationMode.Normal, hideInUI)
				: packageEngine.CreateContext(package);

			if (componentIds != null)
			{
				// -1 and -2 count only as the single entry, so {-1, 5} goes to
				// SetSelectedComponents as plain ids.
				if (componentIds.Length == 1 && componentIds[0] == -1)
					context.SelectComplete();
				else if (componentIds.Length == 1 && componentIds[0] == -2)
					context.SelectTypical();
				else
					context.SetSelectedComponents(componentIds);
			}
			// With componentIds null, this checks the package's default selection.
			if (context.GetSelectedComponents().Length == 0)
			{
				s_output.WriteError(Resources.NoComponentSelected);
				return 1;
			}

			if (context.RequiresTargetProfile())
			{
				String[] possibleProfiles = context.CalculatePossibleTargetProfiles();
				// Without a list the profile of this run is the target.
				String[] wantedProfiles = targetProfileNames ?? new String[] { PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.ActiveProfileName };
				foreach (String stProfile in wantedProfiles)
				{
					// Profiles before the unavailable one are already selected when the method
					// returns 1.
					if (Array.IndexOf(possibleProfiles, stProfile) < 0)
					{
						s_output.WriteError(String.Format(Resources.TargetProfileNotAvailable, stProfile));
						return 1;
					}
					context.SelectTargetProfile(stProfile, true);
				}
				// An empty targetProfileNames array selects nothing and fails here.
				if (context.GetSelectedTargetProfiles().Length == 0)
				{
					s_output.WriteError(Resources.NoTargetProfileSelected);
					return 1;
				}
			}

			if (targetDirs != null)
			{
				// The given directories are set before the required ones are checked, so the check
				// below sees them.
				foreach (KeyValuePair<int, String> kvp in targetDirs)
					context.SetTargetDirectory(kvp.Key, kvp.Value);
			}
			foreach (int nTargetDirectoryId in context.GetRequiredTargetDirectoryIdsToConfigure())
			{
				if (context.GetTargetDirectory(nTargetDirectoryId) == null)
				{
					ITargetDirectoryDefinition tdd = package.FindTargetDirectoryDefinition(nTargetDirectoryId);
					// Falls back to the numeric id when there is no definition or it has no name.
					s_output.WriteError(String.Format(Resources.TargetDirectoryNotSpecified, tdd != null && tdd.Name != null ? tdd.Name.LocalizedString : nTargetDirectoryId.ToString()));
					return 1;
				}
			}

			int nFailedComponentId;
			Exception reason;
			if (!context.AssertEnvironmentPrerequisites(out nFailedComponentId, out reason))
			{
				s_output.WriteError(Resources.AssertPrerequisitesFailed);
				// nFailedComponentId is not reported; only the exception message is shown.
				if (reason != null)
					s_output.WriteError(reason.Message);
				return 1;
			}

			bool bSuccess;
			try
			{
				// The handlers are attached inside the try, so the finally detaches them even if
				// Install throws.
				context.ComponentProgress += new EventHandler<ComponentProgressEventArgs>(OnComponentProgress);
				context.ItemProgress += new EventHandler<ItemProgressEventArgs>(OnItemProgress);
				context.PostInstallActionProgress += new EventHandler<PostInstallActionProgressEventArgs>(OnPostInstallActionProgress);
				context.LogItemException += new EventHandler<LogItemExceptionEventArgs>(OnLogItemException);
				bSuccess = packageEngine.Install(context);
				// Post-install actions run only after a successful install on an IPackageEngine3,
				// and their result becomes the outcome.
				if (bSuccess && packageEngine is IPackageEngine3)
					bSuccess = ((IPackageEngine3)packageEngine).ExecutePostInstallActions(context);
			}
			finally
			{
				context.ComponentProgress -= new EventHandler<ComponentProgressEventArgs>(OnComponentProgress);
				context.ItemProgress -= new EventHandler<ItemProgressEventArgs>(OnItemProgress);
				context.PostInstallActionProgress -= new EventHandler<PostInstallActionProgressEventArgs>(OnPostInstallActionProgress);
				context.LogItemException -= new EventHandler<LogItemExceptionEventArgs>(OnLogItemException);
				if (context.NeedRestart == true)
					s_output.FlagRestart();
				if (context.NeedOptionProtection == true)
					s_output.FlagOptionProtection();
			}
			return bSuccess ? 0 : 1;
		}
	}
}
