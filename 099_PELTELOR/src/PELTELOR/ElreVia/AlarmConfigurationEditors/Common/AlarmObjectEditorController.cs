/*
 * Base controller for alarm object editors. It caches one meta object per project handle and
 * object guid, and switches between a read copy and a modifiable copy through the object manager.
 * Save writes a modified copy back, and undo and redo run through an undo manager that
 * ExecuteUndoableAction feeds. SetObject must run first to set the handle, the guid and the owning
 * application's guid. Reload then calls the subclass's LoadObjectForEditing. Login and logout of
 * that application disable or enable the view through the model listener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Messages;
using PELTELOR.ElreVia.ApplicationObject;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Online;
using PELTELOR.ElreVia.AlarmConfigurationObjects;


namespace PELTELOR.ElreVia.AlarmConfigurationEditors.Common
{

	// ==========================================================================================

	internal abstract class AlarmObjectEditorController : PELTELOR.ElreVia.Core.Objects.IEditor, IAlarmObjectEditorViewListener
	{

		// ==========================================================================================

		#region Member definition

		protected IMetaObject _metaObject = null;
		/// <summary>
		/// Together with _objectGuid this identifies the edited object; both are used by Equals,
		/// GetHashCode and every object manager call.
		/// </summary>
		protected int _nProjectHandle;
		protected Guid _objectGuid;
		/// <summary>
		/// While true, Reload returns at once, so no reload runs in the middle of writing the
		/// object back.
		/// </summary>
		protected bool _bDuringSave = false;
		/// <summary>
		/// True only while Reload runs; it is protected, so derived classes can read it.
		/// </summary>
		protected bool _bDuringReload = false;
		/// <summary>
		/// Set by SetObject from the owning application object; it is left unchanged if no such
		/// owner is found.
		/// </summary>
		protected Guid _applObjectGuid;
		protected IUndoManager _undoMgr = null;

		private IAlarmObjectEditorModelListener _alarmObjectEditorModelListener;
		/// <summary>
		/// Guards unsubscription so the finalizer and PresentationLayerDisposed do not both remove
		/// the handlers.
		/// </summary>
		private bool _bEventHandlerRegistered = false;

		#endregion

		// ==========================================================================================

		#region Constructor

		internal AlarmObjectEditorController(IAlarmObjectEditorModelListener alarmObjectEditorModelListener)
		{
			// Each controller gets its own undo manager instance from the component manager.
			_undoMgr = (IUndoManager)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(PELTELOR.ElreVia.AlarmConfigurationEditors.Common.Guids.UNDO_MANAGER);
		
			_alarmObjectEditorModelListener = alarmObjectEditorModelListener;
			// These handlers receive events for every application; each handler filters by
			// _applObjectGuid.
			PELTELOR.ElreVia.Core.SystemInstances.OnlineMgr.AfterApplicationLogin += new AfterApplicationLoginEventHandler(OnlineMgr_AfterApplicationLogin);
			PELTELOR.ElreVia.Core.SystemInstances.OnlineMgr.AfterApplicationLogout += new AfterApplicationLogoutEventHandler(OnlineMgr_AfterApplicationLogout);
			_bEventHandlerRegistered = true;
		}

		~AlarmObjectEditorController()
		{
			UnregisterEventHandler();
		}


		private void UnregisterEventHandler()
		{
			if (_bEventHandlerRegistered)
			{
				// A new delegate with the same target and method compares equal to the one added
				// in the constructor, so this removes that subscription.
				PELTELOR.ElreVia.Core.SystemInstances.OnlineMgr.AfterApplicationLogin -= new AfterApplicationLoginEventHandler(OnlineMgr_AfterApplicationLogin);
				PELTELOR.ElreVia.Core.SystemInstances.OnlineMgr.AfterApplicationLogout -= new AfterApplicationLogoutEventHandler(OnlineMgr_AfterApplicationLogout);
				_bEventHandlerRegistered = false;
			}
		}
		#endregion

		// ==========================================================================================

		#region Online

		private void OnlineMgr_AfterApplicationLogin(object sender, OnlineEventArgs e)
		{
			// Only the owning application matters: login disables editing and logout enables it
			// again.
			if (_applObjectGuid.Equals(e.GuidObject))
				_alarmObjectEditorModelListener.SetEnabled(false);
		}

		private void OnlineMgr_AfterApplicationLogout(object sender, OnlineEventArgs e)
		{
			if (_applObjectGuid.Equals(e.GuidObject))
				_alarmObjectEditorModelListener.SetEnabled(true);
		}
		#endregion

		// ==========================================================================================

		#region Overridden methods

		public override bool Equals(object obj)
		{
			AlarmObjectEditorController other = obj as AlarmObjectEditorController;
			bool bResult = false;
			if (other != null)
			{
				// Identity is the project handle plus the object guid, so two controllers for the
				// same object are equal whatever they have loaded.
				bResult = (_nProjectHandle == other._nProjectHandle && _objectGuid == other._objectGuid);
			}

			return bResult;
		}

		public override int GetHashCode()
		{
			// The XOR of both hashes stays consistent with Equals, which compares the same two
			// fields.
			return _nProjectHandle.GetHashCode() ^ _objectGuid.GetHashCode();
		}

		#endregion

		// ==========================================================================================
		#region IEditor Members

		public string Description
		{
			get
			{
				return PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetFullName(_nProjectHandle, _objectGuid);
			}
		}

		public string Caption
		{
			get
			{
				// Uses the stub's name, so the full object is not loaded just for the caption.
				return PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetMetaObjectStub(_nProjectHandle, _objectGuid).Name;
			}
		}

		/// <summary>
		/// Only undo and redo are supported; any other command reports false.
		/// </summary>
		public virtual bool CanExecuteStandardCommand(Guid commandGuid)
		{
			if (Guids.EDIT_UNDO == commandGuid)
			{
				return _undoMgr.CanUndo;
			}
			else if (Guids.EDIT_REDO == commandGuid)
			{
				return _undoMgr.CanRedo;
			}

			return false;
		}

		public virtual void ExecuteStandardCommand(Guid commandGuid)
		{
			if (Guids.EDIT_UNDO == commandGuid)
			{
				// Fetches the modifiable copy before undo changes it; if fetching fails (null),
				// nothing is undone.
				if (GetObjectToModify() != null)
					_undoMgr.Undo();
			}
			else if (Guids.EDIT_REDO == commandGuid)
			{
				if (GetObjectToModify() != null)
					_undoMgr.Redo();
			}
		}

		public virtual void PresentationLayerDisposed()
		{
			UnregisterEventHandler();
		}
		#endregion

		// ==========================================================================================

		#region IAlarmObjectEditorViewListener Members

		public int ProjectHandle
		{
			get
			{
				return _nProjectHandle;
			}
		}

		public Guid ObjectGuid
		{
			get
			{
				return _objectGuid;
			}
		}

		/// <summary>
		/// Clearing the cache makes the next GetObjectToRead or GetObjectToModify fetch the newly
		/// selected object.
		/// </summary>
		public virtual void SetObject(int nProjectHandle, Guid objectGuid)
		{
			_metaObject = null;
			_nProjectHandle = nProjectHandle;
			_objectGuid = objectGuid;

			IMetaObjectStub applMetaObjectStub = Utils.ObjectManagerUtilities.FindOwningObject(nProjectHandle, objectGuid, typeof(IApplicationObject));
			if (null != applMetaObjectStub)
			{
				_applObjectGuid = applMetaObjectStub.ObjectGuid;
			}
		}

		public void Reload()
		{
			if (_bDuringSave)
				return;

			try
			{
				_bDuringReload = true;

				// On the first Reload nothing is cached, so a read copy is fetched and cached
				// here. On a later Reload the cached copy is dropped, and LoadObjectForEditing
				// must fetch it again. The assert expects that copy not to be a modifiable one,
				// whose unsaved edits would be lost.
				if (_metaObject != null)
				{
					System.Diagnostics.Debug.Assert(!_metaObject.IsToModify);
					_metaObject = null;
				}
				else
				{
					GetObjectToRead();
				}

				LoadObjectForEditing();
			}
			finally
			{
				_bDuringReload = false;
			}
		}

		public void Save(bool bCommit)
		{
			try
			{
				_bDuringSave = true;

				// Only a modifiable copy is written back; a read copy is ignored. The cache is
				// then cleared, so the next access fetches the stored state.
				if (_metaObject != null && _metaObject.IsToModify)
				{
					PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.SetObject(_metaObject, bCommit, this);
					_metaObject = null;
				}
			}
			finally
			{
				_bDuringSave = false;
			}
		}

		/// <summary>
		/// Lazy: it returns whatever is cached, which may already be the modifiable copy.
		/// </summary>
		public IMetaObject GetObjectToRead()
		{
			if (_metaObject == null)
				_metaObject = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetObjectToRead(_nProjectHandle, _objectGuid);

			return _metaObject;
		}

		/// <summary>
		/// Any exception from the object manager becomes null, so callers must check for null
		/// before changing the object.
		/// </summary>
		public IMetaObject GetObjectToModify()
		{
			try
			{
				if (_metaObject != null && _metaObject.IsToModify)
					return _metaObject;

				_metaObject = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetObjectToModify(_nProjectHandle, _objectGuid);
				return _metaObject;
			}
			catch
			{
				return null;
			}
		}

		public void ExecuteUndoableAction(IUndoableAction undoableAction)
		{
			if (undoableAction != null)
			{
				try
				{
					// The compound action is closed in finally, even if Redo throws and AddAction
					// is skipped.
					_undoMgr.BeginCompoundAction(string.Empty);

					// execute undoable action and add it to undo stack afterwards
					undoableAction.Redo();
					_undoMgr.AddAction(undoableAction);
				}
				finally
				{
					_undoMgr.EndCompoundAction();
				}
			}
		}

		#endregion

		// ==========================================================================================

		#region Utils


		#region Error messages

		protected void AddErrorMessage(string stErrMsg, PELTELOR.ElreVia.AlarmConfigurationObjects.EditorPosition position)
		{
			// Attaches this editor's project handle and object guid, so the message refers to the
			// edited object.
			AlarmManagementMessageCategory.AddErrorMessage(stErrMsg, _nProjectHandle, _objectGuid, position);
		}
		#endregion


		#region Clipboard

		protected void CopyToClipboard(IClipboardData clipboardData)
		{
			// Serializes the data with Unicode encoding into memory and puts the bytes on the
			// clipboard under clipboardData.Format. Passing true keeps the data there after the
			// application exits. If no writer can be created, nothing is copied.
			IArchiveWriter aw = (IArchiveWriter)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(Guids.BINARY_ARCHIVE_WRITER);
			if (aw != null)
			{
				MemoryStream wStream = new MemoryStream();
				aw.Initialize(wStream, Encoding.Unicode);
				aw.Save(clipboardData);
				wStream.Close();
				// MemoryStream.ToArray still works after Close.
				byte[] ReferenceArray = wStream.ToArray();
				DataObject dataObject = new DataObject(clipboardData.Format, ReferenceArray);
				Clipboard.SetDataObject(dataObject, true);
			}
		}

		protected bool IsClipboardDataOfFormat(string stFormat)
		{
			IDataObject damit = Clipboard.GetDataObject();
			// True only when the format holds a byte array, which is what CopyToClipboard stores.
			return (damit != null && !((damit).GetData(stFormat) as byte[] == null));
		}


		/// <summary>
		/// Returns null if the clipboard is empty, the format is missing or not a byte array, no
		/// reader can be created, or the loaded object is not IClipboardData.
		/// </summary>
		protected IClipboardData GetFromClipboard(string stFormat)
		{
			IClipboardData resultObj = null;

			IDataObject wData = Clipboard.GetDataObject();
			byte[] ReferenceArray = null;
			if (wData != null)
			{
				ReferenceArray = wData.GetData(stFormat) as byte[];
			}

			if (ReferenceArray != null)
			{
				MemoryStream rStream = new MemoryStream(ReferenceArray);
				IArchiveReader ar = (IArchiveReader)PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.CreateInstance(Guids.BINARY_ARCHIVE_READER);
				if (ar != null)
				{
					ar.Initialize(rStream);
					resultObj = (ar.Load() as IClipboardData);
				}
			}

			return resultObj;
		}
		#endregion

		/// <summary>
		/// Removes all objects which are placed below another application than my application
		/// </summary>
		/// <param name="allObjects"></param>
		/// <returns></returns>
		protected List<IObject> FilterMyApplicationOrPoolObjects(List<IObject> allObjects)
		{
			List<IObject> lstResult = new List<IObject>();
			bool bBottomUp;
			bool bTopDown;
			foreach (IObject modelObj in allObjects)
			{
				bBottomUp = false;
				bTopDown = false;
				IMetaObjectStub owningObj = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetMetaObjectStub(modelObj.MetaObject.ProjectHandle, modelObj.MetaObject.ObjectGuid);
				// Walks from the object's own stub up through its parents and stops at the stub
				// whose parent guid is empty; that top stub is not itself checked.
				while (!Guid.Empty.Equals(owningObj.ParentObjectGuid))
				{
					if (typeof(IApplicationObject).IsAssignableFrom(owningObj.ObjectType))
					{
						if (_applObjectGuid.Equals(owningObj.ObjectGuid))
						{
							bBottomUp = true;
						}
						else
						{
							bTopDown = true;
						}
					}
					owningObj = PELTELOR.ElreVia.Core.SystemInstances.ObjectMgr.GetMetaObjectStub(owningObj.ProjectHandle, owningObj.ParentObjectGuid);
				}

				bool bAddObject = false;
				// For example, an object under another application B is dropped (bTopDown). The
				// same holds for an object under both A and B, where A is this editor's
				// application. An object under A alone, or under no application, is kept.
				if (!bBottomUp && !bTopDown)
				{
					// not placed below any Application => keep it !!
					bAddObject = true;
				}
				else if (bBottomUp && !bTopDown)
				{
					// placed ONLY below my Application => keep it !!
					bAddObject = true;
				}

				if (bAddObject)
				{
					lstResult.Add(modelObj);
				}
			}
			return lstResult;
		}
		
		#endregion

		// ==========================================================================================
		protected abstract void LoadObjectForEditing();
		// ==========================================================================================

	} // AlarmObjectEditorController
}
