// Part of the stand-in for the platform: the bookmark manager (system instance; part 033 Bookmarks
// implements it), its bookmarks and events, and the views that hold bookmarks.
using System;
using PELTELOR.ElreVia.Core.Views;

namespace PELTELOR.ElreVia.Bookmarks
{
    /// <summary>A bookmark at a (combined) position of an object's text.</summary>
    public interface IBookmark
    {
        int ProjectHandle { get; }

        Guid ObjectGuid { get; }

        long Position { get; }
    }

    public class BookmarkEventArgs : EventArgs
    {
        public BookmarkEventArgs(IBookmark bookmark)
        {
            Bookmark = bookmark;
        }

        public IBookmark Bookmark { get; private set; }
    }

    public delegate void BookmarkEventHandler(object sender, BookmarkEventArgs e);

    public interface IBookmarkManager
    {
        IBookmark SetBookmark(int nProjectHandle, Guid objectGuid, long nPosition);

        void ClearBookmarks();

        void ClearBookmarks(int nProjectHandle);

        void ClearBookmarks(int nProjectHandle, Guid objectGuid);

        bool ClearBookmark(int nProjectHandle, Guid objectGuid, long nPosition);

        IBookmark ToggleBookmark(int nProjectHandle, Guid objectGuid, long nPosition);

        IBookmark[] GetBookmarks();

        IBookmark[] GetBookmarks(int nProjectHandle);

        IBookmark[] GetBookmarks(int nProjectHandle, Guid objectGuid);

        IBookmark GetBookmark(int nProjectHandle, Guid objectGuid, long nPosition);

        /// <summary>The bookmark after the position in the view's order; with bTurnAround the first one after the last.</summary>
        IBookmark GetNextBookmark(IEditorView editorView, long nPosition, bool bTurnAround);

        IBookmark GetPreviousBookmark(IEditorView editorView, long nPosition, bool bTurnAround);

        event BookmarkEventHandler BookmarkSet;

        event BookmarkEventHandler BookmarkCleared;
    }

    /// <summary>A view whose text can hold bookmarks.</summary>
    public interface IHasBookmarks
    {
        /// <summary>The position where a bookmark of the position is kept (e.g. the line start).</summary>
        long ModifyPositionForBookmark(long nPosition);
    }
}
