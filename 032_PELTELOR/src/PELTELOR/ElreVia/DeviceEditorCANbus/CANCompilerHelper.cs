/*
 * Turns the features that are switched off into a comma-separated list of prefixed defines. The
 * application object is then opened for modification, and its build property is found or created.
 * The defines are rewritten there: old prefixed entries are dropped, other entries are kept, and
 * the new list is appended. The object is handed back in a finally block, so it is returned even
 * when the rewrite throws.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DeviceEditorCANbus
{
    /// <summary>
    /// Writes the CANopen features that the bus check found into the compiler defines of the
    /// application (its build property): with conditional compiling, each feature that no device
    /// of the bus uses becomes a define "CANOPEN_NO_&lt;FEATURE&gt;", so that the CANopen stack leaves
    /// its code out. Defines of the application that are no CANopen ones are kept.
    /// </summary>
    internal class CANCompilerHelper
    {
        /// <summary>
        /// Used only to create a build property when the application has none.
        /// </summary>
        private static readonly Guid GUID_BUILDPROPERTY = new Guid("{24568A24-C491-472c-A21F-EE5D33859FAB}");
        private const string PREFIX = "CANOPEN_NO_";

        private readonly int _nProjectHandle;
        private readonly Guid _applicationGuid;

        public CANCompilerHelper(ICompilerVersionManager compilerVersionManager, int nProjectHandle, Guid applicationGuid)
        {
            _nProjectHandle = nProjectHandle;
            _applicationGuid = applicationGuid;
        }

        public void UpdateCompilerDefines(CANFeatures features)
        {
            // Returns silently when no application is set or the project no longer holds it.
            if (_applicationGuid == Guid.Empty || !SystemInstances.ObjectMgr.ExistsObject(_nProjectHandle, _applicationGuid))
                return;
            string stDefines = string.Empty;
            // Without conditional compiling the list stays empty, so the rewrite below only strips
            // earlier prefixed defines.
            if (features.bConditionalCompile)
            {
                // Each switched-off feature adds one define with a trailing comma; with only
                // bDiagStrings and bHeartbeat false the list is
                // "CANOPEN_NO_DIAGSTRINGS,CANOPEN_NO_HEARTBEAT,".
                if (!features.bDiagStrings) stDefines += PREFIX + "DIAGSTRINGS,";
                if (!features.bSyncProducing) stDefines += PREFIX + "SYNCPRODUCING,";
                if (!features.bSyncPDOs) stDefines += PREFIX + "SYNCPDOS,";
                if (!features.bAsyncPDOs) stDefines += PREFIX + "ASYNCPDOS,";
                if (!features.bHeartbeatProducing) stDefines += PREFIX + "HEARTBEATPRODUCING,";
                if (!features.bHeartbeat) stDefines += PREFIX + "HEARTBEAT,";
                if (!features.bNodeguarding) stDefines += PREFIX + "NODEGUARDING,";
                if (!features.bModularDevices) stDefines += PREFIX + "MODULARDEVICES,";
                if (!features.bDeviceScan) stDefines += PREFIX + "DEVICESCAN,";
                if (!features.bTimeProducing) stDefines += PREFIX + "TIMEPRODUCING,";
            }
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToModify(_nProjectHandle, _applicationGuid);
            try
            {
                IBuildProperty build = null;
                foreach (IObjectProperty property in mo.Properties)
                {
                    // If several build properties exist, the last one in the list is used.
                    if (property is IBuildProperty)
                        build = (IBuildProperty)property;
                }
                if (build == null)
                {
                    build = (IBuildProperty)ComponentManager.Singleton.CreateInstance(GUID_BUILDPROPERTY);
                    mo.AddProperty(build);
                }
                string stOthers = string.Empty;
                // Entries are trimmed and empty ones dropped; "FOO, CANOPEN_NO_SYNCPDOS,,BAR"
                // leaves "FOO,BAR,". The prefix test is case-sensitive.
                foreach (string stDefine in (build.CompilerDefines ?? string.Empty).Split(','))
                {
                    if (stDefine.Trim().Length > 0 && !stDefine.Trim().StartsWith(PREFIX))
                        stOthers += stDefine.Trim() + ",";
                }
                // The final TrimEnd removes the last trailing comma. For example, "FOO,BAR," plus
                // "CANOPEN_NO_HEARTBEAT," becomes "FOO,BAR,CANOPEN_NO_HEARTBEAT".
                build.CompilerDefines = (stOthers + stDefines).TrimEnd(',');
            }
            finally
            {
                SystemInstances.ObjectMgr.SetObject(mo, true, null);
            }
        }
    }
}
