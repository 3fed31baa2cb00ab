/*
 * Hosts a two-column tree of XML differences as an embedded diff viewer. Initialize stores the
 * labels and builds a GenericDiffViewModel. UpdateContents then fills that model, which supplies
 * the counts and the next and previous difference lookups. The tree control is given the model
 * only once the control is loaded, has a handle and the model has root nodes; until then an idle
 * handler keeps retrying. Navigation starts from the single selected node and moves the selection
 * to the node the model returns. Accepting, opposing and the ignore options are all reported as
 * unavailable.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.ProjectCompare
{
	/// <summary>
	/// View control for generic differences.
	/// </summary>
	public partial class GenericDiffView : UserControl, IEmbeddedDiffViewer
	{
		#region Fields

		private string _stLeftLabel;
		private string _stRightLabel;

		/// <summary>
		/// Null until Initialize runs, and the counts, navigation and load members all read it, so
		/// Initialize must come first.
		/// </summary>
		private GenericDiffViewModel _model;

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a new GenericDiffView.
		/// </summary>
		public GenericDiffView()
		{
			this.InitializeComponent();
		}

		#endregion

		#region Public

		/// <inheritdoc />
		public void Initialize(int nLeftProjectHandle, Guid leftObjectGuid, int nRightProjectHandle, Guid rightObjectGuid, bool bIgnoreWhitespace, bool bIgnoreComments, bool bIgnoreProperties, string stLeftLabel, string stRightLabel)
		{
			// Only the labels and the project and object identifiers are kept; the three ignore
			// flags are not stored.
			_stLeftLabel = stLeftLabel;
			_stRightLabel = stRightLabel;

			_model = new GenericDiffViewModel(nLeftProjectHandle, leftObjectGuid, nRightProjectHandle, rightObjectGuid);
		}

		/// <inheritdoc />
		public void UpdateContents(bool bOpposeChanges)
		{
			_model.UpdateContents();
		}

		/// <inheritdoc />
		public void Finish(bool bCommit)
		{

		}

		/// <inheritdoc />
		public Control EmbeddedControl
		{
			get
			{
				return this;
			}
		}

		/// <inheritdoc />
		public Control[] Panes
		{
			get
			{
				return null;
			}
		}

		/// <inheritdoc />
		public bool CanNextDiff
		{
			get
			{
				GenericDiffViewNode node = this.SingleSelectedNode;
				// With no single selection there is nothing to navigate from, so false is returned
				// before the model's lookup, which throws on null.
				return node != null && _model.GetNextDiff(node) != null;
			}
		}

		/// <inheritdoc />
		public void NextDiff()
		{
			// When no further difference exists, the lookup returns null and the setter ignores
			// it, so the selection stays where it was.
			this.SingleSelectedNode = _model.GetNextDiff(this.SingleSelectedNode);
		}

		/// <inheritdoc />
		public bool CanPreviousDiff
		{
			get
			{
				GenericDiffViewNode node = this.SingleSelectedNode;
				return node != null && _model.GetPreviousDiff(node) != null;
			}
		}

		/// <inheritdoc />
		public void PreviousDiff()
		{
			this.SingleSelectedNode = _model.GetPreviousDiff(this.SingleSelectedNode);
		}

		/// <inheritdoc />
		public bool CanAcceptBlock
		{
			get
			{
				return false;
			}
		}

		/// <inheritdoc />
		public void AcceptBlock()
		{
			
		}

		/// <inheritdoc />
		public bool CanAcceptSingle
		{
			get
			{
				return false;
			}
		}

		/// <inheritdoc />
		public void AcceptSingle()
		{
			
		}

		/// <inheritdoc />
		public bool CanAcceptProperties
		{
			get
			{
				return false;
			}
		}

		/// <inheritdoc />
		public void AcceptProperties()
		{
			
		}

		/// <inheritdoc />
		public bool CanOpposeChanges
		{
			get
			{
				return false;
			}
		}

		/// <inheritdoc />
		public string LeftLabel
		{
			get
			{
				return _stLeftLabel;
			}
		}

		/// <inheritdoc />
		public string RightLabel
		{
			get
			{
				return _stRightLabel;
			}
		}

		/// <inheritdoc />
		public bool CanHandleIgnoreWhitespace
		{
			get
			{
				return false;
			}
		}

		/// <inheritdoc />
		public bool CanHandleIgnoreComments
		{
			get
			{
				return false;
			}
		}

		/// <inheritdoc />
		public bool CanHandleIgnoreProperties
		{
			get
			{
				return false;
			}
		}

		/// <inheritdoc />
		public int AdditionsCount
		{
			get
			{
				return _model.AdditionsCount;
			}
		}

		/// <inheritdoc />
		public int DeletionsCount
		{
			get
			{
				return _model.DeletionsCount;
			}
		}

		/// <inheritdoc />
		public int ChangesCount
		{
			get
			{
				return _model.ChangesCount;
			}
		}

		/// <inheritdoc />
		public bool IsDirty()
		{
			return false;
		}

		#endregion

		#region Protected

		/// <inheritdoc />
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// The tree is bound only when the model already has root nodes and a window handle
			// exists; otherwise binding waits for an idle moment.
			if (_model != null && _model.Sentinel.HasChildren && this.IsHandleCreated)
			{
				this.ExpandNodesAndSelectFirst();
			}
			else
			{
				Application.Idle += this.CheckModelForNodeExpand;
			}
		}

		/// <summary>
		/// Stays subscribed while the model is empty or the handle is missing, returning early on
		/// each idle pass; it unsubscribes after binding or once the control is disposed.
		/// </summary>
		private void CheckModelForNodeExpand(object sender, EventArgs e)
		{
			if (_model != null && _model.Sentinel.HasChildren && this.IsHandleCreated)
			{
				this.ExpandNodesAndSelectFirst();
			}
			else if (!this.IsDisposed)
			{
				return;
			}

			Application.Idle -= this.CheckModelForNodeExpand;
		}

		private void ExpandNodesAndSelectFirst()
		{
			Debug.Assert(_model != null);

			_diffView.Model = _model;

			// Expand all modified nodes
			for (int i = 0; i < _model.Sentinel.ChildCount; i++)
			{
				GenericDiffViewNode node = (GenericDiffViewNode)_model.Sentinel.GetChild(i);
				this.ExpandIfModifiedRecursively(node);
			}

			// Select the first node

			TreeTableViewNode viewNode = _diffView.GetViewNode(_model.Sentinel.GetChild(0));
			// The first root node is selected, then the selection jumps to the first difference
			// after it, if there is one.
			if (viewNode != null)
			{
				viewNode.Selected = true;

				if (this.CanNextDiff)
				{
					this.NextDiff();
				}
			}

			this.AdjustColumnWidths();
		}

		/// <summary>
		/// Visits the children before the node itself, so a node is expanded when it or any
		/// descendant has a change; the result tells the caller whether this subtree held one.
		/// </summary>
		private bool ExpandIfModifiedRecursively(GenericDiffViewNode dataNode)
		{
			bool bIsAnythingChanged = false;

			// For each child node
			foreach (GenericDiffViewNode subNode in dataNode.ChildNodes)
			{
				bIsAnythingChanged |= this.ExpandIfModifiedRecursively(subNode);
			}

			bIsAnythingChanged |= Common.IsAnythingChanged(dataNode.DiffState);
			if (bIsAnythingChanged)
			{
				TreeTableViewNode viewNode = _diffView.GetViewNode(dataNode);
				viewNode.Expand();
			}

			return bIsAnythingChanged;
		}

		private void AdjustColumnWidths()
		{
			// Make all columns the same size

			if (!this.IsHandleCreated || _diffView.Columns.Count == 0)
			{
				return;
			}

			// For example, a 600-pixel-wide tree with a 17-pixel scroll bar and 2-pixel 3D borders
			// gives 300 and 300 − 17 − 4 = 279, leaving room for the scroll bar and both borders.
			int nWidth = _diffView.Width;
			_diffView.Columns[0].Width = nWidth / 2;
			_diffView.Columns[1].Width = nWidth / 2 - SystemInformation.VerticalScrollBarWidth - 2 * SystemInformation.Border3DSize.Width;
		}

		/// <inheritdoc />
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			this.AdjustColumnWidths();
		}

		private GenericDiffViewNode SingleSelectedNode
		{
			get
			{
				// Null unless exactly one row is selected, so a multi-selection disables
				// navigation.
				return _diffView.SelectedNodes.Count == 1 ? _diffView.GetModelNode(_diffView.SelectedNodes[0]) as GenericDiffViewNode : null;
			}
			set
			{
				if (value != null)
				{
					TreeTableViewNode node = _diffView.GetViewNode(value);	// Causes all parent nodes to be expanded if they were collapsed
					if (node != null)
					{
						_diffView.DeselectAll();
						node.Selected = true;
						node.Focus(0);
						node.EnsureVisible(0);
					}
				}
			}
		}

		/// <inheritdoc />
		protected override void OnHandleDestroyed(EventArgs e)
		{
			// The tree is cleared before the base handling runs, when the control loses its
			// window.
			_diffView.Clear();
			base.OnHandleDestroyed(e);
		}

		#endregion
	}
}
