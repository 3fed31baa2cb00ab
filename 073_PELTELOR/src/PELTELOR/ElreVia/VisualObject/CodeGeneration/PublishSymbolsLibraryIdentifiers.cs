
/*
 * Supplies fixed text names of library symbols through the ILibraryIdentifiers interface: types,
 * functions, global instance names, constants and version flags. The outer class returns most
 * names directly and hands out eight private nested objects, one for each group of related names,
 * such as trace, table, alarm table, element info, version, animation, interface ids and
 * interfaces. Each instance builds its own set of these objects in field initializers and never
 * replaces them, so every getter returns the same reference or text on each call. Alarm-table
 * names are the only ones that vary, and they depend on the global CompilerVersions flags read at
 * call time. Equality and hashing treat all instances as interchangeable.
 */
namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    /// <summary>
    /// Has no constructor logic or mutable state, so a new instance holds nothing that differs from
    /// any other instance.
    /// </summary>
    internal class PublishSymbolsLibraryIdentifiers : ILibraryIdentifiers {

		#region ILibraryIdentifiers Members

        /// <summary>
        /// These eight group properties return the objects created in the field initializers below.
        /// Callers that keep a reference get the same object on later reads from the same instance.
        /// </summary>
        public ILibraryTraceIdentifiers TraceIdentifiers {
        	get { return _traceIdents; }
        }
        public ILibraryTableIdentifiers TableIdentifiers {
    		get { return _tableIdents; }
    	}
        public ILibraryAlarmTableIdentifiers AlarmTableIdentifiers {
    		get { return _alarmtableIdents; }
    	}
        public ILibraryElementInfoIdentifiers ElementInfoIdentifiers {
    		get { return _elemInfoIdents; }
    	}
        public ILibraryVersionVariables VersionIdentifiers {
    		get { return _versionIdents; }
    	}
    	public ILibraryAnimationFbIdentifiers AnimationIdentifiers {
    		get { return _animationIdents; }
    	}
    	public ILibraryInterfaceIds InterfaceIds {
    		get { return _interfaceIds; }
    	}
    	public ILibraryInterfaces Interfaces {
    		get { return _interfaces; }
    	}
    	
        /// <summary>
        /// The C# property name and the returned text differ here: the returned name has a "_Base"
        /// suffix. Callers must use the returned text, not the property name.
        /// </summary>
        public string LinearMemManInitForOnlineChange {
    		get{ return "LinearMemManInitForOnlineChange_Base"; }
    	}
        public string VisuStructClientData {
        	get { return "VisuStructClientData"; }
        }
        public string VisuStructElementCallParam {
    		get { return "VisuStructElementCallParam"; }
    	}
        public string VisuStructPoint {
    		get { return "VisuStructPoint"; }
    	}
        public string VisuStructBackgroundAndStaticElementDrawing {
    		get { return "VisuStructBackgroundAndStaticElementDrawing"; }
    	}
    	public string Visu_FctCallFrameSetPathElementInfo{
    		get {return "Visu_FctCallFrameSetPathElementInfo"; }
    	}
    	public string Visu_FctGetVisuType {
    		get {return "Visu_FctGetVisuType"; }
    	}
        public string VisuStructFont {
    		get { return "VisuStructFont"; }
    	}
    	/// <summary>
    	/// Names beginning with "g_" are returned for properties naming instances, such as
    	/// VisuManagerInst, MemoryManagerInst and VisuSettingsItf. Type-like properties return the
    	/// bare name instead.
    	/// </summary>
    	public string VisuManagerInst {
    		get { return "g_VisuManager_Inst"; }
    	}
    	public string VisuEnumCursor{
    		get { return "VisuEnumCursor"; } 
    	}
    	public string Visu_FbComplexElementCallBase{
    		get { return "Visu_FbComplexElementCallBase"; } 
    	}
    	public string Visu_StructElementInfo {
    		get { return "Visu_StructElementInfo"; }
    	}
        public string VisuStructSimpleRectangle {
        	get { return "VisuStructSimpleRectangle"; }
        }
    	public string VisuFbCommandBuffer {
    		get { return "VisuFbCommandBuffer"; }
    	}
    	public string VisuGlobalDynamicTextTranslator {
    		get { return "VisuGlobalDynamicTextTranslator"; }
    	}
        public string LinearMemoryManager {
        	get { return "LinearMemoryManager"; }
        }
    	public string Visu_FbSettingsMgr_Base {
			get { return "Visu_FbSettingsMgr_Base"; }
		}
		public string VisuStructEvent {
			get { return "VisuStructEvent"; }
		}
		public string VisuFbAnalyzeTextVars {
			get { return "VisuFbAnalyzeTextVars"; }
		}
		public string VisuStructColors {
			get { return "VisuStructColors"; }
		}
		public string VisuStructElementLook {
			get { return "VisuStructElementLook"; }
		}
		public string VisuEnumHorizontalAlignment {
			get { return "VisuEnumHorizontalAlignment"; }
		}
		
		public string VisuEnumVerticalAlignment {
			get { return "VisuEnumVerticalAlignment"; }
		}

        /// <summary>
        /// The property name is spelled "Addtional", but the returned text is
        /// "g_AdditionalClientDataManager". Anything that looks the member up by name must use the
        /// property spelling.
        /// </summary>
        public string AddtionalClientDataManagerInst {
			get{ return "g_AdditionalClientDataManager"; }
		}
		public string MemoryManagerInst {
			get{ return "g_MemoryManager"; }
		}
		public string Visu_FctGetMaximalElementsInList {
			get{ return "Visu_FctGetMaximalElementsInList"; }
		}
		public string Visu_FctGetMaximalElements {
			get{ return "Visu_FctGetMaximalElements"; }
		}
		public string Visu_FctInvalidateAll {
			get{ return "Visu_FctInvalidateAll"; }
		}
		public string Visu_HandleOnlineChangeForClients {
			get{ return "Visu_HandleOnlineChangeForClients"; }
		}
		public string Visu_FctAssignElemNumbers {
			get{ return "Visu_FctAssignElemNumbers"; }
		}
		public string Visu_FctDeriveMaximalElementCountInAllVisus {
			get{ return "Visu_FctDeriveMaximalElementCountInAllVisus"; }
		}
		/// <summary>
		/// These constant-like names are returned in upper case with underscores, unlike the
		/// mixed-case property names. For example, Visu_Dbf_Fixed yields "VISU_DBF_FIXED".
		/// </summary>
		public string Visu_Dbf_Fixed {
			get{ return "VISU_DBF_FIXED"; }
		}
		public string Visu_Dbf_NoBgColor {
			get{ return "VISU_DBF_NOBGCOLOR"; }
		}
		public string Visu_FctHandleVisuBackground {
			get{ return "Visu_FctHandleVisuBackground"; }
		}
		public string Visu_FctDrawBackgroundAndStaticElements {
			get{ return "Visu_FctDrawBackgroundAndStaticElements"; }
		}
		public string Visu_FctDrawBackgroundAndStaticElements2 {
			get{ return "Visu_FctDrawBackgroundAndStaticElements2"; }
		}
		public string Visu_Vf_SetFullRepaint {
			get{ return "VISU_VF_SETFULLREPAINT"; }
		}
		/// <summary>
		/// Returns the literal "NULL" as text, not a null reference. Callers that emit it get a
		/// symbol name rather than an empty value.
		/// </summary>
		public string Null {
			get{ return "NULL"; }
		}
		public string VisuSettingsItf {
			get{ return "g_VisuSettings"; }
		}
		public string Visu_Complex_Init {
			get{ return "VISU_COMPLEX_INIT"; }
		}
		public string Visu_Complex_Update {
			get{ return "VISU_COMPLEX_UPDATE"; }
		}
		public string Visu_Resources {
			get{ return "Visu_Resources"; }
		}
		public string Visu_OtherComponents {
			get{ return "Visu_OtherComponents"; }
		}
		public string Visu_FctResourcesExitHelp {
			get{ return "Visu_FctResourcesExitHelp"; }
		}
		public string VisuStructDynamicTexts {
			get{ return "VisuStructDynamicTexts"; }
		}
		public string Visu_FctForwardElementInfoCall {
			get{ return "Visu_FctForwardElementInfoCall"; }
		}
		public string Visu_Prg {
			get{ return "Visu_Prg"; }
		}	
		public string Visu_TypeString {
			get{ return "Visu_TypeString"; }
		}
		/// <summary>
		/// The property name has an underscore after "Visu", but the returned text
		/// "VisuEnumPaintFlags" has none.
		/// </summary>
		public string Visu_EnumPaintFlags {
			get{ return "VisuEnumPaintFlags"; }
		}
		public string DefaultKeyhandlerItf {
			get{ return "g_DefaultKeyHandler"; }
		}
		public string InitOnStartupInstance {
			get{ return "g_InitOnStartup"; }
		}
		public string ICallOnInitialize {
			get{ return "ICallOnInitialize"; }
		}
		public string Visu_FctBuildMouseEventOnElem {
			get{ return "Visu_FctBuildMouseEventOnElem"; }
		}
		public string VisuEnum_StyleEntryType {
			get { return "VisuEnum_StyleEntryType"; }
		}
		public string VisuStruct_StyleEntry {
			get { return "VisuStruct_StyleEntry"; }
		}
		public string VisualizationStyle {
			get{ return "VisualizationStyle"; }
		}
		/// <summary>
		/// StandardConcat and StandardLen return the bare standard function names "CONCAT" and
		/// "LEN", with no library prefix.
		/// </summary>
		public string StandardConcat {
			get{ return "CONCAT"; }
		}
		public string StandardLen {
			get{ return "LEN"; }
		}
		public string VisuFctGetTypeSize {
			get{ return "VisuFctGetTypeSize"; }
		}
		public string Visu_FctActivateDataServerVar {
			get{ return "Visu_FctActivateDataServerVar"; }
		}
		public string Visu_DialogResult {
			get{ return "Visu_DialogResult"; }
		}
		/// <summary>
		/// The declaration name and the reference name are kept as separate properties.
		/// DynamicTextTranslatorInstRef below reads this one, so both currently yield
		/// "g_DynamicTextTranslator" and change together.
		/// </summary>
		public string DynamicTextTranslatorInstDecl {
			get{ return "g_DynamicTextTranslator"; }
		}
		/// <summary>
		/// Delegates to DynamicTextTranslatorInstDecl instead of repeating the literal, so an edit
		/// to the declaration name also changes every reference.
		/// </summary>
		public string DynamicTextTranslatorInstRef {
			get{ return DynamicTextTranslatorInstDecl; }
		}
		public string VisuFctCalculateSurroundingSimpleRectOfElemArray {
			get{ return "VisuFctCalculateSurroundingSimpleRectOfElemArray"; }
		}
		public string VisuStructArrayAddresses {
			get{ return "VisuStructArrayAddresses"; }
		}
		public string VisuStructTwoDimensionalArrayElementCallParam {
			get{ return "VisuStructTwoDimensionalArrayElementCallParam"; }
		}
		
		public string VisuFbAnalyzeTwoDimensionalArray {
			get{ return "VisuFbAnalyzeTwoDimensionalArray"; }
		}
		
		public string VisuEnumArrayType {
			get{ return "VisuEnumArrayType"; }
		}

        #endregion
        
        /// <summary>
        /// Any non-null PublishSymbolsLibraryIdentifiers, including an instance of a derived class,
        /// compares equal, because the shown members hold no per-instance data. A null argument or
        /// an object of an unrelated type gives false.
        /// </summary>
        public override bool Equals(object obj) {
        	PublishSymbolsLibraryIdentifiers other = obj as PublishSymbolsLibraryIdentifiers;
        	if (other == null)
        		return false;
        	// everything beside the actual object type is static...
        	return true;
        }
        
        /// <summary>
        /// Every instance returns the hash of the class's Type object, which is constant for the
        /// run. This keeps hashing consistent with Equals, where all instances are equal.
        /// </summary>
        public override int GetHashCode() {
        	return typeof(PublishSymbolsLibraryIdentifiers).GetHashCode();
        }
        
        /// <summary>
        /// Each group object is created when the outer instance is constructed and is only read
        /// afterwards. The getters above therefore never return null.
        /// </summary>
        private ILibraryTraceIdentifiers _traceIdents = new TraceIdentifiersImpl();
        private ILibraryTableIdentifiers _tableIdents = new TableIdentifiersImpl();
        private ILibraryAlarmTableIdentifiers _alarmtableIdents = new AlarmTableIdentifiersImpl();
        private ILibraryElementInfoIdentifiers _elemInfoIdents = new ElemInfoIdentifiersImpl();
        private ILibraryVersionVariables _versionIdents = new VersionIdentifiersImpl();
        private ILibraryAnimationFbIdentifiers _animationIdents = new AnimationFbIdentifiers();
        private ILibraryInterfaceIds _interfaceIds = new InterfaceIdsIdentifiersImpl();
        private ILibraryInterfaces _interfaces = new InterfacesIdentifiersImpl();

        /// <summary>
        /// Some trace names are returned with the "VisuElemTrace." prefix, for example
        /// ITraceMgrVariable gives "VisuElemTrace.ITraceMgrVariable". Others, such as
        /// VisuFbElemTrace and the GeneratedCodeCallback function blocks, are returned without a
        /// prefix.
        /// </summary>
        private class TraceIdentifiersImpl : ILibraryTraceIdentifiers {
    		public string VisuFbElemTrace {
    			get { return "VisuFbElemTrace"; }
    		}
    		public string VisuFbElemRuntimeTrace {
    			get { return "VisuFbElemRuntimeTrace"; }
    		}
    		public string VisuStructTraceVarInfo {
    			get{ return "VisuStructTraceVarInfo"; }
    		}
    		public string VisuStructElementCallParamTrace {
    			get{ return "VisuStructElementCallParamTrace"; }
    		}
    		/// <summary>
    		/// A separate property returns the "2" variant of the trace call parameter structure,
    		/// so the name without the suffix and the one with it can both be requested.
    		/// </summary>
    		public string VisuStructElementCallParamTrace2 {
    			get{ return "VisuStructElementCallParamTrace2"; }
    		}
    		public string ITraceMgrVariable {
    			get{ return "VisuElemTrace.ITraceMgrVariable"; }
    		}
    		public string VisuFbTraceMgrVariable {
    			get{ return "VisuElemTrace.VisuFbTraceMgrVariable"; }
    		}
    		public string IGeneratedCodeCallback {
    			get{ return "VisuElemTrace.IGeneratedCodeCallback";}
    		}
    		public string IGeneratedCodeCallback3 {
    			get{ return "VisuElemTrace.IGeneratedCodeCallback3";}
    		}
    		public string VisuFbTraceMgrPacket {
    			get{ return "VisuElemTrace.VisuFbTraceMgrPacket"; }
    		}
    		public string VisuStructElementCallError {
    			get{ return "VisuElemTrace.VisuStructElementCallError"; }
    		}
    		public string ETriggerFlags {
    			get{ return "VisuElemTrace.ETriggerFlags"; }
    		}
    		public string EAddressFlags {
    			get{ return "VisuElemTrace.EAddressFlags"; }
    		}
    		public string VisuFbPlotAxis {
    			get{ return "VisuElemTrace.VisuFbPlotAxis"; }
    		}
    		public string VisuFbPlotDiagram{
    			get{ return "VisuElemTrace.VisuFbPlotDiagram"; }
    		}
    		public string VisuFbPlot {
    			get{ return "VisuElemTrace.VisuFbPlot"; }
    		}
    		public string VisuFbTraceGeneratedCodeCallbackLocal {
    			get{ return "VisuFbTraceGeneratedCodeCallbackLocal"; }
    		}
    		public string VisuFbTraceGeneratedCodeCallbackRemote{
    			get{ return "VisuFbTraceGeneratedCodeCallbackRemote"; }
    		}
    		public string TrendFbTraceGeneratedCodeCallbackLocal {
    			get{ return "TrendFbTraceGeneratedCodeCallbackLocal"; }
    		}
    		public string TrendFbTraceGeneratedCodeCallbackRemote{
    			get{ return "TrendFbTraceGeneratedCodeCallbackRemote"; }
    		}
    		public string VisuFctGetStringApproxMeasurer {
    			get{ return "VisuElemTrace.VisuFctGetStringApproxMeasurer"; }
    		}
    		public string VisuFctSetFontInformation {
    			get{ return "VisuElemTrace.VisuFctSetFontInformation"; }
    		}
    		public string VisuFbElemTrend {
    			get{ return "VisuFbElemTrend"; }
    		}
    		public string TrendStructElementCallParam {
				get { return "TrendStructElementCallParam"; }
			}
    	}
         /// <summary>
         /// VisuStructElementCallParam here returns the same text as the outer class's property of
         /// that name. Both read the same literal, not each other, so they must be edited together.
         /// </summary>
         private class TableIdentifiersImpl : ILibraryTableIdentifiers {
    		public string VisuFbElemTable {
    			get { return "VisuFbElemTable"; }
    		}
    		public string VisuStructElementCallParam {
    			get { return "VisuStructElementCallParam"; }
    		}
    	}
        /// <summary>
        /// Holds the only names in this class that change with compiler version. The branches below
        /// choose a prefixed or unprefixed form each time the getter runs.
        /// </summary>
        private class AlarmTableIdentifiersImpl : ILibraryAlarmTableIdentifiers {
    		public string VisuFbElemAlarmTabularElement {
    			get{ return "VisuFbElemAlarmTabularElement"; }
    		}
    		public string VisuStructAlarmTableElementCallParam3 {
    			get{ return "VisuStructAlarmTableElementCallParam3"; }
    		}
		    public string Alarm {
    			get{ return "Alarm"; }
    		}
			/// <summary>
			/// When CompilerVersions.GE_V35_1 is true, the name is returned with the
			/// "VisuElemsAlarm." prefix, otherwise as the bare name. The flag is read on every
			/// call, so the result follows its current value.
			/// </summary>
			public string IGeneratedCodeCallback {
				get {
					if (CompilerVersions.GE_V35_1)
						return "VisuElemsAlarm.IGeneratedCodeCallback";
					else
						return "IGeneratedCodeCallback";
				}
			}
			public string IAlarmMetaObjectStub3 {
				get { return "IAlarmMetaObjectStub3"; }
			}
			public string VisuFbAlarmMetaObjectStub {
				get {return "VisuFbAlarmMetaObjectStub"; }
			}
			/// <summary>
			/// This getter and the next one depend on GE_V35_3, not GE_V35_1. With GE_V35_1 true
			/// and GE_V35_3 false, IGeneratedCodeCallback comes back prefixed while these two come
			/// back bare.
			/// </summary>
			public string VisuFctSetFontInformation {
				get {
					if (CompilerVersions.GE_V35_3)
						return "VisuElemsAlarm.VisuFctSetFontInformation";
					else
						return "VisuFctSetFontInformation";
				}
			}
			public string VisuFctGetStringApproxMeasurer {
				get {
					if (CompilerVersions.GE_V35_3)
						return "VisuElemsAlarm.VisuFctGetStringApproxMeasurer";
					else
						return "VisuFctGetStringApproxMeasurer";
				}
			}


    	}
		 /// <summary>
		 /// Element-info names are all upper-case constants starting with "VISU_ELEMINFO_". For
		 /// example, ResultOk yields "VISU_ELEMINFO_SERVICE_HANDLED_OK".
		 /// </summary>
		 private class ElemInfoIdentifiersImpl : ILibraryElementInfoIdentifiers {
			public string MaxSubElemCount {
				get{ return "VISU_ELEMINFO_MAXSUBELEMENTCOUNT"; }
			}
			public string SetFramePath {
				get{ return "VISU_ELEMINFO_SETFRAMEPATH"; }
			}
			public string ResultOk {
				get{ return "VISU_ELEMINFO_SERVICE_HANDLED_OK"; }
			}
			public string ResultServiceUnknown {
				get{ return "VISU_ELEMINFO_SERVICE_UNKNOWN"; }
			}

			public string DataServerConfiguration {
    			get{ return "VISU_ELEMINFO_DATASERVERDATACONFIGURATION"; }
    		}
			
			public string VisuVisibility {
				get{ return "VISU_ELEMINFO_VISUVISIBILITY"; }
			}

			public string AssignInitValues{
				get{return "VISU_ELEMINFO_ASSIGNINITVALUES";}
			}
			
			public string NestedEditElement {
				get{ return "VISU_ELEMINFO_GET_NESTED_EDITELEMENT"; }
			}
			
			public string SetDialogFlags {
				get { return "VISU_ELEMINFO_SETDIALOGFLAGS"; }
			}
			
			public string SetDialogInterfaceValues {
				get { return "VISU_ELEMINFO_SETDIALOGINTERFACEVALUES"; }
			}
		}
    	 /// <summary>
    	 /// Each property returns the name of a version flag, not a version number. For example,
    	 /// VisuElemBase_3_2_0_0 yields "_VISUELEMBASE_VERSION_LARGEROREQUAL_3_2_0_0_".
    	 /// </summary>
    	 private class VersionIdentifiersImpl : ILibraryVersionVariables {
			public string VisuElemBase_3_1_2_0 {
				get { return "_VISUELEMBASE_VERSION_LARGEROREQUAL_3_1_2_0_"; }
			}
			public string VisuElemBase_3_1_3_0 {
				get { return "_VISUELEMBASE_VERSION_LARGEROREQUAL_3_1_3_0_"; }
			}
			public string VisuElemBase_3_2_0_0 {
				get { return "_VISUELEMBASE_VERSION_LARGEROREQUAL_3_2_0_0_"; }
			}
			public string VisuElemBase_3_3_2_0 {
				get { return "_VISUELEMBASE_VERSION_LARGEROREQUAL_3_3_2_0_"; }
			}
			public string VisuElemBase_3_4_2_0 {
				get { return "_VISUELEMBASE_VERSION_LARGEROREQUAL_3_4_2_0_"; }
			}
			public string VisuElemBase_3_4_4_0 {
				get { return "_VISUELEMBASE_VERSION_LARGEROREQUAL_3_4_4_0_"; }
			}
            public string VisuElemBase_3_5_4_0 {
                get { return "_VISUELEMBASE_VERSION_LARGEROREQUAL_3_5_4_0_"; }
            }
			/// <summary>
			/// Unlike the VisuElemBase entries, the VisuInputs flags are qualified with
			/// "Visu_Inputs_Versions." and have no trailing underscore.
			/// </summary>
			public string VisuInputs_3_3_1_0 {
				get { return "Visu_Inputs_Versions._VISUINPUTS_VERSION_LARGEROREQUAL_3_3_1_0"; }
			}
			public string VisuInputs_3_3_2_0 {
				get { return "Visu_Inputs_Versions._VISUINPUTS_VERSION_LARGEROREQUAL_3_3_2_0"; }
			}
		}
		/// <summary>
		/// VisuFbAnalyzeTextVars returns the same text as the outer class's VisuFbAnalyzeTextVars
		/// property. Each holds its own literal, so the two must be kept in step by hand.
		/// </summary>
		private class AnimationFbIdentifiers : ILibraryAnimationFbIdentifiers {
			public string VisuFbAnalyzeColorVars {
				get{ return "VisuFbAnalyzeColorVars"; }
			}
			public string VisuFbAnalyzeTextPropertyVars {
				get{ return "VisuFbAnalyzeTextPropertyVars"; }
			}
			public string VisuFbAnalyzeLookVars {
				get{ return "VisuFbAnalyzeLookVars"; }
			}
			public string VisuFbAnalyzeStateVars {
				get{ return "VisuFbAnalyzeStateVars"; }
			}
			public string VisuFbAnalyzeTextVars {
				get { return "VisuFbAnalyzeTextVars"; }
			}
		}
		/// <summary>
		/// The property names use "Visualization", but the returned text uses "Visualisation", for
		/// example "InterfaceIds.Visualisation". Callers must use the returned strings.
		/// </summary>
		private class InterfaceIdsIdentifiersImpl : ILibraryInterfaceIds {
			public string Visualization {
				get { return "InterfaceIds.Visualisation"; }
			}
			public string VisualElement {
				get { return "InterfaceIds.VisualElement"; }
			}
			public string VisualizationDialog {
				get { return "InterfaceIds.VisualisationDialog"; }
			}
		}
		/// <summary>
		/// The interface names are returned unqualified. The "Visualisation" spelling in the
		/// returned text matches the id names above, not these property names.
		/// </summary>
		private class InterfacesIdentifiersImpl : ILibraryInterfaces {
			public string IVisualization {
				get { return "IVisualisation"; }
			}
			public string IVisualElement {
				get { return "IVisualElement"; }
			}
			public string IVisualizationDialog {
				get { return "IVisualisationDialog"; }
			}
			public string IDialogManager {
				get { return "IDialogManager"; }
			}
			public string IVisuTextTranslator {
				get { return "IVisuTextTranslator"; }
			}
			public string IComplexElementCall {
				get { return "IComplexElementCall"; }
			}
		}
    }
}
