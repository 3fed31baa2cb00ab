/*
 * Enumerations that XmlSerializer reads and writes for IODD 1.0.1 attributes and text, each bound
 * to the 2009/11 namespace by its XmlType.
 */
using System;
using System.Xml.Serialization;

// The enumerations of the IODD 1.0.1 schema (namespace http://www.io-link.com/IODD/2009/11) that
// the other IODD_101 schema files refer to.
namespace PELTELOR.ElreVia.DeviceEditorIOLink.IODD_101
{
	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "AccessRightsT")]
	public enum AccessRightsT
	{
		/// <summary>
		/// Without XmlEnum, a member is read and written by its own name, so the file must hold ro,
		/// wo or rw exactly; any other text makes the read fail.
		/// </summary>
		ro,
		wo,
		rw,
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "CharacterEncodingT")]
	public enum CharacterEncodingT
	{
		/// <summary>
		/// XmlEnum carries the file's spelling where it is not a valid C# name: UTF-8 and US-ASCII
		/// lose their hyphens in the members.
		/// </summary>
		[XmlEnum("UTF-8")]
		UTF8,
		[XmlEnum("US-ASCII")]
		USASCII,
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "EventTType")]
	public enum EventTType
	{
		Notification,
		Warning,
		Error,
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "EventTMode")]
	public enum EventTMode
	{
		SingleShot,
		AppearDisappear,
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "IOLinkInterfaceTBaudrate")]
	public enum IOLinkInterfaceTBaudrate
	{
		COM1,
		COM2,
		COM3,
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "ProfileHeaderTProfileIdentification")]
	public enum ProfileHeaderTProfileIdentification
	{
		/// <summary>
		/// These profile header enumerations have a single member, so the only text accepted on
		/// read is that one value, spaces included.
		/// </summary>
		[XmlEnum("IO Device Profile")]
		IODeviceProfile,
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "ProfileHeaderTProfileName")]
	public enum ProfileHeaderTProfileName
	{
		[XmlEnum("Device Profile for IO Devices")]
		DeviceProfileforIODevices,
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "ProfileHeaderTProfileSource")]
	public enum ProfileHeaderTProfileSource
	{
		[XmlEnum("IO-Link Consortium")]
		IOLinkConsortium,
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "ProfileHeaderTProfileClassID")]
	public enum ProfileHeaderTProfileClassID
	{
		Device,
	}

	[Serializable]
	[XmlType(Namespace = "http://www.io-link.com/IODD/2009/11", TypeName = "UIDataItemRefTDisplayFormat")]
	public enum UIDataItemRefTDisplayFormat
	{
		Bin,
		Hex,
		Dec,
		Button,
	}
}
