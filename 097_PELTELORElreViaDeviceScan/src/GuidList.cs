/*
 * Pairs an object GUID with an adapter, both fixed at construction and exposed read-only.
 */
using System;
using PELTELOR.ElreVia.DeviceObject;

namespace PELTELOR.ElreVia.DeviceScan
{
	internal class GuidList
	{
		public GuidList(Guid objectGuid, IAdapter adapter)
		{
			this._objectGuid = objectGuid;
			this._adapter = adapter;
		}

		public Guid ObjectGuid
		{
			get 
			{
				return _objectGuid;
			}
		}
		private Guid _objectGuid;

		public IAdapter Adapter
		{
			get
			{
				return _adapter;
			}
		}
		private IAdapter _adapter;
	}
}
