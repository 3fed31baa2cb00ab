/*
 * Presents an alarm class for display in the alarm group table and recovers it when its definition
 * has gone missing. Name and Available first call ReloadAlarmClassIfNecessary, which asks the
 * alarm for its class again, using the stored project handle, whenever MetaObject is null. If the
 * object still has no MetaObject after that, Name falls back to the not-found text and Available
 * is false. Icon does not reload.
 */
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using System.Diagnostics;
using System.Drawing;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.TableModels.Adapter
{
    internal sealed class DefaultAlarmClassAdapter : IAlarmClassAdapter
    {
        private IAlarmClassObject _alarmClass;
        private IAlarm _alarm;
        private int _iProjectHandle;

        //Create a DefaultAlarmClassAdapter
        internal DefaultAlarmClassAdapter(IAlarmClassObject alarmClass, IAlarm alarm, int iProjectHandle)
        {
            Debug.Assert(null != alarmClass, "DefaultAlarmClassAdapter needs a valid IAlarmClassObject instance");
            _alarmClass = alarmClass;
            _alarm = alarm;
            _iProjectHandle = iProjectHandle;
        }
        //Checking whether alarmClass is available
        private void ReloadAlarmClassIfNecessary()
        {
            if (null == _alarmClass.MetaObject)
            {
                try
                {
                    // An InvalidObjectGuidException is swallowed and the previous object is kept,
                    // so the getters' own null check on MetaObject still decides the result.
                    _alarmClass = _alarm.GetAlarmClass(_iProjectHandle);
                }
                catch (InvalidObjectGuidException)
                {
                }
            }
        }

        public string Name
        {
            get
            {
                ReloadAlarmClassIfNecessary();
                if (null == _alarmClass.MetaObject)
                {
                    return Strings.NoFound_Text;
                }
                return _alarmClass.MetaObject.Name;
            }
        }

        public bool Available
        {
            get
            {
                ReloadAlarmClassIfNecessary();
                return null != _alarmClass.MetaObject;
            }
        }

        public Icon Icon
        {
            get
            {
                return AlarmTreeTableModel.DetermineIcon(_alarmClass);
            }
        }
    }
}
