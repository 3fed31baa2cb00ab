/*
 * Presents the libraries of the control's library manager as a tree table: libraries at the root,
 * with each node expanding into the libraries it depends on. Nodes store only an item id and look
 * the item up through the model on every access, so rendering reflects the manager's current
 * state. Reload rebuilds the roots, while AddItem, ModifyItem and RemoveItem keep individual roots
 * in sync by id. FindNode walks the expanded tree and guards against dependency cycles. Column
 * values come from LibraryTreeNode.GetValue, whose column indices must follow the order in which
 * the constructor adds columns, and the renderers grey out system libraries.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.LibManObject;
using System.Diagnostics;
using PELTELOR.ElreVia.Core;
using System.Drawing;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.LibManEditor
{
	#region class LibraryTreeModel
	internal class LibraryTreeModel : AbstractTreeTableModel
	{
		private LibManControl _control;

		public LibraryTreeModel(LibManControl control)
		{
			if (control == null)
				throw new ArgumentNullException("control");

			_control = control;
			
			// create columns:
			this.UnderlyingModel.AddColumn(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ColumnName"), System.Windows.Forms.HorizontalAlignment.Left, new LibraryNameTreeTableViewRender(this), IconTextBoxTreeTableViewEditor.TextBox, false);
			this.UnderlyingModel.AddColumn(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ColumnNamespace"), System.Windows.Forms.HorizontalAlignment.Left, new LibraryNamespaceTreeTableViewRenderer(this), TextBoxTreeTableViewEditor.TextBox, false);
			// The effective-version column exists only when simplified handling is off, and it
			// sits at the index GetValue treats as the effective version.
			if (!Common.EnableSimplifiedLibraryHandling)
				this.UnderlyingModel.AddColumn(SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "ColumnEffectiveVersion"), System.Windows.Forms.HorizontalAlignment.Left, new LibraryNamespaceTreeTableViewRenderer(this), TextBoxTreeTableViewEditor.TextBox, false);

			// nothing else to do.			
		}

		#region Reloading items
		/// <summary>
		/// Goes through AddItem for every item, so the system-library filter is applied on reload
		/// too.
		/// </summary>
		public void Reload()
		{
			this.UnderlyingModel.ClearRootNodes();

			ILibManObject lmo = GetLibManObject();
			foreach (ILibManItem item in lmo)
			{
				AddItem(item.Id);
			}
		}
		#endregion

		#region Adding items
		/// <summary>
		/// A node is left out only when all three hold: it is a system library, hiding is enabled,
		/// and it is available. Unavailable system libraries therefore stay visible. Because root
		/// nodes have a null parent, SystemLibrary looks only at the item's own flag here.
		/// </summary>
		public void AddItem(long nItemId)
		{
			LibraryTreeNode node = new LibraryTreeNode(this, null, nItemId);
			if (!node.SystemLibrary || !Common.HideSystemLibraries || !node.Available)
				this.UnderlyingModel.AddRootNode(node);
		}
		#endregion

		#region Modifying items
		/// <summary>
		/// Searches root nodes only and raises a change for the first root with the id. An id found
		/// only among dependencies, or not at all, raises nothing.
		/// </summary>
		public void ModifyItem(long nItemId)
		{
			for (int i = 0; i < this.UnderlyingModel.Sentinel.ChildCount; i++)
			{
				LibraryTreeNode node = this.UnderlyingModel.Sentinel.GetChild(i) as LibraryTreeNode;
				Debug.Assert(node != null);
				if (node.ItemId == nItemId)
				{
					this.RaiseChanged(new TreeTableModelEventArgs(null, i, node));
					return;
				}
			}
		}
		#endregion

		#region Removing items
		/// <summary>
		/// Returns a neighbouring root after removal: the node that moved into the freed index,
		/// otherwise the one before it, otherwise null. For roots [A,B,C], removing C (index 2)
		/// returns B, and removing A returns B, which is now at index 0.
		/// </summary>
		public LibraryTreeNode RemoveItem(long nItemId)
		{
			for (int i = this.UnderlyingModel.Sentinel.ChildCount - 1; i >= 0; i--)
			{
				LibraryTreeNode node = this.UnderlyingModel.Sentinel.GetChild(i) as LibraryTreeNode;
				Debug.Assert(node != null);
				if (node.ItemId == nItemId)
				{
					this.UnderlyingModel.RemoveRootNode(i);
					if(i < this.UnderlyingModel.Sentinel.ChildCount)
						return this.UnderlyingModel.Sentinel.GetChild(i) as LibraryTreeNode;
					else if (i > 0)
						return this.UnderlyingModel.Sentinel.GetChild(i-1) as LibraryTreeNode;
					else
						return null;
				}
			}

			// no item found:
			return null;
		}
		#endregion

		#region Finding items
		/// <summary>
		/// Each search starts with a fresh set of visited ids.
		/// </summary>
		public LibraryTreeNode FindNode(long nItemId)
		{
			LHashSet<long> hsVisitedItemIds = new LHashSet<long>();

			return FindNode(null, nItemId, hsVisitedItemIds);
		}
		/// <summary>
		/// Checks every direct child before recursing, so a match one level down is returned before
		/// deeper ones within this parent. Reading ChildCount and GetChild makes nodes load their
		/// dependencies.
		/// </summary>
		private LibraryTreeNode FindNode(ITreeTableNode parentNode, long nItemId, ISet<long> visitedItemIds)
		{
			if (parentNode == null)
				parentNode = this.UnderlyingModel.Sentinel;

			for (int i = 0; i < parentNode.ChildCount; i++)
			{
				LibraryTreeNode node = parentNode.GetChild(i) as LibraryTreeNode;
				if (node != null && node.ItemId == nItemId)
					return node;
			}

			for (int i = 0; i < parentNode.ChildCount; i++)
			{
				LibraryTreeNode node = parentNode.GetChild(i) as LibraryTreeNode;
				// The id is recorded before descending, so a library reached again through a
				// shared dependency or a cycle is not expanded a second time, and the recursion
				// ends.
				if (!visitedItemIds.Contains(node.ItemId))
					visitedItemIds.Add(node.ItemId);
				else
					continue;

				if (node != null && node.ItemId == nItemId)
					return node;

				node = FindNode(node, nItemId, visitedItemIds);
				if (node != null)
					return node;
			}

			return null;
		}
		#endregion


		#region Helper functions
		/// <summary>
		/// Every LibraryTreeNode.Item lookup goes through here.
		/// </summary>
		internal ILibManObject GetLibManObject()
		{
			return _control.GetLibManObject(false);
		}
		#endregion
	}
	#endregion

	#region class LibraryTreeNode
	/// <summary>
	/// A node's identity is its item id. The item itself is resolved on demand, and children are
	/// built from the item's dependencies when requested.
	/// </summary>
	internal class LibraryTreeNode : ITreeTableNode
	{
		#region Entity
		private LibraryTreeModel _model;
		private LibraryTreeNode _parentNode;
		private long _nItemId;
		/// <summary>
		/// Null until children are first requested. An empty array means there are no visible
		/// dependencies or the load failed.
		/// </summary>
		private LibraryTreeNode[] _childNodes;
		#endregion

		#region Constructor
		public LibraryTreeNode(LibraryTreeModel model, LibraryTreeNode parentNode, long nItemId)
		{
			if (model == null)
				throw new ArgumentNullException("model");

			_model = model;
			_parentNode = parentNode;
			_nItemId = nItemId;
		}
		#endregion

		#region Equals, GetHashCode
		/// <summary>
		/// Equality uses only the id, so nodes for the same library under different parents compare
		/// equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			LibraryTreeNode other = obj as LibraryTreeNode;
			return other != null && _nItemId == other._nItemId;
		}
		public override int GetHashCode()
		{
			return _nItemId.GetHashCode();
		}
		#endregion

		#region Item stuff
		public long ItemId
		{
			get { return _nItemId; }
		}
		/// <summary>
		/// Looked up by id on each access. It can be null if the item no longer exists, and callers
		/// check for that.
		/// </summary>
		public ILibManItem Item
		{
			get
			{
				ILibManObject lmo = _model.GetLibManObject();
				Debug.Assert(lmo != null);
				return lmo.Find(_nItemId);
			}
		}
		/// <summary>
		/// True if the item or any ancestor node's item is a system library, so dependencies
		/// beneath a system library are also shown grey.
		/// </summary>
		public bool SystemLibrary
		{
			get
			{
				ILibManItem item = Item;
				if (item == null)
					return false;
				if (item.SystemLibrary)
					return true;
				return Parent is LibraryTreeNode && ((LibraryTreeNode)Parent).SystemLibrary;
			}
		}
		/// <summary>
		/// Loads the item. It counts as available if a file reference resolved or it is a
		/// placeholder that needs no resolution. Any exception from loading yields false.
		/// </summary>
		public bool Available
		{
			get
			{
				ILibManItem item = Item;
				if (item == null)
					return false;
				try
				{
					item.Load();
					bool bResolutionNotRequired = item is IPlaceholderLibManItem3 && ((IPlaceholderLibManItem3)item).ResolutionNotRequired;
					return item.FileReference != null || bResolutionNotRequired;
				}
				catch
				{
					return false;
				}
			}
		}
		#endregion

		#region Images
		private static Image s_imageManagedLibrary;
		private static Image s_imageUnmanagedLibrary;
		private static Image s_imageUnavailableLibrary;
		private static Image s_imageUnlicensedLibrary;
		private static Image s_imageDependentLibrary;
		private static Image s_imageConvertedLibrary;

		/// <summary>
		/// Runs once for the type and converts each icon into an image used in name cells.
		/// </summary>
		static LibraryTreeNode()
		{
			Icon iconManagedLibrary = SystemInstances.Engine.ResourceManager.GetIcon(typeof(LibraryTreeNode), "PELTELOR.ElreVia.LibManEditor.Resources.ManagedLibrary.ico");
			Icon iconUnmanagedLibrary = SystemInstances.Engine.ResourceManager.GetIcon(typeof(LibraryTreeNode), "PELTELOR.ElreVia.LibManEditor.Resources.UnmanagedLibrary.ico");
			Icon iconUnavailableLibrary = SystemInstances.Engine.ResourceManager.GetIcon(typeof(LibraryTreeNode), "PELTELOR.ElreVia.LibManEditor.Resources.UnavailableLibrary.ico");
			Icon iconUnlicensedLibrary = SystemInstances.Engine.ResourceManager.GetIcon(typeof(LibraryTreeNode), "PELTELOR.ElreVia.LibManEditor.Resources.UnlicensedLibrary.ico");
			Icon iconDependentLibrary = SystemInstances.Engine.ResourceManager.GetIcon(typeof(LibraryTreeNode), "PELTELOR.ElreVia.LibManEditor.Resources.DependentLibrary.ico");
			Icon iconConvertedLibrary = SystemInstances.Engine.ResourceManager.GetIcon(typeof(LibraryTreeNode), "PELTELOR.ElreVia.LibManEditor.Resources.ConvertedLibrary.ico");

			s_imageManagedLibrary = Bitmap.FromHicon(iconManagedLibrary.Handle);
			s_imageUnmanagedLibrary = Bitmap.FromHicon(iconUnmanagedLibrary.Handle);
			s_imageUnavailableLibrary = Bitmap.FromHicon(iconUnavailableLibrary.Handle);
			s_imageUnlicensedLibrary = Bitmap.FromHicon(iconUnlicensedLibrary.Handle);
			s_imageDependentLibrary = Bitmap.FromHicon(iconDependentLibrary.Handle);
			s_imageConvertedLibrary = Bitmap.FromHicon(iconConvertedLibrary.Handle);
		}
		#endregion


		#region ITreeTableNode Members

		/// <summary>
		/// Before children are built, this reports true without loading anything, so the node can
		/// be offered for expansion. Afterwards it reflects the real count.
		/// </summary>
		public bool HasChildren
		{
			get { return _childNodes == null || _childNodes.Length > 0; }
		}

		/// <summary>
		/// FillChildNodes rebuilds the array on every call, so the count follows the item's current
		/// dependencies.
		/// </summary>
		public int ChildCount
		{
			get
			{
				FillChildNodes();
				Debug.Assert(_childNodes != null);
				return _childNodes.Length;
			}
		}

		/// <summary>
		/// These match the order of the AddColumn calls in the LibraryTreeModel constructor.
		/// </summary>
		const int COLIDX_NAME = 0;
		const int COLIDX_NAMESPACE = 1;
		const int COLIDX_EFFECTIVEVERSION = 2;

		public object GetValue(int nColumnIndex)
		{
			ILibManItem item = Item;
			switch (nColumnIndex)
			{
				case COLIDX_NAME:
					Image iconImage = null;
					
					// determine available:
					bool bAvailable;
					// With ILibManItem2, a null result from TryLoad means the item loaded.
					// Otherwise Load must not throw. A null item counts as unavailable.
					try
					{
						ILibManItem2 itemEx = item as ILibManItem2;
						if (itemEx != null)
							bAvailable = itemEx.TryLoad() == null;
						else if (item != null)
						{
							item.Load();
							bAvailable = true;
						}
						else
							bAvailable = false;
					}
					catch
					{
						bAvailable = false;
					}

					// determine licensed:
					IManagedLibrary ml = null;
					if (item is IManagedLibManItem)
						ml = ((IManagedLibManItem)item).ManagedLibrary;
					else if (item is IPlaceholderLibManItem)
						ml = ((IPlaceholderLibManItem)item).EffectiveResolution;
					bool bCheckLicenseOnly = Item is IPlaceholderLibManItem3 && ((IPlaceholderLibManItem3)Item).ResolutionNotRequired;
					// Libraries that do not implement IManagedLibrary3 are treated as licensed.
					bool bLicensed = ml is IManagedLibrary3 ? ((IManagedLibrary3)ml).CheckLicense() : true;

					// determine icon:
					if (!bAvailable && !bCheckLicenseOnly)
						iconImage = s_imageUnavailableLibrary;
					else if (!bLicensed)
						iconImage = s_imageUnlicensedLibrary;
					else if (_parentNode != null)
						iconImage = s_imageDependentLibrary;
					else if (item is IManagedLibManItem)
						iconImage = s_imageManagedLibrary;
					else if (item is IUnmanagedLibManItem)
						iconImage = s_imageUnmanagedLibrary;
					else if (item is IConvertedLibManItem)
						iconImage = s_imageConvertedLibrary;
					else if (item is IPlaceholderLibManItem)
						iconImage = s_imageManagedLibrary;

					// When ml exists, the label is its title followed by its company in
					// parentheses, for example "Core (Acme)"; otherwise the item's own text is
					// used.
					if (Common.EnableSimplifiedLibraryHandling)
					{
						string strName;
						if (ml != null)
							strName = string.Format("{0} ({1})", ml.Title, ml.Company);
						else
							strName = item != null ? item.ToString() : string.Empty;
						return new IconLabelTreeTableViewCellData(iconImage, strName);
					}
					else
						return new IconLabelTreeTableViewCellData(iconImage, item != null ? item.ToString() : string.Empty);


				case COLIDX_NAMESPACE:
					return item != null ? item.Namespace : string.Empty;

				// Shows the version of the managed library or of the placeholder's resolution, and
				// an empty string when neither exists.
				case COLIDX_EFFECTIVEVERSION:
					if (item is IManagedLibManItem && ((IManagedLibManItem)item).ManagedLibrary != null)
						return ((IManagedLibManItem)item).ManagedLibrary.Version.ToString();
					else if (item is IPlaceholderLibManItem && ((IPlaceholderLibManItem)item).EffectiveResolution != null)
						return ((IPlaceholderLibManItem)item).EffectiveResolution.Version.ToString();
					else
						return string.Empty;

				default:
					throw new ArgumentOutOfRangeException("nColumnIndex");
			}
		}
		/// <summary>
		/// No cell is editable, which matches IsEditable.
		/// </summary>
		public void SetValue(int nColumnIndex, object value)
		{
			throw new InvalidOperationException("The specified cell is not modifiable.");
		}

		/// <summary>
		/// Matches by id and returns the first position found. A node that is not a
		/// LibraryTreeNode, or is not among the children, gives -1.
		/// </summary>
		public int GetIndex(ITreeTableNode node)
		{
			FillChildNodes();
			Debug.Assert(_childNodes != null);

			LibraryTreeNode node2 = node as LibraryTreeNode;
			if (node2 != null)
			{
				for (int i = 0; i < _childNodes.Length; i++)
				{
					if (_childNodes[i].ItemId == node2.ItemId)
						return i;
				}
			}

			return -1;
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			FillChildNodes();
			Debug.Assert(_childNodes != null);

			LibraryTreeNode node = _childNodes[nIndex1];
			_childNodes[nIndex1] = _childNodes[nIndex2];
			_childNodes[nIndex2] = node;
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			FillChildNodes();
			Debug.Assert(_childNodes != null);
			return _childNodes[nIndex];
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		public ITreeTableNode Parent
		{
			get { return _parentNode; }
		}
		#endregion

		#region Helper functions
		/// <summary>
		/// Any exception, including one caused by a null Item, leaves an empty array, so the node
		/// shows no children instead of failing.
		/// </summary>
		private void FillChildNodes()
		{
			try
			{
				Item.Load();
				LList<ILibManItem> dependencies = new LList<ILibManItem>(Item.GetDependencies());

				// Removing from the end keeps RemoveAt from shifting entries that have not been
				// checked yet.
				for (int i = dependencies.Count - 1; i >= 0; i--)
				{
					if (dependencies[i] is IExtendedLibManItemAttributes && ((IExtendedLibManItemAttributes)dependencies[i]).HideWhenReferencedAsDependency)
						dependencies.RemoveAt(i);
				}

				_childNodes = new LibraryTreeNode[dependencies.Count];
				// Each child gets this node as its parent, which SystemLibrary and the dependent
				// icon depend on.
				for (int i = 0; i < dependencies.Count; i++)
					_childNodes[i] = new LibraryTreeNode(_model, this, dependencies[i].Id);
			}
			catch
			{
				// could not load... don't fill child nodes:
				_childNodes = new LibraryTreeNode[0];
			}
		}
		#endregion
	}
	#endregion

	#region class LibraryNameTreeTableViewRender
	internal class LibraryNameTreeTableViewRender : IconLabelTreeTableViewRenderer
	{
		private LibraryTreeModel _model;

		public LibraryNameTreeTableViewRender(LibraryTreeModel model)
			: base(false)
		{
			if (model == null)
				throw new ArgumentNullException("model");
			_model = model;
		}

		/// <summary>
		/// Grey for system libraries, including inherited ones. Black for everything else,
		/// including view nodes that do not map to a LibraryTreeNode.
		/// </summary>
		protected override Brush GetForeColorBrush(TreeTableViewNode node, int nColumnIndex)
		{
			LibraryTreeNode treeNode = node.View.GetModelNode(node) as LibraryTreeNode;
			if (treeNode != null && treeNode.SystemLibrary)
				return new SolidBrush(Color.Gray);
			else
				return new SolidBrush(Color.Black);
		}
	}
	#endregion

	#region class LibraryNamespaceTreeTableViewRenderer
	internal class LibraryNamespaceTreeTableViewRenderer : LabelTreeTableViewRenderer
	{
		private LibraryTreeModel _model;

		public LibraryNamespaceTreeTableViewRenderer(LibraryTreeModel model)
			: base(false)
		{
			if (model == null)
				throw new ArgumentNullException("model");
			_model = model;
		}

		/// <summary>
		/// Uses the same colouring as the name column, so a row's columns stay consistent.
		/// </summary>
		protected override Brush GetForeColorBrush(TreeTableViewNode node, int nColumnIndex)
		{
			LibraryTreeNode treeNode = node.View.GetModelNode(node) as LibraryTreeNode;
			if (treeNode != null && treeNode.SystemLibrary)
				return new SolidBrush(Color.Gray);
			else
				return new SolidBrush(Color.Black);
		}
	}
	#endregion
}
