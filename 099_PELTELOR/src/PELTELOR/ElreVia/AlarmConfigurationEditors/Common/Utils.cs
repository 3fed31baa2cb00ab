/*
 * Gathers shared helpers for the alarm configuration editors. Several properties create a
 * component through ComponentManager by its GUID on first access and cache it in a static field.
 * Lookups turn AlarmStateTransition and AlarmState values into localized display names, and two
 * methods convert font sizes between pixels and points.
 */
using PELTELOR.ElreVia.AlarmConfigurationObjects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.ObjectManagerUtilities;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.AlarmConfigurationEditors.Common
{
    /// <summary>
    /// class some generic utilities
    /// </summary>
    internal static class Utils
    {
        internal const int MAX_COLUMNS_PER_ROW = 20;

        #region References to other components

        private static IAlarmNotificationActionFactory s_AlarmNotificationActionFactory;
        private static IAlarmStateGraphFactory s_AlarmStateGraphFactory;
        private static IEditorPositionCalculator s_EditorPositionCalculator;
        private static IObjectManagerUtilities s_ObjectManagerUtilities;

        /// <summary>
        /// convenience attribute for calling AlarmActionFactory methods
        /// </summary>
        internal static IAlarmNotificationActionFactory AlarmNotificationActionFactory
        {
            // Created on first read and reused afterwards. If CreateInstance yields null, nothing
            // is cached and the next read tries again. The other three component properties follow
            // the same pattern.
            get
            {
                if (s_AlarmNotificationActionFactory == null)
                {
                    s_AlarmNotificationActionFactory = (IAlarmNotificationActionFactory)ComponentManager.Singleton.CreateInstance(Guids.ALARM_NOTIFICATION_FACTORY);
                }

                return s_AlarmNotificationActionFactory;
            }
        }

        internal static IAlarmStateGraphFactory AlarmStateGraphFactory
        {
            get
            {
                if (s_AlarmStateGraphFactory == null)
                {
                    s_AlarmStateGraphFactory = (IAlarmStateGraphFactory)ComponentManager.Singleton.CreateInstance(Guids.ALARM_STATEGRAPH_FACTORY);
                }

                return s_AlarmStateGraphFactory;
            }
        }

        internal static IEditorPositionCalculator EditorPositionCalculator
        {
            get
            {
                if (s_EditorPositionCalculator == null)
                {
                    s_EditorPositionCalculator = (IEditorPositionCalculator)ComponentManager.Singleton.CreateInstance(Guids.EDITOR_POSITION_CALCULATOR);
                }

                return s_EditorPositionCalculator;
            }
        }

        internal static IObjectManagerUtilities ObjectManagerUtilities
        {
            get
            {
                if (s_ObjectManagerUtilities == null)
                {
                    s_ObjectManagerUtilities = (IObjectManagerUtilities)ComponentManager.Singleton.CreateInstance(Guids.OBJECT_MANAGER_UTILITIES);
                }

                return s_ObjectManagerUtilities;
            }
        }

        #endregion

        #region methods dealing with alarm state EditorPositions



        internal static string GetAlarmStateTransitionName(AlarmStateTransition alarmStateTransition)
        {
            string actionName = null;

            // Each of the four known transitions maps to its localized name from Strings. Any
            // other value, such as an undefined integer cast to the enum, yields "???".
            switch (alarmStateTransition)
            {
                case AlarmStateTransition.Activate:
                    actionName = Strings.AlarmStateTransitionActivate_Name;
                    break;
                case AlarmStateTransition.Deactivate:
                    actionName = Strings.AlarmStateTransitionDeactivate_Name;
                    break;
                case AlarmStateTransition.Acknowledge:
                    actionName = Strings.AlarmStateTransitionACK_Name;
                    break;
                case AlarmStateTransition.Confirm:
                    actionName = Strings.AlarmStateTransitionConfirm_Name;
                    break;
                default:
                    actionName = "???";
                    break;
            }

            return actionName;
        }

        internal static string GetAlarmStateName(AlarmState alarmState)
        {
            string alarmStateName = null;

            // Uses the same scheme for the four alarm states: Normal, Active, ActiveAcknowledged
            // and WaitingForConfirmation get localized names, and any other value yields "???".
            switch (alarmState)
            {
                case AlarmState.Normal:
                    alarmStateName = Strings.AlarmStateNormal_Name;
                    break;
                case AlarmState.Active:
                    alarmStateName = Strings.AlarmStateActive_Name;
                    break;
                case AlarmState.ActiveAcknowledged:
                    alarmStateName = Strings.AlarmStateActiveAcknowledged_Name;
                    break;
                case AlarmState.WaitingForConfirmation:
                    alarmStateName = Strings.AlarmStateWaitingForConfirmation_Name;
                    break;
                default:
                    alarmStateName = "???";
                    break;
            }

            return alarmStateName;
        }

        #endregion

        /// <summary>
        /// A point is 1/72 inch and a pixel is 1/96 inch at 96 DPI, so points equal pixels times
        /// 3/4; for example, 16 px gives 12 pt. The actual display DPI is not consulted.
        /// </summary>
        internal static float FontSizePx2Pt(float fPxSize)
        {
            return (fPxSize * 3 / 4);
        }

        /// <summary>
        /// Inverse of FontSizePx2Pt: 12 pt gives 16 px, and 9 pt gives 12 px.
        /// </summary>
        internal static float FontSizePt2Px(float fPtSize)
        {
            return (fPtSize * 4 / 3);
        }



    }
}
