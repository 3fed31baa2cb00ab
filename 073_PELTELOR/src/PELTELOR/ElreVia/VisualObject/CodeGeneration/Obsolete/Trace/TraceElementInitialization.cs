using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.ObjectManagerUtilities;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.TraceObject;
using PELTELOR.ElreVia.Core.Commands;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete.Trace
{
	/// <summary>
	/// Provides both the initialization code and the variable list for the trace element. Protected
	/// virtual members supply type names, member names and optional CASE branches that a derived
	/// class can replace.
	/// </summary>
	[TypeGuid("{12B4033F-6D14-4D79-B133-64FAE9DCF0CA}")]
	public class TraceElementInitialization : IComplexElementInitializationProvider, IComplexElementVariableListProvider
	{
		/// <summary>
		/// Component GUIDs used only by the lazily created helper properties below, which pass them
		/// to ComponentManager.Singleton.CreateInstance.
		/// </summary>
		private static readonly Guid APPLICATION_CONFIGURATION_EVALUATOR = new Guid("{A5C89243-982C-48A0-A732-871B6E664B87}");
		private static readonly Guid OBJECT_MANAGER_UTILITIES = new Guid("{41892AE0-6612-4007-9931-DD544013765F}");
		private static readonly Guid GUID_OFFLINE_DEVICE_TRACE_MANAGER = new Guid("{4611170C-E69B-434C-A029-1ACD3B5B31AB}");
		private static readonly Guid GUID_TRACE_TYPE_HELPER2 = new Guid("{300BD1EC-C424-4866-9450-25E331FF1ADE}");
		private static readonly Guid GUID_PARAM_HELPER = new Guid("{352C5672-4B3F-4768-A3F9-C114027F5870}");

		/// <summary>
		/// Shared between Initialize, CreateInitializationTraceMgr and AppendErrors. Entries are
		/// only ever added, never removed.
		/// </summary>
		List<string> _lstCompileErrors = new List<string>();
		protected ITraceMgrPacket _traceMgrPacket;
		private string _stFbName;
		protected IMetaObject _moVisu;
		protected IVisualElem _elem;
		/// <summary>
		/// Starts false. When true, CreateInitializationTraceMgr records an invalid-trigger-level
		/// error for the element.
		/// </summary>
		private bool _bTriggerLevelDefinedAndInvalid = false;
		protected ILibraryIdentifiers _identifiers;

		/// <summary>
		/// Each helper is created on first access and kept in a static field shared by all
		/// instances. If the created component does not implement the interface, the as cast yields
		/// null, and creation is retried on the next access.
		/// </summary>
		private static ITraceTypeHelper2 s_TraceTypeHelper2 = null;
		private static ITraceTypeHelper2 TraceTypeHelper2
		{
			get
			{
				if (s_TraceTypeHelper2 == null)
				{
					s_TraceTypeHelper2 = ComponentManager.Singleton.CreateInstance(GUID_TRACE_TYPE_HELPER2) as ITraceTypeHelper2;
				}

				return s_TraceTypeHelper2;
			}
		}

	
		private static IApplicationConfigurationEvaluator s_ApplicationConfigurationEvaluator;
		private static IApplicationConfigurationEvaluator ApplicationConfigurationEvaluator
		{
			get
			{
				if (s_ApplicationConfigurationEvaluator == null)
				{
					s_ApplicationConfigurationEvaluator = ComponentManager.Singleton.CreateInstance(APPLICATION_CONFIGURATION_EVALUATOR) as IApplicationConfigurationEvaluator;
				}

				return s_ApplicationConfigurationEvaluator;
			}
		}

		private static IObjectManagerUtilities3 s_ObjectManagerUtilities = null;
		private static IObjectManagerUtilities3 ObjectManagerUtilities
		{
			get
			{
				if (s_ObjectManagerUtilities == null)
				{
					s_ObjectManagerUtilities =
						ComponentManager.Singleton.CreateInstance(OBJECT_MANAGER_UTILITIES) as IObjectManagerUtilities3;
				}

				return s_ObjectManagerUtilities;
			}
		}

		private static IParamHelper s_ParamHelper = null;
		private static IParamHelper ParamHelper
		{
			get
			{
				if (s_ParamHelper == null)
				{
					s_ParamHelper = ComponentManager.Singleton.CreateInstance(GUID_PARAM_HELPER) as IParamHelper;
				}

				return s_ParamHelper;
			}
		}

		/// <summary>
		/// Must be called before any Generate method, because those read the fields set here. The
		/// asserts are active in debug builds only.
		/// </summary>
		public void Initialize(IMetaObject moVisu, IVisualElem elem, object initData, string stFbName, bool bImplicit)
		{
			Debug.Assert(moVisu != null);
			Debug.Assert(elem != null);
			Debug.Assert(stFbName != null);

			_stFbName = stFbName;
			_moVisu = moVisu;
			_elem = elem;

			// Every library type name written into the generated text, such as the trace function
			// block and interface names, comes from these identifiers.
			_identifiers = LibraryIdentifiersFactory.CreateLibraryIdentifiers(moVisu);

			// A null initData and an initData that is not an ITraceMgrPacketContainer each record
			// a different error, and _traceMgrPacket is not set.
			// GenerateInitFbInitializeImplementation then emits only those errors.
			if (initData == null)
			{
				_lstCompileErrors.Add("No data given");
			}
			else if (initData is ITraceMgrPacketContainer)
			{
				_traceMgrPacket = ((ITraceMgrPacketContainer)initData).Packet;
			}
			else
			{
				_lstCompileErrors.Add(Strings.NoITraceMgrPacketContainer_Error);
			}
		}

		/// <summary>
		/// Returns a new, empty array on every access.
		/// </summary>
		public string[] VariableList
		{
			get
			{
				List<string> result = new List<string>();

				return result.ToArray();
			}
		}

		/// <summary>
		/// Builds the FUNCTION_BLOCK header and its VAR section. Every per-variable array is sized
		/// by VariableArrayUpperBound, and the callback type is chosen by where recording takes
		/// place.
		/// </summary>
		public string GenerateInitFbDeclaration()
		{
			// Remote recording uses the full application name, while local recording uses the
			// plain name. Either may be empty when no data application is found.
			string stApplicationForTraceRecording = null;
			if (TraceRecordingOnRemoteApplication)
			{
				stApplicationForTraceRecording = GetQualifiedApplicationForTraceRecording(false);
			}
			else
			{
				stApplicationForTraceRecording = ApplicationForTraceRecording;
			}

			string stTraceGeneratedCodeCallbackType = LocalCallbackTypeName;
			if (TraceRecordingOnRemoteApplication)
			{
				stTraceGeneratedCodeCallbackType = RemoteCallbackTypeName;
			}

			string stStringApproxMeasurerRelevantVars = string.Empty;
			string stYAxisDescriptionVariableInit = string.Empty;

			// The Y-axis label variable and the font array are declared only for compiler 3.5.3 or
			// later. The same condition guards their use in
			// GenerateInitFbInitializeImplementation, so both places must change together.
			if (CompilerVersions.GE_V35_3)
			{
				string stAxisDescription = _traceMgrPacket != null ? _traceMgrPacket.Appearance.YAxisCommon.Description : null;
				// The description is used only when a packet exists and DrawDescription is set;
				// otherwise it is empty. The && short-circuits, so a null packet is never
				// dereferenced here.
				if (stAxisDescription == null || !(_traceMgrPacket.Appearance.YAxisCommon.DrawDescription))
				{
					stAxisDescription = string.Empty;
				}
				// Long descriptions are cut to 255 characters. For example, a 300-character text
				// keeps its first 255 characters and is declared as STRING(255).
				if (stAxisDescription.Length > 255)
				{
					stAxisDescription = stAxisDescription.Substring(0, 255);
				}

				if (OptionHelper.UnicodeStrings)
				{
					// The declared length equals the text length, so an empty description gives a
					// length of 0. WSTRING literals are written in double quotes and STRING
					// literals in single quotes.
					stYAxisDescriptionVariableInit = string.Format("{0} : WSTRING({1}) := \"{2}\";", YAxisDescriptionVariable, stAxisDescription.Length, stAxisDescription);
				}
				else
				{
					stYAxisDescriptionVariableInit = string.Format("{0} : STRING({1}) := '{2}';", YAxisDescriptionVariable, stAxisDescription.Length, stAxisDescription);
				}

				stStringApproxMeasurerRelevantVars = string.Format(@"  gen_arrFonts : ARRAY [0..0] OF {0};", _identifiers.VisuStructFont);
			}

			// Inserts the array upper bound into the overridable declaration text. For example, 3
			// variables give ARRAY [0..2]; this text is later placed at {18}.
			string stCallbackInitializationParamDecl = string.Format(CallbackInitializeArrayParameterDecl, VariableArrayUpperBound);

			string result = string.Format(@"{{implicit}}FUNCTION_BLOCK {0} EXTENDS {1} IMPLEMENTS {2}
VAR
	arrPlotData     : ARRAY [0..{3}] OF {17};
	arrPlotAxisY1   : ARRAY [0..{3}] OF {11};
	arrPlotDiagram  : ARRAY [0..{3}] OF {12};
	arrPlot		    : ARRAY [0..{3}] OF {13};

	arrItfTraceMgrVariables : ARRAY [0..{3}] OF {4};
	arrTraceMgrVariablesImpl : ARRAY [0..{3}] OF {5};
    sApplicationForTraceRecording : STRING[{7}] := '{8}';
    appearanceSettingsConf : VisuFbAppearanceSettings;
    appearanceSettingsCurr : VisuFbAppearanceSettings;

    {18}
    sValue : STRING;
    {9}
    traceMgrPacket : {10};
    generatedCodeCallbackInst : {14};
	generatedCodeCallback : {6} := generatedCodeCallbackInst;
    {15}
    {16}
END_VAR
", _stFbName, _identifiers.Visu_FbComplexElementCallBase, _identifiers.Interfaces.IComplexElementCall, VariableArrayUpperBound, _identifiers.TraceIdentifiers.ITraceMgrVariable, _identifiers.TraceIdentifiers.VisuFbTraceMgrVariable, RequiredIGeneratedCodeCallback, stApplicationForTraceRecording.Length, stApplicationForTraceRecording, AdditionalDeclarations, _identifiers.TraceIdentifiers.VisuFbTraceMgrPacket, _identifiers.TraceIdentifiers.VisuFbPlotAxis, _identifiers.TraceIdentifiers.VisuFbPlotDiagram, _identifiers.TraceIdentifiers.VisuFbPlot, stTraceGeneratedCodeCallbackType, stYAxisDescriptionVariableInit, stStringApproxMeasurerRelevantVars, IVisuTracePlotDataImplementation, stCallbackInitializationParamDecl);

			return result;
		}

		public string GenerateInitFbInitializeDeclaration(string stMethodName, bool bImplicit)
		{
			string result = string.Format(@"METHOD {0} : BOOL
VAR_INPUT
      pVisElement : POINTER TO BYTE;
      parentVis : {1};
      dwFlags : DWORD;
END_VAR
VAR
    {2} : POINTER TO {3};
    i : INT;
	pElementCallParam : POINTER TO {4};
    error : {5};
	{{implicit on}}
    pis : __PropertyInfoStruct;
	{{implicit off}}
END_VAR
", stMethodName, _identifiers.Interfaces.IVisualization, OwningElementInstanceName, OwningElementTypeName, ElementCallParamStructure, _identifiers.TraceIdentifiers.VisuStructElementCallError);

			return result;
		}

		/// <summary>
		/// Emits the method body. Call type 0 performs the full setup, and the other types serve
		/// runtime requests through generatedCodeCallback.
		/// </summary>
		public string GenerateInitFbInitializeImplementation(string stMethodName, bool bImplicit)
		{
			CodeWriter cw = new CodeWriter();
			cw.Prefix = string.Format("{0}^.", OwningElementInstanceName);

			if (_lstCompileErrors.Count > 0)
			{
				AppendErrors(cw);
				return cw.Result;
			}
			else
			{
				cw.AppendWithoutPrefix(@"{{implicit on}}
");
				// Sets the owning element pointer first, because the generated owner assignment
				// and SetAppearanceSettings both read it.
				cw.AppendWithoutPrefix("{0} := pVisElement;", OwningElementInstanceName);

				// The call parameter structure address arrives through dwFlags and is
				// reinterpreted as a pointer. iCallType then selects the branch.
				cw.AppendWithoutPrefix("pElementCallParam := dwFlags;");
				cw.AppendWithoutPrefix("CASE pElementCallParam^.iCallType OF");
				cw.AppendWithoutPrefix("{0}:", 0);

				// Writes nothing when no packet was given.
				CreateInitializationStatements(cw);

				if (CompilerVersions.GE_V35_3)
				{
					cw.AppendWithoutPrefix("{{IF defined(variable:pElementCallParam^.itfGeneratedCodeCallback)}}");
					cw.AppendWithoutPrefix("pElementCallParam^.itfGeneratedCodeCallback := generatedCodeCallback;");
					cw.AppendWithoutPrefix("{{END_IF}}");
				}


				// Hook for derived classes; empty by default.
				AddAdditionalErrorPragmas(cw);

				// Call type 1 reads the current packet state and cursor timestamp on each update.
				cw.AppendWithoutPrefix("{0}:", 1);
				CreateInitializationStatementsCallbackUpdate(cw);

				// Labels 2, 6, 7, 8 and 9 are emitted only when the matching virtual property
				// returns true. All of them return true by default.
				if (IsResetTriggerSupported)
				{
					cw.AppendWithoutPrefix("{0}:", 2);
					cw.AppendWithoutPrefix("error := generatedCodeCallback.ResetTrigger();");
				}
				if (IsStartTraceSupported)
				{
					cw.AppendWithoutPrefix("{0}:", 6);
					cw.AppendWithoutPrefix("error := generatedCodeCallback.StartTrace();");
				}
				if (IsStopTraceSupported)
				{
					cw.AppendWithoutPrefix("{0}:", 7);
					cw.AppendWithoutPrefix("error := generatedCodeCallback.StopTrace();");
				}
				if (IsSaveTraceSupported)
				{
					cw.AppendWithoutPrefix("{0}:", 8);
					cw.AppendWithoutPrefix("error := generatedCodeCallback.SaveTrace(psFilename := ADR(pElementCallParam^.sFilename));");
				}
				if (IsLoadTraceSupported)
				{
					cw.AppendWithoutPrefix("{0}:", 9);
					cw.AppendWithoutPrefix("error := generatedCodeCallback.LoadTrace(psFilename := ADR(pElementCallParam^.sFilename));");
				}

				// Call types 4 and 5 return text by handing back the address of the block's own
				// sValue variable. That variable belongs to the block instance, so it still exists
				// after the method returns.
				cw.AppendWithoutPrefix("{0}:", 4);
				cw.AppendWithoutPrefix(@"sValue := generatedCodeCallback.GetVariableName(
                pElementCallParam^.dwVariableIndex);");
				cw.AppendWithoutPrefix("pElementCallParam^.sValue := ADR(sValue);");

				cw.AppendWithoutPrefix("{0}:", 5);

				cw.AppendWithoutPrefix(@"sValue := generatedCodeCallback.GetVariableValue(
                iVarIndex := pElementCallParam^.dwVariableIndex,
                xTriggerTimestampValue := pElementCallParam^.xTriggerTimestampValue);");
				cw.AppendWithoutPrefix("pElementCallParam^.sValue := ADR(sValue);");

				if (CompilerVersions.GE_V35_3)
				{
					// Call type 10 hands out a string measurer only when both the function and the
					// parameter member are defined in the library.
					cw.AppendWithoutPrefix("{0}:", 10);
					cw.AppendWithoutPrefix("{{IF defined(pou:{0}) AND defined(variable:pElementCallParam^.itfStringApproxMeasurer)}}", _identifiers.TraceIdentifiers.VisuFctGetStringApproxMeasurer);
					cw.AppendWithoutPrefix("  pElementCallParam^.itfStringApproxMeasurer := {0}(generatedCodeCallback);", _identifiers.TraceIdentifiers.VisuFctGetStringApproxMeasurer);
					cw.AppendWithoutPrefix("{{END_IF}}");

					// Copies the Y-axis font that call type 0 stored in appearanceSettingsConf.
					// These block variables hold the configured font only after call type 0 has
					// run on the same instance.
					cw.AppendWithoutPrefix("gen_arrFonts[0].Name := appearanceSettingsConf.m_yAxisCommon.m_fontDesc.m_sName;");
					cw.AppendWithoutPrefix("gen_arrFonts[0].Height := appearanceSettingsConf.m_yAxisCommon.m_fontDesc.m_siSize;");
					cw.AppendWithoutPrefix("gen_arrFonts[0].Flags := appearanceSettingsConf.m_yAxisCommon.m_fontDesc.m_dwFlags;");
					cw.AppendWithoutPrefix("{{IF defined(pou:{0})}}", _identifiers.TraceIdentifiers.VisuFctSetFontInformation);
					cw.AppendWithoutPrefix("{0}(generatedCodeCallback, ADR(gen_arrFonts), 1);", _identifiers.TraceIdentifiers.VisuFctSetFontInformation);
					cw.AppendWithoutPrefix("{{END_IF}}");
				}

				// Hook for extra CASE branches; it must add them before END_CASE.
				AddAdditionalStatements(cw);

				cw.AppendWithoutPrefix("END_CASE");

				cw.AppendWithoutPrefix(@"{{implicit off}}
");
				// These lines run after the CASE for every call type. The method returns TRUE and
				// copies the local error fields back into the caller's structure.
				cw.AppendWithoutPrefix("ElementCall := TRUE;");
				cw.AppendWithoutPrefix("pElementCallParam^.error.udiErrCode := error.udiErrCode;");
				cw.AppendWithoutPrefix("pElementCallParam^.error.iErrorMethod := error.iErrorMethod;");
				cw.AppendWithoutPrefix("pElementCallParam^.error.iErrorAction := error.iErrorAction;");
				cw.AppendWithoutPrefix("pElementCallParam^.error.sAdditionalErrorInfo := error.sAdditionalErrorInfo;");



				// Emits errors that CreateInitializationTraceMgr added during this call, after the
				// check at the top had already passed.
				AppendErrors(cw);
			}

			return cw.ToString();
		}

		/// <summary>
		/// The declaration and the Y-axis label assignment both read this name, so they always
		/// refer to the same variable.
		/// </summary>
		static string YAxisDescriptionVariable
		{
			get
			{
				string result = null;
				if (OptionHelper.UnicodeStrings)
				{
					result = "wsYAxisLabel";
				}
				else
				{
					result = "sYAxisLabel";
				}

				return result;
			}
		}

		/// <summary>
		/// Writes one axis's settings into appearanceSettingsConf.&lt;stMember&gt;. A null
		/// stLabelDescriptionVariable means the label is written as a literal instead of being
		/// pointed at a variable.
		/// </summary>
		void CreateInitializationAxis(CodeWriter w, IAxisSettings axisSettings, string stMember, string stLabelDescriptionVariable, bool bTimeAxis)
		{
			// Because of the grid color, the following settings are different in version 3.5.3 and higher
			IAxisSettings3 axisSettings3 = axisSettings as IAxisSettings3;

			// A style color is used only from compiler 3.5.3 on, and only when the settings
			// implement IAxisSettings3 and have a grid style color. Every other case writes the
			// literal grid color.
			if (CompilerVersions.GE_V35_3)
			{
				if (axisSettings3 != null && axisSettings3.GridStyleColor != null)
				{
					string stTargetSymbol = string.Format("appearanceSettingsConf.{0}.m_dwGridColor", stMember);
					AddStyleColorAssignment(w, axisSettings3.GridStyleColor, stTargetSymbol);
				}
				else
				{
					AddGridColorLT_3_5_3(w, stMember, axisSettings);
				}
			}
			else
			{
				AddGridColorLT_3_5_3(w, stMember, axisSettings);
			}

			w.AppendWithoutPrefix("appearanceSettingsConf.{0}.m_dwColor := 16#{1:X};", stMember, axisSettings.Color.Name);

			// Similarily the axis font member setting. However, since the styles are added now for 3.5.3, there is a need for a new identifier here.
			if (CompilerVersions.GE_V35_3)
			{
				if (axisSettings3 != null && axisSettings3.StyleFont != null)
				{
					string stTargetSymbol = string.Format("appearanceSettingsConf.{0}.m_fontDesc", stMember);
					AddStyleFontAssignment(w, axisSettings3.StyleFont, stTargetSymbol);
				}
				else
				{
					AddAxisFontAssignmentLT_3_5_3(w, axisSettings, stMember);
				}
			}
			else
			{
				AddAxisFontAssignmentLT_3_5_3(w, axisSettings, stMember);
			}

			// Label
			if (CompilerVersions.GE_V35_3)
			{
				w.AppendWithoutPrefix("{{IF defined (variable:appearanceSettingsConf.{0}.m_pbyDescription)}}", stMember);
				if (stLabelDescriptionVariable == null)
				{
					AddAxisLabelLT_3_5_3(w, stMember, axisSettings);
				}
				else
				{
					w.AppendWithoutPrefix("appearanceSettingsConf.{0}.m_pbyDescription := ADR({1});", stMember, stLabelDescriptionVariable);
				}
				w.AppendWithoutPrefix("{{ELSE}}");
				AddAxisLabelLT_3_5_3(w, stMember, axisSettings);
				w.AppendWithoutPrefix("{{END_IF}}");
			}
			else
			{
				AddAxisLabelLT_3_5_3(w, stMember, axisSettings);
			}

			string minValMember = "m_rMinVal";
			string maxValMember = "m_rMaxVal";
			string rangeMember = "m_rRange";
			// Only the time axis uses the overridable member names; other axes keep the fixed
			// m_rMinVal, m_rMaxVal and m_rRange.
			if (bTimeAxis)
			{
				minValMember = AppearanceSettingsConfMinValMember;
				maxValMember = AppearanceSettingsConfMaxValMember;
				rangeMember = AppearanceSettingsConfRangeMember;
			}

			w.AppendWithoutPrefix("appearanceSettingsConf.{0}.m_eMode := {1};", stMember, axisSettings.Mode);
			// Numeric values pass through Utils.DoubleToIecStringLiteral so that they form valid
			// IEC real literals.
			w.AppendWithoutPrefix("appearanceSettingsConf.{0}.{1} := {2};", stMember, minValMember, Utils.DoubleToIecStringLiteral(axisSettings.MinVal));
			w.AppendWithoutPrefix("appearanceSettingsConf.{0}.{1} := {2};", stMember, maxValMember, Utils.DoubleToIecStringLiteral(axisSettings.MaxVal));
			w.AppendWithoutPrefix("appearanceSettingsConf.{0}.{1} := {2};", stMember, rangeMember, Utils.DoubleToIecStringLiteral(axisSettings.Range));
			w.AppendWithoutPrefix("appearanceSettingsConf.{0}.m_xDrawDescription := {1};", stMember, axisSettings.DrawDescription);
			w.AppendWithoutPrefix("appearanceSettingsConf.{0}.m_xDrawGrid := {1};", stMember, axisSettings.DrawGrid);

			// Tick mark members are assigned only when the settings implement IAxisSettings2;
			// otherwise the generated code leaves them unassigned.
			IAxisSettings2 evenMoreMemberAxisSettings = axisSettings as IAxisSettings2;
			if (evenMoreMemberAxisSettings != null)
			{
				w.AppendWithoutPrefix("appearanceSettingsConf.{0}.m_xTickMarkFixedSpacing := {1};",
					stMember, evenMoreMemberAxisSettings.TickMarkFixedSpacing);
				w.AppendWithoutPrefix("appearanceSettingsConf.{0}.m_rTickMarkFixedDistance := {1};",
					stMember, Utils.DoubleToIecStringLiteral(evenMoreMemberAxisSettings.TickMarkFixedDistance));
				w.AppendWithoutPrefix("appearanceSettingsConf.{0}.m_udiTickMarkFixedSubdivisions := {1};",
					stMember, evenMoreMemberAxisSettings.TickMarkFixedSubdivisions);
			}
		}

		/// <summary>
		/// Fills appearanceSettingsConf from the packet's appearance, copies it into
		/// appearanceSettingsCurr and hands both to the callback.
		/// </summary>
		void CreateInitializationAppearance(CodeWriter w)
		{
			// Written in hex. For example, Stable on both axes gives 0 and is written as 16#0. A
			// combination not matched in MakeFrontierModeFlag gives -1, which is written as
			// 16#FFFFFFFF.
			int iFrontierModeFlag = MakeFrontierModeFlag(_traceMgrPacket.Appearance.TimeAxis.Mode, _traceMgrPacket.Appearance.YAxisCommon.Mode);

			// Defaults to true when the diagram settings do not implement IDiagramSettings2.
			bool bUseBgColor = true;
			IDiagramSettings2 diagramSettings2 = _traceMgrPacket.Appearance.Diagram as IDiagramSettings2;
			IDiagramSettings3 diagramSettings3 = _traceMgrPacket.Appearance.Diagram as IDiagramSettings3;
			if (diagramSettings2 != null)
			{
				bUseBgColor = diagramSettings2.UseBgColor;
			}
			w.AppendWithoutPrefix("appearanceSettingsConf.m_diagramSettings.m_xUseBgColor := {0};", bUseBgColor);

			if (CompilerVersions.GE_V35_3)
			{
				if (diagramSettings3 != null && diagramSettings3.BgStyleColor != null)
				{
					AddStyleColorAssignment(w, diagramSettings3.BgStyleColor, "appearanceSettingsConf.m_diagramSettings.m_dwBgColor");
				}
				else
				{
					AddBgColorLT_3_5_3(w);
				}
			}
			else
			{
				AddBgColorLT_3_5_3(w);
			}

			w.AppendWithoutPrefix("appearanceSettingsConf.m_diagramSettings.m_siFrontierModeFlag := 16#{0:X};", iFrontierModeFlag);

			// Only the Y axis receives a label variable, so only its description can point at the
			// declared label string.
			CreateInitializationAxis(w, _traceMgrPacket.Appearance.TimeAxis, "m_timeAxis", null, true);
			CreateInitializationAxis(w, _traceMgrPacket.Appearance.YAxisCommon, "m_yAxisCommon", YAxisDescriptionVariable, false);

			// Must come after every Conf assignment so that the current settings start equal to
			// the configured ones.
			w.AppendWithoutPrefix("appearanceSettingsCurr := appearanceSettingsConf;");

			// pFPlot is the address of the m_FPlot member of the owning element reached through
			// the instance pointer.
			w.AppendWithoutPrefix(@"generatedCodeCallback.SetAppearanceSettings(
                itfAppearanceSettingsConf := appearanceSettingsConf,
                itfAppearanceSettingsCurr := appearanceSettingsCurr,
                pFPlot := ADR({0}^.m_FPlot)
            );", OwningElementInstanceName);

		}


		/// <summary>
		/// Emits a compile-time choice: the style variable, whose name is derived from the color's
		/// canonical name, if it is defined; otherwise the style object's fallback value as a hex
		/// literal.
		/// </summary>
		private void AddStyleColorAssignment(CodeWriter w, INamedStyleColor namedStyleColor, string stIecMemberName)
		{
			string stIdentifier = StylesNamedObjectsHelper.GetNamedObjectIdentifier(((INamedStyleObject)namedStyleColor).CanonicalName, true);
			w.AppendWithoutPrefix("{{IF defined (variable:{0})}}", stIdentifier);
			w.AppendWithoutPrefix("{0} := {1};", stIecMemberName, stIdentifier);
			w.AppendWithoutPrefix("{{ELSE}}");
			w.AppendWithoutPrefix("{0} := 16#{1:X};", stIecMemberName, ((INamedStyleObject)namedStyleColor).FallbackValue);
			w.AppendWithoutPrefix("{{END_IF}}");
		}

		/// <summary>
		/// Same pattern for fonts. The style variable's Height is converted with INT_TO_SINT, and
		/// the fallback writes the font's name, size and flags derived from its style by
		/// Utils.GetFontFlags.
		/// </summary>
		private void AddStyleFontAssignment(CodeWriter w, INamedFontDescription namedStyleFont, string stIecMemberName)
		{
			string stIdentifier = StylesNamedObjectsHelper.GetNamedObjectIdentifier(namedStyleFont.Identifier, true);
			w.AppendWithoutPrefix("{{IF defined (variable:{0})}}", stIdentifier);
			w.AppendWithoutPrefix("{0}.m_sName := {1}.Name;", stIecMemberName, stIdentifier);
			w.AppendWithoutPrefix("{0}.m_siSize := INT_TO_SINT({1}.Height);", stIecMemberName, stIdentifier);
			w.AppendWithoutPrefix("{0}.m_dwFlags := {1}.Flags;", stIecMemberName, stIdentifier);
			w.AppendWithoutPrefix("{{ELSE}}");
			w.AppendWithoutPrefix("{0}.m_sName := '{1}';", stIecMemberName, ((IFontDescription)namedStyleFont).Name);
			w.AppendWithoutPrefix("{0}.m_siSize := {1};", stIecMemberName, ((IFontDescription)namedStyleFont).Size);
			w.AppendWithoutPrefix("{0}.m_dwFlags := {1};", stIecMemberName, Utils.GetFontFlags(((IFontDescription)namedStyleFont).Style));
			w.AppendWithoutPrefix("{{END_IF}}");
		}


		/// <summary>
		/// Legacy literal font assignment. The size is rounded with Math.Round, which rounds halves
		/// to even: 10.5 gives 10 and 11.5 gives 12. Flags stay 0 unless the font implements
		/// IFontDesc2.
		/// </summary>
		private void AddAxisFontAssignmentLT_3_5_3(CodeWriter w, IAxisSettings axisSettings, string stMember)
		{
			w.AppendWithoutPrefix("appearanceSettingsConf.{0}.m_fontDesc.m_sName := '{1}';", stMember, axisSettings.Font.Name);
			w.AppendWithoutPrefix("appearanceSettingsConf.{0}.m_fontDesc.m_siSize := {1};", stMember, Utils.DoubleToIecStringLiteral(Math.Round(axisSettings.Font.Size)));

			uint fontDescFlags = 0;
			IFontDesc2 fontDesc2 = axisSettings.Font as IFontDesc2;
			if (fontDesc2 != null)
			{
				fontDescFlags = fontDesc2.Flags;
			}
			w.AppendWithoutPrefix("appearanceSettingsConf.{0}.m_fontDesc.m_dwFlags := {1};", stMember, fontDescFlags);
		}

		/// <summary>
		/// The *_LT_3_5_3 helpers each write one literal value. They serve older compilers and act
		/// as the fallback when no style object is set.
		/// </summary>
		private void AddBgColorLT_3_5_3(CodeWriter w)
		{
			w.AppendWithoutPrefix("appearanceSettingsConf.m_diagramSettings.m_dwBgColor := 16#{0:X};", _traceMgrPacket.Appearance.Diagram.BgColor.Name);
		}

		private void AddGridColorLT_3_5_3(CodeWriter w, string stMember, IAxisSettings axisSettings)
		{
			w.AppendWithoutPrefix("appearanceSettingsConf.{0}.m_dwGridColor := 16#{1:X};", stMember, axisSettings.GridColor.Name);
		}

		/// <summary>
		/// Index i is the variable's position in the packet and selects the matching
		/// arrTraceMgrVariablesImpl element.
		/// </summary>
		private void AddGraphColorLT_3_5_3(CodeWriter w, int i, ITraceMgrVariable variable)
		{
			w.AppendWithoutPrefix("arrTraceMgrVariablesImpl[{0}].m_diGraphColor := 16#{1:X};", i, variable.GraphColor);
		}

		private void AddMaxColorLT_3_5_3(CodeWriter w, int i, ITraceMgrVariable variable)
		{
			w.AppendWithoutPrefix(
				"arrTraceMgrVariablesImpl[{0}].m_diMaxColor := 16#{1:X};",
				i,
				variable.MaxColor);
		}

		private void AddMinColorLT_3_5_3(CodeWriter w, int i, ITraceMgrVariable variable)
		{
			w.AppendWithoutPrefix(
				"arrTraceMgrVariablesImpl[{0}].m_diMinColor := 16#{1:X};",
				i,
				variable.MinColor);
		}

		/// <summary>
		/// The description is placed between single quotes exactly as stored.
		/// </summary>
		private void AddAxisLabelLT_3_5_3(CodeWriter w, string stMember, IAxisSettings axisSettings)
		{
			w.AppendWithoutPrefix("appearanceSettingsConf.{0}.m_sDescription := '{1}';", stMember, axisSettings.Description);
		}

		/// <summary>
		/// Emits the packet configuration and the per-variable settings, then the
		/// CreateTraceMgrPacket call. Configuration problems are only recorded here and are written
		/// out later by AppendErrors.
		/// </summary>
		void CreateInitializationTraceMgr(CodeWriter w)
		{
			if (string.IsNullOrEmpty(_traceMgrPacket.TaskName))
			{
				_lstCompileErrors.Add(string.Format(Strings.TraceNoTaskConfigured_Error, _elem.InstanceName));
			}

			if (string.IsNullOrEmpty(_traceMgrPacket.PacketName))
			{
				_lstCompileErrors.Add(string.Format(Strings.TraceEmptyPacketNameConfigured_Error, _elem.InstanceName));
			}

			if (_bTriggerLevelDefinedAndInvalid)
			{
				_lstCompileErrors.Add(string.Format(Strings.TraceInvalidTriggerLevelConfigured_Error, _elem.InstanceName));
			}

			// More than 2000 entries records an error with 2000 as the limit; exactly 2000 is
			// accepted. Code is still generated either way.
			if (_traceMgrPacket.BufferEntries > 2000)
			{
				_lstCompileErrors.Add(string.Format(Strings.TraceInvalidBufferSize_Error, _elem.InstanceName, 2000));
			}

			// Local recording only: the generated code fails to compile when the pou
			// TraceMgrGetConfigFromFile is missing.
			if (!TraceRecordingOnRemoteApplication)
			{
				w.AppendWithoutPrefix("{{IF NOT defined (pou:VisuElemTrace.CmpTraceMgr.TraceMgrGetConfigFromFile)}}");
				w.AppendWithoutPrefix("{{error '{0}' show_compile}}", Strings.OldCmpTraceMgr_Error);
				w.AppendWithoutPrefix("{{END_IF}}");
			}

			int iVarCount = CountVariables;

			w.AppendWithoutPrefix("traceMgrPacket.m_sPacketName := '{0}';", _traceMgrPacket.PacketName);
			w.AppendWithoutPrefix("traceMgrPacket.m_sTaskName := '{0}';", _traceMgrPacket.TaskName);
			w.AppendWithoutPrefix("traceMgrPacket.m_sComment := '{0}';", _traceMgrPacket.Comment);

			// Goes through the virtual BufferEntries property, so a derived class can replace the
			// text.
			w.AppendWithoutPrefix("traceMgrPacket.m_udiBufferEntries := {0};", BufferEntries);
			w.AppendWithoutPrefix("traceMgrPacket.m_udiEveryNCycles := {0};", _traceMgrPacket.EveryNCycles);
			w.AppendWithoutPrefix("traceMgrPacket.m_ePacketFlags := {0};", (uint)_traceMgrPacket.PacketFlags);

			// Null is turned into empty so that the IsNullOrEmpty checks and the quoted literal
			// behave the same for both.
			string stTriggerVariable = _traceMgrPacket.TriggerVariable;
			if (stTriggerVariable == null)
			{
				stTriggerVariable = string.Empty;
			}
			string stTriggerFlags = string.Format("{0}.Undefined", _identifiers.TraceIdentifiers.ETriggerFlags);
			// With no trigger variable the flags are Undefined. With one, they are Defined OR
			// UpdatesAfterTrigger.
			if (!string.IsNullOrEmpty(stTriggerVariable))
			{
				stTriggerFlags = string.Format("{0}.Defined OR {0}.UpdatesAfterTrigger", _identifiers.TraceIdentifiers.ETriggerFlags);	
			}
			w.AppendWithoutPrefix("traceMgrPacket.m_eTriggerFlags := {0};", stTriggerFlags);
			// The quoted name uses the visible name for parameter locations, while the description
			// below receives the raw value.
			w.AppendWithoutPrefix("traceMgrPacket.m_sTriggerVariable := '{0}';", GetVariableName(stTriggerVariable));
			AddVariableDescription(w, "traceMgrPacket.m_TriggerInfo", stTriggerVariable);


			string stTriggerLevel = _traceMgrPacket.TriggerLevel;
			if (stTriggerLevel == null)
			{
				stTriggerLevel = string.Empty;
			}
			w.AppendWithoutPrefix("traceMgrPacket.m_sTriggerLevel := '{0}';", stTriggerLevel);

			// Edge and post-trigger samples are written only when a trigger variable is set.
			if (!string.IsNullOrEmpty(stTriggerVariable))
			{
				w.AppendWithoutPrefix("traceMgrPacket.m_eTriggerEdge := {0};", (int)(_traceMgrPacket.TriggerEdge));
				w.AppendWithoutPrefix("traceMgrPacket.m_udiPostTriggerSamples := {0};", (int)(_traceMgrPacket.PostTriggerSamples));
			}

			string stCondition = _traceMgrPacket.Condition;
			if (stCondition == null)
			{
				stCondition = string.Empty;
			}
			w.AppendWithoutPrefix("traceMgrPacket.m_sCondition := '{0}';", stCondition);
			AddVariableDescription(w, "traceMgrPacket.m_ConditionInfo", stCondition);


			// atmVars can be null only when CountVariables is 0, so the loop never indexes a null
			// array.
			ITraceMgrVariable[] atmVars = _traceMgrPacket.Variables;
			for (int i = 0; i < iVarCount; ++i)
			{
				w.AppendWithoutPrefix("arrTraceMgrVariablesImpl[{0}].m_sVariableName := '{1}';", i, GetVariableName(atmVars[i].VariableName));

				ITraceMgrVariable2 tmv2 = atmVars[i] as ITraceMgrVariable2;

				// Same pattern as the axis colors: a style color from 3.5.3 on when one is set,
				// otherwise the literal color.
				if (CompilerVersions.GE_V35_3)
				{
					if (tmv2 != null && tmv2.GraphStyleColor != null)
					{
						string stTargetSymbol = string.Format("arrTraceMgrVariablesImpl[{0}].m_diGraphColor", i);
						AddStyleColorAssignment(w, tmv2.GraphStyleColor, stTargetSymbol);
					}
					else
					{
						AddGraphColorLT_3_5_3(w, i, atmVars[i]);
					}
				}
				else
				{
					AddGraphColorLT_3_5_3(w, i, atmVars[i]);
				}

				w.AppendWithoutPrefix("arrTraceMgrVariablesImpl[{0}].m_eGraphType := {1};", i, (int)(atmVars[i].GraphType));

				w.AppendWithoutPrefix("arrTraceMgrVariablesImpl[{0}].m_xActivateMaxWarning := {1};", i, atmVars[i].ActivateMaxWarning);
				w.AppendWithoutPrefix("arrTraceMgrVariablesImpl[{0}].m_xActivateMinWarning := {1};", i, atmVars[i].ActivateMinWarning);

				// The warning area and its color are written only for an activated warning.
				if (atmVars[i].ActivateMaxWarning)
				{
					w.AppendWithoutPrefix("arrTraceMgrVariablesImpl[{0}].m_rMaxWarningArea := {1};", i, Utils.FloatToIecStringLiteral(atmVars[i].MaxWarningArea));

					if (CompilerVersions.GE_V35_3)
					{
						if (tmv2 != null && tmv2.MaxStyleColor != null)
						{
							string stTargetSymbol = string.Format("arrTraceMgrVariablesImpl[{0}].m_diMaxColor", i);
							AddStyleColorAssignment(w, tmv2.MaxStyleColor, stTargetSymbol);
						}
						else
						{
							AddMaxColorLT_3_5_3(w, i, atmVars[i]);
						}
					}
					else
					{
						AddMaxColorLT_3_5_3(w, i, atmVars[i]);
					}
				}
				if (atmVars[i].ActivateMinWarning)
				{
					w.AppendWithoutPrefix("arrTraceMgrVariablesImpl[{0}].m_rMinWarningArea := {1};", i, Utils.FloatToIecStringLiteral(atmVars[i].MinWarningArea));

					if (CompilerVersions.GE_V35_3)
					{
						if (tmv2 != null && tmv2.MinStyleColor != null)
						{
							string stTargetSymbol = string.Format("arrTraceMgrVariablesImpl[{0}].m_diMinColor", i);
							AddStyleColorAssignment(w, tmv2.MinStyleColor, stTargetSymbol);
						}
						else
						{
							AddMinColorLT_3_5_3(w, i, atmVars[i]);
						}
					}
					else
					{
						AddMinColorLT_3_5_3(w, i, atmVars[i]);
					}
				}

				// Binds the buffer that DataserverBufferArray declares for the same index. Both
				// iterate over CountVariables, so the names always match.
				if (TraceRecordingOnRemoteApplication)
				{
					w.AppendWithoutPrefix("arrTraceMgrVariablesImpl[{0}].SetBuffer(ADR(arrbyBuffer{0}), SIZEOF(arrbyBuffer{0}));", i);
				}

				string stInfo = string.Format("arrTraceMgrVariablesImpl[{0}].m_VariableInfo", i);
				AddVariableDescription(w, stInfo, atmVars[i].VariableName);
			}

			// Fills the interface array from the implementation array. With no variables the upper
			// bound is 0, so slot 0 is still copied.
			w.AppendWithoutPrefix("FOR i := 0 TO {0} DO", VariableArrayUpperBound);
			w.AppendWithoutPrefix("arrItfTraceMgrVariables[i] := arrTraceMgrVariablesImpl[i];");
			w.AppendWithoutPrefix("END_FOR");

			w.AppendWithoutPrefix(@"error := generatedCodeCallback.CreateTraceMgrPacket(
                itfTraceMgrPacket := traceMgrPacket,
                pArrItfTraceMgrVariables := ADR(arrItfTraceMgrVariables),
                psApplication := ADR(sApplicationForTraceRecording));");
		}



		/// <summary>
		/// Writes call type 0 in a fixed order: owner assignment, callback Initialize, packet setup
		/// and CreateTraceMgrPacket, then appearance. Nothing is written when there is no packet.
		/// </summary>
		void CreateInitializationStatements(CodeWriter w)
		{
			if (_traceMgrPacket != null)
			{
				CreateInitializationStatementsAssignOwner(w);

				CreateInitializationStatementsCallbackInitialize(w);

				CreateInitializationTraceMgr(w);

				CreateInitializationAppearance(w);
			}
		}

		/// <summary>
		/// Returns 0 when the packet or its variable array is null.
		/// </summary>
		protected int CountVariables
		{
			get
			{
				int iCount = 0;
				if (_traceMgrPacket != null)
				{
					ITraceMgrVariable[] atmVars = _traceMgrPacket.Variables;
					if (atmVars != null)
					{
						iCount = atmVars.Length;
					}
				}

				return iCount;
			}
		}

		/// <summary>
		/// For example, 3 variables give 2 and 0 variables give 0, so every declared array has at
		/// least one element.
		/// </summary>
		protected int VariableArrayUpperBound
		{
			get
			{
				int iCount = CountVariables;
				int iUpperBound = iCount - 1;
				if (iUpperBound < 0)
				{
					iUpperBound = 0;
				}

				return iUpperBound;
			}
		}

		/// <summary>
		/// The plain name of the data application, or empty when the evaluator finds none.
		/// </summary>
		private string ApplicationForTraceRecording
		{
			get
			{
				string stResult = string.Empty;
				IMetaObjectStub mosApplication = ApplicationConfigurationEvaluator.GetDataContainingApplication(_moVisu, _elem);
				if (mosApplication != null)
				{
					stResult = mosApplication.Name;
				}

				return stResult;
			}
		}

		/// <summary>
		/// The full application name. With bIncludeDotAtEnd a dot is appended, so for an
		/// application A and variable v, AddVariableDescription builds A.v.
		/// </summary>
		private string GetQualifiedApplicationForTraceRecording(bool bIncludeDotAtEnd)
		{
			string stResult = string.Empty;
			IMetaObjectStub mosApplication = ApplicationConfigurationEvaluator.GetDataContainingApplication(_moVisu, _elem);
			if (mosApplication != null)
			{
				stResult = ObjectManagerUtilities.GetFullApplicationName(mosApplication);
				if (!string.IsNullOrEmpty(stResult) && bIncludeDotAtEnd)
				{
					stResult += ".";
				}
			}

			return stResult;
		}

		/// <summary>
		/// Re-evaluated on each access. An empty data application means local recording; otherwise
		/// recording is remote when that name differs from the full name of the application owning
		/// the visualization, compared with case-sensitive ordinal string.Equals.
		/// </summary>
		private bool TraceRecordingOnRemoteApplication
		{
			get
			{
				string stDataApplication = ApplicationConfigurationEvaluator.GetDataContainingApplication(_elem);
				if (string.IsNullOrEmpty(stDataApplication))
				{
					return false;
				}

				IMetaObjectStub mosOwnApplication = ((IObjectManagerUtilities)ObjectManagerUtilities).FindOwningObject(_moVisu.ProjectHandle, _moVisu.ObjectGuid, typeof(IApplicationObject));
				string stOwnApplication = ObjectManagerUtilities.GetFullApplicationName(mosOwnApplication);

				return !stDataApplication.Equals(stOwnApplication);
			}
		}

		/// <summary>
		/// Fills the address and type description at stLValue for a variable or parameter location.
		/// An empty stVariable writes nothing.
		/// </summary>
		void AddVariableDescription(CodeWriter w, string stLValue, string stVariable)
		{
			if (!string.IsNullOrEmpty(stVariable))
			{
				if (ParamHelper.IsParamLoc(stVariable))
				{
					IParamInfo info = ParamHelper.GetParamInfo(stVariable);
					switch (info.State)
					{
						case EParamState.InvalidMissing:
							AppendVariableErrorMessage(w, Strings.TraceParameterNotFound_Error, stVariable);
							break;
						case EParamState.Orphaned:
							Debug.Assert(false);
							break;
						case EParamState.InvalidModule:
							AppendVariableErrorMessage(w, Strings.TraceInvalidParameter_Error, stVariable);
							break;
						case EParamState.InvalidDatatype:
							AppendVariableErrorMessage(w, Strings.TraceInvalidParameterType_Error, stVariable);
							break;
						case EParamState.Valid:
							w.AppendWithoutPrefix("{0}.m_eAddressFlags := {1}.IOConfig;", stLValue, _identifiers.TraceIdentifiers.EAddressFlags);
							w.AppendWithoutPrefix("{0}.m_udiParameterID := {1};", stLValue, info.ParameterId);
							w.AppendWithoutPrefix("{0}.m_udiModuleType := {1};", stLValue, info.ModuleType);
							w.AppendWithoutPrefix("{0}.m_udiInstance := {1};", stLValue, info.Instance);
							w.AppendWithoutPrefix("{0}.m_udiOffset := {1};", stLValue, info.Offset);
							w.AppendWithoutPrefix("{0}.m_usiSize := {1};", stLValue, info.Size);
							w.AppendWithoutPrefix("{0}.m_Type := {1};", stLValue, (uint)info.Clazz);
							break;
						default:
							AppendVariableErrorMessage(w, Strings.TraceInvalidParameter2_Error, stVariable);
							break;
					}
					// Returns early so that parameter locations never reach the symbol-based
					// blocks below.
					return;
				}
				else if (!TraceRecordingOnRemoteApplication)
				{
					if (stVariable.Contains("%"))
					{
						AppendVariableErrorMessage(w, Strings.TraceInvalidVariable_Error, stVariable);
					}
					else
					{
						w.AppendWithoutPrefix("{{IF defined (variable:{0})}}", stVariable);

						w.AppendWithoutPrefix("{0}.m_usiSize := SIZEOF({1});", stLValue, stVariable);

						// If the symbol is a property with both an instance and a getter, the
						// address and getter are stored with Prop flags. Otherwise the plain
						// variable address is stored.
						w.AppendWithoutPrefix("__PROPERTYINFO({0}, pis);", stVariable);
						w.AppendWithoutPrefix("IF 0 <> pis.pInstance AND 0 <> pis.pGetter THEN");
						w.AppendWithoutPrefix("{0}.m_eAddressFlags := {1}.Prop;", stLValue, _identifiers.TraceIdentifiers.EAddressFlags);
						w.AppendWithoutPrefix("{0}.m_pbyAddress := pis.pInstance;", stLValue);
						w.AppendWithoutPrefix("{0}.m_pbyAddressPropertyFunction := pis.pGetter;", stLValue);
						w.AppendWithoutPrefix("ELSE");
						w.AppendWithoutPrefix("{0}.m_pbyAddress := pis.pVarAdr;", stLValue);
						w.AppendWithoutPrefix("END_IF");

						w.AppendWithoutPrefix("{{ELSE}}");
						AppendVariableErrorMessage(w, Strings.TraceInvalidVariable_Error, stVariable);
						w.AppendWithoutPrefix("{{END_IF}}");
					}
				}

				// For a remote application the name is qualified with the data application, and a
				// missing symbol becomes a compile error. For a local one, type and bit offset are
				// added only if the symbol is defined.
				if (TraceRecordingOnRemoteApplication)
				{
					string stQualifiedVariable = string.Format("{0}{1}", GetQualifiedApplicationForTraceRecording(true), stVariable);
					w.AppendWithoutPrefix("{{IF defined (variable:{0})}}", stQualifiedVariable);
					w.AppendWithoutPrefix("{0}.m_usiSize := SIZEOF({1});", stLValue, stQualifiedVariable);
					w.AppendWithoutPrefix("{0}.m_Type := __TYPEOF({1});", stLValue, stQualifiedVariable);
					w.AppendWithoutPrefix("{0}.m_iBitOffset := __BITOFFSET({1});", stLValue, stQualifiedVariable);
					w.AppendWithoutPrefix("{{ELSE}}");

					string stErrMsg = string.Format(Strings.TraceVarMissingInDataSource_Error, stVariable);
					w.AppendWithoutPrefix("{{error '{0}' show_compile}}", stErrMsg);

					w.AppendWithoutPrefix("{{END_IF}}");
				}
				else
				{
					w.AppendWithoutPrefix("{{IF defined (variable:{0})}}", stVariable);
					w.AppendWithoutPrefix("{0}.m_Type := __TYPEOF({1});", stLValue, stVariable);
					w.AppendWithoutPrefix("{0}.m_iBitOffset := __BITOFFSET({1});", stLValue, stVariable);
					w.AppendWithoutPrefix("{{END_IF}}");
				}
			}
		}

		/// <summary>
		/// The message template receives the element instance name as {0} and the variable as {1}.
		/// </summary>
		void AppendVariableErrorMessage(CodeWriter w, string stErrMsg, string stVariable)
		{
			string stErrorMessage = string.Format(stErrMsg, _elem.InstanceName, stVariable);
			w.AppendWithoutPrefix("{{error '{0}' show_compile}}", stErrorMessage);
		}

		/// <summary>
		/// Parameter locations are shown by their visible name; any other value is returned
		/// unchanged.
		/// </summary>
		string GetVariableName(string stVariable)
		{
			string result = stVariable;
			if (ParamHelper.IsParamLoc(stVariable))
			{
				result = ParamHelper.VisibleName(stVariable, false);
			}

			return result;
		}

		void AppendErrors(CodeWriter cw)
		{
			foreach (string i in _lstCompileErrors)
			{
				cw.AppendWithoutPrefix("{{error '{0}' show_compile}}", i);
			}
		}

		/// <summary>
		/// Maps the time-axis and Y-axis scale modes to one flag value. For example,
		/// AutomaticApproximate with Stable gives 8. Any pair not listed falls through to -1.
		/// </summary>
		static int MakeFrontierModeFlag(EAxisScaleMode x, EAxisScaleMode y)
		{
			switch (x)
			{
				case EAxisScaleMode.AutomaticExacltyMatching:
					switch (y)
					{
						case EAxisScaleMode.AutomaticExacltyMatching:
							return 1;
						case EAxisScaleMode.AutomaticApproximate:
							return 18;
						case EAxisScaleMode.Stable:
							return 2;
					}
					break;
				case EAxisScaleMode.AutomaticApproximate:
					switch (y)
					{
						case EAxisScaleMode.AutomaticExacltyMatching:
							return 12;
						case EAxisScaleMode.AutomaticApproximate:
							return 24;
						case EAxisScaleMode.Stable:
							return 8;
					}
					break;
				case EAxisScaleMode.Stable:
					switch (y)
					{
						case EAxisScaleMode.AutomaticExacltyMatching:
							return 4;
						case EAxisScaleMode.AutomaticApproximate:
							return 16;
						case EAxisScaleMode.Stable:
							return 0;
					}
					break;
			}
			return -1;
		}

		/// <summary>
		/// Each Is*Supported property decides whether its CASE branch is emitted; all return true
		/// here.
		/// </summary>
		virtual protected bool IsResetTriggerSupported
		{
			get
			{
				return true;
			}
		}

		virtual protected bool IsStartTraceSupported
		{
			get
			{
				return true;
			}
		}

		virtual protected bool IsStopTraceSupported
		{
			get
			{
				return true;
			}
		}

		virtual protected bool IsSaveTraceSupported
		{
			get
			{
				return true;
			}
		}

		virtual protected bool IsLoadTraceSupported
		{
			get
			{
				return true;
			}
		}

		virtual protected void AddAdditionalStatements(CodeWriter w)
		{
		}

		/// <summary>
		/// The default names below feed the generated declarations and calls; a derived class can
		/// replace them.
		/// </summary>
		virtual protected string ElementCallParamStructure
		{
			get
			{
				return _identifiers.TraceIdentifiers.VisuStructElementCallParamTrace2;
			}
		}

		virtual protected string RequiredIGeneratedCodeCallback
		{
			get
			{
				return _identifiers.TraceIdentifiers.IGeneratedCodeCallback;
			}
		}

		virtual protected string IVisuTracePlotDataImplementation
		{
			get
			{
				return "VisuFbPlotData";
			}
		}

		virtual protected string OwningElementInstanceName
		{
			get
			{
				return "pTrace";
			}
		}

		virtual protected string OwningElementTypeName
		{
			get
			{
				return _identifiers.TraceIdentifiers.VisuFbElemRuntimeTrace;
			}
		}

		virtual protected string LocalCallbackTypeName
		{
			get
			{
				return _identifiers.TraceIdentifiers.VisuFbTraceGeneratedCodeCallbackLocal;
			}
		}

		virtual protected string RemoteCallbackTypeName
		{
			get
			{
				return _identifiers.TraceIdentifiers.VisuFbTraceGeneratedCodeCallbackRemote;
			}
		}

		virtual protected string CallbackInitializeMethod
		{
			get
			{
				return "Initialize";
			}
		}

		virtual protected string AdditionalnitializeMethodParameters
		{
			get
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// {0} becomes the variable array upper bound. The array names declared here must match
		/// those passed by CallbackInitializeArrayParameter.
		/// </summary>
		virtual protected string CallbackInitializeArrayParameterDecl
		{
			get
			{
				return @"    arrTriggerTimestampValues : ARRAY [0..{0}] OF Real;
    arrCursorTimestampValues : ARRAY [0..{0}] OF Real;
";
			}
		}

		/// <summary>
		/// Inserted into the Initialize call at {5}, ending with a comma, so the next argument
		/// follows directly.
		/// </summary>
		virtual protected string CallbackInitializeArrayParameter
		{
			get
			{
				return @"parrTriggerTimestampValues := ADR(arrTriggerTimestampValues),
                    parrCursorTimestampValues := ADR(arrCursorTimestampValues),";
			}
		}

		/// <summary>
		/// Refers to pTrace directly, matching the default OwningElementInstanceName, so overriding
		/// one means overriding the other.
		/// </summary>
		virtual protected void CreateInitializationStatementsAssignOwner(CodeWriter w)
		{
			w.AppendWithoutPrefix("generatedCodeCallbackInst.m_pOwningTrace := pTrace;");
		}

		virtual protected string AppearanceSettingsConfMinValMember
		{
			get
			{
				return "m_rMinVal";
			}
		}

		virtual protected string AppearanceSettingsConfMaxValMember
		{
			get
			{
				return "m_rMaxVal";
			}
		}

		virtual protected string AppearanceSettingsConfRangeMember
		{
			get
			{
				return "m_rRange";
			}
		}


		/// <summary>
		/// Remote recording passes the address of the read-config array, which only
		/// AdditionalDeclarations declares; local recording passes 0.
		/// </summary>
		virtual protected string AdditionalVariablesArrayAssignment
		{
			get
			{
				if (TraceRecordingOnRemoteApplication)
				{
					return "ADR(arrItfTraceMgrVariablesForReadConfig)";
				}

				return "0";
			}
		}

		/// <summary>
		/// The loop runs from 0 to CountVariables - 1, so with no variables it is 0 TO -1 and does
		/// nothing.
		/// </summary>
		virtual protected void AppendAdditionalVariablesArrayInitialization(CodeWriter w)
		{
			if (TraceRecordingOnRemoteApplication)
			{
				w.AppendWithoutPrefix(@"FOR i := 0 TO {0} - 1 DO
                                                arrItfTraceMgrVariablesForReadConfig[i] := arrTraceMgrVariablesImplForReadConfig[i];
                                            END_FOR", CountVariables);
			}
		}

		virtual protected void AddAdditionalErrorPragmas(CodeWriter w)
		{
		}

		/// <summary>
		/// The returned error container is stored in the call parameter structure.
		/// AdditionalnitializeMethodParameters is appended right after the array argument, so any
		/// non-empty override must begin with a comma.
		/// </summary>
		protected void CreateInitializationStatementsCallbackInitialize(CodeWriter w)
		{
			AppendAdditionalVariablesArrayInitialization(w);

			w.AppendWithoutPrefix(
				@"pElementCallParam^.itfErrorContainer := generatedCodeCallback.{4}(
                    udiBufferEntries := {0},
                    udiBufferPerVariable := {1},
                	parrPlotData := ADR(arrPlotData),
                    parrPlotAxisY1 := ADR(arrPlotAxisY1),
                    parrPlotDiagram := ADR(arrPlotDiagram),
                    parrPlot := ADR(arrPlot),
                    iCountVariables := {2},
                    {5}
                    pArrItfTraceMgrVariables := {3}{6});",
                _traceMgrPacket.BufferEntries,
                _traceMgrPacket.BufferPerVariable,
                CountVariables,
                AdditionalVariablesArrayAssignment,
				CallbackInitializeMethod,
				CallbackInitializeArrayParameter,
				AdditionalnitializeMethodParameters);
		}

        /// <summary>
        /// From 3.5.3 on, the function form is used when the function and all three output members
        /// exist; otherwise the method form is used. Both write the returned timestamp back to
        /// dwTimeStamp.
        /// </summary>
        protected virtual void CreateInitializationStatementsCallbackUpdate(CodeWriter w)
        {
            if (CompilerVersions.GE_V35_3)
            {
                w.AppendWithoutPrefix("{{IF defined(pou:VisuFctReadTraceMgrPacket) AND defined(variable:pElementCallParam^.udiTraceState) AND defined(variable:pElementCallParam^.udiTriggerState) AND defined(variable:pElementCallParam^.eUsecase)}}");
                w.AppendWithoutPrefix(FunctionCallVisuVisuFctReadTraceMgrPacket);
                w.AppendWithoutPrefix("{{ELSE}}");
                w.AppendWithoutPrefix(MethodCallReadTraceMgrPacket);
                w.AppendWithoutPrefix("{{END_IF}}");
            }
            else
            {
				w.AppendWithoutPrefix(MethodCallReadTraceMgrPacket);
            }
        }

		/// <summary>
		/// Besides the timestamp and error, this form also reports trace state, trigger state and
		/// use case.
		/// </summary>
		private string FunctionCallVisuVisuFctReadTraceMgrPacket
		{
			get
			{
				return @"pElementCallParam^.dwTimeStamp := VisuFctReadTraceMgrPacket(
                            itfGeneratedCodeCallback := generatedCodeCallback,
                            dwCursorTimeStamp        := pElementCallParam^.dwTimeStamp,
                            error                    => error,
                            udiTraceState            => pElementCallParam^.udiTraceState,
                            udiTriggerState          => pElementCallParam^.udiTriggerState,
                            eUsecase                 => pElementCallParam^.eUsecase
                        );";
			}
		}

		private string MethodCallReadTraceMgrPacket
		{
			get
			{
                return @"pElementCallParam^.dwTimeStamp := generatedCodeCallback.ReadTraceMgrPacket(
                    dwCursorTimeStamp := pElementCallParam^.dwTimeStamp,
                    error => error);";
			}
		}

		/// <summary>
		/// Remote only: one byte array per variable of 12 bytes per buffered value. For example,
		/// BufferPerVariable 100 gives ARRAY[0..1199] OF BYTE.
		/// </summary>
		protected string DataserverBufferArray
		{
			get
			{
				string stResult = string.Empty;

				if (TraceRecordingOnRemoteApplication)
				{
					StringBuilder stbBufferDecl = new StringBuilder();
					int iVarCount = CountVariables;
					for (int i = 0; i < iVarCount; ++i)
					{
						stbBufferDecl.AppendLine(string.Format("arrbyBuffer{0} : ARRAY[0..{1}] OF BYTE;", i, 12u * _traceMgrPacket.BufferPerVariable - 1u));
					}

					stResult = stbBufferDecl.ToString();
				}

				return stResult;
			}
		}

		/// <summary>
		/// Remote only: the per-variable buffers plus read-config arrays sized like the other
		/// per-variable arrays. Local recording adds nothing.
		/// </summary>
		virtual protected string AdditionalDeclarations
		{
			get
			{
				string stResult = string.Empty;

				if (TraceRecordingOnRemoteApplication)
				{
					StringBuilder stbResult = new StringBuilder();

					stbResult.Append(DataserverBufferArray);

					stbResult.AppendLine(string.Format(@"
	arrItfTraceMgrVariablesForReadConfig : ARRAY [0..{0}] OF {1};
	arrTraceMgrVariablesImplForReadConfig : ARRAY [0..{0}] OF {2};
",
				VariableArrayUpperBound,
				_identifiers.TraceIdentifiers.ITraceMgrVariable,
				_identifiers.TraceIdentifiers.VisuFbTraceMgrVariable));

					stResult = stbResult.ToString();
				}

				return stResult;
			}
		}

		/// <summary>
		/// The packet's buffer entry count as decimal text, written into m_udiBufferEntries.
		/// </summary>
		virtual protected string BufferEntries
		{
			get
			{
				return _traceMgrPacket.BufferEntries.ToString();
			}
		}
	}
}
