/*
 * Renames one object as an undoable action; the old name is read from the object's stub when the
 * action is constructed, so the action must be created before the rename is applied. Undo and Redo
 * set the old or new name through the manager and both return the object's Guid.
 */
using System;
using System.Diagnostics;
using System.Text;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.ObjectManager;

namespace PELTELOR.ElreVia.ObjectManager
{
	internal class RenameObjectAction : IUndoableAction
	{
		ObjectManager _objectMgr;
		int _nProjectHandle;
		Guid _objectGuid;
		string _stOldName;
		string _stNewName;

		public RenameObjectAction(ObjectManager objectMgr, int nProjectHandle, Guid objectGuid, string stNewName)
		{
			if (objectMgr == null)
				throw new ArgumentNullException("objectMgr");
			_objectMgr = objectMgr;
			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;
			_stNewName = stNewName;
			IMetaObjectStub stub = _objectMgr.GetMetaObjectStub(_nProjectHandle, _objectGuid);
			Debug.Assert(stub != null);
			_stOldName = stub.Name;
		}

		public object Undo()
		{
			_objectMgr.DoRenameObject(_nProjectHandle, _objectGuid, _stOldName);
			return _objectGuid;
		}

		public object Redo()
		{
			_objectMgr.DoRenameObject(_nProjectHandle, _objectGuid, _stNewName);
			return _objectGuid;
		}

		public string Description
		{
			get
			{
				// The old name and the new name fill the format string, in that order.
				return string.Format(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), @"RenameObjectAction"), _stOldName, _stNewName);
			}
		}

		public bool Merge(IUndoableAction action)
		{
			return false;
		}
	}
}
