using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.Ethercat
{
	/// <summary>
	/// Represents a text based xml node for serialization/deserialization purpose
	/// </summary>
	public class ObjectNode : XmlElement
	{
		/// <summary>
		/// The object is serialized in place of child nodes when the element is written, so a
		/// serializable object can sit inside an XmlDocument tree.
		/// </summary>
		private object serializableObject;

		/// <summary>
		/// Default Constructor
		/// </summary>
		/// <param name="serializableObject">The object to be serialized/deserialized</param>
		public ObjectNode(object serializableObject)
			: base(String.Empty, "xml", String.Empty, new XmlDocument())
		{
			// The base element named "xml" lives in its own new document and is never written
			// itself, because WriteTo outputs only the serializer's root element.
			this.serializableObject = serializableObject;
		}

		/// <summary>
		/// Writes the passed object to the XmlWriter
		/// </summary>
		/// <param name="w"></param>
		public override void WriteTo(XmlWriter w)
		{
			// The serializer is chosen by the runtime type on every write. A null object throws at
			// GetType.
			XmlSerializer ser = new XmlSerializer(serializableObject.GetType());
			ser.Serialize(w, serializableObject);
		}

		/// <summary>
		/// CloneNode implementation
		/// </summary>
		/// <param name="deep">Clone depth</param>
		/// <returns>A new ObjectNode for the same object</returns>
		public override XmlNode CloneNode(bool deep)
		{
			// Returns a node for the same object reference whatever the value of deep, so clones
			// serialize the same instance.
			return new ObjectNode(serializableObject);
		}
	}

	/// <summary>
	/// Represents the safety config parameter (used for sending to the runtime)
	/// </summary>
	[XmlRootAttribute(ElementName = "safety_config", Namespace = "", IsNullable = false)]
	[XmlTypeAttribute(AnonymousType = true)]
	public class SafetyConfig
	{
		private int _connectorID;
		private MappingParameter _mappingParameter;
		private List<SafetyConfigParameter> _protocolParameters;
		private List<SafetyConfigParameter> _deviceParameters;

		/// <summary>
		/// The unique connector id
		/// </summary>
		[XmlAttribute("connectorID")]
		public int ConnectorID
		{
			get { return _connectorID; }
			set { _connectorID = value; }
		}

		/// <summary>
		/// Parameter for the mapping ids to use
		/// </summary>
		[XmlElement(ElementName = "mapping_parameter_ids")]
		public MappingParameter MappingParameter
		{
			get { return _mappingParameter; }
			set { _mappingParameter = value; }
		}

		/// <summary>
		/// Adds a protocol specific parameter to the list of protocol parameters (<see cref="ProtocolParameters"/>)
		/// </summary>
		/// <param name="param">The parameter to add</param>
		public void AddProtocolParameter(SafetyConfigParameter param)
		{
			// The list is created on the first add. Until then the getter returns null and
			// XmlSerializer writes no protocol_parameters element.
			if (_protocolParameters == null)
				_protocolParameters = new List<SafetyConfigParameter>();
			_protocolParameters.Add(param);
		}

		/// <summary>
		/// All protocol specific parameters
		/// </summary>
		[XmlArrayItem("safety_config_parameter", IsNullable = false), XmlArray("protocol_parameters")]
		public List<SafetyConfigParameter> ProtocolParameters
		{
			get { return _protocolParameters; }
		}

		/// <summary>
		/// Adds a devicespecific parameter to the list of devicespecific parameters (<see cref="DeviceParameters"/>)
		/// </summary>
		/// <param name="param">The parameter to add</param>
		public void AddDeviceParameter(SafetyConfigParameter param)
		{
			// Same lazy creation as the protocol list: device_parameters is absent from the output
			// until a parameter is added.
			if (_deviceParameters == null)
				_deviceParameters = new List<SafetyConfigParameter>();
			_deviceParameters.Add(param);
		}

		/// <summary>
		/// All device specific parameter
		/// </summary>
		[XmlArray("device_parameters"), XmlArrayItem("safety_config_parameter", IsNullable = false)]
		public List<SafetyConfigParameter> DeviceParameters
		{
			get { return _deviceParameters; }
		}
	}

	/// <summary>
	/// Represents the mapping_parameter_ids node
	/// </summary>
	public class MappingParameter
	{
		/// <summary>
		/// Both ranges are created up front, so Inputs and Outputs are written even if never set,
		/// with start and end 0.
		/// </summary>
		private IdRange _inputRange = new IdRange();
		private IdRange _outputRange = new IdRange();

		/// <summary>
		/// Gets or sets the input id range
		/// </summary>
		[XmlElement(ElementName = "inputs")]
		public IdRange Inputs
		{
			get { return _inputRange; }
			set { _inputRange = value; }
		}

		/// <summary>
		/// Gets or sets the output id range
		/// </summary>
		[XmlElement(ElementName = "outputs")]
		public IdRange Outputs
		{
			get { return _outputRange; }
			set { _outputRange = value; }
		}

	}

	/// <summary>
	/// Represents an id_range node
	/// </summary>
	public class IdRange
	{
		private long _startId;
		private long _endID;

		/// <summary>
		/// The start id
		/// </summary>
		[XmlAttribute("start_id")]
		public long StartID
		{
			get { return _startId; }
			set { _startId = value; }
		}

		/// <summary>
		/// The end id
		/// </summary>
		[XmlAttribute("end_id")]
		public long EndID
		{
			get { return _endID; }
			set { _endID = value; }
		}

	}

	/// <summary>
	/// Represents the safety_config_parameter node
	/// </summary>
	public class SafetyConfigParameter
	{
		private int paramID;
		
		/// <summary>
		/// Created up front, so Components is never null unless a caller assigns null.
		/// </summary>
		private List<Component> _components= new List<Component>();

		/// <summary>
		/// The unique config parameter id
		/// </summary>
		[XmlAttribute("paramID")]
		public int ParamID
		{
			get
			{
				return paramID;
			}
			set
			{
				paramID = value;
			}
		}

		/// <summary>
		/// Gets or sets the list of components
		/// </summary>
		[XmlElement(ElementName = "component")]
		public List<Component> Components
		{
			get
			{
				return _components;
			}
			set
			{
				_components = value;
			}
		}


	}

	/// <summary>
	/// The component node of a safety_config_parameter
	/// </summary>
	public class Component
	{
		private string _path;
		/// <summary>
		/// The module instance path
		/// </summary>
		[XmlAttribute("path")]
		public string Path
		{
			get
			{
				return _path;
			}
			set
			{
				_path = value;
			}
		}

		private List<Section> _sections = new List<Section>();

		/// <summary>
		/// Gets or sets the list of sections
		/// </summary>
		[XmlElement(ElementName = "param_section")]
		public List<Section> Sections
		{
			get
			{
				return _sections;
			}
			set
			{
				_sections = value;
			}
		}

	}

	/// <summary>
	/// Represents a section node
	/// </summary>
	public class Section
	{
		/// <summary>
		/// Offset and length are in bits, not bytes, as the bit_offset and bit_length attributes
		/// state.
		/// </summary>
		private uint offset;
		private uint length;

		/// <summary>
		/// Gets or sets the bit offset of section
		/// </summary>
		[XmlAttribute("bit_offset")]
		public uint Offset
		{
			get { return offset; }
			set { offset = value; }
		}

		/// <summary>
		/// Gets or sets the length in bits of section
		/// </summary>
		[XmlAttribute("bit_length")]
		public uint Length
		{
			get { return length; }
			set { length = value; }
		}
	}
}
