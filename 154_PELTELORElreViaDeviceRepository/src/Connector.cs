/*
 * Builds connectors from a description's <Connector> elements read by a forward XmlReader.
 * Attribute and child-element data are kept as fields, while the host parameter set and adapters
 * are fetched live from the connector with the same id on the owner's device object. The
 * constructor expects the reader on the start tag and consumes the whole element, so the caller's
 * read loop goes on with the next sibling. ConnectorList keeps connectors in the order they were
 * added and finds them by id with a linear scan.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Xml;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DeviceRepository
{
	/// <summary>
	/// A connector of a description (&lt;Connector moduleType=".." interface=".." role="parent|child"
	/// explicit=".." connectorId=".." hostpath=".."&gt;, with InterfaceName, AdditionalInterface and
	/// DriverInfo needsBusCycle). Parameters and adapters are those of the connector of the same id
	/// of the description's device object.
	/// </summary>
	internal class Connector : IConnector
	{
		private DeviceDescriptionBase _owner;
		private LocalizedStringTable _strings;
		private string _stInterface = string.Empty;
		private int _nModuleType;
		private int _nConnectorId;
		private int _nHostPath = -1;
		private ConnectorRole _role;
		private bool _bExplicit;
		private bool _bNeedsBusCycle;
		private StringRef _interfaceName;
		private LList<string> _additionalInterfaces = new LList<string>();

		/// <summary>Reads the &lt;Connector&gt; element the reader is on and leaves the reader after it.</summary>
		internal Connector(LocalizedStringTable stringTable, XmlReader reader, DeviceDescriptionBase owner)
		{
			_owner = owner;
			_strings = stringTable;
			_stInterface = reader.GetAttribute("interface") ?? string.Empty;
			// Absent or non-integer attributes fall back without error: moduleType="x" gives 0,
			// and a missing hostpath gives -1 rather than 0.
			_nModuleType = ParseInt(reader.GetAttribute("moduleType"), 0);
			_nConnectorId = ParseInt(reader.GetAttribute("connectorId"), 0);
			_nHostPath = ParseInt(reader.GetAttribute("hostpath"), -1);
			_bExplicit = ParseBool(reader.GetAttribute("explicit"));
			string stRole = reader.GetAttribute("role");
			// Role is the only required attribute. Parsing ignores case, so "parent" and "Parent"
			// both work, while a missing or unknown role stops the read with an XmlException.
			if (stRole == null || !Enum.TryParse(stRole, true, out _role))
				throw new XmlException(string.Format(CultureInfo.InvariantCulture, "Invalid connector role '{0}'", stRole));

			// An empty element has no children, so the final Read moves straight past it.
			if (!reader.IsEmptyElement)
			{
				reader.Read();
				// Stops at the connector's end tag, or at end of input. Every branch must advance
				// the reader, or the loop would never end.
				while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
				{
					if (reader.NodeType != XmlNodeType.Element)
					{
						reader.Skip();
						continue;
					}
					switch (reader.Name)
					{
						case "InterfaceName":
							{
								string stName = reader.GetAttribute("name");
								// The name attribute is taken before ReadElementString, because
								// that call moves the reader past the element and its attributes
								// can no longer be read.
								_interfaceName = StringRef.Parse(stName, reader.ReadElementString().Trim());
							}
							break;
						case "AdditionalInterface":
							{
								string stAdditional = reader.GetAttribute("interface");
								// Entries without an interface attribute are dropped rather than
								// stored as empty strings.
								if (!string.IsNullOrEmpty(stAdditional))
									_additionalInterfaces.Add(stAdditional);
								reader.Skip();
							}
							break;
						case "DriverInfo":
							_bNeedsBusCycle = ParseBool(reader.GetAttribute("needsBusCycle"));
							reader.Skip();
							break;
						default:
							reader.Skip();
							break;
					}
				}
			}
			// Moves past the end tag or the empty element, leaving the reader on the next sibling.
			reader.Read();
		}

		private static int ParseInt(string stValue, int nDefault)
		{
			int nValue;
			if (stValue != null && int.TryParse(stValue.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out nValue))
				return nValue;
			return nDefault;
		}

		private static bool ParseBool(string stValue)
		{
			// Accepts "1" or "true" in any case, with surrounding spaces; anything else, including
			// "yes" and null, gives false.
			return stValue != null && (stValue.Trim() == "1" || string.Equals(stValue.Trim(), "true", StringComparison.OrdinalIgnoreCase));
		}

		internal LList<string> AdditionalInterfaces
		{
			get { return _additionalInterfaces; }
		}

		public string Interface
		{
			get { return _stInterface; }
		}

		public string VisibleInterfaceName
		{
			get
			{
				if (_interfaceName == null)
					return string.Empty;
				// Without a string table the description's default text is shown; a null result
				// from either source becomes an empty string.
				string stName = _strings == null ? _interfaceName.Default : _strings.Resolve(_interfaceName);
				return stName ?? string.Empty;
			}
		}

		public int ModuleType
		{
			get { return _nModuleType; }
		}

		public int ConnectorId
		{
			get { return _nConnectorId; }
		}

		public int HostPath
		{
			get { return _nHostPath; }
		}

		public ConnectorRole ConnectorRole
		{
			get { return _role; }
		}

		public bool IsExplicit
		{
			get { return _bExplicit; }
		}

		public bool NeedsBusCycle
		{
			get { return _bNeedsBusCycle; }
		}

		/// <summary>The connector of the same id of the description's device object, null for none.</summary>
		private IConnector DeviceConnector
		{
			get
			{
				IDeviceObject device = _owner == null ? null : _owner.DeviceObject;
				IConnectorCollection2 connectors = device == null ? null : device.Connectors as IConnectorCollection2;
				// The device's collection must support lookup by id. The ContainsConnectorId check
				// guards GetById, which in ConnectorList throws for an unknown id.
				if (connectors == null || !connectors.ContainsConnectorId(_nConnectorId))
					return null;
				return connectors.GetById(_nConnectorId);
			}
		}

		public IParameterSet HostParameterSet
		{
			get
			{
				IConnector connector = DeviceConnector;
				return connector == null ? null : connector.HostParameterSet;
			}
		}

		public IAdapterList Adapters
		{
			get
			{
				IConnector connector = DeviceConnector;
				return connector == null ? null : connector.Adapters;
			}
		}
	}

	/// <summary>The connectors of a description, in their order.</summary>
	internal class ConnectorList : IConnectorCollection2
	{
		private LList<IConnector> _connectors = new LList<IConnector>();

		internal void Add(IConnector connector)
		{
			_connectors.Add(connector);
		}

		public int Count
		{
			get { return _connectors.Count; }
		}

		public IConnector this[int nIndex]
		{
			get { return _connectors[nIndex]; }
		}

		/// <summary>
		/// Scans in insertion order, so with duplicate ids the connector added first wins; an
		/// unknown id throws ArgumentException instead of returning null.
		/// </summary>
		public IConnector GetById(int nConnectorId)
		{
			foreach (IConnector connector in _connectors)
			{
				if (connector.ConnectorId == nConnectorId)
					return connector;
			}
			throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "No connector with id {0}", nConnectorId));
		}

		public bool ContainsConnectorId(int nConnectorId)
		{
			foreach (IConnector connector in _connectors)
			{
				if (connector.ConnectorId == nConnectorId)
					return true;
			}
			return false;
		}

		public IEnumerator GetEnumerator()
		{
			return _connectors.GetEnumerator();
		}
	}
}
