/*
 * Builds or refreshes an HMI device and its single application from an HMI visualization object,
 * running every step inside one undo compound action. DoBuild asks an HMIProjectAnalyzer what must
 * change. It then ensures the device and application exist, and synchronizes visualizations, the
 * visualization manager, other copied objects, unit conversions and the library manager, in that
 * order. The dataserver, tasks and login code are built only when no errors were logged.
 * Per-object failures are logged through the shared MessageHelper and processing continues, while
 * HMIException types propagate and other unexpected exceptions become HMIBuildFatalException. The
 * resulting application Guid is exposed through HMIApplication only while the message helper
 * reports no errors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.UnitConversionObject;

namespace PELTELOR.ElreVia.VisualObject.HMI
{
	/// <summary>
	/// Class that "implements" the functionality used in VisuObject to create a complete HMI application 
	/// based on a specified IHMIVisualizationObject and a specified HMI device.
	/// </summary>
	internal class HMIApplicationBuilder
	{
		#region Construction

		/// <summary>
		/// All four arguments are asserted as required; the device Guid is the one under which the
		/// build creates, replaces or reuses the HMI device.
		/// </summary>
		public HMIApplicationBuilder(IHMIVisualizationObject hmiObject, Guid gdHMIDevice, MessageHelper msgHelper, HMIProgress progress)
		{
			Debug.Assert(hmiObject != null, "hmiObject != null");
			Debug.Assert(gdHMIDevice != Guid.Empty, "gdHMIDevice != Guid.Empty");
			Debug.Assert(msgHelper != null, "msgHelper != null");
			Debug.Assert(progress != null,  "progress != null");

			_hmi = hmiObject;
			_gdHMIDevice = gdHMIDevice;
			_msgHelper = msgHelper;
			_progress = progress;
		}
		#endregion

		#region Properties
		public MessageHelper MsgHelper
		{
			get
			{
				return _msgHelper;
			}
		}

		public IHMIVisualizationObject HMIObject
		{
			get
			{
				return _hmi;
			}
		}

		public Guid HMIDeviceGuid
		{
			get
			{
				return _gdHMIDevice;
			}
		}

		public Guid HMIApplication
		{
			// to make sure, that HMIApplication ist called only after a successful build of the HMI
			get
			{
				// Both checks are needed because DoBuild stores the application Guid even when
				// errors were logged along the way; the error count is read live, so messages
				// added later also make this getter throw.
				if ((_gdHMIApplication == Guid.Empty) || (_msgHelper.ErrorCount > 0))
				{ // there is no HMIApplication yet or the last build failed
					throw new HMIBuildFatalException("Unexpected call to HMIApplicationBuild.HMIApplication without a successful build of the HMI");
				}

				return _gdHMIApplication;
			}
		}

		#endregion

		#region Methods
		public void Build()
		{
			// Timing uses UTC so local clock changes do not skew the span; if DoBuild throws, no
			// timing message is written.
			DateTime dt = DateTime.UtcNow;
			bool bPrintMeasurement;
			DoBuild(out bPrintMeasurement);
			if (bPrintMeasurement)
			{
				TimeSpan ts = DateTime.UtcNow - dt;
				// The analyzer decides whether timing is reported; the span prints in the default
				// TimeSpan format, for example 2.5 seconds gives 00:00:02.5000000.
				_msgHelper.AddMessage(-1, Guid.Empty, "Time for building the HMI: " + ts.ToString(), 0L, PELTELOR.ElreVia.Core.Messages.Severity.Text);
			}
		}

		#endregion

		#region Private methods

		private void DoBuild(out bool bPrintMeasurement)
		{
			
			try
			{
				// All changes of the build become one undoable step; the finally block closes the
				// compound action on success and on failure, so the undo manager is not left with
				// an open action.
				ObjectMgr.GetUndoManager(ProjectHandle).BeginCompoundAction("Creating HMI");

				_progress.Task(HMIProgress.Tasks.AnalyzingProject);
				HMIProjectAnalyzer projAnalyzer = new HMIProjectAnalyzer(this);
				// The analyzer computes every to-do list and flag used below, so it must run
				// first; its boolean result is handed on to the dataserver step.
				bool bInitialDevice = projAnalyzer.AnalyzeProject();

				_progress.Task(HMIProgress.Tasks.CreatingDevice);
				Guid gdApplication;
				// Yields the Guid of the single application below the HMI device, into which all
				// later steps place their objects.
				AssureHMIDeviceAvailable(projAnalyzer, out gdApplication);

				// The task size is the sum of all four visualization lists, matching the one index
				// that CreateAndUpdateVisualizations advances across its delete, duplicate, update
				// and check passes.
				_progress.Task(HMIProgress.Tasks.CreatingVisualizations, projAnalyzer.HMIVisualizationsToDelete.Count + projAnalyzer.HMIVisualizationsToDuplicate.Count + projAnalyzer.HMIVisualizationsToUpdate.Count + projAnalyzer.HMIVisualizationsToCheck.Count);
				ICompileContext comconSrc = projAnalyzer.GetCompileInformation();
				Debug.Assert(comconSrc != null, "comconSrc != null");
				// The processor collects expressions while visualizations are processed; its
				// ExpressionsCollector feeds the dataserver step further down.
				HMIVisualizationProcessor visuProcessor = new HMIVisualizationProcessor(comconSrc,  DeriveDataserverPrefix(projAnalyzer), _msgHelper);
				CreateAndUpdateVisualizations(projAnalyzer, visuProcessor, gdApplication, comconSrc);

				_progress.Task(HMIProgress.Tasks.ConfiguringVisualizationManager);
				CreateAndConfigureVisualizationManager(projAnalyzer, gdApplication);

				// Additional objects and unit conversions each report as a separate CopiingObjects
				// task with their own count, and each pass restarts its progress index at zero.
				_progress.Task(HMIProgress.Tasks.CopiingObjects, projAnalyzer.OtherObjectsToSynchronize.OverallModificationCount);
				CreateAndUpdateAdditionalObjects(projAnalyzer, gdApplication);

                _progress.Task(HMIProgress.Tasks.CopiingObjects, projAnalyzer.UnitConversionsToSynchronize.OverallModificationCount);
                // Gets the same device-and-application prefix as the visualization processor; its
                // collected unit conversion expressions also go to the dataserver step.
                HMIUnitConversionsProcessor ucProcessor = new HMIUnitConversionsProcessor(comconSrc, DeriveDataserverPrefix(projAnalyzer), _msgHelper);
                CreateAndUpdateUnitConversions(projAnalyzer, gdApplication, ucProcessor, comconSrc);

				_progress.Task(HMIProgress.Tasks.ConfiguringLibraryManager);

				HMILibraryManagerBuilder libManBuilder = new HMILibraryManagerBuilder(projAnalyzer, ProjectHandle, gdApplication);
				libManBuilder.CreateAndConfigureLibraryManager();
				
				// Dataserver, tasks and login code are built only when no earlier step logged an
				// error, so a build with failed copies leaves these parts untouched.
				if (_msgHelper.ErrorCount == 0)
				{
					_progress.Task(HMIProgress.Tasks.CreatingDataserver);
					CreateAndUpdateDataserver(projAnalyzer, visuProcessor.ExpressionsCollector, gdApplication, bInitialDevice, projAnalyzer.DatasourceInfo.HaveToUpdate, ucProcessor.ExpressionsCollectorUnitConversion);

					HMITaskHelper taskHelper = new HMITaskHelper(projAnalyzer, ProjectHandle, gdApplication);
					taskHelper.AddNecessaryTasks();

					CreateAndUpdateLoginCode(projAnalyzer, gdApplication);
				}
				
				bPrintMeasurement = projAnalyzer.PrintTimeMeasurement;
				
				// Set even when errors were logged; the HMIApplication getter rejects that case
				// through the error count.
				_gdHMIApplication = gdApplication;
			}
			catch (HMIException)
			{
				// HMIException and its subtypes pass through unchanged so callers see the specific
				// build failure.
				throw;
			}
			catch (Exception ex)
			{
				// It is not really clear, that in the code exist no undiscovered bugs. 
				// So, convert unexpected exceptions and write a single message an the HMI device.
				throw new HMIBuildFatalException("Unexpected exception during building the HMI (internal error): " + ex.Message);
			}
			finally
			{
				ObjectMgr.GetUndoManager(ProjectHandle).EndCompoundAction();
			}
		}

		/// <summary>
		/// Applies the analyzer's login decisions in a fixed order: remove the old login program,
		/// remove the call, create or update the code, add the call, then set the dialog state. The
		/// existing login program is looked up once before any change and is removed only when the
		/// helper found one.
		/// </summary>
		private void CreateAndUpdateLoginCode(HMIProjectAnalyzer analyzer, Guid gdHMIApplication)
		{
			Debug.Assert(analyzer != null, "analyzer != null");

			HMILoginHelper loginHelper = new HMILoginHelper(ObjectMgr.GetMetaObjectStub(ProjectHandle, gdHMIApplication));

			bool bDirectly;
			Guid gdLoginPrg;
			bool bLoginPrgFound = loginHelper.ExistsLoginPrg(out bDirectly, out gdLoginPrg);

			if (analyzer.HaveToRemoveLoginCode)
			{
				if (bLoginPrgFound)
				{
					ObjectMgr.RemoveObject(ProjectHandle, gdLoginPrg);
				}
			}

			if (analyzer.HaveToRemoveLoginCall)
			{
				loginHelper.RemoveLoginCall();
			}

			// Create and update are separate checks, so both run when both flags are set; they and
			// the added call all use the analyzer's login object Guid.
			if (analyzer.LoginCodeInfo.HaveToCreate)
				{
					loginHelper.CreateLoginCode(analyzer.LoginCodeInfo.ObjectGuid);
				}
				if (analyzer.LoginCodeInfo.HaveToUpdate)
				{
					loginHelper.UpdateLoginCode(analyzer.LoginCodeInfo.ObjectGuid);
			}
			if (analyzer.HaveToAddLoginCall)
			{
				loginHelper.AddLoginCall(analyzer.LoginCodeInfo.ObjectGuid);
			}

			if (analyzer.HaveToActivateLoginDlg)
			{
				loginHelper.SetLoginDialogActivated(true);
			}

			// If both the activate and the deactivate flag are set, deactivation runs last and its
			// value remains.
			if (analyzer.HaveToDeactivateLoginDlg)
			{
				loginHelper.SetLoginDialogActivated(false);
			}
		}

		

		private void CreateAndConfigureVisualizationManager(HMIProjectAnalyzer analyzer, Guid gdHMIApplication)
		{
			HMIVisualizationManagerAndClientsBuilder visuManBuilder = new HMIVisualizationManagerAndClientsBuilder(analyzer, gdHMIApplication);
			visuManBuilder.CreateAndConfigure(HMIObject);
		}

		/// <summary>
		/// Creates the dataserver when needed, then builds the datasource from the expressions
		/// gathered by both processors; creating takes precedence over configuring, and with
		/// neither flag set the builder is constructed but not used.
		/// </summary>
		private void CreateAndUpdateDataserver(HMIProjectAnalyzer analyzer, HMIExpressionsCollector exprCollector, Guid gdHMIApplication, bool bAlarmElementInVisuFound, bool bUnitConversionFound,
			HMIExpressionsCollector UnitConversionExprCollector)
		{
			Debug.Assert(analyzer != null, "analyzer != null");

			if (analyzer.DataserverInfo.HaveToCreate)
			{
				CreateDataserver(analyzer, gdHMIApplication);
			}

            HMIDataSourceBuilder dsBuilder = new HMIDataSourceBuilder(
                ProjectHandle,
                HMIObject, 
                analyzer, 
                _msgHelper, 
                exprCollector, 
                bAlarmElementInVisuFound,
                bUnitConversionFound, 
                UnitConversionExprCollector);

			if (analyzer.DatasourceInfo.HaveToCreate)
			{
				dsBuilder.CreateDatasource();
			}
			else if (analyzer.DatasourceInfo.HaveToUpdate)
			{
				dsBuilder.ConfigureDatasource();
			}
		}

		private void CreateDataserver(HMIProjectAnalyzer analyzer, Guid gdHMIApplication)
		{
			// The object is added under the application with the Guid the analyzer chose, and the
			// factory is notified only after the object is in the project.
			IObjectFactory datasrvObjFactory = (IObjectFactory)(ComponentManager.Singleton.CreateInstance(Guids.DataServerObjectFactory));
			IObject datasrvObject = datasrvObjFactory.Create();

			ObjectMgr.AddObject(ProjectHandle, gdHMIApplication, analyzer.DataserverInfo.ObjectGuid, datasrvObject, CommonObjectNames.DataServer, -1);
			datasrvObjFactory.ObjectCreated(ProjectHandle, analyzer.DataserverInfo.ObjectGuid);
		}

		private void CreateAndUpdateVisualizations(HMIProjectAnalyzer analyzer, HMIVisualizationProcessor visuProcessor, Guid gdHMIApplication, ICompileContext comconSrc)
		{
			Debug.Assert(analyzer != null, "analyzer != null");
			Debug.Assert(visuProcessor != null, "visuProcessor != null");

			// One index runs through all four passes, so progress counts from zero up to the total
			// set for the CreatingVisualizations task.
			int iIndex = 0;

			// Deletions run before duplicates, updates and checks, so stale HMI copies are gone
			// before new ones are added.
			DeleteHMIObjects(analyzer.HMIVisualizationsToDelete, ref iIndex);
			CreateHMIVisualizations(analyzer.HMIVisualizationsToDuplicate, visuProcessor, gdHMIApplication, ref iIndex);
			UpdateHMIVisualizations(analyzer.HMIVisualizationsToUpdate, visuProcessor, gdHMIApplication, ref iIndex);
			CheckHMIVisualizations(analyzer.HMIVisualizationsToCheck, visuProcessor, gdHMIApplication, ref iIndex);
		}

		private void CreateAndUpdateAdditionalObjects(HMIProjectAnalyzer analyzer, Guid gdHMIApplication)
		{
			Debug.Assert(analyzer != null, "analyzer != null");

			int iIndex = 0;

			DeleteHMIObjects(analyzer.OtherObjectsToSynchronize.ObjectGuidsToDelete, ref iIndex);
			// Plain objects are cloned as they are, whereas visualizations and unit conversions
			// are passed through a processor after cloning.
			CreateHMIObjects(analyzer.OtherObjectsToSynchronize.ObjectGuidsToDuplicate, delegate(Guid source, Guid dest) { AddObjectToHMI(source, dest, gdHMIApplication); }, ref iIndex);
			UpdateHMIObjects(analyzer.OtherObjectsToSynchronize.ObjectsToUpdate, delegate(Guid source, Guid dest) { AddObjectToHMI(source, dest, gdHMIApplication); }, ref iIndex);
		}

        private void CreateAndUpdateUnitConversions(HMIProjectAnalyzer analyzer, Guid gdHMIApplication, HMIUnitConversionsProcessor convProc, ICompileContext compCon)
        {
            Debug.Assert(analyzer != null, "analyzer != null");

            int iIndex = 0;

            DeleteHMIObjects(analyzer.UnitConversionsToSynchronize.ObjectGuidsToDelete, ref iIndex);
            CreateHMIObjects(analyzer.UnitConversionsToSynchronize.ObjectGuidsToDuplicate, delegate(Guid source, Guid dest) { AddUnitConversionToHMI(source, dest, gdHMIApplication, convProc); }, ref iIndex);
            UpdateHMIObjects(analyzer.UnitConversionsToSynchronize.ObjectsToUpdate, delegate(Guid source, Guid dest) { AddUnitConversionToHMI(source, dest, gdHMIApplication, convProc); }, ref iIndex);
        }
		
		/// <summary>
		/// Joins the names of the analyzer's source device and source application with a dot; a
		/// device named Dev1 with application App1 gives Dev1.App1.
		/// </summary>
		private string DeriveDataserverPrefix(HMIProjectAnalyzer analyzer)
		{
			IMetaObjectStub mosDevice = ObjectMgr.GetMetaObjectStub(ProjectHandle, analyzer.SourceDevice);
			Debug.Assert(mosDevice != null, "mosDevice != null");
			IMetaObjectStub mosApp = ObjectMgr.GetMetaObjectStub(ProjectHandle, analyzer.SourceApplication);
			Debug.Assert(mosApp != null, "mosApp != null");

			return string.Format("{0}.{1}", mosDevice.Name, mosApp.Name);
		}

        
        /// <summary>
        /// Runs the processor over visualizations that are not copied, passing null as the
        /// destination; the third argument is true when the visualization's project handle differs
        /// from the current project.
        /// </summary>
        private void CheckHMIVisualizations(ICollection<IMetaObjectStub> lstVisusToCheck, HMIVisualizationProcessor visuProcessor, Guid gdApplication, ref int iIndex)
		{
			IMetaObject moVisu;
			foreach (IMetaObjectStub mosVisu in lstVisusToCheck)
			{
				moVisu = ObjectMgr.GetObjectToRead(mosVisu.ProjectHandle, mosVisu.ObjectGuid);
				visuProcessor.ProcessVisualization((IVisualObject)moVisu.Object, null, (mosVisu.ProjectHandle != ProjectHandle));
				_progress.TaskProgress(iIndex++);
			}
		}

		private void UpdateHMIVisualizations(ICollection<SynchronizedObjectsPair> lstVisusToUpdate, HMIVisualizationProcessor visuProcessor, Guid gdApplication, ref int iIndex)
		{
			UpdateHMIObjects(lstVisusToUpdate, delegate(Guid source, Guid dest) 
			{ 
				AddVisualizationToHMI(source, dest, visuProcessor, gdApplication); 
			}, 
			ref iIndex);
		}

		/// <summary>
		/// Each update removes the existing HMI copy and adds a fresh copy of the source under the
		/// same Guid, so the copy keeps its identity. A failure is logged as an error naming the
		/// source object and the loop moves on; the progress index advances only for entries that
		/// succeed.
		/// </summary>
		private void UpdateHMIObjects(ICollection<SynchronizedObjectsPair> objects, AddObjectToHMIDelegate addDlg, ref int currentEntry)
		{
			Debug.Assert(objects != null, "objects != null");
			Debug.Assert(addDlg != null, "addDlg != null");

		    foreach (SynchronizedObjectsPair pair in objects)
			{
				try
				{
					ObjectMgr.RemoveObject(ProjectHandle, pair.HMIObject);
					addDlg(pair.SourceObject, pair.HMIObject); 
					_progress.TaskProgress(currentEntry++);
				}
				catch (HMIException)
				{
					throw;
				}
				catch (Exception ex)
				{
					// The name in the message comes from the source object, not from the HMI copy.
					string strName = ObjectMgr.GetMetaObjectStub(ProjectHandle, pair.SourceObject).Name;
					_msgHelper.AddMessage(HMIObject, 
						string.Format(HMIMessages.UpdatingObjectFailed, strName, ex.Message), 
						PELTELOR.ElreVia.Core.Messages.Severity.Error);
				}
			}
		}

		private void CreateHMIVisualizations(ICollection<Guid> lstVisusToDuplicate, HMIVisualizationProcessor visuProcessor, Guid gdApplication, ref int iIndex)
		{
			CreateHMIObjects(lstVisusToDuplicate, delegate(Guid source, Guid dest)
			{
				AddVisualizationToHMI(source, dest, visuProcessor, gdApplication);
			},
			ref iIndex);
		}

		/// <summary>
		/// Same error handling as UpdateHMIObjects, but every copy is added under a new Guid from
		/// Guid.NewGuid.
		/// </summary>
		private void CreateHMIObjects(ICollection<Guid> objects, AddObjectToHMIDelegate addDlg, ref int currentEntry)
		{
			Debug.Assert(objects != null, "objects != null");
			Debug.Assert(addDlg != null, "addDlg != null");

			foreach (Guid gdSource in objects)
			{
				try
				{
					addDlg(gdSource, Guid.NewGuid());
					_progress.TaskProgress(currentEntry++);
				}
				catch (HMIException)
				{
					throw;
				}
				catch (Exception ex)
				{
					string strName = ObjectMgr.GetMetaObjectStub(ProjectHandle, gdSource).Name;
					_msgHelper.AddMessage(HMIObject, string.Format(HMIMessages.AddingObjectFailed, strName, ex.Message), PELTELOR.ElreVia.Core.Messages.Severity.Error);
				}
			}
		}

		/// <summary>
		/// Clones the source visualization, adds the clone under the application with the source's
		/// name, then edits the added object inside HelpModification so the processor can rewrite
		/// it against the source.
		/// </summary>
		private void AddVisualizationToHMI(Guid gdSrcVisu, Guid gdDestVisu, HMIVisualizationProcessor visuProcessor, Guid gdHMIApplication)
		{
			IMetaObject moSrcVisu = ObjectMgr.GetObjectToRead(ProjectHandle, gdSrcVisu);
			Debug.Assert(moSrcVisu != null, "moSrcVisu != null");
			IVisualObject voSrc = (IVisualObject)(moSrcVisu.Object);

			IVisualObject voDest = Utilities.CloneVisualization(voSrc);

			IObjectProperty visuProperty = moSrcVisu.GetProperty(VisualProperty.Guid);

			ObjectMgr.AddObject(ProjectHandle, gdHMIApplication, gdDestVisu, voDest, moSrcVisu.Name, -1);

			HMIUtilities.HelpModification<IVisualObject>(ProjectHandle, gdDestVisu, delegate(IVisualObject vo) 
			{
				// Comparing the error count before and after processing tells whether this
				// visualization raised errors; only an error-free copy gets the
				// HMICopiedObjectProperty that refers to its source.
				int iErrCount = _msgHelper.ErrorCount;
				visuProcessor.ProcessVisualization(voSrc, vo, false); 
                
                if (_msgHelper.ErrorCount == iErrCount)
				{
					vo.MetaObject.AddProperty(new HMICopiedObjectProperty(moSrcVisu));
				}

				if (visuProperty != null)
				{
					// The source property stored under VisualProperty.Guid, fetched before the
					// copy was added, is attached as a clone only when the source has one.
					vo.MetaObject.AddProperty((IObjectProperty)visuProperty.Clone());
				}
			});
		}

		/// <summary>
		/// Clones a non-visual object, adds it under the HMI application with the source's name and
		/// the given destination Guid, then marks it with an HMICopiedObjectProperty.
		/// </summary>
		private void AddObjectToHMI(Guid source, Guid dest, Guid hmiApplication)
		{
			IMetaObject moSrc = ObjectMgr.GetObjectToRead(ProjectHandle, source);
			Debug.Assert(moSrc != null, "moSrc != null");
			IObject objSource = moSrc.Object;
			IObject objDest = (IObject)objSource.Clone();
			string strName = moSrc.Name;

			ObjectMgr.AddObject(ProjectHandle, hmiApplication, dest, objDest, strName, -1);

			HMIUtilities.HelpModificationMetaObject(ProjectHandle, dest, delegate(IMetaObject mo)
			{
				mo.AddProperty(new HMICopiedObjectProperty(moSrc));
			});
		}

        /// <summary>
        /// Unlike visualizations, a unit conversion copy gets the HMICopiedObjectProperty whether
        /// or not processing logged errors; the processor works on the copy only.
        /// </summary>
        private void AddUnitConversionToHMI(Guid gdSrcUnitConv, Guid gdDestUnitConv, Guid gdHMIApplication, HMIUnitConversionsProcessor convProc)
        {
            IMetaObject moSrcUC = ObjectMgr.GetObjectToRead(ProjectHandle, gdSrcUnitConv);
            Debug.Assert(moSrcUC != null, "moSrcUC != null");
            IUnitConversionObject srcUCObj = (IUnitConversionObject)moSrcUC.Object;

            IUnitConversionObject destUCObj = Utilities.CloneUnitConversionObject(srcUCObj);

            ObjectMgr.AddObject(ProjectHandle, gdHMIApplication, gdDestUnitConv, destUCObj, moSrcUC.Name, -1);

            HMIUtilities.HelpModification<IUnitConversionObject>(ProjectHandle, gdDestUnitConv, delegate(IUnitConversionObject ucObj)
            {
                convProc.ProcessUnitConversion(ucObj);

                ucObj.MetaObject.AddProperty(new HMICopiedObjectProperty(moSrcUC));
            });
        }

		/// <summary>
		/// Shared by all three synchronization passes; a removal failure is logged with the
		/// object's name and the loop continues, while HMIException passes through.
		/// </summary>
		private void DeleteHMIObjects(ICollection<Guid> objectsToDelete, ref int iIndex)
		{
			foreach (Guid gdToDelete in objectsToDelete)
			{
				try
				{
					ObjectMgr.RemoveObject(ProjectHandle, gdToDelete);
					_progress.TaskProgress(iIndex++);
				}
				catch (HMIException)
				{
					throw;
				}
				catch (Exception ex)
				{
					string strName = ObjectMgr.GetMetaObjectStub(ProjectHandle, gdToDelete).Name;
					_msgHelper.AddMessage(HMIObject, 
						string.Format(HMIMessages.DeletingObjectFailed, strName, ex.Message), 
						PELTELOR.ElreVia.Core.Messages.Severity.Error);
				}
			}
		}

		/// <summary>
		/// Signature of the per-object copy step: the source Guid and the Guid the HMI copy must
		/// get.
		/// </summary>
		private delegate void AddObjectToHMIDelegate(Guid sourceGuid, Guid destGuid);

		/// <summary>
		/// Creating the device takes precedence over updating it, while assigning communication
		/// settings is checked on its own. Afterwards exactly one top-level application must exist
		/// below the device, otherwise the build stops with a fatal exception; zero or two
		/// applications both fail here.
		/// </summary>
		private void AssureHMIDeviceAvailable(HMIProjectAnalyzer analyzer, out Guid gdApplication)
		{
			Guid gdApp;

			Debug.Assert(analyzer != null, "analyzer != null");

			if (analyzer.HaveToCreateDevice)
			{
				CreateHMIDevice(analyzer);
			}
			else if (analyzer.HaveToUpdateDevice)
			{
				UpdateHMIDevice();
			}
			if (analyzer.HaveToAssignHMIDeviceCommunication)
			{
				AssignHMIDeviceCommunication();
			}

			IList<IMetaObjectStub> lstApplications = Utilities.GetAllTopLevelApplicationsBelowDevice(ProjectHandle, HMIDeviceGuid);
			if (lstApplications.Count != 1)
			{
				throw new HMIBuildFatalException("Unexpected structure of the HMI created. Expected exactly one application, found " + lstApplications.Count.ToString());
			}
			gdApp = lstApplications[0].ObjectGuid;

			// A task configuration is added under the application only when none exists, so
			// repeated builds do not add a second one.
			if (Utilities.FindFirstChildObjectStub<ITaskConfigObject>(ProjectHandle, gdApp) == null)
			{
				ITaskConfigObject tc = (ITaskConfigObject)(ComponentManager.Singleton.CreateInstance(Guids.TaskConfigObject));
				ObjectMgr.AddObject(ProjectHandle, gdApp, Guid.NewGuid(), (IObject)tc, "Task Configuration", -1);
			}

			AddOrUpdateApplicationProperties(analyzer, gdApp);

			gdApplication = gdApp;
		}

		private void AddOrUpdateApplicationProperties(HMIProjectAnalyzer analyzer, Guid gdApplication)
		{
			// Each call adds a new HMIAppBuildProperty holding the analyzer's DataId.
			HMIUtilities.HelpModificationMetaObject(ProjectHandle, gdApplication, delegate(IMetaObject mo) 
			{
				HMIAppBuildProperty appProp = new HMIAppBuildProperty();
				appProp.DataGuid = analyzer.DataId;
				mo.AddProperty(appProp);

				// The compiler define is added only when the device was created in this build and
				// the Unicode option is on.
				if (analyzer.HaveToCreateDevice && VisualOptionsWatcher.Singleton.UseUnicodeStrings)
				{
					IBuildProperty buildProperties = (IBuildProperty)(ComponentManager.Singleton.CreateInstance(Guids.BuildProperties));
					buildProperties.CompilerDefines = "VISU_USEWSTRING";
					mo.AddProperty(buildProperties);
				}
			});
		}

		private void AssignHMIDeviceCommunication()
		{
			try
			{
				// Takes the gateway Guid and a clone of the device address from the HMI object's
				// communication settings; every exception here, HMIException included, becomes
				// HMIBuildException.
				HMIUtilities.HelpModification(ProjectHandle, HMIDeviceGuid, delegate(IDeviceObject device) 
				{
					device.CommunicationSettings.Gateway = HMIObject.HMICommunicationSettings.GatewayGuid;
					device.CommunicationSettings.Address = (IDeviceAddress)HMIObject.HMICommunicationSettings.DeviceAddress.Clone();
				});
			}
			catch (Exception ex)
			{
				throw new HMIBuildException(string.Format(HMIMessages.AssignCommSettingsFailed, ex.Message));
			}
		}
		

		private void DeleteHMIDevice()
		{
			ObjectMgr.RemoveObject(ProjectHandle, HMIDeviceGuid);
		}

		private void UpdateHMIDevice()
		{
			try
			{
				// A missing replace command is treated as fatal rather than as an ordinary build
				// error.
				ICommand updateCmd = Engine.CommandManager.GetCommand(Guids.ReplaceDeviceCmd);
				if (updateCmd == null)
				{
					throw new HMIBuildFatalException("Updating the HMI-Device not possible because the according command is not available");
				}
				// The batch arguments are the project handle, device type, id, version and the
				// device Guid in the braced B format of 32 hex digits with hyphens.
				updateCmd.ExecuteBatch(new string[] { ProjectHandle.ToString(), 
				   _hmi.HMIDeviceIdentification.Type.ToString(),
				   _hmi.HMIDeviceIdentification.Id,
				   _hmi.HMIDeviceIdentification.Version,
				   HMIDeviceGuid.ToString("B") });
			}
			catch (HMIException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new HMIBuildException(string.Format(HMIMessages.UpdatingDeviceFailed, ex.Message));
			}
		}

		/// <summary>
		/// Creates the device from the HMI object's device identification at the project's top
		/// level under HMIDeviceGuid; any failure becomes HMIBuildException.
		/// </summary>
		private void CreateHMIDevice(HMIProjectAnalyzer analyzer)
		{
			Debug.Assert(_hmi.HMIDeviceIdentification != null, "_hmi.HMIDeviceIdentification != null");

			IObjectFactory objFact = (IObjectFactory)ComponentManager.Singleton.CreateInstance(Guids.DeviceObjectFactory);
			Debug.Assert(objFact != null, "objFact != null");

			string[] objInitData = new string[] { _hmi.HMIDeviceIdentification.Type.ToString(), _hmi.HMIDeviceIdentification.Id, _hmi.HMIDeviceIdentification.Version, "", "0" };

			try
			{
				IDeviceObject hmiDevice = (IDeviceObject)objFact.Create(objInitData);

				string strNameProposal = NameProposal(analyzer);
				Guid gdDontCare;
				// The HMI object's name is made unique in the device's namespace at top level; the
				// Guid output is not used.
				string strFinalName = ObjectMgr.GetUniqueName(ProjectHandle, Guid.Empty, hmiDevice.Namespace, strNameProposal, out gdDontCare);

				ObjectMgr.AddObject(ProjectHandle, Guid.Empty, HMIDeviceGuid, hmiDevice, strFinalName, -1);
				// The factory is told after the device is added, then the controller's device
				// cache is invalidated so later lookups see the new device.
				objFact.ObjectCreated(ProjectHandle, HMIDeviceGuid);

				HMIController.Singleton.InvalidateDevicesCache();
			}
			catch (Exception ex)
			{
				throw new HMIBuildException(string.Format(HMIMessages.CreatingDeviceFailed, ex.Message));
			}
		}

		private string NameProposal(HMIProjectAnalyzer analyzer)
		{
			Debug.Assert(analyzer != null, "analyzer != null");

			// Returns the HMI object's name; the analyzer argument is only asserted.
			return _hmi.MetaObject.Name;
		}

		/// <summary>
		/// ProjectHandle of the (current) project.
		/// </summary>
		private int ProjectHandle
		{
			// Read from the HMI object's meta object on every access.
			get
			{
				return _hmi.MetaObject.ProjectHandle;
			}
		}
		#endregion

		#region Fields
		private MessageHelper _msgHelper;
		private HMIProgress _progress;
		private IHMIVisualizationObject _hmi;
		private Guid _gdHMIDevice;
		/// <summary>
		/// Stays empty until DoBuild runs to completion; the HMIApplication getter checks this.
		/// </summary>
		private Guid _gdHMIApplication = Guid.Empty;
		#endregion
	}
}
