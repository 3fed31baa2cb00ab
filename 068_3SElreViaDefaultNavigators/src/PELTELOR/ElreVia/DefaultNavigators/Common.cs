using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Views;

using PELTELOR.ElreVia.NavigatorControl;
using PELTELOR.ElreVia.SourceControl;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DefaultNavigators
{
	/// <summary>
	/// Code-Behind class for the DefaultNavigator plugin. This class contains
	/// code that must be called by all navigators of the plugin.
	/// </summary>
	internal abstract class Common
	{
		// GUID for the EditObject command
		private static readonly Guid GUID_EDITOBJECT = new Guid("{42F6ACB9-BD6E-42e7-94BB-6E2A03973B83}");

		private static ISourceControl s_sourceControl = null;
		private static IDeviceController s_deviceController = null;
		private static ICodeIndicatorService s_codeIndicatorService = null;

		/// <summary>
		/// Icons are loaded once, when the class is first used, and shared by all navigators.
		/// </summary>
		private static readonly Icon ICON_SOURCECONTROLBOUND = SystemInstances.Engine.ResourceManager.GetIcon(typeof(Common), "PELTELOR.ElreVia.DefaultNavigators.Resources.SourceControl_Bound.ico");
		private static readonly Icon ICON_SOURCECONTROLBOUNDCHECKEDOUTTOME = SystemInstances.Engine.ResourceManager.GetIcon(typeof(Common), "PELTELOR.ElreVia.DefaultNavigators.Resources.SourceControl_Bound_CheckedOutToMe.ico");
		private static readonly Icon ICON_SOURCECONTROLBOUNDCHECKEDOUTTOSBELSE = SystemInstances.Engine.ResourceManager.GetIcon(typeof(Common), "PELTELOR.ElreVia.DefaultNavigators.Resources.SourceControl_Bound_CheckedOutToSbElse.ico");
		private static readonly Icon ICON_SOURCECONTROLBOUNDFOREIGN = SystemInstances.Engine.ResourceManager.GetIcon(typeof(Common), "PELTELOR.ElreVia.DefaultNavigators.Resources.SourceControl_BoundForeign.ico");
		private static readonly Icon ICON_SOURCECONTROLBOUNDFOREIGNCHECKEDOUTTOME = SystemInstances.Engine.ResourceManager.GetIcon(typeof(Common), "PELTELOR.ElreVia.DefaultNavigators.Resources.SourceControl_BoundForeign_CheckedOutToMe.ico");
		private static readonly Icon ICON_SOURCECONTROLBOUNDFOREIGNCHECKEDOUTTOSBELSE = SystemInstances.Engine.ResourceManager.GetIcon(typeof(Common), "PELTELOR.ElreVia.DefaultNavigators.Resources.SourceControl_BoundForeign_CheckedOutToSbElse.ico");
		private static readonly Icon ICON_MODULEOK = SystemInstances.Engine.ResourceManager.GetIcon(typeof(Common), "PELTELOR.ElreVia.DefaultNavigators.Resources.Module_Ok.ico");
		private static readonly Icon ICON_MODULEERROR = SystemInstances.Engine.ResourceManager.GetIcon(typeof(Common), "PELTELOR.ElreVia.DefaultNavigators.Resources.Module_Error.ico");
		private static readonly Icon ICON_MODULENOLICENSE = SystemInstances.Engine.ResourceManager.GetIcon(typeof(Common), "PELTELOR.ElreVia.DefaultNavigators.Resources.Module_NoLicense.ico");
		private static readonly Icon ICON_EMPTY = SystemInstances.Engine.ResourceManager.GetIcon(typeof(Common), "PELTELOR.ElreVia.DefaultNavigators.Resources.Empty.ico");
		private static readonly Icon ICON_MODULEREDUNDANCYPASSIVE = SystemInstances.Engine.ResourceManager.GetIcon(typeof(Common), "PELTELOR.ElreVia.DefaultNavigators.Resources.Module_RedundancyPassive.ico");
		private static readonly Icon ICON_MODULEUNKNOWN = SystemInstances.Engine.ResourceManager.GetIcon(typeof(Common), "PELTELOR.ElreVia.DefaultNavigators.Resources.Module_Unknown.ico");
		private static readonly Icon ICON_MODULEDIAGNOSIS = SystemInstances.Engine.ResourceManager.GetIcon(typeof(Common), "PELTELOR.ElreVia.DefaultNavigators.Resources.Module_Diagnosis.ico");
		private static readonly Icon ICON_MODULEWARNING = SystemInstances.Engine.ResourceManager.GetIcon(typeof(Common), "PELTELOR.ElreVia.DefaultNavigators.Resources.Module_Warning.ico");

		#region Callback Functions

		// Callback function to filter objects
		public static bool FilterCallback(
			INavigatorControl control,
			IMetaObjectStub mos,
			object data
			)
		{
			// check type of data, default is show all
			PELTELOR.ElreVia.DefaultNavigators.Filter type = Filter.All;
			// Data that is not a Filter falls back to showing everything.
			if (data != null && data is Filter)
				type = (PELTELOR.ElreVia.DefaultNavigators.Filter)data;

			Type objectType = mos.ObjectType;
			Debug.Assert(objectType != null);

			// #10816: check whether filter is on !hidden! objects (before checking show/get) because hidden objects 
			// can have children like view and state nodes that need to be shown as well (e.g. header and declaration)
			bool hidden = IsHidden(mos);
			// IsHidden also walks ancestors, so a hidden parent hides all of its descendants.
			bool isFolder = typeof(IFolderObject).IsAssignableFrom(objectType);
			if (hidden)
				return false;

			if (isFolder)
			{
				// check whether mo is part of structured view
				IStructuredView sv = SystemInstances.ObjectMgr.GetStructuredView(mos.ProjectHandle, control.StructuredViewGuid);
				Debug.Assert(sv != null);
				// Folders are shown only if they belong to this control's structured view.
				return sv.GetNode(mos.ObjectGuid) != null;
			}

			// check whether mo has correct device or pou type
			IMetaObjectStub root = GetRoot(mos);
			Debug.Assert(root != null);
			Type type1 = root.ObjectType;
			Debug.Assert(type1 != null);
			bool isDevice =
				typeof(IDeviceObject).IsAssignableFrom(type1) ||
				typeof(IDeviceObject).IsAssignableFrom(type1);
			bool isModuleInstance = typeof(PELTELOR.ElreVia.Composer.IModuleInstanceObject).IsAssignableFrom(type1);

			switch (type)
			{
				case Filter.Devices:
					return isDevice;
				case Filter.POUs:
					// The POU filter hides both device and module instance trees.
					return !isDevice && !isModuleInstance;
				case Filter.All:
				default:
					return true;
			}

		}

		// Callback function to render text and icons for the objects.
		public static void RenderingCallback(
			INavigatorControl control,
			IMetaObjectStub mos,
			object data,
			ref string stText,
			ref Color foreColor,
			ref Color backColor,
			ref FontStyle fontStyle,
			ref Icon[] decoratingIcons
			)
		{
			Color defaultForeColor = foreColor;
			List<Icon> icons = new List<Icon>();

			// #24702: Check if this meta object is the active application and set the font style accordingly
			IProject primaryProject = SystemInstances.Engine.Projects.PrimaryProject;
			// Only the active application of the primary project is drawn bold.
			if (primaryProject != null && primaryProject.Handle == mos.ProjectHandle && primaryProject.ActiveApplication == mos.ObjectGuid)
				fontStyle = FontStyle.Bold;

			// #15191: Do not render intermediate composites of updating the meta object manager
			int id;
			// Returning here leaves stText and decoratingIcons as the caller passed them, but a
			// Bold style set above is kept.
			if (SystemInstances.ObjectMgr is IObjectManager2)
			{
				if (!(SystemInstances.ObjectMgr as IObjectManager2).IsObjectLoaded(mos.ProjectHandle, mos.ObjectGuid))
					return;
			}
			else if (!SystemInstances.ObjectMgr.IsLoadProjectFinished(mos.ProjectHandle, out id))
				return;

			if (typeof(ILogicalDevice).IsAssignableFrom(mos.ObjectType))
			{
				IMetaObject deviceObject = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
				ILogicalDevice logicalDevice = (ILogicalDevice)deviceObject.Object;
				// Example: a physical device mapped to A and B gets " [->A, B] " appended. A
				// non-physical one gets " [<-A, B] ". Entries that are not mapped are skipped, and
				// if none are mapped nothing is appended.
				if (logicalDevice.MappedDevices.Count > 0)
				{
					string mappedDevicesString = string.Empty;
					bool alreadyMapped = false;
					foreach (IMappedDevice mappedDevice in logicalDevice.MappedDevices)
					{
						if (mappedDevice.IsMapped)
						{
							if (alreadyMapped)
								mappedDevicesString += ", ";
							else
								if (logicalDevice.IsPhysical)
									mappedDevicesString += " [->";
								else
									mappedDevicesString += " [<-";
							mappedDevicesString += mappedDevice.MappedDevice;
							alreadyMapped = true;
						}
					}
					if (!string.IsNullOrEmpty(mappedDevicesString))
					{
						mappedDevicesString += "] ";
						stText += mappedDevicesString;
					}
				}
			}

			// Online state is shown only for objects of the primary project.
			if (typeof(IOnlineApplicationObject).IsAssignableFrom(mos.ObjectType) && primaryProject != null && primaryProject.Handle == mos.ProjectHandle)
			{
				IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(mos.ObjectGuid);
				if (application != null && application.IsLoggedIn)
				{
					// Green background only while logged in.
					backColor = Color.LightGreen;
					// Show state of application in title bar
					switch (application.ApplicationState)
					{
						case ApplicationState.Empty:
						case ApplicationState.NotExecutable:
							// do nothing; it's too confusing :)
							break;
						case ApplicationState.Stop:
						case ApplicationState.Run:
						case ApplicationState.Load:
						case ApplicationState.MulticoreRun:
						case ApplicationState.MulticoreStop:
							// do not show state for trace objects
							if (typeof(PELTELOR.ElreVia.TraceObject.ITraceObject).IsAssignableFrom(mos.ObjectType))
								break;

							// add the state to the text
							string appState = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), application.ApplicationState.ToString());
							stText += " [" + appState + "]";
							break;

						default:
							break;
					}
				}
			}

			else if (typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType) && primaryProject != null && primaryProject.Handle == mos.ProjectHandle)
			{
				// Show 'connected' node in title bar
				IOnlineDevice onlineDevice = SystemInstances.OnlineMgr.GetOnlineDevice(mos.ObjectGuid);
				if (onlineDevice != null && onlineDevice.IsConnected)
				{
					backColor = Color.LightGreen;
					string deviceState = SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "DeviceStateConnected");
					stText += " [" + deviceState + "]";

				}
				// Show name in title bar
				IMetaObject deviceObject = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
				IDeviceObject device = (IDeviceObject)deviceObject.Object;
				stText += " (" + device.DeviceInfo.Name + ")";				
				
				// #20600
				if (device.Disable)
					foreColor = Color.LightGray;
				// Exclude takes precedence over simulation mode; either one replaces any earlier
				// font style.
				if (device.Exclude)
					fontStyle = FontStyle.Strikeout;
				else
					if (device is IDeviceObject4 && (device as IDeviceObject4).SimulationMode)
						fontStyle = FontStyle.Italic;
			}
			else if (typeof(PELTELOR.ElreVia.POUObject.IPOUObject).IsAssignableFrom(mos.ObjectType))
			{
				// #32224: check whether this pou is a PROGRAM, FUNCTION_BLOCK or FUNCTION
				IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
				Debug.Assert(mo != null);
				PELTELOR.ElreVia.POUObject.IPOUObject pou = mo.Object as PELTELOR.ElreVia.POUObject.IPOUObject;
				Debug.Assert(pou != null);
				string declarationSnippet = pou.Interface.GetDeclarationSnippet();
				if (declarationSnippet != null)
				{
					IToken token = null;
					IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(declarationSnippet, false, false, false, false);
					Debug.Assert(scanner != null);
					Operator type = Operator.UnknownOrEmpty;
					while (true)
					{
						// The first operator token of the declaration snippet decides the kind.
						// Other kinds add no suffix.
						if (scanner.GetNext(ref token) == TokenType.EndOfText)
							break;
						if (token.Type == TokenType.Operator)
						{
							type = scanner.GetOperator(token);
							break;
						}
					}

					switch (type)
					{
						case Operator.PROGRAM:
							stText += " (PRG)";
							break;
						case Operator.FUNCTION_BLOCK:
							stText += " (FB)";
							break;
						case Operator.FUNCTION:
							stText += " (FUN)";
							break;
					}
				}
			}
			else if (typeof(PELTELOR.ElreVia.DUTObject.IDUTObject).IsAssignableFrom(mos.ObjectType))
			{
				IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid);
				Debug.Assert(mo != null);
				PELTELOR.ElreVia.DUTObject.IDUTObject dut = mo.Object as PELTELOR.ElreVia.DUTObject.IDUTObject;
				Debug.Assert(dut != null);
				string declarationSnippet = dut.Interface.GetDeclarationSnippet();
				if (declarationSnippet != null)
				{
					IToken token = null;
					IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(declarationSnippet, false, false, false, false);
					Debug.Assert(scanner != null);
					Operator type = Operator.UnknownOrEmpty;
					while (true)
					{
						// Scans for the TYPE keyword, then takes the next operator after it. For
						// "TYPE T : STRUCT ..." this gives STRUCT. The outer loop stops once a
						// kind is found.
						if (scanner.GetNext(ref token) == TokenType.EndOfText || type != Operator.UnknownOrEmpty)
							break;
						if (token.Type == TokenType.Operator && scanner.GetOperator(token) == Operator.TYPE)
						{
							while (true)
							{
								if (scanner.GetNext(ref token) == TokenType.EndOfText)
									break;
								if (token.Type == TokenType.Operator)
								{
									type = scanner.GetOperator(token);
									break;
								}
							}
						}
					}

					switch (type)
					{
						case Operator.STRUCT:
							stText += " (STRUCT)";
							break;
						case Operator.ENUM:
							stText += " (ENUM)";
							break;
					}
				}
			}

			switch (CodeIndicatorService.GetState(mos))
			{
				case CodeIndicatorState.Error:
					foreColor = Color.Blue;
					break;
				case CodeIndicatorState.Warning:
					foreColor = Color.Gray;
					break;
			}

			bool excludedFromBuild = false;
			// #11360, #11358
			if (IsExcludedFromBuild(mos))
			{
				// Excluded from build overrides the code indicator colour and later suppresses the
				// device status icon.
				foreColor = Color.Teal;
				excludedFromBuild = true;
			}


			// Source Control Driver Availability check
			// #17067 don't show source control information for foreign project handles
			if (SourceControl != null && SourceControl.UseSourceControl && SystemInstances.Engine.Projects.PrimaryProject != null &&
				mos.ProjectHandle == SystemInstances.Engine.Projects.PrimaryProject.Handle)
			{
				ISourceControlBinding binding = SourceControl.GetBinding(mos.ObjectGuid);

				string owner = null;
				bool checkedOutToMe = false;
				bool locked = SourceControl.IsCheckedOut(mos.ObjectGuid, ref owner, ref checkedOutToMe);

				// Objects without a binding still get ICON_EMPTY, so while source control is
				// active the source-control slot always comes first in the icon list, before any
				// device icon.
				Icon sourceIcon = ICON_EMPTY;
				if (binding != null)
				{
					// A binding is foreign if host or location differ (ignoring case) or the port
					// differs.
					bool boundToForeignSS = string.Compare(SourceControl.Host, binding.Host, StringComparison.OrdinalIgnoreCase) != 0 ||
							   SourceControl.Port != binding.Port ||
							   string.Compare(SourceControl.Location, binding.Location, StringComparison.OrdinalIgnoreCase) != 0;

					if (boundToForeignSS)
					{
						// Checked out to me takes precedence over checked out by someone else.
						if (checkedOutToMe)
							sourceIcon = ICON_SOURCECONTROLBOUNDFOREIGNCHECKEDOUTTOME;
						else if (locked)
							sourceIcon = ICON_SOURCECONTROLBOUNDFOREIGNCHECKEDOUTTOSBELSE;
						else
							sourceIcon = ICON_SOURCECONTROLBOUNDFOREIGN;
					}
					else
					{
						if (checkedOutToMe)
							sourceIcon = ICON_SOURCECONTROLBOUNDCHECKEDOUTTOME;
						else if (locked)
							sourceIcon = ICON_SOURCECONTROLBOUNDCHECKEDOUTTOSBELSE;
						else
							sourceIcon = ICON_SOURCECONTROLBOUND;
					}
				}
				if (sourceIcon != null)
					icons.Add(sourceIcon);
			}

			// Device Availability Check
			if (DeviceController != null && !excludedFromBuild)
			{
				Icon deviceIcon = ICON_EMPTY;
				if (typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType) ||
					typeof(IExplicitConnector).IsAssignableFrom(mos.ObjectType))
				{
					IModuleRuntimeInfo[] moduleInfos = DeviceController.GetDeviceInfo(mos.ProjectHandle, mos.ObjectGuid);

					ModuleStatus moduleStatus = 0;
					bool allModulesOk = true;
					bool ok = false;

					// Only modules with StatusAvailable take part. If none has it, ok stays false
					// and no device icon is added at all, not even ICON_EMPTY.
					foreach (IModuleRuntimeInfo moduleInfo in moduleInfos)
					{
						if ( moduleInfo.StatusAvailable )
						{
							ok = true;
							if ((moduleInfo.Status & ModuleStatus.OK) != ModuleStatus.OK)
								allModulesOk = false;
							// Each module's status has the listed flags masked out and the
							// results of all modules are ORed into moduleStatus, so one module's
							// bits are never cleared by another's.
							ModuleStatus check = moduleInfo.Status & ~(ModuleStatus.OK | ModuleStatus.Warning | ModuleStatus.Unknown | ModuleStatus.Unused | ModuleStatus.ByOtherConfiguration);
							moduleStatus |= check;
						}
					}

					// #16047: use LightGray (greyed out) for all modules if not all modules are OK
					if (!allModulesOk)
						foreColor = Color.LightGray;

					// A device icon is added only when at least one module reported a status.
					if (ok)
					{
						{
							if (allModulesOk)
								foreColor = defaultForeColor;
							// Any bit besides NoLicense selects a status icon. ByRedundancyPassive
							// wins over everything; Diagnosis and Warning get their own icon only
							// when they are the only bit set.
							if (((int)moduleStatus & ~(int)ModuleStatus.NoLicense) != (int)(0))
							{
								if (((int)moduleStatus & (int)(ModuleStatus.ByRedundancyPassive)) != (int)(0))
									deviceIcon = ICON_MODULEREDUNDANCYPASSIVE;
								else if ((int)moduleStatus == (int)(ModuleStatus.Diagnosis))
									deviceIcon = ICON_MODULEDIAGNOSIS;
								else if ((int)moduleStatus == (int)(ModuleStatus.Warning))
									deviceIcon = ICON_MODULEWARNING;
								else
									deviceIcon = ICON_MODULEERROR;
							}
							else if (((int)moduleStatus & (int)ModuleStatus.NoLicense) != (int)(0))
								deviceIcon = ICON_MODULENOLICENSE;
							else
							{
								// Check if Task Deployment is available (#10914)
								bool taskDeploymentAvailable = false;
								IMetaObjectStub root = GetRoot(mos);
								if (root != null)
								{
									IMetaObject moduleObject = SystemInstances.ObjectMgr.GetObjectToRead(root.ProjectHandle, root.ObjectGuid);
									IDeviceObject2 io = moduleObject.Object as IDeviceObject2;
									if (io != null && io.DriverInfo is IDriverInfo4)
									{
										IDriverInfo4 di = io.DriverInfo as IDriverInfo4;
										Guid ioAppGuid = di.IoApplication;
										if (SystemInstances.ObjectMgr.ExistsObject(mos.ProjectHandle, ioAppGuid))
										{
											IOnlineApplication application = SystemInstances.OnlineMgr.GetApplication(ioAppGuid);
											if (application != null)
											{
												taskDeploymentAvailable = true;
												if (application.ApplicationState == ApplicationState.Stop && !di.UpdateIOsInStop)
													deviceIcon = ICON_MODULEUNKNOWN;
												else
													deviceIcon = ICON_MODULEOK;
											}
										}
									}
								}
								if (!taskDeploymentAvailable)
									deviceIcon = ICON_MODULEOK;
							}
							icons.Add(deviceIcon);
						}
					}
				}
			}

			// Replaces the caller's array entirely; it may be empty.
			decoratingIcons = icons.ToArray();
		}

		/// <summary>
		/// Gets the root of a meta object stub.
		/// </summary>
		/// <param name="mos">Meta object stub to get the root of</param>
		/// <returns>
		/// Meta object stub which has no parent or null if there was an error.
		/// </returns>
		public static IMetaObjectStub GetRoot(IMetaObjectStub mos)
		{
			Debug.Assert(mos != null);
			// Follows parent links until an object with an empty parent GUID is reached.
			while (mos.ParentObjectGuid != Guid.Empty)
				mos = SystemInstances.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, mos.ParentObjectGuid);
			return mos;
		}

		private static bool IsHidden(IMetaObjectStub mos)
		{
			while (true)
			{
				if (typeof(IHiddenObject).IsAssignableFrom(mos.ObjectType))
					return true;

				if (mos.ParentObjectGuid == Guid.Empty)
					return false;

				mos = SystemInstances.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, mos.ParentObjectGuid);
			}
		}

		// #11360, #11358
		/// <summary>
		/// Determines whether this meta object is excluded from build or not
		/// </summary>
		/// <param name="mos">the meta object to check</param>
		/// <returns>true, if this meta object is excluded from build</returns>
		private static bool IsExcludedFromBuild(IMetaObjectStub mos)
		{
			// Uses the language model's answer when available. The fallback checks only the
			// object's own properties, not its parents'.
			if (SystemInstances.LanguageModelMgr is ILanguageModelManager17)
				return (SystemInstances.LanguageModelMgr as ILanguageModelManager17).IsExcludedFromBuild(mos.ProjectHandle, mos.ObjectGuid);

			foreach (IObjectProperty p in mos.Properties)
				if (p is IBuildProperty && (p as IBuildProperty).ExcludeFromBuild)
					return true;

			return false;
		}

		// Callback function if the user performs an action on an object in the navigator control
		public static void OnPerformAction(object sender, EventArgs e)
		{
			// The global selection is updated before the edit command is queried and run.
			UpdateGlobalSelection(sender as INavigatorControl);

			// Get Edit Object command
			IStandardCommand command = SystemInstances.Engine.CommandManager.GetCommand(GUID_EDITOBJECT) as IStandardCommand;

			bool enabled, visible;
			// Prefers the command manager's view of enabled and visible; otherwise the command
			// itself is asked.
			if ( SystemInstances.Engine.CommandManager is ICommandManager3 )
			{
				enabled = ((ICommandManager3)SystemInstances.Engine.CommandManager).GetCommandEnabled(GUID_EDITOBJECT);
				visible = ((ICommandManager3)SystemInstances.Engine.CommandManager).IsCommandVisible(GUID_EDITOBJECT, true);
			}
			else
			{
				enabled = command.Enabled;
				visible = command.IsVisible(true);
			}

			if (command != null && enabled && visible)
			{
				// Without ICommandManager2 the command runs in batch form; null arguments mean
				// nothing is executed.
				if (SystemInstances.Engine.CommandManager is ICommandManager2)
				{
					((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteStandardCommand(GUID_EDITOBJECT, true);
				}
				else
				{
					string[] args = command.CreateBatchArguments();
					if (args != null)
						command.ExecuteBatch(args);
				}
			}
		}

		public static void OnSelectionChanged(object sender, EventArgs e)
		{
			UpdateGlobalSelection(sender as INavigatorControl);
		}

		public static void OnFocusEnter(object sender, EventArgs e)
		{
			UpdateGlobalSelection(sender as INavigatorControl);
		}

		// Callback function if the user on an object in the navigator control
		public static void OnPopupContextMenu(object sender, EventArgs e)
		{
			// The menu opens at the current mouse position in the sender's client coordinates; the
			// sender must be a Control or the cast throws.
			SystemInstances.Engine.Frame.DisplayContextMenu(
				GUID_EDITOBJECT,
				null,
				null,
				(Control)sender,
				((Control)sender).PointToClient(Control.MousePosition)
				);
		}

		#endregion Callback Functions

		/// <summary>
		/// Gets the system service for the source control component (null if the system service
		/// is not available.
		/// </summary>
		public static ISourceControl SourceControl
		{
			get
			{
				// A missing service is not cached, so availability is checked again on every
				// access until it appears. Once found, the instance is kept for the lifetime of
				// the process.
				if (s_sourceControl == null && ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(ISourceControl).FullName))
					s_sourceControl = (ISourceControl)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ISourceControl).FullName);
				return s_sourceControl;
			}
		}

		/// <summary>
		/// Gets the device controller service (null if the system service is not available)
		/// </summary>
		public static PELTELOR.ElreVia.DeviceObject.IDeviceController DeviceController
		{
			get
			{
				if (s_deviceController == null && ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(PELTELOR.ElreVia.DeviceObject.IDeviceController).FullName))
					s_deviceController = (PELTELOR.ElreVia.DeviceObject.IDeviceController)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(PELTELOR.ElreVia.DeviceObject.IDeviceController).FullName);
				return s_deviceController;
			}
		}

		/// <summary>
		/// Gets the system service for the code indicator component (null if the system service is not available)
		/// </summary>
		public static ICodeIndicatorService CodeIndicatorService
		{
			get
			{
				if (s_codeIndicatorService == null && ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(ICodeIndicatorService).FullName))
					s_codeIndicatorService = (ICodeIndicatorService)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(ICodeIndicatorService).FullName);
				return s_codeIndicatorService;
			}
		}

		// Update global selection - this is a workaround for the missing UI flag mechanism.
		// It's basically an application state save/restore mechanism initiated after
		// navigation by user interface means. 
		// #16187
		// #31366: only update global selection if navigator control specifies that it supports this
		private static void UpdateGlobalSelection(INavigatorControl control)
		{
			if (control != null)
			{
				INavigatorControl6 control6 = control as INavigatorControl6;
				// Controls that do not implement INavigatorControl6 always update the global
				// selection.
				if (control6 != null && !control6.UpdateGlobalSelection)
					return;
				IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(control.ProjectHandle);
				// An unknown project handle leaves the selection unchanged.
				if (project != null)
					project.SelectedSVNodes = control.SelectedSVNodes;
			}
		}
	}
}
