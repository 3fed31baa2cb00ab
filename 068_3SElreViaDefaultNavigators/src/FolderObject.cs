/*
 * Stores a folder object that groups items in a project tree. Most interface members return fixed
 * answers: it can be renamed, accepts no child types, has an empty namespace, no embedded objects,
 * no id generator and no searchable content. Its only state is a meta object reference and a
 * stored structured view GUID, which is serialized under the key "StructuredViewGuid" and copied
 * deeply on duplication. A name is valid when it is non-null and not all whitespace.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.DefaultNavigators
{
	/// <summary>
	/// Object representing a folder.
	/// </summary>
	/// <since>2.2.0.0</since>
	[TypeGuid("{738BEA1E-99BB-4F04-90BB-A7A567E74E3A}")]
    [StorageVersion("3.3.0.0")]
	public class FolderObject : GenericObject2, IFolderObject
	{
		#region IObject Members

		/// <summary>
		/// Returns 0 for every combination of parent and children.
		/// </summary>
		public int CheckRelationships(PELTELOR.ElreVia.Core.Objects.IObject parentObject,
			PELTELOR.ElreVia.Core.Objects.IObject[] childObjects)
		{
			return 0;
		}

		#endregion

		#region ISourceObject Members

		public bool CanRename
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Returns false for every type.
		/// </summary>
		public bool AcceptsChildObject(System.Type childObjectType)
		{
			return false;
		}

		public System.Guid Namespace
		{
			get
			{
				return System.Guid.Empty;
			}
		}

		public void HandleRenamed()
		{

		}

		public string GetPositionText(long nPosition)
		{
			return null;
		}

		#endregion

		#region IMetaObject Members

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

		#endregion

		#region ISVNode2 Members

		public bool CheckName(string stName)
		{
			return CheckFolderName(stName);
		}

		#endregion


		/// <summary>
		/// Examples: null gives false, "   " trims to length 0 and gives false, and " Src " gives
		/// true.
		/// </summary>
		public static bool CheckFolderName(string stName)
		{
			return stName != null && stName.Trim().Length > 0;
		}


		#region IGenericObject2 Members

		public IEmbeddedObject[] EmbeddedObjects
		{
			get { return null; }
		}

		public IUniqueIdGenerator UniqueIdGenerator
		{
			get { return null; }
		}

		#endregion

		#region IArchivable Members

		public string GetContentString(ref long nPosition, ref int nLength, bool bWord)
		{
			return null;
		}

		#endregion

        #region IFolderObject Members

        /// <summary>
        /// A folder is accepted only at top level; any non-null parent is rejected.
        /// </summary>
        public bool AcceptsParentObject(PELTELOR.ElreVia.Core.Objects.IObject parentObject)
        {
            return parentObject == null;
        }

        #endregion

        #region private data
		/// <summary>
		/// Unlike _structuredViewGuid, this field carries no storage attributes.
		/// </summary>
		private IMetaObject _metaObject;
        #endregion

        #region storable data

        /// <summary>
        /// These attributes control how the GUID is versioned, copied on duplication and keyed in
        /// serialized form.
        /// </summary>
        [StorageVersion("3.3.0.0")]
        [DefaultDuplication(DuplicationMethod.Deep)]
        [DefaultSerialization("StructuredViewGuid")]
        private Guid _structuredViewGuid;


        public Guid StructuredViewGuid
        {
            get { return _structuredViewGuid; }
            set { _structuredViewGuid = value; }
        }
        #endregion
	}
}
