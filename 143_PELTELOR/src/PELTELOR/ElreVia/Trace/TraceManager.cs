/*
 * Drives one trace packet on a controller. It validates and resolves the signals, trigger and
 * condition of a local trace record, downloads the record as a packet, starts, stops and reads it,
 * and uploads packet configurations back. TraceManager gets the current record and packet name
 * through delegates on every access. It talks to the device through an online device and a device
 * trace manager that is created on first use. A download first fills the packet info (status
 * reset, task, flags, trigger, condition, then each signal's address info) and only then replaces
 * any packet of the same name on the device, while most failures are reported through the engine
 * message service or the compile message list rather than thrown.
 */
namespace PELTELOR.ElreVia.Trace {
	#region Using Directives
	
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Windows.Forms;

	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.LanguageModel;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Core.Online;
	using PELTELOR.ElreVia.Core.TargetSettings;
	using PELTELOR.ElreVia.DeviceObject;
	using PELTELOR.ElreVia.OnlineUI;
	using PELTELOR.ElreVia.Utilities;

	using PELTELOR.ElreVia.TraceObject;
	#endregion

    /// <summary>
    /// Wraps packet operations for one trace object, device and application; it holds no record
    /// itself, so the delegates decide which record every call works on.
    /// </summary>
    public class TraceManager {
        private IMetaObject _moTrace = null;
        /// <summary>
        /// Device trace manager, null until the TraceMgr property first creates it.
        /// </summary>
        private IDeviceTraceManager4 _dtm;
        private Guid _guidApplication = Guid.Empty;
        private Guid _guidDevice = Guid.Empty;
        
        private IOnlineDevice15 _onlineDevice;
        /// <summary>
        /// Called on every Record access, so each use sees whatever record the owner supplies at
        /// that moment.
        /// </summary>
        private Fun0<TraceRec> _getRecord;
        private Fun0<string> _getPacketName;

        /// <summary>
        /// Local flag only: set by a successful DownloadTrace or UpdateHandles and cleared by
        /// Logout; nothing here reads it back from the device.
        /// </summary>
        private bool _bLoggedIn;

        public TraceManager(IMetaObject moTrace,
            Fun0<TraceRec> getRecord,
            Fun0<string> getPacketName,
            Guid gdDevice, Guid gdApplication) {
            // A null trace object or delegate, or an empty device or application id, fails
            // construction with an ArgumentException whose message is just the class name.
            if (moTrace == null || gdDevice == Guid.Empty ||
                getRecord == null || getPacketName == null ||
                gdApplication == Guid.Empty) {
                throw new ArgumentException("TraceManager");
            }
            _moTrace = moTrace;
            // The online device is looked up once here and cast to IOnlineDevice15; every later
            // device call goes through this reference.
            _onlineDevice = (IOnlineDevice15) SystemInstances.OnlineMgr.GetOnlineDevice(gdDevice);
            _guidApplication = gdApplication;
            _guidDevice = gdDevice;
            _getRecord = getRecord;
            _getPacketName = getPacketName;
            _bLoggedIn = false;
        }

        /// <summary>
        /// Both properties call their delegates each time, so two reads inside one method can
        /// return different objects if the owner changes them.
        /// </summary>
        private TraceRec Record { get { return _getRecord(); } }
        public string PacketName { get { return _getPacketName(); } }

        #region IDeviceTraceManager4-Ddispatching
        /// <summary>
        /// Created on first use from the trace object's ITraceObject5 view, then reused for the
        /// life of this instance.
        /// </summary>
        private IDeviceTraceManager4 TraceMgr {
            get {
                if (_dtm == null) {
                    _dtm = (IDeviceTraceManager4)_onlineDevice.CreateTraceManager((_moTrace.Object as ITraceObject5));
                }
                return _dtm;
            }
        }

        /// <summary>
        /// Builds an empty packet through the trace object rather than the device, so no connection
        /// is involved.
        /// </summary>
        public ITraceMgrPacket CreatePacket() {
            ITraceObject5 to = _moTrace.Object as ITraceObject5;
            return to.CreateTraceMgrPacket();
        }

        public Boolean IsPacketOnline() {
            return IsPacketOnline(PacketName);
        }

