/*
 * Parses a vendor description XML document. The loader reads a file or stream with external
 * resolution turned off and passes the root element to the VendorDescription constructor. The
 * constructor validates the root, then reads the vendor id, an optional name and the Family
 * elements into a map from family id to DeviceFamily. Descriptions compare and hash by vendor id
 * alone.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Xml;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DeviceRepository
{
	/// <summary>A device family of a vendor; its parent is given as "VendorId:FamilyId".</summary>
	internal class DeviceFamily : IDeviceFamily
	{
		internal DeviceFamily(string stName, string stParentFamily)
		{
			Name = stName;
			// GetAttribute returns an empty string when the parent attribute is missing, and that
			// empty string is stored as null.
			ParentFamily = string.IsNullOrEmpty(stParentFamily) ? null : stParentFamily;
		}

		public string Name { get; private set; }

		public Icon SmallIcon
		{
			get { return null; }
		}

		public string ParentFamily { get; private set; }
	}

	/// <summary>
	/// A vendor description: &lt;VendorDescription&gt;&lt;VendorId/&gt;&lt;Name/&gt;&lt;Families&gt;&lt;Family
	/// id=".." parent="VendorId:FamilyId"&gt;name&lt;/Family&gt;...&lt;/Families&gt;&lt;/VendorDescription&gt;
	/// </summary>
	internal class VendorDescription : IVendorDescription
	{
		private LDictionary<int, IDeviceFamily> _families = new LDictionary<int, IDeviceFamily>();

		internal VendorDescription(XmlElement root)
		{
			if (root == null || root.Name != "VendorDescription" || root["VendorId"] == null)
				throw new XmlException("Invalid vendor description: Node 'VendorDescription' with 'VendorId' not found.");
			// Surrounding whitespace is trimmed before parsing; non-numeric text throws
			// FormatException.
			VendorId = int.Parse(root["VendorId"].InnerText.Trim(), CultureInfo.InvariantCulture);
			Name = root["Name"] == null ? null : root["Name"].InnerText.Trim();
			if (root["Families"] != null)
			{
				foreach (XmlNode node in root["Families"].ChildNodes)
				{
					XmlElement family = node as XmlElement;
					// Non-element nodes such as text or comments are skipped. A Family without an
					// id attribute throws FormatException, and a repeated id replaces the earlier
					// family.
					if (family != null && family.Name == "Family")
						_families[int.Parse(family.GetAttribute("id"), CultureInfo.InvariantCulture)] = new DeviceFamily(family.InnerText.Trim(), family.GetAttribute("parent"));
				}
			}
		}

		public int VendorId { get; private set; }

		public string Name { get; private set; }

		public IDeviceFamily GetFamily(int nFamilyId)
		{
			IDeviceFamily family;
			_families.TryGetValue(nFamilyId, out family);
			return family;
		}

		public override bool Equals(object obj)
		{
			VendorDescription other = obj as VendorDescription;
			// Two descriptions with the same vendor id are equal even if their names or families
			// differ.
			return other != null && other.VendorId == VendorId;
		}

		public override int GetHashCode()
		{
			return VendorId;
		}
	}

	internal static class VendorDescriptionFile
	{
		internal static VendorDescription LoadVendorDescription(string stFile)
		{
			using (FileStream stream = File.OpenRead(stFile))
				return LoadVendorDescription(stream);
		}

		internal static VendorDescription LoadVendorDescription(Stream stream)
		{
			XmlDocument xmlDoc = new XmlDocument();
			// With no resolver set, Load does not fetch external DTDs or entities.
			xmlDoc.XmlResolver = null;
			xmlDoc.Load(stream);
			return new VendorDescription(xmlDoc.DocumentElement);
		}
	}
}
