// Part of the stand-in for the platform: the parameters of a device or of a connector of it, read from
// the device's description (DeviceParameterSet / HostParameterSet > Parameter, ParameterSection), with
// the values and comments that the device keeps.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace PELTELOR.ElreVia.DeviceObject
{
    public class DeviceParameterList : IParameterSet
    {
        private readonly List<IParameter> _parameters = new List<IParameter>();

        /// <summary>The parameters of the element's Parameter and ParameterSection children (null: none);
        /// their values are kept in the device's values under the prefix.</summary>
        internal DeviceParameterList(XmlElement element, DeviceObject owner, string stKeyPrefix)
        {
            if (element != null)
                Read(element, owner, stKeyPrefix, null);
        }

        private void Read(XmlElement element, DeviceObject owner, string stKeyPrefix, DeviceParameterSection section)
        {
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node.LocalName == "Parameter")
                    _parameters.Add(new DeviceParameter((XmlElement)node, owner, stKeyPrefix, section));
                else if (node.LocalName == "ParameterSection")
                    Read((XmlElement)node, owner, stKeyPrefix, new DeviceParameterSection(DeviceObject.ChildText(node, "Name"), section));
            }
        }

        public int Count
        {
            get { return _parameters.Count; }
        }

        public IParameter this[int nIndex]
        {
            get { return _parameters[nIndex]; }
        }

        public IParameter GetParameter(long lParameterId)
        {
            return _parameters.Find(p => p.Id == lParameterId);
        }

        public bool Contains(long lParameterId)
        {
            return GetParameter(lParameterId) != null;
        }

        public IEnumerator GetEnumerator()
        {
            return _parameters.GetEnumerator();
        }
    }

    public class DeviceParameterSection : IParameterSection
    {
        internal DeviceParameterSection(string stName, IParameterSection section)
        {
            Name = stName;
            Section = section;
        }

        public string Name { get; private set; }

        public IParameterSection Section { get; private set; }
    }

    /// <summary>A parameter of a simple type (std:BOOL, std:DINT, std:STRING, ...): its value is an IEC
    /// literal, the description's default until one is set.</summary>
    public class DeviceParameter : IParameter10, IDataElement5
    {
        private static readonly IDataElement[] NO_ELEMENTS = new IDataElement[0];

        private readonly XmlElement _element;
        private readonly DeviceObject _owner;
        private readonly string _stKey;

        internal DeviceParameter(XmlElement element, DeviceObject owner, string stKeyPrefix, IParameterSection section)
        {
            _element = element;
            _owner = owner;
            Id = long.Parse(element.GetAttribute("ParameterId"));
            _stKey = stKeyPrefix + Id;
            Section = section;
        }

        private string Attribute(string stName)
        {
            XmlElement attributes = DeviceObject.Child(_element, "Attributes");
            return attributes == null ? "" : attributes.GetAttribute(stName);
        }

        public long Id { get; private set; }

        public IParameterSection Section { get; private set; }

        /// <summary>A parameter of this class always has a simple (base) type.</summary>
        public bool HasBaseType
        {
            get { return true; }
        }

        /// <summary>The identifier of the parameter's name ("local:CycleTime" gives "CycleTime"), else its visible name.</summary>
        public string Identifier
        {
            get
            {
                XmlElement name = DeviceObject.Child(_element, "Name");
                string stId = name == null ? "" : name.GetAttribute("name");
                return stId.Length > 0 ? stId.Substring(stId.IndexOf(':') + 1) : VisibleName;
            }
        }

        public string VisibleName
        {
            get { return DeviceObject.ChildText(_element, "Name"); }
        }

        public string Description
        {
            get { return DeviceObject.ChildText(_element, "Description"); }
        }

        public string Unit
        {
            get { return DeviceObject.ChildText(_element, "Unit"); }
        }

        /// <summary>The type's size in bits; a STRING holds 80 characters and its end.</summary>
        /// <summary>A parameter is a whole element: its data starts at its first bit.</summary>
        public long GetBitOffset()
        {
            return 0;
        }

        public long GetBitSize()
        {
            switch (BaseType)
            {
                case "BOOL": case "BIT": return 1;
                case "BYTE": case "SINT": case "USINT": return 8;
                case "WORD": case "INT": case "UINT": return 16;
                case "DWORD": case "DINT": case "UDINT": case "REAL": case "TIME": return 32;
                case "LWORD": case "LINT": case "ULINT": case "LREAL": return 64;
                case "STRING": return 81 * 8;
                default: return 0;
            }
        }

        public string UserComment
        {
            get { return _owner.GetValue(_stKey + "/comment") ?? ""; }
            set { _owner.SetValue(_stKey + "/comment", value); }
        }

        public bool HasSubElements
        {
            get { return false; }
        }

        public bool IsRangeType
        {
            get { return false; }
        }

        public bool IsEnumeration
        {
            get { return false; }
        }

        public bool IsUnion
        {
            get { return false; }
        }

        public bool CanWatch
        {
            get { return false; }
        }

        public IDataElement this[string stIdentifier]
        {
            get { throw new KeyNotFoundException(stIdentifier); }
        }

        public IDataElementCollection SubElements
        {
            get { return new DeviceDataElementCollection(NO_ELEMENTS); }
        }

        public string DefaultValue
        {
            get { return DeviceObject.ChildText(_element, "Default"); }
        }

        public string Value
        {
            get { return _owner.GetValue(_stKey) ?? DefaultValue; }
            set { _owner.SetValue(_stKey, value); }
        }

        public string MinValue
        {
            get { return null; }
        }

        public string MaxValue
        {
            get { return null; }
        }

        /// <summary>The type without its namespace ("std:DINT" gives "DINT").</summary>
        public string BaseType
        {
            get
            {
                string stType = GetTypeString();
                return stType.Substring(stType.IndexOf(':') + 1);
            }
        }

        public string IecType
        {
            get { return BaseType; }
        }

        public string ParamType
        {
            get { return GetTypeString(); }
        }

        public string GetTypeString()
        {
            return _element.GetAttribute("type");
        }

        /// <summary>From the attribute offlineaccess or onlineaccess: read, write, readwrite or none.</summary>
        public AccessRight GetAccessRight(bool bOnline)
        {
            switch (Attribute(bOnline ? "onlineaccess" : "offlineaccess").ToLowerInvariant())
            {
                case "read": return AccessRight.Read;
                case "write": return AccessRight.Write;
                case "readwrite": return AccessRight.ReadWrite;
                default: return AccessRight.None;
            }
        }

        public bool Download
        {
            get { return Attribute("download").ToLowerInvariant() == "true"; }
        }

        public ChannelType ChannelType
        {
            get
            {
                ChannelType type;
                return Enum.TryParse(Attribute("channel"), true, out type) ? type : ChannelType.None;
            }
        }

        public DiagType DiagType
        {
            get { return DiagType.None; }
        }
    }

    public class DeviceDataElementCollection : IDataElementCollection
    {
        private readonly IDataElement[] _elements;

        internal DeviceDataElementCollection(IDataElement[] elements)
        {
            _elements = elements;
        }

        public int Count
        {
            get { return _elements.Length; }
        }

        public IDataElement this[int nIndex]
        {
            get { return _elements[nIndex]; }
        }

        public bool Contains(string stIdentifier)
        {
            return Array.Exists(_elements, e => e.Identifier == stIdentifier);
        }

        public IEnumerator GetEnumerator()
        {
            return _elements.GetEnumerator();
        }
    }
}
