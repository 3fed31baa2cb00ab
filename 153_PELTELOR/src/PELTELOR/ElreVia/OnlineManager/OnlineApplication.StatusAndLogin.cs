/*
 * Runs one application on an online device: it checks the project object, hooks into the shared
 * monitoring timer, polls the device for status, monitoring and flow values, and sends the create,
 * reinit and login requests. The timer handler TimerElapsed drives the polling. ReadStatus sends
 * an asynchronous request, and ReadStatusCallback decodes the reply into application state,
 * operating state, execution position, breakpoint, POU and instance path, then raises change
 * events. The requests send _dwSessionId, which TryLogin is the only method here to assign.
 * _readStatusAsyncResult allows at most one status request in flight, and _bInTimerElapsed stops
 * the timer work from running twice at once. The constructor subscribes to the timer and Dispose
 * unsubscribes.
 */
using System;
using System.Text;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.OnlineManager
{
    /// <summary>
    /// Provides the interface for an online application object in the project.
    /// </summary>
    public partial class OnlineApplication : IOnlineApplication17
    {
        #region Dictionaries, members, events, constructor etc.
        /// <summary>
        /// Monitoring dictionary. Key is the watched monitoring expression Id. Value is current monitoring value
        /// </summary>
        private LDictionary<ushort, IMonitoringExpression> _dicflows = new LDictionary<ushort, IMonitoringExpression>();
        private LDictionary<ushort, bool> _dicdoreached = new LDictionary<ushort, bool>();

        /// <summary>
        /// Helper whose force list state TimerElapsed checks on every run; a force list in the
        /// unknown state makes the handler read the list again.
        /// </summary>
        private MonitoringHelper _monitoringHelper = new MonitoringHelper();
        /// <summary>
        /// Helper for flow values: when its UpdateWatchList call returns true, TimerElapsed defines
        /// the flow values on the device again.
        /// </summary>
        private MonitoringHelper _flowHelper = new MonitoringHelper();
        /// <summary>
        /// The timestamp for the last monitoring read.
        /// </summary>
        private DateTime _monitoringTimeStamp = DateTime.Now;
        /// <summary>
        /// The timestamp for the last flow values read.
        /// </summary>
        private DateTime _flowTimeStamp = DateTime.Now;

        /// <summary>
        /// Expressions waiting for evaluation.
        /// </summary>
        private LList<IMonitoringExpression> _pendingMonitoringExpressions = new LList<IMonitoringExpression>();

        /// <summary>
        /// Last timer elapsed.
        /// </summary>
        private long _nLastTimerElapsed = DateTime.Now.Ticks;
        /// <summary>
        /// Minimum monitoring interval.
        /// </summary>
        private long _nMonitoringIntervalTicks = 2000000;
        /// <summary>
        /// GUID to use for GetImageFromAddress for the code image (beginning of application memory).
        /// </summary>
        private Guid _guidCode = Guid.Empty;
        /// <summary>
        /// GUID to use for GetImageFromAddress for the data image (own application memory).
        /// </summary>
        private Guid _guidData = Guid.Empty;

        /// <summary>
        /// Stays at -1 until a status reply carries a DebugTaskIndex tag, and it is not reset
        /// between replies. If it changes from one reply to the next, the callback rereads the call
        /// stack and finds the instance path again.
        /// </summary>
        private int _nDebugTaskIndex = -1;
        /// <summary>
        /// Reset to -1 at the start of each status reply that is decoded, so -1 means the latest
        /// reply had no breakpoint hit count tag.
        /// </summary>
        private int _nCurrentHitCount = -1;

        #endregion

        /// <summary>
        /// Retrieves an IOnlineMgrCallback object from the global handle.
        /// </summary>
        /// <param name="guidOnlApplObj">Guid of the online application object.</param>
        /// <returns>The online application object.</returns>
        internal static IOnlineApplicationObject GetOnlApplObjectFromGuid(Guid guidOnlApplObj)
        {
            IMetaObject onlappl;
            try
            {
                // With no primary project or an empty GUID, null is returned before any lookup is
                // tried.
                if (null == SystemInstances.Engine.Projects.PrimaryProject || Guid.Empty == guidOnlApplObj)
                    return null;
                // Any exception from this lookup is caught below and also turns into null, so
                // callers only need to check for null.
                onlappl = SystemInstances.ObjectMgr.GetObjectToRead(SystemInstances.Engine.Projects.PrimaryProject.Handle, guidOnlApplObj);
            }
            catch
            {
                return null;
            }
            // The 'as' cast also gives null when the object exists but does not implement
            // IOnlineApplicationObject.
            if (null != onlappl)
                return onlappl.Object as IOnlineApplicationObject;
            return null;
        }

        /// <summary>
        /// Constructor. Throws an ArgumentException if onlapplobjectguid is not a valid id for an IOnlineApplicationObject in the current project.
        /// </summary>
        /// <param name="onlapplobjectguid">GUID of the online application object for this application.</param>
        internal OnlineApplication(Guid onlapplobjectguid)
        {
            // Set to true only when all three checks pass: there is a primary project, a stub
            // exists for the GUID, and the stub's type fits. Any failure leads to the exception
            // below.
            bool bOK = false;
            IProject proj = SystemInstances.Engine.Projects.PrimaryProject;
            if (proj != null)
            {
                IMetaObjectStub objoro = SystemInstances.ObjectMgr.GetMetaObjectStub(proj.Handle, onlapplobjectguid);
                if (objoro != null)
                {
                    Type typeObject = objoro.ObjectType;
                    // Debug.Assert only runs in debug builds. In release builds a null type would
                    // fail inside IsAssignableFrom instead.
                    System.Diagnostics.Debug.Assert(typeObject != null);
                    // Accepts the interface type itself or any type that implements it.
                    if (typeof(IOnlineApplicationObject).IsAssignableFrom(typeObject))
                    {
                        _onlapplobjectguid = onlapplobjectguid;
                        bOK = true;
                    }
                }
            }

            if (!bOK)
                throw new ArgumentException("applicationGuid must be a valid id for an IOnlineApplicationObject object!");

            //subscribing to monitoring timer of ol.plugin
            MonitoringTimerController.ApplicationMonitoringTimer.Tick += TimerElapsed;
        }

        #region Disposing
        /// <summary>
        /// This method disposes the online application and detaches it from its timers.
        /// </summary> 
        public void Dispose()
        {
            // Exceptions while unsubscribing are swallowed, so _bDisposed is set in every case.
            try
            {
                MonitoringTimerController.ApplicationMonitoringTimer.Tick -= TimerElapsed;

                if (_delayedLogoutTimer != null)
                {
                    // A newly made delegate still removes the handler, because delegate equality
                    // compares the target and the method.
                    _delayedLogoutTimer.Tick -= new EventHandler(delayedLogoutTimer_Tick);
                }
            }
            catch { }
            _bDisposed = true;
        }
        #endregion

        #region CallStack
        /// <summary>
        /// Read call stack from application.
        /// </summary>
        public void ReadCallStack()
        {
            // The call stack is read only when the application is logged in and is either running
            // or has the Debugging flag set. Otherwise the previous _alCallStack is kept.
            if (!IsLoggedIn || ((_appState != ApplicationState.Running) && ((OperatingState & OperatingState.Debugging) == 0)))
                return;
            // The list is replaced before the request is sent. If the request throws, the list
            // stays empty or holds only the entries decoded so far.
            _alCallStack = new LList<ICallStackEntry>();
            try
            {
                ITaggedServiceWriter service = _device.CreateService(2, (ushort)ServiceType.GetCallStack);
                IComplexNodeWriter comReqCS = service.AddComplexTag((ushort)0x81);
                // The session id obtained at login tells the device which application's stack to
                // return.
                IDataNodeWriter dnPageNumber = comReqCS.AddDataTag((ushort)ReadCallStackTags.SessionId, ContentAlignment.Align40);
                dnPageNumber.Write(_dwSessionId);
                IServiceReader reader = _device.ExecuteService(service);
                foreach (IServiceTagReader tagCompResult in reader)
                {
                    if (tagCompResult.TagId == (ushort)AppReadStatusTags.CallStackEntry)
                    {
                        DataLocation dlPOU = null;
                        DataLocation dlInstance = null;
                        // Within one entry tag, LocationPOU and LocationInstance subtags are
                        // paired up. Each subtag is read as a ushort area followed by an int
                        // offset.
                        foreach (IServiceTagReader tag in (IComplexNodeReader)tagCompResult)
                        {
                            if (tag.TagId == (ushort)ReadCallStackTags.LocationPOU)
                            {
                                ushort uCodeArea = tag.ReadUShort();
                                int lCodeOffset = tag.ReadInt();
                                dlPOU = new DataLocation(uCodeArea, lCodeOffset);
                            }
                            if (tag.TagId == (ushort)ReadCallStackTags.LocationInstance)
                            {
                                ushort uDataArea = tag.ReadUShort();
                                int lDataOffset = tag.ReadInt();
                                dlInstance = new DataLocation(uDataArea, lDataOffset);
                            }
                            // An entry is added once both halves have been seen, and then both are
                            // cleared. For example, subtags POU, Instance, POU give one entry, and
                            // the trailing POU without an instance is dropped.
                            if (dlPOU != null && dlInstance != null)
                            {
                                _alCallStack.Add(new CallStackEntry(dlPOU, dlInstance));
                                dlPOU = null;
                                dlInstance = null;
                            }
                        }
                    }
                }
            }
            catch{}
        }

        /// <summary>
        /// Sends the session id and the address in a single data tag and returns the area/offset
        /// pair from the ResultLocation subtag. Returns null if the reply has no such subtag.
        /// Unlike ReadCallStack, exceptions from the device reach the caller.
        /// </summary>
        internal IDataLocation GetAreaOffset(UInt32 uiAddress)
        {
            ITaggedServiceWriter service = this.OnlineDevice.CreateService(2, (ushort)ServiceType.GetAreaOffset);
            IComplexNodeWriter comReqArAOf = service.AddComplexTag((ushort)0x81);
            IDataNodeWriter dnPageNumber = comReqArAOf.AddDataTag((ushort)ReadAreaOffsetTags.SessionId, ContentAlignment.Align40);
            dnPageNumber.Write((UInt32)this.ApplicationSessionId);
            dnPageNumber.Write(uiAddress);
            DataLocation dlLocation = null;
            IServiceReader reader = _device.ExecuteService(service);
            foreach (IServiceTagReader tagCompResult in reader)
            {
                // The reply is matched on the same CallStackEntry tag id that the call stack reply
                // uses.
                if (tagCompResult.TagId == (ushort)AppReadStatusTags.CallStackEntry)
                {
                    foreach (IServiceTagReader tag in (IComplexNodeReader)tagCompResult)
                    {
                        if (tag.TagId == (ushort)ReadAreaOffsetTags.ResultLocation)
                        {
                            ushort uiArea = tag.ReadUShort();
                            int liOffset = tag.ReadInt();
                            dlLocation = new DataLocation(uiArea, liOffset);
                        }
                    }
                }
            }
            return dlLocation;
        }
        #endregion

        #region Timer events
        /// <summary>
        /// Common handler for the BeginReadMonitoring timer.
        /// </summary>
        /// <param name="sender">timer oject.</param>
        /// <param name="e">event args.</param>
        private void TimerElapsed(object sender, EventArgs e)
        {
            // Returns at once while an earlier run is still in progress, or while the device
            // reports session id 0.
            if (_bInTimerElapsed || (this.OnlineDevice != null && this.OnlineDevice.SessionId == 0))   			// not inside function	
                return;
            // A stored tick count that lies in the future, as after the system clock was set back,
            // is reset to 0 so that the next interval check passes.
            if (_nLastTimerElapsed > DateTime.Now.Ticks)  		// ticks reset	
                _nLastTimerElapsed = 0;
            DateTime dtNow = DateTime.Now;
            // The minimum interval is 2,000,000 ticks, which is 200 ms. For example, with the last
            // run at T and now at T+1,500,000, nothing happens until at least T+2,000,000.
            if ((dtNow.Ticks - _nLastTimerElapsed) >= _nMonitoringIntervalTicks)	// not called to early	
            {
                try
                {
                    {
                        // Set before any device work and cleared in the finally block, so an
                        // exception cannot leave the handler blocked for good.
                        this._bInTimerElapsed = true;
                        // In the case of logged out application (no session id for monitoringHelper created)
                        // the forcelist will never be refreshed because the application state is not running since it has been restarted.
                        // Force another read when forcelist state is unknown (that seams to be senseful at any time)
                        if (_monitoringHelper.ForceList.IsUnknown)
                            ReadForceList(false, false);

                        // Status is read first and monitoring values second. Flow values follow
                        // only when a definition of them is in place.
                        ReadStatus();
                        ReadMonitoringValues();

                        // Flow values are defined again when the watch list changed or when the
                        // last definition failed.
                        if (_flowHelper.UpdateWatchList() || _bFlowValuesRedefine)
                        {
                            if (DefineFlowValues())
                            {
                                _bFlowValuesDefined = true;
                                _bFlowValuesRedefine = false;
                            }
                            else
                            {
                                // After a failed definition, flow values are no longer read, and
                                // the definition is tried again on the next run that passes the
                                // interval check.
                                _bFlowValuesDefined = false;
                                _bFlowValuesRedefine = true;
                            }
                        }
                        if ((_bFlowValuesDefined))
                        {
                            ReadFlowValues();
                        }
                    }
                }
                catch (Exception exc)
                {
                    System.Diagnostics.Debug.WriteLine(exc);
                }
                finally
                {
                    _bInTimerElapsed = false;
                    // The timestamp is taken after the work is done, so the 200 ms gap runs from
                    // the end of one run to the start of the next.
                    _nLastTimerElapsed = DateTime.Now.Ticks;
                }
            }
        }
        #endregion

        #region read status
        /// <summary>
        /// Send ReadStatus request to device asynchronously. For backwards compatibility this
        /// method may also be called by applications.
        /// </summary>
        internal void ReadStatus()
        {
            if (!IsLoggedIn)
                return;
            // Nothing is sent while the device says status and monitoring updates are suspended.
            if (this.OnlineDevice is IOnlineDevice15
                && ((IOnlineDevice15)this.OnlineDevice).AreStatusAndMonitoringUpdatesSuspended)
                return;
            // At most one status request is in flight. The field is cleared in the callback's
            // finally block, or in the catch below when sending fails.
            if (_readStatusAsyncResult != null)
                return;
            try
            {
                ITaggedServiceWriter service = _device.CreateService(2, (ushort)ServiceType.GetAppStatus);
                IComplexNodeWriter comReq = service.AddComplexTag((ushort)0x81);
                IDataNodeWriter dnAppId = comReq.AddDataTag((ushort)AppReadStatusTags.AppId, ContentAlignment.Align40);
                dnAppId.Write(_dwSessionId);

                IDataNodeWriter dnFlags = comReq.AddDataTag((ushort)AppReadStatusTags.AppFlags, ContentAlignment.Align40);
                // Asks for the operating state and the execution position.
                dnFlags.Write((UInt32)(ApplicationEventFlags.OpState | ApplicationEventFlags.Position));

                IDataNodeWriter dnCount = comReq.AddDataTag((ushort)AppReadStatusTags.BPCount, ContentAlignment.Align42);
                // The breakpoint count is written as a 16-bit value of 1 with Align42, unlike the
                // 32-bit fields above it.
                dnCount.Write((Int16)1);
                // Only the assignment is locked. The callback reads the field under the same lock
                // to tell whether a reply is the one still pending.
                lock (_asyncResultLock)
                    _readStatusAsyncResult = _device.BeginExecuteService(service, new AsyncCallback(ReadStatusCallback), null);
                // When the device finishes the request synchronously, the callback is run here
                // directly.
                if (_readStatusAsyncResult.CompletedSynchronously)
                    ReadStatusCallback(_readStatusAsyncResult);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
                this._readStatusAsyncResult = null;
            }
        }

        /// <summary>
        /// Asynchronous callback for ReadStatus.
        /// </summary>
        /// <param name="asyncResult">IAsyncResult connected with this callback.</param>
        private void ReadStatusCallback(IAsyncResult asyncResult)
        {
            // Without a device the pending marker is cleared, so a later ReadStatus can send
            // again.
            if (null == this._device)
            {
                this._readStatusAsyncResult = null;
                return;
            }
            IAsyncResult pending;
            lock (_asyncResultLock)
                pending = this._readStatusAsyncResult;
            // A reply that is not the pending request is still ended and closed, then thrown away,
            // so an old reply can never overwrite the current state.
            if (!object.ReferenceEquals(asyncResult, pending))
            {
                try
                {
                    IServiceReader reader = this._device.EndExecuteService(asyncResult);
                    reader.Close();
                }
                catch { }
                return;
            }

            // These snapshots are compared in the finally block to decide which change events to
            // raise.
            ApplicationState OldAppState = _appState;
            OperatingState OldOpState = _opState;
            IDataLocation OldPosLoc = _dlCurrentPosition;
            IDataLocation OldInstLoc = _dlCurrentInstance;
            int nOldDbgTask = _nDebugTaskIndex;
            try
            {
                IServiceReader reader = this._device.EndExecuteService(asyncResult);
                ERROR iError = ERROR.Failed;
                // 0xffff and int.MaxValue act as "not received" markers. If no ExecutionPosition
                // tag arrives, the area stays 0xffff and _dlCurrentPosition stays null.
                ushort iArea = 0xffff;
                int iPos = int.MaxValue;
                ushort iInstArea = 0xffff;
                int iInstPos = int.MaxValue;
                _dlCurrentPosition = null;
                _nCurrentHitCount = -1;
                IDataLocation instloc = null;
                // The state is reset before parsing. A reply without a successful Result tag
                // therefore leaves NotExisting and Unknown, which raises change events whenever
                // the old state was different.
                _appState = ApplicationState.NotExisting;
                _opState = OperatingState.Unknown;
                foreach (IServiceTagReader tagCompResult in reader)
                {
                    if (tagCompResult.TagId == (ushort)AppReadStatusTags.AppStatus)
                    {
                        foreach (IServiceTagReader tag in (IComplexNodeReader)tagCompResult)
                        {
                            AppReadStatusTags iTag = (AppReadStatusTags)tag.TagId;
                            switch (iTag)
                            {
                                case AppReadStatusTags.Result:
                                    iError = (ERROR)tag.ReadUShort();
                                    // The two state words follow the error code only when the code
                                    // is Success.
                                    if (iError == ERROR.Success)
                                    {
                                        _appState = (ApplicationState)tag.ReadUInt();
                                        _opState = (OperatingState)tag.ReadUInt();
                                    }
                                    break;
                                case AppReadStatusTags.ExecutionPosition:
                                    iArea = tag.ReadUShort();
                                    iPos = tag.ReadInt();
                                    break;
                                case AppReadStatusTags.BPHitCount:
                                    _nCurrentHitCount = (int)tag.ReadUInt();
                                    break;
                                case AppReadStatusTags.InstancePosition:
                                    iInstArea = tag.ReadUShort();
                                    iInstPos = tag.ReadInt();
                                    break;
                                case AppReadStatusTags.DebugTaskIndex:
                                    _nDebugTaskIndex = tag.ReadShort();
                                    break;
                                case AppReadStatusTags.UserNotify:
                                    uint stx = tag.ReadUInt();
                                    int lnumber = tag.ReadInt();
                                    int asyn = tag.ReadInt();
                                    int flags = tag.ReadInt();
                                    // The ASCII string is split on '|'. The first part is the
                                    // caption and the second is the text. For example,
                                    // "Title|Body" gives caption "Title" and text "Body", and
                                    // "Title" alone gives an empty text. Any further parts are
                                    // ignored.
                                    string stAll = tag.ReadString(Encoding.ASCII);
                                    string[] strings = stAll.Split('|');
                                    string stCaption = strings[0];
                                    string stText = strings.Length > 1 ? strings[1] : string.Empty;
                                    // The notification is passed on only when the online manager
                                    // implements IOnlineManager8. Otherwise it is read and
                                    // dropped.
                                    IOnlineManager8 men = SystemInstances.OnlineMgr as IOnlineManager8;
                                    if (men != null)
                                        men.SendUserNotification(_device, stCaption, stx, lnumber, asyn, flags, stText);
                                    break;
                                default:
                                    // Unknown tags are read to their end so that the next tag is
                                    // read from the right place.
                                    tag.ReadBytes();	// move reader forward
                                    break;
                            }
                        }
                    }
                }
                // Position handling runs only when an ExecutionPosition tag arrived. The instance
                // location is built even without an InstancePosition tag, and then it holds the
                // 0xffff and int.MaxValue markers.
                if (iArea != 0xffff)
                {
                    _dlCurrentPosition = new DataLocation(iArea, iPos);
                    _dlCurrentInstance = new DataLocation(iInstArea, iInstPos);
                    ICompileContext cmpcontext = (SystemInstances.LanguageModelMgr as ILanguageModelManager2).GetReferenceContextIfAvailable(ApplicationGuid);
                    ICompiledPOU onlPOU = null;
                    // Returning here still runs the finally block, so state events are raised, but
                    // the breakpoint, POU and instance path keep their earlier values.
                    if (cmpcontext == null)
                        return; // can't translate positon
                    IBreakpoint bp = null;
                    bool bPosChanged = false;
                    // While debugging, ICompileContext2 is used to look up the breakpoint. A
                    // breakpoint whose offset differs from the current one counts as a position
                    // change.
                    bool bDebugging = (this.OperatingState & OperatingState.Debugging) != 0;
                    if (bDebugging)
                    {
                        ICompileContext2 cmpcon = cmpcontext as ICompileContext2;
                        if (cmpcon != null)
                        {
                            bp = cmpcon.FindBreakpointByCodePosition(iArea, (uint)iPos, true, ref onlPOU);
                        }
                        if (bp != null && _bpCurrent != null && bp.Offset != _bpCurrent.Offset)
                            bPosChanged = true;
                    }
                    else
                        bp = cmpcontext.GetBreakpointByCodePosition(iArea, (uint)iPos, ref onlPOU);
                    // A missing earlier position, or any change in area or offset, also counts as
                    // a position change.
                    if (OldPosLoc == null || OldPosLoc.Offset != _dlCurrentPosition.Offset || OldPosLoc.Area != _dlCurrentPosition.Area)
                        bPosChanged = true;
                    _bpCurrent = bp;
                    // Call stack and instance path are worked out again when a breakpoint is found
                    // in a different POU, the position changed, the instance location changed or
                    // was missing before, or the debug task changed. Otherwise the cached values
                    // stay.
                    if ((bp != null && onlPOU != _cpouCurrent) || bPosChanged || OldInstLoc == null || OldInstLoc.Area != _dlCurrentInstance.Area || OldInstLoc.Offset != _dlCurrentInstance.Offset || nOldDbgTask != _nDebugTaskIndex)
                    {
                        _cpouCurrent = onlPOU;
                        _bpCurrent = bp;
                        _varrefInstance = null;
                        _stInstancePath = null;
                        // The call stack is reread here because the instance lookup below takes
                        // its instance location from CallStack[0].
                        ReadCallStack();
                        if (onlPOU != null)
                        {
                            ISignature pousig = cmpcontext.GetSignatureById(onlPOU.SignatureId);
                            if (pousig != null)
                            {
                                if (pousig.POUType == Operator.Program || pousig.POUType == Operator.Method || pousig.POUType == Operator.Action)
                                {
                                    // Only programs, methods and actions that have an __INSTANCEPOINTER get an
                                    // instance path. The instance comes from the top call-stack entry
                                    // (index 0).
                                    IVariable instanceptr = pousig["__INSTANCEPOINTER"];
                                    if (instanceptr != null)
                                    {
                                        if (CallStack.Length > 0)
                                            instloc = CallStack[0].LocationInstance;
                                        if (instloc != null)
                                        {
                                            // The instance paths searched below belong to the
                                            // parent signature, that is, the POU that declares
                                            // this program, method or action.
                                            ISignature pouisig = cmpcontext.GetSignatureById(pousig.ParentSignatureId);
                                            if (pouisig != null)
                                            {
                                                ISignature[] rgSigs;
                                                IVariable[] rgVars;
                                                // Each instance path of the parent is tried. An
                                                // absolute address must match the top frame's
                                                // instance location exactly. A stack-relative one is
                                                // checked by walking the caller frames with
                                                // CheckStackInstance.
                                                string[] rgstInstances = cmpcontext.InstancePaths(pouisig, out rgVars, out rgSigs);
                                                foreach (string instpath in rgstInstances)
                                                {
                                                    IVarRef varref = SystemInstances.LanguageModelMgr.GetVarReference(cmpcontext.ApplicationGuid, instpath);
                                                    if (varref.AddressInfo is IAbsoluteAddressInfo)
                                                    {
                                                        if (((IAbsoluteAddressInfo)varref.AddressInfo).Area == instloc.Area && ((IAbsoluteAddressInfo)varref.AddressInfo).Offset == instloc.Offset)
                                                        {
                                                            _varrefInstance = varref;
                                                            // For example, instance path "PLC_PRG.fb1" and
                                                            // method "M" give "PLC_PRG.fb1.M". A POU named
                                                            // "__MAIN" uses the instance path alone.
                                                            if (pousig.Name != "__MAIN")
                                                                _stInstancePath = instpath + "." + pousig.OrgName;
                                                            else
                                                                _stInstancePath = instpath;
                                                            break;
                                                        }
                                                    }
                                                    else if (varref.AddressInfo is IStackRelativeAddressInfo)
                                                        if (CheckStackInstance(CallStack, 0, instpath, rgSigs, cmpcontext))
                                                        {
                                                            _varrefInstance = varref;
                                                            if (pousig.Name != "__MAIN")
                                                                _stInstancePath = instpath + "." + pousig.OrgName;
                                                            else
                                                                _stInstancePath = instpath;
                                                            break;
                                                        }
                                                }
                                                // Fallback when no instance matched: the parent's
                                                // name, then the POU's name unless it is "__MAIN",
                                                // then a prefix with the library namespace if one
                                                // exists. For example, parent "FB", method "M" and
                                                // namespace "Lib" give "Lib.FB.M".
                                                if (string.IsNullOrEmpty(_stInstancePath))
                                                {
                                                    _stInstancePath = pouisig.OrgName;
                                                    if (pousig.Name != "__MAIN")
                                                        _stInstancePath = _stInstancePath + "." + pousig.OrgName;
                                                    if (!string.IsNullOrEmpty(pouisig.LibraryPath))
                                                    {
                                                        string stNamespace = (cmpcontext as ICompileContext8).GetLibraryNamespace(pouisig.LibraryPath);
                                                        if (!string.IsNullOrEmpty(stNamespace))
                                                            _stInstancePath = stNamespace + '.' + _stInstancePath;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Decoding errors are only logged. State decoded up to that point is kept, and the
                // finally block still runs.
                System.Diagnostics.Debug.Write("ReadStatusCallback:" + ex.Message);
            }
            finally
            {
                // Cleared in every case, so the next ReadStatus can send a new request.
                _readStatusAsyncResult = null;
                // Events are raised only after all fields are updated, and only for values that
                // differ from the snapshots taken before parsing.
                if (OldAppState != _appState && _onApplicationStateChanged != null)
                    _onApplicationStateChanged(this, new OnlineEventArgs(ApplicationGuid));
                if (OldOpState != _opState && _onOperatingStateChanged != null)
                    _onOperatingStateChanged(this, new OnlineEventArgs(ApplicationGuid));
                // Positions are compared without failing on null, so going from no position to a
                // position, or back, also raises the event.
                if (!IDataLocationEquals(OldPosLoc, _dlCurrentPosition) && _onCurrentPositionChanged != null)
                {
                    _onCurrentPositionChanged(this, new OnlineEventArgs(ApplicationGuid));
                }
            }
        }

        /// <summary>
        /// Checks a stack-relative instance path by walking up the call stack. Frame nIndex+1 is
        /// the caller. Each instance path of declaringSignatures[0] that is a prefix of
        /// stInstancePath is checked against the caller's instance location, or one frame further
        /// up when it is also stack-relative. Returns false when frames or signatures run out, or
        /// when anything throws.
        /// </summary>
        private static bool CheckStackInstance(ICallStackEntry[] callstack, int nIndex, string stInstancePath, ISignature[] declaringSignatures, ICompileContext comcon)
        {
            try
            {
                // Running out of frames ends the recursion, so its depth is limited by the call
                // stack length.
                if (callstack.Length <= nIndex + 1)
                    return false;
                if (declaringSignatures.Length < 1)
                    return false;
                IVariable[] rgParentVariables;
                ISignature[] rgParentSignatures;
                IDataLocation location_instance = callstack[nIndex + 1].LocationInstance;
                IDataLocation location_pou = callstack[nIndex + 1].LocationPOU;
                string[] rgstInstances = comcon.InstancePaths(declaringSignatures[0], out rgParentVariables, out rgParentSignatures);
                foreach (string instpath in rgstInstances)
                {
                    // A prefix match selects candidate parent instances. For example,
                    // "PLC_PRG.fb1" is a prefix of "PLC_PRG.fb1.inner".
                    if (stInstancePath.StartsWith(instpath))
                    {
                        IVarRef varref = SystemInstances.LanguageModelMgr.GetVarReference(comcon.ApplicationGuid, instpath);
                        if (varref.AddressInfo is IAbsoluteAddressInfo)
                        {
                            if (((IAbsoluteAddressInfo)varref.AddressInfo).Area == location_instance.Area && ((IAbsoluteAddressInfo)varref.AddressInfo).Offset == location_instance.Offset)
                                return true;
                        }
                        else if (varref.AddressInfo is IStackRelativeAddressInfo)
                            return CheckStackInstance(callstack, nIndex + 1, instpath, rgParentSignatures, comcon);
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Null-aware equality: two nulls are equal, a single null is unequal, and otherwise
        /// IsEqual decides.
        /// </summary>
        private static bool IDataLocationEquals(IDataLocation loc1, IDataLocation loc2)
        {
            if (loc1 == null && loc2 == null)
                return true;
            if ((loc1 == null && loc2 != null) || (loc1 != null && loc2 == null))
                return false;
            return loc1.IsEqual(loc2);
        }
        #endregion

        #region Online login/logout/create application object
        /// <summary>
        /// Handles after device logout events.
        /// </summary>
        internal void OnAfterDeviceLogout(object sender, OnlineEventArgs e)
        {
            // Reacts only to the logout of its own device, checked by reference, and then logs out
            // this application.
            if (this._device != null && object.ReferenceEquals(sender, this._device))
            {
                Logout(true);
            }
        }

        /// <summary>
        /// Creates a service for creating the application object on the device in the state memory.
        /// </summary>
        /// <param name="service">service object, if already exists; may be null</param>
        /// <param name="stParentApplication">name of the parent application which contains this application. May be null.</param>
        /// <returns>service object, if already exists; new service object otherwise</returns>
        public ITaggedServiceWriter CreateAppOnDeviceService(ITaggedServiceWriter service, string stParentApplication)
        {
            // Can append to a service the caller passed in, so ReinitAppOnDevice sends the same
            // body under the ReinitApp service type.
            if (null == service)
                service = OnlineDevice.CreateService(2, (ushort)ServiceType.CreateApp);
            IComplexNodeWriter comReq = service.AddComplexTag((ushort)0x81);
            IDataNodeWriter dnAppName = comReq.AddDataTag((ushort)AppCreateTags.AppName, ContentAlignment.Align42);
            // The name is written as ASCII and padded with zero fill bytes up to the tag
            // alignment.
            dnAppName.Write(this.ApplicationName, System.Text.Encoding.ASCII);
            dnAppName.AlignWithFillByte(0);
            // The parent tag is added only for a non-empty parent name.
            if (stParentApplication != null && stParentApplication != string.Empty)
            {
                IDataNodeWriter dnParentAppName = comReq.AddDataTag((ushort)AppCreateTags.ParentApp, ContentAlignment.Align42);
                dnParentAppName.Write(stParentApplication, System.Text.Encoding.ASCII);
                dnParentAppName.AlignWithFillByte(0);
            }
            return service;
        }

        /// <summary>
        /// Creates the application object on the device in the state memory.
        /// </summary>
        /// <param name="stParentApplication">name of the parent application to create an app object within it</param>
        public void CreateAppOnDevice(string stParentApplication)
        {
            ITaggedServiceWriter service = CreateAppOnDeviceService(null, stParentApplication);
            IServiceReader reader = OnlineDevice.ExecuteService(service);
            foreach (IServiceTagReader tagCompResult in reader)
            {
                // The ushort in result tag 1 is the error code, and any code other than Success
                // throws. A reply without tag 1 returns without error.
                if (tagCompResult.TagId == 1)
                {
                    ERROR iError = (ERROR)tagCompResult.ReadUShort();
                    if (iError != ERROR.Success)
                    {
                        OnlineUtility.ThrowResultException(iError);
                    }
                }
            }
        }

        /// <summary>
        /// Reinitialize the online application object configuration on the device.
        /// </summary>
        /// <param name="stParentAppName">Name of the configuration's parent application.</param>
        /// <param name="bForceCreate">Force creation of app object.</param>
        public void ReinitAppOnDevice(string stParentAppName, bool bForceCreate)
        {
            ITaggedServiceWriter service = OnlineDevice.CreateService(2, (ushort)ServiceType.ReinitApp);
            CreateAppOnDeviceService(service, stParentAppName);
            IServiceReader reader = OnlineDevice.ExecuteService(service);
            foreach (IServiceTagReader tagCompResult in reader)
            {
                // The ushort in this tag is passed straight to ThrowResultException.
                if (tagCompResult.TagId == (ushort)0xff7f)
                {
                    OnlineUtility.ThrowResultException((ERROR)tagCompResult.ReadUShort());
                    break;
                }
                else if (tagCompResult.TagId == 1)
                {
                    ERROR iError = (ERROR)tagCompResult.ReadUShort();
                    // With bForceCreate, AppNotCreated is answered by sending a separate CreateApp
                    // request. Any other failure throws.
                    if ((iError == ERROR.AppNotCreated) && bForceCreate)
                    {
                        this.CreateAppOnDevice(stParentAppName);
                    }
                    else if (iError != ERROR.Success)
                    {
                        OnlineUtility.ThrowResultException(iError);
                    }
                    // Only the first result tag is handled.
                    break;
                }
            }
        }

        /// <summary>
        /// Sends login request to device.
        /// </summary>
        /// <returns>Service result.</returns>
        internal ERROR TryLogin()
        {
            // Failed is the result when the reply has no result tag that can be read.
            ERROR iError = ERROR.Failed;
            ITaggedServiceWriter service = _device.CreateService(2, (ushort)ServiceType.ApplicationLogin);
            IDataNodeWriter dnApplication = service.AddDataTag((ushort)AppLoginTags.ApplicationName, ContentAlignment.Align40);
            dnApplication.Write(ApplicationName, System.Text.Encoding.ASCII);
            dnApplication.AlignWithFillByte(0);
            // The persistence CRC and length are reset before sending, so they stay 0 unless the
            // reply has a Persist tag.
            _dwPersistentCRC = 0;
            _dwPersistentLen = 0;
            IServiceReader reader = _device.ExecuteService(service);
            foreach (IServiceTagReader tagCompResult in reader)
            {
                if (tagCompResult.TagId == (ushort)AppLoginTags.AppLoginResult)
                {
                    foreach (IServiceTagReader tag in (IComplexNodeReader)tagCompResult)
                    {
                        if (tag.TagId == (ushort)AppLoginTags.Result || tag.TagId == (ushort)OnlineCommandTags.ErrorTag)
                        {
                            iError = (ERROR)tag.ReadUShort();
                            // The session id and both GUIDs are read only on Success and when the
                            // tag holds more than the 2-byte error code. The layout is a uint
                            // session id, then 16 bytes for the code GUID, then 16 bytes for the
                            // data GUID.
                            if (iError == ERROR.Success && (tag.ContentSize > 2))
                            {
                                _dwSessionId = tag.ReadUInt();
                                _guidCode = new Guid(tag.ReadBytes(16));
                                _guidData = new Guid(tag.ReadBytes(16));
                            }
                        }
                        else if (tag.TagId == (ushort)AppLoginTags.Persist)
                        {
                            _dwPersistentCRC = tag.ReadUInt();
                            _dwPersistentLen = tag.ReadUInt();
                        }
                    }
                    // The method returns after the first login result tag.
                    return iError;
                }
                else if (tagCompResult.TagId == (ushort)OnlineCommandTags.ErrorTag)
                {
                    // An error tag at the top level is reported as NotSupported.
                    return ERROR.NotSupported;
                }
            }
            return iError;
        }
        #endregion
    }
}
