// Part of the stand-in for the platform: a device's connector as IConnector7 (its further interfaces, its
// mapping option and the modules below it).
using System.Collections.Generic;
using System.Xml;

namespace PELTELOR.ElreVia.DeviceObject
{
    public partial class DeviceConnector : IConnector7
    {
        private bool _bAlwaysMapping;

        /// <summary>Kept in memory only.</summary>
        public bool AlwaysMapping
        {
            get { return _bAlwaysMapping; }
            set { _bAlwaysMapping = value; }
        }

        /// <summary>The AdditionalInterface elements of the connector's description.</summary>
        public IList<string> AdditionalInterfaces
        {
            get
            {
                List<string> list = new List<string>();
                foreach (XmlNode node in _element.ChildNodes)
                {
                    XmlElement element = node as XmlElement;
                    if (element != null && element.LocalName == "AdditionalInterface")
                        list.Add(element.GetAttribute("interface"));
                }
                return list;
            }
        }

        public IIoModuleIterator CreateModuleIterator()
        {
            return new DeviceModuleIterator(GetDeviceObject(), this);
        }
    }
}
