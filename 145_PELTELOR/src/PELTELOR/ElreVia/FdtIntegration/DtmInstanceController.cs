using System;
using System.Collections.Generic;
using System.Diagnostics;
using OEMFDTContainer.Runtime;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.FdtIntegration
{
    /// <summary>
    /// Keeps the DTM instances of the frame's devices and who holds them. A lock records the holder and starts the
    /// device's DTM; where the count of instances is restricted, no new instance is started beyond the allowed number
    /// or below the minimum of free memory.
    /// </summary>
    public static class DtmInstanceController
    {
        private static readonly List<DtmInstance> s_instances = new List<DtmInstance>();
        private static bool s_bWarn = true;

        public const int MaxNumberOfDtmInstancesConfigurable = 100;

        public static bool IsDisposing { get; set; }

        public static bool RestrictDtmInstanceCount
        {
            get { return FdtOptionHelper.RestrictDtmInstanceCount; }
        }

        public static int NumberOfDtmInstancesAllowed
        {
            get { return FdtOptionHelper.Options.MaxNumberOfDtms; }
        }

        /// <summary>In MB.</summary>
        public static int MinimumFreeMemory
        {
            get { return FdtOptionHelper.Options.MinMemory; }
        }

        /// <summary>
        /// The instances, checked first: an instance whose device's DTM is not in the DTM catalogue (its DTM can't be
        /// started) is reported in the FDT log and dropped.
        /// </summary>
        public static List<DtmInstance> LockedInstances
        {
            get
            {
                FdtIntegration fdt = FdtHelper.GetFdtIntegration();
                int nProjectHandle = FdtHelper.GetFdtProjectHandle();
                for (int i = s_instances.Count - 1; i >= 0 && fdt != null; i--)
                {
                    if (!fdt.IsDtmCatalogued(nProjectHandle, s_instances[i].ObjectGuid))
                    {
                        FdtHelper.LogFdtMessage(LogEventTypeEnum.Error, fdt.GetDtmDeviceTreeName(s_instances[i].ObjectGuid, false),
                            string.Format(Strings.ErrorDtmNotInCatalogue, fdt.GetDtmProgID(nProjectHandle, s_instances[i].ObjectGuid)));
                        s_instances.RemoveAt(i);
                    }
                }
                return new List<DtmInstance>(s_instances);
            }
        }

        private static DtmInstance Find(Guid objectGuid)
        {
            return s_instances.Find(instance => instance.ObjectGuid == objectGuid);
        }

        /// <summary>Whether the available memory is at least the minimum (always where the count is not restricted).</summary>
        public static bool CheckMinimumFreeMemory()
        {
            if (!RestrictDtmInstanceCount)
                return true;
            try
            {
                using (PerformanceCounter counter = new PerformanceCounter("Memory", "Available MBytes"))
                    return counter.NextValue() >= MinimumFreeMemory;
            }
            catch (Exception)
            {
                return true;
            }
        }

        public static bool LockDtmInstanceForCommand(Guid objectGuid)
        {
            return LockDtmInstance(objectGuid, false, false, false, false, true);
        }

        /// <summary>Records the holder of the device's DTM instance and starts the DTM; false where no instance may be started or the DTM can't be.</summary>
        public static bool LockDtmInstance(Guid objectGuid, bool bOnlineByUser, bool bEditorOpenedByUser, bool bTreeInteraction, bool bImplicitly, bool bByCommand)
        {
            FdtIntegration fdt = FdtHelper.GetFdtIntegration();
            if (fdt == null)
                return false;
            DtmInstance instance = Find(objectGuid);
            if (instance == null)
            {
                if (RestrictDtmInstanceCount && (s_instances.Count >= NumberOfDtmInstancesAllowed || !CheckMinimumFreeMemory()))
                {
                    if (s_bWarn)
                    {
                        s_bWarn = false;
                        SystemInstances.Engine.MessageService.Warning(string.Format(Strings.MaxNumberOfDtms, MinimumFreeMemory, NumberOfDtmInstancesAllowed));
                    }
                    return false;
                }
                instance = new DtmInstance(objectGuid);
                s_instances.Add(instance);
            }
            instance.Set(bOnlineByUser, bEditorOpenedByUser, bTreeInteraction, bImplicitly, bByCommand, true);
            return fdt.GetDtmProxy(FdtHelper.GetFdtProjectHandle(), objectGuid) != null;
        }

        /// <summary>Takes the holders off the instance; an instance nobody holds any more is disposed.</summary>
        public static void UnlockDtmInstance(Guid objectGuid, bool bOnlineByUser, bool bEditorOpenedByUser, bool bTreeInteraction, bool bImplicitly, bool bByCommand)
        {
            DtmInstance instance = Find(objectGuid);
            if (instance == null)
                return;
            instance.Set(bOnlineByUser, bEditorOpenedByUser, bTreeInteraction, bImplicitly, bByCommand, false);
            if (!instance.IsHeld && !instance.IsLockedByCommand)
                DisposeDtmInstance(objectGuid);
        }

        /// <summary>After a command used the DTM: the command's hold ends, and the DTM is disposed where nobody else holds it and it is neither online nor busy.</summary>
        public static void DisposeDtmProxyAndInstance(IDTMProxy proxy, Guid objectGuid)
        {
            DtmInstance instance = Find(objectGuid);
            if (instance != null)
                instance.IsLockedByCommand = false;
            if ((instance == null || !instance.IsHeld) && proxy != null && !proxy.IsOnline && !proxy.IsBusy)
                DisposeDtmInstance(objectGuid);
        }

        public static void ClearDtmInstance(Guid objectGuid)
        {
            DtmInstance instance = Find(objectGuid);
            if (instance != null)
                instance.Set(true, true, true, true, true, false);
        }

        public static void DisposeDtmInstance(Guid objectGuid)
        {
            DtmInstance instance = Find(objectGuid);
            if (instance != null)
                s_instances.Remove(instance);
            FdtIntegration fdt = FdtHelper.GetFdtIntegration();
            if (fdt != null)
                fdt.DisposeDtm(objectGuid);
        }

        public static void DisposeAllDtmInstances()
        {
            foreach (DtmInstance instance in new List<DtmInstance>(s_instances))
                DisposeDtmInstance(instance.ObjectGuid);
        }

        /// <summary>The warning that no further instance may be started is given again.</summary>
        public static void ActivateWarning()
        {
            s_bWarn = true;
        }

        public static void ResetWarning()
        {
            s_bWarn = false;
        }
    }
}
