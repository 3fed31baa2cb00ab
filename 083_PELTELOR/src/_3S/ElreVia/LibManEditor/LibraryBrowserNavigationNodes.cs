/*
 * Defines the read-only, single-column nodes of the library browser tree. Category nodes can nest
 * and can hold title-company or title-version-company nodes; title-company nodes hold version
 * nodes; the other two kinds are leaves. Each parent keeps an ordered child list for the view plus
 * dictionaries keyed by formatted strings, so the Add methods return an existing child instead of
 * a duplicate and raise the model's insert event only for new children. Removal runs upward: a
 * leaf asks its parent to drop it, and a parent left empty removes itself from its own parent or,
 * as a root, through LibraryBrowserModel.Remove.
 */
using System;
using System.Collections.Generic;
using System.Text;

using PELTELOR.ElreVia.Controls;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Utilities;
using PELTELOR.ElreVia.LibManObject;

namespace PELTELOR.ElreVia.LibManEditor
{
	/// <summary>
	/// Common base holding the model, the parent and the ordered children; the child list order is
	/// what GetChild and GetIndex index into.
	/// </summary>
	internal abstract class AbstractLibraryNode: ITreeTableNode
	{
		protected LibraryBrowserModel _model;
		protected ITreeTableNode _parent;
		
		protected LList<ITreeTableNode> _childNodes = new LList<ITreeTableNode>();
		
		/// <summary>
		/// model is required because the Add and Remove methods raise its events; parent is null
		/// for root nodes.
		/// </summary>
		public AbstractLibraryNode(LibraryBrowserModel model, ITreeTableNode parent)
		{
			if (model == null)
			{
				throw new ArgumentNullException(@"model");
			}
			_model = model;
			
			_parent = parent;
		}
		
		#region ITreeTableNode Membe

		/// <summary>
		/// Only column 0 exists; the subclasses throw ArgumentOutOfRangeException for any other
		/// index.
		/// </summary>
		public abstract object GetValue(int nColumnIndex);

		public int ChildCount
		{
			get
			{
				return _childNodes.Count;
			}
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			return _childNodes[nIndex];
		}

		public int GetIndex(ITreeTableNode node)
		{
			return _childNodes.IndexOf(node);
		}

		public bool HasChildren
		{
			get
			{
				return _childNodes.Count > 0;
			}
		}

		public bool IsEditable(int nColumnIndex)
		{
			return false;
		}

		public ITreeTableNode Parent
		{
			get { return _parent; }
		}

		public void SetValue(int nColumnIndex, object value)
		{
			throw new InvalidOperationException("This node is read-only.");
		}
		
		/// <summary>
		/// Swaps two entries in place; the lookup dictionaries are keyed by string, not by index,
		/// so they stay valid.
		/// </summary>
		public void SwapChildren(int nIndex1, int nIndex2)
		{
			ITreeTableNode temp = _childNodes[nIndex1];
			_childNodes[nIndex1] = _childNodes[nIndex2];
			_childNodes[nIndex2] = temp;
		}
		
		#endregion
	}
	
	internal class LibraryCategoryNode : AbstractLibraryNode
	{
		#region Static Methods/Fields

		// The string we put as category if library.Category is null.
		private static readonly string MISCELLANEOUS
			= SystemInstances.Engine.ResourceManager.GetString(typeof(Strings), "Miscellaneous");

		#endregion
		
		#region Fields
		
		/// <summary>
		/// Display text, which is the Miscellaneous text when the raw category is null or empty.
		/// </summary>
		private string _stCategory;

		// The key this node has in its parent's _childCategoryNodes.
		private string _stCategoryKey;

		// Only contains LibraryCategoryNodes.
		private LDictionary<string, LibraryCategoryNode> _childCategoryNodes
			= new LDictionary<string, LibraryCategoryNode>();
		
		// Only contains LibraryTitleCompanyNodes.
		private LDictionary<string, LibraryTitleCompanyNode> _childTitleCompanyNodes
			= new LDictionary<string, LibraryTitleCompanyNode>();

		// Only contains LibraryTitleVersionCompanyNodes.
		private LDictionary<string, LibraryTitleVersionCompanyNode> _childTitleVersionCompanyNodes
			= new LDictionary<string, LibraryTitleVersionCompanyNode>();
		
