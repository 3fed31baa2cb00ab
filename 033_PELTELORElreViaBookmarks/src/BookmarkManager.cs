/*
 * Keeps every bookmark of the session in one hash table keyed by bookmark value, so any query can
 * probe it with a newly built Bookmark. Set and cleared events are raised through
 * WeakMulticastDelegate fields. The table changes, and events fire, only in the private
 * AddBookmark and RemoveBookmark, which all set, toggle and clear paths reach. Next and previous
 * navigation sort the current object's bookmarks with the view's comparer and step from the caret.
 * On each primary project switch, the old project's bookmarks are saved to options and dropped,
 * and the saved list is then replayed under the new project's handle.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Views;
using PELTELOR.ElreVia.Utilities;
using System;
using System.Collections;
using System.Diagnostics;

namespace PELTELOR.ElreVia.Bookmarks
{
    [SystemInterface("PELTELOR.ElreVia.Bookmarks.IBookmarkManager")]
	[TypeGuid("{1EF9500B-90C4-4ab4-921D-CE58B3DBE73A}")]
	public class BookmarkManager : IBookmarkManager
	{
		/// <summary>
		/// Key and value are the same bookmark. Lookups rely on Bookmark's value equality, so the
		/// table never holds two equal bookmarks.
		/// </summary>
		private Hashtable m_Bookmarks = new Hashtable();

        /// <summary>
        /// Subscribing to project switches needs the engine. If the engine isn't available yet,
        /// attachment waits until the instance factory reports that it was created.
        /// </summary>
        public BookmarkManager()
        {            
            if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IEngine).FullName))
            {
                AttachToEngine();
            }
            else
            {
                ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated += new EventHandler(OnSystemInstanceCreated);
            }
        }

        /// <summary>
        /// Returns the stored equal bookmark instead of adding a duplicate, and raises BookmarkSet
        /// only when a new one is added.
        /// </summary>
        public IBookmark SetBookmark(int nProjectHandle, Guid objectGuid, long nPosition)
        {
            IBookmark bookmark = GetBookmark(nProjectHandle, objectGuid, nPosition);
            if (bookmark == null)
            {
                bookmark = new Bookmark(nProjectHandle, objectGuid, nPosition);
                AddBookmark(bookmark);
            }
            return bookmark;
        }

        public void ClearBookmarks()
        {
            // Each overload removes from a snapshot array rather than from m_Bookmarks.Keys,
            // because removing keys while enumerating the hashtable would invalidate the
            // enumerator.
            IBookmark[] bookmarks = GetBookmarks();
            Debug.Assert(bookmarks != null);
            foreach (IBookmark bookmark in bookmarks)
            {
                RemoveBookmark(bookmark);
            }
        }

        public void ClearBookmarks(int nProjectHandle)
        {
            IBookmark[] bookmarks = GetBookmarks(nProjectHandle);
            Debug.Assert(bookmarks != null);
            foreach (IBookmark bookmark in bookmarks)
            {
                RemoveBookmark(bookmark);
            }
        }

        public void ClearBookmarks(int nProjectHandle, Guid objectGuid)
        {
            IBookmark[] bookmarks = GetBookmarks(nProjectHandle, objectGuid);
            Debug.Assert(bookmarks != null);
            foreach (IBookmark bookmark in bookmarks)
            {
                RemoveBookmark(bookmark);
            }
        }

        public bool ClearBookmark(int nProjectHandle, Guid objectGuid, long nPosition)
        {
            IBookmark bookmark = GetBookmark(nProjectHandle, objectGuid, nPosition);
            if (bookmark != null)
            {
                RemoveBookmark(bookmark);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns null when a bookmark was removed, and the new bookmark when one was added.
        /// </summary>
        public IBookmark ToggleBookmark(int nProjectHandle, Guid objectGuid, long nPosition)
        {
            if (GetBookmark(nProjectHandle, objectGuid, nPosition) != null)
            {
                ClearBookmark(nProjectHandle, objectGuid, nPosition);
                return null;
            }
            else
            {
                return SetBookmark(nProjectHandle, objectGuid, nPosition);
            }
        }

        /// <summary>
        /// The order follows the hashtable and is unspecified; callers that need view order sort
        /// the result.
        /// </summary>
        public IBookmark[] GetBookmarks()
        {
            IBookmark[] bookmarks = new IBookmark[m_Bookmarks.Count];
            m_Bookmarks.Keys.CopyTo(bookmarks, 0);
            return bookmarks;
        }

        public IBookmark[] GetBookmarks(int nProjectHandle)
        {
            ArrayList reqBookmarks = new ArrayList();
            foreach (IBookmark bookmark in m_Bookmarks.Keys)
            {
                if (bookmark.ProjectHandle == nProjectHandle)
                {
                    reqBookmarks.Add(bookmark);
                }
            }

            IBookmark[] bookmarks = new IBookmark[reqBookmarks.Count];
            reqBookmarks.CopyTo(bookmarks);
            return bookmarks;
        }

        /// <summary>
        /// Applies the same filter as GetBookmarks(int), but typed as Bookmark so the array can be
        /// stored in options as Bookmark[]. The cast in the loop holds because only SetBookmark
        /// adds entries, and it creates Bookmark instances.
        /// </summary>
        private Bookmark[] GetBookmarkImpls(int nProjectHandle)
        {
            ArrayList reqBookmarks = new ArrayList();
            foreach (Bookmark bookmark in m_Bookmarks.Keys)
            {
                if (bookmark.ProjectHandle == nProjectHandle)
                {
                    reqBookmarks.Add(bookmark);
                }
            }

            Bookmark[] bookmarks = new Bookmark[reqBookmarks.Count];
            reqBookmarks.CopyTo(bookmarks);
            return bookmarks;
        }

        public IBookmark[] GetBookmarks(int nProjectHandle, Guid objectGuid)
        {
            ArrayList reqBookmarks = new ArrayList();
            foreach (IBookmark bookmark in m_Bookmarks.Keys)
            {
                if (bookmark.ProjectHandle == nProjectHandle && bookmark.ObjectGuid == objectGuid)
                {
                    reqBookmarks.Add(bookmark);
                }
            }

            IBookmark[] bookmarks = new IBookmark[reqBookmarks.Count];
            reqBookmarks.CopyTo(bookmarks);
            return bookmarks;
        }

        public IBookmark GetBookmark(int nProjectHandle, Guid objectGuid, long nPosition)
        {
            // Probes with a temporary Bookmark equal to the one sought; the indexer returns the
            // stored instance, or null if there is none.
            return (IBookmark) m_Bookmarks[new Bookmark(nProjectHandle, objectGuid, nPosition)];
        }

        /// <summary>
        /// Example: bookmarks at 10 and 30, with the caret at 20. The caret isn't on a bookmark, so
        /// a probe at 20 joins the list; sorted by the view (say ascending) this gives 10, 20, 30,
        /// and the probe's index 1 yields 30. With the caret at 40 the probe sorts last, so
        /// turn-around gives 10 and otherwise the result is null. With the caret on 30 the stored
        /// bookmark is used, and 10 is reached only by turn-around.
        /// </summary>
        public IBookmark GetNextBookmark(IEditorView editorView, long nPosition, bool bTurnAround)
        {
            if (editorView == null)
            {
                throw new ArgumentNullException("editorView");
            }

            int nProjectHandle = editorView.Editor.ProjectHandle;
            Guid objectGuid = editorView.Editor.ObjectGuid;

            IBookmark[] bookmarks = GetBookmarks(nProjectHandle, objectGuid);
            Debug.Assert(bookmarks != null);
            if (bookmarks.Length == 0)
            {
                return null;
            }

            // Works on a copy because the probe must be sorted alongside the real bookmarks
            // without ever being stored.
            ArrayList bookmarkList = new ArrayList(bookmarks);
            IBookmark currBookmark = GetBookmark(nProjectHandle, objectGuid, nPosition);
            if (currBookmark == null)
            {
                currBookmark = new Bookmark(nProjectHandle, objectGuid, nPosition);
                bookmarkList.Add(currBookmark);
            }
            
            SortBookmarks(editorView, bookmarkList);
            // Exactly one element equals currBookmark, because the probe is added only when no
            // stored bookmark matches, so the index is unambiguous.
            int nCurrIndex = bookmarkList.IndexOf(currBookmark);
            Debug.Assert(nCurrIndex >= 0);

            if (nCurrIndex + 1 < bookmarkList.Count)
            {
                // Jump to next one.
                return (IBookmark) bookmarkList[nCurrIndex + 1];
            }
            else if (bTurnAround)
            {
                // There is no next bookmark after the current one, but we may turn around.
                return (IBookmark) bookmarkList[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Uses the same probe technique as GetNextBookmark, but steps one place back and wraps to
        /// the last element. For example, bookmarks at 10 and 30 with the caret at 5 give the list
        /// 5, 10, 30, and with turn-around the result is 30.
        /// </summary>
        public IBookmark GetPreviousBookmark(IEditorView editorView, long nPosition, bool bTurnAround)
        {
            if (editorView == null)
            {
                throw new ArgumentNullException("editorView");
            }

            int nProjectHandle = editorView.Editor.ProjectHandle;
            Guid objectGuid = editorView.Editor.ObjectGuid;

            IBookmark[] bookmarks = GetBookmarks(nProjectHandle, objectGuid);
            Debug.Assert(bookmarks != null);
            if (bookmarks.Length == 0)
            {
                return null;
            }

            ArrayList bookmarkList = new ArrayList(bookmarks);
            IBookmark currBookmark = GetBookmark(nProjectHandle, objectGuid, nPosition);
            if (currBookmark == null)
            {
                currBookmark = new Bookmark(nProjectHandle, objectGuid, nPosition);
                bookmarkList.Add(currBookmark);
            }

            SortBookmarks(editorView, bookmarkList);
            int nCurrIndex = bookmarkList.IndexOf(currBookmark);
            Debug.Assert(nCurrIndex >= 0);

            if (nCurrIndex - 1 >= 0)
            {
                // Jump to previous one.
                return (IBookmark) bookmarkList[nCurrIndex - 1];
            }
            else if (bTurnAround)
            {
                // There is no previous bookmark before the current one, but we may turn around.
                return (IBookmark)bookmarkList[bookmarkList.Count - 1];
            }
            else
            {
                return null;
            }
        }

        private void AddBookmark(IBookmark bookmark)
        {
            Debug.Assert(bookmark != null);
            // Uses indexer assignment, so adding an equal bookmark again overwrites the entry
            // instead of throwing.
            m_Bookmarks[bookmark] = bookmark;

            if (m_ehBookmarkSet != null)
            {
                m_ehBookmarkSet.Invoke(new object[] { this, new BookmarkEventArgs(bookmark) });
            }
        }

        private void RemoveBookmark(IBookmark bookmark)
        {
            Debug.Assert(bookmark != null);
            Debug.Assert(m_Bookmarks.ContainsKey(bookmark));

            m_Bookmarks.Remove(bookmark);

            if (m_ehBookmarkCleared != null)
            {
                m_ehBookmarkCleared.InvokeSafe(new object[] { this, new BookmarkEventArgs(bookmark) });
            }
        }

        /// <summary>
        /// The comparer throws if any element belongs to another project or object, so callers pass
        /// only bookmarks already filtered for the view's editor.
        /// </summary>
        private void SortBookmarks(IEditorView editorView, ArrayList bookmarks)
        {
            Debug.Assert(bookmarks != null);
            bookmarks.Sort(new BookmarkComparer(editorView));
        }

        private void AttachToEngine()
        {
            IEngine engine = SystemInstances.Engine;
            engine.Projects.BeforePrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler(OnBeforePrimaryProjectSwitched);
            engine.Projects.AfterPrimaryProjectSwitched += new PrimaryProjectSwitchedEventHandler(OnAfterPrimaryProjectSwitched);
        }        

        public event BookmarkEventHandler BookmarkSet
        {
            add { m_ehBookmarkSet = WeakMulticastDelegate.CombineUnique(m_ehBookmarkSet, value); }
            remove { m_ehBookmarkSet = WeakMulticastDelegate.Remove(m_ehBookmarkSet, value); }
        }

        public event BookmarkEventHandler BookmarkCleared
        {
            add { m_ehBookmarkCleared = WeakMulticastDelegate.CombineUnique(m_ehBookmarkCleared, value); }
            remove { m_ehBookmarkCleared = WeakMulticastDelegate.Remove(m_ehBookmarkCleared, value); }
        }

        private WeakMulticastDelegate m_ehBookmarkSet;
        private WeakMulticastDelegate m_ehBookmarkCleared;

        private void OnSystemInstanceCreated(object sender, EventArgs e)
        {
            if (ComponentManager.Singleton.InstanceFactory.IsSystemInstanceAvailable(typeof(IEngine).FullName))
            {
                AttachToEngine();
                // Unsubscribes with a new delegate instance, which still removes the handler
                // because delegates compare by target and method. This keeps the engine from being
                // attached again on later creations.
                ComponentManager.Singleton.InstanceFactory.SystemInstanceCreated -= new EventHandler(OnSystemInstanceCreated);
            }
        }

        private void OnBeforePrimaryProjectSwitched(IProject oldProject, IProject newProject)
        {
            // Save bookmarks of old project in options.
            if (oldProject != null)
            {
                // Saved before clearing, because ClearBookmarks removes these entries from the
                // table and raises BookmarkCleared for each one.
                OptionsHelper.Bookmarks = GetBookmarkImpls(oldProject.Handle);

                // Remove bookmarks in old project.
                ClearBookmarks(oldProject.Handle);
            }
        }

        private void OnAfterPrimaryProjectSwitched(IProject oldProject, IProject newProject)
        {
            if (newProject != null)
            {
                // The getter returns an empty array rather than null when nothing is stored, so
                // the loop then runs zero times. Each bookmark takes the new project's handle,
                // while its object GUID and position are kept.
                IBookmark[] bms = OptionsHelper.Bookmarks;
                if (bms != null)
                {
                    foreach (IBookmark bm in bms)
                    {
                        SetBookmark(newProject.Handle, bm.ObjectGuid, bm.Position);
                    }
                }
            }
        }
	}
}
