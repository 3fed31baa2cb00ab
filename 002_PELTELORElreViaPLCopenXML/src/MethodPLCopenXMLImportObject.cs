/*
 * Turns one method element of a PLCopenXML import into a method object and adds it to the project
 * under a given parent. Import takes the declaration text from GetInterfaceAsPlainText when that
 * yields one. Otherwise it rebuilds the text from the PPX interface: attribute lines, then the
 * METHOD header with modifiers, name and return type, then each variable list, with documentation
 * placed in front of everything. Registered add-data readers may rewrite each variable list and
 * the finished text before it is stored in the created object's text document. The
 * interface-method flag is fixed at construction and decides three things: which object kind is
 * created, whether a body is read or only warned about, and which static factory the ObjectFactory
 * override exposes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;

using PELTELOR.ElreVia.Core.Objects;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.MethodObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.TextDocument;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.PLCopenXML.Properties;

namespace PELTELOR.ElreVia.PLCopenXML
{
    internal class MethodPLCopenXMLImportObject : AbstractPLCopenXMLImportObject
    {
        /// <summary>
        /// Value of the required name attribute; used both in the generated METHOD header and as
        /// the object name passed to AddObject.
        /// </summary>
        private string _stName;
        /// <summary>
        /// True for a method declared in an interface: then no body is imported, and the interface
        /// object and interface factory are used.
        /// </summary>
        private bool _bInterfaceMethod;

        internal MethodPLCopenXMLImportObject(IPLCopenXMLImportObject parent, XmlElement rootElement, bool bInterfaceMethod)
            : base(parent, rootElement)
        {
            // The name attribute is mandatory, so a missing attribute aborts construction with an
            // XmlSchemaException; an empty value still passes this check.
            if (!rootElement.HasAttribute("name"))
                throw new XmlSchemaException(Resources.ImportError_Method_NameMissing);
            _stName = rootElement.GetAttribute("name");
            _bInterfaceMethod = bInterfaceMethod;
        }

        #region IPLCopenXMLImportObject Members

        /// <summary>
        /// Methods have no nested import objects, so null is returned instead of an array.
        /// </summary>
        public override IPLCopenXMLImportObject[] Children
        {
            get { return null; }
        }

        public override PLCopenXMLObjectType Type
        {
            get { return PLCopenXMLObjectType.Method; }
        }

        public override string Name
        {
            get { return _stName; }
        }

        #endregion

        #region Public Methods

        public override Guid Import(int nProjectHandle, Guid parentObjectGuid, IPLCopenXMLImportReporter reporter)
        {
            // get plain text, if present
            string text = GetInterfaceAsPlainText(RootElement, false);
            // A null result means no plain-text interface exists, so the declaration must be
            // assembled piece by piece in the order it will later be read.
            if (text == null)
            {
                var sb = new LStringBuilder();

                // attributes
                XmlElement interfaceElement = RootElement["interface"];
                // Attribute lines come first, each on its own line, ahead of the METHOD keyword.
                IEnumerable<string> attributes = GetAttributesFromAddData(interfaceElement);
                if (attributes != null)
                {
                    foreach (string attribute in attributes)
                        sb.AppendLine(attribute);
                }

                // method
                sb.Append("METHOD");

                // access modifiers
                if (interfaceElement != null)
                {
                    // Each accessmodifiers element appends its keywords to the header line in the
                    // fixed order FINAL, INTERNAL, PROTECTED, PRIVATE, whatever order the XML
                    // attributes have; for Final="true" and Protected="1" the header reads "METHOD
                    // FINAL PROTECTED" before the name is added.
                    foreach (XmlElement accessModifiers in GetPPXDataElements(interfaceElement, "/accessmodifiers"))
                    {
                        try
                        {
                            // XmlConvert.ToBoolean accepts only true, false, 1 or 0 (surrounding
                            // whitespace allowed); any other value throws, and the bare catch
                            // turns any failure into a schema error that names this modifier.
                            if (accessModifiers.HasAttribute("Final") && XmlConvert.ToBoolean(accessModifiers.GetAttribute("Final")))
                                sb.Append(" FINAL");
                        }
                        catch
                        {
                            throw new XmlSchemaException(Resources.ImportError_AccessModifiers_FinalMalformed);
                        }
                        try
                        {
                            if (accessModifiers.HasAttribute("Internal") && XmlConvert.ToBoolean(accessModifiers.GetAttribute("Internal")))
                                sb.Append(" INTERNAL");
                        }
                        catch
                        {
                            throw new XmlSchemaException(Resources.ImportError_AccessModifiers_InternalMalformed);
                        }
                        try
                        {
                            if (accessModifiers.HasAttribute("Protected") && XmlConvert.ToBoolean(accessModifiers.GetAttribute("Protected")))
                                sb.Append(" PROTECTED");
                        }
                        catch
                        {
                            throw new XmlSchemaException(Resources.ImportError_AccessModifiers_ProtectedMalformed);
                        }
                        try
                        {
                            if (accessModifiers.HasAttribute("Private") && XmlConvert.ToBoolean(accessModifiers.GetAttribute("Private")))
                                sb.Append(" PRIVATE");
                        }
                        catch
                        {
                            throw new XmlSchemaException(Resources.ImportError_AccessModifiers_PrivateMalformed);
                        }
                    }
                }

                // name
                sb.Append(" " + Name);

                // If interfaceElement is missing, no line break follows the name, and the text
                // ends with the bare header.
                if (interfaceElement != null)
                {
                    // return type
                    XmlElement returnType = interfaceElement["returnType"];
                    if (returnType != null)
                    {
                        // ReadPPXDataType yields the type text; for a method Foo whose return type
                        // reads INT, the header line becomes "METHOD Foo : INT" followed by a line
                        // break.
                        string stReturnType = ReadPPXDataType(returnType, null, reporter);
                        sb.AppendLine(" : " + stReturnType);
                    }
                    else
                        sb.AppendLine();



                    // code in variable lists
                    foreach (XmlNode node in interfaceElement.ChildNodes)
                    {
                        // Child nodes are walked in document order, so the variable blocks appear
                        // in the text in the same order as in the XML; text and comment nodes are
                        // skipped.
                        if (node is XmlElement)
                        {
                            string stText = null;
                            IData[] addData = null;
                            // Each recognised list kind maps to its keyword, with globalVars
                            // written as VAR_STAT; any other element name leaves stText null and
                            // adds nothing.
                            switch (node.Name)
                            {
                                case "localVars":
                                    {
                                        bool constant;
                                        stText = ReadPPXVarList((XmlElement)node, "VAR", "END_VAR", true, out constant, out addData, reporter);
                                    }
                                    break;
                                case "inputVars":
                                    {
                                        bool constant;
                                        stText = ReadPPXVarList((XmlElement)node, "VAR_INPUT", "END_VAR", true, out constant, out addData, reporter);
                                    }
                                    break;
                                case "outputVars":
                                    {
                                        bool constant;
                                        stText = ReadPPXVarList((XmlElement)node, "VAR_OUTPUT", "END_VAR", true, out constant, out addData, reporter);
                                    }
                                    break;
                                case "inOutVars":
                                    {
                                        bool constant;
                                        stText = ReadPPXVarList((XmlElement)node, "VAR_IN_OUT", "END_VAR", true, out constant, out addData, reporter);
                                    }
                                    break;
                                case "externalVars":
                                    {
                                        bool constant;
                                        stText = ReadPPXVarList((XmlElement)node, "VAR_EXTERNAL", "END_VAR", true, out constant, out addData, reporter);
                                    }
                                    break;
                                case "globalVars":
                                    {
                                        bool constant;
                                        stText = ReadPPXVarList((XmlElement)node, "VAR_STAT", "END_VAR", true, out constant, out addData, reporter);
                                    }
                                    break;
                            }
                            // A list that yields null or empty text is dropped entirely, and its
                            // add data is not passed to the readers either.
                            if (!String.IsNullOrEmpty(stText))
                            {
                                if (addData != null && addData.Length > 0)
                                {
                                    // Every registered reader gets the list text by ref in turn,
                                    // so a later reader sees the earlier reader's changes;
                                    // node.Name tells the reader which list kind it is handling.
                                    foreach (IPLCopenXMLAddDataReader addDataReader in PLCopenXMLImportService.AddDataReaders)
                                        addDataReader.ReadAddDataVarList(addData, node.Name, ref stText, reporter);
                                }
                                sb.AppendLine(stText);
                            }
                        }
                    }

                    // documentation
                    XmlElement documentationElement = interfaceElement["documentation"];
                    // Documentation is inserted at position 0, so it comes before even the
                    // attribute lines in the final text.
                    if (documentationElement != null)
                    {
                        string documentation = ReadPPXFormattedText(documentationElement);
                        documentation = GetDocumentation(documentation, false);
                        // GetDocumentation may return null, and then nothing is inserted.
                        if (documentation != null)
                            sb.Insert(0, documentation);
                    }
                }

                text = sb.ToString();

                // add data
                IData[] intfAddData = interfaceElement != null ? GetAddData(interfaceElement["addData"], reporter) : null;
                if (intfAddData != null && intfAddData.Length > 0)
                {
                    foreach (IPLCopenXMLAddDataReader addDataReader in PLCopenXMLImportService.AddDataReaders)
                        addDataReader.ReadAddDataInterface(intfAddData, ref text, reporter);
                }
            }

            IObject methodObject;
            ITextVarDeclObject interfaceObj;
            // Interface methods carry no implementation, so a body element only raises a warning.
            if (_bInterfaceMethod)
            {
                IInterfaceMethodObject interfaceMethodObject = (IInterfaceMethodObject)ComponentManager.Singleton.CreateInstance(GUID_INTERFACEMETHODOBJECT);
		        if (RootElement["body"] != null)
			        reporter.ReportWarning(Resources.ImportWarning_Method_BodyIgnored);
			    methodObject = interfaceMethodObject;
			    // The "as" cast may give null; in that case the declaration text is never stored,
			    // because of the null check before the assignment further down.
			    interfaceObj = interfaceMethodObject.Interface as ITextVarDeclObject;
            }
            else
            {
                IPOUMethodObject pouMethodObject = (IPOUMethodObject)ComponentManager.Singleton.CreateInstance(GUID_POUMETHODOBJECT);
		        XmlElement bodyElement = RootElement["body"];
		        if (bodyElement != null)
		        {
			        // ReadPPXBody receives the new method object as its owner; a null result
			        // leaves Implementation unassigned here.
			        IImplementationObject implementationObject = ReadPPXBody(bodyElement, pouMethodObject, reporter);
			        if (implementationObject != null)
				        pouMethodObject.Implementation = implementationObject;
		        }
			    methodObject = pouMethodObject;
			    interfaceObj = pouMethodObject.Interface as ITextVarDeclObject;
            }
	        // documentation
	        XmlElement rootDocumentationElement = RootElement["documentation"];
	        // Only documentation under the interface element becomes part of the text;
	        // documentation placed directly under the method element is reported and dropped.
	        if (rootDocumentationElement != null)
		        reporter.ReportWarning(Resources.ImportWarning_Method_DocumentationIgnored);
	        // build property
	        IBuildProperty buildProperty = GetBuildProperty(RootElement, false, reporter);
            // The text is written only after the object kind has been chosen, because the target
            // document belongs to the created object's interface.
            if (interfaceObj != null)
                interfaceObj.TextDocument.Text = text;
            // customer add data
            ReadCustomerAddData(RootElement["addData"], methodObject, PLCopenXMLObjectType.Method, reporter);

            // AddObject places the object under parentObjectGuid with the element's name and build
            // property, and the Guid it returns is the result of this import.
            return AddObject(nProjectHandle, parentObjectGuid, Name, methodObject, buildProperty, reporter);
        }

        #endregion

        #region AbstractPLCopenXMLImportObject Overrides

        /// <summary>
        /// Returns the factory that matches the object kind Import creates, so the base class
        /// follows the same flag.
        /// </summary>
        protected override IObjectFactory ObjectFactory
        {
            get { return _bInterfaceMethod ? s_interfaceMethodObjectFactory : s_pouMethodObjectFactory; }
        }

        #endregion

        #region Private Fields and Members

        /// <summary>
        /// Both factories are looked up once, when the type is first used, and are shared by all
        /// instances.
        /// </summary>
        private static IObjectFactory s_interfaceMethodObjectFactory = ObjectMgr.ObjectFactoryManager.GetFactory(new Guid("{B97EC42F-F6F6-4807-B0D7-23504B1C801A}"));
        private static IObjectFactory s_pouMethodObjectFactory = ObjectMgr.ObjectFactoryManager.GetFactory(new Guid("{FE026DD4-7A8C-4957-8914-469AC267B966}"));
        /// <summary>
        /// Component identifiers passed to ComponentManager to create the two kinds of method
        /// object.
        /// </summary>
        private static readonly Guid GUID_INTERFACEMETHODOBJECT = new Guid("{F89F7675-27F1-46b3-8ABB-B7DA8E774FFD}");
        private static readonly Guid GUID_POUMETHODOBJECT = new Guid("{F8A58466-D7F6-439f-BBB8-D4600E41D099}");

        #endregion
    }
}
