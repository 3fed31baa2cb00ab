/*
 * Defines two value keys for breakpoint code: ObjectId pairs a project handle with an object GUID,
 * and PositionData adds a position inside that object. Both compare by value, so they can serve as
 * dictionary or set keys. Both get their display text from the object manager, and PositionData
 * caches its text after the first call.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;

namespace PELTELOR.ElreVia.Breakpoints
{
	//-----------------------------------------------------------------------------
	internal class ObjectId
	{
		int m_nProjectHandle;
		Guid m_objectGuid;

		public ObjectId(int nProjectHandle, Guid objectGuid)
		{
			m_nProjectHandle = nProjectHandle;
			m_objectGuid = objectGuid;
		}

		public int ProjectHandle{
			get{
				return m_nProjectHandle;
			}
		}

		public Guid ObjectGuid{
			get{
				return m_objectGuid;
			}
		}

		/// <summary>
		/// Two ids are equal only when both the project handle and the GUID match, so the same GUID
		/// in another project counts as a different object.
		/// </summary>
		public override bool Equals(object obj)
		{
			return ((obj != null) && (obj is ObjectId) &&
				(((ObjectId)obj).ProjectHandle == m_nProjectHandle) &&
				(((ObjectId)obj).ObjectGuid == m_objectGuid));
		}

		public override int GetHashCode()
		{
			// XOR of both parts gives equal ids equal hashes, as Equals requires.
			return (m_objectGuid.GetHashCode() ^ m_nProjectHandle.GetHashCode());
		}

		public override string ToString() {
			return SystemInstances.ObjectMgr.GetFullName(m_nProjectHandle, m_objectGuid);
		}
	}

	//-----------------------------------------------------------------------------
	internal class PositionData
	{
		ObjectId m_oid;
		long m_nPosition;
		string m_stPosition;

		public PositionData(ObjectId oid, long nPosition)
		{
			if (oid == null)
				throw new ArgumentNullException("oid");

			m_oid = oid;
			m_nPosition = nPosition;
		}

		public ObjectId ObjectId{
			get{
				return m_oid;
			}
		}
		public long Position{
			get{
				return m_nPosition;
			}
		}

		public override bool Equals(object obj)
		{
			return ((obj != null) && (obj is PositionData) && 
						((PositionData)obj).ObjectId.Equals(m_oid) && 
						(((PositionData)obj).Position == m_nPosition));
		}

		public override int GetHashCode()
		{
			return (m_oid.GetHashCode() ^ m_nPosition.GetHashCode());
		}

		/// <summary>
		/// Builds the text once and caches it in m_stPosition. The text is RETURN when the position
		/// equals the object's implicit return position, and the object's own position text
		/// otherwise. An exception during lookup yields ???, which is cached too, so later calls do
		/// not retry.
		/// </summary>
		public override string ToString() {
			if(m_stPosition == null){
				try{
					long nPositionReturn;
					int nLength;
					if (Common.BPManager.GetImplicitReturnPosition(m_oid.ProjectHandle, m_oid.ObjectGuid, out nPositionReturn, out nLength) &&
						(m_nPosition == nPositionReturn))
						m_stPosition = "RETURN";
					else{
						IMetaObject obj = SystemInstances.ObjectMgr.GetObjectToRead(m_oid.ProjectHandle, m_oid.ObjectGuid);
						System.Diagnostics.Debug.Assert(obj != null);
						m_stPosition = obj.Object.GetPositionText(m_nPosition);
					}
				}
				catch{
					m_stPosition = "???";
				}
			}
			return m_stPosition;
		}
	}

	//-----------------------------------------------------------------------------
}
