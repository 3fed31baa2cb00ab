/*
 * Collects static helpers shared by the breakpoint code: access to the breakpoint manager and
 * online UI services, lookup of the breakpoint under the caret, mapping from an editor object to
 * its signature and compiled POU, device and application naming, and opening an editor at a
 * breakpoint location. FindCurrentBreakpoint chains these pieces. It takes the editor selection
 * and finds the compiled POU through GetCompileContext and FindCompiledPOU. It asks the POU's
 * compiled breakpoint list for that source position, then picks the manager's breakpoint with the
 * same combined position and length. Apart from one static setting flag, all state lives in the
 * engine's singletons.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.OnlineUI;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.TargetSettings;

namespace PELTELOR.ElreVia.Breakpoints
{
	/// <summary>
	/// Has no instance members; every member is static and is called on the class.
	/// </summary>
	internal abstract class Common
	{
		//-----------------------------------------------------------------------------
		public static IBPManager3 BPManager{
			get{
				// Resolves the instance registered under the IBPManager interface name and casts
				// it to IBPManager3, so the registered instance has to implement that interface or
				// the cast throws.
				return (IBPManager3)(ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IBPManager).FullName));
			}
		}

		//-----------------------------------------------------------------------------
		public static IOnlineUIServices OnlineUIServices{
			get{
				return (IOnlineUIServices)(ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IOnlineUIServices).FullName));
			}
		}

		//-----------------------------------------------------------------------------
		//-----------------------------------------------------------------------------
		public static Guid ActiveApplicationGuid{
			// Returns Guid.Empty when no primary project is loaded, otherwise the primary
			// project's active application.
			get{
				IProject iActiveProject = SystemInstances.Engine.Projects.PrimaryProject;
				if (iActiveProject == null)
					return Guid.Empty;
				return iActiveProject.ActiveApplication;
			}
		}

		//-----------------------------------------------------------------------------
		#region Texts
		//-----------------------------------------------------------------------------
		internal static string GetLocationText(int nProjectHandle, Guid objectGuid, long nPosition)
		{
			// Builds text of the form "Name - position text"; any failure in the lookup returns an
			// empty string instead of throwing.
			try{
				string stName = SystemInstances.ObjectMgr.GetFullName(nProjectHandle, objectGuid);
				IMetaObject obj = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid);
				System.Diagnostics.Debug.Assert(obj != null);
				string stPosition = obj.Object.GetPositionText(nPosition);
				return string.Format("{0} - {1}", stName, stPosition);
			}
			catch{
				return string.Empty;
			}
		}

		//-----------------------------------------------------------------------------
		#endregion
		//-----------------------------------------------------------------------------

		//-----------------------------------------------------------------------------
		#region Find Breakpoints
		//-----------------------------------------------------------------------------
		public static IBP FindCurrentBreakpoint()
		{
			// Returns null at any missing link: no primary project, no frame, a front editor that
			// is not online-capable, or no online application.
			if (SystemInstances.Engine.Projects.PrimaryProject == null)
				return null;
			if (SystemInstances.Engine.Frame == null)
				return null;

			IEditorView iEditorView = SystemInstances.Engine.Frame.EditorViewInFront;
			IHasOnlineMode iHasOnlineMode = iEditorView as IHasOnlineMode;
			if (iHasOnlineMode == null)
				return null;
			if (iHasOnlineMode.OnlineState.OnlineApplication == Guid.Empty)
				return null;

			// 1) find active instruction (logic snippet, instruction object, ...)
			long nPosition;
			int nLength;
			// The selection start is the position to look up; an editor with modifiable
			// breakpoints may replace it with its own breakpoint position before the lookup.
			iEditorView.GetSelection(out nPosition, out nLength);
			if (iEditorView is IHasModifiableBreakpoints)
				nPosition = (iEditorView as IHasModifiableBreakpoints).ModifyPositionForBreakpoint(nPosition);

			long nPositionCombination = 0;
			IBreakpoint iBP_C = null;
			IBP iBreakpoint = null;

			// 2) find corresponding compiled blob
			ICompileContext iCompileContext = GetCompileContext(iHasOnlineMode.OnlineState.OnlineApplication);
			if (iCompileContext != null){
				ICompiledPOU iCompiledPOU = FindCompiledPOU(iCompileContext, iEditorView);
				if (iCompiledPOU != null){
					IBreakpointList iBreakpoints = iCompiledPOU.BreakpointList;
					if (iBreakpoints != null){
						// The compiled list is searched by the editor's object and the adjusted
						// position; a hit supplies the combined position and length that identify
						// the breakpoint in the manager.
						MySourcePosition msp = new MySourcePosition(iEditorView.Editor.ProjectHandle, iEditorView.Editor.ObjectGuid, nPosition);
						iBP_C = iBreakpoints.FindBySourcePosition(msp);
						if (iBP_C != null){
							nLength = iBP_C.Position.Length;
							nPositionCombination = iBP_C.Position.PositionCombination;
						}
					}
				}
			}

			// 3) find corresponding breakpoint (from compiled data with same position)
			if (iBP_C != null){
				// Only breakpoints of this object and instance path are scanned. The first one
				// with equal combined position and length wins. Null is returned when none matches
				// or no compiled breakpoint was found.
				IBP[] ibreakpoints = BPManager.GetBreakpoints(iHasOnlineMode.OnlineState.OnlineApplication, iEditorView.Editor.ProjectHandle, iEditorView.Editor.ObjectGuid, iHasOnlineMode.OnlineState.InstancePath);
				System.Diagnostics.Debug.Assert(ibreakpoints != null);
				foreach (IBP iBP in ibreakpoints){
					if ((iBP.Position == nPositionCombination) && (iBP.Length ==nLength)){
						iBreakpoint = iBP;
						break;
					}
				}
			}

			return iBreakpoint;
		}

		//-----------------------------------------------------------------------------
		public static ICompileContext GetCompileContext(Guid applicationGuid)
		{
			// During online state no re-compile is allowed to avoid devaiation between breakpoint
			// positions and compile date -> use the reference context which has been created online.
			ICompileContext comcon = ((ILanguageModelManager2)SystemInstances.LanguageModelMgr).GetReferenceContextIfAvailable(applicationGuid);
			if (comcon != null)
				return comcon;
			// Falls back to the regular compile context only when no reference context exists for
			// the application.
			return SystemInstances.LanguageModelMgr.GetCompileContext(applicationGuid);
		}

		//-----------------------------------------------------------------------------
		private static ISignature GetSignature(ICompileContext comcon, IMetaObjectStub mos)
		{
			// Works out which library path a matching signature carries: empty for the primary
			// project, the project Id for a library project, and the project-info display name for
			// any other project.
			IProject iProject = SystemInstances.Engine.Projects.GetProjectByHandle(mos.ProjectHandle);
			if (iProject == null)
				return null;
			string stLibraryPath = string.Empty;
			if (!iProject.Primary){
				if (iProject.Library)
					stLibraryPath = iProject.Id;
				else
					stLibraryPath = GetDisplayName(mos.ProjectHandle);
			}

			ISignature[] signatures = comcon.AllSignatures;
			// Searches the top-level signatures and one level of their sub-signatures; the first
			// whose GUID and library path both match is returned, and deeper nesting is not
			// searched.
			foreach (ISignature signature in signatures){
				if ((signature.ObjectGuid == mos.ObjectGuid) && IsLibraryPathMatch(signature.LibraryPath, stLibraryPath))
					return signature;
				else{
					ISignature[] Subsignatures = signature.SubSignatures;
					foreach (ISignature subsignature in Subsignatures){
						if ((subsignature.ObjectGuid == mos.ObjectGuid) && IsLibraryPathMatch(subsignature.LibraryPath, stLibraryPath))
							return subsignature;
					}
				}
			}

			return null;
		}

		//-----------------------------------------------------------------------------
		private static ISignature FindSignature(ICompileContext comcon, IEditorView editorView)
		{
			return FindSignature(comcon, editorView.Editor.ProjectHandle, editorView.Editor.ObjectGuid);
		}

		//-----------------------------------------------------------------------------
		internal static ISignature FindSignature(ICompileContext comcon, int nProjectHandle, Guid guidObject)
		{
			IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guidObject);

			System.Diagnostics.Debug.Assert(comcon != null);
			System.Diagnostics.Debug.Assert(mos != null);
			// directly?
			ISignature signature = GetSignature(comcon, mos);
			if (signature != null)
				return signature;

			// indirectly (is the next level always the declaration of a signature?)
			Guid guid = mos.ObjectGuid;

			// When the object itself has no signature, walks up its parents. At each parent that
			// has a signature, that parent's sub-signatures are searched for the original object
			// GUID. The walk goes on past parents without a match and returns null once the root
			// is reached.
			while (mos.ParentObjectGuid != Guid.Empty){
				mos = SystemInstances.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, mos.ParentObjectGuid);
				ISignature iParentSignature = GetSignature(comcon, mos);
				if (iParentSignature != null){
					ISignature[] Subsignatures = comcon.GetSubSignatures(mos.ObjectGuid);
					if (Subsignatures != null){
						foreach (ISignature subsignature in Subsignatures){
							if (subsignature.ObjectGuid == guid){
								return subsignature;
							}
						}
					}
				}
			}

			return null;
		}

		//-----------------------------------------------------------------------------
		internal static ICompiledPOU FindCompiledPOU(ICompileContext comcon, int nProjectHandle, Guid guidObject)
		{
			ISignature sig = FindSignature(comcon, nProjectHandle, guidObject);
			if (sig == null)
				return null;

			// For an action container, the __MAIN sub-signature replaces the container signature
			// when present, so its Id is used; otherwise the container's own Id is used.
			if (sig.POUType == PELTELOR.ElreVia.Core.LanguageModel.Operator.ActionContainer){
				ISignature mainSig = sig.GetSubSignature("__MAIN");
				if (mainSig != null)
					sig = mainSig;
			}

			return comcon.GetCompiledPOUById(sig.Id);
		}

		//-----------------------------------------------------------------------------
		internal static ICompiledPOU FindCompiledPOU(ICompileContext comcon, IEditorView editorView)
		{
			// Same lookup as the handle-and-GUID overload, using the project handle and object
			// GUID of the editor's object.
			ISignature sig = FindSignature(comcon, editorView);
			if (sig == null)
				return null;

			if (sig.POUType == PELTELOR.ElreVia.Core.LanguageModel.Operator.ActionContainer){
				ISignature mainSig = sig.GetSubSignature("__MAIN");
				if (mainSig != null)
					sig = mainSig;
			}

			return comcon.GetCompiledPOUById(sig.Id);
		}

		//-----------------------------------------------------------------------------
		private static bool IsLibraryPathMatch(string libraryPath, string projectId)
		{
			// Treats null and empty alike. Two empty values match, and exactly one empty value
			// does not. Two non-empty values compare ordinally ignoring case, so "MyLib" matches
			// "mylib".
			bool bLibraryPathEmpty = string.IsNullOrEmpty(libraryPath);
			bool bProjectIdEmpty = string.IsNullOrEmpty(projectId);
			
			if (bLibraryPathEmpty)
				return bProjectIdEmpty;

			if (bProjectIdEmpty)
				return false;

			return string.Equals(libraryPath, projectId, StringComparison.OrdinalIgnoreCase);
		}

		//-----------------------------------------------------------------------------
		#endregion
		//-----------------------------------------------------------------------------

		//-----------------------------------------------------------------------------
		public static string GetApplicationName(Guid applicationGuid)
		{
			// Returns "Device.Application" from the two stub names, with the device found by
			// walking up from the application; the asserts require a primary project, an
			// application object and a device ancestor.
			IProject iProject = SystemInstances.Engine.Projects.PrimaryProject;
			System.Diagnostics.Debug.Assert(iProject != null);
			IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(iProject.Handle, applicationGuid);
			System.Diagnostics.Debug.Assert(mos != null);
			System.Diagnostics.Debug.Assert(typeof(ApplicationObject.IApplicationObject).IsAssignableFrom(mos.ObjectType));

			Guid guidDevice = GetDeviceObjectGuid(iProject.Handle, applicationGuid);
			System.Diagnostics.Debug.Assert(guidDevice != Guid.Empty);
			IMetaObjectStub devmos = SystemInstances.ObjectMgr.GetMetaObjectStub(iProject.Handle, guidDevice);
			System.Diagnostics.Debug.Assert(devmos != null);
			
			return devmos.Name + "." + mos.Name;
		}

		//-----------------------------------------------------------------------------
		public static bool Watchpointsonly(Guid applicationGuid)
		{
			// Reads the boolean target setting online\watchpoint-only for the application's
			// device. It returns false when there is no primary project, device identification or
			// target settings.
			if (SystemInstances.Engine.Projects.PrimaryProject == null)
				return false;
			int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;

			IDeviceIdentification deviceid = GetDeviceIdentification(nProjectHandle, applicationGuid);
			if (deviceid != null){
				ITargetSettings tss = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(deviceid);
				if (tss != null)
					return tss.GetBoolValue("online\\watchpoint-only", false);
			}

			return false;
		}

		//-----------------------------------------------------------------------------
		public static IDeviceIdentification GetDeviceIdentification(int nProjectHandle, Guid applicationGuid)
		{
			// Null when the application has no device ancestor, the device object cannot be read,
			// or its object does not implement IDeviceObject.
			Guid guidDevice = GetDeviceObjectGuid(nProjectHandle, applicationGuid);

			if (guidDevice != Guid.Empty){
				IMetaObject devmos = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, guidDevice);
				if (devmos == null)
					return null;
				IDeviceObject devobj = devmos.Object as IDeviceObject;
				if (devobj == null)
					return null;

				return devobj.DeviceIdentification;
			}

			return null;
		}

		//-----------------------------------------------------------------------------
		private static Guid GetDeviceObjectGuid(int nProjectHandle, Guid applicationGuid)
		{
			// Starts at the application's parent, not at the application itself, and returns the
			// GUID of the nearest ancestor whose type implements IDeviceObject; Guid.Empty if the
			// root is reached first.
			IMetaObjectStub app = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, applicationGuid);
			System.Diagnostics.Debug.Assert(app != null);
			while(app.ParentObjectGuid != Guid.Empty){
				app = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, app.ParentObjectGuid);
				System.Diagnostics.Debug.Assert(app != null);
				if (typeof(IDeviceObject).IsAssignableFrom(app.ObjectType))
					return app.ObjectGuid; 
			}
			return Guid.Empty;
		}

		static readonly Guid GUID_PROJECTINFOOBJECT = new Guid("{11C0FC3A-9BCF-4dd8-AC38-EFB93363E521}");
		
		private static string GetDisplayName(int nProjectHandle)
		{
			// Reads the project-info object stored under a fixed GUID and formats title, version
			// and company; for example title A, version V and company C give "A, V (C)". Returns
			// empty when the object is not a project-info object.
			IMetaObject iMetaObject = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, GUID_PROJECTINFOOBJECT);
			System.Diagnostics.Debug.Assert(iMetaObject != null);
			PELTELOR.ElreVia.ProjectInfoObject.IProjectInfoObject iProjectInfo = iMetaObject.Object as PELTELOR.ElreVia.ProjectInfoObject.IProjectInfoObject;
			if (iProjectInfo == null)
				return string.Empty;

			string stTitle = iProjectInfo.GetValue("Title") as string;
			PELTELOR.ElreVia.ProjectInfoObject.IVersion iVersion = iProjectInfo.GetValue("Version") as PELTELOR.ElreVia.ProjectInfoObject.IVersion;
			string stCompany = iProjectInfo.GetValue("Company") as string;
			return string.Format("{0}, {1} ({2})", stTitle, iVersion, stCompany);
		}

		/// <summary>
		/// Two projects count as compatible when their display names are equal ignoring case; any
		/// exception while reading either name gives false.
		/// </summary>
		private static bool CheckLibraryCompatibility(int nProjectHandle1, int nProjectHandle2)
		{
			try{
				string displayName1 = Common.GetDisplayName(nProjectHandle1);
				string displayName2 = Common.GetDisplayName(nProjectHandle2);

				return string.Equals(displayName1, displayName2, StringComparison.OrdinalIgnoreCase);
			}
			catch {}

			return false;
		}

		/// <summary>
		/// Null when the registered manager is not the concrete BPManager class, so callers test
		/// for null before using the source-library members.
		/// </summary>
		internal static BPManager BPManagerImpl {
			get { return BPManager as BPManager; }
		}

		//-----------------------------------------------------------------------------
		public static bool OpenOnlineEditorView(int nProjectHandle, Guid objectGuid, long nPosition, string stInstancePath)
		{
			// Records whether the preselect state was begun, so finally ends it only in that case;
			// an exception before BeginPreselectOnlineState must not lead to the matching end
			// call.
			bool bPreselectBegun = false;
			try{
				IMetaObjectStub iMetaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
				System.Diagnostics.Debug.Assert(iMetaObjectStub != null);
				Guid viewFactoryGuid = SystemInstances.Engine.Frame.ViewFactoryManager.GetDefaultEditorViewFactory(iMetaObjectStub.ObjectType, iMetaObjectStub.EmbeddedObjectTypes);

				// Tell the code lens or whatever context to _not_ preselect instances off OC,
				// but to use the instance we want to show.
				OnlineState state;
				state.OnlineApplication = ActiveApplicationGuid;
				state.InstancePath = stInstancePath;
				OnlineUIServices.BeginPreselectOnlineState(state);
				bPreselectBegun = true;

				IEditorView iEditorView = SystemInstances.Engine.Frame.OpenEditorView(iMetaObjectStub, viewFactoryGuid, null);
				// If no editor view could be opened for this project (i.e. because of no source code), try to load the source code.
				if (iEditorView == null) {
					// Fallback for a compiled library with no editor: use a source library already
					// registered with the manager, or else offer to load one.
					IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(nProjectHandle);
					if (project != null && project.HasAttribute(ProjectAttributes.CompiledLibrary) && BPManagerImpl != null) {
						int projectHandleSource = -1;
						if (BPManagerImpl.HasSourceLibrary(project.Handle)) {
							projectHandleSource = BPManagerImpl.GetSourceLibraryProjectHandle(project.Handle);
						}
						else {
							if (SystemInstances.Engine.MessageService.Prompt(
								string.Format(Strings.PromptLoadSourceForCompiledLibrary, project.Id), PromptChoice.YesNo, PromptResult.Yes) == PromptResult.Yes) {
								bool done = false;
								// Repeats the file dialog until a compatible source library is
								// loaded or the user cancels. An incompatible choice reports an
								// error and closes that project. Any exception is shown as an
								// error. Both cases lead to another dialog.
								while (!done) {
									OpenFileDialog dlg = new OpenFileDialog();
									dlg.DefaultExt = "library";
									dlg.Filter = Strings.LoadSourceLibrary_Filter;
									dlg.Title = Strings.LoadSourceLibrary_Title;
									Guid guid = new Guid("{F393F341-518B-4b85-8025-52D3A46B5FAD}");
									PELTELOR.ElreVia.Controls.Common.FileDialogHelper.RestoreState(dlg, guid);
									if (dlg.ShowDialog(SystemInstances.FrameForm) == DialogResult.OK) {
										try {
											IProject projectSource;
											System.Diagnostics.Debug.Assert(project != null);
											// The source library opens read-only and is registered
											// as the compiled library's source only after the
											// display-name check passes.
											projectSource = SystemInstances.Engine.Projects.OpenProject(dlg.FileName, new Guid[1] { ProjectAttributes.ReadOnly });
											System.Diagnostics.Debug.Assert(projectSource != null);
											if (CheckLibraryCompatibility(projectSource.Handle, project.Handle))
											{
												BPManagerImpl.PutSourceLibrary(project.Handle, projectSource.Handle);
												projectHandleSource = BPManagerImpl.GetSourceLibraryProjectHandle(project.Handle);
												done = true;
											}
											else {
												SystemInstances.Engine.MessageService.Error(string.Format(Strings.SourceLibraryMismatch, project.Id));
												try { projectSource.Close(); }
												catch {}
											}
										}
										catch (Exception ex)
										{
											SystemInstances.Engine.MessageService.Error(ex.Message);
										}
									} else {
										done = true;
									}
									dlg.Dispose();
								}
							}
						}
						// A handle of -1 means no source was found or the user declined. Otherwise
						// the same object GUID is opened in the source project, and a failure
						// there leaves iEditorView null.
						if (projectHandleSource >= 0)
						{
							try
							{
								iMetaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandleSource, objectGuid);
								System.Diagnostics.Debug.Assert(iMetaObjectStub != null);
								viewFactoryGuid = SystemInstances.Engine.Frame.ViewFactoryManager.GetDefaultEditorViewFactory(iMetaObjectStub.ObjectType, iMetaObjectStub.EmbeddedObjectTypes);
								iEditorView = SystemInstances.Engine.Frame.OpenEditorView(iMetaObjectStub, viewFactoryGuid, null);
							}
							catch { }
						}
					}
				}

				// Selects a zero-length range at the position and lets a breakpoint-aware editor
				// place the selection itself; with no editor a warning is shown instead.
				if (iEditorView != null){
					// Highlights the complete instruction:
					if (iEditorView is IHasModifiableBreakpoints)
						(iEditorView as IHasModifiableBreakpoints).SelectPositionForBreakpoint(nPosition, 0);
					else
						iEditorView.Select(nPosition, 0);
				}
				else
				{
					SystemInstances.Engine.MessageService.Warning(Strings.NoSourceCodeAvailable);
				}

				return (iEditorView != null);
			}
			catch(PELTELOR.ElreVia.Core.Objects.InvalidObjectGuidException){
				// in case the Navigate-Location is no Guid of an meta model object
				return false;
			}
			finally{
				if (bPreselectBegun)
					OnlineUIServices.EndPreselectOnlineState();
			}
		}
		//-----------------------------------------------------------------------------
		#region Settings
		static bool s_bEnableNewBreakpointsImmediately = false;

		//-----------------------------------------------------------------------------
		public static bool EnableNewBreakpointsImmediately{
			// Shared static flag, false until set; every caller in the process sees the same
			// value.
			get{
				return s_bEnableNewBreakpointsImmediately;
			}
			set{
				s_bEnableNewBreakpointsImmediately = value;
			}
		}
		//-----------------------------------------------------------------------------
		#endregion
		//-----------------------------------------------------------------------------
	}
}
