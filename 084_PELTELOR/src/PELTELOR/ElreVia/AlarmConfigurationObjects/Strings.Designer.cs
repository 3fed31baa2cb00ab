using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	[DebuggerNonUserCode]
	internal class Strings
	{
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		internal Strings()
		{
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
				{
					ResourceManager temp = new ResourceManager("PELTELOR.ElreVia.AlarmConfigurationObjects.Strings", typeof(Strings).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			get { return resourceCulture; }
			set { resourceCulture = value; }
		}

		internal static string AlarmClassErrorDefault_Name
		{
			get { return ResourceManager.GetString("AlarmClassErrorDefault_Name", resourceCulture); }
		}

		internal static string AlarmClassInfoDefault_Name
		{
			get { return ResourceManager.GetString("AlarmClassInfoDefault_Name", resourceCulture); }
		}

		internal static string AlarmClassInternalEnumInputAssistantEmbeddedItemProviderHtmlDocu_Text
		{
			get { return ResourceManager.GetString("AlarmClassInternalEnumInputAssistantEmbeddedItemProviderHtmlDocu_Text", resourceCulture); }
		}

		internal static string AlarmClassInternalEnumInputAssistantItemProviderHtmlDocu_Text
		{
			get { return ResourceManager.GetString("AlarmClassInternalEnumInputAssistantItemProviderHtmlDocu_Text", resourceCulture); }
		}

		internal static string AlarmClassNotFound_Error
		{
			get { return ResourceManager.GetString("AlarmClassNotFound_Error", resourceCulture); }
		}

		internal static string AlarmClassObjectDescription
		{
			get { return ResourceManager.GetString("AlarmClassObjectDescription", resourceCulture); }
		}

		internal static string AlarmClassObjectName
		{
			get { return ResourceManager.GetString("AlarmClassObjectName", resourceCulture); }
		}

		internal static string AlarmClassTemplateObjectDescription
		{
			get { return ResourceManager.GetString("AlarmClassTemplateObjectDescription", resourceCulture); }
		}

		internal static string AlarmClassTemplateObjectName
		{
			get { return ResourceManager.GetString("AlarmClassTemplateObjectName", resourceCulture); }
		}

		internal static string AlarmClassWarningDefault_Name
		{
			get { return ResourceManager.GetString("AlarmClassWarningDefault_Name", resourceCulture); }
		}

		internal static string AlarmConfigurationObjectDescription
		{
			get { return ResourceManager.GetString("AlarmConfigurationObjectDescription", resourceCulture); }
		}

		internal static string AlarmConfigurationObjectName
		{
			get { return ResourceManager.GetString("AlarmConfigurationObjectName", resourceCulture); }
		}

		internal static string AlarmConfigurationProvider
		{
			get { return ResourceManager.GetString("AlarmConfigurationProvider", resourceCulture); }
		}

		internal static string AlarmEnumInputAssistantEmbeddedItemProviderHtmlDocu_Text
		{
			get { return ResourceManager.GetString("AlarmEnumInputAssistantEmbeddedItemProviderHtmlDocu_Text", resourceCulture); }
		}

		internal static string AlarmEnumInputAssistantItemProviderHtmlDocu_Text
		{
			get { return ResourceManager.GetString("AlarmEnumInputAssistantItemProviderHtmlDocu_Text", resourceCulture); }
		}

		internal static string AlarmGroupEnumInputAssistantEmbeddedItemProviderHtmlDocu_Text
		{
			get { return ResourceManager.GetString("AlarmGroupEnumInputAssistantEmbeddedItemProviderHtmlDocu_Text", resourceCulture); }
		}

		internal static string AlarmGroupEnumInputAssistantItemProviderHtmlDocu_Text
		{
			get { return ResourceManager.GetString("AlarmGroupEnumInputAssistantItemProviderHtmlDocu_Text", resourceCulture); }
		}

		internal static string AlarmGroupInternalEnumInputAssistantEmbeddedItemProviderHtmlDocu_Text
		{
			get { return ResourceManager.GetString("AlarmGroupInternalEnumInputAssistantEmbeddedItemProviderHtmlDocu_Text", resourceCulture); }
		}

		internal static string AlarmGroupInternalEnumInputAssistantItemProviderHtmlDocu_Text
		{
			get { return ResourceManager.GetString("AlarmGroupInternalEnumInputAssistantItemProviderHtmlDocu_Text", resourceCulture); }
		}

		internal static string AlarmGroupObjectDescription
		{
			get { return ResourceManager.GetString("AlarmGroupObjectDescription", resourceCulture); }
		}

		internal static string AlarmGroupObjectName
		{
			get { return ResourceManager.GetString("AlarmGroupObjectName", resourceCulture); }
		}

		internal static string AlarmInternalIds_Ambiguity_ResolutionFailed
		{
			get { return ResourceManager.GetString("AlarmInternalIds_Ambiguity_ResolutionFailed", resourceCulture); }
		}

		internal static string AlarmInternalIds_Ambiguity_Resolved
		{
			get { return ResourceManager.GetString("AlarmInternalIds_Ambiguity_Resolved", resourceCulture); }
		}

		internal static string AlarmManagement
		{
			get { return ResourceManager.GetString("AlarmManagement", resourceCulture); }
		}

		internal static string AlarmStorageDefault_Name
		{
			get { return ResourceManager.GetString("AlarmStorageDefault_Name", resourceCulture); }
		}

		internal static string AlarmStorageObjectNotFound_Error
		{
			get { return ResourceManager.GetString("AlarmStorageObjectNotFound_Error", resourceCulture); }
		}

		internal static string CallNotifiable_Name
		{
			get { return ResourceManager.GetString("CallNotifiable_Name", resourceCulture); }
		}

		internal static string ChangeObservation_Name
		{
			get { return ResourceManager.GetString("ChangeObservation_Name", resourceCulture); }
		}

		internal static string CommonAlarmEnumInputAssistantItemProviderHtmlDocu_Text
		{
			get { return ResourceManager.GetString("CommonAlarmEnumInputAssistantItemProviderHtmlDocu_Text", resourceCulture); }
		}

		internal static string DatabaseFileAlarmStorageObjectDescription
		{
			get { return ResourceManager.GetString("DatabaseFileAlarmStorageObjectDescription", resourceCulture); }
		}

		internal static string DatabaseFileAlarmStorageObjectName
		{
			get { return ResourceManager.GetString("DatabaseFileAlarmStorageObjectName", resourceCulture); }
		}

		internal static string DatabaseFileAlarmStorageTemplateObjectDescription
		{
			get { return ResourceManager.GetString("DatabaseFileAlarmStorageTemplateObjectDescription", resourceCulture); }
		}

		internal static string DatabaseFileAlarmStorageTemplateObjectName
		{
			get { return ResourceManager.GetString("DatabaseFileAlarmStorageTemplateObjectName", resourceCulture); }
		}

		internal static string DigitalObservation_Name
		{
			get { return ResourceManager.GetString("DigitalObservation_Name", resourceCulture); }
		}

		internal static string EventNoACK_Error
		{
			get { return ResourceManager.GetString("EventNoACK_Error", resourceCulture); }
		}

		internal static string EventObservation_Name
		{
			get { return ResourceManager.GetString("EventObservation_Name", resourceCulture); }
		}

		internal static string ExecuteNotifiable_Name
		{
			get { return ResourceManager.GetString("ExecuteNotifiable_Name", resourceCulture); }
		}

		internal static string ExecuteNotSupported_Error
		{
			get { return ResourceManager.GetString("ExecuteNotSupported_Error", resourceCulture); }
		}

		internal static string ForbiddenAreaObservation_Name
		{
			get { return ResourceManager.GetString("ForbiddenAreaObservation_Name", resourceCulture); }
		}

		internal static string IncompleteAlarmConfiguration_Error
		{
			get { return ResourceManager.GetString("IncompleteAlarmConfiguration_Error", resourceCulture); }
		}

		internal static string IncompleteConfiguration_Error
		{
			get { return ResourceManager.GetString("IncompleteConfiguration_Error", resourceCulture); }
		}

		internal static string InvalidColumnIndex_Error
		{
			get { return ResourceManager.GetString("InvalidColumnIndex_Error", resourceCulture); }
		}

		internal static string InvalidLatchVarType_Error
		{
			get { return ResourceManager.GetString("InvalidLatchVarType_Error", resourceCulture); }
		}

		internal static string InvalidSubdirectory_Error
		{
			get { return ResourceManager.GetString("InvalidSubdirectory_Error", resourceCulture); }
		}

		internal static string InvalidSubdirectoryName_Error
		{
			get { return ResourceManager.GetString("InvalidSubdirectoryName_Error", resourceCulture); }
		}

		internal static string LowerLimitObservation_Name
		{
			get { return ResourceManager.GetString("LowerLimitObservation_Name", resourceCulture); }
		}

		internal static string MandatoryComponentEmpty_Error
		{
			get { return ResourceManager.GetString("MandatoryComponentEmpty_Error", resourceCulture); }
		}

		internal static string MaxRowCountTooSmall_Error
		{
			get { return ResourceManager.GetString("MaxRowCountTooSmall_Error", resourceCulture); }
		}

		internal static string MessageNotifiable_Name
		{
			get { return ResourceManager.GetString("MessageNotifiable_Name", resourceCulture); }
		}

		internal static string MinFileSizeTooSmall_Error
		{
			get { return ResourceManager.GetString("MinFileSizeTooSmall_Error", resourceCulture); }
		}

		internal static string NestedSubdirectory_Error
		{
			get { return ResourceManager.GetString("NestedSubdirectory_Error", resourceCulture); }
		}

		internal static string NoAlarmClassesSelected_Error
		{
			get { return ResourceManager.GetString("NoAlarmClassesSelected_Error", resourceCulture); }
		}

		internal static string NoAlarmClassSelected_Error
		{
			get { return ResourceManager.GetString("NoAlarmClassSelected_Error", resourceCulture); }
		}

		internal static string NoAlarmClassTemplate_Text
		{
			get { return ResourceManager.GetString("NoAlarmClassTemplate_Text", resourceCulture); }
		}

		internal static string NoAlarmGroupsSelected_Error
		{
			get { return ResourceManager.GetString("NoAlarmGroupsSelected_Error", resourceCulture); }
		}

		internal static string NoAlarmStorageConfigured_Error
		{
			get { return ResourceManager.GetString("NoAlarmStorageConfigured_Error", resourceCulture); }
		}

		internal static string NoIObjectManagerUtilities2_Error
		{
			get { return ResourceManager.GetString("NoIObjectManagerUtilities2_Error", resourceCulture); }
		}

		internal static string NoReplaceAlarmID_Error
		{
			get { return ResourceManager.GetString("NoReplaceAlarmID_Error", resourceCulture); }
		}

		internal static string NoReplaceBitmapId_Error
		{
			get { return ResourceManager.GetString("NoReplaceBitmapId_Error", resourceCulture); }
		}

		internal static string NoReplacePriority_Error
		{
			get { return ResourceManager.GetString("NoReplacePriority_Error", resourceCulture); }
		}

		internal static string NoTransparentColor_Error
		{
			get { return ResourceManager.GetString("NoTransparentColor_Error", resourceCulture); }
		}

		internal static string OnlyPreview_Warning
		{
			get { return ResourceManager.GetString("OnlyPreview_Warning", resourceCulture); }
		}

		internal static string OutOfAreaObservation_Name
		{
			get { return ResourceManager.GetString("OutOfAreaObservation_Name", resourceCulture); }
		}

		internal static string PositionTextAlarmClassAcknowledgeMethod_Text
		{
			get { return ResourceManager.GetString("PositionTextAlarmClassAcknowledgeMethod_Text", resourceCulture); }
		}

		internal static string PositionTextAlarmClassAcknowledgeSeparately_Text
		{
			get { return ResourceManager.GetString("PositionTextAlarmClassAcknowledgeSeparately_Text", resourceCulture); }
		}

		internal static string PositionTextAlarmClassArchiving_Text
		{
			get { return ResourceManager.GetString("PositionTextAlarmClassArchiving_Text", resourceCulture); }
		}

		internal static string PositionTextAlarmClassPriority_Text
		{
			get { return ResourceManager.GetString("PositionTextAlarmClassPriority_Text", resourceCulture); }
		}

		internal static string PositionTextAlarmGroupAlarmStorage_Text
		{
			get { return ResourceManager.GetString("PositionTextAlarmGroupAlarmStorage_Text", resourceCulture); }
		}

		internal static string PositionTextAlarmGroupDeactivation_Text
		{
			get { return ResourceManager.GetString("PositionTextAlarmGroupDeactivation_Text", resourceCulture); }
		}

		internal static string PositionTextCallNotifiableFBInstance_Text
		{
			get { return ResourceManager.GetString("PositionTextCallNotifiableFBInstance_Text", resourceCulture); }
		}

		internal static string PositionTextComparison_Text
		{
			get { return ResourceManager.GetString("PositionTextComparison_Text", resourceCulture); }
		}

		internal static string PositionTextExecuteNotifiableExecutable_Text
		{
			get { return ResourceManager.GetString("PositionTextExecuteNotifiableExecutable_Text", resourceCulture); }
		}

		internal static string PositionTextExecuteNotifiableParameters_Text
		{
			get { return ResourceManager.GetString("PositionTextExecuteNotifiableParameters_Text", resourceCulture); }
		}

		internal static string PositionTextExpression_Text
		{
			get { return ResourceManager.GetString("PositionTextExpression_Text", resourceCulture); }
		}

		internal static string PositionTextExpressionToCompareWith_Text
		{
			get { return ResourceManager.GetString("PositionTextExpressionToCompareWith_Text", resourceCulture); }
		}

		internal static string PositionTextHysteresis_Text
		{
			get { return ResourceManager.GetString("PositionTextHysteresis_Text", resourceCulture); }
		}

		internal static string PositionTextID_Text
		{
			get { return ResourceManager.GetString("PositionTextID_Text", resourceCulture); }
		}

		internal static string PositionTextLowerBoundExpression_Text
		{
			get { return ResourceManager.GetString("PositionTextLowerBoundExpression_Text", resourceCulture); }
		}

		internal static string PositionTextMaxFileSize_Text
		{
			get { return ResourceManager.GetString("PositionTextMaxFileSize_Text", resourceCulture); }
		}

		internal static string PositionTextMaxRowCount_Text
		{
			get { return ResourceManager.GetString("PositionTextMaxRowCount_Text", resourceCulture); }
		}

		internal static string PositionTextMessageNotifiableMessage_Text
		{
			get { return ResourceManager.GetString("PositionTextMessageNotifiableMessage_Text", resourceCulture); }
		}

		internal static string PositionTextOfNotificationAction_Text
		{
			get { return ResourceManager.GetString("PositionTextOfNotificationAction_Text", resourceCulture); }
		}

		internal static string PositionTextRow_Text
		{
			get { return ResourceManager.GetString("PositionTextRow_Text", resourceCulture); }
		}

		internal static string PositionTextRowColumn_Text
		{
			get { return ResourceManager.GetString("PositionTextRowColumn_Text", resourceCulture); }
		}

		internal static string PositionTextState_Text
		{
			get { return ResourceManager.GetString("PositionTextState_Text", resourceCulture); }
		}

		internal static string PositionTextSubelementAdditionalParameterStructure_Text
		{
			get { return ResourceManager.GetString("PositionTextSubelementAdditionalParameterStructure_Text", resourceCulture); }
		}

		internal static string PositionTextSubelementAlarmNotificationActions_Text
		{
			get { return ResourceManager.GetString("PositionTextSubelementAlarmNotificationActions_Text", resourceCulture); }
		}

		internal static string PositionTextSubelementAlarms_Text
		{
			get { return ResourceManager.GetString("PositionTextSubelementAlarms_Text", resourceCulture); }
		}

		internal static string PositionTextSubelementDisplayOptions_Text
		{
			get { return ResourceManager.GetString("PositionTextSubelementDisplayOptions_Text", resourceCulture); }
		}

		internal static string PositionTextTextList_Text
		{
			get { return ResourceManager.GetString("PositionTextTextList_Text", resourceCulture); }
		}

		internal static string PositionTextUpperBoundExpression_Text
		{
			get { return ResourceManager.GetString("PositionTextUpperBoundExpression_Text", resourceCulture); }
		}

		internal static string PositionTextVariableNotifiableLValue_Text
		{
			get { return ResourceManager.GetString("PositionTextVariableNotifiableLValue_Text", resourceCulture); }
		}

		internal static string PositionTextVariableNotifiableRValue_Text
		{
			get { return ResourceManager.GetString("PositionTextVariableNotifiableRValue_Text", resourceCulture); }
		}

		internal static string ProblemWhileCreateDirectory_Error
		{
			get { return ResourceManager.GetString("ProblemWhileCreateDirectory_Error", resourceCulture); }
		}

		internal static string ProblemWhileDownloadingStorageFile_Error
		{
			get { return ResourceManager.GetString("ProblemWhileDownloadingStorageFile_Error", resourceCulture); }
		}

		internal static string TextListNotFound_Error
		{
			get { return ResourceManager.GetString("TextListNotFound_Error", resourceCulture); }
		}

		internal static string UnsupportedOperator_Error
		{
			get { return ResourceManager.GetString("UnsupportedOperator_Error", resourceCulture); }
		}

		internal static string UpperLimitObservation_Name
		{
			get { return ResourceManager.GetString("UpperLimitObservation_Name", resourceCulture); }
		}

		internal static string VariableNotifiable_Name
		{
			get { return ResourceManager.GetString("VariableNotifiable_Name", resourceCulture); }
		}
	}
}
