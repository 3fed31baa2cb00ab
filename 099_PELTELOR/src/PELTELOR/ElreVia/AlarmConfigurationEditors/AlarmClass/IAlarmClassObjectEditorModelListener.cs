/*
 * Declares the callbacks that an implementer of this listener receives from the alarm class
 * editor, on top of IAlarmObjectEditorModelListener. They cover priority, archiving,
 * acknowledgement, text fields, focus, the wait cursor and three tree table models. Many of these
 * methods have the same names and parameter types as those in IAlarmClassObjectEditorViewListener.
 */
using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.InputAssistant;

using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass.TableModels;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass
{
	internal interface IAlarmClassObjectEditorModelListener : IAlarmObjectEditorModelListener
	{
		/// <summary>
		/// The variable notifiable gets separate category arrays for its left and right values,
		/// while the call variant below takes a single array.
		/// </summary>
		void InitializeIntellisenseVariableNotifiable(int iProjectHandle, Guid applObjectGuid,
		                                              IInputAssistantCategory[] inputAssistantCategoriesLValue, IInputAssistantCategory[] inputAssistantCategoriesRValue, IInputAssistantCategory[] intellisenseCategories);

		void InitializeIntellisenseCallNotifiable(int iProjectHandle, Guid applObjectGuid,
		                                          IInputAssistantCategory[] inputAssistantCategories, IInputAssistantCategory[] intellisenseCategories);

		void PriorityChanged(byte byPriority);

		void ArchivingChanged(bool bArchiving);

		void SetFocus(EditorPosition position);

		void FocusCell(int iRow, int iCol);

		void SetAcknowledgeMethods(AcknowledgeMethod[] acknowledgeMethods);

		void AcknowledgeMethodChanged(AcknowledgeMethod acknowledgeMethod);

		void AcknowledgeSeparatelyChanged(bool bAcknowledgeSeparately);

		/// <summary>
		/// SetTableModel has three overloads, chosen by the static type of the argument, so passing
		/// a bare null literal is ambiguous at compile time and needs a cast.
		/// </summary>
		void SetTableModel(AlarmNotificationTreeTableModel tableModel);

		void SelectAll();

		void SetTableModel(DisplayOptionsTreeTableModel tableModel);

		/// <summary>
		/// BeginUpdate and EndUpdate are declared only for the alarm notification table model.
		/// </summary>
		void BeginUpdate(AlarmNotificationTreeTableModel tableModel);

		void EndUpdate(AlarmNotificationTreeTableModel tableModel);

		/// <summary>
		/// An unset SubObject is SubObjectUndefined, because that member is zero.
		/// </summary>
		void ActivateDetailView(SubObject detailView, IAlarmNotifiable alarmNotifiable);

		void ShowWaitCursor(bool bWaitCursor);

		void LValueChanged(string stLValue);

		void RValueChanged(string stRValue);

		void MessageChanged(string stMessage);

		void ExecutableChanged(string stExecutable);

		void ParametersChanged(string stParameters);

		void FunctionblockInstanceChanged(string stFunctionblockInstance);

		void AdditionalParameterStructureChanged(string stStructure);
		void SetTableModel(AdditionalParameterStructureTreeTableModel tableModel);

		void SetAdditionalParameterStructureError(string stErrorMsg);
	}
}
