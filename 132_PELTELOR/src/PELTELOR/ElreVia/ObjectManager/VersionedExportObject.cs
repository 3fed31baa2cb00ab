/*
 * Bundles a meta object, the object it holds and a ProfileInformation into one export record. The
 * storage framework saves each part under its own name and duplicates each part deeply.
 */
using System;
using System.Xml.XPath;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.ObjectManager
{
	[TypeGuid("{50BC1B25-F23B-437e-BA8C-F1B290CF21E6}")]
	[StorageVersion("3.4.3.0")]
	public class VersionedExportObject : GenericObject2
	{
		/// <summary>
		/// Leaves all three fields null.
		/// </summary>
		public VersionedExportObject()
		{
		}

		public VersionedExportObject(IMetaObject metaObject, ProfileInformation profile)
		{
			_metaObject = metaObject;
			// metaObject must not be null; its Object is read once here and kept in its own field.
			_object = metaObject.Object;
			_profile = profile;
		}

		public IMetaObject MetaObject
		{
			get{return _metaObject;}
		}

		public IObject Object
		{
			get{return _object;}
		}

		public ProfileInformation Profile
		{
			get{return _profile;}
		}

		[DefaultSerialization("MetaObject")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageVersion("3.4.3.0")]
		private IMetaObject _metaObject;

		[DefaultSerialization("Object")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageVersion("3.4.3.0")]
		private IObject _object;

		[DefaultSerialization("Profile")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageVersion("3.4.3.0")]
		private ProfileInformation _profile;
	}
}
