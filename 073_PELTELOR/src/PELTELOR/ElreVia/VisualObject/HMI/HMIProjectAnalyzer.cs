namespace PELTELOR.ElreVia.VisualObject.HMI {
	using System;
	using System.Collections.Generic;
	using System.Text;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Core.Device;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Core.Messages;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Core.Online;
	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.DeviceObject;
	using PELTELOR.ElreVia.PlcLogicObject;
	using PELTELOR.ElreVia.POUObject;
	using PELTELOR.ElreVia.ImplementationObject;
	using PELTELOR.ElreVia.VarDeclObject;
	using PELTELOR.ElreVia.DataSourceObject;
	using PELTELOR.ElreVia.ApplicationObject;
	using PELTELOR.ElreVia.TaskConfig;
	using PELTELOR.ElreVia.ImagePool;
	using PELTELOR.ElreVia.TextList;
	using PELTELOR.ElreVia.LibManObject;
	using PELTELOR.ElreVia.RepositoryElementsResolver;
	using PELTELOR.ElreVia.VisuGenerated;
	using PELTELOR.ElreVia.VisualObject;
	using PELTELOR.ElreVia.VisualElem;
	using PELTELOR.ElreVia.VisualStyles;
	using PELTELOR.ElreVia.VisualEditor;
	using PELTELOR.ElreVia.TextDocument;
	using PELTELOR.ElreVia.STObject;
	using PELTELOR.ElreVia.UnitConversionObject;
	using PELTELOR.ElreVia.AlarmConfigurationObjects;
	using System.Diagnostics;
	using System.Resources;
	using System.Reflection;
	using Utilities = PELTELOR.ElreVia.VisualObject.Utilities;
	using NetworkScanFlag = PELTELOR.ElreVia.VisualObject.HMISourceCommunicationNetworkScanFlags;
	
	/// <summary>
	/// This class supports reading the HMI configuration and building the necessary
	/// internal objects (POUs, VisuObjects and such) to be seen to the user only
	/// by triggering the usual build (by pressing F11).
	/// </summary>
	internal class HMIProjectAnalyzer {
		/// <summary>
		/// The types of the objects that are copied from the source application to the HMI application.
		/// </summary>
		private static readonly Type[] ObjectTypesToCopyFromAppToHMI = new Type[] {
			typeof(IImagePoolObject),
			typeof(ITextListObject),
		};

		private Guid _gdSourceApplication;
		private Guid _gdSourceDevice;
		private readonly HMIApplicationBuilder _appBuilder;

		// Infos computed in AnalyzeProject

		private SynchronizingObjects _synchronizedVisus = new SynchronizingObjects();
		private SynchronizingObjects _synchronizedOtherObjects = new SynchronizingObjects();
		private SynchronizingObjects _synchronizedUnitConversions = new SynchronizingObjects();

		private bool _bExistsDevice = false;
		private bool _bUpdateDevice = false;
		private bool _bAssignHMIDeviceCommunication = false;

		private bool _bVisusChanged = false;
		private bool _bUnitConversionExist = false;

		private List<IMetaObjectStub> _lstVisualizationsToCheck = new List<IMetaObjectStub>();

		private bool _bRemoveLoginCode = false;
		private bool _bAddLoginCall = false;
		private bool _bRemoveLoginCall = false;
		private bool _bActivateLoginDlg = false;
		private bool _bDeactivateLoginDlg = false;

		private bool _bAddVisuTask = false;
		private bool _bAddDataServerTask = false;

		private CreateOrUpdateObject _VisuManagerInfo = new CreateOrUpdateObject();
		private CreateOrUpdateObject _TargetVisuInfo = new CreateOrUpdateObject();
		private CreateOrUpdateObject _DataserverInfo = new CreateOrUpdateObject();
		private CreateOrUpdateObject _DatasourceInfo = new CreateOrUpdateObject();

		private List<LibraryReferenceNode> _lstLibrariesToAdd = new List<LibraryReferenceNode>();
		private List<long> _lstLibrayIdsToDelete = new List<long>();

		private CreateOrUpdateObject _LoginCodeInfo = new CreateOrUpdateObject();

		/// <summary>
		/// Indicates if the visu objects in all visualized objects
		/// need to be checked.
		/// </summary>
		private bool _bVisuCheckNecessary = false;

		/// <summary>
		/// Constructs the <see cref="HMIProjectAnalyzer"/>.
		/// </summary>
		/// <param name="appBuilder">The application builder we are working on.</param>
		internal HMIProjectAnalyzer(HMIApplicationBuilder appBuilder) {
			Debug.Assert(appBuilder != null, "appBuilder != null");
			_appBuilder = appBuilder;
			// The HMI object must sit below an application. That application is the source for
			// every comparison the analyzer makes.
			_gdSourceApplication = Utilities.GetApplicationGuid(SystemInstances.ObjectMgr.GetMetaObjectStub(
				ProjectHandle, ((IObject)HMIObject).MetaObject.ObjectGuid));

			if (_gdSourceApplication == Guid.Empty) {
				throw new HMIBuildFatalException("HMI-Object does not belong to an application");
			}

			// The device above the source application is needed for the same-device communication
			// check.
			_gdSourceDevice = Utilities.GetParentDeviceObjectStub(ProjectHandle, _gdSourceApplication).ObjectGuid;

			ICompileContext5 comcon = GetCompileInformation();
			Debug.Assert(comcon != null, "comcon != null");

			bool bDummy;
			// The source application must be compiled and up to date. The out value is not used.
			if (!comcon.IsUpToDate(out bDummy)) {
				throw new HMIBuildException(HMIMessages.ApplicationNotUpToDate);
			}
		}

		/// <summary>
		/// Gets the data id of the source application of the HMI device to build.
		/// </summary>
		public Guid DataId {
			get {
				Guid dummy1 = Guid.Empty, gdRet = Guid.Empty;

				// Only the second id is returned. AnalyzeHMIDevice compares it with the DataGuid
				// stored on the HMI application.
				SystemInstances.LanguageModelMgr.GetCompiledIds(GetCompileInformation().ApplicationGuid, ref dummy1, ref gdRet);

				return gdRet;
			}
		}

		/// <summary>
		/// Returns the information out of the compiler about the source application of
		/// the HMI device to build.
		/// </summary>
		/// <returns>The information out of the compiler about the source application of
		/// the HMI device to build.</returns>
		public ICompileContext5 GetCompileInformation() {
			ICompileContext comcon = SystemInstances.LanguageModelMgr.GetCompileContext(_gdSourceApplication);
			// A source application that is not compiled is a normal build error. A compile context
			// without ICompileContext5 is fatal.
			if (comcon == null) {
				throw new HMIBuildException(HMIMessages.ApplicationNotCompiled);
			}

			ICompileContext5 comcon5 = comcon as ICompileContext5;
			if (comcon5 == null) {
				throw new HMIBuildFatalException("Necessary interface ICompileContext5 not implemented");
			}

			return comcon5;
		}

		/// <summary>
		/// Does all the necessary analysis of the configuration.
		/// </summary>
		/// <returns>Indicates if there is at least one alarm element in the used visualizations.</returns>
		public bool AnalyzeProject() {
			// Throws HMIBuildErrorsException when the configuration has errors, so none of the
			// following steps runs on an invalid configuration.
			AnalyzeHMIConfiguration();
			// Any user-modified objects removed here are already gone when the HMI-Device is
			// inspected below.
			CheckUserModifiedObjects();

			// Sets _bExistsDevice. Every following step reads that flag, so this call must stay
			// ahead of them.
			AnalyzeHMIDevice();
			// Must precede the collect steps. They schedule a data source update only when
			// _DatasourceInfo has none yet, and this step can also latch the visualization check.
			AnalyzeDataserverAndDataSource();

			// Returns true when any unit conversion is to be duplicated, updated or deleted. That
			// result makes CollectVisualizations update every existing copied visualization, not
			// only the stale ones.
			bool bUnitConversionInvalids = CollectUnitConversions(false);
			bool bAlarmElementFound = CollectVisualizations(bUnitConversionInvalids);

			// If the unit conversions need to be copied, the visus need to be recopied,
			// because references pointing to objects in the application are modified to
			// point to copied objects... they are not the same anymore...
			// So we have to recopy, if the unit conversions have to be copied :-(
			if (_bVisusChanged && _bUnitConversionExist && !bUnitConversionInvalids) {
				CollectUnitConversions(true);
			}

			AnalyzeVisuManagerAndTargetvisu();
			// Relies on _lstVisualizationsToCheck and _synchronizedVisus, which
			// CollectVisualizations fills, so it must run after it.
			AnalyzeLibraryManager(bAlarmElementFound);

			AnalyzeLoginConfiguration();

			AnalyzeTasks();

			// Ambiguous image pool or text list names only add errors here and leave the queue
			// empty. Nothing is thrown.
			CollectObjectsToCopy();


			return bAlarmElementFound;


		}


		#region Visu Usermanagement

		/// <summary>
		/// Tells if this visualization uses the visu usermanagement.
		/// </summary>
		public bool NeedsVisuUserMgmt(IVisualManagerObject5 vmo) {
			// True only when there is at least one group. An empty user management counts as
			// unused.
			return ((vmo != null) && (vmo.VisuUserMgmt != null) && (vmo.VisuUserMgmt.GetNumberofGroups() > 0));
		}

		/// <summary>
		/// Configures the visu user management of the given visual manager from the
		/// visual manager of the source application.
		/// </summary>
		/// <param name="moToModify">IMetaObject to the visual manager to configure</param>
		public void DoSetVisuUserMgmt(IMetaObject moToModify) {
			IMetaObjectStub mosVisuManager = Utilities.FindFirstChildObjectStub<IVisualManagerObject>(moToModify.ProjectHandle, SourceApplication);
			IMetaObject moReadFrom = SystemInstances.ObjectMgr.GetObjectToRead(mosVisuManager.ProjectHandle, mosVisuManager.ObjectGuid);

			if ((moReadFrom != null) && (moReadFrom is IMetaObject2) && (moReadFrom.Object is IVisualManagerObject5)) {
				IVisualManagerObject5 visuManagerFrom = (IVisualManagerObject5)moReadFrom.Object;

				IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(moToModify.ProjectHandle, moToModify.ObjectGuid);
				HMICopiedObjectProperty copiedProperty = mos.GetProperty(HMICopiedObjectProperty.TypeGuid) as HMICopiedObjectProperty;
				if (copiedProperty != null) {
					// Storing the source timestamp on the copy is what makes a later IsUpToDate
					// check on this visual manager succeed.
					copiedProperty.SrcTimeStamp = ((IMetaObject3)moReadFrom).TimeStamp;
				} else {
					moToModify.AddProperty(new HMICopiedObjectProperty(moReadFrom));
				}

				IVisualManagerObject5 visuManagerTo = (IVisualManagerObject5)moToModify.Object;
				if (NeedsVisuUserMgmt(visuManagerFrom)) {
					VisualModeHelperUtilities.TryToInsertVisuUserMgmtLibrary(moToModify.ProjectHandle, moToModify.ObjectGuid);

					if (visuManagerFrom.UseUserMgmtInPlc) {
						visuManagerTo.UseLocalUserMgmt = false;

						// find the device the source application belongs to
						IMetaObjectStub mosApplication = SystemInstances.ObjectMgr.GetMetaObjectStub(moToModify.ProjectHandle, SourceApplication);
						IMetaObjectStub moDataServer = SystemInstances.ObjectMgr.GetMetaObjectStub(moToModify.ProjectHandle, mosApplication.ParentObjectGuid);

						// Walks up parent by parent until it reaches a device object. This assumes
						// the source application has a device among its ancestors.
						while (!typeof(IDeviceObject).IsAssignableFrom(moDataServer.ObjectType)) {
							moDataServer = SystemInstances.ObjectMgr.GetMetaObjectStub(moToModify.ProjectHandle, moDataServer.ParentObjectGuid);
						}

						// set External Usermanagement Instance
						visuManagerTo.RemoteUserMgmtPath = moDataServer.Name + "." + mosApplication.Name;

					} else {
						visuManagerTo.UseLocalUserMgmt = true;
						((VisualManagerObject)visuManagerTo).VisuUserMgmt = (IVisuUserManagement)((ICloneable)visuManagerFrom.VisuUserMgmt).Clone();
					}

				} else {
					// Without any user groups, the copy loses its user management and the source
					// manager's UseUserMgmtInPlc flag is cleared.
					visuManagerTo.RemoveVisuUserManagement();
					visuManagerFrom.UseUserMgmtInPlc = false;
				}

			}
		}

		#endregion


		private void AnalyzeTasks() {
			// Both tasks are added unless an existing task configuration in the HMI application
			// already has one with the exact, case-sensitive name.
			_bAddDataServerTask = _bAddVisuTask = true;

			if (!_bExistsDevice) {
				return;
			}

			IMetaObjectStub mosApp = GetHMIApplication();
			Debug.Assert(mosApp != null, "mosApp != null");
			IMetaObjectStub child = Utilities.FindFirstChildObjectStub<ITaskConfigObject>(mosApp.ProjectHandle, mosApp.ObjectGuid);
			if (child == null) {
				return;
			}

			// Although YAGNI would indicate a switch here, we do not want to assume
			// that the task names are restricted to new and old ones. So we
			// leave the if-else construct.
			foreach (Guid g in child.SubObjectGuids) {
				IMetaObjectStub mosTask = SystemInstances.ObjectMgr.GetMetaObjectStub(child.ProjectHandle, g);
				// Task names outside these two are ignored.
				if (mosTask.Name == "VISU_TASK") {
					_bAddVisuTask = false;
				} else if (mosTask.Name == "DataServerTask") {
					_bAddDataServerTask = false;
				}
			}
		}

		private void CheckUserModifiedObjects() {
			List<IMetaObjectStub> listOfCoflictingUserModifiedObjects = FillListOfUserModifiedObjects();
			if (listOfCoflictingUserModifiedObjects.Count == 0) {
				return;
			}

			string stPrompt = BuildUserModificationPrompt(listOfCoflictingUserModifiedObjects);
			// The default answer is No, which cancels the build. Only an explicit Yes lets the
			// modified objects be overwritten.
			if (HMIUtilities.Prompt(stPrompt, "UserModifiedObjectsConflictPrompt",
					PromptChoice.YesNo, PromptResult.No) == PromptResult.No) {
				// Cancel
				throw new HMICancelException(true);
			}

			// Answer was YES
			foreach (IMetaObjectStub mosToRemove in listOfCoflictingUserModifiedObjects) {
				// Removing objects from the HMI-Device latches the full visualization check.
				SetVisuCheckNecessary(true);
				try {
					// Removing a listed parent may already have removed listed descendants. The
					// exception for a vanished guid is therefore expected.
					SystemInstances.ObjectMgr.RemoveObject(mosToRemove.ProjectHandle, mosToRemove.ObjectGuid);
				} catch (InvalidObjectGuidException) {
					// Do nothing, we are happy, it does not exist anymore, 
					// we may have implicitly deleted it...
				}
			}
		}

		private string BuildUserModificationPrompt(List<IMetaObjectStub> lstConflictingObjects) {
			StringBuilder sb = new StringBuilder();

			const int nMaxLinesToShow = 10;
			int nShownLines = 0;
			foreach (IMetaObjectStub mosConflicting in lstConflictingObjects) {
				sb.AppendLine(string.Format(" • {0}", mosConflicting.Name));

				++nShownLines;
				// At most 10 names are listed. The "<...>" marker is appended as soon as the tenth
				// name is written, even when the list holds exactly ten.
				if (nShownLines == nMaxLinesToShow) {
					sb.AppendLine("<...>");
					break;
				}
			}

			return string.Format(HMIMessages.UserModifiedObjectsWillBeOverwritten, sb);
		}

		private List<IMetaObjectStub> FillListOfUserModifiedObjects() {
			List<IMetaObjectStub> list = new List<IMetaObjectStub>();

			if (SystemInstances.ObjectMgr.ExistsObject(ProjectHandle, _appBuilder.HMIDeviceGuid)) {
				IMetaObjectStub mosRoot = SystemInstances.ObjectMgr.GetMetaObjectStub(ProjectHandle, _appBuilder.HMIDeviceGuid);
				Debug.Assert(mosRoot != null, "mosRoot != null");
				// The recursion tests the root's HMIModifiedProperty as well as that of every
				// descendant.
				FillListOfUserModifiedObjectsRec(mosRoot, list);
				// Do not add the root itself, as we always would overwrite it and even prompt for it
			}

			return list;
		}

		private void FillListOfUserModifiedObjectsRec(IMetaObjectStub mosCur, List<IMetaObjectStub> list) {
			Debug.Assert(mosCur != null, "mosCur != null");
			Debug.Assert(list != null, "list != null");

			// An object counts as user-modified when it carries HMIModifiedProperty, whatever its
			// type.
			if (mosCur.GetProperty(HMIModifiedProperty.TypeGuid) != null) {
				list.Add(mosCur);
			}

			foreach (Guid g in mosCur.SubObjectGuids) {
				FillListOfUserModifiedObjectsRec(SystemInstances.ObjectMgr.GetMetaObjectStub(mosCur.ProjectHandle, g), list);
			}
		}

		private void AnalyzeLoginConfiguration() {
			// Without an existing device there is nothing to remove, so only the parts needed for
			// dialog login are scheduled.
			if (!_bExistsDevice) {
				if (LoginUsingVisualizationDialog) {
					_bAddLoginCall = true;
					_bActivateLoginDlg = true;
					_LoginCodeInfo.ToCreate();
				}
				return;
			}

			IMetaObjectStub mosApp = GetHMIApplication();
			Debug.Assert(mosApp != null, "mosApp != null");

			HMILoginHelper helper = new HMILoginHelper(mosApp);
			bool bMustUpdate;
			Guid gdLoginPrg;
			bool bExists = helper.ExistsLoginPrg(out bMustUpdate, out gdLoginPrg);
			bool bLoginCallExists = helper.ExistsLoginCall();
			bool bLoginDlgIsActivated = helper.IsLoginDialogActivated();

			// Each part (program, call, dialog activation) is scheduled only where it is missing
			// or outdated. Without dialog login, each part that exists is removed.
			if (LoginUsingVisualizationDialog) {
				if (!bExists) {
					_LoginCodeInfo.ToCreate();
				} else {
					// The existing login program's guid is recorded, so an update replaces that
					// program rather than creating another.
					_LoginCodeInfo.ObjectGuid = gdLoginPrg;
					if (bMustUpdate) {
						_LoginCodeInfo.ToUpdate();
					}
				}
				if (!bLoginCallExists) {
					_bAddLoginCall = true;
				}
				if (!bLoginDlgIsActivated) {
					_bActivateLoginDlg = true;
				}
			} else {
				if (bExists) {
					_bRemoveLoginCode = true;
				}
				if (bLoginCallExists) {
					_bRemoveLoginCall = true;
				}
				if (bLoginDlgIsActivated) {
					_bDeactivateLoginDlg = true;
				}
			}
		}

		private bool LoginUsingVisualizationDialog {
			get {
				return HMIObject.HMI2PlcCommunicationSettings.LoginSettings.LoginType == HMISourceCommunicationLoginType.LoginUsingVisualizationDialog;
			}
		}

		/// <summary>
		/// Cares about the library manager(s) of the created applications.
		/// </summary>
		/// <param name="bAlarmElementFound">
		/// True, if there is at least one element of the alarm system used in the
		/// visualizations of the HMI-Device.
		/// </param>
		private void AnalyzeLibraryManager(bool bAlarmElementFound) {
			// When no visualization check is needed, no library is added or removed.
			if (!HaveToFillVisualizationCheckList) {
				return;
			}

			// The visu referenced visu uses ...
			IMetaObjectStub mosLibManOfSource = Utilities.FindFirstChildObjectStub<ILibManObject>(ProjectHandle, _gdSourceApplication);
			IMetaObjectStub mosLibManOfTargetIfExisting;
			// When the source application has no library manager, every library this build added
			// earlier is scheduled for removal.
			if (mosLibManOfSource == null) {
				// So the source application does not need any additional libraries.
				mosLibManOfTargetIfExisting = FindHMILibManIfExisting();
				if (mosLibManOfTargetIfExisting != null) {
					_lstLibrayIdsToDelete.AddRange(GetAddedLibraryIds(mosLibManOfTargetIfExisting));
				}
				return;
			}
			LibraryReferenceHelper libRefOfSourceApp = new LibraryReferenceHelper(mosLibManOfSource.ProjectHandle,
				mosLibManOfSource.ObjectGuid, true);
			List<LibraryReferenceNode> necessaryLibsForArtifactsParticipatingOnHmi = FindNecessaryLibraries(
				libRefOfSourceApp.ReferencedLibraries, bAlarmElementFound);

			// ... and what can be found in the HMI-Device now
			mosLibManOfTargetIfExisting = FindHMILibManIfExisting();
			if (mosLibManOfTargetIfExisting != null) {
				// Great, in the HMI-Device, there already exists a library manager, so we have
				// to check if all that is needed exists already...

				// Build a dictionary of the ids of all of the libraries we have added. This must be
				// consumed now, because these libraries may have been deleted already for some other reason.
				Dictionary<long, object> lstIdsAdded = new Dictionary<long, object>();
				// The recorded ids are read before the HMI references are walked, because a
				// recorded library may already be gone from the HMI-Device.
				foreach (long lib in GetAddedLibraryIds(mosLibManOfTargetIfExisting)) {
					lstIdsAdded[lib] = null;
				}

				LibraryReferenceHelper libRefOfHMI = new LibraryReferenceHelper(mosLibManOfTargetIfExisting.ProjectHandle,
					mosLibManOfTargetIfExisting.ObjectGuid, false);
				foreach (LibraryReferenceNode libRefHMI in libRefOfHMI.ReferencedLibraries) {
					// The libraries are all top most libraries
					Debug.Assert(libRefHMI.TopMostLibrary == libRefHMI && libRefHMI.Parent == null,
						"libRefHMI.TopMostLibrary == libRefHMI && libRefHMI.Parent == null");
					// HMI library entries with project handle -1 are neither matched nor
					// considered for removal.
					if (libRefHMI.ProjectHandle != -1) {
						// Matching is by project handle, so any version of a needed library
						// already present in the HMI-Device satisfies the need.
						int i = necessaryLibsForArtifactsParticipatingOnHmi.FindIndex(
							delegate(LibraryReferenceNode cur) {
								return cur.ProjectHandle == libRefHMI.ProjectHandle;
							}
						);
						if (i >= 0) {
							// In this case, it is enough that there is a suitable lib
							// in the HMI-Device, it does not have to be exactly the 
							// same version as we used...
							// We do not have to add this library to the HMI-Device...
							necessaryLibsForArtifactsParticipatingOnHmi.RemoveAt(i);
						} else {
							// Only libraries whose ids this build recorded in
							// HMILibManBuildProperty are removed. Libraries the user added to the
							// HMI-Device are never removed.
							if (lstIdsAdded.ContainsKey(libRefHMI.LibManItemId)) {
								// This was added earlier, and as the HMI-Objects selections 
								// of libs are changed, we now remove it...
								_lstLibrayIdsToDelete.Add(libRefHMI.LibManItemId);
							}
						}
					}
				}
			}

			_lstLibrariesToAdd = necessaryLibsForArtifactsParticipatingOnHmi;
		}

		private long[] GetAddedLibraryIds(IMetaObjectStub mosLibMan) {
			Debug.Assert(mosLibMan != null, "mosLibMan != null");

			HMILibManBuildProperty prop = mosLibMan.GetProperty(HMILibManBuildProperty.TypeGuid) as HMILibManBuildProperty;
			return (prop != null) ? prop.AddedLibraries : new long[0];
		}

		private IMetaObjectStub FindHMILibManIfExisting() {
			if (!_bExistsDevice) {
				return null;
			}

			IMetaObjectStub mosApp = GetHMIApplication();
			Debug.Assert(mosApp != null, "mosApp != null");
			return Utilities.FindFirstChildObjectStub<ILibManObject>(ProjectHandle, mosApp.ObjectGuid);
		}

		/// <summary>
		/// Finds the necessary libraries for artifacts we need to integrate with our build.
		/// This may not include must libraries, because nes necessary libraries may exist
		/// that need not to be included (libs could be deleted, and the necessary libs for these
		/// visus left recompiling there might not be included, because the libs are not necessary
		/// for recompiling thecurrently active configuration, but not for the artificially created one).
		/// </summary>
		/// <param name="rootLibs">Contains the root libraries to check.</param>
		/// <param name="bAlarmElementFound">
		/// True, if there are elements of the alarm system used in our visualizations.
		/// </param>
		/// <returns>The list of referenced libraries.</returns>
		private List<LibraryReferenceNode> FindNecessaryLibraries(IEnumerable<LibraryReferenceNode> rootLibs, bool bAlarmElementFound) {
			Debug.Assert(rootLibs != null, "rootLibs != null");

			Dictionary<int, object> dictNecessaryLibs = new Dictionary<int, object>();
			// The project handles of visualizations that live in libraries identify the libraries
			// that are needed. Project-local visualizations need none.
			foreach (IMetaObjectStub mos in _lstVisualizationsToCheck) {
				// already added ones are automatically checked in the libmanager
				// don't let them appear in the required libs
				if (mos.ProjectHandle != ProjectHandle) {
					dictNecessaryLibs[mos.ProjectHandle] = null;
				}
			}
			List<LibraryReferenceNode> lstResult = new List<LibraryReferenceNode>();

			// The recursion collects every node in the reference tree whose handle is needed, at
			// any depth.
			FillNecessaryLibrariesRec(rootLibs, dictNecessaryLibs, lstResult);

			// ... but on the top most level of the library references
			// ... and only once.

			// Now fill the result list with unique top most libraries
			List<LibraryReferenceNode> lstResultTopMost = new List<LibraryReferenceNode>();
			LibraryReferenceNode libToInsert;
			foreach (LibraryReferenceNode libCur in lstResult) {
				// Each hit is replaced by its top-most library, each added only once. For example,
				// a needed library B that is referenced only through library A yields A.
				libToInsert = libCur.TopMostLibrary;
				if (!lstResultTopMost.Contains(libToInsert)) {
					lstResultTopMost.Add(libToInsert);
				}
			}

			if (this.LoginUsingVisualizationDialog) {
				// If we are using the login dialog, we need the visu dialogs library...
				int nIndex = lstResultTopMost.FindIndex(
					delegate(LibraryReferenceNode lib) {
						// Any top-level library whose display name contains "VISUDIALOGS" in any
						// case counts as present.
						return !string.IsNullOrEmpty(lib.LibraryDisplayName) &&
							lib.LibraryDisplayName.ToUpperInvariant().Contains("VISUDIALOGS");
					}
				);
				if (nIndex == -1) {
					try {
						ILibraryResolver libResolver =
							(ILibraryResolver)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(
								typeof(ILibraryResolver).FullName);
						// The added node carries project handle -1 and item id -1. Only its
						// display name is used later, through LibrariesToAdd.
						lstResultTopMost.Add(new LibraryReferenceNode(-1,
							libResolver.GetLibraryDisplayName("PELTELOR.ElreVia.VisualObject.VisuDialogs"), -1L));
					} catch (Exception ex) {
						// A failure to resolve the display name aborts the whole build.
						throw new HMIBuildFatalException("VisuDialogs library could not be inserted: " + ex.Message);
					}
				}
			}

			if (bAlarmElementFound) {
				// Add the alarm manager library...
				if (-1 == lstResultTopMost.FindIndex(IsAlarmManagerLibrary)) {
					// The alarm manager library is taken only from the top level of the source
					// references, and only the first match is used.
					foreach (LibraryReferenceNode lib in rootLibs) {
						if (IsAlarmManagerLibrary(lib)) {
							lstResultTopMost.Add(lib);
							break;
						}
					}
				}
			}

			return lstResultTopMost;
		}

		private bool IsAlarmManagerLibrary(LibraryReferenceNode lib) {
			string stLibDispName = lib.LibraryDisplayName;
			if (string.IsNullOrEmpty(stLibDispName)) {
				return false;
			}
			stLibDispName = stLibDispName.ToUpperInvariant();
			// The match ignores case. A display name must start with "AlarmManager," with the
			// comma right after the name, and end with "(Intern)".
			return stLibDispName.StartsWith("ALARMMANAGER,") && stLibDispName.EndsWith("(INTERN)");
		}

		/// <summary>
		/// Fills the
		/// <paramref name="lstResult"/> with all found library references, which are not already
		/// referenced on project level.
		/// </summary>
		/// <remarks>Does no filtering for _not_ referenced libraries, this is 
		/// done in a later step.</remarks>
		/// <param name="rootLibs">The root libraries to analyze. Usually this are the libraries referenced
		/// on the project level.</param>
		/// <param name="dictNecessaryLibs">Contains the list of project handles, we need to find and include.</param>
		/// <param name="lstResult">The result, gets filled.</param>
		private void FillNecessaryLibrariesRec(IEnumerable<LibraryReferenceNode> rootLibs,
				Dictionary<int, object> dictNecessaryLibs, List<LibraryReferenceNode> lstResult) {
			Debug.Assert(rootLibs != null, "rootLibs != null");
			Debug.Assert(dictNecessaryLibs != null, "dictNecessaryLibs != null");
			Debug.Assert(lstResult != null, "lstResult != null");

			foreach (LibraryReferenceNode node in rootLibs) {
				if (dictNecessaryLibs.ContainsKey(node.ProjectHandle)) {
					lstResult.Add(node);
				}

				FillNecessaryLibrariesRec(node.ReferencedLibraries, dictNecessaryLibs, lstResult);
			}
		}


		/// <summary>
		/// Analyzes the visualization manager and the target visualization in HMI-device.
		/// </summary>
		private void AnalyzeVisuManagerAndTargetvisu() {
			// Without a device or a visual manager, both objects are created and then fully
			// configured.
			if (!_bExistsDevice) {
				_VisuManagerInfo.ToCreateAndUpdate();
				_TargetVisuInfo.ToCreateAndUpdate();
				return;
			}

			IMetaObjectStub mosApp = GetHMIApplication();
			Debug.Assert(mosApp != null, "mosApp != null");
			IMetaObjectStub mosVisuMan = Utilities.FindAccordingVisualManagerStub(ProjectHandle, mosApp.ObjectGuid);

			if (mosVisuMan == null) {
				_VisuManagerInfo.ToCreateAndUpdate();
				_TargetVisuInfo.ToCreateAndUpdate();
				return;
			}
			_VisuManagerInfo.ObjectGuid = mosVisuMan.ObjectGuid;

			IMetaObject moTempVisuMan = SystemInstances.ObjectMgr.GetObjectToRead(mosVisuMan.ProjectHandle, mosVisuMan.ObjectGuid);

			// Get view settings to check:
			IVisualManagerObject visuMan = moTempVisuMan.Object as IVisualManagerObject;
			IVisualManagerViewSettings5 vmvs = visuMan == null ? null : visuMan.ViewSettings as IVisualManagerViewSettings5;

			IMetaObjectStub mosVisuManSource = Utilities.FindFirstChildObjectStub<IVisualManagerObject>(mosVisuMan.ProjectHandle, _gdSourceApplication);
			HMICopiedObjectProperty copiedProp = mosVisuMan.GetProperty(HMICopiedObjectProperty.TypeGuid) as HMICopiedObjectProperty;
			// A missing copied-property does not by itself trigger an update. Only a stale
			// timestamp or a style change does.
			if (copiedProp != null && !copiedProp.IsUpToDate(mosVisuManSource)) {
				_VisuManagerInfo.ToUpdate();
			}

			// Check styles here:
			IHMIVisualizationObject2 appVmo = HMIObject as IHMIVisualizationObject2;
			// If the style interfaces are missing, the build only warns and does not trigger an
			// update.
			if (vmvs == null || appVmo == null) {
				_appBuilder.MsgHelper.AddMessage(HMIObject, "Internal warning: Using styles for the hmi is not supported by your programming system", Severity.Warning);
			} else {
				if (appVmo.VisualizationStyle != vmvs.VisualizationStyle) {
					_VisuManagerInfo.ToUpdate();
				}
			}

			IMetaObjectStub mosVisuClient = Utilities.FindFirstChildObjectStub<ITargetVisualizationObject>(ProjectHandle, mosVisuMan.ObjectGuid);
			// A missing target visualization is only created here. The visual manager is left as
			// decided above.
			if (mosVisuClient == null) {
				_TargetVisuInfo.ToCreate();
			} else {
				_TargetVisuInfo.ObjectGuid = mosVisuClient.ObjectGuid;

				ITargetVisualizationObject newTargetVisu = (ITargetVisualizationObject)SystemInstances.ObjectMgr.GetObjectToRead(ProjectHandle, mosVisuClient.ObjectGuid).Object;
				ICommonVisualizationClientViewSettings3 cvcvs1 = ((IVisualizationClientObject2)HMIObject).CommonViewSettings as ICommonVisualizationClientViewSettings3;
				ICommonVisualizationClientViewSettings3 cvcvs2 = newTargetVisu.ViewSettings as ICommonVisualizationClientViewSettings3;
				if (newTargetVisu.ViewSettings.StartVisu != ((IVisualizationClientObject2)HMIObject).CommonViewSettings.StartVisu) {
					_TargetVisuInfo.ToUpdate();
				}
				// Without the extended view settings, anti-aliasing and best fit are not compared,
				// and only a warning is issued.
				if (cvcvs1 == null || cvcvs2 == null) {
					_appBuilder.MsgHelper.AddMessage(HMIObject, "Internal warning: Bestfit and antialiasing not supported by your programming system", Severity.Warning);
				} else {
					if (((ICommonVisualizationClientViewSettings2)cvcvs2).AntiAliasing != ((ICommonVisualizationClientViewSettings2)cvcvs1).AntiAliasing ||
						cvcvs2.BestFit != cvcvs1.BestFit) {
						_TargetVisuInfo.ToUpdate();
					}
				}
			}
		}

		private void AnalyzeHMIConfiguration() {
			int nErrorCountBefore = _appBuilder.MsgHelper.ErrorCount;

			// Each error carries a distinct source position (1 to 7) naming the offending setting.
			// All checks run before the single throw below, so every error is reported at once.
			if (HMIObject.HMIDeviceIdentification == null) {
				AddError(HMIMessages.NoDeviceConfigured, 1);
			}

			if (HMIUtilities.IsHMIToAssignCommunication(HMIObject.BuildType.BuildType) && HMIObject.HMICommunicationSettings.DeviceAddress == null) {
				AddError(HMIMessages.NoCommunicationSettingsConfigured, 2);
			}

			if (string.IsNullOrEmpty(((IVisualizationClientObject2)HMIObject).CommonViewSettings.StartVisu)) {
				// A missing start visualization is only a warning and does not stop the build.
				_appBuilder.MsgHelper.AddMessage(HMIObject, HMIMessages.MissingStartVisu, 3, Severity.Warning);
			}

			if (HMIObject.HMI2PlcCommunicationSettings.CommunicationType == HMISourceCommunicationType.Explicit) {
				IHMISourceCommunicationNetworkScanSettings2 scanSettings = HMIObject.HMI2PlcCommunicationSettings.ScanSettings as IHMISourceCommunicationNetworkScanSettings2;
				if (scanSettings == null) {
					throw new HMIBuildFatalException("Interface IHMISourceCommunicationNetworkScanSettings2 not implemented");
				}

				if ((scanSettings.ScanFlags & NetworkScanFlag.NameFilter) == NetworkScanFlag.NameFilter &&
					scanSettings.PlcName == String.Empty) {
					AddError(HMIMessages.NoCommunicationSettingsPlcNameConfigured, 4);
				}

				if ((scanSettings.ScanFlags & NetworkScanFlag.IdFilter) == NetworkScanFlag.IdFilter &&
					scanSettings.PlcTargetId == String.Empty) {
					AddError(HMIMessages.NoCommunicationSettingsPlcIdConfigured, 5);
				}

				if ((scanSettings.ScanFlags & NetworkScanFlag.VersionFilter) == NetworkScanFlag.VersionFilter &&
					scanSettings.PlcTargetVersion == String.Empty) {
					AddError(HMIMessages.NoCommunicationSettingsPlcVersionConfigured, 6);
				}

				if ((scanSettings.ScanFlags & NetworkScanFlag.ParentAddressFilter) == NetworkScanFlag.ParentAddressFilter &&
					scanSettings.PlcChildOf == String.Empty) {
					AddError(HMIMessages.NoCommunicationSettingsPlcParentAddrConfigured, 7);
				}
			} else if (HMIObject.HMI2PlcCommunicationSettings.CommunicationType == HMISourceCommunicationType.SameDevice) {
				string addr = HMIUtilities.SafeGetDeviceCommAddress(ProjectHandle, _gdSourceDevice);
				if (addr == null) {
					// This error is reported on the source device rather than on the HMI object.
					_appBuilder.MsgHelper.AddMessage(ProjectHandle,
						_gdSourceDevice, HMIMessages.PlcCommPathNecessary, 0,
						Severity.Error);
				}
			}

			// Counting errors against the count taken on entry ignores errors reported earlier by
			// other steps.
			if (_appBuilder.MsgHelper.ErrorCount != nErrorCountBefore) {
				throw new HMIBuildErrorsException();
			}
		}

		private void AddError(string stMsg, long lSourcePosition) {
			_appBuilder.MsgHelper.AddMessage(_appBuilder.HMIObject, stMsg, lSourcePosition, Severity.Error);
		}
		
		
		/// <summary>
		/// Gets the indication, if the communication path has to be updated.
		/// </summary>
		public bool HaveToAssignHMIDeviceCommunication {
			get {
				return _bAssignHMIDeviceCommunication;
			}
		}
		
		/// <summary>
		/// Gets the indication, if the hmi time measurement should be printed.
		/// </summary>
		public bool PrintTimeMeasurement {
			get {
				ICompileContext comcon = GetCompileInformation();
				Debug.Assert(comcon != null, "comcon != null");
				
				IScope scope = comcon.CreateGlobalIScope();
				Debug.Assert(scope != null, "scope != null");

				// Time measurement is on only when "hmi_measure_build_time" is defined in the
				// global scope of the compiled source application.
				return scope.IsDefined("hmi_measure_build_time");
			}
		}

		/// <summary>
		/// Determines what needs to be done with the HMI-Device.
		/// Needs an initialized <see cref="_appBuilder"/>, to retrieve
		/// necessary information.
		/// </summary>
		private void AnalyzeHMIDevice() {
			Debug.Assert(HMIObject.HMIDeviceIdentification != null, "HMIObject.HMIDeviceIdentification != null");

			// Check if we need to create a new device:
			_bExistsDevice = SystemInstances.ObjectMgr.ExistsObject(ProjectHandle, _appBuilder.HMIDeviceGuid);
			if (_bExistsDevice) {
				IMetaObjectStub mosRoot = SystemInstances.ObjectMgr.GetMetaObjectStub(ProjectHandle, _appBuilder.HMIDeviceGuid);
				if (!typeof(IDeviceObject).IsAssignableFrom(mosRoot.ObjectType)) {
					throw new HMIBuildFatalException("HMI-Object points to an object of an unexpected type: " + mosRoot.ObjectType.Name);
				}

				// Check if we really need to update the device, maybe it is up-to-date:
				IDeviceObject devObj = (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(ProjectHandle, _appBuilder.HMIDeviceGuid).Object;
				// Identifications are equal only when Id, Type and Version all match.
				if (!DeviceIdentificationsEqual(devObj.DeviceIdentification, HMIObject.HMIDeviceIdentification)) {
					_bUpdateDevice = true;
				}
			}

			// Determine flag if we need to check all visualizations, because something global changed:
			if (_bExistsDevice) {
				IMetaObjectStub mosApp = GetHMIApplication();
				Debug.Assert(mosApp != null, "mosApp != null");

				// The HMI-Device's application must not be logged in while it is being modified.
				CheckNotLoggedIn(mosApp);

				HMIAppBuildProperty appBuildProp = mosApp.GetProperty(HMIAppBuildProperty.TypeGuid) as HMIAppBuildProperty;
				// A missing build property, or a stored DataGuid that differs from the current
				// DataId, means the source build changed, so every visualization is rechecked.
				SetVisuCheckNecessary(appBuildProp == null || appBuildProp.DataGuid != DataId);
			} else {
				SetVisuCheckNecessary(true);
			}


			// Check if we need to update the communication to the device setting (of the REAL device):
			if (HMIUtilities.IsHMIToAssignCommunication(HMIObject.BuildType.BuildType) ||
					HMIObject.HMICommunicationSettings.DeviceAddress != null) {
				Debug.Assert(HMIObject.HMICommunicationSettings.DeviceAddress != null,
					"HMIObject.HMICommunicationSettings.DeviceAddress != null");

				if (_bExistsDevice) {
					IDeviceObject devObj = (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(ProjectHandle,
						_appBuilder.HMIDeviceGuid).Object;
					if (!DeviceAddressesEqual(HMIObject.HMICommunicationSettings.DeviceAddress,
							devObj.CommunicationSettings.Address) ||
							HMIObject.HMICommunicationSettings.GatewayGuid != devObj.CommunicationSettings.Gateway) {
						_bAssignHMIDeviceCommunication = true;
					}
				} else {
					_bAssignHMIDeviceCommunication = true;
				}
			}
		}

		/// <summary>
		/// Sets the flag indicating that each visu needs to be checked for the
		/// necessity to be copied/updated.
		/// </summary>
		/// <param name="set">Indicating if the value should be set or not.</param>
		private void SetVisuCheckNecessary(bool set) {
			// We only change something, when we set it to true
			// in case the original object is somewhere deeply nested, and the source application
			// got deleted (something like system_library etc... in this case we do not update things
			// that are not necessary, if nothing else will set the value to true...
			if (set) {
				// This flag is a one-way latch. Passing false never clears a request made by an
				// earlier step.
				_bVisuCheckNecessary = true;
			}
		}

		/// <summary>
		/// Checks that the source application is not logged in.
		/// </summary>
		/// <param name="mosApp">The source application to check.</param>
		private void CheckNotLoggedIn(IMetaObjectStub mosApp) {
			Debug.Assert(mosApp != null, "mosApp != null");

			IOnlineApplication oa = SystemInstances.OnlineMgr.GetApplication(mosApp.ObjectGuid);
			// No online application means not logged in.
			if (oa != null && oa.IsLoggedIn) {
				throw new HMIBuildException(HMIMessages.NoModifyHMIWhileLoggedIn);
			}
		}

		/// <summary>
		/// Compares two device addresses.
		/// </summary>
		/// <param name="addr1">The first address.</param>
		/// <param name="addr2">The second address.</param>
		/// <returns><b>True</b>, if the contents is the same.</returns>
		private bool DeviceAddressesEqual(IDeviceAddress addr1, IDeviceAddress addr2) {
			// Two null addresses are equal. A single null address makes them different.
			if (addr1 == null && addr2 == null) {
				return true;
			}
			if (addr1 == null || addr2 == null) {
				return false;
			}
			Debug.Assert(addr1 != null && addr2 != null, "addr1 != null && addr2 != null");
			return addr1.Equals(addr2);
		}

		/// <summary>
		/// Analyzes the HMI-Objects usage of visualizations and depending stuff (images, textlists, ...).
		/// Creates meta data and extracts all depending infos.
		/// </summary>
		/// <param name="bNeedToUpdate">Indicates that we need to update the visualizations now,
		/// because the unit conversions have to be copied.</param>
		/// <returns>True, if there is an alarm element in any of the used visualizations.</returns>
		private bool CollectVisualizations(bool bNeedToUpdate) {
			_bVisusChanged = false;

			VisusExistingInHMIDevice visusOfHMIDevice = new VisusExistingInHMIDevice(this);
			VisusToUseInHMIDevice neededVisus = new VisusToUseInHMIDevice(this);
			VisusReachableFromHMIDevice visusOfExecutionPaths = new VisusReachableFromHMIDevice(this);

			bool bAmbiguityFound = false;
			
			foreach (Guid gdCur in neededVisus.NecessaryProjectVisus) {
				IMetaObjectStub curVisuMos = SystemInstances.ObjectMgr.GetMetaObjectStub(ProjectHandle, gdCur);
				Debug.Assert(typeof(IVisualObject).IsAssignableFrom(curVisuMos.ObjectType), "typeof(IVisualObject).IsAssignableFrom(mos.ObjectType)");

				// Names are compared case-insensitively across top-level visualizations and those
				// directly below the source application. An ambiguous visualization is reported
				// and skipped without being marked as used.
				if (visusOfExecutionPaths.IsAmbigous(curVisuMos.Name)) {
					bAmbiguityFound = true;
					_appBuilder.MsgHelper.AddMessage(HMIObject,
						string.Format(HMIMessages.DuplicateVisualizationNamesInAppAndPOUsNotSupported,
						curVisuMos.Name), Severity.Error);
					continue;
				}

				bool bNeedToCopyBecauseOfNotExisting = true;
				bool bNeedToCopyBecauseOfModifiedAfterCopy = true;

				// The lookup is case-sensitive and covers only direct children of the HMI
				// application. A hit marks the existing copy as used, which keeps it out of the
				// deletion list below.
				IMetaObjectStub existingVisuMos = visusOfHMIDevice.GetByNameAndMarkAsUsedIfFound(curVisuMos.Name);
				if (existingVisuMos != null) {
					// Step 1: New check: Compare the name (done in step 3: copy)

					bNeedToCopyBecauseOfNotExisting = false;	// If we need this one is determined by
					// bNeedToCopyBecauseOfModifiedAfterCopy, except if it contains subobjects to copy

					// Step 3: Compare the "time stamp" after copy properties
					HMICopiedObjectProperty copiedProp =
						existingVisuMos.GetProperty(HMICopiedObjectProperty.TypeGuid) as HMICopiedObjectProperty;
					if (copiedProp != null && copiedProp.IsUpToDate(curVisuMos)) {
						// Assume that things are still fine...
						bNeedToCopyBecauseOfModifiedAfterCopy = false;
					}
				}

				if (bNeedToCopyBecauseOfNotExisting) {
					_synchronizedVisus.AddObjectToDuplicate(curVisuMos.ObjectGuid);
				} else if (bNeedToCopyBecauseOfModifiedAfterCopy || bNeedToUpdate) {
					_synchronizedVisus.AddObjectToUpdate(curVisuMos.ObjectGuid, existingVisuMos.ObjectGuid);
				}
			}

			if (HaveToFillVisualizationCheckList) {
				foreach (ProjectObjectKey idCur in GetAllReferencedVisualizations(neededVisus)) {
					// Library visualizations are always listed. Project visualizations are listed
					// only when they are not already queued to be duplicated or updated.
					if (idCur.ProjectHandle != ProjectHandle || !_synchronizedVisus.ContainsToDuplicateOrUpdate(idCur.ObjectGuid)) {
						// Guids for duplicated ones aren't known at this point, so we do not need to read both, the visus
						// in the original and the duplicated application... (It does not matter that we
						// get more stuff into the list, because it is only relevant for References checking)
						IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(idCur.ProjectHandle, idCur.ObjectGuid);
						Debug.Assert(typeof(IVisualObject).IsAssignableFrom(mos.ObjectType), "typeof(IVisualObject).IsAssignableFrom(mos.ObjectType)");
						_lstVisualizationsToCheck.Add(mos);
					}
				}
			}

			// Only work on non-conflict stuff:
			if (!bAmbiguityFound) {
				// There is no point in deleting visualizations that are used anyway as display root
				// So there is no point in deleting something if there is at least one ambiguity...
				foreach (IMetaObjectStub unusedVisuInHmiDeviceMos in visusOfHMIDevice.GetUnusedVisualizations()) {
					// Only copies from this project are deleted. Copies of library visualizations
					// stay even when they are unused.
					if (unusedVisuInHmiDeviceMos.ProjectHandle == ProjectHandle) {
						// Interesting: We could have a conflict with visualizations copied from included libraries,
						// so let us just assume they all came from the source application and untouched...
						_synchronizedVisus.AddObjectToDelete(unusedVisuInHmiDeviceMos.ObjectGuid);
					}
				}

				// Any visualization change also forces a data source update. The check is skipped
				// when an update is already scheduled.
				if (!_DatasourceInfo.HaveToUpdate) {
					if ((HMIVisualizationsToDelete.Count > 0) ||
						(HMIVisualizationsToDuplicate.Count > 0) ||
						(HMIVisualizationsToUpdate.Count > 0) ||
						(HMIVisualizationsToCheck.Count > 0)) { 
						_DatasourceInfo.ToUpdate();
					}
				}
			}
			if (HMIVisualizationsToDelete.Count > 0 || HMIVisualizationsToDuplicate.Count > 0 ||
					HMIVisualizationsToUpdate.Count > 0 || HMIVisualizationsToCheck.Count > 0) {
				_bVisusChanged = true;
			}

			return ExistsAlarmObject(neededVisus);
		}

		/// <summary>
		/// Collects the unit conversions that may be places in HMI-Device, and the ones
		/// already existing.
		/// </summary>
		/// <param name="bUpdateAnyway">Indicates if we must update anyway, or only if all update triggers
		/// inside this method indicate it</param>
		/// <returns>Indicates if we must copy, because unit conversions are invalid...</returns>
		private bool CollectUnitConversions(bool bUpdateAnyway) {
			bool bRetCopyError = false;

			_bUnitConversionExist = false;

			Type[] typesToCollect = new Type[] {
				typeof(IUnitConversionObject),
			};
			ObjectsToCopy src = new ObjectsToCopy(ProjectHandle, SourceApplication, typesToCollect);
			ObjectsToCopy dest = null;

			if (_bExistsDevice) {
				dest = new ObjectsToCopy(ProjectHandle, GetHMIApplication().ObjectGuid, typesToCollect);
			}

			bool bAmbiguityFound = false;
			foreach (string stAmbiguityError in src.CheckForAmbiguityErrors()) {
				bAmbiguityFound = true;
				AddError(stAmbiguityError, 0);
			}
			if (bAmbiguityFound) {
				// On ambiguous names nothing is queued and false is returned, so visualizations
				// are not forced to update.
				return false;
			}

			foreach (IMetaObjectStub mos in src) {
				_bUnitConversionExist = true;

				if (dest == null) {
					_synchronizedUnitConversions.AddObjectToDuplicate(mos.ObjectGuid);
				} else {
					IMetaObjectStub mosExisting = dest.FindByNameAndType(mos.Name, mos.ObjectType);
					if (mosExisting != null) {
						HMICopiedObjectProperty copiedProp = mosExisting.GetProperty(HMICopiedObjectProperty.TypeGuid) as HMICopiedObjectProperty;
						// An existing unit conversion is updated when it has no copied-property,
						// when its source changed, or when the update is forced.
						if (copiedProp == null || !copiedProp.IsUpToDate(mos) || bUpdateAnyway) {
							_synchronizedUnitConversions.AddObjectToUpdate(mos.ObjectGuid, mosExisting.ObjectGuid);
						}
					} else {
						_synchronizedUnitConversions.AddObjectToDuplicate(mos.ObjectGuid);
					}
				}
			}

			if (dest != null) {
				// We have to remove those objects, that are not present anymore...
				foreach (IMetaObjectStub mosOld in dest) {
					// Existing copies with no source of the same name and type are deleted.
					if (src.FindByNameAndType(mosOld.Name, mosOld.ObjectType) == null) {
						_synchronizedUnitConversions.AddObjectToDelete(mosOld.ObjectGuid);
					}
				}
			}

			if (!_DatasourceInfo.HaveToUpdate) {
				if ((HMIUnitConversionsToDelete.Count > 0) ||
				    (HMIUnitConversionsToDuplicate.Count > 0) ||
				    (HMIUnitConversionsToUpdate.Count > 0)) { 
					_DatasourceInfo.ToUpdate();
				}
			}
			// Deletions count too. Removing a unit conversion also forces the visualizations to be
			// recopied.
			if (HMIUnitConversionsToDelete.Count > 0 || HMIUnitConversionsToDuplicate.Count > 0 ||
					HMIUnitConversionsToUpdate.Count > 0) {
				bRetCopyError = true;
			}

			return bRetCopyError;
		}

		/// <summary>
		/// Collects all other object to a collecting object, which contains
		/// the objects to update, to create and to delete.
		/// The object has knowledge about all object information of the
		/// new application, because it read the whole source application.
		/// </summary>
		private void CollectObjectsToCopy() {
			ObjectsToCopy src = new ObjectsToCopy(ProjectHandle, SourceApplication, ObjectTypesToCopyFromAppToHMI);
			ObjectsToCopy dest = null;

			if (_bExistsDevice) {
				dest = new ObjectsToCopy(ProjectHandle, GetHMIApplication().ObjectGuid, ObjectTypesToCopyFromAppToHMI);
			}

			bool bAmbiguityFound = false;
			foreach (string stAmbiguityError in src.CheckForAmbiguityErrors()) {
				bAmbiguityFound = true;
				AddError(stAmbiguityError, 0);
			}
			if (bAmbiguityFound) {
				return;
			}

			foreach (IMetaObjectStub mos in src) {
				if (dest == null) {
					_synchronizedOtherObjects.AddObjectToDuplicate(mos.ObjectGuid);
				} else {
					IMetaObjectStub mosExisting = dest.FindByNameAndType(mos.Name, mos.ObjectType);
					if (mosExisting != null) {
						HMICopiedObjectProperty copiedProp = mosExisting.GetProperty(HMICopiedObjectProperty.TypeGuid) as HMICopiedObjectProperty;
						// Unlike unit conversions, image pools and text lists are updated only
						// when their copies are stale.
						if (copiedProp == null || !copiedProp.IsUpToDate(mos)) {
							_synchronizedOtherObjects.AddObjectToUpdate(mos.ObjectGuid, mosExisting.ObjectGuid);
						}
					} else {
						_synchronizedOtherObjects.AddObjectToDuplicate(mos.ObjectGuid);
					}
				}
			}

			if (dest != null) {
				// We have to remove those objects, that are not present anymore...
				foreach (IMetaObjectStub mosOld in dest) {
					if (src.FindByNameAndType(mosOld.Name, mosOld.ObjectType) == null) {
						_synchronizedOtherObjects.AddObjectToDelete(mosOld.ObjectGuid);
					}
				}
			}
		}

		/// <summary>
		/// Checks if any of the project visualizations used in the HMI-Device contains
		/// an element of the alarm system.
		/// </summary>
		/// <param name="visusNecessaryInHmi">The visualizations used in the HMI-Device.</param>
		/// <returns>True, if an alarm element was found.</returns>
		private bool ExistsAlarmObject(VisusToUseInHMIDevice visusNecessaryInHmi) {
			bool bFound = false;
			foreach (Guid gdVisu in visusNecessaryInHmi.NecessaryProjectVisus) {
				IMetaObject moVisu = SystemInstances.ObjectMgr.GetObjectToRead(ProjectHandle, gdVisu);
				if (moVisu != null && moVisu.Object is IVisualObject) {
					IVisualObject visu = (IVisualObject)moVisu.Object;
					IVisualElemList elemList = visu.VisualElemList;
					int nCount = elemList.Count;
					for (int i = 0; i < nCount && !bFound; ++i) {
						// Once an alarm element is found, the remaining visualizations are still
						// loaded, but their elements are no longer scanned.
						bFound = ExistsAlarmObject(elemList.GetVisualElem(i));
					}
				}
			}
			return bFound;
		}

		/// <summary>
		/// Checks if the element or one of its nested elements is an alarm element.
		/// </summary>
		/// <param name="visualElem">The element to check.</param>
		/// <returns>True, if an alarm element was found.</returns>
		private bool ExistsAlarmObject(IVisualElem visualElem) {
			// Element names are compared case-sensitively. Nested elements are searched only for
			// elements that implement IVisualElem5.
			bool bFound = "AlarmBanner".Equals(visualElem.ElementName) || "AlarmTable".Equals(visualElem.ElementName);

			IVisualElem5 visualElem5 = visualElem as IVisualElem5;
			if (!bFound && visualElem5 != null) {
				IVisualElem[] nestedElems = visualElem5.NestedElements;
				if (nestedElems != null) {
					for (int i = 0; i < nestedElems.Length && !bFound; ++i) {
						bFound = ExistsAlarmObject(nestedElems[i]);
					}
				}
			}
			return bFound;
		}

		/// <summary>
		/// Returns the keys of all visualizations (project and library ones) used in the HMI-Device.
		/// </summary>
		/// <param name="visusForHMI">The visualizations used in the HMI-Device.</param>
		/// <returns>The keys of the visualizations.</returns>
		private IEnumerable<ProjectObjectKey> GetAllReferencedVisualizations(VisusToUseInHMIDevice visusForHMI) {
			List<ProjectObjectKey> lstKeys = new List<ProjectObjectKey>();
			foreach (Guid gdVisu in visusForHMI.NecessaryProjectVisus) {
				lstKeys.Add(new ProjectObjectKey(ProjectHandle, gdVisu));
			}
			foreach (IVisualObjectId libVisu in visusForHMI.NecessaryLibraryVisus) {
				lstKeys.Add(new ProjectObjectKey(libVisu.ProjectHandle, libVisu.VisualObject));
			}
			return lstKeys;
		}

		/// <summary>
		/// Indicates if the list of visualizations to check has to be filled.
		/// </summary>
		private bool HaveToFillVisualizationCheckList {
			get {
				// True when the visualization check was latched, or when any visualization is
				// queued to be duplicated or updated.
				return _bVisuCheckNecessary || _synchronizedVisus.ObjectGuidsToDuplicate.Count > 0 ||
					_synchronizedVisus.ObjectsToUpdate.Count > 0;
			}
		}

		/// <summary>
		/// This helper class collects the visualizations that can be placed in the
		/// visu of the HMI-Device and the visualizations in the HMI-Device itself.
		/// </summary>
		private class VisusToUseInHMIDevice {
			/// <summary>
			/// the list of visualizations that will be used by HMI-Device together with
			/// their application and that are in the source application.
			/// </summary>
			private List<Guid> _lstNecessaryProjectVisus = new List<Guid>();
			/// <summary>
			/// The list of visualizations that will be used by HMI-Device together with
			/// their application and that are in libraries.
			/// </summary>
			private List<IVisualObjectId> _lstNecessaryLibVisus = new List<IVisualObjectId>();

			public VisusToUseInHMIDevice(HMIProjectAnalyzer parent) {
				Debug.Assert(parent != null, "parent != null");

				Fill(parent);
			}

			/// <summary>
			/// Returns the list of project visualizations that will be used in the visualization in the device.
			/// This are all (including the subframes used then).
			/// </summary>
			public ICollection<Guid> NecessaryProjectVisus {
				get {
					return _lstNecessaryProjectVisus.AsReadOnly();
				}
			}

			/// <summary>
			/// Gets the list of visualizations that will be used in the visualization in the device.
			/// This are all (including the subframes used then).
			/// </summary>
			public ICollection<IVisualObjectId> NecessaryLibraryVisus {
				get {
					return _lstNecessaryLibVisus.AsReadOnly();
				}
			}

			/// <summary>
			/// Fills the lists with all visualizations that will be used in the visualization in the device.
			/// This are all (including the subframes used then).
			/// </summary>
			/// <param name="parent">The parent.</param>
			private void Fill(HMIProjectAnalyzer parent) {
				Dictionary<ProjectObjectKey, IVisualObjectId> dictAllFoundVisus
					= new Dictionary<ProjectObjectKey,IVisualObjectId>();

				// The top-level visualizations are those active for this HMI client in the
				// instantiation settings of the parent visual manager.
				ICollection<IVisualObjectId> tops = GetReferencedTopLevelVisus(parent);

				// Top level visus that only mark as such (IVisualizationClientInstanciation):
				UniquelyAddVisuReferences(dictAllFoundVisus, tops);
				
				foreach (IVisualObjectId visu in tops) {
					VisualizationCollector vc = new VisualizationCollector(parent.ProjectHandle,
						parent.SourceApplication, visu.ProjectHandle, visu.VisualObject);
					// Keys are (project handle, guid), so a visualization reached through several
					// frames is stored once.
					UniquelyAddVisuReferences(dictAllFoundVisus, vc.AllFrameReferencedVisualizations);
				}

				foreach (KeyValuePair<ProjectObjectKey, IVisualObjectId> entry in dictAllFoundVisus) {
					Debug.Assert(entry.Key.ObjectGuid == entry.Value.VisualObject, "entry.Key.ObjectGuid == entry.Value.VisualObject");
					Debug.Assert(entry.Key.ProjectHandle == entry.Value.ProjectHandle, "entry.Key.ProjectHandle == entry.Value.ProjectHandle");

					// Entries from this project go to the project list. All others are library
					// visualizations, and the order of both follows dictionary enumeration.
					if (entry.Key.ProjectHandle == parent.ProjectHandle) {
						_lstNecessaryProjectVisus.Add(entry.Key.ObjectGuid);
					} else {
						_lstNecessaryLibVisus.Add(entry.Value);
					}
				}
			}

			/// <summary>
			/// Adds the visualization references in
			/// <paramref name="visus"/> to the dictionary
			/// </summary>
			/// <param name="dict">The dictionary containing project handle / object guid tuples and
			/// the matching IVisualObjectId values to update.</param>
			/// <param name="visus">All objects to add, if they are visualization references.</param>
			private static void UniquelyAddVisuReferences(Dictionary<ProjectObjectKey, IVisualObjectId> dict, IEnumerable<IVisualObjectId> visus) {
				Debug.Assert(dict != null, "dict != null");
				Debug.Assert(visus != null, "visus != null");

				foreach (IVisualObjectId toInsert in visus) {
					dict[new ProjectObjectKey(toInsert.ProjectHandle, toInsert.VisualObject)] = toInsert;
				}
			}

			/// <summary>
			/// Retrieves the visu in the application tree marked as "will be shown on hmi".
			/// </summary>
			/// <param name="parent">The parent object we work on.</param>
			/// <returns>The collection of necessary visualizations.</returns>
			private static ICollection<IVisualObjectId> GetReferencedTopLevelVisus(HMIProjectAnalyzer parent) {
				Debug.Assert(parent != null, "parent != null");

				IMetaObject moVisuMan = SystemInstances.ObjectMgr.GetObjectToRead(parent.ProjectHandle,
					((IObject)parent.HMIObject).MetaObject.ParentObjectGuid);
				Debug.Assert(moVisuMan != null, "moVisuMan != null");

				VisualManagerObject visuManager = moVisuMan.Object as VisualManagerObject;
				// The HMI object's parent must be a visual manager that implements
				// IVisualManagerObject3. Anything else is fatal.
				if (visuManager == null) {
					throw new HMIBuildFatalException("The visualization manager does not implement the required interface IVisualManagerObject3");
				}

				IVisualizationClientInstantiation vceiFromVisuMgr = new VisualizationInstantiation(((IObject)visuManager).MetaObject.ProjectHandle, ((IObject)visuManager).MetaObject.ObjectGuid);
				IVisualizationClientInstantiationInformation vceiInformation = vceiFromVisuMgr.GetInstantiationInformation(visuManager.VisualizationInstantiationStorage);
				ICollection<IVisualObjectId> lstTops = vceiInformation.GetActiveVisualizationsForClient(parent.ProjectHandle,
					((IObject)parent.HMIObject).MetaObject.ObjectGuid);
				return lstTops;
			}
		}

		// Collects the visualizations existing in the HMI-Device and tracks which of them are used
		private class VisusExistingInHMIDevice {
			private Dictionary<string, KeyValuePair<IMetaObjectStub,bool>> _dictName2MosAndUsed = new Dictionary<string, KeyValuePair<IMetaObjectStub,bool>>();

			public VisusExistingInHMIDevice(HMIProjectAnalyzer parent) {
				Debug.Assert(parent != null, "parent != null");

				// Without a device, no existing copies are known, so every needed visualization is
				// duplicated.
				if (parent._bExistsDevice) {
					Fill(parent);
				}
			}

			private void Fill(HMIProjectAnalyzer parent) {
				IMetaObjectStub mosApp = parent.GetHMIApplication();
				Debug.Assert(mosApp != null, "mosApp != null");

				foreach (Guid gd in mosApp.SubObjectGuids) {
					IMetaObjectStub childMos = SystemInstances.ObjectMgr.GetMetaObjectStub(parent.ProjectHandle, gd);
					if (typeof(IVisualObject).IsAssignableFrom(childMos.ObjectType)) {
						// Names of direct children must be unique. Add would throw on a duplicate.
						Debug.Assert(!_dictName2MosAndUsed.ContainsKey(childMos.Name), "!_dictName2MosAndUsed.ContainsKey(mosAppChild.Name)");
						_dictName2MosAndUsed.Add(childMos.Name, new KeyValuePair<IMetaObjectStub,bool>(childMos, false));
					}
				}
			}

			public ICollection<IMetaObjectStub> GetUnusedVisualizations() {
				List<IMetaObjectStub> list = new List<IMetaObjectStub>();

				foreach (KeyValuePair<IMetaObjectStub, bool> entry in _dictName2MosAndUsed.Values) {
					if (!entry.Value) {
						list.Add(entry.Key);
					}
				}

				return list;
			}

			public IMetaObjectStub GetByNameAndMarkAsUsedIfFound(string stName) {
				KeyValuePair<IMetaObjectStub, bool> kvp;
				if (_dictName2MosAndUsed.TryGetValue(stName, out kvp)) {

					// Indicate that this visu was used (for synchronizing it)
					_dictName2MosAndUsed[stName] = new KeyValuePair<IMetaObjectStub, bool>(kvp.Key, true);

					return kvp.Key;
				} else {
					return null;
				}
			}
		}

		// Collects the visualizations by name to detect name clashes
		private class VisusReachableFromHMIDevice {
			// We store a list here for determining name clashes
			private Dictionary<string, List<IMetaObjectStub>> _dictName2Visus
				= new Dictionary<string, List<IMetaObjectStub>>(StringComparer.OrdinalIgnoreCase);

			public VisusReachableFromHMIDevice(HMIProjectAnalyzer analyzer) {
				Debug.Assert(analyzer != null, "analyzer != null");

				foreach (Guid gd in SystemInstances.ObjectMgr.GetAllObjects(analyzer.ProjectHandle)) {
					IMetaObjectStub mosVisu = SystemInstances.ObjectMgr.GetMetaObjectStub(analyzer.ProjectHandle, gd);
					if (typeof(IVisualObject).IsAssignableFrom(mosVisu.ObjectType)) {
						// Indicated that this visu is possibly used but on no execution path
						if (mosVisu.ParentObjectGuid == Guid.Empty
							|| mosVisu.ParentObjectGuid == analyzer.SourceApplication
						) {
							AddVisualization(mosVisu);
						}
					}
				}
			}

			public bool IsAmbigous(string stName) {
				Debug.Assert(stName != null);

				List<IMetaObjectStub> objectToCheckFor;
				if (!_dictName2Visus.TryGetValue(stName, out objectToCheckFor)) {
					return false;
				}
				return objectToCheckFor.Count > 1;
			}

			private void AddVisualization(IMetaObjectStub mos) {
				List<IMetaObjectStub> lstVisus;
				if (!_dictName2Visus.TryGetValue(mos.Name, out lstVisus)) {
					lstVisus = new List<IMetaObjectStub>();
					_dictName2Visus.Add(mos.Name, lstVisus);
				}
				lstVisus.Add(mos);
			}
		}

		/// <summary>
		/// Wraps and analyzes the copyable applications objects from the application.
		/// </summary>
		private class ObjectsToCopy : IEnumerable<IMetaObjectStub> {
			private List<IMetaObjectStub> _foundObjects = new List<IMetaObjectStub>();

			internal ObjectsToCopy(int projectHandle, Guid parentObject, Type[] typesToCollect) {
				Debug.Assert(SystemInstances.ObjectMgr.ExistsObject(projectHandle, parentObject), "SystemInstances.ObjectMgr.ExistsObject(projectHandle, parentObject)");
				Debug.Assert(typesToCollect != null, "typesToCollect != null");

				IMetaObjectStub mosSrc = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, parentObject);
				RecursivelyCheckObjecst(mosSrc, typesToCollect);

			}

			internal IMetaObjectStub FindByNameAndType(string searchedName, Type t) {
				Debug.Assert(searchedName != null, "searchedName != null");
				Debug.Assert(t != null, "t != null");
				return _foundObjects.Find(
					delegate(IMetaObjectStub mos) {
						// The first object with the exact, case-sensitive name and an assignable
						// type wins.
						return mos.Name == searchedName && t.IsAssignableFrom(mos.ObjectType);
					}
				);
			}

			/// <summary>
			/// This iterator runs lazily. Callers must enumerate it fully to receive every message.
			/// </summary>
			internal IEnumerable<string> CheckForAmbiguityErrors() {
				Dictionary<Guid, Dictionary<string, int>> namespace2NameAndCount
					= new Dictionary<Guid,Dictionary<string,int>>();
				foreach (IMetaObjectStub mos in _foundObjects) {
					int nCountSofar = 1;
					Guid gdNamespace = SystemInstances.ObjectMgr.GetObjectToRead(mos.ProjectHandle, mos.ObjectGuid).Namespace;

					Dictionary<string, int> namesAndCountsToCheck;
					if (!namespace2NameAndCount.TryGetValue(gdNamespace, out namesAndCountsToCheck)) {
						// Names are counted per namespace and ignore case. For example, "Img" and
						// "IMG" in one namespace give a count of 2 and one error.
						namesAndCountsToCheck = new Dictionary<string,int>(StringComparer.OrdinalIgnoreCase);
						namespace2NameAndCount.Add(gdNamespace, namesAndCountsToCheck);
					} else {
						int nCountAv;
						if (namesAndCountsToCheck.TryGetValue(mos.Name, out nCountAv)) {
							nCountSofar = nCountAv + 1;
						}
					}
					namesAndCountsToCheck[mos.Name] = nCountSofar;
				}

				foreach (Dictionary<string,int> namesAndCountsToCheck in namespace2NameAndCount.Values) {
					foreach (KeyValuePair<string, int> name2count in namesAndCountsToCheck) {
						if (name2count.Value > 1) {
							yield return string.Format(
								HMIMessages.AmbigousObjectToCopyName,
								name2count.Key
							);
						}
					}
				}
			}

			private void RecursivelyCheckObjecst(IMetaObjectStub root, Type[] typesToCollect) {
				Debug.Assert(root != null, "root != null");
				Debug.Assert(typesToCollect != null, "typesToCollect != null");

				foreach (Type typeCur in typesToCollect) {
					// Hidden objects are skipped. The break prevents an object that matches
					// several types from being added twice.
					if (typeCur.IsAssignableFrom(root.ObjectType) && !typeof(IHiddenObject).IsAssignableFrom(root.ObjectType)) {
						_foundObjects.Add(root);
						break;
					}
				}

				// Children are searched even below matching or hidden objects.
				foreach (Guid childGuid in root.SubObjectGuids) {
					IMetaObjectStub mosChild = SystemInstances.ObjectMgr.GetMetaObjectStub(root.ProjectHandle, childGuid);
					RecursivelyCheckObjecst(mosChild, typesToCollect);
				}
			}

			public IEnumerator<IMetaObjectStub> GetEnumerator() {
				return _foundObjects.GetEnumerator();
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
				return _foundObjects.GetEnumerator();
			}
		}

		/// <summary>
		/// Gets the source application of the HMI configuration.
		/// </summary>
		public Guid SourceApplication {
			get {
				return _gdSourceApplication;
			}
		}

		/// <summary>
		/// Gets the source device of the HMI configuration.
		/// </summary>
		public Guid SourceDevice {
			get {
				return _gdSourceDevice;
			}
		}

		/// <summary>
		/// Indicates if the device does not exist yet in the project, and has to be created.
		/// </summary>
		public bool HaveToCreateDevice {
			get {
				return !_bExistsDevice;
			}
		}

		public CreateOrUpdateObject VisuManagerInfo {
			get {
				return _VisuManagerInfo;
			}
		}
		
		public CreateOrUpdateObject TargetVisuInfo {
			get {
				return _TargetVisuInfo;
			}
		}

		public CreateOrUpdateObject DataserverInfo {
			get {
				return _DataserverInfo;
			}
		}

		public CreateOrUpdateObject DatasourceInfo {
			get {
				return _DatasourceInfo;
			}
		}

		/// <summary>
		/// Indicates if the HMI-Device needs to be updated (configured device).
		/// </summary>
		public bool HaveToUpdateDevice {
			get {
				return _bUpdateDevice;
			}
		}

		public ICollection<Guid> HMIVisualizationsToDelete {
			get {
				return _synchronizedVisus.ObjectGuidsToDelete;
			}
		}

		public ICollection<SynchronizedObjectsPair> HMIVisualizationsToUpdate {
			get {
				return _synchronizedVisus.ObjectsToUpdate;
			}
		}

		public ICollection<IMetaObjectStub> HMIVisualizationsToCheck {
			get {
				return _lstVisualizationsToCheck;
			}
		}

		public ICollection<Guid> HMIVisualizationsToDuplicate {
			get {
				return _synchronizedVisus.ObjectGuidsToDuplicate;
			}
		}

		public SynchronizingObjects OtherObjectsToSynchronize {
			get {
				return _synchronizedOtherObjects;
			}
		}

		public SynchronizingObjects UnitConversionsToSynchronize {
			get {
				return _synchronizedUnitConversions;
			}
		}

		public ICollection<Guid> HMIUnitConversionsToDuplicate {
			get {
				return _synchronizedUnitConversions.ObjectGuidsToDuplicate;
			}
		}

		public ICollection<Guid> HMIUnitConversionsToDelete {
			get {
				return _synchronizedUnitConversions.ObjectGuidsToDelete;
			}
		}

		public ICollection<SynchronizedObjectsPair> HMIUnitConversionsToUpdate {
			get {
				return _synchronizedUnitConversions.ObjectsToUpdate;
			}
		}

		public ICollection<long> LibrariesToRemove {
			get {
				return _lstLibrayIdsToDelete;
			}
		}

		public ICollection<string> LibrariesToAdd {
			get {
				return _lstLibrariesToAdd.ConvertAll<string>(
					delegate(LibraryReferenceNode node) {
						// Every library to add is passed on by its display name only.
						Debug.Assert(node.LibraryDisplayName != null, "node.LibraryDisplayName != null");
						return node.LibraryDisplayName;
					}
				);
			}
		}

		public bool HaveToAddLoginCall {
			get {
				return _bAddLoginCall;
			}
		}

		public bool HaveToRemoveLoginCall {
			get {
				return _bRemoveLoginCall;
			}
		}

		public bool HaveToRemoveLoginCode {
			get {
				return _bRemoveLoginCode;
			}
		}

		public CreateOrUpdateObject LoginCodeInfo {
			get {
				return _LoginCodeInfo;
			}
		}

		public bool HaveToActivateLoginDlg {
			get {
				return _bActivateLoginDlg;
			}
		}

		public bool HaveToDeactivateLoginDlg {
			get {
				return _bDeactivateLoginDlg;
			}
		}

		public bool HaveToAddVisuTask {
			get {
				return _bAddVisuTask;
			}
		}

		public bool HaveToAddDataserverTask {
			get {
				return _bAddDataServerTask;
			}
		}

		/// <summary>
		/// Gets the hmi build object.
		/// </summary>
		private IHMIVisualizationObject HMIObject {
			get {
				return _appBuilder.HMIObject;
			}
		}

		private void CreationOfDataserverNecessary() {
			_DataserverInfo.ToCreate();
			_DatasourceInfo.ToCreate();
			SetVisuCheckNecessary(true);
		}

		private bool CommTypesEquivalent(HMISourceCommunicationType commTypeHMI,
				PlcCommAddressDerivation commTypeDatasource) {
			// Only two pairs count as equivalent: data source Explicit with HMI SameDevice, and
			// data source Network with HMI Explicit. Any other pair forces a data source update.
			if (commTypeDatasource == PlcCommAddressDerivation.Explicit &&
					commTypeHMI == HMISourceCommunicationType.SameDevice) {
				return true;
			}
			if (commTypeDatasource == PlcCommAddressDerivation.Network &&
					commTypeHMI == HMISourceCommunicationType.Explicit) {
				return true;
			}
			return false;
		}

		private bool LoginTypesEquivalent(IHMISourceCommunicationLoginSettings loginSettingsHMI,
				IDataSourceCommunicationWithCredentials2 loginSettingsDataSource) {
			Debug.Assert(loginSettingsHMI != null, "loginSettingsHMI != null");
			Debug.Assert(loginSettingsDataSource != null, "loginSettingsDataSource != null");

			// The login type must match. For credentials, the user name and password must also be
			// equal.
			if (loginSettingsHMI.LoginType == HMISourceCommunicationLoginType.LoginUsingVisualizationDialog && (loginSettingsDataSource.LoginType != LoginType.LoginUsingVisualizationDialog)) {
				return false;
			}
			if (loginSettingsHMI.LoginType == HMISourceCommunicationLoginType.LoginUsingCredentials && loginSettingsDataSource.LoginType != LoginType.LoginUsingCredentials) {
				return false;
			}
			if (loginSettingsHMI.LoginType == HMISourceCommunicationLoginType.LoginWithoutCredentials && loginSettingsDataSource.LoginType != LoginType.LoginWithoutCredentials) {
				return false;
			}

			if (loginSettingsHMI.LoginType == HMISourceCommunicationLoginType.LoginUsingCredentials) {
				Debug.Assert(loginSettingsDataSource.LoginType == LoginType.LoginUsingCredentials, "loginSettingsDataSource.LoginType == LoginType.LoginUsingCredentials");
				if (loginSettingsHMI.Credentials.Username != loginSettingsDataSource.Username) {
					return false;
				}
				if (loginSettingsHMI.Credentials.Password != loginSettingsDataSource.GetPassword()) {
					return false;
				}
			}

			return true;
		}

		private bool CommNetworkScanSettingsEquivalent(IHMISourceCommunicationNetworkScanSettings hmiCommBase, IPlcDataSourceCommunication2 comm) {
			HMISourceCommunicationNetworkScanSettings hmiComm
				= hmiCommBase as HMISourceCommunicationNetworkScanSettings;
			// Only the concrete scan settings class is supported.
			if (hmiComm == null) {
				throw new HMIBuildFatalException("Unexpected type of scan settings");
			}

			if (hmiComm.PlcName != comm.NetworkScanNodeName) {
				return false;
			}
			if (hmiComm.PlcTargetTypeAsInt != comm.NetworkScanTargetType) {
				return false;
			}
			if (hmiComm.PlcTargetId != comm.NetworkScanTargetId) {
				return false;
			}
			if (hmiComm.PlcTargetVersion != comm.NetworkScanTargetVersion) {
				return false;
			}
			// The scan flags are compared as a whole, so any single flag difference forces an
			// update.
			if (hmiComm.ScanFlags != (NetworkScanFlag)comm.NetworkScanFlags) {
				return false;
			}
			return true;
		}

		private void AnalyzeDatasourceCommSettings(int nProjectHandle, Guid gdDataSource) {
			IDataSourceObject rawData = (IDataSourceObject)
				SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, gdDataSource).Object;
			IDataSourceProvider2 provider = rawData.Provider as IDataSourceProvider2;
			if (provider == null) {
				// A provider without IDataSourceProvider2 is reported as an error and schedules no
				// update.
				_appBuilder.MsgHelper.AddMessage(nProjectHandle, gdDataSource,
					"Internal error: Necessary interface IDataSourceProvider2 not implemented", 0,
					Severity.Error);
				return;
			}
			IPlcDataSourceCommunication2 plcDataSourceCommunication 
				= provider.Communication as IPlcDataSourceCommunication2;
			if (plcDataSourceCommunication == null) {
				throw new HMIBuildFatalException("Necessary interface IPlcDataSourceCommunication2 not implemented");
			}
			IDataSourceCommunicationWithCredentials2 loginSettings = provider.Communication as IDataSourceCommunicationWithCredentials2;
			if (loginSettings == null) {
				throw new HMIBuildFatalException("Necessary interface IDataSourceCommunicationWithCredentials not implemented");
			}

			if (CommTypesEquivalent(HMIObject.HMI2PlcCommunicationSettings.CommunicationType,
					plcDataSourceCommunication.AddressDerivationType)) {
				if (HMIObject.HMI2PlcCommunicationSettings.CommunicationType
						== HMISourceCommunicationType.Explicit) {
					if (!CommNetworkScanSettingsEquivalent(
							HMIObject.HMI2PlcCommunicationSettings.ScanSettings,
							plcDataSourceCommunication)) {
						_DatasourceInfo.ToUpdate();
					}
				} else if (HMIObject.HMI2PlcCommunicationSettings.CommunicationType
						== HMISourceCommunicationType.SameDevice &&
						string.IsNullOrEmpty(provider.Communication.Address)) {
					_DatasourceInfo.ToUpdate();
				}
				if (!LoginTypesEquivalent(HMIObject.HMI2PlcCommunicationSettings.LoginSettings, loginSettings)) {
					_DatasourceInfo.ToUpdate();
				}
			} else {
				_DatasourceInfo.ToUpdate();
			}
		}

		/// <summary>
		/// Cares that the dataserver in the new device is set correctly.
		/// </summary>
		private void AnalyzeDataserverAndDataSource() {
			// Without a device or a data server, both the data server and the data source are
			// created, and the visualization check is latched.
			if (!_bExistsDevice) {
				CreationOfDataserverNecessary();
				return;
			}

			// Get the application, get the one dataserver of it (that is always one)
			IMetaObjectStub mosApp = GetHMIApplication();
			Debug.Assert(mosApp != null, "mosApp != null");
			IMetaObjectStub mosDataserver = Utilities.FindFirstChildObjectStub<IDataServerObject>(
				mosApp.ProjectHandle, mosApp.ObjectGuid);
			if (mosDataserver == null) {
				CreationOfDataserverNecessary();
				return;
			}
			_DataserverInfo.ObjectGuid = mosDataserver.ObjectGuid;

			// Update the data source object is necessary
			IMetaObjectStub mosDataSource = Utilities.FindFirstChildObjectStub<IDataSourceObject>(
				mosDataserver.ProjectHandle, mosDataserver.ObjectGuid);
			if (mosDataSource == null) {
				_DatasourceInfo.ToCreate();
			} else {
				_DatasourceInfo.ObjectGuid = mosDataSource.ObjectGuid;
				AnalyzeDatasourceCommSettings(mosDataSource.ProjectHandle, mosDataSource.ObjectGuid);
			}
			// Only a scheduled data source update latches the visualization check.
			SetVisuCheckNecessary(_DatasourceInfo.HaveToUpdate);
		}

		private IMetaObjectStub GetHMIApplication() {
			Debug.Assert(_bExistsDevice, "_bExistsDevice");

			IList<IMetaObjectStub> lstApps = Utilities.GetAllTopLevelApplicationsBelowDevice(
				ProjectHandle, _appBuilder.HMIDeviceGuid);
			// The HMI-Device must hold exactly one top-level application. Zero or several are
			// fatal.
			if (lstApps.Count != 1) {
				throw new HMIBuildFatalException("Unexpected project structure of the HMI-Device. Expected exactly 1 application, found " + lstApps.Count);
			}

			return lstApps[0];
		}

		/// <summary>
		/// The project handle of the HMI-Device we work on.
		/// </summary>
		private int ProjectHandle {
			get {
				return ((IObject)HMIObject).MetaObject.ProjectHandle;
			}
		}

		private bool DeviceIdentificationsEqual(IDeviceIdentification left, IDeviceIdentification right) {
			Debug.Assert(left != null, "left != null");
			Debug.Assert(right != null, "right != null");
			return left.Id == right.Id && left.Type == right.Type && left.Version == right.Version;
		}
	}
}
