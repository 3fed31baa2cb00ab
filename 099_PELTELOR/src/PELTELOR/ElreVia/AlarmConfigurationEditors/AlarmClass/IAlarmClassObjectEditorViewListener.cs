/*
 * Declares the value-change callbacks for the alarm class editor, extending
 * IAlarmObjectEditorViewListener. Most of them share names and parameter types with the model
 * listener, and SelectedNotificationActionsChanged matches the one in IAlarmClassObjectModel.
 */
using System.Windows.Forms;

using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;
using PELTELOR.ElreVia.AlarmConfigurationObjects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass
{
    internal interface IAlarmClassObjectEditorViewListener : IAlarmObjectEditorViewListener
    {
        void PriorityChanged(byte byPriority);
        void ArchivingChanged(bool bArchiving);
        void AcknowledgeMethodChanged(AcknowledgeMethod acknowledgeMethod);
        void AcknowledgeSeparatelyChanged(bool bAcknowledgeSeparately);
        void SelectedNotificationActionsChanged(int[] selection);
        void LValueChanged(string stLValue);
        void RValueChanged(string stRValue);
        void MessageChanged(string stMessage);
        void ExecutableChanged(string stExecutable);
        void ParametersChanged(string stParameters);
        /// <summary>
        /// Receives an IWin32Window so that a selection dialog can be shown with that window as its
        /// owner.
        /// </summary>
        void SelectExecutable(IWin32Window owner);

        void FunctionblockInstanceChanged(string stFunctionblockInstance);
        void FunctionblockInstanceLaunchInputAssistant();
    }
}
