using System;
using System.Collections;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.TextList
{
	/// <summary>
	/// Holds all TextLists that are not in an ApplicationPool or ApplicationObject.
	/// </summary>
	[TypeGuid("{63784CBB-9BA0-45e6-9D69-BABF3F040511}")]
    [StorageVersion("3.3.0.0")]
	public class GlobalTextListObject : TextListObject, IGlobalTextListObject, IDisposable
	{
		/// <summary> Marks wether resources are disposed or not. Destructor calls Dispose automatically. </summary>
		private bool _bDisposed = false;

		/// <summary>
		/// Constructor.
		/// </summary>
		public GlobalTextListObject() : base()
		{
			//remove all dummy lines from base class
			base._textList.Clear();
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~GlobalTextListObject()
		{
			// Passes false, so the finalizer only marks the object disposed and never touches the
			// ObjectRemoving handler.
			Dispose(false);
		}

		#region public services

		/// <summary>
		/// Sets the Used-Flag for all TextListObjects to the given value.
		/// </summary>
		/// <param name="bUsed">Value to set.</param>
		public void SetAllUsedFlags(bool bUsed)
		{
			//set all entries to the given value
			for (int i = 0; i < this.Count; i++)
			{
				// The cast assumes every row in this list is a TextListRow.
				TextListRow row = (TextListRow)this.GetTextListRowAt(i);
				row.Used = bUsed;
			}
		}

		/// <summary>
		/// Removes all textLists that have not been identified as used.
		/// </summary>
		public void RemoveAllUnusedItems()
		{
			// Count is read again on each pass because RemoveRow shrinks the list. The decrement
			// below keeps the row that shifts into slot i from being skipped.
			for (int i = 0; i < _textList.Count; i++)
			{
				if (((TextListRow)this.GetTextListRowAt(i)).Used == false)
				{
					this.RemoveRow(i);
					i--; //reverse the index because of the remove
				}
			}
		}

		/// <summary>
		/// Adds the given text to the global TextList. If the text is already in the TextList, 
		/// a reference is returned. Else a new TextListRow with an unique id is created and added. 
		/// </summary>
		/// <param name="stText">text to add/find.</param>
		/// <returns>reference to the given text.</returns>
		public string AddText(string stText)
		{
			string stID = String.Empty;
			int nPosition = -1;  //position where row will be inserted

			TextListRow row;

			// An existing text only gets its Used flag set and its ID returned, so adding the same
			// text twice gives one row and one ID.
			if (this.ContainsText(stText, 1, out nPosition) == false) //new text to add
			{
				stID = this.GetUniqueIDString();
				row = new TextListRow();
				row.ID = stID;
				row.Default = stText;

				//resize languages array
				ArrayList languages = row.LanguageTexts;
				// One empty translation per known language keeps the new row's LanguageTexts as
				// long as the language list.
				for (int i = 0; i < _languages.Count; i++)
				    languages.Add(String.Empty);

				// Insert entry alphabetically
				// NOTE: nPosition is not used here.
				bool bInserted = false;
				// Rows stay sorted by Default, ignoring case. The new row goes before the first
				// row that compares greater, so a row that compares equal stays ahead of it.
				// Example: with "apple" and "Cherry" present, "banana" is inserted at index 1.
				for (int i = 0; i < _textList.Count; i++)
				{
					TextListRow rowExisting = (TextListRow)_textList[i];
					if (String.Compare(stText, rowExisting.Default, StringComparison.OrdinalIgnoreCase) < 0)	// Insert before
					{
						_textList.Insert(i, row);
						bInserted = true;
						break;
					}
				}

				// This also covers an empty list: the loop never runs and the row becomes the only
				// entry.
				if (!bInserted)
                    _textList.Add(row); // Append to end

				// Marked as used so that a following RemoveAllUnusedItems keeps it.
				row.Used = true;
			}
			else
			{
				row = (TextListRow)GetTextListRowAt(nPosition);
				row.Used = true;
				stID = row.ID;
			}

			return stID;
		}

		#endregion
		#region ObjectNode Requirements

		#region IObjectNode Members

		/// <summary>
		/// Defines if this TextList is renameable. Always false for GlobalTextLists.
		/// </summary>
		public bool CanRename
		{
			get { return false; }
		}

		/// <summary>
		/// Defines if this TextList accepts a given TopLevelObject.
		/// </summary>
		/// <param name="nProjectHandle">ProjectHandle</param>
		/// <returns>true</returns>
		public bool AcceptsTopLevel(int nProjectHandle)
		{
			return true;
		}

		/// <summary>
		/// defines whether this object accepts a given childObject.
		/// </summary>
		/// <param name="childObjectType">ObjectType of the childObject</param>
		/// <returns>
		///		<c>true</c> if the GlobalTextList accepts the child, else <c>false</c>.
		/// </returns>
		public bool AcceptsChildObject(Type childObjectType)
		{
			return false;
		}

		/// <summary>
		/// Returns the defined GUID for the TextList-Factory namespace.
		/// </summary>
		public Guid Namespace
		{
			get { return NamespaceGuid; }
		}

		/// <summary>
		/// Always false.
		/// </summary>
		/// <param name="stName">ignored</param>
		/// <returns><c>false</c></returns>
		public bool CheckName(string stName)
		{
			return false;
		}

		/// <summary>
		/// Returns an <see cref="IUniqueIdGenerator"/> instance. Not supported for this object, 
		/// returns always null.
		/// </summary>
		public IUniqueIdGenerator UniqueIdGenerator
		{
			get { return null; }
		}

		#endregion

		/// <summary>
		/// Intercepts any removing that would removed the current GlobalTextList.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnObjectRemoving(object sender, ObjectCancelEventArgs e)
		{
			if (e == null)
				throw new ArgumentNullException("e");
			// Only the removal of this very object, matched by project handle and object GUID, is
			// cancelled; other removals go ahead. With no _metaObject nothing is cancelled.
			if (_metaObject != null && e.ProjectHandle == _metaObject.ProjectHandle && e.ObjectGuid == _metaObject.ObjectGuid)
				e.Cancel(new CannotRemoveGlobalTextListObjectException());
		}

		#endregion

		#region Instance Counting for all GloblTextLists

		// This TextList has no predefined TextListRows so it will be filled automatically by further use.

		/// <summary>
		/// Returns the number of GlobalTextListObjects in the primary project.
		/// </summary>
		/// <param name="bAll">False to count only GlobalTextLists in the pool, true to count all of them.</param>
		/// <returns>The count of GlobalTextListObjects in the primary project.</returns>
        private static int GetGlobalTextListCount(bool bAll)
        {
            // Get the primary project.
            if (SystemInstances.Engine.Projects.PrimaryProject == null)
                return 0;

            int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            return GetGlobalTextListCount(nProjectHandle, bAll);
        }

        /// <summary>
        /// Gets the count of GlobalTextListObjects in the specified project (identified by its handle).
        /// </summary>
        /// <param name="nProjectHandle">The handle of a project.</param>
        /// <param name="bAll">False to count only GlobalTextLists in the pool, true to count all of them.</param>
        /// <returns>The count of GlobalTextListObjects in the specified project.</returns>
        private static int GetGlobalTextListCount(int nProjectHandle, bool bAll)
        {
            Guid[] guids = SystemInstances.ObjectMgr.GetAllObjects(nProjectHandle);
            int nCount = 0;
            // A null result from GetAllObjects counts as zero.
            if (guids != null)
            {
                foreach (Guid guid in guids)
                {
                    IMetaObjectStub mo = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid);
                    // Without bAll, objects that have a parent are skipped, so only lists at the
                    // top level of the project are counted.
                    if (!bAll)
                    {
                        if (mo.ParentObjectGuid != Guid.Empty)
                        {
                            continue;
                        }
                    }
                    // The test goes by interface name, so any type implementing
                    // IGlobalTextListObject is counted, not only this class.
                    if (ReflectionHelper.CheckImplementsInterface(mo.ObjectType, typeof (IGlobalTextListObject).FullName))
                    {
                        nCount++;
                    }
                }
            }
            return nCount;
        }

        #endregion


        #region IDisposable Members

        /// <summary>
        /// Releases all resources used by the <see cref="GlobalTextListObject"/> object.
        /// </summary>
        /// <remarks>
        /// Call Dispose explicitly when you are finished using the <see cref="GlobalTextListObject"/>.
        /// </remarks>
        public void Dispose()
        {
            Dispose(true);
        }

		/// <summary>
		/// Releases the unmanaged resources and optionally releases the managed resources.
		/// </summary>
		/// <param name="bDisposing">True to release both managed and unmanaged resources; 
		/// false to release only unmanaged resources.</param>
		private void Dispose(bool bDisposing)
		{
			// The flag makes repeated calls do nothing.
			if (!_bDisposed)
			{
				// Only an explicit Dispose unsubscribes from ObjectRemoving. An exception from the
				// unsubscription is swallowed, so the flag below is still set.
				if (bDisposing)
				{
                    // Dispose managed resources
                    try
                    {
                        // Unsubscribe to prevent memory leak: ObjectMgr.ObjectRemoving
                        SystemInstances.ObjectMgr.ObjectRemoving -= new ObjectCancelEventHandler(OnObjectRemoving);
                    }
                    catch
                    { }
				}
                _bDisposed = true;
			}
		}

		#endregion
	}
}
