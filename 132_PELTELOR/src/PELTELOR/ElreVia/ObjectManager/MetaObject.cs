/*
 * Holds the stored description of one project object: its GUID, parent GUID, name, type GUIDs and
 * a dictionary of properties keyed by property type GUID. The object itself is loaded on demand
 * through the owning Project. Each project lookup goes through SafeGetProject, which maps an
 * invalid project handle to null, so most members then return defaults (empty array, -1, 0, false)
 * or do nothing. Property changes are guarded by IsToModify and wrapped in modifying and modified
 * notifications, and the modifying step can veto by returning an exception. SetObject links the
 * object and the meta object both ways and rebuilds the type GUIDs and cached types. Equality is
 * by project handle and object GUID.
 */
using System;
using System.Collections;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ObjectManager
{
	/// <summary>
	/// Meta Object
	/// </summary>
	[StorageVersionAttribute("3.3.0.0")]
	[TypeGuidAttribute("{81297157-7EC9-45ce-845E-84CAB2B88ADE}")]
	internal class MetaObject
		: GenericObject2
		, IMetaObject4
	{
		[StorageVersionAttribute("3.3.0.0")]
		[DefaultSerializationAttribute("Guid")] // required for importing old projects
		[DefaultDuplicationAttribute(DuplicationMethod.NeverDuplicate)]
		private Guid _objectGuid;

		[StorageVersionAttribute("3.3.0.0")]
		[DefaultSerializationAttribute("ParentGuid")] // required for importing old projects
		[DefaultDuplicationAttribute(DuplicationMethod.NeverDuplicate)]
		private Guid _parentObjectGuid;

		[StorageVersionAttribute("3.3.0.0")]
		[DefaultSerializationAttribute("Name")]
		[DefaultDuplicationAttribute(DuplicationMethod.NeverDuplicate)]
		private string _stName;

		[StorageVersionAttribute("3.3.0.0")]
		[DefaultSerializationAttribute("TypeGuid")]
		[DefaultDuplicationAttribute(DuplicationMethod.NeverDuplicate)]
		private Guid _objectTypeGuid = Guid.Empty;

		[StorageVersionAttribute("3.3.0.0")]
		[DefaultSerializationAttribute("EmbeddedTypeGuids")]
		[DefaultDuplicationAttribute(DuplicationMethod.Clone)]
		private Guid[] _embeddedObjectTypeGuids;

		/// <summary>
		/// Used by SafeGetProject to find the owning project; together with _objectGuid it defines
		/// equality and the hash code.
		/// </summary>
		[DefaultDuplicationAttribute(DuplicationMethod.NeverDuplicate)]
		private int _nProjectHandle;

		/// <summary>
		/// Null until loaded; the Object getter loads it on demand.
		/// </summary>
		[DefaultDuplicationAttribute(DuplicationMethod.Clone)]
		private IObject	_obj;

		[StorageVersionAttribute("3.3.0.0")]
		[DefaultSerializationAttribute("Properties")]
		[DefaultDuplicationAttribute(DuplicationMethod.Clone)]
		private GuidToObjectPropertyDictionary _properties = new GuidToObjectPropertyDictionary();
	
		/// <summary>
		/// Derived from _objectTypeGuid by UpdateCachedTypes; a type that cannot be resolved
		/// becomes typeof(IUnknownObject).
		/// </summary>
		[DefaultDuplicationAttribute(DuplicationMethod.Clone)]
		private Type _cachedObjectType;

		[DefaultDuplicationAttribute(DuplicationMethod.Clone)]
		private Type[] _cachedEmbeddedObjectTypes;

		[StorageVersionAttribute("3.3.0.0")]
		[DefaultSerializationAttribute("Timestamp")]
		[DefaultDuplicationAttribute(DuplicationMethod.NeverDuplicate)]
		private long _nObjectTimeStamp;

		/// <summary>
		/// DateTime ticks of the last Object access or SetObject call.
		/// </summary>
		private long _nObjectLastAccessTime;

		public MetaObject()
		{
		}

		public MetaObject(int nProjectHandle)
		{
			_nProjectHandle = nProjectHandle;
		}

		/// <summary>
		/// SetObject runs with a timestamp of -1, so the timestamp becomes the current ticks, and
		/// the type GUIDs are taken from obj.
		/// </summary>
		public MetaObject(int nProjectHandle, Guid objectGuid, IObject obj, string stName)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("obj");
			}
			if (stName == null)
			{
				throw new ArgumentNullException("stName");
			}

			_nProjectHandle	= nProjectHandle;
			_objectGuid	= objectGuid;
			SetObject(obj, true, -1);
			_stName		= stName;
		}

		/// <summary>
		/// Builds the meta object from a source node without loading the object. Types and GUIDs
		/// are filled in directly rather than through SetObject.
		/// </summary>
		internal MetaObject(int _nProjectHandle, IProjectSourceNode node, Guid structuredViewGuid)
		{
			this._nProjectHandle = _nProjectHandle;
			_objectGuid = node.ObjectGuid;
			_stName = node.Name;

			foreach (IObjectProperty prop in node.GetProperties())
			{
				_properties.Add(TypeGuidAttribute.FromObject(prop).Guid, (IObjectProperty)prop);
			}

			// Walks up through folder ancestors. Only the nearest one is stored in an
			// SVFoldersProperty for the structured view; the Contains check skips the rest. For
			// Device > FolderA > FolderB > node, the property points at FolderB and the walk stops
			// at Device.
			IProjectSourceNode parent = node.Parent;
			while (parent != null && typeof(IFolderObject).IsAssignableFrom(parent.ObjectType))
			{
				if (!_properties.Contains(SVFoldersProperty.TypeGuid))
				{
					SVFoldersProperty sv = new SVFoldersProperty();
					sv.SetParentObject(structuredViewGuid, parent.ObjectGuid);
					_properties.Add(SVFoldersProperty.TypeGuid, sv);
				}

				parent = parent.Parent;
			}

			// The parent is the first non-folder ancestor (Device in the example), or empty when
			// there is none. A folder node always gets an empty parent.
			if (parent == null || typeof(IFolderObject).IsAssignableFrom(node.ObjectType))
			{
				_parentObjectGuid = Guid.Empty;
			}
			else
			{
				_parentObjectGuid = parent.ObjectGuid;
			}

			_cachedEmbeddedObjectTypes = node.EmbeddedObjectTypes;
			if (_cachedEmbeddedObjectTypes != null)
			{
				_embeddedObjectTypeGuids = Array.ConvertAll<Type, Guid>(
						_cachedEmbeddedObjectTypes, t => TypeGuidAttribute.FromType(t).Guid);
			}

			_cachedObjectType = node.ObjectType;
			_objectTypeGuid = TypeGuidAttribute.FromType(_cachedObjectType).Guid;
		}

		#region IMetaObject3 Members
		
		public void AddProperty(IObjectProperty property)
		{
			AddProperty(property, true);
		}

		/// <summary>
		/// The steps run in order. First the read-only check, unless bypassed. Without a project
		/// the call returns silently and nothing is added. Otherwise the modifying notification may
		/// veto by returning an exception, which is thrown. The property is stored, replacing any
		/// property of the same type GUID, and the modified notification receives both the old and
		/// the new property.
		/// </summary>
		public void AddProperty(IObjectProperty property, bool bCheckModifiable)
		{
			if (property == null)
			{
				throw new ArgumentNullException("property");
			}
			if (bCheckModifiable && !IsToModify)
			{
				throw new ObjectReadOnlyException(ProjectHandle, ObjectGuid);
			}

			Project proj = SafeGetProject();
			if (proj == null)
			{
				return;
			}

			Guid guid = TypeGuidAttribute.FromObject(property).Guid;
			IObjectProperty oldProperty = GetProperty(guid);
			Exception ex = proj.RaiseObjectPropertyModifying(ProjectHandle, ObjectGuid, oldProperty, property);
			if (ex != null)
			{
				throw ex;
			}

			_AddProperty(property);

			proj.RaiseObjectPropertyModified(ProjectHandle, ObjectGuid, oldProperty, property);
		}

		public IObjectProperty GetProperty(Guid propertyGuid)
		{
			return _properties[propertyGuid];
		}

		/// <summary>
		/// Returns a new array in dictionary enumeration order on each call.
		/// </summary>
		public IObjectProperty[] Properties
		{
			get
			{
				IObjectProperty[] result = new IObjectProperty[_properties.Count];

				int i = 0;
				foreach (DictionaryEntry de in _properties)
				{
					result[i++] = (IObjectProperty)de.Value;
				}
				return result;
			}
		}

		/// <summary>
		/// Removing a property that is not present raises no notifications and no error.
		/// </summary>
		public void RemoveProperty(Guid propertyGuid)
		{
			if (!IsToModify)
			{
				throw new ObjectReadOnlyException(ProjectHandle, ObjectGuid);
			}

			Project proj = SafeGetProject();
			if (proj == null)
			{
				return;
			}
			IObjectProperty oldProperty = GetProperty(propertyGuid);
			if (oldProperty != null)
			{
				Exception ex = proj.RaiseObjectPropertyModifying(ProjectHandle, ObjectGuid, oldProperty, null);
				if (ex != null)
				{
					throw ex;
				}

				_properties.Remove(propertyGuid);

				proj.RaiseObjectPropertyModified(ProjectHandle, ObjectGuid, oldProperty, null);
			}
		}

		#endregion

		/// <summary>
		/// Replaces the whole property set without the IsToModify check and without notifications.
		/// </summary>
		internal void CopyPropertiesFrom(IMetaObject metaObject)
		{
			Debug.Assert(metaObject != null);

			_properties.Clear();
			IObjectProperty[] properties = metaObject.Properties;
			Debug.Assert(properties != null);
			foreach (IObjectProperty property in properties)
			{
				_AddProperty(property);
			}
		}

		/// <summary>
		/// The key is the property's type GUID, so at most one property per type is kept; a later
		/// one overwrites an earlier one.
		/// </summary>
		private void _AddProperty(IObjectProperty property)
		{
			Debug.Assert(property != null);

			Guid guid = TypeGuidAttribute.FromObject(property).Guid;
			_properties[guid] = property;
		}

		#region IMetaObject2 Members

		public Guid ParentObjectGuid
		{
			get { return _parentObjectGuid; }
			set { _parentObjectGuid = value; }
		}

		/// <summary>
		/// Goes through Object, so reading it may load the object.
		/// </summary>
		public Guid Namespace
		{
			get { return Object.Namespace; }
		}

		public Guid[] SubObjectGuids
		{
			get
			{
				Project proj = SafeGetProject();
				if (proj == null)
				{
					return new Guid[0];
				}

				return proj.GetSubObjectGuids(ObjectGuid);
			}
		}

		public int Index
		{
			get
			{
				Project proj = SafeGetProject();
				if (proj == null)
				{
					return -1;
				}

				return proj.GetIndex(ObjectGuid);
			}
		}

		/// <summary>
		/// Uses the cached type only and never loads the object.
		/// </summary>
		public bool OrderedSubObjects
		{
			get
			{
				return typeof(IOrderedSubObjects).IsAssignableFrom(ObjectType);
			}
		}

		/// <summary>
		/// Returns the field as it is, without loading, so it is null when nothing is loaded.
		/// </summary>
		internal IObject CurrentObjectReference
		{
			get
			{
				return _obj;
			}
		}

		public IObject Object
		{
			get
			{
				// Project.LoadObject receives this meta object and is expected to store the loaded
				// object. If it reports the object as not accepted, the finally block hands the
				// object out once and then clears it, so the next access loads again.
				bool bAcceptLoadedObject = true;
				_nObjectLastAccessTime = DateTime.Now.Ticks;
				if (_obj == null)
				{
					Project proj = SafeGetProject();
					if (proj != null)
					{
						proj.LoadObject(this, out bAcceptLoadedObject);
					}
					else
					{
						_obj = new UnknownObject();
					}
				}
				Debug.Assert(_obj != null);
				try
				{
					return _obj;
				}
				finally
				{
					if (!bAcceptLoadedObject)
					{
						_obj = null;
					}
				}
			}
		}

		/// <summary>
		/// Same loading path as Object, but it ignores the acceptance flag and does not update the
		/// last access time.
		/// </summary>
		internal void EnsureObjectLoaded()
		{
			if (_obj == null)
			{
				Project proj = SafeGetProject();
				if (proj != null)
				{
					bool bAcceptLoadedObject;
					proj.LoadObject(this, out bAcceptLoadedObject);
				}
				else
				{
					_obj = new UnknownObject();
				}
			}
		}

		/// <summary>
		/// A timestamp of -1 means use the current ticks, which are also the new last access time.
		/// With bUpdateObjectTimestamp false, the stored timestamp is kept.
		/// </summary>
		public void SetObject(IObject obj, bool bUpdateObjectTimestamp, long nNewTimestamp)
		{
			_nObjectLastAccessTime = DateTime.Now.Ticks;
			if (bUpdateObjectTimestamp)
			{
				if (nNewTimestamp == -1)
				{
					_nObjectTimeStamp = _nObjectLastAccessTime;
				}
				else
				{
					_nObjectTimeStamp = nNewTimestamp;
				}
			}
			if (_obj != null)
			{
				_obj.MetaObject = null;

				// The reference check keeps the object from being disposed when it is set again,
				// as AfterDeserialize and AfterClone do with _obj. Errors from Dispose are
				// ignored.
				if ((_obj is IDisposable) && !object.ReferenceEquals(_obj, obj))
				{
					try
					{
						((IDisposable)_obj).Dispose();
					}
					catch
					{
					}
				}
			}
			_obj = obj;
			if (_obj != null)
			{
				_obj.MetaObject = this;

				_objectTypeGuid = TypeGuidAttribute.FromObject(_obj).Guid;
				// Reset first, so an object without embedded objects leaves null here and
				// UpdateCachedTypes then yields an empty type array. Passing null as obj keeps the
				// previous type GUIDs.
				_embeddedObjectTypeGuids = null;

				IEmbeddedObject[] embeddedObjects = _obj.EmbeddedObjects;
				if( embeddedObjects != null )
				{
					_embeddedObjectTypeGuids = new Guid[embeddedObjects.Length];
					for (int i = 0; i < embeddedObjects.Length; i++)
					{
						_embeddedObjectTypeGuids[i] = TypeGuidAttribute.FromObject(embeddedObjects[i]).Guid;
					}
				}
			}
			UpdateCachedTypes();
		}

		public bool IsObjectLoaded
		{
			get { return _obj != null; }
		}

		public bool IsToModify
		{
			get
			{
				Project proj = SafeGetProject();
				if (proj == null)
				{
					return false;
				}

				return proj.IsObjectToModify(this);
			}
		}

		public Guid ObjectGuid
		{
			get
			{
				return _objectGuid;
			}
		}

		public string Name
		{
			get
			{
				return _stName;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				_stName = value;
			}
		}

		public int ProjectHandle
		{
			get
			{
				return _nProjectHandle;
			}
		}

		public Type ObjectType
		{
			get
			{
				if (_cachedObjectType == null)
				{
					UpdateCachedTypes();
				}
				Debug.Assert(_cachedObjectType != null);
				return _cachedObjectType;
			}
		}

		public Type[] EmbeddedObjectTypes
		{
			get
			{
				if (_cachedEmbeddedObjectTypes == null)
				{
					UpdateCachedTypes();
				}
				Debug.Assert(_cachedEmbeddedObjectTypes != null);
				return _cachedEmbeddedObjectTypes;
			}
		}

		/// <summary>
		/// Each GUID is resolved separately, and any failure becomes typeof(IUnknownObject) for
		/// that slot only. Embedded GUIDs [A, unknown, C] give [TypeA, IUnknownObject, TypeC]. Both
		/// caches are always assigned, which the asserts in ObjectType and EmbeddedObjectTypes rely
		/// on.
		/// </summary>
		private void UpdateCachedTypes()
		{
			try
			{
				_cachedObjectType = ComponentManager.Singleton.GetPlugInType(_objectTypeGuid, true);
			}
			catch
			{
				_cachedObjectType = typeof(IUnknownObject);
			}

			if (_embeddedObjectTypeGuids != null)
			{
				_cachedEmbeddedObjectTypes = new Type[_embeddedObjectTypeGuids.Length];
				for (int i = 0; i < _embeddedObjectTypeGuids.Length; i++)
				{
					try
					{
						_cachedEmbeddedObjectTypes[i] = ComponentManager.Singleton.GetPlugInType(_embeddedObjectTypeGuids[i], true);
					}
					catch
					{
						_cachedEmbeddedObjectTypes[i] = typeof(IUnknownObject);
					}
				}
			}
			else
			{
				_cachedEmbeddedObjectTypes = new Type[0];
			}
		}

		#endregion

		/// <summary>
		/// Restores the back link and the caches while keeping the stored timestamp. Entries whose
		/// value is not an IObjectProperty are collected first and removed afterwards, because a
		/// dictionary cannot be changed while it is being enumerated.
		/// </summary>
		public override void AfterDeserialize()
		{
			base.AfterDeserialize();
			SetObject(_obj, false, -1);

			LList<Guid> missingPropertyTypes = new LList<Guid>();
			foreach (DictionaryEntry de in _properties)
			{
				if (!(de.Value is IObjectProperty))
				{
					missingPropertyTypes.Add((Guid)de.Key);
				}
			}
			foreach (Guid guid in missingPropertyTypes)
			{
				_properties.Remove(guid);
			}
		}

		public override void AfterClone()
		{
			base.AfterClone();
			SetObject(_obj, false, -1);
		}

		/// <summary>
		/// For "Properties" with version info, a copy is built only if some property is not
		/// serializable for the target version. Each dropped property triggers one reporter
		/// warning, and the live dictionary is never changed.
		/// </summary>
		public override object GetSerializableValue(string stValueName, IArchiveVersionInfo info, IArchiveReporter reporter)
		{
			if (info != null)
			{
				if (stValueName == "Properties")
				{
					bool bModifyDictionary = false;
					foreach (DictionaryEntry de in _properties)
					{
						IArchivable6 serializableProperty = de.Value as IArchivable6;
						if (serializableProperty != null && !serializableProperty.IsSerializableForVersion(info))
						{
							bModifyDictionary = true;
							break;
						}
					}
					if (bModifyDictionary)
					{
						GuidToObjectPropertyDictionary properties = new GuidToObjectPropertyDictionary();
						foreach (DictionaryEntry de in _properties)
						{
							Guid guid = (Guid)de.Key;
							IObjectProperty prop = (IObjectProperty)de.Value;
							if (!(prop is IArchivable6) || ((IArchivable6)prop).IsSerializableForVersion(info))
							{
								properties.Add(guid, prop);
							}
							else if (reporter != null)
							{
								reporter.Warn(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ObjectPropertyRemoved"));
							}
						}
						return properties;
					}
				}
			}
			return base.GetSerializableValue(stValueName, info, reporter);
		}

		internal long ObjectLastAccessTime
		{
			get { return _nObjectLastAccessTime; }
		}

		#region IDisposable Members

		/// <summary>
		/// Disposes only the loaded object and ignores its errors; the reference in _obj is kept.
		/// </summary>
		public void Dispose()
		{
			try
			{
				IDisposable disposable = _obj as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			catch
			{
			}
		}

		#endregion

		/// <summary>
		/// Name, properties and the loaded object are ignored, so two meta objects for the same
		/// object in the same project are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is MetaObject)
			{
				MetaObject mo = (MetaObject)obj;

				return _nProjectHandle == mo._nProjectHandle
					&& _objectGuid == mo._objectGuid; 
			}
			return false;
		}

		public override int GetHashCode()
		{
			return _nProjectHandle.GetHashCode() ^ _objectGuid.GetHashCode();
		}

		/// <summary>
		/// Unlike SetObject, it rejects null and read-only objects, and it stamps the current time.
		/// </summary>
		public void ReplaceObject(IObject obj)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("obj");
			}
			if (!IsToModify)
			{
				throw new ObjectReadOnlyException(ProjectHandle, ObjectGuid);
			}
			SetObject(obj, true, -1);
		}

		public long TimeStamp
		{
			get { return _nObjectTimeStamp; }
			internal set { _nObjectTimeStamp = value; }
		}

		public int ModificationCounter
		{
			get
			{
				Project proj = SafeGetProject();
				if (proj != null)
				{
					return proj.GetModificationCounter(ObjectGuid);
				}
				return 0;
			}
		}

		/// <summary>
		/// Only an invalid project handle is mapped to null; other exceptions, including a failed
		/// cast of the object manager, propagate.
		/// </summary>
		private Project SafeGetProject()
		{
			try
			{
				return ((ObjectManager)SystemInstances.ObjectMgr).GetProject(_nProjectHandle);
			}
			catch (InvalidProjectHandleException)
			{
				return null;
			}
		}
	}
}
