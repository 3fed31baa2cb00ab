/*
 * Adapts a text-list object so alarm-group editing can look up, add, rename, remove and set texts
 * by ID. Reads use the cached _textList. Each edit first gets a modifiable copy through
 * TextListToModify, points _textList at it, changes it, and then commits with SetObject in a
 * finally block. An object-manager event swaps in a fresh read copy when a text list in the same
 * project changes and matches by GUID or by name. Find is a linear scan that every lookup shares.
 */
using System;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;

using PELTELOR.ElreVia.TextList;

using PELTELOR.ElreVia.AlarmConfigurationEditors.Common;


namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmGroup.Textlist
{
	internal sealed class DefaultTextListAdapter : ITextListAdapter
	{
		/// <summary>
		/// Replaced by the read copy from modification events and by the modifiable copy during
		/// edits.
		/// </summary>
		private ITextListObject _textList;
		/// <summary>
		/// Project, GUID and name are recorded at construction and used to match modification
		/// events.
		/// </summary>
		private int _iProjectHandle;
		private Guid _objectGuid;
		private string _stTextlistName;


		internal DefaultTextListAdapter(ITextListObject textList)
		{
			Debug.Assert(null != textList, "DefaultTextListAdapter needs a valid ITextListObject instance");

			_textList		= textList;
			_iProjectHandle	= ((IObject)_textList).MetaObject.ProjectHandle;
			_objectGuid		= ((IObject)_textList).MetaObject.ObjectGuid;
			_stTextlistName	= ((IObject)_textList).MetaObject.Name;
			
			SystemInstances.ObjectMgr.ObjectModified += new ObjectModifiedEventHandler(OnObjectMgr_ObjectModified);
		}


		private void OnObjectMgr_ObjectModified(object sender, ObjectModifiedEventArgs e)
		{
			IMetaObjectStub metaStub = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);
			// Only changes to text-list objects are considered.
			if (typeof(ITextListObject).IsAssignableFrom(metaStub.ObjectType))
			{
				IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(e.ProjectHandle, e.ObjectGuid);
				if (e.ProjectHandle == _iProjectHandle)
				{
					bool bRealoadTextList = false;

					if (!bRealoadTextList)
					{
						// A reload happens when the GUID matches or, if it does not, when the name
						// matches the recorded one.
						bRealoadTextList = _objectGuid.Equals(e.ObjectGuid);
					}

					if (!bRealoadTextList)
					{
						bRealoadTextList = _stTextlistName.Equals(metaObject.Name);
					}

					if (bRealoadTextList)
					{
						_textList = (ITextListObject)metaObject.Object;
					}
				}
			}
		}


		/// <summary>
		/// Returns the first row whose ID equals stID, with its index; otherwise a null row and -1.
		/// stID must not be null, since Equals is called on it.
		/// </summary>
		private bool Find(string stID, out ITextListRow textListRow, out int iIndex)
		{
			textListRow = null;
			iIndex = 0;
			
			int iCount = _textList.Count;
			bool bFound = false;

			while (!bFound && iIndex < iCount)
			{
				textListRow = _textList.GetTextListRowAt(iIndex);
				if (stID.Equals(textListRow.ID))
				{
					// textListRow and iIndex are correct
					bFound = true;
				}
				else
				{
					iIndex++;
				}
			}

			if (!bFound)
			{
				textListRow = null;
				iIndex = -1;
			}
			
			return bFound;
		}


		/// <summary>
		/// Inserts a new row at index 0 of the given modifiable list but does not commit; callers
		/// commit with SetObject.
		/// </summary>
		public void AddId(string stID, string stText, IMetaObject textListToModify)
		{
			Debug.Assert(null != textListToModify, "Need modifiable textlist to add an ID");
			_textList = (ITextListObject)textListToModify.Object;
			
			ITextListObject2 textList2 = _textList as ITextListObject2;			
			Debug.Assert(null != textList2, "DefaultTextListAdapter needs an instance of ITextListObject2");
				
			ITextListRow row = (ITextListRow)ComponentManager.Singleton.CreateInstance(Guids.TEXTLIST_ROW);
			row.ID = stID;
			row.Default = stText;

			textList2.InsertRow(row, 0);
		}


		/// <summary>
		/// Any failure to get a modifiable copy becomes a NonEditableTextListException.
		/// </summary>
		private IMetaObject TextListToModify
		{
			get
			{
				IMetaObject textListToModify = null;
				try
				{
					textListToModify = SystemInstances.ObjectMgr.GetObjectToModify(((IObject)_textList).MetaObject.ProjectHandle, ((IObject)_textList).MetaObject.ObjectGuid);
				}
				catch
				{
					throw new NonEditableTextListException();
				}

				return textListToModify;
			}
		}
		
		
		public string Name
		{
			get
			{
				return ((IObject)_textList).MetaObject.Name;
			}
		}


		/// <summary>
		/// Same as Name for an existing list.
		/// </summary>
		public string TechnicalName
		{
			get
			{
				return Name;
			}
		}


		public bool Available
		{
			get
			{
				return true;
			}
		}


		public bool ContainsId(string stID)
		{
			ITextListRow row;
			int iIndex;

			return Find(stID, out row, out iIndex);
		}


		/// <summary>
		/// Adds the ID with empty text only if it is missing; returns false for a duplicate. The
		/// commit runs even if insertion throws.
		/// </summary>
		public bool AddId(string stID)
		{
			bool bRetVal = false;
			if (!ContainsId(stID))
			{
				IMetaObject textListToModify = TextListToModify;
				if (null != textListToModify)
				{
					try
					{
						AddId(stID, string.Empty, textListToModify);

						bRetVal = true;
					}
					finally
					{
						SystemInstances.ObjectMgr.SetObject(textListToModify, true, null);
					}
				}
			}

			return bRetVal;
		}


		public bool RemoveId(string stID)
		{
			bool bRetVal = false;

			IMetaObject textListToModify = TextListToModify;
			if (null != textListToModify)
			{
				// _textList now points to the modifiable copy, so Find returns an index into the
				// list that RemoveRow changes.
				_textList = (ITextListObject)textListToModify.Object;
			
				try
				{
					ITextListRow row;
					int iIndex;

					if (Find(stID, out row, out iIndex))
					{
						_textList.RemoveRow(iIndex);

						bRetVal = true;
					}
				}
				finally
				{
					SystemInstances.ObjectMgr.SetObject(textListToModify, true, null);
				}
			}

			return bRetVal;
		}


		public bool RenameId(string stOldID, string stNewID)
		{
			bool bRetVal = false;
	
			IMetaObject textListToModify = TextListToModify;
			if (null != textListToModify)
			{
				_textList = (ITextListObject)textListToModify.Object;

				try
				{
					ITextListRow row;
					int iIndex;

					if (Find(stOldID, out row, out iIndex))
					{
						row.ID = stNewID;

						bRetVal = true;
					}
				}
				finally
				{
					SystemInstances.ObjectMgr.SetObject(textListToModify, true, null);
				}
			}

			return bRetVal;
		}


		/// <summary>
		/// Sets the text of an existing ID, or inserts the ID with its text and then finds it
		/// again; a single commit covers both paths.
		/// </summary>
		public void SetText(string stID, string stText)
		{
			IMetaObject textListToModify = TextListToModify;
			if (null != textListToModify)
			{
				_textList = (ITextListObject)textListToModify.Object;

				try
				{
					ITextListRow row;
					int iIndex;

					if (Find(stID, out row, out iIndex))
					{
						row.Default = stText;
					}
					else
					{
						AddId(stID, stText, textListToModify);

						if (Find(stID, out row, out iIndex))
						{
							row.Default = stText;
						}
					}
				}
				finally
				{
					SystemInstances.ObjectMgr.SetObject(textListToModify, true, null);
				}
			}
		}


		public ITextListRowAdapter GetText(string stID)
		{
			ITextListRow row;
			int iIndex;
			
			if (Find(stID, out row, out iIndex))
			{
				return new DefaultTextListRowAdapter(row);
			}
			
			// A missing ID yields a row adapter in the NotExisting state instead of null.
			return new NonExistingTextListRow(stID);
		}


		public ITextListObject TextListObject
		{
			get
			{
				return _textList;
			}
		}
	}
}
