/*
 * Presents the scanned slave nodes to a tree-table view and can hide the slaves that match the
 * project. The model returns itself as the sentinel, so the view reaches the root through this
 * class's ITreeTableNode members. Those members read the real children from base.Sentinel and
 * filter them through CheckVisible before counting, indexing or locating them. Every other node
 * member forwards unchanged to base.Sentinel.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Controls.Controls;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.DeviceEditorASInterface.Scan
{
	internal class ASiSlaveTreeTableModel : DefaultTreeTableModel, ITreeTableNode
	{
		private ScanDialogController _controller; 
		bool _bShowOnlyDifferences;
		public bool ShowOnlyDifferences
		{
			get { return _bShowOnlyDifferences; }
			set
			{
				_bShowOnlyDifferences = value;
				// The event names no node and uses index -1 rather than a particular child,
				// because toggling the filter can add or remove any row.
				TreeTableModelEventArgs e = new TreeTableModelEventArgs( null, -1, null );
				RaiseStructureChanged( e );
			}
		}

		internal ASiSlaveTreeTableModel( ScanDialogController controller )
		{
			_controller = controller;
			// Only the address column gets its own renderer and an editor that is built with the
			// controller.
			AddColumn( Strings.columnAddress, System.Windows.Forms.HorizontalAlignment.Left, new AddressCellRenderer(), new AddressCellEditor(controller), true );
			AddColumn( Strings.columnIOConfig, System.Windows.Forms.HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			AddColumn( Strings.columnIDCode0, System.Windows.Forms.HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			AddColumn( Strings.columnIDCode1, System.Windows.Forms.HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			AddColumn( Strings.columnIDCode2, System.Windows.Forms.HorizontalAlignment.Left, LabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
			AddColumn( Strings.columnStatus, System.Windows.Forms.HorizontalAlignment.Left, IconLabelTreeTableViewRenderer.NormalString, TextBoxTreeTableViewEditor.TextBox, false);
		} 

		public override ITreeTableNode Sentinel
		{
			get
			{					
				return this;
			}
		}



		public int ChildCount
		{
			get 
			{
				// The filtered list is rebuilt on every call, so the count always follows the
				// current flag and controller state. For example, with three children of which
				// only the second differs, the count is 1 with the filter on and 3 with it off.
				List<ITreeTableNode> children = GetChildren().FindAll( CheckVisible );
				return children.Count;
			}
		}

		/// <summary>
		/// With the filter off every node is shown. With it on, only ASiSlaveNode entries whose
		/// Config the controller reports as different are kept, and any other node type is hidden.
		/// </summary>
		bool CheckVisible( ITreeTableNode node )
		{
			if( ShowOnlyDifferences )
			{
				if( node is ASiSlaveNode )
				{
					ASiSlaveNode n = (ASiSlaveNode)node;
					return _controller.IsDifferent( n.Config );
				}
				else
				{
					return false;
				}
			}
			else
				return true;
		}

		public ITreeTableNode GetChild(int nIndex)
		{
			List<ITreeTableNode> children = GetChildren().FindAll( CheckVisible );
			// An out-of-range index returns null instead of throwing, and so does any index when
			// every child is filtered out.
			if (nIndex >= 0 && nIndex < children.Count)
			{
				return children[nIndex];
			}
			return null;
		}

		private List<ITreeTableNode> GetChildren()
		{
			List<ITreeTableNode> children = new List<ITreeTableNode>();
			// This reads from base.Sentinel, not Sentinel, because the override returns this, so
			// its ChildCount would call GetChildren again without end.
			for (int i = 0; i < base.Sentinel.ChildCount; i++)
			{
				children.Add(base.Sentinel.GetChild(i));
			}
			return children;
		}

		public int GetIndex(ITreeTableNode node)
		{
			List<ITreeTableNode> children = GetChildren().FindAll( CheckVisible );
			// IndexOf gives -1 both for a node hidden by the filter and for a node that is not a
			// child.
			return children.IndexOf(node);
		}

		public object GetValue(int nColumnIndex)
		{
			return base.Sentinel.GetValue(nColumnIndex);
		}

		public bool HasChildren
		{
			get { return base.Sentinel.HasChildren; }
		}

		public bool IsEditable(int nColumnIndex)
		{
			return base.Sentinel.IsEditable(nColumnIndex);
		}

		public ITreeTableNode Parent
		{
			get { return base.Sentinel.Parent; }
		}

		public void SetValue(int nColumnIndex, object value)
		{
			base.Sentinel.SetValue(nColumnIndex, value);
		}

		public void SwapChildren(int nIndex1, int nIndex2)
		{
			base.Sentinel.SwapChildren(nIndex1, nIndex2);
		}
	}
}
