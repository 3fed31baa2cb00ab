/*
 * Implements the alarm table's complex element call. The visualization calls ElementCall with a
 * call-parameter struct whose call type selects the action. Call type 0 does setup in a fixed
 * order: register each relevant alarm's state variable, size the row-span array, collect text
 * lists, create the alarm service client, cast the specialized interfaces, and create the
 * active-alarm and alarm-storage data blocks. Later calls collect active alarms into a data block,
 * or fetch stored alarms in history mode, and return display options, message text, class name or
 * priority for one alarm. Per-alarm state lives in dictionaries keyed by AlarmVariableInfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Message;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.OnlineExpressionInterpreter;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.TextList;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.VisuInterfaceExtensions.AlarmTable;
using PELTELOR.ElreVia.VisuInterfaceExtensions.StringUtils;

using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisuElementImplementationExtensions.PluginAccess;
using PELTELOR.ElreVia.VisuElementImplementationExtensions.AlarmTable.MetaObjectStubs;

namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.AlarmTable
{
    [TypeGuidAttribute("{53BEDEE5-32E6-4127-837A-89C02350C914}")]
    public class AlarmTableComplexElementCall : IComplexElementCall, IComplexElementCallInitialized, IWebVisuXmlGeneratorHelper
    {
        /// <summary>
        /// Buffer Größe des Message-Strings
        /// </summary>
        private const int TEXTBUFFER_SIZE = 1000;
        /// <summary>
        /// Global-Variable des Alarm-Manager (der Name steht in der Alm__GlobalVars.library)
        /// </summary>
        private const string GLOBAL_TRANSITION_COUNTER_VARIABLE = "AlarmManager.AlarmGlobals.g_diAlarmStateTransitionCounter";
        /// <summary>
        /// Global-Variable des Alarm-Manager (der Name steht in der Alm__GlobalVars.library)
        /// </summary>
        private const string ALARM_STORAGE_COUNTER_VARIABLE = "AlarmManager.AlarmGlobals.g_diAlarmStorageCounter";

        private static readonly System.Guid OBJECT_MANAGER_UTILITIES = new System.Guid("{41892AE0-6612-4007-9931-DD544013765F}");
        private static readonly System.Guid ALARM_MANAGER_TOOLKIT = new System.Guid("{D533FF5C-8CCA-4962-8368-B37DFDA6E111}");
        /// <summary>
        /// One-character string holding the zero terminator; ToIecString appends it so converted
        /// strings end the way IEC strings are expected to end.
        /// </summary>
        private static readonly string NULL_CHAR = new String(new[]{'\0'});

        /// <summary>
        /// Fetched once when the type is first used and shared by every instance. It checks that
        /// generated alarm group and class instances exist, and feeds the monitoring expressions.
        /// </summary>
        protected static readonly IOnlineExpressionInterpreter s_OnlineExpressionInterpreter = ComponentManagerAccess.OnlineExpressionInterpreter;

        /// <summary>
        /// Set by the public Initialize(initParams). Nearly every method dereferences it, so that
        /// call has to come before the first ElementCall.
        /// </summary>
        protected IComplexElementCallInitializeParameters _initParams;
        /// <summary>
        /// Guards the private Initialize so the two counter variables are registered only on the
        /// first ElementCall of this instance.
        /// </summary>
        private bool _bInitialized;
        protected IVisualElem _visualElem;

        // Schnittstellen
        private IAlarmTableComplexElementDelegate _alarmTableComplexElementDelegate;
        /// <summary>
        /// Filled lazily by the AlarmManagerToolkit property. A null result is retried on each
        /// access.
        /// </summary>
        private IAlarmManagerToolkit _alarmManagerToolkit;
        /// <summary>
        /// pro Alarm
        /// </summary>
        internal Dictionary<AlarmVariableInfo, AlarmMonitoringExpressions> _htMonitoringExpressions;
        /// <summary>
        /// pro Alarm
        /// </summary>
        internal Dictionary<IVisuOnlineVariable, AlarmVariableInfo> _htVisuOnlineVariablesState;
        /// <summary>
        /// Created in CreateAlarmDataBlocks. DetermineActiveAlarms refills it on every non-history
        /// poll and hands it back through the call parameter.
        /// </summary>
        protected IAlarmDataBlock2 _activeAlarmsDataBlock;
        /// <summary>
        /// Filled by the service client in history mode. Its stub array is handed over only once,
        /// guarded by the flag below.
        /// </summary>
        private IAlarmDataBlock2 _alarmStorageDataBlock;
        /// <summary>
        /// Becomes true after the first history-mode call has given the storage data block its
        /// array of empty stubs. Later history calls reuse that array.
        /// </summary>
        private bool _bAlarmStorageDataBlockInitialized;
        /// <summary>
        /// Filled by RegisterStateVariables. Its count sizes the row-span array, and RetrieveData
        /// and DetermineActiveAlarms look alarms up in it.
        /// </summary>
        internal Dictionary<AlarmVariableInfo, IAlarm> _htAlarms;
        /// <summary>
        /// Rebuilt by GetRelevantAlarms whenever alarm groups are found, keyed by each group's
        /// InternalID. History mode passes it to the service client.
        /// </summary>
        private Dictionary<uint, IAlarmGroupObject> _htAlarmGroups;
        // _visuGlobalContextAlarmTableAccess, _generatedAlarmTableAssemblyObjectFactory, _requiredExternalMethods werden 
        // innerhalb von OnUpdate() häufig verwendet, daher sind diese hier als Membervariable
        private IVisuGlobalContextAlarmTableAccess2 _visuGlobalContextAlarmTableAccess;
        /// <summary>
        /// Cast in DetermineSpecializedInterfaces. While it is null, RetrieveMessage and
        /// RetrieveDisplayOptions produce no struct or text.
        /// </summary>
        private IGeneratedAlarmTableAssemblyObjectFactory2 _generatedAlarmTableAssemblyObjectFactory;
        /// <summary>
        /// Supplies the current dynamic-text language that RetrieveMessage uses to pick a text from
        /// the text list.
        /// </summary>
        private IRequiredExternalMethods3 _requiredExternalMethods3;

        // Textlisten
        private Dictionary<String, ITextListObject> _htTextLists;

        // onlinevariablen
        private IVisuOnlineVariable _onlineVarAlarmStateTransitionCounter;
        /// <summary>
        /// Read for call type 4 and truncated to int.
        /// </summary>
        private IVisuOnlineVariable _onlineVarAlarmStorageCounter;

        // System Variablen
        private int _iTempCounter;

        /// <summary>
        /// Created and initialized in setup (call type 0). History-mode polls and call type 5 use
        /// it, so they need setup first.
        /// </summary>
        private IAlarmManagerServiceClient2 _alarmManagerServiceClient;

        /// <summary>
        /// Klasse zur Uebergabe an hashtable (als key), wenn Bitmaps, Textlisten und ghost is used
        /// </summary>
        private class AlarmMonitoringArrayElement
        {
            private string _stGeneratedArrayElement;
            private IAlarmGroupObject _alarmGroup;
            private IAlarm _alarm;
            private int _iAlarmIndex;

            /// <summary>
            /// The element string is the dereferenced generated array entry, for example "Arr[3]^".
            /// The index is the alarm's position inside its group's Alarms array.
            /// </summary>
            internal AlarmMonitoringArrayElement (string stGeneratedArrayElement, IAlarmGroupObject alarmGroup, IAlarm alarm, int iAlarmIndex)
            {
                _stGeneratedArrayElement = stGeneratedArrayElement;
                _alarmGroup = alarmGroup;
                _alarm = alarm;
                _iAlarmIndex = iAlarmIndex;
            }

            internal String GetGeneratedArray ()
            {
                return _stGeneratedArrayElement;
            }

            internal IAlarmGroupObject GetAlarmGroup ()
            {
                return _alarmGroup;
            }

            internal IAlarm GetAlarm ()
            {
                return _alarm;
            }

            internal int GetAlarmIndex ()
            {
                return _iAlarmIndex;
            }

            /// <summary>
            /// The hash comes only from the generated element string, and a null string hashes to
            /// 0.
            /// </summary>
            public override int GetHashCode ()
            {
                if (_stGeneratedArrayElement == null)
                    return 0;
                return _stGeneratedArrayElement.GetHashCode ();
            }
        }

        #region Implementation of IComplexElementCall-Interface
        /// <summary>
        /// The flags overload does no work and always reports success.
        /// </summary>
        public bool ElementCall (PELTELOR.ElreVia.VisuGenerated.IVisualElementIEC pVisElement, IVisualisationIEC parentVis, long dwFlags, IGlobalContext globalContext)
        {
            return true;
        }

        /// <summary>
        /// Dispatches on the call type in the parameter struct. It returns false only for an
        /// unknown call type. A parameter of the wrong type logs an interface error but still
        /// returns true.
        /// </summary>
        public bool ElementCall (PELTELOR.ElreVia.VisuGenerated.IVisualElementIEC pVisElement, IVisualisationIEC parentVis, object callParams, IGlobalContext globalContext)
        {
            String msg = null;
            // Registers the two global counter variables on the first call, whatever the call
            // type.
            Initialize (pVisElement);
            bool bReturn = true;

            if (callParams is IVisuStructAlarmTableElementCallParam3)
            {
                IVisuStructAlarmTableElementCallParam3 alarmTableElementCallParam = (IVisuStructAlarmTableElementCallParam3) callParams;
                short iCallType = alarmTableElementCallParam.Get_icalltype();
                switch (iCallType)
                {
                    // The order matters here. RegisterStateVariables fills _htAlarms, which
                    // CreateRowSpanArray uses for its size. DetermineSpecializedInterfaces must
                    // run before RetrieveData, which needs the factory. The data blocks must exist
                    // before any call type 1.
                    case 0:
                        // Variablen anmelden
                        RegisterStateVariables(pVisElement, globalContext);
                        // Rowspan-Array aufbauen
                        CreateRowSpanArray (alarmTableElementCallParam);
                        // Textlisten ermitteln
                        DetermineTestLists ();
                        CreateAlarmServiceClient();
                        DetermineSpecializedInterfaces (globalContext);
                        CreateAlarmDataBlocks (globalContext);
                        // Clears the data block reference until the first non-history poll sets
                        // the active-alarms block.
                        alarmTableElementCallParam.Set_alarmdatablock (null);
                        // Hook for subclasses, run once all setup state exists.
                        AfterInitialize ();
                        break;
                    case 1:
                        // History mode reads stored alarms through the service client. Otherwise
                        // active alarms are derived from the registered state variables.
                        bool bHistoryMode = alarmTableElementCallParam.Get_binhistorymode();
                        if (bHistoryMode)
                        {
                            if (! _bAlarmStorageDataBlockInitialized)
                            {
                                // For example, a maximum of 20 rows creates 20 empty stubs once.
                                // The storage data block then holds that array, and each GetAlarms
                                // call fills it.
                                Int16 iMaxAlarmsToRead = alarmTableElementCallParam.Get_imaxrowstoread();
                                AlarmStorageMetaObjectStub[] alarmStorage = new AlarmStorageMetaObjectStub [iMaxAlarmsToRead];
                                for (Int16 i = 0; i < iMaxAlarmsToRead; i++)
                                    alarmStorage [i] = new AlarmStorageMetaObjectStub ();
                                _alarmStorageDataBlock.SetActiveAlarms (alarmStorage, globalContext);
                                _bAlarmStorageDataBlockInitialized = true;
                            }
                            // Runs on every history-mode poll, passing the groups collected by
                            // GetRelevantAlarms so stored alarms can be resolved.
                            _alarmManagerServiceClient.GetAlarms (alarmTableElementCallParam, _alarmStorageDataBlock, _htAlarmGroups, globalContext);
                        }
                        else
                            DetermineActiveAlarms (alarmTableElementCallParam, pVisElement, globalContext);
                        break;
                    case 2:
                        RetrieveData (alarmTableElementCallParam, globalContext);
                        break;
                    case 3:
                        // The counter rises on every type-3 call, for example 1, 2, 3 over three
                        // calls, so each call reports a new transition count. The registered
                        // transition counter variable is not read here.
                        _iTempCounter ++;
                        alarmTableElementCallParam.Set_dialarmstatetransitioncounter (_iTempCounter);
                        break;
                    case 4:
                        // The online value arrives as a double and is truncated to int.
                        alarmTableElementCallParam.Set_dialarmstoragecounter((int) _onlineVarAlarmStorageCounter.GetValueAsDouble (globalContext));
                        break;
                    case 5:
                        // Reports how many rows the alarm storage holds, as counted by the service
                        // client.
                        alarmTableElementCallParam.Set_dicountrowsinalarmstorage (_alarmManagerServiceClient.GetCount (_alarmStorageDataBlock, globalContext));
                        break;
                    // Call type 11 is accepted and does nothing.
                    case 11:
                        break;
                    case 12:
                        // Only version-4 parameter structs can take a string measurer. Older
                        // structs skip this silently and the call still succeeds.
                        IVisuStructAlarmTableElementCallParam4 alarmTableElementCallParam4 = alarmTableElementCallParam as IVisuStructAlarmTableElementCallParam4;
                        if (alarmTableElementCallParam4 == null)
                            break;
                        alarmTableElementCallParam4.Set_itfstringapproxmeasurer (new StringMeasurer ());
                        break;
                    default:
                        // An unknown call type adds a warning at the element's source position and
                        // makes ElementCall return false.
                        msg = String.Format (StringsVisuElementImplementationExtensions.UnknownAlarmTableComplexElementCallType_Warning, "iCallType", iCallType);
                        _initParams.VisuMessageManager.AddWarning (msg, this._initParams.SourcePosition);
                        bReturn = false;
                        break;
                }
            }
            else
            {
                // The error is recorded, but the method still returns true.
                AddInterfaceError ("callParams", "IVisuStructAlarmTableElementCallParam");
            }

            return bReturn;
        }

        #endregion

        public void Initialize (IComplexElementCallInitializeParameters initParams)
        {
            _initParams = initParams;
        }

        public void PreprocessDynamicArray (ref object[] array)
        {
        }

        /// <summary>
        /// Lists every variable to be monitored before going online. Each relevant alarm
        /// contributes its state member, for example "Arr[3]^.m_eState", plus the variables of its
        /// monitoring expressions. The two global counters and the storage-existence flag are
        /// appended last, even when no alarms match.
        /// </summary>
        public ICollection<string> GetAdditionalVariables (IVisualElem visualElem, Guid gdOnlineApplication, int iProjectHandle, List<string> lstErrors)
        {
            List<String> ret = new List<String> ();
            ICollection<AlarmMonitoringArrayElement> arrAlarmMonitoringArrayElement = GetRelevantAlarms (visualElem, gdOnlineApplication, iProjectHandle, lstErrors);
            IAlarmManagerToolkit aAlarmManagerToolkit = AlarmManagerToolkit;
            foreach (AlarmMonitoringArrayElement alarmMonitoringArrayElement in arrAlarmMonitoringArrayElement)
            {
                String stArrayElementState = String.Format ("{0}.m_eState", alarmMonitoringArrayElement.GetGeneratedArray ());
                ret.Add (stArrayElementState);
                IAlarm alarm = alarmMonitoringArrayElement.GetAlarm ();
                AlarmVariableInfo alarmVariableInfo = new AlarmVariableInfo (aAlarmManagerToolkit, alarmMonitoringArrayElement.GetAlarmGroup (),alarmMonitoringArrayElement.GetAlarmIndex());
                Dictionary<AlarmMonitoringVariable, String> alarmVariables = AlarmMonitoringExpressions.GetVariables (alarmVariableInfo, alarm, s_OnlineExpressionInterpreter, gdOnlineApplication);
                ret.AddRange (alarmVariables.Values);
            }
            ret.Add (GLOBAL_TRANSITION_COUNTER_VARIABLE);
            ret.Add (ALARM_STORAGE_COUNTER_VARIABLE);
            ret.Add ("__Alm__GVL.g_inst.m_bExistsAlarmStorage");
            return ret;
        }

        /// <summary>
        /// Collects the expressions the alarms depend on. An alarm adds its observation expression
        /// only when its observation type is an expression observation, and adds each latch
        /// variable only when that name is non-empty.
        /// </summary>
        public ICollection<string> GetAdditionalExpressions (IVisualElem visualElem, Guid gdOnlineApplication, int iProjectHandle, List<string> lstErrors)
        {
            List<String> ret = new List<String> ();
            ICollection<AlarmMonitoringArrayElement> arrAlarmMonitoringArrayElement = GetRelevantAlarms (visualElem, gdOnlineApplication, iProjectHandle, lstErrors);
            foreach (AlarmMonitoringArrayElement alarmMonitoringArrayElement in arrAlarmMonitoringArrayElement)
            {
                IAlarm alarm = alarmMonitoringArrayElement.GetAlarm ();
                IObservationType observationType = alarm.ObservationType;
                if (observationType != null)
                {
                    if (observationType is IExpressionObservation)
                    {
                        IExpressionObservation expressionObservation = (IExpressionObservation) observationType;
                        ret.Add (expressionObservation.Expression);
                    }
                }
                if (! String.IsNullOrEmpty(alarm.LatchVariable1))
                    ret.Add(alarm.LatchVariable1);
                if (! String.IsNullOrEmpty(alarm.LatchVariable2))
                    ret.Add(alarm.LatchVariable2);
            }

            return ret;
        }

        /// <summary>
        /// Keeps only groups that have a text list. A TextListNotFoundException on a group adds an
        /// error naming that group and leaves it out, and the remaining groups are still checked.
        /// </summary>
        private ICollection<IAlarmGroupObject> GetAlarmGroupsWithTextLists (IAlarmTableComplexElementDelegate alarmTableComplexElementDelegate, IAlarmManagerToolkit alarmManagerToolkit, Guid gdOnlineApplication, int iProjectHandle, List<String> lstErrors)
        {
            List<IAlarmGroupObject> indexedAlarmGroups = new List<IAlarmGroupObject> ();
            String stErrMsg = null;
            IAlarmGroupObject[] alarmGroups = DetermineAlarmGroups  (alarmTableComplexElementDelegate, alarmManagerToolkit, gdOnlineApplication, iProjectHandle, out stErrMsg);
            if (!String.IsNullOrEmpty (stErrMsg))
                lstErrors.Add (stErrMsg);
            if (alarmGroups != null)
            {
                for (int i = 0; i < alarmGroups.Length; i++)
                {
                    // The name is read before the try block so the error message can name the
                    // group even when the text list lookup throws.
                    String stName = alarmGroups [i].MetaObject.Name;
                    try
                    {
                        if (alarmGroups [i].TextList != null)
                            indexedAlarmGroups.Add (alarmGroups [i]);
                    }
                    catch (TextListNotFoundException)
                    {
                        lstErrors.Add (String.Format (StringsVisuElementImplementationExtensions.TextlistNotFound_Error, stName));
                    }
                }
            }

            return indexedAlarmGroups;
        }

        /// <summary>
        /// Filters all selected alarm groups down to alarms whose class matches the configured
        /// classes and whose priority lies in the configured range. It has side effects: it stores
        /// visualElem and rebuilds _htAlarmGroups. Without a toolkit it returns an empty list.
        /// </summary>
        private ICollection<AlarmMonitoringArrayElement> GetRelevantAlarms (IVisualElem visualElem, Guid gdOnlineApplication, int iProjectHandle, List<String> lstErrors)
        {
            // IVisualElem._visualElem ist ein WeakReference, d.h. man muss über visualElem auf das tatsächliche VisualElement zugreifen
            _visualElem = visualElem;
            List<AlarmMonitoringArrayElement> ret = new List<AlarmMonitoringArrayElement> ();
            IAlarmManagerToolkit aAlarmManagerToolkit = this.AlarmManagerToolkit;
            IAlarmTableComplexElementDelegate alarmTableComplexElementDelegate = this.GetAlarmTableComplexElementDelegate (visualElem);
            if (aAlarmManagerToolkit != null)
            {
                String stErrMsg = null;
                IAlarmGroupObject[] alarmGroups = DetermineAlarmGroups (alarmTableComplexElementDelegate, aAlarmManagerToolkit, gdOnlineApplication, iProjectHandle, out stErrMsg);
                if (!String.IsNullOrEmpty (stErrMsg))
                    lstErrors.Add (stErrMsg);
                bool bAlarmClassesAll = false;
                IAlarmClassObject[] alarmClasses = null;
                // The configured class selection is a comma-separated list of class names. The
                // toolkit resolves it, or reports that all classes are selected.
                String stAlarmClasses = alarmTableComplexElementDelegate.GetAlarmClasses ();
                IMetaObjectStub application = alarmTableComplexElementDelegate.GetApplication (gdOnlineApplication, iProjectHandle);
                stErrMsg = aAlarmManagerToolkit.DetermineAlarmClasses (stAlarmClasses, application, out alarmClasses, out bAlarmClassesAll);
                if (!String.IsNullOrEmpty (stErrMsg))
                    lstErrors.Add (stErrMsg);

                // Each named class must have a generated instance in the online application. Only
                // whether Parse throws matters, and a failure adds an error naming the trimmed
                // class.
                if (!bAlarmClassesAll && (_initParams != null))
                {
                    String[] stAlarmClassesArr = stAlarmClasses.Split (new[] { ',' });
                    foreach (String stAlarmClass in stAlarmClassesArr)
                    {
                        String stAlarmClassTrimmed = stAlarmClass.Trim ();
                        String stExpression = String.Format ("__Alm__GVL.g_inst.gen_Inst_{0}_AlarmClass", stAlarmClassTrimmed);
                        try
                        {
                            OnlineExpressionResult result = s_OnlineExpressionInterpreter.Parse (_initParams.OnlineApplication, stExpression);
                        }
                        catch (OnlineExpressionException)
                        {
                            AddError (String.Format (StringsVisuElementImplementationExtensions.AlarmClassNotFound_Error1, stAlarmClassTrimmed));
                        }
                    }
                }

                // The priority bounds come from the element's configuration and are compared
                // inclusively below.
                byte minPriority = alarmTableComplexElementDelegate.GetPriorityFrom();
                byte maxPriority = alarmTableComplexElementDelegate.GetPriorityTo();

                // Used as a set of selected class names, with values left null. A name listed
                // twice is stored only once.
                Hashtable htAlarmClasses = new Hashtable ();
                if (!bAlarmClassesAll && alarmClasses != null)
                {
                    for (int i = 0; i < alarmClasses.Length; i++)
                    {
                        if (!htAlarmClasses.ContainsKey (alarmClasses [i].MetaObject.Name))
                            htAlarmClasses.Add (alarmClasses [i].MetaObject.Name, null);
                    }
                }

                int j = 0;
                if (alarmGroups != null)
                {
                    _htAlarmGroups = new Dictionary<uint, IAlarmGroupObject> ();
                    for (j = 0; j < alarmGroups.Length; j++)
                    {
                        // Dictionary.Add throws if two groups report the same InternalID.
                        _htAlarmGroups.Add (alarmGroups [j].InternalID, alarmGroups [j]);
                        String stGeneratedArrayName = aAlarmManagerToolkit.GetGeneratedArrayName (alarmGroups [j]);
                        IAlarm[] arrAlarm = alarmGroups [j].Alarms;
                        if (arrAlarm != null)
                        {
                            for (int k = 0; k < arrAlarm.Length; k++)
                            {
                                // The class is resolved in the given project for every alarm, even
                                // when all classes are selected.
                                IAlarmClassObject alarmClass = arrAlarm [k].GetAlarmClass (iProjectHandle);
                                // Both bounds are inclusive. With range 2 to 5, priorities 2 and 5
                                // pass and 6 is dropped.
                                if (bAlarmClassesAll || htAlarmClasses.ContainsKey (alarmClass.MetaObject.Name))
                                    if (minPriority <= alarmClass.Priority && alarmClass.Priority <= maxPriority)
                                    {
                                        // For generated array "G" and alarm index 3, this builds
                                        // "G[3]^", the dereferenced pointer element whose members
                                        // are monitored.
                                        String stArrayElement = stGeneratedArrayName + "[" + k + "]^";
                                        AlarmMonitoringArrayElement alarmMonitoringArrayElement = new AlarmMonitoringArrayElement (stArrayElement, alarmGroups [j], arrAlarm [k], k);
                                        ret.Add (alarmMonitoringArrayElement);
                                    }
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Initialisierung, Achtung:
        /// sollte die Initialisierung mißlingen, müssen entweder Warnungen am VisuMessageManager oder
        /// die Errors am alarmTableComplexElementDelegate gespeichert werden, die im OnInitialisationCheck 
        /// an der VisuDokument-Datei von dieser Schnittstelle abgefragt werden
        /// </summary>
        private void Initialize(IVisualElementIEC visualElementIEC)
        {
            // Runs once. Without visualization data nothing is registered, but the flag is still
            // set so registration is not retried.
            if (!_bInitialized)
            {
                if (_initParams.VisualizationData != null)
                {
                    IVisualizationData data = this._initParams.VisualizationData;
                    // Resolves the design-time element that matches the runtime element, so later
                    // delegate and alarm lookups use the configured properties.
                    _visualElem = data.GetVisualElem(visualElementIEC);

                    IVisuOnlineManager visuOnlineManager = (IVisuOnlineManager) this._initParams.VisuOnlineManager;
                    IGlobalContext globalContext = this._initParams.VisualizationInstance.GlobalContext;
                    // Both counters are registered against this element in the instance's global
                    // context and resumed right away, so their values are available to later
                    // polls.
                    this._onlineVarAlarmStateTransitionCounter = visuOnlineManager.RegisterVariable(visualElementIEC, GLOBAL_TRANSITION_COUNTER_VARIABLE, globalContext);
                    this._onlineVarAlarmStateTransitionCounter.Resume(globalContext);
                    this._onlineVarAlarmStorageCounter = visuOnlineManager.RegisterVariable (visualElementIEC, ALARM_STORAGE_COUNTER_VARIABLE, globalContext);
                    this._onlineVarAlarmStorageCounter.Resume(globalContext);
                }

                _bInitialized = true;
            }
        }

        /// <summary>
        /// Formats a message naming the variable and the interface it failed to provide, and logs
        /// it as an error.
        /// </summary>
        private void AddInterfaceError(String stVariable, String stExpectedInterface)
        {
            String stErrorMsg = String.Format (StringsVisuElementImplementationExtensions.NoExpectedInterface_Error, stVariable, stExpectedInterface);
            AddError (stErrorMsg);
        }

        /// <summary>
        /// Empty or null messages are dropped, so callers can pass toolkit results without checking
        /// them.
        /// </summary>
        private void AddError(String stErrorMsg)
        {
            if (!String.IsNullOrEmpty (stErrorMsg))
                this._initParams.VisuMessageManager.AddError(stErrorMsg, this._initParams.SourcePosition);
        }
        #region Interface-Objekte
        /// <summary>
        /// Looks the toolkit up lazily. While the lookup keeps returning null, every access logs
        /// the missing-toolkit error again.
        /// </summary>
        private IAlarmManagerToolkit AlarmManagerToolkit
        {
            get
            {
                if(_alarmManagerToolkit == null)
                {
                    _alarmManagerToolkit = ComponentManagerAccess.AlarmManagerToolkit;
                    if (_alarmManagerToolkit == null)
                    {
                        AddError(StringsVisuElementImplementationExtensions.NoAlarmManagerToolkit_Error);
                    }
                }
                return _alarmManagerToolkit;

            }
        }

        /// <summary>
        /// The delegate is cached, but it is re-initialized with the given element on every call,
        /// so its answers always refer to the element passed last.
        /// </summary>
        protected IAlarmTableComplexElementDelegate GetAlarmTableComplexElementDelegate(IVisualElem visualElem)
        {
            if (_alarmTableComplexElementDelegate == null)
            {
                _alarmTableComplexElementDelegate = ComponentManagerAccess.AlarmTableComplexElementDelegate;
                if (_alarmTableComplexElementDelegate == null)
                    AddInterfaceError("_alarmTableComplexElementDelegate", "AlarmTableComplexElementDelegate");
            }
            if (_alarmTableComplexElementDelegate != null)
                _alarmTableComplexElementDelegate.Initialize(visualElem);
            return _alarmTableComplexElementDelegate;
        }
        #endregion

        /// <summary>
        /// Resolves the configured comma-separated group list through the toolkit and returns the
        /// toolkit's message through stErrMsg. When specific groups are named, each must have a
        /// generated instance, and a group that fails to parse adds an error.
        /// </summary>
        private IAlarmGroupObject[] DetermineAlarmGroups(IAlarmTableComplexElementDelegate alarmTableComplexElementDelegate, 
                                                         IAlarmManagerToolkit alarmManagerToolkit, 
                                                         Guid gdOnlineApplication, 
                                                         int iProjectHandle,
                                                         out String stErrMsg)
        {
            bool bAllAlarmGroups = false;
            IAlarmGroupObject[] ret = null;
            String stAlarmGroups = alarmTableComplexElementDelegate.GetAlarmGroups();
            IMetaObjectStub application = alarmTableComplexElementDelegate.GetApplication(gdOnlineApplication, iProjectHandle);
            stErrMsg = alarmManagerToolkit.DetermineAlarmGroups(stAlarmGroups, application, out ret, out bAllAlarmGroups);
            if (!bAllAlarmGroups  && (_initParams != null))
            {
                String[] stAlarmGroupsArr = stAlarmGroups.Split (new[] { ',' });
                foreach (String stAlarmGroup in stAlarmGroupsArr)
                {
                    String stAlarmGroupTrimmed = stAlarmGroup.Trim ();
                    String stExpression = String.Format("__Alm__GVL.g_inst.gen_Inst_{0}_AlarmGroup", stAlarmGroupTrimmed);
                    try
                    {
                        OnlineExpressionResult result = s_OnlineExpressionInterpreter.Parse (_initParams.OnlineApplication, stExpression);
                    }
                    catch (OnlineExpressionException)
                    {
                        AddError(String.Format(StringsVisuElementImplementationExtensions.AlarmGroupNotFound_Error, stAlarmGroupTrimmed));
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Builds the service client for the online device of the running application, handing it
        /// the delegate, toolkit, application stub and message manager. History mode and the
        /// storage count rely on it.
        /// </summary>
        private void CreateAlarmServiceClient()
        {
            IOnlineDevice onlineDevice = OnlineManagerAccess.GetOnlineDevice (_initParams.OnlineApplication);
            IAlarmTableComplexElementDelegate alarmTableComplexElementDelegate = GetAlarmTableComplexElementDelegate (_visualElem);
            IMetaObjectStub application = alarmTableComplexElementDelegate.GetApplication (_initParams.OnlineApplication, _initParams.VisuContainingProjectHandle);
            _alarmManagerServiceClient = ComponentManagerAccess.AlarmManagerServiceClient;
            _alarmManagerServiceClient.Initialize (onlineDevice, alarmTableComplexElementDelegate, AlarmManagerToolkit,
                                                 application, _initParams.VisuMessageManager);
        }

        /// <summary>
        /// Gives version-4 parameter structs one zero-filled Int16 row-span entry per registered
        /// alarm. For example, 7 alarms give 7 zeros and a count of 7. Older structs get nothing.
        /// </summary>
        private void CreateRowSpanArray (IVisuStructAlarmTableElementCallParam3 alarmTableElementCallParam)
        {
            IVisuStructAlarmTableElementCallParam4 alarmTableElementCallParam4 = alarmTableElementCallParam as IVisuStructAlarmTableElementCallParam4;
            if (alarmTableElementCallParam4 != null)
            {
                Int16 iCountRowSpans = (Int16) _htAlarms.Count;
                Int16[] rowSpans = new Int16[iCountRowSpans];
                alarmTableElementCallParam4.Set_pausirowspans(rowSpans);
                alarmTableElementCallParam4.Set_icountrowspans(iCountRowSpans);
            }
        }

        /// <summary>
        /// Maps each group name to its text list, for lookup by RetrieveMessage. Errors are
        /// collected and logged. Dictionary.Add throws if two groups share a name.
        /// </summary>
        private void DetermineTestLists ()
        {
            _htTextLists = new Dictionary<String, ITextListObject> ();
            List<String> lstErrors = new List<String> ();
            IAlarmManagerToolkit aAlarmManagerToolkit = this.AlarmManagerToolkit;
            ICollection<IAlarmGroupObject> alarmGroups = GetAlarmGroupsWithTextLists (GetAlarmTableComplexElementDelegate (_visualElem), aAlarmManagerToolkit, _initParams.OnlineApplication, _initParams.VisuContainingProjectHandle, lstErrors);
            foreach (String stError in lstErrors)
                AddError (stError);
            foreach (IAlarmGroupObject alarmGroup in alarmGroups)
                _htTextLists.Add (alarmGroup.MetaObject.Name, alarmGroup.TextList);
        }

        /// <summary>
        /// Resets all three per-alarm dictionaries, so previously created monitoring expressions
        /// are dropped, not released. It then registers each relevant alarm's state member and
        /// links the variable to its AlarmVariableInfo.
        /// </summary>
        private void RegisterStateVariables(IVisualElementIEC pVisElement, IGlobalContext globalContext)
        {
            List<String> lstErrors = new List<String>();
            ICollection<AlarmMonitoringArrayElement> arrAlarmMonitoringArrayElement = GetRelevantAlarms(_visualElem, _initParams.OnlineApplication, _initParams.VisuContainingProjectHandle, lstErrors);
            foreach (String stError in lstErrors)
                AddError (stError);
            
            _htVisuOnlineVariablesState = new Dictionary<IVisuOnlineVariable, AlarmVariableInfo>();
            _htMonitoringExpressions = new Dictionary<AlarmVariableInfo, AlarmMonitoringExpressions>();
            _htAlarms = new Dictionary<AlarmVariableInfo, IAlarm>();
            {
                IVisuOnlineManager visuOnlineManager = (IVisuOnlineManager)this._initParams.VisuOnlineManager;
                {
                    IAlarmManagerToolkit aAlarmManagerToolkit = this.AlarmManagerToolkit;
                    {
                        foreach (AlarmMonitoringArrayElement alarmMonitoringArrayElement in arrAlarmMonitoringArrayElement)
                        {
                            // im FBINIT werden nur die Variablen ermittelt deren Monitoring vorab berechnet werden muss
                            String stArrayElementState = String.Format ("{0}.m_eState", alarmMonitoringArrayElement.GetGeneratedArray ());
                            IVisuOnlineVariable visuOnlineVariable = visuOnlineManager.RegisterVariable(pVisElement, stArrayElementState, globalContext);
                            IAlarm alarm = alarmMonitoringArrayElement.GetAlarm ();
                            AlarmVariableInfo alarmVariableInfo = new AlarmVariableInfo (aAlarmManagerToolkit, alarmMonitoringArrayElement.GetAlarmGroup (), alarmMonitoringArrayElement.GetAlarmIndex());
                            _htVisuOnlineVariablesState.Add(visuOnlineVariable, alarmVariableInfo);
                            _htAlarms.Add(alarmVariableInfo, alarm);
                        }
                    }
                }
            }            
        }

        /// <summary>
        /// Walks the registered state variables. A state other than 0 or 1 counts as active. The
        /// first pass that sees an alarm active only creates and stores its monitoring expressions,
        /// and the alarm is listed from the next pass on. When an alarm returns to state 0 or 1,
        /// its expressions are released and removed.
        /// </summary>
        protected virtual void DetermineActiveAlarms (IVisuStructAlarmTableElementCallParam3 alarmTableElementCallParam, IVisualElementIEC pVisElement, IGlobalContext globalContext)
        {
            Int16 number_active = 0;
            bool allMetaObjectStubsValid = true;
            IVisuOnlineManager visuOnlineManager = (IVisuOnlineManager)this._initParams.VisuOnlineManager;
            List<IAlarmMetaObjectStub3> activeAlarms = new List<IAlarmMetaObjectStub3>();
            foreach (IVisuOnlineVariable visuOnlineVariable in _htVisuOnlineVariablesState.Keys)
            {
                // A single variable without a good value marks the whole result invalid, and the
                // data block then receives null rather than a partial list.
                if (visuOnlineVariable.IsGood(globalContext))
                {
                    AlarmVariableInfo alarmVariableInfo = _htVisuOnlineVariablesState[visuOnlineVariable];
                    AlarmMonitoringExpressions alarmMonitoringExpressions = null;
                    _htMonitoringExpressions.TryGetValue(alarmVariableInfo, out alarmMonitoringExpressions);
                    IAlarm alarm = null;
                    if (_htAlarms.TryGetValue(alarmVariableInfo, out alarm))
                    {
                        Int16 iState = (Int16) visuOnlineVariable.GetValueAsDouble (globalContext);
                        // States 0 and 1 are inactive. Any other value, for example 2, makes the
                        // alarm a row candidate.
                        if (iState != 0 && 1 != iState)
                        {
                            if (alarmMonitoringExpressions == null)
                            {
                                alarmMonitoringExpressions = new AlarmMonitoringExpressions(alarmVariableInfo, alarm, visuOnlineManager, s_OnlineExpressionInterpreter, pVisElement, _initParams.OnlineApplication, _initParams.VisuContainingProjectHandle, globalContext);
                                _htMonitoringExpressions.Add(alarmVariableInfo, alarmMonitoringExpressions);
                            }
                            else
                            {
                                // The stub pairs the alarm's identity with its live expressions
                                // and carries the state just read.
                                AlarmMetaObjectStub alarmMetaObjectStub = new AlarmMetaObjectStub (alarmVariableInfo, alarmMonitoringExpressions);
                                alarmMetaObjectStub.SetState (iState);
                                activeAlarms.Add (alarmMetaObjectStub);
                                number_active++;
                            }
                        }
                        else if (alarmMonitoringExpressions != null)
                        {
                            alarmMonitoringExpressions.Release(globalContext);
                            _htMonitoringExpressions.Remove(alarmVariableInfo);
                        }
                    }
                }
                else
                    allMetaObjectStubsValid = false;
            }

            if (allMetaObjectStubsValid)
            {
                // The row count is set before the array. It equals the number of stubs added in
                // this pass.
                _activeAlarmsDataBlock.SetCountRows (number_active, globalContext);
                _activeAlarmsDataBlock.SetActiveAlarms (activeAlarms.ToArray(), globalContext);
            }
            else
                _activeAlarmsDataBlock.SetActiveAlarms (null, globalContext);
            // The data block is attached on every poll, including when it holds null alarms.
            alarmTableElementCallParam.Set_alarmdatablock(_activeAlarmsDataBlock);
        }   

        /// <summary>
        /// Rebuilds the lookup key from the stub the caller asks about. The lookup succeeds only
        /// when that key matches one built in RegisterStateVariables, and otherwise pstdata is set
        /// to null.
        /// </summary>
        private void RetrieveData (IVisuStructAlarmTableElementCallParam3 alarmTableElementCallParam, IGlobalContext globalContext)
        {
            IAlarmMetaObjectStub3 alarmMetaObjectStub = alarmTableElementCallParam.Get_alarmmetaobjectstub();
            Int16 iTypeOfData = alarmTableElementCallParam.Get_itypeofdata();

            AlarmVariableInfo alarmVariableInfo = new AlarmVariableInfo (alarmMetaObjectStub, globalContext);
            IAlarm alarm = null;
            if (_htAlarms.TryGetValue (alarmVariableInfo, out alarm)) // sollte immer ein Alarm als Ergebnis haben
            {
                IAlarmClassObject alarmClass = GetAlarmClass (alarm);
                // A missing alarm class leaves priority 0 and an empty class name, so types 4 and
                // 5 then return "0" and "".
                Int16 iPriority = 0;
                String stAlarmClassName = String.Empty;
                if (alarmClass != null)
                {
                    iPriority = alarmClass.Priority;
                    stAlarmClassName = alarmClass.MetaObject.Name;
                }

                Int16 sState = alarmMetaObjectStub.GetState(globalContext);
                // Data types 1, 3, 4 and 5 are handled. Any other type leaves the parameter struct
                // unchanged.
                switch (iTypeOfData)
                {
                    case 1:
                        RetrieveDisplayOptions (alarmTableElementCallParam, alarmClass, sState, globalContext);
                        break;
                    case 3:
                        // The expression placeholder is always filled with an empty string here.
                        RetrieveMessage (alarmTableElementCallParam, alarmMetaObjectStub, alarm.ID, alarmClass, sState, iPriority, string.Empty, stAlarmClassName, globalContext);
                        break;
                    case 5:
                        alarmTableElementCallParam.Set_pstdata(ToIecCharArray(stAlarmClassName));
                        break;
                    case 4:
                        alarmTableElementCallParam.Set_pstdata(ToIecCharArray(iPriority.ToString()));
                        break;
                }
            }
            else
                alarmTableElementCallParam.Set_pstdata((Char[])null);
        }

        /// <summary>
        /// Creates both data blocks by generated type name. A block that is not an IAlarmDataBlock2
        /// leaves its field unchanged, which is null after construction.
        /// </summary>
        private void CreateAlarmDataBlocks (IGlobalContext globalContext)
        {
            object activeAlarmsDataBlock = _initParams.AssemblyObjectFactory.CreateInstance("VisuFbActiveAlarmsDataBlock", globalContext);
            if (activeAlarmsDataBlock is IAlarmDataBlock2)
                _activeAlarmsDataBlock = (IAlarmDataBlock2) activeAlarmsDataBlock;
            object alarmStorageDataBlock = _initParams.AssemblyObjectFactory.CreateInstance("VisuFbAlarmStorageDataBlock", globalContext);
            if (alarmStorageDataBlock is IAlarmDataBlock2)
                _alarmStorageDataBlock = (IAlarmDataBlock2) alarmStorageDataBlock;
        }

        /// <summary>
        /// Casts the factory, global context and external methods to the newer interfaces. Each
        /// failed cast logs an interface error and leaves its field null.
        /// </summary>
        private void DetermineSpecializedInterfaces (IGlobalContext globalContext)
        {
            if (_initParams != null)
            {
                if (_initParams.AssemblyObjectFactory is IGeneratedAlarmTableAssemblyObjectFactory2)
                    _generatedAlarmTableAssemblyObjectFactory = (IGeneratedAlarmTableAssemblyObjectFactory2) _initParams.AssemblyObjectFactory;
                else
                    AddInterfaceError ("AssemblyObjectFactory", "IGeneratedAlarmTableAssemblyObjectFactory2");

                if (globalContext is IVisuGlobalContextAlarmTableAccess2)
                    _visuGlobalContextAlarmTableAccess = (IVisuGlobalContextAlarmTableAccess2) globalContext;
                else
                    AddInterfaceError ("globalContext", "IVisuGlobalContextAlarmTableAccess");

                if (_initParams.VisualizationInstance.ExternalMethods is IRequiredExternalMethods3)
                    _requiredExternalMethods3 = (IRequiredExternalMethods3) _initParams.VisualizationInstance.ExternalMethods;
                else
                    AddInterfaceError("this._initParams.VisualizationInstance.ExternalMethods", "IRequiredExternalMethods3");
            }
        }

        /// <summary>
        /// Returns null when the class cannot be found, after logging an error that names the alarm
        /// ID. Callers treat null as no priority and no display options.
        /// </summary>
        protected IAlarmClassObject GetAlarmClass(IAlarm alarm)
        {
            IAlarmClassObject alarmClass = null;
            try
            {
                alarmClass = alarm.GetAlarmClass(_initParams.VisuContainingProjectHandle);
            }
            catch (AlarmClassNotFoundException)
            {
                AddError(String.Format(StringsVisuElementImplementationExtensions.AlarmClassNotFound_Error, alarm.ID));
            }
            return alarmClass;
        }

        /// <summary>
        /// Appends the terminator only when it is missing, so "ABC" becomes "ABC" plus a zero
        /// character, and an already terminated string is returned unchanged.
        /// </summary>
        private static String ToIecString(String stString)
        {
            if (!stString.EndsWith(NULL_CHAR, StringComparison.Ordinal))
            {
                stString += NULL_CHAR;
            }
            return stString;
        }

        /// <summary>
        /// Always yields at least one character, since the terminator is ensured first. Empty input
        /// gives a one-element array holding only the zero.
        /// </summary>
        internal static Char[] ToIecCharArray(String stString)
        {
            stString = ToIecString(stString);
            return stString.ToCharArray();
        }

        /// <summary>
        /// Builds a TEXTBUFFER_SIZE buffer, 1000 characters, that starts with "MESSAGE" and its
        /// terminator and is zero-filled after that. It becomes the first buffer passed to
        /// placeholder replacement.
        /// </summary>
        private ICharBufferString GetMessageCharBufferString(IGlobalContext globalContext)
        {
            ICharBufferString msgCharBuffer = _generatedAlarmTableAssemblyObjectFactory.CreateICharBufferString(0, 0, globalContext);
            Char[] arrMsg = new Char[TEXTBUFFER_SIZE];
            Char[] arrMessage = ToIecCharArray("MESSAGE");
            Array.Copy(arrMessage, arrMsg, arrMessage.Length);
            msgCharBuffer.InitConverted(arrMsg, arrMsg.Length, globalContext);
            return msgCharBuffer;
        }

        /// <summary>
        /// Without a class or options for this state, null is returned. Otherwise a new struct is
        /// attached first and then filled. Font fields are set only when a font name exists, the
        /// background only when one is configured, and image fields only when a bitmap ID exists.
        /// </summary>
        private void RetrieveDisplayOptions (IVisuStructAlarmTableElementCallParam3 alarmTableElementCallParam, IAlarmClassObject alarmClass, Int16 sState, IGlobalContext globalContext)
        {
            IDisplayOptions displayOptions = alarmClass != null ? alarmClass.GetDisplayOptions((AlarmState)sState) : null;
            if (displayOptions == null)
            {
                alarmTableElementCallParam.Set_pdisplayoptions(null);
                return;
            }

            if (_generatedAlarmTableAssemblyObjectFactory != null)
            {
                IVisuStructAlarmDisplayOptions visuStructAlarmDisplayOptions = _generatedAlarmTableAssemblyObjectFactory.CreateIVisuStructAlarmDisplayOptions(globalContext);
                alarmTableElementCallParam.Set_pdisplayoptions (visuStructAlarmDisplayOptions);
                if (! String.IsNullOrEmpty (displayOptions.FontName))
                {
                    visuStructAlarmDisplayOptions.Set_fontname (displayOptions.FontName);
                    visuStructAlarmDisplayOptions.Set_fontheight ((Int16) displayOptions.FontSize);
                    visuStructAlarmDisplayOptions.Set_fontflags ((long) displayOptions.Style);
                    visuStructAlarmDisplayOptions.Set_fontcolor ((long) displayOptions.FontColor.ToArgb ());
                }
                if (displayOptions.BackgroundColor != null)
                    visuStructAlarmDisplayOptions.Set_backgroundcolor ((long) displayOptions.BackgroundColor.Color.ToArgb ());
                if (! String.IsNullOrEmpty (displayOptions.BitmapID))
                {
                    visuStructAlarmDisplayOptions.Set_stimageid (displayOptions.BitmapID);
                    visuStructAlarmDisplayOptions.Set_btransparent (displayOptions.Transparent);
                    if (displayOptions.Transparent)
                    {
                        // A transparent image without a transparent color logs an error and
                        // returns, leaving the struct already attached and partly filled.
                        if (displayOptions.TransparentColor == null)
                        {
                            AddError (StringsVisuElementImplementationExtensions.NoTransparentColor_Error);
                            return;
                        }
                        visuStructAlarmDisplayOptions.Set_transparentcolor ((long)displayOptions.TransparentColor.Color.ToArgb ());
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the alarm's text by ID and current language in its group's text list. With no
        /// list or no external methods the text stays empty. It then expands placeholders into a
        /// fresh 1000-character buffer and returns the result as a wide string.
        /// </summary>
        private void RetrieveMessage (IVisuStructAlarmTableElementCallParam3 alarmTableElementCallParam, IAlarmMetaObjectStub3 alarmMetaObjectStub, String stAlarmID, IAlarmClassObject alarmClass, Int16 sState, Int16 usiPriority,String stExpression, String stAlarmClassName, IGlobalContext globalContext)
        {
            if (_generatedAlarmTableAssemblyObjectFactory != null)
            {
                Char[] arrBuffer = new Char[TEXTBUFFER_SIZE];
                ICharBufferString buffer = _generatedAlarmTableAssemblyObjectFactory.CreateICharBufferString(0, 0, globalContext);
                buffer.InitConverted(arrBuffer, arrBuffer.Length, globalContext);
                ICharBufferString msgCharBuffer = GetMessageCharBufferString(globalContext);

                String stAlarmGroupOfMetaObjectStub = alarmMetaObjectStub.GetAlarmGroup(globalContext);
                String stText = String.Empty;
                ITextListObject textList = null;
                if (_htTextLists.TryGetValue(stAlarmGroupOfMetaObjectStub, out textList) && _requiredExternalMethods3 != null) // Alarmgruppe bereits in _htTextLists enthalten?
                {
                    String stCurrentLanguage = ((IRequiredExternalMethods2)_requiredExternalMethods3).DynamicTextGetCurrentLanguage();
                    stText = textList.GetTextFromID(stAlarmID, stCurrentLanguage);
                }

                // A text containing MESSAGE is replaced by a fixed placeholder text, and an error
                // naming the alarm ID and group is logged. An empty text passes this check.
                if (stText.Contains ("MESSAGE"))
                {
                    alarmTableElementCallParam.Set_pstdata (ToIecCharArray (StringsVisuElementImplementationExtensions.InvalidMessagePlaceholder_Text));
                    _initParams.VisuMessageManager.AddError (String.Format (StringsVisuElementImplementationExtensions.InvalidMessagePlaceholder_Error, stAlarmID, stAlarmGroupOfMetaObjectStub), 0);
                    return;
                }

                Char[] arrText = ToIecCharArray(stText);
                // The last timestamp is narrowed to Int64 before it is handed on for placeholder
                // replacement.
                Int64 diTimestamp = (Int64) alarmMetaObjectStub.GetTimestampLast (globalContext);

                ITypedValue typedValueCurrentVar = alarmMetaObjectStub.GetCurrentValue(globalContext);
                ITypedValue typedValueTriggerValue = alarmMetaObjectStub.GetTriggerValue(globalContext);
                ITypedValue typedValueLatchVar1 = alarmMetaObjectStub.GetLatchVar1Value(globalContext);
                ITypedValue typedValueLatchVar2 = alarmMetaObjectStub.GetLatchVar2Value(globalContext);
                _visuGlobalContextAlarmTableAccess.ReplaceAlarmPlaceholders(msgCharBuffer, buffer, diTimestamp, arrText,
                                     sState, stExpression, usiPriority, stAlarmClassName, stAlarmID, typedValueCurrentVar,
                                     typedValueTriggerValue, typedValueLatchVar1, typedValueLatchVar2, globalContext);
                alarmTableElementCallParam.Set_pstdata(buffer.AsWString(globalContext));
            }
        }

        /// <summary>
        /// Empty by default. Subclasses can extend setup here after all data blocks and interfaces
        /// exist.
        /// </summary>
        protected virtual void AfterInitialize ()
        {
        }
    }
}
