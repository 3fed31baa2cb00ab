using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;
using System;
using System.Diagnostics;
using System.IO;


namespace PELTELOR.ElreVia.ObjectManager
{
	/// <summary>
	/// Represents an node in a structured view.
	/// </summary>
	public class SVNode : SVNodeContainer, ISVNode2
	{


		private Guid _objectGuid;
		private bool _bIsFolder;
		private SVNode _parent;


		/// <summary>
		/// Creates a new instance and sets the structured view object it belongs to.
		/// </summary>
		/// <param name="structuredView">The structured view object that this instance belongs to.
		/// This must not be null.</param>
		/// <param name="objectGuid">The reference GUID of the inner object that this node represents in the structured view object.</param>
		internal SVNode(StructuredView structuredView, Guid objectGuid)
		{
			if (structuredView == null)
			{
				throw new ArgumentNullException("structuredView");
			}
			SV = structuredView;
			_objectGuid = objectGuid;
			IMetaObjectStub stub = SV.ObjectMgr.GetMetaObjectStub(this.StructuredView.ProjectHandle, _objectGuid);
			Debug.Assert(!(stub == null));
			_bIsFolder = typeof(IFolderObject).IsAssignableFrom(stub.ObjectType);
		}

		#region IComparable members

		/// <summary>
		/// Compares the two nodes.
		/// </summary>
		/// <param name="obj">The other node.</param>
		/// <returns>Zero if the two nodes are equal, less than zero if the other node is bigger,
		/// or more than zero if this is less than the other.</returns>
		public int CompareTo(object obj)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("node");
			}
			ISVNode node = (ISVNode)obj;
			int nCompareResult = this.StructuredView.ProjectHandle.CompareTo(node.StructuredView.ProjectHandle);
			if (nCompareResult == 0)
			{
				nCompareResult = ObjectGuid.CompareTo(node.ObjectGuid);
			}
			return nCompareResult;
		}

		#endregion


		#region ISVNode members

		#region Overridden methods

		/// <summary>
		/// Determines whether two objects have the same value.
		/// </summary>
		/// <param name="obj">The object to compare.</param>
		/// <returns>True if the object is equal to the current node.</returns>
		/// <remarks>See also http://msdn2.microsoft.com/en-us/library/ms173147.aspx#overridingequalsandgetahashcode.</remarks>
		public override bool Equals(object obj)
		{
			ISVNode node = obj as ISVNode;
			if (node == null)
			{
				return false;
			}
			else
			{
				return this.CompareTo(node) == 0;
			}
		}

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>The hash code for this instance.</returns>
		/// <remarks>See also http://msdn2.microsoft.com/en-us/library/ms173147.aspx#overridingequalsandgetahashcode.</remarks>
		public override int GetHashCode()
		{
			return _objectGuid.GetHashCode() ^ this.StructuredView.ProjectHandle.GetHashCode();
		}

		#endregion


		/// <summary>
		/// Retrieves the structured view object that this node belongs to.
		/// </summary>
		/// <value>The structured view object.</value>
		public IStructuredView StructuredView
		{
			get
			{
				return SV;
			}
		}

		/// <summary>
		/// Retrieves the project handle of the inner project that this node represents
		/// in the structured view object.
		/// This is the same project handle as the one in <see cref="StructuredView"/>.
		/// </summary>
		/// <value>The project handle.</value>
		public int ProjectHandle
		{
			get
			{
				return SV.ProjectHandle;
			}
		}

		/// <summary>
		/// Retrieves the reference GUID of the inner object that this node represents
		/// in the structured view object.
		/// </summary>
		/// <remarks>Several nodes instances can point to the same reference GUID.</remarks>
		/// <value>The reference GUID.</value>
		public Guid ObjectGuid
		{
			get
			{
				return _objectGuid;
			}
		}

		/// <summary>
		/// Gets the parent node of this node.
		/// </summary>
		/// <value>The parent node.</value>
		/// <remarks>If the node is the root node, Null is returned.</remarks>
		public ISVNode Parent
		{
			get
			{
				return _parent;
			}
		}

		/// <summary>
		/// Sets the parent node.
		/// </summary>
		/// <param name="parent">The parent node to set.</param>
		internal void SetParent(SVNode parent)
		{
			if ((_parent != null) && (parent != null) && (parent != _parent))
			{
				Debug.Fail(@"This node is already child of another parent.");
				return;
			}
			_parent = parent;
		}

		/// <summary>
		/// Gets the name of the inner object that this node represents in the structured view.
		/// </summary>
		/// <remarks>If the inner object is loaded and implements the <see cref="IHasLocalizedDisplayName"/>
		/// interface, the name will be retrieved from this interface, otherwise the meta object stub is used.</remarks>
		public string Name
		{
			get
			{
				if (typeof(IHasLocalizedDisplayName).IsAssignableFrom(ObjectType) &&
                    SV.ObjectMgr != null &&
                    ((IObjectManager2)SV.ObjectMgr).IsObjectLoaded(ProjectHandle, ObjectGuid))
				{
					IMetaObject metaObject = SV.ObjectMgr.GetObjectToRead(ProjectHandle, ObjectGuid);
					Debug.Assert(!(metaObject == null));
					return ((IHasLocalizedDisplayName)metaObject.Object).LocalizedDisplayName;
				}
				else
				{
					IMetaObjectStub stub = SV.ObjectMgr.GetMetaObjectStub(ProjectHandle, ObjectGuid);
					Debug.Assert(!(stub == null));
					return stub.Name;
				}
			}
		}

		/// <summary>
		/// Retrieves the type of the inner object that this node represents in the structured view.
		/// </summary>
		/// <remarks>If the exact type is not clear for this node, the base type may be returned.</remarks>
		/// <value>The type of the inner object.</value>
		public Type ObjectType
		{
			get
			{
				IMetaObjectStub stub = SV.ObjectMgr.GetMetaObjectStub(ProjectHandle, ObjectGuid);
				Debug.Assert(!(stub == null));
				return stub.ObjectType;
			}
		}

		/// <summary>
		/// Determines whether this node is a folder.
		/// </summary>
		/// <remarks>This returns the same as ObjectType, implements IFolderObject.</remarks>
		/// <value>True if it is a folder.</value>
		public bool IsFolder
		{
			get
			{
				return _bIsFolder;
			}
		}

		/// <summary>
		/// Adds an inner object to this structured view node, i.e. puts that object into the inner-most project.
		/// </summary>
		/// <param name="objectGuid">The reference GUID to use for the object.</param>
		/// <param name="obj">The object to add of type IObject assignable to IProject.</param>
		/// <param name="stName">The name to use for it.</param>
		/// <param name="nIndex">The index in the list of objects.</param>
		public void AddObject(Guid objectGuid, IObject obj, string stName, int nIndex)
		{
			Guid objectGuidResult;
			AddObject(objectGuid, obj, stName, nIndex, out objectGuidResult);
		}

		/// <summary>
		/// Adds an inner object to this structured view node, i.e. puts that object into the inner-most project.
		/// </summary>
		/// <param name="objectGuid">The reference GUID to use for the object.</param>
		/// <param name="obj">The object to add of type IObject assignable to IProject.</param>
		/// <param name="stName">The name to use for it.</param>
		/// <param name="nIndex">The index in the list of objects.</param>
		/// <param name="resultObjectGuid">The resulting object guid used for adding the object</param>
		public void AddObject(Guid objectGuid, IObject obj, string stName, int nIndex, out Guid resultObjectGuid)
		{
			AddObject(objectGuid, obj, stName, nIndex, null, false, out resultObjectGuid);
		}

		internal void AddObject(Guid objectGuid, IObject obj, string stName, int nIndex, IPastedObject pastedObject, bool bUnchecked, out Guid resultObjectGuid)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("obj");
			}
			IUndoManager undoMgr = SV.ObjectMgr.GetUndoManager(SV.ProjectHandle);
			Debug.Assert(!(undoMgr == null));

			try
			{
				undoMgr.BeginCompoundAction(string.Empty);
				try
				{
					SV.IgnoreObjectForRaiseNodeAddedAndFolderSet(objectGuid);
					if (obj is IFolderObject)
					{
						// Add a folder (it must be located at the root of the hierarchy)
						((IFolderObject)obj).StructuredViewGuid = this.StructuredView.StructuredViewGuid;
						ParentInfo pinfo = new ParentInfo(Guid.Empty);
						pinfo.SetFolderObjectGuid(SV.StructuredViewGuid, _objectGuid);
						if (bUnchecked)
						{
							resultObjectGuid = SV.ObjectMgr.AddObjectUnchecked(SV.ProjectHandle, pinfo, objectGuid, obj, stName, nIndex);
						}
						else
						{
							resultObjectGuid = SV.ObjectMgr.AddObject(SV.ProjectHandle, pinfo, objectGuid, obj, stName, nIndex, pastedObject);
						}
						ISVNode svNodeCreated = SV.GetOrCreateNode(objectGuid);
						Debug.Assert(!(svNodeCreated == null));
						SV.SetSVFoldersPropertyGuid(undoMgr, svNodeCreated, _objectGuid);
					}
					else if (IsFolder)
					{
						// Add an object
						Guid parentFolderGuid = Guid.Empty; // start at the root
						ISVNode curFolder = this;
						while ((curFolder = curFolder.Parent) != null)
						{
							if (curFolder.IsFolder == false)
							{
								parentFolderGuid = curFolder.ObjectGuid;
								break;
							}
						}
						ParentInfo pinfo = new ParentInfo(parentFolderGuid);
						pinfo.SetFolderObjectGuid(SV.StructuredViewGuid, _objectGuid);
						if (bUnchecked)
						{
							resultObjectGuid = SV.ObjectMgr.AddObjectUnchecked(SV.ProjectHandle, pinfo, objectGuid, obj, stName, nIndex);
						}
						else
						{
							resultObjectGuid = SV.ObjectMgr.AddObject(SV.ProjectHandle, pinfo, objectGuid, obj, stName, nIndex, pastedObject);
						}
						ISVNode svNodeCreated = SV.GetOrCreateNode(objectGuid);
						Debug.Assert(!(svNodeCreated == null));
						SV.SetSVFoldersPropertyGuid(undoMgr, svNodeCreated, _objectGuid);
					}
					else
					{
						ParentInfo pinfo = new ParentInfo(this._objectGuid);
						if (bUnchecked)
						{
							resultObjectGuid = SV.ObjectMgr.AddObjectUnchecked(SV.ProjectHandle, pinfo, objectGuid, obj, stName, nIndex);
						}
						else
						{
							resultObjectGuid = SV.ObjectMgr.AddObject(SV.ProjectHandle, pinfo, objectGuid, obj, stName, nIndex, pastedObject);
						}
					}
				}
				finally
				{
					SV.ConsiderObjectForRaiseNodeAddedAndFolderSet(objectGuid);
				}
				SV.RaiseNodeAddedAndFolderSet(new SVNodeEventArgs(SV.GetOrCreateNode(resultObjectGuid), nIndex));
			}
			finally
			{
				undoMgr.EndCompoundAction();
			}
		}

		/// <summary>
		/// Gets the index position of this node inside the parent node.
		/// </summary>
		/// <value>The index.</value>
		public int Index
		{
			get
			{
				IMetaObjectStub stub = SV.ObjectMgr.GetMetaObjectStub(SV.ProjectHandle, _objectGuid);
				Debug.Assert(!(stub == null));
				return stub.Index;
			}
		}

		/// <summary>
		/// Gets whether the subobjects are ordered or not.
		/// </summary>
		/// <value>True if the subobjects are ordered, false if they are sorted.</value>
		/// <remarks>This depends on the object type, i.e. it is IChildrenOrder property</remarks>
		public bool OrderedSubObjects
		{
			get
			{
				IMetaObjectStub stub = SV.ObjectMgr.GetMetaObjectStub(SV.ProjectHandle, _objectGuid);
				Debug.Assert(!(stub == null));
				return stub.OrderedSubObjects;
			}
		}

		/// <summary>
		/// Exports the raw object data.
		/// </summary>
		/// <param name="metaObjectData">metaObjectData, the received stream of the meta object to export</param>
		/// <param name="objectData">objectData, the received stream of the real object to export</param>
		public void ExportObject(out byte[] metaObjectData, out byte[] objectData)
		{
			SV.ObjectMgr.ExportObject(SV.ProjectHandle, _objectGuid, out metaObjectData, out objectData);
		}

		/// <summary>
		/// Removes this node from the structured view, i.e. removes the object that this
		/// node represents.
		/// </summary>
		public void Remove()
		{
			Remove(false);
		}

		internal void Remove(bool bUnchecked)
		{
			IUndoManager undoMgr = SV.ObjectMgr.GetUndoManager(SV.ProjectHandle);
			Debug.Assert(!(undoMgr == null));

			try
			{
				undoMgr.BeginCompoundAction(string.Empty);
				if (SV.ObjectMgr.ExistsObject(SV.ProjectHandle, _objectGuid))
				{
					if (bUnchecked)
					{
						SV.ObjectMgr.RemoveObjectWithoutParentCheck(SV.ProjectHandle, _objectGuid);
					}
					else
					{
						SV.ObjectMgr.RemoveObject(SV.ProjectHandle, _objectGuid);
					}
				}
			}
			finally
			{
				undoMgr.EndCompoundAction();
			}
		}

		/// <summary>
		/// Renames the inner object that this node represents in the structured view.
		/// </summary>
		/// <param name="stNewName">The new name to use for the object.</param>
		public void Rename(string stNewName)
		{
			SV.ObjectMgr.RenameObject(SV.ProjectHandle, _objectGuid, stNewName);
		}

		/// <summary>
		/// Retrieves the meta object without loading the inner object.
		/// </summary>
		/// <returns>The meta object.</returns>
		public IMetaObjectStub GetMetaObjectStub()
		{
			return SV.ObjectMgr.GetMetaObjectStub(SV.ProjectHandle, _objectGuid);
		}

		/// <summary>
		/// Gets an inner object to read, and loads it if it is not already loaded.
		/// This will log on the inner project if necessary.
		/// </summary>
		/// <returns>The object.</returns>
		/// <remarks><para>This item must not be modified, otherwise unpredictable results will occur.
		/// For modifications use <see cref="GetObjectToModify" /> instead.</para></remarks>
		public IMetaObject GetObjectToRead()
		{
			return SV.ObjectMgr.GetObjectToRead(SV.ProjectHandle, _objectGuid);
		}

		/// <summary>
		/// Gets an inner object to read,  and loads it if it is not already loaded.
		/// This will log on the inner project if necessary.
		/// </summary>
		/// <returns>The object.</returns>
		/// <remarks><para>A modified object must be prepared by <see cref="PrepareModify"/>.</para>
		/// <para>This item must not be modified, otherwise unpredictable results will occur.
		/// For modifications use GetObjectToModify instead.</para></remarks>
		public IMetaObject GetObjectToModify()
		{
			return SV.ObjectMgr.GetObjectToModify(SV.ProjectHandle, _objectGuid);
		}

		/// <summary>
		/// Moves an inner object to another folder object (or to the top-level folder) of this structured view and sets the position in the list of children.
		/// </summary>
		/// <param name="newParentNode">The new parent node of the inner object.
		/// This must be the node of a structured view folder or null if the inner object should be moved to another
		/// position at the same folder level.
		/// If a new parent node is given, this method will try to find a node from a structured view below that folder,
		/// that points to this inner object. If not found, this node will be removed from the current structured view
		/// and put into the inner project of the given folder.</param>
		/// <param name="nNewIndex">The new index position. Specify -1 to move the child to the end of the list.
		/// This index is relative to the index of the visible nodes, not counting the SVFolderUnionIndex nodes.</param>
		public void MoveObject(ISVNode newParentNode, int nNewIndex)
		{
			IUndoManager undoMgr = SV.ObjectMgr.GetUndoManager(SV.ProjectHandle);

			Debug.Assert(!(undoMgr == null));
			try
			{
				undoMgr.BeginCompoundAction(string.Empty);
				if (IsFolder == false)
				{
					// Move an object
					if (((newParentNode == null) || (newParentNode.IsFolder == false)))
					{
						// Move to new position
						MoveObjectToObject(undoMgr, newParentNode, nNewIndex);
					}
					else
					{
						// Move object to folder
						MoveObjectToFolder(undoMgr, newParentNode, nNewIndex);
					}
				}
				else
				{
					// Move a folder
					if ((newParentNode != null) && newParentNode.IsFolder)
					{
						MoveFolderToFolder(undoMgr, newParentNode, nNewIndex);
					}
					else
					{
						MoveFolderToObject(undoMgr, newParentNode, nNewIndex);
					}
				}
			}
			finally
			{
				undoMgr.EndCompoundAction();
			}
		}

		private void MoveObjectToObject(IUndoManager undoMgr, ISVNode newParentNode, int nNewIndex)
		{
			Debug.Assert(IsFolder == false);
			Debug.Assert((newParentNode == null) || (newParentNode.IsFolder == false)); // precondition

			// Move SV node to the root
			if (newParentNode == null)
			{
				SV.ObjectMgr.MoveObject(ProjectHandle, ObjectGuid, Guid.Empty, nNewIndex);
			}
			else
			{
				SV.ObjectMgr.MoveObject(ProjectHandle, ObjectGuid, newParentNode.ObjectGuid, nNewIndex);
			}

			// re-set folder information
			SV.SetSVFoldersPropertyGuid(undoMgr, this, Guid.Empty);
		}

		private void MoveObjectToFolder(IUndoManager undoMgr, ISVNode newParentNode, int nNewIndex)
		{
			Debug.Assert(IsFolder == false);
			Debug.Assert((newParentNode != null) && (newParentNode.IsFolder)); // precondition

			ISVNode newParentObject = null; // the parent object
			ISVNode curFolder = newParentNode;
			while ((curFolder = curFolder.Parent) != null)
			{
				if (curFolder.IsFolder == false)
				{
					newParentObject = curFolder;
					break;
				}
			}

			if (newParentObject == null) // set to root
			{
				SV.ObjectMgr.MoveObject(ProjectHandle, ObjectGuid, Guid.Empty, nNewIndex);
			}
			else
			{
				SV.ObjectMgr.MoveObject(ProjectHandle, ObjectGuid, newParentObject.ObjectGuid, nNewIndex);
			}

			// re-set folder information
			((SVNode)newParentNode).SV.SetSVFoldersPropertyGuid(undoMgr, this, newParentNode.ObjectGuid);
		}

		private void MoveFolderToObject(IUndoManager undoMgr, ISVNode newParentNode, int nNewIndex)
		{
			Debug.Assert(IsFolder);
			Debug.Assert((newParentNode == null || (newParentNode.IsFolder == false))); // precondition

			if ((newParentNode == null) ||
				(newParentNode.StructuredView.StructuredViewGuid == SV.StructuredViewGuid))
			{
				// first, collect child objects
				LList<ISVNode> childObjectList = new LList<ISVNode>();
				CollectChildObjects(this, childObjectList);
				foreach (ISVNode childNode in childObjectList)
				{
					if (newParentNode == null)
					{
						SV.ObjectMgr.MoveObject(childNode.ProjectHandle, childNode.ObjectGuid, Guid.Empty, nNewIndex);
					}
					else
					{
						SV.ObjectMgr.MoveObject(childNode.ProjectHandle, childNode.ObjectGuid, newParentNode.ObjectGuid, nNewIndex);
					}
				}
				if (newParentNode != null)
				{
					//re-set folder information
					SV.SetSVFoldersPropertyGuid(undoMgr, this, newParentNode.ObjectGuid);
				}
				else
				{
					SV.SetSVFoldersPropertyGuid(undoMgr, this, Guid.Empty);
				}
			}
			else
			{
				// create a new folder under Root
				IFolderObject folderObject = ((ICloneable)GetObjectToRead().Object).Clone() as IFolderObject;
				Debug.Assert(!(folderObject == null));
				folderObject.StructuredViewGuid = newParentNode.StructuredView.StructuredViewGuid;
				Guid objectGuid = Guid.NewGuid();
				newParentNode.AddObject(objectGuid, folderObject, Name, nNewIndex);
				ISVNode newlyAddedNode = newParentNode.StructuredView.GetNode(objectGuid);
				foreach (ISVNode childNode in Children)
				{
					childNode.MoveObject(newlyAddedNode, -1); // an index is required on the new - assuming a flat folder hierarchy
				}
				Remove(); // = delete all, because there is no other reference (by design) and all child objects have been moved
			}
		}

		private void MoveFolderToFolder(IUndoManager undoMgr, ISVNode newParentNode, int nNewIndex)
		{
			Debug.Assert(IsFolder);
			Debug.Assert((newParentNode != null) && (newParentNode.IsFolder)); // precondition

			if (newParentNode.StructuredView.StructuredViewGuid == SV.StructuredViewGuid)
			{
				// first, collect child objects
				LList<ISVNode> childObjectList = new LList<ISVNode>();
				CollectChildObjects(this, childObjectList);
				ISVNode parentNodeObject = null; // the parent object
				ISVNode curFolder = newParentNode;
				while ((curFolder = curFolder.Parent) != null)
				{
					if (curFolder.IsFolder == false)
					{
						parentNodeObject = curFolder;
						break;
					}
				}
				foreach (ISVNode childNode in childObjectList)
				{
					if (parentNodeObject == null) // root
					{
						SV.ObjectMgr.MoveObject(childNode.ProjectHandle, childNode.ObjectGuid, Guid.Empty, nNewIndex);
					}
					else
					{
						SV.ObjectMgr.MoveObject(childNode.ProjectHandle, childNode.ObjectGuid, parentNodeObject.ObjectGuid, nNewIndex);
					}
				}
				// re-set folder information
				SV.SetSVFoldersPropertyGuid(undoMgr, this, newParentNode.ObjectGuid);
			}
			else
			{
				// create a new folder under this parent folder
				IFolderObject folderObject = ((ICloneable)GetObjectToRead().Object).Clone() as IFolderObject;
				Debug.Assert(!(folderObject == null));
				folderObject.StructuredViewGuid = newParentNode.StructuredView.StructuredViewGuid;
				Guid objectGuid = Guid.NewGuid();
				newParentNode.AddObject(objectGuid, folderObject, Name, nNewIndex);
				ISVNode newlyAddedNode = newParentNode.StructuredView.GetNode(objectGuid);
				foreach (ISVNode childNode in Children)
				{
					childNode.MoveObject(newlyAddedNode, -1); // an index is required on the new - assuming a flat folder hierarchy
				}
				Remove(); // = delete all, because there is no other reference (by design) and all child objects have been moved
			}
		}

		private static void CollectChildObjects(ISVNode node, LList<ISVNode> listToFill)
		{
			Debug.Assert(!(node == null));
			Debug.Assert(!(listToFill == null));
			foreach (ISVNode childNode in node.Children)
			{
				if (childNode.IsFolder)
				{
					CollectChildObjects(childNode, listToFill);
				}
				else
				{
					listToFill.Add(childNode);
				}
			}
		}

		#region ISVNode2

		/// <summary>
		/// Renames the inner object that this node represents in the structured view.
		/// </summary>
		/// <param name="stNewName">The new name to use for the object.</param>
		public void RenameObject(string stNewName)
		{
			SV.ObjectMgr.RenameObject(SV.ProjectHandle, _objectGuid, stNewName); //throws exception if something goes wrong
		}

		/// <summary>
		/// Get A Fully qualified path name
		/// </summary>
		/// <returns>The full unique in the project name</returns>
        public string GetFullName()
        {
            return SV.ObjectMgr.GetFullName(SV.ProjectHandle, _objectGuid);
        }

        public void CopyToStream(Stream stream)
        {
        }

        public bool CanPasteFromStream(Stream stream)
        {
            return false;
        }

        public void PasteFromStream(Stream stream)
		{
		}

		#endregion

		#endregion


		/// <summary>
		/// Retrieves the level of this node, where the root node has level zero
		/// and all subnodes have a level that is one more than their parent's level.
		/// </summary>
		/// <value>The node level.</value>
		internal int Level
		{
			get
			{
				if (_parent == null)
				{
					return 0;
				}
				else
				{
					return _parent.Level + 1;
				}
			}
		}

	}
}
