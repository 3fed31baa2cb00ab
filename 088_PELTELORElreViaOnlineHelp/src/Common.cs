/*
 * Starts a separate help viewer process, forwards help requests to it, and works out which help
 * folder and compiled help files to show from the chosen or current UI culture and from OEM
 * customization values. OnlineHelpService is the public entry point. Each of its Show methods
 * calls Common.StartOnlineHelp, which reuses the cached client while the recorded viewer process
 * is alive and otherwise launches the viewer with quoted arguments and attaches a new client. The
 * path properties cache their results in static fields until OptionsHelper changes the culture and
 * clears them through InvalidateCachedFolders. Errors while starting or navigating are shown
 * through the engine's message service rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Core;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core.Components;
using System.IO;
using PELTELOR.ElreVia.Core.OnlineHelp;
using System.Diagnostics;
using PELTELOR.ElreVia.HtmlHelp;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.OnlineHelp
{
	#region Common

	/// <summary>
	/// Holds only static members, so the viewer client, its process id and the cached paths are
	/// shared by every OnlineHelpService instance.
	/// </summary>
	internal abstract class Common
	{
		#region Constants

		/// <summary>
		/// Returned as the Category of the help commands, grouping them under one command category.
		/// </summary>
		internal static readonly Guid GUID_HELPCOMMANDCATEGORY = new Guid("{AB91AD5B-A221-457b-B0A7-04DEC62342CB}");

		#endregion

		#region Members

		/// <summary>
		/// Set only after Attach succeeds, so a non-null value always refers to a client that was
		/// attached at least once.
		/// </summary>
		private static RemoteOnlineHelpClient s_remoteOnlineHelpClient;
		/// <summary>
		/// Recorded as soon as the viewer starts; -1 means no viewer is known.
		/// </summary>
		private static int s_nRemoteOnlineHelpProcessId = -1;
		/// <summary>
		/// Keeps the Exiting handler to a single subscription, even when the viewer is started
		/// again after it exits.
		/// </summary>
		private static bool s_bAttachedToEngine;
		/// <summary>
		/// Each cached path stays null until its property first computes it;
		/// InvalidateCachedFolders resets all of them to null.
		/// </summary>
		private static string s_stOnlineHelpFolder;
		private static string s_stOnlineHelpUrlPrefix;
		private static string s_stOnlineHelpRootChm;
		/// <summary>
		/// Holds an empty string rather than null when no fallback is configured, so the property
		/// does not recompute it on every call.
		/// </summary>
		private static string s_stOnlineHelpFallbackRootChm;
		private static string s_stOnlineHelpExtensionFolder;

		#endregion

		#region Functions

		/// <summary>
		/// Returns the live client, or starts the viewer, waits for it and attaches a new client;
		/// returns null after showing an error.
		/// </summary>
		internal static RemoteOnlineHelpClient StartOnlineHelp()
		{
			if (s_remoteOnlineHelpClient != null)
			{
				try
				{
					// Throws when no process has that id (including -1), and the catch then treats
					// the viewer as gone and drops the cached client.
					Process.GetProcessById(s_nRemoteOnlineHelpProcessId);
					return s_remoteOnlineHelpClient;
				}
				catch
				{
					s_remoteOnlineHelpClient = null;
					s_nRemoteOnlineHelpProcessId = -1;
				}
			}

			string stSyncFile = null;
			try
			{
				string stOnlineHelpExeFile = Path.Combine(ComponentManager.Singleton.CommonFolder, "OnlineHelp2.exe");
				// Creates an empty file whose path is handed to the viewer. The loop below polls
				// every 500 ms while it exists and the viewer process runs, so attaching waits
				// until the file is gone or the viewer has exited.
				stSyncFile = Path.GetTempFileName();

				string logFile;
				// Prefers the engine's command line manager when the engine supports IEngine9;
				// otherwise parses the command line directly.
				IEngine9 engine9 = SystemInstances.Engine as IEngine9;
				if (engine9 != null)
				{
					logFile = engine9.CommandLineManager.GetOption("onlinehelplogfile");
				}
				else
				{
					CommandLine commandLine = new CommandLine();
					logFile = commandLine.GetOptionValue("onlinehelplogfile");
				}
				
				LStringBuilder arguments = new LStringBuilder();
				arguments.AppendFormat(" --pid={0}", Process.GetCurrentProcess().Id);
				arguments.AppendFormat(" --rootchm=\"{0}\"", EscapeArgument(OnlineHelpRootChm));
				// The empty string returned when no fallback is configured leaves the option out
				// entirely.
				if (!string.IsNullOrEmpty(OnlineHelpFallbackRootChm))
				{
					arguments.AppendFormat(" --fallbackrootchm=\"{0}\"", EscapeArgument(OnlineHelpFallbackRootChm));
				}
				arguments.AppendFormat(" --syncfile=\"{0}\"", EscapeArgument(stSyncFile));
				arguments.AppendFormat(" --culture=\"{0}\"", EscapeArgument(System.Threading.Thread.CurrentThread.CurrentUICulture.Name));
				arguments.AppendFormat(" --extensionfolder=\"{0}\"", EscapeArgument(OnlineHelpExtensionFolder));
				if (!string.IsNullOrEmpty(logFile))
				{
					arguments.AppendFormat(" --logfile=\"{0}\"", EscapeArgument(logFile));
				}

				// The using block releases only this Process object; the viewer process itself
				// keeps running.
				using (Process process = Process.Start(stOnlineHelpExeFile, arguments.ToString()))
				{
					// Stored before the wait so that later calls can check whether this viewer is
					// still alive.
					s_nRemoteOnlineHelpProcessId = process.Id;

					// If the viewer exits without removing the file, the loop still ends; Attach
					// is then attempted, and any failure reaches the catch below.
					while (File.Exists(stSyncFile) && !process.HasExited)
					{
						System.Threading.Thread.Sleep(500);
					}
				}

				RemoteOnlineHelpClient remoteOnlineHelpClient = new RemoteOnlineHelpClient();
				remoteOnlineHelpClient.Attach();
				if (!s_bAttachedToEngine)
				{
					SystemInstances.Engine.Exiting += new EngineStateHandler(OnEngineExiting);
					s_bAttachedToEngine = true;
				}

				s_remoteOnlineHelpClient = remoteOnlineHelpClient;
				return remoteOnlineHelpClient;
			}
			catch (Exception ex)
			{
				// Callers test for null and skip navigation, so the user sees this single error
				// message.
				CannotStartOnlineHelp(ex.Message);
				return null;
			}
			finally
			{
				// Removes the sync file when the viewer did not, and ignores deletion errors so
				// they cannot replace the returned result.
				try
				{
					if (stSyncFile != null && File.Exists(stSyncFile))
						File.Delete(stSyncFile);
				}
				catch
				{

				}
			}
		}

		/// <summary>
		/// Escapes a value that the caller wraps in double quotes, so that a receiver splitting
		/// arguments by the usual Windows rules reads back the original text. Backslashes are
		/// counted and written only once the next character shows whether they precede a quote.
		/// Example: C:\a\"b\ becomes C:\a\\\"b\\.
		/// </summary>
		private static string EscapeArgument(string stValue)
		{
			// Null and empty values are returned unchanged.
			if (string.IsNullOrEmpty(stValue))
				return stValue;

			StringBuilder sb = new StringBuilder();
			int nBackslashes = 0;
			foreach (char c in stValue)
			{
				if (c == '\\')
				{
					nBackslashes++;
					continue;
				}
				// A backslash run before a quote is doubled, and one more backslash escapes the
				// quote itself: \" becomes \\\".
				if (c == '"')
					sb.Append('\\', nBackslashes * 2 + 1);
				else
					sb.Append('\\', nBackslashes);
				sb.Append(c);
				nBackslashes = 0;
			}
			// Trailing backslashes are doubled because the caller appends the closing quote right
			// after them.
			sb.Append('\\', nBackslashes * 2);
			return sb.ToString();
		}

		/// <summary>
		/// Detaches the cached client when the engine exits; exceptions are swallowed so shutdown
		/// continues.
		/// </summary>
		private static void OnEngineExiting()
		{
			try
			{
				if (s_remoteOnlineHelpClient != null)
				{
					s_remoteOnlineHelpClient.Detach();
				}
			}
			catch
			{
			}
		}

		private static void CannotStartOnlineHelp(string stReason)
		{
			// The resource string is a format with {0} taking the failure reason.
			string stMessage = string.Format(Properties.Resources.CannotStartOnlineHelp, stReason);
			SystemInstances.Engine.MessageService.Error(stMessage);
		}

		internal static void CannotNavigateOnlineHelp(string stReason)
		{
			string stMessage = string.Format(Properties.Resources.CannotNavigateOnlineHelp, stReason);
			SystemInstances.Engine.MessageService.Error(stMessage);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Walks from the chosen culture up through its parents and takes the first Online
		/// Help\&lt;name&gt; folder that exists. Example: de-AT checks Online Help\de-AT, then
		/// Online Help\de. If neither exists, Online Help\en is used without checking that it
		/// exists.
		/// </summary>
		internal static string OnlineHelpFolder
		{
			get
			{
				if (s_stOnlineHelpFolder == null)
				{
					const string ONLINE_HELP = "Online Help";

					string stBaseOnlineHelpFolder = Path.Combine(ComponentManager.Singleton.RootFolder, ONLINE_HELP);
					// Check configured culture
					System.Globalization.CultureInfo culture = OptionsHelper.OnlineHelpCulture;
					if (culture == null)
						culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
					// The loop ends at the invariant culture, which the parent chain always
					// reaches.
					while (!object.Equals(culture, System.Globalization.CultureInfo.InvariantCulture))
					{
						string stTemp = Path.Combine(stBaseOnlineHelpFolder, culture.Name);
						if (Directory.Exists(stTemp))
						{
							s_stOnlineHelpFolder = stTemp;
							break;
						}
						culture = culture.Parent;
					}

					if (s_stOnlineHelpFolder == null)
					{
						// fallback "en"
						s_stOnlineHelpFolder = Path.Combine(stBaseOnlineHelpFolder, "en");
					}
				}

				return s_stOnlineHelpFolder;
			}
		}

		internal static string OnlineHelpUrlPrefix
		{
			get
			{
				if (s_stOnlineHelpUrlPrefix == null)
				{
					// Topic URLs such as "elrevia.chm::/Index.htm" are appended to this prefix,
					// giving "ms-its:<folder>\elrevia.chm::/Index.htm".
					s_stOnlineHelpUrlPrefix = string.Format("ms-its:{0}\\", OnlineHelpFolder);
				}

				return s_stOnlineHelpUrlPrefix;
			}
		}

		/// <summary>
		/// The file name comes from the OEM value OnlineHelp/ChmName, else from the OEM product
		/// path component, else from the executable name. Example: App.exe gives App.chm inside
		/// OnlineHelpFolder.
		/// </summary>
		internal static string OnlineHelpRootChm
		{
			get
			{
				if (s_stOnlineHelpRootChm == null)
				{
					string stRootChmFileName;
					IEngine3 engine3 = SystemInstances.Engine as IEngine3;
					if (engine3 != null)
					{
						if (engine3.OEMCustomization.HasValue("OnlineHelp", "ChmName"))
						{
							stRootChmFileName = engine3.OEMCustomization.GetStringValue("OnlineHelp", "ChmName");
						}
						else
						{
							stRootChmFileName = Path.ChangeExtension(engine3.OEMCustomization.ProductPathComponent, ".chm");
						}
					}
					else
					{
						stRootChmFileName = Path.ChangeExtension(Path.GetFileNameWithoutExtension(Application.ExecutablePath), ".chm");
					}

					s_stOnlineHelpRootChm = Path.Combine(OnlineHelpFolder, stRootChmFileName);
				}

				return s_stOnlineHelpRootChm;
			}
		}

		/// <summary>
		/// Resolved inside OnlineHelpFolder when the OEM value OnlineHelp/FallbackChmName exists;
		/// otherwise empty.
		/// </summary>
		internal static string OnlineHelpFallbackRootChm
		{
			get
			{
				if (s_stOnlineHelpFallbackRootChm == null)
				{
					string chmFileName = null;
					if (SystemInstances.Engine is IEngine3 && ((IEngine3)SystemInstances.Engine).OEMCustomization.HasValue("OnlineHelp", "FallbackChmName"))
					{
						chmFileName = ((IEngine3)SystemInstances.Engine).OEMCustomization.GetStringValue("OnlineHelp", "FallbackChmName");
					}

					if (chmFileName != null)
						s_stOnlineHelpFallbackRootChm = Path.Combine(OnlineHelpFolder, chmFileName);
					else
						s_stOnlineHelpFallbackRootChm = string.Empty;
				}

				return s_stOnlineHelpFallbackRootChm;
			}
		}

		internal static string OnlineHelpExtensionFolder
		{
			get
			{
				if (s_stOnlineHelpExtensionFolder == null)
				{
					// Built as <root>\Online Help\Extensions\<active profile>, so it depends on
					// the profile and not on the culture.
					s_stOnlineHelpExtensionFolder = Path.Combine(Path.Combine(Path.Combine(ComponentManager.Singleton.RootFolder, "Online Help"), "Extensions"), ComponentManager.Singleton.ActiveProfileName);
				}

				return s_stOnlineHelpExtensionFolder;
			}
		}

		#endregion

		#region Static Functions

		/// <summary>
		/// The OEM value Frame/OnlineHelpService must be a Guid, and the component manager creates
		/// that class in place of the built-in service. A non-Guid value makes the cast throw to
		/// the caller.
		/// </summary>
		internal static IOnlineHelpService CreateOnlineHelpService()
		{
			if (SystemInstances.Engine is IEngine3 && ((IEngine3)SystemInstances.Engine).OEMCustomization.HasValue("Frame", "OnlineHelpService"))
			{
				Guid guidClassId = (Guid)(((IEngine3)SystemInstances.Engine).OEMCustomization.GetValue("Frame", "OnlineHelpService"));
				return (IOnlineHelpService)ComponentManager.Singleton.CreateInstance(guidClassId);
			}
			else
			{
				return new OnlineHelpService();
			}
		}

		/// <summary>
		/// Must be called after the culture changes, because the prefix and the help file paths are
		/// all derived from OnlineHelpFolder.
		/// </summary>
		internal static void InvalidateCachedFolders()
		{
			s_stOnlineHelpFolder = null;
			s_stOnlineHelpUrlPrefix = null;
			s_stOnlineHelpRootChm = null;
			s_stOnlineHelpFallbackRootChm = null;
			s_stOnlineHelpExtensionFolder = null;
		}

		#endregion
	}

	#endregion

	#region OnlineHelpService

	/// <summary>
	/// Each navigation method starts or reuses the viewer and then forwards the request; exceptions
	/// from the client become error messages.
	/// </summary>
	[TypeGuid("{EF0330CE-5108-4f66-BA7A-100F9D4AF87D}")]
	public class OnlineHelpService : IOnlineHelpService2
	{
		#region IOnlineHelpService Members

		public void ShowIndex()
		{
			try
			{
				RemoteOnlineHelpClient remoteOnlineHelpClient = Common.StartOnlineHelp();
				if (remoteOnlineHelpClient != null)
				{
					remoteOnlineHelpClient.ShowIndex();
				}
			}
			catch (Exception ex)
			{
				Common.CannotNavigateOnlineHelp(ex.Message);
			}
		}

		public void ShowContents()
		{
			try
			{
				RemoteOnlineHelpClient remoteOnlineHelpClient = Common.StartOnlineHelp();
				if (remoteOnlineHelpClient != null)
				{
					remoteOnlineHelpClient.ShowContents();
				}
			}
			catch (Exception ex)
			{
				Common.CannotNavigateOnlineHelp(ex.Message);
			}
		}

		public void ShowSearch()
		{
			try
			{
				RemoteOnlineHelpClient remoteOnlineHelpClient = Common.StartOnlineHelp();
				if (remoteOnlineHelpClient != null)
				{
					remoteOnlineHelpClient.ShowSearch();
				}
			}
			catch (Exception ex)
			{
				Common.CannotNavigateOnlineHelp(ex.Message);
			}
		}

		public void ShowHomepage()
		{
			try
			{
				RemoteOnlineHelpClient remoteOnlineHelpClient = Common.StartOnlineHelp();
				if (remoteOnlineHelpClient != null)
				{
					remoteOnlineHelpClient.ShowHomepage();
				}
			}
			catch (Exception ex)
			{
				Common.CannotNavigateOnlineHelp(ex.Message);
			}
		}

		public void ShowTopic(string stUrl)
		{
			try
			{
				RemoteOnlineHelpClient remoteOnlineHelpClient = Common.StartOnlineHelp();
				if (remoteOnlineHelpClient != null)
				{
					// Turns a relative topic URL into a full ms-its URL inside the current
					// culture's help folder.
					stUrl = Common.OnlineHelpUrlPrefix + stUrl;
					
					remoteOnlineHelpClient.ShowTopic(stUrl);
				}
			}
			catch (Exception ex)
			{
				Common.CannotNavigateOnlineHelp(ex.Message);
			}
		}

		public void ShowTopic2(string[] urls)
		{
			try
			{
				RemoteOnlineHelpClient remoteOnlineHelpClient = Common.StartOnlineHelp();
				if (remoteOnlineHelpClient != null)
				{
					// Prefixes every URL in the same way ShowTopic does.
					urls = Array.ConvertAll<string, string>(urls, (string stUrl) => { return Common.OnlineHelpUrlPrefix + stUrl; });

					remoteOnlineHelpClient.ShowTopic2(urls);
				}
			}
			catch (Exception ex)
			{
				Common.CannotNavigateOnlineHelp(ex.Message);
			}
		}

		/// <summary>
		/// Checks the same sources, in the same order, that ShowContextSensitiveHelp uses; the
		/// assembly default counts only when bConsiderDefault is true.
		/// </summary>
		public bool HasContextSensitiveHelp(object obj, bool bConsiderDefault)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("obj");
			}

			if (obj is IHasAssociatedOnlineHelpTopic)
			{
				if (((IHasAssociatedOnlineHelpTopic)obj).GetOnlineHelpUrl() != null)
				{
					return true;
				}

				if (((IHasAssociatedOnlineHelpTopic)obj).GetOnlineHelpKeyword() != null)
				{
					return true;
				}
			}

			object[] attributes = obj.GetType().GetCustomAttributes(typeof(AssociatedOnlineHelpTopicAttribute), true);
			{
				if (attributes != null && attributes.Length > 0)
				{
					return true;
				}
			}

			if (bConsiderDefault)
			{
				attributes = obj.GetType().Assembly.GetCustomAttributes(typeof(AssociatedOnlineHelpDefaultTopicAttribute), true);
				{
					if (attributes != null && attributes.Length > 0)
					{
						return true;
					}
				}
			}

			return false;
		}

		public void ShowContextSensitiveHelp(object obj)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("obj");
			}

			// The object's own URL takes precedence over its keyword, and both take precedence
			// over attributes.
			if (obj is IHasAssociatedOnlineHelpTopic)
			{
				string url = ((IHasAssociatedOnlineHelpTopic)obj).GetOnlineHelpUrl();
				if (url != null)
				{
					ShowTopic(url);
					return;
				}

				string keyword = ((IHasAssociatedOnlineHelpTopic)obj).GetOnlineHelpKeyword();
				if (keyword != null)
				{
					ShowIndexResult(keyword);
					return;
				}
			}

			// Inherited attributes count too. One attribute shows a single topic, while several
			// (such as the two on HelpContentsCommand) are passed together to ShowTopic2.
			object[] attributes = obj.GetType().GetCustomAttributes(typeof(AssociatedOnlineHelpTopicAttribute), true);
			if (attributes != null && attributes.Length > 0)
			{
				if (attributes.Length == 1)
				{
					ShowTopic(((AssociatedOnlineHelpTopicAttribute)attributes[0]).Url);
					return;
				}
				else
				{
					string[] urls = Array.ConvertAll<object, string>(attributes, (attr) => { return ((AssociatedOnlineHelpTopicAttribute)attr).Url; });

					ShowTopic2(urls);
					return;
				}
			}

			// Only the first assembly-level default topic is used.
			attributes = obj.GetType().Assembly.GetCustomAttributes(typeof(AssociatedOnlineHelpDefaultTopicAttribute), true);
			if (attributes != null && attributes.Length > 0)
			{
				ShowTopic(((AssociatedOnlineHelpDefaultTopicAttribute)attributes[0]).Url);
				return;
			}

			// Reached when none of the sources gives a topic; HasContextSensitiveHelp lets callers
			// check for this beforehand.
			throw new ArgumentException("The specified object does not have any Online Help associations.");
		}

		public void ShowIndexResult(string stKeyword)
		{
			try
			{
				RemoteOnlineHelpClient remoteOnlineHelpClient = Common.StartOnlineHelp();
				if (remoteOnlineHelpClient != null)
				{
					remoteOnlineHelpClient.ShowIndexResult(stKeyword);
				}
			}
			catch (Exception ex)
			{
				Common.CannotNavigateOnlineHelp(ex.Message);
			}
		}

		/// <summary>
		/// Lists the sibling folders of the current help folder and keeps those whose names the
		/// CultureInfo constructor accepts. If the folder cannot be read, the result is an empty
		/// array.
		/// </summary>
		public System.Globalization.CultureInfo[] GetAvailableCultures()
		{
			List<System.Globalization.CultureInfo> cultures = new List<System.Globalization.CultureInfo>();

			try
			{
				string[] languageFolders = Directory.GetDirectories(Path.GetDirectoryName(Common.OnlineHelpFolder));
				foreach (string folder in languageFolders)
				{
					try
					{
						string subFolder = Path.GetFileName(folder);
						System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo(subFolder);
						cultures.Add(culture);
					}
					catch { }
				}
			}
			catch { }

			return cultures.ToArray();
		}

		public System.Globalization.CultureInfo ActiveCulture
		{
			get { return OptionsHelper.OnlineHelpCulture; }
			// Setting goes through OptionsHelper, which also clears the cached paths so the next
			// request uses the new culture.
			set { OptionsHelper.OnlineHelpCulture = value; }
		}

		#endregion
	}

	#endregion

	#region OptionsHelper

	/// <summary>
	/// Stores the chosen help culture by name in a subkey under the computer-wide option root.
	/// </summary>
	internal static class OptionsHelper
	{
		#region Options

		internal static System.Globalization.CultureInfo OnlineHelpCulture
		{
			get
			{
				// An unreadable or unknown stored name yields null, and OnlineHelpFolder then
				// falls back to the thread's UI culture.
				if (OptionKey.HasValue(ONLINE_HELP_CULTURE, typeof(string)))
				{
					try
					{
						return new System.Globalization.CultureInfo((string)OptionKey[ONLINE_HELP_CULTURE]);
					}
					catch { }
				}
				return null;
			}
			set
			{
				// Null is written when no culture is chosen; clearing the caches makes every
				// derived path follow the new setting.
				OptionKey[ONLINE_HELP_CULTURE] = value != null ? value.Name : null;
				Common.InvalidateCachedFolders();
			}
		}

		#endregion

		#region Properties

		private static PELTELOR.ElreVia.Core.Options.IOptionKey OptionKey
		{
			// The subkey is fetched from the computer root again on each access.
			get { return SystemInstances.OptionStorage.GetRootKey(PELTELOR.ElreVia.Core.Options.OptionRoot.Computer).CreateSubKey(SUB_KEY); }
		}

		#endregion

		#region Constants

		private static readonly string ONLINE_HELP_CULTURE = "OnlineHelpCulture";
		private static readonly string SUB_KEY = "{56AB6211-D1F9-4e06-80C6-32352B6BE408}";

		#endregion 
	}

	#endregion
}
