#region Using directives

using System;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.VisuInterfaceExtensions.Trace;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.ConvertedIECCode;

#endregion

namespace PELTELOR.ElreVia.VisuElementImplementationExtensions.Trace.Obsolete
{
    ///<summary>
    /// Handles the variables for the trace display: Timestamps, variables, ...
    /// Handles the require of the IVisuOnlineVariable's and gives quick access
    /// to these variables for online monitoring.
    /// </summary>
    internal sealed class TraceMonitoringVariables
    {
        private IVisuOnlineVariable  m_timestamps;
        private IVisuOnlineVariable[] m_variables;
        private IVisuOnlineVariable m_counter;
        private IVisuOnlineVariable m_triggerTimestamp;

        /// <summary>
        /// Register all variables for the sample monitoring in the trace component.
        /// The definition of variables has changed for version 3.4.1: 
        /// Series of trace variables use their own variable list in the record field.
        /// </summary>
        /// <param name="pVisElement">The visual elem</param>
        /// <param name="initParams">The initialize parameters for the complex element call</param>
        /// <param name="traceComplexElementCallDelegate">The delegate used to determine the variable types</param>
        /// <param name="tr">The trace record</param>
        /// <param name="stTrace">The name of the trace</param>
        /// <param name="globalContext">The global context</param>
        internal void RegisterVariables(IVisualElementIEC pVisElement, 
            IComplexElementCallInitializeParameters initParams,
            ITraceComplexElementCallDelegate traceComplexElementCallDelegate,
            ITraceRecord tr,                            
            string stTrace,             
            IGlobalContext globalContext)
        {                

            // Name of the record's trace manager instance. For example, trace "Trace1" and record
            // "Rec" give "Trace1_Rec_Visu.TraceManager". All expressions registered below are
            // members of it.
            string stTraceRecord = string.Format("{0}_{1}_Visu.TraceManager", stTrace, tr.stRecordName);
            int iVarCount = tr.VariableList.Count;
            int iBufferSize = (int)tr.uiBufferEntries;

            // One slot per record variable, indexed like VariableList. Slots of variables whose
            // type cannot be resolved stay null.
            m_variables = new IVisuOnlineVariable[iVarCount];
            string stExpression = null;
            IVisuOnlineManager visuOnlineManager = (IVisuOnlineManager)initParams.VisuOnlineManager;
            
            //Register timestampvariable
            stExpression = string.Format("{0}.m_arrTraceBufferTimeStamps", stTraceRecord);
            m_timestamps = visuOnlineManager.RegisterVariable(pVisElement, stExpression, globalContext);

            //Register variables
            for (int i = 0; i < iVarCount; i++)
            {
                string stVarName = tr.VariableList[i].stVariableName;
                string stDrawVarType = traceComplexElementCallDelegate.GetVariableType(initParams, tr, stVarName);

                if (stDrawVarType == null)
                {
                    string stError = string.Format(StringsVisuElementImplementationExtensions.TraceVariableNotFound, stVarName);
                    initParams.VisuMessageManager.AddError(stError, initParams.SourcePosition);
                    continue;
                }

                // For i = 2, buffer size 100 and type REAL this gives
                // "__CAST(Trace1_Rec_Visu.TraceManager.m_pArrTraceVar_2, POINTER TO ARRAY[0..100]
                // OF REAL)^". The pointer is dereferenced so the whole buffer is read as one
                // array.
                stExpression = string.Format("__CAST({0}.m_pArrTraceVar_{1}, POINTER TO ARRAY[0..{2}] OF {3})^", 
                                            stTraceRecord,  //System instance
                                            i, //variable index
                                            iBufferSize, //index range
                                            stDrawVarType);
                m_variables[i] = visuOnlineManager.RegisterVariable(pVisElement, stExpression, globalContext);
            }

            // From 3.4.1 on, the counter is a field of the record. Older versions read it through
            // the first trace variable's instance.
            if (CompilerVersions.GE_V341)
            {
                stExpression = string.Format("{0}.m_nCounter", stTraceRecord);
            }
            else
            {
                stExpression = string.Format("{0}.m_arrTraceVars[0].instTrace.COUNTER", stTraceRecord);
            }
            m_counter = visuOnlineManager.RegisterVariable(pVisElement, stExpression, globalContext);

            // Same version split as the counter, applied to the trigger time stamp.
            if (CompilerVersions.GE_V341)
            {
                stExpression = string.Format("{0}.m_udiTriggerTimeStamp", stTraceRecord);
            }
            else{
                stExpression = string.Format("{0}.m_arrTraceVars[0].instTrace.TRIGGERTIMESTAMP", stTraceRecord);
            }
            m_triggerTimestamp = visuOnlineManager.RegisterVariable(pVisElement, stExpression, globalContext);
        }
       
        /// <summary>
        /// Is the counter (State) good?
        /// </summary>
        internal bool IsCounterGood(IGlobalContext globalContext)
        {
            return m_counter.IsGood(globalContext);
        }

