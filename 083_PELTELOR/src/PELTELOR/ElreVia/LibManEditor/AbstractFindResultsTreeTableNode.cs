/*
 * Provides the leaf rows of a find-results tree table: each row records one library (display name,
 * title, version and company) and how well it matched the search text. Each row exposes two
 * read-only columns. Subclasses supply the cell data for column 0, the location text for column 1
 * and an object Guid. The result set calls CompareQuality to keep only the highest library version
 * among otherwise equal rows. FindResultsLibraryTreeTableNode is the row produced when a library's
 * own title matches.
 */
using System;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.LibManEditor
{
	/// <summary>
	/// Every node reports no children and no parent and refuses edits, so the results view shows a
	/// flat, read-only list.
	/// </summary>
	internal abstract class AbstractFindResultsTreeTableNode : ITreeTableNode
	{
		internal MatchType Match { get; private set; }
		protected AbstractFindResultsTreeTableNode(string libraryDisplayName, string libraryTitle,
			System.Version libraryVersion, string libraryCompany, MatchType match)
		{
			LibraryDisplayName = libraryDisplayName;
			LibraryTitle = libraryTitle;
			LibraryVersion = libraryVersion;
			LibraryCompany = libraryCompany;
			Match = match;
		}

		#region Implementation of ITreeTableNode
		public int ChildCount { get { return 0; } }
		public ITreeTableNode GetChild(int nIndex) { throw new ArgumentOutOfRangeException("nIndex"); }
		public int GetIndex(ITreeTableNode node) { return -1; }
		/// <summary>
		/// Column 0 yields the subclass's FindResultsNodeData and column 1 its location string; any
		/// other index throws.
		/// </summary>
		public object GetValue(int nColumnIndex)
		{
			switch( nColumnIndex )
			{
				case 0: return GetNodeData();
				case 1: return GetLocationString();
				default: throw new ArgumentOutOfRangeException("nColumnIndex");
			}
		}
		protected abstract FindResultsNodeData GetNodeData();
		protected abstract string GetLocationString();
		public bool HasChildren { get { return false; } }
		public bool IsEditable(int nColumnIndex) { return false; }
		public ITreeTableNode Parent { get { return null; } }
		public void SetValue(int nColumnIndex, object value) { throw new InvalidOperationException("This node is read-only."); }
		public void SwapChildren(int nIndex1, int nIndex2) { throw new ArgumentOutOfRangeException("nIndex1");}
		#endregion

		internal string LibraryDisplayName { get; private set; }

		internal string LibraryTitle { get; private set; }

		internal System.Version LibraryVersion { get; private set; }

		internal string LibraryCompany { get; private set; }

		internal abstract Guid ObjectGuid { get; }

		internal virtual QualityComparison CompareQuality(AbstractFindResultsTreeTableNode node)
		{
			if (GetType() != node.GetType())
				return QualityComparison.Different;
			if (LibraryTitle != node.LibraryTitle)
				return QualityComparison.Different;
			if (LibraryCompany != node.LibraryCompany)
				return QualityComparison.Different;
			if (LibraryVersion > node.LibraryVersion)
				return QualityComparison.Better;
			if (LibraryVersion < node.LibraryVersion)
				return QualityComparison.Worse;
			return QualityComparison.Equal;
		}
	}

	internal class FindResultsLibraryTreeTableNode : AbstractFindResultsTreeTableNode
	{
		private static readonly Icon ICON_LIBRARY = 
			SystemInstances.Engine.ResourceManager.GetIcon(typeof(FindResultsLibraryTreeTableNode), "PELTELOR.ElreVia.LibManEditor.Resources.ManagedLibrary.ico");

		internal FindResultsLibraryTreeTableNode(string libraryDisplayName, string libraryTitle, 
			System.Version libraryVersion, string libraryCompany, MatchType match) :
				base(libraryDisplayName, libraryTitle, libraryVersion, libraryCompany, match)
		{
		}

		protected override FindResultsNodeData GetNodeData()
		{
			string display;
			if(Common.EnableSimplifiedLibraryHandling)
			{
				display = LibraryTitle;
			}
			else
			{
				display = LibraryTitle + ", " + LibraryVersion;
			}
			// Library rows are drawn bold with the shared library icon.
			return new FindResultsNodeData(ICON_LIBRARY, display, string.Empty, LibraryDisplayName, FontStyle.Bold);
		}

		protected override string GetLocationString()
		{
			return string.Empty;
		}

		/// <summary>
		/// Every library row returns Guid.Empty, so the result set's comparer treats rows with the
		/// same title and company as one entry, whatever their version.
		/// </summary>
		internal override Guid ObjectGuid
		{
			get { return Guid.Empty; }
		}
	}
}
