using System;
using System.Text;

using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VisualObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete.Trace
{
    /// <summary>
    /// Trend variant of the trace element initialization. It switches off reset, start, stop, save
    /// and load, and supplies the trend-specific identifiers and code snippets to the base class.
    /// </summary>
    [TypeGuidAttribute("{1A771CC4-865F-472E-B17B-77124793682A}")]
    public sealed class TrendElementInitialization
        : TraceElementInitialization
    {
        #region supported functionality
        // ********* supported functionality *********
        /// <summary>
        /// Initialize Reset Trigger functionality supported? 
        /// </summary>
        protected override bool IsResetTriggerSupported { get { return false; } }

        /// <summary>
        /// Initialize Start Trace functionality supported? 
        /// </summary>
        protected override bool IsStartTraceSupported { get { return false; } }

        /// <summary>
        /// Initialize Stop Trace functionality supported? 
        /// </summary>
        protected override bool IsStopTraceSupported { get { return false; } }

        /// <summary>
        /// Initialize SaveTrace functionality supported? 
        /// </summary>
        protected override bool IsSaveTraceSupported { get { return false; } }

        /// <summary>
        /// Initialize LoadTrace functionality supported? 
        /// </summary>
        protected override bool IsLoadTraceSupported { get { return false; } }
        // ********* End of supported functionality *********
        #endregion

        #region visu settings
        // ********* visu settings *********
        /// <summary>
        /// Add additional code Statements to Constructor
        /// </summary>
        protected override void AddAdditionalStatements(CodeWriter w)
        {
            // Each snippet is emitted verbatim, with its number filling the leading {0}. So these
            // three get the labels 11, 12 and 13, which must stay distinct.
            w.AppendWithoutPrefix(@"
                {0}: pElementCallParam^.parValues := generatedCodeCallback.GetVariableValues(
                        liTimeStamp             := pElementCallParam^.liTimeStamp);", 11);
            // Label 12 fetches both the variable list and the packet; the variable count comes
            // back through the output parameter.
            w.AppendWithoutPrefix(@"
                {0}: pElementCallParam^.paItfTraceMgrVariables := generatedCodeCallback.GetVariables(
                        iCountVariables         => pElementCallParam^.iCountVariables);
                    pElementCallParam^.itfTraceMgrPacket := generatedCodeCallback.GetPacket();", 12);
            // Label 13 writes the timestamp range into pElementCallParam, which ReadTrendData
            // later reads as its input range.
            w.AppendWithoutPrefix(@"
                {0}: error := generatedCodeCallback.GetMinMaxTimestamps(
                        liMinTimestamp         => pElementCallParam^.liTimestampFrom,
                        liMaxTimestamp         => pElementCallParam^.liTimestampTo,
                        liAbsPacketStartTime   => pElementCallParam^.liAbsPacketStartTime);", 13);
        }

        ///<summary>
        /// Add additional pragma text {{error ""message"" confirmation}}
        ///</summary>
        protected override void AddAdditionalErrorPragmas(CodeWriter w)
        {
            // Both counts default to 0, so with no packet or no variables the check below never
            // fires.
            int iNumberOfVariables = 0;
            ushort bMaxNumberOfVariables = 0;

            if (_traceMgrPacket != null && _traceMgrPacket.Variables != null)
            {
                iNumberOfVariables = _traceMgrPacket.Variables.Length;
            }
            {
                // If this member is missing, the maximum stays 0, and any packet with at least one
                // variable then triggers the error.
                IVisualElemMember member = _elem.GetVisualElemMember("m_StorageConfiguration.m_uiMaxNumberOfVariables");
                if (member != null && member.Value != null)
                    bMaxNumberOfVariables = Convert.ToUInt16(member.Value);
            }
            if (bMaxNumberOfVariables < iNumberOfVariables)
            {
                w.AppendWithoutPrefix("{{error '{0}' show_compile}}", Strings.TrendTooManyVariables_Error);
            }

        }

        /// <summary>
        /// Name of ElementCallParam structure
        /// </summary>
        protected override string ElementCallParamStructure
        {
            get { return _identifiers.TraceIdentifiers.TrendStructElementCallParam; }
        }

        /// <summary>
        /// creates an interface for this part of code generation
        /// </summary>
        protected override string RequiredIGeneratedCodeCallback
        {
            get { return _identifiers.TraceIdentifiers.IGeneratedCodeCallback3; }
        }

        /// <summary>
        /// Name of Implementation block for plot data interface
        /// </summary>
        protected override string IVisuTracePlotDataImplementation
        {
            get { return "TrendFbPlotData"; }
        }

        /// <summary>
        /// Name of owning property in CallbackInstance that points to the owning trace visualization
        /// </summary>
        protected override string OwningElementInstanceName
        {
            get { return "pTrend"; }
        }

        /// <summary>
        /// Name of owning trace visualization type (visu function block)
        /// </summary>
        protected override string OwningElementTypeName
        {
            get { return _identifiers.TraceIdentifiers.VisuFbElemTrend; }
        }

        /// <summary>
        /// Name of local callback type (in visustruct)
        /// </summary>
        protected override string LocalCallbackTypeName
        {
            get { return _identifiers.TraceIdentifiers.TrendFbTraceGeneratedCodeCallbackLocal; }
        }

        /// <summary>
        /// Name of remote callback type
        /// </summary>
        protected override string RemoteCallbackTypeName
        {
            get { return _identifiers.TraceIdentifiers.TrendFbTraceGeneratedCodeCallbackRemote; }
        }

        /// <summary>
        /// Name of Initialize method in callback type
        /// </summary>
        protected override string CallbackInitializeMethod
        {
            get { return "Initialize2"; }
        }

        /// <summary>
        /// Additional parameters in callback initialize method
        /// </summary>
        protected override string AdditionalnitializeMethodParameters
        {
            get
            {
            	// Always yields a parameter. Any limit type other than the two below, or a missing
            	// or non-string member, passes 0.
            	uint udiMaxRecordCount = 0;
                
                IVisualElemMember member = _elem.GetVisualElemMember("m_StorageConfiguration.m_LimitType");
                
                if(member != null && member.Value != null && member.Value is string)
                {
                	string limitType = (String)member.Value;
                	
                	// Limit type names are matched ignoring case.
                	if("MAXIMUM_RECORD_COUNT".Equals(limitType, StringComparison.InvariantCultureIgnoreCase))
                	{
                		member = _elem.GetVisualElemMember("m_StorageConfiguration.m_udiMaxRecordCount");
                       
						if(member != null && member.Value != null)
						{
							// In record-count mode the configured value is passed through
							// unchanged.
							udiMaxRecordCount = Convert.ToUInt32(member.Value);
						}                	       
                	}
                	else if("MAXIMUM_FILE_SIZE".Equals(limitType, StringComparison.InvariantCultureIgnoreCase))
                	{
						uint udiMaxFileSize = 0;
						ushort uiMaxNumberOfVariables = 0;
						
						// udiMaxRecordCount needs to be calculated on the device out of the udiMaxFileSize.
						member = _elem.GetVisualElemMember("m_StorageConfiguration.m_udiMaxFileSize");
                        if (member != null && member.Value != null)
                        {
                            udiMaxFileSize = Convert.ToUInt32(member.Value);
                        }
                        member = _elem.GetVisualElemMember("m_StorageConfiguration.m_uiMaxNumberOfVariables");
                        if (member != null && member.Value != null)
                        {
                            // Read as a ushort like in the error check, so the range is 0..65535.
                            uiMaxNumberOfVariables = Convert.ToUInt16(member.Value);
                        }

						// Every packet starts with a header.
						uint udiPacketHeaderSize = 0xAB;
						// Any zero input, or a file no larger than the header, leaves the count at
						// 0 so the device can derive it.
						if (udiMaxFileSize != 0 && uiMaxNumberOfVariables != 0 && udiMaxFileSize > udiPacketHeaderSize)
						{
							// after the header fix the packets will be appended (time + value for each variable)
							uint udiVariableLength = ((uint)(1 + uiMaxNumberOfVariables) * 8);
							// Integer division: 3 variables give 1024 / 32 = 32. From 128
							// variables on, (1 + n) * 8 exceeds 1024, so this becomes 0 and so
							// does the record count.
							uint udiMaxPackets = 1024 / udiVariableLength;
							
							// udiMaxRecordCount = max. packets (1024/((1 + uiMaxNumberOfVariables) * 8)) * (udiMaxFileSize - udiPacketHeaderSize)
							udiMaxRecordCount = (udiMaxFileSize - udiPacketHeaderSize) * udiMaxPackets;
						}
                	}
                }

                // The leading comma lets this text follow earlier arguments of the Initialize2
                // call, e.g. ", udiMaxRecordCount := 314528".
                return string.Format(", udiMaxRecordCount := {0}", udiMaxRecordCount);
            }
        }

        /// <summary>
        /// Array parameter declaration text before name of attribute (without AT)
        /// </summary>
        protected override string CallbackInitializeArrayParameterDecl
        {
            get 
            { 
                // {0} is left unformatted here; both arrays share the same upper bound.
                return  "    axRelevantVariables : ARRAY [0..{0}] OF BOOL;\r\n"+
                        "    arrCursorTimestampValues : ARRAY [0..{0}] OF Real;\r\n";
            }
        }
        
        /// <summary>
        /// Array parameter after AT in Initialize Callback call
        /// </summary>
        protected override string CallbackInitializeArrayParameter
        {
            get 
            { 
                // These names must match the arrays declared in
                // CallbackInitializeArrayParameterDecl. The trailing comma means whatever follows
                // must continue the parameter list.
                return  "paxRelevantVariables   := ADR(axRelevantVariables),\r\n" +
                        "                    parrCursorTimestampValues   := ADR(arrCursorTimestampValues),\r\n" +
                        "                    pElementCallParam           := pElementCallParam,"; 
            }
        }
    
        /// <summary>
        /// Name of member of m_AppearanceSettings that contains minimum threshold value of the range of the current appearance setting
        /// </summary>
        protected override string AppearanceSettingsConfMinValMember
        {
            get { return "m_liMinVal"; }
        }

        /// <summary>
        /// Name of member of m_AppearanceSettings that contains maximum threshold value of the range of the current appearance setting
        /// </summary>
        protected override string AppearanceSettingsConfMaxValMember
        {
            get { return "m_liMaxVal"; }
        }

        /// <summary>
        /// Name of member of m_AppearanceSettings that contains range setting of the current appearance setting
        /// </summary>
        protected override string AppearanceSettingsConfRangeMember
        {
            get { return "m_liRange"; }
        }
        
        /// <summary>
        /// Generate state machine actions assigning the owner trend
        /// </summary>
        /// <param name="w"></param>
        protected override void CreateInitializationStatementsAssignOwner(CodeWriter w)
        {
            w.AppendWithoutPrefix(@"generatedCodeCallbackInst.m_pOwningTrend := pTrend;");
        }

        /// <summary>
        /// Create the trend specific callback update in STATECOUNT
        /// </summary>
        /// <param name="w"></param>
        protected override void CreateInitializationStatementsCallbackUpdate(CodeWriter w)
        {
            // The relevant-variables pointer is set before ReadTrendData is called with the
            // timestamp range stored by label 13.
            w.AppendWithoutPrefix(@"pElementCallParam^.paxRelevantVariables := ADR(axRelevantVariables);
                  error := generatedCodeCallback.ReadTrendData(
                    liTimestampFrom         := pElementCallParam^.liTimestampFrom,
                    liTimestampTo           := pElementCallParam^.liTimestampTo,
                    liAbsPacketStartTime   := pElementCallParam^.liAbsPacketStartTime);");
        }

        /// <summary>
        /// Additional declarations in visu struct
        /// </summary>
        protected override string AdditionalDeclarations
        {
            get
            {
                StringBuilder sb = new StringBuilder();


                sb.Append(DataserverBufferArray);

                // Both display arrays use VariableArrayUpperBound. The copy loop below fills
                // indices 0..CountVariables - 1, so CountVariables must not exceed that bound + 1.
                sb.AppendLine(string.Format(@"
	arrItfTraceMgrVariablesDisplay : ARRAY [0..{0}] OF {1};
	arrTraceMgrVariablesImplDisplay : ARRAY [0..{0}] OF {2};
", VariableArrayUpperBound, _identifiers.TraceIdentifiers.ITraceMgrVariable, _identifiers.TraceIdentifiers.VisuFbTraceMgrVariable));

                return sb.ToString();
            }
        }
        
        protected override string AdditionalVariablesArrayAssignment
        {    
             get { return "ADR(arrItfTraceMgrVariablesDisplay)"; }       
        }
        
        protected override void AppendAdditionalVariablesArrayInitialization(CodeWriter w)
        {
            // With CountVariables 0 the loop runs 0 TO -1 and copies nothing.
            w.AppendWithoutPrefix(@"FOR i := 0 TO {0} - 1 DO
                                                arrItfTraceMgrVariablesDisplay[i] := arrTraceMgrVariablesImplDisplay[i];
                                            END_FOR", CountVariables);        
        }
        
		protected override string BufferEntries
        {
            get 
            {
             	return string.Format("VisuElemTrace.VisuTrendStorageAccess.GlobalInstances.g_TrendBufferSizeManager.GetBufferSize('{0}_{1}_{2}', {3})", 
             	    this._moVisu.ProjectHandle, this._moVisu.ObjectGuid.ToString("N"), this._elem.Identification.ToString("N"), this._traceMgrPacket.BufferEntries.ToString()); 
            }
        }

        // ********* End of visu settings *********
        #endregion
    }
}	
