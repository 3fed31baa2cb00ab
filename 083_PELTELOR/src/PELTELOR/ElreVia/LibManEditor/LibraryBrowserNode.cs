/*
 * Defines the read-only two-column row nodes that the library browser models place in their tree
 * table. Column 0 shows icon and text data from GetPrimaryNodeData, and column 1 shows a string
 * from GetSecondaryNodeData. Subclasses supply Children (null for a leaf) and Parent. The
 * full-text search layer adds a match type and a version-based quality comparison, and provides
 * the leaf row that stands for a whole matching library.
 */
namespace PELTELOR.ElreVia.LibManEditor
{
	using PELTELOR.ElreVia.Core;
	using PELTELOR.ElreVia.Controls.Controls;
	using PELTELOR.ElreVia.LibManObject;

	using System;
	using System.Collections.Generic;
	using System.Drawing;


	/// <summary>
	/// The library identity is fixed at construction. The child list, if any, is supplied by
	/// subclasses, and every tree operation here treats a null Children as a leaf with no children.
	/// </summary>
	internal abstract class AbstractLibraryBrowserTreeTableNode : ITreeTableNode2
	{
		internal string LibraryTitle
		{
			get;
			private set;
		}

		internal Version LibraryVersion
		{
			get;
			private set;
		}

		internal string LibraryCompany
		{
			get;
			private set;
		}

		internal string LibraryDisplayName
		{
			get;
			private set;
		}

		internal Guid ObjectGuid
		{
			get;
			private set;
		}


		protected AbstractLibraryBrowserTreeTableNode(
			string libraryTitle, Version libraryVersion, string libraryCompany, Guid objectGuid)
		{
			this.LibraryTitle = libraryTitle;
			this.LibraryVersion = libraryVersion;
			this.LibraryCompany = libraryCompany;
			this.ObjectGuid = objectGuid;

			if (this.LibraryTitle != null && this.LibraryVersion != null && this.LibraryCompany != null)
				this.LibraryDisplayName = string.Format("{0}, {1} ({2})", this.LibraryTitle, this.LibraryVersion, this.LibraryCompany);
			else
				this.LibraryDisplayName = null;
		}


		internal abstract LibraryBrowserPrimaryNodeData GetPrimaryNodeData();


		public string GetToolTipText(int nColumnIndex)
		{
			if (nColumnIndex == 0)
				return GetPrimaryNodeData().ToolTipText;

			return null;
		}



		public int ChildCount
		{
			get
			{
				if (this.Children == null)
					return 0;
				return this.Children.Count;
			}
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			if (this.Children != null)
				return this.Children[nIndex];

			// A node without a child list has no valid index, so any index is out of range.
			throw new ArgumentOutOfRangeException("nIndex");
		}

		public int GetIndex(ITreeTableNode node)
		{
			if (this.Children == null)
				return -1;

			// Only library browser nodes can be found in the child list; any other node type
			// yields -1.
			AbstractLibraryBrowserTreeTableNode lbtn = node as AbstractLibraryBrowserTreeTableNode;
			if (lbtn == null)
				return -1;

			return this.Children.IndexOf(lbtn);
		}

		public object GetValue(int nColumnIndex)
		{
			switch (nColumnIndex)
			{
				case 0:
					return GetPrimaryNodeData();

				case 1:
					return GetSecondaryNodeData();

				default:
					throw new ArgumentOutOfRangeException("nColumnIndex");
			}
		}

		protected abstract string GetSecondaryNodeData();


		internal abstract IList<AbstractLibraryBrowserTreeTableNode> Children
		{
			get;
		}

