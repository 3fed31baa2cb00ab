/*
 * Implements the toggle, next, previous and clear-all bookmark commands on a shared base that
 * supplies UI text, visibility and batch execution. A command acts only when the focused control
 * is both an IHasBookmarks and an IEditorView. The base then passes that control, cast both ways,
 * to the subclass's DoExecute. Subclasses read the caret from the view's selection and work
 * through the bookmark manager, which is fetched from the instance factory on every use. All
 * commands report one category, whose GUID is read from its TypeGuid attribute.
 */
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Views;
using System.Diagnostics;
using System.Drawing;
using System;
using PELTELOR.ElreVia.Core.OnlineHelp;

namespace PELTELOR.ElreVia.Bookmarks
{
    public abstract class AbstractBookmarkCommand : IStandardCommand
    {
        public abstract string[] BatchCommand
        {
            get;
        }

        /// <summary>
        /// Batch invocation takes no arguments, so the argument list is always empty.
        /// </summary>
        public string[] CreateBatchArguments()
        {
            return new string[] { };
        }

        public string ToolTipText
        {
            get { return Name; }
        }

        /// <summary>
        /// Hidden from context menus, and shown elsewhere only while some focused control
        /// implements IHasBookmarks.
        /// </summary>
        public bool IsVisible(bool bContextMenu)
        {
            return (!bContextMenu && (Common.GetFocusedIHasBookmarks() != null));
        }

