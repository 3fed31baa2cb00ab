/*
 * Loads packages from zip archives or manifests, and runs installs, simulated installs and
 * uninstalls. Each run pairs an Installer or Uninstaller with a package database and an item
 * executor, either both effective or both simulating. Installed state is read back from
 * EffectivePackageDatabase, and GetInstalledPackage extracts the stored archive again to rebuild a
 * full context. The UAC-aware paths start PackageManagerCLI.exe and exchange data with it through
 * two temp files: progress lines are read from one file, truncated and forwarded to the context,
 * and replies are written to the other. Every temp directory created here is tracked and deleted
 * when the engine raises Exiting.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Compression;
using PELTELOR.ElreVia.Compression.Zip;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using PELTELOR.ElreVia.Core;
using System.Xml;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.Components;
using System.Threading;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.PackageManagement.Properties;

namespace PELTELOR.ElreVia.PackageManagement
{
	[TypeGuid("{EC45D9AD-B9B5-43dd-B51A-4E4EDC1C54BD}")]
	[SystemInterface("PELTELOR.ElreVia.PackageManagement.IPackageEngine")]
	public class PackageEngine : IPackageEngine5
	{
		#region Attributes

		/// <summary>
		/// Host environment that supplies the component manager, the system instances and database
		/// access; the constructor rejects null.
		/// </summary>
		IEnvironment _env;
		/// <summary>
		/// Copy buffer shared by every instance; the extraction loop locks it so only one copy uses
		/// it at a time.
		/// </summary>
		private static readonly byte[] BUFFER = new byte[1024768];
		/// <summary>
		/// Name the manifest must have at the root of an extracted package.
		/// </summary>
		private static readonly string MANIFEST = "package.manifest";
		/// <summary>
		/// Directories deleted in OnEngineExiting; entries are only added, so every extracted
		/// package stays on disk until the engine exits.
		/// </summary>
		List<string> _tempDirs = new List<string>();
		private string _stPackageDesignerWorkingDir;

		#endregion

		#region Constructors

		public PackageEngine() :
			this(new EnvironmentImpl())
		{
		}

		/// <summary>
		/// Cleanup depends on the engine's Exiting event; if the system engine does not exist yet,
		/// hooking it is deferred to OnSystemInstanceCreated.
		/// </summary>
		public PackageEngine(IEnvironment env)
		{
			if (env == null)
				throw new ArgumentNullException("env");

			_env = env;

			if (_env.ComponentManager.InstanceFactory.IsSystemInstanceEngineAvailable())
				_env.SystemInstances.Engine.Exiting += OnEngineExiting;
			else
				_env.ComponentManager.InstanceFactory.SystemInstanceCreated += OnSystemInstanceCreated;
		}

		#endregion

		#region IPackageEngine Members

		/// <summary>
		/// Extracts each non-directory zip entry into a new GUID-named temp directory, then loads
		/// package.manifest from that directory and uses the directory as the package base; zip
		/// errors and a missing manifest both surface as FormatException.
		/// </summary>
		public IPackage LoadCompressedPackage(Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			string stTempDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(stTempDir);
			_tempDirs.Add(stTempDir);

			try
			{
				// The trailing separator makes the prefix test below match whole directory names
				// only, so a sibling such as <temp>\abcd is not accepted when the root is
				// <temp>\abc.
				string stRootDir = System.IO.Path.GetFullPath(stTempDir);
				if (!stRootDir.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
					stRootDir += System.IO.Path.DirectorySeparatorChar;

				ZipFile zipFile = new ZipFile(stream);
				foreach (ZipEntry entry in zipFile)
				{
					if (!String.IsNullOrEmpty(entry.Name) && !entry.IsDirectory)
					{
						string stFile = entry.Name;
						// Example: entry "/docs/a.txt" becomes "\docs\a.txt", then "docs\a.txt"
						// after trimming, and resolves to <temp>\docs\a.txt.
						stFile = stFile.Replace('/', '\\');
						// Leading separators are stripped so System.IO.Path.Combine does not treat the entry
						// as rooted and drop the temp directory.
						stFile = stFile.TrimStart('\\');
						// GetFullPath collapses ".." segments, so an entry such as "..\x.dll"
						// resolves outside the temp root and fails the prefix test with
						// FormatException.
						stFile = System.IO.Path.GetFullPath(System.IO.Path.Combine(stTempDir, stFile));
						if (!stFile.StartsWith(stRootDir, StringComparison.OrdinalIgnoreCase))
							throw new FormatException(Resources.InvalidPackageFileFormat);

						string stPath = System.IO.Path.GetDirectoryName(stFile);
						// Archives need not contain directory entries, so each file's parent
						// directory is created here.
						Directory.CreateDirectory(stPath);

						using (Stream dest = File.Create(stFile))
						using (Stream source = zipFile.GetInputStream(entry))
						{
							int nRead;
							// The lock holds for the whole copy of one entry because the buffer is
							// static and shared across instances and threads.
							lock (BUFFER)
							{
								while ((nRead = source.Read(BUFFER, 0, BUFFER.Length)) > 0)
								{
									dest.Write(BUFFER, 0, nRead);
								}
							}
						}
					}
				}
			}
			catch (ZipException)
			{
				// Callers see one exception type for a corrupt archive, whatever the zip library
				// reported.
				throw new FormatException(Resources.InvalidPackageFileFormat);
			}
			catch
			{
				throw;
			}

			// The manifest is looked up only at the archive root, not in subdirectories.
			string stManifest = System.IO.Path.Combine(stTempDir, MANIFEST);
			if (!File.Exists(stManifest))
				throw new FormatException(Resources.ManifestNotFound);

			using (Stream manifestStream = File.OpenRead(stManifest))
			{
				return LoadExtractedPackage(manifestStream, stTempDir);
			}
		}

		/// <summary>
		/// Parses the manifest XML and builds a Package bound to stBaseDir; the caller keeps
		/// ownership of the stream.
		/// </summary>
		public IPackage LoadExtractedPackage(Stream stream, string stBaseDir)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			XmlDocument document = new XmlDocument();
			document.Load(stream);
			return new Package(_env, document.DocumentElement, stBaseDir, this, true);
		}

		public IPackageInstallationContext CreateContext(IPackage package)
		{
			return CreateContext(package, InstallationMode.Normal, false);
		}

		/// <summary>
		/// Only builds the context; nothing is written until Install, SimulateInstall or a
		/// UAC-aware method runs it.
		/// </summary>
		public IPackageInstallationContext CreateContext(IPackage package, InstallationMode mode, bool bHideInUI)
		{
			return new PackageInstallationContext(_env, package, mode, bHideInUI);
		}

		/// <summary>
		/// Returns one info per installation key, in the order the database yields the keys; an
		/// empty database gives an empty array.
		/// </summary>
		public IPackageInstallationInfo[] GetInstalledPackages()
		{
			using (AbstractPackageDatabase db = new EffectivePackageDatabase(_env))
			{
				string[] keys = db.GetInstallationKeys();
				Debug.Assert(keys != null);
				var infos = new IPackageInstallationInfo[keys.Length];
				for (int i = 0; i < keys.Length; i++)
				{
					infos[i] = db.GetInstallationInfo(keys[i]);
				}
				return infos;
			}
		}

		/// <summary>
		/// Rebuilds an installed package's context: it finds the key for id and version, extracts
		/// the stored archive through LoadCompressedPackage into a new tracked temp directory, then
		/// collects the selected components, target profiles, target directories, info, install log
		/// and hide flag. It returns null as soon as any piece is missing, so null covers both "not
		/// installed" and "incomplete record".
		/// </summary>
		public IPackageInstallationContext GetInstalledPackage(Guid id, Version version)
		{
			using (AbstractPackageDatabase db = new EffectivePackageDatabase(_env))
			{
				string stInstallationKey = db.GetInstallationKey(id, version);
				if (stInstallationKey == null)
					return null;

				string stPackageFile = db.GetPackageFile(stInstallationKey);
				if (stPackageFile == null)
					return null;

				if (!File.Exists(stPackageFile))
					return null;

				using (Stream stream = File.OpenRead(stPackageFile))
				{
					IPackage package = LoadCompressedPackage(stream);
					if (package == null)
						return null;

					int[] aiSelectedComponentIds = db.GetSelectedComponentIds(stInstallationKey);
					if (aiSelectedComponentIds == null)
						return null;

					string[] aiSelectedTargetProfiles = db.GetSelectedTargetProfiles(stInstallationKey);
					if (aiSelectedTargetProfiles == null)
						return null;

					IDictionary<int, string> td = db.GetTargetDirectories(stInstallationKey);
					if (td == null)
						return null;

					IPackageInstallationInfo info = db.GetInstallationInfo(stInstallationKey);
					if (info == null)
						return null;

					string stInstallationLog = db.GetLog(stInstallationKey, "Install");
					if (stInstallationLog == null)
						return null;

					bool bHideInUI = db.GetHideInUI(stInstallationKey);

					return new PackageInstallationContext(_env, package, bHideInUI, aiSelectedComponentIds, aiSelectedTargetProfiles, td, info.Timestamp, stInstallationKey, stInstallationLog);
				}
			}
		}

		/// <summary>
		/// Install and SimulateInstall share _Install and differ only in whether the database and
		/// item executor are simulating.
		/// </summary>
		public bool Install(IPackageInstallationContext context)
		{
			return _Install(context, false);
		}

		public bool SimulateInstall(IPackageInstallationContext context)
		{
			return _Install(context, true);
		}
		
		/// <summary>
		/// Only starts or stops the UpdateManager singleton's timer; no search runs here.
		/// </summary>
		public void AutomaticUpdateSearch(bool enabled)
		{
			if (enabled)
				UpdateManager.Instance().StartTimer();
			else
				UpdateManager.Instance().StopTimer();
		}
		
		public IDictionary<string, IUpdateInfo> SearchForNewPackageUpdates()
		{
			return UpdateManager.Instance().SearchForNewPackageUpdates();
		}
		
		public IAsyncResult BeginSearchForNewPackageUpdates()
		{
			return UpdateManager.Instance().BeginSearchForNewPackageUpdates();
		}
		
		public IDictionary<string, IUpdateInfo> EndSearchForNewPackageUpdates(IAsyncResult result)
		{
			return UpdateManager.Instance().EndSearchForNewPackageUpdates(result);
		}

		/// <summary>
		/// Returns null when the database has no last store installation key.
		/// </summary>
		public IPackageInstallationInfo GetLastInstalledStorePackage()
		{
			using (AbstractPackageDatabase db = new EffectivePackageDatabase(_env))
			{
				string key = db.GetLastInstalledStoreInstallationKey();
				if (string.IsNullOrEmpty(key))
					return null;
				
				return db.GetInstallationInfo(key);
			}
		}
		
		public IPackageInstallationInfo GetPackageInstallationInfo(Guid id, Version version)
		{
			using(AbstractPackageDatabase db = new EffectivePackageDatabase(_env))
			{
				string stKey = db.GetInstallationKey(id, version);
					
				return db.GetInstallationInfo(stKey);
			}
		}

		/// <summary>
		/// Always uses the effective database and executor; the context must come from
		/// CreateContext.
		/// </summary>
		public bool AddProfile(IPackageInstallationContext context, string profile)
		{
			if (context == null)
				throw new ArgumentNullException("context");
			if (!(context is PackageInstallationContext))
				throw new ArgumentException("You must use CreateContext() in order to create an instance of IPackageInstallationContext.");

			using (AbstractPackageDatabase db = CreatePackageDatabase(_env, false))
			{
				using (AbstractItemExecutor iexec = CreateItemExecutor(false))
				{
					return new Installer((PackageInstallationContext)context, iexec, db).AddProfile("Add profile", profile);
				}
			}
		}

		public bool ExecutePostInstallActions(IPackageInstallationContext context)
		{
			if (context == null)
				throw new ArgumentNullException("context");
			if (!(context is PackageInstallationContext))
				throw new ArgumentException("You must use CreateContext() in order to create an instance of IPackageInstallationContext.");

			using (AbstractPackageDatabase db = CreatePackageDatabase(_env, false))
			{
				using (AbstractItemExecutor iexec = CreateItemExecutor(false))
				{
					return new Installer((PackageInstallationContext)context, iexec, db).ExecutePostInstallActions("Execute post install actions");
				}
			}
		}
		/// <summary>
		/// XmlDocument.Load treats url as a file path or URI; unlike LoadExtractedPackage, it
		/// passes false as the last Package argument.
		/// </summary>
		internal IPackage LoadPackageFromManifest(string url, string stBaseDir)
		{
			if (url == null)
				throw new ArgumentNullException("url");

			XmlDocument document = new XmlDocument();
			document.Load(url);
			return new Package(_env, document.DocumentElement, stBaseDir, this, false);
		}

		/// <summary>
		/// Rejects contexts not built by CreateContext and packages that already resolve through
		/// GetInstalledPackage. The simulate flag chooses both the database and the executor, so a
		/// simulated run writes nothing real; both are disposed after Installer.Execute returns.
		/// </summary>
		private bool _Install(IPackageInstallationContext context, bool simulate)
		{
			if (context == null)
				throw new ArgumentNullException("context");
			if (!(context is PackageInstallationContext))
				throw new ArgumentException("You must use CreateContext() in order to create an instance of IPackageInstallationContext.");

			// When a stored archive exists, this check extracts it into another temp directory as
			// a side effect.
			if (GetInstalledPackage(context.Package.Id, context.Package.Version) != null)
				throw new InvalidOperationException(Resources.PackageAlreadyInstalled);

			using (AbstractPackageDatabase db = CreatePackageDatabase(_env, simulate))
			{
				using (AbstractItemExecutor iexec = CreateItemExecutor(simulate))
				{
					return new Installer((PackageInstallationContext)context, iexec, db).Execute("Install");
				}
			}
		}

		private static AbstractPackageDatabase CreatePackageDatabase(IEnvironment env, bool simulate)
		{
			if (simulate)
				return new SimulatingPackageDatabase(env);
			else
				return new EffectivePackageDatabase(env);
		}

		private static AbstractItemExecutor CreateItemExecutor(bool simulate)
		{
			if (simulate)
				return new SimulatingItemExecutor();
			else
				return new EffectiveItemExecutor();
		}

		/// <summary>
		/// Always effective: there is no simulated uninstall.
		/// </summary>
		public void Uninstall(IPackageInstallationContext context)
		{
			if (context == null)
				throw new ArgumentNullException("context");
			if (!(context is PackageInstallationContext))
				throw new ArgumentException("You must use CreateContext() in order to create an instance of IPackageInstallationContext.");

			using (AbstractPackageDatabase db = new EffectivePackageDatabase(_env))
			{
				using (AbstractItemExecutor iexec = new EffectiveItemExecutor())
				{
					new Uninstaller((PackageInstallationContext)context, iexec, db).Execute("Uninstall");
				}
			}
		}
		#endregion

		#region EventHandlers

		/// <summary>
		/// Fires on each system instance creation until the engine exists, then hooks Exiting and
		/// UIReady and unsubscribes itself, so the hooks are added only once.
		/// </summary>
		private void OnSystemInstanceCreated(Object sender, EventArgs e)
		{
			if (_env.ComponentManager.InstanceFactory.IsSystemInstanceEngineAvailable())
			{
				_env.SystemInstances.Engine.Exiting += OnEngineExiting;
				_env.SystemInstances.Engine.UIReady += OnUIReady;
				_env.ComponentManager.InstanceFactory.SystemInstanceCreated -= OnSystemInstanceCreated;
			}
		}
		
		/// <summary>
		/// Calls Instance() only for its effect of obtaining the UpdateManager singleton when the
		/// UI is ready.
		/// </summary>
		private void OnUIReady()
		{
			UpdateManager.Instance();
		}
		
		/// <summary>
		/// Each directory is deleted recursively; a failure on one, such as a file still open, is
		/// swallowed so the remaining directories are still tried before the update timer stops.
		/// </summary>
		private void OnEngineExiting()
		{
			foreach (string tempFile in _tempDirs)
			{
				try 
				{ 
					Directory.Delete(tempFile, true); 
				}
				catch 
				{ }
			}
			
			UpdateManager.Instance().StopTimer();
		}
		#endregion

		#region IPackageEngine3 Members

		/// <summary>
		/// The directory name is the package id, so repeated calls for the same id reuse one
		/// directory under the temp path; it is tracked for deletion at exit.
		/// </summary>
		public string CreatePackageWizardWorkingDir(Guid packageId)
		{
			string stTempDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), packageId.ToString());
			_stPackageDesignerWorkingDir = stTempDir;
			Directory.CreateDirectory(stTempDir);
			_tempDirs.Add(stTempDir);
			return stTempDir;
		}

		public IPackageDesignContext CreatePackageDesignContext()
		{
			return new PackageDesignContext();
		}

		/// <summary>
		/// The cast requires the package to be this assembly's Package class; any other IPackage4
		/// throws InvalidCastException.
		/// </summary>
		public void CreatePackageManifest(IPackage4 package)
		{
			Serializer.CreatePackageManifest((Package)package);
		}

		public bool CreatePackageArchive(string packageDirectory, string targetFile)
		{
			return ZipUtil.ZipDirectory(packageDirectory, targetFile, true);
		}

		#endregion

		#region IPackageEngine4 Members

		public bool DoesPackageDBRequireElevation()
		{
			using (var db = new EffectivePackageDatabase(_env))
			{
				return db.DoesRequireElevation();
			}
		}

		#endregion

		#region IPackageEngine5 Members

		/// <summary>
		/// True only on NT-family Windows with major version 6 or higher.
		/// </summary>
		public bool SupportsUAC()
		{
			return Environment.OSVersion.Platform == PlatformID.Win32NT &&
				Environment.OSVersion.Version.Major >= 6;
		}

		/// <summary>
		/// Runs the install in PackageManagerCLI.exe, elevated when needed, and mirrors its
		/// progress into the context by polling. It returns true only if the user did not cancel
		/// and the package is now found through GetInstalledPackage. Any exception inside the run,
		/// including an "E" record, yields false; the temp files are still removed.
		/// </summary>
		public bool UACAwareInstall(IPackageInstallationContext context, string packageFile)
		{
			// sanity checks
			if (context == null)
				throw new ArgumentNullException("context");
			if (!(context is PackageInstallationContext))
				throw new ArgumentException("You must use CreateContext() in order to create an instance of IPackageInstallationContext.");

			if (GetInstalledPackage(context.Package.Id, context.Package.Version) != null)
				throw new InvalidOperationException(Resources.PackageAlreadyInstalled);

			// The result decides whether the process is started with the "runas" verb.
			bool bElevationRequired = IsElevationRequired(context);

			string progressFile = null;
			string cancelFile = null;
			// Checked before any temp file exists, so this NotSupportedException leaves nothing
			// behind.
			string packageManagerCLIFile = System.IO.Path.Combine(ComponentManager.Singleton.CommonFolder, "PackageManagerCLI.exe");
			if (!File.Exists(packageManagerCLIFile))
				throw new NotSupportedException("Package manager process " + packageManagerCLIFile + " not found.");

			try
			{
				// GetTempFileName creates both files empty; the progress file's path and the
				// cancel file's path are passed to the CLI.
				progressFile = System.IO.Path.GetTempFileName();
				cancelFile = System.IO.Path.GetTempFileName();

				// create argument string
				StringBuilder args = new StringBuilder();
				args.AppendFormat(" --profile=\"{0}\"", ComponentManager.Singleton.ActiveProfileName);
				args.AppendFormat(" --culture=\"{0}\"", Thread.CurrentThread.CurrentUICulture.Name);
				args.AppendFormat(" --install=\"{0}\"", packageFile);
				if (context is IPackageInstallationContext4 &&
					((IPackageInstallationContext4)context).HideInUI)
					args.Append(" --hideInUI");

				// Example: selected components 3 and 7 append --components="3;7"; an empty or null
				// selection omits the option.
				if (context.GetSelectedComponents() != null &&
					context.GetSelectedComponents().Length > 0)
				{
					args.Append(" --components=\"");
					bool first = true;
					foreach (int componentId in context.GetSelectedComponents())
					{
						if (first)
							first = false;
						else
							args.Append(";");

						args.Append(componentId);
					}
					args.Append("\"");
				}

				if (context.GetSelectedTargetProfiles() != null &&
					context.GetSelectedTargetProfiles().Length > 0)
				{
					args.Append(" --targetProfiles=\"");
					bool first = true;
					foreach (string targetProfile in context.GetSelectedTargetProfiles())
					{
						if (first)
							first = false;
						else
							args.Append(";");

						args.Append(targetProfile);
					}
					args.Append("\"");
				}

				// Only definitions with a directory set in the context are sent. Example: ids 1
				// and 2 set to C:\Apps and D:\Data give --targetDirectories="1=C:\Apps;2=D:\Data".
				if (context.Package.GetTargetDirectoryDefinitions() != null &&
					context.Package.GetTargetDirectoryDefinitions().Length > 0)
				{
					Dictionary<int, string> dict = new Dictionary<int, string>();
					foreach (ITargetDirectoryDefinition tdd in context.Package.GetTargetDirectoryDefinitions())
					{
						string td = context.GetTargetDirectory(tdd.Id);
						if (td != null)
							dict[tdd.Id] = td;
					}

					if (dict.Count > 0)
					{
						args.Append(" --targetDirectories=\"");
						bool first = true;
						foreach (KeyValuePair<int, string> kvp in dict)
						{
							if (first)
								first = false;
							else
								args.Append(";");

							args.AppendFormat("{0}={1}", kvp.Key, kvp.Value);
						}
						args.Append("\"");
					}
				}

				if (SystemInstances.Engine is IEngine3)
				{
					args.AppendFormat(" --productPathComponent=\"{0}\"", ((IEngine3)SystemInstances.Engine).OEMCustomization.ProductPathComponent);
				}

				args.AppendFormat(" --progressFile=\"{0}\"", progressFile);
				args.AppendFormat(" --cancelFile=\"{0}\"", cancelFile);
				args.Append(" --verbose");
				args.Append(" --noConsole");
				if (context is IPackageInstallationContext4 &&
					((IPackageInstallationContext4)context).Mode == InstallationMode.Internal)
					args.Append(" --internalMode");

				// The "runas" verb makes Windows ask for elevation; an empty verb starts the CLI
				// normally.
				ProcessStartInfo psi = new ProcessStartInfo()
				{
					Verb = bElevationRequired ? "runas" : string.Empty,
					FileName = packageManagerCLIFile,
					Arguments = args.ToString(),
					CreateNoWindow = true
				};

				bool bUserCanceled = false;
				// Polls every 100 ms until the process exits, forwarding progress each pass.
				using (Process process = Process.Start(psi))
				while (!process.HasExited)
				{
					// ExplicitContinue and Cancel require a reply in the cancel file;
					// ImplicitContinue needs none.
					ProcessProgressFileResult res = ProcessProgressFile(progressFile, (PackageInstallationContext)context);
					if (res == ProcessProgressFileResult.ExplicitContinue ||
						res == ProcessProgressFileResult.Cancel)
					{
						if (res == ProcessProgressFileResult.Cancel)
							bUserCanceled = true;

						// The CLI may hold the cancel file open, so the write is retried up to 100
						// times, 100 ms apart (about 10 seconds), and then given up silently.
						for (int i=0; i<100; i++)
						{
							try
							{
								File.WriteAllText(cancelFile, (res == ProcessProgressFileResult.Cancel) ? "CANCEL" : "CONTINUE");
								break;
							}
							catch
							{
								Thread.Sleep(100);
							}
						}
					}

					Thread.Sleep(100);
				}

				// read the rest of the progress file if there is one
				ProcessProgressFile(progressFile, (PackageInstallationContext)context);

				// A cancel wins even if the package ended up recorded as installed.
				return (!bUserCanceled) && (GetInstalledPackage(context.Package.Id, context.Package.Version) != null);
			}
			catch
			{
				// Failures become a false result instead of an exception.
				return false;
			}
			finally
			{
				if (progressFile != null)
					File.Delete(progressFile);
				if (cancelFile != null)
					File.Delete(cancelFile);

				// The flag this checks is set when the CLI sends an "O" record, so option
				// protection is entered only after a run that asked for it.
				if (context is IPackageInstallationContext4 &&
					((IPackageInstallationContext4)context).NeedOptionProtection &&
					SystemInstances.Engine is IEngine10)
					((IEngine10)SystemInstances.Engine).EnterOptionProtectionMode();
			}
		}

		/// <summary>
		/// Same process and progress protocol as UACAwareInstall, but it returns quietly if the
		/// package is not installed, never writes the cancel file, and lets exceptions such as an
		/// "E" record propagate after cleanup.
		/// </summary>
		public void UACAwareUninstall(IPackageInstallationContext context)
		{
			// sanity checks
			if (context == null)
				throw new ArgumentNullException("context");
			if (!(context is PackageInstallationContext))
				throw new ArgumentException("You must use CreateContext() in order to create an instance of IPackageInstallationContext.");

			if (GetInstalledPackage(context.Package.Id, context.Package.Version) == null)
				return;

			bool bElevationRequired = IsElevationRequired(context);

			string progressFile = null;
			string cancelFile = null;
			string packageManagerCLIFile = System.IO.Path.Combine(ComponentManager.Singleton.CommonFolder, "PackageManagerCLI.exe");
			if (!File.Exists(packageManagerCLIFile))
				throw new NotSupportedException("Package manager process " + packageManagerCLIFile + " not found.");

			try
			{
				progressFile = System.IO.Path.GetTempFileName();
				cancelFile = System.IO.Path.GetTempFileName();

				// create argument string
				StringBuilder args = new StringBuilder();
				args.AppendFormat(" --profile=\"{0}\"", ComponentManager.Singleton.ActiveProfileName);
				args.AppendFormat(" --culture=\"{0}\"", Thread.CurrentThread.CurrentUICulture.Name);
				args.AppendFormat(" --uninstall=\"{0};{1}\"", context.Package.Id, context.Package.Version);
				if (SystemInstances.Engine is IEngine3)
				{
					args.AppendFormat(" --productPathComponent=\"{0}\"", ((IEngine3)SystemInstances.Engine).OEMCustomization.ProductPathComponent);
				}
				args.AppendFormat(" --progressFile=\"{0}\"", progressFile);
				args.AppendFormat(" --cancelFile=\"{0}\"", cancelFile);
				args.Append(" --verbose");
				args.Append(" --noConsole");

				ProcessStartInfo psi = new ProcessStartInfo()
				{
					Verb = bElevationRequired ? "runas" : string.Empty,
					FileName = packageManagerCLIFile,
					Arguments = args.ToString(),
					CreateNoWindow = true
				};

				using (Process process = Process.Start(psi))
				while (!process.HasExited)
				{
					ProcessProgressFile(progressFile, (PackageInstallationContext)context);
					Thread.Sleep(100);
				}

				ProcessProgressFile(progressFile, (PackageInstallationContext)context);
			}
			finally
			{
				if (progressFile != null)
					File.Delete(progressFile);
				if (cancelFile != null)
					File.Delete(cancelFile);

				if (context is IPackageInstallationContext4 &&
					((IPackageInstallationContext4)context).NeedOptionProtection &&
					SystemInstances.Engine is IEngine10)
					((IEngine10)SystemInstances.Engine).EnterOptionProtectionMode();
			}
		}

		/// <summary>
		/// Contexts without IPackageInstallationContext4 are treated as needing elevation;
		/// otherwise elevation is needed if any selected component requires it or the database
		/// does.
		/// </summary>
		private bool IsElevationRequired(IPackageInstallationContext context)
		{
			IPackageInstallationContext4 ctx = context as IPackageInstallationContext4;
			if (ctx == null)
				return true;

			if (ctx.GetSelectedComponentsWhichRequireElevation().Length > 0 ||
				DoesPackageDBRequireElevation())
				return true;

			return false;
		}

		/// <summary>
		/// Outcome of reading progress lines, used to decide whether to reply to the CLI.
		/// </summary>
		private enum ProcessProgressFileResult
		{
			/// <summary>
			/// Keep going; nothing is written back.
			/// </summary>
			ImplicitContinue,
			/// <summary>
			/// The CLI is waiting and must be told CONTINUE.
			/// </summary>
			ExplicitContinue,
			/// <summary>
			/// A report returned false; CANCEL is written back.
			/// </summary>
			Cancel
		}

		/// <summary>
		/// Reads all lines from the progress file and truncates it while holding an exclusive
		/// handle, so each line is handled once. Opening is retried up to 100 times at 100 ms while
		/// the CLI has the file open; if every try fails, or the file is missing, nothing is
		/// processed.
		/// </summary>
		private static ProcessProgressFileResult ProcessProgressFile(string progressFile, PackageInstallationContext context)
		{
			if (!File.Exists(progressFile))
				return ProcessProgressFileResult.ImplicitContinue;

			// try to read file
			string[] lines = null;
			for (int i = 0; i < 100; i++)
			{
				try
				{
					// FileShare.None blocks the CLI from appending between the read and the
					// truncation below.
					using (FileStream fs = new FileStream(progressFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
					{
						List<string> readLines = new List<string>();
						StreamReader reader = new StreamReader(fs);
						string readLine;
						while ((readLine = reader.ReadLine()) != null)
							readLines.Add(readLine);

						// clear progress file
						fs.SetLength(0);
						lines = readLines.ToArray();
					}
				}
				catch
				{
					Thread.Sleep(100);
					continue;
				}

				break;
			}

			// Every open attempt failed; the lines stay in the file for the next poll.
			if (lines == null)
				return ProcessProgressFileResult.ImplicitContinue;

			// process lines
			foreach (string line in lines)
			{
				// The first Cancel or ExplicitContinue ends processing; any later lines from this
				// read are not processed, since the file has already been truncated.
				ProcessProgressFileResult res = ProcessProgressFileLine(line, context);
				if (res == ProcessProgressFileResult.Cancel ||
					res == ProcessProgressFileResult.ExplicitContinue)
					return res;
			}

			return ProcessProgressFileResult.ImplicitContinue;
		}

		/// <summary>
		/// The first character of a line is a record tag and the rest is its payload; blank lines
		/// and unknown tags continue.
		/// </summary>
		private static ProcessProgressFileResult ProcessProgressFileLine(string line, PackageInstallationContext context)
		{
			if (string.IsNullOrWhiteSpace(line))
				return ProcessProgressFileResult.ImplicitContinue;

			switch (line[0])
			{
				case ('I'):
					// Info
					return GetProcessProgressFileResult(true, false);
				// Reports the start of a component with counts 0 and 1; a false return from the
				// context means cancel.
				case ('P'):
					// Starting Component
					return GetProcessProgressFileResult(context.ReportComponentProgress(line.Substring(1), 0, 1),false);
				// Turns an error record into an exception that ends the caller's polling loop.
				case ('E'):
					// Error
					throw new ApplicationException(line.Substring(1));
				// Log-item exception record; success maps to ExplicitContinue because the CLI
				// waits for a reply after sending it.
				case ('X'):
					ProcessProgressFileResult res = GetProcessProgressFileResult(ReportLogItemException(line.Substring(1), context),true);
					return res;
				case ('M'):
					// Progress Item
					return GetProcessProgressFileResult(ReportItemProgress(line.Substring(1), context),false);
				case ('C'):
					// Progress Component
					return GetProcessProgressFileResult(ReportComponentProgress(line.Substring(1), context),false);
				case ('A'):
					// Post Install Progress
					return GetProcessProgressFileResult(ReportPostInstallActionProgress(line.Substring(1), context),false);
				// Only sets the flag on the context; the caller reacts to it later.
				case ('R'):
					// Need Restart Flagging
					context.FlagNeedRestart();
					return GetProcessProgressFileResult(true,false);
				case ('O'):
					// Need Option Protection Flagging
					context.FlagNeedOptionProtection();
					return GetProcessProgressFileResult(true,false);
				default:
					return GetProcessProgressFileResult(true,false);
			}
		}

		/// <summary>
		/// Maps a report result to an outcome: false gives Cancel; true gives ExplicitContinue if
		/// the CLI is waiting, otherwise ImplicitContinue.
		/// </summary>
		private static ProcessProgressFileResult GetProcessProgressFileResult(bool result, bool externalProcessIsWaiting)
		{
			if (result)
			{
				if (externalProcessIsWaiting)
					return ProcessProgressFileResult.ExplicitContinue;

				return ProcessProgressFileResult.ImplicitContinue;
			}

			return ProcessProgressFileResult.Cancel;
		}

		/// <summary>
		/// The payload is "kind;data;escapedMessage". It returns false, meaning cancel, when there
		/// are fewer than three fields or no item's kind and data texts match. Otherwise it logs
		/// the unescaped message as an ApplicationException against that item.
		/// </summary>
		private static bool ReportLogItemException(string infoString, PackageInstallationContext context)
		{
			string[] infoString_pieces = infoString.Split(';');
			if (infoString_pieces.Length < 3)
				return false;

			string sKind = infoString_pieces[0];
			string sData = infoString_pieces[1];
			string sException = EscapeHelper.Unescape(infoString_pieces[2]);
			
			IItem itemException = null;
			// The break leaves only the inner loop, so a match in a later component replaces an
			// earlier one.
			foreach (IComponent c in context.Package.Components)
			{
				foreach (IItem i in c.Items)
				{
					if (i.GetKindText() == sKind &&
						i.GetDataText() == sData)
					{
						itemException = i;
						break;
					}
				}
			}
			
			if(itemException == null)
				return false;
			
			context.ReportLogItemException(itemException, new ApplicationException(sException));
			return true;
		}

		/// <summary>
		/// Needs six fields: action type, action ok, external ok, tool, external result and Windows
		/// result. Shorter payloads are ignored and count as success.
		/// </summary>
		private static bool ReportPostInstallActionProgress(string infoString, PackageInstallationContext context)
		{
			string[] infoString_pieces = infoString.Split(';');

			if (infoString_pieces.Length < 6)
				return true;

			string actionType = infoString_pieces[0];
			string actionOk_s = infoString_pieces[1];
			string extOk_s = infoString_pieces[2];
			string extTool = infoString_pieces[3];
			string extRes_s = infoString_pieces[4];
			string winRes_s = infoString_pieces[5];

			int iActionOk = 0;
			// A field that fails to parse stays 0.
			int.TryParse(actionOk_s, out iActionOk);
			int iExtOk = 0;
			int.TryParse(extOk_s, out iExtOk);
			int iExtRes = 0;
			int.TryParse(extRes_s, out iExtRes);
			int iWinRes = 0;
			int.TryParse(winRes_s, out iWinRes);

			return context.ReportPostInstallActionProgress(actionType, iActionOk, iExtOk, extTool, iExtRes, iWinRes);
		}

		/// <summary>
		/// Example: payload "File;a.txt;1;0" gives kind "File", data "a.txt", actionOk 1 and logOk
		/// 0; fewer than four fields are ignored and count as success.
		/// </summary>
		private static bool ReportItemProgress(string infoString, PackageInstallationContext context)
		{
			string[] infoString_pieces = infoString.Split(';');

			if (infoString_pieces.Length < 4)
				return true;

			string kind = infoString_pieces[0];
			string data = infoString_pieces[1];
			string actionOk_s = infoString_pieces[2];
			string logOk_s = infoString_pieces[3];

			int actionOk = 0;
			int.TryParse(actionOk_s, out actionOk);
			int logOk = 0;
			int.TryParse(logOk_s, out logOk);

			return context.ReportItemProgress(kind, data, actionOk, logOk);
		}

		/// <summary>
		/// Example: payload "Core;2;1" gives name "Core", nComp 2 and compOk 1; non-numeric fields
		/// become 0, and fewer than three fields count as success.
		/// </summary>
		private static bool ReportComponentProgress(string infoString, PackageInstallationContext context)
		{
			string[] infoString_pieces = infoString.Split(';');

			if (infoString_pieces.Length < 3)
				return true;

			string name = infoString_pieces[0];
			string nComp_s = infoString_pieces[1];
			string compOk_s = infoString_pieces[2];

			int nComp = 0;
			int.TryParse(nComp_s, out nComp);
			int compOk = 0;
			int.TryParse(compOk_s, out compOk);

			return context.ReportComponentProgress(name, nComp, compOk);
		}

		#endregion
	}
}
