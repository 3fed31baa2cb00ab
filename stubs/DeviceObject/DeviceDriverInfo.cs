// Part of the stand-in for the platform: the driver settings of a device or connector, read from its
// description's DriverInfo (needsBusCycle; Scan supported, identify, nominate, uploadDescription).
using System;
using System.Xml;

namespace PELTELOR.ElreVia.DeviceObject
{
    public class DeviceDriverInfo : IDriverInfo6
    {
        private readonly XmlElement _driverInfo;

        /// <summary>driverInfo: the DriverInfo element, null where the description has none.</summary>
        internal DeviceDriverInfo(XmlElement driverInfo)
        {
            _driverInfo = driverInfo;
        }

        /// <summary>The device whose application updates the I/Os where none is chosen.</summary>
        private readonly DeviceObject _device;

        internal DeviceDriverInfo(XmlElement driverInfo, DeviceObject device)
            : this(driverInfo)
        {
            _device = device;
        }

        private bool Flag(XmlElement element, string stAttribute)
        {
            return element != null && element.GetAttribute(stAttribute).ToLowerInvariant() == "true";
        }

        public IRequiredLibsList RequiredLibs
        {
            get { return new DeviceRequiredLibs(_driverInfo); }
        }

        internal bool NeedsBusCycle
        {
            get { return Flag(_driverInfo, "needsBusCycle"); }
        }

        public bool DeviceScanSupported
        {
            get { return Flag(DeviceObject.Child(_driverInfo, "Scan"), "supported"); }
        }

        public bool DeviceIdentifySupported
        {
            get { return Flag(DeviceObject.Child(_driverInfo, "Scan"), "identify"); }
        }

        public bool DeviceNominateSupported
        {
            get { return Flag(DeviceObject.Child(_driverInfo, "Scan"), "nominate"); }
        }

        public bool DeviceUploadDescriptionSupported
        {
            get { return Flag(DeviceObject.Child(_driverInfo, "Scan"), "uploadDescription"); }
        }

        /// <summary>The application chosen to update the device's I/Os; where none is chosen, the device's
        /// first application (below its Plc Logic), as a controller with one application has it.</summary>
        public Guid IoApplication
        {
            get { return _ioApplication != Guid.Empty || _device == null ? _ioApplication : _device.FindFirstApplication(); }
            set { _ioApplication = value; }
        }

        private Guid _ioApplication = Guid.Empty;

        /// <summary>The setting kept for the device (in its values, saved with it), SetSafeValue until one is set.</summary>
        public StopResetBehaviour StopResetBehaviourSetting
        {
            get { string st = Get("StopResetBehaviour"); return st == null ? default(StopResetBehaviour) : (StopResetBehaviour)Enum.Parse(typeof(StopResetBehaviour), st); }
            set { Set("StopResetBehaviour", value.ToString()); }
        }

        public string StopResetBehaviourUserProgram
        {
            get { return Get("StopResetUserProgram"); }
            set { Set("StopResetUserProgram", value); }
        }

        /// <summary>A setting of the PLC settings page, kept in the device's values; none where there is no device.</summary>
        private string Get(string stName)
        {
            return _device == null ? null : _device.GetValue("DriverInfo:" + stName);
        }

        private void Set(string stName, string stValue)
        {
            if (_device != null)
                _device.SetValue("DriverInfo:" + stName, stValue);
        }

        public long GetPositionId(DriverInfoPosition position)
        {
            return (long)position;
        }

        /// <summary>A controller's application for its I/Os is chosen on its PLC Settings page, whose bus cycle
        /// tasks are those of that application.</summary>
        public bool CanSetIoApplication
        {
            get { return true; }
        }

        public bool UpdateIOsInStop
        {
            get { return Get("UpdateIOsInStop") == "true"; }
            set { Set("UpdateIOsInStop", value ? "true" : "false"); }
        }

        public bool PlcAlwaysMapping
        {
            get { return Get("PlcAlwaysMapping") == "true"; }
            set { Set("PlcAlwaysMapping", value ? "true" : "false"); }
        }

        public Guid BusCycleTaskGuid
        {
            get { string st = Get("BusCycleTaskGuid"); return st == null ? Guid.Empty : new Guid(st); }
            set { Set("BusCycleTaskGuid", value.ToString()); }
        }

        public string BusCycleTask
        {
            get { return Get("BusCycleTask"); }
            set { Set("BusCycleTask", value); }
        }
    }
}
