// Part of the stand-in for the platform: a description parameter whose type is an EnumType of the
// description's Types (Enum: identifier, Value, VisibleName, Description), an enumeration data element.
using System.Collections.Generic;
using System.Xml;

namespace PELTELOR.ElreVia.DeviceObject
{
    public class DeviceEnumerationParameter : DeviceParameter, IEnumerationDataElement, IDataElement
    {
        private readonly List<EnumerationValue> _values = new List<EnumerationValue>();

        private DeviceEnumerationParameter(XmlElement element, DeviceObject owner, string stKeyPrefix, IParameterSection section, XmlElement enumType)
            : base(element, owner, stKeyPrefix, section)
        {
            foreach (XmlNode node in enumType.ChildNodes)
            {
                if (node.LocalName == "Enum")
                    _values.Add(new EnumerationValue((XmlElement)node));
            }
        }

        /// <summary>The parameter of the element: an enumeration where its type ("ns:Name") names an EnumType of the Types of namespace ns.</summary>
        internal static DeviceParameter Create(XmlElement element, DeviceObject owner, string stKeyPrefix, IParameterSection section)
        {
            string stType = element.GetAttribute("type");
            int nColon = stType.IndexOf(':');
            XmlElement root = element.OwnerDocument == null ? null : element.OwnerDocument.DocumentElement;
            if (nColon > 0 && root != null)
            {
                foreach (XmlNode types in root.ChildNodes)
                {
                    if (types.LocalName != "Types" || ((XmlElement)types).GetAttribute("namespace") != stType.Substring(0, nColon))
                        continue;
                    foreach (XmlNode type in types.ChildNodes)
                    {
                        if (type.LocalName == "EnumType" && ((XmlElement)type).GetAttribute("name") == stType.Substring(nColon + 1))
                            return new DeviceEnumerationParameter(element, owner, stKeyPrefix, section, (XmlElement)type);
                    }
                }
            }
            return new DeviceParameter(element, owner, stKeyPrefix, section);
        }

        bool IDataElement.IsEnumeration
        {
            get { return true; }
        }

        public IEnumerationValue[] EnumerationValues
        {
            get { return _values.ToArray(); }
        }

        IEnumerationValue IEnumerationDataElement.EnumerationValue
        {
            get { return _values.Find(v => v.Value == Value); }
            set { Value = ((EnumerationValue)value).Value; }
        }

        IEnumerationValue IDataElement.EnumerationValue
        {
            get { return ((IEnumerationDataElement)this).EnumerationValue; }
            set { ((IEnumerationDataElement)this).EnumerationValue = value; }
        }

        public IEnumerationValue GetEnumerationValue(string stValue, out int nIndex)
        {
            nIndex = _values.FindIndex(v => v.Value == stValue);
            return nIndex < 0 ? null : _values[nIndex];
        }

        public string GetValueForEnumeration(IEnumerationValue enumValue)
        {
            EnumerationValue value = enumValue as EnumerationValue;
            return value == null ? null : value.Value;
        }

        public int GetValueEnumerationIndex()
        {
            return _values.FindIndex(v => v.Value == Value);
        }

        private class EnumerationValue : IEnumerationValue
        {
            internal EnumerationValue(XmlElement element)
            {
                Identifier = element.GetAttribute("identifier");
                Value = DeviceObject.ChildText(element, "Value");
                VisibleName = DeviceObject.ChildText(element, "VisibleName");
                Description = DeviceObject.ChildText(element, "Description");
            }

            internal string Value { get; private set; }

            public string Identifier { get; private set; }

            public string VisibleName { get; private set; }

            public string Description { get; private set; }

            /// <summary>As a list shows the value: its visible name.</summary>
            public override string ToString()
            {
                return VisibleName;
            }
        }
    }
}
