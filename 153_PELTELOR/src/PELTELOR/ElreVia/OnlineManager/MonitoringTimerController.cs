/*
 * Shares two Windows Forms timers, one for application monitoring and one for device monitoring,
 * among several users. Both timers are created lazily on first access and run while at least one
 * user holds them. Application users are tracked as distinct owner objects, and device users as
 * GUIDs that may repeat. Each Stop call removes one registration and halts the timer once none
 * remain.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;


namespace PELTELOR.ElreVia.OnlineManager
{
    internal static class MonitoringTimerController
    {
        #region private member
        private static int s_nDeviceMonitoringInterval = 10;
        private static int s_nAppMonitoringInterval = 10;

        private static Timer s_timerApplication = null;
        private static List<object> s_listAppOwners = new List<object>();
        private static Timer s_timerDevice = null;
        private static List<Guid> s_listDeviceGuids = new List<Guid>();
        #endregion

        #region timer access

        #region init (constructor)
        /// <summary>
        /// Both timers are created together, so checking only the application timer is enough. Both
        /// intervals are 10 milliseconds.
        /// </summary>
        private static void Init()
        {
            if (s_timerApplication == null)
            {
                // application timer
                s_timerApplication = new Timer();
                s_timerApplication.Interval = s_nAppMonitoringInterval;

                // device timer
                s_timerDevice = new Timer();
                s_timerDevice.Interval = s_nDeviceMonitoringInterval;
            }
        }
        #endregion

        #region ApplicationTimer
        internal static Timer ApplicationMonitoringTimer
        {
            get
            {
                Init();
                return s_timerApplication;
            }
        }

        internal static void StartApplicationTimer(object owner)
        {
            Init();
            // An owner is counted once however often it starts the timer, so a single Stop call
            // releases it.
            if (!s_listAppOwners.Contains(owner))
            {
                s_listAppOwners.Add(owner);
            }
            if (!s_timerApplication.Enabled)
            {
                s_timerApplication.Start();
            }
        }

        internal static void StopApplicationTimer(object owner)
        {
            Init();
            if (s_listAppOwners.Contains(owner))
            {
                s_listAppOwners.Remove(owner);
            }

            // The timer is stopped whenever no owners are left, even if the owner passed in was
            // never registered.
            if (s_listAppOwners.Count == 0)
            {
                s_timerApplication.Stop();
            }
        }
        #endregion

        #region DeviceTimer
        internal static Timer DeviceMonitoringTimer
        {
            get
            {
                Init();
                return s_timerDevice;
            }
        }

        /// <summary>
        /// Unlike the application timer, the same GUID may be added repeatedly. Starting twice with
        /// one GUID needs two StopDeviceTimer calls before the timer stops. Guid.Empty is ignored.
        /// </summary>
        internal static void StartDeviceTimer(Guid objectGuid)
        {
            if (objectGuid == Guid.Empty)
                return;

            Init();

            // add
            s_listDeviceGuids.Add(objectGuid);

            // start, if not enabled
            if (s_timerDevice.Enabled == false)
            {
                s_timerDevice.Start();
            }
        }

        /// <summary>
        /// List.Remove drops a single occurrence of the GUID. An unknown GUID changes nothing, but
        /// an empty list still stops the timer.
        /// </summary>
        internal static void StopDeviceTimer(Guid objectGuid)
        {
            if (objectGuid == Guid.Empty)
                return;

            Init();

            // remove
            s_listDeviceGuids.Remove(objectGuid);

            // stop, if list is empty
            if (s_listDeviceGuids.Count == 0)
            {
                s_timerDevice.Stop();
            }
        }
        #endregion

        #endregion
    }
}
