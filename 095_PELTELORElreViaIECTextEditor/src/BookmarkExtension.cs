/*
 * Keeps a set of line ids that carry bookmarks for the edited object and paints a cyan box behind
 * each such line. Initialize loads the existing bookmarks from the bookmark manager and subscribes
 * to its set and cleared events. The handlers filter by project handle and object guid before they
 * change the set. Every change to the set repaints the margin area. PaintValidLine maps each
 * physical line to its line id and checks whether that id is in the set. Initialize must run
 * before painting or events matter, because the helpers read _textEditor.
 */
namespace PELTELOR.ElreVia.IECTextEditor
{
	using System;
	using System.Drawing;
	using System.Collections;

	using PELTELOR.ElreVia.Utilities;
	using PELTELOR.ElreVia.TextDocument;
	using PELTELOR.ElreVia.Bookmarks;
	using PELTELOR.ElreVia.Core.Components;
	using PELTELOR.ElreVia.Controls.Controls;

	using System.Diagnostics;

	/// <summary>
	/// Paints the TextEditor background for bookmarked lines
	/// </summary>
	internal class BookmarkExtension : TextAreaExtension
	{
		/// <summary>
		/// Used as a set keyed by the line id of each bookmark, so a mark follows its line when
		/// lines are added or removed above it. Values are always null and only key presence
		/// matters, so a second bookmark on the same line adds nothing.
		/// </summary>
		private Hashtable _bookmarkLines = new Hashtable();
		private IECTextEditor _textEditor;

		//--------------------------------------------------------------------------------
		public void Initialize(IECTextEditor textEditor)
		{
			if(textEditor == null)
				throw new ArgumentNullException("textEditor");
			this._textEditor = textEditor;
			
			// The manager is fetched from the instance factory here and again in Uninitialize,
			// which removes the same handlers. Removal works because delegates over the same
			// method and target compare equal.
			IBookmarkManager bookmarkManager = (IBookmarkManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IBookmarkManager).FullName);
			bookmarkManager.BookmarkSet += new BookmarkEventHandler(this.OnBookmarkSet);
			bookmarkManager.BookmarkCleared += new BookmarkEventHandler(this.OnBookmarkCleared);
			
			Debug.Assert(bookmarkManager != null);
			// Only bookmarks for this editor's project handle and object guid are loaded; later
			// events are filtered the same way in the handlers.
			IBookmark[] bookmarks = bookmarkManager.GetBookmarks(this._textEditor.ProjectHandle, this._textEditor.ObjectGuid);
			Debug.Assert(bookmarks != null);
			foreach(IBookmark bookmark in bookmarks)
			{
				this.AddBookmarkPosition(bookmark.Position);
			}
		}

		//--------------------------------------------------------------------------------
		public void Uninitialize()
		{
			IBookmarkManager bookmarkManager = (IBookmarkManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IBookmarkManager).FullName);
			bookmarkManager.BookmarkSet -= new BookmarkEventHandler(this.OnBookmarkSet);
			bookmarkManager.BookmarkCleared -= new BookmarkEventHandler(this.OnBookmarkCleared);
		}

		//--------------------------------------------------------------------------------
		public override void PaintValidLine(Graphics g, int nScreenLine, int nPhysicalLine, int nStart, int nEnd, int y)
		{
			base.PaintValidLine(g, nScreenLine, nPhysicalLine, nStart, nEnd, y);

			// Painting before Initialize draws nothing beyond the base.
			if(this._textEditor != null)
			{
				if(this.IsBookmarkLine(nPhysicalLine))
				{
					// The box is inset by 2 pixels horizontally and 3 vertically. Example: nStart
					// 10, nEnd 110, y 40 and LineHeight 18 give a box at (12, 43) sized 96 by 12.
					Rectangle highlightArea = new Rectangle(nStart + 2, y + 3,  nEnd - nStart - 4, this._textEditor.SynEdControl.TextArea.LineHeight - 6);
					g.FillRectangle(Brushes.Cyan, highlightArea);
					g.DrawRectangle(Pens.DarkCyan, highlightArea);
				}
			}
		}

		//--------------------------------------------------------------------
		private void AddBookmarkPosition(long nPosition)
		{
			// Setting the key through the indexer, instead of calling Add, keeps a second bookmark
			// on the same line from throwing.
			this._bookmarkLines[GetLineId(nPosition)] = null;
			this._textEditor.SynEdControl.MarginArea.Repaint();
		}

		//--------------------------------------------------------------------
		private void RemoveBookmarkPosition(long nPosition)
		{
			// Hashtable.Remove does nothing when the line id is not in the set.
			this._bookmarkLines.Remove(GetLineId(nPosition));
			this._textEditor.SynEdControl.MarginArea.Repaint();
		}

		//--------------------------------------------------------------------
		private bool IsBookmarkLine(int nPhysicalLine)
		{
			ITextDocument textDocument = this._textEditor.GetTextDocument(false);
			// A line at or beyond LineCount counts as unmarked, so GetLineId is never asked for a
			// line that does not exist.
			return nPhysicalLine < textDocument.LineCount && this._bookmarkLines.ContainsKey(textDocument.GetLineId(nPhysicalLine));
		}

		//--------------------------------------------------------------------
		private static long GetLineId(long nPosition)
		{
			long textId;
			short nTextOffset;
			// The position packs a line id and an offset within that line. Only the id is kept, so
			// a bookmark anywhere on a line marks the whole line.
			PositionHelper.SplitPosition(nPosition, out textId, out nTextOffset);
			return textId;
		}

		//--------------------------------------------------------------------------------
		void OnBookmarkSet(object sender, BookmarkEventArgs e)
		{
			if(this._textEditor.ProjectHandle == e.Bookmark.ProjectHandle && this._textEditor.ObjectGuid == e.Bookmark.ObjectGuid)
			{
				this.AddBookmarkPosition(e.Bookmark.Position);
			}
		}
		//--------------------------------------------------------------------------------
		void OnBookmarkCleared(object sender, BookmarkEventArgs e)
		{
			if(this._textEditor.ProjectHandle == e.Bookmark.ProjectHandle && this._textEditor.ObjectGuid == e.Bookmark.ObjectGuid)
			{
				this.RemoveBookmarkPosition(e.Bookmark.Position);
			}
		}
	}
}
