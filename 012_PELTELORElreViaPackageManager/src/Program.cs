/*
 * Starts a package manager that needs administrator rights, shows a splash screen while the
 * component manager loads on a worker thread, then applies the UI culture and the required profile
 * from the command line. After system instances are created and the engine is given its frame, one
 * mode runs: install a package file, uninstall one package given as id and version, uninstall
 * everything installed, add the profile to installed packages that can target it, or else open the
 * package manager UI. The engine is shut down in a finally block once the chosen mode ends or
 * throws.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.PackageManagement;
using PELTELOR.ElreVia.PackageManager.Properties;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.PackageManager {
  internal static class Program {

    /// <summary>
    /// Options are read with GetOptionValue and switches with ContainsSwitch; install, uninstall,
    /// uninstallall and addprofile are tested in that order, so only the first one present runs.
    /// </summary>
    private static readonly string CMDLINE_OPTION_PROFILE = "profile";
    private static readonly string CMDLINE_OPTION_CULTURE = "culture";
    private static readonly string CMDLINE_OPTION_INSTALL = "install";
    private static readonly string CMDLINE_OPTION_ADD_PROFILE = "addprofile";
    private static readonly string CMDLINE_OPTION_UNINSTALL = "uninstall";
    private static readonly string CMDLINE_SWITCH_UNINSTALLALL = "uninstallall";
    private static readonly string CMDLINE_SWITCH_HIDEINUI = "hideinui";

    /// <summary>
    /// Class ids handed to ComponentManager.CreateInstance for the package UI service and for the
    /// engine's frame.
    /// </summary>
    private static readonly Guid GUID_PACKAGEUISERVICE = new Guid("{CCCE94F1-FD8D-433a-8BF5-1FD0EF68DDFD}");
    private static readonly Guid GUID_FRAME = new Guid("{F9E83065-701C-4cb4-90D4-DDC4C1FB8EB6}");

    [STAThread]
    private static void Main() {

      // Loaded assemblies run from a shadow copy, so the files on disk are not locked by this
      // process.
      AppDomain.CurrentDomain.SetShadowCopyFiles();

      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);

      // Checked before the splash screen or any component loading, so a non-elevated run only
      // shows a message and exits.
      if (!IsAdministrator()) {
        MessageBox.Show(Resources.AdministrativeRightsRequired);
        return;
      }

      RunPackageManager();

    }

    private static void RunPackageManager() {

      Splasher.Show();

      // This thread keeps pumping messages with DoEvents until the worker finishes, so the UI
      // stays responsive; the worker may instead restart the process and exit.
      Thread cmInitThread = new Thread(new ThreadStart(InitializeComponentManager));
      cmInitThread.Name = "Initialize Component Manager";
      cmInitThread.Start();
      while (cmInitThread.IsAlive) Application.DoEvents();

      CommandLine commandLine = new CommandLine();

      // An explicit culture wins, and an invalid name throws from the CultureInfo constructor and
      // ends the run; without it, the component manager's startup culture is used unless it
      // follows the OS.
      string cultureName = commandLine.GetOptionValue(CMDLINE_OPTION_CULTURE);
      if (cultureName != null) {
        try {
          Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureName);
        }
        catch (Exception ex) {
          MessageBox.Show(ex.Message);
          return;
        }
      }
      else if (!ComponentManager.Singleton.SameStartupCultureAsOS) {
        Thread.CurrentThread.CurrentUICulture = (CultureInfo)ComponentManager.Singleton.SpecificStartupCulture;
      }

      string profileName = commandLine.GetOptionValue(CMDLINE_OPTION_PROFILE);
      // Every mode needs a profile, including the plain package manager view.
      if (profileName == null) {
        MessageBox.Show(Resources.NoProfileSpecified);
        return;
      }

      // Any exception from setting the profile is reported as an invalid profile name.
      try {
        ComponentManager.Singleton.ActiveProfileName = profileName;
      }
      catch {
        MessageBox.Show(string.Format(Resources.InvalidProfileSpecified, profileName));
        return;
      }

      Debug.Assert(ComponentManager.Singleton.ActiveProfile != null);

      // OnCreateSystemInstances is called once per type and moves the splash progress bar.
      ComponentManager.Singleton.CreateSystemInstances(
        new CreateSystemInstancesCallback(OnCreateSystemInstances));

      try {

        // Returning here still runs the finally block, which shuts the engine down.
        if (!(SystemInstances.Engine is IEngine6)) {
          MessageBox.Show(Resources.IEngine6Required);
          return;
        }

        ((IEngine6)SystemInstances.Engine).Initialize("ElreVia");
        SystemInstances.Engine.Frame = (IFrame)ComponentManager.Singleton.CreateInstance(GUID_FRAME);

        // The splash is closed before any wizard or dialog opens.
        Splasher.Close();

        IPackageEngine packageEngine = (IPackageEngine)ComponentManager.Singleton.
          InstanceFactory.GetSystemInstance(typeof(IPackageEngine).FullName);
        IPackageUIService puiSvc = (IPackageUIService)ComponentManager.Singleton.CreateInstance(GUID_PACKAGEUISERVICE);

        string installArg = commandLine.GetOptionValue(CMDLINE_OPTION_INSTALL);
        string uninstallArg = commandLine.GetOptionValue(CMDLINE_OPTION_UNINSTALL);

        if (installArg != null) {

          using (Stream stream = File.OpenRead(installArg)) {

            IPackage package;
            // The extension is lower-cased first, so "a.PACKAGE" loads as compressed; any other
            // file loads as an extracted package rooted at its own directory.
            if (Path.GetExtension(installArg).ToLowerInvariant() == ".package")
              package = packageEngine.LoadCompressedPackage(stream);
            else
              package = packageEngine.LoadExtractedPackage(stream, Path.GetDirectoryName(installArg));

            // Only the same id and version blocks the install; another version of the same id
            // proceeds.
            if (packageEngine.GetInstalledPackage(package.Id, package.Version) != null) {
              MessageBox.Show(Resources.PackageAlreadyInstalled);
              return;
            }

            IPackageInstallationContext context;
            // The hideinui switch takes effect only on engines implementing IPackageEngine5.
            if (packageEngine is IPackageEngine5) {
              bool hideInUI = commandLine.ContainsSwitch(CMDLINE_SWITCH_HIDEINUI);
              context = ((IPackageEngine5)packageEngine).CreateContext(package, InstallationMode.Standard, hideInUI);
            }
            else context = context = packageEngine.CreateContext(package);

            // A service implementing IPackageUIService2 also receives the path of the file being
            // installed.
            if (puiSvc is IPackageUIService2)
              ((IPackageUIService2)puiSvc).ShowInstallationWizard(null, context, installArg);
            else puiSvc.ShowInstallationWizard(null, context);

          }  // using

        }  // if (installArg..

        else if (uninstallArg != null) {

          // Stays true unless both the Guid and the Version parse.
          bool error = true;

          Guid packageId = Guid.Empty;
          Version version = null;

          int separatorPos = uninstallArg.IndexOf(',');
          // The value is split at the first comma and needs text after it: for "x," separatorPos
          // is 1 and 1 + 1 < 2 fails, so it is rejected.
          if (separatorPos >= 0 && separatorPos + 1 < uninstallArg.Length) {
            string packageIdStr = uninstallArg.Substring(0, separatorPos);
            string versionStr = uninstallArg.Substring(separatorPos + 1);
            try {
              packageId = new Guid(packageIdStr);
              version = new Version(versionStr);
              error = false;
            }
            catch { }
          }

          if (error) {
            MessageBox.Show(Resources.InvalidUninstallOption);
            return;
          }

          // Null means this exact id and version is not installed.
          IPackageInstallationContext context = packageEngine.GetInstalledPackage(packageId, version);
          if (context == null) {
            MessageBox.Show(Resources.PackageNotFound);
            return;
          }

          puiSvc.ShowUninstallationWizard(null, new IPackageInstallationContext[] { context });

        }  // else if (uninstallArg..

        else if (commandLine.ContainsSwitch(CMDLINE_SWITCH_UNINSTALLALL)) {

          // Each installed entry is mapped to its context and all of them go to one wizard; a null
          // list opens no wizard.
          IPackageInstallationInfo[] installInfoList = packageEngine.GetInstalledPackages();
          if (installInfoList != null) {
            IPackageInstallationContext[] installContextList = Array.ConvertAll(
              installInfoList,
              delegate(IPackageInstallationInfo info) {
                return packageEngine.GetInstalledPackage(info.Id, info.Version);
              });
            puiSvc.ShowUninstallationWizard(null, installContextList);
          }

        }  // else if (commandLine.ContainsSwitch..

        else if (commandLine.ContainsSwitch(CMDLINE_OPTION_ADD_PROFILE)) {

          IPackageInstallationInfo[] installInfoList = packageEngine.GetInstalledPackages();
          // A failure for one package is shown and the loop moves on to the next package.
          foreach (IPackageInstallationInfo installInfo in installInfoList) {

            try {

              IPackageInstallationContext installContext =
                packageEngine.GetInstalledPackage(installInfo.Id, installInfo.Version);

              string[] profileNames = installContext.CalculatePossibleTargetProfiles();
              foreach (string profileName2 in profileNames) {

                // Case-sensitive match against the profile given on the command line; AddProfile
                // is called only when the engine implements IPackageEngine3.
                if (profileName2 == profileName) {

                  installContext.SelectTargetProfile(profileName2, true);
                  IPackageEngine3 packageEngine3 = packageEngine as IPackageEngine3;
                  if (packageEngine3 == null) break;

                  packageEngine3.AddProfile(installContext, profileName);
                  break;

                }

              }  // foreach (string profileName2 ..

            }
            catch (Exception ex) {
              MessageBox.Show(ex.Message);
            }

          }  // foreach (IPackageInstallationInfo installInfo ..

        }
        else puiSvc.ShowPackageManager(null);

      }
      catch (Exception ex) {
        // Exceptions from any mode end up here as a message box.
        MessageBox.Show(ex.Message);
      }
      finally {
        SystemInstances.Engine.Shutdown();
      }

    }  // RunPackageManager()

    private static void InitializeComponentManager() {

      new ComponentManager5();

      bool useOnlyReadableCache;
      ComponentManager.Singleton.InitializePlugInCache(null, out useOnlyReadableCache);
      // With only a readable plugin cache, the command line is rebuilt and a new copy of the
      // executable is started before this process exits with code 0. Example: profile X plus
      // switch hideinui gives ' --profile="X" --hideinui'. Errors while rebuilding are swallowed,
      // so the restart can receive only part of the arguments.
      if (useOnlyReadableCache) {

        StringBuilder argBuilder = new StringBuilder();

        try {
          CommandLine commandLine = new CommandLine();
          if (commandLine.Options != null) {
            foreach (string option in commandLine.Options) {
              argBuilder.AppendFormat(" --{0}=\"{1}\"", option, commandLine.GetOptionValue(option));
            }
          }
          if (commandLine.Switches != null) {
            foreach (string sw in commandLine.Switches) argBuilder.AppendFormat(" --{0}", sw);
          }
          if (commandLine.Subjects != null) {
            foreach (string subject in commandLine.Subjects) argBuilder.AppendFormat(" \"{0}\"", subject);
          }
        }
        catch {
        }

        Process.Start(Application.ExecutablePath, argBuilder.ToString());
        Environment.Exit(0);
      }  // if (useOnlyReadableCache)

    }  // InitializeComponentManager()

    private static void OnCreateSystemInstances(
      PlugInName name, Guid typeGuid, int nCurrentType, int nTotalTypes) {

      // Splasher ignores calls that arrive before the form's handle exists.
      Splasher.SetStatusInfo(nCurrentType, nTotalTypes);

    }

    // https://msdn.microsoft.com/en-us/library/windows/desktop/aa379570.aspx

    // Gets a value indicating whether the current process is running with administrative privileges.
    private static bool IsAdministrator() {
      // Under UAC, an administrator account running without elevation is not in the Administrator
      // role, so only an elevated process passes.
      try {
        WindowsIdentity user = WindowsIdentity.GetCurrent();
        WindowsPrincipal principal = (user != null) ? new WindowsPrincipal(user) : null;
        return ((principal != null) && (principal.IsInRole(WindowsBuiltInRole.Administrator)));
      }
      catch {
        // default to non-administrative
        return false;
      }
    }

  }  // internal static class Program

}
