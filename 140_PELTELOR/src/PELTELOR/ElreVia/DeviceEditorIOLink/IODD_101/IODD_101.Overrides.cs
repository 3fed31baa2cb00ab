/*
 * Generated file. 
 * This file is part of the generated code that provides the correct XML namespace association for 
 * reading and writing with the XmlSerializer
 * */

using System.Xml.Serialization;

namespace PELTELOR.ElreVia.DeviceEditorIOLink.IODD_101 {
    /// <summary>
    /// Each method builds a new XmlAttributeOverrides that sets the XML root element name and the
    /// IODD namespace for one generated type. An XmlSerializer created with it then reads and
    /// writes that type under the expected root element.
    /// </summary>
    internal class Overrides {
	
		/// <summary>
		/// Shared by all three methods; it matches the namespace declared on the generated
		/// ExternalTextDocumentT and IODDStandardDefinitionsT types.
		/// </summary>
		static readonly string xsdNamespace = "http://www.io-link.com/IODD/2009/11";
		
		public static XmlAttributeOverrides IODDStandardDefinitionsT() {
			XmlAttributeOverrides xa = new XmlAttributeOverrides();
			XmlAttributes attrs = new XmlAttributes();
			attrs.XmlRoot = new XmlRootAttribute();
			attrs.XmlRoot.Namespace = xsdNamespace;
			attrs.XmlRoot.ElementName = "IODDStandardDefinitions";
			// The override replaces the type's own XmlRoot attribute, whose ElementName ends in
			// "T", so the root element becomes "IODDStandardDefinitions".
			xa.Add(typeof(PELTELOR.ElreVia.DeviceEditorIOLink.IODD_101.IODDStandardDefinitionsT), attrs);
			return xa;
		}
		
		public static XmlAttributeOverrides IODDStandardUnitDefinitionsT() {
			XmlAttributeOverrides xa = new XmlAttributeOverrides();
			XmlAttributes attrs = new XmlAttributes();
			attrs.XmlRoot = new XmlRootAttribute();
			attrs.XmlRoot.Namespace = xsdNamespace;
			attrs.XmlRoot.ElementName = "IODDStandardUnitDefinitions";
			xa.Add(typeof(PELTELOR.ElreVia.DeviceEditorIOLink.IODD_101.IODDStandardUnitDefinitionsT), attrs);
			return xa;
		}
		
		public static XmlAttributeOverrides ExternalTextDocumentT() {
			XmlAttributeOverrides xa = new XmlAttributeOverrides();
			XmlAttributes attrs = new XmlAttributes();
			attrs.XmlRoot = new XmlRootAttribute();
			attrs.XmlRoot.Namespace = xsdNamespace;
			attrs.XmlRoot.ElementName = "ExternalTextDocument";
			xa.Add(typeof(PELTELOR.ElreVia.DeviceEditorIOLink.IODD_101.ExternalTextDocumentT), attrs);
			return xa;
		}
	}
}
