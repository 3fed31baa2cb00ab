/*
 * Runs one command of a console repository tool and returns its exit code. RunRepTool prints a
 * banner and requires a --profile option. It then starts the component manager and engine under
 * that profile, maps exactly one action switch to an Action value, and calls a static worker with
 * the positional subjects. The workers manage library repositories, visual element and style
 * repositories, and device descriptions, build reduced delivery lists of libraries and devices,
 * check dependencies, and export or import element text lists. Exit codes are 0 for success, 1
 * mostly for argument or lookup errors, 255 when a worker's catch gets an exception, and other
 * small codes per action. Library work shares one lazily created ManagedLibraryMgr, while the
 * other repositories are fetched from the instance factory on each use.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Collections;
using System.Diagnostics;
using System.Text;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Licensing;

using PELTELOR.ElreVia.UserManagement;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DeviceObject.DeviceDescriptionBuilder;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.VisualElemRepository;
using PELTELOR.ElreVia.VisualElemRepository.Profiles;
using PELTELOR.ElreVia.VisualStyles;
using PELTELOR.ElreVia.TextList;

namespace PELTELOR.ElreVia.RepTool
{
	/// <summary>
	/// All members are static. RunRepTool is the internal entry point, and the private methods are
	/// reached through its action dispatch. The public nested text-list class is the one part that
	/// can also be called directly.
	/// </summary>
	internal class RepTool
	{
		/// <summary>
		/// Component id that the ManagedLibraryMgr property passes to CreateInstance; the resulting
		/// instance is created once and cached in s_managedLibraryMgr.
		/// </summary>
		private static readonly Guid GUID_MANAGEDLIBRARYMANAGER = new Guid("{2846AD45-4AB1-4511-8FB7-FA0376C588D6}");

		private static readonly Guid GUID_PROJECTINFOOBJECTTYPE =  new Guid("{085AFE48-C5D8-4ea5-AB0D-B35701FA6009}");
		/// <summary>
		/// Key of the profile version constraint that RunRepTool clears for --compileLibsRecurs and
		/// writes back in its finally block.
		/// </summary>
		private static readonly Guid GUID_SOURCECONTROL	= new Guid("{51F0CA45-BDB5-40bf-B598-E54EE8410AAB}");

		/// <summary>
		/// Used twice in DoCalculateReducedListOfLibraries: to create the library manager object,
		/// and as that object's type id when it is added to the temporary project.
		/// </summary>
		private static readonly Guid GUID_LIBMANOBJECT = new Guid("{ADB5CB65-8E1D-4a00-B70A-375EA27582F3}");

		/// <summary>
		/// Backing field of ManagedLibraryMgr; null until the first access, then reused for the
		/// rest of the run.
		/// </summary>
		private static IManagedLibraryManager s_managedLibraryMgr = null;

		/// <summary>
		/// Switch names whose use is reported to the licensing initialization. The dictionary
		/// serves only as a set, so every value is null and only ContainsKey is read. Add throws on
		/// a duplicate key, so each name may appear only once in the static constructor.
		/// </summary>
		private static Dictionary<string, object> s_LicencedPluginRequieringCommands = new Dictionary<string, object>();

		/// <summary>
		/// Fills the set before RunRepTool first reads it. All six names are visual element
		/// install, uninstall or interface actions; checkVisualElementProfile is not among them.
		/// </summary>
		static RepTool()
		{
			s_LicencedPluginRequieringCommands.Add("installVisuElements", null);
			s_LicencedPluginRequieringCommands.Add("uninstallVisuElements", null);
			s_LicencedPluginRequieringCommands.Add("installVisuElementsToExtension", null);
			s_LicencedPluginRequieringCommands.Add("uninstallVisuElementsFromExtension", null);
			s_LicencedPluginRequieringCommands.Add("createVisualElementInterface", null);
			s_LicencedPluginRequieringCommands.Add("checkVisualElementInterface", null);
		}

		/// <summary>
		/// Returns true as soon as one switch is in the licensed set, and false for an empty array.
		/// RunRepTool evaluates it before any switch is validated, so an unknown or duplicated
		/// switch still counts here.
		/// </summary>
		private static bool UsesLicencedPlugin(string[] stSwitches)
		{
			foreach(string st in stSwitches)
				if(s_LicencedPluginRequieringCommands.ContainsKey(st))
					return true;

			return false;
		}

		/// <summary>
		/// Setup runs in a fixed order. The plug-in cache is initialized first, the profile is
		/// adjusted and activated next, and then system instances are created and the engine
		/// initialized. Only after that are the action switches parsed and the worker run, because
		/// the workers use SystemInstances and the component manager singleton.
		/// </summary>
		internal static int RunRepTool()
		{
			// Set by the prompt switch; makes the finally block wait for a key press before
			// returning.
			bool bPrompt = false;
			// These three variables hold what the finally block needs to put the profile's source
			// control constraint back after --compileLibsRecurs. profile stays null for every
			// other action.
			bool bUseCompileRecursiveProfile = false;
			VersionConstraint oldSourceControlProfileConstraint = null;
			Profile profile = null;

			// The banner and the argument echo are printed before parsing, so they also appear
			// when the command line is rejected.
			System.Console.WriteLine("Repository Tool");
			System.Console.WriteLine("Copyright © 1994-2013 by Example Automation Ltd. All rights reserved.");
			System.Console.WriteLine();

			// The raw argument string is echoed so that the output shows exactly what was passed.
			string stArguments = CommandLine.CommandLineWithoutExeName;
			System.Console.WriteLine("Arguments: " + stArguments);
			System.Console.WriteLine();

			// CommandLine parses the process arguments itself; Switches, Subjects and option
			// values are read from it below.
			CommandLine cmdLine = new CommandLine();

			Action action = Action.None;

			// Parse errors and a missing profile return 1 before the try block, so neither the
			// finally cleanup nor the prompt runs for them.
			if (cmdLine.HasError)
			{
				Error(cmdLine.Error);
				return 1;
			}

			// The profile option is required for every action; without it nothing is initialized.
			string stProfileName = cmdLine.GetOptionValue("profile");
			if (stProfileName == null)
			{
				Error("No profile name specified.");
				return 1;
			}

			try
			{
				ComponentManager mgr = new ComponentManager4();

				bool profileNotFound = false;
				// The licensing reporter learns whether any switch needs a licensed plug-in. This
				// happens before the action switches are checked.
				mgr.InitializePlugInCache(null, new ConsoleLicensingInitializationReporter(UsesLicencedPlugin(cmdLine.Switches)), out profileNotFound);

				// Looks ahead for the compile action so that the profile can be saved without the
				// constraint before ActiveProfileName and CreateSystemInstances below use it.
				foreach (string stSwitch in cmdLine.Switches)
					if (stSwitch == "compileLibsRecurs")
						bUseCompileRecursiveProfile = true;

				if(bUseCompileRecursiveProfile)
				{
					// if this one is set then svn is making troubles
					profile = mgr.ProfileList.GetProfile(stProfileName);
					// The old value is kept so the finally block can write it back. If the old
					// value is null, nothing is restored there.
					oldSourceControlProfileConstraint = profile.GetVersionConstraint(GUID_SOURCECONTROL);
					// The profile is stored without the constraint for as long as the run lasts;
					// the finally block reverses this.
					profile.SetVersionConstraint(GUID_SOURCECONTROL, null);
					mgr.ProfileList.SaveProfile(stProfileName, profile);
				}

				mgr.ActiveProfileName = stProfileName;
				mgr.CreateSystemInstances(null);

				// Optional engine capabilities are probed with is-checks. An engine without
				// IEngine2 or IEngine7 just skips the message service or the ready report.
				SystemInstances.Engine.Initialize();
				if (SystemInstances.Engine is IEngine2)
					((IEngine2)SystemInstances.Engine).SetMessageService(new MessageService());

				if(SystemInstances.Engine is IEngine7)
					((IEngine7)SystemInstances.Engine).ReportConsoleReady();
				
				// Every switch other than prompt is treated as an action. A second action returns
				// 1 even if it repeats the same name, and an unknown name returns 1 through the
				// default case.
				foreach (string stSwitch in cmdLine.Switches)
				{
					// prompt may appear anywhere among the switches and never counts as the
					// action.
					if (stSwitch == "prompt")
					{
						bPrompt = true;
						continue;
					}

					if (action != Action.None)
					{
						Error("More than one action specified.");
						return 1;
					}

					// Names are matched case-sensitively, so createlibrepos, for example, reaches
					// the default case.
					switch (stSwitch)
					{
						case "createLibRepos":
							action = Action.CreateLibRepos;
							break;
						case "removeLibRepos":
							action = Action.RemoveLibRepos;
							break;
						case "destroyLibRepos":
							action = Action.DestroyLibRepos;
							break;
						case "moveLibRepos":
							action = Action.MoveLibRepos;
							break;
						case "checkLibRepos":
							action = Action.CheckLibRepos;
							break;
						case "dumpLibsAsCSV":
							action = Action.DumpLibsAsCSV;
							break;
						case "installLib":
							action = Action.InstallLib;
							break;
						case "installLibsRecurs":
							action = Action.InstallLibsRecurs;
							break;
						case "compileLib":
							action = Action.CompileLib;
							break;
						case "compileLibsRecurs":
							action = Action.CompileLibsRecurs;
							break;
						case "calculateReducedListOfLibraries":
							action = Action.CalculateReducedListOfLibraries;
							break;
						case "calculateReducedListOfDevices":
							action = Action.CalculateReducedListOfDevices;
							break;
						case "checkLibraryAndDeviceRepository":
							action = Action.CheckLibraryAndDeviceRepository;
							break;
						case "adaptLibsRecurs":
							action = Action.AdaptLibsRecurs;
							break;
						case "uninstallLib":
							action = Action.UninstallLib;
							break;
						case "createVisuElemRepos":
							action = Action.CreateVisuElemRepos;
							break;
						case "clearVisuElemRepos":
							action = Action.ClearVisuElemRepos;
							break;
						case "removeVisuElemRepos":
							action = Action.RemoveVisuElemRepos;
							break;
						case "installVisuElements":
							action = Action.InstallVisuElements;
							break;
						case "uninstallVisuElements":
							action = Action.UninstallVisuElements;
							break;
						
						case "destroyVisuElemRepos":
							action = Action.DestroyVisuElemRepos;
							break;
						case "moveVisuElemRepos":
							action = Action.MoveVisuElemRepos;
							break;
						case "checkVisualElementInterface":
							action = Action.CheckVisualElementInterface;
							break;
						case "createVisualElementInterface":
							action = Action.CreateVisualElementInterface;
							break;
						case "checkVisualElementProfile":
							action = Action.CheckVisualElementProfile;
							break;
						case "installDevice":
							action = Action.InstallDevice;
							break;
						case "importDevice":
							action = Action.ImportDevice;
							break;
						case "uninstallDevice":
							action = Action.UninstallDevice;
							break;
						case "installDevicesRecurs":
							action = Action.InstallDevicesRecurs;
							break;
						case "checkLibAttributesSvn":
							action = Action.CheckLibAttributesSvn;
							break;
						case "createVisuStylesRepos":
							action = Action.CreateVisuStylesRepos;
							break;
						case "removeVisuStylesRepos":
							action = Action.RemoveVisuStylesRepos;
							break;
						case "destroyVisuStylesRepos":
							action = Action.DestroyVisuStylesRepos;
							break;
						case "moveVisuStylesRepos":
							action = Action.MoveVisuStylesRepos;
							break;
						case "installVisuStyle":
							action = Action.InstallVisuStyle;
							break;
						case "uninstallVisuStyle":
							action = Action.UninstallVisuStyle;
							break;

						case "exportImportElementTextLists":
							action = Action.ExportImportElementTextLists;
							break;

						case "installVisuElementsToExtension":
							action = Action.InstallVisuElementsToExtension;
							break;
						
						case "uninstallVisuElementsFromExtension":
							action = Action.UninstallVisuElementsFromExtension;
							break;

						default:
							Error(String.Format("Unknown action '{0}' specified.", stSwitch));
							return 1;
					}
				}

				// Each case checks the subject count for its action, printing the error and the
				// usage text with result 1 on a mismatch, then returns the worker's result.
				switch (action)
				{
					case Action.CreateLibRepos:
						if (cmdLine.Subjects.Length != 2)
						{
							Error("--createLibRepos requires two parameters.");
							return 1;
						}

						return CreateLibRepos(cmdLine.Subjects[0], cmdLine.Subjects[1]);
					
					case Action.RemoveLibRepos:
						if (cmdLine.Subjects.Length != 1)
						{
							Error("--removeLibRepos requires one parameter.");
							return 1;
						}

						// Remove and destroy share RemoveLibRepos; the flag is false here and true
						// for --destroyLibRepos.
						return RemoveLibRepos(cmdLine.Subjects[0], false);

					case Action.DestroyLibRepos:
						if (cmdLine.Subjects.Length != 1)
						{
							Error("--destroyLibRepos requires one parameter.");
							return 1;
						}

						return RemoveLibRepos(cmdLine.Subjects[0], true);
					
					case Action.MoveLibRepos:
						if (cmdLine.Subjects.Length != 2)
						{
							Error("--moveLibRepos requires two parameters.");
							return 1;
						}

						// int.Parse accepts negative numbers, so -1 passes this check and reaches
						// MoveLibRepos. Only non-numeric or out-of-range text reaches the catch.
						int nIndex = -1;
			
						try
						{
							nIndex = int.Parse(cmdLine.Subjects[1]);
						}
						catch
						{
							Error("--moveLibRepos requires a positive integer as <index> parameter");
							return 1;
						}

						return MoveLibRepos(cmdLine.Subjects[0], nIndex);

					case Action.CheckLibRepos:
						if (cmdLine.Subjects.Length != 1)
						{
							Error("--checkLibRepos requires one parameter.");
							return 1;
						}

						return CheckLibRepos(cmdLine.Subjects[0]);

					case Action.DumpLibsAsCSV:
						// For this action and the other library actions that open projects, the
						// modification guard is attached before the parameter check. The guard
						// cancels writes to any object except project information.
						SystemInstances.ObjectMgr.ObjectModificationRequested += new ObjectCancelEventHandler(OnObjectModificationRequested);

						if (cmdLine.Subjects.Length != 2)
						{
							Error("--dumpLibsAsCSV requires two parameters.");
							return 1;
						}

						return DumpLibsAsCSV(cmdLine.Subjects[0], cmdLine.Subjects[1]);

					case Action.InstallLib:
						SystemInstances.ObjectMgr.ObjectModificationRequested += new ObjectCancelEventHandler(OnObjectModificationRequested);

						if (cmdLine.Subjects.Length != 1)
						{
							Error("--installLib requires one parameter.");
							return 1;
						}

						// The repos option may be absent. The resulting null makes
						// FindLibraryRepos pick the first non-editable repository.
						return InstallLib(cmdLine.GetOptionValue("repos"), cmdLine.Subjects[0]);

					case Action.InstallLibsRecurs:
						SystemInstances.ObjectMgr.ObjectModificationRequested += new ObjectCancelEventHandler(OnObjectModificationRequested);

						if (cmdLine.Subjects.Length != 1)
						{
							Error("--installLibsRecurs requires one parameter.");
							return 1;
						}

						// Without --kind both passes run. With it, compiled, uncompiled or all
						// select the passes, and any other value returns 1.
						bool bInstallCompiledLibraries, bInstallUncompiledLibraries;
						if(cmdLine.GetOptionValue("kind") != null)
						{
							bInstallCompiledLibraries = false;
							bInstallUncompiledLibraries = false;

							switch(cmdLine.GetOptionValue("kind"))
							{
								case "compiled":
									bInstallCompiledLibraries = true;
									break;

								case "uncompiled":
									bInstallUncompiledLibraries = true;
									break;

								case "all":
									bInstallCompiledLibraries = true;
									bInstallUncompiledLibraries = true;
									break;

								default:
									Error("--kind accepts one of 'compiled', 'uncompiled', or 'all'");
									return 1;
							}
						}
						else
						{
							bInstallCompiledLibraries = true;
							bInstallUncompiledLibraries = true;
						}

						// Uncompiled libraries are installed first. The compiled pass runs only if
						// the first pass returned 0 or was skipped. For example, --kind=all with
						// an unknown repository returns 1 after the first pass and never starts
						// the second.
						int retVal = 0;
						if(bInstallUncompiledLibraries)
							retVal = InstallLibsRecurs(cmdLine.GetOptionValue("repos"), cmdLine.Subjects[0], false);

						if(retVal == 0)
							if(bInstallCompiledLibraries)
								retVal = InstallLibsRecurs(cmdLine.GetOptionValue("repos"), cmdLine.Subjects[0], true);

						return retVal;

					case Action.CompileLib:
						SystemInstances.ObjectMgr.ObjectModificationRequested += new ObjectCancelEventHandler(OnObjectModificationRequested);

						if (cmdLine.Subjects.Length != 1)
						{
							Error("--compileLib requires one parameter.");
							return 1;
						}

						return CompileLib(cmdLine.Subjects[0]);

					case Action.CompileLibsRecurs:
						SystemInstances.ObjectMgr.ObjectModificationRequested += new ObjectCancelEventHandler(OnObjectModificationRequested);

						if (cmdLine.Subjects.Length != 1)
						{
							Error("--compileLibsRecurs requires one parameter.");
							return 1;
						}

						return CompileLibsRecurs(cmdLine.Subjects[0]);

					case Action.CalculateReducedListOfLibraries:
						// The accepted counts are 4, 5, 7, 9 and 10. The branches below fill the
						// absent trailing inputs with empty strings, which
						// DoCalculateReducedListOfLibraries treats as not given.
						if ((cmdLine.Subjects.Length != 4) && (cmdLine.Subjects.Length != 5) && (cmdLine.Subjects.Length != 7) && (cmdLine.Subjects.Length != 9) && (cmdLine.Subjects.Length != 10))
						{
							Error("--calculateReducedListOfLibraries requires four, five, seven, nine or ten parameters. The following parameters are possible: \r\n" +
								  @"- Original list of libraries file (Input)" + "\r\n" +
								  @"- Folder with all available libraries (Input)" + "\r\n" +
								  @"- Placeholder xml file (Input)" + "\r\n" +
								  @"- Configuration file of repository element resolver (Input)" + "\r\n" +
								  @"- File of reduced libraries (Outout)" + "\r\n" +
								  @"- Folder of device repository (Input)" + "\r\n" +
								  @"- File for logging dependencies (Output)" + "\r\n" +
								  @"- File of libraries profile (Input)" + "\r\n" +
								  @"- Folder of visualization profiles repository (Input)" + "\r\n" +
								  @"- File of libraries to be ignored (Input)");
							return 1;
						}

						if (cmdLine.Subjects.Length == 4)
						{
							// With four subjects the fourth one is the output file, so the
							// resolver list slot gets an empty string; from five subjects on, the
							// fourth is the resolver list and the fifth the output. For example, a
							// b c d maps to original list a, library folder b, placeholder file c
							// and output d.
							retVal = CalculateReducedListOfLibraries(cmdLine.Subjects[0], cmdLine.Subjects[1], cmdLine.Subjects[2], "", cmdLine.Subjects[3], "", "", "", "", "");
						}
						else if (cmdLine.Subjects.Length == 5)
						{
							retVal = CalculateReducedListOfLibraries(cmdLine.Subjects[0], cmdLine.Subjects[1], cmdLine.Subjects[2], cmdLine.Subjects[3], cmdLine.Subjects[4], "", "", "", "", "");
						}
						else if (cmdLine.Subjects.Length == 7)
						{
							retVal = CalculateReducedListOfLibraries(cmdLine.Subjects[0], cmdLine.Subjects[1], cmdLine.Subjects[2], cmdLine.Subjects[3], cmdLine.Subjects[4], cmdLine.Subjects[5], cmdLine.Subjects[6], "", "", "");
						}
						else if (cmdLine.Subjects.Length == 9)
						{
							retVal = CalculateReducedListOfLibraries(cmdLine.Subjects[0], cmdLine.Subjects[1], cmdLine.Subjects[2], cmdLine.Subjects[3], cmdLine.Subjects[4], cmdLine.Subjects[5], cmdLine.Subjects[6], cmdLine.Subjects[7], cmdLine.Subjects[8], "");
						}
						else
						{
							retVal = CalculateReducedListOfLibraries(cmdLine.Subjects[0], cmdLine.Subjects[1], cmdLine.Subjects[2], cmdLine.Subjects[3], cmdLine.Subjects[4], cmdLine.Subjects[5], cmdLine.Subjects[6], cmdLine.Subjects[7], cmdLine.Subjects[8], cmdLine.Subjects[9]);
						}
						return retVal;

					case Action.CalculateReducedListOfDevices:
						if ((cmdLine.Subjects.Length != 2))
						{
							Error("--calculateReducedListOfDevices requires two parameters.");
							return 1;
						}

						return CalculateReducedListOfDevices(cmdLine.Subjects[0], cmdLine.Subjects[1]);

					case Action.CheckLibraryAndDeviceRepository:
						if ((cmdLine.Subjects.Length != 1))
						{
							Error("--checkLibraryAndDeviceRepository requires one parameter.");
							return 1;
						}

						// The single subject is the path of the error list file that is written.
						return CheckLibraryAndDeviceRepository(cmdLine.Subjects[0]);

					case Action.AdaptLibsRecurs:
						SystemInstances.ObjectMgr.ObjectModificationRequested += new ObjectCancelEventHandler(OnObjectModificationRequested);

						if (cmdLine.Subjects.Length != 1)
						{
							Error("--adaptLibsRecurs requires one parameter.");
							return 1;
						}

						return AdaptLibsRecurs(cmdLine.Subjects[0]);

					case Action.UninstallLib:
						SystemInstances.ObjectMgr.ObjectModificationRequested += new ObjectCancelEventHandler(OnObjectModificationRequested);

						if (cmdLine.Subjects.Length != 1)
						{
							Error("--uninstallLib requires one parameter.");
							return 1;
						}

						// As with installLib, an omitted --repos option targets the first
						// non-editable repository.
						return UninstallLib(cmdLine.GetOptionValue("repos"), cmdLine.Subjects[0]);

					case Action.None:
						Error("No action specified.");
						return 1;
					
					case Action.CreateVisuElemRepos:
						if (cmdLine.Subjects.Length != 2)
						{
							Error("--createVisuElemRepos requires two parameters.");
							return 1;
						}

						// A missing or empty --internal option keeps false. bool.Parse accepts
						// true or false in any letter case and throws otherwise, which the catch
						// turns into result 1.
						bool bInternal = false;
						try
						{
							string stInternal = cmdLine.GetOptionValue("internal");

							if ((stInternal != null) && ( stInternal.Length > 0))
								bInternal = bool.Parse(stInternal);
							//else use the default 
						}
						catch
						{
							Error("--the parameter <internal> must be a boolean value (true/false)");
							return 1;
						}

						return CreateVisuElemRepos(cmdLine.Subjects[0], cmdLine.Subjects[1],bInternal);

					case Action.ClearVisuElemRepos:
						if (cmdLine.Subjects.Length != 2)
						{
							Error("--clearVisuElemRepos requires two parameters.");
							return 1;
						}

						// The second subject names the visual profile whose installed elements are
						// all removed.
						return ClearVisuElemRepos(cmdLine.Subjects[0], cmdLine.Subjects[1]);

					case Action.RemoveVisuElemRepos:
					{
						if (cmdLine.Subjects.Length != 1)
						{
							Error("--removeVisuElemRepos requires one parameter.");
							return 1;
						}

						return RemoveVisuElemRepos(cmdLine.Subjects[0], false);
					}
					case Action.DestroyVisuElemRepos:
					{
						if (cmdLine.Subjects.Length != 1)
						{
							Error("--destroyVisuElemRepos requires one parameter.");
							return 1;
						}

						return RemoveVisuElemRepos(cmdLine.Subjects[0], true);
					}
					case Action.MoveVisuElemRepos:
						if (cmdLine.Subjects.Length != 2)
						{
							Error("--moveVisuElemRepos requires two parameters.");
							return 1;
						}

						int iIndex = -1;
			
						try
						{
							iIndex = int.Parse(cmdLine.Subjects[1]);
						}
						catch
						{
							Error("--moveVisuElemRepos requires a positive integer as <index> parameter");
							return 1;
						}

						return MoveVisuElemRepos(cmdLine.Subjects[0], iIndex);

					case Action.InstallVisuElements:
						if (cmdLine.Subjects.Length != 5)
						{
							Error("--installVisuElements requires five parameters.");
							return 1;
						}
						string[] elems;

						// The fifth subject is a comma-separated element list; SplitVisuElements
						// trims each name.
						SplitVisuElements(cmdLine.Subjects[4], out elems);

						string stMainLibName = cmdLine.Subjects[2];

						// The word none, in any letter case, is turned into a null main library
						// for InstallVisuElements.
						if (stMainLibName.Equals("none",StringComparison.OrdinalIgnoreCase))
							stMainLibName = null;

						return InstallVisuElements(cmdLine.Subjects[0], cmdLine.Subjects[1],stMainLibName , cmdLine.Subjects[3], elems);

					case Action.UninstallVisuElements:
						if (cmdLine.Subjects.Length != 4)
						{
							Error("--uninstallVisuElements requires four parameters.");
							return 1;
						}
						string[] elemsToBeUninstalled;

						SplitVisuElements(cmdLine.Subjects[3], out elemsToBeUninstalled);

						// The subjects are repository, library display name, profile and the
						// comma-separated element list.
						return UninstallVisuElements(cmdLine.Subjects[0], cmdLine.Subjects[1], cmdLine.Subjects[2], elemsToBeUninstalled);

					case Action.CheckVisualElementInterface:
						if (cmdLine.Subjects.Length != 3)
						{
							Error("--checkVisualElementInterface requires three parameters.");
							return 1;
						}

						return CheckVisualElementInterface(cmdLine.Subjects[0], cmdLine.Subjects[1], cmdLine.Subjects[2]);

					case Action.CreateVisualElementInterface:
						if (cmdLine.Subjects.Length != 3)
						{
							Error("--createVisualElementInterface requires three parameters.");
							return 1;
						}

						return CreateVisualElementInterface(cmdLine.Subjects[0], cmdLine.Subjects[1], cmdLine.Subjects[2]);

					case Action.CheckVisualElementProfile:
						if (cmdLine.Subjects.Length != 3)
						{
							Error("--checkVisualElementProfile requires three parameters");
							return 1;
						}
						bool treatWarningsAsError;

						// TryParse accepts only true or false in any letter case. Text such as yes
						// or 1 returns 1 here.
						if (!bool.TryParse(cmdLine.Subjects[2], out treatWarningsAsError))
						{
							Error("--checkVisualElementProfile: The third argument must be a boolean value");
							return 1;
						}
						return CheckVisualElementProfile(cmdLine.Subjects[0], cmdLine.Subjects[1], treatWarningsAsError);

					case Action.InstallDevice:
						if (cmdLine.Subjects.Length < 1)
						{
							Error("--installDevice requires at least one file to install");
							return 1;
						}
						// Every subject is a device file; InstallDevices imports them into the
						// first device repository source.
						return InstallDevices(cmdLine.Subjects);

					case Action.ImportDevice: 
						if (cmdLine.Subjects.Length < 1)
						{
							Error("--importDevice requires at least one file to install");
							return 1;
						}
						string stDevDescConvId = cmdLine.GetOptionValue("converter");
						if (stDevDescConvId == null)
						{
							Error("--importDevice requires option --converter");
							return 1;
						}
						// The Guid constructor throws on malformed text, such as a wrong digit
						// count, and the catch reports it with result 1.
						Guid deviceDescriptionConverterFactoryGuid;
						try
						{
							deviceDescriptionConverterFactoryGuid = new Guid(stDevDescConvId);

						}
						catch(Exception )
						{
							Error("Illegal --converter specification");
							return 1;
						}
						// The whole command line is passed on, so the importer can read the
						// --parameters option together with all subjects.
						return ImportDevices(cmdLine, deviceDescriptionConverterFactoryGuid);

					case Action.UninstallDevice:
						if (cmdLine.Subjects.Length != 3)
						{
							Error("--uninstallDevice requires arguments <type> <id> <version>");
							return 1;
						}
						// Type, id and version identify the device; the type text must parse as an
						// int inside UninstallDevice.
						return UninstallDevice(cmdLine.Subjects[0], cmdLine.Subjects[1], cmdLine.Subjects[2]);

					case Action.InstallDevicesRecurs:
						if (cmdLine.Subjects.Length != 1)
						{
							Error("--installDevicesRecurs requires one argument <folder>");
							return 1;
						}
						return InstallDevicesRecurs(cmdLine.Subjects[0]);

					// Two subjects mean folder and output file; three add a reduced list file in
					// the middle. The two-subject form passes an empty list path, which
					// File.Exists reports as absent, so no reduction is applied.
					case Action.CheckLibAttributesSvn:
						if(cmdLine.Subjects.Length < 2 || cmdLine.Subjects.Length > 3) 
						{
							Error("--checkLibAttributesSvn requires two <folder>, <outputfile> or three arguments <folder>, <ReducedListOfLibs>, <outputfile>");
							return 1;
						}
						if(cmdLine.Subjects.Length == 2)
						{
							return CheckLibAttributesSvn(cmdLine.Subjects[0], "", cmdLine.Subjects[1]);
						}
						else
						{
							return CheckLibAttributesSvn(cmdLine.Subjects[0], cmdLine.Subjects[1], cmdLine.Subjects[2]);
						}
						
					case Action.CreateVisuStylesRepos:
						if (cmdLine.Subjects.Length != 2)
						{
							Error("--createVisuStylesRepos requires two parameters.");
							return 1;
						}

						bool bInternalRepos = false;
						try
						{
							string stInternal = cmdLine.GetOptionValue("internal");

							if ((stInternal != null) && ( stInternal.Length > 0))
								bInternalRepos = bool.Parse(stInternal);
							//else use the default 
						}
						catch
						{
							Error("--the parameter <internal> must be a boolean value (true/false)");
							return 1;
						}

						return CreateVisuStylesRepos(cmdLine.Subjects[0], cmdLine.Subjects[1],bInternalRepos);

					case Action.RemoveVisuStylesRepos:
					{
						if (cmdLine.Subjects.Length != 1)
						{
							Error("--removeVisuStylesRepos requires one parameter.");
							return 1;
						}

						return RemoveVisuStylesRepos(cmdLine.Subjects[0], false);
					}
					case Action.DestroyVisuStylesRepos:
					{
						if (cmdLine.Subjects.Length != 1)
						{
							Error("--destroyVisuStylesRepos requires one parameter.");
							return 1;
						}

						return RemoveVisuStylesRepos(cmdLine.Subjects[0], true);
					}
					case Action.MoveVisuStylesRepos:
						if (cmdLine.Subjects.Length != 2)
						{
							Error("--moveVisuStylesRepos requires two parameters.");
							return 1;
						}

						int index = -1;
			
						try
						{
							// Parsing as uint rejects negative text, and the checked cast then
							// rejects values above int.MaxValue. For example, 3000000000 parses as
							// uint but throws OverflowException at the cast. Both cases end in
							// result 1.
							index = checked((int)uint.Parse(cmdLine.Subjects[1]));
						}
						catch
						{
							Error("--moveVisuStylesRepos requires a positive integer as <index> parameter");
							return 1;
						}

						return MoveVisuStylesRepos(cmdLine.Subjects[0], index);

					case Action.InstallVisuStyle:
						if (cmdLine.Subjects.Length != 2)
						{
							Error("--installVisuStyle requires two parameters.");
							return 1;
						}

						return InstallVisuStyle(cmdLine.Subjects[0], cmdLine.Subjects[1]);

					case Action.UninstallVisuStyle:
						if (cmdLine.Subjects.Length != 2)
						{
							Error("--uninstallVisuStyle requires two parameters.");
							return 1;
						}

						return UninstallVisuStyle(cmdLine.Subjects[0], cmdLine.Subjects[1]);

					case Action.ExportImportElementTextLists:
						if (cmdLine.Subjects.Length != 2)
						{
							Error("--exportImportElementTextLists requires two parameters.");
							return 1;
						}

						// Only the exact lowercase word export exports. Any other second subject,
						// including Export, runs the import.
						if(cmdLine.Subjects[1].Equals("export"))
							return VisualElementTextListExportImportUtilities.ExportElementTextLists(cmdLine.Subjects[0]);

						return VisualElementTextListExportImportUtilities.ImportElementTextLists(cmdLine.Subjects[0]);

					case Action.InstallVisuElementsToExtension:
						if(cmdLine.Subjects.Length != 7)
						{
							Error("--installVisuElementsToExtension requires seven parameters.");
							return 1;
						}

						string[] stShortNames;
						SplitVisuElements(cmdLine.Subjects[6], out stShortNames);

						// The subjects are repository, library, link profile, company, version and
						// extension name, followed by the element list.
						return InstallVisuElementsToExtension(cmdLine.Subjects[0], cmdLine.Subjects[1], cmdLine.Subjects[2], cmdLine.Subjects[3], cmdLine.Subjects[4], cmdLine.Subjects[5], stShortNames);

					case Action.UninstallVisuElementsFromExtension:
						if(cmdLine.Subjects.Length != 7)
						{
							Error("--uninstallVisuElementsFromExtension requires seven parameters.");
							return 1;
						}

						string[] elementsToUninstall;
						SplitVisuElements(cmdLine.Subjects[6], out elementsToUninstall);

						return UninstallVisuElementsFromExtension(cmdLine.Subjects[0], cmdLine.Subjects[1], cmdLine.Subjects[2], cmdLine.Subjects[3], cmdLine.Subjects[4], cmdLine.Subjects[5], elementsToUninstall);

					default:
						Error(String.Format("Unknown action '{0}' specified.", action.ToString()));
						return 1;
				}
			}
			catch(System.Exception e)
			{
				// An exception that no worker catches prints only its message and gives 255.
				System.Console.WriteLine(e.Message);
				return 255;
			}
			finally
			{
				try
				{
					// The constraint is written back only when it was cleared at startup and had a
					// non-null old value, and the profile is saved again afterwards.
					if(bUseCompileRecursiveProfile && profile != null && oldSourceControlProfileConstraint != null)
					{
						profile.SetVersionConstraint(GUID_SOURCECONTROL, oldSourceControlProfileConstraint);
						ComponentManager.Singleton.ProfileList.SaveProfile(stProfileName, profile);
					}
			
					// Shutdown runs for every action that got past the profile check. Any
					// exception here or in the restore is swallowed, so it cannot replace the
					// result that was already returned.
					if (SystemInstances.Engine != null)
						SystemInstances.Engine.Shutdown();
				}
				catch
				{
					// Ignore errors during cleanup
				}
				// The prompt wait sits outside the inner try, so it still runs when cleanup fails.
				if (bPrompt)
				{
					Console.WriteLine("Press any key to exit...");
					Console.ReadKey(true);
				}
			}
		}
		
		/// <summary>
		/// The style is named by its display name. An unknown repository gives result 2; other
		/// failures propagate to RunRepTool's catch, because these style helpers have no try block.
		/// </summary>
		private static int UninstallVisuStyle(string stReposName, string stStyleDisplayName)
		{
			VisualStyles.IRepositorySource reposSource = FindVisualStylesRepositorySource(stReposName);

			if(reposSource != null)
			{
				VisualStylesRepository.UninstallVisualizationStyle(reposSource, stStyleDisplayName);
				return 0;
			}

			System.Console.WriteLine("The specified repository has not been found");
			
			return 2;
		}
		
		/// <summary>
		/// Same repository lookup as UninstallVisuStyle; the file path is passed on unchanged, and
		/// errors from the install reach RunRepTool as 255.
		/// </summary>
		private static int InstallVisuStyle(string stReposName, string stFilePath)
		{
			VisualStyles.IRepositorySource reposSource = FindVisualStylesRepositorySource(stReposName);

			if(reposSource != null)
			{
				VisualStylesRepository.InstallVisualizationStyle(reposSource, stFilePath);
				return 0;
			}
			System.Console.WriteLine("The specified repository has not been found");

			return 2;
		}

		/// <summary>
		/// RunRepTool has already limited the index to the range 0 to int.MaxValue; any index past
		/// the end of the list is left to MoveRepositorySource.
		/// </summary>
		private static int MoveVisuStylesRepos(string stName, int nIndex)
		{
			VisualStyles.IRepositorySource reposSource = FindVisualStylesRepositorySource(stName);

			if(reposSource != null)
			{
				VisualStylesRepository.Sources.MoveRepositorySource(reposSource, nIndex);
				return 0;
			}

			System.Console.WriteLine("The specified repository has not been found");
			
			return 2;
		}
		
		/// <summary>
		/// bDestroy is false for --removeVisuStylesRepos and true for --destroyVisuStylesRepos.
		/// Both give 2 when the name is unknown.
		/// </summary>
		private static int RemoveVisuStylesRepos(string stName, bool bDestroy)
		{
			VisualStyles.IRepositorySource reposSource = FindVisualStylesRepositorySource(stName);

			if(reposSource != null)
			{
				VisualStylesRepository.Sources.RemoveRepositorySource(reposSource, bDestroy);
				return 0;
			}

			System.Console.WriteLine("The specified repository has not been found");
			
			return 2;
		}


		/// <summary>
		/// Matches by exact, case-sensitive name and returns the first hit in source order, or null
		/// when nothing matches.
		/// </summary>
		private static VisualStyles.IRepositorySource FindVisualStylesRepositorySource(string stName)
		{
			foreach(VisualStyles.IRepositorySource repos in VisualStylesRepository.Sources)
				if(repos.Name == stName)
					return repos;

			return null;
		}
	
		/// <summary>
		/// Creates a visualization styles repository
		/// </summary>
		/// <param name="stReposName">The name of the repository</param>
		/// <param name="stRootFolder">The root folder of the repository</param>
		/// <param name="bInternal">true if the repository is internal else false</param>
		/// <returns>error code</returns>
		private static int CreateVisuStylesRepos(string stReposName, string stRootFolder, bool bInternal)
		{
			// There is no existence check and no try block, so an exception from
			// AddRepositorySource reaches RunRepTool's catch and gives 255.
			VisualStylesRepository.Sources.AddRepositorySource(stReposName, stRootFolder, bInternal);
			return 0;
		}

		/// <summary>
		/// Writes a report of libraries marked qualified_only and of libraries that reference them.
		/// It checks the folder and deletes any old output, calls Subversion.Update on the folder,
		/// and collects .library files, optionally narrowed by a reduced list. It then opens each
		/// library to read title, version, company, the language model attribute and the library
		/// references, and writes three report sections.
		/// </summary>
		private static int CheckLibAttributesSvn(string stLibraryRootFolder, string stReducedListOfLibraries, string stOutputFile)
		{
			bool bReduceLibraries = false;
			if(!Directory.Exists(stLibraryRootFolder))
			{
				Console.WriteLine("Error: Library root folder does not exist.");
				return 1;
			}
			if(File.Exists(stReducedListOfLibraries))
			{
				bReduceLibraries = true;
			}

			try
			{
				// An existing output file is deleted up front. Missing write permission shows up
				// as UnauthorizedAccessException and ends with result 1 before any library is
				// opened; other IO exceptions are not caught here.
				if (File.Exists(stOutputFile))
				{
					File.Delete(stOutputFile);
				}
			}
			catch (UnauthorizedAccessException)
			{
				Console.WriteLine("Error: No write access to file " + stOutputFile);
				return 1;
			}
			

			Subversion.Update(stLibraryRootFolder,"");
			
			List<string> foundLibs = new List<string>();
			Dictionary<string, string[]> qualifiedLibs = new Dictionary<string, string[]>();
			Dictionary<string, string[]> allLibsWithRefs = new Dictionary<string, string[]>();
			List<string> ignoredLibs = new List<string>();

			foundLibs.AddRange(Directory.GetFiles(stLibraryRootFolder, "*.library", SearchOption.AllDirectories));
			// Walks backwards so that RemoveAt(i) only shifts entries already visited. A trunk
			// path is dropped when another found path ends with the same text that follows
			// \trunk\. For example, R\trunk\Foo\Foo.library goes when R\tags\1.0\Foo\Foo.library
			// exists, because both end in Foo\Foo.library.
			for(int i = foundLibs.Count - 1; i >= 0; i--)
			{
				// ignore all versions in a trunk folder if there is contained 
				// in this folder also e.g. 'tags\BlackForest-2.3'
				string stFolderPattern = "\\trunk\\";
				if(foundLibs[i].Contains(stFolderPattern) )
				{
					//cut path for compare
					string stLib = foundLibs[i];
					stLib = stLib.Substring(stLib.IndexOf(stFolderPattern) + stFolderPattern.Length);
					foreach(string stFoundLib in foundLibs)
					{
						if(stFoundLib.EndsWith(stLib) & !stFoundLib.Equals(foundLibs[i]))
						{
							// The break is required: the foreach enumerates foundLibs itself, and
							// moving on after RemoveAt would make the enumerator throw
							// InvalidOperationException.
							foundLibs.RemoveAt(i);
							break;
						}
					}
				}
			}

			if(bReduceLibraries)
			{
				List<string> reducedLibs = new List<string>();
				// Lines starting with an apostrophe are comments and blank lines are skipped.
				// Slashes become backslashes so that entries compare against the paths returned by
				// GetFiles.
				using (StreamReader sr = File.OpenText(stReducedListOfLibraries))
				{
					string stLine = "";
					while(!sr.EndOfStream)
					{
						stLine = sr.ReadLine().Trim();
						if(!stLine.StartsWith("'") & !string.IsNullOrEmpty(stLine))
						{
							stLine = stLine.Replace("/", "\\");
							reducedLibs.Add(stLine);
						}
					}
				}

				List<string> targetLibs = new List<string>();
				// Each reduced entry is matched as a substring, so every found path that contains
				// it is kept and one entry can select several files. An entry that matches no path
				// goes to the ignored list. Found paths that no entry matches are dropped when
				// foundLibs is replaced.
				while(reducedLibs.Count > 0)
				{
					bool bFound = false;
					foreach(string stFoundLib in foundLibs)
					{
						if(stFoundLib.Contains(reducedLibs[0]))
						{
							targetLibs.Add(stFoundLib);
							bFound = true;
						}
					}
					if(!bFound)
					{
						ignoredLibs.Add(reducedLibs[0]);
					}
					reducedLibs.RemoveAt(0);
				}
				foundLibs = targetLibs;
			}

			foreach (string stLibPath in foundLibs)
			{
				string stTitle;
				string stCompany;
				string[] stReferences;
				IVersion version;
				// All per-library values are reset inside the try, so a failure in one file cannot
				// carry values over to the next. An exception prints in full, and the project is
				// closed in finally.
				IProject pro = null;

                bool bUseAsLanguageModel = false;
                try
                {
                    version = null;
                    stTitle = "";
                    stCompany = "";
                    stReferences = new string[0];
                    bUseAsLanguageModel = false;

                    pro = SystemInstances.Engine.Projects.OpenProject(stLibPath);
					Debug.Assert(pro != null);
					Guid[] guids = SystemInstances.ObjectMgr.GetAllObjects(pro.Handle);
					Debug.Assert(guids != null);
					foreach (Guid guid in guids)
					{
						IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(pro.Handle, guid);
						Debug.Assert(stub != null);
						// The project information object supplies version, title, company and the
						// LanguageModelAttribute key. The top-level library manager object
						// supplies the references.
						if (typeof(IProjectInfoObject).IsAssignableFrom(stub.ObjectType))
						{
							IMetaObject proInfo = SystemInstances.ObjectMgr.GetObjectToRead(pro.Handle, guid);
							Debug.Assert(proInfo != null);
							IProjectInfoObject iproInfo = proInfo.Object as IProjectInfoObject;
							if (iproInfo != null)
							{
								object objectVersion = iproInfo.GetValue("Version");
								
								if (objectVersion != null && objectVersion is IVersion)
								{
									version = (IVersion) objectVersion;		
									
									if (!stLibPath.Contains(version.ToString()))
									{
										string stFolderName = stLibPath.Substring(0, stLibPath.LastIndexOf("\\") );
										stFolderName = stFolderName.Substring(stFolderName.LastIndexOf("\\") + 1);
										version.FromString(stFolderName);
									}
								}
								
								object title = iproInfo.GetValue("Title");
								if (title != null && title is string)
								{
									stTitle = (string) title;
								}

								object comapny = iproInfo.GetValue("Company");
                                
                                if (comapny != null && comapny is string)
								{
									stCompany = (string) comapny;
								}
							
								foreach (string key in iproInfo.Keys)
								{
									switch(key)
									{
										case("LanguageModelAttribute"):
											// Only the exact value qualified_only marks the
											// library as a qualified language model.
											if(iproInfo.GetValue(key).ToString().Equals("qualified_only"))
											{
												bUseAsLanguageModel = true;
											}
											break;
									}
								}
							}
						}
						else if (typeof(ILibManObject).IsAssignableFrom(stub.ObjectType))
						{
							// Only a library manager at the top level of the project, one with no
							// parent object, is read for references.
							if(stub.ParentObjectGuid == Guid.Empty)
							{
								IMetaObject libMgrObject = SystemInstances.ObjectMgr.GetObjectToRead(pro.Handle, guid);
								Debug.Assert(libMgrObject != null);
								ILibManObject libMgr = libMgrObject.Object as ILibManObject;
								if (libMgr != null)
								{
									ArrayList libRefs = new ArrayList();
									ILibManItem[] items = libMgr.GetAllLibraries(false);
									Debug.Assert(items != null);
									foreach (ILibManItem item in items)
									{
										String reference = "";
										// Placeholder references, through their default
										// resolution, and wildcard names are cut to the text
										// before the first comma, so "Util, * (Vendor)" becomes
										// Util. Other names are kept whole after trimming. A text
										// without a comma makes Substring throw, and the catch
										// then drops this library's entry.
										if (typeof(IPlaceholderLibManItem).IsAssignableFrom(item.GetType()))
										{
											IPlaceholderLibManItem placeholder = (IPlaceholderLibManItem) item;
											reference = placeholder.DefaultResolution.Substring(0,placeholder.DefaultResolution.IndexOf(","));	
										}
										else if(item.Name.Contains("*"))
										{
											reference = item.Name.Substring(0,item.Name.IndexOf(","));
										}
										else
										{
											reference = item.Name.Trim();
										}
										libRefs.Add(reference);
									}
									
									stReferences = new string[libRefs.Count];
									libRefs.CopyTo(stReferences);
								}
							}
						}
					} 
					
					StringBuilder sb = new StringBuilder();
					sb.Append(stTitle);
					sb.Append(", ");
					sb.Append(version.ToString());
					sb.Append(" (");
					sb.Append(stCompany);
					sb.Append(")");
					
					// qualifiedLibs maps each title to all distinct display names found for it, so
					// two versions of one qualified library both appear in the first report
					// section.
					if(bUseAsLanguageModel == true)
					{
						if(qualifiedLibs.ContainsKey(stTitle))
						{
							ArrayList newRef = new ArrayList();
							bool bAlreadyExists = false;
							newRef.AddRange(qualifiedLibs[stTitle]);
							foreach(string name in newRef)
							{
								if(name.Equals(sb.ToString()))
								{
									bAlreadyExists = true;
									break;
								}

							}
							if(!bAlreadyExists)
							{
								newRef.Add(sb.ToString());
								string[] stDisplayNames = new string[newRef.Count];
								newRef.CopyTo(stDisplayNames);
								qualifiedLibs[stTitle] = stDisplayNames;
							}
	
						}
						else
						{
							string[] stDisplayNames = new string[1];
							stDisplayNames[0] = sb.ToString();
							qualifiedLibs.Add(stTitle, stDisplayNames);
						}
					}
					// A second file with an already seen display name is not recorded again; its
					// path goes to the ignored section instead.
					if(allLibsWithRefs.ContainsKey(sb.ToString()))
					{
						ignoredLibs.Add(stLibPath);
					}
					else
					{
						allLibsWithRefs.Add(sb.ToString(), stReferences);
					}
					
                }
                catch(Exception e)
                {
                   Console.WriteLine(e.ToString());
                }
                finally
                {
                    if(pro != null)
                    {
                        pro.Close();
                    }
                }
				

			}
			
			// File.CreateText creates the report anew; the header uses the local date and time.
			using (StreamWriter sw = File.CreateText(stOutputFile))
			{
				sw.Write("Library attribute check ");
				sw.Write(DateTime.Now.ToLongDateString());
				sw.Write(" ");
				sw.Write(DateTime.Now.ToLongTimeString());
				sw.WriteLine();
				sw.WriteLine("---------------------------------------------------");
				sw.WriteLine();
				sw.WriteLine("The follow libraries have the attribute qualified_only:");
				foreach(string key in qualifiedLibs.Keys)
				{
					foreach(string values in qualifiedLibs[key])
					{
						sw.WriteLine(values);
					}
				}
				sw.WriteLine();
				sw.WriteLine("---------------------------------------------------");
				sw.WriteLine("---------------------------------------------------");
				sw.WriteLine();
				sw.WriteLine("The following libraries are referencing libraries with the attribute qualified_only:");
				sw.WriteLine();
				
				// A reference counts only when it equals a title key exactly, which the
				// placeholder and wildcard references cut to their title above can do. A library's
				// header line is written just before its first such reference.
				foreach(string key in allLibsWithRefs.Keys)
				{
					Boolean headerWritten = false;
					foreach(string values in allLibsWithRefs[key])
					{
						
						if(qualifiedLibs.ContainsKey(values))
						{
							if(headerWritten == false)
							{
								sw.Write(key);
								sw.Write(" references:");
								sw.WriteLine();
								headerWritten = true;
							}
							sw.Write("      >>> The library \"");
							sw.Write(values);
							sw.Write("\"");
							sw.WriteLine();
						}
					}
					if(headerWritten == true)
					{
						sw.WriteLine();
					}
				}
				sw.WriteLine("---------------------------------------------------");
				sw.WriteLine("---------------------------------------------------");
				sw.WriteLine();
				sw.WriteLine("The following libraries are ignored:");
				sw.WriteLine();
				// The ignored entries are reduced-list entries that matched no file and library
				// paths whose display name had already been recorded.
				foreach(string stLine in ignoredLibs)
				{
					sw.WriteLine(stLine);
				}
				sw.WriteLine();
			}
			// Returns 0 once the report is written, even when some libraries failed to open; those
			// failures appear only on the console.
			return 0;
		}

		/// <summary>
		/// Attached by RunRepTool for the library actions. Requests on project information objects
		/// pass untouched; for every other object the request is cancelled with an
		/// ApplicationException that carries the object's full name.
		/// </summary>
		private static void OnObjectModificationRequested(object sender, ObjectCancelEventArgs e)
		{
			IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
			Debug.Assert(stub != null);

			if (!typeof(IProjectInfoObject).IsAssignableFrom(stub.ObjectType))
			{
				// Creating a new object, modifying an existing object
				// or removing it isn't allowed.

				e.Cancel(new ApplicationException(String.Format("Denied write access to object '{0}'", SystemInstances.ObjectMgr.GetFullName(e.ProjectHandle, e.ObjectGuid))));
			}
		}

		/// <summary>
		/// Prints the help text. It is reached only through Error, so the text follows every
		/// reported argument or lookup error.
		/// </summary>
		private static void Usage()
		{
			System.Console.WriteLine("Usage: RepTool --profile=[profile] [action]");
			System.Console.WriteLine();
			System.Console.WriteLine("where [action] is one of:");
			
			System.Console.WriteLine("   --createLibRepos <rootpath> <name>");
			System.Console.WriteLine("                    Create a new library repos");

			System.Console.WriteLine("   --removeLibRepos <rootpath>");
			System.Console.WriteLine("                    Remove the specified library repos, but keep its contents");

			System.Console.WriteLine("   --removeLibRepos <name>");
			System.Console.WriteLine("                    Remove the specified library repos, but keep its contents");
			
			System.Console.WriteLine("   --destroyLibRepos <rootpath>");
			System.Console.WriteLine("                    Remove the specified library repos and delete its contents");
			
			System.Console.WriteLine("   --destroyLibRepos <name>");
			System.Console.WriteLine("                    Remove the specified library repos and delete its contents");
			
			System.Console.WriteLine("   --moveLibRepos --repos=<rootpath> <index>");
			System.Console.WriteLine("                    Move the specified library repos to another index");
			
			System.Console.WriteLine("   --moveLibRepos --repos=<name> <index>");
			System.Console.WriteLine("                    Move the specified library repos to another index");

			System.Console.WriteLine("   --installLib <libpath>");
			System.Console.WriteLine("                    Install library to the system repos");

			System.Console.WriteLine("   --installLib --repos=<rootpath> <libpath>");
			System.Console.WriteLine("                    Install library to the specified repos");

			System.Console.WriteLine("   --installLib --repos=<name> <libpath>");
			System.Console.WriteLine("                    Install library to the specified repos");

			System.Console.WriteLine("   --installLibsRecurs <folderpath>");
			System.Console.WriteLine("                    Install all libraries in a folder to the system repos");

			System.Console.WriteLine("   --installLibsRecurs --repos=<rootpath> <libpath>");
			System.Console.WriteLine("                    Install all libraries in a folder to the specified repos");

			System.Console.WriteLine("   --installLibsRecurs --repos=<name> <libpath>");
			System.Console.WriteLine("                    Install all libraries in a folder to the specified repos");

			System.Console.WriteLine("   --compileLib <libpath>");
			System.Console.WriteLine("                    Compiles the specified library into a .compiled-library");

			System.Console.WriteLine("   --compileLibsRecurs <folderpath>");
			System.Console.WriteLine("                    Compiles all libraries in a folder into .compiled-library's");

			System.Console.WriteLine("   --uninstallLib <libname>");
			System.Console.WriteLine("                    Uninstall library from the system repos");

			System.Console.WriteLine("   --uninstallLib --repos=<rootpath> <libname>");
			System.Console.WriteLine("                    Uninstall library from the specified repos");

			System.Console.WriteLine("   --uninstallLib --repos=<name> <libname>");
			System.Console.WriteLine("                    Uninstall library from the specified repos");
			
			System.Console.WriteLine("   --createVisuElemRepos <reposname> <rootfolder>");
			System.Console.WriteLine("                    Create a repository for visuelements at the specified rootfolder.");
			
			System.Console.WriteLine("   --createVisuElemRepos --internal=<boolvalue> <reposname> <rootfolder>");
			System.Console.WriteLine("\t\t\t\t\t   Create a repository for visuelements at the specified rootfolder.");
			
			System.Console.WriteLine("   --clearVisuElemRepos <reposname> <visuprofilename>");
			System.Console.WriteLine("                    Remove all installed elements from the specified profile in the specified repos");
			
			System.Console.WriteLine("   --removeVisuElemRepos <reposname>");
			System.Console.WriteLine("                    Remove a repository for visual elements");

			System.Console.WriteLine("   --destroyVisuElemRepos <reposname>");
			System.Console.WriteLine("                    Remove a repository for visual elements");
			
			System.Console.WriteLine("   --moveVisuElemRepos <reposname> <index>");
			System.Console.WriteLine("                    Move the specified visualelement repos to another index");
			
			System.Console.WriteLine("   --installVisuElements <reposname> <libname> <mainlibname> <visuprofilename> <element_1,...,element_n>");
			System.Console.WriteLine("                    Install the specified elements (comma separated list) from the specified library to the specified profile (will be created if not yet existing) in the specified repository.");
			System.Console.WriteLine("                    The <mainlibname> must be passed to be able to resolve the placeholders within the element libraries correctly. Normally, this is the library VisuElems in its according version.");
			System.Console.WriteLine("                    If you want to install elements that do not use placeholders, you can pass \"none\" to omit this parameter");
			System.Console.WriteLine("                    The libraries (<libname> <mainlibname>) must be specified with its displayname consisting of (Title, Vendor, Version).");
			
			System.Console.WriteLine("   --uninstallVisuElements <reposname> <libname> <visuprofilename> <element_1,...,element_n>");
			System.Console.WriteLine("                    Uninstall the specified elements (comma separated list) from the specified library from the specified profile in the specified repository. The library must be specified with its displayname consisting of (Title, Vendor, Version)");

			System.Console.WriteLine("   --installDevice <deviceName> [<deviceName_2>...<deviceName_n>]");
			System.Console.WriteLine("                    Install the specified devdesc files");

			System.Console.WriteLine("   --importDevice --converter=<guid> [--parameters=\"key1=vallue1;...keyn=valluen;\"] <deviceName> [<deviceName_2>...<deviceName_n>]");
			System.Console.WriteLine("                    Import the specified device description files using the specified converter");
			System.Console.WriteLine("                    Currently supported:");
		    System.Console.WriteLine("                    EthernetIP  {a9889815-3b0a-4024-9177-73e55bbd6fd7}");
            System.Console.WriteLine("                    GSD         {bc118cc4-7273-4ba0-ad4c-07eb2b94f315}");
            System.Console.WriteLine("                    Sercos3     {cdde0374-9efd-401e-93c8-f19443fb60ed}");
            System.Console.WriteLine("                    Native      {d0f8e825-cb17-4699-ac62-b6878fc5b404}");
            System.Console.WriteLine("                    EDS         {1ce4a9c1-37d3-496c-9e80-cd99ad3807ee}");
            System.Console.WriteLine("                    Ethercat    {3992c588-7bdb-4a7c-908d-f444808d8cd2}");
            System.Console.WriteLine("                    GSDML       {6066aef4-f19a-41ac-a249-721bdae32d40}");

			System.Console.WriteLine("   --installDevicesRecurs <folderpath>");
			System.Console.WriteLine("                    Install all devdesc files in a folder to the system repository.");
			
			System.Console.WriteLine("   --createVisuStylesRepos <reposname> <rootfolder>");
			System.Console.WriteLine("                    Create a repository for visualization styles at the specified rootfolder.");
		
			System.Console.WriteLine("   --createVisuStylesRepos --internal=<boolvalue> <reposname> <rootfolder>");
			System.Console.WriteLine("\t\t\t\t\t   Create an optionally internal repository for visualization styles at the specified rootfolder.");
			
			System.Console.WriteLine("   --removeVisuStylesRepos <reposname>");
			System.Console.WriteLine("                    Remove a repository for visualization styles");
			
			System.Console.WriteLine("   --destroyVisuStylesRepos <reposname>");
			System.Console.WriteLine("                    Remove and destroy a repository for visualization styles");
			
			System.Console.WriteLine("   --moveVisuStylesRepos <reposname> <index>");
			System.Console.WriteLine("                    Move the specified repository for visualization styles to another index");
			
			System.Console.WriteLine("   --installVisuStyle <reposname> <stylepath>");
			System.Console.WriteLine("                    Install the style defintion from the specified file path to the specified repostory for visualization styles (will be created if not yet existing).");

			System.Console.WriteLine("   --uninstallVisuStyle <reposname> <styledisplayname>");
			System.Console.WriteLine("                    Uninstall the specified visualization style identified by the specified displayname from the specified repository. The style must be specified with its displayname consisting of \"<Name>, <Version> (Vendor)\"");

			System.Console.WriteLine("   --exportImportElementTextLists <librarypath> <export|imort>");
			System.Console.WriteLine("                    Export or import all language specific element text of visual element libraries.");

			System.Console.WriteLine("   --installVisuElementsToExtension <reposname> <libname> <profileToLink> <company> <version> <extensionName> <element_1,...,element_n>");
			System.Console.WriteLine("                    Install the specified elements (comma separated list) from the specified library <libname> into the specified visualization extension (identified by <company> <version> <extensionName>);");
			System.Console.WriteLine("                    the extension will be created if it is not yet existing.");
			System.Console.WriteLine("                    The visualization profile <profileToLink> is used as the base profile the resulting extension is linked against.");
			System.Console.WriteLine("                    The library <libname> must be specified with its displayname consisting of (Title, Vendor, Version).");

			System.Console.WriteLine("   --uninstallVisuElementsFromExtension <reposname> <libname> <profileToLink> <company> <version> <extensionName> <element_1,...,element_n>");
			System.Console.WriteLine("                    Uninstall the specified elements (comma separated list) from the specified library from the specified visualization extenstion (identified by <company> <version> <extensionName>) in the specified repository.");
			System.Console.WriteLine("                    The visualization profile <profileToLink> is used as the base profile the resulting extension is linked against.");
			System.Console.WriteLine("                    The library must be specified with its displayname consisting of (Title, Vendor, Version)");
		}

		/// <summary>
		/// Callers pair this with a nonzero result. InstallDevices and ImportDevices call it once
		/// per failing file, so the usage text can appear several times in one run.
		/// </summary>
		private static void Error(string stError)
		{
			System.Console.WriteLine(stError);
			System.Console.WriteLine();
			Usage();
		}

		/// <summary>
		/// Inserting at index RepositoryCount appends the repository after all existing ones. Any
		/// exception from the manager prints its message and gives 255.
		/// </summary>
		private static int CreateLibRepos(string stRootPath, string stName)
		{
			try
			{
				ManagedLibraryMgr.InsertRepository(ManagedLibraryMgr.RepositoryCount, stRootPath, stName);
				return 0;
			}
			catch(Exception e)
			{
				System.Console.WriteLine(e.Message);
				return 255;
			}
		}

		/// <summary>
		/// The argument may be a repository name or root folder, matched without regard to case; an
		/// unknown one gives 1. bDestroy selects between the remove and destroy behavior described
		/// in the usage text.
		/// </summary>
		private static int RemoveLibRepos(string stRootPathOrName, bool bDestroy)
		{
			try
			{
				IManagedLibraryRepository repos = FindLibraryRepos(stRootPathOrName, false);
			
				if (repos == null)
				{
					System.Console.WriteLine("The specified library repository does not exist.");
					return 1;
				}

				ManagedLibraryMgr.RemoveRepository(repos,bDestroy);
				return 0;
			}
			catch(Exception e)
			{
				System.Console.WriteLine(e.Message);
				return 255;
			}
		}

		/// <summary>
		/// The index is passed through unchanged; RunRepTool has only checked that it parses as an
		/// int.
		/// </summary>
		private static int MoveLibRepos(string stRootPathOrName, int nIndex)
		{
			try
			{
				IManagedLibraryRepository repos = FindLibraryRepos(stRootPathOrName, false);
			
				if (repos == null)
				{
					System.Console.WriteLine("The specified library repository does not exist.");
					return 1;
				}

				ManagedLibraryMgr.MoveRepository(repos, nIndex);
				return 0;
			}
			catch(Exception e)
			{
				System.Console.WriteLine(e.Message);
				return 255;
			}
		}

		/// <summary>
		/// Reduces the repository to the newest version of each Title, Company pair. It then opens
		/// each of those libraries as the primary project and prints a line for every reference
		/// whose name contains * and for every reference that publishes symbols in its container. A
		/// problem with one library is printed with its display name, and the loop goes on.
		/// </summary>
		private static int CheckLibRepos(string stRootPathOrName)
		{
			try
			{
				IManagedLibraryRepository repos = FindLibraryRepos(stRootPathOrName, false);
			
				if (repos == null)
				{
					System.Console.WriteLine("The specified library repository does not exist.");
					return 1;
				}


				Dictionary<string, IManagedLibrary> version2Lib = new Dictionary<string, IManagedLibrary>();
				IManagedLibrary[] libs = ManagedLibraryMgr.GetAllLibraries(repos);
				
				Debug.Assert(libs != null);
				
				foreach (IManagedLibrary lib in libs)
				{
					string key = String.Format("{0}, {1}", lib.Title, lib.Company);

					if (version2Lib.ContainsKey(key))
					{
						System.Version oldVersion = version2Lib[key].Version;
						System.Version newVersion = lib.Version;

						if (newVersion > oldVersion)
							version2Lib[key] = lib;
					}
					else
						version2Lib[key] = lib;
				}

				foreach (IManagedLibrary lib in version2Lib.Values)
				{
					// The file path of the newest version is the one that gets opened.
					string stFilePath = ManagedLibraryMgr.GetFilePath(lib);
					IProject pro = null;

					// Each project is closed in finally, also after an exception, before the next
					// one is opened.
					try
					{
						pro = SystemInstances.Engine.Projects.OpenProject(
							stFilePath, ProjectAttributes.Primary);
						
						Debug.Assert(pro != null);

						Guid[] guids = SystemInstances.ObjectMgr.GetAllObjects(pro.Handle);

						Debug.Assert(guids != null);
						
						foreach (Guid guid in guids)
						{
							IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(pro.Handle, guid);
							
							Debug.Assert(stub != null);

							if (typeof(ILibManObject).IsAssignableFrom(stub.ObjectType))
							{
								IMetaObject mgrobject = SystemInstances.ObjectMgr.GetObjectToRead(pro.Handle, guid);

								Debug.Assert(mgrobject != null);

								ILibManObject mgr = mgrobject.Object as ILibManObject;

								// A failed cast means the object loaded but not as a library
								// manager; this is printed rather than thrown.
								if (mgr == null)
									Console.WriteLine(">>> {0}: A library manager was loaded as UnknownObject.", lib.DisplayName);
								else
								{
									ILibManItem[] items = mgr.GetAllLibraries(false);

									Debug.Assert(items != null);

									foreach (ILibManItem item in items)
									{
										// Both checks run for each reference, so one reference can
										// print two lines.
										if (item.Name.Contains("*"))
											Console.WriteLine(">>> {0}: Library {1} is referenced as newest version.", lib.DisplayName, item.Name);
										if (item is IExtendedLibManItemAttributes && ((IExtendedLibManItemAttributes) item).PublishSymbolsInContainer)
											Console.WriteLine(">>> {0}: Library {1} publishes symbols in container.", lib.DisplayName, item.Name);
									}
								}
							}
						}
					}
					catch(System.Exception e)
					{
						Console.WriteLine(">>> {0}: {1}", lib.DisplayName, e.Message);
					}
					finally
					{
						if (pro != null)
							pro.Close();
					}
				}

				return 0;
			}
			catch(Exception e)
			{
				System.Console.WriteLine(e.Message);
				return 255;
			}
		}

		/// <summary>
		/// Writes a semicolon-separated file: a short title block, then one row per library of the
		/// repository with eleven quoted columns.
		/// </summary>
		private static int DumpLibsAsCSV(string stReposPathOrName, string stCSVFile)
		{
			try
			{
				IManagedLibraryRepository repos = FindLibraryRepos(stReposPathOrName, false);
			
				if (repos == null)
				{
					System.Console.WriteLine("The specified library repository does not exist.");
					return 1;
				}


				StreamWriter writer = new StreamWriter(stCSVFile);

				writer.WriteLine(QuoteString("Overview Of Libraries In ElreVia V3.x"));
				writer.WriteLine();
				// The generation date uses the current culture's short date format.
				writer.WriteLine(QuoteString(String.Format("Automatically generated on {0}", DateTime.Now.ToShortDateString())));
				writer.WriteLine();
				writer.WriteLine("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9};{10}",
					QuoteString("Name"), 
					QuoteString("Version"),
					QuoteString("Company"),
					QuoteString("Categories"),
					QuoteString("Dependencies"),
					QuoteString("Depends on RTS"),
					QuoteString("Depends on PS"),
					QuoteString("Licensed"),
					QuoteString("Description"), 
					QuoteString("Documentation/Specification"),
					QuoteString("Released")); 
				
				foreach (IManagedLibrary lib in ManagedLibraryMgr.GetAllLibraries(repos))
				{
					try
					{
						// Each ProjectInfo value is type-checked before the cast, so a missing or
						// differently typed value gives an empty string, a null version or false
						// instead of an exception.
						string stName = (lib.ProjectInfo.GetValue("Title") is string) ? (string) lib.ProjectInfo.GetValue("Title") : "";
						IVersion version =  (lib.ProjectInfo.GetValue("Version") is IVersion) ? (IVersion)	lib.ProjectInfo.GetValue("Version") : null;
						string company =  (lib.ProjectInfo.GetValue("Company") is string) ? (string) lib.ProjectInfo.GetValue("Company") : "";

						string[] categories = new string[0];
						if (lib is IManagedLibrary2)
						{
							// Categories are built only when the library offers IManagedLibrary2.
							// When the manager lacks IManagedLibraryManager2, every entry stays an
							// empty string.
							Guid[] ids = ((IManagedLibrary2)lib).CategoryIds;
							if (ids != null)
							{
								categories = new string[ids.Length];
								for (int i = 0; i < categories.Length; i++)
								{
									if (ManagedLibraryMgr is IManagedLibraryManager2)
									{
										StringBuilder path = new StringBuilder();
										// Walks from the category up through its parents,
										// inserting each localized name at the front, with a |
										// before the text already there. A category B under root A
										// gives A|B. The walk stops at a category whose parent id
										// is Guid.Empty, or when a lookup returns null.
										for (ILibraryCategory category = ((IManagedLibraryManager2) ManagedLibraryMgr).GetLibraryCategory(ids[i]); category != null; category = ((IManagedLibraryManager2) ManagedLibraryMgr).GetLibraryCategory(category.ParentCategoryId))
										{
											if (path.Length > 0)
												path.Insert(0, "|");
											path.Insert(0, category.GetLocalizedName(System.Globalization.CultureInfo.CurrentUICulture, true));
											if (category.ParentCategoryId == Guid.Empty)
												break;
										}
										categories[i] = path.ToString();
									}
									else
										categories[i] = "";
								}
							}
						}

						// Dependencies come straight from the library and may be null, which
						// QuoteString writes as an empty field.
						string[] dependencies = lib.Dependencies;
						bool bDependsOnRts = (lib.ProjectInfo.GetValue("Depends on RTS") is bool) ? (bool) lib.ProjectInfo.GetValue("Depends on RTS") : false;
						bool bDependsOnPs = (lib.ProjectInfo.GetValue("Depends on PS") is bool) ? (bool) lib.ProjectInfo.GetValue("Depends on PS") : false;
						bool bLicensed = (lib.ProjectInfo.GetValue("Licensed") is bool) ? (bool) lib.ProjectInfo.GetValue("Licensed") : false;
						bool bReleased = (lib.ProjectInfo.GetValue("Released") is bool) ? (bool) lib.ProjectInfo.GetValue("Released") : false;

						string stDescription = (lib.ProjectInfo.GetValue("Description") is string) ? (string) lib.ProjectInfo.GetValue("Description") : "";
						string stDocumentation = (lib.ProjectInfo.GetValue("Documentation") is string) ?	(string) lib.ProjectInfo.GetValue("Documentation") : "";

						// Booleans become X or an empty field, and arrays become one quoted field
						// with the entries joined by newlines, through the QuoteString overloads.
						writer.WriteLine("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9};{10}", 
							QuoteString(stName), 
							QuoteString((version != null) ? version.ToString() : ""),
							QuoteString(company),
							QuoteString(categories),
							QuoteString(dependencies),
							QuoteString((bDependsOnRts) ? "X" : ""),
							QuoteString((bDependsOnPs) ? "X" : ""),
							QuoteString((bLicensed) ? "X" : ""),
							QuoteString(stDescription),
							QuoteString(stDocumentation),
							QuoteString((bReleased) ? "X" : "")); 
					}
					catch
					{
					}
				}

				writer.Close();

				return 0;
			}
			catch(Exception e)
			{
				System.Console.WriteLine(e.Message);
				return 255;
			}
		}

		/// <summary>
		/// Wraps the text in double quotes as it is; null gives an empty quoted field.
		/// </summary>
		private static string QuoteString(string st)
		{
			if (st == null)
				return "\"\"";
			
			return String.Format("\"{0}\"", st);
		}

		/// <summary>
		/// Joins the entries with a line break inside one quoted field, so {"A","B"} becomes "A", a
		/// line break, then "B", all in one pair of quotes. null gives an empty quoted field.
		/// </summary>
		private static string QuoteString(string[] arr)
		{
			if (arr == null)
				return "\"\"";

			return String.Format("\"{0}\"", String.Join("\n", arr));
		}

		/// <summary>
		/// Passing true to FindLibraryRepos lets a missing --repos option select the first
		/// non-editable repository.
		/// </summary>
		private static int InstallLib(string stRepositoryRootPathOrName, string stLibPath)
		{
			try
			{
				IManagedLibraryRepository repository = FindLibraryRepos(stRepositoryRootPathOrName, true);
			
				if (repository == null)
				{
					System.Console.WriteLine("The specified library repository does not exist.");
					return 1;
				}
				ManagedLibraryMgr.InstallLibrary(repository, stLibPath, true);
				return 0;
			}
			catch(Exception e)
			{
				System.Console.WriteLine(e.Message);
				return 255;
			}
		}

		/// <summary>
		/// Resolves the repository once, then recurses. An exception while listing folders ends
		/// with 255; failures of single installs inside the recursion are only printed.
		/// </summary>
		private static int InstallLibsRecurs(string stRepositoryRootPathOrName, string stFolder, bool bCompiled)
		{
			try
			{
				IManagedLibraryRepository repository = FindLibraryRepos(stRepositoryRootPathOrName, true);
			
				if (repository == null)
				{
					System.Console.WriteLine("The specified library repository does not exist.");
					return 1;
				}

				InstallLibsRecurs(repository, stFolder, bCompiled);
				
				return 0;
			}
			catch(Exception e)
			{
				System.Console.WriteLine(e.Message);
				return 255;
			}
		}

		/// <summary>
		/// Depth-first: the files of this folder are installed before its subfolders are visited.
		/// bCompiled selects *.compiled-library or *.library, so one pass never installs both
		/// kinds.
		/// </summary>
		private static void InstallLibsRecurs(IManagedLibraryRepository repos, string stFolder, bool bCompiled)
		{
			Debug.Assert(repos != null);

			string[] files = Directory.GetFiles(stFolder, bCompiled ? "*.compiled-library" : "*.library");
			string[] dirs  = Directory.GetDirectories(stFolder);

			foreach (string stPath in files)
			{
				try
				{
					ManagedLibraryMgr.InstallLibrary(repos, stPath, true);
					Console.WriteLine("Library installed: {0}", stPath);
				}
				catch (System.Exception e)
				{
					Console.WriteLine(e.Message);
				}
			}

			foreach (string stDir in dirs)
				InstallLibsRecurs(repos, stDir, bCompiled);
		}

		/// <summary>
		/// Wraps DoCompileLib so that a failure prints its message and gives 255.
		/// </summary>
		private static int CompileLib(string stLibPath)
		{
			try
			{
				DoCompileLib(stLibPath);
				return 0;
			}
			catch(Exception e)
			{
				System.Console.WriteLine(e.Message);
				return 255;
			}
		}

		/// <summary>
		/// Compiles every *.library in the folder tree and prints a line for each success; a
		/// failing library prints its message through CompileLib and the walk continues. The
		/// results of the recursive calls are not collected, so the top call returns 0 unless
		/// listing its own folder throws.
		/// </summary>
		private static int CompileLibsRecurs(string stFolder)
		{
			try
			{
				string[] files = Directory.GetFiles(stFolder, "*.library");
				string[] dirs  = Directory.GetDirectories(stFolder);

				foreach (string stPath in files)
				{
					try
					{
						if (CompileLib(stPath) == 0)
							Console.WriteLine("{0} compiled.", stPath);
					}
					catch (System.Exception e)
					{
						Console.WriteLine(e.Message);
					}
				}

				foreach (string stDir in dirs)
					CompileLibsRecurs(stDir);

				return 0;
			}
			catch(Exception e)
			{
				System.Console.WriteLine(e.Message);
				return 255;
			}
		}

		/// <summary>
		/// Turns any exception from the calculation, including the final one thrown when checks
		/// failed, into 255 after printing its message.
		/// </summary>
		private static int CalculateReducedListOfLibraries(string stListOfLibrariesOriginal, string stLibraryPath, string stPlaceholderXml, string stResolverListOfLibraries, string stListOfLibrariesReduced, string stDeviceRepository, string stDependenciesLog, string stLibrariesProfile, string stVisuRepository, string stLibrariesToBeIgnored)
		{
			try
			{
				DoCalculateReducedListOfLibraries(stListOfLibrariesOriginal, stLibraryPath, stPlaceholderXml, stResolverListOfLibraries, stListOfLibrariesReduced, stDeviceRepository, stDependenciesLog, stLibrariesProfile, stVisuRepository, stLibrariesToBeIgnored);
				return 0;
			}
			catch(Exception e)
			{
				System.Console.WriteLine(e.Message);
				return 255;
			}
		}


		/// <summary>
		/// Same wrapper pattern: 0 on success, or the message and 255 on any exception.
		/// </summary>
		private static int CalculateReducedListOfDevices(string stListOfDevicesOriginal, string stListOfDevicesReduced)
		{
			try
			{
				DoCalculateReducedListOfDevices(stListOfDevicesOriginal, stListOfDevicesReduced);
				return 0;
			}
			catch (Exception e)
			{
				System.Console.WriteLine(e.Message);
				return 255;
			}
		}

		/// <summary>
		/// DoCheckLibraryAndDeviceRepository catches its own exceptions and prints them, so
		/// problems show up on the console while this wrapper still returns 0.
		/// </summary>
		private static int CheckLibraryAndDeviceRepository(string stErrorList)
		{
			try
			{
				DoCheckLibraryAndDeviceRepository(stErrorList);
				return 0;
			}
			catch (Exception e)
			{
				System.Console.WriteLine(e.Message);
				return 255;
			}
		}

		/// <summary>
		/// Throws InvalidOperationException unless the manager implements IManagedLibraryManager3.
		/// The library is opened read-only as the primary project with a language model.
		/// SavePrimaryProjectAsCompiledLibrary then writes it next to the source with the extension
		/// swapped, so C:\L\Util.library gives C:\L\Util.compiled-library. The project is closed in
		/// finally whether or not saving succeeded.
		/// </summary>
		private static void DoCompileLib(string stLibPath)
		{
			if (!(ManagedLibraryMgr is IManagedLibraryManager3))
				throw new InvalidOperationException("This operation requires at least IManagedLibraryManager3");

			IProject pro = SystemInstances.Engine.Projects.OpenProject(
				stLibPath, 
				ProjectAttributes.Primary,
				ProjectAttributes.ProvidesLanguageModel,
				ProjectAttributes.ReadOnly);

			try
			{
				Debug.Assert(pro != null);
						
				string stCompiledPath = System.IO.Path.ChangeExtension(stLibPath, ".compiled-library");

				((IManagedLibraryManager3) ManagedLibraryMgr).SavePrimaryProjectAsCompiledLibrary(stCompiledPath);
			}
			finally
			{
			   if (pro != null)
				   pro.Close();
			}
		}

		/// <summary>
		/// The folder to adapt also serves as the folder from which the two category files are
		/// read.
		/// </summary>
		private static int AdaptLibsRecurs(string stFolder)
		{
			return AdaptLibsRecurs(stFolder, stFolder);
		}

		/// <summary>
		/// Loads the category definitions and the folder-to-category mapping once, then recurses.
		/// Each Mapping element gives a Folder and a Category GUID. Folders are stored lowercased
		/// so that lookups ignore case, and a later duplicate folder replaces an earlier one. A
		/// malformed GUID or a missing file throws out of this method to RunRepTool.
		/// </summary>
		private static int AdaptLibsRecurs(string stFolder, string stCategoriesFilesFolder)
		{
			string stCategoryFile = Path.Combine(stCategoriesFilesFolder, @"LibraryCategoryBase.libcat.xml");
			Guid[] guids;
			Array categories = LibraryCategoryUtil.ParseLibraryCategoriesFile(stCategoryFile,out guids);

			XmlDocument doc = new XmlDocument();
			// A null XmlResolver stops the document from resolving external resources while it
			// loads.
			doc.XmlResolver = null;
			string stMappingFile = Path.Combine(stCategoriesFilesFolder,@"LibraryCategoryBase.libcatmap.xml");
			doc.Load(stMappingFile);
			Dictionary<string, Guid> mapping = new Dictionary<string, Guid>();
			foreach(XmlNode node in doc.DocumentElement)
			{
				if (node is XmlElement && node.Name == "Mapping")
				{
					string stFolderName = ((XmlElement) node).GetAttribute("Folder");
					Guid folderGuid = new Guid(((XmlElement) node).GetAttribute("Category"));
					mapping[stFolderName.ToLowerInvariant()] = folderGuid;
				}
			}

			return AdaptLibsRecurs(stFolder, categories, mapping);
		}

		/// <summary>
		/// Adapts each *.library in the tree. Certain company values are normalized. When the
		/// library's grandparent folder is in the mapping, the whole parsed category list and the
		/// single mapped category id are written. Projects are saved only when dirty and are closed
		/// afterwards; per-file errors are printed and the walk continues.
		/// </summary>
		private static int AdaptLibsRecurs(string stFolder, Array categories, Dictionary<string, Guid> mapping)
		{
			string[] files = Directory.GetFiles(stFolder, "*.library");
			string[] dirs  = Directory.GetDirectories(stFolder);

			foreach (string stPath in files)
			{
				// The category is chosen by the folder two levels above the file's folder. For
				// C:\Libs\Comm\Util\1.0\Util.library the lookup key is c:\libs\comm, so the
				// mapping's Folder values must be full paths in the form built from stFolder.
				string stFileFolder = Path.GetDirectoryName(stPath);
				string stFileFolderParent = Path.GetDirectoryName(stFileFolder);
				string stFileFolderGrandParent = Path.GetDirectoryName(stFileFolderParent);
		
				IProject pro = null;
				IMetaObject proInfo = null;
				try
				{
					Console.WriteLine(">> {0}", stPath);
					pro = SystemInstances.Engine.Projects.OpenProject(stPath);
					Debug.Assert(pro != null);
			
					Guid[] guids = SystemInstances.ObjectMgr.GetAllObjects(pro.Handle);
					Debug.Assert(guids != null);
			
					foreach (Guid guid in guids)
					{
						IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(pro.Handle, guid);
						Debug.Assert(stub != null);
						if (typeof(IProjectInfoObject).IsAssignableFrom(stub.ObjectType))
						{
							proInfo = SystemInstances.ObjectMgr.GetObjectToRead(pro.Handle, guid);
							Debug.Assert(proInfo != null);
							break;
						}
					}

					// A project without a project information object, or without a company value,
					// is skipped. The continue still runs the finally block, which closes the
					// project.
					if (proInfo == null)
						continue;

					IProjectInfoObject iproInfo = proInfo.Object as IProjectInfoObject;
					Debug.Assert(iproInfo != null);

					string stCompany = iproInfo.GetValue("Company") as string;
					if (String.IsNullOrEmpty(stCompany))
						continue;
		
					// Normalize variants of the vendor name
					if (stCompany.ToLowerInvariant().Contains("3s") && !stCompany.ToLowerInvariant().Contains("systems"))
					{
						string stExpected = "Example Automation Ltd";
						if (stExpected != stCompany)
						{
							// Each change replaces the read copy with one obtained through
							// GetObjectToModify and stores it with SetObject. The finally block
							// saves the project only when it reports Dirty.
							proInfo = SystemInstances.ObjectMgr.GetObjectToModify(proInfo.ProjectHandle, proInfo.ObjectGuid);
							Debug.Assert(proInfo != null);
							iproInfo = proInfo.Object as IProjectInfoObject;
							Debug.Assert(iproInfo != null);
							iproInfo.PutValue("Company", stExpected);
							Console.WriteLine("Company '{0}' -> '{1}'", stCompany, stExpected);
							SystemInstances.ObjectMgr.SetObject(proInfo, true, null);
						}
					}
			
					// Adapt LibraryCategories and LibraryCategoryIds
					Guid target;
					if (mapping.TryGetValue(stFileFolderGrandParent.ToLowerInvariant(), out target))
					{
						proInfo = SystemInstances.ObjectMgr.GetObjectToModify(proInfo.ProjectHandle, proInfo.ObjectGuid);
						Debug.Assert(proInfo != null);
						iproInfo = proInfo.Object as IProjectInfoObject;
						Debug.Assert(iproInfo != null);
						iproInfo.PutValue("LibraryCategories", categories);
						iproInfo.PutValue("LibraryCategoryIds", new Guid[] {target});
						Console.WriteLine("Modified category");
						SystemInstances.ObjectMgr.SetObject(proInfo, true, null);
					}
				}
				catch (System.Exception e)
				{
					Console.WriteLine(e.Message);
				}
				finally
				{
					if (pro != null)
					{
						try
						{
							// A save error is printed, and the project is still closed.
							if (pro.Dirty)
								pro.Save();
						}
						catch (System.Exception e)
						{
							Console.WriteLine(e.Message);
						}
						pro.Close();
					}
				}
			}

			foreach (string stDir in dirs)
				AdaptLibsRecurs(stDir, categories, mapping);

			return 0;
		}

		/// <summary>
		/// The library name is looked up in the chosen repository; an unknown repository or library
		/// prints a message and gives 1.
		/// </summary>
		private static int UninstallLib(string stRepositoryRootPathOrName, string stLibName)
		{
			try
			{
				IManagedLibraryRepository repository = FindLibraryRepos(stRepositoryRootPathOrName, true);
			
				if (repository == null)
				{
					System.Console.WriteLine("The specified library repository does not exist.");
					return 1;
				}

				IManagedLibrary library = ManagedLibraryMgr.GetLibrary(repository, stLibName);

				if (library == null)
				{
					System.Console.WriteLine("The specified library does not exist.");
					return 1;
				}

				ManagedLibraryMgr.UninstallLibrary(repository, library);
				return 0;
			}
			catch(Exception e)
			{
				System.Console.WriteLine(e.Message);
				return 255;
			}
		}

		/// <summary>
		/// Created on first use through ComponentManager.Singleton and kept for the rest of the
		/// run, so all library actions share one manager instance. The cast throws if the created
		/// object is not an IManagedLibraryManager.
		/// </summary>
		private static IManagedLibraryManager ManagedLibraryMgr
		{
            get
            {
                if (s_managedLibraryMgr == null)
                {
                    s_managedLibraryMgr = (IManagedLibraryManager)ComponentManager.Singleton.CreateInstance(
                                                        GUID_MANAGEDLIBRARYMANAGER);
                }
                return s_managedLibraryMgr;
            }
		}

		/// <summary>
		/// Repositories are tested in GetAllRepositories order, and the first match wins. A name or
		/// root folder matches ignoring case. A null argument returns the first non-editable
		/// repository when bReturnSystemReposIfNull is set, and null otherwise.
		/// </summary>
		private static IManagedLibraryRepository FindLibraryRepos(string stRootPathOrName, bool bReturnSystemReposIfNull)
		{
			IManagedLibraryRepository[] repositories = ManagedLibraryMgr.GetAllRepositories();

			foreach (IManagedLibraryRepository repos in repositories)
			{	
				if (!repos.Editable && stRootPathOrName == null && bReturnSystemReposIfNull)
					return repos;
				
				if (stRootPathOrName != null && String.Compare(repos.Name, stRootPathOrName, StringComparison.OrdinalIgnoreCase) == 0)
					return repos;

				if (stRootPathOrName != null && String.Compare(repos.RootFolder, stRootPathOrName, StringComparison.OrdinalIgnoreCase) == 0)
					return repos;
			}
			return null;
		}

		#region VisualElementRepository

		/// <summary>
		/// bInternal comes from the --internal option and defaults to false.
		/// </summary>
		private static int CreateVisuElemRepos(string stName, string stRootfolder, bool bInternal)
		{
			try
			{
				VisualElementRepository.Sources.AddRepositorySource(stName, stRootfolder, bInternal);
				return 0;
			}
			catch(Exception e)
			{
				System.Console.WriteLine(e.Message);
				return 255;
			}
		}

		/// <summary>
		/// Uninstalls every element listed in the named profile of the named repository inside one
		/// BeginUpdate and EndUpdate bracket. The results are 1 for an unknown repository, 2 for an
		/// unknown profile and 255 on an exception.
		/// </summary>
		private static int ClearVisuElemRepos(string stName, string stProfile)
		{
			try
			{
				IRepositorySource2 reposSource = FindVisualRepositorySource(stName);

				if(reposSource != null)
				{
					IRepositoryProfile reposProfile = FindRepositoryProfile(reposSource, stProfile);

					if(reposProfile != null)
					{
						VisualElementRepository.BeginUpdate();

						foreach(IVisualElementIdentification install in reposProfile.Content.Elements)
						{
							VisualElementRepository.UninstallElement(reposSource, reposProfile.Profile, install);
						}

						VisualElementRepository.EndUpdate();

						return 0;
					}
					else
					{
						System.Console.WriteLine("The specified repository profile has not been found");
						return 2;
					}
				}
				else
				{
					System.Console.WriteLine("The specified repository has not been found");
					return 1;
				}
			}
			catch(Exception e)
			{
				System.Console.WriteLine(e.Message);
				return 255;
			}
		}

		/// <summary>
		/// Gives 1 when no source of that name exists, and also when the source does not implement
		/// IRepositorySource2, because the lookup returns null in both cases.
		/// </summary>
		private static int RemoveVisuElemRepos(string stName, bool bDestroy)
		{
			try
			{
				VisualElemRepository.IRepositorySource reposSource = FindVisualRepositorySource(stName);
				
				if(reposSource != null)
				{
					VisualElementRepository.Sources.RemoveRepositorySource(reposSource, bDestroy);
					
					return 0;
				}

				System.Console.WriteLine("The specified repository has not been found");

				return 1;
			}
			catch(Exception e)
			{
				System.Console.WriteLine(e.Message);
				return 255;
			}
		}

		/// <summary>
		/// Splits only on commas and trims each part, so " a , b" gives a and b, and a trailing
		/// comma leaves an empty name at the end.
		/// </summary>
		private static void SplitVisuElements(string elementList, out string[] elements)
		{
			elements = elementList.Split(new char[] {','});

			for(int i = 0; i < elements.Length; i++)
				elements[i] = elements[i].Trim();
		}

		/// <summary>
		/// All elements are installed into the named profile between BeginUpdate and EndUpdate. An
		/// exception from one element gives 255 and skips the elements after it.
		/// </summary>
		private static int InstallVisuElements(string stReposName, string stLibrary, string stMainLibrary, string stProfile, string[] stElems)
		{
			try
			{
				IRepositorySource2 reposSource = FindVisualRepositorySource(stReposName);

				if(reposSource != null)
				{
					VisualElementRepository.BeginUpdate();

					foreach(string element in stElems)
					{
						VisualElementRepository.InstallElement(reposSource, stProfile, stLibrary, stMainLibrary, element);
					}

					VisualElementRepository.EndUpdate();

					return 0;
				}

				System.Console.WriteLine("The specified repository has not been found");

				return 1;
			}
			catch(Exception e)
			{
				System.Console.WriteLine(e.Message);
				return 255;
			}
		}

		/// <summary>
		/// Resolves every requested element before removing any, and returns 2 if one is missing,
		/// so a wrong name stops the run before anything is uninstalled. The other results are 1
		/// for an unknown repository and 3 for an unknown profile.
		/// </summary>
		private static int UninstallVisuElements(string stReposName, string stLibrary, string stProfile, string[] stElems)
		{
			try
			{
				IRepositorySource2 reposSource = FindVisualRepositorySource(stReposName);

				if(reposSource != null)
				{
					IRepositoryProfile reposProfile = FindRepositoryProfile(reposSource, stProfile);

					if(reposProfile != null)
					{
						ArrayList installs = new ArrayList();

						foreach(string element in stElems)
						{
							IVisualElementIdentification install = FindInstalledElement(reposProfile, stLibrary, element);

							if(install == null)
							{
								System.Console.WriteLine("An element that should be uninstalled has not been found");
								return 2;
							}
							
							installs.Add(install);
						}

						VisualElementRepository.BeginUpdate();

						foreach(IVisualElementIdentification currElement in installs)
						{
							VisualElementRepository.UninstallElement(reposSource, reposProfile.Profile, currElement);
						}

						VisualElementRepository.EndUpdate();

						return 0;
					}
					else
					{
						System.Console.WriteLine("The specified repository profile has not been found");
						return 3;
					}
				}

				System.Console.WriteLine("The specified repository has not been found");
				return 1;
			}
			catch(Exception e)
			{
				System.Console.WriteLine(e.Message);
				return 255;
			}
		}

		/// <summary>
		/// BeginUpdate comes first and EndUpdate sits in finally, so the early returns 2
		/// (repository) and 3 (profile) also close the update bracket. The base profile is only
		/// checked for existence; its name is passed on as profileToLink, and no main library is
		/// given. The cast to IVisualElementRepository3 throws if the repository lacks that
		/// interface, which gives 255.
		/// </summary>
		private static int InstallVisuElementsToExtension(string reposname, string libname, string profileToLink, string company, string version, string extensionName, string[] elements)
		{
			try
			{
				VisualElementRepository.BeginUpdate();

				IRepositorySource2 reposSource = FindVisualRepositorySource(reposname);
				
				if(reposSource == null)
				{
					System.Console.WriteLine("The specified repository has not been found");
					return 2;
				}

				IRepositoryProfile baseProfile = FindRepositoryProfile(reposSource, profileToLink);

				if(baseProfile == null)
				{
					System.Console.WriteLine("The specified visualization profile has not been found");
					return 3;
				}

				foreach(string element in elements)
				{
					((IVisualElementRepository3) VisualElementRepository).InstallElementInExtension(reposSource, profileToLink, company, extensionName, version, libname, null, element);
				}

				return 0;
			}
			catch(Exception e)
			{
				System.Console.WriteLine(e.Message);
				return 255;
			}
			finally
			{
				VisualElementRepository.EndUpdate();
			}
		}

		/// <summary>
		/// Checks the interface, repository, extension and link profile in that order, with results
		/// 2 to 5. It then resolves every element in the extension's own repository profile,
		/// returning 6 if one is missing, before removing anything. EndUpdate in finally closes the
		/// bracket on every path.
		/// </summary>
		private static int UninstallVisuElementsFromExtension(string reposname, string libname, string profileToLink, string company, string version, string extensionName, string[] elementNames)
		{
			try
			{
				VisualElementRepository.BeginUpdate();
				
				IVisualElementRepository6 repository = VisualElementRepository as IVisualElementRepository6;

				if(repository == null)
				{
					System.Console.WriteLine("Required interface IVisualElementRepository6 not implemented");
					return 2;
				}

				IRepositorySource3 reposSource = FindVisualRepositorySource(reposname) as IRepositorySource3;
				
				if(reposSource == null)
				{
					System.Console.WriteLine("The specified repository has not been found");
					return 3;
				}

				IVisualizationExtension foundExtension = FindVisuExtension(reposSource, company, version, extensionName);

				if(foundExtension == null)
				{
					System.Console.WriteLine("The specified visu extension has not been found");
					return 4;
				}

				IRepositoryProfile baseProfile = FindRepositoryProfile(reposSource, profileToLink);

				IVisualizationProfile3 profile = baseProfile != null ? baseProfile.Profile as IVisualizationProfile3 : null;

				if(profile == null)
				{
					System.Console.WriteLine("The specified visualization profile to link against has not been found");
					return 5;
				}

				List<IVisualElementIdentification> elementsToBeUninstalled = new List<IVisualElementIdentification>();

				foreach(string element in elementNames)
				{
					IVisualElementIdentification identification = FindInstalledElement(foundExtension.RepositoryProfile, libname, element);
					
					if(identification == null)
					{
						System.Console.WriteLine("An element that should be uninstalled has not been found");
						return 6;
					}
					
					elementsToBeUninstalled.Add(identification);
				}

				foreach(IVisualElementIdentification currElement in elementsToBeUninstalled)
				{
					repository.UninstallElementFromExtension(reposSource, profile, foundExtension, currElement);
				}

				return 0;
			}
			catch(Exception e)
			{
				System.Console.WriteLine(e.Message);
				return 255;
			}
			finally
			{
				VisualElementRepository.EndUpdate();
			}
		}

		/// <summary>
		/// Results: 6 when the interface is missing, 5 for an unknown repository, 4 for an unknown
		/// profile, 2 when errors were reported, 3 for warnings only with bTreatWarningsAsError
		/// set, and 0 otherwise. Every message text is printed before the result is chosen.
		/// </summary>
		private static int CheckVisualElementProfile(string stReposName, string stProfile, bool bTreatWarningsAsError)
		{
			try
			{
				IVisualElementRepository5 reposInterface = VisualElementRepository as IVisualElementRepository5;

				if (reposInterface == null)
				{
					System.Console.WriteLine("The interface IVisualElementRepository5 is not implemented");
					return 6;
				}

				IRepositorySource2 reposSource = FindVisualRepositorySource(stReposName);

				if (reposSource == null)
				{
					System.Console.WriteLine("The specified repository has not been found");
					return 5;
				}

				IRepositoryProfile reposProfile = FindRepositoryProfile(reposSource, stProfile);

				if (reposProfile == null)
				{
					System.Console.WriteLine("The specified repository profile has not been found");
					return 4;
				}

				IEnumerable<IMessage> messages;
				reposInterface.CheckProfile(reposSource, stProfile, out messages);

				bool errorExists = false;
				bool warningExists = false;

				foreach (IMessage message in messages)
				{
					// Any severity at or below Error in enum order counts as an error; Warning is
					// tested only for the rest. For example, a single warning with no errors
					// returns 3 when the flag is set and 0 when it is not.
					if (message.Severity <= Severity.Error)
					{
						errorExists = true;
					}
					else if (message.Severity == Severity.Warning)
					{
						warningExists = true;
					}
					System.Console.WriteLine(message.Text);
				}
				if (errorExists)
				{
					return 2;
				}
				if (bTreatWarningsAsError)
				{
					if (warningExists)
					{
						return 3;
					}
				}
				return 0;
			}
			catch(Exception e)
			{
				System.Console.WriteLine(e.Message);
				return 255;
			}
		}

		/// <summary>
		/// Compares the public element interface of stProfile with that of stPrevProfile. Results:
		/// 0 success, 1 incompatible versions, 2 update required, 3 incompatible interface, 4
		/// unknown profile, 5 unknown repository.
		/// </summary>
		private static int CheckVisualElementInterface(string stReposName, string stProfile, string stPrevProfile)
		{
			try
			{
				IRepositorySource2 reposSource = FindVisualRepositorySource(stReposName);

				if(reposSource != null)
				{
					IRepositoryProfile reposProfile = FindRepositoryProfile(reposSource, stProfile);

					if(reposProfile != null)
					{
						CheckPublicElementInterfaceResult checkResult = VisualElementRepository.CheckPublicElementInterface(reposSource, stProfile, stPrevProfile);

						switch(checkResult)
						{
							case CheckPublicElementInterfaceResult.CheckSuccesful:
								return 0;

							case CheckPublicElementInterfaceResult.IncompatibleVersions:
								System.Console.WriteLine("Incompatible version info.");
								return 1;

							case CheckPublicElementInterfaceResult.UpdateRequired:
								System.Console.WriteLine("The element interface in the library is not up to date");
								return 2;

							case CheckPublicElementInterfaceResult.IncompatibleInterface:
								System.Console.WriteLine("The new element interface in the specified repository profile does not contain the previous element interface.");
								return 3;

						}
					}

					System.Console.WriteLine("The specified repository profile has not been found");
					return 4;
				}
				else
				{
					System.Console.WriteLine("The specified repository has not been found");
					return 5;
				}
			}
			catch(Exception e)
			{
				System.Console.WriteLine(e.Message);
				return 255;
			}
		}

		/// <summary>
		/// Builds the public element interface text and puts it on the clipboard instead of in a
		/// file. Clipboard.SetText needs a single-threaded apartment thread and throws on a null
		/// string; such failures reach the catch and give 255. Results 1 and 3 mean an unknown
		/// repository or profile.
		/// </summary>
		private static int CreateVisualElementInterface(string stReposName, string stProfile, string stPrevProfile)
		{
			try
			{
				IRepositorySource2 reposSource = FindVisualRepositorySource(stReposName);

				if(reposSource != null)
				{
					IRepositoryProfile reposProfile = FindRepositoryProfile(reposSource, stProfile);

					if(reposProfile != null)
					{
						string result = VisualElementRepository.CreatePublicElementInterface(reposSource, stProfile, stPrevProfile);

						Clipboard.SetText(result);

						return 0;
					}
					else
					{
						System.Console.WriteLine("The specified repository profile has not been found");
						return 3;
					}
				}
				else
				{
					System.Console.WriteLine("The specified repository has not been found");
					return 1;
				}
			}
			catch(Exception e)
			{
				System.Console.WriteLine(e.Message);
				return 255;
			}
		}

		/// <summary>
		/// The index is the int parsed by RunRepTool and may be negative. Result 1 means the name
		/// was not found.
		/// </summary>
		private static int MoveVisuElemRepos(string stName, int iIndex)
		{
			try
			{
				VisualElemRepository.IRepositorySource reposSource = FindVisualRepositorySource(stName);

				if(reposSource != null)
				{
					VisualElementRepository.Sources.MoveRepositorySource(reposSource, iIndex);

					return 0;
				}

				System.Console.WriteLine("The specified repository has not been found");
				
				return 1;
			}
			catch(Exception e)
			{
				System.Console.WriteLine(e.Message);
				return 255;
			}
		}

		/// <summary>
		/// Profile names are compared ignoring case; the first match in AvailableProfiles wins.
		/// </summary>
		private static IRepositoryProfile FindRepositoryProfile(IRepositorySource2 src, string stName)
		{
			foreach(IRepositoryProfile profile in src.AvailableProfiles)
				if(profile.Profile.Name.Equals(stName, StringComparison.OrdinalIgnoreCase))
					return profile;

			return null;
		}

		static private IVisualizationExtension FindVisuExtension(IRepositorySource3 src, string company, string version, string name)
		{
			string stDisplayName = name + ", " + version + " (" + company + ")";

			foreach(IRepositoryProfile profile in src.AvailableExtensions)
			{
				IVisualizationExtension extension = profile.Profile as IVisualizationExtension;

				if(extension != null && extension.DisplayName.Equals(stDisplayName, StringComparison.OrdinalIgnoreCase))
				{
					return extension;
				}
			}
			
			return null;
		}

		/// <summary>
		/// Names must match exactly. The first source with the name is returned cast to
		/// IRepositorySource2; a source without that interface yields null, just like a missing
		/// one.
		/// </summary>
		private static IRepositorySource2 FindVisualRepositorySource(string stName)
		{
			foreach(VisualElemRepository.IRepositorySource src in VisualElementRepository.Sources)
				if(src.Name == stName)
					return src as IRepositorySource2;

			return null;
		}

		/// <summary>
		/// An element matches when its type name equals stName ignoring case and its installation
		/// library equals stLib exactly, so the library display name must match in case and
		/// spacing.
		/// </summary>
		private static IVisualElementIdentification FindInstalledElement(IRepositoryProfile profile, string stLib, string stName)
		{
			foreach(IVisualElementIdentification install in profile.Content.Elements)
				if(String.Compare(install.TypeName, stName, StringComparison.OrdinalIgnoreCase) == 0 && stLib == install.InstallationLibrary)
					return install;

			return null;
		}

		/// <summary>
		/// Fetched from the instance factory on every access rather than cached. The direct cast
		/// throws if the instance does not implement IVisualElementRepository4.
		/// </summary>
		private static IVisualElementRepository4 VisualElementRepository
		{ 
			get { return (IVisualElementRepository4) ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IVisualElementRepository).FullName); }
		}

		/// <summary>
		/// Looked up by the full type name of IVisualizationStylesRepository on each access, the
		/// same way as VisualElementRepository.
		/// </summary>
		private static IVisualizationStylesRepository VisualStylesRepository
		{ 
			get { return (IVisualizationStylesRepository) ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IVisualizationStylesRepository).FullName); }
		}

		#endregion

		#region DeviceRepository

		/// <summary>
		/// Looked up on each access; the device actions use Sources[0] as their only target.
		/// </summary>
		private static IDeviceRepository DeviceRepository
		{ 
			get { return (IDeviceRepository) ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IDeviceRepository).FullName); }
		}

		/// <summary>
		/// Imports each file into the first source and keeps going after failures. The result is 1
		/// if any file failed and 0 otherwise; an empty array gives 0.
		/// </summary>
		private static int InstallDevices(string[] stDeviceFiles)
		{
			int retVal = 0;
			DeviceObject.IRepositorySource src = DeviceRepository.Sources[0];
			foreach(string devFile in stDeviceFiles)
			{
				try
				{
					DeviceRepository.ImportDevice(devFile, src);
					Console.WriteLine("Device installed: {0}", devFile);
				}
				catch(Exception e)
				{
					Error(string.Format("Could not import device {0}: {1}", devFile, e.Message));
					retVal = 1;
				}
			}
			return retVal;
		}

		/// <summary>
		/// A fresh converter is made from the factory for each file. A factory or converter failure
		/// stops the whole run with 1, while parameter, read or import failures set the result to 1
		/// and move on to the next file. A successful import can yield several descriptions; each
		/// is copied into a MemoryStream and imported into the first source, with the original
		/// file's folder as the base path.
		/// </summary>
		private static int ImportDevices(CommandLine cmdLine, Guid deviceDescriptionConverterFactoryGuid)
		{
			string[] stDeviceFiles = cmdLine.Subjects;
			int retVal = 0;

			foreach(string devFile in stDeviceFiles)
			{
				IDeviceDescriptionConverter deviceDescriptionConverter;
				try
				{
					IDeviceDescriptionConverterFactory factory = (IDeviceDescriptionConverterFactory) ComponentManager.Singleton.CreateInstance(deviceDescriptionConverterFactoryGuid);
					Debug.Assert(factory != null);
					deviceDescriptionConverter =  factory.Create();
				}
				catch (Exception e)
				{
					Error(string.Format("Could not create the device description converter '{0}': {1}", deviceDescriptionConverterFactoryGuid, e.Message));
					return 1;
				}
				if (deviceDescriptionConverter == null)
				{
					Error(string.Format("Could not create the device description converter '{0}'", deviceDescriptionConverterFactoryGuid));
					return 1;
				}
				// The same parameter string is applied to every converter. A converter that does
				// not implement ICustomParametersReceiver makes ApplyCustomParameters return
				// false, and the file is skipped.
				string customParameters = cmdLine.GetOptionValue("parameters");
				ICustomParametersReceiver par = deviceDescriptionConverter as ICustomParametersReceiver;
				try
				{
					if(!string.IsNullOrEmpty(customParameters))
					{
						if(!ApplyCustomParameters(par, customParameters))
						{
							Error("Converter does not accept custom paramters list !");
							retVal = 1;
							continue;
						}
					}
				}
				catch(Exception e)
				{
					Error(string.Format("Error when setting custom paramters list : {0}", e.Message));
					retVal = 1;
					continue;
				}

				bool success;
				try
				{
					using (FileStream stream = File.OpenRead(devFile))
					{
						// The file is opened read-only for the converter and closed by the using
						// block before the descriptions are taken out.
						success = deviceDescriptionConverter.Import(stream, devFile);
					}
				}
				catch(Exception e)
				{
					Error(string.Format("Could not import device file '{0}': {1}", devFile, e.Message));
					retVal = 1;
					continue;
				}
				
				if (!success)
				{
					Error(string.Format("Could not import device file '{0}'", devFile));
					retVal = 1;
				}
				else
				{
					// Each description is imported separately, so one failure sets the result to 1
					// without stopping the others.
					for (int i = 0 ; i < deviceDescriptionConverter.DeviceDescriptionCount ; i++)
					{
						try
						{
							MemoryStream deviceDescriptionStream = new MemoryStream();
							deviceDescriptionConverter.GetDeviceDescription(i, deviceDescriptionStream);
							// Writing leaves the MemoryStream positioned at its end, so it is
							// rewound for the import to read from the start.
							deviceDescriptionStream.Position = 0;
							string deviceDescriptionPath = Path.GetDirectoryName(devFile);
							DeviceRepository.ImportDevice(deviceDescriptionStream, DeviceRepository.Sources[0], deviceDescriptionPath);
							deviceDescriptionStream.Close();
						}
						catch(Exception e)
						{
							Error(string.Format("Could not import device file '{0}': {1}", devFile, e.Message));
							retVal = 1;
						}
					}
					// retVal accumulates over all files, so once one file has failed, later
					// successful files are no longer announced.
					if(retVal == 0)
						Console.WriteLine("Device imported: {0}", devFile);
				}
			}
			return retVal;
		}

		/// <summary>
		/// Parses semicolon-separated key=value pairs into a dictionary and hands it to the
		/// receiver; a=1;b=2 gives keys a and b with values 1 and 2. Any segment without exactly
		/// one = throws, including the empty segment after a trailing semicolon and a value that
		/// contains =. A repeated key makes Dictionary.Add throw. A null receiver or empty text
		/// returns false without parsing.
		/// </summary>
		private static bool ApplyCustomParameters(ICustomParametersReceiver parametersReceiver, string stParameters)
		{
			if((null != parametersReceiver) && !string.IsNullOrEmpty(stParameters))
			{
				Dictionary<string, string> dictParameters = new Dictionary<string, string>();
				string[] parameters = stParameters.Split(new char[] { ';' });
				foreach(string stParam in parameters)
				{
					string[] keyValuePair = stParam.Split(new char[] { '=' });
					if((null != keyValuePair) && (2 == keyValuePair.Length))
					{
						string key = keyValuePair[0];
						string value = keyValuePair[1];
						dictParameters.Add(key, value);
					}
					else
						throw new Exception("Invalid parameter format !");
				}
				return parametersReceiver.ApplyCustomParameters(dictParameters);
			}
			return false;
		}

		/// <summary>
		/// The device is identified by integer type, id and version and removed from the first
		/// source. A non-numeric type or any repository error prints the error and gives 1.
		/// </summary>
		private static int UninstallDevice(string stType, string stId, string stVersion)
		{
			try
			{
				DeviceObject.IRepositorySource src = DeviceRepository.Sources[0];
				int nType = Int32.Parse(stType);
				IDeviceIdentification id =  DeviceRepository.CreateDeviceIdentification(nType, stId, stVersion);
				DeviceRepository.RemoveDevice(id, src);
				return 0;
			}
			catch(Exception e)
			{
				Error(string.Format("Could not uninstall device {0}: {1}", stId, e.Message));
				return 1;
			}
		}

		/// <summary>
		/// Collects every *.devdesc.xml in the whole tree and hands the list to InstallDevices. A
		/// missing or unreadable folder gives 1 here.
		/// </summary>
		private static int InstallDevicesRecurs(string stFolder)
		{
			try
			{
				string[] devdescFiles = Directory.GetFiles(stFolder, "*.devdesc.xml", SearchOption.AllDirectories);
				return InstallDevices(devdescFiles);
			}
			catch(Exception e)
			{
				Error(String.Format("Error during installation of devices: {0}", e.Message));
				return 1;
			}
		}
		#endregion

		#region CalculateReducedListOfLibraries
		/// <summary>
		/// Builds the minimal list of library folders to deliver. The listed libraries are
		/// installed into a temporary repository, and the newest version of each listed title seeds
		/// the set. Libraries required by the placeholder file, resolver list, library profile,
		/// visual profiles and device descriptions are added, then the set is closed over
		/// dependencies. Each concrete library is mapped back to its original list line, and the
		/// lines are written sorted and de-duplicated. Problems only set bErrorCheck; the exception
		/// comes at the very end.
		/// </summary>
		private static void DoCalculateReducedListOfLibraries(string stListOfLibrariesOriginal, string stLibraryPath, string stPlaceholderXml, string stResolverListOfLibraries, string stListOfLibrariesReduced, string stDeviceRepository, string stDependenciesLog, string stLibrariesProfile, string stVisuRepository, string stLibrariesToBeIgnored)
		{
			bool bErrorCheck = false;
			// An empty device folder or log path switches that part off; the caller passes empty
			// strings for omitted parameters.
			bool bCheckDeviceRepository = !stDeviceRepository.Equals(string.Empty);
			bool bLogDependencies      = !stDependenciesLog.Equals(string.Empty);

			//Create a dummy temporary project
			string stTempRepos = Path.GetTempFileName();
			// GetTempFileName creates an empty file with a unique name. Deleting it and creating a
			// directory under that name gives a fresh folder for the temporary repository.
			File.Delete(stTempRepos);
			Directory.CreateDirectory(stTempRepos);

			//Create a dummy temporary repository
			IManagedLibraryRepository tempRepos = null;

			System.IO.StreamWriter logFile = null;

			if(bLogDependencies)
			{
				logFile = File.CreateText(stDependenciesLog);
			}

			// Ignore entries are bare library titles or placeholder names in square brackets, such
			// as [Name]. Apostrophe comment lines and blank lines are dropped. A missing ignore
			// file counts as an error, but processing continues.
			List<string> librariesToBeIgnored = new List<string>();

			if(!stLibrariesToBeIgnored.Equals(string.Empty))
			{
				if(File.Exists(stLibrariesToBeIgnored))
				{
					string[] librariesToBeIgnoredLines = File.ReadAllLines(stLibrariesToBeIgnored);

					foreach(string ignore in librariesToBeIgnoredLines)
					{
						if( !(ignore.StartsWith("'")) && !(ignore.Trim().Length == 0) )
						{
							librariesToBeIgnored.Add(ignore.Trim());
						}
					}
				}
				else
				{
					System.Console.WriteLine("The file for the libraries to be ignored was not found: " + stLibrariesToBeIgnored);
					bErrorCheck = true;
				}
			}

			try
			{
				// The temporary repository is inserted at index 0, ahead of the existing
				// repositories. Its cache update is switched off when the repository supports
				// that.
				tempRepos = ManagedLibraryMgr.InsertRepository(0, stTempRepos, "Temporary repository");
				if(tempRepos is IManagedLibraryRepository5)
				{
					((IManagedLibraryRepository5) tempRepos).OmitUpdateLibraryBrowserCache = true;
				}
				//Check list of libraries
				bool bUseVersionedFolderStructure = System.IO.Directory.Exists(System.IO.Path.Combine(stLibraryPath, "tags")) && 
                                                    System.IO.Directory.Exists(System.IO.Path.Combine(stLibraryPath, "branches")) &&
                                                    System.IO.Directory.Exists(System.IO.Path.Combine(stLibraryPath, "trunk"));

				Dictionary<string, string> _librariesPath = new Dictionary<string, string>();
				Dictionary<string, object> allLibraries = new Dictionary<string, object>();
				// The original list is read whole; lines starting with an apostrophe and blank
				// lines are skipped below.
				string[] lines = File.ReadAllLines(stListOfLibrariesOriginal);
				string[] pathes = null;

				// The versioned layout applies only when tags, branches and trunk all exist under
				// the library folder. Each list line is then searched in tags, then
				// branches\CurrentDeliveryVersion, then trunk, and the first base that yields
				// files wins.
				if(bUseVersionedFolderStructure)
				{
					pathes = new string[] { Path.Combine(stLibraryPath, @"tags"),
											Path.Combine(stLibraryPath, @"branches\CurrentDeliveryVersion"),
											Path.Combine(stLibraryPath, @"trunk") };
				}
				else
				{
					pathes = new string[] { stLibraryPath };
				}

				// Each list line is a path relative to the bases. Every file found for it is
				// installed; its display name maps back to the line, and a Title, * (Company) key
				// is stored for the seeding step below. A line that finds nothing sets the error
				// flag and is skipped.
				foreach (string line in lines)
				{
					if( (!line.StartsWith("'")) && 
							(!(line.Trim().Length == 0)) )
					{
						string[] LibraryFiles = FindLibraryInDirectories(line.Trim(), pathes);

						if( (LibraryFiles == null) || (LibraryFiles.Length == 0))
						{
                            bErrorCheck = true;
							continue;
						}
						foreach(string libFile in LibraryFiles)
						{
                            Console.WriteLine("Installing library '{0}'", libFile);
                            IManagedLibrary lib = ManagedLibraryMgr.InstallLibrary(tempRepos, libFile, true);
                            System.Windows.Forms.Application.DoEvents();
                            // Upper-casing makes the later path lookup case-insensitive. When two
                            // lines install the same display name, the later line wins.
                            _librariesPath[lib.DisplayName.ToUpperInvariant()] = line;
                            allLibraries[String.Format("{0}, * ({1})", lib.Title, lib.Company)] = null;
                        }
					}
				}

				Dictionary<string, object> currentLibraries = new Dictionary<string,object>();

				// Each stored wildcard key is resolved once against the temporary repository, and
				// the resolved display name seeds currentLibraries. Keys that resolve to null are
				// left out without an error.
				foreach (string stName in allLibraries.Keys)
				{
					IManagedLibrary lib = ManagedLibraryMgr.GetLibrary(tempRepos, stName);
					if (lib != null)
						currentLibraries[lib.DisplayName] = null;
				}


                //Add libraries from Placeholder.xml
                if (!string.IsNullOrEmpty(stPlaceholderXml))
                {
					// The settings are read from the placeholder-libraries section of
					// library-management. A leading or trailing space in the placeholder name or
					// its library text is reported as an error, but the entry is still processed.
					if(File.Exists(stPlaceholderXml))
					{
						try
						{
							XmlDocument doc = new XmlDocument();
							doc.XmlResolver = null;
							doc.Load(stPlaceholderXml);

							XmlNamespaceManager manager = new XmlNamespaceManager(doc.NameTable);
							manager.AddNamespace("ts", "http://www.3s-software.com/schemas/Placeholders-0.1.xsd");
							XmlNodeList settings = doc.DocumentElement.SelectNodes("ts:section[@name='library-management']/ts:section[@name='placeholder-libraries']/ts:setting/ts:value",manager);

							foreach (XmlElement setting in settings)
							{
								// The placeholder name comes from the name attribute of the
								// setting element that encloses the value.
								string stPlaceholderName = setting.ParentNode.Attributes["name"].Value;
								string stLibraryName = setting.InnerText;

								if(stLibraryName.StartsWith(" "))
								{
									Console.WriteLine(string.Format("The resolution of the placeholder \"{0}\" defined in the placeholder.xml starts with a space: \"{1}\".", new string[] {stPlaceholderName, stLibraryName}));
									bErrorCheck = true;
								}
								else if(stLibraryName.EndsWith(" "))
								{
									Console.WriteLine(string.Format("The resolution of the placeholder \"{0}\" defined in the placeholder.xml ends with a space: \"{1}\".", new string[] {stPlaceholderName, stLibraryName}));
									bErrorCheck = true;
								}

								if(stPlaceholderName.StartsWith(" "))
								{
									Console.WriteLine(string.Format("The placeholder \"{0}\" defined by the placeholder.xml starts with a space.", stPlaceholderName));
									bErrorCheck = true;
								}
								else if(stPlaceholderName.EndsWith(" "))
								{
									Console.WriteLine(string.Format("The placeholder \"{0}\" defined by the placeholder.xml ends with a space.", stPlaceholderName));
									bErrorCheck = true;
								}

								// An entry is skipped when [placeholder] or the library title
								// before the first comma is on the ignore list; otherwise the text
								// is looked up. A library text without a comma makes Substring
								// throw, and the catch below reports a parse error, which ends the
								// processing of this file.
								if(librariesToBeIgnored.Contains("[" + stPlaceholderName + "]"))
								{
									if(bLogDependencies)
									{
										logFile.WriteLine("The Placeholder.xml files requires the library " + stLibraryName + ". The dependecy is not checked because the placeholder is in the libraries to be ignored list.");
									}
									//nothing to do
								}
								else if(librariesToBeIgnored.Contains(stLibraryName.Substring(0, stLibraryName.IndexOf(','))))
								{
									if(bLogDependencies)
									{
										logFile.WriteLine("The Placeholder.xml files requires the library " + stLibraryName + ". The dependecy is not checked because the library name is in the libraries to be ignored list.");
									}
									//nothing to do
								}
								else
								{
									IManagedLibrary lib = ManagedLibraryMgr.GetLibrary(tempRepos, stLibraryName);
									if (lib != null)
									{
										if(bLogDependencies)
										{
											logFile.WriteLine("The Placeholder.xml files requires the library " + lib.DisplayName);
										}
										currentLibraries[lib.DisplayName] = null;
									}
									else
									{
										System.Console.WriteLine("The following library required by the placeholder list was not found : " + stLibraryName);
										bErrorCheck = true;
									}
								}
							}
						}
						catch(Exception e)
						{
							System.Console.WriteLine("Error while parsing placeholder file " + e.ToString());
							bErrorCheck = true;
						}
					}
					else
					{
						System.Console.WriteLine("The file " + stPlaceholderXml + " for the placeholder list was not found.");
						bErrorCheck = true;
					}
                }

                //Add libraries from Libraries.xml
                if (!string.IsNullOrEmpty(stResolverListOfLibraries))
                {
					if(File.Exists(stResolverListOfLibraries))
					{
	                    try
	                    {
	                        XmlDocument doc = new XmlDocument();
	                        doc.XmlResolver = null;
	                        doc.Load(stResolverListOfLibraries);

	                        // Each Library element's libname, version and vendor attributes are
	                        // joined in Title, Version (Vendor) form. A missing attribute leaves
	                        // an empty part, and the lookup then fails.
	                        XmlNodeList settings = doc.DocumentElement.SelectNodes("Library");

	                        foreach (XmlElement setting in settings)
                            {
                                StringBuilder libraryName = new StringBuilder();
                                libraryName.Append(setting.GetAttribute("libname"));
                                libraryName.Append(", ");
                                libraryName.Append(setting.GetAttribute("version"));
                                libraryName.Append(" (");
                                libraryName.Append(setting.GetAttribute("vendor"));
                                libraryName.Append(")");

                                IManagedLibrary lib = ManagedLibraryMgr.GetLibrary(tempRepos, libraryName.ToString());
                                if (lib != null)
                                {
									if(bLogDependencies)
									{
       									logFile.WriteLine("Libraries.xml file requires the library " + lib.DisplayName);
									}
                                    currentLibraries[lib.DisplayName] = null;
                                }
                                else
                                {
                                    System.Console.WriteLine("The following library required by the Repository Element Resolver library list was not found : " + libraryName.ToString());
                                    bErrorCheck = true;
                                }
	                        }
	                    }
	                    catch (Exception e)
	                    {
	                        System.Console.WriteLine("Error while parsing Repository Element Resolver library list " + e.ToString());
	                        bErrorCheck = true;
	                    }
					}
					else
					{
						System.Console.WriteLine("The file " + stResolverListOfLibraries + " for the Repository Element Resolver library list was not found.");
						bErrorCheck = true;
					}
                }

                //Add libraries from libraryprofile
                if (!string.IsNullOrEmpty(stLibrariesProfile))
                {
					if(File.Exists(stLibrariesProfile))
					{
	                    try
	                    {
	                        XmlDocument doc = new XmlDocument();
	                        doc.XmlResolver = null;
	                        doc.Load(stLibrariesProfile);

	                        // Each Resolution element holds a library display name as its text. A
	                        // missing library is excused when its PlaceholderName attribute in
	                        // brackets, or its title, is on the ignore list; that case is only
	                        // logged.
	                        XmlNodeList settings = doc.DocumentElement.SelectNodes("Resolution");

	                        foreach (XmlElement setting in settings)
	                        {
	                            IManagedLibrary lib = ManagedLibraryMgr.GetLibrary(tempRepos, setting.InnerText);
	                            if (lib != null)
	                            {
									if(bLogDependencies)
									{
		                                logFile.WriteLine("The libraryprofile file requires the library " + lib.DisplayName);
									}

	                                currentLibraries[lib.DisplayName] = null;
	                            }
	                            else
	                            {
                                    string placeholder = setting.GetAttribute("PlaceholderName");
                                    StringBuilder sb = new StringBuilder();

                                    sb.Append("The libraryprofile file requires the library \"");
                                    sb.Append(setting.InnerText);

                                    if(librariesToBeIgnored.Contains("[" + placeholder + "]"))
	                                {
                                        if(bLogDependencies)
                                        {
                                            sb.Append("\". The dependecy is not checked because the placeholder is in the libraries to be ignored list.");
                                            logFile.WriteLine(sb.ToString());
                                        }
                                        //nothing to do
                                    }
                                    else if(librariesToBeIgnored.Contains(setting.InnerText.Substring(0, setting.InnerText.IndexOf(','))))
                                    {
                                        if(bLogDependencies)
                                        {
                                            sb.Append("\". The dependecy is not checked because the library is in the libraries to be ignored list.");
                                            logFile.WriteLine(sb.ToString());
                                        }
                                        //nothing to do
                                    }
                                    else
                                    {
                                        System.Console.WriteLine("The following library required by the library profile was not found : " + setting.InnerText);
                                        bErrorCheck = true;
                                    }
	                            }
	                        }
	                    }
	                    catch (Exception e)
	                    {
	                        System.Console.WriteLine("Error while parsing library profile list " + e.ToString());
	                        bErrorCheck = true;
	                    }
					}
					else
					{
						System.Console.WriteLine("The file " + stLibrariesProfile + " for the library profile was not found.");
						bErrorCheck = true;
					}
                }

                //Add libraries from visualization repository
                if (!string.IsNullOrEmpty(stVisuRepository))
                {
					// A source named Reptool_CreateReducedList left over from an earlier run is
					// removed first, then added again for this folder so that its profiles are
					// read fresh. It is removed again once the profiles have been read.
					if(System.IO.Directory.Exists(stVisuRepository))
					{
						// Remove repository "Reptool_CreateReducedList"
						for(int i = 0; i < VisualElementRepository.Sources.Count; i++)
						{
							if (VisualElementRepository.Sources[i].Name.Equals("Reptool_CreateReducedList"))
							{
								// Only the first matching source is removed; the loop breaks right
								// after, since the removal shifts the indices.
								VisualElementRepository.Sources.RemoveRepositorySource(VisualElementRepository.Sources[i], false);
								break;
							}
						}

						// Workaround to force unload all elements from the repository
						VisualElementRepository.Sources.AddRepositorySource("Reptool_CreateReducedList", stVisuRepository, false);

						IRepositorySource2 reposSource = FindVisualRepositorySource("Reptool_CreateReducedList");
						// An empty profile list is reported as an error. Each library of each
						// profile is looked up in Title, Version (Company) form.
						if(reposSource.AvailableProfiles.Length == 0)
						{
							System.Console.WriteLine("No visual elements were found in the repository, might be the format info file is missing in the repository.");
							bErrorCheck = true;
						}
						foreach (IRepositoryProfile profile in reposSource.AvailableProfiles)
						{
		                    foreach (IVisualizationLibrary lib in profile.Profile.Libraries)
		                    {
		                        StringBuilder sb = new StringBuilder();
		                        sb.Append(lib.Title);
		                        sb.Append(", ");
		                        sb.Append(lib.Version);
		                        sb.Append(" (");
		                        sb.Append(lib.Company);
		                        sb.Append(")");

		                        IManagedLibrary cLib = ManagedLibraryMgr.GetLibrary(tempRepos, sb.ToString());
		                        if (cLib != null)
		                        {
									if(bLogDependencies)
									{
			                            logFile.WriteLine("The visu profile " + profile.Profile.Name + " requires the library " + cLib.DisplayName);
									}

		                            currentLibraries[cLib.DisplayName] = null;
		                        }
		                        else
		                        {
		                            System.Console.WriteLine("The following library required by the visu profile " + profile.Profile.Name + " was not found : " + sb.ToString());
		                            bErrorCheck = true;
		                        }
		                    }
						}	
						VisualElementRepository.Sources.RemoveRepositorySource(reposSource, false);
						
					}
					else
					{
						System.Console.WriteLine("The directory " + stVisuRepository + " for the visu element repository was not found.");
						bErrorCheck = true;
					}
                }

                //Add libraries from devdesc.xml / device.xml
                if (bCheckDeviceRepository)
                {
					if(System.IO.Directory.Exists(stDeviceRepository))
					{
	                    try
	                    {
	                        
	                        // Scans every device.xml below the folder with a forward-only reader.
	                        // Device name, vendor and version come from DeviceInfo and
	                        // DeviceIdentification as they are met, so a log line holds whatever
	                        // values were last read in that file.
	                        string[] files = Directory.GetFiles(stDeviceRepository, "device.xml", SearchOption.AllDirectories);

	                        foreach (string stDesc in files)
	                        {
	                            String devicePath = stDesc.Replace('/', '\\');

	                            // Validation is switched off, so the files only need to be
	                            // well-formed XML.
	                            System.Xml.XmlReaderSettings settings = new XmlReaderSettings();
	                            settings.ValidationType = ValidationType.None;

	                            // An exception in any file jumps to the catch after the loop,
	                            // which leaves the remaining device files unscanned.
	                            XmlReader reader = XmlReader.Create(devicePath, settings);
	                            
	                            string stDeviceIdVersion = "";
	                            string stDeviceInfoName = "";
	                            string stDeviceInfoVendor = "";

	                            while (reader.Read())
	                            {
	                                // ReadToDescendant and ReadToFollowing move the shared reader
	                                // forward. The Type and Id texts are read but discarded; only
	                                // Version is kept.
	                                if (reader.NodeType == XmlNodeType.Element && reader.Name == "DeviceIdentification")
	                                {
	                                    if (reader.ReadToDescendant("Type"))
	                                        reader.ReadString();
	                                    if (reader.ReadToFollowing("Id"))
	                                        reader.ReadString();
	                                    if (reader.ReadToFollowing("Version"))
	                                        stDeviceIdVersion = reader.ReadString();

	                                } 
	                                else if(reader.NodeType == XmlNodeType.Element && reader.Name == "DeviceInfo")
	                                {

	                                    if (reader.ReadToDescendant("Name"))
	                                        stDeviceInfoName = reader.ReadString();
	                                    if (reader.ReadToFollowing("Vendor"))
	                                        stDeviceInfoVendor = reader.ReadString();
	                                }
	                                else if (reader.NodeType == XmlNodeType.Element && reader.Name == "RequiredLib")
	                                {
	                                    // Attributes are read in any order; absent ones stay empty
	                                    // strings.
	                                    string libname = "";
	                                    string vendor = "";
	                                    string version = "";
	                                    string placeholderlib = "";

	                                    while(reader.MoveToNextAttribute())
	                                    {
	                                        if(reader.Name == "libname")
	                                            libname = reader.Value;
	                                        if(reader.Name == "vendor")
	                                            vendor = reader.Value;
	                                        if(reader.Name == "version")
	                                            version = reader.Value;
	                                        if(reader.Name == "placeholderlib")
	                                            placeholderlib = reader.Value;
	                                    }

	                                    // Built in the form libname, version (vendor), the same
	                                    // form as the display names used elsewhere.
	                                    string stLibName = libname + ", " + version + " (" + vendor + ")";

	                                    // A RequiredLib that names a placeholder is not added to
	                                    // the list; only a log line is written, where there is a log.
	                                    if(!placeholderlib.Equals( string.Empty ))
	                                    {
	                                        StringBuilder sb = new StringBuilder();
	                                        sb.Append("The device \"");
	                                        sb.Append(stDeviceInfoName);
	                                        sb.Append(", ");
	                                        sb.Append(stDeviceIdVersion);
	                                        sb.Append(" (");
	                                        sb.Append(stDeviceInfoVendor);
	                                        sb.Append(")\" requires as default resolution the library \"");
	                                        sb.Append(stLibName);
	                                        sb.Append("\". The default resolution is ignored.");
	                                        
	                                        if(bLogDependencies)
	                                            logFile.WriteLine(sb.ToString());
	                                    }
	                                    else
	                                    {
	                                        // A device requirement is added by its text without
	                                        // checking that it exists in the temporary repository.
	                                        // A missing one surfaces later in the dependency walk
	                                        // as not found.
	                                        currentLibraries[stLibName] = null;
											if(bLogDependencies)
											{
		                                        StringBuilder sb = new StringBuilder();
		                                        sb.Append("The device \"");
		                                        sb.Append(stDeviceInfoName);
		                                        sb.Append(", ");
		                                        sb.Append(stDeviceIdVersion);
		                                        sb.Append(" (");
		                                        sb.Append(stDeviceInfoVendor);
		                                        sb.Append(")\" requires the library \"");
		                                        sb.Append(stLibName);
		                                        sb.Append("\"");

		                                        logFile.WriteLine(sb.ToString());
											}
	                                    }
	                                }
									else if (reader.NodeType == XmlNodeType.Element && reader.Name == "ts:section" && reader.GetAttribute("name") == "placeholder-libraries")
									{
										// ReadSubtree confines the inner loop to this section.
										// Each ts:setting gives a placeholder name and its
										// ts:value text, which are checked against the ignore list
										// like the placeholder file entries.
										XmlReader reader2 = reader.ReadSubtree();

										string stPlaceholderName = "";
										string stPlaceholderString = "";

										while(reader2.ReadToFollowing("ts:setting"))
										{
											stPlaceholderName = (reader2.GetAttribute("name"));
											reader2.ReadToDescendant("ts:value");
											stPlaceholderString = reader2.ReadString();

											// An empty value is an error, since there is no
											// library to add.
											if(stPlaceholderString.Equals(string.Empty))
											{
												System.Console.WriteLine("Error: The device " + stDeviceInfoName + " version " + stDeviceIdVersion + " with the path " + devicePath + " has an empty placeholder section for the placeholder " + stPlaceholderName + ".");
												bErrorCheck = true;
											}
											else
											{

		                                        StringBuilder sb = new StringBuilder();
		                                        sb.Append("The device \"");
		                                        sb.Append(stDeviceInfoName);
		                                        sb.Append(", ");
		                                        sb.Append(stDeviceIdVersion);
		                                        sb.Append(" (");
		                                        sb.Append(stDeviceInfoVendor);
		                                        sb.Append(")\" ");

		                                        if(librariesToBeIgnored.Contains("[" + stPlaceholderName + "]"))
		                                        {
													if(bLogDependencies)
													{
			                                            sb.Append("requires the library \"");
			                                            sb.Append(stPlaceholderString);
			                                            sb.Append("\". The dependecy is not checked because the placeholder is in the libraries to be ignored list.");

			                                            logFile.WriteLine(sb.ToString());
													}
		                                            //nothing to do
		                                        }
		                                        else if(librariesToBeIgnored.Contains(stPlaceholderString.Substring(0, stPlaceholderString.IndexOf(','))))
		                                        {
													if(bLogDependencies)
													{
			                                            sb.Append("requires the library \"");
			                                            sb.Append(stPlaceholderString);
			                                            sb.Append("\". The dependecy is not checked because the library is in the libraries to be ignored list.");
			                                            logFile.WriteLine(sb.ToString());
													}
		                                            //nothing to do
		                                        }
		                                        else
		                                        {
		                                            currentLibraries[stPlaceholderString] = null;
													if(bLogDependencies)
													{
			                                            sb.Append("requires the library \"");
			                                            sb.Append(stPlaceholderString);
			                                            sb.Append("\"");

			                                            logFile.WriteLine(sb.ToString());
													}
		                                        }
											}
									    }
									}
	                            }
	                            reader.Close();
	                        }
	                    }
	                    catch (Exception e)
	                    {
	                        System.Console.WriteLine("Exception while parsing device repository: " + e.Message);
	                        bErrorCheck = true;
	                    }

					}
					else
					{
						System.Console.WriteLine("The directory " + stDeviceRepository + " for the device repository was not found.");
						bErrorCheck = true;
					}
                }

				//Add all missing dependencies
				string stTempProjects = System.IO.Path.GetTempFileName();
				string stProjectName = "Temp.project";
				
				File.Delete(stTempProjects);
				Directory.CreateDirectory(stTempProjects);
				
				// A throwaway primary project with a language model hosts a library manager
				// object, so that library items can be loaded and asked for their dependencies.
				IProject pro = SystemInstances.Engine.Projects.CreateProject(stTempProjects, stProjectName, 
					ProjectAttributes.Primary, ProjectAttributes.ProvidesLanguageModel);
				try
				{
					ILibManObject lm = (ILibManObject) ComponentManager.Singleton.CreateInstance(GUID_LIBMANOBJECT);
					SystemInstances.ObjectMgr.AddObject(pro.Handle, Guid.Empty, GUID_LIBMANOBJECT, (IObject) lm, "Library Manager", -1);					

					// Depth-first walk with an explicit stack, seeded with every library collected
					// so far. visited keeps each name from being expanded twice, so cycles end; if
					// A needs B and B needs A, each is expanded once. A found library is added to
					// the manager, loaded and asked for its dependencies, then released and
					// removed again.
					Stack<string> libStack = new Stack<string>(currentLibraries.Keys);
					Dictionary<string, object> visited = new Dictionary<string, object>();
					while (libStack.Count > 0)
					{
						string stLibName = libStack.Pop();

						if (!visited.ContainsKey(stLibName))
						{
							// Mark item as visited.
							visited[stLibName] = null;

							// Examine item.
							IManagedLibrary lib = ManagedLibraryMgr.GetLibrary(tempRepos, stLibName);
							if (lib == null)
							{
								System.Console.WriteLine("The following library required by another library was not found : " + stLibName);
								bErrorCheck = true;
							}
							else
							{
								// Adding the item and removing it again after its expansion means
								// the manager holds at most one item at a time.
								int index = lm.Add(lm.CreateManagedLibManItem(lib));
								IManagedLibManItem item = lm[index] as IManagedLibManItem;
								item.Load();
								ILibManItem[] dependencies = item.GetDependencies();
								foreach (ILibManItem dependency in dependencies)
								{
									string stIdent = "";
									if (dependency is IPlaceholderLibManItem)
										stIdent = ((IPlaceholderLibManItem) dependency).DefaultResolution;
									else
										stIdent = dependency.Name;
									
									libStack.Push(stIdent);
									// Every dependency also joins currentLibraries, so it reaches
									// the output list even when no input named it.
									currentLibraries[stIdent] = null;
									
									if(bLogDependencies)
									{
										StringBuilder sb = new StringBuilder();
										sb.Append("The library \"");
										sb.Append(stLibName);
										sb.Append("\" requires the library \"");
										sb.Append(stIdent);
										sb.Append("\"");
										logFile.WriteLine(sb.ToString());
									}
								}
								item.Release();
								lm.RemoveAt(index);

							}
						}
					}
				}
				catch (System.Exception e)
				{
					// An exception here stops the walk. The libraries collected so far still go to
					// the output list, and the error flag makes the method throw at the end.
					bErrorCheck = true;
					System.Console.WriteLine("Error: Exception during determining default resolution of placeholder libs.");
					System.Console.WriteLine(e.Message);
				}
				finally
				{
					if(pro != null)
					{
						pro.Close();
					}
				}
				try
				{
					// A failure to delete the temporary project folder only prints a warning.
					Directory.Delete(stTempProjects, true);
				}
				catch (Exception e)
				{
					System.Console.WriteLine("Warning: Deleting temporary folder " + stTempProjects + " failed. " + e.Message);
				}

				// The header lines start with an apostrophe, so when the file is read back as a
				// list they are skipped as comments.
				using(StreamWriter listOfLibsFile = File.CreateText(stListOfLibrariesReduced))
				{
					listOfLibsFile.WriteLine("' This list has been automatically generated by RepTool.");
					listOfLibsFile.WriteLine("' It contains the minimal set of libraries to be delivered to the customer.");
					listOfLibsFile.WriteLine("' Original ListOfLibraries.txt was: " + stListOfLibrariesOriginal);
					listOfLibsFile.WriteLine("' Original Placeholder.xml was: " + stPlaceholderXml);
					listOfLibsFile.WriteLine("'");
					
					
					List<string> AllLibraryPathes = new List<string>();
					// Wildcard names are only checked for a resolvable version and write no line.
					// Concrete names map through the upper-cased display name to their original
					// list line. A library that was required but never installed from the list has
					// no path and is reported as an internal error.
					foreach(string stName in currentLibraries.Keys)
					{
						if(stName.Contains("*") )
						{
							IManagedLibrary newestLib = ManagedLibraryMgr.GetLibrary(tempRepos, stName);
							if (newestLib == null)
							{
								System.Console.WriteLine("Error: No newest version for library " + stName + " was found.");
								bErrorCheck = true;
							}
						}
						else
						{
							string path;
							if(_librariesPath.TryGetValue(stName.ToUpperInvariant(), out path))
							{
								AllLibraryPathes.Add(path);
							}
							else
							{
								bErrorCheck = true;
								System.Console.WriteLine("Internal Error: Path to library " + stName + " not avaible.");
							}
						}
					}
					
					// eliminate multiple entries
					IComparer comparer = StringComparer.InvariantCultureIgnoreCase;
					// Sorted ignoring case, then adjacent entries are compared with case-sensitive
					// Equals, so only exact duplicates go. For example, Util\1.0, Util\1.0,
					// Zip\2.0 becomes Util\1.0, Zip\2.0.
					AllLibraryPathes.Sort(comparer as IComparer<string>);
					
					if(AllLibraryPathes.Count > 1)
					{
						// Runs from the end, so RemoveAt only shifts entries that have already
						// been compared.
						for(int i = AllLibraryPathes.Count - 1; i > 0; i--)
						{
							if(AllLibraryPathes[i].Equals(AllLibraryPathes[i - 1]))
							{
								AllLibraryPathes.RemoveAt(i);
							}
						}
					}
					foreach(string stPath in AllLibraryPathes)
					{
						listOfLibsFile.WriteLine(stPath);
					}
				}
			}
			finally
			{
				// The log file is closed here on every exit from the try block.
				if(bLogDependencies && logFile != null)
				{
					logFile.Close();
				}

				try
				{
					// The temporary repository is removed with bDestroy true, which deletes its folder
					// as well, also when an exception leaves the try block. A failure only prints a warning.
					if (tempRepos != null)
						ManagedLibraryMgr.RemoveRepository(tempRepos, true);
				}
				catch (System.Exception)
				{
					System.Console.WriteLine("Warning: Deleting temporary library repository \"" + stTempRepos + "\" failed.");
				}
			}

			// Reached only when the try block completed, so the output file already holds the
			// list. The exception becomes result 255 in CalculateReducedListOfLibraries.
			if(bErrorCheck)
			{
				throw new Exception("One or more required libraries can not be found");
			}
			
		}

		/// <summary>
		/// Tries each base in order with the path base\line, falling back to the same path with "
		/// draft" appended. In the first existing folder that holds libraries, it returns all
		/// *.compiled-library files, or all *.library files when there are none. A folder without
		/// library files, or one that throws, moves the search to the next base. If every base
		/// fails, it prints an error and returns null.
		/// </summary>
		private static string[] FindLibraryInDirectories(string stLine, string[] astDirectories)
		{
			string stResultPath = "";
            foreach (string stBasePath in astDirectories )
            {
                stResultPath = Path.Combine(stBasePath, stLine.Trim());
                try
                {
                    if (!Directory.Exists(stResultPath))
					{
						// include draft versions also
						stResultPath += " draft";

						if(!Directory.Exists(stResultPath))
						{
							continue;
						}
					}

					string[] latestLibInfo = Directory.GetFiles(stResultPath, "*.compiled-library");
                    if (latestLibInfo != null && latestLibInfo.Length > 0)
                    {
						return latestLibInfo;
                    }
                    latestLibInfo = Directory.GetFiles(stResultPath, "*.library");
                    if (latestLibInfo != null && latestLibInfo.Length > 0)
                    {
						return latestLibInfo;
                    }
                }
                catch (Exception e)
                {
                   Console.WriteLine(e.ToString());
                }
            }
            Console.WriteLine("Error: The library '{0}' was not found.", stLine);
            return null;
		}
		#endregion

		#region CalculateReducedListOfDevices
		/// <summary>
		/// Reduces a device list to the highest version per device name and writes the names
		/// sorted; lines starting with ; are comments. The line a/b/1.2 becomes the name a/b/ with
		/// version 1.2. The output line concatenates the two again, so the trailing slash kept in
		/// the name restores the original form.
		/// </summary>
		private static void DoCalculateReducedListOfDevices(string stListOfDevicesOriginal, string stListOfDevicesReduced)
		{
			if ((stListOfDevicesOriginal.Length == 0) || !File.Exists(stListOfDevicesOriginal))
				throw new System.Exception("File " + stListOfDevicesOriginal + " not found");

			Dictionary<string, ListOfDevicesEntry> listOfDevicesEntry = new Dictionary<string, ListOfDevicesEntry>();
			try
			{
				string[] lines = File.ReadAllLines(stListOfDevicesOriginal);
				foreach (string line in lines)
				{
					// Lines are trimmed before the comment and blank checks.
					string stLine = line.Trim();
					if (!stLine.StartsWith(";") && !(stLine.Length == 0))
					{
						ListOfDevicesEntry entry = new ListOfDevicesEntry(stLine);
						if (listOfDevicesEntry.ContainsKey(entry.DeviceName))
						{
							// A later entry replaces the stored one only when its version is
							// strictly higher. For x/1.0 followed by x/1.10 the second wins, since
							// System.Version compares numerically.
							if (entry.DeviceVersion.CompareTo(listOfDevicesEntry[entry.DeviceName].DeviceVersion) > 0)
								listOfDevicesEntry[entry.DeviceName] = entry;
						}
						else
							listOfDevicesEntry[entry.DeviceName] = entry;
					}
				}
			}
			catch (Exception e)
			{
				// Any parse error, such as a line without a slash or with an invalid version, is
				// rethrown with the file name in front, and no output file is written.
				throw new System.Exception("Error parsing file \"" + stListOfDevicesOriginal + "\": " + e.Message);
			}

			try
			{
				using (FileStream ofs = new FileStream(stListOfDevicesReduced, FileMode.Create, FileAccess.Write))
				{
					// List.Sort uses the default culture-aware string comparer, and the file is
					// written with Encoding.Default.
					List<string> keys = new List<string>(listOfDevicesEntry.Keys);
					keys.Sort();
					using (StreamWriter sw = new StreamWriter(ofs, System.Text.Encoding.Default))
					{
						foreach (string key in keys)
						{
							ListOfDevicesEntry entry = listOfDevicesEntry[key];
							string stToWrite = entry.DeviceName;
							stToWrite += entry.DeviceVersion.ToString();
							sw.WriteLine(stToWrite);
						}
					}
				}
			}
			catch (Exception e)
			{
				throw new System.Exception("Error writing file " + stListOfDevicesReduced + ": " + e.Message);
			}
		}
		#endregion

		#region CheckLibraryAndDeviceRepository
		/// <summary>
		/// Checks that device requirements and library dependencies resolve against all installed
		/// library repositories and writes each unresolved one as a line to stErrorList. The
		/// placeholders offered by devices are recorded first, so the library pass can accept the
		/// #placeholder dependencies that a device supplies. Every exception is caught and printed
		/// here.
		/// </summary>
		private static void DoCheckLibraryAndDeviceRepository(string stErrorList)
		{
			try
			{
				//Read All available libraries
        		List<IManagedLibrary> allLibraries = new List<IManagedLibrary>();
                List<string> LibraryRequiredByDevice = new List<string>();

				// Libraries from every repository are gathered, not only from one source.
				foreach(IManagedLibraryRepository rep in ManagedLibraryMgr.GetAllRepositories())
					allLibraries.AddRange(ManagedLibraryMgr.GetAllLibraries(rep));

                List<string> availablePlaceholders = new List<string>();

                // The device files are searched under the first device source's LocationUrl, with
                // its first eight characters removed.
                string [] availableDevices = Directory.GetFiles(DeviceRepository.Sources[0].LocationUrl.Substring(8), "device.xml", SearchOption.AllDirectories);

                foreach (string stDesc in availableDevices)
                {
                    String devicePath = stDesc.Replace('/', '\\');

                    System.Xml.XmlTextReader reader = new XmlTextReader(devicePath);
                    reader.XmlResolver = null;
                    string stDeviceIdVersion = "";
                    string stDeviceInfoName = "";
                    string stDeviceInfoVendor = "";

                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "DeviceIdentification")
                        {
                            if (reader.ReadToDescendant("Type"))
                                reader.ReadString();
                            if (reader.ReadToFollowing("Id"))
                                reader.ReadString();
                            if (reader.ReadToFollowing("Version"))
                                stDeviceIdVersion = reader.ReadString();

                        } else if(reader.NodeType == XmlNodeType.Element && reader.Name == "DeviceInfo")
                        {

                            if (reader.ReadToDescendant("Name"))
                                stDeviceInfoName = reader.ReadString();
                            if (reader.ReadToFollowing("Vendor"))
                                stDeviceInfoVendor = reader.ReadString();
                        }
                        else if (reader.NodeType == XmlNodeType.Element && reader.Name == "RequiredLib")
                        {
                            string libname = "";
                            string vendor = "";
                            string version = "";
                            string placeholderlib = "";

                            while(reader.MoveToNextAttribute())
                            {
                                if(reader.Name == "libname")
                                    libname = reader.Value;
                                if(reader.Name == "vendor")
                                    vendor = reader.Value;
                                if(reader.Name == "version")
                                    version = reader.Value;
                                if(reader.Name == "placeholderlib")
                                    placeholderlib = reader.Value;
                            }
                            
                            // A fixed requirement is looked up as libname,version(vendor). A
                            // placeholder requirement only records the placeholder name as
                            // available, without resolving it.
                            if (placeholderlib.Equals(string.Empty))
                            {
                                IManagedLibraryRepository repos = null;
                                IManagedLibrary requiredLib =  ManagedLibraryMgr.FindLibrary(libname + "," + version + "(" + vendor + ")", out repos);
                                if(requiredLib == null)
                                {
                                    LibraryRequiredByDevice.Add("The device " + stDeviceInfoName + " " + stDeviceIdVersion + " (" + stDeviceInfoVendor + ") requires as dependancy " + libname + " " + version);
                                }
                            }
                            else
                            {
                                if (!availablePlaceholders.Contains(placeholderlib))
                                    availablePlaceholders.Add(placeholderlib);
                            }
                        }
                        else if (reader.NodeType == XmlNodeType.Element && reader.Name == "ts:section" && reader.GetAttribute("name") == "placeholder-libraries")
                        {
                            // A placeholder from a device's placeholder section counts as
                            // available only when its value resolves to an installed library.
                            XmlReader reader2 = reader.ReadSubtree();

                            string stPlaceholderName = "";
                            string stPlaceholderString = "";

                            while(reader2.ReadToFollowing("ts:setting"))
                            {
                                stPlaceholderName = (reader2.GetAttribute("name"));
                                reader2.ReadToDescendant("ts:value");
                                stPlaceholderString = reader2.ReadString();

                                IManagedLibraryRepository repos = null;
                                IManagedLibrary requiredLib =  ManagedLibraryMgr.FindLibrary(stPlaceholderString, out repos);
                                if(requiredLib == null)
                                {
                                    LibraryRequiredByDevice.Add("The device " + stDeviceInfoName + " " + stDeviceIdVersion + " (" + stDeviceInfoVendor + ") requires as dependancy " + stPlaceholderString);
                                }
                                else
                                {
                                    requiredLib = null;
                                    if (!availablePlaceholders.Contains(stPlaceholderName))
                                        availablePlaceholders.Add(stPlaceholderName);
                                }
                            }
                        }
                    }
                }

				// The temporary project is created before the library pass and deleted in finally
				// after it is closed.
				string stTempProjects = System.IO.Path.GetTempFileName();
				string stProjectName = "Temp.project";
				
				File.Delete(stTempProjects);
				Directory.CreateDirectory(stTempProjects);
				
				IProject pro = SystemInstances.Engine.Projects.CreateProject(stTempProjects, stProjectName, 
					ProjectAttributes.Primary, ProjectAttributes.ProvidesLanguageModel);
				try
				{
	       			foreach (IManagedLibrary lib in allLibraries)
					{
	                    // Dependencies starting with # are placeholders. #Name must be among the
	                    // placeholders the devices made available. #Name#{guid} names a resolver:
	                    // the GUID text after the second # creates the plug-in, and Name is
	                    // resolved through whichever resolver interface the plug-in offers. A null
	                    // resolution or a load failure is reported.
	                    foreach (String requiredLibrary in lib.Dependencies)
	                    {
	                        if (!requiredLibrary.StartsWith("#"))
	                        {
	                            IManagedLibraryRepository repos = null;
	                            ManagedLibraryMgr.FindLibrary(requiredLibrary, out repos);
	                            if (repos == null)
	                            {
	                                // FindLibrary leaving its out repository null is the sign that
	                                // the dependency was not found.
	                                LibraryRequiredByDevice.Add("The library " + lib.DisplayName + " " + lib.Version + " requires as dependancy " + requiredLibrary);
	                            }
	                        }
	                        else
	                        {
	                            //placeholder not present
	                            string stPlaceholderName = requiredLibrary.Substring(1);
	                            // A placeholder without a second # carries no resolver id and
	                            // depends only on the device placeholders. With a second #, the
	                            // GUID parse below sits outside the inner try, so malformed text
	                            // ends the whole library pass through the outer catch; the error
	                            // file is still written.
	                            if (stPlaceholderName.IndexOf("#") == -1)
	                            {
	                                if (!availablePlaceholders.Contains(stPlaceholderName))
	                                    LibraryRequiredByDevice.Add("The library " + lib.DisplayName + " " + lib.Version + " requires as dependancy the placeholder #" + stPlaceholderName);
	                                continue;
	                            }
	                            //placeholder present
	                            Guid plugGuid = new Guid(stPlaceholderName.Substring(stPlaceholderName.IndexOf("#") + 1));
	                            stPlaceholderName = stPlaceholderName.Substring(0,stPlaceholderName.IndexOf("#"));
	                            string resolverError = "";
	                            try
	                            {
	                                Object plugin = ComponentManager.Singleton.CreateInstance(plugGuid);
	                                string resolution;
	                                // The older resolver interface is tried first, then the Ex
	                                // one. If the plug-in offers neither, the resolution is null
	                                // and an error line is added.
	                                if (plugin is ILibraryPlaceholderResolution)
	                                    resolution = ((ILibraryPlaceholderResolution)plugin).ResolvePlaceholder(null, stPlaceholderName, "", out resolverError);
	                                else if (plugin is ILibraryPlaceholderResolutionEx)
	                                    resolution = ((ILibraryPlaceholderResolutionEx)plugin).ResolvePlaceholder(Guid.Empty, stPlaceholderName, "", out resolverError);
	                                else
	                                    resolution = null;

	                                if(resolution == null)
	                                {
	                                    LibraryRequiredByDevice.Add("The library " + lib.DisplayName + " " + lib.Version + " requires as dependancy the placeholder #" + stPlaceholderName + ". It's not possible to resolve this placeholder with the given plugin guid.");
	                                }
	                            }
	                            catch
	                            {
	                                LibraryRequiredByDevice.Add("The library " + lib.DisplayName + " " + lib.Version + " requires as dependancy the placeholder #" + stPlaceholderName + ". It's not possible to load the resolver for the placeholder.");
	                            }
	                        }
	                    }
	                }
		        }
		        catch (System.Exception e)
		        {
			        System.Console.WriteLine(e.Message);
		        }
				finally
				{
					if(pro != null)
					{
						pro.Close();
					}
					Directory.Delete(stTempProjects, true);
				}

				// The error file is rewritten on each run, with apostrophe comment lines and the
				// local time at the top.
				using (StreamWriter errorLog = File.CreateText(stErrorList))
				{
					errorLog.WriteLine("' Check from " + System.DateTime.Now.ToLongTimeString());
					errorLog.WriteLine("' The following library dependencies were not found");
					errorLog.WriteLine("'");
					foreach(string stErrorString in LibraryRequiredByDevice)
					{
						errorLog.WriteLine(stErrorString);
					}
					errorLog.Close();

				}
			}
			catch(Exception e) 
			{
				System.Console.WriteLine(e.Message);
			}      
		}

		#endregion

		/// <summary>
		/// One parsed device list line: everything before the last / is the name, kept with its
		/// trailing /, and the last part is the version.
		/// </summary>
		private class ListOfDevicesEntry : System.IComparable
		{
			string _strDeviceName = "";
			System.Version _verDeviceVersion = new System.Version("0.0.0.0");

			public ListOfDevicesEntry(string strInputString)
			{
				char[] separators = new char[] {'/'};
				try
				{
					string[] splitStringArr = strInputString.Split(separators);
					int nlengthArr = splitStringArr.Length;
					// A line needs at least one / and a last part that System.Version.Parse
					// accepts, such as 1.2 or 1.2.3.4. Text such as 1 or 1.x throws.
					if (nlengthArr > 1)
					{
						try
						{
							_verDeviceVersion = System.Version.Parse(splitStringArr[nlengthArr - 1]);
						}
						catch
						{
							throw new System.Exception("Last part of line is no valid version number");
						}
					}
					else
						throw new System.Exception("Format <Devicename>/<Version> required");
					// Joins all parts but the last, each followed by /, so vendor/dev/2.0 gives
					// vendor/dev/.
					for (int nIndex = 0 ; nIndex < nlengthArr - 1 ; nIndex++)
						_strDeviceName = _strDeviceName + splitStringArr[nIndex] + "/";
				}
				catch (System.Exception e)
				{
					throw new System.Exception("Error parsing line \"" + strInputString + "\": " + e.Message);
				}
			}

			/// <summary>
			/// Casts its argument, so comparing with any other type throws InvalidCastException.
			/// </summary>
			public int CompareTo(object objectToCompare)
			{
				return CompareTo((ListOfDevicesEntry)objectToCompare);
			}

			/// <summary>
			/// Orders by name with the culture-aware string comparison, then by version; the
			/// initial -2 is always overwritten.
			/// </summary>
			public int CompareTo(ListOfDevicesEntry listOfDevicesEntry)
			{
				int compareResult = -2;
				if ((compareResult = (_strDeviceName.CompareTo(listOfDevicesEntry._strDeviceName))) != 0)
					return compareResult;
				if ((compareResult = (_verDeviceVersion.CompareTo(listOfDevicesEntry._verDeviceVersion))) != 0)
					return compareResult;
				return 0;
			}

			public System.Version DeviceVersion
			{
				get
				{
					return _verDeviceVersion;
				}
				set
				{
					_verDeviceVersion = value;
				}
			}

			public string DeviceName
			{
				get
				{
					return _strDeviceName;
				}
				set
				{
					_strDeviceName = value;
				}
			}
		}
		/// <summary>
		/// Exports the first non-global root text list of every top-level library in a folder to
		/// one tab-separated AllElementTextLists.csv in that folder, and imports edited texts from
		/// that file back into the same libraries. The libraries column holds full paths as found
		/// at export, so the import updates only libraries whose path still matches.
		/// </summary>
		public class VisualElementTextListExportImportUtilities
		{
			/// <summary>
			/// Rebuilds the languages and rows from the file, then opens each top-level library and
			/// updates the default and language texts of rows whose ID it already contains. No rows
			/// are created, and a library is saved only when something changed. Errors per library
			/// are swallowed. An empty path returns 1, and a missing file throws to RunRepTool.
			/// </summary>
			public static int ImportElementTextLists(string stLibraryDir)
			{
				// parameter check
				if (string.IsNullOrEmpty(stLibraryDir))
				{
					return 1;
				}

				#region "Fill structures with parsed libraries csv table"
                List<string> allLanguages = new List<string>();
				SortedDictionary<string, TextListLibrariesItem> textListItems = new SortedDictionary<string,TextListLibrariesItem>();

				// open old csv file
				FileStream fs = new FileStream(Path.Combine(stLibraryDir, "AllElementTextLists.csv"), FileMode.Open, FileAccess.Read);
				// StreamReader detects the byte order mark written by the Unicode export and drops
				// it, so the text can begin with the Id header.
				StreamReader sr = new StreamReader(fs);
				string stText = sr.ReadToEnd();

				FillTextListItemsImport(stText, allLanguages, textListItems);

				sr.Close();
				fs.Close();

				#endregion
				
				IUserManagement userMgmt = (IUserManagement)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof (IUserManagement).FullName);

				string[] aLibs = System.IO.Directory.GetFiles(stLibraryDir, "*.library", System.IO.SearchOption.TopDirectoryOnly);

				// Libraries whose file name ends in visudialogs.library are skipped, as they are
				// in the export.
				foreach (String stLibName in aLibs)
				{
					// Check to avoid lib corruption
					if( (stLibName.ToLowerInvariant()).EndsWith(@"visudialogs.library"))
					{
						continue;
					}
					IProject pro = null;
					bool bWasModifyable = false;
					bool bWasReadOnly = false;
					IMetaObject mo = null;
					bool bChanged = false;
					
					try
					{
						// The read-only flag is cleared so the library can be saved, and set again
						// in finally if it was on.
						bWasReadOnly = (File.GetAttributes(stLibName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;

						if (bWasReadOnly)
						{
							File.SetAttributes(stLibName, File.GetAttributes(stLibName) & ~FileAttributes.ReadOnly);
						}

						// Opened as the primary project with a language model; its handle is used
						// for every object lookup below.
						pro = (IProject) SystemInstances.Engine.Projects.OpenProject(stLibName, ProjectAttributes.Primary, ProjectAttributes.ProvidesLanguageModel);
						
						System.Diagnostics.Debug.Assert(pro != null, "pro != null");

						// search object
						IMetaObjectStub objectStub = null;
						bChanged = false;

						// Picks the first top-level text list object that is not a global text
						// list. If there is none, objectStub stays null, the lookup below throws,
						// and the catch leaves that library unchanged.
						foreach (Guid aGuid in SystemInstances.ObjectMgr.GetAllObjects(pro.Handle))
						{
							IMetaObjectStub objectStubTmp = SystemInstances.ObjectMgr.GetMetaObjectStub(pro.Handle, aGuid);
						
							if (objectStubTmp.ParentObjectGuid == Guid.Empty &&
								typeof(ITextListObject).IsAssignableFrom(objectStubTmp.ObjectType))
							{
								if (!typeof(IGlobalTextListObject).IsAssignableFrom(objectStubTmp.ObjectType))
								{
									objectStub = objectStubTmp;
									break;
								}
							}
						}

						// object found start modifying
						mo = SystemInstances.ObjectMgr.GetObjectToModify(pro.Handle, objectStub.ObjectGuid);

						if (mo != null)
						{
							// ContainsText is asked for the row ID and returns its row index; a
							// row whose ID is absent from the library is skipped, so the import
							// never adds rows.
							int nIdentifierIndex = -1;
							// A row applies only to libraries named in its libraries column,
							// compared with the full path that GetFiles returned.
							ITextListObject txtObj = (ITextListObject)mo.Object;
							
							// check each
							foreach (TextListLibrariesItem item in textListItems.Values)
							{
								// containing this language
								if (item._libraries.Contains(stLibName))
								{
									// this guarantees that new country codes are added
									while (txtObj.Languages.Count < allLanguages.Count)
									{
										// Missing languages are appended in the file's order, so
										// index i of the library's languages lines up with index i
										// of the row texts.
										txtObj.Languages.Add(allLanguages[txtObj.Languages.Count]);
									}

									// try to locate the identifier and check if data has changed
									if (txtObj.ContainsText(item._stID, 0, out nIdentifierIndex))
									{
										// text contained
										ITextListRow tlr = txtObj.GetTextListRowAt(nIdentifierIndex);

										// check default text
										if (!(tlr.Default).Equals(item._stDefault))
										{
											// Language text 0 is kept equal to the default, which
											// is why the loop below starts at index 1.
											tlr.Default = item._stDefault;
											tlr.LanguageTexts[0] = item._stDefault;
											bChanged = true;
										}

										// check language texts
										for(int i = 1; i < txtObj.Languages.Count; i++)
										{
											// Existing texts are replaced when they differ, and
											// missing trailing texts are appended; either case
											// marks the library as changed.
											if (tlr.LanguageTexts.Count > i)
											{
												// no new items language items added only
												System.Diagnostics.Debug.Assert(txtObj.Languages.Count == allLanguages.Count);

												// check if text has changed
												if (!(tlr.LanguageTexts[i]).Equals(item._languageTexts[i]))
												{
													// set new text
													tlr.LanguageTexts[i] = item._languageTexts[i];
													bChanged = true;
												}
											}
											else
											{
												tlr.LanguageTexts.Add(item._languageTexts[i]);
												bChanged = true;
											}
										}
									}
								}
							}
						}
					}
					catch(Exception e)
					{
						// The exception is discarded, so a failing library prints no message. The
						// finally block still stores and saves whatever was changed before the
						// failure.
						string x = e.Message; 
					}
					finally
					{
						// object has changed = save
						if (mo != null)
						{
							// The object is written back before the project is saved, and the
							// project is closed afterwards.
							if (bChanged)
							{
								SystemInstances.ObjectMgr.SetObject(mo, true, null);
							}
						}

						if(pro != null)
						{
							if (bChanged)
							{
								// Save runs only when some row changed, so untouched libraries
								// keep their file contents.
								pro.Save();
							}

							pro.Close();
						}
				
						if (bWasReadOnly && !bWasModifyable)
						{
							// The read-only flag is restored even when the import of this library
							// failed.
							File.SetAttributes(stLibName, File.GetAttributes(stLibName) | FileAttributes.ReadOnly);
						}
					}
				}

				return 0;
			}

			/// <summary>
			/// Public entry for the export: starts with empty collections and has the file written.
			/// </summary>
			public static int ExportElementTextLists(string stLibraryDir)
			{
				
				// containing all languages
				List<string> allLanguages = new List<string>();

				// containing all valid element names
				SortedDictionary<string, TextListLibrariesItem> textListItems = new SortedDictionary<string,TextListLibrariesItem>();

				return ExportElementTextLists(stLibraryDir, allLanguages, textListItems, false);
			}

			/// <summary>
			/// One text list row, keyed by ID, across libraries. It holds the default, the
			/// per-language texts, the full paths of the libraries that contain it, and conflicts
			/// where another library has a different text for the same ID and position. Conflicts
			/// are collected but never written to the file.
			/// </summary>
			private class TextListLibrariesItem
			{
				public bool _bConflicts = false;
				public string _stID = string.Empty;
				public string _stDefault = string.Empty;
				public List<string> _languageTexts = new List<string>();
				public List<string> _libraries = new List<string>();
				public List<string> _conflicts = new List<string>();
			}

			/// <summary>
			/// Counts the trailing $ characters of the current token; an odd count means the
			/// separator after it was escaped. a$ is escaped, a$$ is not, a$$$ is. The $ characters
			/// themselves stay in the text.
			/// </summary>
			static bool IsMaskedSeparator(string[] tokens , ref int nIndex)
			{
				string stCurrToken = tokens[nIndex];
					
				int length = stCurrToken.Length;
				int masksToken = 0;

				while(length > 0 && stCurrToken[length - 1] == '$')
				{
					--length;
					++masksToken;
				}

				if(masksToken % 2 == 1)
				{
					//masked
					return true;
				}
				else
				{
					return false;
				}
			}

			/// <summary>
			/// Returns the token at nIndex and moves nIndex past it. With bWithSeparator, while the
			/// current token ends in an escaping $ and a next token exists, the separator and the
			/// next token are appended. For example, tokens x$, y, z from index 0 give x$, a tab,
			/// then y, and leave nIndex at 2. An empty token is returned without joining.
			/// </summary>
			static string GetNextToken(string[] tokens , ref int nIndex, bool bWithSeparator, char cSeparator)
			{
				string stResult = tokens[nIndex];
					
				if(bWithSeparator && stResult.Length > 0)
				{
					while(tokens.Length > nIndex && IsMaskedSeparator(tokens, ref nIndex))
					{
						if(tokens.Length <= nIndex + 1)
						{
							break;
						}
						++nIndex;
						stResult += cSeparator;
						stResult += tokens[nIndex];
					}
				}
				++nIndex;
				return stResult;
			}

			/// <summary>
			/// True for text of at least three characters that starts and ends with a double quote;
			/// a bare pair of quotes is left as it is.
			/// </summary>
			static bool ExcelUtilitiesIsMasked(string st)
			{
				return st != null &&
					st.Length > 2 &&
					st.StartsWith("\"") &&
					st.EndsWith("\"");
			}

			/// <summary>
			/// Strips the outer quotes and turns each doubled quote into a single one, so "a""b"
			/// becomes a"b.
			/// </summary>
			static string ExcelUtilitiesUnMask(string st)
			{
				System.Diagnostics.Debug.Assert(st != null);

				// Remove leading and trailing quotes
				st = st.Remove(0, 1);
				st = st.Remove(st.Length - 1, 1);

				// Replace "" properly with "
				st = st.Replace("\"\"", "\"");

				return st;
			}

			/// <summary>
			/// Null, empty or unquoted text is returned unchanged.
			/// </summary>
			static string ExcelUtilitiesUnMaskIfNecessary(string st)
			{
				if (string.IsNullOrEmpty(st))
				{
					return st;
				}

				if (!ExcelUtilitiesIsMasked(st))
				{
					return st;
				}

				return ExcelUtilitiesUnMask(st);
			}

			/// <summary>
			/// Parses the text only when it begins with Id or ID; otherwise nothing is filled and
			/// the import changes nothing. The separator is the third character of the first line,
			/// the one right after Id. Lines are split on \r and \n separately, so each \r\n ending
			/// yields an empty line that the row check skips. A repeated ID makes
			/// SortedDictionary.Add throw, which ends the import.
			/// </summary>
			static int FillTextListItemsImport(string stText, List<string> allLanguages, SortedDictionary<string, TextListLibrariesItem> textListItems)
			{
				#region "Fill structures"

				// empty?
				if (stText.StartsWith("Id") || stText.StartsWith("ID"))
				{
					char[] an = new char[2];
					an[0] = '\r';
					an[1] = '\n';
					string[] allLines = stText.Split(an);

					//Get separator
					char[] separator = new char[1];
					separator[0] = allLines[0][2];

					// run through all ignoring first
					for (int i = 0; i < allLines.Length; i++)
					{
						// tokenize each line
						string[] tokens = allLines[i].Split(separator);

						if (i == 0)
						{
							// Header, search for languages
							if (tokens.Length > 2)
							{
								// The header columns from index 2 up to Libraries are the language
								// names, in file order.
								for (int j = 2 ; j < tokens.Length; j++)
								{
									if(tokens[j] == "Libraries")
									{
										//Workaround for 3.2.0.2
										break;
									}
									allLanguages.Add(tokens[j]);
								}
							}
						}
						else if (tokens.Length > 1 && tokens[0].Length > 0 )
						{
							// {E3066A9C-6844-4e51-9E33-067512B21D79}	Expert	Dep
							TextListLibrariesItem textListItem = new TextListLibrariesItem();
							// Id
							textListItem._stID = tokens[0];
							
							// Tokens from index 1 on are unquoted first, then read in file order:
							// the default, one text per known language, the empty column left by
							// the export's extra tab, and the libraries column.
							int nIndex = 1;
							
							for(int k = nIndex; k < tokens.Length; k++)
								tokens[k] = ExcelUtilitiesUnMaskIfNecessary(tokens[k]);
							
							// Default
							textListItem._stDefault = GetNextToken(tokens, ref nIndex, true, separator[0]);
							
							// All other languages
							for (int j = 0; j < allLanguages.Count; j++)
							{
								textListItem._languageTexts.Add(GetNextToken(tokens, ref nIndex, true, separator[0]));
							}
							
							GetNextToken(tokens, ref nIndex, true, separator[0]);
							
							string stLibraries = GetNextToken(tokens, ref nIndex, true, separator[0]);
							textListItem._libraries = new List<string>();
								
							// Library paths are separated by |. The trailing | written at export
							// leaves an empty part, which is dropped.
							foreach(string stCurr in stLibraries.Split(new char[] {'|'}))
							{
								if(!String.IsNullOrEmpty(stCurr))
									textListItem._libraries.Add(stCurr);
							}

							// add
							textListItems.Add(textListItem._stID, textListItem);
						}
					}
				}
				#endregion

				// no error
				return 0;
			}


			/// <summary>
			/// Collects every row of the first non-global root text list of each top-level library
			/// except those ending in visudialogs.library. Rows are merged by ID, and the language
			/// list grows in first-seen order. There is no catch, so an error in any library
			/// propagates. With bOnlyFillDictionary it stops after collecting; if an alarmmanager
			/// library was found it returns 0 without writing; otherwise it writes the file.
			/// </summary>
			static int ExportElementTextLists(string stLibraryDir, List<string> allLanguages, SortedDictionary<string, TextListLibrariesItem> textListItems, bool bOnlyFillDictionary)
			{
				// parameter check
				if (string.IsNullOrEmpty(stLibraryDir))
				{
					return 1;
				}

				// get all libraries in specified folder
				string[] aLibs = System.IO.Directory.GetFiles(stLibraryDir, "*.library", System.IO.SearchOption.TopDirectoryOnly);
				
				// containing number of conflicts detected earlier
				bool bContainsAlarmManager = false;
				int nConflicts = 0;

				#region "Fill structures with all text lists"
				
				// all libraries
				foreach (String stLibName in aLibs)
				{
					// Check to avoid lib corruption
					if( (stLibName.ToLowerInvariant()).EndsWith(@"visudialogs.library"))
					{
						continue;
					}

					// manage this now searching for message sender and replacing by IMessageBoxService
					if( ( stLibName.ToLowerInvariant()).EndsWith( @"alarmmanager.library" ))
					{
						// This only sets a flag; after collection, the method returns without
						// creating the file.
						bContainsAlarmManager = true;
					}
					
					IProject pro = null;
					bool bWasModifyable = false;
					bool bWasReadOnly = false;

					try
					{
						// The read-only flag is toggled as in the import. The object is only read
						// here, so the library is never saved.
						bWasReadOnly = (File.GetAttributes(stLibName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;

						if (bWasReadOnly)
						{
							File.SetAttributes(stLibName, File.GetAttributes(stLibName) & ~FileAttributes.ReadOnly);
						}

						pro = (IProject) SystemInstances.Engine.Projects.OpenProject(stLibName, ProjectAttributes.Primary, ProjectAttributes.ProvidesLanguageModel);
						
						System.Diagnostics.Debug.Assert(pro != null, "pro != null");

						// search object
						IMetaObjectStub objectStub = null;

						foreach (Guid aGuid in SystemInstances.ObjectMgr.GetAllObjects(pro.Handle))
						{
							IMetaObjectStub objectStubTmp = SystemInstances.ObjectMgr.GetMetaObjectStub(pro.Handle, aGuid);
						
							if (objectStubTmp.ParentObjectGuid == Guid.Empty &&
								typeof(ITextListObject).IsAssignableFrom(objectStubTmp.ObjectType))
							{
								if (!typeof(IGlobalTextListObject).IsAssignableFrom(objectStubTmp.ObjectType))
								{
									objectStub = objectStubTmp;
									break;
								}
							}
						}

						if (objectStub != null)
						{
							IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(pro.Handle, objectStub.ObjectGuid);
							ITextListObject txtObj = (ITextListObject)mo.Object;

							// store here all further languages of all libs
							foreach (string stName in txtObj.Languages)
							{
								// Languages are merged across libraries in first-seen order, but
								// each row stores texts in its own library's language positions,
								// so the columns line up only when the libraries list their
								// languages in the same order.
								if (!allLanguages.Contains(stName))
								{
									allLanguages.Add(stName);
								}
							}

							// all text lists
							for (int i = 0; i < txtObj.Count; i++)
							{
								ITextListRow tlr = txtObj.GetTextListRowAt(i);

								// contains data
								if (textListItems.ContainsKey(tlr.ID))
								{
									// A known ID records one more library and compares the texts
									// position by position, up to the shorter list, counting each
									// difference as a conflict. The first library's texts remain
									// the ones exported.
									TextListLibrariesItem item = textListItems[tlr.ID];
									item._libraries.Add(stLibName);

									// check conflicting languages
									for (int j = 0; j < tlr.LanguageTexts.Count && j < item._languageTexts.Count; j++)
									{
										if (!(item._languageTexts[j]).Equals((string)tlr.LanguageTexts[j]))
										{
											item._bConflicts = true;
											++nConflicts;
											item._conflicts.Add(item._languageTexts[j] + "|" + (string)tlr.LanguageTexts[j]);
										}
									}
								}
								else
								{
									// add new
									TextListLibrariesItem item = new TextListLibrariesItem();
									// A new ID takes its default and texts from the first library
									// that contains it.
									item._stID = tlr.ID;
									item._stDefault = tlr.Default;
									
									for (int k = 0; k  < tlr.LanguageTexts.Count; k++)
									{
										item._languageTexts.Add((string)tlr.LanguageTexts[k]);
									}

									item._libraries.Add(stLibName);

									textListItems.Add(item._stID, item);
								}
							}
						}
					}
					finally
					{
						// Closing the project and restoring the read-only flag happen in finally,
						// so they also run when a library throws and the export stops.
						if (pro != null)
						{
							pro.Close();
						}

						// re-arange file attribute to origin
						if (bWasReadOnly && !bWasModifyable)
						{
							File.SetAttributes(stLibName, File.GetAttributes(stLibName) | FileAttributes.ReadOnly);
						}
					}
				}

				// simply return for second step after writing
				if (bOnlyFillDictionary)
				{
					return 0;
				}

				// manage this now searching for message sender and replacing by IMessageBoxService
				if(bContainsAlarmManager)
				{
					// yet old system found
					return 0;
				}
				#endregion

				#region "Write pseudo-csv file"
				// unicode csv
				FileStream fs = new FileStream(Path.Combine(stLibraryDir, "AllElementTextLists.csv"), FileMode.Create);
				// The file is created anew each time as UTF-16 with a byte order mark and tab
				// separators; values are written as they are, without quoting.
				StreamWriter sr = null;

				if (fs != null)
				{
					sr = new StreamWriter(fs, System.Text.Encoding.Unicode);
				}

				// write to file stream
				string stLine = "Id\tDefault\t";
				
				// header
				sr.Write(stLine);

				// subheader languages
				for(int i = 0; i < allLanguages.Count; i++)
				{
					// Each language heading is followed by a tab, so the header reads Id, Default,
					// the languages, then Libraries.
					string lang = allLanguages[i];
					stLine = string.Format("{0}\t", lang);
					sr.Write(stLine);
				}

				// libraries subheader
				stLine = "Libraries\r\n";

				sr.Write(stLine);

				// write all items
				foreach (TextListLibrariesItem item in textListItems.Values)
				{
					// skip empty dummy item
					if (item._stID.Length != 0)
					{
						// id
						stLine = string.Format("{0}\t", item._stID);
						// A row reads ID, default, each language text, an extra tab that leaves
						// one empty column, then the library paths, each followed by |. For
						// example: id, Yes, Yes, Ja, an empty column, then
						// C:\L\A.library|C:\L\B.library|, with tabs between the columns.
						sr.Write(stLine);

						// default
						stLine = string.Format("{0}\t", item._stDefault);
						sr.Write(stLine);

						// translated
						foreach(string st in item._languageTexts)
						{
							stLine = string.Format("{0}\t", st);
							sr.Write(stLine);
						}

						// This extra tab produces the empty column that the import skips with its
						// unassigned GetNextToken call.
						sr.Write("\t");

						// libraries
						foreach (String stLib in item._libraries)
						{
							stLine = string.Format("{0}|",stLib);
							sr.Write(stLine);
						}

						// new line
						sr.Write("\r\n");
					}
				}

				// close stream
				sr.Flush();
				fs.Flush();
				sr.Close();
				fs.Close();

				return 0;
				
				#endregion
			}
		}
	}
}
