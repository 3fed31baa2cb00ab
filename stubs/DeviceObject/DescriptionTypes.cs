// Part of the stand-in for the platform: the structured types of a device description (Types: StructType and
// BitfieldType with their Components), by which a parameter of such a type has its components as elements.
using System.Xml;

namespace PELTELOR.ElreVia.DeviceObject
{
    internal static class DescriptionTypes
    {
        /// <summary>The StructType or BitfieldType that the type names ("Name", "local:Name", "localTypes:Name":
        /// one of the description's own types), null for a simple (std:) or unknown type.</summary>
        internal static XmlElement Find(XmlDocument description, string stType)
        {
            if (description == null || description.DocumentElement == null || string.IsNullOrEmpty(stType) || stType.StartsWith("std:"))
                return null;
            string stName = stType.Substring(stType.IndexOf(':') + 1);
            foreach (XmlNode types in description.DocumentElement.ChildNodes)
            {
                if (types.LocalName != "Types")
                    continue;
                foreach (XmlNode type in types.ChildNodes)
                {
                    if ((type.LocalName == "StructType" || type.LocalName == "BitfieldType") && ((XmlElement)type).GetAttribute("name") == stName)
                        return (XmlElement)type;
                }
            }
            return null;
        }

        /// <summary>The Element (name=...) below a Default or Element node, null where there is none.</summary>
        internal static XmlElement DefaultOf(XmlElement defaultNode, string stIdentifier)
        {
            if (defaultNode == null)
                return null;
            foreach (XmlNode node in defaultNode.ChildNodes)
            {
                if (node.LocalName == "Element" && ((XmlElement)node).GetAttribute("name") == stIdentifier)
                    return (XmlElement)node;
            }
            return null;
        }
    }

    public partial class DeviceConnector
    {
        /// <summary>The description that the connector comes from.</summary>
        internal XmlDocument DescriptionDocument
        {
            get { return _element.OwnerDocument; }
        }
    }

    public partial class DeviceObject
    {
        /// <summary>The description of the device (the document of its connectors), null for a device without connectors.</summary>
        internal XmlDocument DescriptionDocument
        {
            get
            {
                foreach (DeviceConnector connector in ((DeviceConnectorCollection)Connectors).Connectors)
                    return connector.DescriptionDocument;
                return null;
            }
        }
    }
}
