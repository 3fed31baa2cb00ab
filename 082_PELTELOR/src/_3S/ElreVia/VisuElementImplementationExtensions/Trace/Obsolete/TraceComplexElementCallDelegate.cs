/*
 * Finds the trace object set in a visual element's "Trace" member and gives trace element calls
 * that object, its record, a plot library and variable type names. DetermineValues runs once per
 * instance. It caches the trace object, the trace name and a draw space name, and reports
 * configuration errors to the visu message manager. GetTraceObject and GetTrace both call it, so
 * whichever runs first fixes the cached values. GetTraceRecord reads the cached draw space name
 * for objects without ITraceObject6, so it must come after one of them. GetPlotLib and
 * GetVariableType read no cached state.
 */
using System;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.ConvertedIECCode;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.VisuElementImplementationExtensions.Trace.Implementation.ElementCalls;
using PELTELOR.ElreVia.VisuElementImplementationExtensions.PluginAccess;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.TraceObject;

namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.Trace.Obsolete
{
    [TypeGuid("{33A9F00F-4C4B-40f8-A4D1-8F3BEBD53D88}")]
    sealed class TraceComplexElementCallDelegate : VisuInterfaceExtensions.Trace.ITraceComplexElementCallDelegate
    {
        /// <summary>
        /// Set at the end of the first DetermineValues call whether the lookup succeeded or not. A
        /// failed lookup is therefore never retried, its error is reported once per instance, and
        /// the getters keep returning null.
        /// </summary>
        private bool _bInitialized;
        private TraceObject.ITraceObject5 _trace;
        private string _stDrawSpace;
        private string _stTrace;

        /**
         * Determine the trace object and the draw space name from the visual element.
         * @param visualElem The visual element from the visualisation interface containig the trace element.
         * @param initParams The initialize parameters of the complex element call.
         */
        void DetermineValues(IVisualElem visualElem, 
                                  IComplexElementCallInitializeParameters initParams)
        {
            if (!_bInitialized)
            {
                IVisualElemMember member = visualElem.GetVisualElemMember("Trace");
                if (member != null && member.Value != null && member.Value is INameGuidObject)
                {
                    INameGuidObject obj = (INameGuidObject)member.Value;
                    _stDrawSpace = obj.Name;
                    // Keeps only the text after the last dot, e.g. "Trace.Rec1" becomes "Rec1".
                    // With no dot, LastIndexOf returns -1, so the whole name is kept. The draw
                    // space is set even if the object lookup below fails.
                    _stDrawSpace = _stDrawSpace.Substring(_stDrawSpace.LastIndexOf('.') + 1);

                    Guid guid = obj.Guid;
                    // An empty GUID gets the same "not existing" error as a GUID with no object in
                    // the project.
                    if (Guid.Empty != guid)
                    {
                        if (SystemInstances.ObjectMgr.ExistsObject(initParams.VisuContainingProjectHandle, guid))
                        {
                            IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(initParams.VisuContainingProjectHandle, guid);
                            if (metaObject.Object is TraceObject.ITraceObject)
                            {
                                _trace = (TraceObject.ITraceObject5)metaObject.Object;
                                // The trace name is read from the object's meta object, not from
                                // the member's name.
                                _stTrace = ((IObject)_trace).MetaObject.Name;
                            }
                            else
                            {
                                initParams.VisuMessageManager.AddError(StringsVisuElementImplementationExtensions.TraceInvalidObjectConfigured_Error, initParams.SourcePosition);
                            }
                        }
                        else
                        {
                            initParams.VisuMessageManager.AddError(StringsVisuElementImplementationExtensions.TraceConfiguredTraceNotExisting_Error, initParams.SourcePosition);
                        }
                    }
                    else
                    {
                        initParams.VisuMessageManager.AddError(StringsVisuElementImplementationExtensions.TraceConfiguredTraceNotExisting_Error, initParams.SourcePosition);
                    }
                }
                else
                {
                    initParams.VisuMessageManager.AddError(StringsVisuElementImplementationExtensions.TraceNoTraceConfigured_Error, initParams.SourcePosition);
                }

                _bInitialized = true;
            }
        }

        /// <summary>
        /// Return a reference to the ITraceObject.
        /// </summary>
        public ITraceObject GetTraceObject(IVisualElem visualElem,
                                  IComplexElementCallInitializeParameters initParams)
        {
            // Only the first call's visualElem and initParams are used; later calls return the
            // cached trace object.
            this.DetermineValues(visualElem, initParams);
            return _trace;
        }

        /// <summary>
        /// Return the trace string.
        /// </summary>
        public string GetTrace(IVisualElem visualElem,
                                  IComplexElementCallInitializeParameters initParams)
        {
            this.DetermineValues(visualElem, initParams);
            return _stTrace;
        }

        /// <summary>
        /// Return a reference to the TraceRecord with the correct draw space string.
        /// </summary>
        public ITraceRecord GetTraceRecord(ITraceObject5 traceObject)
        {
            ITraceRecord traceRecord = null;

            // ITraceObject6 exposes one record directly, so the draw space name is not needed for
            // it.
            if (traceObject is ITraceObject6)
            {
                traceRecord = ((ITraceObject6)traceObject).Record;
            }
            else
            {
                ITraceRecordList recordList = traceObject.RecordList;
                // The loop does not stop at a match, so if record names repeat, the last match
                // wins. If nothing matches, or the draw space was never set, the result is null.
                for (int i = 0; i < recordList.Count; i++)
                {
                    string stRecordname = recordList[i].stRecordName;
                    if (stRecordname.Equals(_stDrawSpace))
                    {
                        //Found correct trace record!
                        traceRecord = recordList[i];
                    }
                }
            }

            return traceRecord;
        }

        /// <summary>
        /// Return a reference to the plot lib plugin. Initialize it with the htPlotLib hashtable.
        /// </summary>
        public VisuInterfaceExtensions.Trace.IPlotLib GetPlotLib(ITraceObject traceObject, ITraceRecord traceRecord)
        {
            //Initialize plot lib
            VisuInterfaceExtensions.Trace.IPlotLib p = ComponentManagerAccess.PlotLib;

            var tr4 = traceRecord as ITraceRecord4;
            // ITraceRecord4 records supply their config through GetLegacyPlotLibConfig; other
            // records pass their htPlotLib table to Initialize.
            var plotLibConfig = tr4 != null ? tr4.GetLegacyPlotLibConfig() : traceRecord.htPlotLib;
            p.Initialize(plotLibConfig);
            return p;
        }

        /// <summary>
        /// Return the variable type of a variable
        /// </summary>
        public string GetVariableType(IComplexElementCallInitializeParameters initParams, ITraceRecord traceRecord, string stVariable)
        {
            Guid guidApp = initParams.OnlineApplication; 
            
            IVarRef p = null;
            try
            {
                // Looked up in the online application's GUID, not in the trace record.
                p = SystemInstances.LanguageModelMgr.GetVarReference(guidApp, stVariable);
            }
            catch {	}

            // Any lookup exception, a missing watch expression or a missing type all give null.
            // TraceMonitoringVariables reports null as "variable not found" and skips that
            // variable. Otherwise the type's text goes into its __CAST expression.
            if(p == null || p.WatchExpression == null || p.WatchExpression.Type == null)
            {
                return null;
            }
            return p.WatchExpression.Type.ToString();
        }
    }
}