		#endregion
		
		#region Constructors

		/// <summary>
		/// parent is null for a root category created by the model.
		/// </summary>
		public LibraryCategoryNode(LibraryBrowserModel model, LibraryCategoryNode parent, string stCategory)
			: base(model, parent)
		{
			_stCategory = String.IsNullOrEmpty(stCategory) ?
				MISCELLANEOUS
				: stCategory;
			// Keeps the raw value, such as the empty string, so the parent can find its dictionary
			// key even when the display text differs.
			_stCategoryKey = stCategory;
		}
		
		#endregion
		
		#region Public Methods
		
		public string Category
		{
			get
			{
				return _stCategory;
			}
		}

		// Add a LibraryCategoryNode.
		public LibraryCategoryNode AddCategory(string stCategory)
		{
			LibraryCategoryNode child;
			// Get-or-create: a new child is appended, and the insert event carries its index,
			// Count-1.
			if (!_childCategoryNodes.TryGetValue(stCategory, out child))
			{
				child = new LibraryCategoryNode(_model, this, stCategory);
				_childCategoryNodes[stCategory] = child;
				_childNodes.Add(child);
				_model.RaiseInserted(
					new TreeTableModelEventArgs(this, _childNodes.Count-1, child));
			}
			return child;
		}

		// Add a LibraryTitleCompanyNode.
		public LibraryTitleCompanyNode AddTitleCompany(string stTitle, string stCompany)
		{
			// This key format must match the one Remove rebuilds from Title and Company.
			string s = string.Format(@"{0} ({1})", stTitle, stCompany);
			LibraryTitleCompanyNode child;
			if (!_childTitleCompanyNodes.TryGetValue(s, out child))
			{
				child = new LibraryTitleCompanyNode(_model, this, stTitle, stCompany);
				_childTitleCompanyNodes[s] = child;
				_childNodes.Add(child);
				_model.RaiseInserted(
					new TreeTableModelEventArgs(this, _childNodes.Count-1, child));
			}
			return child;
		}

		// Add a LibraryTitleVersionCompanyNode.
		public LibraryTitleVersionCompanyNode AddTitleVersionCompany(
			string stTitle,
			string stVersion,
			string stCompany,
			IManagedLibrary library,
			IManagedLibraryRepository repos)
		{
			// Uses the same key format as Remove; for a repeated key, the library and repository
			// from the first call are kept.
			string s = string.Format(@"{0}, {1} ({2})", stTitle, stVersion, stCompany);
			LibraryTitleVersionCompanyNode child;
			if (!_childTitleVersionCompanyNodes.TryGetValue(s, out child))
			{
				child = new LibraryTitleVersionCompanyNode(_model, this, stTitle, stVersion, stCompany, library, repos, false);
				_childTitleVersionCompanyNodes[s] = child;
				_childNodes.Add(child);
				_model.RaiseInserted(
					new TreeTableModelEventArgs(this, _childNodes.Count-1, child));
			}
			return child;
		}
		
		/// <summary>
		/// Removes one child by reference, drops its dictionary entry and raises the remove event
		/// with the index the child had. If that leaves this node empty, it removes itself from its
		/// parent category or, when it is a root, from the model, so emptiness cascades up the
		/// tree. The empty check also runs when ttn was not a child here.
		/// </summary>
		public void Remove(ITreeTableNode ttn)
		{
			for (int i = _childNodes.Count-1; i >= 0; i--)
			{
				if (_childNodes[i] == ttn)
				{
					_childNodes.RemoveAt(i);

					if (ttn is LibraryTitleCompanyNode)
					{
						string stKey = string.Format(@"{0} ({1})",
							((LibraryTitleCompanyNode) ttn).Title,
							((LibraryTitleCompanyNode) ttn).Company);
						_childTitleCompanyNodes.Remove(stKey);
					}
					else if (ttn is LibraryCategoryNode)
					{
						_childCategoryNodes.Remove(((LibraryCategoryNode) ttn)._stCategoryKey);
					}
					else if (ttn is LibraryTitleVersionCompanyNode)
					{
						string stKey = string.Format(@"{0}, {1} ({2})",
							((LibraryTitleVersionCompanyNode) ttn).Title,
							((LibraryTitleVersionCompanyNode) ttn).Version,
							((LibraryTitleVersionCompanyNode) ttn).Company);
						_childTitleVersionCompanyNodes.Remove(stKey);
					}
					
					_model.RaiseRemoved(
						new TreeTableModelEventArgs(this, i, ttn));

					break;
				}
			}
			
			if (_childNodes.Count == 0)
			{
				if (_parent != null)
				{
					if (_parent is LibraryCategoryNode)
					{
						((LibraryCategoryNode)_parent).Remove(this);
					}
				}
				else
				{
					_model.Remove(this);
				}
			}
		}
		
