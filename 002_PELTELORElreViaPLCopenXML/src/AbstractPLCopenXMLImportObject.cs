using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using System.Xml;
using PELTELOR.ElreVia.Utilities;
using System.Drawing;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.PLCopenXML.Properties;
using PELTELOR.ElreVia.ImplementationObject;
using System.Collections;
using PELTELOR.ElreVia.NWLObject;
using PELTELOR.ElreVia.SFCObject;
using PELTELOR.ElreVia.CFCObject;
using PELTELOR.ElreVia.MethodObject;

namespace PELTELOR.ElreVia.PLCopenXML
{
    /// <summary>
    /// Base node of the import tree; CompareTo orders nodes by Name, ignoring case.
    /// </summary>
    abstract class AbstractPLCopenXMLImportObject : IPLCopenXMLImportObject, IComparable<IPLCopenXMLImportObject>
    {
        #region fields
        /// <summary>
        /// Parent node in the import tree, as given to the constructor; Parent returns it
        /// unchanged.
        /// </summary>
        private IPLCopenXMLImportObject _parent;
        /// <summary>
        /// XML element this node was built from; the static helpers are fed this element or its
        /// children.
        /// </summary>
        private XmlElement _rootElement;

        /// <summary>
        /// Component identifiers passed to ComponentManager.Singleton.CreateInstance; the code
        /// casts the results to a build property, an ST implementation, an NWL implementation (used
        /// for FBD, LD and IL bodies), a CFC implementation and an SFC implementation.
        /// </summary>
        private static readonly Guid GUID_BUILDPROPERTY = new Guid("{24568A24-C491-472c-A21F-EE5D33859FAB}");
        private static readonly Guid GUID_STIMPLEMENTATIONOBJECT = new Guid("{3B83B776-FB25-43b8-99F2-3C507C9143FC}");
        private static readonly Guid GUID_NWLIMPLEMENTATIONOBJECT = new Guid("{25E509DE-33D4-4447-93F8-C9E4EA381C8B}");
        private static readonly Guid GUID_CFCIMPLEMENTATIONOBJECT = new Guid("{32D3375E-C010-41e2-9E43-B2FBF4F2B374}");
        private static readonly Guid GUID_SFCIMPLEMENTATIONOBJECT = new Guid("{74F81948-1328-492c-B6C1-A9EA72048B28}");
        #endregion


        #region ctor
        /// <summary>
        /// Stores both references as given and does no checking; subclasses use RootElement to read
        /// their own XML.
        /// </summary>
        internal AbstractPLCopenXMLImportObject(IPLCopenXMLImportObject parent, XmlElement rootElement)
        {
            this._parent = parent;
            this._rootElement = rootElement;
        }
        #endregion

        #region IPLCopenXMLImportObject Members
        public IPLCopenXMLImportObject Parent
        {
            get { return this._parent; }
        }
        public System.Xml.XmlElement RootElement
        {
            get { return this._rootElement; }
        }
        public abstract IPLCopenXMLImportObject[] Children
        {
            get;
        }
        public abstract PLCopenXMLObjectType Type
        {
            get;
        }
        public abstract string Name
        {
            get;
        }
        /// <summary>
        /// Empty string when the subclass supplies no object factory; otherwise the factory's
        /// display name.
        /// </summary>
        public string TypeDisplayName
        {
            get { return (this.ObjectFactory == null) ? string.Empty : this.ObjectFactory.Name; }
        }
        /// <summary>
        /// Uses the factory's small icon, falling back to the generic unknown-type resource both
        /// when there is no factory and when the factory has no icon, so the result is never null
        /// from this code.
        /// </summary>
        public Icon Icon
        {
            get
            {
                Icon icon = (this.ObjectFactory == null) ? null : this.ObjectFactory.SmallIcon;
                if (icon == null)
                {
                    icon = Resources.UnknownObjectType;
                }
                return icon;
            }
        }
        /// <summary>
        /// Decides whether the imported object may be placed below obj; with no factory the answer
        /// is false, so objects of an unknown type can never be placed.
        /// </summary>
        public virtual bool AcceptsParentObject(IObject obj)
        {
            if (this.ObjectFactory == null)
            {
                return false;
            }
            // When the object manager supports IObjectManager13 and a primary project is open, the
            // central relationship checker decides for that project; otherwise the factory's own
            // AcceptsParentObject check is used.
            if (PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr is IObjectManager13
                && SystemInstances.Engine.Projects.PrimaryProject != null)
            {
                return ((IObjectManager13)PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr).ObjectRelationshipChecker
                        .AcceptsParentObject(SystemInstances.Engine.Projects.PrimaryProject.Handle, ObjectFactory, obj);
            }
            return this.ObjectFactory.AcceptsParentObject(obj);
        }
        /// <summary>
        /// Creates the project object for this node below parentObjectGuid; the AddObject helpers
        /// that subclasses can use return Guid.Empty when the reporter chooses to skip.
        /// </summary>
        public abstract Guid Import(int nProjectHandle, Guid parentObjectGuid, IPLCopenXMLImportReporter reporter);
        #endregion

        #region subclasses
        /// <summary>
        /// Factory describing the project object type this node creates; TypeDisplayName, Icon and
        /// AcceptsParentObject all read it and treat null as an unknown type.
        /// </summary>
        protected abstract IObjectFactory ObjectFactory
        {
            get;
        }
        #endregion

