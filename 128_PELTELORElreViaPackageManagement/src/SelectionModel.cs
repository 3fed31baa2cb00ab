/*
 * A tree-table model that shows the package's selectable components as a tree with checked and
 * unchecked icons. Each ComponentNode wraps one IComponent and recursively builds nodes for its
 * selectable children; a component that is not selectable is dropped along with its whole subtree.
 * Selection state lives in the installation context rather than in the nodes, so GetValue asks the
 * model, which asks the context, which icon to draw. SelectComponent forwards the change to the
 * context, reports any failure as a message, raises a change for every node in the tree, and then
 * fires SelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.PackageManagement;
using PELTELOR.ElreVia.PackageManagementUI.Properties;

namespace PELTELOR.ElreVia.PackageManagementUI
{
	internal class ComponentSelectionModel : AbstractTreeTableModel
	{
		#region Private Fields

		IPackageInstallationContext _context;

		#endregion

		#region Standard

		internal ComponentSelectionModel(IPackageInstallationContext context)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			_context = context;
			// The model has a single read-only column holding the icon and the component name.
			UnderlyingModel.AddColumn(string.Empty, HorizontalAlignment.Left, IconLabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);

			// Only top-level selectable components become roots, and children are added inside
			// ComponentNode.
			foreach (IComponent oComp in context.Package.Components)
			{
				if (oComp.Selectable)
					UnderlyingModel.AddRootNode(new ComponentNode(oComp, this, null));
			}
		}

		#endregion

		#region Internal Methods

		internal bool IsComponentSelected(IComponent component)
		{
			if (component == null)
				throw new ArgumentNullException("component");

			return _context.IsComponentSelected(component.Id);
		}

		internal void SelectComponent(IComponent component, bool bSelect)
		{
			if (component == null)
				throw new ArgumentNullException("component");

			// A failure from the context is reported rather than thrown. The refresh and the event
			// below still run afterwards.
			try
			{
				_context.SelectComponent(component.Id, bSelect);
			}
			catch (Exception ex)
			{
				SystemInstances.Engine.MessageService.Error(ex.Message);
			}

			// The whole tree is notified, not just the node for the given component.
			UpdateAllNodes(UnderlyingModel.Sentinel);
			if (m_SelectionChanged != null)
				m_SelectionChanged(this, EventArgs.Empty);
		}

		#endregion

		#region Internal Events

		/// <summary>
		/// Subscriptions use the same compare-exchange retry loop as
		/// DirectoryListModel.DirectoryChanged.
		/// </summary>
		internal event EventHandler SelectionChanged
		{
			add
			{
				EventHandler evtOld;
				EventHandler evtInit;
				EventHandler evtNew;
				evtOld = m_SelectionChanged;
				do
				{
					evtInit = evtOld;
					evtNew = evtInit + value;
					evtOld = System.Threading.Interlocked.CompareExchange<EventHandler>(ref m_SelectionChanged, evtNew, evtInit);
				}
				while (evtOld != evtInit);
			}
			remove
			{
				EventHandler evtOld;
				EventHandler evtInit;
				EventHandler evtNew;
				evtOld = m_SelectionChanged;
				do
				{
					evtInit = evtOld;
					evtNew = evtInit - value;
					evtOld = System.Threading.Interlocked.CompareExchange<EventHandler>(ref m_SelectionChanged, evtNew, evtInit);
				}
				while (evtOld != evtInit);
			}
		}

		#endregion

		#region Private Fields

		EventHandler m_SelectionChanged;

		#endregion

		#region Private Methods

		/// <summary>
		/// Walks the tree depth-first and raises a change for each child before descending into it.
		/// For example, a root holding A (with A1 and A2) and then B yields A, A1, A2, B.
		/// </summary>
		private void UpdateAllNodes(ITreeTableNode node)
		{
			for (int nIndex = 0; nIndex < node.ChildCount; nIndex++)
			{
				RaiseChanged(new TreeTableModelEventArgs(node, nIndex, node.GetChild(nIndex)));
				UpdateAllNodes(node.GetChild(nIndex));
			}
		}

		#endregion
	}

	internal class ComponentNode : ITreeTableNode
	{
		#region Static

		/// <summary>
		/// The checked and unchecked bitmaps are created once and shared by every node.
		/// </summary>
		static Image IMAGE_CHECKED = Bitmap.FromHicon(Resources.Ico_Checked.Handle);
		static Image IMAGE_UNCHECKED = Bitmap.FromHicon(Resources.Ico_Unchecked.Handle);

		#endregion

		#region Private Fields

		IComponent _component;
		ComponentSelectionModel _model;
		ComponentNode _parentNode;
		/// <summary>
		/// The child array is fixed at construction; only SwapChildren reorders it afterwards.
		/// </summary>
		ComponentNode[] _childNodes;

		#endregion

		#region Standard

		internal ComponentNode(IComponent component, ComponentSelectionModel model, ComponentNode parentNode)
		{
			if (component == null)
				throw new ArgumentNullException("component");
			if (model == null)
				throw new ArgumentNullException("model");

			_component = component;
			_model = model;
			_parentNode = parentNode;
			
			List<ComponentNode> listChildren = new List<ComponentNode>();
			// A null ChildComponents list leaves an empty array, so ChildCount is 0 and
			// HasChildren is false.
			if (component.ChildComponents != null)
			{
				ComponentNode oChildNode;
				foreach (IComponent oChildComponent in component.ChildComponents)
				{
					if (oChildComponent.Selectable)
					{
						oChildNode = new ComponentNode(oChildComponent, model, this);
						listChildren.Add(oChildNode);
					}
				}
			}

			_childNodes = listChildren.ToArray();
		}

		#endregion

		#region Internal Properties

		internal IComponent Component
		{
			get
			{
				return _component;
			}
		}

		#endregion

		#region ITreeTableNode Members

		public int ChildCount
		{
			get
			{
				return _childNodes.Length;
			}
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			// The index is not checked, so an out-of-range value throws from the array access.
			return _childNodes[nIndex];
		}

		public int GetIndex(ITreeTableNode node)
		{
			// Returns -1 when the node is not a direct child of this one.
			return Array.IndexOf(_childNodes, node);
		}

		public object GetValue(int nColumnIndex)
		{
			if (nColumnIndex != 0)
				throw new ArgumentOutOfRangeException("nColumnIndex");

			Image oImage;
			// The icon is decided on each call from the context's current selection, so a raised
			// change is enough to redraw it.
			if (_model.IsComponentSelected(_component))
				oImage = IMAGE_CHECKED;
			else
				oImage = IMAGE_UNCHECKED;
			return new IconLabelTreeTableViewCellData(oImage, _component.Name.LocalizedString);
		}

		public bool HasChildren
		{
			get
			{
				return _childNodes.Length > 0;
			}
		}

		public bool IsEditable(int nColumnIndex)
		{
			// The cell itself is never edited; selection changes go through
			// ComponentSelectionModel.SelectComponent.
			return false;
		}

		public ITreeTableNode Parent
		{
			get
			{
				return _parentNode;
			}
		}

		public void SetValue(int nColumnIndex, object value)
		{
			throw new InvalidOperationException("This node is read-only.");
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			// Swaps in place, which changes what both GetChild and GetIndex return for these two
			// positions.
			ComponentNode oTmp = _childNodes[nIndex1];
			_childNodes[nIndex1] = _childNodes[nIndex2];
			_childNodes[nIndex2] = oTmp;
		}

		#endregion
	}
}