		public bool HasChildren
		{
			get
			{
				return this.Children != null && this.Children.Count > 0;
			}
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		public void SetValue(int nColumnIndex, object value)
		{
			// Every row is read-only: IsEditable returns false for all columns, and a write
			// throws.
			throw new InvalidOperationException("This node is read-only.");
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			if (this.Children != null)
			{
				AbstractLibraryBrowserTreeTableNode lbtn1 = this.Children[nIndex1];
				this.Children[nIndex1] = this.Children[nIndex2];
				this.Children[nIndex2] = lbtn1;
				return;
			}

			// Swapping is only possible on a node that has a child list.
			throw new ArgumentOutOfRangeException("nIndex1");
		}


		public abstract ITreeTableNode Parent
		{
			get;
		}
	}

	/// <summary>
	/// Adds the match type to a search row and defines how two rows for the same target are ranked,
	/// which ResultSet uses to keep one entry.
	/// </summary>
	internal abstract class AbstractFullTextSearchLibraryBrowserTreeTableNode : AbstractLibraryBrowserTreeTableNode
	{
		internal FullTextSearchMatchType Match
		{
			get;
			private set;
		}


		protected AbstractFullTextSearchLibraryBrowserTreeTableNode(
			string libraryTitle, Version libraryVersion, string libraryCompany, Guid objectGuid, FullTextSearchMatchType match)
			:base(libraryTitle, libraryVersion, libraryCompany, objectGuid)
		{
			this.Match = match;
		}



		/// <summary>
		/// Different means the rows compete for nothing (other node type, title or company).
		/// Otherwise, Better and Worse describe this row's library version against the other row's,
		/// and equal versions give Equal.
		/// </summary>
		internal virtual FullTextSearchQualityComparison CompareQuality(AbstractFullTextSearchLibraryBrowserTreeTableNode node)
		{
			if (this.GetType() != node.GetType())
				return FullTextSearchQualityComparison.Different;

			if (this.LibraryTitle != node.LibraryTitle)
				return FullTextSearchQualityComparison.Different;

			if (this.LibraryCompany != node.LibraryCompany)
				return FullTextSearchQualityComparison.Different;

			if (this.LibraryVersion > node.LibraryVersion)
				return FullTextSearchQualityComparison.Better;
			else if (this.LibraryVersion < node.LibraryVersion)
				return FullTextSearchQualityComparison.Worse;

			return FullTextSearchQualityComparison.Equal;
		}


		internal override IList<AbstractLibraryBrowserTreeTableNode> Children
		{
			// Search results are leaves, which keeps the result list flat.
			get { return null; }
		}


		// only necessary because AbstractLibraryBrowserTreeTableNode is used here for both result and category tree
		public override ITreeTableNode Parent
		{
			get { return null; }
		}
	}


	internal class FullTextSearchLibraryResultTreeTableNode : AbstractFullTextSearchLibraryBrowserTreeTableNode
	{
		/// <summary>
		/// Loaded once for the type and shared by every library result row.
		/// </summary>
		private static readonly Icon ICON_LIBRARY = SystemInstances.Engine.ResourceManager.GetIcon(typeof(FullTextSearchLibraryResultTreeTableNode), "PELTELOR.ElreVia.LibManEditor.Resources.ManagedLibrary.ico");


		/// <summary>
		/// Library rows carry Guid.Empty as the object GUID, so all rows for one library title and
		/// company share a ResultSet key.
		/// </summary>
		internal FullTextSearchLibraryResultTreeTableNode(string libraryTitle, Version libraryVersion, string libraryCompany,
			FullTextSearchMatchType match)
			: base(libraryTitle, libraryVersion, libraryCompany, Guid.Empty, match) { }


		internal override LibraryBrowserPrimaryNodeData GetPrimaryNodeData()
		{
			// The title is shown in bold, with empty detail text and no tooltip; the secondary
			// column stays blank.
			return new LibraryBrowserPrimaryNodeData(ICON_LIBRARY, this.LibraryTitle, string.Empty, null, System.Drawing.FontStyle.Bold);
		}

		protected override string GetSecondaryNodeData()
		{
			return string.Empty;
		}
	}
}
