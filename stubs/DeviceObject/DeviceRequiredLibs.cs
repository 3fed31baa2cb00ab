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
            LibName = lib.GetAttribute("libname");
            Vendor = lib.GetAttribute("vendor");
            Version = lib.GetAttribute("version");
            PlaceHolderLib = lib.GetAttribute("placeholderlib");
            foreach (XmlNode node in lib.ChildNodes)
            {
                if (node.LocalName == "FbInstance")
                    _instances.Add(new DeviceFbInstance(((XmlElement)node).GetAttribute("fbname"), ((XmlElement)node).GetAttribute("basename")));
            }
        }

        public IEnumerable FbInstances
        {
            get { return _instances; }
        }

        public string LibName { get; private set; }

        public string Vendor { get; private set; }

        public string Version { get; private set; }

        public string PlaceHolderLib { get; private set; }
    }

    internal class DeviceFbInstance : IFbInstance2, IFbInstanceVariable
    {
        internal DeviceFbInstance(string stFbName)
        {
            FbName = stFbName;
        }

        internal DeviceFbInstance(string stFbName, string stBaseName) : this(stFbName)
        {
            Variable = string.IsNullOrEmpty(stBaseName) ? stFbName : stBaseName;
        }

        public string FbName { get; private set; }

        public IFbInstanceVariable Instance
        {
            get { return this; }
        }

        /// <summary>The base name of the instance as the description gives it (the function block's name where it gives none).</summary>
        public string Variable { get; private set; }

        public void SetFbName(string stFbName)
        {
            FbName = stFbName;
        }
    }
}
