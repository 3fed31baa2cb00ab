/*
 * Panel whose layout engine splits the width between a TreeTableView and an editor Panel, in
 * either child order. The tree gets 30% of the width and the editor the rest after a 3-pixel gap,
 * both at full panel height.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using PELTELOR.ElreVia.Controls.Controls;
namespace PELTELOR.ElreVia.VisualElem.Trace
{
	internal class LayoutingPanel : Panel
	{
		private LayoutingPanelLayoutEngine _layoutEngine;
		
		public override LayoutEngine LayoutEngine
		{
			get
			{
				if (null == _layoutEngine)
				{
					_layoutEngine = new LayoutingPanelLayoutEngine();
				}
				return _layoutEngine;
			}
		}
		
		private class LayoutingPanelLayoutEngine : LayoutEngine
		{
			public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
			{
				LayoutingPanel parent = (LayoutingPanel) container;
				
				// Any other child count, or two children of other types, is left unarranged.
				if (2 == parent.Controls.Count)
				{
					Control tree = parent.Controls[0];
					Control editor = parent.Controls[1];
					if (!(tree is TreeTableView) || !(editor is Panel))
					{
						tree = parent.Controls[1];
						editor = parent.Controls[0];
					}
					if (!(tree is TreeTableView) || !(editor is Panel))
					{
						return true;
					}
					
					// the tree view should use 30%
					int iLeftWidth = (int)(parent.Width * 0.30);
					
					Rectangle rectTree = tree.Bounds;
					rectTree.Width = iLeftWidth;
					rectTree.Height = parent.Height;
					tree.Bounds = rectTree;
					
					// Example: width 1000 gives a tree width of 300 and an editor at X 303 with
					// width 697; the tree keeps its X, and both controls keep their Y.
					iLeftWidth += 3;
					Rectangle rectEdit = editor.Bounds;
					rectEdit.Width = parent.Width - iLeftWidth;
					rectEdit.X = iLeftWidth;
					rectEdit.Height = parent.Height;
					editor.Bounds = rectEdit;
					
					return false;
				}
				
				return true;
			}
		}
	}
}
