/*
 * Holds the type, id and version that identify a device description, taken from constructor
 * values, from a streaming XmlReader or from a loaded XmlElement. Equals, GetHashCode and ToString
 * all work on those three fields. ModuleIdentification adds a trimmed module id and compares it as
 * well. A device identification and a module identification never compare equal in either
 * direction, even when their type, id and version match.
 */
using System;
using System.Globalization;
using System.Xml;
using PELTELOR.ElreVia.Core.Device;

namespace PELTELOR.ElreVia.DeviceRepository
{
	/// <summary>
	/// Type, id and version of a device description. Two identifications are equal when all three
	/// are equal and neither names a module.
	/// </summary>
	public class DeviceIdentification : IDeviceIdentification
	{
		private int _nType;
		private string _stId;
		private string _stVersion;

		public DeviceIdentification(int nType, string stId, string stVersion)
		{
			_nType = nType;
			// Null id and version become empty, so Equals and GetHashCode need no null checks.
			_stId = stId ?? string.Empty;
			_stVersion = stVersion ?? string.Empty;
		}

		/// <summary>
		/// Reads &lt;DeviceIdentification&gt;&lt;Type/&gt;&lt;Id/&gt;&lt;Version/&gt;&lt;/DeviceIdentification&gt;
		/// and leaves the reader on the node after it.
		/// </summary>
		public DeviceIdentification(XmlReader reader)
		{
			// A child that is missing leaves its default: type 0, and an empty id or version.
			_stId = string.Empty;
			_stVersion = string.Empty;
			if (!reader.IsEmptyElement)
			{
				// Steps onto the first child. ReadElementString and Skip each move past the node
				// they handle, so every pass advances until the closing tag or the end of input.
				reader.Read();
				while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						switch (reader.Name)
						{
							case "Type":
								// Parsing uses the invariant culture, so "4096" reads the same
								// under any locale. Text that isn't an integer makes int.Parse
								// throw.
								_nType = int.Parse(reader.ReadElementString().Trim(), CultureInfo.InvariantCulture);
								break;
							case "Id":
								_stId = reader.ReadElementString().Trim();
								break;
							case "Version":
								_stVersion = reader.ReadElementString().Trim();
								break;
							default:
								reader.Skip();
								break;
						}
					}
					else
					{
						reader.Skip();
					}
				}
			}
			// Consumes the end tag, or the empty element itself, so the caller resumes at the
			// following node.
			reader.Read();
		}

		public DeviceIdentification(XmlElement element)
		{
			// Type, Id and Version must all be present: the XmlElement indexer returns null for a
			// missing child, and the call on it then fails.
			_nType = int.Parse(element["Type"].InnerText.Trim(), CultureInfo.InvariantCulture);
			_stId = element["Id"].InnerText.Trim();
			_stVersion = element["Version"].InnerText.Trim();
		}

		/// <summary>The version as System.Version, null where it isn't one ("1.0.0.0" parses, "1.x" doesn't).</summary>
		public static System.Version ParseVersion(string stVersion)
		{
			System.Version version;
			// Version.TryParse needs two to four numeric parts, so "1" also gives null.
			if (stVersion != null && System.Version.TryParse(stVersion.Trim(), out version))
				return version;
			return null;
		}

		public int Type
		{
			get { return _nType; }
		}

		public string Id
		{
			get { return _stId; }
		}

		public string Version
		{
			get { return _stVersion; }
		}

		public override bool Equals(object obj)
		{
			IDeviceIdentification other = obj as IDeviceIdentification;
			// Rejecting modules here matches ModuleIdentification.Equals, which rejects anything
			// that isn't a module, so equality stays symmetric.
			if (other == null || other is IModuleIdentification)
				return false;
			return other.Type == _nType && other.Id == _stId && other.Version == _stVersion;
		}

		public override int GetHashCode()
		{
			// XORs the same three fields Equals compares, so equal identifications give equal
			// hashes.
			return _nType ^ _stId.GetHashCode() ^ _stVersion.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", _nType, _stId, _stVersion);
		}
	}

	/// <summary>
	/// A module of a device description: the device's identification and the module id.
	/// </summary>
	public class ModuleIdentification : DeviceIdentification, IModuleIdentification
	{
		private string _stModuleId;

		public ModuleIdentification(IDeviceIdentification device, string stModuleId)
			: base(device.Type, device.Id, device.Version)
		{
			_stModuleId = stModuleId == null ? string.Empty : stModuleId.Trim();
		}

		public string ModuleId
		{
			get { return _stModuleId; }
		}

		public override bool Equals(object obj)
		{
			IModuleIdentification other = obj as IModuleIdentification;
			if (other == null)
				return false;
			// All four values must match, and any IModuleIdentification implementation is
			// accepted.
			return other.Type == Type && other.Id == Id && other.Version == Version && other.ModuleId == _stModuleId;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode() ^ _stModuleId.GetHashCode();
		}

		public override string ToString()
		{
			return base.ToString() + " " + _stModuleId;
		}
	}
}
