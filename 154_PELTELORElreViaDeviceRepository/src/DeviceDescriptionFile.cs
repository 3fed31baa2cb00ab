using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DeviceRepository
{
	/// <summary>
	/// Reads device description files: the root &lt;DeviceDescription&gt; (or a &lt;Devices&gt; entry
	/// of the device cache) with &lt;Strings&gt;, &lt;Files&gt;, one &lt;Device&gt;, its &lt;Modules&gt;,
	/// and &lt;AdditionalFile converterFactory="{guid}"&gt;name&lt;/AdditionalFile&gt; entries naming
	/// further files to install with it.
	/// </summary>
	internal static class DeviceDescriptionFile
	{
		private static LDictionary<string, Guid> s_additionalFiles = new LDictionary<string, Guid>();

		/// <summary>
		/// The additional files of the description read last: the file name (relative to the
		/// description) and the type guid of the converter factory that reads it (Guid.Empty: the
		/// native one).
		/// </summary>
		internal static LDictionary<string, Guid> AdditionalFiles
		{
			get { return s_additionalFiles; }
		}

		/// <summary>The document of the description file, decrypted where it is encrypted.</summary>
		internal static XmlDocument GetXmlDeviceDescriptionDoc(string stPath)
		{
			using (FileStream stream = File.OpenRead(stPath))
				return LoadDocument(stream);
		}

		internal static XmlReader GetXmlDeviceDescription(string stFile)
		{
			return new XmlNodeReader(GetXmlDeviceDescriptionDoc(stFile));
		}

		internal static DeviceDescription LoadDeviceDescription(string stFile, IRepositorySource location)
		{
			return ReadDocument(GetXmlDeviceDescriptionDoc(stFile), location);
		}

		internal static DeviceDescription LoadDeviceDescription(Stream stream, IRepositorySource location)
		{
			return ReadDocument(LoadDocument(stream), location);
		}

		private static XmlDocument LoadDocument(Stream stream)
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.Load(stream);
			if (xmlDoc.GetElementsByTagName("EncryptedData").Count > 0)
			{
				RijndaelManaged key = new RijndaelManaged();
				key.Key = FileSystemRepository.DEVICEKEY;
				FileSystemRepository.Decrypt(xmlDoc, key);
			}
			return xmlDoc;
		}

		private static DeviceDescription ReadDocument(XmlDocument xmlDoc, IRepositorySource location)
		{
			XmlElement root = xmlDoc.DocumentElement;
			if (root == null || root.Name != "DeviceDescription")
				throw new XmlException("Invalid device description: Node 'DeviceDescription' not found.");

			XmlReader reader = new XmlNodeReader(root);
			reader.Read();
			DeviceDescription desc = ReadDeviceDescription(reader, location);

			// A description that is not installed can't read its device node from the repository
			// later, so it keeps the node of this document.
			if (location == null)
				desc.ReadDeviceDescription(root, null);
			return desc;
		}

		/// <summary>
		/// Reads the description from the element the reader is on; the reader is left on the
		/// element's end tag.
		/// </summary>
		internal static DeviceDescription ReadDeviceDescription(XmlReader reader, IRepositorySource location)
		{
			if (reader.NodeType != XmlNodeType.Element)
				throw new XmlException("Invalid device description: no element to read.");

			s_additionalFiles.Clear();
			LocalizedStringTable strings = new LocalizedStringTable();
			LocalizedFileTable files = new LocalizedFileTable();
			files.Location = location;
			DeviceDescription desc = null;

			if (!reader.IsEmptyElement)
			{
				reader.Read();
				while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
				{
					if (reader.NodeType != XmlNodeType.Element)
					{
						reader.Skip();
						continue;
					}
					switch (reader.Name)
					{
						case "Strings":
							strings.AddStringTable(reader, false);
							break;
						case "Files":
							files.AddFileTable(reader);
							break;
						case "Device":
							desc = new DeviceDescription(strings, files, reader, location);
							files.DeviceIdentification = desc.DeviceIdentification;
							break;
						case "Modules":
							ReadModules(reader, RequireDevice(desc, reader.Name), strings, files, location);
							break;
						case "ImportPluginVersion":
							{
								DeviceDescription owner = RequireDevice(desc, reader.Name);
								string stInvalid = reader.GetAttribute("DevDescInvalid");
								owner.DevDescInvalid = stInvalid != null && XmlConvert.ToBoolean(stInvalid);
								owner.ImportPluginVersion = new Version(reader.ReadElementString().Trim());
							}
							break;
						case "ExternalConverterPluginVersion":
							{
								DeviceDescription owner = RequireDevice(desc, reader.Name);
								string stInvalid = reader.GetAttribute("DevDescInvalid");
								owner.ExternalConverterPluginVersionSpecified = true;
								owner.ExternalConverterInvalid = stInvalid != null && XmlConvert.ToBoolean(stInvalid);
								string stVersion = reader.ReadElementString().Trim();
								if (stVersion.Length > 0)
									owner.ExternalConverterPluginVersion = new Version(stVersion);
							}
							break;
						case "AdditionalFile":
							{
								string stFactory = reader.GetAttribute("converterFactory");
								Guid factory = string.IsNullOrEmpty(stFactory) ? Guid.Empty : new Guid(stFactory);
								string stName = reader.ReadElementString().Trim();
								if (stName.Length > 0)
									s_additionalFiles[stName] = factory;
							}
							break;
						default:
							reader.Skip();
							break;
					}
				}
			}

			if (desc == null)
				throw new XmlException("Invalid device description: Node 'Device' not found.");
			return desc;
		}

		private static DeviceDescription RequireDevice(DeviceDescription desc, string stElement)
		{
			if (desc == null)
				throw new XmlException(string.Format("Invalid device description: <{0}> before <Device>.", stElement));
			return desc;
		}

		private static void ReadModules(XmlReader reader, DeviceDescription desc, LocalizedStringTable strings, LocalizedFileTable files, IRepositorySource location)
		{
			if (!reader.IsEmptyElement)
			{
				reader.Read();
				while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
				{
					if (reader.NodeType == XmlNodeType.Element && reader.Name == "Module")
						desc.AddModule(new ModuleDescription(desc, strings, files, reader, location));
					else
						reader.Skip();
				}
			}
			reader.Read();
		}
	}
}
