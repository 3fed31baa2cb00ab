/*
 * Watches the primary project for changes to objects below HMI devices and lets the user keep
 * them, detach the HMI object from its device, or undo them; it also builds, compiles and
 * optionally downloads HMI applications. The single instance hooks engine, object manager and
 * online manager events once all three system instances exist. Each project-structure transaction
 * becomes an ordered list of change handlers that run until one returns false, while object
 * modification requests go straight to CancelOperation. A shared counter suppresses prompting
 * while the controller itself edits, builds or undoes, and a lazily built cache maps objects to
 * the HMI visualization object whose device they sit under.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.TextDocument;

namespace PELTELOR.ElreVia.VisualObject.HMI
{
	[TypeGuid("{AA04346F-969E-444f-B65F-52A11C8B828E}")]
	[SystemInterface("PELTELOR.ElreVia.VisualObject.IHMIController")]
	public class HMIController : IHMIController2
	{
		/// <summary>
		/// Registers the static singleton, so a second construction throws. If engine, object
		/// manager and online manager are not all available yet, attaching waits until
		/// SystemInstanceCreated reports the last of them.
		/// </summary>
		public HMIController()
		{
			if (s_Singleton != null)
				throw new System.ArgumentNullException("There must be only one instance of HMIController");
			s_Singleton = this;

			if (NeededSystemInstancesAvailable())
				AttachToSystemInstances();
			else
				ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated += new System.EventHandler(OnSystemInstanceCreated);
		}

		internal static HMIController Singleton { get { return s_Singleton; } }

		/// <summary>
		/// Called for each new system instance, and unsubscribes as soon as all three are present
		/// so attaching happens once. Removing a newly created delegate works because delegates
		/// compare equal by target and method.
		/// </summary>
		private void OnSystemInstanceCreated(object sender, System.EventArgs e)
		{
			if (NeededSystemInstancesAvailable())
			{
				ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated -= new System.EventHandler(OnSystemInstanceCreated);
				AttachToSystemInstances();
			}
		}

		/// <summary>
		/// Moves the TransactionCompleted subscription from the old project's structure to the new
		/// one. It clears the cache because the cache's entries come from the previous primary
		/// project.
		/// </summary>
		private void OnPrimaryProjectSwitched(IProject oldProject, IProject newProject)
		{
			if (_projectStructure != null)
			{
				_projectStructure.TransactionCompleted -= new System.EventHandler<PSChangedEventArgs>(ProjectChanged);
				_projectStructure = null;
			}
			if (newProject != null)
			{
				IObjectManager8 om = SystemInstances.ObjectMgr as IObjectManager8;
				if (om != null)
				{
					// If the object manager or the structure lacks the newer interfaces, no
					// transaction events arrive for this project.
					_projectStructure = om.GetProjectStructure(newProject.Handle) as IProjectStructure2;
					if (_projectStructure != null)
					{
						Debug.Assert(_projectStructure != null, "_projectStructure != null");

						_projectStructure.TransactionCompleted += new System.EventHandler<PSChangedEventArgs>(ProjectChanged);
					}
				}
			}
			_hmiDevicesCache.Invalidate();
		}

		/// <summary>
		/// Collects handlers for one transaction, then runs them in order and stops at the first
		/// that returns false. Pasted HMI visualization objects get a new device guid. For changes
		/// below an HMI device, adding, deleting or replacing an application discards everything
		/// collected and undoes the transaction. Otherwise only the first add, delete, replace or
		/// modify asks the user, and add, cut or modify also queue a modified marker.
		/// </summary>
		private void ProjectChanged(object sender, PSChangedEventArgs e)
		{
			bool bCancellationChangeFound = false;
			List<PSChangeHandlerBase> listOfOdersToExecute = new List<PSChangeHandlerBase>();

			foreach (IPSChange change in e.Changes)
			{
				Debug.Assert(change.AffectedNode != null, "change.AffectedNode != null");
				
				if (typeof(HMIVisualizationObject).IsAssignableFrom(change.AffectedNode.ObjectType)
						&& (change.Action == PSChangeAction.Add)
						&& ((IPSAdd)change).PastedObject != null)
					listOfOdersToExecute.Add(new PSChangeHandlerUpdatePastedHMI(change));
				
				Guid gdHMIObject;
				if (IsPSChangeToCancelOperation(change, out gdHMIObject))
				{
					Debug.Assert(gdHMIObject != Guid.Empty, "gdHMIObject != Guid.Empty");
					if (typeof(IApplicationObject).IsAssignableFrom(change.AffectedNode.ObjectType))
					{
						if	(   (change.Action == PSChangeAction.Add)
								|| (change.Action == PSChangeAction.Delete)
								|| (change.Action == PSChangeAction.Replace))
						{
							// Clearing drops the handlers collected from earlier changes, so the
							// refusal and undo is the only thing that runs, and break ignores the
							// remaining changes.
							listOfOdersToExecute.Clear();
							listOfOdersToExecute.Add(new PSChangeHandlerCancelOperation(
								change,
								this,
								HMIMessages.AddRemoveApplicationsNotPossible));
							break;
						}
					}
					// Allows one prompt per transaction, because the flag keeps later changes from
					// asking again.
					if (!bCancellationChangeFound)
						if	(   (change.Action == PSChangeAction.Add)
								|| (change.Action == PSChangeAction.Delete)
								|| (change.Action == PSChangeAction.Replace)
								|| (change.Action == PSChangeAction.Modify))
						{
							listOfOdersToExecute.Add(new PSChangeHandlerAskForExecution(change, gdHMIObject, this));
							bCancellationChangeFound = true;
						}
					// Markers for a change are queued after its prompt handler. If the user
					// answers Cancel, the prompt handler returns false and none of these markers
					// run.
					if	(   (change.Action == PSChangeAction.Add)
							|| (change.Action == PSChangeAction.Cut)
							|| (change.Action == PSChangeAction.Modify))
						listOfOdersToExecute.Add(new PSChangeHandlerMarkAsModifed(change, this));
				}
			}
			foreach (PSChangeHandlerBase o in listOfOdersToExecute)
				if (! o.Execute())
					break;
		}

		/// <summary>
		/// Prompts only when the object being modified sits below an HMI device, and a Cancel
		/// answer cancels the request through the event args.
		/// </summary>
		private void OnObjectModificationRequested(object sender, ObjectCancelEventArgs e)
		{
			Guid gdHMIObject;
			if (IsObjectInHMIToCancelOperation(e.ProjectHandle, e.ObjectGuid, out gdHMIObject))
				CancelOperation(gdHMIObject, new ObjectCancelEventArgsAdaptor(e));
		}

		/// <summary>
		/// Skips downloads that failed and were reported through OnlineDownloadEventArgs2. Any
		/// other argument type goes on to the automatic download helper.
		/// </summary>
		private void OnAfterApplicationDownload(object sender, OnlineEventArgs e)
		{
			if ((e is OnlineDownloadEventArgs2) && (((OnlineDownloadEventArgs2)e).DownloadException != null))
				return;

			HMIAutomaticDownloadHelper helper = new HMIAutomaticDownloadHelper(e);
			helper.HandleDownload();
		}

		/// <summary>
		/// Yes lets the change stand. Cancel passes an exception to the handler, which either
		/// undoes the transaction or cancels the object request. No detaches the HMI visualization
		/// object from its device by giving it a new device guid. Cancel is passed as the prompt's
		/// default result.
		/// </summary>
		private void CancelOperation(Guid gdHMIObject, ICancelHandler argsAdaptor)
		{
			Debug.Assert(!(argsAdaptor == null), "argsAdaptor != null");

			PromptResult result = HMIUtilities.Prompt(HMIMessages.ModificationOfObjectBelowHMIDevice,
				"ModificationOfObjectBelowHMIDevice", PromptChoice.YesNoCancel, PromptResult.Cancel);
			int nProjectHandle;
			switch (result)
			{
				case PromptResult.Cancel:
					argsAdaptor.Cancel(new System.Exception(HMIMessages.ModificationOfObjectBelowHMIDeviceCancelled));
					break;
				case PromptResult.No:
					Debug.Assert(SystemInstances.Engine.Projects.PrimaryProject != null, "SystemInstances.Engine.Projects.PrimaryProject != null");
					Debug.Assert(gdHMIObject != Guid.Empty, "gdHMIObject != Guid.Empty");
					nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
					Debug.Assert(SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, gdHMIObject), "SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, gdHMIObject)");
					Debug.Assert(typeof(IHMIVisualizationObject).IsAssignableFrom(SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdHMIObject).ObjectType),
						"typeof(IHMIVisualizationObject).IsAssignableFrom(SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdHMIObject).ObjectType");
					SafeBreakHMIConnection(nProjectHandle, gdHMIObject);
					break;
				case PromptResult.Yes:
					break;
				default:
					Debug.Fail("Unexpected prompt result");
					break;
			}
		}

		/// <summary>
		/// Deleted nodes are resolved by walking up the structure and skip the marker and hidden
		/// checks. Every other action goes through the object-guid lookup.
		/// </summary>
		private bool IsPSChangeToCancelOperation(IPSChange change, out Guid gdHMIObject)
		{
			Debug.Assert(change != null, "change != null");

			gdHMIObject = Guid.Empty;
			if (change.Action == PSChangeAction.Delete)
			{
				if (! IsRelevantForCancelOperation(change.AffectedNode.ProjectHandle))
					return false;
				return _hmiDevicesCache.IsObjectInHMIDevice(change.AffectedNode, out gdHMIObject);
			}
			return IsObjectInHMIToCancelOperation(change.AffectedNode.ProjectHandle, change.AffectedNode.ObjectGuid, out gdHMIObject);
		}

		/// <summary>
		/// Returns false when no primary project is open, when the change belongs to another
		/// project, or when the counter is positive because the controller itself is changing
		/// objects.
		/// </summary>
		private bool IsRelevantForCancelOperation(int nProjectHandle)
		{
			if (SystemInstances.Engine.Projects.PrimaryProject == null)
				return false;
			if (SystemInstances.Engine.Projects.PrimaryProject.Handle != nProjectHandle)
				return false;
			if (_iPreventModificationNotificationCounter > 0)
				return false;
			return true;
		}

		/// <summary>
		/// Returns true only when the object sits under a known HMI device, carries no
		/// HMIModifiedProperty and is not an IHiddenObject. Every false result resets gdHMIObject
		/// to Guid.Empty.
		/// </summary>
		private bool IsObjectInHMIToCancelOperation(int nProjectHandle, Guid gdObject, out Guid gdHMIObject)
		{
			gdHMIObject = Guid.Empty;
			
			
		  if (!IsRelevantForCancelOperation(nProjectHandle))
				return false;

			bool bResult = _hmiDevicesCache.IsObjectInHMIDevice(gdObject, out gdHMIObject)
							&& !HasModifiedMarkerProperty(nProjectHandle, gdObject);
			
			if (bResult)
			{
				IMetaObjectStub objectDevRelated = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdObject);
			    if (typeof(IHiddenObject).IsAssignableFrom(objectDevRelated.ObjectType))
                     bResult = false;
			}
			
			if (!bResult)
				gdHMIObject = Guid.Empty;
			return bResult;
		}

		/// <summary>
		/// Once the user has accepted a change, the object carries this marker, so objects that
		/// already have it are not asked about again.
		/// </summary>
		private bool HasModifiedMarkerProperty(int nProjectHandle, Guid gdObject)
		{
			IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, gdObject);
			return stub.GetProperty(HMIModifiedProperty.TypeGuid) != null;
		}

		/// <summary>
		/// Reports failures to the message service instead of throwing them. The cache is
		/// invalidated only on success, because only then have device guids changed.
		/// </summary>
		private void SafeBreakHMIConnection(int nProjectHandle, Guid gdHMI)
		{
			try
			{		
				HMIUtilities.AssignNewHMIDeviceGuid(nProjectHandle, gdHMI);
				_hmiDevicesCache.Invalidate();
			}
			catch (System.Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(HMIMessages.BreakingHMIConnectionFailed + ex.Message);
			}
		}

		/// <summary>
		/// Subscribes to AfterApplicationDownload only when the online manager implements
		/// IOnlineManager2.
		/// </summary>
		private void AttachToSystemInstances()
		{
			SystemInstances.Engine.Projects.PrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler(OnPrimaryProjectSwitched);
			SystemInstances.ObjectMgr.ObjectModificationRequested += new ObjectCancelEventHandler(OnObjectModificationRequested);

			if (SystemInstances.OnlineMgr is IOnlineManager2)
				(SystemInstances.OnlineMgr as IOnlineManager2).AfterApplicationDownload += new AfterApplicationDownloadEventHandler(OnAfterApplicationDownload);
		}

		private bool NeededSystemInstancesAvailable()
		{
			return     ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IEngine).FullName)
					&& ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IObjectManager).FullName)
					&& ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IOnlineManager).FullName);
		}

		#region IHMIController Members

		/// <summary>
		/// Builds with a fresh device guid instead of the object's HMIDeviceGuid, and returns that
		/// guid.
		/// </summary>
		public Guid CreateIndependentHMIDevice(IHMIVisualizationObject hmiObject, out bool bErrorsOccurred, IHMIMessageHandler optMsgHandler)
		{
			Guid gdNewDevice = Guid.NewGuid();
			CreateOrMergeHMIDeviceHelp(hmiObject, gdNewDevice, out bErrorsOccurred, optMsgHandler, false);
			return gdNewDevice;
		}

		/// <summary>
		/// Builds with the object's own HMIDeviceGuid and never downloads afterwards.
		/// </summary>
		public void CreateOrMergeHMIDevice(IHMIVisualizationObject hmiObject, out bool bErrorsOccurred, IHMIMessageHandler optMsgHandler)
		{
			CreateOrMergeHMIDeviceHelp(hmiObject, hmiObject.HMIDeviceGuid, out bErrorsOccurred, optMsgHandler, false);
		}

		/// <summary>
		/// True increments the counter and false decrements it, so calls must be paired. While the
		/// counter is above zero, changes below HMI devices are not prompted for, and nested pairs
		/// work because it counts.
		/// </summary>
		public void AllowImplicitChanges(bool bAllow)
		{
			if (bAllow)
				_iPreventModificationNotificationCounter++;
			else
				_iPreventModificationNotificationCounter--;
		}

		#endregion

		internal void InvalidateDevicesCache()
		{
			_hmiDevicesCache.Invalidate();
		}

		/// <summary>
		/// Runs the build, the compile and an optional download between Start and End of the
		/// message handler. The counter is raised so the build's own object changes do not prompt.
		/// bErrorsOccurred is set in finally from the error count, so it holds even when a caught
		/// HMI exception ended the build. Other exceptions propagate after the cleanup.
		/// </summary>
		internal void CreateOrMergeHMIDeviceHelp(IHMIVisualizationObject hmiObject, Guid gdHMIDevice, out bool bErrorsOccurred, IHMIMessageHandler optMsgHandler, bool bAutomatically)
		{
			if (hmiObject == null)
				throw new System.ArgumentNullException("hmiObject");
			// A null handler falls back to a MessageViewMessageHandler.
			if (optMsgHandler == null)
				optMsgHandler = new MessageViewMessageHandler();
			optMsgHandler.Start();
			MessageHelper msgHelper = new MessageHelper(optMsgHandler);
			_iPreventModificationNotificationCounter++;
			IProgressCallback progress = null;
			try
			{
				progress = SystemInstances.Engine.StartLengthyOperation();
				Debug.Assert(progress != null, "progress != null");
				progress.Abortable = true;
				HMIProgress progressHelper = new HMIProgress(progress);
				msgHelper.AddBuildHMIStartMessage(hmiObject);
				HMIApplicationBuilder builder = new HMIApplicationBuilder(hmiObject, gdHMIDevice, msgHelper, progressHelper);
				builder.Build();
				// Compilation is skipped once the builder has recorded an error, and the download
				// runs only for automatic builds whose compile succeeded.
				if (msgHelper.ErrorCount == 0 && CompileHMIApplication(builder.HMIApplication, msgHelper, progressHelper))
				{
					if (bAutomatically)
						DownloadEtcIfNecessary(hmiObject, builder.HMIApplication, msgHelper, progressHelper);
				}
			}
			catch (HMIBuildException ex)
			{
				msgHelper.AddMessage(hmiObject, ex.Message, ex.SourcePosition, Severity.Error);
			}
			catch (HMIBuildFatalException ex)
			{
				msgHelper.AddMessage(hmiObject, ex.Message, Severity.FatalError);
			}
			catch (HMIBuildErrorsException)
			{
			}
			catch (HMICancelException ex)
			{
				msgHelper.Cancelled();
				if (!ex.Silent)
					msgHelper.AddMessage(hmiObject, ex.Message, Severity.Error);
			}
			finally
			{
				_iPreventModificationNotificationCounter--;
				bErrorsOccurred = msgHelper.ErrorCount > 0;
				msgHelper.AddResultMessage();
				// progress stays null if StartLengthyOperation throws, so it is checked before
				// Finish.
				if (progress != null)
					progress.Finish();
				optMsgHandler.End();
			}
		}

		/// <summary>
		/// Does nothing unless the build type asks for a download. It logs in when needed and
		/// creates the application on the device if the first login fails. It then downloads,
		/// starts only for DownloadAndStart, and logs out only if it logged in here. Any exception,
		/// including a failed cast to IOnlineApplication15, becomes an error message.
		/// </summary>
		private void DownloadEtcIfNecessary(IHMIVisualizationObject hmiObject, Guid gdHMIApp, MessageHelper msgHelper, HMIProgress progressHelper)
		{
			Debug.Assert(hmiObject != null, "hmiObject != null");
			Debug.Assert(msgHelper != null, "msgHelper != null");
			Debug.Assert(progressHelper != null, "progressHelper != null");

			if (!HMIUtilities.IsHMIToDownload(hmiObject.BuildType.BuildType))
				return;
			try
			{
				msgHelper.AddMessage(hmiObject, HMIMessages.AutomaticallyDownloadingHMI, Severity.Text);
				IOnlineApplication onlApp = SystemInstances.OnlineMgr.GetApplication(gdHMIApp);
				Debug.Assert(onlApp != null, "onlApp != null");
				bool bWasLoggedIn = onlApp.IsLoggedIn;
				if (!bWasLoggedIn && !onlApp.Login(true))
				{
					((IOnlineApplication15)onlApp).CreateAppOnDevice(null);
					onlApp.Login(true);
				}
				Debug.Assert(onlApp.IsLoggedIn, "onlApp.IsLoggedIn");
				try
				{
					onlApp.Download(false);
					if (hmiObject.BuildType.BuildType == HMIBuildType.DownloadAndStart)
					{
						msgHelper.AddMessage(hmiObject, HMIMessages.AutomaticallyStartingHMI, Severity.Text);
						onlApp.Start();
					}
				}
				finally
				{
					if (!bWasLoggedIn)
						onlApp.Logout();
				}
			}
			catch (System.Exception ex)
			{
				msgHelper.AddMessage(hmiObject, string.Format(HMIMessages.AutomaticDownloadFailed, ex.Message), Severity.Error);
			}
		}

		/// <summary>
		/// Compiles and then generates code, stopping with a compile-failed error at the first step
		/// that fails. Warnings in the build message category add one summary warning but do not
		/// fail the build.
		/// </summary>
		private bool CompileHMIApplication(Guid gdHMIApp, MessageHelper msgHelper, HMIProgress progress)
		{
			progress.Task(HMIProgress.Tasks.Compilation);
			if (!SystemInstances.LanguageModelMgr.Compile(gdHMIApp))
			{
				msgHelper.AddMessage(new VisualMessage(Guid.Empty, -1, HMIMessages.CompileHMIFailed, Severity.Error));
				return false;
			}
			if (CountWarnings(Guids.BuildMessageCategory) > 0)
				msgHelper.AddMessage(new VisualMessage(Guid.Empty, -1, HMIMessages.CompileHMIWarning, Severity.Warning));

			progress.Task(HMIProgress.Tasks.Codegeneration);
			if (!SystemInstances.LanguageModelMgr.GenerateCode(gdHMIApp, false, false))
			{
				msgHelper.AddMessage(new VisualMessage(Guid.Empty, -1, HMIMessages.CompileHMIFailed, Severity.Error));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Counts the Warning-severity messages stored for a build message category instance
		/// created here.
		/// </summary>
		private int CountWarnings(Guid gdMessageCategory)
		{
			int nWarnings = 0;
			IMessageCategory category = (IMessageCategory)ComponentManager.Singleton.CreateInstance(Guids.BuildMessageCategory);
			foreach (IMessage message in SystemInstances.MessageStorage.GetMessages(category))
			{
				if (message.Severity == Severity.Warning)
					nWarnings++;
			}
			return nWarnings;
		}

		/// <summary>
		/// Holds two lazily filled maps for the primary project. One maps a device guid to the HMI
		/// visualization object that holds it; the other stores per-object results of the
		/// parent-device lookup. Invalidate clears both, and the device map is rebuilt on next use.
		/// </summary>
		private class HMIObjectsCache
		{
			public HMIObjectsCache()
			{}

			internal void Invalidate()
			{
				_dictObjectGuid2HMIObjectGuid.Clear();
				_dictKnownHMIs = null;
			}

			internal bool IsObjectInHMIDevice(IPSNode node, out Guid gdHMI)
			{
				Debug.Assert(node != null, "node != null");

				// Walks to the root node, whose guid is then looked up as a device guid.
				while (node.ParentNode != null)
					node = node.ParentNode;
				AssureKnownHMIDevices();
				return _dictKnownHMIs.TryGetValue(node.ObjectGuid, out gdHMI);
			}

			/// <summary>
			/// Caches results, including Guid.Empty for objects not under an HMI device, so
			/// repeated lookups skip the object manager. For example, an object whose parent device
			/// is not in the map is stored with Guid.Empty and returns false from then on.
			/// </summary>
			internal bool IsObjectInHMIDevice(Guid gd, out Guid gdHMI)
			{
				if (! _dictObjectGuid2HMIObjectGuid.TryGetValue(gd, out gdHMI))
				{
					Debug.Assert(SystemInstances.Engine.Projects.PrimaryProject != null, "SystemInstances.Engine.Projects.PrimaryProject != null");
					int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
					Debug.Assert(SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, gd), "SystemInstances.ObjectMgr.ExistsObject(nProjectHandle, gd)");
					AssureKnownHMIDevices();
					IMetaObjectStub moDevice = Utilities.GetParentDeviceObjectStub(nProjectHandle, gd);
					if (moDevice != null)
						_dictKnownHMIs.TryGetValue(moDevice.ObjectGuid, out gdHMI);
					_dictObjectGuid2HMIObjectGuid.Add(gd, gdHMI);
				}
				return gdHMI != Guid.Empty;
			}

			/// <summary>
			/// Scans every primary-project object once and reads each HMI visualization object for
			/// its device guid. If two objects share a device guid, the one enumerated later wins.
			/// </summary>
			private void AssureKnownHMIDevices()
			{
				if (_dictKnownHMIs != null)
					return;
				Debug.Assert(SystemInstances.Engine.Projects.PrimaryProject != null, "SystemInstances.Engine.Projects.PrimaryProject != null");
				int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
				_dictKnownHMIs = new Dictionary<Guid,Guid>();
				foreach (Guid gd in SystemInstances.ObjectMgr.GetAllObjects(SystemInstances.Engine.Projects.PrimaryProject.Handle))
				{
					IMetaObjectStub metaObject = SystemInstances.ObjectMgr.GetMetaObjectStub(
						nProjectHandle, 
						gd);
					if (typeof(HMIVisualizationObject).IsAssignableFrom(metaObject.ObjectType))
					{
						HMIVisualizationObject vis = (HMIVisualizationObject)SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, gd).Object;
						_dictKnownHMIs[vis.HMIDeviceGuid] = gd;
					}
				}
			}

			/// <summary>
			/// Maps an object guid to its HMI visualization object guid, where Guid.Empty means
			/// none.
			/// </summary>
			private Dictionary<Guid, Guid> _dictObjectGuid2HMIObjectGuid = new Dictionary<Guid,Guid>();
			/// <summary>
			/// Maps a device guid to its HMI visualization object guid, and stays null until first
			/// needed or after Invalidate.
			/// </summary>
			private Dictionary<Guid, Guid> _dictKnownHMIs = null;
		}

		/// <summary>
		/// A handler queued by ProjectChanged. Execute returns false to stop the handlers after it.
		/// </summary>
		private abstract class PSChangeHandlerBase
		{
			protected PSChangeHandlerBase(IPSChange change)
			{
				Debug.Assert(change != null, "change != null");
				_change = change;
			}

			internal abstract bool Execute();

			protected IPSChange _change;
		}

		private class PSChangeHandlerUpdatePastedHMI : PSChangeHandlerBase
		{
			internal PSChangeHandlerUpdatePastedHMI(IPSChange change)
				: base(change)
			{
				Debug.Assert((change is IPSAdd) && ((IPSAdd)change).PastedObject != null, "change is IPSAdd && ((IPSAdd)change).PastedObject != null");
			}

			/// <summary>
			/// Gives the pasted object a new device guid. Failures are reported and never stop
			/// later handlers.
			/// </summary>
			internal override bool Execute()
			{
				Debug.Assert(_change.AffectedNode != null, "_change.AffectedNode ");
				try
				{
					HMIUtilities.AssignNewHMIDeviceGuid(_change.AffectedNode.ProjectHandle, _change.AffectedNode.ObjectGuid);
				}
				catch (System.Exception ex)
				{
					SystemInstances.Engine.MessageService.Error("Could not update HMI object for the following reason: " + ex.Message);
				}
				return true; // continue with PeojectChangeEvnetArgs interpretation
			}
		}

		private class PSChangeHandlerMarkAsModifed : PSChangeHandlerBase
		{
			private HMIController _controller;

			internal PSChangeHandlerMarkAsModifed(IPSChange change, HMIController controller)
				: base(change)
			{
				Debug.Assert(controller != null, "controller != null");
				_controller = controller;
			}

			/// <summary>
			/// Adds HMIModifiedProperty so later changes to this object no longer prompt. The
			/// counter is raised around the edit so that this modification is not itself treated as
			/// a change below an HMI device.
			/// </summary>
			internal override bool Execute()
			{
				try
				{
					_controller._iPreventModificationNotificationCounter++;

					HMIUtilities.HelpModificationMetaObject(
						_change.AffectedNode.ProjectHandle,
						_change.AffectedNode.ObjectGuid,
						delegate(IMetaObject metaObject)
						{
							metaObject.AddProperty(new HMIModifiedProperty());
						}
					);
				}
				catch (System.Exception ex)
				{
					SystemInstances.Engine.MessageService.Error(
						"Could not add the modification marker to an object below an HMI device for the following reason: " + ex.Message);
				}
				finally
				{
					_controller._iPreventModificationNotificationCounter--;
				}
				return true; // continue with PeojectChangeEvnetArgs interpretation
			}
		}

		private abstract class PSChangeHandlerCancelling : PSChangeHandlerBase
		{
			protected HMIController _controller;

			internal PSChangeHandlerCancelling(IPSChange change, HMIController controller)
				: base(change)
			{
				Debug.Assert(controller != null, "controller != null");
				_controller = controller;
			}

			/// <summary>
			/// Undoes the project's last operation with the counter raised, so the undo's own
			/// changes are not prompted for. Failures are reported, not thrown.
			/// </summary>
			protected void UndoLastOperation()
			{
				try
				{
					_controller.AllowImplicitChanges(true);
					SystemInstances.ObjectMgr.GetUndoManager(_change.AffectedNode.ProjectHandle).Undo();
				}
				catch (System.Exception ex)
				{
					SystemInstances.Engine.MessageService.Error(string.Format(HMIMessages.RevertingChangesFailed, ex.Message));
				}
				finally
				{
					_controller.AllowImplicitChanges(false);
				}
			}
		}

		private class PSChangeHandlerAskForExecution : PSChangeHandlerCancelling, ICancelHandler
		{
			internal PSChangeHandlerAskForExecution(IPSChange change, Guid gdHMIObject, HMIController controller)
				: base(change, controller)
			{
				_gdHmiObject = gdHMIObject;
			}

			/// <summary>
			/// Prompts through CancelOperation with itself as the handler. After a Cancel answer it
			/// returns false, so the remaining handlers, such as markers, are skipped.
			/// </summary>
			internal override bool Execute()
			{
				_controller.CancelOperation(_gdHmiObject, this);
				return ! _bCancelled;
			}

			#region ICancelAdaptor Members

			public void Cancel(System.Exception ex)
			{
				UndoLastOperation();
				_bCancelled = true;
			}

			#endregion

			private bool _bCancelled = false;
			private Guid _gdHmiObject;
		}

		private class PSChangeHandlerCancelOperation : PSChangeHandlerCancelling
		{
			internal PSChangeHandlerCancelOperation(IPSChange change, HMIController controller, string stMsg)
				: base(change, controller)
			{
				Debug.Assert(stMsg != null, "stMsg != null");
				_stMessage = stMsg;
			}

			/// <summary>
			/// Used when applications are added, deleted or replaced below an HMI device. It
			/// reports the message, undoes the change, and always stops processing.
			/// </summary>
			internal override bool Execute()
			{
				SystemInstances.Engine.MessageService.Error(_stMessage);
				UndoLastOperation();
				return false; // stop processing of PeojectChangeEvnetArgs
			}

			private string _stMessage;
		}

		private interface ICancelHandler
		{
			void Cancel(System.Exception ex);
		}

		/// <summary>
		/// Adapts a cancelable event-args type to ICancelHandler, so CancelOperation treats event
		/// requests and transaction handlers alike.
		/// </summary>
		private abstract class CancelEventArgsAdaptorBase<T> : ICancelHandler
		{
			internal CancelEventArgsAdaptorBase(T args)
			{
				Debug.Assert(args != null, "args != null");
				_args = args;
			}

			#region ICancelAdaptor Members

			public void Cancel(System.Exception ex)
			{
				Cancel(_args, ex);
			}

			#endregion

			protected abstract void Cancel(T args, System.Exception ex);

			protected T _args;
		}

		private class ObjectCancelEventArgsAdaptor : CancelEventArgsAdaptorBase<ObjectCancelEventArgs>
		{
			internal ObjectCancelEventArgsAdaptor(ObjectCancelEventArgs args)
				: base(args)
			{ }

			protected override void Cancel(ObjectCancelEventArgs args, System.Exception ex)
			{
				args.Cancel(ex);
			}
		}

		/// <summary>
		/// Set by the constructor, and only one instance may exist.
		/// </summary>
		private static HMIController s_Singleton;

		/// <summary>
		/// A nesting counter, and while it is above zero, cancel prompts are suppressed.
		/// </summary>
		private int _iPreventModificationNotificationCounter = 0;
		private HMIObjectsCache _hmiDevicesCache = new HMIObjectsCache();
		/// <summary>
		/// The structure of the current primary project whose TransactionCompleted is subscribed,
		/// or null when there is none.
		/// </summary>
		private IProjectStructure2 _projectStructure = null;
	}
}
