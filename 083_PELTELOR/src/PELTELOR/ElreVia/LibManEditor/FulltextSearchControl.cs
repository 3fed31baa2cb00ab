using System;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.LibManEditor
{
	/// <summary>
	/// The list of libraries and library objects that match a search text, over the library browser of
	/// the managed library manager. Used by the library browser control and the Find Library dialog.
	/// </summary>
	internal class FulltextSearchControl : UserControl
	{
		private const int MAX_RESULTS = 500;
		private readonly TreeTableView _treeTableView;

		public event EventHandler SelectionChanged;
		public event EventHandler ListDoubleClick;

		public FulltextSearchControl()
		{
			_treeTableView = new TreeTableView();
			_treeTableView.Dock = DockStyle.Fill;
			_treeTableView.SelectionChanged += (sender, e) => { if (SelectionChanged != null) SelectionChanged(this, e); };
			_treeTableView.DoubleClick += (sender, e) => { if (ListDoubleClick != null) ListDoubleClick(this, e); };
			Controls.Add(_treeTableView);
		}

		/// <summary>Searches the libraries (all, or those named by the filter) for the text.</summary>
		internal void SetFulltextSearchString(string findWhat, string[] libraryFilter)
		{
			FindResultsTreeTableModel model = new FindResultsTreeTableModel(Common.ManagedLibraryMgr.GetLibraryBrowser(null));
			model.Find(findWhat, libraryFilter, MAX_RESULTS);
			_treeTableView.Model = model;
		}

		/// <summary>The search runs to its end in SetFulltextSearchString, so nothing is left to cancel.</summary>
		internal void Cancel()
		{
		}

		/// <summary>The display name of the library of the selected result, or null.</summary>
		internal string SelectedDisplayName
		{
			get
			{
				if (_treeTableView.SelectedNodes.Count == 0)
					return null;
				AbstractFindResultsTreeTableNode node = _treeTableView.GetModelNode(_treeTableView.SelectedNodes[0]) as AbstractFindResultsTreeTableNode;
				return node != null ? node.LibraryDisplayName : null;
			}
		}
	}
}
