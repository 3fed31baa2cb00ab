/*
 * Turns one property element of a PLCopenXML import into a property object with up to two accessor
 * children, named Get and Set. Import first settles the property's declaration text and stores it
 * in the new object's text document. That text is either the plain-text interface or one rebuilt
 * from the PPX interface: a PROPERTY header with its return type, preceded by attributes and
 * documentation. After AddObject returns the property's Guid, each GetAccessor or SetAccessor
 * element present is turned into an object by ReadAccessorType and added with that Guid as its
 * parent. The interface-property flag is fixed at construction; it switches every created object
 * to its interface variant, and it makes accessors drop their interface, body and documentation
 * with warnings.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;

using PELTELOR.ElreVia.Core.Objects;
using static PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.TextDocument;
using PELTELOR.ElreVia.PropertyObject;
using PELTELOR.ElreVia.PLCopenXML.Properties;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.ImplementationObject;

namespace PELTELOR.ElreVia.PLCopenXML
{
    class PropertyPLCopenXMLImportObject : AbstractPLCopenXMLImportObject
    {
        /// <summary>
        /// Value of the required name attribute; used in the PROPERTY header and as the object name
        /// when the property is added.
        /// </summary>
        private string _stName;
        /// <summary>
        /// Chooses the interface variants for the property, its accessors and its factory;
        /// interface accessors get no text and no body.
        /// </summary>
        private bool _bInterfaceProperty;

        internal PropertyPLCopenXMLImportObject(IPLCopenXMLImportObject parent, XmlElement rootElement, bool bInterfaceProperty)
            : base(parent, rootElement)
        {
            // A missing name attribute aborts construction with an XmlSchemaException; an empty
            // value is still accepted.
            if (!rootElement.HasAttribute("name"))
                throw new XmlSchemaException(Resources.ImportError_Property_NameMissing);
            _stName = rootElement.GetAttribute("name");
            _bInterfaceProperty = bInterfaceProperty;
        }

        #region IPLCopenXMLImportObject Members

        /// <summary>
        /// Accessors are built inside Import itself, so no child import objects exist and null is
        /// returned.
        /// </summary>
        public override IPLCopenXMLImportObject[] Children
        {
            get { return null; }
        }

        public override PLCopenXMLObjectType Type
        {
            get { return PLCopenXMLObjectType.Property; }
        }

        public override string Name
        {
            get { return _stName; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Order matters here: the property must be added first, because the Guid AddObject returns
        /// is the parent for both accessors.
        /// </summary>
        public override Guid Import(int nProjectHandle, Guid parentObjectGuid, IPLCopenXMLImportReporter reporter)
        {
            // get plain text, if present
            string text = GetInterfaceAsPlainText(RootElement, false);

            // if no plain text is available, we must read the PPX interface
            if (text == null)
            {
                var sb = new LStringBuilder();

                // name
                sb.Append("PROPERTY " + Name);

                // interface
                XmlElement interfaceElement = RootElement["interface"];
                // Without an interface element, the text is only "PROPERTY Name" with no line
                // break, and no attributes or documentation are added.
                if (interfaceElement != null)
                {
                    // return type
                    XmlElement returnType = interfaceElement["returnType"];
                    if (returnType != null)
                    {
                        // For a property Foo whose return type reads INT, the first line becomes
                        // "PROPERTY Foo : INT".
                        string stReturnType = ReadPPXDataType(returnType, null, reporter);
                        sb.AppendLine(" : " + stReturnType);
                    }
                    else
                        sb.AppendLine();

                    // attributes
                    XmlElement attributesElement = interfaceElement["Attributes"];
                    // Attributes come from an element named "Attributes" under the interface,
                    // whereas the method importer reads them from add data.
                    IEnumerable<string> attributes = GetAttributes(attributesElement);
                    if (attributes != null)
                    {
                        // we have to prepend the attributes
                        var sbAttributes = new LStringBuilder();
                        foreach (var attribute in attributes)
                            sbAttributes.AppendLine(attribute);
                        // Inserting at position 0 puts the attribute lines above the header that
                        // has already been written.
                        sb.Insert(0, sbAttributes.ToString());
                    }

                    // documentation
                    XmlElement documentationElement = interfaceElement["documentation"];
                    // Documentation is inserted at 0 after the attributes were, so the final order
                    // is documentation, then attributes, then the header.
                    if (documentationElement != null)
                    {
                        string documentation = ReadPPXFormattedText(documentationElement);
                        documentation = GetDocumentation(documentation, false);
                        if (documentation != null)
                            sb.Insert(0, documentation);
                    }
                }

                text = sb.ToString();
            }

            //create property in elrevia projekt
            IObject propertyObject;
            // Both branches store the text through a hard cast of Interface to ITextVarDeclObject,
            // which throws if the interface does not implement it.
            if (_bInterfaceProperty)
            {
                IInterfacePropertyObject interfacePropertyObject = (IInterfacePropertyObject)ComponentManager.Singleton.CreateInstance(GUID_INTERFACEPROPERTYOBJECT);
                ((ITextVarDeclObject)interfacePropertyObject.Interface).TextDocument.Text = text;
                propertyObject = interfacePropertyObject;
            }
            else
            {
                // create the property object
                IPropertyObject propertyObject2 = (IPropertyObject)ComponentManager.Singleton.CreateInstance(GUID_PROPERTYOBJECT);
                ((ITextVarDeclObject)propertyObject2.Interface).TextDocument.Text = text;
                propertyObject = propertyObject2;
            }

            // build property
            IBuildProperty property = GetBuildProperty(RootElement, false, reporter);

            // account for customer add data
            ReadCustomerAddData(RootElement["addData"], propertyObject, PLCopenXMLObjectType.Property, reporter);

            // add the object (a property is also a parent object!)
            Guid propertyGUID = AddObject(nProjectHandle, parentObjectGuid, Name, propertyObject, property, reporter);
            // An empty Guid from AddObject stops the import before any accessor is read, since the
            // accessors need the property's Guid as their parent.
            if (propertyGUID == Guid.Empty) return Guid.Empty;

            // import get accessor
            XmlElement getAccessorElement = RootElement["GetAccessor"];
            // The propertyObject and property variables are reused for the accessor; the property
            // has already been added, so overwriting them does not affect it.
            if (getAccessorElement != null)
            {
                propertyObject = ReadAccessorType(getAccessorElement, true, reporter);
                if (propertyObject != null)
                {
                    property = GetBuildProperty(getAccessorElement, false, reporter);
                    ReadCustomerAddData(getAccessorElement["addData"], propertyObject, PLCopenXMLObjectType.PropertyAccessor, reporter);
                    // The Get accessor is added under the property's Guid with the fixed name
                    // "Get"; the Guid returned for it is not used further.
                    AddObject(nProjectHandle, propertyGUID, "Get", propertyObject, property, reporter);
                }
            }

            // import set accessor
            XmlElement setAccessorElement = RootElement["SetAccessor"];
            if (setAccessorElement != null)
            {
                // The Set accessor goes through the same steps, using its own build property and
                // add data.
                propertyObject = ReadAccessorType(setAccessorElement, false, reporter);
                if (propertyObject != null)
                {
                    property = GetBuildProperty(setAccessorElement, false, reporter);
                    ReadCustomerAddData(setAccessorElement["addData"], propertyObject, PLCopenXMLObjectType.PropertyAccessor, reporter);
                    AddObject(nProjectHandle, propertyGUID, "Set", propertyObject, property, reporter);
                }
            }
            // The caller receives the property's Guid, not an accessor's, even when accessors were
            // added.
            return propertyGUID;
        }

        /// <summary>
        /// Builds the object for one GetAccessor or SetAccessor element; bGetAccessor sets
        /// IsGetAccessor and picks which warning texts are used.
        /// </summary>
        private IObject ReadAccessorType(XmlElement element, bool bGetAccessor, IPLCopenXMLImportReporter reporter)
        {
            // An interface accessor carries only its kind; each of interface, body and
            // documentation that is present yields one warning and is discarded.
            if (_bInterfaceProperty)
            {
                if (element["interface"] != null)
                    reporter.ReportWarning(bGetAccessor ? Resources.ImportWarning_GetAccessor_InterfaceIgnored : Resources.ImportWarning_SetAccessor_InterfaceIgnored);
                if (element["body"] != null)
                    reporter.ReportWarning(bGetAccessor ? Resources.ImportWarning_GetAccessor_BodyIgnored : Resources.ImportWarning_SetAccessor_BodyIgnored);
                if (element["documentation"] != null)
                    reporter.ReportWarning(bGetAccessor ? Resources.ImportWarning_GetAccessor_DocumentationIgnored : Resources.ImportWarning_SetAccessor_DocumentationIgnored);
                var interfacePropertyAccessorObject = (IInterfacePropertyAccessorObject)ComponentManager.Singleton.CreateInstance(GUID_INTERFACEPROPERTYACCESSOROBJECT);
                interfacePropertyAccessorObject.IsGetAccessor = bGetAccessor;
                return interfacePropertyAccessorObject;
            }

            // get plain text, if present
            string text = GetInterfaceAsPlainText(element, false);

            // if no plain text is available, we must read the PPX interface
            if (text == null)
            {
                var sb = new LStringBuilder();
                // interface
                XmlElement interfaceElement = element["interface"];
                if (interfaceElement != null)
                {
                    // access modifiers
                    XmlElement[] accessModifiersElements = GetPPXDataElements(interfaceElement, "/accessmodifiers").ToArray();
                    foreach (var accessModifiers in accessModifiersElements)
                    {
                        try
                        {
                            // XmlConvert.ToBoolean accepts only true, false, 1 or 0; any other
                            // value is rethrown as the schema error for this modifier.
                            if (accessModifiers.HasAttribute("Final") && XmlConvert.ToBoolean(accessModifiers.GetAttribute("Final")))
                                sb.AppendLine("FINAL");
                        }
                        catch
                        {
                            throw new XmlSchemaException(Resources.ImportError_AccessModifiers_FinalMalformed);
                        }
                        try
                        {
                            if (accessModifiers.HasAttribute("Internal") && XmlConvert.ToBoolean(accessModifiers.GetAttribute("Internal")))
                                sb.AppendLine("INTERNAL");
                        }
                        catch
                        {
                            throw new XmlSchemaException(Resources.ImportError_AccessModifiers_InternalMalformed);
                        }
                        try
                        {
                            if (accessModifiers.HasAttribute("Protected") && XmlConvert.ToBoolean(accessModifiers.GetAttribute("Protected")))
                                sb.AppendLine("PROTECTED");
                        }
                        catch
                        {
                            throw new XmlSchemaException(Resources.ImportError_AccessModifiers_ProtectedMalformed);
                        }
                        try
                        {
                            if (accessModifiers.HasAttribute("Private") && XmlConvert.ToBoolean(accessModifiers.GetAttribute("Private")))
                                sb.AppendLine("PRIVATE");
                        }
                        catch
                        {
                            throw new XmlSchemaException(Resources.ImportError_AccessModifiers_PrivateMalformed);
                        }
                    }

                    // code in variable lists
                    foreach (XmlNode node in interfaceElement.ChildNodes)
                    {
                        // Only localVars lists are read for an accessor; input, output and every
                        // other list kind are left out of its text.
                        if (node is XmlElement && node.Name == "localVars")
                        {
                            bool bConstant;
                            IData[] addData;
                            // Each local list becomes a VAR ... END_VAR block, appended on its own
                            // line below the modifiers.
                            string stText = ReadPPXVarList((XmlElement)node, "VAR", "END_VAR", true, out bConstant, out addData, reporter);
                            if (!String.IsNullOrEmpty(stText))
                                sb.AppendLine(stText);
                        }
                    }
                }

                // documentation
                XmlElement documentationElement = element["documentation"];
                // Documentation is read from the accessor element itself rather than from its
                // interface, and it is inserted at 0 above the modifiers.
                if (documentationElement != null)
                {
                    string documentation = ReadPPXFormattedText(documentationElement);
					documentation = GetDocumentation(documentation, false);
					if (documentation != null)
						sb.Insert(0, documentation);
                }
                text = sb.ToString();
            }

            //create accessor object in elrevia project
            IPropertyAccessorObject propertyAccessorObject = (IPropertyAccessorObject)ComponentManager.Singleton.CreateInstance(GUID_PROPERTYACCESSOROBJECT);

            //text of the accessor object
            XmlElement bodyElement = element["body"];
            // The body is read with the accessor as its owner before the interface text is
            // assigned; a null result leaves Implementation unset.
            if (bodyElement != null)
            {
                IImplementationObject implementationObject = ReadPPXBody(bodyElement, propertyAccessorObject, reporter);
                if (implementationObject != null)
                    propertyAccessorObject.Implementation = implementationObject;
            }

            // place reconstructed interface text in accessor
            ((ITextVarDeclObject)propertyAccessorObject.Interface).TextDocument.Text = text;
            propertyAccessorObject.IsGetAccessor = bGetAccessor;

            return propertyAccessorObject;
        }

        #endregion

        #region AbstractPLCopenXMLImportObject Overrides

        /// <summary>
        /// Returns the factory that matches the flag, in step with the objects Import creates.
        /// </summary>
        protected override IObjectFactory ObjectFactory
        {
            get { return _bInterfaceProperty ? s_interfacePropertyObjectFactory : s_pouPropertyObjectFactory; }
        }

        #endregion

        #region Private Fields and Members

        /// <summary>
        /// Factories are looked up once per type and shared by all instances.
        /// </summary>
        private static IObjectFactory s_interfacePropertyObjectFactory = ObjectMgr.ObjectFactoryManager.GetFactory(new Guid("{6f3f0bf8-38de-4ed8-81f4-7129e604770d}"));
        private static IObjectFactory s_pouPropertyObjectFactory = ObjectMgr.ObjectFactoryManager.GetFactory(new Guid("{60a0a79c-2599-4f02-8d16-43fb48c0a702}"));
        /// <summary>
        /// Component identifiers passed to ComponentManager for the property objects and their
        /// accessor objects.
        /// </summary>
        private static readonly Guid GUID_INTERFACEPROPERTYOBJECT = new Guid("{5a3b8626-d3e9-4f37-98b5-66420063d91e}");
        private static readonly Guid GUID_PROPERTYOBJECT = new Guid("{5a3b8626-d3e9-4f37-98b5-66420063d91e}");
        private static readonly Guid GUID_INTERFACEPROPERTYACCESSOROBJECT = new Guid("{28747452-a93d-4b34-8d05-d2c6018edd7d}");
        private static readonly Guid GUID_PROPERTYACCESSOROBJECT = new Guid("{792f2eb6-721e-4e64-ba20-bc98351056db}");

        #endregion
    }
}
