// Part of the stand-in for the platform: the parameters of a device or of a connector of it, read from
// the device's description (DeviceParameterSet / HostParameterSet > Parameter, ParameterSection), with
// the values and comments that the device keeps.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace PELTELOR.ElreVia.DeviceObject
{
    public class DeviceParameterList : IParameterSet2
    {
        private readonly List<IParameter> _parameters = new List<IParameter>();
        private readonly List<IParameterSection> _sections = new List<IParameterSection>();
        private readonly DeviceObject _owner;
        private readonly string _stKeyPrefix;

        /// <summary>The parameters of the element's Parameter and ParameterSection children (null: none);
        /// their values are kept in the device's values under the prefix.</summary>
        internal DeviceParameterList(XmlElement element, DeviceObject owner, string stKeyPrefix)
        {
            _owner = owner;
            _stKeyPrefix = stKeyPrefix;
            if (element != null)
                Read(element, owner, stKeyPrefix, null);
            ReadAdded();
        }

        private void Read(XmlElement element, DeviceObject owner, string stKeyPrefix, DeviceParameterSection section)
        {
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node.LocalName == "Parameter")
                    _parameters.Add(DeviceEnumerationParameter.Create((XmlElement)node, owner, stKeyPrefix, section));
                else if (node.LocalName == "ParameterSection")
                {
                    DeviceParameterSection child = new DeviceParameterSection(DeviceObject.ChildText(node, "Name"), section);
                    if (section == null)
                        _sections.Add(child);
                    Read((XmlElement)node, owner, stKeyPrefix, child);
                }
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

        /// <summary>The device's strings; the references that the editors make keep their text themselves.</summary>
        public IStringTable StringTable
        {
            get { return _owner.StringTable; }
        }

        /// <summary>The parameters and sections added to the set and the ones removed from it, as the device keeps them
        /// (under the prefix: "+id" type, channel, name and section; "-id"; "+section:name" description).</summary>
        private void ReadAdded()
        {
            foreach (KeyValuePair<string, string> removed in _owner.GetValues(_stKeyPrefix + "-"))
                _parameters.RemoveAll(p => _stKeyPrefix + "-" + p.Id == removed.Key);
            foreach (KeyValuePair<string, string> section in _owner.GetValues(_stKeyPrefix + "+section:"))
                FindOrAddSection(section.Key.Substring((_stKeyPrefix + "+section:").Length), section.Value);
            foreach (KeyValuePair<string, string> added in _owner.GetValues(_stKeyPrefix + "+"))
            {
                long lId;
                if (!long.TryParse(added.Key.Substring(_stKeyPrefix.Length + 1), out lId))
                    continue;
                string[] astFields = added.Value.Split('\n');
                ChannelType channelType;
                Enum.TryParse(astFields[1], out channelType);
                IParameterSection section = astFields[3].Length == 0 ? null : FindOrAddSection(astFields[3], "");
                _parameters.RemoveAll(p => p.Id == lId);
                _parameters.Add(new AddedParameter(_owner, _stKeyPrefix, lId, astFields[2], astFields[0], channelType, section));
            }
        }

        private DeviceParameterSection FindOrAddSection(string stName, string stDescription)
        {
            DeviceParameterSection section = _sections.Find(s => s.Name == stName) as DeviceParameterSection;
            if (section == null)
            {
                section = new DeviceParameterSection(stName, null);
                _sections.Add(section);
            }
            if (stDescription.Length > 0)
                section.Description = stDescription;
            return section;
        }

        public IParameter AddParameter(long lParameterId, IStringRef name, IStringRef description, AccessRight onlineAccess, AccessRight offlineAccess, ChannelType channelType, string stType, IParameterSection section)
        {
            RemoveParameter(lParameterId);
            string stSection = section == null ? "" : section.Name;
            _owner.SetValue(_stKeyPrefix + "+" + lParameterId, stType + "\n" + channelType + "\n" + name.Default + "\n" + stSection);
            AddedParameter parameter = new AddedParameter(_owner, _stKeyPrefix, lParameterId, name.Default, stType, channelType, section);
            if (description != null && !string.IsNullOrEmpty(description.Default))
                parameter.SetDescription(description);
            _parameters.Add(parameter);
            return parameter;
        }

        public IParameter AddParameter(long lParameterId, string stName, AccessRight onlineAccess, AccessRight offlineAccess, ChannelType channelType, string stType)
        {
            return AddParameter(lParameterId, StringTable.CreateStringRef("", "", stName), null, onlineAccess, offlineAccess, channelType, stType, null);
        }

        /// <summary>Removes the parameter with its values and mappings.</summary>
        public void RemoveParameter(long lParameterId)
        {
            IParameter parameter = GetParameter(lParameterId);
            if (parameter == null)
                return;
            _parameters.Remove(parameter);
            _owner.RemoveValues(_stKeyPrefix + lParameterId);
            _owner.RemoveValues(_stKeyPrefix + "+" + lParameterId);
            if (!(parameter is AddedParameter))
                _owner.SetValue(_stKeyPrefix + "-" + lParameterId, "");
        }

        public IParameterSection[] GetTopLevelSections()
        {
            return _sections.ToArray();
        }

        public IParameterSection AddParameterSection(IStringRef name, IStringRef description, int nIndex)
        {
            _owner.SetValue(_stKeyPrefix + "+section:" + name.Default, description.Default ?? "");
            return FindOrAddSection(name.Default, description.Default ?? "");
        }

        public void RemoveParameterSection(IParameterSection section)
        {
            if (section != null && _sections.Remove(section))
                _owner.RemoveValues(_stKeyPrefix + "+section:" + section.Name);
        }
    }

    public class DeviceParameterSection : IParameterSection3
    {
        internal DeviceParameterSection(string stName, IParameterSection section)
        {
            Name = stName;
            Section = section;
            Description = "";
        }

        public string Name { get; private set; }

        public string Description { get; internal set; }

        public void SetDescription(IStringRef description)
        {
            Description = description.Default;
        }

        /// <summary>Renames the section (in memory).</summary>
        public void SetName(IStringRef name)
        {
            Name = name.Default;
        }

        private readonly List<IParameterSection2> _subSections = new List<IParameterSection2>();

        /// <summary>The sections added inside this one (kept in memory).</summary>
        public IParameterSection2[] SubSections
        {
            get { return _subSections.ToArray(); }
        }

        public IParameterSection2 AddSubSection(IStringRef name, IStringRef description, int nIndex)
        {
            DeviceParameterSection section = new DeviceParameterSection(name.Default, this);
            section.Description = description != null ? description.Default ?? "" : "";
            if (nIndex < 0 || nIndex > _subSections.Count)
                _subSections.Add(section);
            else
                _subSections.Insert(nIndex, section);
            return section;
        }

        public void RemoveSubSection(IParameterSection section)
        {
            _subSections.Remove(section as IParameterSection2);
        }

        public IParameterSection Section { get; private set; }
    }

    /// <summary>A parameter of a simple type (std:BOOL, std:DINT, std:STRING, ...): its value is an IEC
    /// literal, the description's default until one is set.</summary>
    public class DeviceParameter : IParameter15, IDataElement5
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
            get { return _owner.GetValue(_stKey + "/name") ?? DeviceObject.ChildText(_element, "Name"); }
        }

        public void SetName(IStringRef name)
        {
            _owner.SetValue(_stKey + "/name", name.Default);
        }

        /// <summary>Moves the parameter (in memory).</summary>
        public void MoveToSection(IParameterSection section)
        {
            Section = section;
        }

        public ICustomItemList CustomItems
        {
            get { return new CustomItemList(_owner, _stKey); }
        }

        public string DriverSpecific
        {
            get { return _owner.GetValue(_stKey + "/driver") ?? ""; }
            set { _owner.SetValue(_stKey + "/driver", value ?? ""); }
        }

        public void SetDownload(bool bDownload)
        {
            _owner.SetValue(_stKey + "/download", bDownload ? "true" : "false");
        }

        public string Description
        {
            get { return _owner.GetValue(_stKey + "/desc") ?? DeviceObject.ChildText(_element, "Description"); }
        }

        public void SetDescription(IStringRef description)
        {
            _owner.SetValue(_stKey + "/desc", description.Default);
        }

        private StoredIoMapping _ioMapping;

        public IIoMapping IoMapping
        {
            get { return _ioMapping ?? (_ioMapping = new StoredIoMapping(_owner, _stKey)); }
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

        private static readonly System.Text.RegularExpressions.Regex ARRAY_TYPE = new System.Text.RegularExpressions.Regex(@"^ARRAY\s*\[\s*(-?\d+)\s*\.\.\s*(-?\d+)\s*\]\s*OF\s+(?:\w+:)?(\w+)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        /// <summary>Of an ARRAY[a..b] OF a simple type: its elements' bits.</summary>
        public long GetBitSize()
        {
            System.Text.RegularExpressions.Match array = ARRAY_TYPE.Match(BaseType);
            if (array.Success)
                return (long.Parse(array.Groups[2].Value) - long.Parse(array.Groups[1].Value) + 1) * SimpleBitSize(array.Groups[3].Value.ToUpperInvariant());
            return SimpleBitSize(BaseType);
        }

        private static long SimpleBitSize(string stBaseType)
        {
            switch (stBaseType)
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

        /// <summary>A parameter of a structure or bit field type of the description has its components as elements.</summary>
        public bool HasSubElements
        {
            get { return SubElements.Count > 0; }
        }

        public bool IsRangeType
        {
            get { return RangeType != null; }
        }

        /// <summary>The RangeType (name, basetype; Min, Max) of the description's Types that the parameter's
        /// type names ("local:TSize": the one named TSize in the Types of namespace local), null for none.</summary>
        private XmlElement RangeType
        {
            get
            {
                string stType = GetTypeString();
                int nColon = stType.IndexOf(':');
                XmlElement root = _element.OwnerDocument == null ? null : _element.OwnerDocument.DocumentElement;
                if (nColon < 0 || root == null)
                    return null;
                foreach (XmlNode types in root.ChildNodes)
                {
                    if (types.LocalName != "Types" || ((XmlElement)types).GetAttribute("namespace") != stType.Substring(0, nColon))
                        continue;
                    foreach (XmlNode type in types.ChildNodes)
                    {
                        if (type.LocalName == "RangeType" && ((XmlElement)type).GetAttribute("name") == stType.Substring(nColon + 1))
                            return (XmlElement)type;
                    }
                }
                return null;
            }
        }

        public bool IsEnumeration
        {
            get { return false; }
        }

        /// <summary>No element of the stand-in is an enumeration (IsEnumeration is false): none, and setting takes nothing.</summary>
        public IEnumerationValue EnumerationValue
        {
            get { return null; }
            set { }
        }

        /// <summary>Kept with the parameter while the device is in memory.</summary>
        public bool AlwaysMapping { get; set; }

        private bool _bLogical;

        public void SetLogicalParameter(bool bLogical)
        {
            _bLogical = bLogical;
        }

        public bool IsUnion
        {
            get { return false; }
        }

        /// <summary>A parameter of a simple type while the device's PLC is logged in.</summary>
        public bool CanWatch
        {
            get { return ParameterWatch.CanWatch(_owner, GetTypeString()); }
        }

        public IDataElement this[string stIdentifier]
        {
            get
            {
                IDataElement element = SubElements[stIdentifier];
                if (element == null)
                    throw new KeyNotFoundException(stIdentifier);
                return element;
            }
        }

        /// <summary>The watch of the parameter's value on the device (null where CanWatch is false).</summary>
        public PELTELOR.ElreVia.Core.Online.IOnlineVarRef CreateWatch()
        {
            return ParameterWatch.Create(_owner, _stKey, 0, GetTypeString(), false);
        }

        private IDataElement[] _subElements;

        /// <summary>The components of a structure or bit field type of the description (Types), each with its
        /// default from the parameter's Default (Element name=...); its value is kept with the device.</summary>
        public IDataElementCollection SubElements
        {
            get
            {
                if (_subElements == null)
                {
                    XmlElement type = DescriptionTypes.Find(_element.OwnerDocument, GetTypeString());
                    if (type == null)
                        _subElements = NO_ELEMENTS;
                    else
                    {
                        List<IDataElement> elements = new List<IDataElement>();
                        XmlElement defaultNode = DeviceObject.Child(_element, "Default");
                        long lOffset = 0;
                        foreach (XmlNode node in type.ChildNodes)
                        {
                            XmlElement component = node as XmlElement;
                            if (component == null || component.LocalName != "Component")
                                continue;
                            string stId = component.GetAttribute("identifier");
                            elements.Add(new AddedElement(_owner, _stKey + "." + stId, stId, component.GetAttribute("type"), lOffset, DescriptionTypes.DefaultOf(defaultNode, stId), DeviceObject.ChildText(component, "VisibleName")));
                            lOffset += type.LocalName == "BitfieldType" ? 1 : ParameterWatch.BitSizeOf(_element.OwnerDocument, component.GetAttribute("type"));
                        }
                        _subElements = elements.ToArray();
                    }
                }
                return new DeviceDataElementCollection(_subElements);
            }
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
            get { return RangeType == null ? null : DeviceObject.ChildText(RangeType, "Min"); }
        }

        public string MaxValue
        {
            get { return RangeType == null ? null : DeviceObject.ChildText(RangeType, "Max"); }
        }

        /// <summary>The type without its namespace ("std:DINT" gives "DINT"), of a range type its base type's.</summary>
        public string BaseType
        {
            get
            {
                string stType = RangeType != null ? RangeType.GetAttribute("basetype") : GetTypeString();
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

        /// <summary>No parameter of the stand-in's device descriptions is a trace system record.</summary>
        public bool TraceSystemRecord
        {
            get { return false; }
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
            get { return (_owner.GetValue(_stKey + "/download") ?? Attribute("download")).ToLowerInvariant() == "true"; }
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

        public IDataElement this[string stIdentifier]
        {
            get { return Array.Find(_elements, e => e.Identifier == stIdentifier); }
        }

        public IEnumerator GetEnumerator()
        {
            return _elements.GetEnumerator();
        }
    }
}
