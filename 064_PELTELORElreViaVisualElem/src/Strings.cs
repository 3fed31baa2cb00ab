// The string resources of the visual elements (Strings.resx beside this file); the designer-made
// class was missing from the source.
namespace PELTELOR.ElreVia.VisualElem
{
	/// <summary>
	/// A static class with no instance state. Each property below passes its own name as the
	/// resource key, so the C# name and the entry in the .resx must be spelled exactly alike;
	/// matching is case-sensitive because the manager's IgnoreCase stays at its default of false. A
	/// key with no entry in any culture returns null instead of throwing. A base name that matches
	/// no embedded resource makes the first lookup throw MissingManifestResourceException.
	/// </summary>
	internal class Strings
	{
		/// <summary>
		/// Backing field for the one manager that every property shares. It starts as null, is
		/// filled on the first read of ResourceManager, and is reused for the rest of the process.
		/// </summary>
		private static global::System.Resources.ResourceManager s_resourceMan;

		/// <summary>
		/// Builds the manager lazily from a base name and this class's own assembly. The base name
		/// must equal the manifest name of the embedded resources, which the build forms from the
		/// default namespace plus the file name. Renaming or moving the .resx, or changing the
		/// namespace, therefore breaks every lookup below. Satellite assemblies for other cultures
		/// are looked up relative to this same assembly.
		/// </summary>
		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				// This is the lazy initialisation, and it takes no lock. Two threads reading first
				// at the same moment may each construct a manager; the later assignment is the one
				// kept, and both managers read the same resources.
				if (s_resourceMan == null)
					s_resourceMan = new global::System.Resources.ResourceManager("PELTELOR.ElreVia.VisualElem.Strings", typeof(Strings).Assembly);
				// After the first call, this return of the cached instance is the only path the
				// getter takes.
				return s_resourceMan;
			}
		}

		/// <summary>
		/// Null until something sets it. While null, every GetString and GetObject call below
		/// resolves against the calling thread's CurrentUICulture, so one property can yield
		/// different languages on different threads. Because the property is static, setting it
		/// pins every lookup in this class to one culture for the whole process. Lookups fall back
		/// from a specific culture, for example de-DE, to its neutral parent de, and then to the
		/// default resources in the main assembly.
		/// </summary>
		internal static global::System.Globalization.CultureInfo Culture { get; set; }

		/// <summary>
		/// Each getter asks the manager again on every access and stores nothing itself. A change
		/// to Culture therefore shows on the next read, while a caller that kept an earlier
		/// returned string keeps its old language.
		/// </summary>
		internal static string AccessRights { get { return ResourceManager.GetString("AccessRights", Culture); } }
		internal static string AlarmTableColumnMessage_Title { get { return ResourceManager.GetString("AlarmTableColumnMessage_Title", Culture); } }
		internal static string AlarmTableColumnTimestamp_Title { get { return ResourceManager.GetString("AlarmTableColumnTimestamp_Title", Culture); } }
		internal static string All_Text { get { return ResourceManager.GetString("All_Text", Culture); } }
		internal static string AngleRangeGreater350_Message { get { return ResourceManager.GetString("AngleRangeGreater350_Message", Culture); } }
		internal static string AppearanceSavedAsDefault { get { return ResourceManager.GetString("AppearanceSavedAsDefault", Culture); } }
		internal static string Applications { get { return ResourceManager.GetString("Applications", Culture); } }
		internal static string ArrayBoundsInvalidOperator_Message { get { return ResourceManager.GetString("ArrayBoundsInvalidOperator_Message", Culture); } }
		internal static string ArrayPropertyArrayOfStruct_Text { get { return ResourceManager.GetString("ArrayPropertyArrayOfStruct_Text", Culture); } }
		internal static string ArrayPropertyNumericBaseType_Text { get { return ResourceManager.GetString("ArrayPropertyNumericBaseType_Text", Culture); } }
		internal static string ArrayPropertyOneDimensional_Text { get { return ResourceManager.GetString("ArrayPropertyOneDimensional_Text", Culture); } }
		internal static string ArrayPropertyTwoDimensional_Text { get { return ResourceManager.GetString("ArrayPropertyTwoDimensional_Text", Culture); } }
		internal static string AttachedVisuElementHtmlDocu_Text { get { return ResourceManager.GetString("AttachedVisuElementHtmlDocu_Text", Culture); } }
		internal static string Category_Standard { get { return ResourceManager.GetString("Category_Standard", Culture); } }
		internal static string ChangeArrayVariable_Message { get { return ResourceManager.GetString("ChangeArrayVariable_Message", Culture); } }
		/// <summary>
		/// This key is separate from ChangeArrayVariable_Message on the line above. The trailing 1
		/// is part of the key, so both entries have to exist in the resources for both properties
		/// to return text.
		/// </summary>
		internal static string ChangeArrayVariable_Message1 { get { return ResourceManager.GetString("ChangeArrayVariable_Message1", Culture); } }
		internal static string ChangeLanguageInput_Description { get { return ResourceManager.GetString("ChangeLanguageInput_Description", Culture); } }
		internal static string ChangeLanguageInput_Name { get { return ResourceManager.GetString("ChangeLanguageInput_Name", Culture); } }
		internal static string ChangeVisu_Description { get { return ResourceManager.GetString("ChangeVisu_Description", Culture); } }
		internal static string ChangeVisu_Name { get { return ResourceManager.GetString("ChangeVisu_Name", Culture); } }
		internal static string CheckboxDefaultName { get { return ResourceManager.GetString("CheckboxDefaultName", Culture); } }
		internal static string CommandColumn_Title { get { return ResourceManager.GetString("CommandColumn_Title", Culture); } }
		internal static string Configure { get { return ResourceManager.GetString("Configure", Culture); } }
		internal static string Conversion { get { return ResourceManager.GetString("Conversion", Culture); } }
		internal static string ConversionNodeDesc { get { return ResourceManager.GetString("ConversionNodeDesc", Culture); } }
		internal static string DeviceNoTraceComponent { get { return ResourceManager.GetString("DeviceNoTraceComponent", Culture); } }
		internal static string DialogNotInstantiatedOnPlcPattern { get { return ResourceManager.GetString("DialogNotInstantiatedOnPlcPattern", Culture); } }
		internal static string DialogParameterName_Label { get { return ResourceManager.GetString("DialogParameterName_Label", Culture); } }
		internal static string DialogParameterType_Label { get { return ResourceManager.GetString("DialogParameterType_Label", Culture); } }
		internal static string DialogParameterValue_Label { get { return ResourceManager.GetString("DialogParameterValue_Label", Culture); } }
		internal static string DialogToCloseNotFound_Error { get { return ResourceManager.GetString("DialogToCloseNotFound_Error", Culture); } }
		internal static string DialogToOpenNotFound_Error { get { return ResourceManager.GetString("DialogToOpenNotFound_Error", Culture); } }
		internal static string EditAppearance_Text { get { return ResourceManager.GetString("EditAppearance_Text", Culture); } }
		internal static string ElementNotInstalled_Pattern { get { return ResourceManager.GetString("ElementNotInstalled_Pattern", Culture); } }
		internal static string ElementType { get { return ResourceManager.GetString("ElementType", Culture); } }
		internal static string ElementType_Desc { get { return ResourceManager.GetString("ElementType_Desc", Culture); } }
		internal static string EnumValueLookupFailed_Error { get { return ResourceManager.GetString("EnumValueLookupFailed_Error", Culture); } }
		internal static string ErrInvalidFormat { get { return ResourceManager.GetString("ErrInvalidFormat", Culture); } }
		internal static string ErrLengthNotPositive { get { return ResourceManager.GetString("ErrLengthNotPositive", Culture); } }
		internal static string ErrMinNotLessThanMax { get { return ResourceManager.GetString("ErrMinNotLessThanMax", Culture); } }
		internal static string ErrTickMarkDistanceNotPositive { get { return ResourceManager.GetString("ErrTickMarkDistanceNotPositive", Culture); } }
		internal static string ErrTickMarkDistanceTooLarge { get { return ResourceManager.GetString("ErrTickMarkDistanceTooLarge", Culture); } }
		internal static string ErrTickMarkDistanceTooSmall { get { return ResourceManager.GetString("ErrTickMarkDistanceTooSmall", Culture); } }
		internal static string ErrTickMarkSubdivisionsNotPositive { get { return ResourceManager.GetString("ErrTickMarkSubdivisionsNotPositive", Culture); } }
		internal static string ErrTickMarkSubdivisionsTooMany { get { return ResourceManager.GetString("ErrTickMarkSubdivisionsTooMany", Culture); } }
		internal static string ExecuteCommandInput_Name { get { return ResourceManager.GetString("ExecuteCommandInput_Name", Culture); } }
		internal static string ExecuteCommand_TagNotSupported_ErrorPattern { get { return ResourceManager.GetString("ExecuteCommand_TagNotSupported_ErrorPattern", Culture); } }
		internal static string ExpectedTriggerLevelForAnalogTrigger { get { return ResourceManager.GetString("ExpectedTriggerLevelForAnalogTrigger", Culture); } }
		internal static string ExpressionPartOfInputVar { get { return ResourceManager.GetString("ExpressionPartOfInputVar", Culture); } }
		internal static string FirstParam_Title { get { return ResourceManager.GetString("FirstParam_Title", Culture); } }
		internal static string FontColorDescription { get { return ResourceManager.GetString("FontColorDescription", Culture); } }
		/// <summary>
		/// This key differs from FontColorDescription above in letter case: the lookup finds only
		/// an entry whose c is lowercase, and an entry spelled "FontColor" would leave this
		/// property null. The ordinal order also explains the sequence here, since uppercase C
		/// (0x43) sorts before lowercase c (0x63), which places FontColorDescription first.
		/// </summary>
		internal static string Fontcolor { get { return ResourceManager.GetString("Fontcolor", Culture); } }
		internal static string FrameNotFound_Error { get { return ResourceManager.GetString("FrameNotFound_Error", Culture); } }
		internal static string FrameSelectionInput_Description { get { return ResourceManager.GetString("FrameSelectionInput_Description", Culture); } }
		internal static string FrameSelectionInput_Name { get { return ResourceManager.GetString("FrameSelectionInput_Name", Culture); } }
		internal static string FunctionCallParameter_Error { get { return ResourceManager.GetString("FunctionCallParameter_Error", Culture); } }
		internal static string GroupBoxDefaultName { get { return ResourceManager.GetString("GroupBoxDefaultName", Culture); } }
		/// <summary>
		/// The key is looked up spelled exactly as HotkeyAmbigous. A resource entry spelled any
		/// other way would not be found, and this getter would return null.
		/// </summary>
		internal static string HotkeyAmbigous { get { return ResourceManager.GetString("HotkeyAmbigous", Culture); } }
		internal static string HotkeyRaiseMouse_Down { get { return ResourceManager.GetString("HotkeyRaiseMouse_Down", Culture); } }
		internal static string HotkeyRaiseMouse_DownUp { get { return ResourceManager.GetString("HotkeyRaiseMouse_DownUp", Culture); } }
		internal static string HotkeyRaiseMouse_None { get { return ResourceManager.GetString("HotkeyRaiseMouse_None", Culture); } }
		internal static string HotkeyRaiseMouse_Up { get { return ResourceManager.GetString("HotkeyRaiseMouse_Up", Culture); } }
		internal static string IncompatibleAssignmentTypes_Error { get { return ResourceManager.GetString("IncompatibleAssignmentTypes_Error", Culture); } }
		internal static string InputBoxInput_Name { get { return ResourceManager.GetString("InputBoxInput_Name", Culture); } }
		internal static string InputCloseDialog_Description { get { return ResourceManager.GetString("InputCloseDialog_Description", Culture); } }
		internal static string InputCloseDialog_Name { get { return ResourceManager.GetString("InputCloseDialog_Name", Culture); } }
		internal static string InputDialog_Result { get { return ResourceManager.GetString("InputDialog_Result", Culture); } }
		internal static string InputOnExpression_Error { get { return ResourceManager.GetString("InputOnExpression_Error", Culture); } }
		internal static string InputOpenDialog_Description { get { return ResourceManager.GetString("InputOpenDialog_Description", Culture); } }
		internal static string InputOpenDialog_Name { get { return ResourceManager.GetString("InputOpenDialog_Name", Culture); } }
		internal static string InputTypeDefault { get { return ResourceManager.GetString("InputTypeDefault", Culture); } }
		internal static string InputTypeEdit { get { return ResourceManager.GetString("InputTypeEdit", Culture); } }
		internal static string InputTypeEditwithLimits { get { return ResourceManager.GetString("InputTypeEditwithLimits", Culture); } }
		/// <summary>
		/// The properties run in ordinal order of their names. InputsConfiguration follows
		/// InputTypeEditwithLimits because at the sixth character 'T' (0x54) sorts before 's'
		/// (0x73). Putting a new entry in this order keeps it easy to find.
		/// </summary>
		internal static string InputsConfiguration { get { return ResourceManager.GetString("InputsConfiguration", Culture); } }
		internal static string InvalidApplicationConfigured_Error { get { return ResourceManager.GetString("InvalidApplicationConfigured_Error", Culture); } }
		internal static string InvalidArrayDimensions_Message { get { return ResourceManager.GetString("InvalidArrayDimensions_Message", Culture); } }
		internal static string InvalidArrayTypeValue_Error { get { return ResourceManager.GetString("InvalidArrayTypeValue_Error", Culture); } }
		internal static string InvalidArrayType_Error { get { return ResourceManager.GetString("InvalidArrayType_Error", Culture); } }
		internal static string InvalidArrayVariable_Message { get { return ResourceManager.GetString("InvalidArrayVariable_Message", Culture); } }
		internal static string InvalidComplexInput_Error { get { return ResourceManager.GetString("InvalidComplexInput_Error", Culture); } }
		internal static string InvalidFrameElementSelected_Warning { get { return ResourceManager.GetString("InvalidFrameElementSelected_Warning", Culture); } }
		internal static string InvalidFrameSelectionConfig_Warning { get { return ResourceManager.GetString("InvalidFrameSelectionConfig_Warning", Culture); } }
		internal static string InvalidInputAction_Error { get { return ResourceManager.GetString("InvalidInputAction_Error", Culture); } }
		internal static string InvalidInputEventName_Error { get { return ResourceManager.GetString("InvalidInputEventName_Error", Culture); } }
		internal static string InvalidPacketName_Error { get { return ResourceManager.GetString("InvalidPacketName_Error", Culture); } }
		internal static string InvalidPostTriggerSyntax { get { return ResourceManager.GetString("InvalidPostTriggerSyntax", Culture); } }
		internal static string InvalidResultType_Error { get { return ResourceManager.GetString("InvalidResultType_Error", Culture); } }
		internal static string InvalidScaleFormat_Message { get { return ResourceManager.GetString("InvalidScaleFormat_Message", Culture); } }
		internal static string InvalidTriggerLevel { get { return ResourceManager.GetString("InvalidTriggerLevel", Culture); } }
		internal static string InvalidVisualElementTypeName_Error { get { return ResourceManager.GetString("InvalidVisualElementTypeName_Error", Culture); } }
		internal static string LabelDefaultName { get { return ResourceManager.GetString("LabelDefaultName", Culture); } }
		internal static string LineTypeLine { get { return ResourceManager.GetString("LineTypeLine", Culture); } }
		internal static string LineTypeNone { get { return ResourceManager.GetString("LineTypeNone", Culture); } }
		internal static string LineTypeStep { get { return ResourceManager.GetString("LineTypeStep", Culture); } }
		internal static string MissingResultValues_Warning { get { return ResourceManager.GetString("MissingResultValues_Warning", Culture); } }
		internal static string ModifyingGlobalImagePoolFailed_Pattern { get { return ResourceManager.GetString("ModifyingGlobalImagePoolFailed_Pattern", Culture); } }
		internal static string ModifyingGlobalTextListFailed_Pattern { get { return ResourceManager.GetString("ModifyingGlobalTextListFailed_Pattern", Culture); } }
		internal static string MonitoringAttributeMissing { get { return ResourceManager.GetString("MonitoringAttributeMissing", Culture); } }
		internal static string MultiSelectionDialogNoGuid_Error { get { return ResourceManager.GetString("MultiSelectionDialogNoGuid_Error", Culture); } }
		internal static string MultiSelectionDialogTypeNoIObjectFactory_Error { get { return ResourceManager.GetString("MultiSelectionDialogTypeNoIObjectFactory_Error", Culture); } }
		internal static string MultiSelectionDialogTypeNoIObject_Error { get { return ResourceManager.GetString("MultiSelectionDialogTypeNoIObject_Error", Culture); } }
		internal static string MultiSelectionDialogTypeNotFound_Error { get { return ResourceManager.GetString("MultiSelectionDialogTypeNotFound_Error", Culture); } }
		internal static string NoAdditionalRuntimeBufferForNMilliseconds_Warning { get { return ResourceManager.GetString("NoAdditionalRuntimeBufferForNMilliseconds_Warning", Culture); } }
		internal static string NoAssignmentStatement_Error { get { return ResourceManager.GetString("NoAssignmentStatement_Error", Culture); } }
		internal static string NoConstantValue_Error { get { return ResourceManager.GetString("NoConstantValue_Error", Culture); } }
		internal static string NoDataArray_Color_Error { get { return ResourceManager.GetString("NoDataArray_Color_Error", Culture); } }
		internal static string NoDialogConfigured { get { return ResourceManager.GetString("NoDialogConfigured", Culture); } }
		internal static string NoIComplexPropertyChangeListener_Message { get { return ResourceManager.GetString("NoIComplexPropertyChangeListener_Message", Culture); } }
		internal static string NoIPropertyViewEditorFactory_Message { get { return ResourceManager.GetString("NoIPropertyViewEditorFactory_Message", Culture); } }
		internal static string NoIPropertyViewRendererFactory_Message { get { return ResourceManager.GetString("NoIPropertyViewRendererFactory_Message", Culture); } }
		internal static string NoIVisualElemDelegate_Message { get { return ResourceManager.GetString("NoIVisualElemDelegate_Message", Culture); } }
		internal static string NoIVisualisationIECFrameAccess_Error { get { return ResourceManager.GetString("NoIVisualisationIECFrameAccess_Error", Culture); } }
		internal static string NoInitialValue_Error { get { return ResourceManager.GetString("NoInitialValue_Error", Culture); } }
		internal static string NoInputVariableConfigured { get { return ResourceManager.GetString("NoInputVariableConfigured", Culture); } }
		internal static string NoProgramConfigured_Warning { get { return ResourceManager.GetString("NoProgramConfigured_Warning", Culture); } }
		internal static string NoRecipeConfigured_Warning { get { return ResourceManager.GetString("NoRecipeConfigured_Warning", Culture); } }
		internal static string NoRecipeDefinitionConfigured_Warning { get { return ResourceManager.GetString("NoRecipeDefinitionConfigured_Warning", Culture); } }
		internal static string NoRecipesInPlc_Warning { get { return ResourceManager.GetString("NoRecipesInPlc_Warning", Culture); } }
		internal static string NoSelectionColor_Color_Error { get { return ResourceManager.GetString("NoSelectionColor_Color_Error", Culture); } }
		internal static string NoTaskDefined { get { return ResourceManager.GetString("NoTaskDefined", Culture); } }
		internal static string NoTracesAvailable { get { return ResourceManager.GetString("NoTracesAvailable", Culture); } }
		internal static string NoTriggerLevelAllowedForBooleanTrigger { get { return ResourceManager.GetString("NoTriggerLevelAllowedForBooleanTrigger", Culture); } }
		internal static string NoValidApplication_Error { get { return ResourceManager.GetString("NoValidApplication_Error", Culture); } }
		internal static string NoValidAssignmentStatement_Error { get { return ResourceManager.GetString("NoValidAssignmentStatement_Error", Culture); } }
		internal static string NotATraceVariable { get { return ResourceManager.GetString("NotATraceVariable", Culture); } }
		/// <summary>
		/// A key of its own, distinct from NotATraceVariable on the line above; each property
		/// returns only its own entry.
		/// </summary>
		internal static string NotATraceVariableUnicode { get { return ResourceManager.GetString("NotATraceVariableUnicode", Culture); } }
		internal static string NumericValueExpected { get { return ResourceManager.GetString("NumericValueExpected", Culture); } }
		internal static string OldLibraryVersionWithVersion_Pattern { get { return ResourceManager.GetString("OldLibraryVersionWithVersion_Pattern", Culture); } }
		internal static string OldVisuProfileVersion_InputConfig { get { return ResourceManager.GetString("OldVisuProfileVersion_InputConfig", Culture); } }
		internal static string PointTypeCross { get { return ResourceManager.GetString("PointTypeCross", Culture); } }
		internal static string PointTypeDot { get { return ResourceManager.GetString("PointTypeDot", Culture); } }
		internal static string PointTypeNone { get { return ResourceManager.GetString("PointTypeNone", Culture); } }
		internal static string PropertyNodeHotkeyEvents_Description { get { return ResourceManager.GetString("PropertyNodeHotkeyEvents_Description", Culture); } }
		internal static string PropertyNodeHotkeyEvents_Name { get { return ResourceManager.GetString("PropertyNodeHotkeyEvents_Name", Culture); } }
		internal static string PropertyNodeHotkey_Description { get { return ResourceManager.GetString("PropertyNodeHotkey_Description", Culture); } }
		internal static string PropertyNodeHotkey_Name { get { return ResourceManager.GetString("PropertyNodeHotkey_Name", Culture); } }
		internal static string PropertyNodeInputHotkeys_Description { get { return ResourceManager.GetString("PropertyNodeInputHotkeys_Description", Culture); } }
		internal static string PropertyNodeInputHotkeys_Name { get { return ResourceManager.GetString("PropertyNodeInputHotkeys_Name", Culture); } }
		internal static string PropertyNodeInput_Description { get { return ResourceManager.GetString("PropertyNodeInput_Description", Culture); } }
		internal static string PropertyTree_ElementName_Description { get { return ResourceManager.GetString("PropertyTree_ElementName_Description", Culture); } }
		internal static string PropertyTree_ElementName_Name { get { return ResourceManager.GetString("PropertyTree_ElementName_Name", Culture); } }
		internal static string PropertyTree_ElementTextID_Description { get { return ResourceManager.GetString("PropertyTree_ElementTextID_Description", Culture); } }
		internal static string PropertyTree_ElementTextID_Name { get { return ResourceManager.GetString("PropertyTree_ElementTextID_Name", Culture); } }
		internal static string PropertyTree_ElementTooltipID_Description { get { return ResourceManager.GetString("PropertyTree_ElementTooltipID_Description", Culture); } }
		internal static string PropertyTree_ElementTooltipID_Name { get { return ResourceManager.GetString("PropertyTree_ElementTooltipID_Name", Culture); } }
		internal static string RadioButtonDefaultName { get { return ResourceManager.GetString("RadioButtonDefaultName", Culture); } }
		internal static string RecordConditionContainsPointerDeRef { get { return ResourceManager.GetString("RecordConditionContainsPointerDeRef", Culture); } }
		/// <summary>
		/// The trailing _1 is part of the key string, the same as in TaskNotFound_1 further down.
		/// </summary>
		internal static string RecordConditionInvalidType_1 { get { return ResourceManager.GetString("RecordConditionInvalidType_1", Culture); } }
		internal static string ResultUse_Label { get { return ResourceManager.GetString("ResultUse_Label", Culture); } }
		internal static string ResultValue_Label { get { return ResourceManager.GetString("ResultValue_Label", Culture); } }
		internal static string ResultValuesOrphans_Warning { get { return ResourceManager.GetString("ResultValuesOrphans_Warning", Culture); } }
		internal static string ReverseArrayBoundsException_Message { get { return ResourceManager.GetString("ReverseArrayBoundsException_Message", Culture); } }
		/// <summary>
		/// This property sits before SecondParam_Title by the same ordinal rule: after the shared
		/// S, 'T' (0x54) sorts before 'e' (0x65).
		/// </summary>
		internal static string STSnippetInput_Name { get { return ResourceManager.GetString("STSnippetInput_Name", Culture); } }
		internal static string SecondParam_Title { get { return ResourceManager.GetString("SecondParam_Title", Culture); } }
		internal static string StartAngleLessEndAngle_Message { get { return ResourceManager.GetString("StartAngleLessEndAngle_Message", Culture); } }
		internal static string StyleNotInstalled_Warning { get { return ResourceManager.GetString("StyleNotInstalled_Warning", Culture); } }
		internal static string TaskNotDefined { get { return ResourceManager.GetString("TaskNotDefined", Culture); } }
		internal static string TaskNotFound_1 { get { return ResourceManager.GetString("TaskNotFound_1", Culture); } }
		internal static string ToggleVarInput_Name { get { return ResourceManager.GetString("ToggleVarInput_Name", Culture); } }
		internal static string TraceParameterCategory { get { return ResourceManager.GetString("TraceParameterCategory", Culture); } }
		internal static string TraceTimeAxisRangeDescription { get { return ResourceManager.GetString("TraceTimeAxisRangeDescription", Culture); } }
		internal static string TraceVariablesCategory { get { return ResourceManager.GetString("TraceVariablesCategory", Culture); } }
		internal static string TrendConfiguration_Title { get { return ResourceManager.GetString("TrendConfiguration_Title", Culture); } }
		internal static string TriggerEdgeBoth { get { return ResourceManager.GetString("TriggerEdgeBoth", Culture); } }
		internal static string TriggerEdgeNegative { get { return ResourceManager.GetString("TriggerEdgeNegative", Culture); } }
		internal static string TriggerEdgePositive { get { return ResourceManager.GetString("TriggerEdgePositive", Culture); } }
		internal static string TriggerIsPointerDeRef { get { return ResourceManager.GetString("TriggerIsPointerDeRef", Culture); } }
		internal static string TypeEvaluationError { get { return ResourceManager.GetString("TypeEvaluationError", Culture); } }
		/// <summary>
		/// The only member that returns something other than a string. GetObject returns the stored
		/// object, and the cast throws InvalidCastException if the entry under this key holds
		/// another type. A missing entry yields null, which the cast passes through unchanged.
		/// Culture applies here too, so a satellite assembly can provide a localized image under
		/// the same key.
		/// </summary>
		internal static System.Drawing.Bitmap UnitConversion_Editor { get { return (System.Drawing.Bitmap)ResourceManager.GetObject("UnitConversion_Editor", Culture); } }
		internal static string UnknownCondition { get { return ResourceManager.GetString("UnknownCondition", Culture); } }
		internal static string UnknownTraceParameter { get { return ResourceManager.GetString("UnknownTraceParameter", Culture); } }
		internal static string UnknownTriggerParameter { get { return ResourceManager.GetString("UnknownTriggerParameter", Culture); } }
		internal static string UnknownUserDefinedTypeException_Message { get { return ResourceManager.GetString("UnknownUserDefinedTypeException_Message", Culture); } }
		internal static string UnsupportedBaseTypeException_Message { get { return ResourceManager.GetString("UnsupportedBaseTypeException_Message", Culture); } }
		internal static string UserMgmt_Description { get { return ResourceManager.GetString("UserMgmt_Description", Culture); } }
		internal static string VisuElementInstances { get { return ResourceManager.GetString("VisuElementInstances", Culture); } }
		internal static string VisuNotExistingPattern { get { return ResourceManager.GetString("VisuNotExistingPattern", Culture); } }
		internal static string VisuNotFound_Error { get { return ResourceManager.GetString("VisuNotFound_Error", Culture); } }
		internal static string VisuNotInstantiatedOnPlcPattern { get { return ResourceManager.GetString("VisuNotInstantiatedOnPlcPattern", Culture); } }
		internal static string VisuUserMgmt_Description { get { return ResourceManager.GetString("VisuUserMgmt_Description", Culture); } }
		internal static string VisuUserMgmt_Name { get { return ResourceManager.GetString("VisuUserMgmt_Name", Culture); } }
		internal static string Warning_UserMgmtDeleted { get { return ResourceManager.GetString("Warning_UserMgmtDeleted", Culture); } }
		/// <summary>
		/// The key "resx" is used exactly as it stands. Being all lowercase, it sorts after every
		/// name that starts with an uppercase letter, which is why it comes last. Like the others,
		/// it returns null if no entry carries this key.
		/// </summary>
		internal static string resx { get { return ResourceManager.GetString("resx", Culture); } }
	}
}
