/*
 * Imports a Libraries element into the library manager object that sits directly under the given
 * parent. Import reads each Library child's name, namespace, flags, placeholder settings and
 * literal parameters, and passes them to AddLibrary. AddLibrary finds or creates the library
 * manager object, skips libraries that already exist, and adds a managed or placeholder item.
 * Afterwards the element's customer add-data is applied to that library manager object, which is
 * created if no Library child produced one. Name is the factory's name and is shared by every
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;

using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.LibManObject;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.PLCopenXML
{
    internal class LibrariesPLCopenXMLImportObject : AbstractPLCopenXMLImportObject
    {

        /// <summary>
        /// Filled in the static constructor from the factory; it serves both as Name and as the
        /// object name whenever a library manager object is created here.
        /// </summary>
        private static string s_stName;
        private static IObjectFactory s_objectFactory;
        private static readonly Guid GUID_LIBMANOBJECT;
        /// <summary>
        /// Default resolver for placeholders that give no ResolverGuid. AddLibrary also accepts
        /// this value on items that cannot store a resolver.
        /// </summary>
        private static readonly Guid GUID_PLACEHOLDERRESOLUTION;

        /// <summary>
        /// The factory must be assigned before s_stName, because s_stName reads the factory's Name.
        /// </summary>
        static LibrariesPLCopenXMLImportObject()
        {
            s_objectFactory = SystemInstances.ObjectMgr.ObjectFactoryManager.GetFactory(new Guid("{0D8EDE18-D6B2-4ca1-B541-41D7623886A8}"));
            GUID_LIBMANOBJECT = new Guid("{ADB5CB65-8E1D-4a00-B70A-375EA27582F3}");
            GUID_PLACEHOLDERRESOLUTION = new Guid("{b303f5ce-75ff-4668-a777-7da8debb449c}");
            s_stName = s_objectFactory.Name;
        }

        internal LibrariesPLCopenXMLImportObject(IPLCopenXMLImportObject parent, XmlElement rootElement)
            : base(parent, rootElement)
        {
        }

        public override IPLCopenXMLImportObject[] Children
        {
            get { return null; }
        }

        public override PLCopenXMLObjectType Type
        {
            get { return PLCopenXMLObjectType.Libraries; }
        }

        public override string Name
        {
            get
            {
                return s_stName;
            }
        }

        public override Guid Import(int nProjectHandle, Guid parentObjectGuid, IPLCopenXMLImportReporter reporter)
        {
            // Only element children named Library count; text, comments and other elements are
            // skipped.
            foreach (XmlNode n in RootElement.ChildNodes)
            {
                if (n.Name == "Library" && n.NodeType == XmlNodeType.Element)
                {
                    XmlElement libraryElement = (XmlElement)n;
                    
                    // Name and Namespace are required. A missing one throws, which ends the whole
                    // import, and libraries added in earlier iterations stay in the project.
                    if (!libraryElement.HasAttribute("Name"))
                    {
                        throw new XmlSchemaException(Properties.Resources.ImportError_Library_NameMissing);
                    }

                    string name = libraryElement.GetAttribute("Name");

                    if (!libraryElement.HasAttribute("Namespace"))
                    {
                        throw new XmlSchemaException(Properties.Resources.ImportError_Library_NamespaceMissing);
                    }

                    string stNamespace = libraryElement.GetAttribute("Namespace");

                    bool hideWhenReferencedAsDependency = false;

                    // Each flag is optional and defaults to false. XmlConvert.ToBoolean accepts
                    // only XML boolean forms such as "true", "false", "1" or "0". Anything else,
                    // such as "yes", throws, and the catch turns that into a schema error that
                    // names the flag.
                    try
                    {
                        if (libraryElement.HasAttribute("HideWhenReferencedAsDependency"))
                            hideWhenReferencedAsDependency = XmlConvert.ToBoolean(libraryElement.GetAttribute("HideWhenReferencedAsDependency"));
                    }
                    catch
                    {
                        throw new XmlSchemaException(Properties.Resources.ImportError_Library_HideWhenReferencedAsDependencyMalformed);
                    }

                    bool publishSymbolsInContainer = false;
                    try
                    {
                        if (libraryElement.HasAttribute("PublishSymbolsInContainer"))
                            publishSymbolsInContainer = XmlConvert.ToBoolean(libraryElement.GetAttribute("PublishSymbolsInContainer"));
                    }
                    catch
                    {
                        throw new XmlSchemaException(Properties.Resources.ImportError_Library_PublishSymbolsInContainerMalformed);
                    }

                    bool systemLibrary = false;
                    try
                    {
                        if (libraryElement.HasAttribute("SystemLibrary"))
                            systemLibrary = XmlConvert.ToBoolean(libraryElement.GetAttribute("SystemLibrary"));
                    }
                    catch
                    {
                        throw new XmlSchemaException(Properties.Resources.ImportError_Library_SystemLibraryMalformed);
                    }

                    bool linkAll = false;
                    try
                    {
                        if (libraryElement.HasAttribute("LinkAllContent"))
                            linkAll = XmlConvert.ToBoolean(libraryElement.GetAttribute("LinkAllContent"));
                    }
                    catch
                    {
                        throw new XmlSchemaException(Properties.Resources.ImportError_Library_LinkAllContentMalformed);
                    }

                    // A leading "#" marks a placeholder library; AddLibrary strips it, so "#Lib"
                    // becomes the placeholder name "Lib".
                    bool placeholder = name.StartsWith("#");
                    string defaultResolution = null;
                    Guid resolverGuid = GUID_PLACEHOLDERRESOLUTION;
                    if (placeholder)
                    {
                        // Placeholders must name a DefaultResolution. ResolverGuid is optional,
                        // and a value the Guid constructor cannot parse becomes a schema error.
                        // For non-placeholders defaultResolution stays null and the default
                        // resolver is passed along but not used.
                        if (!libraryElement.HasAttribute("DefaultResolution"))
                        {
                            throw new XmlSchemaException(Properties.Resources.ImportError_Library_DefaultResolutionMissing);
                        }
                        defaultResolution = libraryElement.GetAttribute("DefaultResolution");
                        try
                        {
                            if (libraryElement.HasAttribute("ResolverGuid"))
                            {
                                resolverGuid = new Guid(libraryElement.GetAttribute("ResolverGuid"));
                            }
                        }
                        catch
                        {
                            throw new XmlSchemaException(Properties.Resources.ImportError_Library_ResolverGuidMalformed);
                        }
                    }

                    // Parameters are keyed by name, so a repeated Name keeps the last value. A
                    // missing or empty Value adds no entry.
                    LDictionary<string, IExpression> parameters = new LDictionary<string, IExpression>();
                    if (libraryElement["Parameters"] != null)
                    {
                        foreach (XmlNode pn in libraryElement["Parameters"].ChildNodes)
                        {
                            if (pn.Name == "Parameter" && pn.NodeType == XmlNodeType.Element)
                            {
                                XmlElement parmElement = (XmlElement)pn;
                                if (!parmElement.HasAttribute("Name"))
                                {
                                    throw new XmlSchemaException("ImportError_Parameter_NameMissing");
                                }
                                string pName = parmElement.GetAttribute("Name");
                                string pValue = parmElement.GetAttribute("Value");
                                if (!string.IsNullOrEmpty(pValue))
                                {
                                    // The value is parsed as a single operand. Only literal
                                    // expressions are kept; anything else, such as an identifier
                                    // or an operator expression, is dropped without a report.
                                    IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(pValue, false, false, false, false);
                                    IParser parser = SystemInstances.LanguageModelMgr.CreateParser(scanner);
                                    IExpression iexpr = parser.ParseOperand();
                                    if (iexpr is ILiteralExpression)
                                    {
                                        parameters[pName] = iexpr;
                                    }
                                }
                            }
                        }
                    }

                    // AddLibrary scans all project objects again on every call to find the library
                    // manager object.
                    AddLibrary(nProjectHandle, parentObjectGuid, name, stNamespace, hideWhenReferencedAsDependency, publishSymbolsInContainer, systemLibrary, defaultResolution, resolverGuid, linkAll, parameters);
                }
            }

            // apply addData to the library manager object below the parent object
            {
                // Applies add-data to the first library manager object whose parent is
                // parentObjectGuid. That object is opened for modification and always handed back
                // through SetObject in the finally block.
                Guid libmangroup = Guid.Empty;
                foreach (Guid objectGuid in SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle))
                {
                    IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);

                    if (typeof(ILibManObject).IsAssignableFrom(metaObjectStub.ObjectType) && metaObjectStub.ParentObjectGuid == parentObjectGuid)
                    {
                        IMetaObject obj = null;
                        try
                        {
                            obj = SystemInstances.ObjectMgr.GetObjectToModify(metaObjectStub.ProjectHandle, metaObjectStub.ObjectGuid);
                            ReadCustomerAddData(RootElement["addData"], obj.Object, PLCopenXMLObjectType.Libraries, reporter);
                        }
                        finally
                        {
                            SystemInstances.ObjectMgr.SetObject(obj, true, null);
                        }
                        libmangroup = objectGuid;
                        break;
                    }
                }
                // Reached only when no library manager object exists, for example when the element
                // has no Library children. One is created so the add-data still has a target, and
                // the add-data is applied before insertion.
                if (libmangroup == Guid.Empty)
                {
                    ILibManObject libObj = (ILibManObject)ComponentManager.Singleton.CreateInstance(GUID_LIBMANOBJECT);
                    ReadCustomerAddData(RootElement["addData"], libObj, PLCopenXMLObjectType.Libraries, reporter);
                    libmangroup = SystemInstances.ObjectMgr.AddObject(nProjectHandle, parentObjectGuid, Guid.NewGuid(), libObj, s_stName, -1);
                }
            }

            // Returns Guid.Empty even when objects were created.
            return Guid.Empty;
        }

        /// <summary>
        /// Adds one library to the library manager object under parentObjectGuid, creating that
        /// object first if needed. It checks for duplicates on a read-only view and opens the
        /// object for modification only when the library is new. An optional setting that the
        /// created item's interfaces cannot hold causes NotSupportedException only when its value
        /// differs from the default.
        /// </summary>
        private static void AddLibrary(int nProjectHandle, Guid parentObjectGuid, string stName, string stNamespace, bool bHideWhenReferencedAsDependency, bool bPublishSymbolsInContainer, bool bSystemLibrary, string stDefaultResolution, Guid resolverGuid, bool bLinkAll, IDictionary<string, IExpression> parameters)
        {
            Guid libmangroup = Guid.Empty;

            // find libmangroup
            foreach (Guid objectGuid in SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle))
            {
                IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);

                if (typeof(ILibManObject).IsAssignableFrom(metaObjectStub.ObjectType) && metaObjectStub.ParentObjectGuid == parentObjectGuid)
                {
                    libmangroup = objectGuid;
                    break;
                }
            }

            // create libmangroup if not exist
            if (libmangroup == Guid.Empty)
            {
                ILibManObject libObj = (ILibManObject)ComponentManager.Singleton.CreateInstance(GUID_LIBMANOBJECT);
                // The new library manager object gets s_stName as its name and a fresh Guid.
                libmangroup = SystemInstances.ObjectMgr.AddObject(nProjectHandle, parentObjectGuid, Guid.NewGuid(), libObj, s_stName, -1);
            }

            // add library unless it already exists
            {
                if (stName.StartsWith("#"))
                {
                    // A placeholder counts as a duplicate when its PlaceholderName matches the
                    // name without "#", ignoring case. If the existing item supports
                    // IPlaceholderLibManItem2, its resolver Guid must also match; otherwise the
                    // name alone decides.
                    IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, libmangroup);
                    ILibManObject libmangroupObj = (mo == null) ? null : mo.Object as ILibManObject;

                    if (libmangroupObj != null)
                    {
                        foreach (ILibManItem lib in libmangroupObj.GetAllLibraries(false))
                        {
                            IPlaceholderLibManItem phlib = lib as IPlaceholderLibManItem;
                            if (phlib != null && string.Compare(phlib.PlaceholderName, stName.Substring(1), StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                if (!(phlib is IPlaceholderLibManItem2) || ((IPlaceholderLibManItem2)phlib).ResolverGuid == resolverGuid)
                                    return; // already exists
                            }
                        }
                    }

                    try
                    {
                        // If GetObjectToModify throws, mo still holds the read-only object, and
                        // the IsToModify check in the finally block keeps it from being written
                        // back.
                        mo = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, libmangroup);
                        ILibManObject3 libmangroupObj3 = mo.Object as ILibManObject3;
                        // Creating placeholders needs ILibManObject3. The exception is thrown
                        // inside the try, so the finally block still hands the opened object back.
                        if (libmangroupObj3 == null)
                            throw new NotSupportedException("This operation requires ILibManObject3.");

                        IPlaceholderLibManItem plitem = libmangroupObj3.CreatePlaceholderLibManItem(stName.Substring(1), stDefaultResolution, -1) as IPlaceholderLibManItem;
                        // If the created item is not an IPlaceholderLibManItem, nothing is added
                        // and no error is raised.
                        if (plitem != null)
                        {
                            plitem.Namespace = stNamespace;

                            // Each optional setting is applied only when the item implements the
                            // matching interface. Otherwise a non-default value throws: with
                            // bSystemLibrary false, a missing IExtendedLibManItemAttributes2
                            // passes, but with true it throws.
                            if (plitem is IExtendedLibManItemAttributes)
                            {
                                ((IExtendedLibManItemAttributes)plitem).HideWhenReferencedAsDependency = bHideWhenReferencedAsDependency;
                                ((IExtendedLibManItemAttributes)plitem).PublishSymbolsInContainer = bPublishSymbolsInContainer;
                            }
                            else
                            {
                                if (bHideWhenReferencedAsDependency || bPublishSymbolsInContainer)
                                    throw new NotSupportedException("Setting 'HideWhenReferencedAsDependency' or 'PublishSymbolsInContainer' requires at least IExtendedLibManItemAttributes.");
                            }
                            if (plitem is IExtendedLibManItemAttributes2)
                            {
                                ((IExtendedLibManItemAttributes2)plitem).SystemLibrary = bSystemLibrary;
                            }
                            else
                            {
                                if (bSystemLibrary)
                                    throw new NotSupportedException("Adding a placeholder as system library requires at least IExtendedLibManItemAttributes2.");
                            }
                            if (plitem is IPlaceholderLibManItem2)
                            {
                                ((IPlaceholderLibManItem2)plitem).ResolverGuid = resolverGuid;
                            }
                            else
                            {
                                // A resolver that differs from the default can only be stored on
                                // IPlaceholderLibManItem2.
                                if (resolverGuid != GUID_PLACEHOLDERRESOLUTION)
                                    throw new NotSupportedException("Specifying a resolver GUID requires at least IPlaceholderLibManItem2.");
                            }
                            if (plitem is IExtendedLibManItemAttributes3)
                            {
                                ((IExtendedLibManItemAttributes3)plitem).LinkAllContent = bLinkAll;
                            }
                            else
                            {
                                if (bLinkAll)
                                    throw new NotSupportedException("Link all requires at least IExtendedLibManAttributes3.");
                            }

                            // Parameters are written key by key into the dictionary returned by
                            // GetParameterValues. If the item lacks ILibManItem3 or returns no
                            // dictionary, only a non-empty parameter set throws.
                            if (plitem is ILibManItem3 && ((ILibManItem3)plitem).GetParameterValues() != null && parameters != null)
                            {
                                foreach (var kv in parameters)
                                {
                                    ((ILibManItem3)plitem).GetParameterValues()[kv.Key] = kv.Value;
                                }
                            }
                            else
                            {
                                if (parameters != null && parameters.Count > 0)
                                    throw new NotSupportedException("Parameters require at least ILibManItem3.");
                            }

                            // Add runs after every setting, so an exception from any setting means
                            // the item is never added.
                            libmangroupObj3.Add(plitem);
                        }
                    }
                    finally
                    {
                        if (mo != null && mo.IsToModify)
                            SystemInstances.ObjectMgr.SetObject(mo, true, null);
                    }
                }
                else
                {
                    // The managed branch compares the full name, including any prefix, against
                    // existing library names, ignoring case, and treats a match as already
                    // present.
                    IMetaObject mo = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, libmangroup);
                    ILibManObject libmangroupObj = (mo == null) ? null : mo.Object as ILibManObject;

                    if (libmangroupObj != null)
                        foreach (ILibManItem lib in libmangroupObj.GetAllLibraries(false))
                            if (string.Compare(lib.Name, stName, StringComparison.OrdinalIgnoreCase) == 0)
                                return; // already exsits
                    try
                    {
                        mo = SystemInstances.ObjectMgr.GetObjectToModify(nProjectHandle, libmangroup);
                        // Managed items need ILibManObject2; the settings below follow the same
                        // ladder as the placeholder branch, but without a resolver Guid.
                        ILibManObject2 libmangroupObj2 = mo.Object as ILibManObject2;
                        if (libmangroupObj2 == null)
                            throw new NotSupportedException("This operation requires ILibManObject2.");
                        ILibManItem item = libmangroupObj2.CreateManagedLibManItem(stName, -1);
                        item.Namespace = stNamespace;

                        if (item is IExtendedLibManItemAttributes)
                        {
                            ((IExtendedLibManItemAttributes)item).HideWhenReferencedAsDependency = bHideWhenReferencedAsDependency;
                            ((IExtendedLibManItemAttributes)item).PublishSymbolsInContainer = bPublishSymbolsInContainer;
                        }
                        else
                        {
                            if (bHideWhenReferencedAsDependency || bPublishSymbolsInContainer)
                                throw new NotSupportedException("Setting 'HideWhenReferencedAsDependency' or 'PublishSymbolsInContainer' requires at least IExtendedLibManItemAttributes.");
                        }
                        if (item is IExtendedLibManItemAttributes2)
                        {
                            ((IExtendedLibManItemAttributes2)item).SystemLibrary = bSystemLibrary;
                        }
                        else
                        {
                            if (bSystemLibrary)
                                throw new NotSupportedException("Adding a library as system library requires at least IExtendedLibManItemAttributes2.");
                        }
                        if (item is IExtendedLibManItemAttributes3)
                        {
                            ((IExtendedLibManItemAttributes3)item).LinkAllContent = bLinkAll;
                        }
                        else
                        {
                            if (bLinkAll)
                                throw new NotSupportedException("Link all requires at least IExtendedLibManAttributes3.");
                        }

                        if (item is ILibManItem3 && ((ILibManItem3)item).GetParameterValues() != null && parameters != null)
                        {
                            foreach (var kv in parameters)
                            {
                                ((ILibManItem3)item).GetParameterValues()[kv.Key] = kv.Value;
                            }
                        }
                        else
                        {
                            if (parameters != null && parameters.Count > 0)
                                throw new NotSupportedException("Parameters require at least ILibManItem3.");
                        }

                        // As above, the item joins the library manager object only after all
                        // settings succeed.
                        libmangroupObj2.Add(item);
                    }
                    finally
                    {
                        if (mo != null && mo.IsToModify)
                            SystemInstances.ObjectMgr.SetObject(mo, true, null);
                    }
                }
            }
        }

        protected override IObjectFactory ObjectFactory
        {
            get { return s_objectFactory; }
        }

        /// <summary>
        /// Only a missing parent or an application object is accepted as the parent.
        /// </summary>
        public override bool AcceptsParentObject(IObject obj)
        {
            return (obj == null) || (obj is IApplicationObject);
        }
    }
}