        public Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        public string Description
        {
            // The resource key is the runtime type name plus a suffix; for example,
            // ToggleBookmarkCommand looks up ToggleBookmarkCommandDescription. Each subclass
            // therefore needs a matching resource entry.
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), GetType().Name + "Description"); }
        }

        public string Name
        {
            get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), GetType().Name + "Name"); }
        }

        public bool Enabled
        {
            get { return true; }
        }

        /// <summary>
        /// Throws on a null array, or on any argument at all, reporting the count against an
        /// allowed zero. When no suitable control has focus, the command returns without doing
        /// anything.
        /// </summary>
        public void ExecuteBatch(string[] arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException("arguments");
            }

            if (arguments.Length > 0)
            {
                throw new BatchTooManyArgumentsException(BatchCommand, arguments.Length, 0);
            }

            IHasBookmarks hasBookmarks = Common.GetFocusedIHasBookmarks();
            IEditorView editorView = hasBookmarks as IEditorView;
            if (hasBookmarks != null && editorView != null)
            {
                DoExecute(editorView, hasBookmarks);
            }
        }

        public void AddedToUI()
        {
        }

        public void RemovedFromUI()
        {
        }

        public Guid Category
        {
            get { return BookmarkCommandCategory.TypeGuid; }
        }

        protected IBookmarkManager BookmarkMgr
        {
            // Resolved by the interface's full name on each access, matching the name in
            // BookmarkManager's SystemInterface attribute.
            get { return (IBookmarkManager)ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(IBookmarkManager).FullName); }
        }

        private Guid TypeGuid
        {
            get { return TypeGuidAttribute.FromObject(this).Guid; }
        }

        protected abstract void DoExecute(IEditorView editorView, IHasBookmarks hasBookmarks);

        public abstract Icon SmallIcon
        {
            get;
        }
    }

    [TypeGuid("{487BB961-3672-4ece-AE9D-32AFB6FC5F9A}")]
	[AssociatedOnlineHelpTopic("core.Bookmarks.Bookmarks.chm::/Toggle_Bookmark.htm")]
	public class ToggleBookmarkCommand : AbstractBookmarkCommand
	{
        private static readonly string[] BATCH_COMMAND = new string[] { "bookmark", "toggle" };

        public override string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }
		
		protected override void DoExecute(IEditorView editorView, IHasBookmarks hasBookmarks)
		{
			Debug.Assert(editorView != null);
			Debug.Assert(hasBookmarks != null);

			// Only the selection start is used; the size is ignored.
			long lStart; int lSize;
			editorView.GetSelection(out lStart, out lSize);

			// The view may adjust the caret position before it is used. Because lookup compares
			// positions for equality, an existing bookmark is removed only when the adjusted
			// position matches it exactly.
			lStart = hasBookmarks.ModifyPositionForBookmark(lStart);
            BookmarkMgr.ToggleBookmark(editorView.Editor.ProjectHandle, editorView.Editor.ObjectGuid, lStart);
		}

        public override Icon SmallIcon
        {
            get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.Bookmarks.Resources.ToggleBookmarkSmall.ico"); }
        }
	}

	[TypeGuid("{407EC07A-080D-498b-9E03-B1E79C7A1034}")]
	[AssociatedOnlineHelpTopic("core.Bookmarks.Bookmarks.chm::/Next_Bookmark.htm")]
	public class NextBookmarkCommand : AbstractBookmarkCommand
	{
        private static readonly string[] BATCH_COMMAND = new string[] { "bookmark", "next" };

        public override string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

		protected override void DoExecute(IEditorView editorView, IHasBookmarks hasBookmarks)
		{
			Debug.Assert(editorView != null);

			long lStart; int lSize;
			editorView.GetSelection(out lStart, out lSize);

			// Searches forward from the selection start, wrapping to the first bookmark when none
			// follows. A zero-length selection is then placed on the result, which moves the caret
			// there.
			IBookmark nextBookmark = BookmarkMgr.GetNextBookmark(editorView, lStart, true);
			if (nextBookmark != null)
			{
				editorView.Select(nextBookmark.Position, 0);
			}
		}

        public override Icon SmallIcon
        {
            get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.Bookmarks.Resources.NextBookmarkSmall.ico"); }
        }
	}

	[TypeGuid("{D349BA1C-BD27-4ede-88F2-E0F7BC0A4DEF}")]
	[AssociatedOnlineHelpTopic("core.Bookmarks.Bookmarks.chm::/Previous_Bookmark.htm")]
	public class PreviousBookmarkCommand : AbstractBookmarkCommand
	{
        private static readonly string[] BATCH_COMMAND = new string[] { "bookmark", "previous" };

        public override string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }
		
		protected override void DoExecute(IEditorView editorView, IHasBookmarks hasBookmarks)
		{
			Debug.Assert(editorView != null);

			long lStart; int lSize;
			editorView.GetSelection(out lStart, out lSize);

			// Mirrors the next command, but wraps to the last bookmark when none precedes the
			// caret.
			IBookmark bookmark = BookmarkMgr.GetPreviousBookmark(editorView, lStart, true);
			if (bookmark != null)
			{
				editorView.Select(bookmark.Position, 0);
			}
		}

        public override Icon SmallIcon
        {
            get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.Bookmarks.Resources.PreviousBookmarkSmall.ico"); }
        }
	}

	[TypeGuid("{80C4E466-E5CF-47ff-8C13-05966527A04C}")]
	[AssociatedOnlineHelpTopic("core.Bookmarks.Bookmarks.chm::/Clear_Bookmarks.htm")]
	public class ClearBookmarksCommand : AbstractBookmarkCommand
	{
        private static readonly string[] BATCH_COMMAND = new string[] { "bookmark", "clearall" };

        public override string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

		protected override void DoExecute(IEditorView editorView, IHasBookmarks hasBookmarks)
		{
			Debug.Assert(editorView != null);

			// Removes only the edited object's bookmarks; bookmarks on other objects in the
			// project stay.
			BookmarkMgr.ClearBookmarks(editorView.Editor.ProjectHandle, editorView.Editor.ObjectGuid);
		}

        public override Icon SmallIcon
        {
            get { return SystemInstances.Engine.ResourceManager.GetIcon(GetType(), "PELTELOR.ElreVia.Bookmarks.Resources.ClearBookmarksSmall.ico"); }
        }
	}

	[TypeGuid("{CA50B792-D182-424a-A638-E7DE46CD202C}")]
	public class BookmarkCommandCategory : ICommandCategory
	{
		public static Guid TypeGuid
		{
			get
			{
				// Reads the GUID from the class's own TypeGuid attribute. Index 0 relies on that
				// attribute staying on the class.
				return ((TypeGuidAttribute)typeof(BookmarkCommandCategory).GetCustomAttributes(typeof (TypeGuidAttribute), false)[0]).Guid;
			}
		}

		public string Description
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "BookmarkCommandCategoryDescription"); }
		}

		public string Text
		{
			get { return SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "BookmarkCommandCategoryText"); }
		}
	}
}
