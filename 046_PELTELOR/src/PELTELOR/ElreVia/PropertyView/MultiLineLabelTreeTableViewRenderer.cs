/*
 * Label renderer that sets all three inherited string formats to top vertical alignment, so
 * multi-line values start at the top edge of the cell.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.PropertyView
{
	public class MultiLineLabelTreeTableViewRenderer : LabelTreeTableViewRenderer
	{
		#region ctors

		public MultiLineLabelTreeTableViewRenderer(bool bPathEllipses) : base(bPathEllipses)
		{
			//
			// string format setting
			//
			_leftFormat.LineAlignment = StringAlignment.Near;
			_centerFormat.LineAlignment = StringAlignment.Near;
			_rightFormat.LineAlignment = StringAlignment.Near;
		}

		#endregion
	}
}
