/*
 * Names the XML elements and attributes of the symbol configuration file, plus its file
 * extensions, as constants so the exporting code refers to them by name instead of repeating
 * literals.
 */
using System;

namespace PELTELOR.ElreVia.SymbolConfigObject
{
    /// <summary>
    /// Abstract and holding only constants, so it is never instantiated and its values are read
    /// through the class name.
    /// </summary>
    public abstract class SymbolicXmlConstants
    {
        #region XmlFileVersion(s)

        public const string TAG_SYMBOLCONFIGURATION = "Symbolconfiguration";
        public const string ATTR_SCHEMA_XMLNS = "xmlns";
        public const string ATTR_SCHEMA_XMLXSI = "xsi";
        public const string ATTR_SCHEMA_XMLLOCATION = "schemaLocation";
  
        public const string TAG_HEADER = "Header";
        public const string TAG_HEADER_VERSION = "Version";
        public const string TAG_HEADER_SYMBOLCONFIGOBJECT = "SymbolConfigObject";
        public const string ATTR_HEADER_SYMBOLCONFIGOBJECT_VERSION = "version";
        public const string TAG_HEADER_PROJECTINFO = "ProjectInfo";
        public const string ATTR_HEADER_PROJECTINFO_NAME = "name";
        public const string ATTR_HEADER_PROJECTINFO_DEVICENAME = "devicename";
        public const string ATTR_HEADER_PROJECTINFO_APPNAME = "appname";
        public const string TAG_TYPE_LIST = "TypeList";
        public const string TAG_TYPE_SIMPLE = "TypeSimple";
        public const string TAG_TYPE_USERDEF = "TypeUserDef";
        public const string TAG_TYPE_ARRAY = "TypeArray";
        public const string TAG_TYPE_REFERENCE = "TypeReference";
        /// <summary>
        /// Several attributes share the value "name" (type, node and project info); they stay
        /// distinct only through the element they are written on.
        /// </summary>
        public const string ATTR_TYPE_NAME = "name";
        public const string ATTR_TYPE_SIZE = "size";
        public const string ATTR_TYPE_NATIVESIZE = "nativesize";
        public const string ATTR_TYPE_SWAPSIZE = "swapsize";
        public const string ATTR_TYPE_CLASS = "typeclass";
        public const string ATTR_TYPE_IECNAME = "iecname";
        public const string ATTR_TYPE_BITOFFSET = "bitoffset";
        public const string ATTR_TYPE_BYTE_OFFSET = "byteoffset";
        /// <summary>
        /// Both base type constants hold "basetype", so either one produces the same attribute.
        /// </summary>
        public const string ATTR_TYPE_ARRAY_BASETYPE = "basetype";
        public const string ATTR_TYPE_REF_BASETYPE = "basetype";
        public const string TAG_TYPE_USERDEF_ELEMENT = "UserDefElement";
        public const string TAG_TYPE_ARRAYDIM = "ArrayDim";
        public const string ATTR_TYPE_ARRAYDIM_MINRANGE = "minrange";
        public const string ATTR_TYPE_ARRAYDIM_MAXRANGE = "maxrange";
        public const string TAG_NODE_LIST = "NodeList";
        public const string TAG_NODE = "Node";
        public const string TAG_NODE_COMMENT = "Comment";
        public const string ATTR_NODE_NAME = "name";
        public const string ATTR_NODE_ACCESS = "access";
        public const string ATTR_NODE_AREA = "area";
        public const string ATTR_NODE_OFFSET = "offset";
        public const string ATTR_NODE_DIRECTADDRESS = "directaddress";

        /// <summary>
        /// The attribute on nodes and user-defined elements that names their type; it is separate
        /// from "typeclass", which holds the class string on type entries.
        /// </summary>
        public const string ATTR_TYPE = "type";
        #endregion

        #region File extensions

        public const string XML_FILE_EXTENSION = ".xml";
        /// <summary>
        /// Composes to ".boot.xml".
        /// </summary>
        public const string XML_FILE_BOOT_EXTENSION = ".boot" + XML_FILE_EXTENSION;

        #endregion

    }
}
