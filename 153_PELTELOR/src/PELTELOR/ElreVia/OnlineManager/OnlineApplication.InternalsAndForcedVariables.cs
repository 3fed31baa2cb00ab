/*
 * Implements the internal online services of an application: the runtime version lookup, content
 * and info queries to the device, logout, and checks on whether the boot project and archive are
 * current. It also maps forced or direct I/O addresses back to readable variable paths, and it
 * exposes the flow control switch with its change event. The device services all follow one
 * pattern: build a request with _device.CreateService, add tagged data, call
 * _device.ExecuteService, then walk the returned tags. Logout, LogoutFromApp and the delayed
 * logout timer share _device, IsLoggedIn and the monitoring timer state. The address search
 * recurses from the compile context's signatures down through arrays and structs, and the first
 * match it finds is the result.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.TargetSettings;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Breakpoints;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.OnlineManager
{
    public partial class OnlineApplication : IOnlineApplication17, IDisposable
    {
        #region nested classes
        /// <summary>
        /// Groups a breakpoint with its compiled POU, instance path and a list of monitoring
        /// expressions paired with flags.
        /// </summary>
        private struct BreakpointFlows
        {
            public IBreakpoint _bp;
            public ICompiledPOU _cpou;
            public string _stInstancePath;
            public LList<KeyValuePair<IMonitoringExpression, bool>> _lflows;
            /// <summary>
            /// Returns true only when the POU's breakpoint list is an IBreakpointList2 with a
            /// non-null First whose Offset equals this breakpoint's offset. Any null or other list
            /// type gives false.
            /// </summary>
            public bool IsFirstBreakpoint()
            {
                if (_cpou.BreakpointList != null && _cpou.BreakpointList is IBreakpointList2
                    && (_cpou.BreakpointList as IBreakpointList2).First != null
                    && (_cpou.BreakpointList as IBreakpointList2).First.Offset == _bp.Offset)
                    return true;
                return false;
            }
            /// <summary>
            /// Returns true only when the list is an IBreakpointList2 holding at least one entry
            /// and the entry at index 0 has this breakpoint's offset. The Count check keeps the
            /// indexer from running on an empty list.
            /// </summary>
            public bool IsLastBreakpoint()
            {
                if (_cpou.BreakpointList != null && _cpou.BreakpointList is IBreakpointList2
                    && (_cpou.BreakpointList as IBreakpointList2).Count > 0
                    && (_cpou.BreakpointList as IBreakpointList2)[0].Offset == _bp.Offset)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Key that pairs an instance path with a compiled POU. Equality ignores case in the path
        /// and compares POUs by SignatureId, so different POU objects with the same signature count
        /// as equal.
        /// </summary>
        private class InstancePathPOU
        {
            private string _stInstancePath;
            private ICompiledPOU _cpou;

            internal InstancePathPOU(string stInstancePath, ICompiledPOU cpou)
            {
                _stInstancePath = stInstancePath;
                _cpou = cpou;
            }
            internal string InstancePath
            {
                get { return _stInstancePath; }
            }
            internal ICompiledPOU POU
            {
                get { return _cpou; }
            }
            public override bool Equals(object obj)
            {
                InstancePathPOU ipp = obj as InstancePathPOU;
                if (ipp == null)
                {
                    return false;
                }
                return string.Equals(ipp._stInstancePath, this._stInstancePath, StringComparison.InvariantCultureIgnoreCase)
                    && ipp._cpou.SignatureId == this._cpou.SignatureId;
            }
            public override int GetHashCode()
            {
                // Hashes the path with the same case-insensitive comparer that Equals uses, so
                // "Main.fb" and "MAIN.FB" with equal SignatureId land in the same bucket.
                return StringComparer.InvariantCultureIgnoreCase.GetHashCode(_stInstancePath) ^ _cpou.SignatureId.GetHashCode();
            }
        }

        /// <summary>
        /// Mutable pair of a function name and an integer offset; both can be changed after
        /// construction.
        /// </summary>
        internal class ExtFunctionReferenceTableEntry
        {
            private string _stFuncName;
            private int _iOffsetFuncPointer;
            public ExtFunctionReferenceTableEntry(string stFuncName, int iOffsetFuncPointerTable)
            {
                _stFuncName = stFuncName;
                _iOffsetFuncPointer = iOffsetFuncPointerTable;
            }

            public string FuncName
            {
                get { return _stFuncName; }
                set { _stFuncName = value; }
            }
            public int OffsetFuncPointer
            {
                get { return _iOffsetFuncPointer; }
                set { _iOffsetFuncPointer = value; }
            }
        }
        #endregion

        #region internals
        internal System.Version GetRuntimeVersion()
        {
            if (SystemInstances.Engine.Projects.PrimaryProject == null)
                return new System.Version(0, 0, 0, 0);

            IMetaObject moDevice = SystemInstances.ObjectMgr.GetObjectToRead(SystemInstances.Engine.Projects.PrimaryProject.Handle, DeviceGuid);
            if (moDevice == null)
                return new System.Version(0, 0, 0, 0);

            IDeviceObject deviceObject = moDevice.Object as IDeviceObject;
            if (deviceObject == null)
                return new System.Version(0, 0, 0, 0);

            ITargetSettings runtimeSettings = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(deviceObject.DeviceIdentification);
            if (runtimeSettings == null)
                return new System.Version(0, 0, 0, 0);

            // The key is a backslash-separated settings path; a missing key yields string.Empty,
            // which leads to the zero version below.
            string stVersion = runtimeSettings.GetStringValue("runtime_identification\\version", string.Empty);
            if (stVersion == string.Empty)
                return new System.Version(0, 0, 0, 0);

            try
            {
                return new System.Version(stVersion);
            }
            catch { }
            return new System.Version(0, 0, 0, 0);
        }
        /// <summary>
        /// Asks the device's application manager for the content of this application, looked up by
        /// ApplicationName. The result stays Failed only when the reply holds no tags at all.
        /// rawbytes stays null unless sub-tag 5 is present.
        /// </summary>
        internal ERROR GetApplicationContent(out byte[] rawbytes)
        {
            ERROR error = ERROR.Failed;
            ITaggedServiceWriter serviceWriter;
            serviceWriter = _device.CreateService(2 /* appmgrid */, 53 /* SID_GETAPPLICATIONCONTENT */);
            IComplexNodeWriter ndReqData = serviceWriter.AddComplexTag(129); // Data-Tag
            // The name goes into data tag 16 inside complex tag 129 as ASCII, padded with zero
            // fill bytes up to the alignment.
            IDataNodeWriter ndFilename = ndReqData.AddDataTag(16, ContentAlignment.Align42);
            ndFilename.Write(this.ApplicationName, Encoding.ASCII); //zero terminiert
            ndFilename.AlignWithFillByte(0);
            
            rawbytes = null;
            IServiceReader serviceReader = _device.ExecuteService(serviceWriter as IServiceWriter);
            foreach (IServiceTagReader tagReader in serviceReader)
            {
                // Any returned tag counts as a reply, so the error becomes Ok before its ID is
                // checked; a status sub-tag can still overwrite it.
                error = ERROR.Ok;
                // Only the first tag 135 is evaluated; the method returns right after its
                // sub-tags, and tags after it are ignored.
                if (tagReader.TagId == 135)
                {
                    foreach (IServiceTagReader subTagReader in tagReader)
                    {
                        if (subTagReader.TagId == 5)
                        {	// IEC1131ASC-RETDATA_GETAPPLICATIONCONTENT
                            rawbytes = subTagReader.ReadBytes();
                        }
                        else if (subTagReader.TagId == 65407)
                        {	// ExtActionTag_Status
                            error = (ERROR)subTagReader.ReadUShort();
                        }
                    }
                    return error;
                }
            }
            return error;
        }
        /// <summary>
        /// Same request layout as GetApplicationContent, but with service 41. The sub-tags of reply
        /// tag 135 fill a new OnlineApplicationInfo field by field. applicationInfo stays null if
        /// no tag 135 arrives, even when the error is Ok.
        /// </summary>
        internal ERROR GetApplicationInfo(
            out OnlineApplicationInfo applicationInfo
        )
        {
            ERROR error = ERROR.Failed;
            ITaggedServiceWriter serviceWriter;
            serviceWriter = _device.CreateService(2 /* appmgrid */, 41 /* SID_GETAPPLICATIONINFO */);
            IComplexNodeWriter ndReqData = serviceWriter.AddComplexTag(129); // Data-Tag
            IDataNodeWriter ndFilename = ndReqData.AddDataTag(16, ContentAlignment.Align42);
            ndFilename.Write(this.ApplicationName, Encoding.ASCII); //zero terminiert
            ndFilename.AlignWithFillByte(0);
            applicationInfo = null;
            IServiceReader serviceReader = _device.ExecuteService(serviceWriter as IServiceWriter);
            foreach (IServiceTagReader tagReader in serviceReader)
            {
                error = ERROR.Ok;
                if (tagReader.TagId == 135)
                {
                    applicationInfo = new OnlineApplicationInfo();
                    foreach (IServiceTagReader subTagReader in tagReader)
                    {
                        if (subTagReader.TagId == 1 /* IEC1131ASC-SUBTAG_PROJECTNAME */)
                        {	// IEC1131ASC-RETDATA_GETAPPLICATIONINFO
                            applicationInfo.ProjectName = subTagReader.ReadString(Encoding.ASCII);
                        }
                        else if (subTagReader.TagId == 2 /* IEC1131ASC-SUBTAG_VERSION */)
                        {
                            applicationInfo.Version = subTagReader.ReadString(Encoding.ASCII);
                        }
                        else if (subTagReader.TagId == 3 /* IEC1131ASC-SUBTAG_LASTMODIFICATION */)
                        {
                            // The modification time arrives as unsigned seconds since 1970-01-01
                            // UTC and is shown in local time; for example 86400 becomes 1970-01-02
                            // 00:00 UTC, then that moment in the local zone.
                            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(subTagReader.ReadUInt());
                            DateTime local = dt.ToLocalTime();
                            applicationInfo.LastModification = local;
                        }
                        else if (subTagReader.TagId == 4 /* IEC1131ASC-SUBTAG_AUTHOR */)
                        {
                            applicationInfo.Author = subTagReader.ReadString(Encoding.ASCII);
                        }
                        else if (subTagReader.TagId == 5 /* IEC1131ASC-SUBTAG_DESCRIPTION */)
                        {
                            applicationInfo.Description = subTagReader.ReadString(Encoding.ASCII);
                        }
                        else if (subTagReader.TagId == 6 /* IEC1131ASC-SUBTAG_PROFILE */)
                        {
                            applicationInfo.Profile = subTagReader.ReadString(Encoding.ASCII);
                        }
                        else if (subTagReader.TagId == 65407)
                        {	// ExtActionTag_Status
                            error = (ERROR)subTagReader.ReadUShort();
                        }
                    }
                    return error;
                }
            }
            return error;
        }
        #endregion
        /// <summary>
        /// Ends the online session of this application. An unforced logout first lets before-logout
        /// handlers veto it; the teardown in the finally block runs even if the device calls fail.
        /// </summary>
        internal void Logout(bool bForced)
        {
            if (!bForced)
            {
                // Handlers veto by setting an exception on the event args. It is rethrown before
                // any state changes, so the application stays logged in.
                if (_onApplicationBeforeLogout != null)
                {
                    OnlineCancelEventArgs e = new OnlineCancelEventArgs(this.ApplicationGuid);
                    _onApplicationBeforeLogout(this, e);
                    if (e.Exception != null)
                        throw e.Exception;
                }
            }

            try
            {
                // Switching FlowControlEnabled to false also clears the flow values in its setter,
                // so flow display is reset before the device goes away.
                IsLoggedIn = false;
                #region debug API
                this.FlowControlEnabled = false;
                #endregion

                if (_device != null)
                {
                    // The device-logout handler is detached before logging out, so it is no longer
                    // called for this application during the teardown.
                    _device.AfterDeviceLogout -= OnAfterDeviceLogout;
                    try
                    {
                        // Failures of the application logout are ignored so that the device
                        // disconnect below still runs.
                        LogoutFromApp();
                    }
                    catch
                    {
                    }
                }

                if (_device != null)
                {
                    // IOnlineDevice3 devices get a shared disconnect that is given this
                    // application. Other devices are disconnected outright.
                    if (_device is IOnlineDevice3)
                    {
                        (_device as IOnlineDevice3).SharedDisconnect(this);
                    }
                    else
                    {
                        _device.Disconnect();
                    }
                }
            }
            finally
            {
                // Clearing the device and pending async results in finally leaves the object
                // logged out even when disconnecting threw.
                _device = null;
                _monitoringAsyncResult = null;
                _readStatusAsyncResult = null;
                _flowAsyncResult = null;
                if (_onApplicationAfterLogout != null)
                    _onApplicationAfterLogout(this, new OnlineEventArgs(this.ApplicationGuid));

                // if last logout, stop the monitoring timer
                if (MonitoringTimerController.ApplicationMonitoringTimer.Enabled
                    && SystemInstances.FrameForm != null
                    && !SystemInstances.FrameForm.InvokeRequired)
                {
                    if (_delayedLogoutTimer.Enabled)
                        _delayedLogoutTimer.Stop();
                    _delayedLogoutTimer.Start();
                }
            }
        }

        /// <summary>
        /// Stops the application monitoring timer only if, when the delay ends, this application is
        /// still logged out and no login has started; a quick re-login therefore keeps monitoring
        /// alive. The timer stops itself, so each start fires at most one tick.
        /// </summary>
        private void delayedLogoutTimer_Tick(object sender, EventArgs e)
        {
            if (MonitoringTimerController.ApplicationMonitoringTimer.Enabled
                    && !IsLoggedIn
                    && !_bLoginInProgress)
                MonitoringTimerController.StopApplicationTimer(this);
            _delayedLogoutTimer.Stop();
        }

        /// <summary>
        /// Sends the application logout (service 2 of group 2) with _dwSessionId in data tag 0. It
        /// does nothing when there is no device or the device session ID is -1, and it does not
        /// evaluate the reply.
        /// </summary>
        internal void LogoutFromApp()
        {
            if (_device == null
                || _device.SessionId == -1)
                return;
            ITaggedServiceWriter serviceWriter;

            serviceWriter = _device.CreateService(2 /* appmgrid */, 2 /* SID_LOGOUT */);
            IDataNodeWriter ndAppDescriptor = ((IComplexNodeWriter)serviceWriter).AddDataTag(0, ContentAlignment.Align40);
            ndAppDescriptor.Write(_dwSessionId);

            _device.ExecuteService(serviceWriter as IServiceWriter);
        }

        /// <summary>
        /// Asks the device whether the boot project and the archive on it match the current
        /// application. Both outputs start as false and stay false if there is no session or no
        /// result tag arrives.
        /// </summary>
        public void CheckFileConsistency(
            out bool bBootProjectUpToDate,
            out bool bArchiveUpToDate
        )
        {
            bBootProjectUpToDate = false;
            bArchiveUpToDate = false;
            if (_device == null
                || _device.SessionId == -1)
                return;
            ERROR error = ERROR.Ok;

            ITaggedServiceWriter serviceWriter = _device.CreateService(2 /* appmgrid */, 40 /* SID_CHECK_CURRENTFILE */);
            IDataNodeWriter ndApplicationDescriptor = ((IComplexNodeWriter)serviceWriter).AddDataTag(0, ContentAlignment.Align40);
            ndApplicationDescriptor.Write(_dwSessionId);

            IServiceReader reader = _device.ExecuteService(serviceWriter as IServiceWriter);
            foreach (IServiceTagReader tagReader in reader)
            {
                // error by device
                if (tagReader.TagId == 1)
                {
                    error = (ERROR)tagReader.ReadUShort();
                    OnlineUtility.ThrowResultException(error);
                }
                else if (tagReader.TagId == 2 /* SID_CHECK_CURRENTFILE_RESULT */)
                {
                    // The result tag holds two status words in fixed order, boot project first and
                    // archive second; each counts as up to date only when it equals ERROR.Ok.
                    ERROR errorBTUpToDate = (ERROR)tagReader.ReadUShort();
                    ERROR errorArchiveUpToDate = (ERROR)tagReader.ReadUShort();
                    bBootProjectUpToDate = errorBTUpToDate == ERROR.Ok;
                    bArchiveUpToDate = errorArchiveUpToDate == ERROR.Ok;
                }
            }
        }
        #region Watch&Force

        /// <summary>
        /// Builds a dotted prefix by walking from the given object up through its parents until
        /// Guid.Empty. Only application and device objects contribute names, and each is prepended.
        /// For example, App under a folder under device PLC gives "App", the folder is skipped,
        /// then "PLC.App". A primary project must exist.
        /// </summary>
        internal static string GetDevicePrefixedApplicationName(Guid objectGuid)
        {
            LStringBuilder sb = new LStringBuilder();
            while (objectGuid != Guid.Empty)
            {
                IMetaObjectStub stub;
                stub = SystemInstances.ObjectMgr.GetMetaObjectStub(SystemInstances.Engine.Projects.PrimaryProject.Handle, objectGuid);
                Debug.Assert(stub != null);
                if (typeof(IApplicationObject).IsAssignableFrom(stub.ObjectType)
                    || typeof(IDeviceObject).IsAssignableFrom(stub.ObjectType))
                {
                    if (sb.Length == 0)
                        sb.Insert(0, stub.Name);
                    else
                        sb.Insert(0, stub.Name + ".");
                }
                objectGuid = stub.ParentObjectGuid;
            }
            return sb.ToString();
        }
        /// <summary>
        /// Returns watch references for all currently forced variables of this application. Force
        /// items whose address cannot be resolved, and paths the language model rejects, are
        /// dropped silently, so the array can be shorter than the force list.
        /// </summary>
        public IOnlineVarRef[] GetForcedVarRefs()
        {
            LList<IOnlineVarRef> lForcedVarRefs = new LList<IOnlineVarRef>();

            // ReadForceList runs first, so the items taken from _monitoringHelper.ForceList below
            // come after that read.
            ReadForceList(true, true);
            LList<ForceItem> lAllForceItems = _monitoringHelper.ForceList.GetAllForceItems();
            if (lAllForceItems == null)
                return lForcedVarRefs.ToArray();

            // Find variables for force Items
            IOnlineVarRef varRef = null;
            LList<string> lForcedVariables = new LList<string>();
            string stForcedVar;
            foreach (ForceItem forceItem in lAllForceItems)
            {
                try
                {
                    // A failure on one item is caught so the remaining items are still resolved.
                    stForcedVar = FindVariable(forceItem, this.ApplicationGuid);
                    if (stForcedVar != null)
                        lForcedVariables.Add(stForcedVar);
                }
                catch{}
            }

            // Create var refs
            string stDeviceAndAppName = GetDevicePrefixedApplicationName(this.ApplicationGuid);
            // Resolved paths are relative to the application, such as "PLC_PRG.x". The prefix
            // turns them into full paths like "PLC.App.PLC_PRG.x" for GetVarReference.
            for (int i = 0; i < lForcedVariables.Count; i++)
            {
                lForcedVariables[i] = stDeviceAndAppName + "." + lForcedVariables[i];
            }
            foreach (string stForcedVariable in lForcedVariables)
            {
                try
                {
                    IVarRef vr = SystemInstances.LanguageModelMgr.GetVarReference(stForcedVariable);
                    varRef = SystemInstances.OnlineMgr.CreateWatch(vr);
                    // On IOnlineVarRef5 watches, the full path is also stored as the watch list
                    // expression.
                    if (varRef is IOnlineVarRef5)
                        ((IOnlineVarRef5)varRef).WatchListExpression = stForcedVariable;
                    lForcedVarRefs.Add(varRef);
                }
                catch{}
            }
            return lForcedVarRefs.ToArray();
        }
        /// <summary>
        /// Resolves an absolute I/O address to a variable path by wrapping it in a ForceItem with
        /// no value or property and running the same search as for forced variables. Any other
        /// address kind, or null, gives null.
        /// </summary>
        public string FindIoVariableForDirectAddress(IAddressInfo addressInfo)
        {
            if (addressInfo != null && addressInfo is IAbsoluteAddressInfo)
            {
                AbsoluteAddressInfo aai = new AbsoluteAddressInfo(
                    (addressInfo as IAbsoluteAddressInfo).Area, 
                    (addressInfo as IAbsoluteAddressInfo).Offset,
                    (addressInfo as IAbsoluteAddressInfo).BitOffset,
                    addressInfo.Size);
                ForceItem fi = new ForceItem(aai, null, null);
                return FindVariable(fi, this.ApplicationGuid);
            }
            return null;
        }
        /// <summary>
        /// Top-level address search over every signature of the application's reference context. It
        /// returns null when no reference context is available. Signatures whose names contain "__"
        /// are skipped, and the first match in AllSignatures order wins.
        /// </summary>
        private static string FindVariable(ForceItem forceItem, Guid applicationGuid)
        {

            // load reference context
            ICompileContext ReferenceContext = (SystemInstances.LanguageModelMgr as ILanguageModelManager2).GetReferenceContextIfAvailable(applicationGuid);
            if (ReferenceContext == null)
                return null;

            // find variable recursively
            string stVariable;
            foreach (ISignature sig in ReferenceContext.AllSignatures)
            {
                if (sig.OrgName.Contains("__"))
                    continue;
                // For these two POU types every variable is searched through the signature
                // overload. Other signatures below are limited to input-flagged variables.
                if (sig.POUType == Operator.Implementation || sig.POUType == Operator.GlobalVariableList)
                { // functionBlock
                    stVariable = FindVariable(forceItem, ReferenceContext, sig);
                    if (stVariable != null)
                        return stVariable;
                    else if (sig.Name == "IOCONFIG_GLOBALS_MAPPING"
                        && forceItem.AddressInfo != null
                        && ReferenceContext is ICompileContext11)
                    { // additional search for Variable from mapping list with direct address
                      // compiler adds mapping list variables resolved with directstring to search index with all initial sublists
                      // but they cannot be found with GetOnlineVarRef
                        IDirectVariable directVar = (ReferenceContext as ICompileContext11).FindDirectVariable(forceItem.AddressInfo as IAbsoluteAddressInfo);
                        if (directVar != null)
                        {
                            return directVar.ToString();
                        }
                    }
                }
                else
                { // program, function
                    // One scope per signature is enough, because array and type sizes below are
                    // evaluated in it.
                    IScope scope = ReferenceContext.CreateIScope(sig.Id);
                    foreach (IVariable var in sig.All)
                    {
                        if (var.OrgName.Contains("__")
                            || !var.GetFlag(PELTELOR.ElreVia.Core.LanguageModel.VarFlag.Input))
                            continue;
                        stVariable = FindVariable(forceItem, ReferenceContext, scope, var, sig.OrgName + "." + var.OrgName);
                        if (stVariable != null)
                            return stVariable;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Searches every variable of one signature, including names with "__", and builds paths as
        /// "SignatureName.VariableName". The first match is returned.
        /// </summary>
        private static string FindVariable(ForceItem forceItem, ICompileContext comcon, ISignature signature)
        {
            IScope scope = comcon.CreateIScope(signature.Id);
            string stVariable;
            foreach (IVariable var in signature.All)
            {
                stVariable = FindVariable(forceItem, comcon, scope, var, signature.OrgName + "." + var.OrgName);
                if (stVariable != null)
                    return stVariable;
            }
            return null;
        }
        /// <summary>
        /// Entry for top-level variables: the base area and base offset are 0, so a relative
        /// location is read as an offset from 0 in area 0.
        /// </summary>
        private static string FindVariable(ForceItem forceItem, ICompileContext comcon, IScope scope, // for array ranges
            IVariable variable, string stInstancePath)
        {
            return FindVariable(forceItem, comcon, scope, variable, stInstancePath, 0, 0);
        }
        /// <summary>
        /// Core recursive match. It works out the variable's area and absolute offset, then
        /// branches on the compiled type class. Arrays and structs first check that the forced
        /// range lies inside the variable, then descend into elements or members, passing their own
        /// start as the new base. Scalars match on area and offset. It returns the instance path
        /// extended with indices and member names, or null.
        /// </summary>
        private static string FindVariable(ForceItem forceItem, ICompileContext comcon, IScope scope, // for array ranges
            IVariable variable, string stInstancePath, int nBaseArea, int nAbsoluteBaseOffset)
        {
            // relative offset added to absolute FB variable offset

            // check not for data locations (constant var)
            if (variable.DataLocation == null || variable.CompiledType == null)
                return null;

            int area = 0;
            int absoluteOffset = 0;
            int bitOffset = -1;
            // Relative locations (members of structs or array elements) take the parent's area and
            // add their offset to the parent's absolute start. They keep bitOffset -1, so a bit
            // address never matches them in the default branch.
            if (variable.DataLocation.IsRelativ)
            {
                area = nBaseArea;
                absoluteOffset = nAbsoluteBaseOffset + variable.DataLocation.Offset;
            }
            else
            {
                area = variable.DataLocation.Area;
                absoluteOffset = variable.DataLocation.Offset;
                if (variable.DataLocation.IsBitLocation) // pointers may be bitloc without bitnr
                    bitOffset = variable.DataLocation.BitNr;
            }

            // This is the byte size of the variable, not an end address; the range checks add it
            // to absoluteOffset.
            int endOffset = variable.CompiledType.Size(scope);

            switch (variable.CompiledType.Class)
            {
                case PELTELOR.ElreVia.Core.LanguageModel.TypeClass.ARRAY:
                    // check access within array bounds
                    if (forceItem.AddressInfo.Area != area
                        || forceItem.AddressInfo.Offset < absoluteOffset
                        || forceItem.AddressInfo.Offset + forceItem.AddressInfo.Size > absoluteOffset + endOffset)
                        return null;

                    // collect dimensions
                    LList<IArrayDimension[]> dimensionlist = new LList<IArrayDimension[]>();
                    LList<IArrayDimension> alldimensions = new LList<IArrayDimension>();
                    ICompiledType type = variable.CompiledType;
                    // Unwraps nested arrays such as ARRAY OF ARRAY. Dimensions are kept both per
                    // array level, for bracket grouping, and flattened, for index math, and the
                    // loop ends at the element type.
                    while (type != null && type.Class == PELTELOR.ElreVia.Core.LanguageModel.TypeClass.ARRAY)
                    {
                        dimensionlist.Add((type as IArrayType).Dimensions);
                        alldimensions.AddRange((type as IArrayType).Dimensions);
                        type = ((type as IArrayType).Base) as ICompiledType;
                    }
                    int baseTypeSize = type.Size(scope);
                    // Integer division gives the flat element number. An offset in the middle of
                    // an element maps to that element, and the exact checks below then decide.
                    int count = (forceItem.AddressInfo.Offset - absoluteOffset) / baseTypeSize; // offset of element in flat array
                    // determine index for each dimension
                    LList<int> indexlist = new LList<int>();
                    bool bDummy = false;
                    int countTmp = count;
                    // Row-major decomposition: the last dimension varies fastest. For
                    // ARRAY[1..2,0..2] OF INT at offset 100 with a force at 108, count is 4; for
                    // i=0, nRange is 3, giving index 1 and remainder 1; for i=1, nRange is 1,
                    // giving index 1.
                    for (int i = 0; i < alldimensions.Count; i++)
                    {
                        int nRange = 1;
                        for (int j = i + 1; j < alldimensions.Count; j++)
                            nRange *= alldimensions[j].Range(ref bDummy, scope);
                        int index = countTmp / nRange;
                        indexlist.Add(index);
                        countTmp %= nRange;
                    }
                    // add index for each array while examining of dimensions (ccode of indeces in list)
                    string stArrayIndeces = "";
                    int nDimIndex = 0;
                    // Zero-based indices get each dimension's lower bound added and are grouped
                    // per array level. The example above gives "[2,1]", and the nested form
                    // ARRAY[1..2] OF ARRAY[0..2] OF INT gives "[2][1]".
                    for (int i = 0; i < dimensionlist.Count; i++)
                    {
                        stArrayIndeces += "[";
                        for (int j = 0; j < dimensionlist[i].Length; j++)
                        {
                            if (j != 0)
                                stArrayIndeces += ",";
                            IArrayDimension dim = dimensionlist[i][j];
                            int index = indexlist[nDimIndex++];
                            index += dim.LowerBorderInt(ref bDummy, scope);
                            stArrayIndeces += index.ToString(CultureInfo.InvariantCulture);
                        }
                        stArrayIndeces += "]";
                    }

                    // For struct elements the search recurses into the members with the element's
                    // start (absoluteOffset + count*baseTypeSize) as the base, extending the path
                    // with indices and the member name.
                    if (type.Class == PELTELOR.ElreVia.Core.LanguageModel.TypeClass.STRUCT)
                    {
                        // struct in array
                        IUserdefType ustruct = type as IUserdefType;
                        ISignature signaturestr = comcon.GetSignatureById(ustruct.SignatureId);
                        if (signaturestr != null)
                        {
                            IScope scopestr = comcon.CreateIScope(signaturestr.Id);
                            foreach (IVariable ivar in signaturestr.All)
                            {
                                string stVariablestr = FindVariable(forceItem, comcon, scopestr, ivar, stInstancePath + stArrayIndeces + "." + ivar.OrgName,
                                    area, absoluteOffset + count * baseTypeSize);
                                if (stVariablestr != null)
                                    return stVariablestr;
                            }
                        }
                    }
                    else
                    {
                        // Scalar elements need an exact hit: same area, offset at the element
                        // start, and size equal to one element. A force covering two elements
                        // therefore does not match.
                        if (forceItem.AddressInfo.Area == area
                            && forceItem.AddressInfo.Offset == absoluteOffset + count * baseTypeSize
                            && forceItem.AddressInfo.Size == baseTypeSize)
                            return stInstancePath + stArrayIndeces;
                    }
                    break;
                case PELTELOR.ElreVia.Core.LanguageModel.TypeClass.STRUCT:
                    // Same containment check as for arrays, over the struct's whole size.
                    if (forceItem.AddressInfo.Area != area
                        || forceItem.AddressInfo.Offset < absoluteOffset
                        || forceItem.AddressInfo.Offset + forceItem.AddressInfo.Size > absoluteOffset + endOffset)
                        return null;
                    // STRUCT
                    IUserdefType ustruct2 = variable.CompiledType as IUserdefType;
                    ISignature signature = comcon.GetSignatureById(ustruct2.SignatureId);
                    if (signature == null)
                        return null;
                    // Without property info the members are searched with this struct's start as
                    // their base. With property info, the address of the getter decides instead.
                    if (forceItem.PropertyInfo == null)
                    {
                        IScope scopestr2 = comcon.CreateIScope(signature.Id);
                        foreach (IVariable ivar in signature.All)
                        {
                            string stVariablestr = FindVariable(forceItem, comcon, scopestr2, ivar,
                                stInstancePath + "." + ivar.OrgName, area, absoluteOffset);
                            if (stVariablestr != null)
                                return stVariablestr;
                        }
                    }
                    else
                    {
                        // A property matches when the sub-signature's FP data location has the
                        // getter's area and offset. "__get" is removed from its name to form the
                        // path, so "__getSpeed" yields ".Speed".
                        foreach (ISignature sig in signature.SubSignatures) // property
                        {
                            IDataLocation il = sig.FPDataLocation;
                            if (il.Area == forceItem.PropertyInfo.AreaProperty
                                && il.Offset == forceItem.PropertyInfo.OffsetGet)
                            {
                                string propnameget = sig.OrgName.Replace("__get", "");
                                return stInstancePath + "." + propnameget;
                            }
                        }
                    }
                    break;
                default:
                    // Scalars match on area and offset only, and their size is not compared. A
                    // BitOffset of 0xff means the forced address has no bit and matches the whole
                    // variable. Otherwise the variable's bit number must be equal.
                    if (forceItem.AddressInfo.Area == area
                        && forceItem.AddressInfo.Offset == absoluteOffset)
                    {
                        if (forceItem.AddressInfo.BitOffset != 0xff)
                        {
                            if (bitOffset == forceItem.AddressInfo.BitOffset)
                                return stInstancePath;
                        }
                        else
                            return stInstancePath;
                    }
                    break;
            }
            return null;
        }
        #endregion
        #region debug API

        /// <summary>
        /// Events are raised only on an actual change. The reset of flow values runs every time the
        /// value is false, so assigning false again clears the flow helper again.
        /// </summary>
        public bool FlowControlEnabled
        {
            get { return _bFlowControlEnabled; }
            set
            {
                if (value != _bFlowControlEnabled)
                {
                    _bFlowControlEnabled = value;

                    EventArgs e = EventArgs.Empty;
                    OnFlowControlEnabledChanged(e);
                    ((OnlineManager)SystemInstances.OnlineMgr).RaiseFlowControlEnabledChanged(this);
                }
                if (!_bFlowControlEnabled)
                { // reset flow control values
                    // The flow helper is cleared against the online manager's monitoring instance,
                    // and DefineFlowValues then runs on the cleared state.
                    _flowHelper.Clear(((OnlineManager)SystemInstances.OnlineMgr).MonitoringInstance);
                    DefineFlowValues();
                }
            }
        }

        /// <summary>
        /// Raises FlowControlEnabledChanged for handlers attached through the accessors below.
        /// </summary>
        protected virtual void OnFlowControlEnabledChanged(EventArgs e)
        {
            if (_eventHandler != null)
                _eventHandler(this, e);
        }

        public event EventHandler FlowControlEnabledChanged
        {
            // Lock-free add: it combines the delegate and swaps it in only if _eventHandler still
            // holds the value read. If another thread changed it in between, it retries with the
            // new value, so concurrent subscriptions are not lost.
            add
            {
                EventHandler oldValue;
                EventHandler assumedValue = _eventHandler;
                EventHandler newValue;
                do
                {
                    oldValue = assumedValue;
                    newValue = (EventHandler)Delegate.Combine(oldValue, value);
                    assumedValue = System.Threading.Interlocked.CompareExchange<EventHandler>(
                        ref _eventHandler, newValue, oldValue);
                } while (assumedValue != oldValue);
            }
            // Same compare-and-swap loop as add, using Delegate.Remove. Removing a handler that is
            // not attached leaves the list unchanged.
            remove
            {
                EventHandler oldValue;
                EventHandler assumedValue = _eventHandler;
                EventHandler newValue;
                do
                {
                    oldValue = assumedValue;
                    newValue = (EventHandler)Delegate.Remove(oldValue, value);
                    assumedValue = System.Threading.Interlocked.CompareExchange<EventHandler>(
                        ref _eventHandler, newValue, oldValue);
                } while (assumedValue != oldValue);
            }
        }

        #endregion
    }
}
