using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete.Trace
{
	/// <summary>
	/// CodeGenerator for obsolete Tracecells.
	/// </summary>
	[TypeGuid("{2AA5E372-3280-420c-9910-D4225104E0B4}")]
	public class TraceElementInitialization_LT_V352 : IComplexElementInitializationProvider, IComplexElementVariableListProvider
	{
        #region private members

		/// <summary>
		/// The resolved trace object; set only when the configured GUID names an existing object
		/// whose Object is an ITraceObject, and then cast to ITraceObject5.
		/// </summary>
		private ITraceObject5 _trace;
		/// <summary>
		/// The trace record being drawn; stays null when no record matches the draw space, and that
		/// case is always paired with an entry in _lstCompileErrors.
		/// </summary>
		private ITraceRecord _tr;
		/// <summary>
		/// Plot configuration (axes, subdivisions, graphs, colors) built from the chosen record's
		/// plot hashtable; read only by the implementation generator.
		/// </summary>
		private _PlotLib.PlotLib _plPlotLib;
		/// <summary>
		/// Function block name inserted after FUNCTION_BLOCK in the generated declaration.
		/// </summary>
		private string _stFbName;
		private bool _bImplictFbName;
		private IMetaObject _moVisu;
		private IVisualElem _visuElem;
		/// <summary>
		/// Full dotted name from the init data; the draw space, the data-server trace prefix and
		/// DataSourceName are all cut from it.
		/// </summary>
		private string _stName;
		/// <summary>
		/// Trace name used to build the program name: the trace object's own name locally, or the
		/// dotted prefix of _stName on the data-server path.
		/// </summary>
		private string _stTrace;
		/// <summary>
		/// Last dotted segment of _stName, matched against record names on ITraceObject5 traces.
		/// </summary>
		private string _stDrawSpace;
		/// <summary>
		/// Name of the generated trace program, "&lt;trace&gt;_&lt;drawspace&gt;_Visu", prefixed to
		/// every trace manager access in the emitted code.
		/// </summary>
		private string _stTracePrgName;
		/// <summary>
		/// True when the trace object and the visualization have different parent objects; it
		/// switches off locking and enables the swap logic in the emitted code.
		/// </summary>
		private bool _bTraceOverDataserver;
		private System.Collections.Generic.List<String> _lstCompileErrors = new System.Collections.Generic.List<string>();

		/// <summary>
		/// Library-specific type and constant names inserted into the declarations and into the
		/// dwFlags comparisons.
		/// </summary>
		private ILibraryIdentifiers _identifiers;

        #endregion

        #region public members
        /// <summary>
		/// Initiales the CodeGeneration-procedure.
		/// </summary>
		/// <param name="stFbName">Name of FunctionBlock Visu_Complex_Init</param>
		/// <param name="bImplicit">True if Initialisation is implicit</param>
		public void Initialize(IMetaObject moVisu, IVisualElem elem, object initData, string stFbName, bool bImplicit)
		{
			// Debug-only checks; in release builds a null argument is not caught here.
			System.Diagnostics.Debug.Assert(moVisu != null);
			System.Diagnostics.Debug.Assert(elem != null);
			System.Diagnostics.Debug.Assert(stFbName != null);

			_stFbName = stFbName;
			_bImplictFbName = bImplicit;
			_moVisu = moVisu;
			_visuElem = elem;
            // Resolved before any validation, because GenerateInitFbDeclaration uses _identifiers
            // even when initialization has recorded errors.
            _identifiers = LibraryIdentifiersFactory.CreateLibraryIdentifiers(moVisu);

			// Each rejected case adds one message and returns, so later steps never see a missing
			// or mistyped payload.
			if (initData == null)
			{
				_lstCompileErrors.Add("No data given");
				return;
			}

			if (!(initData is INameGuidObject))
			{
				_lstCompileErrors.Add("Invalid datatype");
				return;
			}
			INameGuidObject data = (INameGuidObject) initData;
			Guid guidTrace = data.Guid;
			_stName = data.Name;
			// If there is no dot, LastIndexOf gives -1 and the whole name is kept;
			// "Dev.App.Trace1.Draw" yields "Draw".
			_stDrawSpace = _stName.Substring(_stName.LastIndexOf('.') + 1); 

			// An empty GUID and a GUID with no object in the project produce the same message.
			if (guidTrace != Guid.Empty)
			{
				if (SystemInstances.ObjectMgr.ExistsObject(moVisu.ProjectHandle, guidTrace))
				{
					IMetaObject moTrace = SystemInstances.ObjectMgr.GetObjectToRead(moVisu.ProjectHandle, guidTrace);
					// The check is against ITraceObject, while the field holds the ITraceObject5
					// cast; only this branch goes on to pick a record.
					if (moTrace.Object is ITraceObject)
					{
						_trace = (ITraceObject5) moTrace.Object;
						_stTrace = _trace.MetaObject.Name;
						// Record selection needs _trace and _stDrawSpace, so it can only run after
						// both are set above.
						Initialize();
					}
					else
					{
						_lstCompileErrors.Add("Invalid object configured");
					}
				}
				else
				{
					_lstCompileErrors.Add("Configured Trace object is not existing");
				}
			}
			else
			{
				_lstCompileErrors.Add("Configured Trace object is not existing");
			}
		}

		/// <summary>
		/// Initialize sets _tr to the needed record by comparing the drawspace name
		/// with the record names of the trace object.
		/// Also it creates _plPlotLib from the plot configuration of that record.
		/// </summary>
		public void Initialize()
		{
			// ITraceObject6 traces carry a single record and ignore the draw space; older traces
			// are searched by record name.
			if (_trace is ITraceObject6)
			{
				_tr = ((ITraceObject6) _trace).Record;
			}
			else
			{
				ITraceRecordList tl;
				tl = _trace.RecordList;
				// The loop does not stop at the first match, so if several records share the
				// draw-space name the last one wins.
				for (int i = 0; i < tl.Count; i++)
				{
					string sTemp = tl[i].stRecordName;
					if (sTemp.Equals(_stDrawSpace))
					{
						_tr = tl[i];
					}
				}
			}

			// Returning here leaves _plPlotLib and _stTracePrgName unset; the recorded error makes
			// the implementation generator stop before it would use them.
			if (_tr == null)
			{
				_lstCompileErrors.Add("Unknown drawspace name");
				return;
			}

			ITraceRecord4 r4 = _tr as ITraceRecord4;
			// ITraceRecord4 records supply the legacy plot hashtable through a method, others
			// expose it directly as htPlotLib.
			System.Collections.Hashtable PlotLib = (r4 != null ? r4.GetLegacyPlotLibConfig() : _tr.htPlotLib);
			_plPlotLib = new PELTELOR.ElreVia._PlotLib.PlotLib(PlotLib, 0);

			// A trace under a different parent than the visualization is reached through the data
			// server, so its name comes from the configured path rather than the trace object.
			if (_moVisu.ParentObjectGuid != _trace.MetaObject.ParentObjectGuid)
			{
				int nDraw = _stName.Length;
				// Drops the last segment and its dot: for "Dev.App.Trace1.Draw" the length is 19,
				// the draw space has 4 characters, so Substring(0, 14) gives "Dev.App.Trace1".
				_stTrace = _stName.Substring(0, nDraw - _stName.Substring(_stName.LastIndexOf('.') + 1).Length - 1);
				_bTraceOverDataserver = true;
			}

			// For trace "Trace1" and draw space "Draw" this gives "Trace1_Draw_Visu".
			_stTracePrgName = _stTrace + "_" + _stDrawSpace + "_Visu";
		}

        /// <summary>
        /// Returns The variable list of this <see cref="IComplexElementVariableListProvider"/>
        /// </summary>
		public string[] VariableList
		{
			get
			{
				// Returns an empty array when no record was resolved, so a failed initialization
				// requests no variables.
				List<String> myList = new List<String>();
				if (_tr != null)
				{
					// Nine trace manager members are always listed; the counter and trigger
					// timestamp follow as manager members only from V3.4.1 on.
					myList.Add(_stTracePrgName + ".TraceManager.m_arrTraceBufferTimeStamps");
					myList.Add(_stTracePrgName + ".TraceManager.m_arrTraceBuffer");
					myList.Add(_stTracePrgName + ".bLoad");
					myList.Add(_stTracePrgName + ".bReset");
					myList.Add(_stTracePrgName + ".bSave");
					myList.Add(_stTracePrgName + ".TraceManager.m_dwChecksum");
					myList.Add(_stTracePrgName + ".TraceManager.m_iLoadState");
					myList.Add(_stTracePrgName + ".TraceManager.m_nTraceVars");
					myList.Add(_stTracePrgName + ".TraceManager.m_dwTraceBufferSize");
					// From V3.4.1 the counter and trigger timestamp are manager members; before
					// that they are listed once under trace variable 0 inside the loop, matching
					// where the update branch reads them.
					if (CompilerVersions.GE_V341)
					{						
						myList.Add(_stTracePrgName + ".TraceManager.m_nCounter");
						myList.Add(_stTracePrgName + ".TraceManager.m_udiTriggerTimeStamp");					
					}
					// Eight entries per trace variable; with three variables both version branches
					// give 11 + 24 = 35 names.
					for (int i = 0; i < _tr.VariableList.Count; i++)
					{
						if ((i == 0) && (!CompilerVersions.GE_V341))
						{
							myList.Add(_stTracePrgName + String.Format(".TraceManager.m_arrTraceVars[{0}].instTrace.COUNTER", i));
							myList.Add(_stTracePrgName + String.Format(".TraceManager.m_arrTraceVars[{0}].instTrace.TRIGGERTIMESTAMP", i));
						}
						myList.Add(_stTracePrgName + String.Format(".TraceManager.m_arrTraceVars[{0}].bSet", i));
						myList.Add(_stTracePrgName + String.Format(".TraceManager.m_arrTraceVars[{0}].dwTraceDataOffset", i));
						myList.Add(_stTracePrgName + String.Format(".TraceManager.m_arrTraceVars[{0}].uiBufferSize", i));
						myList.Add(_stTracePrgName + String.Format(".TraceManager.m_arrTraceVars[{0}].varInfo.dwArea", i));
						myList.Add(_stTracePrgName + String.Format(".TraceManager.m_arrTraceVars[{0}].varInfo.dwOffset", i));
						myList.Add(_stTracePrgName + String.Format(".TraceManager.m_arrTraceVars[{0}].varInfo.dwType", i));
						myList.Add(_stTracePrgName + String.Format(".TraceManager.m_arrTraceVars[{0}].varInfo.dwSize", i));
						myList.Add(_stTracePrgName + String.Format(".TraceManager.m_arrTraceVars[{0}].varInfo.stVariableName", i));
					}
				}
				return myList.ToArray();
			}
		}

		#endregion

        #region IComplexElementInitializationProvider Member

        public string GenerateInitFbDeclaration()
        {
            // The data-server members are declared only when the same condition holds that makes
            // the implementation use them.
            string stAddIfDataserverTrace = string.Empty;

            if (CompilerVersions.GE_V35_1 && _bTraceOverDataserver)
            {
                stAddIfDataserverTrace = @"
	ds6 : Data_Server.IDataServer6;
	pds6 : POINTER TO Data_Server.IDataServer6;
	swapResult : Data_Server.SwappingInfo;
	knowAboutSwapping : BOOL := FALSE;
	toSwap : BOOL := FALSE;
";
            }

			// Array bounds run from 0 to the record's variable count minus 1, or 0..0 when no
			// record was resolved, so the declaration can still be produced after initialization
			// errors.
			string stDecl = 
@"{implicit}FUNCTION_BLOCK " + _stFbName + @" EXTENDS " + _identifiers.Visu_FbComplexElementCallBase + @" IMPLEMENTS " + _identifiers.Interfaces.IComplexElementCall + @"
VAR
    axisSystem : Visu_FbAxisSystem;
    axisSystemConfig : Visu_FbAxisSystemConfig;
	rFrontiersXLeft : REAL;
	rFrontiersXRight : REAL;
	rFrontiersYTop: REAL;
	rFrontiersYBottom : REAL;

	vSubDivVectorX : SubDivisionConfigVector;
	vSubDivVectorY : SubDivisionConfigVector;
    subDivX0 : Visu_FbSubDivisionConfig;
	subDivX1 : Visu_FbSubDivisionConfig;
	subDivY0 : Visu_FbSubDivisionConfig;
	subDivY1 : Visu_FbSubDivisionConfig;
	
	helpBackColor :	" + _identifiers.VisuStructColors + @";
	helpBackColorOnSelection : " + _identifiers.VisuStructColors + @";
	
	blackPen : " + _identifiers.VisuStructElementLook + @";
    arrLineGraph : ARRAY[0.." + ((_tr != null) ? (_tr.VariableList.Count - 1) : 0) + @"] OF Visu_FbLineGraph;
    arrGraphTypeConfig : ARRAY[0.." + ((_tr != null) ? (_tr.VariableList.Count - 1) : 0) + @"] OF Visu_FbGraphTypeConfig;

	arrTraceVarInfo : ARRAY[0.." + ((_tr != null) ? (_tr.VariableList.Count - 1) : 0) + @"] OF VisuStructTraceVarInfo;
    arrRealVectorX : ARRAY [0.." + ((_tr != null) ? (_tr.VariableList.Count - 1) : 0) + @"] OF RealVector;
	arrRealVectorY : ARRAY [0.." + ((_tr != null) ? (_tr.VariableList.Count - 1) : 0) + @"] OF RealVector;
    iCount : INT;
" + stAddIfDataserverTrace +	@"
END_VAR
";

			return stDecl;
		}

		/// <summary>
		/// Emits the method header whose locals (pTrace, pTraceVarInfo, rResult, the index
		/// counters, bResult, i) are the names the implementation body refers to.
		/// </summary>
		public string GenerateInitFbInitializeDeclaration(string stMethodName, bool bImplicit)
		{
			string stDecl =
@"METHOD " + stMethodName + @" : BOOL

VAR_INPUT

      pVisElement : POINTER TO BYTE;

      parentVis : " + _identifiers.Interfaces.IVisualization + @";

      dwFlags : DWORD;

END_VAR
VAR
    pTrace : POINTER TO " + _identifiers.TraceIdentifiers.VisuFbElemTrace + @";
    pTraceVarInfo : POINTER TO " + _identifiers.TraceIdentifiers.VisuStructTraceVarInfo + @";
    rResult : REAL;	
	nStarting : INT;
	nIndexRead : INT;
	nIndexWrite : INT;
	nLength : INT;
	bResult : BOOL;
    i : INT;
END_VAR
";
			return stDecl;
		}
        #endregion

		/// <summary>
		/// Gets font flags
		/// </summary>
		/// <param name="font">Selected font</param>
		/// <returns>Font flags</returns> 
		private UInt16 GetFontFlags(System.Drawing.Font font)
		{
			// Bit layout: italic 1, bold 2, underline 4, strikeout 8; a bold italic font yields 3.
			UInt16 flags = 0;		
			if(font.Italic)
			{
				flags |= 1;
			}
			if(font.Bold)
			{
				flags |= 2;
			}
			if(font.Underline)
			{
				flags |= 4;
			}
			if(font.Strikeout)
			{
				flags |= 8;
			}
			return flags;
		}

		/// <summary>
		/// Writes the method body that goes with GenerateInitFbInitializeDeclaration: an init
		/// branch and an update branch selected by dwFlags.
		/// </summary>
		public string GenerateInitFbInitializeImplementation(string stMethodName, bool bImplicit)
		{
			CodeWriter sb = new CodeWriter();
			// The m_ members set through AppendAssign are reached through pTrace^., while lines
			// written with AppendWithoutPrefix name the function block's own variables or spell
			// the prefix out.
			string tracePrefix = "pTrace^.";
			sb.Prefix = tracePrefix;

			// Any recorded error ends generation here, so everything below can use _tr, _plPlotLib
			// and _stTracePrgName without null checks.
			if (_lstCompileErrors.Count > 0)
			{
				AppendErrors(sb);
				return sb.Result;
			}

			// Both values are fixed: m_plotLib is always flagged as initialized and the black pen
			// always gets fill flags 0.
			bool bPlotFAAarraysChanged = true;
			uint dwFillFlags = 0;
			bool bSelected;
			bSelected = true;

			sb.AppendWithoutPrefix("{{implicit on}}\r\n");
			// The element memory handed in as pVisElement is treated as the trace element instance
			// for the rest of the method.
			sb.AppendWithoutPrefix("pTrace := pVisElement;");

			string swapIfDataserverTrace = "FALSE";
			// The generated block asks the data server once whether this data source needs byte
			// swapping; knowAboutSwapping stays FALSE while the answer is Unknown, so later calls
			// ask again.
			if (_bTraceOverDataserver && CompilerVersions.GE_V35_1)
			{
				sb.AppendWithoutPrefix(@"
IF NOT knowAboutSwapping THEN
	pds6 := g_DataServer.GetInterface(Data_server.dataserver_Interfaces.InterfaceIds.ITFID_IDataServer6);
	IF pds6 <> 0 THEN
		ds6 := pds6^;
	END_IF

	IF ds6 <> 0 THEN
		swapResult := ds6.IsSwappingNeeded('{0}');
		IF swapResult <> Data_Server.SwappingInfo.Unknown THEN
			knowAboutSwapping := TRUE;
			toSwap := swapResult = Data_Server.SwappingInfo.SwappingNeeded;
		END_IF
	ELSE
		knowAboutSwapping := TRUE;		// We cannot find out further information so don't try again
	END_IF
END_IF", DataSourceName);
				// Becomes the last argument of the byte-order-aware conversion calls; otherwise
				// the literal FALSE is used.
				swapIfDataserverTrace = "toSwap";
			}

			// Init branch: runs when the caller passes the complex-element init flag.
			sb.AppendWithoutPrefix(string.Format("IF dwFlags = {0} THEN", _identifiers.Visu_Complex_Init));

			//to avoid creating multiple AxisSystems for same drawspace or overwriting the data
			//of different drawspaces dataserver cannot be called that way!
			if (!_bTraceOverDataserver)
			{
				// Only a locally owned trace is locked and reset during init; the data-server path
				// leaves the manager untouched.
				sb.AppendWithoutPrefix("{0}.TraceManager.InitLock();", _stTracePrgName);
				sb.AppendWithoutPrefix("{0}.TraceManager.Reset();", _stTracePrgName);
			}

			// Gives each trace variable its own X and Y vectors sized to the record's buffer
			// entries, clears the paint lists and registers the vectors in them.
			sb.AppendWithoutPrefix("FOR iCount := 0 TO " + (_tr.VariableList.Count - 1) + " DO");
			sb.AppendWithoutPrefix("arrRealVectorX[iCount].ReserveSpace(" + _tr.uiBufferEntries + ");");
			sb.AppendWithoutPrefix("arrRealVectorY[iCount].ReserveSpace(" + _tr.uiBufferEntries + ");");
			sb.AppendWithoutPrefix("arrTraceVarInfo[iCount].PaintXData.Clear();");
			sb.AppendWithoutPrefix("arrTraceVarInfo[iCount].PaintYData.Clear();");
			sb.AppendWithoutPrefix("arrTraceVarInfo[iCount].PaintXData.AddRealVector(ADR(arrRealVectorX[iCount]));");
			sb.AppendWithoutPrefix("arrTraceVarInfo[iCount].PaintYData.AddRealVector(ADR(arrRealVectorY[iCount]));");
			sb.AppendWithoutPrefix("END_FOR");
			// Points the element at this function block's info array and at the trace program's
			// variable, sample and timestamp arrays, which the update branch reads.
			sb.AppendAssign("m_nTraceVarInfos := {0};", _tr.VariableList.Count);			
			sb.AppendAssign("m_pArrTraceVarInfo := ADR(arrTraceVarInfo);");
			sb.AppendAssign("m_pArrTraceVars := ADR({0}.TraceManager.m_arrTraceVars);", _stTracePrgName);
			sb.AppendAssign("m_pArrTraceBuffer := ADR({0}.TraceManager.m_arrTraceBuffer);", _stTracePrgName);
			sb.AppendAssign("m_pArrTraceBufferTimeStamps := ADR({0}.TraceManager.m_arrTraceBufferTimeStamps);", _stTracePrgName);
			sb.AppendWithoutPrefix("blackPen.dwFillFlags := 16#{0:X};", dwFillFlags);
			sb.AppendWithoutPrefix("blackPen.dwFrameFlags := 1;");
			sb.AppendWithoutPrefix("blackPen.iLineWidth := 1;");

			// Copies the plot-level settings from the plot configuration into the element's
			// m_plotLib.
			sb.AppendAssign("{0}.BindAllAxisX := {1};", "m_plotLib", _plPlotLib.BindAllXAxis);
			sb.AppendAssign("{0}.Selected := {1};", "m_plotLib", bSelected);
			sb.AppendWithoutPrefix("helpBackColor.dwFillColor := 16#{0:X};", _plPlotLib.BackColor.Name);
			sb.AppendWithoutPrefix("helpBackColor.dwFrameColor := 16#{0:X};", _plPlotLib.BackColor.Name);
			sb.AppendAssign("{0}.BackColor := helpBackColor;", "m_plotLib");
			sb.AppendWithoutPrefix("helpBackColorOnSelection.dwFillColor := 16#{0:X};", _plPlotLib.BackColorOnSelection.Name);
			sb.AppendWithoutPrefix("helpBackColorOnSelection.dwFrameColor := 16#{0:X};", _plPlotLib.BackColorOnSelection.Name);
			sb.AppendAssign("{0}.BackColorOnSelection := helpBackColorOnSelection;", "m_plotLib");
			sb.AppendAssign("{0}.VisibleEx := {1};", "m_plotLib", _plPlotLib.VisibleEx);
			sb.AppendAssign("{0}.AppearanceName := '{1}';", "m_plotLib", _plPlotLib.AppearanceName);
			sb.AppendAssign("{0}.m_bInitialized := {1};", "m_plotLib", bPlotFAAarraysChanged);

			// After this loop the counts are those of the last axis; the X count changes only for
			// axes whose psubX is not null, and the loops below take their entries from axis 0.
			int iAxis = _plPlotLib.GetAxis().Length;
			int iSubDivX = 0;
			int iSubDivY = 0;
			for (int i = 0; i < iAxis; i++)
			{
				if (_plPlotLib.GetAxis()[i].GetProperties().psubX != null)
				{
					iSubDivX = _plPlotLib.GetAxis()[i].GetProperties().psubX.Length;
				}
				iSubDivY = _plPlotLib.GetAxis()[i].GetProperties().psubY.Length;
			}

			// Clearing first keeps a repeated init from appending the same subdivision configs
			// twice.
			sb.AppendWithoutPrefix("vSubDivVectorX.Clear();");
			sb.AppendWithoutPrefix("vSubDivVectorY.Clear();");

            #region generate X-SubDivisions of axes

			// The emitted names are subDivX0, subDivX1 and so on, and the declaration provides
			// only subDivX0 and subDivX1, so the generated code refers to declared variables only
			// while there are at most two.
			for (int i = 0; i < iSubDivX; i++)
			{
				PELTELOR.ElreVia._PlotLib.SubDivisionConfigClass[] p_sa_subDivConfigX = _plPlotLib.GetAxis()[0].GetProperties().psubX;
				sb.AppendWithoutPrefix("{0}.rDistance := {1};", "subDivX" + i, p_sa_subDivConfigX[i].fDistance);
				sb.AppendWithoutPrefix("{0}.rDivision := {1};", "subDivX" + i, p_sa_subDivConfigX[i].fDivision);
				sb.AppendWithoutPrefix("{0}.iSize := {1};", "subDivX" + i, p_sa_subDivConfigX[i].nSize);
				sb.AppendWithoutPrefix("{0}.laLabelAlignmentType := {1};", "subDivX" + i, p_sa_subDivConfigX[i].nLabelAlignmentType);
				sb.AppendWithoutPrefix("{0}.iTypeOfLabel := {1};", "subDivX" + i, p_sa_subDivConfigX[i].nTypeOfLabel);
				sb.AppendWithoutPrefix("{0}.Direction.iX := {1};", "subDivX" + i, p_sa_subDivConfigX[i].pDirection.X);
				sb.AppendWithoutPrefix("{0}.Direction.iY := {1};", "subDivX" + i, p_sa_subDivConfigX[i].pDirection.Y);
				sb.AppendWithoutPrefix("{0}.Pen.Look := blackPen;", "subDivX" + i);
				sb.AppendWithoutPrefix("{0}.bGrid := {1};", "subDivX" + i, p_sa_subDivConfigX[i].bGrid);
				sb.AppendWithoutPrefix("{0}.Pen.Colors.dwFrameColor := 16#{1:X};", "subDivX" + i, p_sa_subDivConfigX[i].pGridPen.Color.Name);
				sb.AppendWithoutPrefix("{0}.Pen.Colors.dwFillColor := 16#{1:X};", "subDivX" + i, p_sa_subDivConfigX[i].pGridPen.Color.Name);
				sb.AppendWithoutPrefix("{0}.Pen.Look.dwFillFlags := {1};", "subDivX" + i, (int)p_sa_subDivConfigX[i].pPen.DashStyle);
				sb.AppendWithoutPrefix("{0}.Pen.Look.dwFrameFlags := {1};", "subDivX" + i, (int)p_sa_subDivConfigX[i].pPen.DashStyle);
				sb.AppendWithoutPrefix("{0}.Pen.iLineWidth := {1};", "subDivX" + i, p_sa_subDivConfigX[i].pGridPen.Width);
				sb.AppendWithoutPrefix("{0}.GridPen.Colors.dwFrameColor := 16#{1:X};", "subDivX" + i, p_sa_subDivConfigX[i].pGridPen.Color.Name);
				sb.AppendWithoutPrefix("{0}.GridPen.Colors.dwFillColor := 16#{1:X};", "subDivX" + i, p_sa_subDivConfigX[i].pGridPen.Color.Name);
				sb.AppendWithoutPrefix("{0}.GridPen.Look.dwFillFlags := {1};", "subDivX" + i, (int)p_sa_subDivConfigX[i].pGridPen.DashStyle);
				sb.AppendWithoutPrefix("{0}.GridPen.Look.dwFrameFlags := {1};", "subDivX" + i, (int)p_sa_subDivConfigX[i].pGridPen.DashStyle);
				sb.AppendWithoutPrefix("{0}.GridPen.iLineWidth := {1};", "subDivX" + i, p_sa_subDivConfigX[i].pGridPen.Width);

				// X-axis labels are always centered horizontally and placed at the bottom,
				// whatever the configuration says.
				sb.AppendWithoutPrefix("{0}.tpLabelFormat.HorizontalAlignment := {1}.HCENTER;", "subDivX" + i, _identifiers.VisuEnumHorizontalAlignment);
				sb.AppendWithoutPrefix("{0}.tpLabelFormat.VerticalAlignment := {1}.BOTTOM;", "subDivX" + i, _identifiers.VisuEnumVerticalAlignment);		

				System.Drawing.Font f = p_sa_subDivConfigX[i].fLabelFont;
				var labelFlags = GetFontFlags(f);
				// The cast truncates the point size, so a size of 8.25 becomes height 8.
				int labelHeight = (int)f.Size;
				sb.AppendWithoutPrefix("{0}.LabelFont.Height := {1};", "subDivX" + i, labelHeight);
				sb.AppendWithoutPrefix("{0}.LabelFont.Flags := {1};", "subDivX" + i, labelFlags);
				sb.AppendWithoutPrefix("{0}.LabelFont.Name := '{1}';", "subDivX" + i, p_sa_subDivConfigX[i].fLabelFont.FontFamily.Name);
				sb.AppendWithoutPrefix("{0}.LabelFont.Color := 16#{1:X};", "subDivX" + i, p_sa_subDivConfigX[i].bLabelColor.Color.Name);
				sb.AppendWithoutPrefix("{0}.LabelColor.dwFrameColor := 16#{1:X};", "subDivX" + i, p_sa_subDivConfigX[i].bLabelColor.Color.Name);
				sb.AppendWithoutPrefix("{0}.LabelColor.dwFillColor := 16#{1:X};", "subDivX" + i, p_sa_subDivConfigX[i].bLabelColor.Color.Name);
				// Adds the configured subdivision to the vector that
				// axisSystemConfig.pSubDivisionX points to.
				sb.AppendWithoutPrefix("vSubDivVectorX.AddSubDivisionConfig(ADR({0}));", "subDivX" + i);
			}
            #endregion

            #region generate Y-SubDivisions of axes

			// Same pattern as the X loop; only subDivY0 and subDivY1 are declared, so the same
			// limit of two applies.
			for (int i = 0; i < iSubDivY; i++)
			{
				PELTELOR.ElreVia._PlotLib.SubDivisionConfigClass[] p_sa_subDivConfigY = _plPlotLib.GetAxis()[0].GetProperties().psubY;
				sb.AppendWithoutPrefix("{0}.rDistance := {1};", "subDivY" + i, p_sa_subDivConfigY[i].fDistance);
				sb.AppendWithoutPrefix("{0}.rDivision := {1};", "subDivY" + i, p_sa_subDivConfigY[i].fDivision);
				sb.AppendWithoutPrefix("{0}.iSize := {1};", "subDivY" + i, p_sa_subDivConfigY[i].nSize);
				sb.AppendWithoutPrefix("{0}.laLabelAlignmentType := {1};", "subDivY" + i, p_sa_subDivConfigY[i].nLabelAlignmentType);
				sb.AppendWithoutPrefix("{0}.iTypeOfLabel := {1};", "subDivY" + i, p_sa_subDivConfigY[i].nTypeOfLabel);				
				sb.AppendWithoutPrefix("{0}.Direction.iX := {1};", "subDivY" + i, p_sa_subDivConfigY[i].pDirection.X);
				sb.AppendWithoutPrefix("{0}.Direction.iY := {1};", "subDivY" + i, p_sa_subDivConfigY[i].pDirection.Y);
				sb.AppendWithoutPrefix("{0}.Pen.Look := blackPen;", "subDivY" + i);
				sb.AppendWithoutPrefix("{0}.bGrid := {1};", "subDivY" + i, p_sa_subDivConfigY[i].bGrid);
				sb.AppendWithoutPrefix("{0}.Pen.Colors.dwFillColor := 16#{1:X};", "subDivY" + i, p_sa_subDivConfigY[i].pGridPen.Color.Name);
				sb.AppendWithoutPrefix("{0}.Pen.Colors.dwFrameColor := 16#{1:X};", "subDivY" + i, p_sa_subDivConfigY[i].pGridPen.Color.Name);
				sb.AppendWithoutPrefix("{0}.Pen.Look.dwFillFlags := {1};", "subDivY" + i, (int)p_sa_subDivConfigY[i].pPen.DashStyle);
				sb.AppendWithoutPrefix("{0}.Pen.Look.dwFrameFlags := {1};", "subDivY" + i, (int)p_sa_subDivConfigY[i].pPen.DashStyle);
				sb.AppendWithoutPrefix("{0}.Pen.iLineWidth := {1};", "subDivY" + i, p_sa_subDivConfigY[i].pGridPen.Width);
				sb.AppendWithoutPrefix("{0}.GridPen.Colors.dwFillColor := 16#{1:X};", "subDivY" + i, p_sa_subDivConfigY[i].pGridPen.Color.Name);
				sb.AppendWithoutPrefix("{0}.GridPen.Colors.dwFrameColor := 16#{1:X};", "subDivY" + i, p_sa_subDivConfigY[i].pGridPen.Color.Name);
				sb.AppendWithoutPrefix("{0}.GridPen.Look.dwFillFlags := {1};", "subDivY" + i, (int)p_sa_subDivConfigY[i].pGridPen.DashStyle);
				sb.AppendWithoutPrefix("{0}.GridPen.Look.dwFrameFlags := {1};", "subDivY" + i, (int)p_sa_subDivConfigY[i].pGridPen.DashStyle);
				sb.AppendWithoutPrefix("{0}.GridPen.iLineWidth := {1};", "subDivY" + i, p_sa_subDivConfigY[i].pGridPen.Width);
				// Y-axis labels are always right-aligned and vertically centered.
				sb.AppendWithoutPrefix("{0}.tpLabelFormat.HorizontalAlignment := {1}.RIGHT;", "subDivY" + i, _identifiers.VisuEnumHorizontalAlignment);
				sb.AppendWithoutPrefix("{0}.tpLabelFormat.VerticalAlignment := {1}.VCENTER;", "subDivY" + i, _identifiers.VisuEnumVerticalAlignment);

				System.Drawing.Font f = p_sa_subDivConfigY[i].fLabelFont;
				var labelFlags = GetFontFlags(f);
				int labelHeight = (int)f.Size;
				sb.AppendWithoutPrefix("{0}.LabelFont.Height := {1};", "subDivY" + i, labelHeight);
				sb.AppendWithoutPrefix("{0}.LabelFont.Flags := {1};", "subDivY" + i, labelFlags);
				sb.AppendWithoutPrefix("{0}.LabelFont.Name := '{1}';", "subDivY" + i, p_sa_subDivConfigY[i].fLabelFont.FontFamily.Name);
				sb.AppendWithoutPrefix("{0}.LabelFont.Color := 16#{1:X};", "subDivY" + i, p_sa_subDivConfigY[i].bLabelColor.Color.Name);
				sb.AppendWithoutPrefix("{0}.LabelColor.dwFrameColor := 16#{1:X};", "subDivY" + i, p_sa_subDivConfigY[i].bLabelColor.Color.Name);
				sb.AppendWithoutPrefix("{0}.LabelColor.dwFillColor := 16#{1:X};", "subDivY" + i, p_sa_subDivConfigY[i].bLabelColor.Color.Name);
				sb.AppendWithoutPrefix("vSubDivVectorY.AddSubDivisionConfig(ADR({0}));", "subDivY" + i);
			}
            #endregion

            #region generate axes

			// Every axis writes into the single axisSystemConfig and applies it with
			// EditProperties, so with several axes the last one's settings remain.
			for (int i = 0; i < iAxis; i++)
			{
				PELTELOR.ElreVia._PlotLib.AxisSystemConfigClass pasy_axesConfig;
				pasy_axesConfig = _plPlotLib.GetAxis()[i].GetProperties();
				
				sb.AppendWithoutPrefix("{0}.PaintArrow := {1};", "axisSystemConfig", pasy_axesConfig.nPaintArrow);
				sb.AppendWithoutPrefix("{0}.iArrowSize := {1};", "axisSystemConfig", pasy_axesConfig.nArrowSize);
				sb.AppendWithoutPrefix("{0}.DescriptionX.Clear();", "axisSystemConfig");
				sb.AppendWithoutPrefix("{0}.DescriptionX.AddString(ADR('{1}'));", "axisSystemConfig", pasy_axesConfig.stDescriptionXText);
				sb.AppendWithoutPrefix("{0}.dsDescriptionStyleX := {1};", "axisSystemConfig", pasy_axesConfig.nDescriptionXStyle);
				// Description fonts are fixed at height 8 rather than taken from the
				// configuration.
				sb.AppendWithoutPrefix("{0}.DescriptionFontX.Height := 8;", "axisSystemConfig");

				sb.AppendWithoutPrefix("{0}.DescriptionY.Clear();", "axisSystemConfig");
				sb.AppendWithoutPrefix("{0}.DescriptionY.AddString(ADR('{1}'));", "axisSystemConfig", pasy_axesConfig.stDescriptionYText);
				sb.AppendWithoutPrefix("{0}.dsDescriptionStyleY := {1};", "axisSystemConfig", pasy_axesConfig.nDescriptionYStyle);
				sb.AppendWithoutPrefix("{0}.DescriptionFontY.Height := 8;", "axisSystemConfig");

				sb.AppendWithoutPrefix("{0}.Pen.dwFillFlags := 16#{1:X};", "axisSystemConfig", pasy_axesConfig.pPen.Color.Name);
				sb.AppendWithoutPrefix("{0}.Pen.dwFrameFlags := 16#{1:X};", "axisSystemConfig", pasy_axesConfig.pPen.Color.Name);
				sb.AppendWithoutPrefix("{0}.Pen.iLineWidth := {1};", "axisSystemConfig", pasy_axesConfig.pPen.Width);

				sb.AppendWithoutPrefix("{0}.ssForceFrontiers := {1};", "axisSystemConfig", pasy_axesConfig.nForceFrontiers);
				sb.AppendWithoutPrefix("{0}.Direction.iX := {1};", "axisSystemConfig", pasy_axesConfig.pDirection.X);
				sb.AppendWithoutPrefix("{0}.Direction.iY := {1};", "axisSystemConfig", pasy_axesConfig.pDirection.Y);
				sb.AppendWithoutPrefix("{0}.Position.iX := {1};", "axisSystemConfig", pasy_axesConfig.pPosition.X);
				sb.AppendWithoutPrefix("{0}.Position.iY := {1};", "axisSystemConfig", pasy_axesConfig.pPosition.Y);
				// XFrontiers index 0 is the left edge and index 1 the right; for Y, index 0 is the
				// bottom and index 1 the top.
				sb.AppendWithoutPrefix("rFrontiersXLeft := {0};", ((object[])pasy_axesConfig.XFrontiers)[0]);
				sb.AppendWithoutPrefix("rFrontiersXRight := {0};", ((object[])pasy_axesConfig.XFrontiers)[1]);
				sb.AppendWithoutPrefix("rFrontiersYTop := {0};", ((object[])pasy_axesConfig.YFrontiers)[1]);
				sb.AppendWithoutPrefix("rFrontiersYBottom := {0};", ((object[])pasy_axesConfig.YFrontiers)[0]);

				sb.AppendWithoutPrefix("{0}.FrontiersX.Clear();", "axisSystemConfig");
				sb.AppendWithoutPrefix("{0}.FrontiersY.Clear();", "axisSystemConfig");
				// After Clear the first value is appended and the second written at index 1, so
				// each frontier list ends with the pair in that order.
				sb.AppendWithoutPrefix("{0}.FrontiersX.AddReal(rFrontiersXLeft);", "axisSystemConfig");
				sb.AppendWithoutPrefix("{0}.FrontiersX.SetReal(1, rFrontiersXRight);", "axisSystemConfig");
				sb.AppendWithoutPrefix("{0}.FrontiersY.AddReal(rFrontiersYBottom);", "axisSystemConfig");
				sb.AppendWithoutPrefix("{0}.FrontiersY.SetReal(1, rFrontiersYTop);", "axisSystemConfig");

				// Both subdivision vectors filled above are shared by the axis configuration
				// through their addresses.
				sb.AppendWithoutPrefix("{0}.pSubDivisionX := ADR(vSubDivVectorX);", "axisSystemConfig");
				sb.AppendWithoutPrefix("{0}.pSubDivisionY := ADR(vSubDivVectorY);", "axisSystemConfig");

				sb.AppendWithoutPrefix("{0}.m_pAxisConfig := ADR({1});", "axisSystem", "axisSystemConfig");
				sb.AppendWithoutPrefix("{0}.EditProperties(ADR({1}));", "axisSystem", "axisSystemConfig");
			}
            #endregion

			// Exactly one axis system is added to the plot, after all axis settings have been
			// applied.
			sb.AppendAssign("{0}.AddAxis(ADR({1}));", "m_plotLib", "axisSystem");

            #region generate graphs

			// graphCounter advances only for visible ITraceVariable2 entries that still have a
			// graph instance, so graph slots are packed: if variable 0 is hidden and variable 1
			// visible, slot 0 takes variable 1's warning flags.
			int graphCounter = 0;
			for (int i = 0; i < _tr.VariableList.Count; i++)
			{
				PELTELOR.ElreVia._PlotLib.GraphInterface[] pgri_graphInstances = _plPlotLib.GetGraph();
				PELTELOR.ElreVia.TraceObject.ITraceVariable2 tv = _tr.VariableList[i] as PELTELOR.ElreVia.TraceObject.ITraceVariable2;
				if (tv != null && tv.bVisible)
				{
					if (graphCounter < pgri_graphInstances.Length)
					{
						PELTELOR.ElreVia._PlotLib.GraphTypeConfigClass pgt_typeConfig;
						pgt_typeConfig = pgri_graphInstances[graphCounter].GetProperties();
						sb.AppendWithoutPrefix("{0}[{1}].gcType := {2};", "arrGraphTypeConfig", graphCounter, pgt_typeConfig.nType);
						sb.AppendWithoutPrefix("{0}[{1}].sTypeName := '{2}';", "arrGraphTypeConfig", graphCounter, pgt_typeConfig.stTypeName);
						sb.AppendWithoutPrefix("{0}[{1}].Pen.iLineWidth := {2};", "arrGraphTypeConfig", graphCounter, pgt_typeConfig.pPen.Width);
						sb.AppendWithoutPrefix("{0}[{1}].Pen.Colors.dwFrameColor := 16#{2:X};", "arrGraphTypeConfig", graphCounter, pgt_typeConfig.pPen.Color.Name);
						sb.AppendWithoutPrefix("{0}[{1}].MaxWarningPen.Colors.dwFillColor := 16#{2:X};", "arrGraphTypeConfig", graphCounter, pgt_typeConfig.pMaximumWarningPen.Color.Name);
						sb.AppendWithoutPrefix("{0}[{1}].MinWarningPen.Colors.dwFillColor := 16#{2:X};", "arrGraphTypeConfig", graphCounter, pgt_typeConfig.pMinimumWarningPen.Color.Name);
						sb.AppendWithoutPrefix("{0}[{1}].iLabeled := {2};", "arrGraphTypeConfig", graphCounter, pgt_typeConfig.nLabeled);
						sb.AppendWithoutPrefix("{0}[{1}].bActivateMaxWarning := {2};", "arrGraphTypeConfig", graphCounter, tv.bActivateMaxWarning);
						sb.AppendWithoutPrefix("{0}[{1}].bActivateMinWarning := {2};", "arrGraphTypeConfig", graphCounter, tv.bActivateMinWarning);
						sb.AppendWithoutPrefix("{0}[{1}].rMaximumWarning := {2};", "arrGraphTypeConfig", graphCounter, pgt_typeConfig.oMaximumWarning);
						sb.AppendWithoutPrefix("{0}[{1}].rMinimumWarning := {2};", "arrGraphTypeConfig", graphCounter, pgt_typeConfig.oMinimumWarning);
						// The plot's address is written out as pTrace^.m_plotLib because this line
						// goes through AppendWithoutPrefix.
						sb.AppendWithoutPrefix("{0}[{1}].Initialize(ADR({2}), ADR({3}[{1}]), ADR({5}{4}));", "arrLineGraph", graphCounter, "axisSystem", "arrGraphTypeConfig", "m_plotLib", tracePrefix);
						sb.AppendAssign("{0}.AddGraph(ADR({1}), ADR({2}[{3}]), ADR({4}[{3}]));", "m_plotLib", "axisSystem", "arrGraphTypeConfig", graphCounter, "arrLineGraph");
						sb.AppendAssign("{0}.m_bOnline := TRUE;", "m_plotLib");
						sb.AppendWithoutPrefix("{0}.m_bOnline := TRUE;", "axisSystem");

						graphCounter++;
					}
				}
			}
            #endregion

			// Emitted at the end of both branches so the element call reports success.
			AppendReturnValueAssignmend(sb);
            
            sb.AppendWithoutPrefix("END_IF");

			// Update branch: copies the current trace samples into the paint data on each update
			// call.
			sb.AppendWithoutPrefix(string.Format("IF dwFlags = {0} THEN", _identifiers.Visu_Complex_Update));

			//to avoid overwriting the data
			//of different drawspaces dataserver cannot be called that way!
			if (!_bTraceOverDataserver)
			{
				// A local trace is only read while Lock(FALSE) succeeds; if it fails, the
				// generated RETURN skips the whole update.
				sb.AppendWithoutPrefix("bResult := {0}.TraceManager.Lock(FALSE);", _stTracePrgName);
			}
			else
			{
				// Before V3.4.3 the data-server path calls the trace manager itself before
				// reading; either way bResult is TRUE so the copy always runs.
				if (!CompilerVersions.GE_V34_3)
				{
					sb.AppendWithoutPrefix("{0}.TraceManager();", _stTracePrgName);
				}
				sb.AppendWithoutPrefix("bResult := TRUE;");
			}

			sb.AppendWithoutPrefix(@"IF NOT bResult THEN
RETURN;
END_IF");

			sb.AppendWithoutPrefix("FOR iCount := 0 TO {0} DO", _tr.VariableList.Count - 1);
			sb.AppendWithoutPrefix("pTraceVarInfo := ADR(pTrace^.m_pArrTraceVarInfo^[iCount]);");

			if (CompilerVersions.GE_V341)
			{
				// nStarting is the ring buffer's current counter, read from the manager from
				// V3.4.1 on and from trace variable 0 before that.
				sb.AppendWithoutPrefix("nStarting := {0}.TraceManager.m_nCounter;", _stTracePrgName);
			}
			else
			{
				sb.AppendWithoutPrefix("nStarting := {0}.TraceManager.m_arrTraceVars[0].instTrace.COUNTER;", _stTracePrgName);
			}

			// nLength is the last valid index; the loops below run nLength + 1 times, once per
			// buffer entry.
			sb.AppendWithoutPrefix("nLength := {0};", _tr.uiBufferEntries - 1);
			sb.AppendWithoutPrefix("IF {0}.TraceManager.m_arrTraceVars[iCount].bSet THEN", _stTracePrgName);

			sb.AppendWithoutPrefix("FOR i := nStarting TO nLength + nStarting DO");
			sb.AppendWithoutPrefix("nIndexWrite := i - nStarting;");
			// The read index wraps modulo nLength + 1, so the copy starts at the trace counter
			// position and continues from the start of the ring. Example: uiBufferEntries 100
			// gives nLength 99; with nStarting 40, i runs 40..139, write indices 0..99, and read
			// index 40 at write index 0, then index 0 when i reaches 100.
			sb.AppendWithoutPrefix("nIndexRead := i MOD (nLength + 1);");
			// X values come from the shared timestamp buffer, converted from DWORD to REAL.
			sb.AppendWithoutPrefix("// set data for X axis");

			if (CompilerVersions.GE_V35_1 && _bTraceOverDataserver)
			{
				sb.AppendWithoutPrefix(@"{{IF defined(pou:TraceFctAnyToRealByteorderAware)}}
	TraceFctAnyToRealByteorderAware(ADR(rResult), ADR({0}.TraceManager.m_arrTraceBufferTimeStamps), nIndexRead, VisuElemTrace.IBaseLibrary.TypeClass.TYPE_DWORD, {1});
{{ELSE}}
	TraceFctAnyToReal(ADR(rResult), ADR({0}.TraceManager.m_arrTraceBufferTimeStamps), nIndexRead, VisuElemTrace.IBaseLibrary.TypeClass.TYPE_DWORD); 
{{END_IF}}", _stTracePrgName, swapIfDataserverTrace);
			}
			else
			{
				sb.AppendWithoutPrefix("TraceFctAnyToReal(ADR(rResult), ADR({0}.TraceManager.m_arrTraceBufferTimeStamps), nIndexRead, VisuElemTrace.IBaseLibrary.TypeClass.TYPE_DWORD);", _stTracePrgName);
			}

			// Written at nIndexWrite, so the oldest sample from the counter position lands at
			// index 0 of the paint data.
			sb.AppendWithoutPrefix("pTraceVarInfo^.PaintXData.SetReal(0, INT_TO_UINT(nIndexWrite), rResult);");

			sb.AppendWithoutPrefix("// set data for Y axis");

			if (CompilerVersions.GE_V35_1 && _bTraceOverDataserver)
			{
				// Y values are read from the variable's slice of the shared buffer at
				// dwTraceDataOffset and converted by its stored type.
				sb.AppendWithoutPrefix(@"{{IF defined(pou:TraceFctAnyToRealByteorderAware)}}
	TraceFctAnyToRealByteorderAware(ADR(rResult), ADR({0}.TraceManager.m_arrTraceBuffer) + {0}.TraceManager.m_arrTraceVars[iCount].dwTraceDataOffset, nIndexRead, {0}.TraceManager.m_arrTraceVars[iCount].varInfo.dwType, {1});
{{ELSE}}
	TraceFctAnyToReal(ADR(rResult), ADR({0}.TraceManager.m_arrTraceBuffer) + {0}.TraceManager.m_arrTraceVars[iCount].dwTraceDataOffset, nIndexRead, {0}.TraceManager.m_arrTraceVars[iCount].varInfo.dwType);
{{END_IF}}", _stTracePrgName, swapIfDataserverTrace);
			}
			else
			{
				sb.AppendWithoutPrefix("TraceFctAnyToReal(ADR(rResult), ADR({0}.TraceManager.m_arrTraceBuffer) + {0}.TraceManager.m_arrTraceVars[iCount].dwTraceDataOffset, nIndexRead, {0}.TraceManager.m_arrTraceVars[iCount].varInfo.dwType);", _stTracePrgName);
			}

			sb.AppendWithoutPrefix("pTraceVarInfo^.PaintYData.SetReal(0, INT_TO_UINT(nIndexWrite), rResult);");

			sb.AppendWithoutPrefix("END_FOR");
			// For variables that are not set, X still follows the timestamps when variable 0 is
			// set, otherwise it is 0.0, and Y is always 0.0.
			sb.AppendWithoutPrefix("ELSE");

			sb.AppendWithoutPrefix("FOR i := nStarting TO nLength + nStarting DO");
			sb.AppendWithoutPrefix("nIndexWrite := i - nStarting;");
			sb.AppendWithoutPrefix("nIndexRead := i MOD (nLength + 1);");
			sb.AppendWithoutPrefix("IF {0}.TraceManager.m_arrTraceVars[0].bSet THEN", _stTracePrgName);

			if (CompilerVersions.GE_V35_1 && _bTraceOverDataserver)
			{
				sb.AppendWithoutPrefix(@"{{IF defined(pou:TraceFctAnyToRealByteorderAware)}}
	TraceFctAnyToRealByteorderAware(ADR(rResult), ADR({0}.TraceManager.m_arrTraceBufferTimeStamps), nIndexRead, VisuElemTrace.IBaseLibrary.TypeClass.TYPE_DWORD, {1});
{{ELSE}}
	TraceFctAnyToReal(ADR(rResult), ADR({0}.TraceManager.m_arrTraceBufferTimeStamps), nIndexRead, VisuElemTrace.IBaseLibrary.TypeClass.TYPE_DWORD);
{{END_IF}}", _stTracePrgName, swapIfDataserverTrace);
			}
			else
			{
				sb.AppendWithoutPrefix("TraceFctAnyToReal(ADR(rResult), ADR({0}.TraceManager.m_arrTraceBufferTimeStamps), nIndexRead, VisuElemTrace.IBaseLibrary.TypeClass.TYPE_DWORD);", _stTracePrgName);
			}
			sb.AppendWithoutPrefix("pTraceVarInfo^.PaintXData.SetReal(0, INT_TO_UINT(nIndexWrite), rResult);");

			sb.AppendWithoutPrefix("ELSE");
			sb.AppendWithoutPrefix("pTraceVarInfo^.PaintXData.SetReal(0, INT_TO_UINT(nIndexWrite), 0.0);");
			sb.AppendWithoutPrefix("END_IF");

			sb.AppendWithoutPrefix("pTraceVarInfo^.PaintYData.SetReal(0, INT_TO_UINT(nIndexWrite), 0.0);");
			sb.AppendWithoutPrefix("END_FOR");
			sb.AppendWithoutPrefix("END_IF");

			// Hands this variable's paint vectors to the plot under the variable's own index
			// iCount.
			sb.AppendWithoutPrefix("pTrace^.m_plotLib.FillData(iCount, ADR(pTraceVarInfo^.PaintXData), ADR(pTraceVarInfo^.PaintYData));");
			sb.AppendWithoutPrefix("END_FOR");

			if (CompilerVersions.GE_V341)
			{
				// The trigger timestamp comes from the same source as the counter for the compiler
				// version in use.
				sb.AppendWithoutPrefix("pTrace^.m_dwTriggerTimeStamp := {0}.TraceManager.m_udiTriggerTimeStamp;", _stTracePrgName);
			}
			else
			{
				sb.AppendWithoutPrefix("pTrace^.m_dwTriggerTimeStamp := {0}.TraceManager.m_arrTraceVars[0].instTrace.TRIGGERTIMESTAMP;", _stTracePrgName);
			}			

			if (!_bTraceOverDataserver)
			{
				// Releases the lock taken at the start of the update branch; only a local trace
				// was locked.
				sb.AppendWithoutPrefix("{0}.TraceManager.UnLock();", _stTracePrgName);
			}

			AppendReturnValueAssignmend(sb);
			sb.AppendWithoutPrefix("END_IF");
			sb.AppendWithoutPrefix("{{implicit off}}\r\n");

			AppendErrors(sb);

			return sb.ToString();
		}

		private void AppendReturnValueAssignmend(CodeWriter cw)
		{
			if (CompilerVersions.GE_V34)
			{
				string stAppendString = "\r\n{{IF defined(variable:Visu_ElemTrace_Versions._VISUELEMTRACE_VERSION_LARGEROREQUAL_3_4_0_0)}}\r\n\tElementCall := TRUE;\r\n{{END_IF}}";
				cw.AppendWithoutPrefix(stAppendString);
			}
		}

		private void AppendErrors(CodeWriter cw)
		{
			foreach (string stError in _lstCompileErrors)
			{
				cw.AppendWithoutPrefix(@"{{error '{0}' show_compile}}", stError);
			}
		}

		/// <summary>
		/// DataSourceName is a string used for several indexes to create the Code.
		/// </summary>
		public string DataSourceName
		{
			get
			{
				// Only the data-server path has a data source name; for a local trace it is empty.
				if (!_bTraceOverDataserver)
				{
					return string.Empty;
				}
				// The first two dotted segments form the name: "Dev.App.Trace1.Draw" yields
				// "Dev.App", while a name with only two segments yields an empty string.
				string[] strArray = _stName.Split('.');
				if (strArray.Length > 2)
				{
					return strArray[0] + "." + strArray[1];
				}
				else
				{
					return String.Empty;
				}
			}
		}		
	}
}
