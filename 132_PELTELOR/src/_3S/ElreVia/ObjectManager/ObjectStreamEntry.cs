using System;
using System.IO;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.ObjectManager
{
	/// <summary>
	/// 	Represents one entry in the Intermediate Format (IF) of structured/flat views.
	/// </summary>
	[TypeGuid("{6198AD31-4B98-445c-927F-3258A0E82FE3}")]
	[StorageVersion("3.3.0.0")]
	public class ObjectStreamEntry : GenericObject2, ISVObjectStreamEntry2
	{
		/// <summary>
		///		Identifies whether something is a root or a placeholder object:
		///		
		///		Entry.IsRoot =
		///			true: Object is/was representative for the current folder, but actually represents something else. E.g. folder entries as library
		///			false: Everything else
		/// </summary>
		[DefaultSerialization("IsRoot")]
		[StorageVersion("3.3.0.0")]
		private bool _bIsRoot;

		/// <summary>
		///		Holds the meta object.
		///		
		///		Entry.MetaObject =
		///			Not null: Meta object was known to object manager and belongs to the object. E.g. source files handled by flat/structured file handler, function blocks, libraries
		///			Null: The stream entry was not handled by any object manager known meta object, e.g. devices or other structured view files
		///		
		///		This information is required to set the object correctly in the object manager when storing objects back.
		/// </summary>
		[DefaultSerialization("MetaObject")]
		[StorageVersion("3.3.0.0")]
		private IMetaObject _metaObject;

		/// <summary>
		///		Holds the object itself.
		///		
		///		Entry.Object =
		///			Not null: Object was known to object manager and belongs to the object
		///			Null: The stream entry was not handled by any object manager known meta object, e.g. devices or other structured view files
		///		
		/// 	This information is required to store the object in the Visual FlatView, to do memory optimization and to store the object back.
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Object")]
		private IObject _object;

		/// <summary>
		///		Guid of the ParentSVNode containing the current folder (this.Parent) in the current visual order (the one exhibited).
		///		
		///		Entry.ParentSVNodeGuid =
		///			Not empty: Entry has a parent folder in its structured view, i.e. it is not toplevel, but subordinated
		///			Empty: Entry has no parent folder in its structured view, i.e. it is toplevel
		/// </summary>
		[DefaultSerialization("ParentSVNodeGuid")]
		[StorageVersion("3.3.0.0")]
		private Guid _parentSVNodeGuid;

		/// <summary>
		///		Path of the current folder (this.Parent) in the current visual order (the one exhibited).
		///		
		///		Entry.Path =
		///			Not null: Entry has a parent folder in its structured view, i.e. it is not toplevel, but subordinated
		///			Null: Entry has no parent folder in its structured view, i.e. it is toplevel
		/// </summary>
		[StorageVersion("3.3.0.0")]
		[DefaultSerialization("Path")]
		private string[] _path;

		/// <summary>
		///		Index in the object tree below _path of this object.
		///		
		///		Entry.ChildIndex =
		///			-1: Unknown order	(e.g. not yet defined)
		///			-2: Closing entry indicator
		///			>= 0: Index in object tree
		/// </summary>
		[StorageVersion("3.5.0.0")]
		[StorageIgnorable]
		[DefaultSerialization("Index")]
		private int _iChildIndex = -1;

		/// <summary>
		/// 	Creates an ObjectStreamEntry.
		/// </summary>
		/// <param name = "bIsRoot">True for root/placeholder, false for everything else</param>
		/// <param name = "metaObject">Meta object.</param>
		/// <param name = "parentSVNodeGuid">Guid of the parent SVNode</param>
		/// <param name = "path">Path</param>
		public ObjectStreamEntry(bool bIsRoot, IMetaObject metaObject, Guid parentSVNodeGuid, String[] path) {
			_bIsRoot = bIsRoot;
			_metaObject = metaObject;
			// metaObject must not be null, because both Object and Index are read from it. The
			// entry keeps the object reference as it is at construction.
			_object = _metaObject.Object; // Allow metaObject to be our "holder"
			_parentSVNodeGuid = parentSVNodeGuid;
			_path = path;
			// The meta object's Index is taken as is, so its -1 (unknown) and -2 (closing entry)
			// conventions carry over unchanged.
			_iChildIndex = metaObject.Index;
		}

		/// <summary>
		/// Leaves every field at its default: not root, null meta object, object and path, empty
		/// parent guid, and ChildIndex -1 (unknown order).
		/// </summary>
		public ObjectStreamEntry()
		{
			
		}

		#region ISVObjectStreamEntry Members

		public bool IsRoot
		{
			get { return _bIsRoot; }
		}

		public IMetaObject MetaObject
		{
			get { return _metaObject; }
		}

		public IObject Object
		{
			get { return _object; }
		}

		public Guid ParentSVNodeGuid
		{
			get { return _parentSVNodeGuid; }
		}

		/// <summary>
		/// Returns the stored array itself, so changing its elements changes this entry.
		/// </summary>
		public String[] Path
		{
			get { return _path; }
		}

		public int ChildIndex
		{
			get { return _iChildIndex; }
		}

		#endregion
	}
}
