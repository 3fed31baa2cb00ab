using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.Utilities;
using System.Collections.Generic;
using System.Data.SQLite;

namespace PELTELOR.ElreVia.VisualObject
{
    /// <summary>
    /// Domain object kept under an application; it has no editable content and produces only a
    /// structured language model, plus the download-time storage file handling.
    /// </summary>
    [StorageVersion("3.5.4.0")]
    [TypeGuid("{49395B8D-29D2-40DB-A655-EAE6A5627611}")]
    internal sealed class TrendRecordingObject : GenericObject2, ITrendRecordingObject, PELTELOR.ElreVia.Core.LanguageModel.ILanguageModelProvider
    {
        #region fields

        /// <summary>
        /// Used in two ways: lower-cased as a substring pattern when searching task POU names, and
        /// unchanged as the argument of the error messages that the generated code carries.
        /// </summary>
        private const string POU_TO_CALL = @"GlobalInstances.g_TrendRecordingManager.CyclicCall";
        private const string ERROR_PRAGMA = "error '{0}' show_compile";

        /// <summary>
        /// Set through the MetaObject property; the project, application and task lookups all start
        /// from its handle and GUID, so most private methods need it to be non-null.
        /// </summary>
        private IMetaObject _metaObject = null;

        /// <summary>
        /// "GlobalInstances.g_TrendRecordingManager.CyclicCall" found as call in POU in some task
        /// </summary>
        private bool _bPouFound = false;

        /// <summary>
        /// Written by DetermineTrendRecordingCycleTime as the cycle time of the task found to call
        /// POU_TO_CALL, or 0 when none was found or the unit is not handled; it is read both for
        /// buffer sizing and as the argument of the generated initialisation call.
        /// </summary>
        private uint _uiCycleTimeMillis = 0;

        /// <summary>
        /// Attn: Object is either TrendControl or Visualization
        /// </summary>
        private TrendElement[] _trendElements = null;

        /// <summary>
        /// True only while PutLanguageModel is handing this object to the language model manager;
        /// GetStructuredLanguageModel returns null at all other times.
        /// </summary>
        private bool _bInBeforeCompile = false;

        /// <summary>
        /// Device connection obtained in OnDuringDownload and used by every upload and download
        /// helper below, so those helpers only work after that method has set it.
        /// </summary>
        private IOnlineDevice3 _onlineDevice = null;
        #endregion

        #region private methods

        /// <summary>
        /// Converts a task's interval to whole milliseconds, depending on its IntervalUnit; any
        /// other unit, such as seconds, leaves the result at 0.
        /// </summary>
        private uint GetCycleTimeMillis(ITaskObject taskObject)
        {
            uint uiCycleTimeMillis = 0;

            // String.Equals is ordinal and case-sensitive here, so "MS" does not match and falls
            // through to the 0 result.
            if (taskObject.IntervalUnit.Equals("ms"))
            {
                // TryParse handles plain numbers such as "20"; an IEC duration literal fails to
                // parse and is converted instead, with the converter's result taken as
                // milliseconds in this branch.
                if (!UInt32.TryParse(taskObject.Interval, out uiCycleTimeMillis))
                {
                    // ELREVIA V2.3 supports Interval T#100ms
                    IConverterFromIEC litConverter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
                    uiCycleTimeMillis = (uint)litConverter.GetDuration(taskObject.Interval);
                }
            }
            else if (taskObject.IntervalUnit.Equals("us") || taskObject.IntervalUnit.Equals("µs"))
            {
                // Microsecond intervals are truncated by integer division, e.g. "2500" gives 2500
                // / 1000 = 2 ms, and anything below 1000 µs becomes 0.
                if (UInt32.TryParse(taskObject.Interval, out uiCycleTimeMillis))
                {
                    uiCycleTimeMillis /= 1000;
                }
                else
                {
                    // ELREVIA V2.3 supports Interval T#100ms
                    IConverterFromIEC litConverter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
                    // Same division as the numeric case, so the converter's result is treated as
                    // microseconds in this branch.
                    uiCycleTimeMillis = (uint)litConverter.GetDuration(taskObject.Interval);
                    uiCycleTimeMillis /= 1000;
                }
            }
            else if (String.IsNullOrEmpty(taskObject.IntervalUnit))
            {
                // With no unit set, the interval text must be a duration literal, and the
                // converter's value is used unscaled.
                IConverterFromIEC litConverter = SystemInstances.LanguageModelMgr.GetConverterFromIEC();
                uiCycleTimeMillis = (uint)litConverter.GetDuration(taskObject.Interval);
            }

            return uiCycleTimeMillis;
        }

