/*
 * Keeps a tree table of managed library repositories in step with Common.ManagedLibraryMgr. The
 * constructor loads every repository as a root RepositoryNode, in the manager's order. Each add,
 * remove or move changes the manager first, then applies the same change to the root node at the
 * same index. Find maps a repository to its root index, and the editing methods rely on it. Modify
 * renames or relocates a repository in place and can reinstall its libraries into the new folder.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.LibManEditor
{
	#region RepositoryModel class

	/// <summary>
	/// TreeTableModel for repositories.
	/// </summary>
	internal class RepositoryModel : AbstractTreeTableModel
	{
		#region construction & destruction

		public RepositoryModel()
		{
			// The order in which columns are added gives COLIDX_LOCATION 0 and COLIDX_NAME 1. The
			// location column renders with path ellipses.
			this.UnderlyingModel.AddColumn(
				SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ColumnLocation"),
				HorizontalAlignment.Left,
				new RepositoryTreeTableViewRenderer(this, true),
				TextBoxTreeTableViewEditor.TextBox,
				false);
			this.UnderlyingModel.AddColumn(
				SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ColumnName"),
				HorizontalAlignment.Left,
				new RepositoryTreeTableViewRenderer(this, false),
				TextBoxTreeTableViewEditor.TextBox,
				false);

			Refill();
		}

		#endregion

		#region public methods

		public const int COLIDX_LOCATION = 0;
		public const int COLIDX_NAME = 1;

		/// <summary>
		/// Linear search over the root nodes, returning the first node whose repository has this
		/// name (ordinal comparison), or null.
		/// </summary>
		public RepositoryNode GetRepositoryNode(string stName)
		{
			for (int i = 0; i < this.UnderlyingModel.Sentinel.ChildCount; ++i)
			{
				RepositoryNode node = 
                    this.UnderlyingModel.Sentinel.GetChild(i) as RepositoryNode;
				// Every root node is expected to be a RepositoryNode; all lookups in this class
				// rely on that.
				Debug.Assert(node != null);
                if (node.Repository.Name == stName)
				    return node;
			}
			return null;
		}

		public RepositoryNode GetRepositoryNode(IManagedLibraryRepository repository)
		{
			for (int i = 0; i < this.UnderlyingModel.Sentinel.ChildCount; ++i)
			{
                RepositoryNode node =
                    this.UnderlyingModel.Sentinel.GetChild(i) as RepositoryNode;
				Debug.Assert(node != null);
				if (node.Repository == repository)
					return node;
			}
			return null;
		}

		/// <summary>
		/// True only for a known repository that is not already first. CanMoveDown is likewise true
		/// only for one that is not last; for example, with three repositories the one at index 2
		/// cannot move down.
		/// </summary>
		public bool CanMoveUp(IManagedLibraryRepository repository)
		{
			int nRepIdx = Find(repository);
			return (nRepIdx > 0);
		}
		public bool CanMoveDown(IManagedLibraryRepository repository)
		{
			int nRepIdx = Find(repository);
			return (nRepIdx >= 0 && nRepIdx < this.UnderlyingModel.Sentinel.ChildCount - 1);
		}

		public void MoveUp(IManagedLibraryRepository repository)
		{
			// Example: a repository at index 2 is moved to index 1 in the manager, then its node
			// is taken out at 2 and reinserted at 1, so both lists keep the same order. For an
			// unknown repository or one already first, nothing happens.
			int nRepIdx = Find(repository);
			if (nRepIdx > 0)
			{
                Common.ManagedLibraryMgr.MoveRepository(repository, nRepIdx - 1);

				// The node is fetched before removal because RemoveRootNode takes only the index.
				RepositoryNode repNode = 
					(RepositoryNode)this.UnderlyingModel.Sentinel.GetChild(nRepIdx);

				this.UnderlyingModel.RemoveRootNode(nRepIdx);
				this.UnderlyingModel.InsertRootNode(nRepIdx - 1, repNode);
			}
		}

		public void MoveDown(IManagedLibraryRepository repository)
		{
			int nRepIdx = Find(repository);
			if (nRepIdx >= 0 && nRepIdx < this.UnderlyingModel.Sentinel.ChildCount - 1)
			{
				Common.ManagedLibraryMgr.MoveRepository(repository, nRepIdx + 1);

				RepositoryNode repNode = 
					(RepositoryNode)this.UnderlyingModel.Sentinel.GetChild(nRepIdx);

				this.UnderlyingModel.RemoveRootNode(nRepIdx);
				this.UnderlyingModel.InsertRootNode(nRepIdx + 1, repNode);
			}
		}

		public RepositoryNode Add(string stLocation, string stName, 
			IManagedLibraryRepository successor)
		{
			// Creates the folder first, then inserts before successor; a null or unknown successor
			// appends at the end. If the manager returns null, no node is added and null is
			// returned.
			FileSystemHelper.CreateDirectoryIfNotExisting(stLocation);
			int nIndex = Find(successor);
			if (nIndex < 0)
			{
                nIndex = this.UnderlyingModel.Sentinel.ChildCount;
			}

			IManagedLibraryRepository repository = 
				Common.ManagedLibraryMgr.InsertRepository(nIndex, stLocation, stName);
			if (repository != null)
			{
				RepositoryNode repoNode = new RepositoryNode(repository);
				this.UnderlyingModel.InsertRootNode(nIndex, repoNode);
				return repoNode;
			}
			return null;
		}

		public void Remove(IManagedLibraryRepository repository, bool bDestroy)
		{
		    // The manager removes the repository first; the node is removed afterwards only if the
		    // view still lists the repository.
		    Common.ManagedLibraryMgr.RemoveRepository(repository, bDestroy);

		    int nRepIdx = Find(repository);
		    if(nRepIdx >= 0)
		    {
		        this.UnderlyingModel.RemoveRootNode(nRepIdx);
		    }
		}

		public void Modify(IManagedLibraryRepository repository, string stLocation, string stName, bool bMove)
		{
			if (repository == null)
			{
				throw new ArgumentNullException("repository");
			}
			// The library file paths are collected before RootFolder and Name are reassigned, so
			// they are taken from the repository's state before the change.
			IManagedLibrary[] libs = Common.ManagedLibraryMgr.GetAllLibraries(repository);
			LList<string> oldLibraryPaths = new LList<string>();
			if (libs != null)
			{
				foreach (IManagedLibrary lib in libs)
					oldLibraryPaths.Add(Common.ManagedLibraryMgr.GetFilePath(lib));
			}
			int nIndex = Find(repository);
			string stOldLocation = repository.RootFolder;
			string stOldName = repository.Name;
			repository.RootFolder = stLocation;
			repository.Name = stName;
            if (nIndex >= 0)
            {
                // Tells views that the row at this index changed, so the new name and location are
                // shown.
                RaiseChanged(new TreeTableModelEventArgs(null, nIndex, this.UnderlyingModel.Sentinel.GetChild(nIndex)));
            }
			
			//install installed libs in new folder if the folder has changed
			if (bMove && oldLibraryPaths.Count > 0 &&
				string.Compare(Common.NormalizePath(stOldLocation),
				Common.NormalizePath(stLocation), StringComparison.OrdinalIgnoreCase) != 0)
			{
				// Libraries are reinstalled only when bMove is set, there were libraries, and the
				// normalized old and new paths differ ignoring case. "C:\Repo" and "c:\repo" count
				// as the same folder. A failed install shows its message as a warning, and the
				// loop continues with the next file.
				foreach (string filePath in oldLibraryPaths)
				{
					try
					{
						Common.ManagedLibraryMgr.InstallLibrary(repository, filePath, false);
					}
					catch (Exception ex)
					{
						SystemInstances.Engine.MessageService.Warning(ex.Message);
					}
				}
			}
		}
		#endregion

		#region private methods

		/// <summary>
		/// Returns the root index of the node holding this exact repository instance, or -1 when no
		/// node holds it.
		/// </summary>
		int Find(IManagedLibraryRepository repository)
		{
			for (int i = 0; i < this.UnderlyingModel.Sentinel.ChildCount; ++i)
			{
				RepositoryNode repNode = 
					this.UnderlyingModel.Sentinel.GetChild(i) as RepositoryNode;
				Debug.Assert(repNode != null);
				if (repNode.Repository == repository)
					return i;
			}
			return -1;
		}

		void Refill()
		{
			IManagedLibraryRepository[] repositories = 
				Common.ManagedLibraryMgr.GetAllRepositories();
			// The manager is expected to return an array, possibly empty, never null.
			Debug.Assert(repositories != null);
			foreach (IManagedLibraryRepository repository in repositories)
				this.UnderlyingModel.AddRootNode(new RepositoryNode(repository));
		}
		#endregion
	}
	#endregion

	/// <summary>
	/// Tree table renderer for the repository columns; non-editable repositories are shown in italics.
	/// </summary>
	internal class RepositoryTreeTableViewRenderer : LabelTreeTableViewRenderer
	{
		readonly RepositoryModel _model;

		#region Public (and protected) methods  --------------------------------

		public RepositoryTreeTableViewRenderer(RepositoryModel model, bool bPathEllipses) :
			base(bPathEllipses)
		{
			if (model == null)
			{
				throw new ArgumentNullException("model");
			}
			_model = model;
		}

		/// <summary>
		/// Asks the view for the model node behind the drawn row. Only RepositoryNodes whose
		/// repository is not editable are drawn in italics; all other rows keep the base style.
		/// Throws if the row is not attached to a view.
		/// </summary>
		protected override FontStyle GetFontStyle(TreeTableViewNode node, int nColumnIndex)
		{
			if (node.View == null)
			{
				throw new System.InvalidOperationException("The specified node is not associated with a view.");
			}
			RepositoryNode rn = node.View.GetModelNode(node) as RepositoryNode;
			if (rn != null && !rn.Repository.Editable)
			{
				return FontStyle.Italic;
			}
			return base.GetFontStyle(node, nColumnIndex);
		}

		#endregion
	}
}