        #region main helpers
        /// <summary>
        /// Routes the insertion by the kind of parent: a folder parent goes through the structured
        /// view, any other parent goes straight through the object manager, and Guid.Empty means
        /// insertion at top level with no parent. Returns the new object's guid, or Guid.Empty if
        /// skipped.
        /// </summary>
        protected Guid AddObject(int nProjectHandle, Guid parentObjectGuid, string stName, IObject obj, IPLCopenXMLImportReporter reporter)
        {
            if (parentObjectGuid != Guid.Empty) 
            {
                // Only the stub is loaded, which is enough to test the parent's object type
                // without opening the object.
                IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, parentObjectGuid);
                if (typeof(IFolderObject).IsAssignableFrom(stub.ObjectType))
                {
                    return this.AddObjectBelowFolder(nProjectHandle, parentObjectGuid, stName, obj, reporter);
                }
                else
                {
                    return this.AddObjectBelowObject(nProjectHandle, parentObjectGuid, stName, obj, reporter);
                }
            }
            else
            {
                return this.AddObjectBelowObject(nProjectHandle, Guid.Empty, stName, obj, reporter);
            }
        }
        /// <summary>
        /// Adds the object like the plain overload, then attaches buip as an object property; a
        /// skipped object (Guid.Empty) is returned at once and gets no property.
        /// </summary>
        protected Guid AddObject(int nProjectHandle, Guid parentObjectGuid, string stName, IObject obj, IBuildProperty buip, IPLCopenXMLImportReporter reporter)
        {
            Guid guid = this.AddObject(nProjectHandle, parentObjectGuid, stName, obj, reporter);
            if (guid == Guid.Empty)
            {
                return Guid.Empty;
            }
            IMetaObject metaObj = null;
            try
            {
                // The new object is opened for modification so the property can be added; buip
                // must also implement IObjectProperty or the cast throws.
                metaObj = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, guid);
                if (metaObj != null)
                {
                    metaObj.AddProperty((IObjectProperty)buip);
                }
            }
            finally
            {
                // Runs even if AddProperty throws, so an object opened for modification is always
                // written back and released.
                if (metaObj != null && metaObj.IsToModify)
                {
                    SystemInstances.ObjectMgr.SetObject(metaObj, true, null);
                }
            }
            return guid;
        }
        /// <summary>
        /// Inserts obj as a direct child of a folder node in the folder's structured view,
        /// resolving a name clash through the reporter first.
        /// </summary>
        private Guid AddObjectBelowFolder(int nProjectHandle, Guid parentObjectGuid, string stName, IObject obj, IPLCopenXMLImportReporter reporter)
        {
            // get the tree view object containing the direct children
            IFolderObject folderObj = (IFolderObject)SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, parentObjectGuid).Object;
            // Folders keep their children in a structured view; the node for the parent folder is
            // the place where the new object is attached.
            IStructuredView sv = SystemInstances.ObjectMgr.GetStructuredView(nProjectHandle, folderObj.StructuredViewGuid);
            ISVNode svParent = sv.GetNode(parentObjectGuid);

            // get the nearest non-folder parent node
            ISVNode svParentNonFolder = svParent;
            // Climbs past nested folders to the first non-folder ancestor, because name uniqueness
            // is checked in that object's scope; for example a folder inside a folder below an
            // application yields the application's guid. If every ancestor is a folder, the scope
            // is Guid.Empty.
            while (svParentNonFolder != null && svParentNonFolder.IsFolder)
            {
                svParentNonFolder = svParentNonFolder.Parent;
            }
            Guid svParentNonFolderGuid = (svParentNonFolder == null) ? Guid.Empty : svParentNonFolder.ObjectGuid;

            // get unique name which should be used
            Guid foundObjectGuid = Guid.Empty;
            // realName equals stName when the name is free; otherwise it differs, and
            // foundObjectGuid names the object already holding stName.
            string realName = SystemInstances.ObjectMgr.GetUniqueName(nProjectHandle, svParentNonFolderGuid, obj.Namespace, stName, out foundObjectGuid);
            // The guid is made here because svParent.AddObject takes the caller's guid, and this
            // same guid is reported and returned.
            Guid guid = System.Guid.NewGuid();

            if (stName != realName)
            {
                // The reporter decides per clash, for example by asking the user, and is given the
                // existing object's guid.
                ConflictResolve resolve = reporter.ResolveConflict(nProjectHandle, foundObjectGuid);

                switch (resolve)
                {
                    // Rename and Copy both keep the existing object and insert the new one under
                    // the free name realName.
                    case ConflictResolve.Rename:
                    case ConflictResolve.Copy:
                        svParent.AddObject(guid, obj, realName, -1);
                        
                        // HandleRenamed lets the inserted object react to its changed name; any
                        // exception there is swallowed so the insertion itself still counts as
                        // added, and the finally block writes the object back if it was opened.
                        IMetaObject renameObj = null;
                        try
                        {
                            renameObj = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, guid);
                            renameObj.Object.HandleRenamed();
                        }
                        catch { }
                        finally
                        {
                            if (renameObj != null) { SystemInstances.ObjectMgr.SetObject(renameObj, true, null); }
                        }

                        reporter.ReportAdded(nProjectHandle, guid);
                        return guid;
                    // The existing object is removed before the insert so stName is free again;
                    // the new object then takes the original name.
                    case ConflictResolve.Replace:
                        SystemInstances.ObjectMgr.RemoveObject(nProjectHandle, foundObjectGuid);
                        svParent.AddObject(guid, obj, stName, -1);

                        reporter.ReportReplaced(nProjectHandle, guid);
                        return guid;
                    // Nothing is inserted; Guid.Empty tells callers such as the build-property
                    // overload to stop.
                    case ConflictResolve.Skip:
                    default:
                        reporter.ReportSkipped(stName);
                        return Guid.Empty;
                }
            }

            // No clash: insert under the requested name.
            svParent.AddObject(guid, obj, stName, -1);
            reporter.ReportAdded(nProjectHandle, guid);
            return guid;
        }
        /// <summary>
        /// Same conflict handling as AddObjectBelowFolder, but the object manager inserts directly
        /// below parentObjectGuid (or at top level for Guid.Empty), and the guid it returns is the
        /// one reported and returned.
        /// </summary>
        private Guid AddObjectBelowObject(int nProjectHandle, Guid parentObjectGuid, string stName, IObject obj, IPLCopenXMLImportReporter reporter)
        {
            // get unique name which should be used
            Guid foundObjectGuid = Guid.Empty;
            // Uniqueness is checked in the scope of parentObjectGuid itself, since no folder
            // levels need to be skipped here.
            string realName = SystemInstances.ObjectMgr.GetUniqueName(nProjectHandle, parentObjectGuid, obj.Namespace, stName, out foundObjectGuid);

            if (stName != realName) 
            {
                ConflictResolve resolve = reporter.ResolveConflict(nProjectHandle, foundObjectGuid);

                switch (resolve)
                {
                    case ConflictResolve.Rename:
                    case ConflictResolve.Copy:
                        // Inserted under realName; the object manager's returned guid is used from
                        // here on rather than the freshly generated one.
                        Guid newObjectGuid = SystemInstances.ObjectMgr.AddObject(nProjectHandle, parentObjectGuid, System.Guid.NewGuid(),
                                                                                    obj, realName, -1);
                        IMetaObject renameObj = null;
                        try
                        {
                            renameObj = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, newObjectGuid);
                            renameObj.Object.HandleRenamed();
                        }
                        catch { }
                        finally
                        {
                            if (renameObj != null) { SystemInstances.ObjectMgr.SetObject(renameObj, true, null); }
                        }
                        reporter.ReportAdded(nProjectHandle, newObjectGuid);
                        return newObjectGuid;
                    // Removing first frees stName for the replacement, which keeps the original
                    // name.
                    case ConflictResolve.Replace:
                        SystemInstances.ObjectMgr.RemoveObject(nProjectHandle, foundObjectGuid);
                        Guid replaceObjectGuid = SystemInstances.ObjectMgr.AddObject(nProjectHandle, parentObjectGuid, Guid.NewGuid(), 
                                                                                    obj, stName, -1);
                        reporter.ReportReplaced(nProjectHandle, replaceObjectGuid);
                        return replaceObjectGuid;
                    case ConflictResolve.Skip:
                    default:
                        reporter.ReportSkipped(stName);
                        return Guid.Empty;
                }
            }

            // No clash: insert under the requested name and report it as added.
            Guid addObjectGuid = SystemInstances.ObjectMgr.AddObject(nProjectHandle, parentObjectGuid, Guid.NewGuid(), obj, stName, -1);
            reporter.ReportAdded(nProjectHandle, addObjectGuid);
            return addObjectGuid;
        }
        #endregion

        #region start: utility methods
        /// <summary>
        /// Convenience overload for callers that do not need the persistent flag.
        /// </summary>
        protected static string GetInterfaceAsPlainText(XmlElement element, bool fromPPXDataElement)
        {
            bool persistent; // ignored here
            return AbstractPLCopenXMLImportObject.GetInterfaceAsPlainText(element, fromPPXDataElement, out persistent);
        }
        /// <summary>
        /// Returns the declaration text stored for an object, or null if there is none, and sets
        /// persistent when the text contains an attribute token that the language model maps to
        /// Operator.Persistent.
        /// </summary>
        protected static string GetInterfaceAsPlainText(XmlElement element, bool fromPPXDataElement, out bool persistent)
        {
            XmlElement itapt;
            // With fromPPXDataElement set, the text comes from addData "data" entries whose name
            // ends in "/interfaceasplaintext"; otherwise it comes from a direct child element
            // named InterfaceAsPlainText.
            if (fromPPXDataElement)
            {
                itapt = null;
                // Only the first matching element is used; the loop stops after one element.
                foreach (XmlElement node in AbstractPLCopenXMLImportObject.GetPPXDataElements(element, "/interfaceasplaintext"))
                {
                    itapt = node;
                    break;
                }
            }
            else
            {
                itapt = element["InterfaceAsPlainText"];
            }
            // The element wraps formatted text, so ReadPPXFormattedText extracts its first child's
            // text with "<br />" turned into line breaks.
            string text = (itapt == null) ? null : AbstractPLCopenXMLImportObject.ReadPPXFormattedText(itapt);

            if (text != null) 
            {
                persistent = false;
                // check, if @persistent is there
                IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(text, false, false, false, false);
                IToken token;
                TokenType tt;
                while((tt = scanner.GetNext(out token)) != TokenType.EOF)
                {
                    if (tt == TokenType.Attribute && scanner.GetOperator(token) == Operator.Persistent)
                    {
                        persistent = true;
                        break;
                    }
                }
                return text;
            }
            else
            {
                // With no text at all, persistent is also false, so the out value is set on every
                // path.
                persistent = false;
                return null;
            }
        }

        /// <summary>
        /// Wraps every "data" child element of addDataElement in a Data object; returns null when
        /// addDataElement is null and an empty array when it has no "data" children. Other node
        /// types and names are ignored.
        /// </summary>
        public static IData[] GetAddData(XmlElement addDataElement, IPLCopenXMLImportReporter reporter)
        {
            if (addDataElement == null) { return null; }
            LList<IData> data = new LList<IData>();
            foreach (XmlNode node in addDataElement.ChildNodes) 
            {
                if (node.NodeType == XmlNodeType.Element && node.Name == "data") 
                {
                    IData dataObject = new Data((XmlElement)node, reporter);
                    data.Add(dataObject);
                }
            }
            return data.ToArray();
        }
        /// <summary>
        /// Gathers the addData "data" entries like GetAddData and, if there is at least one, gives
        /// them to every registered reader through the reader method matching objectType.
        /// </summary>
        protected static void ReadCustomerAddData(XmlElement addDataElement, IObject obj, PLCopenXMLObjectType objectType, IPLCopenXMLImportReporter reporter)
        {
            if (addDataElement == null) { return; }
            LList<IData> data = new LList<IData>();
            foreach (XmlNode node in addDataElement.ChildNodes) 
            {
                if (node.NodeType == XmlNodeType.Element && node.Name == "data") 
                {
                    IData dataObject = new Data((XmlElement)node, reporter);
                    data.Add(dataObject);
                }
            }
            // Readers are not called when no "data" element exists, so they never see an empty
            // array.
            if (data.Count > 0) 
            {
                foreach (IPLCopenXMLAddDataReader reader in PLCopenXMLImportService.AddDataReaders)
                {
                    // obj is cast to the interface that objectType implies, so a mismatched pair
                    // throws InvalidCastException; object types without a case here are left
                    // untouched.
                    switch (objectType)
                    {
                        case PLCopenXMLObjectType.Accessor:
                            PELTELOR.ElreVia.PropertyObject.IPropertyAccessorObject accessor = (PELTELOR.ElreVia.PropertyObject.IPropertyAccessorObject)obj;
                            // A fresh array is built for each reader call, so one reader's changes
                            // to the array do not reach the next.
                            reader.ReadAddDataAccessor(data.ToArray(), ref accessor, reporter);
                            break;
                        case PLCopenXMLObjectType.Action:
                            PELTELOR.ElreVia.ActionObject.IActionObject action = (PELTELOR.ElreVia.ActionObject.IActionObject)obj;
                            reader.ReadAddDataAction(data.ToArray(), ref action, reporter);
                            break;
                        case PLCopenXMLObjectType.Configuration:
                            PELTELOR.ElreVia.DeviceObject.IDeviceObject device = (PELTELOR.ElreVia.DeviceObject.IDeviceObject)obj;
                            reader.ReadAddDataConfiguration(data.ToArray(), ref device, reporter);
                            break;
                        case PLCopenXMLObjectType.DataType:
                            PELTELOR.ElreVia.DUTObject.IDUTObject dut = (PELTELOR.ElreVia.DUTObject.IDUTObject)obj;
                            reader.ReadAddDataDataType(data.ToArray(), ref dut, reporter);
                            break;
                        case PLCopenXMLObjectType.GlobalVars:
                            PELTELOR.ElreVia.GVLObject.IGVLObject gvl = (PELTELOR.ElreVia.GVLObject.IGVLObject)obj;
                            reader.ReadAddDataGlobalVars(data.ToArray(), ref gvl, reporter);
                            break;
                        case PLCopenXMLObjectType.Interface:
                            PELTELOR.ElreVia.InterfaceObject.IInterfaceObject inter = (PELTELOR.ElreVia.InterfaceObject.IInterfaceObject)obj;
                            reader.ReadAddDataInterface(data.ToArray(), ref inter, reporter);
                            break;
                        case PLCopenXMLObjectType.Libraries:
                            PELTELOR.ElreVia.LibManObject.ILibManObject lib = (PELTELOR.ElreVia.LibManObject.ILibManObject)obj;
                            reader.ReadAddDataLibraries(data.ToArray(), ref lib, reporter);
                            break;
                        case PLCopenXMLObjectType.Method:
                            // Methods may belong to a POU or to an interface, so the runtime type
                            // picks the reader method; an object of neither kind is passed over
                            // without error.
                            if (obj is PELTELOR.ElreVia.MethodObject.IPOUMethodObject)
                            {
                                PELTELOR.ElreVia.MethodObject.IPOUMethodObject method = (PELTELOR.ElreVia.MethodObject.IPOUMethodObject)obj;
                                reader.ReadAddDataPOUMethod(data.ToArray(), ref method, reporter);
                            }
                            else if (obj is PELTELOR.ElreVia.MethodObject.IInterfaceMethodObject)
                            {
                                PELTELOR.ElreVia.MethodObject.IInterfaceMethodObject method = (PELTELOR.ElreVia.MethodObject.IInterfaceMethodObject)obj;
                                reader.ReadAddDataInterfaceMethod(data.ToArray(), ref method, reporter);
                            }
                            break;
                        case PLCopenXMLObjectType.POU:
                            PELTELOR.ElreVia.POUObject.IPOUObject pou = (PELTELOR.ElreVia.POUObject.IPOUObject)obj;
                            reader.ReadAddDataPOU(data.ToArray(), ref pou, reporter);
                            break;
                        case PLCopenXMLObjectType.Property:
                            // Properties likewise split into POU properties and interface
                            // properties, chosen by runtime type.
                            if (obj is PELTELOR.ElreVia.PropertyObject.IPropertyObject)
                            {
                                PELTELOR.ElreVia.PropertyObject.IPropertyObject prop = (PELTELOR.ElreVia.PropertyObject.IPropertyObject)obj;
                                reader.ReadAddDataProperty(data.ToArray(), ref prop, reporter);
                            }
                            else if (obj is PELTELOR.ElreVia.PropertyObject.IInterfacePropertyObject)
                            {
                                PELTELOR.ElreVia.PropertyObject.IInterfacePropertyObject prop = (PELTELOR.ElreVia.PropertyObject.IInterfacePropertyObject)obj;
                                reader.ReadAddDataInterfaceProperty(data.ToArray(), ref prop, reporter);
                            }
                            break;
                        case PLCopenXMLObjectType.Resource:
                            PELTELOR.ElreVia.ApplicationObject.IApplicationObject app = (PELTELOR.ElreVia.ApplicationObject.IApplicationObject)obj;
                            reader.ReadAddDataResource(data.ToArray(), ref app, reporter);
                            break;
                        case PLCopenXMLObjectType.Task:
                            PELTELOR.ElreVia.TaskConfig.ITaskObject task = (PELTELOR.ElreVia.TaskConfig.ITaskObject)obj;
                            reader.ReadAddDataTask(data.ToArray(), ref task, reporter);
                            break;
                        case PLCopenXMLObjectType.Transition:
                            PELTELOR.ElreVia.TransitionObject.ITransitionObject trans = (PELTELOR.ElreVia.TransitionObject.ITransitionObject)obj;
                            reader.ReadAddDataTransition(data.ToArray(), ref trans, reporter);
                            break;
                        case PLCopenXMLObjectType.Union:
                            PELTELOR.ElreVia.DUTObject.IDUTObject union = (PELTELOR.ElreVia.DUTObject.IDUTObject)obj;
                            reader.ReadAddDataUnion(data.ToArray(), ref union, reporter);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new build property and fills it from the XML; values that are missing keep the
        /// component's defaults, and malformed booleans are reported and skipped.
        /// </summary>
        protected static IBuildProperty GetBuildProperty(XmlElement element, bool bFromPPXDataElement, IPLCopenXMLImportReporter reporter)
        {
            // Each call creates a new component instance, so every imported object gets its own
            // build property.
            IBuildProperty buip = (IBuildProperty)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(GUID_BUILDPROPERTY);
            
            bool b = false;
            // PPX form: the settings are child elements of addData "data" entries whose name ends
            // in "/buildproperties"; later elements overwrite earlier ones.
            if (bFromPPXDataElement)
            {
                foreach (XmlElement buildPropertiesElement in AbstractPLCopenXMLImportObject.GetPPXDataElements(element, "/buildproperties"))
                {
                    foreach (XmlNode node in buildPropertiesElement.ChildNodes)
                    {
                        if (node is XmlElement)
                        {
                            switch (node.Name)
                            {
                                case "ExcludeFromBuild":
                                    // bool.TryParse accepts only "True" or "False", in any case
                                    // and with outer whitespace, so a value such as "1" is
                                    // reported as malformed.
                                    if (bool.TryParse(node.InnerText, out b))
                                    {
                                        // When IBuildProperty3 is available, the local exclusion
                                        // flag is set instead of the general one.
                                        if (buip is IBuildProperty3)
                                        {
                                            ((IBuildProperty3)buip).ExcludeFromBuildLocal = b;
                                        }
                                        else
                                        {
                                            buip.ExcludeFromBuild = b;
                                        }
                                    }
                                    else
                                    {
                                        reporter.ReportError(string.Format(Resources.ImportError_ExcludeFromBuildMalformed, node.InnerText));
                                    }
                                    break;
                                case "ExternalImplementation":
                                    if (bool.TryParse(node.InnerText, out b))
                                    {
                                        buip.External = b;
                                    }
                                    else
                                    {
                                        reporter.ReportError(string.Format(Resources.ImportError_ExternalImplementationMalformed, node.InnerText));
                                    }
                                    break;
                                case "EnableSystemCall":
                                    if (bool.TryParse(node.InnerText, out b))
                                    {
                                        buip.EnableSystemCall = b;
                                    }
                                    else
                                    {
                                        reporter.ReportError(string.Format(Resources.ImportError_EnableSystemCallMalformed, node.InnerText));
                                    }
                                    break;
                                case "LinkAlways":
                                    // LinkAlways exists only on IBuildProperty2; without it the
                                    // element is ignored, and a malformed value is not reported
                                    // either.
                                    if (buip is IBuildProperty2)
                                    {
                                        if (bool.TryParse(node.InnerText, out b))
                                        {
                                            ((IBuildProperty2)buip).LinkAlways = b;
                                        }
                                        else
                                        {
                                            reporter.ReportError(string.Format(Resources.ImportError_LinkAlwaysMalformed, node.InnerText));
                                        }
                                    }
                                    break;
                                case "CompilerDefines":
                                    // CompilerDefines is taken as raw text without checking.
                                    buip.CompilerDefines = node.InnerText;
                                    break;
                            }
                        }
                    }
                }
            }
            else
            {
                if (element.HasAttribute("ExcludeFromBuild"))
                {
                    if (bool.TryParse(element.GetAttribute("ExcludeFromBuild"), out b))
                    {
                        if (buip is IBuildProperty3)
                        {
                            ((IBuildProperty3)buip).ExcludeFromBuildLocal = b;
                        }
                        else
                        {
                            buip.ExcludeFromBuild = b;
                        }
                    }
                    else
                    {
                        reporter.ReportError(string.Format(Resources.ImportError_ExcludeFromBuildAttributeMalformed, element.GetAttribute("ExcludeFromBuild")));
                    }
                }

                // Every BuildProperties child is processed in document order, with the same
                // element rules as the PPX form.
                foreach (XmlNode node in element.ChildNodes)
                {
                    if (node is XmlElement)
                    {
                        if (node.Name == "BuildProperties")
                        {
                            foreach (XmlNode xnode in node.ChildNodes)
                            {
                                if (xnode is XmlElement)
                                {
                                    switch (xnode.Name)
                                    {
                                        case "ExcludeFromBuild":
                                            if (bool.TryParse(xnode.InnerText, out b))
                                            {
                                                if (buip is IBuildProperty3)
                                                {
                                                    ((IBuildProperty3)buip).ExcludeFromBuildLocal = b;
                                                }
                                                else
                                                {
                                                    buip.ExcludeFromBuild = b;
                                                }
                                            }
                                            else
                                            {
                                                reporter.ReportError(string.Format(Resources.ImportError_ExcludeFromBuildMalformed, xnode.InnerText));
                                            }
                                            break;
                                        case "ExternalImplementation":
                                            if (bool.TryParse(xnode.InnerText, out b))
                                            {
                                                buip.External = b;
                                            }
                                            else
                                            {
                                                reporter.ReportError(string.Format(Resources.ImportError_ExternalImplementationMalformed, xnode.InnerText));
                                            }
                                            break;
                                        case "EnableSystemCall":
                                            if (bool.TryParse(xnode.InnerText, out b))
                                            {
                                                buip.EnableSystemCall = b;
                                            }
                                            else
                                            {
                                                reporter.ReportError(string.Format(Resources.ImportError_EnableSystemCallMalformed, xnode.InnerText));
                                            }
                                            break;
                                        case "LinkAlways":
                                            if (buip is IBuildProperty2)
                                            {
                                                if (bool.TryParse(xnode.InnerText, out b))
                                                {
                                                    ((IBuildProperty2)buip).LinkAlways = b;
                                                }
                                                else
                                                {
                                                    reporter.ReportError(string.Format(Resources.ImportError_LinkAlwaysMalformed, xnode.InnerText));
                                                }
                                            }
                                            break;
                                        case "CompilerDefines":
                                            buip.CompilerDefines = xnode.InnerText;
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return buip;
        }

        /// <summary>
        /// Turns a PLCopenXML type element into IEC type text; only the first element child of
        /// element is looked at, and it decides the result. An unknown type, or no element child,
        /// is reported and gives an empty string.
        /// </summary>
        protected static string ReadPPXDataType(XmlElement element, IDictionary<string, string> enumValueDocumentation, IPLCopenXMLImportReporter reporter)
        {
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node is XmlElement)
                {
                    switch (node.Name)
                    {
                        // Elementary types are returned under their element name unchanged.
                        case "BOOL":
                        case "BYTE":
                        case "WORD":
                        case "DWORD":
                        case "LWORD":
                        case "SINT":
                        case "INT":
                        case "DINT":
                        case "LINT":
                        case "USINT":
                        case "UINT":
                        case "UDINT":
                        case "ULINT":
                        case "REAL":
                        case "LREAL":
                        case "TIME":
                        case "DATE":
                        case "DT":
                        case "TOD":
                            return node.Name;
                        case "string":
                        case "wstring":
                            // <string length="80"/> becomes "STRING(80)"; without a length it is
                            // just "STRING" or "WSTRING".
                            if (((XmlElement)node).HasAttribute("length"))
                            {
                                return node.Name.ToUpperInvariant() + "(" + ((XmlElement)node).GetAttribute("length") + ")";
                            }
                            return node.Name.ToUpperInvariant();
                        case "array":
                            // Dimensions are joined in document order: dimensions 0..9 and 1..3
                            // with base type INT give "ARRAY[0..9, 1..3] OF INT"; a missing
                            // baseType leaves an empty name after "OF ".
                            LStringBuilder dims = new LStringBuilder();
                            string baseType = string.Empty;
                            foreach (XmlNode child in node.ChildNodes)
                            {
                                if (child is XmlElement)
                                {
                                    if (child.Name == "dimension")
                                    {
                                        string lower = ((XmlElement)child).GetAttribute("lower");
                                        string upper = ((XmlElement)child).GetAttribute("upper");
                                        if (dims.Length > 0) { dims.Append(", "); }
                                        dims.Append(lower);
                                        dims.Append("..");
                                        dims.Append(upper);
                                    }
                                    else if (child.Name == "baseType")
                                    {
                                        // Nested types are read recursively with no documentation
                                        // map, so enum value comments apply only at the top level.
                                        baseType = AbstractPLCopenXMLImportObject.ReadPPXDataType((XmlElement)child, null, reporter);
                                    }
                                }
                            }
                            return "ARRAY[" + dims + "] OF " + baseType;
                        case "derived":
                            string dtName = ((XmlElement)node).GetAttribute("name");
                            // A derived type is named by its name attribute; readers may rewrite
                            // that name through the ref parameter, in registration order.
                            IData[] datasForDerived = GetAddData(node["addData"], reporter);
                            if (datasForDerived != null && datasForDerived.Length > 0)
                            {
                                foreach (IPLCopenXMLAddDataReader reader in PLCopenXMLImportService.AddDataReaders)
                                {
                                    reader.ReadAddDataDerived(datasForDerived, ref dtName, reporter);
                                }
                            }
                            return dtName;
                        case "enum":
                            LStringBuilder values = new LStringBuilder();
                            // Missing <values> is reported, but the enum is still built, with an
                            // empty value list.
                            XmlElement valuesElement = node["values"];
                            if (valuesElement == null)
                            {
                                reporter.ReportError(Resources.ImportError_Enum_ValuesMissing);
                                // continue anyway
                            }
                            else
                            {
                                foreach (XmlNode child in valuesElement.ChildNodes)
                                {
                                    if (child is XmlElement && child.Name == "value")
                                    {
                                        if (values.Length > 0)
                                        {
                                            // The comma and line break are written before each
                                            // value after the first, so the last value has no
                                            // trailing comma.
                                            values.AppendLine(",");
                                        }
                                        string valueName = ((XmlElement)child).GetAttribute("name");

                                        // the doc comment
                                        string doc = null;
                                        if (enumValueDocumentation != null)
                                        {
                                            // The map is keyed by value name; a value with no
                                            // entry gets no doc comment, because GetDocumentation
                                            // returns null for null.
                                            enumValueDocumentation.TryGetValue(valueName, out doc);
                                        }
                                        doc = AbstractPLCopenXMLImportObject.GetDocumentation(doc, true);
                                        if (doc != null) 
                                        {
                                            values.Append(doc); 
                                        }

                                        // A value with a value attribute gets an explicit number:
                                        // values A and B with B="2" give lines "\tA," and "\tB :=
                                        // 2".
                                        values.Append("\t" + valueName);
                                        if (((XmlElement)child).HasAttribute("value"))
                                        {
                                            values.Append(" := ");
                                            values.Append(((XmlElement)child).GetAttribute("value"));
                                        }
                                    }
                                }
                            }
                            string baseTypeEnum = string.Empty;
                            if (node["baseType"] != null)
                            {
                                baseTypeEnum = " " + AbstractPLCopenXMLImportObject.ReadPPXDataType(node["baseType"], null, reporter);                                
                            }
                            // The list is wrapped in parentheses on separate lines, followed by "
                            // BASE" when a baseType is given.
                            return "(" + Environment.NewLine + values.ToString() + Environment.NewLine + ")" + baseTypeEnum;
                        case "struct":
                            IData[] datasFromAddData2 = null;
                            // A struct is read like a variable list between STRUCT and END_STRUCT;
                            // its own addData entries then go to the readers, which may rewrite
                            // the whole text.
                            string varString = ReadPPXVarListPlain((XmlElement)node, "STRUCT", "END_STRUCT", out datasFromAddData2, reporter);
                            if (datasFromAddData2 != null && datasFromAddData2.Length > 0)
                            {
                                foreach (IPLCopenXMLAddDataReader reader in PLCopenXMLImportService.AddDataReaders)
                                {
                                    reader.ReadAddDataVarList(datasFromAddData2, node.Name, ref varString, reporter);
                                }
                            }
                            return varString;
                        case "subrangeSigned":
                        case "subrangeUnsigned":
                            // Both subrange kinds need a range and a base type; a missing part is
                            // reported and yields an empty string. Example: base INT with lower 0
                            // and upper 100 gives "INT(0..100)".
                            XmlElement range = node["range"];
                            if (range == null)
                            {
                                reporter.ReportError(Resources.ImportError_SubrangeSigned_RangeMissing);
                                return string.Empty;
                            }                            

                            string lowerRange = range.GetAttribute("lower");
                            string upperRange = range.GetAttribute("upper");
                            XmlElement bt = node["baseType"];
                            if (bt == null)
                            {
                                reporter.ReportError(Resources.ImportError_SubrangeSigned_BaseTypeMissing);
                                return string.Empty;
                            }

                            string baseType2 = AbstractPLCopenXMLImportObject.ReadPPXDataType(bt, null, reporter);
                            return baseType2 + "(" + lowerRange + ".." + upperRange + ")";
                        case "pointer":
                            // A pointer needs a baseType; for BYTE the result is "POINTER TO
                            // BYTE".
                            XmlElement refType = node["baseType"];
                            if (refType == null)
                            {
                                reporter.ReportError(Resources.ImportError_Pointer_BaseTypeMissing);
                                return string.Empty;
                            }
                            string refTypeString = AbstractPLCopenXMLImportObject.ReadPPXDataType(refType, null, reporter);
                            return "POINTER TO " + refTypeString;
                        default:
                            reporter.ReportError(Resources.ImportError_UnknownPPXDataType);
                            return string.Empty;
                    }
                }
            }
            reporter.ReportError(Resources.ImportError_UnknownPPXDataType);
            return string.Empty;
        }

        /// <summary>
        /// Turns a PLCopenXML value element into IEC initial-value text; as with types, the first
        /// element child decides, and anything unknown is reported and gives an empty string.
        /// </summary>
        protected static string ReadPPXValue(XmlElement element, IPLCopenXMLImportReporter reporter)
        {
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node is XmlElement)
                {
                    switch (node.Name)
                    {
                        case "simpleValue":
                            return ((XmlElement)node).GetAttribute("value");
                        // Each "value" child is read recursively, because it holds its own
                        // simpleValue, arrayValue or structValue.
                        case "arrayValue":
                            LStringBuilder arrValues = new LStringBuilder();
                            foreach (XmlNode child in node.ChildNodes)
                            {
                                if (child is XmlElement && ((XmlElement)child).Name == "value")
                                {
                                    if (arrValues.Length > 0) { arrValues.Append(", "); }
                                    string repValue = ((XmlElement)child).GetAttribute("repetitionValue");
                                    string value = AbstractPLCopenXMLImportObject.ReadPPXValue((XmlElement)child, reporter);
                                    // A repetitionValue wraps the value in a repeat count:
                                    // repetitionValue 3 with value 0 and a later value 5 gives
                                    // "[3(0), 5]".
                                    if (string.IsNullOrEmpty(repValue))
                                    {
                                        arrValues.Append(value);
                                    }
                                    else
                                    {
                                        arrValues.Append(repValue + "(" + value + ")");
                                    }
                                }
                            }
                            return "[" + arrValues.ToString() + "]";
                        case "structValue":
                            // Members are written as name := value, for example "(x := 1, y :=
                            // 2)".
                            LStringBuilder structValues = new LStringBuilder();
                            foreach (XmlNode child in node.ChildNodes)
                            {
                                if (child is XmlElement && ((XmlElement)child).Name == "value")
                                {
                                    if (structValues.Length > 0) { structValues.Append(", "); }
                                    string memberName = ((XmlElement)child).GetAttribute("member");
                                    string value = AbstractPLCopenXMLImportObject.ReadPPXValue((XmlElement)child, reporter);
                                    structValues.Append(memberName + " := " + value);
                                }
                            }
                            return "(" + structValues.ToString() + ")";
                        default:
                            reporter.ReportError(Resources.ImportError_UnknownPPXValue);
                            return string.Empty;
                    }
                }
            }
            reporter.ReportError(Resources.ImportError_UnknownPPXValue);
            return string.Empty;
        }

        /// <summary>
        /// Builds a variable list whose opening keyword carries the CONSTANT, RETAIN and PERSISTENT
        /// flags read from the element's attributes, then delegates the body to
        /// ReadPPXVarListPlain.
        /// </summary>
        protected static string ReadPPXVarList(XmlElement element, string stOpener, string stCloser, bool bIgnoreName, out bool bPersistent, out IData[] addDataVarList, IPLCopenXMLImportReporter reporter)
        {
            string name = element.GetAttribute("name");
            // The name attribute is not used here; with bIgnoreName set, a non-empty name only
            // produces a warning.
            if (bIgnoreName && !string.IsNullOrEmpty(name)) 
            {
                reporter.ReportWarning(Resources.ImportWarning_PPXVarList_NameIgnored);
            }
            bool isConstant = false;
            try
            {
                // XmlConvert.ToBoolean accepts "true", "false", "1" and "0"; any other text is
                // reported, and the flag keeps its previous value.
                if (element.HasAttribute("constant")) { isConstant = XmlConvert.ToBoolean(element.GetAttribute("constant")); }
            }
            catch { reporter.ReportError(Resources.ImportError_PPXVarList_ConstantMalformed); }
            bool retain = false;
            try
            {
                if (element.HasAttribute("retain")) { retain = XmlConvert.ToBoolean(element.GetAttribute("retain")); }
            }
            catch { reporter.ReportError(Resources.ImportError_PPXVarList_RetainMalformed);}
            try
            {
                // nonretain is read after retain and overrides it: retain="true" with
                // nonretain="true" ends with retain false.
                if (element.HasAttribute("nonretain")) { retain = !XmlConvert.ToBoolean(element.GetAttribute("nonretain")); }
            }
            catch { reporter.ReportError(Resources.ImportError_PPXVarList_NonretainMalformed); }
            bPersistent = false;
            try
            {
                if (element.HasAttribute("persistent")) { bPersistent = XmlConvert.ToBoolean(element.GetAttribute("persistent")); }
            }
            catch { reporter.ReportError(Resources.ImportError_PPXVarList_PersistentMalformed); }
            try
            {
                // nonpersistent overrides persistent in the same way; the final value is also
                // returned through bPersistent.
                if (element.HasAttribute("nonpersistent")) { bPersistent = !XmlConvert.ToBoolean(element.GetAttribute("nonpersistent")); }
            }
            catch { reporter.ReportError(Resources.ImportError_PPXVarList_NonpersistentMalformed); }

            // Suffixes are added in a fixed order: a constant, retain list opened with "VAR"
            // becomes "VAR CONSTANT RETAIN".
            if (isConstant) { stOpener += " CONSTANT"; }
            if (retain) { stOpener += " RETAIN"; }
            if (bPersistent) { stOpener += " PERSISTENT"; }

            return AbstractPLCopenXMLImportObject.ReadPPXVarListPlain(element, stOpener, stCloser, out addDataVarList, reporter);
        }
        protected static string ReadPPXVarListPlain(XmlElement element, string stOpener, string stCloser, out IData[] addDataVarList, IPLCopenXMLImportReporter reporter)
        {
            // build var list
            LStringBuilder varList = new LStringBuilder();
            IEnumerable<string> attribs = AbstractPLCopenXMLImportObject.GetAttributesFromAddData(element);
            if (attribs != null)
            {
                foreach (string attrib in attribs) 
                {
                    varList.AppendLine(attrib);
                }
            }
            varList.Append(stOpener);
            varList.AppendLine();
            addDataVarList = GetAddData(element["addData"], reporter);
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node is XmlElement && node.Name == "variable")
                {
                    string name = ((XmlElement)node).GetAttribute("name");
                    string address = ((XmlElement)node).GetAttribute("address");
                    XmlElement typeElement = node["type"];
                    // A variable without a type is reported and left out; the rest of the list is
                    // still read.
                    if (typeElement == null) 
                    {
                        reporter.ReportError(Resources.ImportError_Variable_TypeMissing);
                        continue; 
                    }
                    string type = AbstractPLCopenXMLImportObject.ReadPPXDataType(typeElement, null, reporter);
                    string initVal = null;
                    // The initial value is optional; without one, initVal stays null and no " := "
                    // part is written.
                    if (node["initialValue"] != null) 
                    {
                        initVal = AbstractPLCopenXMLImportObject.ReadPPXValue(node["initialValue"], reporter);
                    }

                    // the input assignments
                    IEnumerable<string> iaAssignments = AbstractPLCopenXMLImportObject.GetInputAssignmentsFromAddData((XmlElement)node);

                    // the attributes
                    IEnumerable<string> attributes = AbstractPLCopenXMLImportObject.GetAttributesFromAddData((XmlElement)node);

                    // the doc comment
                    if (node["documentation"] != null)
                    {
                        // A variable's documentation becomes tab-indented "///" lines placed
                        // before its attribute lines and its declaration.
                        string doc = AbstractPLCopenXMLImportObject.ReadPPXFormattedText(node["documentation"]);                        
                        doc = AbstractPLCopenXMLImportObject.GetDocumentation(doc, true);
                        if (doc != null) 
                        {
                            varList.Append(doc);
                        }
                    }

                    // the variable declaration
                    LStringBuilder sb = new LStringBuilder();
                    if (attributes != null)
                    {
                        foreach (string attrib in attributes)
                        {
                            sb.AppendLine("\t" + attrib);
                        }
                    }
                    sb.Append("\t");
                    sb.Append(name);
                    // A non-empty address attribute adds an AT clause, for example "\tX AT %IX0.0:
                    // BOOL;".
                    if (!string.IsNullOrEmpty(address))
                    {
                        sb.Append(" AT " + address);
                    }
                    sb.Append(": ");
                    sb.Append(type);
                    // Input assignments appear in parentheses after the type, such as ": TON(PT :=
                    // T#5S)"; null means none, so no parentheses are written.
                    if (iaAssignments != null) 
                    {
                        // write ( ... , ... )
                        sb.Append("(");
                        bool first = true;
                        foreach (string argument in iaAssignments)
                        {
                            if (first) { first = false; }
                            else { sb.Append(", "); }
                            sb.Append(argument);
                        }
                        sb.Append(")");
                    }
                    // The initial value follows the type and any assignment list, and the line
                    // ends with a semicolon.
                    if (!string.IsNullOrEmpty(initVal)) { sb.Append(" := " + initVal); }
                    sb.Append(";");
                    string variableDecl = sb.ToString();

                    IData[] dataVarList = GetAddData(node["addData"], reporter);
                    if (dataVarList != null && dataVarList.Length > 0)
                    {
                        foreach (IPLCopenXMLAddDataReader reader in PLCopenXMLImportService.AddDataReaders)
                        {
                            // Each reader may rewrite the declaration line via ref; the list
                            // element's name is passed along as context.
                            reader.ReadAddDataVariable(dataVarList, element.Name, ref variableDecl, reporter);
                        }
                    }

                    // append it to the var list
                    varList.Append(variableDecl);
                    varList.AppendLine();
                }
                else if (node is XmlElement && node.Name == "documentation")
                {
                    // at the end
                    string text = AbstractPLCopenXMLImportObject.ReadPPXFormattedText((XmlElement)node);                    
                    text = AbstractPLCopenXMLImportObject.GetDocumentation(text, false);
                    if (text != null) 
                    {
                        varList.Insert(0, text);
                    }
                }
            }
            
            // The closer is appended without a trailing line break.
            varList.Append(stCloser);

            return varList.ToString();
        }
        /// <summary>
        /// Returns the text of the first element child of element, with "&lt;br /&gt;" in its inner
        /// XML replaced by CRLF; with no element child it returns an empty string.
        /// </summary>
        protected static string ReadPPXFormattedText(XmlElement element)
        {
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node is XmlElement)
                {
                    // The replacement writes InnerXml back, so the node in the loaded document is
                    // changed and a later read sees the already replaced text.
                    string innerXml = ((XmlElement)node).InnerXml;
                    if (innerXml.Contains("<br />")) 
                    {
                        ((XmlElement)node).InnerXml = innerXml.Replace("<br />", "\r\n");
                    } 
                    return ((XmlElement)node).InnerText;
                }
            }
            return string.Empty;
        }
     
     
        /// <summary>
        /// Collects input-assignment texts from addData "data" entries whose name ends in
        /// "/inputassignments"; returns null, not an empty list, when there are none, which callers
        /// use to leave out the parentheses.
        /// </summary>
        protected static IEnumerable<string> GetInputAssignmentsFromAddData(XmlElement element)
        {
            LList<string> assignments = null;
            if (element != null) 
            {
                foreach (XmlElement attributesElement in AbstractPLCopenXMLImportObject.GetPPXDataElements(element, "/inputassignments"))
                {
                    foreach (XmlNode node in attributesElement.ChildNodes)
                    {
                        if (node is XmlElement && node.Name == "InputAssignment")
                        {
                            string name = null;
                            if (node["Name"] != null) { name = node["Name"].InnerText; }
                            string value = null;
                            if (node["Value"] != null) { value = node["Value"].InnerText; }
                            // An assignment whose Value is missing or blank is dropped.
                            if (string.IsNullOrWhiteSpace(value))
                            {
                                continue;
                            }
                            string writeValue;
                            // Without a name the value is written alone, as a positional argument;
                            // with one, Name PT and Value T#5S give "PT := T#5S".
                            if (string.IsNullOrWhiteSpace(name))
                            {
                                writeValue = value;
                            }
                            else
                            {
                                writeValue = string.Format("{0} := {1}", name, value);
                            }

                            if (assignments == null)
                            {
                                assignments = new LList<string>();
                            }
                            assignments.Add(writeValue);
                        }
                    }
                }
            }
            return assignments;
        }
        protected static IEnumerable<string> GetAttributesFromAddData(XmlElement element)
        {
            LList<string> attributes = null;
            if (element != null)
            {
                foreach (XmlElement attributesElement in AbstractPLCopenXMLImportObject.GetPPXDataElements(element, "/attributes"))
                {
                    foreach (XmlNode node in attributesElement.ChildNodes)
                    {
                        if (node is XmlElement && node.Name == "Attribute")
                        {
                            string name = ((XmlElement)node).GetAttribute("Name");
                            string value = null;
                            // HasAttribute tells an absent Value from an empty one: Name "x" alone
                            // gives "{attribute 'x'}", while Value="" gives "{attribute 'x' :=
                            // ''}".
                            if (((XmlElement)node).HasAttribute("Value"))
                            {
                                value = ((XmlElement)node).GetAttribute("Value");
                            }

                            string attribute;
                            if (value == null)
                            {
                                attribute = string.Format("{{attribute '{0}'}}", name);
                            }
                            else
                            {
                                attribute = string.Format("{{attribute '{0}' := '{1}'}}", name, value);
                            }

                            if (attributes == null)
                            {
                                attributes = new LList<string>();
                            }
                            attributes.Add(attribute);
                        }
                    }
                }
            }
            return attributes;
        }
        protected static IEnumerable<string> GetAttributes(XmlElement element)
        {
            LList<string> attributes = null;
            if (element != null)
            {
                foreach (XmlNode node in element.ChildNodes)
                {
                    if (node is XmlElement && node.Name == "Attribute")
                    {
                        string name = ((XmlElement)node).GetAttribute("Name");
                        string value = null;
                        if (((XmlElement)node).HasAttribute("Value"))
                        {
                            value = ((XmlElement)node).GetAttribute("Value");
                        }

                        string attribute;
                        if (value == null)
                        {
                            attribute = string.Format("{{attribute '{0}'}}", name);
                        }
                        else
                        {
                            attribute = string.Format("{{attribute '{0}' := '{1}'}}", name, value);
                        }

                        if (attributes == null)
                        {
                            attributes = new LList<string>();
                        }
                        attributes.Add(attribute);
                    }
                }
            }
            return attributes;
        }
        /// <summary>
        /// Turns each line of the text into a "///" doc comment line, tab-indented on request, each
        /// followed by a line break; null or empty input gives null so callers can skip it.
        /// Example: "a\nb" with indent gives "\t///a" and "\t///b" lines.
        /// </summary>
        protected static string GetDocumentation(string ppxFormattedText, bool indent)
        {
            if (string.IsNullOrEmpty(ppxFormattedText))
            {
                return null;
            }
            LStringBuilder sb = new LStringBuilder();
            using (System.IO.StringReader sr = new System.IO.StringReader(ppxFormattedText))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    if (indent)
                    {
                        sb.Append("\t");
                    }
                    sb.Append("///");
                    sb.Append(line);
                    sb.AppendLine();
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Creates the implementation object for a body element: each recognized child creates a
        /// new body, and a later one replaces an earlier one; with no body found, an empty ST body
        /// is used.
        /// </summary>
        protected static IImplementationObject ReadPPXBody(XmlElement element, IObject owningObject, IPLCopenXMLImportReporter reporter)
        {
            IImplementationObject implObj = null;
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node is XmlElement)
                {
                    switch (node.Name)
                    {
                        case "FBD":
                            // FBD content is built into an NWL implementation object.
                            INWLImplementationObject fbdBody = (INWLImplementationObject)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(GUID_NWLIMPLEMENTATIONOBJECT);
                            AbstractPLCopenXMLImportObject.ReadFBDBody((XmlElement)node, fbdBody, reporter);
                            implObj = fbdBody;
                            break;
                        case "IL":
                        // IL and LD both go through the LD reader into an NWL implementation
                        // object.
                        case "LD":
                            INWLImplementationObject ldBody = (INWLImplementationObject)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(GUID_NWLIMPLEMENTATIONOBJECT);
                            AbstractPLCopenXMLImportObject.ReadLDBody((XmlElement)node, ldBody, reporter);
                            implObj = ldBody;
                            break;
                        case "SFC":
                            ISFCImplementationObject sfcBody = (ISFCImplementationObject)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(GUID_SFCIMPLEMENTATIONOBJECT);
                            // Categories and attributes are set up on the new SFC body before its
                            // content is read.
                            sfcBody.AddCategoriesAndAttributes();
                            AbstractPLCopenXMLImportObject.ReadSFCBody((XmlElement)node, sfcBody, reporter);
                            implObj = sfcBody;
                            break;
                        case "addData":
                            foreach (XmlNode xmlnode in node.ChildNodes)
                            {
                                // Each addData child whose first child is named CFC yields a CFC
                                // body; the owner is set before reading so the body is tied to
                                // owningObject while it is built.
                                if (xmlnode.FirstChild.Name == "CFC") 
                                {
                                    ICFCImplementationObject cfcBody = (ICFCImplementationObject)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(GUID_CFCIMPLEMENTATIONOBJECT);
                                    ((IEmbeddedObject)cfcBody).OwnerObject = owningObject;
                                    AbstractPLCopenXMLImportObject.ReadCFCBody((XmlElement)xmlnode.FirstChild, cfcBody, reporter);
                                    implObj = cfcBody;
                                }
                            }
                            //handled by data readers below
                            break;
                        case "ST":
                            STObject.ISTImplementationObject stBody = (STObject.ISTImplementationObject)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(GUID_STIMPLEMENTATIONOBJECT);
                            // The text document shares the owning object's unique id generator
                            // before the text is set, so ids created for it come from the owner.
                            stBody.TextDocument.SetUniqueIdGenerator(owningObject.UniqueIdGenerator);
                            AbstractPLCopenXMLImportObject.ReadSTBody((XmlElement)node, stBody, reporter);
                            implObj = stBody;
                            break;
                        // Body documentation is dropped with a warning.
                        case "documentation":
                            // IL-bodies cannot handle comments, so it has to be {} comment; moreover, we 
                            // don't know, in which direction we are blocked, so ignore the comment at all
                            reporter.ReportWarning(Resources.ImportWarning_Body_DocumentationIgnored);
                            break;
                    }
                }
            }

            // Callers get a body object even when the element holds no supported body.
            if (implObj == null)
            {
                implObj = (IImplementationObject)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(GUID_STIMPLEMENTATIONOBJECT);
            }

            IData[] datas = GetAddData(element["addData"], reporter);
            if (datas != null && datas.Length > 0)
            {
                foreach (IPLCopenXMLAddDataReader reader in PLCopenXMLImportService.AddDataReaders)
                {
                    // Body-level addData readers run last and may replace implObj through ref, one
                    // reader after another.
                    reader.ReadAddDataBody(datas, ref implObj, reporter);
                }
            }
            return implObj;
        }
       
        /// <summary>
        /// The ST text is read as formatted text, with "&lt;br /&gt;" turned into line breaks, and
        /// replaces the whole document text.
        /// </summary>
        protected static void ReadSTBody(XmlElement element, STObject.ISTImplementationObject implObj, IPLCopenXMLImportReporter reporter)
        {
            string text = AbstractPLCopenXMLImportObject.ReadPPXFormattedText(element);
            implObj.TextDocument.Text = text;
        }
        /// <summary>
        /// The FBD class parses the element, and Build then fills the given NWL object.
        /// </summary>
        protected static void ReadFBDBody(XmlElement element, INWLImplementationObject implObj, IPLCopenXMLImportReporter reporter)
        {
            FBD fbd = new FBD(element, reporter);
            fbd.Build(implObj, reporter);
        }
        /// <summary>
        /// LD parses the element, and Build fills the given NWL object.
        /// </summary>
        protected static void ReadLDBody(XmlElement element, INWLImplementationObject implObj, IPLCopenXMLImportReporter reporter)
        {
            PELTELOR.ElreVia.PLCopenXML.LD ld = new LD(element, reporter);
            ld.Build(implObj, reporter);
        }
        /// <summary>
        /// CFC parses the element, and Build fills the given CFC object.
        /// </summary>
        protected static void ReadCFCBody(XmlElement element, CFCObject.ICFCImplementationObject implObj, IPLCopenXMLImportReporter reporter)
        {
            CFC cfc = new CFC(element, reporter);
            cfc.Build(implObj, reporter);
        }
        /// <summary>
        /// SFC parses the element, and Build fills the given SFC object.
        /// </summary>
        protected static void ReadSFCBody(XmlElement element, SFCObject.ISFCImplementationObject implObj, IPLCopenXMLImportReporter reporter)
        {
            SFC sfc = new SFC(element, reporter);
            sfc.Build(implObj, reporter);
        }
        #endregion

        #region details
        /// <summary>
        /// Lazily yields every element child of each addData "data" entry whose name attribute ends
        /// with name, so "/buildproperties" matches any data name ending in that suffix, whatever
        /// its prefix; yields nothing without an addData child.
        /// </summary>
        protected internal static IEnumerable<XmlElement> GetPPXDataElements(XmlElement element, string name)
        {
            XmlElement addDataElement = element["addData"];
            if (addDataElement == null) { yield break; }

            foreach (XmlNode dataNode in addDataElement.ChildNodes) 
            {
                // Text and comment nodes, and elements other than "data", are skipped.
                if (!(dataNode is XmlElement) || dataNode.Name != "data") { continue; }
                // The suffix check uses string.EndsWith with the current culture, which is
                // case-sensitive.
                if (!((XmlElement)dataNode).GetAttribute("name").EndsWith(name)) { continue; }

                foreach (XmlNode ppxNode in dataNode.ChildNodes)
                {
                    if (!(ppxNode is XmlElement)) { continue; }

                    yield return (XmlElement)ppxNode;
                }
            }
        }
        #endregion

        #region IComparable<IPLCopenXMLImportObject> Members
        /// <summary>
        /// Orders nodes by Name, ordinal and ignoring case, so "abc" and "ABC" compare as equal;
        /// other must not be null, since its Name is read.
        /// </summary>
        public virtual int CompareTo(IPLCopenXMLImportObject other)
        {
            return string.Compare(this.Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
    }
}