		#endregion

		#region ITreeTableNode Member

		/// <summary>
		/// Returns the display text, not the raw key.
		/// </summary>
		public override object GetValue(int nColumnIndex)
		{
			if (nColumnIndex == 0)
			{
				return _stCategory;
			}
			throw new ArgumentOutOfRangeException(@"nColumnIndex");
		}
		
		#endregion
	}
	
	/// <summary>
	/// Groups the versions of one title and company; its children are LibraryVersionNodes keyed by
	/// version string, including "*".
	/// </summary>
	internal class LibraryTitleCompanyNode : AbstractLibraryNode
	{
		#region Fields
		
		private string _stTitle;
		private string _stCompany;
		
		private LDictionary<string, LibraryVersionNode> _childVersionNodes
			= new LDictionary<string, LibraryVersionNode>();
		#endregion
		
		#region Constructors
		
		public LibraryTitleCompanyNode(LibraryBrowserModel model, ITreeTableNode parent, string stTitle, string stCompany)
			: base(model, parent)
		{
			_stTitle = stTitle;
			_stCompany = stCompany;
		}
		#endregion
		
		#region Public Methods
		
		public string Title
		{
			get
			{
				return _stTitle;
			}
		}

		public string Company
		{
			get
			{
				return _stCompany;
			}
		}

		/// <summary>
		/// Get-or-create by version string, so a second "*" request returns the existing node.
		/// </summary>
		public LibraryVersionNode AddVersion(string stVersion, IManagedLibrary library, IManagedLibraryRepository repos)
		{
			LibraryVersionNode child;
			if (!_childVersionNodes.TryGetValue(stVersion, out child))
			{
				child = new LibraryVersionNode(_model, this, stVersion, library, repos);
				_childVersionNodes[stVersion] = child;
				_childNodes.Add(child);
				_model.RaiseInserted(
					new TreeTableModelEventArgs(this, _childNodes.Count-1, child));
			}
			return child;
		}
		
		/// <summary>
		/// Removes the given version child, then removes this node too when no children remain or
		/// only the "*" entry is left. For example, with children "1.0" and "*", removing "1.0"
		/// leaves only "*", so the whole title-company node goes.
		/// </summary>
		public void Remove(LibraryVersionNode lvn)
		{
			int i;
			for (i = _childNodes.Count-1; i >= 0; i--)
			{
				// Compare object identity...
				if (_childNodes[i] == lvn)
				{
					_childNodes.RemoveAt(i);
					// The dictionary is keyed by the same version string that was passed to
					// AddVersion.
					_childVersionNodes.Remove(lvn.Version);
					_model.RaiseRemoved(
						new TreeTableModelEventArgs(this, i, lvn));
					break;
				}
			}
			
			bool bRemoveMe = false;
			
			if (_childNodes.Count == 0)
			{
				bRemoveMe = true;
			}
			else if (_childNodes.Count == 1)
			{
				LibraryVersionNode lvnLast = _childNodes[0] as LibraryVersionNode;
				if (lvnLast != null && lvnLast.Version == "*")
				{
					bRemoveMe = true;
				}
			}
			
			if (bRemoveMe)
			{
				// Remove this node from parent
				if (_parent != null)
				{
					// A title-company node's parent is either null, as a flat root, or a category.
					if (_parent is LibraryCategoryNode)
					{
						((LibraryCategoryNode)_parent).Remove(this);
					}
				}
				else
				{
					_model.Remove(this);
				}
			}
		}
		#endregion
		
