using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.LibManObject
{
	/// <summary>Represents an object whose type is no longer available (for example a managed library whose package file had been removed).</summary>
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{E6A830B2-1151-4cd6-A57F-050F707B24A7}")]
	public class EmptyObject: GenericObject2, IEmptyObject
	{
		/// <summary>Initializes a new EmptyObject instance. This constructor is used by the
		/// persistence mechanism.</summary>
		public EmptyObject()
		{
		}

		/// <summary>Initializes a new EmptyObject instance.</summary>
		/// <param name="originalObjectType">The type of the object that is represented by this instance.
		/// Must not be null.</param>
		/// <param name="originalEmbeddedObjectTypes">The types of the embedded objects of <paramref name="originalObjectType"/>. Must not contain nulls. May be null.</param>
		public EmptyObject(Type originalObjectType, Type[] originalEmbeddedObjectTypes)
		{
			if (originalObjectType == null)
				throw new ArgumentNullException("originalObjectType");

			// Only the type guid is kept, not the Type, so the placeholder can be stored and
			// reloaded without the type. The type must carry a TypeGuidAttribute, otherwise
			// indexing [0] throws IndexOutOfRangeException.
			_originalObjectTypeGuid = ((TypeGuidAttribute)originalObjectType.GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
			if (originalEmbeddedObjectTypes == null)
				_originalEmbeddedObjectTypeGuids = null;
			else
			{
				_originalEmbeddedObjectTypeGuids = new Guid[originalEmbeddedObjectTypes.Length];
				// Each embedded type needs a TypeGuidAttribute as well, and a null element throws
				// NullReferenceException. The guids keep the order of the input array.
				for (int i = 0; i < originalEmbeddedObjectTypes.Length; i++)
					_originalEmbeddedObjectTypeGuids[i] = ((TypeGuidAttribute)originalEmbeddedObjectTypes[i].GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
			}
		}

		/// <summary>
		/// With the parameterless constructor this stays Guid.Empty until deserialization fills it.
		/// </summary>
		[DefaultSerialization("OriginalObjectTypeGuid")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageVersion("3.3.0.0")]
		Guid _originalObjectTypeGuid;

		/// <summary>Gets the type guid of the object that is represented by this instance.</summary>
		public Guid OriginalObjectTypeGuid
		{
			get
			{
				return _originalObjectTypeGuid;
			}
		}
		
		/// <summary>
		/// Copy duplication gives a duplicate its own array. The getter below still returns the
		/// live array.
		/// </summary>
		[DefaultSerialization("OriginalEmbeddedObjectTypeGuid")]
		[DefaultDuplication(DuplicationMethod.Copy)]
		[StorageVersion("3.3.0.0")]
		Guid[] _originalEmbeddedObjectTypeGuids;

		/// <summary>Gets the type guids of the embedded objects of the object that is represented by this instance. May be null.</summary>
		public Guid[] OriginalEmbeddedObjectTypeGuids
		{
			get
			{
				return _originalEmbeddedObjectTypeGuids;
			}
		}

		/// <summary>
		/// Unlike the fields above, this field has no serialization attribute. It stays null until
		/// MetaObject is assigned.
		/// </summary>
		IMetaObject _metaObject;

		/// <see cref="PELTELOR.ElreVia.Core.Objects.IEmptyObject.MetaObject">IEmptyObject.MetaObject</see>
		public IMetaObject MetaObject
		{
			get
			{
				return _metaObject;
			}
			set
			{
				_metaObject = value;
			}
		}
	
		#region IGenericObject Members

		/// <see cref="PELTELOR.ElreVia.Core.Objects.IGenericObject.Namespace">IGenericObject.Namespace</see>
		public Guid Namespace
		{
			get
			{
				return Guid.Empty;
			}
		}

		/// <see cref="PELTELOR.ElreVia.Core.Objects.IGenericObject.CheckName">IGenericObject.CheckName</see>
		public bool CheckName(string stName)
		{
			// Every name is rejected, and CanRename is false, so the placeholder cannot be
			// renamed.
			return false;
		}

		/// <see cref="PELTELOR.ElreVia.Core.Objects.IGenericObject.CanRename">IGenericObject.CanRename</see>
		public bool CanRename
		{
			get
			{
				return false;
			}
		}

		/// <see cref="PELTELOR.ElreVia.Core.Objects.IGenericObject.HandleRenamed">IGenericObject.HandleRenamed</see>
		public void HandleRenamed()
		{ }

		/// <see cref="PELTELOR.ElreVia.Core.Objects.IGenericObject.GetPositionText">IGenericObject.GetPositionText</see>
		public string GetPositionText(long nPosition)
		{
			// The placeholder has no position text and no searchable content.
			return null;
		}

		/// <see cref="PELTELOR.ElreVia.Core.Objects.IGenericObject.GetContentString">IGenericObject.GetContentString</see>
		public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
		{
			return null;
		}
		#endregion

		#region IEmbeddedObjectHolder Members

		/// <see cref="PELTELOR.ElreVia.Core.Objects.IEmbeddedObjectHolder.EmbeddedObjects">IEmbeddedObjectHolder.EmbeddedObjects</see>
		public IEmbeddedObject[] EmbeddedObjects
		{
			get
			{
				// Returns null rather than an empty array, so callers must check for null.
				return null;
			}
		}
		#endregion

		#region IUniqueIdGeneratorHolder Members

		/// <see cref="PELTELOR.ElreVia.Core.Objects.IUniqueIdGeneratorHolder.UniqueIdGenerator">IUniqueIdGeneratorHolder.UniqueIdGenerator</see>
		public IUniqueIdGenerator UniqueIdGenerator
		{
			get
			{
				return null;
			}
		}
		#endregion

		#region IObjectConnector Members

		/// <see cref="PELTELOR.ElreVia.Core.Objects.IObjectConnector.AcceptsParentObject">IObjectConnector.AcceptsParentObject</see>
		public bool AcceptsParentObject(IObject parentObject)
		{
			// Any parent and any child type are accepted, so the placeholder never blocks the tree
			// position held by the missing object.
			return true;
		}

		/// <see cref="PELTELOR.ElreVia.Core.Objects.IObjectConnector.AcceptsChildObject">IObjectConnector.AcceptsChildObject</see>
		public bool AcceptsChildObject(Type childObjectType)
		{
			return true;
		}

		/// <see cref="PELTELOR.ElreVia.Core.Objects.IObjectConnector.CheckRelationships">IObjectConnector.CheckRelationships</see>
		public int CheckRelationships(IObject parentObject, IObject[] childObjects)
		{
			return -1;
		}
		#endregion
	}
}
