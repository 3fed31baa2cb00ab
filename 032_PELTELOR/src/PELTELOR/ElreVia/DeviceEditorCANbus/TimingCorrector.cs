/*
 * Adjusts CANopen timing parameters of devices so they line up with a PLC cycle time, driven by
 * the timing errors collected in a CheckCANbusSettings result. The public FixTimings groups those
 * errors by device GUID and, inside one compound undo action, hands each group to the private
 * overload. That overload opens the device for modification, applies one corrector per error type
 * and commits the object. Most correctors read the current value through a
 * CANConfigurationManager, round it with GetMatchingTime to a multiple of the cycle time and write
 * it back. The heartbeat-consumer corrector instead derives consumer times from the producer table
 * in the check result.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    public static class TimingCorrector
    {
        /// <summary>
        /// This sets the types with timing errors to match for the given cycle time.
        /// </summary>
        public static void FixTimings(CheckCANbusSettings check, long lCycleTime)
        {
            // The primary project must be open; without one, reading Handle fails before any
            // grouping or undo action starts.
            int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;

            // Grouping lets each device be opened and committed once even when it has several
            // errors; for example, three errors on one GUID become a single list of three.
            Dictionary<Guid, List<TimingError>> dictErrorsByDevice = new Dictionary<Guid, List<TimingError>>();
            foreach (TimingError err in check.liTimingErrors)
            {
                List<TimingError> byNode;
                if (!dictErrorsByDevice.TryGetValue(err.ObjectGuid, out byNode))
                {
                    byNode = new List<TimingError>();
                    dictErrorsByDevice.Add(err.ObjectGuid, byNode);
                }
                byNode.Add(err);
            }

            IUndoManager undoManager = SystemInstances.ObjectMgr.GetUndoManager(nProjectHandle);

            try
            {
                // All device edits land in a single undo step, and the finally block closes that
                // step even if a device throws.
                undoManager.BeginCompoundAction(Strings.FixTimings);
                
                foreach (KeyValuePair<Guid, List<TimingError>> objItem in dictErrorsByDevice)
                {
                    Guid deviceguid = objItem.Key;
                    List<TimingError> lTimingErrors = objItem.Value;
                    FixTimings(deviceguid, lTimingErrors, check, lCycleTime);
                }
            }
            finally
            {
                undoManager.EndCompoundAction();
            }
        }

        
        /// <summary>
        /// Works on one device. An exception anywhere, including a failed cast of the object to
        /// IDeviceObject, is swallowed; it only sets bOkGo to false, and that flag is then passed
        /// to SetObject.
        /// </summary>
        private static void FixTimings(Guid deviceguid, List<TimingError> lTimingErrors, CheckCANbusSettings check, long lCycleTime)
        {
            IMetaObject deviceToModify = null;
            bool bOkGo = true;
            try
            {
                int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
                deviceToModify = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, deviceguid);
                IDeviceObject device = (IDeviceObject)deviceToModify.Object;

                bool bHearbeatTimeChangeNeeded = false;
                bool bNodeguardingTimeChangeNeeded = false;
                bool bIsProducerChangedNeeded = false;
                bool bIsHeartbeatConsumingChangedNeeded = false;
                bool bIsSyncTimeChangeNeeded = false;

                // The flags let each error type trigger at most once per device, so two HEARTBEAT
                // errors still cause one heartbeat correction; error types not listed in the
                // switch are ignored.
                foreach (TimingError error in lTimingErrors)
                {
                    switch (error.ErrorType)
                    {
                        case TimingError.TimingErrorType.HEARTBEAT:
                            if (bHearbeatTimeChangeNeeded == false)
                            { AutoSetHeartbeatTime(device, lCycleTime); bHearbeatTimeChangeNeeded = true; }
                            break;
                        case TimingError.TimingErrorType.HEARTBEAT_CONSUMING:
                            if (bIsHeartbeatConsumingChangedNeeded == false)
                            { AutoSetHeartbeatConsumingTime(device, check.HeartbeatProducer, lCycleTime); bIsHeartbeatConsumingChangedNeeded = true; }
                            break;
                        case TimingError.TimingErrorType.NODEGUARDING:
                            if (bNodeguardingTimeChangeNeeded == false)
                            { AutoSetNodeguardingTime(device, lCycleTime); bNodeguardingTimeChangeNeeded = true; }
                            break;
                        case TimingError.TimingErrorType.TIME:
                            if (bIsProducerChangedNeeded == false)
                            { AutoSetTIMECycleTime(device, lCycleTime); bIsProducerChangedNeeded = true; }
                            break;
                        case TimingError.TimingErrorType.SYNC_TIME:
                            if (bIsSyncTimeChangeNeeded == false)
                            { AutoSetSyncTime(device, lCycleTime); bIsSyncTimeChangeNeeded = true; }
                            break;
                    }
                }
            }
            catch
            {
                bOkGo = false;
            }
            finally
            {
                // Only an object actually opened for modification is handed back; if
                // GetObjectToModify itself threw, deviceToModify stays null and nothing is
                // committed.
                if (deviceToModify != null && deviceToModify.IsToModify)
                {
                    SystemInstances.ObjectMgr.SetObject(deviceToModify, bOkGo, null);
                }
            }
        }

        

        /// <summary>
        /// Sets the SYNC communication cycle time to match the plcs cycle time
        /// </summary>
        private static void AutoSetSyncTime(IDeviceObject deviceToModify, long lCycleTime)
        {
            CANConfigurationManager confHelp = new CANConfigurationManager();
            SyncParameter syncInfo;
            confHelp.ReadSyncParameter(deviceToModify, out syncInfo);
            // The sync cycle time is rounded as stored, without the factor of 1000 that the other
            // correctors apply.
            syncInfo.uiSyncCycleTime = (uint)GetMatchingTime(syncInfo.uiSyncCycleTime, lCycleTime);
            confHelp.SetSyncParameter(deviceToModify, syncInfo);
        }

        /// <summary>
        /// Sets the Heartbeat producer time to match the plcs cycle time and reads the heartbeat producing parameter.
        /// </summary>
        private static void AutoSetHeartbeatTime(IDeviceObject deviceToModify, long lCycleTime)
        {
            CANConfigurationManager confHelp = new CANConfigurationManager();
            HeartbeatProducingParameter heartbeatInfos;
            confHelp.ReadHeartbeatProducingParameter(deviceToModify, out heartbeatInfos);
            // The value is scaled by 1000 around the rounding. For example, producer time 25 with
            // cycle time 10000 becomes 25000, rounds to 30000 (a tie rounds up) and is stored as
            // 30.
            heartbeatInfos.uiProducerTime = heartbeatInfos.uiProducerTime * 1000;
            heartbeatInfos.uiProducerTime = (uint)TimingCorrector.GetMatchingTime(heartbeatInfos.uiProducerTime, lCycleTime);
            heartbeatInfos.uiProducerTime = heartbeatInfos.uiProducerTime / 1000;
            confHelp.SetHeartbeatProducerTime(deviceToModify, heartbeatInfos.uiProducerTime);
        }

        /// <summary>
        /// This sets the a correct NodeguardingTimer to match the plcs cycle time
        /// </summary>
        private static void AutoSetNodeguardingTime(IDeviceObject deviceToModify, long lCycleTime)
        {
            CANConfigurationManager confHelp = new CANConfigurationManager();
            NodeguardingParameter nodeguardingInfos = new NodeguardingParameter();
            confHelp.ReadNodeguardingParameter(deviceToModify, out nodeguardingInfos);
            // This uses the same 1000 scaling as the heartbeat producer time. The guard time is
            // the only nodeguarding field changed before the whole parameter is written back.
            nodeguardingInfos.uiGuardTime = (uint)TimingCorrector.GetMatchingTime(nodeguardingInfos.uiGuardTime * 1000, lCycleTime) / 1000;
            confHelp.SetNodeguardingParameter(deviceToModify, nodeguardingInfos);
        }

        /// <summary>
        /// Sets the TIME producer to match the plcs cycle time
        /// </summary>
        private static void AutoSetTIMECycleTime(IDeviceObject deviceToModify, long lCycleTime)
        {
            CANConfigurationManager confHelp = new CANConfigurationManager();
            uint time = 0;
            confHelp.ReadTIMEProducerTime(deviceToModify, out time);
            // The TIME producer time is rounded with the same 1000 scaling, then stored back.
            time = (uint)TimingCorrector.GetMatchingTime(time * 1000, lCycleTime) / 1000;
            confHelp.SetTIMEProducerTime(deviceToModify, time);
        }

        /// <summary>
        /// This sets the  consumptionas a ratio of the producing time
        /// </summary>
        private static void AutoSetHeartbeatConsumingTime(  IDeviceObject deviceToModify,
                                                            Dictionary<uint, HeartbeatProducingParameter> dtHeartbeatProducer, 
	                                                        long lCycleTime)        //not used yet
        {
            CANConfigurationManager confHelp = new CANConfigurationManager();
            List<HeartbeatConsumingParameter> consumingIdentifiers;
            List<HeartbeatConsumingParameter> newConsumingIdentifiers = new List<HeartbeatConsumingParameter>();

            confHelp.ReadHeartbeatConsumingParameter(deviceToModify, out consumingIdentifiers);

            // The list written back is rebuilt: entries with node id 0 are left out, and every
            // other entry is kept, whether changed or not.
            foreach (HeartbeatConsumingParameter consumingParameter in consumingIdentifiers)
            {
                HeartbeatConsumingParameter newConsumingParameter = consumingParameter;

                if (consumingParameter.uiNodeID != 0)
                {
                    HeartbeatProducingParameter heartbeatProducing;
                    if (dtHeartbeatProducer.TryGetValue(consumingParameter.uiNodeID, out heartbeatProducing))
                    {
                        // A consumer time is replaced only when its node appears in the producer
                        // table and the time is at or below that producer's time. The new value is
                        // CAN_HEARTBEATRATIO_DEFAULT percent of the producer time, multiplied
                        // before the integer division by 100. For a producer time of 100, the
                        // result equals the ratio constant itself.
                        if (consumingParameter.uiNodeID == heartbeatProducing.uiNodeID && consumingParameter.uiConsumingTime <= heartbeatProducing.uiProducerTime)
                        {
                            newConsumingParameter.uiConsumingTime = CANConstants.CAN_HEARTBEATRATIO_DEFAULT * heartbeatProducing.uiProducerTime / 100;
                        }
                    }
                    newConsumingIdentifiers.Add(newConsumingParameter);
                }
            }
            confHelp.SetHeartbeatConsumingParameter(deviceToModify, newConsumingIdentifiers);
        }

        /// <summary>
        /// this sets a time, which is matching the cycletime.
        /// </summary>
        /// <param name="lTime">the current time in the devices.</param>
        /// <param name="lCycleTime">the cycle time in the plc settings.</param>
        /// <returns></returns>
        private static long GetMatchingTime(long lTime, long lCycleTime)
        {
            // Rounds lTime to the nearest multiple of lCycleTime, with ties going up, and never to
            // 0. With a cycle of 10, 22 gives 20 and 25 gives 30. Both 5 and 0 give 10, because a
            // lower multiple of 0 always picks the next one.
            if (lCycleTime != 0)
            {
                long lResult = 1;
                lResult = lTime / lCycleTime;
                long arrivedCycle = lResult * lCycleTime;
                long nextCycle = (lResult + 1) * lCycleTime;

                if (arrivedCycle == 0 || (lTime - arrivedCycle) >= (nextCycle - lTime))
                    return nextCycle;
                else
                    return arrivedCycle;
            }
            // A zero cycle time leaves the value unchanged and avoids dividing by zero.
            return lTime;
        }
    }
}
