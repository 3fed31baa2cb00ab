/*
 * Presents the configured repository sources as a two-column tree table, one root node per source,
 * in the same order as Repository.Singleton.Sources. Adding, moving and removing first change the
 * source list and then change the root nodes the same way, which keeps the node index equal to the
 * source index. Modify changes a source's folder and name in place and can then reinstall its
 * style files, collecting errors per file.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.ImagePool;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.VisualStyles
{
	class RepositoryModel : AbstractTreeTableModel
	{
		#region Constants

		/// <summary>
		/// Column indices match the order in which the constructor adds the columns.
		/// </summary>
		public const int COLIDX_LOCATION = 0;
		public const int COLIDX_NAME = 1;

		#endregion

		#region Constructor

		/// <summary>
		/// The location column renderer is created with path ellipses and the name column without.
		/// Refill runs after the columns exist and builds one node per source.
		/// </summary>
		public RepositoryModel()
		{
			// Columns
			UnderlyingModel.AddColumn(Resources.Strings.Column_Location, HorizontalAlignment.Left, 
				new RepositoryTreeTableViewRenderer(this, true), TextBoxTreeTableViewEditor.TextBox, false);
			UnderlyingModel.AddColumn(Resources.Strings.Column_Name, HorizontalAlignment.Left,
				new RepositoryTreeTableViewRenderer(this, false), TextBoxTreeTableViewEditor.TextBox, false);

			// Create nodes for all repositories
			Refill();
		}

		#endregion

		#region Services

		public RepositoryNode GetRepositoryNode(IRepositorySource repository)
		{
			// A linear search over the root nodes, matching by reference; it returns null when the
			// source is not shown.
			for (int i = 0; i < UnderlyingModel.Sentinel.ChildCount; ++i)
			{
				RepositoryNode node = UnderlyingModel.Sentinel.GetChild(i) as RepositoryNode;
				if (node.Repository == repository)
				{
					return node;
				}
			}
			return null;
		}

		public bool CanMoveUp(IRepositorySource repository)
		{
			int index = Find(repository);
			// Find returns -1 for an unknown source, so only an existing node after the first can
			// move up.
			return index > 0;
		}

		public bool CanMoveDown(IRepositorySource repository)
		{
			int index = Find(repository);
			return index >= 0 && index < UnderlyingModel.Sentinel.ChildCount - 1;
		}

		public void MoveUp(IRepositorySource repository)
		{
			int nIndex = Find(repository);
			if (nIndex > 0)
			{
				// The source list is changed first, then the node is taken out and reinserted. For
				// example, a node at index 2 ends up at index 1, matching the source.
				Repository.Singleton.Sources.MoveRepositorySource(repository, nIndex-1);

				RepositoryNode node = (RepositoryNode) UnderlyingModel.Sentinel.GetChild(nIndex);
				UnderlyingModel.RemoveRootNode(nIndex);
				UnderlyingModel.InsertRootNode(nIndex - 1, node);
			}
		}

		public void MoveDown(IRepositorySource repository)
		{
			int nIndex = Find(repository);
			if (nIndex >= 0 && nIndex < UnderlyingModel.Sentinel.ChildCount - 1)
			{
				Repository.Singleton.Sources.MoveRepositorySource(repository, nIndex + 1);

				RepositoryNode node = (RepositoryNode) UnderlyingModel.Sentinel.GetChild(nIndex);
				UnderlyingModel.RemoveRootNode(nIndex);
				UnderlyingModel.InsertRootNode(nIndex + 1, node);
			}
		}

		/// <summary>Adds a repository node</summary>
		/// 
		/// <remarks>If the successor is not found, then the repository is added at the end.</remarks>
		/// 
		/// <param name="stLocation">Root repository folder</param>
		/// <param name="stName">Repository name</param>
		/// <param name="successor">Next repository</param>
		/// <returns>Added repository node or null</returns>
		public RepositoryNode Add(string stLocation, string stName, IRepositorySource successor)
		{
			FileSystemHelper.CreateDirectoryIfNotExisting(stLocation);

			// If the successor is null or not found, the index becomes the child count. For
			// example, with 3 nodes the new repository is appended at index 3.
			int index = Find(successor);
			if (index < 0)
			{
				index = UnderlyingModel.Sentinel.ChildCount;
			}

			// Add successfully?
			IRepositorySource repository = Repository.Singleton.Sources.AddRepositorySource(stName, stLocation, false);
			if(repository != null)
			{
				// Move repository to requested index 
				Repository.Singleton.Sources.MoveRepositorySource(repository, index);

				// New node
				RepositoryNode node = new RepositoryNode(repository);
				UnderlyingModel.InsertRootNode(index, node);

				return node;
			}
			return null;
		}

		public void Remove(IRepositorySource repository, bool bDestroy)
		{
			// The source is removed first. Find still works afterwards because the tree node is
			// removed only afterwards.
			Repository.Singleton.Sources.RemoveRepositorySource(repository, bDestroy);

			int index = Find(repository);
			if(index >= 0)
			{
				UnderlyingModel.RemoveRootNode(index);
			}
		}

		public void Modify(IRepositorySource repository, string stLocation, string stName, bool bMove)
		{
			if (repository == null)
			{
				throw new ArgumentNullException("repository");
			}

			// File paths are collected while the repository still has its original root folder and
			// name.
			List<string> files = new List<string>();
			foreach (IVisualizationStyleIdentification style in Repository.Singleton.GetAllStyles(repository))
			{
				files.Add(repository.GetFilePath(style));
			}

			int nIndex = Find(repository);
			string stOriginalRootFolder = repository.RootFolder;
			string stOriginalName = repository.Name;
			repository.RootFolder = stLocation;
			repository.Name = stName;

			if (nIndex >= 0)
			{
				// Only the changed row is announced, with its index and node, so the view redraws
				// that row.
				RaiseChanged(new TreeTableModelEventArgs(null, nIndex, UnderlyingModel.Sentinel.GetChild(nIndex)));
			}

			// Move files only if requested
			if (bMove)
			{
				// Files are reinstalled only if the normalized folder differs or the name differs
				// regardless of case. For example, renaming "Styles" to "styles" in the same
				// folder moves nothing.
				if (Utilities.NormalizePath(stOriginalRootFolder,true) != Utilities.NormalizePath(stLocation,true)
					|| String.Compare(stOriginalName, stName, StringComparison.OrdinalIgnoreCase) != 0)
				{
					StringBuilder errorBuilder = new StringBuilder();
					foreach (string stFile in files)
					{
						// Each file is tried on its own, so one failure does not stop the rest.
						// All messages are shown together in one error after the loop.
						try
						{
							Repository.Singleton.InstallVisualizationStyle(repository, stFile);
						}
						catch (Exception ex)
						{
							errorBuilder.AppendLine(ex.Message);
						}
					}
					if (errorBuilder.Length > 0)
					{
						SystemInstances.Engine.MessageService.Error(Utilities.LimitNumberOfLines(errorBuilder));
					}
				}
			}
		}

		/// <summary>
		/// Returns the root index of the node whose Repository is this exact instance, or -1 when
		/// none matches.
		/// </summary>
		private int Find(IRepositorySource repository)
		{
			for (int i = 0; i < UnderlyingModel.Sentinel.ChildCount; ++i)
			{
				RepositoryNode node = UnderlyingModel.Sentinel.GetChild(i) as RepositoryNode;
				if (node.Repository == repository)
				{
					return i;
				}
			}
			return -1;
		}

		private void Refill()
		{
			// Nodes are appended in the order the sources are enumerated, which sets up the index
			// matching the other methods rely on.
			foreach(IRepositorySource repository in Repository.Singleton.Sources)
			{
				UnderlyingModel.AddRootNode(new RepositoryNode(repository));
			}
		}

		#endregion
	}
}