        /// <summary>
        /// Returns false without any query when the device is not connected; otherwise names are
        /// compared with exact, case-sensitive equality. A read error is reported and also yields
        /// false, so callers cannot tell an absent packet from a failed read.
        /// </summary>
        private Boolean IsPacketOnline(String stRecordName) {
            if (!_onlineDevice.IsConnected) {
                return false;
            }
            try {
                List<String> l = TraceMgr.ReadPacketList();
                for (int i = 0; i < l.Count; i++) {
                    string rn = l[i];
                    if (rn == stRecordName)
                        return true;
                }
            }
            catch (Exception ex) {
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Liest Recordliste ausm Device
        /// </summary>
        /// <param name="stNamePrefix">liefert nur die record mit dem Prefix zurück (freilassen = alle records)</param>
        /// <returns>Recordliste aus dem TargetSys</returns>
        public List<String> ReadRecordList(string stNamePrefix) {
            // An empty prefix returns the full device list; any failure is reported and gives null
            // instead of a list.
            try {
                List<string> l = TraceMgr.ReadPacketList();
                if (stNamePrefix != String.Empty) {
                    // Walks backwards so RemoveAt never shifts an entry that still has to be
                    // checked; e.g. with "A1", "B1", "A2" and prefix "A", index 2 stays, index 1
                    // is removed, and index 0 is still in place when it is reached.
                    for (int i = l.Count-1; i >=0; i--) {
                        string rn = l[i];
                        if (!rn.StartsWith(stNamePrefix)) {
                            l.RemoveAt(i);
                        }
                    }
                }
                return l;
            }
            catch (Exception ex) {
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
            return null;
        }
        /// <summary>
        /// Lädt Record vom Device (Config!)
        /// </summary>
        /// <returns></returns>
        public ITraceRecord UploadRecord() {
            return UploadRecord(PacketName);
        }

        public ITraceRecord UploadRecord(String stRecordName) {
            try {
                // After reading the configuration, the two boolean fields are rebuilt from the
                // packet flags so they agree with pfPacketFlags: DATETIME sets bMicroSeconds and
                // AUTOSTART sets bAutostart, each cleared when its flag is absent.
                ITraceRecord traceRecord = TraceMgr.ReadPacketConfig(stRecordName) as ITraceRecord;
                if ((traceRecord.pfPacketFlags & PacketFlags.DATETIME) > 0) {
                    traceRecord.bMicroSeconds = true;
                }
                else {
                    traceRecord.bMicroSeconds = false;
                }
                if ((traceRecord.pfPacketFlags & PacketFlags.AUTOSTART) > 0) {
                    traceRecord.bAutostart = true;
                }
                else {
                    traceRecord.bAutostart = false;
                }
                return traceRecord;
            }
            catch (Exception ex) {
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Laden Record in Device
        /// </summary>
        /// <returns></returns>
        public bool DownloadTrace() {
            Boolean bResult = false;
            // Without a compile context for the application, nothing is validated or sent and the
            // result is false.
            ICompileContext4 cctxt = Helper.GetCompileContext(_guidApplication);
            if (cctxt == null) {
                return false;
            }
            try {
                // Clears earlier messages so that only problems from this download remain;
                // FillPacketInfo adds at most one message, for its first failure.
                Helper.ClearMessages();
                bResult = FillPacketInfo();
                if (!bResult) {
                    return bResult;
                }
                // An existing packet of the same name is removed first; deletion errors are
                // reported by DeletePacket itself and creation is still attempted.
                if (IsPacketOnline()) {
                    DeletePacket(PacketName);
                }
                // Reached only when validation passed; an exception from CreatePacket leaves
                // _bLoggedIn unchanged and makes the result false.
                TraceMgr.CreatePacket(Record.Record);
                _bLoggedIn = true;
            }
            catch (Exception ex) {
                SystemInstances.Engine.MessageService.Error(ex.Message);
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// löscht einen Record im Device
        /// </summary>
        /// <param name="stPacketName"></param>
        /// <returns></returns>
        public Boolean DeletePacket(String stPacketName) {
            // Returns true only when the device call did not throw; errors are reported, not
            // rethrown.
            try {
                TraceMgr.DeletePacket(stPacketName);
                return true;
            }
            catch (Exception ex) {
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// startet einen im Target geladenen Record
        /// </summary>
        /// <returns></returns>
        public Boolean StartPacket() {
            try {
                // Issues the start command only for a valid handle (-1 means none) and a packet
                // not already marked STARTED, then sets the local status itself. The result reads
                // the local state, so an already started packet returns true without a device
                // call, and a throwing call leaves the previous state.
                if (Record.PacketHandle != -1 && Record.Status.psPacketState != PacketState.STARTED) {
                    TraceMgr.StartPacket(Record.PacketHandle);
                    Record.Status.psPacketState = PacketState.STARTED;
                }
            }
            catch (Exception ex) {
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
            return Record.Status.psPacketState == PacketState.STARTED;
        }

        /// <summary>
        /// Stopt einen im Target geladenen Record
        /// </summary>
        /// <returns></returns>
        public Boolean StopPacket() {
            try {
                // Same pattern as StartPacket for STOPPED: the command is skipped when the packet
                // is already marked stopped, and the result reflects the local state.
                if (Record.PacketHandle != -1 && Record.Status.psPacketState != PacketState.STOPPED) {
                    TraceMgr.StopPacket(Record.PacketHandle);
                    Record.Status.psPacketState = PacketState.STOPPED;
                }
            }
            catch (Exception ex) {
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
            return Record.Status.psPacketState == PacketState.STOPPED;
        }

        /// <summary>
        /// Uses the local handle and status only; nothing is asked of the device.
        /// </summary>
        public Boolean IsRunning() {
            return Record.PacketHandle != -1 &&
                   Record.Status.psPacketState == PacketState.STARTED;
        }

        /// <summary>
        /// sendet an den Record das Kommando ResetTrigger (gestartet, und Trigger sind an)
        /// </summary>
        public void ResetTrigger() {
            try {
                // Sent only for a valid handle whose local trigger state is TRIGGERED; the local
                // trigger state is not changed here.
                if (Record.PacketHandle != -1 && Record.Status.tsTriggerState == TriggerState.TRIGGERED) {
                    TraceMgr.ResetTrigger(Record.PacketHandle);
                }
            }
            catch (Exception ex) {
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
        }

        /// <summary>
        /// liets den Record nach dem aktuellen Buffer Inhalt aus
        /// </summary>
        /// <param name="stErrorMsg"></param>
        /// <returns></returns>
        public ReadResult ReadPacket(out string stErrorMsg) {
            try {
                // Error results always carry a message; OK and TraceStopped carry an empty one.
                // Exceptions become Error with their message and, unlike the other methods, are
                // not sent to the message service.
                TraceRec rec = Record;
                if (rec.PacketHandle == -1) {
                    stErrorMsg = Strings.OnErrInvalidPacketHandle;
                    return ReadResult.Error;
                }

                // get lowest Timestamps of signals
                ulong ulLowestTimeStamp = UInt64.MaxValue;
                // Finds the earliest timestamp still needed across all signals: an empty buffer
                // needs everything (0), otherwise the one after its newest sample. E.g. newest
                // stamps 100 and 250 give 101 and 251, so 101 is passed to ReadPacket3; one empty
                // buffer forces 0, and a record with no signals leaves UInt64.MaxValue.
                ulong ulCurrent;
                foreach (TraceSignal ts in rec.Signals) {
                    ulCurrent = ts.Buffer.Empty ? 0 : ts.Buffer.NewestTimeStamp + 1;
                    ulLowestTimeStamp = Math.Min(ulLowestTimeStamp, ulCurrent);
                }
                // read packet
                if (!TraceMgr.ReadPacket3(Record.Record, ulLowestTimeStamp)) {
                    // A false result from ReadPacket3 is taken to mean the packet no longer runs,
                    // so the local state becomes STOPPED and IsRunning turns false.
                    Record.Record.tmsStatus.psPacketState = PacketState.STOPPED;
                    stErrorMsg = "";
                    return ReadResult.TraceStopped;
                }
                stErrorMsg = "";
                return ReadResult.OK;
            }
            catch (Exception ex) {
                stErrorMsg = ex.Message;
                return ReadResult.Error;
            }
        }

        #region Record- & Signal-Info

        /// <summary>
        /// Fills the packet-level info first, then each signal in order; idx follows the signal's
        /// position so a message can point at that row. Stops at the first failure.
        /// </summary>
        private bool FillPacketInfo() {
            if (!AddPacketInfo()) 
                return false;

            int idx = 0;
            foreach (TraceSignal ts in Record.Signals) {
                if (!AddVariableInfo(ts.Variable, idx))
                    return false;
                ++idx;
            }

            return true;
        }

        /// <summary>
        /// fuellt die Packet-Info aus
        /// </summary>
        /// <returns>Erfolg</returns>
        private bool AddPacketInfo() {
            // Resets the runtime status fields so a new download starts from an unknown state with
            // no trigger history or start time.
            TraceRec rec = Record;
            ITraceMgrPacket p = rec.Record;
            p.stPacketName = PacketName;
            p.tmsStatus.alTriggerTimeStampHistory = null;
            p.tmsStatus.ulTraceStartTimeStamp = 0;
            p.tmsStatus.psPacketState = PacketState.UNKNOWN;
            p.tmsStatus.tsTriggerState = TriggerState.READSTATE_UNKNOWN;
            p.tmsStatus.dtTriggerStartDate = DateTime.MinValue;
            p.tmsStatus.ulTriggerTimeStamp = 0;

            p.stApplicationName = Helper.GetApplicationName(_moTrace);

            // The task named in the packet must exist; an empty name and an unknown name give
            // different messages, but both stop the download.
            if (!ConfH.IsTaskDefined(_moTrace, p.stTaskName)) {
                if (p.stTaskName == "")
                    Helper.AddMessage(_moTrace, Strings.TaskNotDefined, Helper.Pos(rec, InputPosition.POS_TASK), String.Empty);
                else
                    Helper.AddMessage(_moTrace, String.Format(Strings.TaskNotFound_1, p.stTaskName), Helper.Pos(rec, InputPosition.POS_TASK), String.Empty);
                return false;
            }

            // Packet flags come from the record through Helper; the trigger is checked next, and
            // the condition only if the trigger passed.
            p.pfPacketFlags = Helper.GetPacketFlags(rec);
            if (!AddTriggerInfo())
                return false;

            // Condition:
            if (p.stCondition.Trim() != String.Empty) {
                // A non-blank condition must resolve to an address, have a boolean type class and
                // contain no pointer dereference; each failure adds one message at the condition
                // position and stops.
                TraceVarResult tvr = FillMgrInfo(p.stCondition, p.tmiCondition);
                if (tvr.Result != ETraceVarResult.OK) {
                    String msg = String.Format("{0} ({1})", Strings.Err_Condition, tvr.ErrorText);
                    Helper.AddMessage(_moTrace, msg, Helper.Pos(rec, InputPosition.POS_COND), p.stCondition);
                    return false;
                }
                if (!Helper.IsBool(p.tmiCondition.tcTypeClass)) {
                    Helper.AddMessage(_moTrace, Strings.UnknownCondition, Helper.Pos(rec, InputPosition.POS_COND), p.stCondition);
                    return false;
                }
                // check for Dereferencing
                if (Helper.ContainsPointerDeref(_moTrace, p.stCondition)) {
                    Helper.AddMessage(_moTrace, Strings.RecordConditionContainsPointerDeRef, Helper.Pos(rec, InputPosition.POS_COND), " : " + p.stCondition);
                    return false;
                }
            }
            return true;
        }

        private Boolean AddVariableInfo(ITraceVariable tvParam, int idx) {
            TraceRec rec = Record;
            // The cast means every signal variable must implement ITraceMgrVariable; the message
            // shows the name through PH.DisplayName.
            ITraceMgrVariable tmv = (ITraceMgrVariable)tvParam;
            TraceVarResult tvr = FillMgrInfo(tmv.stVariableName, tmv.tmiVariableInfo);
            if (tvr.Result != ETraceVarResult.OK) {
                String msg = String.Format("{0} ({1})", Strings.Err_TraceVar, tvr.ErrorText);
                Helper.AddMessage(_moTrace, msg, Helper.Pos(rec, InputPosition.POS_PARAM, idx), PH.DisplayName(tmv.stVariableName));
                return false;
            }
            return true;
        }

        private Boolean AddTriggerInfo() {
            TraceRec rec = Record;
            ITraceMgrPacket3 p = rec.Record;
            p.tfTriggerFlags = Helper.GetTriggerFlags(rec);
            // With the ACTIVE trigger flag clear, no trigger variable or level is checked at all.
            if ((p.tfTriggerFlags & TriggerFlags.ACTIVE) == 0)
                return true;
            // Trigger:
            TraceVarResult tvr = FillMgrInfo(p.stTriggerVariable, p.tmiTrigger);
            if (tvr.Result != ETraceVarResult.OK) {
                String msg = String.Format("{0} ({1})", Strings.Err_TriggerVar, tvr.ErrorText);
                Helper.AddMessage(_moTrace, msg, Helper.Pos(rec, InputPosition.POS_TRIGVAR), p.stTriggerVariable);
                return false;
            }
            // Trigger-Level
            String stLevel = rec.TriggerLevel.Trim();
            if (stLevel != "" && Helper.IsBool(p.tmiTrigger.tcTypeClass)) {
                Helper.AddMessage(_moTrace, Strings.NoTriggerLevelAllowedForBooleanTrigger, Helper.Pos(rec, InputPosition.POS_TRIGVAR), "");
                return false;
            }
            if (stLevel == "" && !Helper.IsBool(p.tmiTrigger.tcTypeClass)) {
                Helper.AddMessage(_moTrace, Strings.ExpectedTriggerLevelForAnalogTrigger, Helper.Pos(rec, InputPosition.POS_TRIGVAR), "");
                return false;
            }
            // Validity is checked on the untrimmed level text, while emptiness above was tested on
            // the trimmed text.
            if (stLevel != "" && !IsTriggerLevelValid(rec.TriggerLevel, p.tmiTrigger.tcTypeClass)) {
                Helper.AddMessage(_moTrace, Strings.InvalidTriggerLevel, Helper.Pos(rec, InputPosition.POS_TRIGVAR), rec.TriggerLevel);
                return false;
            }
            // Dereferencing
            if (Helper.ContainsPointerDeref(_moTrace, rec.TriggerVariable)) {
                Helper.AddMessage(_moTrace, Strings.TriggerIsPointerDeRef, Helper.Pos(rec, InputPosition.POS_TRIGVAR), " : " + rec.TriggerVariable);
                return false;
            }
            return true;
        }

        private TraceVarResult FillMgrInfo(String stVariable, ITraceMgrInfo tmi) {
            // Presets the address fields to all-ones and the type and flags to unknown, so any
            // field a later path does not set keeps these values; the parameter path, for
            // instance, never sets uiAddress.
            tmi.tcTypeClass = TypeClass.T_UNKNOWN;
            tmi.uiAddress = 0xFFFFFFFF;
            tmi.uiOffset = 0xFFFFFFFF;
            tmi.usArea = 0xFFFF;
            tmi.uiSize = 0xFFFFFFFF;
            tmi.afAddressFlags = AddressFlags.AF_UNKNOWN;

            // Text that parses as a parameter location is resolved as a device parameter; anything
            // else is compiled as an application expression.
            ParamLoc pr = ParamLoc.Parse(stVariable);
            if (pr != null) {
                return FillParamInfo(tmi, pr);
            }
            // check for app-variables
            return FillVariableInfo(tmi, stVariable);
        }

        private TraceVarResult FillVariableInfo(ITraceMgrInfo tmi, String stExpression) {
            IAddressInfo ai;
            IExpression ipr;
            // Resolves the expression against the application into address info and a compiled
            // expression; an error result is passed on unchanged.
            TraceVarResult res = Helper.GetAddressInfo(_guidApplication, stExpression, out ai, out ipr);
            if (res.Result != ETraceVarResult.OK) {
                return res;
            }
            IExpression3 eprssn = ipr as IExpression3;
            if (eprssn == null)
                return TraceVarResult.Error(ETraceVarResult.InvalidExpression, "");
            if (eprssn.Type == null)
                return TraceVarResult.Error(ETraceVarResult.InvalidExpression, "");

            // A missing typed expression or scope both end as InvalidExpression with an empty
            // message.
            IScope scope = Helper.CreateScope(_guidApplication);
            if (scope == null)
                return TraceVarResult.Error(ETraceVarResult.InvalidExpression, "");

            // var is null if expression was not a variable access (eg. a method call)
            var var = GetVariable(scope, eprssn);
            
            // special handling of properties
            if (var != null && !DoesTraceMgrSupportMonitoring2()) {
                // This branch runs only without monitoring_2 support. A variable marked as
                // property needs a monitoring attribute of call or variable, otherwise
                // MonitoringAttributeMissing. With call and property address info, the getter is
                // described directly (instance area and offset, getter offset, property area in
                // uiAddress); variable mode or other address info falls through to the normal
                // path.
                if (var.HasAttribute(CompileAttributes.ATTRIBUTE_PROPERTY)) {
                    var mode = var.GetAttributeValue(CompileAttributes.ATTRIBUTE_MONITORING);
                    if (mode != CompileAttributes.ATTRIBUTEVALUE_CALL && mode != CompileAttributes.ATTRIBUTEVALUE_VARIABLE) {
                        // 'property' specified but not 'variable' or 'call'
                        return TraceVarResult.Error(ETraceVarResult.MonitoringAttributeMissing, "");
                    }
                    if (mode == CompileAttributes.ATTRIBUTEVALUE_CALL && ai is IPropertyAddressInfo) {
                        IPropertyAddressInfo pai = (IPropertyAddressInfo) ai;

                        tmi.afAddressFlags = AddressFlags.AF_PROPERTY;
                        tmi.nBitOffset = -1;

                        // For properties, we need to transfer the property getter's type instead of the
                        // type of the property variable.
                        if (eprssn.Type.Class == TypeClass.T_PROPERTY) {
                            tmi.tcTypeClass = (TypeClass) eprssn.Type.BaseType.Class;
                        }
                        else {
                            tmi.tcTypeClass = (TypeClass) eprssn.Type.Class;
                        }

                        tmi.uiSize = (uint) pai.Size;
                        tmi.usArea = (ushort) pai.AreaInstance;
                        tmi.uiInstance = (uint) pai.OffsetInstance;
                        tmi.uiOffset = (uint) pai.OffsetGet;
                        tmi.uiAddress = (uint) pai.AreaProperty;

                        return TraceVarResult.OK();
                    }
                }
            }

            // else "normal" variable or method call not on property
            return ProcessAddrInfo(scope, ai, eprssn.Type, tmi);
        }

		/// <summary>
		/// The returned byte array is checked by ProcessAddrInfoLegacy; an empty one is treated as
		/// failure with stErrorMsg as the reason.
		/// </summary>
		private byte[] CreateMonitoringService(IAddressInfo ai, out string stErrorMsg) {
			return _onlineDevice.CreateReadMonitoringService2(ai, 0, out stErrorMsg);
		}
		
        /// <summary>
        /// Returns true if the trace manager supports monitoring_2 byte code
        /// </summary>
        /// <returns>True if the trace manager supports monitoring_2 byte code</returns>
        private bool DoesTraceMgrSupportMonitoring2() {
            // Read from the device's target properties on every call; both FillVariableInfo and
            // ProcessAddrInfo ask it.
            return _onlineDevice.HasProperty(TargetProperties.TP_MONITORING_2_BYTE_CODE);
        }
        /// <summary>
		/// </summary>
		/// <param name="scope"></param>
		/// <param name="ai"></param>
		/// <param name="type"></param>
		/// <param name="tmi"></param>
		/// <returns></returns>
		private TraceVarResult ProcessAddrInfo(IScope scope, IAddressInfo ai, ICompiledType type, ITraceMgrInfo tmi) {
			// address never used!
			tmi.uiAddress = 0;
			// Property types report the type class of their base type, matching the property path
			// in FillVariableInfo.
			if (type.Class == TypeClass.T_PROPERTY)
				tmi.tcTypeClass = type.BaseType.Class;
			else
				tmi.tcTypeClass = type.Class;
            // monitoring_2 is used only when the device advertises it and tmi implements
            // ITraceMgrInfo3; all other cases take the legacy addressing path.
            if (
                DoesTraceMgrSupportMonitoring2() && tmi is ITraceMgrInfo3) {
                // Use monitoring_2 normal or extended depending on device capabilities
                return ProcessAddrInfoCmpMonitor2(ai, (ITraceMgrInfo3)tmi);
            }
            else {
                return ProcessAddrInfoLegacy(scope, ai, type, tmi);
            }
        }

        /// <summary>
        /// Process address info for monitoring_2 normal and extended modes
        /// </summary>
        /// <param name="ai">Address info</param>
        /// <param name="tmi">Trace manager info</param>
        /// <returns></returns>
        private TraceVarResult ProcessAddrInfoCmpMonitor2(IAddressInfo ai, ITraceMgrInfo3 tmi) {
            // The flags are set before the byte code is requested, so an error result still leaves
            // AF_MONITOR2 | AF_MEMBER in tmi.
            tmi.afAddressFlags = AddressFlags.AF_MONITOR2 | AddressFlags.AF_MEMBER;
            uint size;
            string msg;
           
            // The device builds the read byte code and reports the data size; an empty list
            // signals failure, with msg as the reason. On success the bytes are stored as an LList
            // and no bit offset is used.
            IList<byte> newBytes = _onlineDevice.CreateMonitoring2ReadByteCode2(ai, out size, out msg);
            if (newBytes.Count == 0) {
                return TraceVarResult.Error(ETraceVarResult.InvalidExpression, msg);
            }
            tmi.uiSize = size;
            tmi.nBitOffset = -1;
            tmi.Monitoring2ByteCode = new LList<byte>(newBytes);
            return TraceVarResult.OK();
        }

        /// <summary>
        /// Use legacy AF_ADDRESS/AF_MEMBER/AF_PROPERTY
        /// </summary>
        /// <param name="scope">Scope of the address info</param>
        /// <param name="ai">Address info</param>
        /// <param name="type">Type of the address info</param>
        /// <param name="tmi">Trace manager info</param>
        /// <returns></returns>
        private TraceVarResult ProcessAddrInfoLegacy(IScope scope, IAddressInfo ai, ICompiledType type, ITraceMgrInfo tmi) {
            // Starts with plain memory addressing. Only three address shapes reduce to an absolute
            // address: a direct absolute address, a dereference of an absolute base with no offset
            // (adds AF_DEREFERENCE), and a bit access on an absolute base (keeps its bit offset).
            tmi.afAddressFlags = AddressFlags.AF_MEMORY | AddressFlags.AF_ADDRESS;
            int bitoffset = -1;
            IAbsoluteAddressInfo aai = null;
            if (ai is IAbsoluteAddressInfo) {
                aai = (IAbsoluteAddressInfo) ai;
            }
            else if (ai is IDeRefAccessInfo) {
                IDeRefAccessInfo drai = (IDeRefAccessInfo) ai;
                if (drai.Base is IAbsoluteAddressInfo && !HasOffset(drai)) {
                    aai = (IAbsoluteAddressInfo) drai.Base;
                    tmi.afAddressFlags |= AddressFlags.AF_DEREFERENCE;
                }
            }
            else if (ai is IBitAddressInfo) {
                IBitAddressInfo bai = (IBitAddressInfo) ai;
                if (bai.Base is IAbsoluteAddressInfo) {
                    aai = (IAbsoluteAddressInfo) bai.Base;
                    bitoffset = bai.BitOffset;
                }
            }
            if (aai == null) {
                if (!(tmi is ITraceMgrInfo2) || !IsCmpTraceMgrMonitoringSupported(_guidDevice)) {
                    // device doesn't support monitoring
                    return TraceVarResult.Error(ETraceVarResult.MonitoringNotSupportedByDevice, "");
                }
                if (ai is IBitAddressInfo) {
                    // don't support complex bit access
                    return TraceVarResult.Error(ETraceVarResult.ComplexBitAccessNotSupported, "");
                }
                string stErrMsg;
                byte[] svc = CreateMonitoringService(ai, out stErrMsg);
                if (svc.Length != 0) {
                    ITraceMgrInfo2 tmi2 = (ITraceMgrInfo2) tmi;
                    tmi.afAddressFlags = AddressFlags.AF_MONITOR | AddressFlags.AF_MEMBER | AddressFlags.AF_MEMORY;
                    tmi2.MonitoringService = svc;
                    tmi.uiSize = (uint) type.Size(scope);
                    tmi.nBitOffset = -1;
                }
                else {
                    return TraceVarResult.Error(ETraceVarResult.InvalidExpression, stErrMsg);
                }
            }
            else {
                Debug.Assert(aai != null);
                // Direct addressing takes area, offset and size from the absolute address.
                tmi.usArea = (ushort) aai.Area;
                tmi.uiOffset = (uint) aai.Offset;
                tmi.uiSize = (uint) aai.Size;
                // bit access
                if (aai.BitOffset != 255) {
                    // A bit offset other than 255 in the absolute address takes precedence, and
                    // the size then comes from the base type; otherwise a bit offset taken from
                    // IBitAddressInfo is used.
                    tmi.nBitOffset = aai.BitOffset;
                    tmi.uiSize = (uint) type.BaseType.Size(scope);
                }
                else if (bitoffset != -1) {
                    tmi.nBitOffset = bitoffset;
                }
            }
            // Final range check for every legacy path: size 1 to 8 bytes, and a bit offset that is
            // either negative (no bit) or inside the value. E.g. size 2 allows bit offsets 0 to
            // 15, while offset 16 or size 9 yields InvalidExpression.
            if (tmi.uiSize > 0 && tmi.uiSize <= 8) {
                if (tmi.nBitOffset < 0 || tmi.nBitOffset < (tmi.uiSize * 8)) {
                    return TraceVarResult.OK();
                }
            }
            return TraceVarResult.Error(ETraceVarResult.InvalidExpression, "");
        }

        /// <summary>
        /// Returns whether the cmp trace manager supports monitoring
        /// </summary>
        /// <param name="gdDevice">Id of device</param>
        /// <returns>True if monitoring is supported</returns>
        private static bool IsCmpTraceMgrMonitoringSupported(Guid gdDevice) {
            return (GetRuntimeIdentification(gdDevice) >= new Version(3, 4, 4, 0));
        }

        /// <summary>
        /// Determine the runtime identification version of a device
        /// </summary>
        /// <param name="gdDevice">The device</param>
        /// <returns>Runtime identification version</returns>
        private static Version GetRuntimeIdentification(Guid gdDevice) {

            // Uses the primary project; the device object is read by id, and its identification
            // selects the target settings.
            IProject prj = SystemInstances.Engine.Projects.PrimaryProject;

            Debug.Assert(prj != null);
            IObjectManager objMgr = SystemInstances.ObjectMgr;
            IDeviceObject dev = (IDeviceObject) objMgr.GetObjectToRead(prj.Handle, gdDevice).Object;

            // get the target settings from the device
            ITargetSettingsList tsList = SystemInstances.TargetSettingsMgr.Settings;
            ITargetSettings ts = tsList.GetTargetSettingsById(dev.DeviceIdentification);
            if (ts != null) {
                String val = ts.GetStringValue("runtime_identification\\version", "1.0.0.0");
                try {
                    return new Version(val);
                }
                catch {
                    // ignore invalid version string
                }
            }

            return new Version(1, 0, 0, 0);
        }

        /// <summary>
        /// Returns whether the device related by this trace manager supports using
        /// complex record conditions that contain more than a single variable
        /// (available since TC 3.5.3.0)
        /// </summary>
        /// <returns>True if the device supports this kind of complex record conditions</returns>
        public bool DoesDeviceSupportExtendedRecordConditions() {
            var runtimeId = GetRuntimeIdentification(_guidDevice);
            return (runtimeId >= new Version(3, 5, 3, 0));
        }

        private static bool HasOffset(IDeRefAccessInfo drai) {
            // due to old debugger bug the AF_DEREFERENCE flag is not set in ST deref accesses
            // so we have to check if the address has an offset an reject any access with an offset,
            // then AF_DEREFERENCE can be set safely
            IDeRefAccessInfo2 drai2 = drai as IDeRefAccessInfo2;
            // Accesses that do not implement IDeRefAccessInfo2 count as having no offset and are
            // accepted for dereferencing.
            return (drai2 != null && drai2.Offset != 0);
        }

        private static IVariable GetVariable(IScope scope, IExpression3 expr) {
            // For a compound access whose right side is a literal, the variable of the left side
            // is looked up instead; the result may be null, for example for a method call.
            ICompoAccessExpression cacc = expr as ICompoAccessExpression;
            if (cacc != null && cacc.Right is ILiteralExpression) {
                // enumeration value (eg "ErrorFlag.OK")
                expr = (IExpression3) cacc.Left;
            }

            return expr.GetVariable(scope);
        }

        /// <summary>
        /// Determine whether a parameter is a recording parameter.
        /// </summary>
        /// <param name="pm">Parameter</param>
        /// <returns>True if the parameter is a recording parameter</returns>
        internal static bool IsSystemRecordParam(IParameter pm) {
            // Only IParameter12 instances can be system record parameters; any other parameter, or
            // null, gives false.
            IParameter12 tracep = pm as IParameter12;
            return (tracep != null && tracep.TraceSystemRecord);
        }

        private static TraceVarResult FillParamInfo(ITraceMgrInfo tmi, ParamLoc pr) {
            // Maps a device parameter: an unknown one gives ParameterNotFound, and the flags
            // distinguish system record parameters from ordinary ones.
            ParamInst pi = PH.FindParameter(pr);
            if (pi == null) {
                return TraceVarResult.Error(ETraceVarResult.ParameterNotFound, "");
            }

            tmi.afAddressFlags = IsSystemRecordParam(pi.Parameter) ? AddressFlags.AF_PARAMETER_SYSRECORD : AddressFlags.AF_PARAMETER;
            uint bytes = (uint) pi.Element.GetBitSize();
            // The bit size is rounded up to whole bytes: 12 bits give 1 with remainder 4, so 2
            // bytes; 64 bits give exactly 8, while 65 give 9 and fail with InvalidParameter.
            tmi.uiSize = bytes / 8;
            if ((bytes % 8) != 0) {
                tmi.uiSize += 1;
            }
            if (tmi.uiSize > 8) {
                return TraceVarResult.Error(ETraceVarResult.InvalidParameter, "");
            }
            uint bitpos = (uint) pi.Element.GetBitOffset();
            // The bit position splits into a byte offset and a bit within the byte: 19 gives
            // offset 2 and bit 3, while an aligned position such as 16 gives offset 2 and -1,
            // meaning no bit access.
            tmi.uiOffset = bitpos / 8;
            if ((bitpos % 8) != 0) {
                tmi.nBitOffset = (int) (bitpos % 8);
            }
            else {
                tmi.nBitOffset = -1;
            }
            tmi.uiParameterId = (uint) pi.Parameter.Id;
            tmi.uiModuleType  = pi.ModuleType;
            tmi.uiInstance = pi.Instance;

            // Enumerations are typed by their base type, and the parsed type class must be one
            // that Helper accepts for tracing.
            String stType = pi.Element.GetTypeString();
            if (pi.Element.IsEnumeration) {
                stType = pi.Element.BaseType;
            }
            ICompiledType ct = Helper.ParseType(stType);
            if (!Helper.IsTraceType(ct.Class)) {
                return TraceVarResult.Error(ETraceVarResult.InvalidParameterType, "");
            }
            tmi.tcTypeClass = (TypeClass) ct.Class;
            return TraceVarResult.OK();
        }
        #endregion

        public bool IsTriggerLevelValid(String stLevel, TypeClass tcTrigger) {
            // Asks the device trace manager through its IDeviceTraceManager2 view, creating it on
            // demand; without a trace manager the level counts as invalid.
            IDeviceTraceManager2 tm2 = TraceMgr;
            if (tm2 != null) {
                return tm2.IsTriggerLevelValid(stLevel, tcTrigger, _guidApplication);
            }
            return false;
        }

        /// <summary>
        /// Re-binds a local record to the packet already on the device. The packet must be online
        /// and uploadable; handle and name are copied before the variable count and names are
        /// compared in order, so a later mismatch returns false with those two fields already
        /// changed.
        /// </summary>
        public Boolean UpdateHandles(ITraceRecord tr) {
            if (tr == null) {
                throw new ArgumentNullException("tr");
            }
            if (!IsPacketOnline()) {
                return false;
            }
            ITraceRecord trDevice = UploadRecord();
            if (trDevice == null) {
                return false;
            }
            tr.nPacketHandle = trDevice.nPacketHandle;
            tr.stPacketName = trDevice.stPacketName;
            int vc1 = tr.VariableList.Count;
            int vc2 = trDevice.VariableList.Count;
            if (vc1 != vc2) {
                return false;
            }
            for (int i = 0; i != vc1; i++) {
                ITraceVariable tv1 = tr.VariableList[i];
                ITraceVariable tv2 = trDevice.VariableList[i];
                if (tv1.stVariableName != tv2.stVariableName) {
                    return false;
                }
                // Each variable takes the device's handle and address info but keeps its local bit
                // offset, which is saved first and written back after the info is replaced.
                tv1.nHandle = tv2.nHandle;
                int bitoffset = tv1.tmiVariableInfo.nBitOffset;
                tv1.tmiVariableInfo = tv2.tmiVariableInfo;
                tv1.tmiVariableInfo.nBitOffset = bitoffset;
            }
            // A successful re-bind counts as logged in, even though no download happened here.
            _bLoggedIn = true;
            return true;
        }

        public bool IsLoggedIn() {
            return _bLoggedIn;
        }

        public void Logout() {
            // Clears only the local flag; the packet stays on the device.
            _bLoggedIn = false;
        }
        #endregion


        public void SharedConnect(Object owner) {
            // Pairs with SharedDisconnect; both pass owner to the online device unchanged.
            _onlineDevice.SharedConnect(owner);
        }

        public void SharedDisconnect(Object owner) {
            _onlineDevice.SharedDisconnect(owner);
        }
    }
}
