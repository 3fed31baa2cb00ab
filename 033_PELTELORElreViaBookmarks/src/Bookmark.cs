/*
 * Defines a bookmark as a project handle, object GUID and position exposed through read-only
 * properties. Bookmarks compare by value, so a newly built Bookmark can be used to look up a
 * stored one in a hash table. A comparer orders the bookmarks of one editor view by asking that
 * view to compare their positions.
 */
using System;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.Bookmarks
{
	[StorageVersion("3.3.0.0")]
	[TypeGuid("{33CB25FB-56B4-47e7-AB3A-D5BEA6AC30BB}")]
	public class Bookmark : GenericObject2, IBookmark
	{
		/// <summary>
		/// Unlike the GUID and position, this field has no DefaultSerialization attribute. When
		/// bookmarks are restored after a project switch, the manager supplies the new project's
		/// handle.
		/// </summary>
		[DefaultDuplication(DuplicationMethod.NoDuplication)]
		private int m_nProjectHandle;

		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.NoDuplication)]
		[DefaultSerialization("ObjectGuid")]
		private Guid m_objectGuid;

		[StorageVersion("3.3.0.0")]
		[DefaultDuplication(DuplicationMethod.NoDuplication)]
		[DefaultSerialization("Position")]
		private long m_nPosition;

		public Bookmark() : base()
		{
		}

		public Bookmark(int nProjectHandle, Guid objectGuid, long nPosition) : this()
		{
			m_nProjectHandle = nProjectHandle;
			m_objectGuid = objectGuid;
			m_nPosition = nPosition;
		}		

		public int ProjectHandle { get { return m_nProjectHandle; } }
		public Guid ObjectGuid { get { return m_objectGuid; } }
		public long Position { get { return m_nPosition; } }

		/// <summary>
		/// Two bookmarks are equal only when all three fields match, so bookmarks at the same
		/// position in different objects or projects stay distinct.
		/// </summary>
		public override bool Equals(object obj)
		{
			Bookmark that = obj as Bookmark;
			return that != null &&
				m_nProjectHandle == that.m_nProjectHandle &&
				m_objectGuid == that.m_objectGuid &&
				m_nPosition == that.m_nPosition;
		}

        public override int GetHashCode()
		{
            // Combines the same three fields that Equals compares, so equal bookmarks always
            // produce equal hash codes.
            return m_nProjectHandle.GetHashCode() ^ m_objectGuid.GetHashCode() ^ m_nPosition.GetHashCode();
		}
	}

	internal class BookmarkComparer : System.Collections.IComparer
	{
		public BookmarkComparer(IEditorView editorView)
		{
			if (editorView == null)
			{
				throw new ArgumentNullException("editorView");
			}
			m_editorView = editorView;
		}

		public int Compare(object x, object y)
		{
			IBookmark left = (IBookmark) x;
			IBookmark right = (IBookmark) y;

			// You may only compare bookmarks within the view.
			if (left.ProjectHandle != m_editorView.Editor.ProjectHandle ||
				left.ObjectGuid != m_editorView.Editor.ObjectGuid ||
				right.ProjectHandle != m_editorView.Editor.ProjectHandle ||
				right.ObjectGuid != m_editorView.Editor.ObjectGuid)
			{
				throw new System.InvalidOperationException("You can only compare bookmarks which are within the specified view.");
			}

			// Ordering is left entirely to the view, so the sort order is whatever
			// ComparePositions defines.
			return m_editorView.ComparePositions(left.Position, right.Position);
		}

		private IEditorView m_editorView;
	}
}
