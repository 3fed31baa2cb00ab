/*
 * Plain containers for one configured slave: its identity, enabled flag, communication settings,
 * parameter data and its list of modules. Each module points at a ModuleConfig holding I/O layout
 * and parameter bytes.
 */
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceEditorProfibus.Data
{
    class SlaveConfig
    {
        public Guid guid;
        public string name;
        public bool enabled = true;
        /// <summary>
        /// Created eagerly so that a newly constructed SlaveConfig has non-null sub-objects.
        /// </summary>
        public SlaveCommunication comParameters = new SlaveCommunication();
        public SlavePrmData slavePrmData = new SlavePrmData();
        public List<ModuleDevice> modules = new List<ModuleDevice>();
    }

    class ModuleDevice
    {
        public Guid guid;
        public string name;

        public ModuleConfig module;

        public string moduleID = String.Empty;
    }

    class ModuleConfig
    {
        internal byte[] ioConfig;
        internal int inputCount;
        internal int outputCount;
        internal byte[] userParam;
        internal byte[] fParam;
        public UInt32 inputSize;
        public UInt32 outputSize;
    }
}
