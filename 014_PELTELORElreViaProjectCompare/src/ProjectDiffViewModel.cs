/*
 * Builds a tree-table model that compares two projects object by object, and writes accepted
 * differences from the right project into the left one. UpdateContents mirrors each project's
 * object hierarchy into LightSVNode trees and counts them for progress. CreateDiffTree then pairs
 * children, compares each pair's folder, access rights, properties, content and name, and adds
 * ProjectDiffViewNode rows while counting additions, deletions and changes. Navigation and
 * ApplyAcceptions walk the rows in depth-first pre-order through each row's IndexInParent, and
 * ApplyAcceptions removes, replaces, re-creates, moves, renames or re-propertizes left objects.
 * Comparer plugins are looked up once per object type or property GUID, and the results are kept
 * in static caches shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Security.AccessControl;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.UserManagement;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ProjectCompare
{
    #region Class: ProjectDiffViewModel
    /// <summary>
    /// Root rows are children of the inherited Sentinel and have a null Parent. Each row pairs a
    /// left and a right object GUID, with Guid.Empty on the side where the object does not exist.
    /// </summary>
    internal class ProjectDiffViewModel : DefaultTreeTableModel
    {
        #region Fields
        /// <summary>
        /// The left project is the one written to when acceptions are applied; the right project is
        /// only read.
        /// </summary>
        private ICompareProject _leftProject;
        private readonly ICompareProject _rightProject;
        /// <summary>
        /// Stays at its default value until the first UpdateContents that completes without an
        /// exception.
        /// </summary>
        private DateTime _timeStamp;
        /// <summary>
        /// The three ignore flags are passed to every object and property comparer;
        /// _bIgnoreProperties also makes CompareObjects skip its folder, access-rights and property
        /// checks.
        /// </summary>
        private readonly bool _bIgnoreWhitespace;
        private readonly bool _bIgnoreComments;
        private readonly bool _bIgnoreProperties;
        /// <summary>
        /// Used by LightSVNode.GetChild when pairing children, and it enables the rename step in
        /// ApplyContentAcception.
        /// </summary>
        private readonly bool _bCollapseRename;
        private bool _bSingleColumn;
        /// <summary>
        /// The three counters are reset by UpdateContents and incremented only by CreateDiffTree
        /// and MarkSubtree.
        /// </summary>
        private int _nAdditionsCount;
        private int _nDeletionsCount;
        private int _nChangesCount;
        /// <summary>
        /// Keyed by the object type together with its embedded types, and static, so a comparer
        /// found once is reused by every model in the process.
        /// </summary>
        private static readonly LDictionary<ObjectType, IObjectComparer> s_objectComparerCache = new LDictionary<ObjectType, IObjectComparer>();
        /// <summary>
        /// Keyed by the property's type GUID; holds a GenericObjectComparer when no plugin accepted
        /// the property.
        /// </summary>
        private static readonly LDictionary<Guid, IObjectPropertyComparer> s_objectPropertyComparerCache = new LDictionary<Guid, IObjectPropertyComparer>();
        /// <summary>
        /// GUID_SVDEVICES and GUID_SVPOUS identify the two structured views that GetFolderPath
        /// searches, devices first. GUID_OBJECTACCESSPROPERTY is the key used to read the access
        /// property, and GUID_FOLDEROBJECT is the component created for new folders.
        /// </summary>
        private static readonly Guid GUID_SVPOUS = new Guid("{21AF5390-2942-461a-BF89-951AAF6999F1}");
        private static readonly Guid GUID_SVDEVICES = new Guid("{D9B2B2CC-EA99-4c3b-AA42-1E5C49E65B84}");
        private static readonly Guid GUID_OBJECTACCESSPROPERTY = new Guid("{66E0AA87-603E-4e95-B7AC-DA3C4A099B35}");
        private static readonly Guid GUID_FOLDEROBJECT = new Guid("{738BEA1E-99BB-4f04-90BB-A7A567E74E3A}");
        /// <summary>
        /// Filled lazily by the UserMgmt getter, then shared by all instances.
        /// </summary>
        private static IUserManagement s_userMgmt;
        /// <summary>
        /// Each verb is resolved to a permission id separately by each access property before group
        /// permissions are compared.
        /// </summary>
        private static readonly string[] OBJECT_ACCESS_VERBS = new string[] { "View", "Modify", "Remove", "AddRemoveChildren" };
        /// <summary>
        /// Optional. When it returns true for a matched pair, the pair is recorded with
        /// DiffState.Nothing and its objects are not compared.
        /// </summary>
        private readonly AssumeEqualDelegate _assumeEqualCallback;
        /// <summary>
        /// Optional. A non-null result is attached to the row as its failures, and for a matched
        /// pair it forces DiffState.Nothing.
        /// </summary>
        private readonly AssumeFailureDelegate _markAsFailureCallback;
        #endregion

        #region Constructors
        /// <summary>
        /// Both projects are required and throw ArgumentNullException when null; both callbacks may
        /// be null. The constructor builds the columns before any rows exist, and because
        /// _bSingleColumn starts false, a new model has three columns.
        /// </summary>
        internal ProjectDiffViewModel(ICompareProject leftProject, ICompareProject rightProject, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, bool bCollapseRename, AssumeEqualDelegate assumeEqualCallback = null, AssumeFailureDelegate markAsFailureCallback = null)
        {
            #region Prove

            if (leftProject == null)
            {
                throw new ArgumentNullException("leftProject");
            }
            if (rightProject == null)
            {
                throw new ArgumentNullException("rightProject");
            }

            #endregion
            
            _leftProject = leftProject;
            _rightProject = rightProject;
            _bIgnoreWhitespace = bIgnoreWhitespace;
            _bIgnoreComments = bIgnoreComments;
            _bIgnoreProperties = bIgnoreProperties;
            _assumeEqualCallback = assumeEqualCallback;
            _markAsFailureCallback = markAsFailureCallback;
            _bCollapseRename = bCollapseRename;

            SynchronizeColumns();
        }

        /// <summary>
        /// Keeps the columns in one of two shapes: the original-project column alone, or original,
        /// changes and compare-project. Each branch checks the current count, so calling it again
        /// in the same mode adds or removes nothing.
        /// </summary>
        private void SynchronizeColumns()
        {
            // the first column is internal and the user can't hide it
            if (ColumnCount == 0)
            {
                // Added only when the model has no columns, so this column is created once and is
                // never removed by the single-column branch.
                AddColumn(Properties.Resources.OriginalProject, HorizontalAlignment.Left, ProjectDiffViewNodeObjectRenderer.NoIndent, NoopTreeTableViewEditor.Singleton, false);
            }

            if (SingleColumnDisplay)
            {
                // Removing from the last index keeps the lower indices valid while the loop runs;
                // for example, three columns become one after two removals.
                while (ColumnCount > 1)
                {
                    RemoveColumn(ColumnCount - 1);
                }
            }
            else
            {
                // Columns are added only when exactly one exists, so the changes column always
                // lands at index 1 and the compare column at index 2.
                if (ColumnCount == 1)
                {
                    AddColumn(Properties.Resources.Changes, HorizontalAlignment.Left, ProjectDiffViewNodeDiffRenderer.Singleton, NoopTreeTableViewEditor.Singleton, false);
                    AddColumn(Properties.Resources.CompareProject, HorizontalAlignment.Left, ProjectDiffViewNodeObjectRenderer.Indent, NoopTreeTableViewEditor.Singleton, false);
                }
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// The setter rebuilds the columns only when the value actually changes.
        /// </summary>
        internal bool SingleColumnDisplay
        {
            get { return _bSingleColumn; }
            set
            {
                if (value != _bSingleColumn)
                {
                    _bSingleColumn = value;
                    SynchronizeColumns();
                }
            }
        }
        #endregion

        /// <summary>
        /// Unpacks the options into the main constructor; options itself must not be null, because
        /// its members are read before the null checks run.
        /// </summary>
        internal ProjectDiffViewModel(ICompareProject project1, ICompareProject project2, IProjectDiffOptions options)
            :this(project1, project2, options.IgnoreWhitespace, options.IgnoreComments, options.IgnoreProperties, options.CollapseRenames,
        options.AssumeEqualCallback, options.MarkAsFailureCallback)
        {            
        }

        #region Methods
        /// <summary>
        /// Rebuilds the whole diff tree from scratch. The counters and existing rows are discarded
        /// first, so after a rebuild the counts describe only the current comparison.
        /// </summary>
        internal void UpdateContents()
        {
            // Runs before any object is read, so the comparison works on the state left after the
            // engine's editors are saved.
            SystemInstances.Engine.EditorManager.SaveAllEditors(true);

            _nAdditionsCount = 0;
            _nDeletionsCount = 0;
            _nChangesCount = 0;
            ClearRootNodes();

            // New root nodes are passed to PopulateLightSVNodes, which takes its top-level branch
            // when a node's ObjectGuid is Guid.Empty.
            LightSVNode lsLeft = new LightSVNode();
            LightSVNode lsRight = new LightSVNode();

            // One counter collects the nodes of both projects; for example, 40 left and 38 right
            // objects give a progress range of 78. A matched pair later reports 2 steps, one for
            // each project's node.
            int nCount = 0;
            PopulateLightSVNodes(lsLeft, _leftProject.ProjectHandle, ref nCount);
            PopulateLightSVNodes(lsRight, _rightProject.ProjectHandle, ref nCount);

            // Groups are paired by name once, up front, and the same dictionary is reused for
            // every access-rights comparison in the tree.
            IDictionary<string, UserManagementGroupDiff> ugs = CollectUserManagementGroups();
            IProgressCallback progress = SystemInstances.Engine.StartLengthyOperation();
            // The operation can't be aborted. Finish runs in the finally block, so the progress
            // display ends even if CreateDiffTree throws; the exception then still propagates.
            progress.Abortable = false;
            progress.NextTask(Properties.Resources.ComparingTwoProjects, nCount, string.Empty);
            try
            {
                CreateDiffTree(null, lsLeft, lsRight, ugs, progress);
            }
            finally
            {
                progress.Finish();
            }

            // Renumbers the root rows to their final positions, because the sibling navigation for
            // root rows reads IndexInParent and indexes into Sentinel.
            for (int i = 0; i < Sentinel.ChildCount; i++)
            {
                ((ProjectDiffViewNode)Sentinel.GetChild(i)).IndexInParent = i;
            }

            // A single structure-changed event covers the whole rebuild. The timestamp is set only
            // when the build got this far without throwing.
            RaiseStructureChanged(new TreeTableModelEventArgs(null, -1, null));
            _timeStamp = DateTime.Now;
        }

        internal ICompareProject LeftProject
        {
            get { return _leftProject; }
        }

        internal ICompareProject RightProject
        {
            get { return _rightProject; }
        }

        internal DateTime Timestamp
        {
            get { return _timeStamp; }
        }

        internal bool IgnoreWhitespace
        {
            get { return _bIgnoreWhitespace; }
        }

        internal bool IgnoreComments
        {
            get { return _bIgnoreComments; }
        }

        internal bool IgnoreProperties
        {
            get { return _bIgnoreProperties; }
        }

        /// <summary>
        /// Counts every row in added subtrees, descendants included, not just the top row of each
        /// subtree.
        /// </summary>
        internal int AdditionsCount
        {
            get { return _nAdditionsCount; }
        }

        internal int DeletionsCount
        {
            get { return _nDeletionsCount; }
        }

        /// <summary>
        /// Counts matched pairs whose DiffState has at least one flag; added and deleted rows are
        /// not included.
        /// </summary>
        internal int ChangesCount
        {
            get { return _nChangesCount; }
        }

        /// <summary>
        /// Returns true as soon as any root row reports dirty; an empty tree is not dirty.
        /// </summary>
        internal bool IsDirty()
        {
            for (int i = 0; i < Sentinel.ChildCount; i++)
            {
                ProjectDiffViewNode diffNode = (ProjectDiffViewNode)Sentinel.GetChild(i);
                if (diffNode.IsDirty())
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Visits every row in pre-order and, for each accept flag set on the row, applies content,
        /// then folder, then access rights, then properties. Pre-order means a parent is handled
        /// before its children. When a deleted parent is re-created, its new LeftObjectGuid is
        /// already stored before its children read node.Parent.LeftObjectGuid as their target
        /// parent.
        /// </summary>
        internal void ApplyAcceptions(Predicate<Guid> alreadyAcceptedPredicate)
        {
            // With no rows there is no start node for the traversal.
            if (Sentinel.ChildCount == 0)
            {
                return;
            }

            ProjectDiffViewNode node = (ProjectDiffViewNode)Sentinel.GetChild(0);
            Debug.Assert(node != null);
            do
            {
                if (Common.IsContentAccepted(node.AcceptState))
                {
                    ApplyContentAcception(node, alreadyAcceptedPredicate);
                }

                if (Common.IsFolderAccepted(node.AcceptState))
                {
                    ApplyFolderAcception(node);
                }

                if (Common.IsAccessRightsAccepted(node.AcceptState))
                {
                    ApplyAccessRightsAcception(node);
                }

                if (Common.IsPropertiesAccepted(node.AcceptState))
                {
                    ApplyPropertiesAcception(node);
                }

                node = GetNextNode(node);
            } while (node != null);
        }

        /// <summary>
        /// Makes the left object match the right one according to the row's DiffState. Any
        /// exception is swallowed, so one failing row does not stop ApplyAcceptions from continuing
        /// with the next row.
        /// </summary>
        private void ApplyContentAcception(ProjectDiffViewNode node, Predicate<Guid> alreadyAcceptedPredicate)
        {
            Debug.Assert(node != null);

            try
            {
                // Added means the object exists only in the left project, so accepting it removes
                // the object there. The existence check lets a row whose object is already gone
                // pass without an error.
                if (Common.IsAdded(node.DiffState))
                {
                    if (SystemInstances.ObjectMgr.ExistsObject(_leftProject.ProjectHandle, node.LeftObjectGuid))
                    {
                        SystemInstances.ObjectMgr.RemoveObject(_leftProject.ProjectHandle, node.LeftObjectGuid);
                    }
                }
                else if (Common.IsContentDifferent(node.DiffState))
                {
                    // Content is replaced only when both objects exist, the right object is
                    // readable, and the predicate does not report the left GUID as already
                    // accepted.
                    if (SystemInstances.ObjectMgr.ExistsObject(_leftProject.ProjectHandle, node.LeftObjectGuid) &&
                        SystemInstances.ObjectMgr.ExistsObject(_rightProject.ProjectHandle, node.RightObjectGuid) &&
                        DemandReadAccess(_rightProject.ProjectHandle, node.RightObjectGuid) &&
                        !alreadyAcceptedPredicate(node.LeftObjectGuid))
                    {
                        IMetaObject2 leftMetaObject = null;
                        try
                        {
                            leftMetaObject = (IMetaObject2)SystemInstances.ObjectMgr.GetObjectToModify(_leftProject.ProjectHandle, node.LeftObjectGuid);
                            IMetaObject rightMetaObject = SystemInstances.ObjectMgr.GetObjectToRead(_rightProject.ProjectHandle, node.RightObjectGuid);
                            
                            Debug.Assert(leftMetaObject != null);
                            Debug.Assert(rightMetaObject != null);
                            
                            // Replaces the left object's content in place, so the left GUID and
                            // tree position stay the same.
                            leftMetaObject.ReplaceObject(rightMetaObject.Object);
                        }
                        finally
                        {
                            // SetObject runs in the finally block so an object taken for
                            // modification is handed back even when ReplaceObject throws; the
                            // outer catch then swallows that exception.
                            if (leftMetaObject != null)
                            {
                                SystemInstances.ObjectMgr.SetObject(leftMetaObject, true, this);
                            }
                        }
                    }
                }
                else if (Common.IsDeleted(node.DiffState))
                {
                    // Deleted means the object exists only in the right project, so accepting it
                    // re-creates the object in the left project.
                    if (SystemInstances.ObjectMgr.ExistsObject(_rightProject.ProjectHandle, node.RightObjectGuid) &&
                        DemandReadAccess(_rightProject.ProjectHandle, node.RightObjectGuid))
                    {
                        IMetaObject rightMetaObject = SystemInstances.ObjectMgr.GetObjectToRead(_rightProject.ProjectHandle, node.RightObjectGuid);
                        // Root rows have no parent row, so they get Guid.Empty and are added at
                        // the project's top level.
                        Guid parentLeftObjectGuid = node.Parent != null ? ((ProjectDiffViewNode)node.Parent).LeftObjectGuid : Guid.Empty;

                        // Re-creation is skipped when the parent row's left object is missing from
                        // the left project, for example when that parent was itself a deleted row
                        // that could not be re-created.
                        if (parentLeftObjectGuid == Guid.Empty || SystemInstances.ObjectMgr.ExistsObject(_leftProject.ProjectHandle, parentLeftObjectGuid))
                        {
                            // Problem: if the object is put back at the former location (the parent is still there), then this is fine,
                            // if the object is put back at its new location, then a subsequent accept of the folder change
                            // will throw an exception, because the folder (= new parent) isn't there (because wasn't in the right project).
                            Guid newObjectGuid = ((IObjectManager3)SystemInstances.ObjectMgr).AddObjectUnchecked(_leftProject.ProjectHandle, parentLeftObjectGuid, Guid.NewGuid(), 
                                (IObject)((ICloneable)rightMetaObject.Object).Clone(), rightMetaObject.Name, rightMetaObject.Index);
                            // Later steps for this row, and the child rows that read their
                            // parent's LeftObjectGuid, now use the newly created object.
                            node.LeftObjectGuid = newObjectGuid;

                            // Folder and others have to be done after the object exists (here).
                            ApplyFolderAcception(node);
                            ApplyPropertiesAcception(node);
                            ApplyAccessRightsAcception(node);
                        }
                    }
                }

                // Runs after any of the branches above. For an Added row the left object has just
                // been removed, so the existence check fails and no rename happens.
                if (_bCollapseRename)
                {
                    // Rename has to be done after the object content is there!
                    // This changes only the name (more is done with DiffState.Object earlier)
                    if (node.DiffState.HasFlag(DiffState.Name))
                    {
                        if (SystemInstances.ObjectMgr.ExistsObject(_leftProject.ProjectHandle, node.LeftObjectGuid) &&
                            SystemInstances.ObjectMgr.ExistsObject(_rightProject.ProjectHandle, node.RightObjectGuid))
                        {
                            IMetaObject leftMetaObject = SystemInstances.ObjectMgr.GetObjectToRead(_leftProject.ProjectHandle, node.LeftObjectGuid);
                            IMetaObjectStub rightMetaObject = SystemInstances.ObjectMgr.GetMetaObjectStub(_rightProject.ProjectHandle, node.RightObjectGuid);

                            // Renames only when the names differ, the object allows renaming, and
                            // CheckName accepts the right project's name.
                            if (leftMetaObject.Name != rightMetaObject.Name && leftMetaObject.Object.CanRename && leftMetaObject.Object.CheckName(rightMetaObject.Name))
                            {
                                SystemInstances.ObjectMgr.RenameObject(_leftProject.ProjectHandle, node.LeftObjectGuid, rightMetaObject.Name);
                            }
                        }
                    }
                }
            }
            catch
            {
                // ignore and try next object
            }
        }

        /// <summary>
        /// Returns true only when the engine implements IEngine2 and CheckObjectAccess returns no
        /// exception. A returned exception is shown through MessageService and yields false; an
        /// engine without IEngine2 yields false with no message.
        /// </summary>
        private bool DemandReadAccess(int nProjectHandle, Guid objectGuid)
        {
            IEngine2 engine2 = SystemInstances.Engine as IEngine2;
            if (engine2 != null)
            {
                Exception ex = engine2.CheckObjectAccess(nProjectHandle, objectGuid, ObjectPermissionKind.Read);
                if (ex != null)
                {
                    SystemInstances.Engine.MessageService.Error(ex.Message);
                    return false;
                }
                else
                    return true;
            }
			return false;
        }

        /// <summary>
        /// Moves the left object into the folder path that the right object has, in the structured
        /// view the right object was found in. Missing folders are created under the parent row's
        /// left object. Exceptions are swallowed so the traversal continues with the next row.
        /// </summary>
        private void ApplyFolderAcception(ProjectDiffViewNode node)
        {
            Debug.Assert(node != null);

            try
            {
                IMetaObjectStub rightMetaObject = SystemInstances.ObjectMgr.GetMetaObjectStub(_rightProject.ProjectHandle, node.RightObjectGuid);
                Debug.Assert(rightMetaObject != null);

                Guid structuredViewGuid;
                string stFolderPath = GetFolderPath(rightMetaObject, out structuredViewGuid);
                // Root rows use Guid.Empty here, which makes GetOrCreateTargetNode resolve the
                // path from the top of the structured view.
                Guid parentLeftObjectGuid = node.Parent != null ? ((ProjectDiffViewNode)node.Parent).LeftObjectGuid : Guid.Empty;

                IStructuredView sv = SystemInstances.ObjectMgr.GetStructuredView(_leftProject.ProjectHandle, structuredViewGuid);
                Debug.Assert(sv != null);

                ISVNode childNode = sv.GetNode(node.LeftObjectGuid);
                Debug.Assert(childNode != null);

                ISVNode targetNode = GetOrCreateTargetNode(_leftProject.ProjectHandle, parentLeftObjectGuid, stFolderPath, structuredViewGuid);
                // A null target means the path was "\\" with no parent node, so the object is
                // moved without a target node.
                if (targetNode != null)
                {
                    childNode.MoveObject(targetNode, -1);
                }
                else
                {
                    childNode.MoveObject(null, -1);
                }
            }
            catch
            {
                // ignore and try next object
            }
        }

        /// <summary>
        /// Recursively gets or creates the target node specified by the folder path relative to the given
        /// structured view. If target node is <c>null</c> the structured view is used as target node.
        /// </summary>
        /// <param name="nProjectHandle">project handle</param>
        /// <param name="objectGuid">object Guid of the target node</param>
        /// <param name="stFolderPath">folder path relative to given structured view</param>
        /// <param name="structuredViewGuid">structured view of target node</param>
        /// <returns>target node</returns>
        private static ISVNode GetOrCreateTargetNode(int nProjectHandle, Guid objectGuid, string stFolderPath, Guid structuredViewGuid)
        {
            IStructuredView sv = SystemInstances.ObjectMgr.GetStructuredView(nProjectHandle, structuredViewGuid);
            Debug.Assert(sv != null);

            // The node is null when objectGuid is Guid.Empty or not present in the view; in that
            // case the search starts at the view's top level.
            ISVNode node = objectGuid != Guid.Empty ? sv.GetNode(objectGuid) : null;

            // 1) search in children
            stFolderPath = stFolderPath.Trim('\\');
            // One path segment is taken per call. For example, "\\A\\B\\" is trimmed to "A\\B",
            // giving the name "A" and the rest "B". The next call takes "B" with an empty rest,
            // and the third call has an empty name and returns the node it was given.
            int nIndex = stFolderPath.IndexOf('\\');
            string stFolderName;
            if (nIndex >= 0)
            {
                stFolderName = stFolderPath.Substring(0, nIndex);
                stFolderPath = stFolderPath.Substring(nIndex + 1);
            }
            else
            {
                stFolderName = stFolderPath;
                stFolderPath = string.Empty;
            }

            // An empty name means the path is used up, or was only "\\", so the current node is
            // the target; it is null for the view root.
            if (!string.IsNullOrEmpty(stFolderName))
            {
              if (node != null) // objectGuid wasn't 'Guid.Empty' and was found in the structured view
              {
                // Matches the first child with the exact, case-sensitive name that is also a
                // folder, then continues down the rest of the path from that child.
                for (int i = 0; i < node.Children.Length; i++)
                {
                    ISVNode child = node.Children[i];
                    if (child.Name == stFolderName && child.IsFolder)
                    {
                        return GetOrCreateTargetNode(nProjectHandle, child.ObjectGuid, stFolderPath,
                                                     structuredViewGuid);
                    }
                }
              }
              else // take root node
              {
                foreach (ISVNode child in sv.Children)
                {
                    if (child.Name == stFolderName && child.IsFolder)
                    {
                        return GetOrCreateTargetNode(nProjectHandle, child.ObjectGuid, stFolderPath,
                                                     structuredViewGuid);
                    }
                }
              }
               

                // 2) create folder
                IFolderObject folder = (IFolderObject)ComponentManager.Singleton.CreateInstance(GUID_FOLDEROBJECT);
                Debug.Assert(folder != null);
                // The new folder is bound to the same structured view that the path is being
                // resolved in.
                folder.StructuredViewGuid = structuredViewGuid;

                Guid newGuid = Guid.NewGuid();     

                // The folder is added under the current node, or at the view's top level when
                // there is no node.
                if (node != null)
                {
                    node.AddObject(newGuid, folder, stFolderName, -1);
                }
                else
                {
                    sv.AddObject(newGuid, folder, stFolderName);
                }

                // Recursing with the new folder's GUID builds the remaining segments beneath it;
                // for example, a missing "A\\B" creates A, then B inside A.
                return GetOrCreateTargetNode(nProjectHandle, newGuid, stFolderPath, structuredViewGuid);
            }

            return node;
        }

        private void ApplyAccessRightsAcception(ProjectDiffViewNode node)
        {
        }

        /// <summary>
        /// Replaces the left object's properties with clones of the right object's properties,
        /// except the structured-view folders and object-access properties, which the folder and
        /// access-rights steps handle. Exceptions are swallowed so the traversal continues with the
        /// next row.
        /// </summary>
        private void ApplyPropertiesAcception(ProjectDiffViewNode node)
        {
            Debug.Assert(node != null);

            try
            {
                if (SystemInstances.ObjectMgr.ExistsObject(_leftProject.ProjectHandle, node.LeftObjectGuid) &&
                    SystemInstances.ObjectMgr.ExistsObject(_rightProject.ProjectHandle, node.RightObjectGuid))
                {
                    IMetaObject leftMetaObject = null;
                    try
                    {
                        leftMetaObject = SystemInstances.ObjectMgr.GetObjectToModify(_leftProject.ProjectHandle, node.LeftObjectGuid);
                        IMetaObject rightMetaObject = SystemInstances.ObjectMgr.GetObjectToRead(_rightProject.ProjectHandle, node.RightObjectGuid);

                        Debug.Assert(leftMetaObject != null);
                        Debug.Assert(rightMetaObject != null);

                        // The GUIDs are collected first, so the removals happen outside the loop
                        // that enumerates leftMetaObject.Properties.
                        LList<Guid> propertyGuids = new LList<Guid>();

                        foreach (IObjectProperty objectProperty in leftMetaObject.Properties)
                        {
                            if (!(objectProperty is ISVFoldersProperty) && !(objectProperty is IObjectAccessProperty))
                            {
                                propertyGuids.Add(TypeGuidAttribute.FromObject(objectProperty).Guid);
                            }
                        }

                        foreach (var propertyGuid in propertyGuids)
                        {
                            leftMetaObject.RemoveProperty(propertyGuid);
                        }

                        foreach (IObjectProperty objectProperty in rightMetaObject.Properties)
                        {
                            if (!(objectProperty is ISVFoldersProperty) && !(objectProperty is IObjectAccessProperty))
                            {
                                leftMetaObject.AddProperty((IObjectProperty)((ICloneable)objectProperty).Clone());
                            }
                        }
                    }
                    finally
                    {
                        if (leftMetaObject != null)
                        {
                            // Hands the modified object back even when removing or adding a
                            // property throws.
                            SystemInstances.ObjectMgr.SetObject(leftMetaObject, true, this);
                        }
                    }
                }
            }
            catch
            {
                // ignore and try next object
            }
        }

        /// <summary>
        /// Moves forward in pre-order past rows whose DiffState is equal. Returns null after the
        /// last row and does not wrap around; a null start throws ArgumentNullException.
        /// </summary>
        internal ProjectDiffViewNode GetNextDiff(ProjectDiffViewNode currentNode)
        {
            #region Prove

            if (currentNode == null)
            {
                throw new ArgumentNullException("currentNode");
            }

            #endregion

            do
            {
                currentNode = GetNextNode(currentNode);
            } while (currentNode != null && Common.IsEqual(currentNode.DiffState));
            return currentNode;
        }

        /// <summary>
        /// The backward counterpart of GetNextDiff. Returns null before the first row and does not
        /// wrap around.
        /// </summary>
        internal ProjectDiffViewNode GetPreviousDiff(ProjectDiffViewNode currentNode)
        {
            #region Prove

            if (currentNode == null)
            {
                throw new ArgumentNullException("currentNode");
            }

            #endregion

            do
            {
                currentNode = GetPreviousNode(currentNode);
            } while (currentNode != null && Common.IsEqual(currentNode.DiffState));
            return currentNode;
        }

        /// <summary>
        /// Pre-order successor: the first child, else the next sibling, else the next sibling of
        /// the nearest ancestor that has one. For roots A(B, C) and D: B gives C, C gives D through
        /// A's sibling, and D gives null.
        /// </summary>
        private ProjectDiffViewNode GetNextNode(ProjectDiffViewNode currentNode)
        {
            Debug.Assert(currentNode != null);

            if (currentNode.ChildCount > 0)
            {
                return (ProjectDiffViewNode)currentNode.GetChild(0);
            }

            ProjectDiffViewNode next = GetNextSiblingNode(currentNode);
            if (next != null)
            {
                return next;
            }

            while (currentNode.Parent != null)
            {
                next = GetNextSiblingNode((ProjectDiffViewNode)currentNode.Parent);
                if (next != null)
                {
                    return next;
                }
                else
                {
                    currentNode = (ProjectDiffViewNode)currentNode.Parent;
                }
            }

            return null;
        }

        /// <summary>
        /// Pre-order predecessor: the deepest last descendant of the previous sibling, else the
        /// previous sibling, else the parent. With roots A(B, C) and D: D gives C, C gives B, B
        /// gives A, and A gives null because root rows have no Parent.
        /// </summary>
        private ProjectDiffViewNode GetPreviousNode(ProjectDiffViewNode currentNode)
        {
            Debug.Assert(currentNode != null);

            ProjectDiffViewNode prev = GetPreviousSiblingNode(currentNode);
            if (prev != null && prev.ChildCount > 0)
            {
                currentNode = (ProjectDiffViewNode)prev.GetChild(prev.ChildCount - 1);
                while (currentNode.ChildCount > 0)
                {
                    currentNode = (ProjectDiffViewNode)currentNode.GetChild(currentNode.ChildCount - 1);
                }

                return currentNode;
            }
            else if (prev != null)
            {
                return prev;
            }
            else
            {
                return (ProjectDiffViewNode)currentNode.Parent;
            }
        }

        /// <summary>
        /// Root rows have a null Parent, so their siblings are looked up in Sentinel; both branches
        /// rely on IndexInParent matching the row's position.
        /// </summary>
        private ProjectDiffViewNode GetNextSiblingNode(ProjectDiffViewNode currentNode)
        {
            Debug.Assert(currentNode != null);

            int nSiblingIdx = currentNode.IndexInParent + 1;
            if (currentNode.Parent == null)
            {
                if (nSiblingIdx < Sentinel.ChildCount)
                {
                    return (ProjectDiffViewNode)Sentinel.GetChild(nSiblingIdx);
                }
                return null;
            }
            else
            {
                if (nSiblingIdx < currentNode.Parent.ChildCount)
                {
                    return (ProjectDiffViewNode)currentNode.Parent.GetChild(nSiblingIdx);
                }
                return null;
            }
        }

        private ProjectDiffViewNode GetPreviousSiblingNode(ProjectDiffViewNode currentNode)
        {
            Debug.Assert(currentNode != null);

            // An index of -1 means the row is the first child, and null is returned.
            int nSiblingIdx = currentNode.IndexInParent - 1;
            if (currentNode.Parent == null)
            {
                if (nSiblingIdx >= 0)
                {
                    return (ProjectDiffViewNode)Sentinel.GetChild(nSiblingIdx);
                }
                return null;
            }
            else
            {
                if (nSiblingIdx >= 0)
                {
                    return (ProjectDiffViewNode)currentNode.Parent.GetChild(nSiblingIdx);
                }
                return null;
            }
        }

        /// <summary>
        /// Recursively mirrors a project's object hierarchy into LightSVNodes and adds one to
        /// nCount per node. Hidden, transient and folder objects are left out, and so is everything
        /// below them, since the recursion follows only kept objects. Folder placement is compared
        /// separately through folder paths.
        /// </summary>
        private static void PopulateLightSVNodes(LightSVNode node, int nProjectHandle, ref int nCount)
        {
            Debug.Assert(node != null);

            // The root node has no GUID, so top-level objects are found by scanning all project
            // objects for those without a parent object.
            if (node.ObjectGuid == Guid.Empty)
            {
                IEnumerable<Guid> projectObjects = SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle);
                foreach (Guid childGuid in projectObjects)
                {
                    IMetaObjectStub mosChild = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, childGuid);
                    Debug.Assert(mosChild != null);
                    if (mosChild.ParentObjectGuid == Guid.Empty &&
                        !typeof(IHiddenObject).IsAssignableFrom(mosChild.ObjectType) &&
                        !typeof(ITransientObject).IsAssignableFrom(mosChild.ObjectType) &&
                        !typeof(IFolderObject).IsAssignableFrom(mosChild.ObjectType))
                    {
                        LightSVNode childNode = new LightSVNode(nProjectHandle, childGuid);
                        node.AddChild(childNode);
                        ++nCount;

                        PopulateLightSVNodes(childNode, nProjectHandle, ref nCount);
                    }
                }
            }
            else
            {
                // Below the root, children come from the parent stub's SubObjectGuids.
                IEnumerable<Guid> subObjectGuids = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, node.ObjectGuid).SubObjectGuids;
                foreach (Guid childGuid in subObjectGuids)
                {
                    IMetaObjectStub mosChild = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, childGuid);
                    Debug.Assert(mosChild != null);
                    if (!typeof(IHiddenObject).IsAssignableFrom(mosChild.ObjectType) &&
                        !typeof(ITransientObject).IsAssignableFrom(mosChild.ObjectType) &&
                        !typeof(IFolderObject).IsAssignableFrom(mosChild.ObjectType))
                    {
                        LightSVNode childNode = new LightSVNode(nProjectHandle, childGuid);
                        node.AddChild(childNode);
                        ++nCount;

                        PopulateLightSVNodes(childNode, nProjectHandle, ref nCount);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the rows for one level and recurses. The first pass takes left children: a
        /// matched child is compared and descended into, and an unmatched one becomes an Added row
        /// with its whole subtree. The second pass adds only right children with no left match, as
        /// Deleted rows. Left-side rows therefore come first in each level, followed by right-only
        /// rows.
        /// </summary>
        private void CreateDiffTree(ProjectDiffViewNode parentNode, LightSVNode left, LightSVNode right, IDictionary<string, UserManagementGroupDiff> groups, IProgressCallback callback)
        {
            Debug.Assert(left != null && right != null);
            Debug.Assert(callback != null);

            // children in the left tree:
            foreach (LightSVNode leftChild in left)
            {
                // Matching goes through LightSVNode.GetChild, which also receives
                // _bCollapseRename.
                LightSVNode rightChild = right.GetChild(leftChild, _bCollapseRename);
                IEnumerable<Exception> failures = CheckMarkAsFailure(leftChild, rightChild);

                ProjectDiffViewNode diffNode;
                if (rightChild != null)
                {
                    DiffState diffState;
                    if (failures != null)
                    {
                        // A pair with failures is not compared and is recorded as Nothing, but its
                        // children are still matched and compared.
                        diffState = DiffState.Nothing;
                    }
                    else if(_assumeEqualCallback != null && _assumeEqualCallback(leftChild.ObjectGuid, rightChild.ObjectGuid))
                    {
                        diffState = DiffState.Nothing;
                    }
                    else
                    {
                        diffState = CompareObjects(leftChild.ObjectGuid, rightChild.ObjectGuid, groups);
                    }

                    // The index passed is the parent's child count before this row is added.
                    diffNode = new ProjectDiffViewNode(this, parentNode, leftChild.ObjectGuid, rightChild.ObjectGuid, diffState, parentNode != null ? parentNode.ChildCount : Sentinel.ChildCount, failures);
                    callback.TaskProgress(string.Empty, 2);
                    // Counts a matched pair once, no matter how many difference flags it has.
                    _nChangesCount += diffState != DiffState.Nothing ? 1 : 0;

                    CreateDiffTree(diffNode, leftChild, rightChild, groups, callback);
                }
                else
                {
                    diffNode = new ProjectDiffViewNode(this, parentNode, leftChild.ObjectGuid, Guid.Empty, DiffState.Added, parentNode != null ? parentNode.ChildCount : Sentinel.ChildCount, failures);
                    callback.TaskProgress(string.Empty, 1);
                    ++_nAdditionsCount;

                    // The whole left subtree is marked Added without matching its descendants, and
                    // this pair's failures are passed to every descendant row.
                    MarkSubtree(diffNode, leftChild, DiffState.Added, failures);
                }

                if (parentNode == null)
                {
                    AddRootNode(diffNode);
                }
                else
                {
                    parentNode.AddChildNode(diffNode);
                }
            }

            // children in the right tree but not in the left tree
            foreach (LightSVNode rightChild in right)
            {
                // The match is repeated from the right side; a right child that has a left match
                // was already handled in the first pass.
                LightSVNode leftChild = left.GetChild(rightChild, _bCollapseRename);
                IEnumerable<Exception> failures = CheckMarkAsFailure(leftChild, rightChild);

                if (leftChild == null)
                {
                    ProjectDiffViewNode diffNode = new ProjectDiffViewNode(this, parentNode, Guid.Empty, rightChild.ObjectGuid, DiffState.Deleted, parentNode != null ? parentNode.ChildCount : Sentinel.ChildCount, failures);
                    callback.TaskProgress(string.Empty, 1);
                    ++_nDeletionsCount;

                    MarkSubtree(diffNode, rightChild, DiffState.Deleted, failures);

                    if (parentNode == null)
                    {
                        AddRootNode(diffNode);
                    }
                    else
                    {
                        parentNode.AddChildNode(diffNode);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when no callback was given. A missing side is passed to the callback as
        /// Guid.Empty.
        /// </summary>
        private IEnumerable<Exception> CheckMarkAsFailure(LightSVNode leftChild, LightSVNode rightChild)
        {
            if (_markAsFailureCallback == null)
                return null;

            var leftGuid = leftChild == null ? Guid.Empty : leftChild.ObjectGuid;
            var rightGuid = rightChild == null ? Guid.Empty : rightChild.ObjectGuid;

            return _markAsFailureCallback(leftGuid, rightGuid);
        }

        /// <summary>
        /// Copies a one-sided subtree into rows that all carry the same state. For Added, the
        /// child's GUID goes on the left side; for Deleted, it goes on the right side. Each child's
        /// own subtree is built before the child is attached. An added object with three
        /// descendants raises AdditionsCount by four: one in CreateDiffTree and three here.
        /// </summary>
        private void MarkSubtree(ProjectDiffViewNode parentNode, LightSVNode node, DiffState diffState, IEnumerable<Exception> failures)
        {
            ProjectDiffViewNode diffNode;

            foreach (LightSVNode child in node)
            {
                diffNode = new ProjectDiffViewNode(this, parentNode, Common.IsAdded(diffState) ? child.ObjectGuid : Guid.Empty, Common.IsDeleted(diffState) ? child.ObjectGuid : Guid.Empty, diffState, parentNode != null ? parentNode.ChildCount : Sentinel.ChildCount, failures);

                MarkSubtree(diffNode, child, diffState, failures);

                if (parentNode == null)
                {
                    AddRootNode(diffNode);
                }
                else
                {
                    parentNode.AddChildNode(diffNode);
                }

                if (Common.IsAdded(diffState))
                {
                    ++_nAdditionsCount;
                }

                if (Common.IsDeleted(diffState))
                {
                    ++_nDeletionsCount;
                }
            }
        }

        /// <summary>
        /// Combines the difference flags for a matched pair. For example, an object moved to
        /// another folder and renamed, with unchanged content, yields Folder | Name. With
        /// _bIgnoreProperties set, only content and name are checked.
        /// </summary>
        private DiffState CompareObjects(Guid leftObjectGuid, Guid rightObjectGuid, IDictionary<string, UserManagementGroupDiff> groups)
        {
            IMetaObjectStub mosLeft = SystemInstances.ObjectMgr.GetMetaObjectStub(_leftProject.ProjectHandle, leftObjectGuid);
            IMetaObjectStub mosRight = SystemInstances.ObjectMgr.GetMetaObjectStub(_rightProject.ProjectHandle, rightObjectGuid);

            Debug.Assert(mosLeft != null);
            Debug.Assert(mosRight != null);

            DiffState ds = DiffState.Nothing;

            if (!_bIgnoreProperties)
            {
                Guid structuredViewGuid;
                string stFolderPathLeft = GetFolderPath(mosLeft, out structuredViewGuid);
                // Only the two path strings are compared. The view GUID written by these calls is
                // not used afterwards.
                string stFolderPathRight = GetFolderPath(mosRight, out structuredViewGuid);
                // Paths are compared case-insensitively, so "\\Src" and "\\src" count as the same
                // folder.
                if (!string.Equals(stFolderPathLeft, stFolderPathRight, StringComparison.OrdinalIgnoreCase))
                {
                    ds |= DiffState.Folder;
                }

                if (!AreObjectAccessRightsEqual(mosLeft, mosRight, groups))
                {
                    ds |= DiffState.AccessRights;
                }

                if (!AreObjectPropertiesEqual(mosLeft, mosRight))
                {
                    ds |= DiffState.Properties;
                }
            }

            if (!IsObjectContentEqual(mosLeft, mosRight))
            {
                ds |= DiffState.Object;
            }

            // The name check uses ordinal, case-sensitive string equality and is done whether or
            // not renames are collapsed.
            if (mosLeft.Name != mosRight.Name)
            {
                ds |= DiffState.Name;
            }
            
            return ds;
        }

        /// <summary>
        /// Searches the devices view, then the POU view, and uses a view only if the object's node
        /// there has a folder somewhere among its ancestors. Otherwise it walks up to the top-level
        /// parent object and picks the devices view for an IDeviceObject, else the POU view,
        /// returning the path "\\".
        /// </summary>
        internal string GetFolderPath(IMetaObjectStub mos, out Guid structuredViewGuid)
        {
            Debug.Assert(mos != null);

            // search in device view
            IStructuredView sv = SystemInstances.ObjectMgr.GetStructuredView(mos.ProjectHandle, GUID_SVDEVICES);
            Debug.Assert(sv != null);
            // An object missing from the devices view, or present there with no folder ancestor,
            // falls through to the POU view.
            ISVNode child = sv.GetNode(mos.ObjectGuid);
            if (child != null)
            {
                ISVNode parent = child;
                while ((parent = parent.Parent) != null)
                {
                    if (parent.IsFolder)
                    {
                        structuredViewGuid = GUID_SVDEVICES;
                        return GetFolderPath(child);
                    }
                }
            }

            // search in pou view
            sv = SystemInstances.ObjectMgr.GetStructuredView(mos.ProjectHandle, GUID_SVPOUS);
            Debug.Assert(sv != null);
            child = sv.GetNode(mos.ObjectGuid);
            if (child != null)
            {
                ISVNode parent = child;
                while ((parent = parent.Parent) != null)
                {
                    if (parent.IsFolder)
                    {
                        structuredViewGuid = GUID_SVPOUS;
                        return GetFolderPath(child);
                    }
                }
            }

            // go further up until there are no more parents
            while (mos.ParentObjectGuid != Guid.Empty)
            {
                mos = SystemInstances.ObjectMgr.GetMetaObjectStub(mos.ProjectHandle, mos.ParentObjectGuid);
            }
            if (typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType))
            {
                structuredViewGuid = GUID_SVDEVICES;
            }
            else
            {
                structuredViewGuid = GUID_SVPOUS;
            }

            return "\\";
        }

        /// <summary>
        /// Collects only the run of folder parents directly above the node. For example, node N in
        /// folder Y, which is in folder X, builds "X\\Y\\", which is trimmed and returned as
        /// "\\X\\Y". A node whose parent is not a folder gives "\\".
        /// </summary>
        private static string GetFolderPath(ISVNode svNode)
        {
            Debug.Assert(svNode != null);
            LStringBuilder sb = new LStringBuilder();
            while (svNode.Parent != null && svNode.Parent.IsFolder)
            {                
                sb.Insert(0, svNode.Parent.Name + "\\");
                svNode = svNode.Parent;
            }

            return "\\" + sb.ToString().Trim('\\');
        }

        /// <summary>
        /// Pairs user-management groups of both projects by name. A group present in only one
        /// project leaves the other id as Guid.Empty. If a name repeats within one project, the
        /// later group's id overwrites the earlier one.
        /// </summary>
        private IDictionary<string, UserManagementGroupDiff> CollectUserManagementGroups()
        {
            LDictionary<string, UserManagementGroupDiff> ugs = new LDictionary<string, UserManagementGroupDiff>();
            IGroupList groups = UserMgmt.GetGroups(_leftProject.ProjectHandle);
            UserManagementGroupDiff ug;
            foreach (IGroup group in groups)
            {
                ug = new UserManagementGroupDiff();
                ug.LeftGroupId = group.Id;
                ugs[group.Name] = ug;
            }

            groups = UserMgmt.GetGroups(_rightProject.ProjectHandle);
            foreach (IGroup group in groups)
            {
                // A name seen only on the right gets a new entry; a name already seen on the left
                // reuses that entry and only gains its right id.
                ugs.TryGetValue(group.Name, out ug);
                if (ug == null)
                {
                    ug = new UserManagementGroupDiff();
                    ugs[group.Name] = ug;
                }

                ug.RightGroupId = group.Id;
            }

            return ugs;
        }

        /// <summary>
        /// With no access property on either side, the rights are equal. If only one side has the
        /// property, they are equal only when that side specifies none of the verbs for any paired
        /// group. If both sides have it, each verb's specified and granted flags must match for
        /// every group. For example, left granting Modify while right specifies but denies it makes
        /// them unequal.
        /// </summary>
        private static bool AreObjectAccessRightsEqual(IMetaObjectStub mosLeft, IMetaObjectStub mosRight, IDictionary<string, UserManagementGroupDiff> groups)
        {
            Debug.Assert(mosLeft != null);
            Debug.Assert(mosRight != null);

            IObjectAccessProperty oapLeft = (IObjectAccessProperty)mosLeft.GetProperty(GUID_OBJECTACCESSPROPERTY);
            IObjectAccessProperty oapRight = (IObjectAccessProperty)mosRight.GetProperty(GUID_OBJECTACCESSPROPERTY);

            if (oapLeft == null && oapRight == null)
            {
                return true;
            }
            else if (oapLeft != null && oapRight == null)
            {
                foreach (string rights in OBJECT_ACCESS_VERBS)
                {
                    foreach (var ug in groups.Values)
                    {
                        if (oapLeft.IsPermissionSpecified(ug.LeftGroupId, oapLeft.GetPermissionId(rights)))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            else if (oapLeft == null && oapRight != null)
            {
                foreach (string rights in OBJECT_ACCESS_VERBS)
                {
                    foreach (var ug in groups.Values)
                    {
                        if (oapRight.IsPermissionSpecified(ug.RightGroupId, oapRight.GetPermissionId(rights)))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }

            foreach (string rights in OBJECT_ACCESS_VERBS)
            {
                Guid gRightsLeft = oapLeft.GetPermissionId(rights);
                Guid gRightsRight = oapRight.GetPermissionId(rights);

                foreach (var ug in groups.Values)
                {
                    if (oapLeft.IsPermissionSpecified(ug.LeftGroupId, gRightsLeft) != oapRight.IsPermissionSpecified(ug.RightGroupId, gRightsRight))
                    {
                        return false;
                    }
                    if (oapLeft.IsPermissionGranted(ug.LeftGroupId, gRightsLeft) != oapRight.IsPermissionGranted(ug.RightGroupId, gRightsRight))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The user-management instance is fetched on first use and kept in a static field for all
        /// later calls.
        /// </summary>
        private static IUserManagement UserMgmt
        {
            get
            {
                if (s_userMgmt == null)
                {
                    s_userMgmt = (IUserManagement)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IUserManagement).FullName);
                }

                return s_userMgmt;
            }
        }

        /// <summary>
        /// Checks every property type present on either object, so a property that exists on only
        /// one side is still passed to its comparer.
        /// </summary>
        private bool AreObjectPropertiesEqual(IMetaObjectStub mosLeft, IMetaObjectStub mosRight)
        {
            Debug.Assert(mosLeft != null);
            Debug.Assert(mosRight != null);

            // Note: object properties which are not persistent return 'Guid.Empty' as their object guid
            //       thus we have to iterate over the object properties

            foreach (IObjectProperty objectProperty in mosLeft.Properties)
            {
                // SVFoldersProperty  'StructuredViewFolders':  ignore (folder comparison is done elsewhere)
                // ObjectAccessProperty 'ObjectAccessProperty': ignore (access rights comparison is done elsewhere)
                if (!(objectProperty is ISVFoldersProperty) && !(objectProperty is IObjectAccessProperty))
                {
                    Guid propertyGuid = TypeGuidAttribute.FromObject(objectProperty).Guid;
                    if (!IsObjectPropertyEqual(mosLeft, mosRight, propertyGuid))
                    {
                        return false;
                    }
                }
            }

            foreach (IObjectProperty objectProperty in mosRight.Properties)
            {
                // SVFoldersProperty  'StructuredViewFolders':  ignore (folder comparison is done elsewhere)
                // ObjectAccessProperty 'ObjectAccessProperty': ignore (object ACL comparison is done elsewhere)
                if (!(objectProperty is ISVFoldersProperty) && !(objectProperty is IObjectAccessProperty))
                {
                    Guid propertyGuid = TypeGuidAttribute.FromObject(objectProperty).Guid;
                    if (!IsObjectPropertyEqual(mosLeft, mosRight, propertyGuid))
                    {
                        return false;
                    }
                }
            }
            
            return true;
        }

        /// <summary>
        /// The object type and embedded types must match exactly, including order and length; only
        /// then is a comparer run. For example, embedded types [A, B] against [B, A] return false
        /// without reading either object.
        /// </summary>
        private bool IsObjectContentEqual(IMetaObjectStub mosLeft, IMetaObjectStub mosRight)
        {
            Debug.Assert(mosLeft != null);
            Debug.Assert(mosRight != null);

            // check if we have the same object type, embedded types and the same number of those embedded types:
            bool bSameObjectType = (mosLeft.ObjectType == mosRight.ObjectType &&
                                    ((mosLeft.EmbeddedObjectTypes != null) == (mosRight.EmbeddedObjectTypes != null)) &&
                                    (mosLeft.EmbeddedObjectTypes == null || mosLeft.EmbeddedObjectTypes.Length == mosRight.EmbeddedObjectTypes.Length));
            if (bSameObjectType && mosLeft.EmbeddedObjectTypes != null)
            {
                for (int i = 0; i < mosLeft.EmbeddedObjectTypes.Length; i++)
                {
                    if (mosLeft.EmbeddedObjectTypes[i] != mosRight.EmbeddedObjectTypes[i])
                    {
                        bSameObjectType = false;
                        break;
                    }
                }
            }

            if (!bSameObjectType)
            {
                return false;
            }

            // The left types are enough to pick the comparer, because the check above proved that
            // the right types are identical.
            IObjectComparer oc = GetObjectComparer(mosLeft.ObjectType, mosLeft.EmbeddedObjectTypes);
            Debug.Assert(oc != null);

            IObject objLeft = SystemInstances.ObjectMgr.GetObjectToRead(mosLeft.ProjectHandle, mosLeft.ObjectGuid).Object;
            IObject objRight = SystemInstances.ObjectMgr.GetObjectToRead(mosRight.ProjectHandle, mosRight.ObjectGuid).Object;

            return oc.CheckEquality(objLeft, objRight, _bIgnoreWhitespace, _bIgnoreComments, _bIgnoreProperties);
        }

        /// <summary>
        /// Returns the cached comparer for the type key. On a miss, it takes the first plugin that
        /// accepts the types, skipping plugins that throw, and falls back to GenericObjectComparer.
        /// It caches whatever it found, the fallback included, so plugins are scanned only once per
        /// key per process.
        /// </summary>
        private static IObjectComparer GetObjectComparer(Type objectType, Type[] embeddedObjectTypes)
        {
            ObjectType ot = new ObjectType(objectType, embeddedObjectTypes);

            IObjectComparer oc;
            s_objectComparerCache.TryGetValue(ot, out oc);
            if (oc == null)
            {
                // find a plugin that handles the given
                // object type ...
                foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IObjectComparer).FullName, null))
                {
                    try
                    {
                        IObjectComparer poc = (IObjectComparer)ComponentManager.Singleton.CreateInstance(guid);
                        Debug.Assert(poc != null);

                        if (poc.AcceptsObjectType(objectType, embeddedObjectTypes))
                        {
                            oc = poc;
                            break;
                        }
                    }
                    catch
                    {
                    }
                }

                // ... if there is no plugin for the given
                // object type use the generic comparer
                if (oc == null)
                {
                    oc = new GenericObjectComparer();
                }

                s_objectComparerCache[ot] = oc;
            }

            return oc;
        }

        /// <summary>
        /// Both sides absent means equal. Otherwise the comparer receives the property from each
        /// side, and one of them may be null.
        /// </summary>
        private bool IsObjectPropertyEqual(IMetaObjectStub mosLeft, IMetaObjectStub mosRight, Guid propertyGuid)
        {
            Debug.Assert(mosLeft != null);
            Debug.Assert(mosRight != null);

            IObjectProperty opLeft = mosLeft.GetProperty(propertyGuid);
            IObjectProperty opRight = mosRight.GetProperty(propertyGuid);

            if (opLeft == null && opRight == null)
            {
                return true;
            }

            IObjectPropertyComparer opc = GetObjectPropertyComparer(propertyGuid);
            Debug.Assert(opc != null);

            return opc.CheckEquality(opLeft, opRight, _bIgnoreWhitespace, _bIgnoreComments, _bIgnoreProperties);
        }

        /// <summary>
        /// Works like GetObjectComparer, but keyed by property GUID. GenericObjectComparer is also
        /// the fallback here, since it serves both comparer interfaces.
        /// </summary>
        private IObjectPropertyComparer GetObjectPropertyComparer(Guid propertyGuid)
        {
            IObjectPropertyComparer opc;
            s_objectPropertyComparerCache.TryGetValue(propertyGuid, out opc);
            if (opc == null)
            {
                // find a plugin that handles the given
                // object property ...
                foreach (Guid guid in ComponentManager.Singleton.PlugInCache.GetTypesFast(typeof(IObjectPropertyComparer).FullName, null))
                {
                    try
                    {
                        IObjectPropertyComparer ppc = (IObjectPropertyComparer)ComponentManager.Singleton.CreateInstance(guid);
                        Debug.Assert(ppc != null);

                        if (ppc.AcceptsObjectProperty(propertyGuid))
                        {
                            opc = ppc;
                            break;
                        }
                    }
                    catch
                    {
                    }
                }

                // ... if there is no plugin for the given
                // object property use the generic comparer
                if (opc == null)
                {
                    opc = new GenericObjectComparer();
                }

                s_objectPropertyComparerCache[propertyGuid] = opc;
            }

            return opc;
        }
        #endregion

        /// <summary>
        /// Holds one group name's id in each project; the side without that group keeps Guid.Empty.
        /// </summary>
        private class UserManagementGroupDiff
        {
            public Guid LeftGroupId;
            public Guid RightGroupId;
        }

        /// <summary>
        /// Passes the failures to each root row in turn and stops at the first one that reports it
        /// handled the pair.
        /// </summary>
        internal void MarkAsFailure(Guid leftObjectGuid, Guid rightObjectGuid, IEnumerable<Exception> exceptions)
        {
            Debug.Assert(exceptions != null);

            for (int i = 0; i < Sentinel.ChildCount; i++)
            {
                if (((ProjectDiffViewNode)Sentinel.GetChild(i)).MarkAsFailure(leftObjectGuid, rightObjectGuid, exceptions))
                    break;
            }
        }

        internal void SetAllAccepted(AcceptState state)
        {
            for (int i = 0; i < Sentinel.ChildCount; i++)
            {
                ((ProjectDiffViewNode)Sentinel.GetChild(i)).SetAllAccepted(state);
            }
        }

        /// <summary>
        /// Stops at the first root row that reports it set the state for the given GUID pair.
        /// </summary>
        internal void SetAcceptState(Guid leftObjectGuid, Guid rightObjectGuid, AcceptState state)
        {
            for (int i = 0; i < Sentinel.ChildCount; i++)
            {
                if  (((ProjectDiffViewNode)Sentinel.GetChild(i)).SetAcceptState(leftObjectGuid, rightObjectGuid, state))
                    break;
            }
        }

        /// <summary>
        /// Returns the state from the first root row that finds the pair, and AcceptState.Nothing
        /// when none does.
        /// </summary>
        internal AcceptState GetAcceptState(Guid leftObjectGuid, Guid rightObjectGuid)
        {
            AcceptState state;
            for (int i = 0; i < Sentinel.ChildCount; i++)
            {
                if (((ProjectDiffViewNode)Sentinel.GetChild(i)).GetAcceptState(leftObjectGuid, rightObjectGuid, out state))
                    return state;
            }

            return AcceptState.Nothing;
        }

        /// <summary>
        /// Returns false at the first root row that is not fully accepted; an empty tree counts as
        /// fully accepted.
        /// </summary>
        public bool IsEverythingAccepted()
        {
            for (int i = 0; i < Sentinel.ChildCount; i++)
            {
                ProjectDiffViewNode diffNode = (ProjectDiffViewNode)Sentinel.GetChild(i);
                if (!diffNode.IsEverythingAccepted())
                {
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Adds up the per-root counts that each root row reports for the given DiffState.
        /// </summary>
        internal int GetAcceptionCount(DiffState state)
        {
            int nCount = 0;

            for (int i = 0; i < Sentinel.ChildCount; i++)
            {
                ProjectDiffViewNode child = (ProjectDiffViewNode)Sentinel.GetChild(i);
                nCount += child.GetAcceptedDiffStateCount(state);
            }

            return nCount;
        }
    }
    #endregion
}
