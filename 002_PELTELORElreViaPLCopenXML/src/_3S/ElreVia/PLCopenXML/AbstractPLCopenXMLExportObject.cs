/*
 * Builds a tree of export nodes for project objects and writes them as PLCopen XML through an
 * XmlWriter. The static CreateObject factory picks a concrete node class from the runtime type of
 * the object loaded from the object manager, and CreateChildObjects applies it to every
 * sub-object, dropping the ones it cannot wrap. Subclasses implement Export and combine the shared
 * static writers here for data types, values, interfaces, variable lists, bodies, build properties
 * and attributes. Extra data from every registered add-data provider goes under one optional
 * addData element whose open state travels through a ref bool, so the caller that owns the flag
 * closes that element once at the end.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;

using PELTELOR.ElreVia;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.SFCObject;
using PELTELOR.ElreVia.STObject;
using PELTELOR.ElreVia.ActionObject;
using PELTELOR.ElreVia.TransitionObject;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.DUTObject;
using PELTELOR.ElreVia.ImplementationObject;
using PELTELOR.ElreVia.MethodObject;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.GVLObject;
using PELTELOR.ElreVia.TaskConfig;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.InterfaceObject;
using PELTELOR.ElreVia.PropertyObject;
using PELTELOR.ElreVia.VarDeclObject;
using PELTELOR.ElreVia.POUObject;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>
    /// Holds the identity of one project object (stub, parent, sort index, type display name and
    /// export mark) and supplies the static writers that subclasses combine in Export. CreateObject
    /// returns one of the concrete subclasses for a supported object, or null otherwise.
    /// </summary>
    abstract class AbstractPLCopenXMLExportObject : IPLCopenXMLExportObject
    {
        /// <summary>
        /// Parent node as given to the constructor; CreateObject reads the parent's Type when it
        /// meets a property object.
        /// </summary>
        IPLCopenXMLExportObject _parent;
        int _nProjectHandle;
        Guid _objectGuid;
        /// <summary>
        /// Meta object stub fetched once in the constructor; Name, ProjectHandle, ObjectGuid and
        /// the icon are all read through it rather than from the constructor arguments.
        /// </summary>
        IMetaObjectStub _mos;
        /// <summary>
        /// Position among ordered siblings, or -1 when the object's type does not implement
        /// IOrderedSubObjects.
        /// </summary>
        int _nIndex;
        /// <summary>
        /// Export mark; it starts false, and the child export helpers skip every child whose mark
        /// is still false, so each node that is to be written must be marked first.
        /// </summary>
        bool _bMarkedForExport;
        /// <summary>
        /// Name of the first factory registered for the object's type; it stays null when no
        /// factory is found.
        /// </summary>
        string _stTypeDisplayName;

        #region IPLCopenXMLExportObject

        /// <summary>
        /// Child nodes of this node; may be null, which the child export helpers treat as having no
        /// children.
        /// </summary>
        public abstract IPLCopenXMLExportObject[] Children
        {
            get;
        }

        /// <summary>
        /// Kind of PLCopen XML element this node produces; the child export helpers filter children
        /// by it, and CreateObject checks it on the parent of a property object.
        /// </summary>
        public abstract PLCopenXMLObjectType Type
        {
            get;
        }

        public abstract bool RequiresParentObject
        {
            get;
        }

        /// <summary>
        /// Writes this node's element; ExportChildren and ExportChildrenEx call it only for marked
        /// children of the requested type, after opening their container element.
        /// </summary>
        internal abstract void Export(XmlWriter writer, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter);

        #endregion

        protected static readonly Guid GUID_BUILDPROPERTY = new Guid("{24568A24-C491-472c-A21F-EE5D33859FAB}");

        /// <summary>
        /// Fetches the meta object stub for the guid once and derives the index and display name
        /// from the stub's object type, so later property reads need no further lookups.
        /// </summary>
        internal AbstractPLCopenXMLExportObject(IPLCopenXMLExportObject parent, int nProjectHandle, Guid objectGuid)
        {
            _parent = parent;
            _nProjectHandle = nProjectHandle;
            _objectGuid = objectGuid;
            _mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
            // IsAssignableFrom tests the stub's type object, not an instance, so the index is
            // taken only when the object's type implements IOrderedSubObjects. Example: an ordered
            // sub-object whose stub index is 3 gets Index 3; any other object gets -1.
            if (typeof(IOrderedSubObjects).IsAssignableFrom(_mos.ObjectType))
                _nIndex = _mos.Index;
            else
                _nIndex = -1;
            // Only the first factory is used when several are registered; a null or empty factory
            // list leaves the display name null.
            IObjectFactory[] factories = SystemInstances.ObjectMgr.ObjectFactoryManager.GetFactories(_mos.ObjectType);
            if (factories != null && factories.Length > 0)
                _stTypeDisplayName = factories[0].Name;
        }

        public IPLCopenXMLExportObject Parent
        {
            get
            {
                return _parent;
            }
        }

        public string TypeDisplayName
        {
            get
            {
                return _stTypeDisplayName;
            }
        }

        public string Name
        {
            get
            {
                return _mos.Name;
            }
        }

        public int Index
        {
            get
            {
                return _nIndex;
            }
        }

        /// <summary>
        /// Read from the stub, which was fetched with the constructor's handle.
        /// </summary>
        public int ProjectHandle
        {
            get
            {
                return _mos.ProjectHandle;
            }
        }

        public Guid ObjectGuid
        {
            get
            {
                return _mos.ObjectGuid;
            }
        }

        /// <summary>
        /// Set by callers to select nodes for export; nothing in this class sets it.
        /// </summary>
        public bool MarkedForExport
        {
            get
            {
                return _bMarkedForExport;
            }
            set
            {
                _bMarkedForExport = value;
            }
        }

        /// <summary>
        /// Maps a project object to its export node by testing the loaded object against the
        /// supported interfaces in a fixed order and returning the first match, or null when none
        /// matches. The order matters where an object implements several interfaces: a data type is
        /// checked first, device objects and explicit connectors both become configuration nodes,
        /// and an application object that is also hidden fails its check. A property object is
        /// wrapped only when the parent's Type is POU, an interface property only under an
        /// Interface parent; otherwise the chain goes on to the later checks.
        /// </summary>
        internal static AbstractPLCopenXMLExportObject CreateObject(IPLCopenXMLExportObject parent, int nProjectHandle, Guid objectGuid)
        {
            IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid);
            // Checked only in debug builds; in a release build a missing object fails at the first
            // mo.Object access.
            Debug.Assert(mo != null);

            // Data types are split into unions and ordinary data types by the UNION flag of their
            // compiled signature.
            if (mo.Object is IDUTObject)
            {
                IPreCompileContext ppxtContext;
                // The language model manager's signature for the guid is tried first.
                ISignature signature = SystemInstances.LanguageModelMgr.FindSignature(objectGuid, out ppxtContext);

                // With no signature from the language model manager, one is built from the
                // object's own language model text; if that also yields null, the object is
                // exported as an ordinary data type.
                if (signature == null)
                {
                    signature = CreateSignature(mo);
                }
                if (signature != null && signature.GetFlag(SignatureFlag.UNION))
                {
                    return new UnionPLCopenXMLExportObject(parent, nProjectHandle, objectGuid, (IDUTObject)mo.Object);
                }
                else
                {
                    return new DataTypePLCopenXMLExportObject(parent, nProjectHandle, objectGuid, (IDUTObject)mo.Object);
                }
            }
            else if (mo.Object is IPOUObject)
                return new POUPLCopenXMLExportObject(parent, nProjectHandle, objectGuid, (IPOUObject)mo.Object);
            else if (mo.Object is IActionObject)
                return new ActionPLCopenXMLExportObject(parent, nProjectHandle, objectGuid, (IActionObject)mo.Object);
            else if (mo.Object is ITransitionObject)
                return new TransitionPLCopenXMLExportObject(parent, nProjectHandle, objectGuid, (ITransitionObject)mo.Object);
            else if (mo.Object is IDeviceObject)
                return new ConfigurationPLCopenXMLExportObject(parent, nProjectHandle, objectGuid, (IDeviceObject)mo.Object);
            else if (mo.Object is IExplicitConnector)
                return new ConfigurationPLCopenXMLExportObject(parent, nProjectHandle, objectGuid, (IExplicitConnector)mo.Object);
            else if (mo.Object is IApplicationObject && !(mo.Object is IHiddenObject))
                return new ResourcePLCopenXMLExportObject(parent, nProjectHandle, objectGuid, (IApplicationObject)mo.Object);
            else if (mo.Object is IGVLObject)
                return new GlobalVarsPLCopenXMLExportObject(parent, nProjectHandle, objectGuid, (IGVLObject)mo.Object);
            else if (mo.Object is ITaskObject)
                return new TaskPLCopenXMLExportObject(parent, nProjectHandle, objectGuid, (ITaskObject)mo.Object);
            else if (mo.Object is IPOUMethodObject)
                return new POUMethodPLCopenXMLExportObject(parent, nProjectHandle, objectGuid, (IPOUMethodObject)mo.Object);
            else if (mo.Object is IInterfaceMethodObject)
                return new InterfaceMethodPLCopenXMLExportObject(parent, nProjectHandle, objectGuid, (IInterfaceMethodObject)mo.Object);
            else if (mo.Object is IPropertyObject && parent.Type == PLCopenXMLObjectType.POU)
                return new POUPropertyPLCopenXMLExportObject(parent, nProjectHandle, objectGuid, (IPropertyObject)mo.Object);
            else if (mo.Object is IInterfacePropertyObject && parent.Type == PLCopenXMLObjectType.Interface)
                return new InterfacePropertyPLCopenXMLExportObject(parent, nProjectHandle, objectGuid, (IInterfacePropertyObject)mo.Object);
            else if (mo.Object is IInterfaceObject)
                return new InterfacePLCopenXMLExportObject(parent, nProjectHandle, objectGuid, (IInterfaceObject)mo.Object);
            else if (mo.Object is ILibManObject)
                return new LibrariesPLCopenXMLExportObject(parent, nProjectHandle, objectGuid, (ILibManObject)mo.Object);
            else if (mo.Object is ICustomPLCopenXMLObject)
                return new CustomerSpecificPLCopenXMLExportObject(parent, nProjectHandle, objectGuid, (ICustomPLCopenXMLObject)mo.Object);
            else
                return null;
        }

        /// <summary>
        /// Builds nodes for every direct sub-object of the given object, with this node as parent,
        /// keeping the sub-object order and dropping those CreateObject returns null for. Returns
        /// null rather than an empty array when no sub-object is supported, which ExportChildren
        /// treats as having no children.
        /// </summary>
        protected IPLCopenXMLExportObject[] CreateChildObjects(int nProjectHandle, Guid objectGuid)
        {
            // Created on the first supported child, so that the result is null when there is none.
            LList<IPLCopenXMLExportObject> childObjects = null;

            IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);
            
            foreach (Guid subObjectGuid in mos.SubObjectGuids)
            {
                // The stub's own project handle is passed on, so children are looked up in the
                // project that the stub reports.
                IPLCopenXMLExportObject childObject = CreateObject(this, mos.ProjectHandle, subObjectGuid);
                if (childObject != null)
                {
                    if (childObjects == null)
                        childObjects = new LList<IPLCopenXMLExportObject>();
                    childObjects.Add(childObject);
                }
            }

            if (childObjects == null) return null;
            return childObjects.ToArray();
        }

        /// <summary>
        /// Looked up through the frame on every read, not cached in the node.
        /// </summary>
        internal Icon Icon
        {
            get
            {
                // An object type that no factory gives an icon for shows the generic icon (as the
                // import objects do), so the dialog's nodes always have an image.
                return SystemInstances.Engine.Frame.GetIconForObject(_mos, false) ?? PLCopenXML.Properties.Resources.UnknownObjectType;
            }
        }

        /// <summary>
        /// Builds a signature from the language model XML text that the object provides, as a
        /// fallback when the language model manager has none. Only the first child of the
        /// language-model root is examined: pou, method, action and data-type entries are parsed as
        /// an interface declaration, a global-interface entry as a global variable list named by
        /// its name attribute, and any other entry yields null. Objects that are not language model
        /// providers, a missing name or interface child, a parser without IParser3 support, and any
        /// exception also yield null.
        /// </summary>
        protected static ISignature CreateSignature(IMetaObject mo)
        {
            ISignature sig = null;
            if (mo.Object is ILanguageModelProvider)
            {
                string stLanguageModel = ((ILanguageModelProvider)mo.Object).GetLanguageModel();
                XmlDocument doc = new XmlDocument();
                // With no resolver, XmlDocument resolves no external entities or DTDs while
                // loading the text.
                doc.XmlResolver = null;
                try
                {
                    doc.LoadXml(stLanguageModel);
                    // The indexer returns null when the document has no language-model root
                    // element; the loop below then throws and the catch turns that into a null
                    // result.
                    XmlNode languageModel = doc["language-model"];
                    // Every case returns, so the loop ends on its first child node; a root with no
                    // children skips the loop and the method returns null.
                    foreach (XmlNode node in languageModel.ChildNodes)
                    {
                        switch (node.Name)
                        {
                            case "pou":
                            case "method":
                            case "action":
                            case "data-type":
                                {
                                    XmlAttribute nameAttr = node.Attributes["name"];
                                    XmlNode interfaceNode = node["interface"];
                                    if (nameAttr == null || interfaceNode == null)
                                        return null;
                                    string stInterface = interfaceNode.InnerText;
                                    string stName = nameAttr.InnerText;
                                    IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stInterface, true, false, true, false);
                                    IParser parser = SystemInstances.LanguageModelMgr.CreateParser(scanner);
                                    // A parser without IParser3 support leaves sig null, so the
                                    // method returns null.
                                    if (parser is IParser3)
                                        sig = ((IParser3)parser).ParseInterface();
                                    return sig;
                                }
                            // The name attribute matters only in this case, where it names the
                            // parsed global variable list; the scanner and parser are set up as in
                            // the case above.
                            case "global-interface":
                                {
                                    XmlAttribute nameAttr = node.Attributes["name"];
                                    XmlNode interfaceNode = node["interface"];
                                    if (nameAttr == null || interfaceNode == null)
                                        return null;
                                    string stInterface = interfaceNode.InnerText;
                                    string stName = nameAttr.InnerText;
                                    IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(stInterface, true, false, true, false);
                                    IParser parser = SystemInstances.LanguageModelMgr.CreateParser(scanner);
                                    if (parser is IParser3)
                                        sig = ((IParser3)parser).ParseGlobalVarlist(stName);
                                    return sig;
                                }
                            default:
                                return null;
                        }
                    }
                }
                catch
                {
                    // Any failure while loading or parsing ends in a null signature rather than an
                    // exception.
                    return null;
                }
            }
            return sig;
        }

        /// <summary>
        /// Collects the add-data of every registered provider for an object of the given kind and
        /// writes it under the shared addData element. The addData start tag is opened
        /// unconditionally, even when no provider returns anything, so the caller must close it
        /// once when bAddDataWritten comes back true.
        /// </summary>
        protected static void ExportCustomerAddData(XmlWriter writer, ref bool bAddDataWritten, IObject obj, PLCopenXMLObjectType objectType, IPLCopenXMLExportReporter reporter)
        {
            if (!bAddDataWritten)
            {
                writer.WriteStartElement("addData");
                bAddDataWritten = true;
            }

            LList<IData> addData = new LList<IData>();
            IData[] dataTmp;

            // obj is cast directly to the interface that matches objectType, so passing an object
            // of another kind throws InvalidCastException; kinds with no case here contribute
            // nothing.
            foreach (IPLCopenXMLAddDataProvider adp in PLCopenXMLExportService.AddDataProviders)
            {
                dataTmp = null;
                switch (objectType)
                {
                    case PLCopenXMLObjectType.Accessor:
                        dataTmp = adp.GetAddDataAccessor((IPropertyAccessorObject)obj, reporter);
                        break;
                    case PLCopenXMLObjectType.Action:
                        dataTmp = adp.GetAddDataAction((IActionObject)obj, reporter);
                        break;
                    case PLCopenXMLObjectType.Configuration:
                        dataTmp = adp.GetAddDataConfiguration((IDeviceObject)obj, reporter);
                        break;
                    case PLCopenXMLObjectType.DataType:
                        dataTmp = adp.GetAddDataDataType((IDUTObject)obj, reporter);
                        break;
                    case PLCopenXMLObjectType.Interface:
                        dataTmp = adp.GetAddDataInterface((IInterfaceObject)obj, reporter);
                        break;
                    case PLCopenXMLObjectType.Library:
                        dataTmp = adp.GetAddDataLibraries((ILibManObject)obj, reporter);
                        break;
                    case PLCopenXMLObjectType.Method:
                        // The method and property kinds cover both POU and interface members, so
                        // the runtime type picks the provider call; an object of neither interface
                        // contributes nothing.
                        if (obj is IPOUMethodObject)
                            dataTmp = adp.GetAddDataPOUMethod((IPOUMethodObject)obj, reporter);
                        else if (obj is IInterfaceMethodObject)
                            dataTmp = adp.GetAddDataInterfaceMethod((IInterfaceMethodObject)obj, reporter);
                        break;
                    case PLCopenXMLObjectType.POU:
                        dataTmp = adp.GetAddDataPOU((IPOUObject)obj, reporter);
                        break;
                    case PLCopenXMLObjectType.Property:
                        if (obj is IPropertyObject)
                            dataTmp = adp.GetAddDataProperty((IPropertyObject)obj, reporter);
                        else if (obj is IInterfacePropertyObject)
                            dataTmp = adp.GetAddDataInterfaceProperty((IInterfacePropertyObject)obj, reporter);
                        break;
                    case PLCopenXMLObjectType.Resource:
                        dataTmp = adp.GetAddDataResource((IApplicationObject)obj, reporter);
                        break;
                    case PLCopenXMLObjectType.Task:
                        dataTmp = adp.GetAddDataTask((ITaskObject)obj, reporter);
                        break;
                    case PLCopenXMLObjectType.Transition:
                        dataTmp = adp.GetAddDataTransition((ITransitionObject)obj, reporter);
                        break;
                    case PLCopenXMLObjectType.Union:
                        dataTmp = adp.GetAddDataUnion((IDUTObject)obj, reporter);
                        break;
                }

                // Null results are skipped; all non-null results are concatenated in provider
                // order.
                if (dataTmp != null)
                    addData.AddRange(dataTmp);
            }

            AbstractPLCopenXMLExportObject.WriteDataElements(writer, addData.ToArray(), ref bAddDataWritten);
        }
        /// <summary>
        /// Writes one data element per entry under addData, opening addData first if the flag says
        /// it is not yet open; closing addData is left to the caller. A null or empty array writes
        /// nothing and leaves the flag unchanged, so callers that pass a fresh false flag close
        /// addData only when something opened it.
        /// </summary>
        internal static void WriteDataElements(XmlWriter writer, IData[] addData, ref bool bAddDataWritten)
        {
            if (addData == null || addData.Length == 0)
                return;

            if (!bAddDataWritten)
            {
                writer.WriteStartElement("addData");
                bAddDataWritten = true;
            }

            foreach (IData data in addData)
            {
                // Entries without content are dropped, but addData is already open by then, so an
                // array whose entries all lack content still produces an empty addData element.
                if (data.Content == null)
                    continue;
                writer.WriteStartElement("data");
                writer.WriteAttributeString("name", data.Name);
                // Preserve and Implementation map to their own attribute values; every other
                // HandleUnknown value is written as discard.
                if (data.HandleUnknown == HandleUnknown.Preserve)
                    writer.WriteAttributeString("handleUnknown", "preserve");
                else if (data.HandleUnknown == HandleUnknown.Implementation)
                    writer.WriteAttributeString("handleUnknown", "implementation");
                else
                    writer.WriteAttributeString("handleUnknown", "discard");
                // The content writes its own XML inside the data element.
                data.Content.WriteTo(writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes a user data type from its compiled signature as an enumeration, a structure or a
        /// type alias, optionally wrapped in an element named stElementName. Two results go back
        /// through out parameters because the caller writes them in its own context: the alias's
        /// initial value and a list of value name and comment pairs for enum value documentation.
        /// Both stay null unless the alias or enum branch sets them.
        /// </summary>
        protected static void ExportPPXDataType(XmlWriter writer, string stElementName, int nProjectHandle, Guid objectGuid, ISignature signature, IPLCopenXMLExportReporter reporter, out IExpression initialValue, out IList<KeyValuePair<string,string>> enumValueDocumentation)
        {
            initialValue = null;
            enumValueDocumentation = null;

            if (stElementName != null)
                writer.WriteStartElement(stElementName);

            // An enum with no values reports a warning and writes only the optional wrapper
            // element, leaving enumValueDocumentation null.
            if (signature.POUType == Operator.ENUM)
            {
                if (signature.All == null || signature.All.Length == 0)
                {
                    reporter.ReportWarning(nProjectHandle, objectGuid, PLCopenXML.Properties.Resources.ExportError_EmptyEnum);
                    if (stElementName != null)
                        writer.WriteEndElement();
                    return;
                }

                // Filled for every enum value that has a non-empty comment; an enum without
                // comments returns an empty list, not null.
                enumValueDocumentation = new LList<KeyValuePair<string, string>>();

                // Taken from the first value whose type is IEnumType2 with a compiled base type;
                // later values do not change it.
                ICompiledType baseType = null;

                writer.WriteStartElement("enum");
                writer.WriteStartElement("values");
                // Example: values Red with initial value 1 and Green without one give a value
                // element with name Red and value 1, then one with name Green and no value
                // attribute.
                foreach (IVariable var in signature.All)
                {
                    writer.WriteStartElement("value");
                    writer.WriteAttributeString("name", var.OrgName);
                    if (var.Initial != null)
                        writer.WriteAttributeString("value", var.Initial.ToString());
                    writer.WriteEndElement();

                    if (baseType == null && var.Type is IEnumType2)
                        baseType = ((IEnumType2)var.Type).BaseType as ICompiledType;

                    // export enum value documentation
                    if (!string.IsNullOrEmpty(var.Comment))
                        enumValueDocumentation.Add(new KeyValuePair<string,string>(var.OrgName, var.Comment));
                }
                // Closes the values element; the base type element follows it inside enum.
                writer.WriteEndElement();

                // export enum basetype
                if (baseType != null && baseType.Class != TypeClass.INT)
                    ExportPPXDataType(writer, "baseType", baseType, nProjectHandle, objectGuid, reporter);

                // Closes the enum element; the optional wrapper is closed at the end of the
                // method.
                writer.WriteEndElement();
            }
            else if (signature.POUType == Operator.STRUCT || signature.GetFlag(SignatureFlag.Type))
            {
                // A single member with an empty name is taken as a type alias (a type signature flagged Type), not as a struct.
                // Example: an alias of an INT array with an initial value writes only the array
                // type here and hands the initial value back to the caller.
                if (signature.All != null && signature.All.Length == 1 && string.IsNullOrEmpty(signature.All[0].Name))
                {
                    // The alias writes its target type directly into the wrapper element, with no
                    // struct element around it.
                    ExportPPXDataType(writer, null, signature.All[0].Type, nProjectHandle, objectGuid, reporter);
                    // store value to return it, it is exported in caller context
                    initialValue = signature.All[0].Initial;
                }
                else
                {
                    // Each member gets a variable element with name, optional address, type,
                    // optional initial value, an addData element for attributes and provider data,
                    // and documentation from its comment.
                    writer.WriteStartElement("struct");
                    foreach (IVariable var in signature.All)
                    {
                        writer.WriteStartElement("variable");
                        writer.WriteAttributeString("name", var.OrgName);
                        if (var.Address != null)
                            writer.WriteAttributeString("address", var.Address.ToString());
                        ExportPPXDataType(writer, "type", var.Type, nProjectHandle, objectGuid, reporter);
                        if (var.Initial != null)
                            ExportPPXValue(writer, "initialValue", var.Initial);

                        // The flag is fresh per member, so each variable gets its own addData
                        // element, closed below only if attributes or provider data opened it.
                        bool bAddDataWritten = false;
                        ExportAttributes(writer, var, ref bAddDataWritten);

                        LList<IData> addData = new LList<IData>();
                        foreach (IPLCopenXMLAddDataProvider adp in PLCopenXMLExportService.AddDataProviders)
                        {
                            IData[] variableData = adp.GetAddDataVariable(nProjectHandle, objectGuid, var, reporter);
                            if (variableData != null)
                                addData.AddRange(variableData);
                        }
                        AbstractPLCopenXMLExportObject.WriteDataElements(writer, addData.ToArray(), ref bAddDataWritten);
                        if (bAddDataWritten)
                            writer.WriteEndElement();

                        if (!string.IsNullOrEmpty(var.Comment))
                            ExportDocumentation(writer, var.Comment);

                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
            }

            // A signature that is neither enum, struct nor flagged Type writes only the wrapper
            // element, empty.
            if (stElementName != null)
                writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a compiled type, optionally wrapped in stElementName: elementary types become
        /// empty elements named after the type, strings carry an optional length, arrays, subranges
        /// and pointers nest their base type, and every other type becomes a derived element named
        /// by the type's text with provider add-data. Example: ARRAY[1..10] OF INT becomes an array
        /// element holding a dimension with lower 1 and upper 10, then baseType holding an empty
        /// INT element.
        /// </summary>
        protected static void ExportPPXDataType(XmlWriter writer, string stElementName, IType type, int nProjectHandle, Guid objectGuid, IPLCopenXMLExportReporter reporter)
        {
            if (stElementName != null)
                writer.WriteStartElement(stElementName);

            switch (type.Class)
            {
                case TypeClass.BOOL:
                    writer.WriteElementString("BOOL", string.Empty);
                    break;
                case TypeClass.BYTE:
                    writer.WriteElementString("BYTE", string.Empty);
                    break;
                case TypeClass.WORD:
                    writer.WriteElementString("WORD", string.Empty);
                    break;
                case TypeClass.DWORD:
                    writer.WriteElementString("DWORD", string.Empty);
                    break;
                case TypeClass.LWORD:
                    writer.WriteElementString("LWORD", string.Empty);
                    break;
                case TypeClass.SINT:
                    writer.WriteElementString("SINT", string.Empty);
                    break;
                case TypeClass.INT:
                    writer.WriteElementString("INT", string.Empty);
                    break;
                case TypeClass.DINT:
                    writer.WriteElementString("DINT", string.Empty);
                    break;
                case TypeClass.LINT:
                    writer.WriteElementString("LINT", string.Empty);
                    break;
                case TypeClass.USINT:
                    writer.WriteElementString("USINT", string.Empty);
                    break;
                case TypeClass.UINT:
                    writer.WriteElementString("UINT", string.Empty);
                    break;
                case TypeClass.UDINT:
                    writer.WriteElementString("UDINT", string.Empty);
                    break;
                case TypeClass.ULINT:
                    writer.WriteElementString("ULINT", string.Empty);
                    break;
                case TypeClass.REAL:
                    writer.WriteElementString("REAL", string.Empty);
                    break;
                case TypeClass.LREAL:
                    writer.WriteElementString("LREAL", string.Empty);
                    break;
                case TypeClass.TIME:
                    writer.WriteElementString("TIME", string.Empty);
                    break;
                case TypeClass.DATE:
                    writer.WriteElementString("DATE", string.Empty);
                    break;
                case TypeClass.DT:
                    writer.WriteElementString("DT", string.Empty);
                    break;
                case TypeClass.TOD:
                    writer.WriteElementString("TOD", string.Empty);
                    break;
                // The length attribute is the text of the length expression and is left out when
                // the type has none.
                case TypeClass.STRING:
                    writer.WriteStartElement("string");
                    if (((IStringType)type).LengthExpression != null)
                        writer.WriteAttributeString("length", ((IStringType)type).LengthExpression.ToString());
                    writer.WriteEndElement();
                    break;
                case TypeClass.WSTRING:
                    writer.WriteStartElement("wstring");
                    if (((IWStringType)type).LengthExpression != null)
                        writer.WriteAttributeString("length", ((IWStringType)type).LengthExpression.ToString());
                    writer.WriteEndElement();
                    break;
                // One dimension element per array dimension in the order the type lists them,
                // followed by the element type under baseType.
                case TypeClass.ARRAY:
                    writer.WriteStartElement("array");
                    foreach (IArrayDimension dimension in ((IArrayType)type).Dimensions)
                    {
                        writer.WriteStartElement("dimension");
                        writer.WriteAttributeString("lower", dimension.LowerBorder.ToString());
                        writer.WriteAttributeString("upper", dimension.UpperBorder.ToString());
                        writer.WriteEndElement();
                    }
                    ExportPPXDataType(writer, "baseType", ((IArrayType)type).Base, nProjectHandle, objectGuid, reporter);
                    writer.WriteEndElement();
                    break;
                // Subranges are always written as subrangeSigned; the base type is the subrange's
                // own base type name when ISubrangeType2 supplies one, else DINT. Example: a
                // subrange 0..100 with no known base type gives a range with lower 0 and upper 100
                // and a baseType holding DINT.
                case TypeClass.SUBRANGE:
                    writer.WriteStartElement("subrangeSigned");
                    writer.WriteStartElement("range");
                    writer.WriteAttributeString("lower", ((ISubrangeType)type).LowerBorder.ToString());
                    writer.WriteAttributeString("upper", ((ISubrangeType)type).UpperBorder.ToString());
                    writer.WriteEndElement();
                    writer.WriteStartElement("baseType");
                    if (type is ISubrangeType2 && ((ISubrangeType2)type).BaseType != null)
                        writer.WriteElementString(((ISubrangeType2)type).BaseType.ToString(), string.Empty);
                    else
                        writer.WriteElementString("DINT", string.Empty);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    break;
                // Pointers recurse into their target type under baseType, so a pointer to a
                // pointer nests two pointer elements.
                case TypeClass.POINTER:
                    writer.WriteStartElement("pointer");
                    ExportPPXDataType(writer, "baseType", ((IPointerType)type).Base, nProjectHandle, objectGuid, reporter);
                    writer.WriteEndElement();
                    break;
                // References have no element of their own here and become a derived element whose
                // name is the type's text behind a REFERENCE TO prefix.
                case TypeClass.REFERENCE:
                    writer.WriteStartElement("derived");
                    writer.WriteAttributeString("name", "REFERENCE TO " + type.ToString());

                    // Providers may attach add-data to the derived element; the fresh flag below
                    // makes sure that addData is closed inside derived.
                    LList<IData> dataList = new LList<IData>();
                    foreach (IPLCopenXMLAddDataProvider adp in PLCopenXMLExportService.AddDataProviders)
                    {
                        IData[] arrData = adp.GetAddDataDerived(nProjectHandle, objectGuid, type, reporter);
                        if (arrData != null)
                            dataList.AddRange(arrData);
                    }
                    bool bAddDataWritten = false;
                    AbstractPLCopenXMLExportObject.WriteDataElements(writer, dataList.ToArray(), ref bAddDataWritten);
                    if (bAddDataWritten)
                        writer.WriteEndElement();
                    writer.WriteEndElement();
                    break;
                // Every other type class is written as derived with the type's text as name, plus
                // any provider add-data closed inside derived.
                default:
                    writer.WriteStartElement("derived");
                    writer.WriteAttributeString("name", type.ToString());
                    LList<IData> derivedDataList = new LList<IData>();
                    foreach (IPLCopenXMLAddDataProvider adp in PLCopenXMLExportService.AddDataProviders)
                    {
                        IData[] arrData = adp.GetAddDataDerived(nProjectHandle, objectGuid, type, reporter);
                        if (arrData != null)
                            derivedDataList.AddRange(arrData);
                    }

                    bool bDerivedAddDataWritten = false;
                    AbstractPLCopenXMLExportObject.WriteDataElements(writer, derivedDataList.ToArray(), ref bDerivedAddDataWritten);
                    if (bDerivedAddDataWritten)
                        writer.WriteEndElement();

                    writer.WriteEndElement();
                    break;
            }

            if (stElementName != null)
                writer.WriteEndElement();
        }

        /// <summary>
        /// Writes an initial value: array initializers become arrayValue, structure initializers
        /// become structValue, and any other expression becomes simpleValue holding its text.
        /// Nested values recurse without a wrapper name because the value element is written here.
        /// Example: an array initializer with a repeated entry of Number 3 and Value 0 followed by
        /// 5 gives arrayValue with a value carrying repetitionValue 3 around simpleValue 0, then a
        /// value around simpleValue 5.
        /// </summary>
        protected static void ExportPPXValue(XmlWriter xmlWriter, string stElementName, IExpression expression)
        {
            if (stElementName != null)
                xmlWriter.WriteStartElement(stElementName);

            if (expression is IArrayInitialization)
            {
                xmlWriter.WriteStartElement("arrayValue");
                foreach (IExpression expressionTmp in ((IArrayInitialization)expression).InitValues)
                {
                    if (expressionTmp is IMultipleIndexInitialization)
                    {
                        xmlWriter.WriteStartElement("value");
                        xmlWriter.WriteAttributeString("repetitionValue", ((IMultipleIndexInitialization)expressionTmp).Number.ToString());
                        ExportPPXValue(xmlWriter, null, ((IMultipleIndexInitialization)expressionTmp).Value);
                        xmlWriter.WriteEndElement();
                    }
                    else
                    {
                        ExportPPXValue(xmlWriter, "value", expressionTmp);
                    }
                }
                xmlWriter.WriteEndElement();
            }
            else if (expression is IStructureInitialization)
            {
                xmlWriter.WriteStartElement("structValue");
                foreach (IAssignmentExpression varInit in ((IStructureInitialization)expression).CompoInits)
                {
                    xmlWriter.WriteStartElement("value");
                    // The member attribute is the text of the assignment's left side; its right
                    // side recurses as the value's content.
                    xmlWriter.WriteAttributeString("member", varInit.LValue.ToString());
                    ExportPPXValue(xmlWriter, null, varInit.RValue);
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
            }
            else
            {
                xmlWriter.WriteStartElement("simpleValue");
                xmlWriter.WriteAttributeString("value", expression.ToString());
                xmlWriter.WriteEndElement();
            }

            if (stElementName != null)
                xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Wraps the text in documentation and xhtml elements with the XHTML namespace; WriteString
        /// escapes markup characters, so the text is stored as plain text.
        /// </summary>
        protected static void ExportDocumentation(XmlWriter xmlWriter, string stDocumentation)
        {
            xmlWriter.WriteStartElement("documentation");
            xmlWriter.WriteStartElement("xhtml");
            xmlWriter.WriteAttributeString("xmlns", "http://www.w3.org/1999/xhtml");
            xmlWriter.WriteString(stDocumentation);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes the interface element: signature variables are filtered, grouped by scope and
        /// qualifiers into var lists, and written after an optional returnType. Then come
        /// inheritance and access modifier data, signature attributes and provider add-data under
        /// one addData element, and last the signature comment as documentation.
        /// </summary>
        protected static void ExportInterface(XmlWriter writer, int nProjectHandle, Guid objectGuid, IVarDeclObject varDeclObject, ISignature signature, string stName, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter)
        {
            VarListAttributes va;
            LList<IVariable> lList;

            // Groups variables by VarListAttributes value equality, so all variables with the same
            // scope, constant, retain and persistent settings share one list. Example: two inputs
            // and one constant local give an inputVars list with two variables and a constant
            // localVars list with one.
            LDictionary<VarListAttributes, LList<IVariable>> dictVarLists = new LDictionary<VarListAttributes, LList<IVariable>>();
            IType returnType = null;

            foreach (IVariable variable in signature.All)
            {
                // do not export compiler-generated variables
                if (variable.OrgName.Contains("__"))
                    continue;
                // For functions and methods, an output variable whose name equals stName (ignoring
                // case) is the return value: its type becomes returnType and it is not listed; any
                // other variable with that name is skipped as well.
                if (signature.POUType == Operator.FUNCTION || signature.POUType == Operator.METHOD)
                {
                    if (variable.GetFlag(VarFlag.OUTPUT) && string.Equals(variable.Name, stName, StringComparison.OrdinalIgnoreCase))
                    {
                        returnType = variable.Type;
                        continue;
                    }
                    if (string.Equals(variable.Name, stName, StringComparison.OrdinalIgnoreCase))
                        continue;
                }
                if (variable.HasAttribute("property") || variable.HasAttribute("sfc-variable"))
                    continue; // skip compiler generated variables

                va = new VarListAttributes(variable);
                dictVarLists.TryGetValue(va, out lList);
                if (lList == null)
                {
                    lList = new LList<IVariable>();
                    dictVarLists[va] = lList;
                }
                lList.Add(variable);
            }
                
            writer.WriteStartElement("interface");

            // export return type
            if (returnType != null)
                ExportPPXDataType(writer, "returnType", returnType, nProjectHandle, objectGuid, reporter);

            // Each group becomes one var list element with no name or documentation, written in
            // the dictionary's enumeration order.
            foreach (KeyValuePair<VarListAttributes, LList<IVariable>> kvp in dictVarLists)
                ExportVarList(writer, kvp.Key, null, kvp.Value, null, nProjectHandle, objectGuid, settings, reporter);

            // One addData element is shared by inheritance, access modifiers, attributes and
            // provider data; whichever writes first opens it, and it is closed once below.
            bool bAddDataWritten = false;
            // Inheritance data is written when the signature supports ISignature2 and has a base
            // expression or at least one implemented interface; Extends comes before the
            // Implements entries.
            if (signature is ISignature2 && (((ISignature2)signature).BaseExpression != null || (((ISignature2)signature).InterfaceExpressions != null && 
                ((ISignature2)signature).InterfaceExpressions.Length > 0)))
            {
                bAddDataWritten = true;
                writer.WriteStartElement("addData");
                writer.WriteStartElement("data");
                writer.WriteAttributeString("name", "http://www.3s-software.com/plcopenxml/pouinheritance");
                writer.WriteAttributeString("handleUnknown", "implementation");
                writer.WriteStartElement("Inheritance");
                if (((ISignature2)signature).BaseExpression != null)
                    writer.WriteElementString("Extends", ((ISignature2)signature).BaseExpression.ToString());
                if (((ISignature2)signature).InterfaceExpressions != null)
                {
                    foreach (IExpression iface in ((ISignature2)signature).InterfaceExpressions)
                        writer.WriteElementString("Implements", iface.ToString());
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            // Only the modifiers that are set become attributes with the value true; a signature
            // with none of the four flags writes no access modifier data.
            if (signature.GetFlag(SignatureFlag.FINAL) || signature.GetFlag(SignatureFlag.INTERNAL) || signature.GetFlag(SignatureFlag.PROTECTED) || signature.GetFlag(SignatureFlag.PRIVATE))
            {
                if (!bAddDataWritten)
                {
                    writer.WriteStartElement("addData");
                    bAddDataWritten = true;
                }
                writer.WriteStartElement("data");
                writer.WriteAttributeString("name", "http://www.3s-software.com/plcopenxml/accessmodifiers");
                writer.WriteAttributeString("handleUnknown", "implementation");
                writer.WriteStartElement("AccessModifiers");
                if (signature.GetFlag(SignatureFlag.FINAL))
                    writer.WriteAttributeString("Final", "true");
                if (signature.GetFlag(SignatureFlag.INTERNAL))
                    writer.WriteAttributeString("Internal", "true");
                if (signature.GetFlag(SignatureFlag.PROTECTED))
                    writer.WriteAttributeString("Protected", "true");
                if (signature.GetFlag(SignatureFlag.PRIVATE))
                    writer.WriteAttributeString("Private", "true");
                writer.WriteEndElement();
                writer.WriteEndElement();
            }


            // Compiler-internal attributes are removed before writing, so this call may add
            // nothing.
            ExportAttributes(writer, signature, ref bAddDataWritten);


            LList<IData> addData = new LList<IData>();
            foreach (IPLCopenXMLAddDataProvider adp in PLCopenXMLExportService.AddDataProviders)
            {
                IData[] arrData = adp.GetAddDataInterface(nProjectHandle, objectGuid, varDeclObject, reporter);
                if (arrData != null)
                    addData.AddRange(arrData);
            }
            AbstractPLCopenXMLExportObject.WriteDataElements(writer, addData.ToArray(), ref bAddDataWritten);
            if (bAddDataWritten)
                writer.WriteEndElement();

            // Documentation comes last and is left out for signatures whose original name starts
            // with __get or __set.
            if (signature is ISignature3 && 
                !string.IsNullOrEmpty(((ISignature3)signature).Comment) &&
                !signature.OrgName.StartsWith("__get") &&
                !signature.OrgName.StartsWith("__set"))
            {
                ExportDocumentation(writer, ((ISignature3)signature).Comment);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Shorthand for a var list without signature, build property or declaration object, so
        /// only variable-level and provider data are written.
        /// </summary>
        protected static void ExportVarList(XmlWriter writer, VarListAttributes attrs, string stVarListName, IList<IVariable> varList, string stDocumentation, int nProjectHandle, Guid objGuid, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter)
        {
            ExportVarList(writer, attrs, stVarListName, varList, stDocumentation, nProjectHandle, objGuid, null, null, null, settings, reporter);
        }

        /// <summary>
        /// Writes one var list element named after the scope, with optional name and constant,
        /// retain and persistent attributes, one variable element per entry, then list-level
        /// addData and documentation. List-level addData gathers, in this order, signature
        /// attributes, build properties, the plain-text declaration when the settings ask for it,
        /// and provider data.
        /// </summary>
        protected static void ExportVarList(XmlWriter writer, VarListAttributes attrs, string stVarListName, IList<IVariable> varList, string stDocumentation, int nProjectHandle, 
            Guid objectGuid, ISignature signature, IBuildProperty buildProperty, IVarDeclObject varDeclObject, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter)
        {
            // The scope string is the element name, for example inputVars or globalVars as chosen
            // by VarListAttributes.
            writer.WriteStartElement(attrs.Scope);
            if (!string.IsNullOrEmpty(stVarListName))
                writer.WriteAttributeString("name", stVarListName);
            if (attrs.Constant)
                writer.WriteAttributeString("constant", "true");
            if (attrs.Retain)
                writer.WriteAttributeString("retain", "true");
            if (attrs.Persistent)
                writer.WriteAttributeString("persistent", "true");

            foreach (IVariable var in varList)
            {
                writer.WriteStartElement("variable");
                writer.WriteAttributeString("name", var.OrgName);
                if (var.Address != null)
                    writer.WriteAttributeString("address", var.Address.ToString());
                ExportPPXDataType(writer, "type", var.Type, nProjectHandle, objectGuid, reporter);
                if (var.Initial != null)
                    ExportPPXValue(writer, "initialValue", var.Initial);

                bool bAddDataWritten = false;
                // Input assignments come before attributes inside the variable's addData element.
                ExportInputAssignments(writer, var, ref bAddDataWritten);
                ExportAttributes(writer, var, ref bAddDataWritten);

                LList<IData> addData = new LList<IData>();
                foreach (IPLCopenXMLAddDataProvider adp in PLCopenXMLExportService.AddDataProviders)
                {
                    IData[] arrData = adp.GetAddDataVariable(nProjectHandle, objectGuid, var, reporter);
                    if (arrData != null)
                        addData.AddRange(arrData);
                }
                AbstractPLCopenXMLExportObject.WriteDataElements(writer, addData.ToArray(), ref bAddDataWritten);
                if (bAddDataWritten)
                    writer.WriteEndElement();

                if (!string.IsNullOrEmpty(var.Comment))
                    ExportDocumentation(writer, var.Comment);

                writer.WriteEndElement();
            }

            bool bListAddDataWritten = false;
            if (signature != null)
                ExportAttributes(writer, signature, ref bListAddDataWritten);
            if (buildProperty != null)
                ExportBuildProperty(writer, buildProperty, ref bListAddDataWritten);
            // settings is read only when a declaration object is passed.
            if (varDeclObject != null && settings.ExportDeclarationsAsPlainText)
                ExportInterfaceAsPlainText(writer, varDeclObject, ref bListAddDataWritten);

            // Loads the object each time a var list is written, to choose between the provider
            // call for global variable lists and the one for other var lists.
            bool bIsObjectGlobalVarList = false;
            IMetaObject metaObjectTmp = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid);
            if (metaObjectTmp.Object is IGVLObject)
                bIsObjectGlobalVarList = true;

            LList<IData> listAddData = new LList<IData>();
            IData[] arrListData;
            foreach (IPLCopenXMLAddDataProvider adp in PLCopenXMLExportService.AddDataProviders)
            {
                if (bIsObjectGlobalVarList)
                    arrListData = adp.GetAddDataGlobalVars((IGVLObject)metaObjectTmp.Object, reporter);
                else
                {
                    // Providers get an array copy of the list, made anew for each provider.
                    IVariable[] arrVariables = new IVariable[varList.Count];
                    varList.CopyTo(arrVariables, 0);
                    arrListData = adp.GetAddDataVarList(attrs.Scope, nProjectHandle, objectGuid, arrVariables, reporter);
                }
                if (arrListData != null)
                    listAddData.AddRange(arrListData);
            }
            AbstractPLCopenXMLExportObject.WriteDataElements(writer, listAddData.ToArray(), ref bListAddDataWritten);
            if (bListAddDataWritten)
                writer.WriteEndElement();

            if (!string.IsNullOrEmpty(stDocumentation))
                ExportDocumentation(writer, stDocumentation);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes variable elements without an enclosing var list, with the same per-variable
        /// content as ExportVarList except input assignments.
        /// </summary>
        protected static void ExportVariables(XmlWriter writer, int nProjectHandle, Guid objectGuid, IList<IVariable> varList, IPLCopenXMLExportReporter reporter)
        {
            foreach (IVariable var in varList)
            {
                writer.WriteStartElement("variable");
                writer.WriteAttributeString("name", var.OrgName);
                if (var.Address != null)
                    writer.WriteAttributeString("address", var.Address.ToString());
                ExportPPXDataType(writer, "type", var.Type, nProjectHandle, objectGuid, reporter);
                if (var.Initial != null)
                    ExportPPXValue(writer, "initialValue", var.Initial);

                bool bAddDataWritten = false;
                ExportAttributes(writer, var, ref bAddDataWritten);

                LList<IData> addData = new LList<IData>();
                foreach (IPLCopenXMLAddDataProvider adp in PLCopenXMLExportService.AddDataProviders)
                {
                    IData[] arrData = adp.GetAddDataVariable(nProjectHandle, objectGuid, var, reporter);
                    if (arrData != null)
                        addData.AddRange(arrData);
                }
                AbstractPLCopenXMLExportObject.WriteDataElements(writer, addData.ToArray(), ref bAddDataWritten);
                if (bAddDataWritten)
                    writer.WriteEndElement();

                if (!string.IsNullOrEmpty(var.Comment))
                    ExportDocumentation(writer, var.Comment);

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes every marked child of the given type inside one container element named
        /// stElementName, in Children order; the container is opened on the first qualifying child,
        /// so nothing is written when no child qualifies.
        /// </summary>
        protected void ExportChildren(XmlWriter writer, string stElementName, PLCopenXMLObjectType type, IPLCopenXMLExportSettings settings, IPLCopenXMLExportReporter reporter)
        {
            bool bAnyChildrenWritten = false;
            if (Children != null)
            {
                foreach (IPLCopenXMLExportObject childTmp in Children)
                {
                    // The cast requires each child to derive from this class, as the nodes built
                    // by CreateObject do.
                    AbstractPLCopenXMLExportObject child = (AbstractPLCopenXMLExportObject)childTmp;
                    if (child.Type == type && child.MarkedForExport)
                    {
                        if (!bAnyChildrenWritten)
                        {
                            writer.WriteStartElement(stElementName);
                            bAnyChildrenWritten = true;
                        }
                        child.Export(writer, settings, reporter);
                    }
                }
            }

            if (bAnyChildrenWritten)
                writer.WriteEndElement();
        }

        /// <summary>
        /// Writes each marked child of the given type into its own data element named stPPXDataName
        /// under the shared addData element, opening addData if needed; the caller closes addData
        /// once through the flag.
        /// </summary>
        protected void ExportChildrenEx(XmlWriter writer, string stPPXDataName, PLCopenXMLObjectType type, IPLCopenXMLExportSettings settings,  IPLCopenXMLExportReporter reporter, ref bool bPPXAddDataWritten)
        {
            if (Children != null)
            {
                foreach (IPLCopenXMLExportObject childTmp in Children)
                {
                    AbstractPLCopenXMLExportObject child = (AbstractPLCopenXMLExportObject)childTmp;
                    if (child.Type == type && child.MarkedForExport)
                    {
                        if (!bPPXAddDataWritten)
                        {
                            writer.WriteStartElement("addData");
                            bPPXAddDataWritten = true;
                        }
                        writer.WriteStartElement("data");
                        writer.WriteAttributeString("name", stPPXDataName);
                        writer.WriteAttributeString("handleUnknown", "implementation");
                        child.Export(writer, settings, reporter);
                        writer.WriteEndElement();
                    }
                }
            }
        }

        /// <summary>
        /// Writes the body element for an implementation: ST text, network objects chosen by view
        /// mode, CFC or SFC, while unsupported cases get an empty ST body and an
        /// unsupported-language warning. Provider add-data for the body follows the language
        /// element inside body.
        /// </summary>
        protected static void ExportBody(XmlWriter writer, int nProjectHandle, Guid objectGuid, IImplementationObject implObj, IPLCopenXMLExportReporter reporter)
        {
            writer.WriteStartElement("body");

            if (implObj is ISTImplementationObject)
                ExportSTBody(writer, (ISTImplementationObject)implObj);
            else if (implObj is INWLImplementationObject)
            {
                // The view mode comparison is exact and case-sensitive: only Fbd and Ld are
                // exported, and any other mode gets the empty ST body and a warning.
                if (((INWLImplementationObject)implObj).DefaultViewMode == "Fbd")
                    ExportFBDBody(writer, (INWLImplementationObject)implObj, reporter);
                else if (((INWLImplementationObject)implObj).DefaultViewMode == "Ld")
                    ExportLDBody(writer, (INWLImplementationObject)implObj, reporter);
                else
                {
                    ExportEmptySTBody(writer);
                    reporter.ReportWarning(nProjectHandle, objectGuid, PLCopenXML.Properties.Resources.ExportWarning_ImplementationLanguageNotSupported);
                }
            }
            else if (implObj is ICFCImplementationObject)
            {
                // CFC objects that support pages are not exported; they get the empty ST body and
                // a warning instead.
                if (implObj is ICFCSupportsPages)
                {
                    ExportEmptySTBody(writer);
                    reporter.ReportWarning(nProjectHandle, objectGuid, PLCopenXML.Properties.Resources.ExportWarning_ImplementationLanguageNotSupported);
                }
                else
                    ExportCFCBody(writer, (ICFCImplementationObject)implObj, reporter);
            }
            else if (implObj is ISFCImplementationObject)
                ExportSFCBody(writer, (ISFCImplementationObject)implObj, reporter);
            else
            {
                ExportEmptySTBody(writer);
                reporter.ReportWarning(nProjectHandle, objectGuid, PLCopenXML.Properties.Resources.ExportWarning_ImplementationLanguageNotSupported);
            }

            // A fresh flag keeps the body's addData inside the body element.
            LList<IData> addData = new LList<IData>();
            foreach (IPLCopenXMLAddDataProvider adp in PLCopenXMLExportService.AddDataProviders)
            {
                IData[] arrData = adp.GetAddDataBody(nProjectHandle, objectGuid, implObj, reporter);
                if (arrData != null)
                    addData.AddRange(arrData);
            }
            bool bAddDataWritten = false;
            AbstractPLCopenXMLExportObject.WriteDataElements(writer, addData.ToArray(), ref bAddDataWritten);
            if (bAddDataWritten)
                writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the declaration text of a text-based declaration object as XHTML text under
        /// InterfaceAsPlainText; other declaration objects write nothing.
        /// </summary>
        protected static void ExportInterfaceAsPlainText(XmlWriter writer, IVarDeclObject varDeclObject)
        {
            if (varDeclObject is ITextVarDeclObject)
            {
                writer.WriteStartElement("InterfaceAsPlainText");
                writer.WriteStartElement("xhtml");
                writer.WriteAttributeString("xmlns", "http://www.w3.org/1999/xhtml");
                writer.WriteString(((ITextVarDeclObject)varDeclObject).TextDocument.Text);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Wraps the plain-text declaration in its own data element under the shared addData,
        /// opening addData only for text-based declaration objects, so other objects leave the flag
        /// unchanged.
        /// </summary>
        protected static void ExportInterfaceAsPlainText(XmlWriter writer, IVarDeclObject varDeclObject, ref bool addDataWritten)
        {
            if (varDeclObject is ITextVarDeclObject)
            {
                if (!addDataWritten)
                {
                    writer.WriteStartElement("addData");
                    addDataWritten = true;
                }
                writer.WriteStartElement("data");
                writer.WriteAttributeString("name", "http://www.3s-software.com/plcopenxml/interfaceasplaintext");
                writer.WriteAttributeString("handleUnknown", "implementation");
                ExportInterfaceAsPlainText(writer, varDeclObject);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// The implementation's full text goes inside one xhtml element; WriteString escapes it.
        /// </summary>
        static void ExportSTBody(XmlWriter writer, ISTImplementationObject implObj)
        {
            writer.WriteStartElement("ST");
            writer.WriteStartElement("xhtml");
            writer.WriteAttributeString("xmlns", "http://www.w3.org/1999/xhtml");
            writer.WriteString(implObj.TextDocument.Text);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Same ST and xhtml shape with no text, used wherever a body's language cannot be
        /// exported.
        /// </summary>
        static void ExportEmptySTBody(XmlWriter writer)
        {
            writer.WriteStartElement("ST");
            writer.WriteStartElement("xhtml");
            writer.WriteAttributeString("xmlns", "http://www.w3.org/1999/xhtml");
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        static void ExportFBDBody(XmlWriter writer, INWLImplementationObject implObj, IPLCopenXMLExportReporter reporter)
        {
            FBD fbd = new FBD(implObj, reporter);
            fbd.Dump(writer);
        }

        static void ExportLDBody(XmlWriter writer, INWLImplementationObject implObj, IPLCopenXMLExportReporter reporter)
        {
            LD ld = new LD(implObj, reporter);
            ld.Dump(writer);
        }

        static void ExportCFCBody(XmlWriter writer, ICFCImplementationObject implObj, IPLCopenXMLExportReporter reporter)
        {
            // The empty ST element comes first in the body, ahead of the CFC output.
            ExportEmptySTBody(writer);
            CFC cfc = new CFC(implObj, reporter);
            cfc.Dump(writer);
        }

        static void ExportSFCBody(XmlWriter writer, ISFCImplementationObject implObj, IPLCopenXMLExportReporter reporter)
        {
            SFC sfc = new SFC(implObj.Root, implObj, reporter);
            sfc.Dump(writer);
        }

        /// <summary>
        /// Prefers the local exclude flag of IBuildProperty3 and falls back to ExcludeFromBuild for
        /// build properties without it.
        /// </summary>
        protected static bool IsExcludedFromBuildLocal(IBuildProperty buip)
        {
            if ((buip is IBuildProperty3))
                return ((IBuildProperty3)buip).ExcludeFromBuildLocal;
            else
                return buip.ExcludeFromBuild;
        }

        /// <summary>
        /// Asks the language model manager when it supports ILanguageModelManager17; otherwise the
        /// object counts as excluded when any of its properties is a build property with
        /// ExcludeFromBuild set, and as included when none is.
        /// </summary>
        protected static bool IsExcludedFromBuild(IMetaObject metaObject)
        {
            if (SystemInstances.LanguageModelMgr is ILanguageModelManager17)
                return ((ILanguageModelManager17)SystemInstances.LanguageModelMgr).IsExcludedFromBuild(metaObject.ProjectHandle, metaObject.ObjectGuid);

            foreach (IObjectProperty prop in metaObject.Properties)
            {
                if (prop is IBuildProperty && ((IBuildProperty)prop).ExcludeFromBuild)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Wraps the build property data in its own data element under the shared addData, after
        /// the same nothing-to-write test as the writer below, so the flag stays unchanged when
        /// that test returns early.
        /// </summary>
        protected static void ExportBuildProperty(XmlWriter writer, IBuildProperty buip, ref bool bPPXAddDataWritten)
        {
            if (buip == null)
                return;

            // Returns early when nothing would be written: not excluded locally, not external, no
            // system call, no link-always and no compiler defines. The test needs IBuildProperty2,
            // so a property without it never returns here and always gets a BuildProperties
            // element, even an empty one.
            if (!IsExcludedFromBuildLocal(buip) && !buip.External && !buip.EnableSystemCall
                && buip is IBuildProperty2 && !((IBuildProperty2)buip).LinkAlways && string.IsNullOrEmpty(buip.CompilerDefines))
                return;

            if (!bPPXAddDataWritten)
            {
                writer.WriteStartElement("addData");
                bPPXAddDataWritten = true;
            }
            writer.WriteStartElement("data");
            writer.WriteAttributeString("name", "http://www.3s-software.com/plcopenxml/buildproperties");
            writer.WriteAttributeString("handleUnknown", "implementation");
            ExportBuildProperty(writer, buip);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a BuildProperties element with one child per option that is set, each holding
        /// true, plus the compiler defines text when present. Example: an external property with
        /// one define name gives ExternalImplementation true and CompilerDefines holding that name.
        /// </summary>
        protected static void ExportBuildProperty(XmlWriter writer, IBuildProperty buip)
        {
            if (buip == null)
                return;

            if (!IsExcludedFromBuildLocal(buip) && !buip.External && !buip.EnableSystemCall
                && buip is IBuildProperty2 && !((IBuildProperty2)buip).LinkAlways && string.IsNullOrEmpty(buip.CompilerDefines))
                return;

            writer.WriteStartElement("BuildProperties");

            if (IsExcludedFromBuildLocal(buip))
            {
                writer.WriteStartElement("ExcludeFromBuild");
                writer.WriteValue(true);
                writer.WriteEndElement();
            }
            if (buip.External)
            {
                writer.WriteStartElement("ExternalImplementation");
                writer.WriteValue(true);
                writer.WriteEndElement();
            }
            if (buip.EnableSystemCall)
            {
                writer.WriteStartElement("EnableSystemCall");
                writer.WriteValue(true);
                writer.WriteEndElement();
            }
            if (buip is IBuildProperty2 && ((IBuildProperty2)buip).LinkAlways)
            {
                writer.WriteStartElement("LinkAlways");
                writer.WriteValue(true);
                writer.WriteEndElement();
            }
            if (!string.IsNullOrEmpty(buip.CompilerDefines))
            {
                writer.WriteStartElement("CompilerDefines");
                writer.WriteValue(buip.CompilerDefines);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the variable's input assignments as a data element under the shared addData;
        /// variables without IVariable3 support or without assignments write nothing and leave the
        /// flag unchanged. Each assignment gets Name and Value children from its two sides, and a
        /// side that is null or a null expression is left out.
        /// </summary>
        static void ExportInputAssignments(XmlWriter writer, IVariable variable, ref bool bAddDataWritten)
        {
            IVariable3 v3 = variable as IVariable3;
            IAssignmentExpression[] assgnExprs = v3 != null ? v3.InputAssignments : null;

            if (assgnExprs == null || assgnExprs.Length == 0)
                return;

            if (!bAddDataWritten)
            {
                writer.WriteStartElement("addData");
                bAddDataWritten = true;
            }
            writer.WriteStartElement("data");
            writer.WriteAttributeString("name", "http://www.3s-software.com/plcopenxml/inputassignments");
            writer.WriteAttributeString("handleUnknown", "implementation");
            writer.WriteStartElement("InputAssignments");
            foreach (IAssignmentExpression assgnExpr in assgnExprs)
            {
                writer.WriteStartElement("InputAssignment");
                if (assgnExpr.LValue != null && !(assgnExpr.LValue is INullExpression))
                    writer.WriteElementString("Name", assgnExpr.LValue.ToString());
                if (assgnExpr.RValue != null && !(assgnExpr.RValue is INullExpression))
                    writer.WriteElementString("Value", assgnExpr.RValue.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Standalone form: it uses a local flag and closes the addData element itself if the
        /// attributes opened it.
        /// </summary>
        static void ExportAttributes(XmlWriter writer, IVariable variable)
        {
            bool dummy = false;
            ExportAttributes(writer, variable, ref dummy);
            if (dummy)
                writer.WriteEndElement();
        }

        /// <summary>
        /// Copies the variable's attribute names and values into a new dictionary, so the removals
        /// in the dictionary overload do not touch the variable; a variable with no attributes
        /// passes null and writes nothing.
        /// </summary>
        static void ExportAttributes(XmlWriter writer, IVariable variable, ref bool bAddDataWritten)
        {
            LDictionary<string, string> dictAttrs = null;

            if (variable != null && variable.Attributes != null)
            {

                foreach (string attr in variable.Attributes)
                {
                    if (dictAttrs == null)
                        dictAttrs = new LDictionary<string, string>();
                    dictAttrs[attr] = variable.GetAttributeValue(attr);
                }
            }
            ExportAttributes(writer, dictAttrs, ref bAddDataWritten);
        }

        /// <summary>
        /// Signature counterpart of the variable form, used for interface-level and var-list-level
        /// attributes.
        /// </summary>
        internal static void ExportAttributes(XmlWriter writer, ISignature signature, ref bool bAddDataWritten)
        {
            LDictionary<string, string> dictAttrs = null;

            if (signature != null && signature.Attributes != null)
            {
                foreach (string attr in signature.Attributes)
                {
                    if (dictAttrs == null)
                        dictAttrs = new LDictionary<string, string>();
                    dictAttrs[attr] = signature.GetAttributeValue(attr);
                }
            }
            ExportAttributes(writer, dictAttrs, ref bAddDataWritten);
        }

        /// <summary>
        /// Removes compiler-internal attributes from the dictionary passed in, then writes what is
        /// left as Attribute elements with Name and an optional Value inside one attributes data
        /// element. The dictionary is modified, and the callers here pass a fresh copy. Example: a
        /// dictionary holding only the comment attribute and one other name writes a single
        /// Attribute for the other name.
        /// </summary>
        static void ExportAttributes(XmlWriter writer, IDictionary<string, string> attributes, ref bool bAddDataWritten)
        {
            if (attributes == null)
                return;

            attributes.Remove(CompileAttributes.ATTRIBUTE_DOCUCOMMENT);
            attributes.Remove(CompileAttributes.ATTRIBUTE_COMMENT);
            attributes.Remove(CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG);
            attributes.Remove(CompileAttributes.ATTRIBUTE_POU_FLAG);
            attributes.Remove(CompileAttributes.ATTRIBUTE_PROPERTY);
            attributes.Remove(CompileAttributes.ATTRIBUTE_IGNORE_DUPLICATE);
            attributes.Remove(CompileAttributes.ATTRIBUTE_IMPLICIT_CODE);
            attributes.Remove(CompileAttributes.ATTRIBUTE_LINK_ID);

            // addData is opened only when some attribute remains; a dictionary of removed names
            // only writes nothing and leaves the flag unchanged.
            if (attributes != null && attributes.Count > 0)
            {
                if (!bAddDataWritten)
                {
                    writer.WriteStartElement("addData");
                    bAddDataWritten = true;
                }
                writer.WriteStartElement("data");
                writer.WriteAttributeString("name", "http://www.3s-software.com/plcopenxml/attributes");
                writer.WriteAttributeString("handleUnknown", "implementation");
                writer.WriteStartElement("Attributes");
                foreach (KeyValuePair<string, string> attribute in attributes)
                {
                    writer.WriteStartElement("Attribute");
                    writer.WriteAttributeString("Name", attribute.Key);
                    if (attribute.Value != null)
                        writer.WriteAttributeString("Value", attribute.Value);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Like the variable attribute writer, but writes a bare Attributes element into the
        /// current element with no addData or data wrapper.
        /// </summary>
        internal static void ExportAttributesNoAddData(XmlWriter writer, IVariable variable)
        {
            LDictionary<string, string> dictAttrs = null;

            if (variable != null && variable.Attributes != null)
            {

                foreach (string attr in variable.Attributes)
                {
                    if (dictAttrs == null)
                        dictAttrs = new LDictionary<string, string>();
                    dictAttrs[attr] = variable.GetAttributeValue(attr);
                }
            }
            ExportAttributesNoAddData(writer, dictAttrs);
        }

        internal static void ExportAttributesNoAddData(XmlWriter writer, ISignature signature)
        {
            LDictionary<string, string> dictAttrs = null;

            if (signature != null && signature.Attributes != null)
            {
                foreach (string attr in signature.Attributes)
                {
                    if (dictAttrs == null)
                        dictAttrs = new LDictionary<string, string>();
                    dictAttrs[attr] = signature.GetAttributeValue(attr);
                }
            }
            ExportAttributesNoAddData(writer, dictAttrs);
        }

        /// <summary>
        /// Removes the same attributes as the addData form plus the message guid, set and get
        /// attributes, then writes an Attributes element only if something remains.
        /// </summary>
        static void ExportAttributesNoAddData(XmlWriter writer, IDictionary<string, string> attributes)
        {
            if (attributes == null)
                return;

            attributes.Remove(CompileAttributes.ATTRIBUTE_DOCUCOMMENT);
            attributes.Remove(CompileAttributes.ATTRIBUTE_COMMENT);
            attributes.Remove(CompileAttributes.ATTRIBUTE_SIGNATURE_FLAG);
            attributes.Remove(CompileAttributes.ATTRIBUTE_POU_FLAG);
            attributes.Remove(CompileAttributes.ATTRIBUTE_PROPERTY);
            attributes.Remove(CompileAttributes.ATTRIBUTE_IGNORE_DUPLICATE);
            attributes.Remove(CompileAttributes.ATTRIBUTE_IMPLICIT_CODE);
            attributes.Remove(CompileAttributes.ATTRIBUTE_LINK_ID);
            attributes.Remove(CompileAttributes.ATTRIBUTE_MESSAGE_GUID);
            attributes.Remove(CompileAttributes.ATTRIBUTE_SET);
            attributes.Remove(CompileAttributes.ATTRIBUTE_GET);

            if (attributes != null && attributes.Count > 0)
            {
                writer.WriteStartElement("Attributes");
                foreach (KeyValuePair<string, string> attribute in attributes)
                {
                    writer.WriteStartElement("Attribute");
                    writer.WriteAttributeString("Name", attribute.Key);
                    if (attribute.Value != null)
                        writer.WriteAttributeString("Value", attribute.Value);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Key for grouping variables into var lists: two instances are equal when scope, constant,
        /// retain and persistent all match, and GetHashCode combines the same four fields so equal
        /// keys hash alike.
        /// </summary>
        protected class VarListAttributes
        {
            internal readonly bool Constant;
            internal readonly bool Retain;
            internal readonly bool Persistent;
            /// <summary>
            /// Element name for the var list; it stays empty until a scope flag is found.
            /// </summary>
            internal readonly string Scope = string.Empty;

            /// <summary>
            /// Flags are tested in a fixed order and each later scope flag overwrites the scope set
            /// before it, so the last matching flag wins. Example: a variable flagged both INPUT
            /// and LOCAL gets localVars, and one flagged GLOBAL ends as globalVars whatever else is
            /// set. Constant, retain and persistent are set independently of scope.
            /// </summary>
            internal VarListAttributes(IVariable variable)
            {
                if (variable.GetFlag(VarFlag.CONSTANT))
                    Constant = true;
                if (variable.GetFlag(VarFlag.EXTERNAL))
                    Scope = "externalVars";
                if (variable.GetFlag(VarFlag.INPUT_OUTPUT))
                    Scope = "inOutVars";
                if (variable.GetFlag(VarFlag.INPUT))
                    Scope = "inputVars";
                if (variable.GetFlag(VarFlag.LOCAL))
                    Scope = "localVars";
                if (variable.GetFlag(VarFlag.OUTPUT))
                    Scope = "outputVars";
                if (variable.GetFlag(VarFlag.PERSISTENT))
                    Persistent = true;
                if (variable.GetFlag(VarFlag.RETAIN))
                    Retain = true;
                if (variable.GetFlag(VarFlag.VAR_TEMP))
                    Scope = "tempVars";
                if (variable.GetFlag(VarFlag.VAR_ACCESS))
                    Scope = "accessVars";
                if (variable.GetFlag(VarFlag.GLOBAL))
                    Scope = "globalVars";
                if (variable.GetFlag(VarFlag.VAR_IN_OUT_TMP))
                    Scope = "globalVars";
            }

            /// <summary>
            /// Builds a key for the given scope with constant, retain and persistent all false.
            /// </summary>
            internal VarListAttributes(string stScope)
            {
                Scope = stScope;
            }

            public override bool Equals(object obj)
            {
                // An exact type match is required, so an instance of a derived class never equals
                // a base instance.
                if (obj == null || obj.GetType() != this.GetType())
                    return false;

                VarListAttributes other = (VarListAttributes)obj;
                return Scope == other.Scope && Constant == other.Constant && Retain == other.Retain && Persistent == other.Persistent;
            }

            public override int GetHashCode()
            {
                return Scope.GetHashCode() ^ Constant.GetHashCode() ^ Retain.GetHashCode() ^ Persistent.GetHashCode();
            }
        }
    }
}
