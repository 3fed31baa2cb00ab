/*
 * Holds a gateway's persisted settings (a name, a driver GUID and driver parameters) plus a set of
 * resource object IDs. Attributes on each stored member give its serialization key, duplication
 * method and storage version. The resource IDs exist only as keys of an internal dictionary whose
 * values are placeholders, and ResourceObjects converts that key set to and from a long array so
 * it can be serialized.
 */
namespace PELTELOR.ElreVia.OnlineManager
{
	using System;

	using PELTELOR.ElreVia;
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Core.Objects;
	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.Core.Online;
	
	
	public class GatewayNode : GenericObject2
	{
		[DefaultSerialization("GatewayName")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageVersion("3.3.0.0")]
		private string				_stName;

		[DefaultSerialization("DriverGuid")]
		[DefaultDuplication(DuplicationMethod.Value)]
		[StorageVersion("3.3.0.0")]
		private Guid				_guidDriver;

		[DefaultDuplication(DuplicationMethod.Value)]
		[DefaultSerialization("DriverParams")]
		[StorageVersion("3.3.0.0")]
		private IGatewayParams		_paramsDriver;

		public string Name
		{
			get { return _stName; }
			set { _stName = value; }
		}

		public Guid DriverGuid
		{
			get { return _guidDriver; }
			set { _guidDriver = value; }
		}

		public IGatewayParams DriverParams
		{
			get { return _paramsDriver; }
			set { _paramsDriver = value; }
		}

		public void AddResourceObject(long lObjectId)
		{
			// Each ID becomes a key with a fresh placeholder value; the contains check and
			// ResourceObjects read only the keys.
			_ldictResourceObjects.Add(lObjectId, new object());
		}

		public void RemoveResourceObject(long lObjectId)
		{
			_ldictResourceObjects.Remove(lObjectId);
		}

		public bool ContainsResourceObject(long lObjectId)
		{
			return _ldictResourceObjects.ContainsKey(lObjectId);
		}

		[DefaultSerialization("ResourceObjects")]
		[DefaultDuplication(DuplicationMethod.Reference)]
		[StorageVersion("3.3.0.0")]
		public long[] ResourceObjects
		{
			get
			{
				int nIdx = 0;
				long[] larrResourceObjects = new long[_ldictResourceObjects.Count];
				foreach (long lObjectId in _ldictResourceObjects.Keys)
				{
					larrResourceObjects[nIdx] = lObjectId;
					nIdx++;
				}
				return larrResourceObjects;
			}
			set
			{
				// One shared placeholder serves every added key. The setter adds to the current
				// set and does not clear it first.
				object objValue = new object();
				foreach (long lObjectId in value)
					_ldictResourceObjects.Add(lObjectId, objValue);
			}
		}

		private LDictionary<object, object> _ldictResourceObjects = new LDictionary<object, object>();
	}
}
