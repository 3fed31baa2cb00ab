/*
 * Represents an interface element of an import document, and collects its Method and Property
 * children as import objects at construction. Import takes the declaration text from
 * GetInterfaceAsPlainText when that returns text, and otherwise assembles it from the element. It
 * stores the text in a newly created interface object, applies customer addData and adds the
 * object under the parent guid.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.InterfaceObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.PLCopenXML
{
	internal class InterfacePLCopenXMLImportObject : AbstractPLCopenXMLImportObject
	{
		private static IObjectFactory s_objectFactory = ObjectMgr.ObjectFactoryManager.GetFactory(new Guid("{BA500454-239A-4e1c-91E7-B63C8126B31B}"));
		private static readonly Guid GUID_INTERFACEOBJECT = new Guid("{6654496C-404D-479a-AAD2-8551054E5F1E}");
		private string _stName;
		private IPLCopenXMLImportObject[] _children;

		internal InterfacePLCopenXMLImportObject(IPLCopenXMLImportObject parent, XmlElement rootElement)
			: base(parent, rootElement)
		{
			if (!rootElement.HasAttribute("name"))
				throw new XmlSchemaException(PLCopenXML.Properties.Resources.ImportError_Interface_NameMissing);
			_stName = rootElement.GetAttribute("name");
			LList<IPLCopenXMLImportObject> children = new LList<IPLCopenXMLImportObject>();

			//methods
			XmlElement methodsElement = rootElement["Methods"];
			if (methodsElement != null)
			{
				foreach (XmlNode n in methodsElement.ChildNodes)
					if (n is XmlElement && n.Name == "Method")
						children.Add(new MethodPLCopenXMLImportObject(this, (XmlElement)n, true));
			}
			
			//properties
			XmlElement props = rootElement["Properties"];
			if (props != null)
			{
				foreach (XmlNode n in props.ChildNodes)
					if (n is XmlElement && n.Name == "Property")
						children.Add(new PropertyPLCopenXMLImportObject(this, (XmlElement)n, true));
			}

			// Children keep document order, with all methods placed before all properties.
			_children = children.ToArray();
		}

		public override IPLCopenXMLImportObject[] Children
		{
			get { return _children; }
		}

		public override PLCopenXMLObjectType Type
		{
			get { return PLCopenXMLObjectType.Interface; }
		}

		public override string Name
		{
			get { return _stName; }
		}

		public override Guid Import(int nProjectHandle, Guid parentObjectGuid, IPLCopenXMLImportReporter reporter)
		{
			string inter = GetInterfaceAsPlainText(RootElement, false);
			// A null result means there is no ready-made text, so the declaration is built here
			// from the element.
			if (inter == null)
			{
				LStringBuilder sb = new LStringBuilder();
				sb.Append("INTERFACE " + Name);
				//extends
				XmlElement inheritance = RootElement["Inheritance"];
				if (inheritance != null)
				{
					XmlElement extends = inheritance["Extends"];
					// The Extends element's inner markup is copied as the base name. For example,
					// name I1 with Extends IBase gives the line INTERFACE I1 EXTENDS IBase.
					if (extends != null)
						sb.Append(" EXTENDS " + extends.InnerXml);
				}
				sb.AppendLine();
				XmlElement attrElement = RootElement["Attributes"];
				IEnumerable<string> attributes = AbstractPLCopenXMLImportObject.GetAttributes(attrElement);
				if (attributes != null)
				{
					LStringBuilder sbAttributes = new LStringBuilder();
					foreach (string attr in attributes)
					{
						sbAttributes.AppendLine(attr);
					}
					// Attribute lines, one per line, are inserted at position 0 so they come
					// before the INTERFACE line.
					sb.Insert(0, sbAttributes.ToString());
				}
				if (RootElement["documentation"] != null)
				{
					string docu = ReadPPXFormattedText(RootElement["documentation"]);
					docu = AbstractPLCopenXMLImportObject.GetDocumentation(docu, false);
					// Documentation is also inserted at 0, after the attributes, so the final
					// order is documentation, then attributes, then the header line.
					if (docu != null)
						sb.Insert(0, docu);
				}
				inter = sb.ToString();
			}
			IBuildProperty buildProperty = AbstractPLCopenXMLImportObject.GetBuildProperty(RootElement, false, reporter);
			// The cast requires the interface part to be a text-based declaration, and the
			// assembled text replaces its whole content.
			IInterfaceObject iface = (IInterfaceObject)ComponentManager.Singleton.CreateInstance(GUID_INTERFACEOBJECT);
			((ITextVarDeclObject)iface.Interface).TextDocument.Text = inter;
			ReadCustomerAddData(RootElement["addData"], iface, PLCopenXMLObjectType.Interface, reporter);

			return AddObject(nProjectHandle, parentObjectGuid, Name, iface, buildProperty, reporter);
		}

		protected override IObjectFactory ObjectFactory
		{
			get { return s_objectFactory; }
		}
	}
}
