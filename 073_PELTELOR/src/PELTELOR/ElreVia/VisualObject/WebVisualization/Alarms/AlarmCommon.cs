/*
 * Creates two alarm components lazily through ComponentManager by class guid and caches each in a
 * field for the lifetime of the instance. When a component cannot be created, an error is added to
 * the shared XML generator and null is returned. Derived classes get the project handle and
 * generator passed to the constructor.
 */
using System;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

using PELTELOR.ElreVia.LibManObject;

using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.DataSourceObject;

using PELTELOR.ElreVia.VisualElem;
using PELTELOR.ElreVia.VisualStyles;
using PELTELOR.ElreVia.AlarmConfigurationObjects;

namespace PELTELOR.ElreVia.VisualObject.WebVisualization.Alarms
{
    abstract class AlarmCommon
    {
        #region Herkunft von ICmAlarmConfigurationToolkit / IAlarmConfiguration / IAlarmManagerToolkit
        /// <summary>
        /// Class guid handed to ComponentManager.CreateInstance; the result is kept only if it
        /// implements IAlarmManagerToolkit.
        /// </summary>
        private static readonly Guid GUID_ALARM_MANAGER_TOOLKIT = new Guid("{D533FF5C-8CCA-4962-8368-B37DFDA6E111}");
        #endregion

        #region Herkunft von IAlarmTable-Controlls
        private static readonly Guid GUID_ALARMTABLE_COMPLEX_ELEMENT_DELEGATE = new Guid("{7BCD4C55-FDB9-4143-8DC7-7E77FF1F8352}");
        #endregion
        private IAlarmManagerToolkit _alarmManagerToolkit;
        private IAlarmTableComplexElementDelegate _alarmTableComplexElementDelegate;
        protected IWebVisualizationXmlGenerator2 _xmlGenerator;
        protected int _iProjectHandle;
        #region Constructor

        internal AlarmCommon( int iProjectHandle, IWebVisualizationXmlGenerator2 xmlGenerator )
        {
            this._iProjectHandle = iProjectHandle;
            this._xmlGenerator = xmlGenerator;
        }

        #endregion
        
        protected IAlarmManagerToolkit AlarmManagerToolkit
        {
            get
            {
                // A failed creation leaves the field null, so every later access tries again and
                // adds the same error again.
                if (_alarmManagerToolkit == null)
                {
                    _alarmManagerToolkit = ComponentManager.Singleton.CreateInstance(GUID_ALARM_MANAGER_TOOLKIT) as IAlarmManagerToolkit;
                    if (_alarmManagerToolkit == null)
                        _xmlGenerator.AddError(Strings.NoAlarmManagerToolkit_Error);
                }
                return _alarmManagerToolkit;
            }
        }
        
        /// <summary>
        /// One delegate instance is shared by all calls and re-initialized with each visualElem, so
        /// a caller should finish with it before the next call binds another element.
        /// </summary>
        protected IAlarmTableComplexElementDelegate GetAlarmTableComplexElementDelegate(IVisualElem visualElem)
        {
            if (_alarmTableComplexElementDelegate == null)
            {
                _alarmTableComplexElementDelegate = ComponentManager.Singleton.CreateInstance(GUID_ALARMTABLE_COMPLEX_ELEMENT_DELEGATE) as IAlarmTableComplexElementDelegate;
                if (_alarmTableComplexElementDelegate == null)
                    _xmlGenerator.AddError(Strings.NoAlarmTableComplexElementDelegate_Error);
            }
            // If creation failed, Initialize is skipped and the caller receives null.
            if (_alarmTableComplexElementDelegate != null)
                _alarmTableComplexElementDelegate.Initialize(visualElem);

            return _alarmTableComplexElementDelegate;           
        }
        
    }

}
