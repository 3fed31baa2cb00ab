/*
 * Base classes, shared types and enumerations of the IODD 1.1 schema, bound to the 2010/10
 * namespace for XmlSerializer, plus two helpers. Overrides builds the root-element overrides for
 * the serializers of three whole documents, and ObjectCopier makes deep copies by a binary round
 * trip. The abstract bases list their subtypes through XmlInclude, so members typed as a base read
 * and write the concrete type with xsi:type; such an element without xsi:type cannot be created,
 * since an abstract class has no instance. Each schema class here carries [Serializable], which
 * BinaryFormatter requires for ObjectCopier.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

// The base and remaining types of the IODD 1.1 schema (namespace http://www.io-link.com/IODD/2010/10)
// that the other IODD_11 schema files derive from or refer to.
namespace PELTELOR.ElreVia.DeviceEditorIOLink.IODD_11
{
	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "ObjectT")]
	public abstract class ObjectT
	{
		[XmlAttribute(AttributeName = "id")]
		public string Id { get; set; }
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "CollectionT")]
	public abstract class CollectionT
	{
	}

	/// <summary>
	/// Every concrete datatype must be listed here: a Datatype element whose xsi:type names a type
	/// missing from the list makes the read fail, and writing such an object throws.
	/// </summary>
	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "DatatypeT")]
	[XmlInclude(typeof(SimpleDatatypeT))]
	[XmlInclude(typeof(ComplexDatatypeT))]
	[XmlInclude(typeof(ProcessDataUnionT))]
	[XmlInclude(typeof(BooleanT))]
	[XmlInclude(typeof(IntegerT))]
	[XmlInclude(typeof(UIntegerT))]
	[XmlInclude(typeof(Float32T))]
	[XmlInclude(typeof(StringT))]
	[XmlInclude(typeof(OctetStringT))]
	[XmlInclude(typeof(TimeT))]
	[XmlInclude(typeof(TimeSpanT))]
	[XmlInclude(typeof(ArrayT))]
	[XmlInclude(typeof(RecordT))]
	[XmlInclude(typeof(ProcessDataInUnionT))]
	[XmlInclude(typeof(ProcessDataOutUnionT))]
	public abstract class DatatypeT
	{
		[XmlAttribute(AttributeName = "id")]
		public string Id { get; set; }
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "SimpleDatatypeT")]
	public abstract class SimpleDatatypeT : DatatypeT
	{
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "ComplexDatatypeT")]
	public abstract class ComplexDatatypeT : DatatypeT
	{
		/// <summary>
		/// The field starts true, and DefaultValue(true) makes the serializer omit the attribute
		/// while it is true, so a missing attribute reads as true and only false is ever written.
		/// </summary>
		private bool subindexAccessSupported = true;

		[XmlAttribute(AttributeName = "subindexAccessSupported")]
		[DefaultValue(true)]
		public bool SubindexAccessSupported
		{
			get { return subindexAccessSupported; }
			set { subindexAccessSupported = value; }
		}
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "BooleanT")]
	public class BooleanT : SimpleDatatypeT
	{
		private List<BooleanValueT> singleValue = new List<BooleanValueT>();

		[XmlElement("SingleValue")]
		public List<BooleanValueT> SingleValue
		{
			get { return singleValue; }
			set { singleValue = value; }
		}
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "ArrayT")]
	public class ArrayT : ComplexDatatypeT
	{
		/// <summary>A SimpleDatatypeT or a DatatypeRefT.</summary>
		[XmlElement("SimpleDatatype", typeof(SimpleDatatypeT))]
		[XmlElement("DatatypeRef", typeof(DatatypeRefT))]
		public object Item { get; set; }

		/// <summary>
		/// count is a byte attribute: values 0 to 255 fit, and a larger or negative count in the
		/// file makes the read fail.
		/// </summary>
		[XmlAttribute(AttributeName = "count")]
		public byte Count { get; set; }
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "DatatypeCollectionT")]
	public class DatatypeCollectionT : CollectionT
	{
		private List<DatatypeT> datatype = new List<DatatypeT>();

		/// <summary>
		/// Each Datatype child is one entry; its xsi:type picks the subclass of DatatypeT that is
		/// created.
		/// </summary>
		[XmlElement("Datatype")]
		public List<DatatypeT> Datatype
		{
			get { return datatype; }
			set { datatype = value; }
		}
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "AbstractValueT")]
	[XmlInclude(typeof(SingleValueT))]
	[XmlInclude(typeof(ValueRangeT))]
	public abstract class AbstractValueT
	{
		[XmlElement("Name")]
		public TextRefT Name { get; set; }
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "SingleValueT")]
	[XmlInclude(typeof(IntegerValueT))]
	[XmlInclude(typeof(UIntegerValueT))]
	[XmlInclude(typeof(Float32ValueT))]
	[XmlInclude(typeof(BooleanValueT))]
	[XmlInclude(typeof(StdDataItemRefTSingleValue))]
	public abstract class SingleValueT : AbstractValueT
	{
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "BooleanValueT")]
	public class BooleanValueT : SingleValueT
	{
		[XmlAttribute(AttributeName = "value")]
		public bool Value { get; set; }
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "DataItemT")]
	public abstract class DataItemT : ObjectT
	{
		/// <summary>A DatatypeT or a DatatypeRefT.</summary>
		[XmlElement("Datatype", typeof(DatatypeT))]
		[XmlElement("DatatypeRef", typeof(DatatypeRefT))]
		public object Item { get; set; }
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "AbstractVariableT")]
	[XmlInclude(typeof(VariableT))]
	public abstract class AbstractVariableT : DataItemT
	{
		private List<RecordItemInfoT> recordItemInfo = new List<RecordItemInfoT>();

		[XmlElement("RecordItemInfo")]
		public List<RecordItemInfoT> RecordItemInfo
		{
			get { return recordItemInfo; }
			set { recordItemInfo = value; }
		}

		[XmlElement("Name")]
		public TextRefT Name { get; set; }

		[XmlElement("Description")]
		public TextRefT Description { get; set; }

		/// <summary>
		/// AccessRights has no DefaultValue, so it is always written; a missing attribute reads as
		/// ro, the member with value 0.
		/// </summary>
		[XmlAttribute(AttributeName = "accessRights")]
		public AccessRightsT AccessRights { get; set; }

		/// <summary>
		/// DefaultValue(false), here and on the next two flags, means the attribute is written only
		/// when true, and a missing one reads as false.
		/// </summary>
		[XmlAttribute(AttributeName = "dynamic")]
		[DefaultValue(false)]
		public bool Dynamic { get; set; }

		[XmlAttribute(AttributeName = "modifiesOtherVariables")]
		[DefaultValue(false)]
		public bool ModifiesOtherVariables { get; set; }

		[XmlAttribute(AttributeName = "excludedFromDataStorage")]
		[DefaultValue(false)]
		public bool ExcludedFromDataStorage { get; set; }
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "ButtonT")]
	public class ButtonT
	{
		[XmlElement("Description")]
		public TextRefT Description { get; set; }

		[XmlElement("ActionStartedMessage")]
		public TextRefT ActionStartedMessage { get; set; }

		[XmlAttribute(AttributeName = "buttonValue")]
		public string ButtonValue { get; set; }
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "ConditionT")]
	public class ConditionT
	{
		[XmlAttribute(AttributeName = "variableId")]
		public string VariableId { get; set; }

		[XmlAttribute(AttributeName = "subindex")]
		public byte Subindex { get; set; }

		/// <summary>
		/// XmlSerializer pairs SubindexSpecified with Subindex: it is set true on read when the
		/// subindex attribute is present, and on write subindex is emitted only while it is true.
		/// Code that sets Subindex must also set this flag.
		/// </summary>
		[XmlIgnore]
		public bool SubindexSpecified { get; set; }

		/// <summary>
		/// Value has no such flag: it is always written and is 0 when absent.
		/// </summary>
		[XmlAttribute(AttributeName = "value")]
		public byte Value { get; set; }
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "WireT")]
	public class WireT
	{
		[XmlElement("Name")]
		public TextRefT Name { get; set; }

		/// <summary>
		/// Color and Function are always written and keep their enum's default value when the
		/// attribute is missing.
		/// </summary>
		[XmlAttribute(AttributeName = "color")]
		public WireColorT Color { get; set; }

		[XmlAttribute(AttributeName = "function")]
		public WireFunctionT Function { get; set; }
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "ConnectionT")]
	[XmlInclude(typeof(M5ConnectionT))]
	[XmlInclude(typeof(M8ConnectionT))]
	[XmlInclude(typeof(M124ConnectionT))]
	[XmlInclude(typeof(M125ConnectionT))]
	[XmlInclude(typeof(OtherConnectionT))]
	[XmlInclude(typeof(CableConnectionT))]
	public abstract class ConnectionT
	{
		private List<ProductRefT> productRef = new List<ProductRefT>();

		/// <summary>
		/// A connection lists the products it applies to; an empty list writes no ProductRef
		/// elements.
		/// </summary>
		[XmlElement("ProductRef")]
		public List<ProductRefT> ProductRef
		{
			get { return productRef; }
			set { productRef = value; }
		}

		[XmlElement("Description")]
		public TextRefT Description { get; set; }

		/// <summary>
		/// The nine wires are separate optional elements rather than a list; an absent one stays
		/// null.
		/// </summary>
		[XmlElement("Wire1")]
		public WireT Wire1 { get; set; }
		[XmlElement("Wire2")]
		public WireT Wire2 { get; set; }
		[XmlElement("Wire3")]
		public WireT Wire3 { get; set; }
		[XmlElement("Wire4")]
		public WireT Wire4 { get; set; }
		[XmlElement("Wire5")]
		public WireT Wire5 { get; set; }
		[XmlElement("Wire6")]
		public WireT Wire6 { get; set; }
		[XmlElement("Wire7")]
		public WireT Wire7 { get; set; }
		[XmlElement("Wire8")]
		public WireT Wire8 { get; set; }
		[XmlElement("Wire9")]
		public WireT Wire9 { get; set; }

		[XmlAttribute(AttributeName = "connectionSymbol")]
		public string ConnectionSymbol { get; set; }
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "CableConnectionT")]
	public class CableConnectionT : ConnectionT
	{
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "CommNetworkProfileT")]
	[XmlInclude(typeof(IOLinkCommNetworkProfileT))]
	public abstract class CommNetworkProfileT
	{
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "AccessRightsT")]
	public enum AccessRightsT
	{
		ro,
		wo,
		rw,
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "CharacterEncodingT")]
	public enum CharacterEncodingT
	{
		[XmlEnum("UTF-8")]
		UTF8,
		[XmlEnum("US-ASCII")]
		USASCII,
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "EventDescTType")]
	public enum EventDescTType
	{
		Notification,
		Warning,
		Error,
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "IOLinkCommNetworkProfileTCompatibleWith")]
	public enum IOLinkCommNetworkProfileTCompatibleWith
	{
		/// <summary>
		/// V1.0 is not a C# name, so XmlEnum maps it onto V10; ProfileHeaderTProfileRevision maps
		/// 1.1 onto Item11 the same way.
		/// </summary>
		[XmlEnum("V1.0")]
		V10,
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "IOLinkPhysicalLayerTBitrate")]
	public enum IOLinkPhysicalLayerTBitrate
	{
		COM1,
		COM2,
		COM3,
	}

	/// <summary>
	/// IncludeInSchema = false keeps this enum out of exported schemas; its two members are named
	/// after the Text and TextRedefine elements.
	/// </summary>
	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2010/10", IncludeInSchema = false)]
	public enum ItemsChoiceType
	{
		Text,
		TextRedefine,
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "ProfileHeaderTProfileIdentification")]
	public enum ProfileHeaderTProfileIdentification
	{
		[XmlEnum("IO Device Profile")]
		IODeviceProfile,
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "ProfileHeaderTProfileRevision")]
	public enum ProfileHeaderTProfileRevision
	{
		[XmlEnum("1.1")]
		Item11,
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "ProfileHeaderTProfileName")]
	public enum ProfileHeaderTProfileName
	{
		[XmlEnum("Device Profile for IO Devices")]
		DeviceProfileforIODevices,
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2010/10", TypeName = "ProfileHeaderTProfileClassID")]
	public enum ProfileHeaderTProfileClassID
	{
		Device,
	}

	/// <summary>The XmlRoot overrides of the documents read by IODD_11.IODDLoader (twin of IODD_101's).</summary>
	internal class Overrides
	{
		/// <summary>
		/// The namespace given to each root override; it is the same one the XmlType attributes in
		/// this namespace name.
		/// </summary>
		static readonly string xsdNamespace = "http://www.io-link.com/IODD/2010/10";

		/// <summary>
		/// Returns overrides that change only the XmlRoot of one type, its element name and
		/// namespace. A serializer built with them reads a document with that root element: for
		/// example, IODDStandardDefinitionsT from an IODDStandardDefinitions root in the 2010/10
		/// namespace. Each call builds a new object, so callers share nothing.
		/// </summary>
		private static XmlAttributeOverrides Root(Type type, string elementName)
		{
			XmlAttributeOverrides xa = new XmlAttributeOverrides();
			XmlAttributes attrs = new XmlAttributes();
			attrs.XmlRoot = new XmlRootAttribute();
			attrs.XmlRoot.Namespace = xsdNamespace;
			attrs.XmlRoot.ElementName = elementName;
			xa.Add(type, attrs);
			return xa;
		}

		public static XmlAttributeOverrides IODDStandardDefinitionsT()
		{
			return Root(typeof(IODD_11.IODDStandardDefinitionsT), "IODDStandardDefinitions");
		}

		public static XmlAttributeOverrides IODDStandardUnitDefinitionsT()
		{
			return Root(typeof(IODD_11.IODDStandardUnitDefinitionsT), "IODDStandardUnitDefinitions");
		}

		public static XmlAttributeOverrides ExternalTextDocumentT()
		{
			return Root(typeof(IODD_11.ExternalTextDocumentT), "ExternalTextDocument");
		}
	}

	/// <summary>Deep copies of the serializable schema objects.</summary>
	internal static class ObjectCopier
	{
		/// <summary>
		/// Copies by serializing the whole graph reachable from source with BinaryFormatter into
		/// memory and deserializing it, so the result shares no objects with source. Every type in
		/// the graph must be [Serializable], or Serialize throws a SerializationException.
		/// </summary>
		public static T Clone<T>(T source)
		{
			// A null source gives default(T) without touching the formatter.
			if (ReferenceEquals(source, null))
				return default(T);
			BinaryFormatter formatter = new BinaryFormatter();
			using (MemoryStream stream = new MemoryStream())
			{
				formatter.Serialize(stream, source);
				// Rewinds the stream after writing; without this, Deserialize would start at the
				// end and find no data.
				stream.Position = 0;
				return (T)formatter.Deserialize(stream);
			}
		}
	}
}
