/*
 * Imports objects read from a PLCopen XML file into a project. The main Import overload first
 * optionally copies content-header fields into the project information object. It then passes
 * project-level additional data to every plug-in reader and optionally reads a stored folder
 * layout from the file. Next it turns the selected objects into a set, picks as roots those whose
 * parent is not selected, and imports each root recursively, placing children under the guid of
 * their newly created parent. When a layout exists, CreateFolderStructure reuses or creates the
 * folders on the path to each object, locating it with FindStructureNode and GetStructureNode,
 * while most errors go to the reporter instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.PLCopenXML.Properties;
using PELTELOR.ElreVia.PlcLogicObject;
using PELTELOR.ElreVia.ProjectInfoObject;
using PELTELOR.ElreVia.Utilities;
using System.IO;

namespace PELTELOR.ElreVia.PLCopenXML
{
    [TypeGuid("{6A91E8FB-0A23-4085-93D7-2079ACC8DF8A}")]
    public class PLCopenXMLImportService : IPLCopenXMLImportService3
    {
        private static readonly Guid GUID_DOCUMENTATIONPROPERTY = new Guid("{613C3058-08E8-47fc-A572-4B88D0C9FFC8}");
        private static readonly Guid GUID_PROJECTINFOOBJECT = new Guid("{11C0FC3A-9BCF-4dd8-AC38-EFB93363E521}");
        private static readonly Guid GUID_VERSION = new Guid("{78562AE7-5A2E-4542-9033-C5C093009235}");
        private static readonly Guid GUID_FOLDEROBJECT = new Guid("{738BEA1E-99BB-4f04-90BB-A7A567E74E3A}");

        /// <summary>
        /// Filled once by the static constructor and shared by all instances; no member of this
        /// class changes it afterwards.
        /// </summary>
        private static LList<IPLCopenXMLAddDataReader> _addDataReaders = new LList<IPLCopenXMLAddDataReader>();
        /// <summary>
        /// Instantiates every plug-in type that the cache lists under the reader interface's full
        /// name. A type that fails to be created or cast is skipped silently, so a broken plug-in
        /// has no effect on imports.
        /// </summary>
        static PLCopenXMLImportService()
        {
            foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof (IPLCopenXMLAddDataReader).FullName))
            {
                try
                {
                    IPLCopenXMLAddDataReader reader =
                        (IPLCopenXMLAddDataReader) ComponentManager.Singleton.CreateInstance(guid);
                    _addDataReaders.Add(reader);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Used by Import for both content-header and project-level additional data. The reader
        /// order is the order in which the plug-in cache listed the types.
        /// </summary>
        public static IPLCopenXMLAddDataReader[] AddDataReaders
        {
            get { return _addDataReaders.ToArray(); }
        }

        /// <summary>
        /// Parsing and validation happen entirely in the PLCopenXMLFile constructor, so an invalid
        /// stream throws here and not during Import.
        /// </summary>
        public IPLCopenXMLFile Open(Stream stream)
        {
            return new PLCopenXMLFile(stream);
        }

        /// <summary>
        /// Behaves like the next overload with folder structure import turned off.
        /// </summary>
        public void Import(int nProjectHandle, Guid parentObjectGuid, IPLCopenXMLFile file,
                           IEnumerable<IPLCopenXMLImportObject> objects, bool bImportContentHeader, IPLCopenXMLImportReporter reporter)
        {
            Import(nProjectHandle, parentObjectGuid, file, objects, bImportContentHeader, false, reporter);
        }

        /// <summary>
        /// Wraps the two flags in a fresh settings object so that every overload ends up in the
        /// same settings-based Import.
        /// </summary>
        public void Import(int nProjectHandle, Guid parentObjectGuid, IPLCopenXMLFile file,
                           IEnumerable<IPLCopenXMLImportObject> objects, bool bImportContentHeader,
                           bool bImportFolderStructure, IPLCopenXMLImportReporter reporter)
        {
            IPLCopenXMLImportSettings importSettings = CreateImportSettings();
            importSettings.ImportContentHeader = bImportContentHeader;
            importSettings.ImportFolderStructure = bImportFolderStructure;
            Import(nProjectHandle, parentObjectGuid, file, objects, importSettings, reporter);
        }

        public IPLCopenXMLImportSettings CreateImportSettings()
        {
            return new ImportSettings();
        }

        /// <summary>
        /// The null checks run before anything in the project is changed. The type check on each
        /// object runs later, after the content header and project data have already been handled.
        /// </summary>
        public void Import(int projectHandle, Guid parentObjectGuid, IPLCopenXMLFile file,
            IEnumerable<IPLCopenXMLImportObject> objects, IPLCopenXMLImportSettings settings,
            IPLCopenXMLImportReporter reporter)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }
            if (objects == null)
            {
                throw new ArgumentNullException("objects");
            }
            if (settings == null)
            {
                throw new ArgumentNullException("importSettings");
            }

            // Import Content Header
            if (settings.ImportContentHeader && file.ContentHeader != null)
            {
                // Only content headers that implement the second interface carry additional data.
                // Each reader receives the same array and project handle, in reader order.
                var contentHeaderAddData = file.ContentHeader as IPLCopenXMLContentHeader2;
                if (contentHeaderAddData != null)
                {
                    foreach (IPLCopenXMLAddDataReader reader in AddDataReaders)
                    {
                        if (contentHeaderAddData.AddData != null && contentHeaderAddData.AddData.Length > 0)
                        {
                            reader.ReadAddDataContentHeader(contentHeaderAddData.AddData, projectHandle, reporter);
                        }
                    }
                }

                IMetaObject mo = null;
                try
                {
                    // When the project has no information object, the header fields are skipped
                    // without a message.
                    if (SystemInstances.ObjectMgr.ExistsObject(projectHandle, GUID_PROJECTINFOOBJECT))
                    {
                        mo = SystemInstances.ObjectMgr.GetObjectToModify(projectHandle, GUID_PROJECTINFOOBJECT);
                        IProjectInfoObject projInfo = mo.Object as IProjectInfoObject;
                        if (projInfo != null)
                        {
                            // Each field is written only when it is non-empty, so a header without
                            // a name keeps the project's existing title.
                            if (!string.IsNullOrEmpty(file.ContentHeader.Name))
                            {
                                projInfo.PutValue("Title", file.ContentHeader.Name);
                            }
                            if (!string.IsNullOrEmpty(file.ContentHeader.Version))
                            {
                                try
                                {
                                    // A version string that the version object cannot parse only
                                    // produces a warning, and the remaining fields are still
                                    // written.
                                    IVersion version = (IVersion) ComponentManager.Singleton.CreateInstance(GUID_VERSION);
                                    version.FromString(file.ContentHeader.Version);
                                    projInfo.PutValue("Version", version);
                                }
                                catch
                                {
                                    reporter.ReportWarning(Resources.ImportWarning_ContentHeader_VersionIgnored);
                                }
                            }
                            if (!string.IsNullOrEmpty(file.ContentHeader.Organization))
                            {
                                projInfo.PutValue("Company", file.ContentHeader.Organization);
                            }
                            if (!string.IsNullOrEmpty(file.ContentHeader.Author))
                            {
                                projInfo.PutValue("Author", file.ContentHeader.Author);
                            }
                            if (!string.IsNullOrEmpty(file.ContentHeader.Comment))
                            {
                                projInfo.PutValue("Description", file.ContentHeader.Comment);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure ends header import with a reported error. The import of
                    // objects still continues afterwards.
                    string stError = string.Format(Resources.ImportError_ContentHeader, ex.Message);
                    reporter.ReportError(stError);
                }
                finally
                {
                    // The project information taken to modify is written back (it was left open).
                    if (mo != null)
                        SystemInstances.ObjectMgr.SetObject(mo, true, null);
                }
            }

            {
                // Project-level additional data goes to every reader whenever the file implements
                // the third interface, independent of the ImportContentHeader setting.
                var filePP = file as IPLCopenXMLFile3;
                if (filePP != null)
                {
                    foreach (IPLCopenXMLAddDataReader reader in AddDataReaders)
                    {
                        if (filePP.AddData != null && filePP.AddData.Length > 0)
                        {
                            reader.ReadAddDataProject(filePP.AddData, projectHandle, reporter);
                        }
                    }
                }
            }

            ProjectStructure projectStructure = null;
            // GetDataElement exists only on the second file interface, so other file
            // implementations never supply a folder layout.
            if (settings.ImportFolderStructure && file is IPLCopenXMLFile2)
            {
                // The layout is stored as an addData entry under a fixed name and is read back
                // here as an XML string.
                string stData = ((IPLCopenXMLFile2) file).GetDataElement("http://www.3s-software.com/plcopenxml/projectstructure");
                if (!string.IsNullOrEmpty(stData))
                {
                    XmlDocument document = new XmlDocument();
                    document.XmlResolver = null;
                    try
                    {
                        document.LoadXml(stData);
                        projectStructure = new ProjectStructure(document.DocumentElement);
                    }
                    catch
                    {
                        // If the layout fails to parse, the failure is reported, projectStructure
                        // stays null, and the objects are imported without folders.
                        reporter.ReportError(Resources.ImportError_ReadProjectStructure);
                    }
                }
            }
            // Used as a set: every value is null, and a duplicate in objects collapses into one
            // key.
            LDictionary<AbstractPLCopenXMLImportObject, object> objectsToImport =
                new LDictionary<AbstractPLCopenXMLImportObject, object>();
            foreach (IPLCopenXMLImportObject obj in objects)
            {
                if (!(obj is AbstractPLCopenXMLImportObject))
                {
                    // Only objects created by this library's parser are accepted; any other
                    // implementation ends the call with an exception.
                    throw new ArgumentException("Unknown IPLCopenXMLImportObject implementation");
                }
                objectsToImport[(AbstractPLCopenXMLImportObject) obj] = null;
            }
            LList<AbstractPLCopenXMLImportObject> rootObjectsToImport = new LList<AbstractPLCopenXMLImportObject>();
            foreach (var obj in objectsToImport.Keys)
            {
                // An object is a root when it has no parent or its parent was not selected. For
                // example, a selected child of an unselected object is imported directly under
                // parentObjectGuid.
                if (obj.Parent == null || !objectsToImport.ContainsKey(obj.Parent as AbstractPLCopenXMLImportObject))
                {
                    rootObjectsToImport.Add(obj);
                }
            }
            foreach (AbstractPLCopenXMLImportObject obj in rootObjectsToImport)
            {
                ProjectStructureNode structureNode = null;
                Guid parentGuid = Guid.Empty;
                if (projectStructure != null)
                {
                    // Only top-level layout nodes are scanned here. A folder node is searched in
                    // depth for the object's name, and folders are created only for objects
                    // without a parent. A plain node matches by its own name and becomes the
                    // starting point for the object's children.
                    foreach (ProjectStructureNode node in projectStructure.RootNodes)
                    {
                        if (node.IsFolder)
                        {
                            structureNode = GetStructureNode(node, obj.Name);
                            if (structureNode == null || obj.Parent != null)
                            {
                                continue;
                            }
                            parentGuid = CreateFolderStructure(node, obj, projectHandle, parentObjectGuid);
                            break;
                        }
                        if (node.Name == obj.Name)
                        {
                            structureNode = node;
                            break;
                        }
                    }
                }
                // When no folder guid was produced, the object goes straight under the caller's
                // parent.
                if (parentGuid != Guid.Empty)
                {
                    Import(projectHandle, parentGuid, obj, objectsToImport, reporter, structureNode);
                }
                else
                {
                    Import(projectHandle, parentObjectGuid, obj, objectsToImport, reporter, structureNode);
                }
                // Checked after each root, so an abort requested while one object is imported
                // stops the remaining roots.
                if (reporter.Aborting)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Imports one object, then recursively imports each of its children that is in
        /// objectsToImport, placing each child under the new object's guid or under a folder
        /// created beneath it. Children are skipped when the object returned Guid.Empty. Exceptions
        /// are reported with the object's name and turned into Guid.Empty, so one failure does not
        /// stop its siblings.
        /// </summary>
        private Guid Import(int nProjectHandle, Guid parentObjectGuid, AbstractPLCopenXMLImportObject obj,
                            IDictionary<AbstractPLCopenXMLImportObject, object> objectsToImport,
                            IPLCopenXMLImportReporter reporter, ProjectStructureNode structureNode)
        {
            try
            {
                Guid objectGuid = obj.Import(nProjectHandle, parentObjectGuid, reporter);
                if (objectGuid != Guid.Empty && obj.Children != null)
                {
                    foreach (IPLCopenXMLImportObject childObj in obj.Children)
                    {
                        var pPchildObj = (AbstractPLCopenXMLImportObject) childObj;
                        if (objectsToImport.ContainsKey(pPchildObj))
                        {
                            Guid parentGuid = Guid.Empty;
                            ProjectStructureNode childStructureNode = null;
                            if (structureNode != null)
                            {
                                // With a layout, the folders between this object and the child are
                                // recreated under objectGuid. The child's own layout node then
                                // becomes the starting point for the child's children.
                                parentGuid = CreateFolderStructure(structureNode, pPchildObj, nProjectHandle,
									objectGuid);
                                childStructureNode = GetStructureNode(structureNode, pPchildObj.Name);
                            }
                            if (parentGuid != Guid.Empty)
                            {
                                Import(nProjectHandle, parentGuid, pPchildObj, objectsToImport, reporter, childStructureNode);
                            }
                            else
                            {
                                Import(nProjectHandle, objectGuid, pPchildObj, objectsToImport, reporter, childStructureNode);
                            }
                            if (reporter.Aborting)
                            {
                                // The break leaves only this child loop; each caller checks
                                // Aborting again on its own.
                                break;
                            }
                        }
                    }
                }
                return objectGuid;
            }
            catch (Exception ex)
            {
                reporter.ReportError(string.Format(Resources.ImportError_ObjectCreationFailed,
                                                   obj.Name, ex.Message));
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Returns the guid of the deepest folder on the path to childObj. It returns Guid.Empty
        /// when the object is not in node's subtree or no folder lies on that path. Example: node
        /// is folder A, which holds folder B, which holds object X; FindStructureNode yields [B], A
        /// is inserted in front to give [A, B], and B's guid is returned.
        /// </summary>
        private Guid CreateFolderStructure(ProjectStructureNode node, AbstractPLCopenXMLImportObject childObj, int nProjectHandle, Guid parentObjectGuid)
        {
            IList<ProjectStructureNode> foldersToCreate = new LList<ProjectStructureNode>();
            if (!FindStructureNode(node, childObj.Name, ref foldersToCreate))
            {
                return Guid.Empty;
            }
            if (node.IsFolder)
            {
                foldersToCreate.Insert(0, node);
            }
            if (foldersToCreate.Count > 0)
            {
                IProjectStructure projStructure = ((IObjectManager8) SystemInstances.ObjectMgr).GetProjectStructure(nProjectHandle);
                IPSNode parentNode = null;
                if (parentObjectGuid != Guid.Empty)
                {
                    parentNode = projStructure.FindNode(parentObjectGuid, true);
                    // When the parent is a device, a resource object is placed under the device's
                    // first child node whose object is a PLC logic object, if such a child exists.
                    if (childObj is ResourcePLCopenXMLImportObject)
                    {
                        IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, parentNode.ObjectGuid);
                        if (typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType))
                        {
                            foreach (IPSNode childNode in parentNode.GetNodes())
                            {
                                IMetaObjectStub moscc = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, childNode.ObjectGuid);
                                if (typeof(IPlcLogicObject).IsAssignableFrom(moscc.ObjectType))
                                {
                                    parentNode = childNode;
                                    break;
                                }
                            }
                        }
                    }        
                }
                Guid guid = Guid.Empty;
                // Each pass descends one level. A folder with the same name under the current
                // parent is reused; otherwise a new folder is added. In both cases parentNode
                // moves to that folder.
                for (int i = 0; i < foldersToCreate.Count; i++)
                {
                    bool bFolderExists = false;
                    if (parentNode != null)
                    {
                        foreach (IPSNode existingNode in parentNode.GetNodes())
                        {
                            if (existingNode.GetName(true) == foldersToCreate[i].Name && existingNode.IsFolder)
                            {
                                bFolderExists = true;
                                parentNode = existingNode;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Without a parent node, folders are looked up among, and added to, the
                        // project's top-level nodes.
                        foreach (IPSNode existingNode in projStructure.GetNodes())
                        {
                            if (existingNode.GetName(true) == foldersToCreate[i].Name && existingNode.IsFolder)
                            {
                                bFolderExists = true;
                                parentNode = existingNode;
                                break;
                            }
                        }
                    }
                    if (!bFolderExists)
                    {
                        IFolderObject folderObj =
                            (IFolderObject) ComponentManager.Singleton.CreateInstance(GUID_FOLDEROBJECT);
                        Guid folderGuid = Guid.NewGuid();
                        if (parentNode != null)
                        {
                            parentNode = parentNode.AddNode(folderGuid, folderObj, foldersToCreate[i].Name, -1);
                        }
                        else
                        {
                            parentNode = projStructure.AddNode(folderGuid, folderObj, foldersToCreate[i].Name);
                        }
                        // Documentation from the layout is attached only to newly created folders,
                        // and only when their object type supports documentation.
                        if (!string.IsNullOrEmpty(foldersToCreate[i].Documentation))
                        {
                            IMetaObjectStub moHasDoc =
                                SystemInstances.ObjectMgr.GetMetaObjectStub(parentNode.ProjectHandle, parentNode.ObjectGuid);
                            if (typeof(IHasDocumentation).IsAssignableFrom(moHasDoc.ObjectType))
                            {
                                IMetaObject mo = null;
                                try
                                {
                                    var docPropert =
                                        (IDocumentationProperty)
                                        ComponentManager.Singleton.CreateInstance(GUID_DOCUMENTATIONPROPERTY);
                                    docPropert.Documentation = foldersToCreate[i].Documentation;
                                    mo =
                                        SystemInstances.ObjectMgr.GetObjectToModify(moHasDoc.ProjectHandle,
                                                                                    moHasDoc.ObjectGuid);
                                    if (mo != null)
                                    {
                                        mo.AddProperty(docPropert);
                                    }
                                }
                                catch
                                {
                                }
                                finally
                                {
                                    // Failures while attaching documentation are swallowed, and
                                    // the folder stays without it. An object taken for
                                    // modification is still written back.
                                    if (mo != null && mo.IsToModify)
                                    {
                                        SystemInstances.ObjectMgr.SetObject(mo, true, null);
                                    }
                                }
                            }
                        }
                    }
                    // guid follows parentNode, so after the loop it holds the guid of the
                    // innermost folder.
                    guid = parentNode.ObjectGuid;
                }
                return guid;
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Depth-first search that returns the first non-folder descendant with the given name, or
        /// null. Folder names themselves never match, and a folder's contents are searched before
        /// any later sibling is compared.
        /// </summary>
        private static ProjectStructureNode GetStructureNode(ProjectStructureNode node, string stChildObjectName)
        {
            foreach (ProjectStructureNode structNode in node.ChildNodes)
            {
                if (structNode.IsFolder)
                {
                    ProjectStructureNode foundStructChild = GetStructureNode(structNode, stChildObjectName);
                    if (foundStructChild != null)
                    {
                        return foundStructChild;
                    }
                }
                else if (structNode.Name == stChildObjectName)
                {
                    return structNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same traversal as GetStructureNode. On the way back up, each folder on the path
        /// is inserted at index 0, so the list runs from the outermost to the innermost folder.
        /// node itself is never added; CreateFolderStructure adds it when it is a folder.
        /// </summary>
        private static bool FindStructureNode(ProjectStructureNode node, string stChildObjectName, ref IList<ProjectStructureNode> foldersToCreate)
        {
            foreach (ProjectStructureNode structNode in node.ChildNodes)
            {
                if (structNode.IsFolder)
                {
                    if(FindStructureNode(structNode, stChildObjectName, ref foldersToCreate))
                    {
                        foldersToCreate.Insert(0, structNode);
                        return true;
                    }
                }
                else if (structNode.Name == stChildObjectName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Both flags are false until a caller sets them.
        /// </summary>
        private class ImportSettings : IPLCopenXMLImportSettings
        {
            public bool ImportFolderStructure { get; set; }
            public bool ImportContentHeader { get; set; }
        }
    }
}
