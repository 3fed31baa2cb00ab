/*
 * Converts user management flags and device permissions to and from an XML attribute that lists
 * member names separated by spaces. Writing names each member whose bits are all set, and reading
 * ORs together every name that Enum.Parse accepts and drops the rest.
 */
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Utilities;
using System;
using System.Xml;

namespace PELTELOR.ElreVia.OnlineManager
{
	internal static class XmlHelper
	{
		internal static void WriteFlagsAttribute(DeviceUserManagementFlags flags, System.Xml.XmlWriter writer)
		{
			if (writer == null) throw new ArgumentNullException("writer");

			LStringBuilder sb = new LStringBuilder();
			foreach (DeviceUserManagementFlags flag in Enum.GetValues(typeof(DeviceUserManagementFlags)))
			{
				// A member whose value is 0 passes this test for any input. A member covering
				// several bits is written only when all of them are set: for members 1 and 2 and
				// an input of 3, both names are written.
				if ((flags & flag) == flag)
				{
					sb.Append(Enum.GetName(typeof(DeviceUserManagementFlags), flag) + " ");
				}
			}
			// The text ends with a space whenever a name was added. ReadFlagsAttribute drops the
			// empty piece this leaves.
			writer.WriteAttributeString("Flags", sb.ToString());
		}

		internal static DeviceUserManagementFlags ReadFlagsAttribute(XmlElement element)
		{
			if (element == null) throw new ArgumentNullException("element");

			DeviceUserManagementFlags flags = 0;

			string stFlags = element.GetAttribute("Flags");
			string[] flagNames = stFlags.Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
			foreach (string stName in flagNames)
			{
				try
				{
					// An unknown or misspelled name throws and is skipped, so it leaves the result
					// unchanged instead of failing the read.
					DeviceUserManagementFlags flag = (DeviceUserManagementFlags)Enum.Parse(typeof(DeviceUserManagementFlags), stName);
					flags |= flag;
				}
				catch {}
			}
			return flags;
		}

		internal static void WritePermissionsAttribute(DevicePermissions permissions, System.Xml.XmlWriter writer)
		{
			if (writer == null) throw new ArgumentNullException("writer");

			LStringBuilder sb = new LStringBuilder();
			foreach (DevicePermissions permission in Enum.GetValues(typeof(DevicePermissions)))
			{
				if ((permissions & permission) == permission)
				{
					sb.Append(Enum.GetName(typeof(DevicePermissions), permission) + " ");
				}
			}
			writer.WriteAttributeString("Permissions", sb.ToString());
		}

		internal static DevicePermissions ReadPermissionsAttribute(XmlElement element)
		{
			if (element == null) throw new ArgumentNullException("element");

			DevicePermissions permissions = 0;

			string stPermissions = element.GetAttribute("Permissions");
			// Unlike ReadFlagsAttribute, this keeps empty pieces. Enum.Parse rejects them and the
			// catch skips them, which gives the same result.
			string[] permissionNames = stPermissions.Split(' ');
			foreach (string stName in permissionNames)
			{
				try
				{
					DevicePermissions permission = (DevicePermissions)Enum.Parse(typeof(DevicePermissions), stName);
					permissions |= permission;
				}
				catch { }
			}
			return permissions;
		}
	}
}
