/*
 * Wraps a core project, known only by its integer handle, as a project object for scripts. Every
 * property and command looks up the live project, session or object manager again through that
 * handle, so the wrapper holds no project state of its own. Navigation walks the project-structure
 * nodes and wraps them for the script. PLCopenXML export, native export and native import use
 * services created through the component manager and pick the newest service interface the
 * instance offers. Export first caches the service's export-object trees, then marks the chosen
 * objects and any required parents, then writes the result to a string or a file; import checks
 * the file's top-level objects against the target parent, then flattens them.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Commands;

using SI = PELTELOR.ElreVia.Core.SystemInstances;
using PELTELOR.ElreVia.Core.Components;

using PELTELOR.ElreVia.ScriptEngine;
using PELTELOR.ElreVia.ScriptEngine.BasicFunctionality;
using PELTELOR.ElreVia.PLCopenXML;

using PELTELOR.ElreVia.UserManagement;
using PELTELOR.ElreVia.Core.Printing;
using PELTELOR.ElreVia.ProjectArchive;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.Utilities;
#endregion

namespace PELTELOR.ElreVia.ScriptDriverProjects
{
    /// <summary>
    /// Equality and hash code depend only on the handle, so two wrappers created for the same
    /// project compare equal and hash alike.
    /// </summary>
    internal sealed class ScriptProject
    :
        TreeObject<IScriptProject>,
        IScriptProject8
    {
        #region Lifecycle

        /// <summary>
        /// Stores the handle and creates an extended object for this instance through the script
        /// engine; that Extender is returned by project and passed as the parent when child objects
        /// are wrapped.
        /// </summary>
        internal ScriptProject(int iHandle)
        {
            this._handle = iHandle;
            this.Extender = Common.ScriptEngine.CreateExtendedObject<IScriptProject>(this);
        }

        /// <summary>
        /// Only the project's handle is kept, so later changes to the core project are seen through
        /// fresh lookups rather than through this reference.
        /// </summary>
        internal ScriptProject(IProject project)
        :
            this(project.Handle)
        {}

        #endregion

        #region IScriptProject Members

        // IScriptTreeObject specifics

        public override IExtendedObject<IScriptProject> project { get { return this.Extender; } }

        /// <summary>
        /// Fixed for the wrapper's lifetime; it is the only link to the core project.
        /// </summary>
        public override int handle { get { return this._handle; } }

        // BaseObject Specifcs

        public bool dirty { get { return this.CoreProject.Dirty; } }

        /// <summary>
        /// Like dirty, this reads through CoreProject, which looks the project up by handle on
        /// every access.
        /// </summary>
        public bool primary { get { return this.CoreProject.Primary; } }

        public bool library { get { return this.CoreProject.Library; } }

        public string path { get { return this.CoreProject.Path; } }

        public IExtendedObject<IScriptObject> active_application
        {
            get
            {
                // Wraps the guid of the core project's active application as a script object whose
                // parent is this project's Extender.
                return ScriptDriverProjects.Instance.CreateScriptObject(this.Extender, this.CoreProject.ActiveApplication);
            }
            set
            {
                // Only the guid of the script object's base object is stored; the wrapper passed
                // in is not kept.
                this.CoreProject.ActiveApplication = value.BaseObject.guid;
            }
        }

        #endregion

        #region IScriptTreeObject inherited methods

        /// <summary>
        /// The first name is matched among the top-level nodes, and the remaining names, from index
        /// 1 on, descend one level each; an empty array makes namePath[0] throw.
        /// </summary>
        public override IList<IExtendedObject<IScriptObject>> find(params string[] namePath)
        {
            return this.Wrap(this.FindPath(this.ProjectStructure.GetNodes(), namePath[0], namePath, 1));
        }

        /// <summary>
        /// With recursive set, the whole tree is searched by name; otherwise only the top-level
        /// nodes are matched.
        /// </summary>
        public override IList<IExtendedObject<IScriptObject>> find(string stName, bool recursive)
        {
            if (recursive)
                return this.Wrap(this.FindRecursive(this.ProjectStructure.GetNodes(), stName));

            return this.Wrap(this.Match(this.ProjectStructure.GetNodes(), stName));
        }

        /// <summary>
        /// GetAllNodes yields every node in the tree, GetNodes only the direct children of the
        /// project root.
        /// </summary>
        public override IList<IExtendedObject<IScriptObject>> get_children(bool bRecursive)
        {
            if (bRecursive)
                return this.Wrap(this.ProjectStructure.GetAllNodes());

            return this.Wrap(this.ProjectStructure.GetNodes());
        }

        /// <summary>
        /// A project is always the top of its tree, whatever its contents.
        /// </summary>
        public override bool is_root { get { return true; } }

        public void close()
        {
            this.CoreProject.Close();
        }

        /// <summary>
        /// Saves the core project and, where the project supports it, records that the save was
        /// explicit.
        /// </summary>
        public void save()
        {
            // The project is fetched once, so the save and the flag below act on the same
            // instance.
            IProject p = this.CoreProject;
            p.Save();
            // When the script explicitly saves the project, the dialog for saving before project encryption 
            // is not shown.
            IProject5 encryption = p as IProject5;
            // A project that does not implement IProject5 is saved without the flag.
            if (encryption != null)
                encryption.ExplicitlySaved = true;
        }

        /// <summary>
        /// A null password leaves encryption unchanged, an empty string turns it off, and any other
        /// string turns it on with that password; for example, passing "" disables encryption
        /// before the file at stPath is written.
        /// </summary>
        public void save_as(string stPath, string stPassword)
        {
            if (stPassword != null)
            {
                if (stPassword.Equals(String.Empty))
                    Common.ObjectManager.DisableEncryption(this.handle);
                else
                    Common.ObjectManager.EnableEncryption(this.handle, stPassword);
            }

            // The path is set before save() so the save writes to the new location, with the
            // encryption setting chosen above.
            this.CoreProject.Path = stPath;

            this.save();            
        }

        public void save_archive(string stArchiveFile)
        {
            // Uses the default archive categories, with no comment and no extra files.
            this.SaveArchive(stArchiveFile, ScriptProjectArchiveCategories.Default, null, null);
        }

        public void document(params IExtendedObject<IScriptObject>[] objects)
        {
            // The cast sends the call to the IEnumerable overload; without it the params overload
            // would call itself.
            this.document((IEnumerable<IExtendedObject<IScriptObject>>)objects);
        }

        public void document(IEnumerable<IExtendedObject<IScriptObject>> objects)
        {
            // Printing needs a UI frame, so without one the call throws before any plug-in is
            // looked up.
            if (SI.Engine.Frame == null)
                throw new InvalidOperationException(Resource1.PrintingNotSupportedInNoUIMode);
            // The first installed IDocumentService plug-in is used; with none installed the call
            // throws.
            Guid[] plugins = ComponentManager.Singleton.PlugInCache.GetTypes(typeof(IDocumentService).FullName, null);
            if (plugins.Length == 0)
                throw new InvalidOperationException(Resource1.NoIDocumentServiceInstalled);
            IDocumentService service = (IDocumentService)ComponentManager.Singleton.InstanceFactory.CreateInstance(plugins[0], null);
            List<Guid> guids = new List<Guid>();
            // The guids are passed to the service in the order the objects were given.
            foreach(IExtendedObject<IScriptObject> o in objects)
                guids.Add(o.BaseObject.guid);
            service.Document(guids.ToArray(), true, true);
        }

        public string export_xml(IExportReporter reporter, IEnumerable<IExtendedObject<IScriptObject>> objects, string stPath, bool bRecursive)
        {
            // Exports with folder structure and plain-text declarations both turned off.
            return this.export_xml(reporter, objects, stPath, bRecursive, false, false);
        }

        public void import_xml(IImportReporter reporter, string stDataOrPath)
        {
            // Guid.Empty as parent imports at the project root, without folder structure.
            ScriptProject.ImportXml(reporter, stDataOrPath, this.handle, Guid.Empty, false);
        }

        // Extended export_xml()

        public string export_xml(IExportReporter reporter, IEnumerable<IExtendedObject<IScriptObject>> objects, string stPath, bool bRecursive, bool bExportFolderStructure)
        {
            // Same as the full export_xml with plain-text declarations turned off.
            return this.export_xml(reporter, objects, stPath, bRecursive, bExportFolderStructure, false);
        }

        public void import_xml(IImportReporter reporter, string stDataOrPath, bool bImportFolderStructure)
        {
            ScriptProject.ImportXml(reporter, stDataOrPath, this.handle, Guid.Empty, bImportFolderStructure);
        }

        /// <summary>
        /// Collects the nodes of the given objects, and their descendants when includeChildren is
        /// set, and exports them in one native export.
        /// </summary>
        public void export_native(IEnumerable<IExtendedObject<IScriptObject>> objects, string destination, bool includeChildren, bool oneFilePerSubtree, string profileName, INativeExportReporter reporter)
        {
            Set<IPSNode> nodes = new Set<IPSNode>();
            foreach (IExtendedObject<IScriptObject> o in objects)
            {
                // Every object must belong to this project; the first one that does not stops the
                // whole export, and nodes collected so far are not written.
                if(o.BaseObject.handle != this.handle)
                    throw new InvalidOperationException(Resource1.AllExportedObjectsMustBeFromTheSameProject);

                IPSNode node = this.ProjectStructure.FindNode(o.BaseObject.guid, true);
                // The Set keeps each node once, so overlapping subtrees, such as a folder and one
                // of its children, are exported once.
                nodes.Add(node);
                if (includeChildren)
                    this.AddChildren(nodes, node);
            }

            this.ExportNative(reporter, nodes, destination, oneFilePerSubtree, profileName);
        }

        /// <summary>
        /// An error-catching message service is installed for the whole import and disposed
        /// afterwards; errors it collects end the call with an exception carrying the collected
        /// message.
        /// </summary>
        public NativeImportResult import_native(IEnumerable<string> filenames, NativeImportFilter filter, INativeImportHandler handler)
        {
            using (IErrorCatchingMessageService messageService = MessageServiceHandler.InstallMessageService())
            {
                INativeXmlImportService service = (INativeXmlImportService)ComponentManager.Singleton.InstanceFactory.CreateInstance(Common.NativeImportGuid, null);
                // Errors are set to be thrown and collected only when the service implements the
                // second interface; older services keep their own handling.
                if (service is INativeXmlImportService2)
                    (service as INativeXmlImportService2).ErrorHandling = ErrorHandling.ThrowError | ErrorHandling.CollectErrors;
                EntryFilter effilter = WrapEntryFilter(filter);
                // Progress and questions from the import are sent to the script's handler, with
                // this project's Extender passed along.
                INativeImportProgressReporter reporter = NativeImportProgressReporter.Wrap(handler, this.Extender);
                NativeXmlImportResult result = service.Import(this.handle, filenames, effilter, reporter);
                if (!String.IsNullOrEmpty(messageService.ErrorMessage))
                    throw new Exception(messageService.ErrorMessage);
                return (NativeImportResult)result;
            }
        }

        public NativeImportResult import_native(string filename, NativeImportFilter filter, INativeImportHandler handler)
        {
            // Wraps the one file name in an array and uses the multi-file overload.
            return this.import_native(new[] { filename }, filter, handler);
        }

        #endregion

        #region Private parts

        /// <summary>
        /// Turns a script filter into the import service's entry filter; a null filter yields a
        /// delegate that returns the input array unchanged.
        /// </summary>
        internal static EntryFilter WrapEntryFilter(NativeImportFilter filter)
        {
            if (filter == null)
                return delegate(ISVObjectStreamEntry[] entries)
                {
                    return entries;
                };
            return delegate(ISVObjectStreamEntry[] entries)
            {
                // Each entry is passed to the script filter as its name, object guid, the full
                // type name of its object and a tuple of its path; entries keep their order, so
                // three entries with the filter true for the first and third give a two-element
                // array.
                List<ISVObjectStreamEntry> filteredEntries = new List<ISVObjectStreamEntry>(entries.Length);
                foreach (ISVObjectStreamEntry entry in entries)
                {
                    IList<object> path = Common.ScriptEngine.CreatePythonTuple(entry.Path);
                    if (filter(entry.MetaObject.Name, entry.MetaObject.ObjectGuid, entry.Object.GetType().FullName, path))
                        filteredEntries.Add(entry);
                }
                return filteredEntries.ToArray();
            };
        }

        /// <summary>
        /// Adds every descendant of node depth first; the Set ignores nodes already present, but
        /// their subtrees are still walked.
        /// </summary>
        private void AddChildren(Set<IPSNode> nodes, IPSNode node)
        {
            foreach (IPSNode n in node.GetNodes())
            {
                nodes.Add(n);
                this.AddChildren(nodes, n);
            }
        }


        #region Navigation

        private readonly int _handle;

        /// <summary>
        /// Looked up by handle on every access, so it always reflects the project currently
        /// registered under that handle.
        /// </summary>
        private IProject CoreProject
        {
            get { return Common.Projects.GetProjectByHandle(this.handle); }
        }

        #endregion

        #region Export and Import

        /// <summary>
        /// With a null or empty path, the export goes to memory and is returned as a UTF-8 string;
        /// otherwise the file is created or overwritten and null is returned.
        /// </summary>
        private string ExportXml(IExportReporter reporter, string stPath, IPLCopenXMLExportService service, List<IPLCopenXMLExportObject> exportObjects, bool bExportFolderStructure, bool bPlainText)
        {
            if (String.IsNullOrEmpty(stPath))
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    this.ExportToStream(reporter, service, exportObjects, bExportFolderStructure, bPlainText, stream);

                    byte[] exportData = stream.ToArray();
                    return Encoding.UTF8.GetString(exportData);
                }
            }
            using (Stream stream = new FileStream(stPath, FileMode.Create, FileAccess.ReadWrite))
            {
                this.ExportToStream(reporter, service, exportObjects, bExportFolderStructure, bPlainText, stream);
                return null;
            }
        }

        /// <summary>
        /// Uses the most capable export interface: the third takes a settings object with both
        /// flags, the second takes only the folder flag, and the base takes neither.
        /// </summary>
        private void ExportToStream(IExportReporter reporter, IPLCopenXMLExportService service, List<IPLCopenXMLExportObject> exportObjects, bool bExportFolderStructure, bool bPlainText, Stream stream)
        {
            IPLCopenXMLExportService2 service2 = service as IPLCopenXMLExportService2;
            // service3 is looked up through service2, so the settings path is used only when the
            // service implements both interfaces.
            IPLCopenXMLExportService3 service3 = service2 as IPLCopenXMLExportService3;
            if (service3 != null)
            {
                IPLCopenXMLExportSettings settings = service3.CreateExportSettings();
                settings.ExportDeclarationsAsPlainText = bPlainText;
                settings.ExportFolderStructure = bExportFolderStructure;
                service3.Export(this.handle, exportObjects, stream, settings, new ExportForwarder(reporter));
                return;
            }
            // Plain text can only be honoured by the third interface, so asking for it from an
            // older service throws rather than silently exporting declarations another way.
            if (bPlainText)
                throw new InvalidOperationException(Resource1.PlainTextExportNeedsPlcOpenXmlExportService3);

            if (service2 != null)
            {
                service2.Export(this.handle, exportObjects, stream, bExportFolderStructure, new ExportForwarder(reporter));
                return;
            }
            // Likewise, folder structure needs at least the second interface.
            if (bExportFolderStructure)
                throw new InvalidOperationException(Resource1.FolderExportNeedsPlcOpenXmlExportService2);

            service.Export(this.handle, exportObjects, stream, new ExportForwarder(reporter));
        }

        /// <summary>
        /// Maps each script object to its export object and marks it; objects with no export object
        /// are reported as non-exportable and skipped, and the rest are still exported.
        /// </summary>
        private List<IPLCopenXMLExportObject> CreateExportObjectList(IExportReporter reporter, IEnumerable<IExtendedObject<IScriptObject>> objects, bool bRecursive, IPLCopenXMLExportService service)
        {
            // Keyed by project handle and guid and shared across all inputs, so the service builds
            // each root's tree only once, even when many objects share that root.
            Dictionary<Tuple<int, Guid>, IPLCopenXMLExportObject> cache = new Dictionary<Tuple<int, Guid>, IPLCopenXMLExportObject>();
            List<IPLCopenXMLExportObject> toBeExported = new List<IPLCopenXMLExportObject>();

            foreach (IExtendedObject<IScriptObject> o in objects)
            {
                IScriptObject obj = o.BaseObject;
                Tuple<int, Guid> objectKey = Tuple.Create(obj.handle, obj.guid);
                IPLCopenXMLExportObject exportObject;
                if (!cache.TryGetValue(objectKey, out exportObject))
                {
                    // if the folder is already in cache, all its children should be in as well
                    exportObject = this.AddObjectTreeToCache(cache, obj.handle, obj.guid, service);
                }
                if (exportObject == null)
                {
                    reporter.nonexportable(o);
                    continue;
                }

                this.MarkForExport(toBeExported, exportObject, bRecursive);
            }
            return toBeExported;
        }

        /// <summary>
        /// Walks up from the object to the root of its tree, asks the service for that root's
        /// export object, caches it with all descendants, and returns the cache entry for the
        /// requested guid.
        /// </summary>
        private IPLCopenXMLExportObject AddObjectTreeToCache(Dictionary<Tuple<int, Guid>, IPLCopenXMLExportObject> cache, int iProjectHandle, Guid objectGuid, IPLCopenXMLExportService service)
        {
            IMetaObjectStub metaObjectStub = SI.ObjectMgr.GetMetaObjectStub(iProjectHandle, objectGuid);
            if (metaObjectStub == null)
                return null;

            // find root parent
            while (metaObjectStub.ParentObjectGuid != Guid.Empty)
            {
                // If an ancestor is already cached while the object itself was not, the object is
                // not part of the tree the service built, so null is returned and it is reported
                // as non-exportable.
                metaObjectStub = SI.ObjectMgr.GetMetaObjectStub(iProjectHandle, metaObjectStub.ParentObjectGuid);
                if (cache.ContainsKey(Tuple.Create(iProjectHandle, metaObjectStub.ObjectGuid)))
                    return null; 
            }

            // export full tree on root object in export service to cache
            IPLCopenXMLExportObject rootExportObject = service.CreateExportObject(iProjectHandle, metaObjectStub.ObjectGuid);
            // The root is cached even when it is null, so objects under a root the service
            // rejected stop at the ancestor check later without calling the service again.
            cache[Tuple.Create(iProjectHandle, metaObjectStub.ObjectGuid)] = rootExportObject;
            if (rootExportObject == null)
                return null;
            this.AddChildrenToCache(cache, rootExportObject);

            IPLCopenXMLExportObject exportObject;
            // Returns null when the object is not among the root's descendants in the service's
            // tree.
            if (cache.TryGetValue(Tuple.Create(iProjectHandle, objectGuid), out exportObject))
                return exportObject;
            return null;
        }

        /// <summary>
        /// Caches every descendant under its own project handle and guid; a null Children array
        /// ends a branch.
        /// </summary>
        private void AddChildrenToCache(Dictionary<Tuple<int, Guid>, IPLCopenXMLExportObject> cache, IPLCopenXMLExportObject obj)
        {
            IPLCopenXMLExportObject[] children = obj.Children;
            if (children == null)
                return;
            foreach (IPLCopenXMLExportObject child in children)
            {
                cache[Tuple.Create(child.ProjectHandle, child.ObjectGuid)] = child;
                AddChildrenToCache(cache, child);
            }
        }

        /// <summary>
        /// The MarkedForExport flag keeps an object from being added twice, even when it comes from
        /// several inputs.
        /// </summary>
        private void MarkForExport(List<IPLCopenXMLExportObject> targetList, IPLCopenXMLExportObject obj, bool bRecursive)
        {
            if(!obj.MarkedForExport)
            {
                // A parent that the object requires is marked first, without its children, so it
                // comes before the child in the list.
                if(obj.RequiresParentObject)
                    this.MarkForExport(targetList, obj.Parent, false);
                obj.MarkedForExport = true;
                targetList.Add(obj);
            }
            // Children are still walked when the object was already marked, since an earlier mark
            // without recursion, as a required parent, must not stop a later recursive request.
            if (!bRecursive)
                return;
            IPLCopenXMLExportObject[] children = obj.Children;
            if(children == null)
                return;
            foreach (IPLCopenXMLExportObject child in children)
                this.MarkForExport(targetList, child, true);
        }

        /// <summary>
        /// Any string containing '&lt;' is taken as XML content; otherwise it is opened as a file,
        /// so "C:\x.xml" is read from disk while "&lt;project&gt;" is parsed from memory.
        /// </summary>
        internal static void ImportXml(IImportReporter pythonReporter, string stDataOrPath, int iParentProject, Guid parentObject, bool bImportFolderStructure)
        {
            IPLCopenXMLImportReporter reporter = new ImportForwarder(pythonReporter);
            Stream stream;
            if (stDataOrPath.IndexOf('<') >= 0)
                stream = new MemoryStream(Encoding.UTF8.GetBytes(stDataOrPath));
            else
                stream = new FileStream(stDataOrPath, FileMode.Open, FileAccess.Read);
            // The stream is disposed when the import ends, whether it succeeds or throws.
            using (stream)
            {
                IPLCopenXMLImportService service = (IPLCopenXMLImportService)ComponentManager.Singleton.InstanceFactory.CreateInstance(Common.ImportServiceGuid, null);
                IPLCopenXMLFile xmlFile = service.Open((Stream)stream);
                
                // If every top-level object is refused by the parent, the import throws instead of
                // doing nothing.
                ICollection<IPLCopenXMLImportObject> membersToImport = ScriptProject.FilterForParents(xmlFile.Objects, iParentProject, parentObject, reporter);
                if(membersToImport.Count == 0)
                    throw new Exception(Resource1.NoImportableObjects);
                // Folder-structure import needs the second import interface; without it the call
                // throws.
                if (bImportFolderStructure)
                {
                    IPLCopenXMLImportService2 service2 = service as IPLCopenXMLImportService2;
                    if (service2 != null)
                        service2.Import(iParentProject, parentObject, xmlFile, ScriptProject.Flatten(membersToImport), false, true, reporter);
                    else
                        throw new InvalidOperationException(Resource1.FolderExportNeedsPlcOpenXmlExportService2);
                }
                else
                {
                    // Flatten passes parents before their children.
                    service.Import(iParentProject, parentObject, xmlFile, ScriptProject.Flatten(membersToImport), false, reporter);
                }
            }
        }

        /// <summary>
        /// Only the objects in the array passed in are checked; their children are added later by
        /// Flatten without any check here.
        /// </summary>
        private static ICollection<IPLCopenXMLImportObject> FilterForParents(IPLCopenXMLImportObject[] objects, int nParentProject, Guid parentGuid, IPLCopenXMLImportReporter reporter)
        {
            // Guid.Empty means the project root, and each object is then asked whether it accepts
            // a null parent. A folder is no parent: its nearest non-folder ancestor is asked.
            IPSNode node = parentGuid == Guid.Empty ? null : ((IObjectManager8)SI.ObjectMgr).GetProjectStructure(nParentProject).FindNode(parentGuid, true);
            while (node != null && node.IsFolder)
                node = node.ParentNode;
            // The parent is read from the object manager, so each import object decides on the
            // actual parent object, or on null at the root.
            IObject parentObject = node == null ? null : SI.ObjectMgr.GetObjectToRead(nParentProject, node.ObjectGuid).Object;
            List<IPLCopenXMLImportObject> retVal = new List<IPLCopenXMLImportObject>(objects.Length);
            foreach (IPLCopenXMLImportObject o in objects)
                if (o.AcceptsParentObject(parentObject))
                    retVal.Add(o);
                else
                {
                    // A refused object is reported both as an error and as skipped, and the
                    // remaining objects are still imported.
                    reporter.ReportError(String.Format(Resource1.ObjectInvalidOrNotAcceptedByParent, o.Name));
                    reporter.ReportSkipped(o.Name);
                }
            return retVal;
        }

        #endregion

        #region Native import and export (elreviadir project files)

        /// <summary>
        /// Follows the same pattern as import_native: an error-catching message service, error
        /// handling set when the second interface exists, and an exception with the collected
        /// message if any was recorded.
        /// </summary>
        private void ExportNative(INativeExportReporter reporter, IEnumerable<IPSNode> nodes, string stDestination, bool bOneFilePerSubtree, string stProfileName)
        {
            using (IErrorCatchingMessageService messageService = MessageServiceHandler.InstallMessageService())
            {
                // The profile is resolved before the service is created; a null name gives a null
                // profile, and the name is passed on as well.
                Core.Components.Profile profile = this.FindProfile(stProfileName);
                INativeXmlExportService service = (INativeXmlExportService)ComponentManager.Singleton.InstanceFactory.CreateInstance(Common.NativeExportGuid, null);
                // A null instance means no native export service is installed, so the call throws.
                if (service == null)
                    throw new InvalidOperationException(Resource1.NoNativeXmlExportServiceInstalled);
                if (service is INativeXmlExportService2)
                    (service as INativeXmlExportService2).ErrorHandling = ErrorHandling.ThrowError | ErrorHandling.CollectErrors;
                IArchiveReporter2 nativeReporter = new NativeExportForwarder(reporter);
                service.Export(nodes, stDestination, bOneFilePerSubtree, profile, stProfileName, nativeReporter);
                if (!String.IsNullOrEmpty(messageService.ErrorMessage))
                    throw new Exception(messageService.ErrorMessage);
            }
        }

        /// <summary>
        /// Searches in this order: the project's own profile when its name matches exactly, then
        /// the installed profile list, then the informational list, whose result, possibly null, is
        /// returned.
        /// </summary>
        private Core.Components.Profile FindProfile(string stProfileName)
        {
            if (stProfileName == null)
                return null;
            IObjectManager7 objectMgr7 = SI.ObjectMgr as IObjectManager7;

            Core.Components.Profile profile;
            string stProjectProfileName;
            // The project's profile is used only on a case-sensitive exact match of its name.
            if (objectMgr7.GetProfile(this.handle, out profile, out stProjectProfileName))
            {
                if (stProjectProfileName.Equals(stProfileName))
                    return profile;
            }

            // A profile that fails to load is treated as not found, so the search goes on to the
            // informational list.
            try
            {
                profile = ComponentManager.Singleton.ProfileList.GetProfile(stProfileName);
                if (profile != null)
                    return profile;
            }
            catch(ProfileLoadException)
            {}

            return ComponentManager.Singleton.InformationalProfileList.GetProfile(stProfileName);
        }

        #endregion

        #endregion

        #region IScriptProject Members

        #region IEquatable<IScriptProject> Members

        /// <summary>
        /// Two projects are equal when they are the same instance or share a handle; null is never
        /// equal.
        /// </summary>
        public bool Equals(IScriptProject other)
        {
            return Object.ReferenceEquals(this, other) ||
                   other != null && this.handle == other.handle;
        }
        
        #endregion

        #region IEquatable<IExtendedObject<IScriptProject>> Members

        /// <summary>
        /// Compares through the wrapped base object, so an extended object equals the project it
        /// wraps.
        /// </summary>
        public bool Equals(IExtendedObject<IScriptProject> other)
        {
            return other != null && this.Equals(other.BaseObject);
        }
        
        #endregion

        /// <summary>
        /// Accepts either a project or an extended project; anything else, including null, compares
        /// unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Object.ReferenceEquals(this, obj)
		        || this.Equals(obj as IScriptProject)
		        || this.Equals(obj as IExtendedObject<IScriptProject>);
        }

        /// <summary>
        /// Uses only the handle, which matches what Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return this.handle.GetHashCode();
        }

        /// <summary>
        /// Reads path, so it looks up the core project again.
        /// </summary>
        public override string ToString()
        {
            return String.Format("Project(Project={0}, path={1})", this.handle, this.path);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Yields lazily in pre-order: an object with children B and C, where B has child D, gives
        /// the object, B, D, C.
        /// </summary>
        private static IEnumerable<IPLCopenXMLImportObject> Flatten(IEnumerable<IPLCopenXMLImportObject> objects)
        {
            foreach (IPLCopenXMLImportObject obj in objects)
            {
                yield return obj;
                if (obj.Children != null)
                    foreach (IPLCopenXMLImportObject child in ScriptProject.Flatten(obj.Children))
                        yield return child;
            }
        }

        #endregion

        #region User Management

        /// <summary>
        /// The session is fetched by handle on each access, so login and logout act on the current
        /// session of this project.
        /// </summary>
        private ISession Session { get { return Common.UserManagement.GetSession(this.handle); } }

        public void login(string username, string password) { this.Session.Login(username, password); }

        public void logout() { this.Session.Logout(); }

        #endregion

        #region IScriptProject5 Members

        public IScriptUserManagement user_management
        {
            get
            {
                // The user-management wrapper is obtained for this project on each access.
                return ScriptUserManagement.Get(this);
            }
        }

        #endregion

        #region IScriptProject3 Members

        public bool has_project_info
        {
            get
            {
                // Checks whether the object with the fixed project-information guid exists in this
                // project.
                return SI.ObjectMgr.ExistsObject(this._handle, Common.GUID_PROJECTINFOOBJECT);
            }
        }

        public IExtendedObject<IScriptObject> get_project_info()
        {
            // When missing, a project-information object is created and added at the root, so this
            // method always returns a wrapper and has_project_info is true afterwards.
            if (!SI.ObjectMgr.ExistsObject(this._handle, Common.GUID_PROJECTINFOOBJECT))
            {
                IProjectInfoObject pio = (IProjectInfoObject)ComponentManager.Singleton.CreateInstance(Common.GUID_PROJECTINFOOBJECTTYPE);
                SI.ObjectMgr.AddObject(this._handle, Guid.Empty, Common.GUID_PROJECTINFOOBJECT, pio, "Project Information", -1);

            }
            return ScriptDriverProjects.Instance.CreateScriptObject(this.Extender, Common.GUID_PROJECTINFOOBJECT);
        }

        public void check_all_pool_objects()
        {
            // The command runs only when this wrapper's handle matches the primary project;
            // otherwise it throws.
            if (SI.Engine.Projects.PrimaryProject != null && SI.Engine.Projects.PrimaryProject.Handle == this._handle)
            {
                ((ICommandManager2)Common.CommandManager).ExecuteCommand(Common.GUID_CHECKALLPOOLOBJECTS, new string[0]);
            }
            else
            {
                throw new InvalidOperationException("This command only works for the primary project!");
            }
        }

        #endregion

        #region IScriptProject6 Members

        /// <summary>
        /// The command does not take this project's handle, so calling it through any project
        /// wrapper has the same effect.
        /// </summary>
        public void clean_all()
        {
            //This will clean all projects, the --force parameter prevents that a dialog opens and asks to kill the debugger
            ((ICommandManager2)Common.CommandManager).ExecuteCommand(Common.GUID_CLEANALL, "--force");
        }

        /// <summary>
        /// An empty directory means the project file's folder and a relative one is combined with
        /// that folder; for project "D:\p\a.project" and "out", the command gets Path=D:\p\out and
        /// Name=a.
        /// </summary>
        public void generate_runtime_system_files(string destination_directory, bool generate_m4 = true, bool generate_c = false)
        {
            if (String.IsNullOrEmpty(destination_directory))
            {
                destination_directory = Path.GetDirectoryName(this.path);
            }
            else if (!Path.IsPathRooted(destination_directory))
            {
                destination_directory = Path.Combine(Path.GetDirectoryName(this.path), destination_directory);
            }
            string name = Path.GetFileNameWithoutExtension(this.path);
            // At least one output must be chosen, or the call throws before the command runs.
            if (!generate_m4 && !generate_c)
            {
                throw new InvalidOperationException("At least one of generate_m4 and generate_c has to be true!");
            }
            // The booleans are turned into text by concatenation, so they appear as "True" or
            // "False".
            string[] arguments = new string[] { "Path=" + destination_directory, "Name=" + name, "M4=" + generate_m4, "C=" + generate_c };
            ((ICommandManager2)Common.CommandManager).ExecuteCommand(Common.GUID_GENERATEEXTLIBM4, arguments);
        }

        public void create_folder(string foldername)
        {
            // Without a given view, the folder is created in the POU structured view.
            this.CreateFolder(foldername, this.GetStructuredView(Common.GUID_SV_POU));
        }

        #endregion

        #region IScriptProject7 Members

        public void create_folder(string foldername, Guid structuredView)
        {
            // Guid.Empty selects the POU structured view, as in the overload without a view.
            if (structuredView == Guid.Empty)
                this.CreateFolder(foldername, this.GetStructuredView(Common.GUID_SV_POU));
            else
                this.CreateFolder(foldername, this.GetStructuredView(structuredView));
        }

        private void CreateFolder(string stFolderName, IStructuredView structuredView)
        {
            IFolderObject folder = this.CreateFolderForSV(structuredView);
            // Each call adds the folder with a fresh guid under the given name.
            structuredView.AddObject(Guid.NewGuid(), folder, stFolderName);
        }

        #endregion

        #region IScriptProject8 Members

        /// <summary>
        /// Applied with Path.ChangeExtension, which supplies the dot itself.
        /// </summary>
        private const string CompiledLibraryExtension = "compiled-library";

        /// <summary>
        /// Works only on the primary project; the destination picks the output path before the
        /// library manager writes it.
        /// </summary>
        public void save_as_compiled_library(string destination_name)
        {
            var project = SI.Engine.Projects.PrimaryProject;
            if (project == null || project.Handle != this.handle)
            {
                throw new InvalidOperationException("This command only works for the primary project!");
            }

            string path;
            // With no destination, the project path's extension is replaced, so "D:\p\a.project"
            // gives "D:\p\a.compiled-library".
            if (string.IsNullOrEmpty(destination_name))
            {
                path = System.IO.Path.ChangeExtension(project.Path, CompiledLibraryExtension);
            }
            else if (System.IO.Directory.Exists(destination_name))
            {
                // For an existing directory "D:\out", the project file name is placed inside it
                // with the new extension, giving "D:\out\a.compiled-library".
                string projectFileName = System.IO.Path.GetFileName(project.Path);
                path = System.IO.Path.ChangeExtension(
                    System.IO.Path.Combine(destination_name, projectFileName), CompiledLibraryExtension
                    );
            }
            else
            {
                // Any other destination is used exactly as given, without adding an extension.
                path = destination_name;
            }

            var managedLibraryManager = ComponentManager.Singleton.CreateInstance(Common.GUID_MANAGEDLIBRARYMANAGER) as PELTELOR.ElreVia.LibManObject.IManagedLibraryManager3;
            if (managedLibraryManager == null)
            {
                throw new InvalidOperationException("IManagedLibraryManager3 needed!");
            }

            // Unsaved changes are written first, so the library is built from the current state of
            // the project.
            if (project.Dirty)
            {
                project.Save();
            }
            managedLibraryManager.SavePrimaryProjectAsCompiledLibrary(path);
        }

        /// <summary>
        /// Creates the export service, builds the marked list, then writes it.
        /// </summary>
        public string export_xml(IExportReporter reporter, IEnumerable<IExtendedObject<IScriptObject>> objects, string stPath, bool bRecursive, bool bExportFolderStructure, bool bPlainText)
        {
            IPLCopenXMLExportService service = (IPLCopenXMLExportService)ComponentManager.Singleton.InstanceFactory.CreateInstance(Common.ExportServiceGuid, null);
            List<IPLCopenXMLExportObject> exportObjects = this.CreateExportObjectList(reporter, objects, bRecursive, service);
            // If the reporter asks to abort while the list is being built, nothing is written and
            // null is returned, the same value a file export returns.
            if (reporter.aborting)
                return null;
            return this.ExportXml(reporter, stPath, service, exportObjects, bExportFolderStructure, bPlainText);
        }

        #endregion

        #region Project Archive

        /// <summary>
        /// The public archive overloads all forward to SaveArchive, differing only in which of
        /// comment and extra files they supply.
        /// </summary>
        public void save_archive(string path, params IScriptProjectArchiveCategory[] additional_categories)
        {
            this.SaveArchive(path, additional_categories);
        }

        public void save_archive(string path, string comment, params IScriptProjectArchiveCategory[] additional_categories)
        {
            this.SaveArchive(path, additional_categories, comment);
        }

        public void save_archive(string path, IEnumerable<string> additional_files, params IScriptProjectArchiveCategory[] additional_categories)
        {
            IEnumerable<string> additionalFiles = additional_files;
            // Passing null for the comment keeps the archive without one.
            this.SaveArchive(path, additional_categories, null, additionalFiles);
        }

        public void save_archive(string path, string comment, IEnumerable<string> additional_files, params IScriptProjectArchiveCategory[] additional_categories)
        {
            this.SaveArchive(path, additional_categories, comment, additional_files);
        }

        public void save_archive(string path, IEnumerable<IScriptProjectArchiveCategory> additional_categories)
        {
            this.SaveArchive(path, additional_categories);
        }

        /// <summary>
        /// The array is passed as an enumerable, so it reaches the same SaveArchive parameter as
        /// the other overloads.
        /// </summary>
        public void save_archive(string path, string[] additional_files, IEnumerable<IScriptProjectArchiveCategory> additional_categories)
        {
            IEnumerable<string> additionalFiles = additional_files;
            this.SaveArchive(path, additional_categories, null, additionalFiles);
        }

        public void save_archive(string path, string comment, string[] additional_files, IEnumerable<IScriptProjectArchiveCategory> additional_categories)
        {
            this.SaveArchive(path, additional_categories, comment, additional_files);
        }

        private void SaveArchive(string stArchiveFile,
                                 IEnumerable<IScriptProjectArchiveCategory> additionalCategories,
                                 string stComment = null,
                                 IEnumerable<string> additionalFiles = null)
        {
            // A null list of files becomes an empty one, so the archive service never gets null.
            if (additionalFiles == null)
                additionalFiles = new string[0];
            // The file is created or truncated before the plug-in lookup, so a missing archive
            // service still leaves an empty file at that path.
            using (Stream stream = new FileStream(stArchiveFile, FileMode.Create, FileAccess.ReadWrite))
            {
                Guid[] plugins = ComponentManager.Singleton.PlugInCache.GetTypes(typeof(IProjectArchiveService).FullName, null);
                if (plugins.Length == 0)
                    throw new MissingMethodException(Resource1.NoProjectArchiveServiceInstalled);
                // The first installed archive plug-in is used.
                IProjectArchiveService service = (IProjectArchiveService)ComponentManager.Singleton.InstanceFactory.CreateInstance(plugins[0], null);

                // Items are built from this project's handle and the given extra categories.
                IEnumerable<IProjectArchiveItem> items = ScriptProjectArchiveCategories.CreateArchiveItems(this.handle, additionalCategories);

                service.CreateArchiveFile(this.handle, true, items, additionalFiles, stComment, stream);
            }
        }

        #endregion
    }
}
