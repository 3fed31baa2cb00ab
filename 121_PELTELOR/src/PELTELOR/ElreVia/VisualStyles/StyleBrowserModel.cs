/*
 * Builds a one-column tree-table model of visualization styles from a repository and keeps it in
 * step with the repository's install and uninstall events. Refill reads styles from one source or
 * from every source, filters them by company and, outside expert mode, by latest version, then
 * creates nodes. In expert mode each name/company root holds one child per version; otherwise each
 * name/version/company is its own flat root. Install events apply at once, or are queued while
 * SuspendUpdate calls are outstanding and replayed by ResumeUpdate. Nodes remove themselves
 * through the model, a renderer draws each node kind, and a comparer orders them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.VisualStyles
{
	internal class StyleBrowserModel : AbstractTreeTableModel
	{
		/// <summary>
		/// Every version node handed out in expert mode, scanned by OnStyleUninstalled to find
		/// nodes to drop; Refill clears it.
		/// </summary>
		private List<StyleVersionNode> _allVersionNodes = new List<StyleVersionNode>();
		/// <summary>
		/// Every flat node created outside expert mode, scanned by OnStyleUninstalled the same way.
		/// </summary>
		private List<StyleNameVersionCompanyNode> _allNameCompanyVersionNodes = new List<StyleNameVersionCompanyNode>();

		/// <summary>
		/// Install events that arrived while updates were suspended, stored without the
		/// repository-filter check, which ResumeUpdate applies when it replays them.
		/// </summary>
		private List<RepositorySourceStyleEventArgs> _deferredInstalledEventArgs = new List<RepositorySourceStyleEventArgs>();

		/// <summary>
		/// bSelectMode goes both to the renderer, which then highlights children of selected rows,
		/// and to Refill, where it drops repeated display names across sources.
		/// </summary>
		public StyleBrowserModel(IVisualizationStylesRepository repository, bool bSelectMode, bool bOmitVersions)
		{
			_repository = repository;
			base.UnderlyingModel.AddColumn(string.Empty, HorizontalAlignment.Left, new StyleBrowserTreeTableViewRenderer(bSelectMode, bOmitVersions), TextBoxTreeTableViewEditor.TextBox, false);
			_bSelectMode = bSelectMode;
		}

		/// <summary>
		/// The repository's events keep a reference to this model once attached, so each call
		/// should be paired with DetachFromEvents.
		/// </summary>
		public void AttachToEvents()
		{
			_repository.StyleInstalled += OnStyleInstalled;
			_repository.StyleUninstalled += OnStyleUninstalled;
		}

		public void DetachFromEvents()
		{
			_repository.StyleInstalled -= OnStyleInstalled;
			_repository.StyleUninstalled -= OnStyleUninstalled;
		}

		public bool DisplayLocalizedNames { get { return _bDisplayLocalizedNames; } }

		/// <summary>
		/// A counter rather than a flag, so suspensions can nest; each call needs a matching
		/// ResumeUpdate.
		/// </summary>
		public void SuspendUpdate() { _nSuspendUpdate++; }

		/// <summary>
		/// Queued events are replayed and the roots re-sorted on every call, even while the counter
		/// is still above zero.
		/// </summary>
		public void ResumeUpdate()
		{
			_nSuspendUpdate--;
			// The counter has already been decremented to -1 when this throws.
			if (_nSuspendUpdate < 0)
				throw new InvalidOperationException("Unbalanced calls to SuspendUpdate/ResumeUpdate");
			foreach (RepositorySourceStyleEventArgs e in _deferredInstalledEventArgs)
				if (_repositoryFilter == null || _repositoryFilter == e.RepositorySource)
					AddNodesForStyle_Flat(e.VisualizationStyle.Identification, e.RepositorySource);
			_deferredInstalledEventArgs.Clear();
			Sort(null, true, StyleBrowserComparer.Singleton);
		}

		/// <summary>
		/// A null repositoryFilter reads all sources and a null stCompanyFilter keeps every
		/// company. The flags are stored first because node creation and later events read them.
		/// The result lists each distinct company left after filtering, in dictionary order rather
		/// than sorted.
		/// </summary>
		public string[] Refill(IRepositorySource repositoryFilter, string stCompanyFilter, bool bExpertMode, bool bDisplayLocalizedNames)
		{
			_repositoryFilter = repositoryFilter;
			_bExpertMode = bExpertMode;
			_bDisplayLocalizedNames = bDisplayLocalizedNames;
			_allVersionNodes.Clear();
			_allNameCompanyVersionNodes.Clear();
			_nameCompanyNodes.Clear();
			_nameVersionCompanyNodes.Clear();
			base.UnderlyingModel.ClearRootNodes();
			List<IVisualizationStyleIdentification> styles;
			List<IRepositorySource> repositories;
			// styles and repositories are parallel lists: index i of one belongs with index i of
			// the other, so every removal must hit both at the same index.
			if (repositoryFilter != null)
			{
				// When the single filtered source fails, a warning is shown and the tree ends up
				// empty rather than the error propagating.
				try { styles = new List<IVisualizationStyleIdentification>(_repository.GetAllStyles(repositoryFilter)); }
				catch (Exception ex) { SystemInstances.Engine.MessageService.Warning(ex.Message); styles = new List<IVisualizationStyleIdentification>(); }
				repositories = new List<IRepositorySource>();
				foreach (IVisualizationStyleIdentification style in styles)
					repositories.Add(repositoryFilter);
			}
			else
			{
				IRepositorySourceCollection allSources = _repository.Sources;
				Dictionary<string, string> usedStyleNames = new Dictionary<string, string>();
				styles = new List<IVisualizationStyleIdentification>();
				repositories = new List<IRepositorySource>();
				// A source that throws is skipped silently. In select mode the first source to
				// supply a display name wins: if sources A and B both contain a style displayed as
				// "Blue", only A's copy is kept.
				foreach (IRepositorySource source in allSources)
				{
					try
					{
						IEnumerable<IVisualizationStyleIdentification> sourceStyles = _repository.GetAllStyles(source);
						foreach (IVisualizationStyleIdentification style in sourceStyles)
						{
							if (!_bSelectMode || !usedStyleNames.ContainsKey(style.DisplayName))
							{
								usedStyleNames[style.DisplayName] = style.DisplayName;
								styles.Add(style);
								repositories.Add(source);
							}
						}
					}
					catch { }
				}
			}
			if (stCompanyFilter != null)
			{
				// Walking backwards keeps indices still to be visited valid after RemoveAt.
				for (int n = styles.Count - 1; n >= 0; --n)
					if (stCompanyFilter != styles[n].Company)
					{
						styles.RemoveAt(n);
						repositories.RemoveAt(n);
					}
			}
			// Keeps only the highest version per name and company. For example, entries "Blue;X"
			// at 1.0 and 1.2 map to 1.2, so the 1.0 entry is removed. Copies sharing the top
			// version in several sources all survive here, and AddNodesForStyle_Flat then gives a
			// node only to the first.
			if (!_bExpertMode)
			{
				Dictionary<string, Version> latestVersions = new Dictionary<string, Version>();
				foreach (IVisualizationStyleIdentification ident in styles)
				{
					string stKey = string.Format("{0};{1}", ident.Name, ident.Company);
					Version latest;
					// A missing key leaves latest null, so the first version seen for a key is
					// always stored.
					latestVersions.TryGetValue(stKey, out latest);
					if (latest == null || latest < ident.Version)
						latestVersions[stKey] = ident.Version;
				}
				for (int n = styles.Count - 1; n >= 0; --n)
				{
					string stKey = string.Format("{0};{1}", styles[n].Name, styles[n].Company);
					// The indexer cannot miss, because the loop above added a key for every
					// remaining style.
					Version latest = latestVersions[stKey];
					if (styles[n].Version != latest)
					{
						styles.RemoveAt(n);
						repositories.RemoveAt(n);
					}
				}
			}
			// Used as a set of company names; the values are never read.
			Dictionary<string, object> companies = new Dictionary<string, object>();
			foreach (IVisualizationStyleIdentification ident in styles)
				companies[ident.Company] = null;
			Refill_Flat(styles, repositories);
			Sort(null, true, StyleBrowserComparer.Singleton);
			string[] ares = new string[companies.Count];
			companies.Keys.CopyTo(ares, 0);
			return ares;
		}

		#region Removal

		/// <summary>
		/// The node is found by a reference scan because nodes do not carry their dictionary key.
		/// The _all... lists are not touched here; OnStyleUninstalled removes entries from them
		/// itself.
		/// </summary>
		public void Remove(ITreeTableNode ttn)
		{
			this.UnderlyingModel.RemoveRootNode(ttn);
			if (ttn is StyleNameCompanyNode)
			{
				string stKey = null;
				foreach (KeyValuePair<string, StyleNameCompanyNode> kv in _nameCompanyNodes)
				{
					if (kv.Value == ttn)
					{
						stKey = kv.Key;
						break;
					}
				}
				if (stKey != null)
					_nameCompanyNodes.Remove(stKey);
			}
			else if (ttn is StyleNameVersionCompanyNode)
			{
				string stKey = null;
				foreach (KeyValuePair<string, StyleNameVersionCompanyNode> kv in _nameVersionCompanyNodes)
				{
					if (kv.Value == ttn)
					{
						stKey = kv.Key;
						break;
					}
				}
				if (stKey != null)
					_nameVersionCompanyNodes.Remove(stKey);
			}
		}

		#endregion

		#region Refill
		/// <summary>
		/// Relies on styles and repositories being parallel and of equal length.
		/// </summary>
		private void Refill_Flat(List<IVisualizationStyleIdentification> styles, List<IRepositorySource> repositories)
		{
			for (int i = 0; i < styles.Count; ++i)
				AddNodesForStyle_Flat(styles[i], repositories[i]);
		}

		/// <summary>
		/// Keys use the raw Name and Company, never the localized ones. In expert mode all versions
		/// of "Blue (X)" share one root, and AddVersion reuses an existing child for a repeated
		/// version string. Otherwise a key such as "Blue, 1.2 (X)" that already has a node is
		/// ignored, so a second source's copy adds nothing.
		/// </summary>
		private void AddNodesForStyle_Flat(IVisualizationStyleIdentification style, IRepositorySource repos)
		{
			if (_bExpertMode)
			{
				string stKey = string.Format("{0} ({1})", style.Name, style.Company);
				StyleNameCompanyNode stcn;
				if (!_nameCompanyNodes.TryGetValue(stKey, out stcn))
				{
					stcn = new StyleNameCompanyNode(this, null, style);
					this.UnderlyingModel.AddRootNode(stcn);
					_nameCompanyNodes[stKey] = stcn;
				}
				AddVersionNode(stcn, style, repos);
			}
			else
			{
				string stKey = string.Format("{0}, {1} ({2})", style.Name, style.Version, style.Company);
				StyleNameVersionCompanyNode stvc;
				if (!_nameVersionCompanyNodes.TryGetValue(stKey, out stvc))
				{
					stvc = new StyleNameVersionCompanyNode(this, null, style, repos);
					this.UnderlyingModel.AddRootNode(stvc);
					_nameVersionCompanyNodes[stKey] = stvc;
					_allNameCompanyVersionNodes.Add(stvc);
				}
			}
		}

		/// <summary>
		/// The returned node is appended even when AddVersion reused an existing child, so the list
		/// may hold the same node more than once.
		/// </summary>
		private void AddVersionNode(StyleNameCompanyNode stcn, IVisualizationStyleIdentification style, IRepositorySource repos)
		{
			StyleVersionNode vn = stcn.AddVersion(style.Version.ToString(), style, repos);
			_allVersionNodes.Add(vn);
		}
		#endregion

		#region Event handling
		/// <summary>
		/// Not deferred by SuspendUpdate. Every node whose style has the same DisplayName as the
		/// uninstalled one is removed. Only one of the two lists is populated, depending on the
		/// mode of the last Refill, so the other loop finds nothing.
		/// </summary>
		private void OnStyleUninstalled(object sender, RepositorySourceStyleEventArgs e)
		{
			if (_repositoryFilter != null && e.RepositorySource != _repositoryFilter)
				return;
			for (int n = _allVersionNodes.Count - 1; n >= 0; --n )
				if (_allVersionNodes[n].Style.DisplayName == e.VisualizationStyle.Identification.DisplayName)
				{
					// The parent drops this child and removes itself from the model once it has no
					// children left.
					_allVersionNodes[n].Remove();
					_allVersionNodes.RemoveAt(n);
				}
			for (int n = _allNameCompanyVersionNodes.Count - 1; n >= 0; --n)
				if (_allNameCompanyVersionNodes[n].Style.DisplayName == e.VisualizationStyle.Identification.DisplayName)
				{
					_allNameCompanyVersionNodes[n].Remove();
					_allNameCompanyVersionNodes.RemoveAt(n);
				}
		}

		/// <summary>
		/// The filter check is done only on the immediate path; queued events are checked when
		/// ResumeUpdate replays them, against whatever filter is current then.
		/// </summary>
		private void OnStyleInstalled(object sender, RepositorySourceStyleEventArgs e)
		{
			if (_nSuspendUpdate == 0)
			{
				if (_repositoryFilter != null && e.RepositorySource != _repositoryFilter)
					return;
				AddNodesForStyle_Flat(e.VisualizationStyle.Identification, e.RepositorySource);
				this.Sort(null, true, StyleBrowserComparer.Singleton);
			}
			else
				_deferredInstalledEventArgs.Add(e);
		}
		#endregion

		#region Data members
		private IVisualizationStylesRepository _repository;
		/// <summary>
		/// Null means all sources. It is set by Refill and read by the event handlers, so events
		/// follow the most recent Refill.
		/// </summary>
		private IRepositorySource _repositoryFilter;
		/// <summary>
		/// Chooses between the grouped (name/company with versions) and the flat
		/// (name/version/company) layout for Refill and for later install events alike.
		/// </summary>
		private bool _bExpertMode;
		private bool _bDisplayLocalizedNames;
		private bool _bSelectMode;
		/// <summary>
		/// Greater than zero means install events are queued instead of applied.
		/// </summary>
		private int _nSuspendUpdate;

		/// <summary>
		/// Expert-mode roots keyed "Name (Company)".
		/// </summary>
		private Dictionary<string, StyleNameCompanyNode> _nameCompanyNodes = new Dictionary<string, StyleNameCompanyNode>();
		/// <summary>
		/// Flat roots keyed "Name, Version (Company)".
		/// </summary>
		private Dictionary<string, StyleNameVersionCompanyNode> _nameVersionCompanyNodes = new Dictionary<string, StyleNameVersionCompanyNode>();
		#endregion
	}

	/// <summary>
	/// Shared read-only node behaviour: a required model, an optional parent (null for roots) and
	/// an ordered child list that backs the tree-table queries.
	/// </summary>
	internal abstract class AbstractStyleNode : ITreeTableNode
	{
		public AbstractStyleNode(StyleBrowserModel model, ITreeTableNode parent)
		{
			if (model == null)
				throw new ArgumentNullException("model");
			_model = model; _parent = parent;
		}

		#region ITreeTableNode members
		public int ChildCount
		{ get { return _childNodes.Count; } }

		public ITreeTableNode GetChild(int nIndex)
		{ return _childNodes[nIndex]; }

		public int GetIndex(ITreeTableNode node)
		{ return _childNodes.IndexOf(node); }

		public bool HasChildren
		{ get { return _childNodes.Count > 0; } }

		public bool IsEditable(int nColumnIndex)
		{ return false; }

		public ITreeTableNode Parent
		{ get { return _parent; } }

		public void SetValue(int nColumnIndex, object value)
		{ throw new InvalidOperationException("This node is read-only."); }

		/// <summary>
		/// Swaps in place without raising any model event; an out-of-range index throws from the
		/// list indexer.
		/// </summary>
		public void SwapChildren(int nIndex1, int nIndex2)
		{
			ITreeTableNode tmp = _childNodes[nIndex1];
			_childNodes[nIndex1] = _childNodes[nIndex2];
			_childNodes[nIndex2] = tmp;
		}

		public abstract object GetValue(int nColumnIndex);
		#endregion

		protected StyleBrowserModel _model;
		protected ITreeTableNode _parent;
		protected List<ITreeTableNode> _childNodes = new List<ITreeTableNode>();
	}

	/// <summary>
	/// Expert-mode root that groups the versions of one name/company pair. Its children are kept
	/// both in _childNodes, for order, and in _childVersionNodes, for lookup by version string.
	/// </summary>
	internal class StyleNameCompanyNode : AbstractStyleNode
	{
		public StyleNameCompanyNode(StyleBrowserModel model, ITreeTableNode parent, IVisualizationStyleIdentification ident) : base(model, parent) { _ident = ident; }
		/// <summary>
		/// Reads the model flag on each call, so the localized or raw text follows the setting of
		/// the last Refill.
		/// </summary>
		public string Name { get { return _model.DisplayLocalizedNames ? _ident.LocalizedName : _ident.Name; } }
		public string Company { get { return _model.DisplayLocalizedNames ? _ident.LocalizedCompany : _ident.Company; } }

		/// <summary>
		/// For a new version string, the child is appended and insertion is reported at the new
		/// last index: for example, with two children already present the event carries index 2.
		/// </summary>
		public StyleVersionNode AddVersion(string stVersion, IVisualizationStyleIdentification style, IRepositorySource repos)
		{
			StyleVersionNode sibling;
			if (!_childVersionNodes.TryGetValue(stVersion, out sibling))
			{
				sibling = new StyleVersionNode(_model, this, stVersion, style, repos);
				_childVersionNodes[stVersion] = sibling;

				_childNodes.Add(sibling);
				_model.RaiseInserted(new TreeTableModelEventArgs(this, _childNodes.Count - 1, sibling));
			}
			return sibling;
		}

		/// <summary>
		/// Searches by reference from the end and reports removal with the index the child had.
		/// Afterwards, if no children remain, this root is removed from the model, even when lvn
		/// was not found among its children.
		/// </summary>
		public void Remove(StyleVersionNode lvn)
		{
			int n;
			for (n = _childNodes.Count - 1; n >= 0; --n)
				if (_childNodes[n] == lvn)
				{
					_childNodes.RemoveAt(n);
					_childVersionNodes.Remove(lvn.Version);
					_model.RaiseRemoved(new TreeTableModelEventArgs(this, n, lvn));
					break;
				}
			bool bRemove = false;
			if (_childNodes.Count == 0)
				bRemove = true;
			if (bRemove)
				_model.Remove(this);
		}

		/// <summary>
		/// Only column 0 exists; any other index throws.
		/// </summary>
		public override object GetValue(int nColumnIndex)
		{
			if (nColumnIndex == 0)
				return string.Format("{0} ({1})", Name, Company);
			throw new ArgumentOutOfRangeException("nColumnIndex");
		}

		private IVisualizationStyleIdentification _ident;
		private Dictionary<string, StyleVersionNode> _childVersionNodes = new Dictionary<string, StyleVersionNode>();
	}

	/// <summary>
	/// Expert-mode child for one version string, remembering the style and source that first
	/// produced it.
	/// </summary>
	internal class StyleVersionNode : AbstractStyleNode
	{
		public StyleVersionNode(StyleBrowserModel model, ITreeTableNode parent, string stVersion, IVisualizationStyleIdentification style, IRepositorySource repos)
			: base(model, parent)
		{ _stVersion = stVersion; _style = style; _repos = repos; }

		public string Version { get { return _stVersion; } }

		public IVisualizationStyleIdentification Style { get { return _style; } }

		public IRepositorySource Repository { get { return _repos; } }

		public override object GetValue(int nColumnIndex)
		{
			if (nColumnIndex == 0)
				return _stVersion;
			throw new ArgumentOutOfRangeException("nColumnIndex");
		}

		/// <summary>
		/// Does nothing when the parent is not a StyleNameCompanyNode.
		/// </summary>
		public void Remove()
		{
			StyleNameCompanyNode parent = Parent as StyleNameCompanyNode;
			if (parent != null)
				parent.Remove(this);
		}

		private string _stVersion;
		private IVisualizationStyleIdentification _style;
		private IRepositorySource _repos;
	}

	/// <summary>
	/// Flat root standing for a single name/version/company, used outside expert mode.
	/// </summary>
	internal class StyleNameVersionCompanyNode : AbstractStyleNode
	{
		public StyleNameVersionCompanyNode(StyleBrowserModel model, ITreeTableNode parent, IVisualizationStyleIdentification style, IRepositorySource repos)
			: base(model, parent)
		{ _style = style; _repos = repos; }

		public override object GetValue(int nColumnIndex)
		{
			if (nColumnIndex == 0)
				return string.Format("{0}, {1} ({2})", Name, Version, Company);
			throw new ArgumentOutOfRangeException("nColumnIndex");
		}

		public string Name { get { return _model.DisplayLocalizedNames ? _style.LocalizedName : _style.Name; } }

		/// <summary>
		/// Always formats all four version components.
		/// </summary>
		public string Version { get { return _style.Version.ToString(4); } }

		public string Company { get { return _model.DisplayLocalizedNames ? _style.LocalizedCompany : _style.Company; } }

		public IVisualizationStyleIdentification Style { get { return _style; } }

		public IRepositorySource Repository { get { return _repos; } }

		public void Remove()
		{
			this._model.Remove(this);
		}

		private IVisualizationStyleIdentification _style;
		private IRepositorySource _repos;
	}

	/// <summary>
	/// Draws each row as an icon followed by text: the name in black, then the version in gray,
	/// then the company in gray italic.
	/// </summary>
	internal class StyleBrowserTreeTableViewRenderer : ITreeTableViewRenderer
	{
		public StyleBrowserTreeTableViewRenderer(bool bSelectMode, bool bOmitVersions)
		{
			_bSelectMode = bSelectMode;
			_bOmitVersions = bOmitVersions;
		}

		#region ITreeTableViewRenderer members
		public void DrawCell(TreeTableViewNode node, int nColumnIndex, System.Drawing.Graphics g)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			if (g == null)
				throw new ArgumentNullException("g");
			TreeTableView view = node.View;
			if (view == null)
				throw new ArgumentException("The node is not associated with a view.");
			ITreeTableNode ttn = view.GetModelNode(node);
			System.Drawing.Rectangle rectCell = node.GetBounds(nColumnIndex, CellBoundsPortion.Content);
			rectCell.X += 2;
			rectCell.Width -= 2;

			System.Drawing.Brush backColor;
			// In select mode a row whose parent row is selected gets a light yellow background,
			// marking the versions under a selected name.
			if (_bSelectMode)
				backColor = (node.Parent != null && node.Parent.Selected) ? System.Drawing.Brushes.LightYellow : System.Drawing.Brushes.Transparent;
			else
				backColor = System.Drawing.Brushes.Transparent;
			g.FillRectangle(backColor, rectCell);

			System.Drawing.Icon icon;
			if (ttn is StyleNameCompanyNode)
				icon = ICON_NAMECOMPANY;
			else if (ttn is StyleVersionNode)
				icon = ICON_VERSION;
			else if (ttn is StyleNameVersionCompanyNode)
				icon = ICON_VERSION;
			else
				icon = null;
			if (icon != null)
			{
				g.DrawIcon(icon, rectCell.X, rectCell.Y);
				// The text starts 4 pixels past the icon.
				rectCell.X += icon.Width + 4;
				rectCell.Width -= icon.Width + 4;
			}

			if (ttn is StyleNameCompanyNode)
			{
				StyleNameCompanyNode ln = ttn as StyleNameCompanyNode;
				string stName = ln.Name;
				string stCompany = ln.Company;
				// The name box is the measured name width plus 10, and the company gets the rest.
				// A name measuring 60 gives a 70-pixel box, and the company starts 70 pixels in
				// with the cell width minus 70.
				int nWidth = (int)g.MeasureString(stName, view.Font).ToSize().Width;
				nWidth += 10;
				System.Drawing.Rectangle rectName = new System.Drawing.Rectangle(rectCell.X, rectCell.Y, nWidth, rectCell.Height);
				System.Drawing.Rectangle rectCompany = new System.Drawing.Rectangle(rectCell.X + nWidth, rectCell.Y, rectCell.Width - nWidth, rectCell.Height);
				g.DrawString(stName, view.Font, System.Drawing.Brushes.Black, rectName, STRING_FORMAT);
				// The italic font is created for each draw and disposed by the using block.
				using (System.Drawing.Font fontItalic = new System.Drawing.Font(view.Font, System.Drawing.FontStyle.Italic))
					g.DrawString(stCompany, fontItalic, System.Drawing.Brushes.Gray, rectCompany, STRING_FORMAT);
			}
			else if (ttn is StyleVersionNode)
				g.DrawString((ttn as StyleVersionNode).Version, view.Font, System.Drawing.Brushes.Black, rectCell);
			else if (ttn is StyleNameVersionCompanyNode)
			{
				StyleNameVersionCompanyNode nc = ttn as StyleNameVersionCompanyNode;
				string stName = nc.Name;
				string stCompany = nc.Company;
				// An omitted version is an empty string and still reserves its 10-pixel gap.
				string stVersion = _bOmitVersions ? string.Empty : nc.Version;
				int nnWidth = (int)g.MeasureString(stName, view.Font).ToSize().Width;
				nnWidth += 10;
				int nvWidth = (int)g.MeasureString(stVersion, view.Font).ToSize().Width;
				nvWidth += 10;
				System.Drawing.Rectangle rectName = new System.Drawing.Rectangle(rectCell.X, rectCell.Y, nnWidth, rectCell.Height);
				System.Drawing.Rectangle rectVersion = new System.Drawing.Rectangle(rectCell.X + nnWidth, rectCell.Y, nvWidth, rectCell.Height);
				System.Drawing.Rectangle rectCompany = new System.Drawing.Rectangle(rectCell.X + nnWidth+ nvWidth, rectCell.Y, rectCell.Width - nnWidth - nvWidth, rectCell.Height);
				g.DrawString(stName, view.Font, System.Drawing.Brushes.Black, rectName, STRING_FORMAT);
				g.DrawString(stVersion, view.Font, System.Drawing.Brushes.Gray, rectVersion, STRING_FORMAT);
				using (System.Drawing.Font fontItalic = new System.Drawing.Font(view.Font, System.Drawing.FontStyle.Italic))
					g.DrawString(stCompany, fontItalic, System.Drawing.Brushes.Gray, rectCompany, STRING_FORMAT);
			}
		}

		public System.Drawing.Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, System.Drawing.Graphics g)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			return node.GetBounds(nColumnIndex, CellBoundsPortion.Content);
		}

		/// <summary>
		/// The text width is measured, 1 is added, and the result is scaled by 3/2 with integer
		/// division: 40 becomes 41, then 61. A null value gives 0.
		/// </summary>
		public int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, System.Drawing.Graphics g)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			if (g == null)
				throw new ArgumentNullException("g");
			TreeTableView view = node.View;
			if (view == null)
				throw new ArgumentException("The node is not associated with a view.");
			string stValue = (string)node.CellValues[nColumnIndex];
			int nWidth = 0;
			if (stValue != null)
			{
				nWidth = (int)g.MeasureString(stValue, view.Font, -1, STRING_FORMAT).Width + 1;
				nWidth = (3 * nWidth) / 2;
			}
			return nWidth;
		}

		public string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			return (string)node.CellValues[nColumnIndex];
		}
		#endregion

		/// <summary>
		/// Runs once for the type: it loads both icons from embedded resources and sets up a
		/// single-line, vertically centred format that trims with an ellipsis and shows no hotkey
		/// prefixes.
		/// </summary>
		static StyleBrowserTreeTableViewRenderer()
		{
			ICON_NAMECOMPANY = SystemInstances.Engine.ResourceManager.GetIcon(typeof(StyleBrowserTreeTableViewRenderer), "PELTELOR.ElreVia.VisualStyles.Resources.StyleEntry.ico");
			ICON_VERSION = SystemInstances.Engine.ResourceManager.GetIcon(typeof(StyleBrowserTreeTableViewRenderer), "PELTELOR.ElreVia.VisualStyles.Resources.Version.ico");
			STRING_FORMAT = new System.Drawing.StringFormat(System.Drawing.StringFormat.GenericTypographic);
			STRING_FORMAT.Alignment = System.Drawing.StringAlignment.Near;
			STRING_FORMAT.FormatFlags = System.Drawing.StringFormatFlags.MeasureTrailingSpaces | System.Drawing.StringFormatFlags.NoWrap;
			STRING_FORMAT.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
			STRING_FORMAT.LineAlignment = System.Drawing.StringAlignment.Center;
			STRING_FORMAT.Trimming = System.Drawing.StringTrimming.EllipsisCharacter;
		}

		private bool _bSelectMode;
		private bool _bOmitVersions;

		private static readonly System.Drawing.StringFormat STRING_FORMAT;
		private static readonly System.Drawing.Icon ICON_NAMECOMPANY, ICON_VERSION;
	}

	/// <summary>
	/// Sort order for the tree. Version nodes and flat nodes sort before name/company nodes. Nodes
	/// of the same type compare by name first, then by the rest of their text, ignoring case.
	/// </summary>
	internal class StyleBrowserComparer : IComparer
	{
		#region IComparer members
		/// <summary>
		/// Versions are compared as text, so "10.0" sorts before "9.0". Types this method does not
		/// recognize compare as equal.
		/// </summary>
		public int Compare(object x, object y)
		{
			if (x is StyleNameCompanyNode)
			{
				if (y is StyleNameCompanyNode)
				{
					int nNameResult = string.Compare((x as StyleNameCompanyNode).Name, (y as StyleNameCompanyNode).Name, StringComparison.OrdinalIgnoreCase);
					return nNameResult != 0 ? nNameResult : string.Compare((x as StyleNameCompanyNode).Company, (y as StyleNameCompanyNode).Company, StringComparison.OrdinalIgnoreCase);
				}
				else
					return 1;
			}
			else if (x is StyleVersionNode)
			{
				if (y is StyleVersionNode)
				{
					string stX = ((StyleVersionNode)x).Version;
					string stY = ((StyleVersionNode)y).Version;
					return string.Compare(stX, stY, StringComparison.OrdinalIgnoreCase);
				}
				else
					return -1;
			}
			else if (x is StyleNameVersionCompanyNode)
			{
				if (y is StyleNameVersionCompanyNode)
				{
					int nNameResult = string.Compare((x as StyleNameVersionCompanyNode).Name, (y as StyleNameVersionCompanyNode).Name, StringComparison.OrdinalIgnoreCase);
					// Ties on name are broken by comparing the version and company text
					// concatenated.
					return nNameResult != 0 ? nNameResult : string.Compare((x as StyleNameVersionCompanyNode).Version + (x as StyleNameVersionCompanyNode).Company, (y as StyleNameVersionCompanyNode).Version + (y as StyleNameVersionCompanyNode).Company, StringComparison.OrdinalIgnoreCase);
				}
				else
					return -1;
			}
			return 0;
		}
		#endregion

		public static readonly StyleBrowserComparer Singleton = new StyleBrowserComparer();
	}
}
