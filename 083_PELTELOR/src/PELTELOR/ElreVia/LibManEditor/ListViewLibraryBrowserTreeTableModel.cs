/*
 * Lists every library that passes the filter as a flat set of root rows, one per library, then
 * sorts them with LibraryBrowserNodeComparer. It has no category grouping, timer work or
 * cancellation, so the timer and cancel hooks do nothing.
 */
namespace PELTELOR.ElreVia.LibManEditor
{
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.LibManObject;

	using System;
	using System.Collections.Generic;


	internal class ListViewLibraryBrowserTreeTableModel : AbstractLibraryBrowserTreeTableModel
	{
		internal ListViewLibraryBrowserTreeTableModel(LibraryBrowserControl2.FilterCallback filterCallback, bool advanced, Action beginUpdateAction, Action endUpdateAction)
			: base(Strings.Library, Strings.ColumnCompany, filterCallback, advanced, beginUpdateAction, endUpdateAction)
		{
			try
			{
				// Paired with EndUpdate in the finally block, so a failure while a node is built
				// still ends the update.
				this.BeginUpdate();

				IEnumerable<IManagedLibrary> libs = GetFilteredLibrarySet();

				foreach (IManagedLibrary lib in libs)
				{
					string libTitle;
					AbstractVersion libVersion;
					string libCompany;
					Common.ParseDisplayName(lib.DisplayName, out libTitle, out libVersion, out libCompany);

					// A null parent makes each library a top-level row. The version is cast to
					// ExactVersion to get a Version.
					LibraryBrowserLibraryTreeTableNode lbltn = new LibraryBrowserLibraryTreeTableNode(null, libTitle, 
																((ExactVersion)libVersion).ToVersion(), libCompany);
					this.UnderlyingModel.AddRootNode(lbltn);
				}

				this.UnderlyingModel.Sort(null, true, LibraryBrowserNodeComparer.Singleton);
			}
			finally
			{
				this.EndUpdate();
			}
		}


		internal override void HandleTimerTick()
		{ }

		internal override void Cancel()
		{ }
	}
}
