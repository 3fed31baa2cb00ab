/*
 * Lists the notifiable kinds an alarm notification action can run. Each read of SupportedInstances
 * builds new VariableNotifiable, ExecuteNotifiable and CallNotifiable instances, in that order.
 */
namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
    [Core.Components.TypeGuid("{9A525753-9044-4495-96C0-D18F11279AE1}")]
    internal sealed class AlarmNotifiableFactory : IAlarmNotifiableFactory
    {
        #region IAlarmNotifiableFactory Members

        public IAlarmNotifiable[] SupportedInstances
        {
            get
            {
                return new IAlarmNotifiable[] { new VariableNotifiable(), new ExecuteNotifiable(), new CallNotifiable() };
            }
        }

        #endregion
    }
}
