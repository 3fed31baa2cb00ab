/*
 * Stores gateway driver parameters as a map from numeric id to value. Values are read and written
 * through a long-keyed indexer, listed through Ids, and compared by Equals as matching id sets
 * with equal values. Keys are boxed objects, so AfterDeserialize rewrites uint keys as long to
 * keep them reachable by the indexer.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.DeviceObject;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.OnlineManager
{
	#region GatewayParams
	[TypeGuid("{4FA544BC-3BAC-4b42-8909-F7ECAD0BF1CE}")]
	[StorageVersion("3.3.0.0")]
	public class GatewayParams : GenericObject2, IGatewayParams
	{
		#region IGatewayParams Members

		public object this[long lParamId]
		{
			get
			{
				object paramValue = null;
				_params.TryGetValue(lParamId, out paramValue);

				return paramValue;
			}
			set
			{
				// Removing an existing entry first turns the Add below into a replace for that id.
				if (_params.ContainsKey(lParamId))
					_params.Remove(lParamId);
				_params.Add(lParamId, value);
			}
		}

		public long[] Ids
		{
			get
			{
				int i = 0;
				long[] ids = new long[_params.Count];
				// Each key is unboxed to long here, so a key of any other boxed type would throw
				// at this cast.
				foreach (long lId in _params.Keys)
				{
					ids[i] = lId;
					++i;
				}

				return ids;
			}
		}

		public bool Equals(IGatewayParams value)
		{
			long[] ids1 = value.Ids;
			long[] ids = Ids;

			if (ids1.Length != ids.Length)
				return false;

			// Both id lists are sorted so they can be compared position by position; for example,
			// {3,1} and {1,3} both become {1,3}.
			Array.Sort(ids1);
			Array.Sort(ids);

			for (int i = 0; i < ids.Length; ++i)
			{
				if (ids[i] != ids1[i])
					return false;

				object objval1 = this[ids[i]];
				object objval2 = value[ids[i]];

				if (objval1 == null)
				{
					if (objval2 != null)
						return false;
				}
				else if (!objval1.Equals(objval2))
					return false;
			}

			return true;
		}
		#endregion IGatewayParams Members

		#region StorageObject
		[StorageVersion("3.3.0.0")]
		[StorageSaveAsNonGenericCollection("3.3.0.0-3.5.0.255")]
		[DefaultSerialization("Params")]
		[DefaultDuplication(DuplicationMethod.ReferenceShared)]
		private LDictionary<object, object> _params = new LDictionary<object, object>();

		
		#endregion StorageObject

		#region GenericObject2
		public override void AfterDeserialize()
		{
			object[] keys = new object[_params.Count];
			_params.Keys.CopyTo(keys, 0);
			// Keys are copied first because the loop removes and re-adds entries. A uint key 7
			// becomes long 7, since a boxed uint 7 never equals the boxed long 7 that the indexer
			// looks up.
			foreach (object key in keys)
			{
				if (key is uint)
				{
					object val = null;
					_params.TryGetValue(key, out val);
					_params.Remove(key);
					long l = (uint)key;
					_params [l] = val;
				}
			}
		}
		#endregion GenericObject2
	}
	#endregion
}