		#region ITreeTableNode Member

		public override object GetValue(int nColumnIndex)
		{
			if (nColumnIndex == 0)
			{
				return string.Format(@"{0} ({1})", _stTitle, _stCompany);
			}
			throw new ArgumentOutOfRangeException(@"nColumnIndex");
		}
		#endregion
	}
	
	/// <summary>
	/// Leaf for one version; the "*" leaf holds a null library and repository.
	/// </summary>
	internal class LibraryVersionNode : AbstractLibraryNode
	{
		#region Fields
		
		private string _stVersion;
		
		private IManagedLibrary _library;
		private IManagedLibraryRepository _repos;
		
		#endregion
		
		#region Constructors
		
		public LibraryVersionNode(LibraryBrowserModel model, ITreeTableNode parent, string stVersion, IManagedLibrary library, IManagedLibraryRepository repos)
			: base(model, parent)
		{
			_stVersion = stVersion;
			_library = library;
			_repos = repos;
		}
		#endregion
		
		#region Public Methods
		
		public string Version
		{
			get
			{
				return _stVersion;
			}
		}
		
		public IManagedLibrary Library
		{
			get
			{
				return _library;
			}
		}
		
		public IManagedLibraryRepository Repository
		{
			get
			{
				return _repos;
			}
		}
		#endregion
		
		#region ITreeTableNode Member
		
		public override object GetValue(int nColumnIndex)
		{
			if (nColumnIndex == 0)
			{
				return _stVersion;
			}
			throw new ArgumentOutOfRangeException(@"nColumnIndex");
		}
		#endregion
		
		/// <summary>
		/// Detaches only when the parent is a title-company node, which is the only parent
		/// AddVersion gives it.
		/// </summary>
		public void Remove()
		{
			LibraryTitleCompanyNode ltcnParent = Parent as LibraryTitleCompanyNode;
			if (ltcnParent != null)
			{
				ltcnParent.Remove(this);
			}
		}
	}
	
	/// <summary>
	/// Leaf showing title, version and company on one line; it is a root in the flat layout and a
	/// category child otherwise.
	/// </summary>
	internal class LibraryTitleVersionCompanyNode : AbstractLibraryNode
	{
		#region Fields
		
		private string _stTitle;
		private string _stVersion;
		private string _stCompany;
		
		private IManagedLibrary _library;
		private IManagedLibraryRepository _repos;

		#endregion
		
		#region Constructors

		/// <summary>
		/// stVersion may be "*" for interface libraries.
		/// </summary>
		public LibraryTitleVersionCompanyNode(LibraryBrowserModel model, ITreeTableNode parent, string stTitle, string stVersion, string stCompany, IManagedLibrary library, IManagedLibraryRepository repos, bool bSimplifiedUserInterface)
			: base(model, parent)
		{
			_stTitle = stTitle;
			_stVersion = stVersion;
			_stCompany = stCompany;
			_library = library;
			_repos = repos;
		}
		
		#endregion

		#region Overrides
		
		public override object GetValue(int nColumnIndex)
		{
			if (nColumnIndex == 0)
			{
				return string.Format(@"{0}, {1} ({2})", _stTitle, _stVersion, _stCompany);
			}
			throw new ArgumentOutOfRangeException(@"nColumnIndex");
		}
		
		#endregion
		
		#region Public Members

		public string Title
		{
			get
			{
				return _stTitle;
			}
		}
		
		public string Version
		{
			get
			{
				return _stVersion;
			}
		}
		
		public string Company
		{
			get
			{
				return _stCompany;
			}
		}
		
		public IManagedLibrary Library
		{
			get
			{
				return _library;
			}
		}
		
		public IManagedLibraryRepository Repository
		{
			get
			{
				return _repos;
			}
		}

		#endregion
		
		#region Public Methods
		
		/// <summary>
		/// A root removes itself through the model; under a category, it lets the category prune
		/// itself if it is left empty.
		/// </summary>
		public void Remove()
		{
			if (Parent == null)
			{
				_model.Remove(this);
			}
			else if (Parent is LibraryCategoryNode)
			{
				((LibraryCategoryNode) Parent).Remove(this);
			}
		}
		
		#endregion
	}
}
