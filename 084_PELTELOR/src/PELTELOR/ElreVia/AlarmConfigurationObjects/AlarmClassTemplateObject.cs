using System;
using System.Windows.Forms;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
    /// <summary>
    /// Class for implementation of the AlarmClassTemplateObjects
    /// </summary>
    [TypeGuid("{85FA078B-3B6C-4016-982D-58D2D168FE81}")]
    [Serializable]
    [StorageVersion("3.5.4.0")]
    sealed class AlarmClassTemplateObject : AbstractAlarmClassObject, IAlarmClassTemplateObject
    {
        #region IAlarmClassTemplateObject implementation

        /// <summary>
        /// Creates an object of type AlarmClassObject from the template object and returns it
        /// </summary>
        public IAlarmClassObject CreateAlarmClass()
        {
            // The new alarm class has InternalID 0 until it is added under an alarm configuration
            // object, where OnObjectMgr_ObjectAdded assigns an ID.
            AlarmClassObject alarmClassClone = new AlarmClassObject();
            Copy(this, alarmClassClone);
            return alarmClassClone;
        }

        #endregion

        #region Implementation of IObject - Interface

        /// <summary>
        /// The template object only accepts objects without a parent. It has therefore to
        /// be the parent of the AlarmConfigurationObject (and all further child objects).
        /// </summary>
        public override bool AcceptsParentObject(IObject parentObject)
        {
            // Templates exist only as top-level objects; any parent is rejected.
            return (null == parentObject);
        }

        #endregion


        #region Serializable Data Members

        /// <summary>
        /// The namespace is constant and constituted in the object
        /// </summary>
        override public Guid Namespace => Guids.ALARM_CLASS_TEMPLATE_NAMESPACE;

        #endregion
    }
}
