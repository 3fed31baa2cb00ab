/*
 * Represents a POU element, and builds its actions, transitions, methods and properties as child
 * import objects in the constructor. Import gets the declaration text either from
 * GetInterfaceAsPlainText or by assembling it from the interface element. The assembled text holds
 * attribute lines, the POU keyword, modifiers, name, inheritance, return type and variable
 * sections, with documentation placed at the top. Registered addData readers may rewrite each
 * variable section and then the finished text. The body becomes the implementation of a newly
 * created POU object, which is added under the parent guid with its build settings and customer
 * addData.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.InterfaceObject;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using static PELTELOR.ElreVia.Core.SystemInstances;

namespace PELTELOR.ElreVia.PLCopenXML
{
	internal class POUPLCopenXMLImportObject : AbstractPLCopenXMLImportObject
	{
		private static IObjectFactory s_objectFactory = ObjectMgr.ObjectFactoryManager.GetFactory(new Guid("{39C4ED2B-903C-464c-9041-7DF4ECEE9609}"));
		private static readonly Guid GUID_POUOBJECT = new Guid("{6F9DAC99-8DE1-4efc-8465-68AC443B7D08}");
		private string _stName;
		private IPLCopenXMLImportObject[] _children;

		internal POUPLCopenXMLImportObject(IPLCopenXMLImportObject parent, XmlElement rootElement)
			: base(parent, rootElement)
		{
			if (!rootElement.HasAttribute("name"))
				throw new XmlSchemaException(PLCopenXML.Properties.Resources.ImportError_Pou_NameMissing);
			_stName = rootElement.GetAttribute("name");
			LList<IPLCopenXMLImportObject> children = new LList<IPLCopenXMLImportObject>();

			//actions
			XmlElement e = rootElement["actions"];
			if (e != null)
			{
				foreach (XmlNode n in e.ChildNodes)
					if (n is XmlElement && n.Name == "action")
						children.Add(new ActionPLCopenXMLImportObject(this, (XmlElement)n));
			}

			//transitions
			e = rootElement["transitions"];
			if (e != null)
			{
				foreach (XmlNode n in e.ChildNodes)
					if (n is XmlElement && n.Name == "transition")
						children.Add(new TransitionPLCopenXMLImportObject(this, (XmlElement)n));
			}

			//methods
			foreach (XmlElement method in GetPPXDataElements(rootElement, "/method"))
				children.Add(new MethodPLCopenXMLImportObject(this, method, false));

			//properties
			foreach (XmlElement prop in GetPPXDataElements(rootElement, "/property"))
				children.Add(new PropertyPLCopenXMLImportObject(this, prop, false));

			// Children are always ordered actions, transitions, methods, then properties, whatever
			// their order in the document.
			_children = children.ToArray();
		}

		public override IPLCopenXMLImportObject[] Children
		{
			get { return _children; }
		}

		public override PLCopenXMLObjectType Type
		{
			get { return PLCopenXMLObjectType.POU; }
		}

		public override string Name
		{
			get { return _stName; }
		}

		public override Guid Import(int nProjectHandle, Guid parentObjectGuid, IPLCopenXMLImportReporter reporter)
		{
			string sInterface = GetInterfaceAsPlainText(RootElement, true);
			if (sInterface == null)
			{
				string sPouType = RootElement.GetAttribute("pouType");
				string sType;
				// A missing pouType reads as an empty string. Like any unknown value, it reports
				// an error and returns Guid.Empty, so no object is created.
				switch (sPouType)
				{
					case "function":
						sType = "FUNCTION";
						break;
					case "functionBlock":
						sType = "FUNCTION_BLOCK";
						break;
					case "program":
						sType = "PROGRAM";
						break;
					default:
						reporter.ReportError(PLCopenXML.Properties.Resources.ImportError_Pou_PouTypeWrong);
						return Guid.Empty;
				}
				LStringBuilder sb = new LStringBuilder();
				XmlElement interfaceElement = RootElement["interface"];
                // Attribute lines from the interface's addData come first, one per line, ahead of
                // the POU keyword.
                IEnumerable<string> addDataAttributes = AbstractPLCopenXMLImportObject.GetAttributesFromAddData(interfaceElement);
                if (addDataAttributes != null)
                {
                    foreach (string atr in addDataAttributes)
                    {
                        sb.AppendLine(atr);
                    }
                }
				sb.Append(sType);
				if (interfaceElement != null)
				{
					// Each accessmodifiers entry appends its keywords in the fixed order FINAL,
					// INTERNAL, PROTECTED, PRIVATE, whatever the attribute order.
					foreach (XmlElement accessMidifiers in GetPPXDataElements(interfaceElement, "/accessmodifiers"))
					{
						// XmlConvert.ToBoolean accepts true, false, 1 and 0. Any other value, such
						// as yes, ends up in the catch, which throws XmlSchemaException, so Import
						// stops with an exception instead of reporting an error.
						try
						{
							if (accessMidifiers.HasAttribute("Final")
								&& XmlConvert.ToBoolean(accessMidifiers.GetAttribute("Final")))
								sb.Append(" FINAL");
						}
						catch
						{
							throw new XmlSchemaException(PLCopenXML.Properties.Resources.ImportError_AccessModifiers_FinalMalformed);
						}
						try
						{
							if (accessMidifiers.HasAttribute("Internal")
								&& XmlConvert.ToBoolean(accessMidifiers.GetAttribute("Internal")))
								sb.Append(" INTERNAL");
						}
						catch
						{
							throw new XmlSchemaException(PLCopenXML.Properties.Resources.ImportError_AccessModifiers_InternalMalformed);
						}
						try
						{
							if (accessMidifiers.HasAttribute("Protected")
								&& XmlConvert.ToBoolean(accessMidifiers.GetAttribute("Protected")))
								sb.Append(" PROTECTED");
						}
						catch
						{
							throw new XmlSchemaException(PLCopenXML.Properties.Resources.ImportError_AccessModifiers_ProtectedMalformed);
						}
						try
						{
							if (accessMidifiers.HasAttribute("Private")
								&& XmlConvert.ToBoolean(accessMidifiers.GetAttribute("Private")))
								sb.Append(" PRIVATE");
						}
						catch
						{
							throw new XmlSchemaException(PLCopenXML.Properties.Resources.ImportError_AccessModifiers_PrivateMalformed);
						}
					}
				}
				sb.Append(" " + Name);
				if (interfaceElement != null)
				{
					string extends = null;
					LList<string> implements = new LList<string>();
					foreach (XmlElement inheritance in GetPPXDataElements(interfaceElement, "/pouinheritance"))
					{
						foreach (XmlNode e in inheritance.ChildNodes)
						{
							// Only the first Extends across all pouinheritance entries is kept,
							// while every Implements is collected in document order.
							if (e is XmlElement && e.Name == "Extends" && extends == null)
								extends = e.InnerXml;
							else if (e is XmlElement && e.Name == "Implements")
								implements.Add(e.InnerXml);
						}
					}
					if (!String.IsNullOrEmpty(extends))
						sb.Append(" EXTENDS " + extends);
					// For pouType functionBlock with Final true, name FB1, Extends Base and
					// Implements I1 and I2, the header reads FUNCTION_BLOCK FINAL FB1 EXTENDS Base
					// IMPLEMENTS I1, I2.
					if (implements.Count > 0)
					{
						sb.Append(" IMPLEMENTS " + implements[0]);
						for (int i = 1; i < implements.Count; i++)
							sb.Append(", " + implements[i]);
					}
					// A return type ends the header line as " : type". Without one, the line is
					// ended as it stands.
					XmlElement returnTypeElement = interfaceElement["returnType"];
					if (returnTypeElement != null)
					{
						string returnType = ReadPPXDataType(returnTypeElement, null, reporter);
						sb.AppendLine(" : " + returnType);
					}
					else
						sb.AppendLine();
					foreach (XmlNode n in interfaceElement.ChildNodes)
						if (n is XmlElement)
						{
							string varList = null;
							bool hasEmptyStrings;
							IData[] vars = null;
							// Each known section name maps to its keyword block, and globalVars is
							// written as VAR_STAT. Unrecognised elements leave varList and vars
							// null and are skipped.
							switch (n.Name)
							{
								case "localVars":
									varList = AbstractPLCopenXMLImportObject.ReadPPXVarList((XmlElement)n, "VAR", "END_VAR",
										true, out hasEmptyStrings, out vars, reporter);
									break;
								case "tempVars":
									varList = AbstractPLCopenXMLImportObject.ReadPPXVarList((XmlElement)n, "VAR_TEMP", "END_VAR",
										true, out hasEmptyStrings, out vars, reporter);
									break;
								case "inputVars":
									varList = AbstractPLCopenXMLImportObject.ReadPPXVarList((XmlElement)n, "VAR_INPUT", "END_VAR",
										true, out hasEmptyStrings, out vars, reporter);
									break;
								case "outputVars":
									varList = AbstractPLCopenXMLImportObject.ReadPPXVarList((XmlElement)n, "VAR_OUTPUT", "END_VAR",
										true, out hasEmptyStrings, out vars, reporter);
									break;
								case "inOutVars":
									varList = AbstractPLCopenXMLImportObject.ReadPPXVarList((XmlElement)n, "VAR_IN_OUT", "END_VAR",
										true, out hasEmptyStrings, out vars, reporter);
									break;
								case "externalVars":
									varList = AbstractPLCopenXMLImportObject.ReadPPXVarList((XmlElement)n, "VAR_EXTERNAL", "END_VAR",
										true, out hasEmptyStrings, out vars, reporter);
									break;
								case "globalVars":
									varList = AbstractPLCopenXMLImportObject.ReadPPXVarList((XmlElement)n, "VAR_STAT", "END_VAR",
										true, out hasEmptyStrings, out vars, reporter);
									break;
								case "accessVars":
									varList = AbstractPLCopenXMLImportObject.ReadPPXVarList((XmlElement)n, "VAR_ACCESS", "END_VAR",
										true, out hasEmptyStrings, out vars, reporter);
									break;
							}
							if (!String.IsNullOrEmpty(varList))
							{
								// Readers receive the parsed variables and may rewrite the section
								// text by ref. They are called only when the section produced at
								// least one variable.
								if (vars != null && vars.Length > 0)
								{
									foreach (IPLCopenXMLAddDataReader addDataReader in PLCopenXMLImportService.AddDataReaders)
										addDataReader.ReadAddDataVarList(vars, n.Name, ref varList, reporter);
								}
								sb.AppendLine(varList);
							}
						}
					// Interface documentation is inserted at position 0, ahead of the attribute
					// lines. Documentation on the POU element itself is not used here.
					if (interfaceElement["documentation"] != null)
					{
						string docu = ReadPPXFormattedText(interfaceElement["documentation"]);
						docu = AbstractPLCopenXMLImportObject.GetDocumentation(docu, false);
						if (docu != null)
							sb.Insert(0, docu);
					}
				}
				sInterface = sb.ToString();
				{
					//addData -> interface
					IData[] addData = AbstractPLCopenXMLImportObject.GetAddData(interfaceElement, reporter);
					// These readers may rewrite the whole assembled declaration. This step runs
					// only when the text was built here, not when GetInterfaceAsPlainText supplied
					// it.
					if (addData != null && addData.Length > 0)
					{
						foreach (IPLCopenXMLAddDataReader addDataReader in PLCopenXMLImportService.AddDataReaders)
							addDataReader.ReadAddDataInterface(addData, ref sInterface, reporter);
					}
				}
			}
			XmlElement bodyElement = RootElement["body"];
			IPOUObject pou = (IPOUObject)ComponentManager.Singleton.CreateInstance(GUID_POUOBJECT);
			if (bodyElement != null)
			{
				IImplementationObject implementation = ReadPPXBody(bodyElement, pou, reporter);
				// A null result leaves the new POU's implementation untouched.
				if (implementation != null)
					pou.Implementation = implementation;
			}
			// Documentation placed directly on the POU is dropped with a warning; only the
			// interface's documentation survives.
			if (RootElement["documentation"] != null)
				reporter.ReportWarning(PLCopenXML.Properties.Resources.ImportWarning_Pou_DocumentationIgnored);
			IBuildProperty buildProperty = GetBuildProperty(RootElement, true, reporter);
			ITextVarDeclObject interfaceObject = (ITextVarDeclObject)pou.Interface;
			// The cast requires a text-based declaration, and the assembled text replaces its
			// whole content.
			interfaceObject.TextDocument.Text = sInterface;
			ReadCustomerAddData(RootElement["addData"], pou, PLCopenXMLObjectType.POU, reporter);
			return AddObject(nProjectHandle, parentObjectGuid, this.Name, pou, buildProperty, reporter);
		}

		protected override IObjectFactory ObjectFactory
		{
			get { return s_objectFactory; }
		}

    }
}
