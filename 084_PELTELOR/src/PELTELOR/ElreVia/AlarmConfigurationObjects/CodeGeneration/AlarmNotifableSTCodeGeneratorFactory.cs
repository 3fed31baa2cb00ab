using PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration.NotificationActions;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects.CodeGeneration
{
    /// <summary>
    /// Factory object for generation of alarm notifable SPPrograms.
    /// </summary>
    internal sealed class AlarmNotifableSTCodeGeneratorFactory
    {
        /// <summary>
        /// The instance is created on first access; the private constructor leaves Instance as the
        /// only way to obtain one.
        /// </summary>
        private static AlarmNotifableSTCodeGeneratorFactory _instance;

        internal static AlarmNotifableSTCodeGeneratorFactory Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AlarmNotifableSTCodeGeneratorFactory();
                }
                return _instance;
            }
        }

        private AlarmNotifableSTCodeGeneratorFactory()
        {
        }

        /// <summary>
        /// Gets the adequate alarm notifable generator.
        /// </summary>
        /// <param name="alarmNotificationAction">The alarm notification action to get the generator for.</param>
        /// <param name="iRowIndex">The items row index in the alarm class.</param>
        /// <param name="stMessageGuidPragma">Guid Pragma string for error callback.</param>
        /// <param name="stUniqueID">Id number within the enclosing scope</param>
        /// <param name="stAlarmClassName">Name of the Alarm class</param>
        /// <returns>Notifable generator object instance that extends <see cref="AlarmNotifableSTCodeGenerator"/>.</returns>
        internal IAlarmNotifableSTCodeGenerator GetAlarmNotifableSTCodeGenerator(IAlarmNotificationAction alarmNotificationAction, int iRowIndex, string stMessageGuidPragma, string stUniqueID, string stAlarmClassName)
        {
            // Types are tried in the order VariableNotifiable, CallNotifiable, ExecuteNotifiable.
            // Any other executable, including null, yields null, and GetAlarmClassFbDeclaration
            // then drops that action.
            IAlarmNotifiable notifable = alarmNotificationAction.Executable;
            IAlarmNotifableSTCodeGenerator alarmNotifableGenerator = null;

            VariableNotifiable variableNotification = notifable as VariableNotifiable;

            if (variableNotification == null)
            {
                CallNotifiable callActionItem = notifable as CallNotifiable;
                if (callActionItem == null)
                {
                    ExecuteNotifiable commandActionItem = notifable as ExecuteNotifiable;
                    if (commandActionItem != null)
                    {
                        alarmNotifableGenerator = new ExecuteNotifableSTCodeGenerator(commandActionItem, alarmNotificationAction, iRowIndex, stMessageGuidPragma, stUniqueID, stAlarmClassName);
                    }
                }
                else
                {
                    alarmNotifableGenerator = new CallNotifableSTCodeGenerator(callActionItem, alarmNotificationAction, iRowIndex, stMessageGuidPragma, stUniqueID, stAlarmClassName);
                }
            }
            else
            {
                alarmNotifableGenerator = new VariableNotifableSTCodeGenerator(variableNotification, alarmNotificationAction, iRowIndex, stMessageGuidPragma, stUniqueID, stAlarmClassName);
            }


            return alarmNotifableGenerator;
        }
    }
}
