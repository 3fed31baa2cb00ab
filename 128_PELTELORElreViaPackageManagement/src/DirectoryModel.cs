/*
 * A flat two-column tree-table model with one row for each target directory the installation
 * context says must be configured. Column 0 shows the directory definition's localized name and is
 * read-only; column 1 shows the chosen path and is edited through a folder editor. An edit goes
 * from DirectoryNode.SetValue to DirectoryListModel.SetTargetDirectory, which validates the path,
 * stores it in the context, raises a change for that row, and then fires DirectoryChanged. Nodes
 * keep only the directory id, so every displayed value is read back from the context.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.PackageManagement;
using PELTELOR.ElreVia.PackageManagementUI.Properties;

namespace PELTELOR.ElreVia.PackageManagementUI
{
	internal class DirectoryListModel : AbstractTreeTableModel
	{
		#region Private Fields

		IPackageInstallationContext _context;

		#endregion

		#region Standard

		internal DirectoryListModel(IPackageInstallationContext context)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			_context = context;
			UnderlyingModel.AddColumn(string.Empty, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			UnderlyingModel.AddColumn(string.Empty, HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, new FolderTreeTableViewEditor(string.Empty, true), true);

			// A null or empty id array leaves the model with its columns but no rows.
			int[] ids = _context.GetRequiredTargetDirectoryIdsToConfigure();
			if (ids != null && ids.Length > 0)
			{
				foreach (int nTargetDirectoryId in ids)
					UnderlyingModel.AddRootNode(new DirectoryNode(context, nTargetDirectoryId, this));
			}
		}

		#endregion

		#region Internal Methods

		internal void SetTargetDirectory(DirectoryNode node, string stValue)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			// Only absolute paths pass. For example, "C:\Data" is stored, while "Data" throws a
			// FormatException before the context is touched.
			if (!Common.CheckValidPathSpecification(stValue))
				throw new FormatException(Resources.AbsolutePathRequired);

			_context.SetTargetDirectory(node.TargetDirectoryId, stValue);
			// The change event identifies the edited row by its position among the root nodes and
			// passes no parent.
			RaiseChanged(new TreeTableModelEventArgs(null, Sentinel.GetIndex(node), node));
			
			if (m_DirectoryChanged != null)
				m_DirectoryChanged(this, EventArgs.Empty);
		}

		#endregion

		#region Internal Events

		/// <summary>
		/// Both accessors build a new delegate from a snapshot and install it only if the field
		/// still holds that snapshot; otherwise they retry, so concurrent subscriptions are not
		/// lost.
		/// </summary>
		internal event EventHandler DirectoryChanged
		{
			add
			{
				EventHandler evtOld;
				EventHandler evtInit;
				EventHandler evtNew;
				evtOld = m_DirectoryChanged;
				do
				{
					evtInit = evtOld;
					evtNew = evtInit + value;
					evtOld = System.Threading.Interlocked.CompareExchange<EventHandler>(ref m_DirectoryChanged, evtNew, evtInit);
				}
				while (evtOld != evtInit);
			}
			remove
			{
				EventHandler evtOld;
				EventHandler evtInit;
				EventHandler evtNew;
				evtOld = m_DirectoryChanged;
				do
				{
					evtInit = evtOld;
					evtNew = evtInit - value;
					evtOld = System.Threading.Interlocked.CompareExchange<EventHandler>(ref m_DirectoryChanged, evtNew, evtInit);
				}
				while (evtOld != evtInit);
			}
		}

		#endregion

		#region Private Fields

		/// <summary>
		/// Null while nobody is subscribed, which is why SetTargetDirectory checks it before
		/// invoking.
		/// </summary>
		EventHandler m_DirectoryChanged;

		#endregion
	}

	/// <summary>
	/// A leaf row for one target directory; every child member reports none, and only the path
	/// column accepts edits.
	/// </summary>
	internal class DirectoryNode : ITreeTableNode
	{
		#region Private Fields

		IPackageInstallationContext _context;
		int _nTargetDirectoryId;
		DirectoryListModel _model;

		#endregion

		#region Standard

		internal DirectoryNode(IPackageInstallationContext context, int nTargetDirectoryId, DirectoryListModel model)
		{
			if (context == null)
				throw new ArgumentNullException("context");
			if (model == null)
				throw new ArgumentNullException("model");

			_context = context;
			_nTargetDirectoryId = nTargetDirectoryId;
			_model = model;
		}

		#endregion

		#region Internal Properties

		internal int TargetDirectoryId
		{
			get
			{
				return _nTargetDirectoryId;
			}
		}

		#endregion

		#region ITreeTableNode Members

		public int ChildCount
		{
			get
			{
				return 0;
			}
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			throw new ArgumentOutOfRangeException("nIndex");
		}

		public int GetIndex(ITreeTableNode node)
		{
			return -1;
		}

		public object GetValue(int nColumnIndex)
		{
			switch (nColumnIndex)
			{
			case 0:
				// The definition is expected to exist for every id the context listed, but the
				// assertion only checks this in debug builds.
				ITargetDirectoryDefinition oDef = _context.Package.FindTargetDirectoryDefinition(_nTargetDirectoryId);
				Debug.Assert(!(oDef == null));
				return oDef.Name.LocalizedString;
			case 1:
				string stDir = _context.GetTargetDirectory(_nTargetDirectoryId);
				// A directory that has not been chosen yet is shown as an empty cell instead of
				// null.
				if (stDir == null)
					stDir = string.Empty;
				return stDir;
			default:
				throw new ArgumentOutOfRangeException("nColumnIndex");
			}
		}

		public bool HasChildren
		{
			get
			{
				return false;
			}
		}

		public bool IsEditable(int nColumnIndex)
		{
			return (nColumnIndex == 1);
		}

		public ITreeTableNode Parent
		{
			get
			{
				return null;
			}
		}

		public void SetValue(int nColumnIndex, object value)
		{
			// Only the path column can be written; the value is cast to string, and validation
			// happens in the model.
			if (nColumnIndex != 1)
				throw new InvalidOperationException("This cell is read-only.");

			_model.SetTargetDirectory(this, (string)value);
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			throw new ArgumentOutOfRangeException("nIndex1");
		}

		#endregion
	}
}
