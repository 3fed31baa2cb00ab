/*
 * Turns one data-type element of a PLCopen XML document into a DUT object in the project. Import
 * first asks the base class for a ready-made textual interface. Only when that yields null does it
 * build declaration text itself, from the baseType, initialValue, documentation, inheritance and
 * attribute data, wrapped in TYPE … END_TYPE. That text becomes the text document of the DUT's
 * interface, customer add-data is applied, and AddObject inserts the object under the parent with
 * the build property read beforehand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DUTObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.VarDeclObject;

namespace PELTELOR.ElreVia.PLCopenXML
{
	/// <summary>
	/// Import object for a single data type; it has no children and takes its name from the
	/// element's name attribute.
	/// </summary>
	internal class DataTypePLCopenXMLImportObject : AbstractPLCopenXMLImportObject
	{
	    private static IObjectFactory s_objectFactory = SystemInstances.ObjectMgr.ObjectFactoryManager.GetFactory(new Guid("{661FEE33-9787-4975-9672-A21A5E4D3FB2}"));
        private static readonly Guid GUID_DUTOBJECT = new System.Guid("{2DB5746D-D284-4425-9F7F-2663A34B0EBC}");

        private string _stName;

		#region Constructors
        internal DataTypePLCopenXMLImportObject(IPLCopenXMLImportObject parent, XmlElement rootElement)
            : base(parent, rootElement)
        {
            // Presence is checked, not content, so an empty name attribute passes; a missing one
            // fails here, before Import can run.
            if (!rootElement.HasAttribute("name"))
            {
                throw new XmlSchemaException(Properties.Resources.ImportError_DataType_NameMissing);
            }

            _stName = rootElement.GetAttribute("name");
        }
		#endregion


        public override IPLCopenXMLImportObject[] Children
        {
            get { return null; }
        }

        public override PLCopenXMLObjectType Type
        {
            get { return PLCopenXMLObjectType.DataType; }
        }

        public override string Name
        {
            get
            {
                return _stName;
            }
        }

	    public override Guid Import(int nProjectHandle, Guid parentObjectGuid, IPLCopenXMLImportReporter reporter)
        {
            // A non-null result is used verbatim and skips all of the text building below.
            string stInterface = GetInterfaceAsPlainText(RootElement, true);
            if (stInterface == null)
            {
                string stBaseType;
                XmlElement baseTypeElement = RootElement["baseType"];
                // Without a baseType nothing can be declared, so the error is reported and
                // Guid.Empty is returned without creating any object.
                if (baseTypeElement == null)
                {
                    reporter.ReportError(Properties.Resources.ImportError_DataType_BaseTypeMissing);
                    return Guid.Empty;
                }
                // Documentation per enum value, keyed case-insensitively by the value name; it is
                // handed to ReadPPXDataType so the generated enum text can carry it. A later entry
                // with the same name overwrites an earlier one.
                LDictionary<string, string> enumDocus = new LDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (XmlElement elem in GetPPXDataElements(RootElement, "/enumvaluedocumentation"))
                {
                    foreach (XmlNode n in elem.ChildNodes)
                    {
                        // Only EnumValue elements with both a Name and a Documentation child
                        // contribute; the key is the raw InnerXml of Name.
                        if (n is XmlElement && n.Name == "EnumValue")
                        {
                            XmlElement name = n["Name"];
                            XmlElement documentation = n["Documentation"];
                            if (name != null && documentation != null)
                                enumDocus[name.InnerXml] = ReadPPXFormattedText(documentation);
                        }
                    }
                }
                stBaseType = ReadPPXDataType(baseTypeElement, enumDocus, reporter);
                XmlElement initialValueElement = RootElement["initialValue"];
                //special case struct: initialValue must be ignored, member initial values are used
                if (stBaseType.TrimEnd().EndsWith("END_STRUCT"))
                {
                    if (initialValueElement != null)
                        reporter.ReportWarning(Properties.Resources.ImportWarning_DataType_InitialValueIgnored);
                }
                else
                {
                    // For example, a base type text of "INT" with an initial value of 5 becomes
                    // "INT := 5;"; without an initialValue it becomes "INT;".
                    if (initialValueElement != null)
                        stBaseType = stBaseType + " := " + ReadPPXValue(initialValueElement, reporter) +  ";";
                    else
                        stBaseType += ";";
                }
                LStringBuilder sb = new LStringBuilder();
                {
                    // Documentation is appended first, so it precedes the attributes and the TYPE
                    // line; a null result from GetDocumentation adds nothing.
                    if (RootElement["documentation"] != null)
                    {
                        string doc = ReadPPXFormattedText(RootElement["documentation"]);
                        doc = GetDocumentation(doc, false);
                        if (doc != null)
                        {
                            sb.Append(doc);
                        }
                    }
                    string parent = string.Empty;
                    // Within each datatypeinheritance block only the first Extends element is
                    // taken, and a later block overwrites parent. The InnerXml goes in unchanged,
                    // so "Base" yields "TYPE MyType EXTENDS Base :".
                    foreach (XmlElement elem in GetPPXDataElements(RootElement, "/datatypeinheritance"))
                    {
                        foreach (XmlNode n in elem.ChildNodes)
                        {
                            if (n is XmlElement && n.Name == "Extends")
                            {
                                parent = " EXTENDS " + n.InnerXml;
                                break;
                            }
                        }
                    }
                    // Each attribute lands on its own line above the TYPE header.
                    IEnumerable<string> attributes = GetAttributesFromAddData(RootElement);
                    if (attributes != null)
                    {
                        foreach (string attribute in attributes)
                            sb.AppendLine(attribute);
                    }
                    // The result has the shape "TYPE Name [EXTENDS X] :", the base type line, then
                    // "END_TYPE".
                    sb.AppendLine("TYPE " + Name + parent + " :");
                    sb.AppendLine(stBaseType);
                    sb.AppendLine("END_TYPE");
                    stInterface = sb.ToString();
                }
            }

            // The build property is read before the object exists and is handed to AddObject
            // together with the object.
            IBuildProperty bp = GetBuildProperty(RootElement, true, reporter);

            // Add Object
            IDUTObject dutObj = (IDUTObject)ComponentManager.Singleton.CreateInstance(GUID_DUTOBJECT);

            ((ITextVarDeclObject)dutObj.Interface).TextDocument.Text = stInterface;
            // Add-data is applied before the object is inserted, so it is part of the object as
            // added.
            ReadCustomerAddData(RootElement["addData"], dutObj, PLCopenXMLObjectType.DataType, reporter);

            return AddObject(nProjectHandle, parentObjectGuid, Name, (IObject)dutObj, bp, reporter);
		}

        protected override IObjectFactory ObjectFactory
        {
            get { return s_objectFactory; }
        }
    }
}
