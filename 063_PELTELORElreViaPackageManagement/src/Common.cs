/*
 * Static helpers for the package designer. They copy visualization styles and device descriptions
 * into the destination paths the designer assigns, hand out repository and library-manager
 * instances that are fetched once and then cached, and build paths to the standard menu and
 * toolbar files. They also produce MD5-based checksums for files, directory trees and profiles,
 * expand %NAME% placeholders in paths, and guess the users on the machine from profile folders.
 * Plugin assembly references are resolved, and their files copied beside the package item, by
 * CheckAssemblyReferences. Write or execute permission is judged from the ACLs of a path or of its
 * nearest existing parent.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Globalization;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.ProjectArchive;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.OnlineHelp;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualStyles;

namespace PELTELOR.ElreVia.PackageManagement
{
	internal static class Common
	{
		/// <summary>
		/// Cached instances, each filled by its Get… method on first use and then reused for the
		/// rest of the process. The env argument of later calls is not consulted again once a field
		/// is set.
		/// </summary>
		private static IManagedLibraryManager	s_managedLibraryMgr;
		private static IDeviceRepository2		s_deviceRepository;
		private static IVisualElementRepository3		s_visualElemRepository;
		private static IVisualizationStylesRepository	s_visualStylesRepository;
		/// <summary>
		/// Filled once by EnumerateUsers and returned unchanged afterwards, even if user folders
		/// change.
		/// </summary>
		private static string[]					s_stUsers;

		internal	static readonly Guid	GUID_XMLARCHIVEWRITER = new Guid ("{FAF50513-65D5-400a-9C60-0F93D2FE68A2}");
		internal	static readonly Guid	GUID_XMLARCHIVEREADER = new Guid ("{0062BBB3-1CC2-4e64-B515-CAB76C9F7EBB}");
		/// <summary>
		/// Default help service component; CreateOnlineHelpService replaces it with an
		/// OEM-configured id when one exists.
		/// </summary>
		private static readonly Guid	GUID_ONLINEHELPSERVICE			= new Guid ("{EF0330CE-5108-4f66-BA7A-100F9D4AF87D}");

		public	static readonly Guid	GUID_EDITCUT					= new Guid ("{586FB001-60CA-4dd1-A2F9-F9319EE13C95}");
		public	static readonly Guid	GUID_EDITCOPY					= new Guid ("{E76B8E0B-9247-41e7-93D5-80FE36AF9449}");
		public	static readonly Guid	GUID_EDITPASTE					= new Guid ("{73A7678B-2707-44f6-963B-8A4B3C05A331}");
		public	static readonly Guid	GUID_EDITDELETE					= new Guid ("{C5AAECF0-F55A-4864-871E-4584D1CCC9AF}");

		internal	static readonly Guid	GUID_LIBRARYPROFILE				= new Guid ("ac6d1e35-07f7-433f-83e9-cc687d41a74d");
		internal	static readonly Guid	GUID_REFERENCEDLIBRARIES		= new Guid ("e179ebb1-79b1-40b1-8583-9f7105500317");
		internal	static readonly Guid	GUID_REFERENCEDDEVICES			= new Guid ("0c63867f-2b92-4c54-9f06-a94c6a675069");

		internal	static readonly Guid	GUID_REFERENCEDVISUSTYLES		= new Guid ("594bd7cf-aec4-4635-8cab-d5ea34891332");



		/// <summary>
		/// Copies the whole folder that holds the style file, not just the file, so that files
		/// beside it travel along. Returns the designer-assigned path of the file inside the copy.
		/// </summary>
		internal	static string HandleVisuStyle(string stFileName, Object instance)
		{
			string stNewFile = Manager.PackageDesignerViewPresenter.CreateFilePath(instance, stFileName, null, PackageDesignerFileOptions.AddAsExtension);

			FileInfo fiOriginal = new FileInfo(stFileName);
			// The destination is the directory part of the new file path, so the style file lands
			// at stNewFile together with all its siblings.
			DirectoryOperation.CopyAll(fiOriginal.Directory, new DirectoryInfo(System.IO.Path.GetDirectoryName(stNewFile)));

			return stNewFile;
		}

		/// <summary>
		/// Only asks the designer for the destination path of the folder and returns it; nothing is
		/// copied here.
		/// </summary>
		internal static string HandleVisuExtension(string stFolderName, Object instance)
		{
			string stNewFile = Manager.PackageDesignerViewPresenter.CreateFilePath(instance, stFolderName, null, PackageDesignerFileOptions.AddAsExtension);
			DirectoryInfo fiOriginal = new DirectoryInfo(stFolderName);
			return stNewFile;
		}

		// copy the device with all dependend file to the new location
		internal static string HandleDeviceDescription(string stFileName, Object instance)
		{
			// well here we need to evaluate the new path where the device will be copied to
			// because the PackageDesignerViewPresenter will handle to copied object
			// so we need to copy the device description manually, to calculate the path in which the device description will be copied...
			string stNewFile = Manager.PackageDesignerViewPresenter.CreateFilePath(instance, stFileName, null, PackageDesignerFileOptions.AddAsExtension);
			// Always overwritten inside the using block; an exception from import or copy
			// propagates instead of returning this value.
			string stResult = String.Empty;

			// install the device to a temporary location on the disk
			using (TemporaryDeviceRepositorySource tempFolderDesc = new TemporaryDeviceRepositorySource())
			{
				// GetDeviceRepository caches its result, so this environment matters only if no
				// repository was fetched yet.
				IEnvironment env = new EnvironmentImpl();
				// Importing into a throw-away source lets the repository lay the device out with
				// all its dependent files; dinfo is needed both to locate that folder and to
				// remove the device again.
				IDeviceIdentification dinfo = GetDeviceRepository(env).ImportDevice(stFileName, tempFolderDesc);
				// get the path of the imported device, otherwise we can't get the TD, OptMenu's, DeviceDLL....
				string stFolder = GetPath(tempFolderDesc.LocationUrl, dinfo);

				// so what now, copy all files to the package manager
				string stNewPath = System.IO.Path.GetDirectoryName(stNewFile);
				// Copies the imported folder in full, including files the description references,
				// into the folder of the designer path.
				DirectoryOperation.CopyFolder(stFolder, stNewPath);

				// the package manager is looking for the original file name,
				// so rename the copied device description accordingly
				string stDescDest = System.IO.Path.Combine(stNewPath, "device.xml");
				// Example: importing "D:\in\Drive.devdesc.xml" gives stNewPath\Drive.devdesc.xml.
				// If no device.xml was copied, this path is still returned without checking that
				// the file exists.
				stResult = System.IO.Path.Combine(stNewPath, System.IO.Path.GetFileName(stFileName));
				if (System.IO.File.Exists(stDescDest))
				{
					DirectoryOperation.FileCopy(stDescDest, stResult, true);
					DirectoryOperation.DeleteFile(stDescDest);
				}
				// Removes the temporary import before the using block disposes the temporary
				// source.
				GetDeviceRepository(env).RemoveDevice(dinfo, tempFolderDesc);
			}
			return stResult;
		}

		private static string GetPath(string location, IDeviceIdentification id)
		{
			Debug.Assert(Directory.Exists(location));
			string stBase = location;
			string stFolderName = EscapeString(id.Id);
			string stVersionName = EscapeString(id.Version);
			return System.IO.Path.Combine(stBase, id.Type + "\\" + stFolderName + "\\" + stVersionName);
		}

		/// <summary>
		/// ASCII letters, digits, '_', '-', '.' and space pass through unchanged. Any other char is
		/// written as its UTF-8 bytes in %XX upper-case hex, e.g. ':' becomes %3A and 'ä' becomes
		/// %C3%A4.
		/// </summary>
		private static string EscapeString(string stName)
		{
			char[] aChars = new char[1];
			// Twice the input length is only the starting capacity; escaped chars can need more,
			// and the builder grows as needed.
			LStringBuilder sb = new LStringBuilder(stName.Length * 2);
			foreach (var c in stName)
			{
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || "_-. ".IndexOf(c) >= 0)
				{
					sb.Append(c);
				}
				else
				{
					aChars[0] = c;
					var aBytes = System.Text.Encoding.UTF8.GetBytes(aChars);
					for (int i = 0; i < aBytes.Length; ++i)
					{
						sb.AppendFormat("%{0:X2}", aBytes[i]);
					}
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// This is the repository instance
		/// </summary>
		internal static IDeviceRepository Repository
		{
			// Lazily asks the instance factory for the system device repository by interface name.
			// This cache is separate from s_deviceRepository.
			get
			{
				//	init if necessary
				if (s_repositoryInstance == null)
				{
					s_repositoryInstance =
						(IDeviceRepository)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName);
				}
				return s_repositoryInstance;
			}
		}
		private static IDeviceRepository s_repositoryInstance = null;

		/// <summary>
		/// Reports whether a command should be hidden. It prefers the command manager's answer when
		/// the manager supports ICommandManager6, then the command's own Hidden flag, and otherwise
		/// false. Any exception also yields false, so the command stays visible.
		/// </summary>
		public static bool SafeHidden(Guid commandGuid, ICommand command)
		{

			try
			{
				if (SystemInstances.Engine.CommandManager is ICommandManager6)
					return ((ICommandManager6)SystemInstances.Engine.CommandManager).GetCommandHidden(commandGuid);

				if (command is IHasConditionalVisibility)
					return ((IHasConditionalVisibility)command).Hidden;
				return false;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// env is checked even when a manager is already cached; the manager is created once and
		/// shared by all callers.
		/// </summary>
		internal	static IManagedLibraryManager GetManagedLibraryMgr (IEnvironment env)
		{
			if (env == null)
			{
				throw new ArgumentNullException ("env");
			}

			if (s_managedLibraryMgr == null)
			{
				s_managedLibraryMgr = env.ComponentManager.CreateInstanceOfManagedLibraryManager();
			}
			Debug.Assert(s_managedLibraryMgr != null);
			return s_managedLibraryMgr;
		}

		/// <summary>
		/// Creates a new help service instance on every call. An OEM "Frame"/"OnlineHelpService"
		/// setting, when present, selects the component instead of the default id.
		/// </summary>
		internal static IOnlineHelpService CreateOnlineHelpService()
		{
			Guid guidOnlineHelpService = GUID_ONLINEHELPSERVICE;
			if (SystemInstances.Engine is IEngine3 && ((IEngine3)SystemInstances.Engine).OEMCustomization.HasValue("Frame", "OnlineHelpService"))
			{
				guidOnlineHelpService = (Guid)((IEngine3)SystemInstances.Engine).OEMCustomization.GetValue("Frame", "OnlineHelpService");
			}
			return (IOnlineHelpService)ComponentManager.Singleton.CreateInstance(guidOnlineHelpService);
		}

		/// <summary>
		/// Get path for standard opt.menu file
		/// </summary>
		/// <param name="stProfile"></param>
		/// <param name="bFallbackIfFileDoesNotExist"></param>
		/// <returns></returns>
		internal	static string GetStandardOptMenuPath (string stProfile, bool bFallbackIfFileDoesNotExist)
		{
			if (stProfile == null)
			{
				stProfile = ComponentManager.Singleton.ActiveProfileName;
		}
			string stOptMenuFile = string.Format ("Standard ({0}).opt.menu", stProfile);
			// Profile names can contain characters that are invalid in file names, so they are
			// replaced before the path is combined.
			stOptMenuFile = MakeValidFileName (stOptMenuFile);
			string stOptMenuFileFull = System.IO.Path.Combine (SystemInstances.Engine.SettingsFolder, stOptMenuFile);
			if (System.IO.File.Exists (stOptMenuFileFull) || bFallbackIfFileDoesNotExist == false)
		{
				return stOptMenuFileFull;
			}
			return System.IO.Path.Combine (SystemInstances.Engine.SettingsFolder, "Standard.opt.menu");
	}

		/// <summary>
		/// Get path for standard opt.tbar file
		/// </summary>
		/// <param name="stProfile"></param>
		/// <param name="bFallbackIfFileDoesNotExist"></param>
		/// <returns></returns>
		internal	static string GetStandardOptTbarPath (string stProfile, bool bFallbackIfFileDoesNotExist)
		{
			if (stProfile == null)
			{
				stProfile = ComponentManager.Singleton.ActiveProfileName;
		}
			string stOptTbarFile = string.Format ("Standard ({0}).opt.tbar", stProfile);
			stOptTbarFile = MakeValidFileName (stOptTbarFile);
			string stOptTbarFileFull = System.IO.Path.Combine (SystemInstances.Engine.SettingsFolder, stOptTbarFile);
			if (System.IO.File.Exists (stOptTbarFileFull) || bFallbackIfFileDoesNotExist == false)
		{
				return stOptTbarFileFull;
			}
			return System.IO.Path.Combine (SystemInstances.Engine.SettingsFolder, "Standard.opt.tbar");
	}

		/// <summary>
		/// Makes sure that given filename contains no invalid characters
		/// </summary>
		/// <param name="stFileName">filename to check</param>
		/// <returns>filename without invalid characters</returns>
		private	static string MakeValidFileName (string stFileName)
		{
			foreach (char cBad in System.IO.Path.GetInvalidFileNameChars())
		{
				stFileName = stFileName.Replace (cBad, '_');
			}
			return stFileName;
		}

		/// <summary>
		/// The factory result is kept only if it implements IVisualElementRepository3. Otherwise
		/// the field stays null, every call fetches again and throws InvalidOperationException.
		/// </summary>
		internal static IVisualElementRepository3 GetVisualElementRepository (IEnvironment env)
		{
			if (env == null)
			{
				throw new ArgumentNullException ("env");
			}

			if (s_visualElemRepository == null)
			{
				s_visualElemRepository = env.ComponentManager.InstanceFactory.GetSystemInstanceVisualElemRepository() as IVisualElementRepository3;
			}
			if(s_visualElemRepository == null)
			{
				throw new InvalidOperationException("This operation requires at least IVisualElemRepository3.");
			}
			Debug.Assert(s_visualElemRepository != null);
			return s_visualElemRepository;
		}

		/// <summary>
		/// Same pattern as GetVisualElementRepository: the instance must implement
		/// IDeviceRepository2, or the call throws and the next call retries the factory.
		/// </summary>
		internal static IDeviceRepository2 GetDeviceRepository (IEnvironment env)
		{
			if (env == null)
		{
				throw new ArgumentNullException ("env");
			}

			if (s_deviceRepository == null)
			{

				s_deviceRepository = env.ComponentManager.InstanceFactory.GetSystemInstanceDeviceRepository() as IDeviceRepository2;
			}
			if(s_deviceRepository == null)
			{
				throw new InvalidOperationException("This operation requires at least IDeviceRepository2.");
			}
			Debug.Assert(s_deviceRepository != null);
			return s_deviceRepository;
		}

		/// <summary>
		/// Returns whatever the factory gives without a type check or throw. A null result is
		/// cached as null and fetched again on the next call.
		/// </summary>
		internal static IVisualizationStylesRepository GetVisualStylesRepository (IEnvironment env)
		{
			if (env == null)
			{
				throw new ArgumentNullException ("env");
			}

			if (s_visualStylesRepository == null)
			{
				s_visualStylesRepository = env.ComponentManager.InstanceFactory.GetSystemInstanceVisualStylesRepository();
			}
			Debug.Assert (s_visualStylesRepository != null, "s_visualStylesRepository != null");
			return s_visualStylesRepository;
		}

		/// <summary>
		/// Reads the whole file into memory and returns its MD5 as 16 upper-case hex pairs joined
		/// by '-', 47 characters long. A null path, a missing file or any read or hash exception
		/// yields null.
		/// </summary>
		internal static string CalculateFileChecksum (string stFile)
		{
			if (stFile == null)
			{
				return null;
			}
			if (false == File.Exists (stFile))
			{
				return null;
			}
			
			try
			{
				var md5 = new MD5CryptoServiceProvider ();
				var aHash = md5.ComputeHash (File.ReadAllBytes (stFile));
				return BitConverter.ToString (aHash);
			}
			catch
			{
			}
	return null;
		}

		/// <summary>
		/// The result is a text listing, not a single hash: one line "relpath = checksum" per file.
		/// Keys are sorted with the default string comparer, so the text does not depend on file
		/// enumeration order. Example: a.txt and sub\b.txt give lines "/a.txt = …" and "/sub/b.txt
		/// = …". An existing empty directory yields an empty string, while a null or missing
		/// directory yields null.
		/// </summary>
		internal static string CalculateDirectoryChecksum (string stDirectory)
		{
			if (stDirectory == null)
			{
				return null;
			}
			if (false == Directory.Exists (stDirectory))
			{
				return null;
			}

			Dictionary<string, string> checksumParts = new Dictionary<string, string> ();
			CalculateDirectoryChecksum (string.Empty, stDirectory, checksumParts);

			StringBuilder sb = new StringBuilder ();
			List<string> checksumKeys = new List<string> (checksumParts.Keys);
			checksumKeys.Sort ();
			foreach (string stKey in checksumKeys)
			{
				sb.AppendFormat ("{0} = {1}", stKey, checksumParts [stKey]);
				sb.AppendLine ();
			}
			return sb.ToString ();
		}

		/// <summary>
		/// Recursively adds one entry per file, keyed by its path relative to the root with '/'
		/// separators. A file whose checksum failed gets a null value, which prints as empty after
		/// " = ".
		/// </summary>
		private static void CalculateDirectoryChecksum (string stBaseDirectory, string stDirectory, Dictionary<string, string> checksumParts)
		{
			if (stDirectory == null)
			{
				return;
			}
			if (false == Directory.Exists (stDirectory))
			{
				return;
			}
			Debug.Assert (checksumParts != null);

			foreach (string stFile in Directory.GetFiles (stDirectory))
			{
				checksumParts [stBaseDirectory + "/" + System.IO.Path.GetFileName (stFile)] = CalculateFileChecksum (stFile);
			}
			foreach (string stDir in Directory.GetDirectories (stDirectory))
			{
				CalculateDirectoryChecksum (stBaseDirectory + "/" + System.IO.Path.GetFileName (stDir), stDir, checksumParts);
			}
		}

		/// <summary>
		/// Concatenates, with no separator, one "guid = ConstraintTypeName hash" string per entry,
		/// ordered by Guid, and returns the MD5 in the same dashed hex form as
		/// CalculateFileChecksum. The result tracks each constraint's GetHashCode, so it repeats
		/// only as far as those hash codes repeat.
		/// </summary>
		internal	static string CalculateProfileChecksum (IProfile profile)
		{
			if (profile == null)
			{
				return null;
			}
			List<Guid> aEntries = new List<Guid> (profile.GetEntries ());
			aEntries.Sort ();
			System.IO.MemoryStream ms = new System.IO.MemoryStream ();
			foreach (Guid guidEntry in aEntries)
			{
				IVersionConstraint constraint = profile.GetVersionConstraint (guidEntry);
				Debug.Assert (constraint != null);
				string stEntry = string.Format ("{0} = {1} {2}", guidEntry.ToString(), constraint.GetType ().Name, constraint.GetHashCode ().ToString (CultureInfo.InvariantCulture));
				byte[] target = System.Text.Encoding.UTF8.GetBytes (stEntry);
				ms.Write (target, 0, target.Length);
			}
			// MemoryStream.ToArray still works after Close, so the buffer is read after the stream
			// is closed.
			ms.Close ();
			var md5 = new MD5CryptoServiceProvider();
			var aHash = md5.ComputeHash(ms.ToArray());
			return BitConverter.ToString(aHash);
		}

		/// <summary>
		/// Formats as "kind: data", the same shape used for post-install actions below.
		/// </summary>
		internal	static string GetDisplayText(IItem item)
		{
			Debug.Assert (item != null);
			return string.Format ("{0}: {1}", item.GetKindText (), item.GetDataText ());
		}

		internal	static string GetDisplayText(IPostInstallAction action)
		{
			Debug.Assert (action != null);
			return string.Format ("{0}: {1}", action.GetKindText (), action.GetDataText ());
		}

		/// <summary>
		/// Replace the environment variables (%...%) to the correct paths.
		/// <list>
		/// <item>AP_COMMON; AP_PLUGINS; AP_PROFILES; AP_ROOT; -> ComponentManager</item>
		/// <item>DESKTOP; DESKTOP_DIRECTORY; -> System</item>
		/// <item>APP_DATA_ELREVIA; %COMMON_APP_DATA_ELREVIA%; -> System folder + product path component of the Engine (or entry assembly name)</item>
		/// <item>other -> EnvironmentVariable</item>
		/// </list>
		/// </summary>
		/// <param name="env"></param>
		/// <param name="path"></param>
		/// <returns></returns>
		private	static bool ExpandOneEnvironmentVariable(IEnvironment env, ref string path)
		{
			Debug.Assert(env != null);
			Debug.Assert(path != null);

			int iStart = path.IndexOf('%');
			if (iStart < 0 || iStart + 1 >= path.Length)
			{
				return false;
			}
			int iEnd = path.IndexOf('%', iStart + 1);
			if (iEnd < 0)
			{
				return false;
			}

			string stVariableName = path.Substring (iStart + 1, iEnd - iStart - 1);
			string stValue;
			switch (stVariableName)
			{
				case "AP_COMMON":
					stValue = env.ComponentManager.CommonFolder;
					break;
				case "AP_PLUGINS":
					stValue = env.ComponentManager.PlugInsFolder;
					break;
				case "AP_PROFILES":
					stValue = env.ComponentManager.ProfilesFolder;
					break;
				case "AP_ROOT":
					stValue = env.ComponentManager.RootFolder;
					break;
				case "DESKTOP":
					stValue = System.Environment.GetFolderPath (Environment.SpecialFolder.Desktop);
					break;
				case "DESKTOP_DIRECTORY":
					stValue = System.Environment.GetFolderPath (Environment.SpecialFolder.DesktopDirectory);
					break;
				case "APP_DATA_ELREVIA":
					stValue = System.Environment.GetFolderPath (Environment.SpecialFolder.ApplicationData);
					// Engines that implement IEngine3 supply the product folder name; otherwise
					// the entry assembly's simple name is appended.
					if (SystemInstances.Engine is IEngine3)
					{
						stValue = System.IO.Path.Combine (stValue, ((IEngine3)SystemInstances.Engine).OEMCustomization.ProductPathComponent);
					}
					else
					{
						stValue = System.IO.Path.Combine (stValue, Assembly.GetEntryAssembly ().GetName (false).Name);
					}
					break;
				case "COMMON_APP_DATA_ELREVIA":
					stValue = System.Environment.GetFolderPath (Environment.SpecialFolder.CommonApplicationData);
					if (SystemInstances.Engine is IEngine3)
					{
						stValue = System.IO.Path.Combine (stValue, ((IEngine3)SystemInstances.Engine).OEMCustomization.ProductPathComponent);
					}
					else
					{
						stValue = System.IO.Path.Combine (stValue, Assembly.GetEntryAssembly ().GetName (false).Name);
					}
					break;
				default:
					stValue = Environment.GetEnvironmentVariable (stVariableName);
					break;
			}
			// An unset variable is removed from the path rather than left in place.
			if (stValue == null)
			{
				stValue = string.Empty;
			}

			// Replace the environment variable with the value
			string stIn = path;
			// When the closing '%' is the last character there is no tail to append.
			if (iEnd + 1 < stIn.Length)
			{
				path = stIn.Substring (0, iStart) + stValue + stIn.Substring (iEnd + 1);
			}
			else
			{
				path = stIn.Substring (0, iStart) + stValue;
			}
			// Equality with the input is what stops the caller's loop, so a replacement that gives
			// back the identical string ends expansion.
			return stIn != path;
		}

	/// <summary>
	/// Expands placeholders left to right, one per pass, until a pass changes nothing. A value that
	/// itself contains %NAME% is expanded again on a later pass.
	/// </summary>
	internal	static string ExpandEnvironmentVariables (IEnvironment env, string stPath)
		{
			//	When no environment variable was replaced, then ExpandOneEnvironmentVariable
			//	returns false.
			while (ExpandOneEnvironmentVariable (env, ref stPath))
			{
			}
			return stPath;
		}

		/// <summary>
		/// Note: Not fully supported, yet, e.g. issue domain accounts. Not better than Env.get_UserName()
		/// </summary>
		/// <returns></returns>
	internal	static string[] EnumerateUsers ()
		{
			if (s_stUsers == null)
			{
				List<string> res = new List<string> ();
				string profileDir = Environment.GetFolderPath (Environment.SpecialFolder.ApplicationData).ToUpperInvariant ();
				string userName = Environment.UserName.ToUpperInvariant ();
				int index = profileDir.IndexOf (userName);

				//	Not in user profile?
				if (index < 0)
				{
					// In the fallback cases only the current user is returned, upper-cased; the
					// names found by the search keep the folder's own casing.
					s_stUsers = new string[] { userName };
					return s_stUsers;
				}

				string stBaseDirectory = profileDir.Substring (0, index);
				string stMyPart = profileDir.Substring (index + userName.Length).TrimStart (new char[] { System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar });

				if (!Directory.Exists (stBaseDirectory))
				{
					s_stUsers = new string[] { userName };
					return s_stUsers;
				}
				//	Go through all users profile directories
				foreach (string stSearchUser in Directory.GetDirectories (stBaseDirectory))
				{
					string stSearchUserName = System.IO.Path.GetFileName (stSearchUser);
					string stProfile = System.IO.Path.Combine (stSearchUser, stMyPart);
					if (Directory.Exists (stProfile))
					{
						res.Add (stSearchUserName);
					}
				}
				s_stUsers = res.ToArray ();
			}
			return s_stUsers;
		}

		/// <summary>
		/// Resolves the plugin's dependencies and reports problems through Messages, which are
		/// always shown at the end unless an exception escapes. A non-plugin file is fatal only
		/// while opening a package; during import it becomes a warning. References resolved as
		/// ExtraInterface are copied next to the package item, and all others produce a warning
		/// with their explanation.
		/// </summary>
		internal	static void CheckAssemblyReferences(object instance, string assembly, bool bClearMessages, bool bDuringOpenPackage)
		{
			if (bClearMessages)
			{
				Messages.Clear();
			}

			ICollection<string> warnings;
			ICollection<ComponentManager.ReferencedAssembly> referenceList = null;
			try
			{
				referenceList = ComponentManager.Singleton.ResolvePluginDependencies(assembly, out warnings);
			}
			catch(FileIsNotAPlugInException exc)
			{
				if (bDuringOpenPackage)
				{
					throw exc;
				}
				// we can have reference which are not plugins during importing package
				Messages.AddMessage(Severity.Warning, exc.Message);
			}

			if (referenceList != null)
			{
				foreach (ComponentManager.ReferencedAssembly referenceAssembly in referenceList)
				{
					// if it is a special case, like system, extended or recommended
					// (the platform's resolution names these references found outside the GAC ExtraInterface)
					if (referenceAssembly.ResolutionType == ComponentManager.ReferencedAssembly.AssemblyResolutionType.ExtraInterface)
					{
						var stTargetPath = Manager.PackageDesignerViewPresenter.GetItemPath(instance);
						
						// if the default folder doesn't exist then create it
						string stTargetFolderFile = null;
						if (Directory.Exists(stTargetPath) == false)
						{
							Directory.CreateDirectory(stTargetPath);
						}

						// Checked again because creating the folder above may not have succeeded.
						if (Directory.Exists(stTargetPath))
						{
							// copy original file always to a sub-folder called 'Products\<product name>\<product version>'
							string stDestFolder = null;
							FileInfo assemblyFile = new FileInfo(referenceAssembly.Location);
							Version myVer = null;
							// When the assembly sits in a folder named like a version, the parent
							// and version folder names are kept. Example: …\Foo\1.2.3\Foo.dll is
							// copied to target\Foo\1.2.3\Foo.dll; otherwise it goes straight into
							// target.
							if (Version.TryParse(assemblyFile.Directory.Name, out myVer))
							{
								stDestFolder = System.IO.Path.Combine(stTargetPath, assemblyFile.Directory.Parent.Name);
								DirectoryOperation.CreateDirectory(stDestFolder);
								stDestFolder = System.IO.Path.Combine(stDestFolder, assemblyFile.Directory.Name);
								DirectoryOperation.CreateDirectory(stDestFolder);
							}

							// create default destination folder
							stTargetFolderFile = System.IO.Path.Combine(string.IsNullOrEmpty(stDestFolder) ? stTargetPath : stDestFolder, System.IO.Path.GetFileName(referenceAssembly.Location));
							try
							{
								// Comparing full paths skips copying a file onto itself. Copy
								// failures are ignored so that the remaining references are still
								// processed.
								if (System.IO.Path.GetFullPath(referenceAssembly.Location) != System.IO.Path.GetFullPath(stTargetFolderFile))
								{
									DirectoryOperation.FileCopy(referenceAssembly.Location, stTargetFolderFile, true);
								}
							}
							catch (Exception)
							{
							}
						}

						// if a packaged reference exists copy them to the target too
						if (referenceAssembly.RelatedFiles != null && referenceAssembly.RelatedFiles.Count > 0)
						{
							// Related files are placed relative to the folder the assembly was
							// copied into.
							DirectoryInfo di = new FileInfo(stTargetFolderFile).Directory;
							foreach (ComponentManager.RelatedFile relFile in referenceAssembly.RelatedFiles)
							{
								// Example: RelPath "res\de\Foo.resources.dll" creates <dir>\res
								// and <dir>\res\de, then copies the file from the same relative
								// path beside the original assembly.
								string[] relPathParts = relFile.RelPath.Split('\\');
								if (relPathParts != null)
								{
									string sDir = null;
									for (int rPart = 0; rPart < relPathParts.Length; rPart++)
									{
										if (rPart + 1 == relPathParts.Length)
										{
											stTargetFolderFile = System.IO.Path.Combine(string.IsNullOrEmpty(sDir) ? di.FullName : sDir, relPathParts[rPart]);
											try
											{
												var orgPath = System.IO.Path.Combine(new FileInfo(referenceAssembly.Location).Directory.FullName, relFile.RelPath);
												if (System.IO.Path.GetFullPath(orgPath) != System.IO.Path.GetFullPath(stTargetFolderFile))
												{
													DirectoryOperation.FileCopy(orgPath, stTargetFolderFile, true);
												}
											}
											catch (Exception)
											{
											}
											continue; // last element is a file name
										}
										sDir = System.IO.Path.Combine(string.IsNullOrEmpty(sDir) ? di.FullName : sDir, relPathParts[rPart]);
										DirectoryOperation.CreateDirectory(sDir);
									}
								}
							}
						}
					}
					else
					{
						// The warning is prefixed with the checked assembly's file name, not the
						// reference's.
						Messages.AddMessage(Severity.Warning, new FileInfo(assembly).Name + ": " + referenceAssembly.Explanation);
					}
				}
			}
			Messages.ShowMessages();
		}

		/// <summary>
		/// Together the two passes remove every digit; for example "Lib2 v10.3" becomes "Lib v.".
		/// </summary>
		internal	static string ReplaceNumbers(string stText)
		{
			string stRet = Regex.Replace(stText, @"\d{2,}", "");
			stRet = Regex.Replace(stRet, @"\d", "");
			return stRet;
		}

		internal	static bool WriteAccess(string path)
		{
			return CheckAccess(path, true, false);
		}

		internal	static bool ExecuteAccess(string path)
		{
			return CheckAccess(path, false, true);
		}

		/// <summary>
		/// Checks explicit and inherited rules for the current user's SID and group SIDs. Any
		/// matching Deny rule that covers all requested rights returns false. Otherwise a single
		/// Allow rule must cover all requested rights, since rights split across several Allow
		/// rules are not combined.
		/// </summary>
		private	static bool CheckAccess(string path, bool write, bool execute)
		{
			AuthorizationRuleCollection aColl = null;
			if (File.Exists(path))
			{
				aColl = File.GetAccessControl(path).GetAccessRules(true, true, typeof(SecurityIdentifier));
			}
			else if (Directory.Exists(path))
			{
				aColl = Directory.GetAccessControl(path).GetAccessRules(true, true, typeof(SecurityIdentifier));
			}
			if (aColl != null)
			{
				var groups = WindowsIdentity.GetCurrent().Groups;
				var currentUser = WindowsIdentity.GetCurrent().User.Value;
				FileSystemRights rights = default(FileSystemRights);
				if (write)
				{
					// FileSystemRights.Write is a combination of flags, so a matching rule must
					// grant every one of them.
					rights |= FileSystemRights.Write;
				}
				if (execute)
				{
					rights |= FileSystemRights.ReadAndExecute;
				}
				if (aColl.OfType<FileSystemAccessRule>().Any(r =>
				   (groups.Contains(r.IdentityReference) || r.IdentityReference.Value == currentUser)
				        && r.AccessControlType == AccessControlType.Deny
						&& ((r.FileSystemRights & rights) == rights)))
					return false;
				if (!aColl.OfType<FileSystemAccessRule>().Any(r =>
				   (groups.Contains(r.IdentityReference) || r.IdentityReference.Value == currentUser)
				        && r.AccessControlType == AccessControlType.Allow
						&& ((r.FileSystemRights & rights) == rights)))
					return false;
				return true;
			}
			// A path that does not exist yet is judged by its nearest existing ancestor; for
			// example a missing "C:\A\new.txt" is checked against "C:\A". If no ancestor exists
			// the result is false.
			string stParentDir = System.IO.Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(stParentDir))
				return CheckAccess(stParentDir, write, execute);
			return false;
		}
	}
}
