/*
 * Holds the identity of a project object as a guid, a project Id string and a name, plus a
 * timestamp that can be serialized with it. The constructors copy these from a meta object or a
 * stub and turn the project handle into the project's Id through the engine's project list.
 * Equality and hashing use only the three identity fields, so changing the timestamp never changes
 * a key's identity. Ordering compares the three fields joined into one string.
 */
using System;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.VisualObject
{
	/// <summary>
	/// Information of an IMetaObject
	/// </summary>
	[TypeGuid("{34DB5DC3-44AF-436a-B60A-47ECC031BC4C}")]
	[StorageVersion("3.4.0.0")]
	public class ObjectInfo : GenericObject2, IObjectInfo, IComparable<ObjectInfo>
	{
		[DefaultSerialization("ObjectGuid")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageVersion("3.4.0.0")]
		protected Guid _objectGuid;

		[DefaultSerialization("ProjectId")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageVersion("3.4.0.0")]
		protected string _stProjectId;

		[DefaultSerialization("ObjectName")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageVersion("3.4.0.0")]
		protected string _stName;

		/// <summary>
		/// Timestamp of MetaObject
		/// </summary>
		[DefaultSerialization("TimeStamp")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageVersion("3.4.3.0")]
		protected long m_lTimeStamp = 0;

		/// <summary>
		/// Constructor of ObjectInfo
		/// </summary>
		public ObjectInfo()
		{
		}

		/// <summary>
		/// Constructor of ObjectInfo with initialization
		/// </summary>
		/// <param name="mo">MetaObject to initialize with info from</param>
		public ObjectInfo(IMetaObject mo)
		{
			System.Diagnostics.Debug.Assert(mo != null, "mo != null");
			// The handle is turned into the project's Id, so the stored identity holds the Id
			// string and not the handle.
			IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(mo.ProjectHandle);
			System.Diagnostics.Debug.Assert(project != null, "project != null");

			_objectGuid = mo.ObjectGuid;
			_stProjectId = project.Id;
			_stName = mo.Name;

			// Only IMetaObject3 carries a timestamp; for other meta objects it stays 0.
			if (mo is IMetaObject3)
			{
				m_lTimeStamp = ((IMetaObject3)mo).TimeStamp;
			}
		}

		/// <summary>
		/// Constructor of ObjectInfo with initialization
		/// </summary>
		/// <param name="mos">Meta-Object-Stub to initialize with info from</param>
		public ObjectInfo(IMetaObjectStub mos)
		{
			System.Diagnostics.Debug.Assert(mos != null, "mos != null");
			IProject project = SystemInstances.Engine.Projects.GetProjectByHandle(mos.ProjectHandle);
			System.Diagnostics.Debug.Assert(project != null, "project != null");

			_objectGuid = mos.ObjectGuid;
			_stProjectId = project.Id;
			_stName = mos.Name;

			// Only IMetaObjectStub2 carries a timestamp; for other stubs it stays 0.
			if (mos is IMetaObjectStub2)
			{
				m_lTimeStamp = ((IMetaObjectStub2)mos).TimeStamp;
			}
		}
		#region IObjectInfo Members

		public Guid ObjectGuid
		{
			get { return _objectGuid; }
		}

		public string ProjectId
		{
			get { return _stProjectId; }
		}

		public string Name
		{
			get { return _stName; }
		}

		/// <summary>
		/// TimeStamp is the only settable member, and Equals, GetHashCode and CompareTo all ignore
		/// it.
		/// </summary>
		public long TimeStamp
		{
			get { return m_lTimeStamp; }
			set { m_lTimeStamp = value; }
		}

		#endregion

		#region IComparable<ObjectInfo> Members

		public int CompareTo(ObjectInfo other)
		{
			// The joined string does not sort strictly by name. Name "A" with project "Z" gives
			// "AZ…", and name "AB" with project "C" gives "ABC…", so "AB" sorts first.
			return String.Compare(_stName + _stProjectId + _objectGuid, other._stName + other._stProjectId + other._objectGuid);
		}

		#endregion

		#region object overrides

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			if (!(obj is ObjectInfo)) 
				return false;
			ObjectInfo info = (ObjectInfo) obj;

			// The strings are compared with ==, which is ordinal and case-sensitive.
			return info._objectGuid == this._objectGuid && info._stProjectId == this._stProjectId && info._stName == this._stName;
		}

		public override int GetHashCode()
		{
			// A null string adds 0 to the XOR, which matches Equals treating two nulls as equal.
			return _objectGuid.GetHashCode() ^ (this._stProjectId == null ? 0 : this._stProjectId.GetHashCode()) ^ (this._stName == null ? 0 : this._stName.GetHashCode());
		}
		#endregion
	}
}
