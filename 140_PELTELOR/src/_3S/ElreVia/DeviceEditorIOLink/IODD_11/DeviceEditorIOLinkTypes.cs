using System;
using System.Xml;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.DeviceEditorIOLink.Services;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.IODD_11
{
	
	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.io-link.com/IODD/2010/10", TypeName="ProfileHeaderTProfileSource")]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
	public enum ProfileHeaderTProfileSource {
		
		[System.Xml.Serialization.XmlEnumAttribute("IO-Link Consortium")]
		IOLinkConsortium,
	}
	
	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="WireColorT")]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
	[System.Xml.Serialization.XmlRootAttribute("WireColorT", Namespace="http://www.io-link.com/IODD/2010/10", IsNullable=false)]
	public enum WireColorT {
		
		[System.Xml.Serialization.XmlEnumAttribute("BK")]
		BK,
		
		[System.Xml.Serialization.XmlEnumAttribute("BN")]
		BN,
		
		[System.Xml.Serialization.XmlEnumAttribute("RD")]
		RD,
		
		[System.Xml.Serialization.XmlEnumAttribute("OG")]
		OG,
		
		[System.Xml.Serialization.XmlEnumAttribute("YE")]
		YE,
		
		[System.Xml.Serialization.XmlEnumAttribute("GN")]
		GN,
		
		[System.Xml.Serialization.XmlEnumAttribute("BU")]
		BU,
		
		[System.Xml.Serialization.XmlEnumAttribute("VT")]
		VT,
		
		[System.Xml.Serialization.XmlEnumAttribute("GY")]
		GY,
		
		[System.Xml.Serialization.XmlEnumAttribute("WH")]
		WH,
		
		[System.Xml.Serialization.XmlEnumAttribute("PK")]
		PK,
		
		[System.Xml.Serialization.XmlEnumAttribute("GD")]
		GD,
		
		[System.Xml.Serialization.XmlEnumAttribute("TQ")]
		TQ,
		
		[System.Xml.Serialization.XmlEnumAttribute("SR")]
		SR,
	}
	
	[System.Serializable]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10", TypeName="WireFunctionT")]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wscf", "0.8.0.0")]
	[System.Xml.Serialization.XmlRootAttribute("WireFunctionT", Namespace="http://www.io-link.com/IODD/2010/10", IsNullable=false)]
	public enum WireFunctionT {
		
		[System.Xml.Serialization.XmlEnumAttribute("NC")]
		NC,
		
		[System.Xml.Serialization.XmlEnumAttribute("L+")]
		L,
		
		[System.Xml.Serialization.XmlEnumAttribute("L-")]
		L1,
		
		[System.Xml.Serialization.XmlEnumAttribute("P24")]
		P24,
		
		[System.Xml.Serialization.XmlEnumAttribute("N24")]
		N24,
		
		[System.Xml.Serialization.XmlEnumAttribute("Other")]
		Other,
		
		[System.Xml.Serialization.XmlEnumAttribute("C/Q")]
		CQ,
	}
}

namespace PELTELOR.ElreVia.DeviceEditorIOLink.IODD_generic
{
	public enum AccessRightsT
	{
		[System.Xml.Serialization.XmlEnumAttribute("ro")]
		ro,
		
		[System.Xml.Serialization.XmlEnumAttribute("rw")]
		rw,
		
		[System.Xml.Serialization.XmlEnumAttribute("wo")]
		wo,
	}
	
	public enum CharacterEncodingT {
		
		UTF8,
		
		USASCII,
		
		ISO_8859_1,
	}
	
	public enum ConnectionType
	{
		M5,
		
		M8,
		
		M12_4,
		
		M12_5,
		
		Other,
		
		Cable,
	}
	
	
	public enum IOLinkPhysicalLayerTBitrate {
		
		COM1,
		
		COM2,
		
		COM3,
	}
	
	public enum ProfileHeaderTProfileClassID {
		
		Device,
	}
    
	public enum ProfileHeaderTProfileIdentification {
		
		IODeviceProfile,
	}
	
	public enum ProfileHeaderTProfileName {
		
		DeviceProfileforIODevices,
	}

	public enum ProfileHeaderTProfileRevision {
		
		Item11,
		
		Item10,
	}

	public enum ProfileHeaderTProfileSource {
		
		IOLinkConsortium,
	}
	
	public enum TDisplayFormat {
		
		Default,
		
		Bin,
		
		Hex,
		
		Dec,
		
		DecX,
	}
	
	public enum WireColorT {
		
		BK,
		
		BN,
		
		RD,
		
		OG,
		
		YE,
		
		GN,
		
		BU,
		
		VT,
		
		GY,
		
		WH,
		
		PK,
		
		GD,
		
		TQ,
		
		SR,
	}
	
	public enum WireFunctionT {
		
		NC,
		
		L,
		
		L1,
		
		P24,
		
		N24,
		
		Other,
		
		CQ,
	}
}
