/*
 * Records, for one object GUID, a folder object GUID for each structured-view GUID. The map is
 * created on the first set, and a view with no entry yields Guid.Empty.
 */
using System;
using System.Collections.Generic;

namespace PELTELOR.ElreVia.ObjectManager
{
	public class ParentInfo
	{
		internal ParentInfo(Guid objectGuid)
		{
			_objectGuid = objectGuid;
		}

		internal Guid ObjectGuid
		{
			get{return _objectGuid;}
		}

		internal void SetFolderObjectGuid(Guid structuredViewGuid, Guid folderObjectGuid)
		{
			if (_folderObjectGuids == null)
			{
				_folderObjectGuids = new Dictionary<Guid, Guid>();
			}

			// Setting the same view again replaces its earlier folder.
			_folderObjectGuids[structuredViewGuid] = folderObjectGuid;
		}

		internal Guid GetFolderObjectGuid(Guid structuredViewGuid)
		{
			Guid folderObjectGuid = Guid.Empty;
			if (_folderObjectGuids != null)
			{
				_folderObjectGuids.TryGetValue(structuredViewGuid, out folderObjectGuid);
			}
			return folderObjectGuid;
		}

		private Guid _objectGuid;
		private Dictionary<Guid, Guid> _folderObjectGuids;
	}
}
