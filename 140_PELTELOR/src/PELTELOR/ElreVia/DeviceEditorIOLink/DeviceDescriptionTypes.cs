/*
 * Maps elements and attributes of the device description schema onto classes that XmlSerializer
 * fills when a description is read and walks when it is written. Each type names the schema
 * namespace in its XmlType, so its elements match only in that namespace. Collection members start
 * as empty lists, so code can add to a new object without creating them first. The XmlInclude
 * attributes on FileRefType and ConnectorType let the serializer handle the named types wherever
 * those bases are expected. [Serializable] also makes the classes usable with binary
 * serialization.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

// The remaining types of the device description schema (DeviceDescription-1.0.xsd) that
// OtcDescription.cs, DeviceDescription.cs and IOLinkDeviceDescription_xsd.cs refer to. Elements and
// attributes that no code of this part reads are kept as they are (XmlAnyElement/XmlAnyAttribute), so
// that a description read from the template is written back whole.
namespace PELTELOR.ElreVia.DeviceEditorIOLink
{
	/// <summary>
	/// Name comes from the name attribute and Value from the element's text. The parameterless
	/// constructor is the one XmlSerializer uses to create instances.
	/// </summary>
	[Serializable]
	[XmlType(Namespace = "http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", TypeName = "StringRefType")]
	public class StringRefType
	{
		public StringRefType() { }
		public StringRefType(string name, string value)
		{
			Name = name;
			Value = value;
		}

		[XmlAttribute(AttributeName = "name")]
		public string Name { get; set; }

		[XmlText]
		public string Value { get; set; }
	}

	/// <summary>
	/// Same shape as StringRefType under its own schema type name. The XmlInclude lets the
	/// serializer accept DeviceDescriptionDeviceDeviceInfoFile where a FileRefType is expected.
	/// </summary>
	[Serializable]
	[XmlType(Namespace = "http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", TypeName = "FileRefType")]
	[XmlInclude(typeof(DeviceDescriptionDeviceDeviceInfoFile))]
	public class FileRefType
	{
		public FileRefType() { }
		public FileRefType(string name, string value)
		{
			Name = name;
			Value = value;
		}

		[XmlAttribute(AttributeName = "name")]
		public string Name { get; set; }

		[XmlText]
		public string Value { get; set; }
	}

	/// <summary>
	/// Read and written as "local" or "external" through XmlEnum; any other attribute text makes
	/// deserialization fail with an InvalidOperationException.
	/// </summary>
	[Serializable]
	[XmlType(Namespace = "http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", TypeName = "FileTypeFileref")]
	public enum FileTypeFileref
	{
		[XmlEnum("local")]
		Local,
		[XmlEnum("external")]
		External,
	}

	[Serializable]
	[XmlType(Namespace = "http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", TypeName = "FileType")]
	public class FileType
	{
		public FileType() { }
		public FileType(string localFile, FileTypeFileref fileref, string identifier)
		{
			LocalFile = localFile;
			Fileref = fileref;
			Identifier = identifier;
		}

		[XmlElement("LocalFile")]
		public string LocalFile { get; set; }

		/// <summary>
		/// A value-type attribute without DefaultValue is always written; when it is missing on
		/// read, Fileref stays Local, the member with value 0.
		/// </summary>
		[XmlAttribute(AttributeName = "fileref")]
		public FileTypeFileref Fileref { get; set; }

		[XmlAttribute(AttributeName = "identifier")]
		public string Identifier { get; set; }
	}

	[Serializable]
	[XmlType(Namespace = "http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", TypeName = "DeviceIdentificationType")]
	public class DeviceIdentificationType
	{
		/// <summary>
		/// Type is an int element: it is always written, stays 0 when absent, and text that is not
		/// an integer makes the read fail.
		/// </summary>
		[XmlElement("Type")]
		public int Type { get; set; }

		[XmlElement("Id")]
		public string Id { get; set; }

		[XmlElement("Version")]
		public string Version { get; set; }
	}

	[Serializable]
	[XmlType(Namespace = "http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", TypeName = "ConnectorType")]
	[XmlInclude(typeof(DeviceDescriptionDeviceConnector))]
	public class ConnectorType
	{
		private List<object> hostParameterSet = new List<object>();
		private List<string> appearance = new List<string>();

		[XmlElement("InterfaceName")]
		public StringRefType InterfaceName { get; set; }

		/// <summary>
		/// XmlArray wraps the items in one HostParameterSet element. On read, each child's name
		/// (Parameter or ParameterSection) picks the class created; on write, each object's runtime
		/// type picks the name, so an object of any other type makes serialization throw. A
		/// non-null empty list is written as an empty HostParameterSet element.
		/// </summary>
		[XmlArray("HostParameterSet")]
		[XmlArrayItem("Parameter", typeof(ParameterType))]
		[XmlArrayItem("ParameterSection", typeof(ParameterSectionType))]
		public List<object> HostParameterSet
		{
			get { return hostParameterSet; }
			set { hostParameterSet = value; }
		}

		/// <summary>The names of the editors the connector shows (its Appearance > ShowEditor entries).</summary>
		[XmlArray("Appearance")]
		[XmlArrayItem("ShowEditor")]
		public List<string> Appearance
		{
			get { return appearance; }
			set { appearance = value; }
		}

		[XmlAnyElement]
		public XmlElement[] Any { get; set; }

		/// <summary>
		/// The value-type attributes here (moduleType, explicit, connectorId, hostpath) have no
		/// DefaultValue, so they are always written, even as 0 or false.
		/// </summary>
		[XmlAttribute(AttributeName = "moduleType")]
		public int ModuleType { get; set; }

		[XmlAttribute(AttributeName = "interface")]
		public string Interface { get; set; }

		[XmlAttribute(AttributeName = "role")]
		public string Role { get; set; }

		[XmlAttribute(AttributeName = "explicit")]
		public bool Explicit { get; set; }

		[XmlAttribute(AttributeName = "connectorId")]
		public int ConnectorId { get; set; }

		[XmlAttribute(AttributeName = "hostpath")]
		public int Hostpath { get; set; }

		[XmlAnyAttribute]
		public XmlAttribute[] AnyAttr { get; set; }
	}

	[Serializable]
	[XmlType(Namespace = "http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", TypeName = "ParameterType")]
	public class ParameterType
	{
		private List<ValueType> defaultValue = new List<ValueType>();

		/// <summary>
		/// An element named Attributes is kept here whole as one XmlElement; the unnamed
		/// XmlAnyElement below gets the other unmapped elements.
		/// </summary>
		[XmlAnyElement("Attributes")]
		public XmlElement Attributes { get; set; }

		/// <summary>
		/// XmlElement on a list makes it flat: each Default element directly under the parameter is
		/// one entry, with no wrapping element, and an empty list writes nothing.
		/// </summary>
		[XmlElement("Default")]
		public List<ValueType> Default
		{
			get { return defaultValue; }
			set { defaultValue = value; }
		}

		[XmlElement("Name")]
		public StringRefType Name { get; set; }

		[XmlElement("Description")]
		public StringRefType Description { get; set; }

		[XmlAnyElement]
		public XmlElement[] Any { get; set; }

		/// <summary>
		/// A uint attribute: a negative or too large value in the file makes the read fail, and it
		/// is always written.
		/// </summary>
		[XmlAttribute(AttributeName = "ParameterId")]
		public uint ParameterId { get; set; }

		[XmlAttribute(AttributeName = "type")]
		public string Type { get; set; }

		[XmlAnyAttribute]
		public XmlAttribute[] AnyAttr { get; set; }
	}

	/// <summary>A value: its text, or the values of the components of a structured type.</summary>
	[Serializable]
	[XmlType(Namespace = "http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", TypeName = "ValueType")]
	public class ValueType
	{
		private List<ValueTypeElement> element = new List<ValueTypeElement>();

		/// <summary>
		/// Element children become ValueTypeElement entries and the text nodes of the value go to
		/// Text, so a structured value is read as its named components and a simple one as its
		/// text.
		/// </summary>
		[XmlElement("Element")]
		public List<ValueTypeElement> Element
		{
			get { return element; }
			set { element = value; }
		}

		[XmlText]
		public List<string> Text { get; set; }
	}

	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd")]
	public class ValueTypeElement
	{
		/// <summary>
		/// Each component carries its name in the name attribute and its value as text.
		/// </summary>
		[XmlAttribute(AttributeName = "name")]
		public string Name { get; set; }

		[XmlText]
		public List<string> Text { get; set; }
	}

	[Serializable]
	[XmlType(Namespace = "http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", TypeName = "EnumdefType")]
	public class EnumdefType
	{
		private List<EnumdefTypeEnum> enumField = new List<EnumdefTypeEnum>();

		/// <summary>
		/// Each Enum child is one enumerator, kept in document order.
		/// </summary>
		[XmlElement("Enum")]
		public List<EnumdefTypeEnum> Enum
		{
			get { return enumField; }
			set { enumField = value; }
		}

		[XmlAttribute(AttributeName = "name")]
		public string Name { get; set; }

		[XmlAttribute(AttributeName = "basetype")]
		public string Basetype { get; set; }
	}

	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd")]
	public class EnumdefTypeEnum
	{
		[XmlElement("Value")]
		public ValueType Value { get; set; }

		[XmlElement("VisibleName")]
		public StringRefType VisibleName { get; set; }

		[XmlElement("Description")]
		public StringRefType Description { get; set; }

		[XmlAttribute(AttributeName = "identifier")]
		public string Identifier { get; set; }
	}

	/// <summary>Type definitions this part only passes through (struct, union, range, bitfield).</summary>
	[Serializable]
	[XmlType(Namespace = "http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", TypeName = "StructdefType")]
	public class StructdefType
	{
		/// <summary>
		/// Only child elements and attributes are captured; text placed directly inside such an
		/// element is mapped by no member and is dropped on read.
		/// </summary>
		[XmlAnyElement]
		public XmlElement[] Any { get; set; }

		[XmlAnyAttribute]
		public XmlAttribute[] AnyAttr { get; set; }
	}

	[Serializable]
	[XmlType(Namespace = "http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", TypeName = "RangedefType")]
	public class RangedefType
	{
		[XmlAnyElement]
		public XmlElement[] Any { get; set; }

		[XmlAnyAttribute]
		public XmlAttribute[] AnyAttr { get; set; }
	}

	[Serializable]
	[XmlType(Namespace = "http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", TypeName = "BitfielddefType")]
	public class BitfielddefType
	{
		[XmlAnyElement]
		public XmlElement[] Any { get; set; }

		[XmlAnyAttribute]
		public XmlAttribute[] AnyAttr { get; set; }
	}

	/// <summary>
	/// IncludeInSchema = false keeps this enum out of schemas exported from these classes; its
	/// members carry the names of the type definition kinds.
	/// </summary>
	[Serializable]
	[XmlType(Namespace = "http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", IncludeInSchema = false)]
	public enum ItemsChoiceType
	{
		ArrayType,
		BitfieldType,
		EnumType,
		RangeType,
		StructType,
		UnionType,
	}

	[Serializable]
	[XmlType(Namespace = "http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", TypeName = "ParameterFilterFlagType")]
	public class ParameterFilterFlagType
	{
		[XmlAnyElement]
		public XmlElement[] Any { get; set; }

		[XmlAnyAttribute]
		public XmlAttribute[] AnyAttr { get; set; }
	}

	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd")]
	public class DeviceDescriptionDeviceDeviceParameterSet
	{
		private List<object> items = new List<object>();

		/// <summary>
		/// Unlike HostParameterSet, the Parameter and ParameterSection elements sit directly under
		/// the parameter set element, and their mixed order is kept in the one list.
		/// </summary>
		[XmlElement("Parameter", typeof(ParameterType))]
		[XmlElement("ParameterSection", typeof(ParameterSectionType))]
		public List<object> Items
		{
			get { return items; }
			set { items = value; }
		}
	}

	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd")]
	public class DeviceDescriptionModule
	{
		[XmlAnyElement]
		public XmlElement[] Any { get; set; }

		[XmlAnyAttribute]
		public XmlAttribute[] AnyAttr { get; set; }
	}

	[Serializable]
	[XmlType(Namespace = "http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", TypeName = "FBInstanceType")]
	public class FBInstanceType
	{
		[XmlAnyElement]
		public XmlElement[] Any { get; set; }

		[XmlAnyAttribute]
		public XmlAttribute[] AnyAttr { get; set; }
	}

	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd")]
	public class DriverInfoTypeRequiredCyclicTask
	{
		/// <summary>
		/// Only attributes are kept; child elements of the task element are not mapped and are
		/// dropped on read.
		/// </summary>
		[XmlAnyAttribute]
		public XmlAttribute[] AnyAttr { get; set; }
	}

	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd")]
	public class DriverInfoTypeRequiredExternalEventTask
	{
		[XmlAnyAttribute]
		public XmlAttribute[] AnyAttr { get; set; }
	}

	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd")]
	public enum FBInstanceTypeCyclicCallWhentocall
	{
		/// <summary>
		/// XmlEnum maps the camel-case values in the file onto the Pascal-case members.
		/// </summary>
		[XmlEnum("beforeReadInputs")]
		BeforeReadInputs,
		[XmlEnum("afterReadInputs")]
		AfterReadInputs,
		[XmlEnum("beforeWriteOutputs")]
		BeforeWriteOutputs,
		[XmlEnum("afterWriteOutputs")]
		AfterWriteOutputs,
	}

	[Serializable]
	[XmlType(Namespace = "http://www.3s-software.com/schemas/DeviceDescription-1.0.xsd", TypeName = "StopResetBehaviourType")]
	public enum StopResetBehaviourType
	{
		/// <summary>
		/// Without XmlEnum, the members are written and read by their exact names.
		/// </summary>
		KeepCurrentValues,
		SetToDefault,
		ExecuteProgram,
	}
}
