/*
 * Command-line entry point that parses and cross-checks the options, starts the component manager
 * and engine, then runs exactly one of install, uninstall, uninstall-all or
 * create-package-archive. Option errors go through Usage and return 255, failures during the run
 * return 1, and success returns 0. Package engine events are forwarded to the shared Output. An
 * optional cancel file lets an outside process stop the operation, or pause it on a logged
 * exception and answer whether to continue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.PackageManagement;
using PELTELOR.ElreVia.PackageManagerCLI.Properties;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.PackageManagerCLI
{
	internal partial class Program
	{
		/// <summary>
		/// Component GUID of the frame instance that is created and given to the engine after the
		/// engine is initialized.
		/// </summary>
		private static readonly Guid GUID_FRAME = new Guid("{F9E83065-701C-4cb4-90D4-DDC4C1FB8EB6}");
		private const int SW_HIDE = 0;
		private const int SW_SHOW = 5;

		[System.Runtime.InteropServices.DllImport("kernel32.dll")]
		private static extern IntPtr GetConsoleWindow();
		[System.Runtime.InteropServices.DllImport("user32.dll")]
		private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

		/// <summary>
		/// Holds the last exception reported through OnLogItemException. The outer catch compares
		/// references against it so that an already logged error is not written a second time.
		/// </summary>
		private static Exception s_loggedException;
		private static Output s_output;
		private static String s_cancelFile;

		private static int Main(string[] args)
		{
			// Turns on shadow copying for this application domain, so assemblies load from copies
			// and the files on disk stay unlocked.
			AppDomain.CurrentDomain.SetShadowCopyFiles();
			return RunPackageManager();
		}

		private static int RunPackageManager()
		{
			CommandLine cmdLine = new CommandLine();
			String progressFile = cmdLine.GetOptionValue("progressFile");
			Boolean verbose = cmdLine.ContainsSwitch("verbose");
			// Output is created first so that even the banner goes to the progress file when one
			// is given.
			s_output = new Output(progressFile, verbose);
			s_cancelFile = cmdLine.GetOptionValue("cancelFile");
			Boolean noConsole = cmdLine.ContainsSwitch("noConsole");
			// Hiding the console window does not redirect output; console text is still written to
			// the hidden console.
			if (noConsole == true)
			{
				var handle = GetConsoleWindow();
				// Hide
				ShowWindow(handle, SW_HIDE);
			}
			s_output.WriteInfo();
			s_output.WriteInfo("Package Manager");
			s_output.WriteInfo("Copyright © 1994-2013 by Northwind Automation AG. All rights reserved.");
			s_output.WriteInfo();
			String profile = cmdLine.GetOptionValue("profile");
			String culture = cmdLine.GetOptionValue("culture");
			String install = cmdLine.GetOptionValue("install");
			String uninstall = cmdLine.GetOptionValue("uninstall");
			Boolean uninstallAll = cmdLine.ContainsSwitch("uninstallAll");
			String components = cmdLine.GetOptionValue("components");
			String targetProfiles = cmdLine.GetOptionValue("targetProfiles");
			String targetDirectories = cmdLine.GetOptionValue("targetDirectories");
			String createPackageArchive = cmdLine.GetOptionValue("createPackageArchive");
			String productPathComponent = cmdLine.GetOptionValue("productPathComponent");
			bool hideInUI = cmdLine.ContainsSwitch("hideInUI");
			bool internalMode = cmdLine.ContainsSwitch("internalMode");

			// The UI culture is set before the other checks so the resource-based Usage messages
			// that follow use it. An unknown culture name throws and ends in Usage.
			if (culture != null)
			{
				try
				{
					Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
				}
				catch (Exception e)
				{
					return (Usage(String.Format(Resources.InvalidCommandLineOptionCulture, e.Message)));
				}
			}
			if (profile == null)
			{
				return (Usage(Resources.MissingCommandLineOptionProfile));
			}

      // Exactly one action is allowed: at least one must be given, and each action's branch
      // rejects any combination with the others.
      if ((install == null) && (uninstall == null) && (uninstallAll == false) && (createPackageArchive == null))
			{
				return (Usage(Resources.AtLeastOneOfInstallUninstallUninstallAllRequired));
			}
			else if (install != null)
			{
				if ((uninstall != null) || (uninstallAll == true) || (createPackageArchive != null))
				{
					return (Usage(Resources.InstallAndAnotherActionSpecified));
				}
			}
			Guid packageUninstallGuid = Guid.Empty;
			Version packageUninstallVersion = null;
			if (uninstall != null)
			{
				Boolean err = true;
				if (install != null || uninstallAll == true || createPackageArchive != null)
					return Usage(Resources.UninstallAndAnotherActionSpecified);
				// The expected form is "guid;version", split at the first semicolon. An empty
				// version part fails, and any Guid or Version parse exception is swallowed, which
				// leaves err true and leads to Usage.
				int sep = uninstall.IndexOf(';');
				if (sep >= 0 && sep + 1 < uninstall.Length)
				{
					String guidText = uninstall.Substring(0, sep);
					String versionText = uninstall.Substring(sep + 1);
					try
					{
						packageUninstallGuid = new Guid(guidText);
						packageUninstallVersion = new Version(versionText);
						err = false;
					}
					catch
					{
					}
				}
				if (err == true)
					return (Usage(Resources.InvalidCommandLineOptionUninstall));
			}
			if (uninstallAll == true)
			{
				if (install != null || uninstall != null || createPackageArchive != null)
				{
					return (Usage(Resources.UninstallAllAndAnotherActionSpecified));
				}
			}

			if (createPackageArchive != null)
			{
				if (install != null || uninstallAll == true || uninstall != null)
				{
					return (Usage(Resources.CreatePackageArchiveAndAnotherActionSpecified));
				}
			}

			int[] componentIndices = null;
			// "complete" maps to -1 and "typical" maps to -2. Anything else must be
			// semicolon-separated integers, so "0;3;7" becomes [0,3,7], while a trailing semicolon
			// produces an empty segment and fails.
			if (components != null)
			{
        if (install == null)
				{
					return (Usage(Resources.CannotUseCommandLineOptionComponents));
				}
				else if (components == "complete")
				{
					componentIndices = new int[] { -1 };
				}
				else if (components == "typical")
				{
					componentIndices = new int[] { -2 };
				}
				else
				{
					String[] strs = components.Split(new char[] { ';' });
					componentIndices = new int[strs.Length];
					for (int i = 0; i < strs.Length; i++)
					{
						if (!Int32.TryParse(strs[i], out componentIndices[i]))
						{
							return (Usage(Resources.InvalidCommandLineOptionComponents));
						}
					}
				}
			}
			String[] targetProfileNames = null;
			if (targetProfiles != null)
			{
				if (install == null)
				{
					return (Usage(Resources.CannotUseCommandLineOptionTargetProfiles));
				}
				// Names are split without any checks, and empty entries are kept.
				targetProfileNames = targetProfiles.Split(new char[] { ';' });
			}
			Dictionary<int, String> targetDirs = null;
			if (targetDirectories != null)
			{
				if (install == null)
				{
					return (Usage(Resources.CannotUseCommandLineOptionTargetDirectories));
				}
				// Each entry is "id=path", split at the first '=' so the path itself may contain
				// '='. For example, "2=C:\a;5=D:\b" gives {2:"C:\a", 5:"D:\b"}. A repeated id
				// overwrites the earlier one, and paths cannot contain ';'.
				foreach (String part in targetDirectories.Split(new char[] { ';' }))
				{
					Boolean err = true;
					int sep = part.IndexOf('=');
					if (sep >= 0 && sep + 1 < part.Length)
					{
						String idText = part.Substring(0, sep);
						String directory = part.Substring(sep + 1);
						try
						{
							if (targetDirs == null)
							{
								targetDirs = new Dictionary<int, string>();
							}
							targetDirs[Int32.Parse(idText)] = directory;
							err = false;
						}
						catch
						{
						}
					}
					if (err == true)
						return (Usage(Resources.InvalidCommandLineOptionTargetDirectories));
				}
			}
			String createPaDirectory = null;
			String createPaFilename = null;
			if (createPackageArchive != null)
			{
				// Exactly two parts are required, "directory;filename". The directory must already
				// exist when the options are parsed, but the filename is not checked.
				String[] strs = createPackageArchive.Split(new char[] { ';' });
				Boolean err = true;
				if (strs != null && strs.Length == 2)
				{
					try
					{
						createPaDirectory = strs[0];
						if (!Directory.Exists(createPaDirectory))
							throw new DirectoryNotFoundException(createPaDirectory);
						createPaFilename = strs[1];
						err = false;
					}
					catch
					{
					}
					if (err == true)
					{
						return (Usage(Resources.InvalidCommandLineOptionCreatePackageArchive));
					}
				}
				else
				{
					return (Usage(Resources.InvalidCommandLineOptionCreatePackageArchive));
				}
			}
			if (productPathComponent == null)
			{
				productPathComponent = "ELREVIA";
			}

			// finally, do our job
			try
			{
				s_output.WriteProgress(Resources.Initializing);
        // The constructed object is not kept; everything below reaches the manager through
        // ComponentManager.Singleton. The profile is set before the system instances are created,
        // and the engine is initialized before its frame is assigned.
        new ComponentManager();
        ComponentManager.Singleton.InitializePlugInCache(null);
				ComponentManager.Singleton.ActiveProfileName = profile;
				ComponentManager.Singleton.CreateSystemInstances(null);
				// This early return still passes through the finally block, so Shutdown is
				// attempted here too.
				if (SystemInstances.Engine as IEngine6 == null)
					return (Usage(Resources.IEngine6Required));
        ((IEngine6)SystemInstances.Engine).Initialize(productPathComponent);
        SystemInstances.Engine.Frame = (IFrame)ComponentManager.Singleton.CreateInstance(GUID_FRAME);
				IPackageEngine packageEngine = (IPackageEngine)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IPackageEngine).FullName);

				if (install != null)
				{
					return Install(packageEngine, install, componentIndices, targetProfileNames, targetDirs, hideInUI, internalMode);
				}

				if (uninstall != null)
				{
					return Uninstall(packageEngine, packageUninstallGuid, packageUninstallVersion);
				}

				if (uninstallAll == true)
				{
					return UninstallAll(packageEngine);
				}

				if (createPackageArchive != null)
				{
					return CreatePackageArchive(packageEngine, createPaDirectory, createPaFilename);
				}
				// Validation above guarantees that one action is set, so this return is only a
				// fallback.
				return 0;
			}
			catch (Exception e)
			{
				// Reaching this catch always ends in exit code 1, whether or not the message is
				// printed.
				if (e != s_loggedException)
				{
					s_output.WriteError(e.Message);
				}
			}
			finally
			{
				try
				{
					// Runs on every exit from the try, including the returns, and any exception it
					// throws is ignored.
					SystemInstances.Engine.Shutdown();
				}
				catch
				{
				}
			}
			return (1);
		}

		private static int CreatePackageArchive(IPackageEngine packageEngine, String packageDirectory, String targetFilename)
		{
			// The engine must implement IPackageEngine4. A false result or an exception gives 1,
			// and errors go straight to standard error rather than through Output, so they never
			// appear in the progress file.
			IPackageEngine4 pe4 = packageEngine as IPackageEngine4;
			if (pe4 != null)
			{
				try
				{
					if (pe4.CreatePackageArchive(packageDirectory, targetFilename) == true)
					{
						return 0;
					}
					else
					{
						return 1;
					}
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e.Message);
					return 1;
				}
			}
			else
			{
				Console.Error.WriteLine(Properties.Resources.PackageEngineDoesNotSupportPackingPackages);
				return 1;
			}
		}

		private static int Usage(String error)
		{
			Console.Error.WriteLine(error);
			Console.Error.WriteLine();
			Console.Error.WriteLine(Resources.Usage);
			// 255 keeps option errors apart from run failures, which return 1.
			return (0xff);
		}

		private static int Uninstall(IPackageEngine packageEngine, Guid packageGuid, Version packageVersion)
		{
			IPackageInstallationContext pic = packageEngine.GetInstalledPackage(packageGuid, packageVersion);
			if (pic == null)
			{
				Console.Error.WriteLine(Resources.PackageNotInstalled);
				return 1;
			}
			else
			{
				try
				{
					// Handlers stay attached only for the duration of the uninstall. Removing them
					// with new delegate instances works because delegates compare equal by target
					// and method. Exceptions propagate to the caller's catch, and the restart
					// check still runs.
					pic.ComponentProgress += new EventHandler<ComponentProgressEventArgs>(OnComponentProgress);
					pic.ItemProgress += new EventHandler<ItemProgressEventArgs>(OnItemProgress);
					pic.LogItemException += new EventHandler<LogItemExceptionEventArgs>(OnLogItemException);
					packageEngine.Uninstall(pic);
					return (0);
				}
				finally
				{
					pic.ComponentProgress -= new EventHandler<ComponentProgressEventArgs>(OnComponentProgress);
					pic.ItemProgress -= new EventHandler<ItemProgressEventArgs>(OnItemProgress);
					pic.LogItemException -= new EventHandler<LogItemExceptionEventArgs>(OnLogItemException);
					if (pic.NeedRestart == true)
						s_output.FlagRestart();
				}
			}
		}

		private static int UninstallAll(IPackageEngine packageEngine)
		{
			// A null list returns 0, and packages whose context lookup returns null are skipped.
			// An exception on one package ends the loop and propagates, and the restart flag can
			// be written once per package.
			IPackageInstallationInfo[] instPackages = packageEngine.GetInstalledPackages();
			if (null != instPackages)
			{
				foreach (IPackageInstallationInfo piForAll in instPackages)
				{
					IPackageInstallationContext pic = packageEngine.GetInstalledPackage(piForAll.Id, piForAll.Version);
					if (pic == null)
						continue;
          if (s_output.Verbose == true)
					{
						String text = String.Format(Resources.UninstallingPackage, piForAll.Name.LocalizedString, piForAll.Version);
						s_output.WriteProgress(text);
					}
					try
					{
						pic.ComponentProgress += new EventHandler<ComponentProgressEventArgs>(OnComponentProgress);
						pic.ItemProgress += new EventHandler<ItemProgressEventArgs>(OnItemProgress);
						pic.LogItemException += new EventHandler<LogItemExceptionEventArgs>(OnLogItemException);
						packageEngine.Uninstall(pic);
					}
					finally
					{
						pic.ComponentProgress -= new EventHandler<ComponentProgressEventArgs>(OnComponentProgress);
						pic.ItemProgress -= new EventHandler<ItemProgressEventArgs>(OnItemProgress);
						pic.LogItemException -= new EventHandler<LogItemExceptionEventArgs>(OnLogItemException);
						if (pic.NeedRestart == true)
							s_output.FlagRestart();
					}
				} // foreach
			} // if
      return 0;
		}

		/// <summary>
		/// Writes the X record and then blocks until the cancel file gives an answer. The exception
		/// is stored only after that wait returns.
		/// </summary>
		private static void OnLogItemException(Object sender, LogItemExceptionEventArgs e)
		{
			s_output.WriteLogItemException(e);
			e.Cancel = ShouldCancel(true);
			s_loggedException = e.Exception;
		}

		private static void OnPostInstallActionProgress(Object sender, PostInstallActionProgressEventArgs e)
		{
			s_output.WritePostInstallActionProgress(e);
			if (ShouldCancel(false) == true)
			{
				e.Cancel = true;
			}
		}

		private static void OnItemProgress(Object sender, ItemProgressEventArgs e)
		{
			s_output.WriteItemProgress(e);
			if (ShouldCancel(false) == true)
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Progress handlers check the cancel file without waiting, so each event costs at most one
		/// file read.
		/// </summary>
		private static void OnComponentProgress(Object sender, ComponentProgressEventArgs e)
		{
			s_output.WriteComponentProgress(e);
			if (ShouldCancel(false) == true)
			{
				e.Cancel = true;
			}
		}

    /// <summary>
    /// Without a cancel file this always returns false and never blocks.
    /// </summary>
    private static bool ShouldCancel(Boolean wait)
    {
      if(s_cancelFile == null)
      {
        return (false);
      }
      if(wait == true)
      {
        // Polls every 100 ms with no time limit until the file exists, then rereads it until the
        // text ends with "CANCEL" or "CONTINUE".
        while(File.Exists(s_cancelFile) != true)
        {
          Thread.Sleep(100);
        }
        bool? shouldCancel = null;
        while (shouldCancel.HasValue == false)
        {
          String text = File.ReadAllText(s_cancelFile);
          if (text.EndsWith("CANCEL"))
          {
            shouldCancel = true;
          }
          else if (text.EndsWith("CONTINUE"))
          {
            shouldCancel = false;
          }
          Thread.Sleep(100);
        }
        // The file is emptied so the next waiting call does not read a stale answer. This is
        // retried up to 100 times; if every attempt fails, the old answer stays in the file.
        for (int i = 0; i < 100; i++)
        {
          try
          {
            File.WriteAllText(s_cancelFile, "");
          }
          catch
          {
            Thread.Sleep(100);
            continue;
          }
          break;
        }
        return shouldCancel.Value;
      }
      else
      {
        // no wait
        if (File.Exists(s_cancelFile) == true && File.ReadAllText(s_cancelFile) == "CANCEL")
        {
          return (true);
        }
        else
        {
          return (false);
        }
      }
    }
	}
}