        /// <summary>
        /// Get the counter variables state
        /// </summary>
        internal Core.Online.VarRefState GetCounterState(IGlobalContext globalContext)
        { 
            return m_counter.GetState(globalContext);
        }

        /// <summary>
        /// Get the integer value of the counter.
        /// </summary>
        internal int GetCounterValue(IGlobalContext globalContext)
        {
            // The double is truncated toward zero.
            return (int)m_counter.GetValueAsDouble(globalContext);
        }

        /// <summary>
        /// Is the time stamp array good (State)?
        /// </summary>
        internal bool IsTimestampGood(IGlobalContext globalContext)
        {
            return m_timestamps.IsGood(globalContext);
        }

        /// <summary>
        /// Get the time stamp at the index
        /// </summary>
        internal float GetTimestampValue(int iIndex, IGlobalContext globalContext)
        {
            object[] arrVars = (object[])m_timestamps.GetValue(globalContext);
            // iIndex is not checked and must lie within the registered timestamp array.
            return Convert.ToSingle(arrVars[iIndex]);
        }

        /// <summary>
        /// Is the variable with the index i good (connected)?
        /// </summary>
        internal bool IsVariableGood(int i, IGlobalContext globalContext)
        {
            return m_variables[i] != null && m_variables[i].IsGood(globalContext);
        }

        /// <summary>
        /// Get the variable value at the index position and of the variable index position.
        /// </summary>
        internal float GetVariableValue(int i, int iIndex, IGlobalContext globalContext)
        {
            object[] arrVars = (object[])m_variables[i].GetValue(globalContext);
            // i selects the variable slot and iIndex the sample within its buffer; neither is
            // checked.
            return Convert.ToSingle(arrVars[iIndex]);
        }


        /// <summary>
        /// Is the TriggerTimestamp variable good (State)?
        /// </summary>
        internal bool IsTriggerTimestampGood(IGlobalContext globalContext)
        {
            return m_triggerTimestamp.IsGood(globalContext);
        }

        /// <summary>
        /// Get the current value of the TriggerTimestamp variable
        /// </summary>
        internal long GetTriggerTimestampValue(IGlobalContext globalContext)
        {
            // The double value is truncated to a long.
            return (long)m_triggerTimestamp.GetValueAsDouble(globalContext);
        }

        /// <summary>
        /// Find the position of the timestamp in the array
        /// </summary>
        /// <param name="lTimestampToFind">The timestamp to find in the timestamp array</param>
        /// <param name="bOk">Returns true if the timestamp was found.</param>
        /// <returns>The index of the timestamp.</returns>
        internal long FindTimestampPosition(long lTimestampToFind, out bool bOk, IGlobalContext globalContext)
        {
            long  lResultIndex = 0;
            // The start value 100000 limits matches: a timestamp only wins if it differs by less
            // than 100000. If none does, index 0 is returned.
            long  lDiff = 100000;
            long  lBestDiff = 100000;

            bOk = false;

            if(this.m_timestamps.IsGood(globalContext))
            {
                object[] arrTimestamps = (object[])m_timestamps.GetValue(globalContext);

                //Get array length
                int iArrayLen = arrTimestamps.Length;

                // bOk is true whenever the array is readable, even if it is empty or no timestamp
                // is close enough.
                bOk = true;
                
                //Search best matching timestamp position
                for(int i = 0; i < iArrayLen; i++)
                {
                    long lTimestamp = Convert.ToInt64(arrTimestamps[i]);
                    lDiff = Math.Abs(lTimestamp - lTimestampToFind);
                    // The strict comparison keeps the first of equally close entries. E.g.
                    // searching 1050 in {1000, 1040, 1060} gives diffs 50, 10, 10 and returns
                    // index 1.
                    if(lDiff < lBestDiff)
                    {
                        lResultIndex = i;
                        lBestDiff = lDiff; 
                    }
                }
            }

            return lResultIndex;
        }

        /// <summary>
        /// Get the variable value at the variable index position and at the timestamp position
        /// </summary>
        /// <param name="iVariableIndex">The variable index in the trace</param>
        /// <param name="iTimestampPos">The timestamp index in the trace</param>
        /// <param name="bOk">Return true if the value was successfully be obtained</param>
        /// <returns>The variable value as string.</returns>
        internal string GetVariableValue(int iVariableIndex, int iTimestampPos, out bool bOk, IGlobalContext globalContext)
        {
            string strOutValue = string.Empty;
            bOk = false;

            // An out-of-range timestamp position gives bOk false and an empty string instead of
            // throwing.
            if(iVariableIndex < this.m_variables.Length && this.m_variables[iVariableIndex] != null && this.m_variables[iVariableIndex].IsGood(globalContext))
            {
                object[] arrVars = (object[])m_variables[iVariableIndex].GetValue(globalContext);
                if (iTimestampPos < arrVars.Length)
                {
                    strOutValue = Convert.ToString(arrVars[iTimestampPos]);
                    bOk = true;
                }
            }

            return strOutValue;
        }
    }
}