        /// <summary>
        /// Searches the tasks of the owning application for the first POU entry that contains the
        /// cyclic-call pattern, and records whether it was found and that task's cycle time.
        /// </summary>
        private void DetermineTrendRecordingCycleTime()
        {
            IMetaObjectStub owningApplicationStub = TrendRecordingObjectFactory.ObjectManagerUtilities.FindOwningObject(_metaObject.ProjectHandle, _metaObject.ObjectGuid, typeof(IApplicationObject));

            // find related task
            List<IObject> typeList = TrendRecordingObjectFactory.ObjectManagerUtilities.GetAllObjects(_metaObject.ProjectHandle, typeof(ITaskConfigObject), owningApplicationStub.ObjectGuid);
            // Resetting both fields first means that a project with zero or several task
            // configurations ends with "not found" and 0, which GetStructuredLanguageModel then
            // reports as an error.
            _bPouFound = false;
            _uiCycleTimeMillis = 0;
            // no task config => no trend recording possible at all
            if (1 == typeList.Count)
            {
                // Reuses typeList to hold the tasks below the single task configuration.
                typeList = TrendRecordingObjectFactory.ObjectManagerUtilities.GetAllObjects(typeList[0].MetaObject.ProjectHandle, typeof(ITaskObject), typeList[0].MetaObject.ObjectGuid);
                // Both the pattern and each POU name are lower-cased, so the match ignores case;
                // because it uses Contains, a name that merely includes the call text also counts.
                string stPouToCall = POU_TO_CALL.ToLowerInvariant();
                if (typeList != null)
                {
                    _bPouFound = false;
                    int count = typeList.Count;
                    int idx = 0;
                    // Both loops stop on the first match, so when several tasks call the manager,
                    // only the first one in list order sets the cycle time.
                    while (!_bPouFound && (idx < count))
                    {
                        ITaskObject taskObject = (ITaskObject)typeList[idx];
                        IPouObjectList listPous = taskObject.POUs;
                        if (listPous != null)
                        {
                            int c = listPous.Count;
                            int i = 0;
                            while (!_bPouFound && (i < c))
                            {
                                IPouObject pou = listPous[i];
                                // A match immediately sets _uiCycleTimeMillis and also ends the
                                // inner loop, because the index is advanced only on a miss.
                                _bPouFound = pou.Name.ToLowerInvariant().Contains(stPouToCall);
                                if (_bPouFound)
                                {
                                    _uiCycleTimeMillis = GetCycleTimeMillis(taskObject);
                                }
                                else
                                {
                                    i++;
                                }
                            }
                        }
                        // The task index is advanced only on a miss, so idx keeps pointing at the
                        // task that holds the match.
                        if (!_bPouFound)
                        {
                            idx++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps task name to task object for the single task configuration of the owning
        /// application; the map is empty when there is not exactly one.
        /// </summary>
        private Dictionary<string, ITaskObject> CollectTasks()
        {
            Dictionary<string, ITaskObject> dict = new Dictionary<string, ITaskObject>();

            IMetaObjectStub owningApplicationStub = TrendRecordingObjectFactory.ObjectManagerUtilities.FindOwningObject(_metaObject.ProjectHandle, _metaObject.ObjectGuid, typeof(IApplicationObject));

            // find related task
            List<IObject> typeList = TrendRecordingObjectFactory.ObjectManagerUtilities.GetAllObjects(_metaObject.ProjectHandle, typeof(ITaskConfigObject), owningApplicationStub.ObjectGuid);
            // no task config => no trend recording possible at all
            if (1 == typeList.Count)
            {
                ITaskConfigObject taskConfigObject = (ITaskConfigObject)typeList[0];
                foreach (ITaskObject taskObject in taskConfigObject.Tasks)
                {
                    // Dictionary.Add throws ArgumentException on a repeated task name, and keys
                    // are compared case-sensitively, so a trend's recording task name must match
                    // exactly to be found later.
                    dict.Add(taskObject.Name, taskObject);
                }
            }

            return dict;
        }

        /// <summary>
        /// Collects a TrendElement for every visual element of every visualization object under the
        /// owning application whose element and type names both match exactly, keeping a reference
        /// to the object that contains it.
        /// </summary>
        private List<TrendElement> CollectTrendElements()
        {
            List<TrendElement> list = new List<TrendElement>();
            
            IMetaObjectStub owningApplicationStub = TrendRecordingObjectFactory.ObjectManagerUtilities.FindOwningObject(_metaObject.ProjectHandle, _metaObject.ObjectGuid, typeof(IApplicationObject));
            
            // Visualizations and TrendControls
            List<IObject> typeList = TrendRecordingObjectFactory.ObjectManagerUtilities.GetAllObjects(_metaObject.ProjectHandle, typeof(IVisualObject), owningApplicationStub.ObjectGuid);
            
            foreach (IObject objectParam in typeList)
            {
                IVisualObject visualObj = (IVisualObject)objectParam;
                foreach (IVisualElem elem in visualObj.VisualElemList)
                {
                    if ("Trend".Equals(elem.ElementName) && "VisuFbElemTrend".Equals(elem.TypeName))
                    {
                        list.Add(new TrendElement(elem, visualObj));
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Recomputes the trend element list, sets a buffer size on each element whose recording
        /// task is known, then stores the elements sorted by Key in _trendElements.
        /// </summary>
        private void DetermineTrendElementsBufferSize()
        {
            // For every trend, find out which is the task resp. pou where it is recorded
            // XML: Tracerecording="Task" or Tracerecording="CyclicCall"

            // If recording is in a different task compared to trend recording task
            // Then allocated buffer size needs to be adjusted 

            // If the trend element has additional runtime buffer specified (in miliseconds)
            // Then allocated buffer size needs to be adjusted (in the first place: allocated at least the specified minimal runtime)

            List<TrendElement> list = CollectTrendElements();
            // Task lookup by name is needed because each trend names the task it is recorded in,
            // which can differ from the task that calls the manager.
            Dictionary<string, ITaskObject> dictTasks = CollectTasks();

            foreach (TrendElement elem in list)
            {
                //the name of the task where the trend is scheduled for recording
                string stTraceRecordingTask = elem.TraceRecordingTask;
                
                //the trend is recorded in every nth cycle
                uint uiMeasureEveryNthCycle = elem.MeasureEveryNthCycle;
                
                //the time the buffer should last in addition to the default
                uint uiAdditionalRuntimeBufferMilliseconds = elem.AdditionalRuntimeBufferMilliseconds;
                
                //task object (applies in case all the records between the trend control task and the trend recording task are deleted)
                ITaskObject taskObject = null;

                // Elements with no task name, or with a name that is not a task, are skipped and
                // keep whatever BufferSize their TrendElement was created with.
                if (stTraceRecordingTask != null && dictTasks.TryGetValue(stTraceRecordingTask, out taskObject))
                {
                    // A task whose interval resolves to 0 leaves both factors at 1, so such an
                    // element gets a size of 1 / MeasureEveryNthCycle.
                    uint uiTaskIntervalMillis = GetCycleTimeMillis(taskObject);
                    
                    float bufferSizeTraceRecordingTask = 1f;
                    float additionalRuntimeBufferSize = 1f;

                    // if the trend is recorded in a different task compared to the trend recording task
                    if (uiTaskIntervalMillis != 0)
                    {
                        if (uiTaskIntervalMillis < _uiCycleTimeMillis)
                        {
                            // The factor grows only when the recording task runs faster than the
                            // manager task; e.g. a 100 ms manager cycle and a 20 ms recording task
                            // give 100 / 20 = 5 entries per manager cycle.
                            bufferSizeTraceRecordingTask = (float)_uiCycleTimeMillis / (float)uiTaskIntervalMillis;
                        }

                        // Extra runtime is expressed in recording task cycles and raised to at
                        // least 1; e.g. 1000 ms at 20 ms gives 50, while 0 ms gives 0 and becomes
                        // 1.
                        additionalRuntimeBufferSize = (float)uiAdditionalRuntimeBufferMilliseconds / (float)uiTaskIntervalMillis;
                        additionalRuntimeBufferSize = Math.Max(1f, additionalRuntimeBufferSize);
                    }

                    // recording will happen every n-th cycle
                    additionalRuntimeBufferSize /= (float)uiMeasureEveryNthCycle;

                    // Worked through: 5 × (50 / 2) = 125 for every 2nd cycle. The float product is
                    // truncated by the cast, so a result below 1 becomes 0 and the element is
                    // later left out of the generated code.
                    elem.BufferSize = (uint)(bufferSizeTraceRecordingTask * additionalRuntimeBufferSize);
                }
            }

            // Sort by Key for easier debugging
            list.Sort(new TrendElementComparer());
            // Sorting fixes each element's index, and that index becomes the suffix of its
            // generated variable names in GetStructuredLanguageModel.
            _trendElements = list.ToArray();

        }

        /// <summary>
        /// Refreshes the cycle time and buffer sizes and then submits this object to the language
        /// model manager, which obtains the model through GetStructuredLanguageModel.
        /// </summary>
        internal void PutLanguageModel()
        {
            if (_metaObject != null)
            {
                // Both computations must run before the flag is set, because
                // GetStructuredLanguageModel reads _bPouFound, _uiCycleTimeMillis and
                // _trendElements as they stand.
                DetermineTrendRecordingCycleTime();
                DetermineTrendElementsBufferSize();
                try
                {
                    // The flag is true only for the duration of this call, so a model is produced
                    // only if the manager calls back inside it.
                    _bInBeforeCompile = true;
                    SystemInstances.LanguageModelMgr.PutLanguageModel(this, false);
                }
                finally
                {
                    // Reset in finally so that a failed submission does not leave later
                    // GetStructuredLanguageModel calls producing models.
                    _bInBeforeCompile = false;
                }
            }
        }

        /// <summary>
        /// Returns the parent's GUID in the slot that matches its kind, either application or PLC
        /// logic; both stay Guid.Empty when there is no parent or it is of another kind.
        /// </summary>
        private void GetParentGuids(out Guid deviceGuid, out Guid applicationGuid)
        {
            deviceGuid = Guid.Empty;
            applicationGuid = Guid.Empty;

            // Only an application or a PLC logic parent sets a GUID; that is what
            // CreateLanguageModel receives.
            if (_metaObject.ParentObjectGuid != Guid.Empty)
            {
                IMetaObjectStub parentStub =
                    SystemInstances.ObjectMgr.GetMetaObjectStub(_metaObject.ProjectHandle, _metaObject.ParentObjectGuid);
                if (typeof(IApplicationObject).IsAssignableFrom(parentStub.ObjectType))
                {
                    applicationGuid = parentStub.ObjectGuid;
                }
                else if (typeof(IPlcLogicObject).IsAssignableFrom(parentStub.ObjectType))
                {
                    deviceGuid = parentStub.ObjectGuid;
                }
            }
        }

        /// <summary>
        /// Appends two global declarations for one trend element: a STRING holding its key, and a
        /// BOOL whose initial value is a call that registers the buffer size under that key.
        /// </summary>
        private void AddBufferSize(ILanguageModelBuilder3 lmbuilder, ISequenceStatement sequenceStatement, string stTrendElementInstanceKey, uint uiBufferSize, int iWhichTrendElement)
        {
            // The element index makes each name unique within the list, e.g. index 3 gives
            // g_sTrendElementKey_3 and g_xDummy3.
            string stVarDeclTrendElemInstKey = String.Format("g_sTrendElementKey_{0}", iWhichTrendElement);

            // g_sTrendElementKey_0 : STRING := 'Visualization/TrendControl/Trend'; 
            IVariableDeclarationStatement varTrendElemInstKeyStatement = (IVariableDeclarationStatement)lmbuilder.CreateVariableDeclarationStatement(null, stVarDeclTrendElemInstKey,
                                                                            lmbuilder.CreateSimpleType(TypeClass.String),
                                                                            lmbuilder.CreateLiteralExpression(null, stTrendElementInstanceKey),
                                                                            null);
            // The key string is added before the declaration whose initialiser takes its address,
            // so it comes first in the list.
            sequenceStatement.AddStatement(varTrendElemInstKeyStatement);

            ICompiledType returnType = lmbuilder.CreateSimpleType(TypeClass.Bool);
            List<IAssignmentExpression> parameterList = new List<IAssignmentExpression>();
            parameterList.Add(lmbuilder.CreateAssignmentExpression(null,
                                            lmbuilder.CreateVariableExpression(null, "psKey"),
                                            lmbuilder.CreateOperatorExpression(null, 
                                                                               Operator.ADDRESS, 
                                                                               lmbuilder.CreateVariableExpression(null, stVarDeclTrendElemInstKey))));
            // The buffer size is widened to long for the literal; the callee parameter is a UDINT
            // named udiBufferSize.
            parameterList.Add(lmbuilder.CreateAssignmentExpression(null,
                                            lmbuilder.CreateVariableExpression(null, "udiBufferSize"),
                                            lmbuilder.CreateLiteralExpression(null, (long)uiBufferSize)));
            

            // g_xDummy1 := GlobalInstances.g_TrendBufferSizeManager.AddBufferSize(psKey => g_sTrendElementKey_0, udiBufferSize => 100);
            ICallExpression2 callAddBufferSize = lmbuilder.CreateCallExpression(null,
                                            lmbuilder.CreateCompoAccessExpression(null,
                                                lmbuilder.CreateCompoAccessExpression(null,
                                                    lmbuilder.CreateVariableExpression(null, "GlobalInstances"),
                                                    lmbuilder.CreateVariableExpression(null, "g_TrendBufferSizeManager")),
                                                lmbuilder.CreateVariableExpression(null, "AddBufferSize")),
                                            null,
                                            null,
                                            parameterList,
                                            new List<IAssignmentExpression>());
            // some dummy function call result needs to be assigned (data has been firstly set via var=> input statements)
            IVariableDeclarationStatement dummyDeclarationStatement = (IVariableDeclarationStatement)lmbuilder.CreateVariableDeclarationStatement(null, String.Format("g_xDummy{0}", iWhichTrendElement), returnType, callAddBufferSize, null);

            // The call is only ever run as the initialiser of this BOOL, so the declaration is
            // what registers the buffer size.
            sequenceStatement.AddStatement(dummyDeclarationStatement);
        }
        #endregion

        #region IMetaObject Members

        public IMetaObject MetaObject
        {
            get { return _metaObject; }
            set { _metaObject = value; }
        }

        public Guid Namespace
        {
            get { return Guid.Empty; }
        }

        /// <summary>
        /// Any name is accepted.
        /// </summary>
        public bool CheckName(string stName)
        {
            return true;    // no rename for domain objects
        }

        public bool CanRename
        {
            get { return false; }
        }

        public void HandleRenamed()
        {
            // nothing to do here
        }

        #endregion

        #region ITextDocumentObject Members

        public string GetPositionText(long nPosition)
        {
            return string.Empty;
        }

        public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
        {
            return string.Empty;
        }

        #endregion


        #region IEmbeddedObjectsProvider Members

        /// <summary>
        /// The object has no embedded objects and supplies no unique ID generator.
        /// </summary>
        public IEmbeddedObject[] EmbeddedObjects
        {
            get { return null; }
        }

        #endregion

        #region IUniqueIdGeneratorProvider Members

        public IUniqueIdGenerator UniqueIdGenerator
        {
            get { return null; }
        }


        #endregion

        #region IGenericObject2 Members

        /// <summary>
        /// Only an application may be the parent; the lookups in this class look upward for the
        /// owning application.
        /// </summary>
        public bool AcceptsParentObject(IObject parentObject)
        {
            return (parentObject is IApplicationObject);
        }

        /// <summary>
        /// No child objects of any type are allowed.
        /// </summary>
        public bool AcceptsChildObject(Type childObjectType)
        {
            return false;
        }

        public int CheckRelationships(IObject parentObject, IObject[] childObjects)
        {
            return 0;
        }

        #endregion

        #region ILanguageModelProvider Members

        public ILanguageModel GetStructuredLanguageModel(ILanguageModelBuilder builder)
        {
            ILanguageModelBuilder3 lmbuilder = (ILanguageModelBuilder3)builder;
            // Outside PutLanguageModel, the fields may be stale or unset, so no model is produced.
            if (!_bInBeforeCompile)
            {
                return null;
            }

            Guid deviceGuid, applicationGuid;
            GetParentGuids(out deviceGuid, out applicationGuid);

            // The parent GUIDs tie the model to the application or PLC logic that owns this
            // object.
            ILanguageModel lm = lmbuilder.CreateLanguageModel(applicationGuid, deviceGuid, _metaObject.ObjectGuid, String.Empty);

            // The list is keyed by this object's GUID, so each trend recording object gives one
            // fixed-name list.
            ILMGlobVarlist varList = lmbuilder.CreateGlobVarlist("__GVL__TrendRecording", _metaObject.ObjectGuid);

            ISequenceStatement sequenceStatement = lmbuilder.CreateSequenceStatement(null);

            // one global variable has to contain the global initializaiton function call
            ICompiledType returnType = lmbuilder.CreateSimpleType(TypeClass.UDInt);
            List<IAssignmentExpression> parameterList = new List<IAssignmentExpression>();
            parameterList.Add(lmbuilder.CreateAssignmentExpression(null, 
                                        lmbuilder.CreateVariableExpression(null, "udiCountMillis"),
                                        lmbuilder.CreateLiteralExpression(null, (long)_uiCycleTimeMillis)));
            // Generated as g_udiCycleTime : UDINT :=
            // TrendFctInitializeTrendRecordingManager(udiCountMillis := <cycle time>), so the
            // manager is initialised as part of global variable initialisation.
            ICallExpression2 callInitializeTrendRecordingManager = lmbuilder.CreateCallExpression(null, 
                                            lmbuilder.CreateVariableExpression(null, "TrendFctInitializeTrendRecordingManager"),
                                            null,
                                            null,
                                            parameterList,
                                            new List<IAssignmentExpression>());
            // This declaration is added first, before any buffer size registrations.
            IVariableDeclarationStatement varDeclCycleTimeStatement = (IVariableDeclarationStatement)lmbuilder.CreateVariableDeclarationStatement(null, "g_udiCycleTime", returnType, callInitializeTrendRecordingManager, null);

            sequenceStatement.AddStatement(varDeclCycleTimeStatement);

            if (_trendElements != null)
            {
                for (int iWhichTrendElement = 0; iWhichTrendElement < _trendElements.Length; iWhichTrendElement++)
                {
                    // Elements sized 0, whether by truncation or by default, get no declarations,
                    // which leaves gaps in the index suffixes.
                    if (_trendElements[iWhichTrendElement].BufferSize != 0)
                    {
                        AddBufferSize(lmbuilder, sequenceStatement, _trendElements[iWhichTrendElement].Key, _trendElements[iWhichTrendElement].BufferSize, iWhichTrendElement);
                    }
                }
            }


            // Wraps everything built so far in a VAR_GLOBAL block; the sequence variable is then
            // reused for the list's outer interface.
            IVariableDeclarationListStatement varListGlobInit = lmbuilder.CreateVariableDeclarationListStatement(null, VarFlag.VAR_GLOBAL, sequenceStatement);

            sequenceStatement = lmbuilder.CreateSequenceStatement(null);

            ILanguageModelBuilder3 lmbuilder3 = lmbuilder as ILanguageModelBuilder3;

            // Do not set to high, has to be one of the first global variables to be initialized
            sequenceStatement.AddStatement(lmbuilder3.CreatePragmaAttributeStatement(null, 
                                                                                     CompileAttributes.ATTRIBUTE_GLOBAL_INIT_SLOT, 
                                                                                     "40000"));
            // The signature flag value is passed as its decimal text.
            sequenceStatement.AddStatement(lmbuilder3.CreatePragmaAttributeStatement(null, 
                                                                                     CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG, 
                                                                                     String.Format("{0}", 1073741824L)));

            // Two error cases: the call was found but its task interval gave 0 ms, or it was not
            // found in any task at all.
            if (_bPouFound)
            {
                // the task pou calls "Visualization/GlobalInstances.g_TrendRecordingManager.CyclicCall();"
                // then _uiCyclicCallMillis needs to be a valid integer
                if (_uiCycleTimeMillis == 0)
                {
                    string stError = String.Format(Strings.TrendRecordingPouTaskInvalidCycleTime_Error, POU_TO_CALL);
                    string stErrorPragma = String.Format(ERROR_PRAGMA, stError);
                    sequenceStatement.AddStatement(lmbuilder3.CreatePragmaStatement2(null, stErrorPragma));
                }
            }
            else
            {
                // Reached also when the application has zero or several task configurations, since
                // the search then never runs.
                string stError = String.Format(Strings.TrendRecordingPouNotFound_Error, POU_TO_CALL);
                string stErrorPragma = String.Format(ERROR_PRAGMA, stError);
                sequenceStatement.AddStatement(lmbuilder3.CreatePragmaStatement2(null, stErrorPragma));
            }

            sequenceStatement.AddStatement(varListGlobInit);

            // The interface sequence is the entire content of the global variable list.
            varList.Interface = sequenceStatement;

            lm.AddGlobalVariableList(varList);

            return lm;
        }

        /// <summary>
        /// No textual model is provided; only the structured model above is used.
        /// </summary>
        public string GetLanguageModel()
        {
            return string.Empty;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Sends a local file to the device under the given name, polling progress every 10 ms
        /// while pumping UI messages, and deletes the local file afterwards.
        /// </summary>
        private void DownloadTrendStorageFile(string stLocalFilePath, string stTrendStorageFileName, IProgressCallback cb)
        {
            FileStream fsFile = null;
            IFileDownload2 fileDownload = null;
            IAsyncResult asyncResult = null;
            DownloadProgress downloadProgress = default(DownloadProgress);

            try
            {
                // The file must already exist, because FileMode.Open does not create it.
                fsFile = System.IO.File.Open(stLocalFilePath, FileMode.Open);

                long lDownloadBytes = 0;
                long lTotalBytes = -1;
                long lLastBytes = 0;

                fileDownload = _onlineDevice.CreateFileDownload(fsFile, stTrendStorageFileName) as IFileDownload2;

                // The start is asynchronous; the loop below waits for completion on this thread.
                asyncResult = fileDownload.BeginDownload(true, null, null);

                // A failure inside the loop is reported through the message service and not
                // rethrown, so the caller cannot tell that the transfer failed.
                while (!asyncResult.IsCompleted)
                {
                    fileDownload.GetProgress(asyncResult, out downloadProgress, out lDownloadBytes, out lTotalBytes);

                    switch (downloadProgress)
                    {
                        case DownloadProgress.ReadingFileInfo:
                            if (cb != null)
                            {
                                cb.TaskProgress(Strings.ReadingFileInfo, 0);
                            }
                            break;
                        case DownloadProgress.Initializing:
                            if (cb != null)
                            {
                                cb.TaskProgress(String.Format(Strings.DownloadTrendStorageInitialize, stTrendStorageFileName), 0);
                            }
                            break;
                        case DownloadProgress.Downloading:
                            if (cb != null)
                            {
                                // Progress is reported as the number of bytes since the last poll;
                                // e.g. totals of 4096 and then 10240 report 4096 and then 6144.
                                cb.TaskProgress(String.Format(Strings.DownloadTrendStorageDownload, stTrendStorageFileName), (int)(lDownloadBytes - lLastBytes));
                            }
                            lLastBytes = lDownloadBytes;
                            break;
                        case DownloadProgress.Finished:
                            if (cb != null)
                            {
                                cb.TaskProgress(String.Format(Strings.DownloadTrendStorageFinish, stTrendStorageFileName), 0);
                            }
                            break;
                    }

                    // Pumping Windows messages keeps the UI responsive while the calling thread
                    // waits.
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(10);
                }
            }
            catch (Exception ex)
            {
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
            finally
            {
                if (fsFile != null)
                {
                    fsFile.Close();
                }
            }

            // EndDownload and the delete run outside the try block, so exceptions from them reach
            // the caller.
            if (fileDownload != null && asyncResult != null)
            {
                fileDownload.EndDownload(asyncResult);
            }

            // File.Delete does not throw when the file is already gone, so the caller may delete
            // the same path again.
            System.IO.File.Delete(stLocalFilePath);
        }

        /// <summary>
        /// Creates a new, empty trend storage file from the embedded SQLite template, shapes its
        /// tables for this trend, and downloads it, replacing any file of that name on the device.
        /// </summary>
        private void DownloadTrendStorageFile(TrendElement trendElement)
        {
            Assembly _myAssembly = Assembly.GetAssembly(this.GetType());
            Stream _myStream = _myAssembly.GetManifestResourceStream("PELTELOR.ElreVia.VisualObject.Resources.TrendStorage.sqlite");

            // The temp file has the same name as the device file, and the other overload deletes
            // it after the download.
            string filename = String.Format(@"{0}\{1}", Path.GetTempPath(), trendElement.TrendStorageFileName);
            SQLiteConnection sqliteConnection = null;

            try
            {
                using (FileStream fstream = new FileStream(filename, FileMode.Create, FileAccess.Write))
                {
                    int size;
                    byte[] buffer = new byte[4096];
                    // Copies the template in 4 KB chunks until Read returns 0.
                    while ((size = _myStream.Read(buffer, 0, 4096)) != 0)
                    {
                        fstream.Write(buffer, 0, size);
                    }
                }

                // The trend data table gets columns for MaxCountVariables, and the version and
                // root page tables are prepared before the file is sent.
                sqliteConnection = TrendStorageUpdater.OpenConnection(filename);
                TrendStorageUpdater.CreateTblTrendData(sqliteConnection, trendElement.MaxCountVariables);
                TrendStorageUpdater.CreateTblVersion(sqliteConnection);
                TrendStorageUpdater.UpdateTblRootPages(sqliteConnection);
                sqliteConnection = TrendStorageUpdater.CloseConnection(sqliteConnection);

                System.Threading.Thread.Sleep(10);

                // No progress callback is passed here, so this transfer shows no progress.
                DownloadTrendStorageFile(filename, trendElement.TrendStorageFileName, null);
            }
            catch (Exception ex)
            {
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
            finally
            {
                // CloseConnection runs a second time in finally, so the connection is closed even
                // if table creation throws partway.
                if (_myStream != null)
                {
                    _myStream.Close();
                }
                sqliteConnection = TrendStorageUpdater.CloseConnection(sqliteConnection);
            }
        }

        /// <summary>
        /// Reads the storage metadata file from the device into memory and parses it as two decimal
        /// numbers separated by ';': the storage version and the trend data table's column count.
        /// </summary>
        private void UploadTrendStorageMetaDataFile(string stMetaDataFilename, out int iTrendStorageVersion, out int iCountColumnsTblTrendData)
        {
            iTrendStorageVersion = 0;
            iCountColumnsTblTrendData = 0;

            MemoryStream strmFile = new MemoryStream();

            // Data is uploaded into a MemoryStream, so nothing is written to disk.
            IFileUpload2 upload = (IFileUpload2)_onlineDevice.CreateFileUpload(strmFile, stMetaDataFilename);
            IAsyncResult ar = upload.BeginUpload(true, null, null);
            try
            {
                // Waits for completion, polling every 100 ms and pumping UI messages.
                while (!ar.IsCompleted) 
                {
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(100);
                }
            }
            finally
            {
                if (upload != null) 
                {
                    upload.EndUpload(ar);
                }
            }

            // The stream is rewound, because the upload leaves its position at the end.
            strmFile.Seek(0, System.IO.SeekOrigin.Begin);
            byte[] b = new byte[strmFile.Length];
            strmFile.Read(b, 0, (int)strmFile.Length);

            bool bIsFirstNumber = true;
            bool bIsSecondNumber = true;
            // Parses ASCII digits; e.g. the bytes "2;12" give version 2 and 12 columns, and an
            // empty file leaves both at 0.
            for (int i = 0; i < b.Length; i++)
            {
                if (0x3B == b[i]) // char ';' with ASCII code 59
                {
                    bIsFirstNumber = false;
                    bIsSecondNumber = true;
                }
                else
                {
                    if (bIsFirstNumber)
                    {
                        // Each digit shifts the running value one decimal place; '1' then '2'
                        // gives 1 × 10 + 2 = 12.
                        iTrendStorageVersion = iTrendStorageVersion * 10 + (b[i] - 0x30);
                    }
                    else
                    {
                        if (bIsSecondNumber)
                        {
                            iCountColumnsTblTrendData = iCountColumnsTblTrendData * 10 + (b[i] - 0x30);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies a file from the device into the temp folder under the same name and returns that
        /// local path, reporting progress through cb.
        /// </summary>
        private string UploadTrendStorageFile(string stFilenameOnPlc, IProgressCallback cb)
        {
            string stFilenameOnPC = String.Format(@"{0}\{1}", Path.GetTempPath(), stFilenameOnPlc);
            FileStream strmFile = new FileStream(stFilenameOnPC, FileMode.Create);
            UploadProgress enumProgress = default(UploadProgress);
            long lReadBytes = 0, lTotalBytes = -1, lLastBytes = 0;

            IFileUpload2 upload = _onlineDevice.CreateFileUpload(strmFile, stFilenameOnPlc) as IFileUpload2;
            // The host path is set only when the upload object also supports IFileUpload3.
            IFileUpload3 upload3 = upload as IFileUpload3;
            if (upload3 != null)
            {
                upload3.SetHostPath(stFilenameOnPC);
            }

            IAsyncResult ar = upload.BeginUpload(true, null, null);
            bool bCheckTotalBytePosition = true;
            try 
            {
                // cb is used without a null check, so callers must pass one. The task starts with
                // a total of 1 because the size is not known until uploading begins.
                cb.NextTask(stFilenameOnPlc, 1, string.Empty);
                while (!ar.IsCompleted) 
                {
                    upload.GetProgress(ar, out enumProgress, out lReadBytes, out lTotalBytes);
                    switch (enumProgress) 
                    {
                        case UploadProgress.ReadingFileInfo:
                            // restart file task
                            // Status: reading <filename>
                            cb.TaskProgress(Strings.ReadingFileInfo, 0);
                            break;
                        case UploadProgress.Initializing:
                            // Status: Initializing <filename>
                            cb.TaskProgress(String.Format(Strings.UploadTrendStorageInitialize, stFilenameOnPlc), 0);
                            break;
                        case UploadProgress.Uploading:
                            // On the first Uploading report, the task is restarted with the real
                            // byte total; later reports send only the byte deltas.
                            if (bCheckTotalBytePosition) 
                            {
                                cb.NextTask(stFilenameOnPlc, (int)lTotalBytes, " bytes");
                                bCheckTotalBytePosition = false;
                            }
                            // Status: Uploading <filename1>
                            // Forward: <loaded bytes> bytes
                            cb.TaskProgress(String.Format(Strings.UploadTrendStorageUpload, stFilenameOnPlc), (int)(lReadBytes - lLastBytes));
                            lLastBytes = lReadBytes;
                            break;
                        case UploadProgress.Finished:
                            // Status: <filename> finished
                            cb.TaskProgress(String.Format(Strings.UploadTrendStorageFinish, stFilenameOnPlc), 0);
                            break;
                    }
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(10);
                }
            }
            catch (Exception doNotFileNotFoundExcp)
            {
                ar = null;
                throw doNotFileNotFoundExcp;
            }
            finally
            {
                if (strmFile != null)
                {
                    strmFile.Close();
                }
            }

            // Runs only after the loop completes without an exception, since any exception is
            // rethrown before this line.
            upload.EndUpload(ar);

            return stFilenameOnPC;
        }

        /// <summary>
        /// Handles the device's directory listing: it collects the trend storage file names
        /// present, then creates, extends or leaves alone each trend's storage file, and finally
        /// releases the shared service.
        /// </summary>
        private void GetDirectoryEntriesCB(IAsyncResult asyncResult)
        {
            // The service comes back through AsyncState, as passed in CheckTrendStorageFileExist.
            IDirectoryFunctionService service = asyncResult.AsyncState as IDirectoryFunctionService;
            IProgressCallback cb = null;
            try
            {
                IDirInfo[] dirInfos = service.EndGetDirectoryInfo(asyncResult);

                Dictionary<string, object> trendStorageFilenames = new Dictionary<string, object>();

                if (dirInfos != null)
                {
                    for (int i = 0; i < dirInfos.Length; i++)
                    {
                        try
                        {
                            if (dirInfos[i].Name != null)
                            {
                                if (dirInfos[i].Name.EndsWith(".sqlite") || dirInfos[i].Name.EndsWith(".sqlite.metadata"))
                                {
                                    // Only the names matter; the dictionary works as a set, and a
                                    // repeated name throws ArgumentException, which is swallowed
                                    // below so duplicates are ignored.
                                    trendStorageFilenames.Add(dirInfos[i].Name, null);
                                }
                            }
                        }
                        catch (ArgumentException) { }
                    }
                }

                // verify and download/update trend storage files
                if (_trendElements != null)
                {
                    // A lengthy operation is started only when there are trend elements, and it is
                    // finished in finally.
                    cb = SystemInstances.Engine.StartLengthyOperation();

                    for (int i = 0; i < _trendElements.Length; i++)
                    {
                        // Elements without a storage file name are skipped entirely.
                        if (!String.IsNullOrEmpty(_trendElements[i].TrendStorageFileName))
                        {
                            bool bDownloadTrendStorageFile = false;
                            bool bReplaceTrendStorageFile = false;
                            string filenameOnPC = null;

                            object oDummy = null;

                            // is trend storage file on target existing?
                            if (trendStorageFilenames.TryGetValue(_trendElements[i].TrendStorageFileName, out oDummy))
                            {
                                // If the storage file exists but its metadata file does not, both
                                // flags stay false and the device file is left untouched.
                                if (trendStorageFilenames.TryGetValue(_trendElements[i].TrendStorageMetaDataFileName, out oDummy))
                                {
                                    // This is the storage version the code expects; a different
                                    // value read from the device leads to a fresh download.
                                    int iTrendStorageVersionOnPC = 2;
                                    int trendStorageVersionOnPlc = 0;
                                    int columnCountTrendDataTableOnPlc = 0;
                                    UploadTrendStorageMetaDataFile(_trendElements[i].TrendStorageMetaDataFileName, out trendStorageVersionOnPlc, out columnCountTrendDataTableOnPlc);

                                    if (iTrendStorageVersionOnPC == trendStorageVersionOnPlc)
                                    {
                                        // The +1 allows for the id column, e.g. with
                                        // MaxCountVariables 10 a table of 8 columns is rebuilt,
                                        // while one of 11 or more is kept.
                                        if (columnCountTrendDataTableOnPlc < (_trendElements[i].MaxCountVariables + 1))
                                        {
                                            // upload file, append missing columns
                                            filenameOnPC = UploadTrendStorageFile(_trendElements[i].TrendStorageFileName, cb);

                                            SQLiteConnection sqliteConnection = null;
                                            try
                                            {
                                                sqliteConnection = TrendStorageUpdater.OpenConnection(filenameOnPC);
                                                // Copies the data aside, drops the old table,
                                                // recreates it with the wider layout, and copies the
                                                // rows back; e.g. 8 columns pass 7 data columns to
                                                // InsertIntoTblTrendData.
                                                TrendStorageUpdater.ExecuteCommand(sqliteConnection, "CREATE TABLE TblTrendDataCopy AS SELECT * FROM TblTrendData");
                                                TrendStorageUpdater.ExecuteCommand(sqliteConnection, "DROP TABLE TblTrendData");
                                                TrendStorageUpdater.CreateTblTrendData(sqliteConnection, _trendElements[i].MaxCountVariables);
                                                TrendStorageUpdater.InsertIntoTblTrendData(sqliteConnection, (columnCountTrendDataTableOnPlc - 1)); // -1 column id
                                                TrendStorageUpdater.ExecuteCommand(sqliteConnection, "DROP TABLE TblTrendDataCopy");
                                                TrendStorageUpdater.UpdateTblRootPages(sqliteConnection);
                                                sqliteConnection = TrendStorageUpdater.CloseConnection(sqliteConnection);

                                                // Set only when the rebuild completed, so a failed
                                                // rebuild sends nothing back to the device.
                                                bReplaceTrendStorageFile = true;
                                            }
                                            catch (Exception ex)
                                            {
                                                SystemInstances.Engine.MessageService.Error(ex.Message);
                                            }
                                            finally
                                            {
                                                sqliteConnection = TrendStorageUpdater.CloseConnection(sqliteConnection);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // storage version is not compatible => overwrite existing file with new one, data will be lost
                                        bDownloadTrendStorageFile = true;
                                    }
                                }
                            }
                            else
                            {
                                // trend storage file is not existing
                                // download file => overwrite existing file with new one, data will be lost
                                bDownloadTrendStorageFile = true;
                            }

                            // A fresh template discards any data on the device, while a
                            // replacement sends back the rebuilt file that still holds the old
                            // rows.
                            if (bDownloadTrendStorageFile)
                            {
                                DownloadTrendStorageFile(_trendElements[i]);
                            }
                            else if (bReplaceTrendStorageFile)
                            {
                                // The overload already deletes the local file, so this second
                                // delete does nothing unless that overload threw first.
                                DownloadTrendStorageFile(filenameOnPC, _trendElements[i].TrendStorageFileName, cb);
                                File.Delete(filenameOnPC);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
            finally
            {
                // Releases the shared connection made in OnDuringDownload, whether the checks
                // succeeded or failed.
                _onlineDevice.SharedDisconnect(service);
                if (cb != null)
                {
                    cb.Finish();
                }
            }
        }

        /// <summary>
        /// Starts an asynchronous listing of the device directory given by an empty path, with
        /// GetDirectoryEntriesCB as the handler and the service passed as state.
        /// </summary>
        private void CheckTrendStorageFileExist(IDirectoryFunctionService directoryFunctionService)
        {
            string dir = String.Empty;
            IAsyncResult ares = directoryFunctionService.BeginGetDirectoryInfos(new AsyncCallback(GetDirectoryEntriesCB), directoryFunctionService, dir, true);
            // When the call reports synchronous completion, the result is handled directly on this
            // thread.
            if (ares.CompletedSynchronously)
                GetDirectoryEntriesCB(ares);
        }

        /// <summary>
        /// Called during download; it collects the current trend elements and, if there are any,
        /// starts the storage file check on the owning device.
        /// </summary>
        internal void OnDuringDownload(int nProjectHandle, OnlineEventArgs e)
        {
            // Replaces _trendElements with unsized elements; this does not affect generated code,
            // because PutLanguageModel rebuilds the array before each model is produced.
            List<TrendElement> list = CollectTrendElements();
            _trendElements = list.ToArray();

            // ToArray never returns null, so in practice only an empty list skips the device work.
            if (_trendElements != null && 0 < _trendElements.Length)
            {
                SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, e.GuidObject);

                // The device is the one owning the object named in the event, and its online
                // device must support IOnlineDevice3.
                IMetaObjectStub deviceStub = TrendRecordingObjectFactory.ObjectManagerUtilities.FindOwningObject(nProjectHandle, e.GuidObject, typeof(IDeviceObject));
                _onlineDevice = SystemInstances.OnlineMgr.GetOnlineDevice(deviceStub.ObjectGuid) as IOnlineDevice3;
                IDirectoryFunctionService directoryFunctionService = _onlineDevice.CreateDirFunctionService();

                try
                {
                    // connect local service object to device service object (needed for sending counted commands)
                    _onlineDevice.SharedConnect(directoryFunctionService);

                    // Once the asynchronous call has started, the callback owns the shared
                    // connection and disconnects it; only a failure before that point disconnects
                    // here.
                    try
                    {
                        CheckTrendStorageFileExist(directoryFunctionService);
                    }
                    catch
                    {
                        // Disconnects and then rethrows to the outer handler, which reports the
                        // message.
                        _onlineDevice.SharedDisconnect(directoryFunctionService);
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    SystemInstances.Engine.MessageService.Error(ex.Message);
                }
            }
        }
        #endregion
        /// <summary>
        /// Orders trend elements by a culture-sensitive comparison of Key, which fixes the index
        /// each element gets in the generated variable names.
        /// </summary>
        private class TrendElementComparer : IComparer<TrendElement>
        {
            public int Compare(TrendElement x, TrendElement y)
            {
                return x.Key.CompareTo(y.Key);
            }
        }
    }
}
