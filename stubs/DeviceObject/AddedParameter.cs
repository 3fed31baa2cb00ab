// Part of the stand-in for the platform: a parameter that an editor added to a parameter set (its type
// given as text: a simple type, a WORD bit field, or an ARRAY[a..b] OF one of them), its elements, their
// I/O mappings, and the string references that name them. Values, descriptions and mappings are kept
// in the device's values under the element's key.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace PELTELOR.ElreVia.DeviceObject
{
    internal class AddedElement : IDataElement5
    {
        private static readonly Regex ARRAY = new Regex(@"ARRAY\s*\[\s*(-?\d+)\s*\.\.\s*(-?\d+)\s*\]\s*OF\s+(\S+)", RegexOptions.IgnoreCase);

        protected readonly DeviceObject _owner;
        protected readonly string _stKey;
        private readonly string _stType;
        private readonly string _stIdentifier;
        private readonly long _lBitOffset;
        private IDataElement[] _subElements;
        private StoredIoMapping _ioMapping;

        /// <summary>An added element's description has no custom items; the list keeps what is added, with the device.</summary>
        public ICustomItemList CustomItems
        {
            get { return new CustomItemList(_owner, _stKey); }
        }

        /// <summary>The description's default of a component of a structured parameter (its Default or Element node), null for none.</summary>
        private readonly XmlElement _default;

        /// <summary>The visible name that the description gives the component ("" where it gives none).</summary>
        private readonly string _stVisibleName = "";

        internal AddedElement(DeviceObject owner, string stKey, string stIdentifier, string stType, long lBitOffset, XmlElement defaultNode, string stVisibleName = "")
            : this(owner, stKey, stIdentifier, stType, lBitOffset)
        {
            _default = defaultNode;
            _stVisibleName = stVisibleName;
        }

        internal AddedElement(DeviceObject owner, string stKey, string stIdentifier, string stType, long lBitOffset)
        {
            _owner = owner;
            _stKey = stKey;
            _stIdentifier = stIdentifier;
            _stType = stType;
            _lBitOffset = lBitOffset;
        }

        /// <summary>The type without its namespace ("std:WORD" gives "WORD").</summary>
        private static string Bare(string stType)
        {
            return stType.Substring(stType.IndexOf(':') + 1);
        }

        /// <summary>A WORD or a bit field of a WORD ("localTypes:TBitFieldWord") has its 16 bits as elements.</summary>
        private static bool IsWord(string stType)
        {
            string stBare = Bare(stType);
            return stBare == "WORD" || stBare.EndsWith("BitFieldWord", StringComparison.Ordinal);
        }

        private static long BitSizeOf(string stType)
        {
            Match array = ARRAY.Match(stType);
            if (array.Success)
                return (long.Parse(array.Groups[2].Value) - long.Parse(array.Groups[1].Value) + 1) * BitSizeOf(array.Groups[3].Value);
            if (IsWord(stType))
                return 16;
            switch (Bare(stType))
            {
                case "BOOL": case "BIT": return 1;
                case "BYTE": case "SINT": case "USINT": return 8;
                case "INT": case "UINT": return 16;
                case "DWORD": case "DINT": case "UDINT": case "REAL": case "TIME": return 32;
                case "LWORD": case "LINT": case "ULINT": case "LREAL": return 64;
                default: return 0;
            }
        }

        public IDataElementCollection SubElements
        {
            get
            {
                if (_subElements == null)
                {
                    List<IDataElement> elements = new List<IDataElement>();
                    Match array = ARRAY.Match(_stType);
                    if (array.Success)
                    {
                        long lLower = long.Parse(array.Groups[1].Value);
                        long lUpper = long.Parse(array.Groups[2].Value);
                        string stElementType = array.Groups[3].Value;
                        long lSize = BitSizeOf(stElementType);
                        for (long i = lLower; i <= lUpper; i++)
                            elements.Add(new AddedElement(_owner, _stKey + "." + i, "[" + i + "]", stElementType, (i - lLower) * lSize));
                    }
                    else if (IsWord(_stType))
                    {
                        for (int i = 0; i < 16; i++)
                            elements.Add(new AddedElement(_owner, _stKey + "." + i, "Bit" + i, "std:BIT", i));
                    }
                    else
                    {
                        // A structure or bit field of the device's description: its components.
                        XmlElement type = DescriptionTypes.Find(_owner.DescriptionDocument, _stType);
                        long lOffset = _lBitOffset;
                        if (type != null)
                        {
                            foreach (XmlNode node in type.ChildNodes)
                            {
                                XmlElement component = node as XmlElement;
                                if (component == null || component.LocalName != "Component")
                                    continue;
                                string stId = component.GetAttribute("identifier");
                                string stComponentType = component.GetAttribute("type");
                                elements.Add(new AddedElement(_owner, _stKey + "." + stId, stId, stComponentType, lOffset, DescriptionTypes.DefaultOf(_default, stId), DeviceObject.ChildText(component, "VisibleName")));
                                lOffset += type.LocalName == "BitfieldType" ? 1 : BitSizeOf(stComponentType);
                            }
                        }
                    }
                    _subElements = elements.ToArray();
                }
                return new DeviceDataElementCollection(_subElements);
            }
        }

        public string Identifier
        {
            get { return _stIdentifier; }
        }

        public virtual string VisibleName
        {
            get { return _owner.GetValue(_stKey + "/name") ?? (_stVisibleName.Length > 0 ? _stVisibleName : _stIdentifier); }
        }

        public void SetName(IStringRef name)
        {
            _owner.SetValue(_stKey + "/name", name.Default);
        }

        public string Description
        {
            get { return _owner.GetValue(_stKey + "/desc") ?? ""; }
        }

        public void SetDescription(IStringRef description)
        {
            _owner.SetValue(_stKey + "/desc", description.Default);
        }

        public string Unit
        {
            get { return ""; }
        }

        public long GetBitSize()
        {
            return BitSizeOf(_stType);
        }

        public long GetBitOffset()
        {
            return _lBitOffset;
        }

        public string UserComment
        {
            get { return _owner.GetValue(_stKey + "/comment") ?? ""; }
            set { _owner.SetValue(_stKey + "/comment", value); }
        }

        public bool HasSubElements
        {
            get { return SubElements.Count > 0; }
        }

        public bool IsRangeType
        {
            get { return false; }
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

        public bool IsUnion
        {
            get { return false; }
        }

        /// <summary>An element of a simple type while the device's PLC is logged in.</summary>
        public bool CanWatch
        {
            get { return ParameterWatch.CanWatch(_owner, _stType); }
        }

        public bool HasBaseType
        {
            get { return !HasSubElements; }
        }

        /// <summary>The watch of the element's value on the device (null where CanWatch is false).</summary>
        public PELTELOR.ElreVia.Core.Online.IOnlineVarRef CreateWatch()
        {
            return ParameterWatch.Create(_owner, _stKey, _lBitOffset, _stType, false);
        }

        public IDataElement this[string stIdentifier]
        {
            get
            {
                foreach (IDataElement element in SubElements)
                {
                    if (element.Identifier == stIdentifier)
                        return element;
                }
                throw new KeyNotFoundException(stIdentifier);
            }
        }

        /// <summary>FALSE for a bit, 0 for another simple type, empty for an array.</summary>
        public string DefaultValue
        {
            get
            {
                if (HasSubElements && !IsWord(_stType))
                    return "";
                if (_default != null)
                    return _default.InnerText;
                return GetBitSize() == 1 ? "FALSE" : "0";
            }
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

        public string BaseType
        {
            get { return Bare(_stType); }
        }

        public string GetTypeString()
        {
            return _stType;
        }

        public IIoMapping IoMapping
        {
            get { return _ioMapping ?? (_ioMapping = new StoredIoMapping(_owner, _stKey)); }
        }
    }

    internal class AddedParameter : AddedElement, IParameter15
    {
        private readonly string _stName;

        internal AddedParameter(DeviceObject owner, string stKeyPrefix, long lId, string stName, string stType, ChannelType channelType, IParameterSection section)
            : base(owner, stKeyPrefix + lId, stName, stType, 0)
        {
            Id = lId;
            _stName = stName;
            ChannelType = channelType;
            Section = section;
        }

        public long Id { get; private set; }

        public override string VisibleName
        {
            get { return _owner.GetValue(_stKey + "/name") ?? _stName; }
        }

        /// <summary>Stored with the device.</summary>
        public bool AlwaysMapping
        {
            get { return _owner.GetValue(_stKey + "/alwaysmapping") == "true"; }
            set { _owner.SetValue(_stKey + "/alwaysmapping", value ? "true" : "false"); }
        }

        public void SetLogicalParameter(bool bLogical)
        {
            _owner.SetValue(_stKey + "/logical", bLogical ? "true" : "false");
        }

        /// <summary>Moves the parameter (in memory).</summary>
        public void MoveToSection(IParameterSection section)
        {
            Section = section;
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

        public ChannelType ChannelType { get; private set; }

        public IParameterSection Section { get; private set; }

        public AccessRight GetAccessRight(bool bOnline)
        {
            return AccessRight.ReadWrite;
        }

        public bool Download
        {
            get { return _owner.GetValue(_stKey + "/download") != "false"; }
        }

        public DiagType DiagType
        {
            get { return DiagType.None; }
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
    }

    /// <summary>The mapping of an element: kept in the object (so that it outlives a removed parameter) and in the
    /// device's values under the element's key (/auto, /iec, /vars: one "variable|create" a line).</summary>
    internal class StoredIoMapping : IIoMapping
    {
        private readonly DeviceObject _owner;
        private readonly string _stKey;
        private bool _bAutomatic;
        private string _stIecAddress;
        private readonly VariableMappingList _variables;

        internal StoredIoMapping(DeviceObject owner, string stKey)
        {
            _owner = owner;
            _stKey = stKey;
            _bAutomatic = owner.GetValue(stKey + "/auto") != "false";
            _stIecAddress = owner.GetValue(stKey + "/iec") ?? "";
            _variables = new VariableMappingList(this, owner.GetValue(stKey + "/vars"));
        }

        public bool AutomaticIecAddress
        {
            get { return _bAutomatic; }
            set { _bAutomatic = value; _owner.SetValue(_stKey + "/auto", value ? "true" : "false"); }
        }

        public string IecAddress
        {
            get { return _stIecAddress; }
            set { _stIecAddress = value ?? ""; _owner.SetValue(_stKey + "/iec", _stIecAddress); }
        }

        public IVariableMappingCollection VariableMappings
        {
            get { return _variables; }
        }

        internal void StoreVariables()
        {
            _owner.SetValue(_stKey + "/vars", string.Join("\n", _variables.Mappings.Select(m => m.Variable + "|" + m.CreateVariable)));
        }
    }

    internal class VariableMappingList : IVariableMappingCollection
    {
        private readonly StoredIoMapping _mapping;
        internal readonly List<VariableMapping> Mappings = new List<VariableMapping>();

        internal VariableMappingList(StoredIoMapping mapping, string stStored)
        {
            _mapping = mapping;
            if (string.IsNullOrEmpty(stStored))
                return;
            foreach (string stLine in stStored.Split('\n'))
            {
                int nBar = stLine.LastIndexOf('|');
                Mappings.Add(new VariableMapping(stLine.Substring(0, nBar), stLine.Substring(nBar + 1) == "True") { List = this });
            }
        }

        public int Count
        {
            get { return Mappings.Count; }
        }

        public IVariableMapping this[int nIndex]
        {
            get { return Mappings[nIndex]; }
        }

        public IVariableMapping AddMapping(string stVariable, bool bCreateVariable)
        {
            VariableMapping mapping = new VariableMapping(stVariable, bCreateVariable) { List = this };
            Mappings.Add(mapping);
            _mapping.StoreVariables();
            return mapping;
        }

        public IVariableMapping GetById(long lId)
        {
            return lId >= 0 && lId < Mappings.Count ? Mappings[(int)lId] : null;
        }

        public void RemoveAt(int nIndex)
        {
            Mappings.RemoveAt(nIndex);
            Store();
        }

        internal void Store()
        {
            _mapping.StoreVariables();
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return Mappings.GetEnumerator();
        }
    }

    internal class VariableMapping : IVariableMapping2
    {
        /// <summary>Kept in memory.</summary>
        public string DefaultVariable { get; set; }

        internal VariableMapping(string stVariable, bool bCreateVariable)
        {
            Variable = stVariable;
            CreateVariable = bCreateVariable;
        }

        private string _stVariable;
        private bool _bCreateVariable;

        /// <summary>The list that stores the mapping when it changes.</summary>
        internal VariableMappingList List;

        public string Variable
        {
            get { return _stVariable; }
            set { _stVariable = value; if (List != null) List.Store(); }
        }

        public bool CreateVariable
        {
            get { return _bCreateVariable; }
            set { _bCreateVariable = value; if (List != null) List.Store(); }
        }
    }

    internal class StringRef : IStringRef
    {
        internal StringRef(string stNamespace, string stIdentifier, string stDefault)
        {
            Namespace = stNamespace;
            Identifier = stIdentifier;
            Default = stDefault;
        }

        public string Namespace { get; private set; }

        public string Identifier { get; private set; }

        public string Default { get; private set; }
    }

    public static class StringRefExtensions
    {
        /// <summary>A reference to the string of the namespace and identifier, with its text where the table has none.</summary>
        public static IStringRef CreateStringRef(this IStringTable table, string stNamespace, string stIdentifier, string stDefault)
        {
            return new StringRef(stNamespace, stIdentifier, stDefault);
        }
    }
}
