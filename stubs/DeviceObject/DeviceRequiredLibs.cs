// Part of the stand-in for the platform: the required libraries of a device's DriverInfo (RequiredLib
// elements, libname attribute) and their function block instances (FbInstance elements, fbname
// attribute), read anew on each access: a changed function block name is not kept.
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace PELTELOR.ElreVia.DeviceObject
{
    internal class DeviceRequiredLibs : IRequiredLibsList
    {
        private readonly List<DeviceRequiredLib> _libs = new List<DeviceRequiredLib>();

        internal DeviceRequiredLibs(XmlElement driverInfo)
        {
            if (driverInfo == null)
                return;
            foreach (XmlNode node in driverInfo.ChildNodes)
            {
                if (node.LocalName == "RequiredLib")
                    _libs.Add(new DeviceRequiredLib((XmlElement)node));
            }
        }

        public int Count
        {
            get { return _libs.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return _libs.GetEnumerator();
        }
    }

    internal class DeviceRequiredLib : IRequiredLib3
    {
        private readonly List<DeviceFbInstance> _instances = new List<DeviceFbInstance>();

        internal DeviceRequiredLib(XmlElement lib)
        {
            foreach (XmlNode node in lib.ChildNodes)
            {
                if (node.LocalName == "FbInstance")
                    _instances.Add(new DeviceFbInstance(((XmlElement)node).GetAttribute("fbname")));
            }
        }

        public IEnumerable FbInstances
        {
            get { return _instances; }
        }
    }

    internal class DeviceFbInstance : IFbInstance2
    {
        internal DeviceFbInstance(string stFbName)
        {
            FbName = stFbName;
        }

        public string FbName { get; private set; }

        public void SetFbName(string stFbName)
        {
            FbName = stFbName;
        }
    }
}
