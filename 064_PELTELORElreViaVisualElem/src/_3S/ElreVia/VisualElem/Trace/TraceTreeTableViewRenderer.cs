/*
 * Draws tree-table cells whose value is TraceTreeData: an optional color swatch, then the text in
 * the view's font with the node's colors. One shared instance is exposed through Renderer. The
 * editable area is the cell's label area, and the string forms come from the data's Text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Controls.Controls;

namespace PELTELOR.ElreVia.VisualElem.Trace
{
	internal sealed class TraceTreeTableViewRenderer : LabelTreeTableViewRenderer
	{
		static private ITreeTableViewRenderer s_renderer = new TraceTreeTableViewRenderer();
		/// <summary>
		/// White fill for the swatch of an entry that is not visible, so the gray outline stays
		/// while the color disappears.
		/// </summary>
		private static Brush s_brushInvisible = new SolidBrush(Color.White);

		public static ITreeTableViewRenderer Renderer
		{
			get{ return s_renderer; }
		}

		public TraceTreeTableViewRenderer()
			: base(false)
		{
		}

		#region ElreVia

		/// <summary>
		/// Throws if the node or graphics is null, if the node has no view, or if the cell does not
		/// hold TraceTreeData.
		/// </summary>
		public override void DrawCell(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			if(node == null)
				throw new ArgumentNullException("node");

			if(g == null)
				throw new ArgumentNullException("g");

			TreeTableView view = node.View;
			if(view == null)
				throw new ArgumentException("The node is not associated with a view.");

			TraceTreeData treeData = node.CellValues[nColumnIndex] as TraceTreeData;
			if(treeData == null)
				throw new ArgumentException("No node data");

			Rectangle bounds = node.GetBounds(nColumnIndex, CellBoundsPortion.LabelArea);

			#region Color

			if(treeData.ShowColor)
			{
				int nWidth = 16;
				int nHeight = 6;

				using(Brush brush = new SolidBrush(treeData.GetColor()))
				using(Pen pen = new Pen(Color.Gray))
				{
					// A 16 by 6 swatch, 4 px from the left edge and vertically centered. For a
					// cell at top 100 with height 20, the swatch top is 100 + 10 - 3 = 107.
					Rectangle rect = new Rectangle(bounds.Left + 4, bounds.Top + bounds.Height/2 - nHeight/2, nWidth, nHeight);
					if(treeData.Visible == true)
					{
						g.FillRectangle(brush, rect);
					}
					else
					{
						g.FillRectangle(s_brushInvisible, rect);
					}
					g.DrawRectangle(pen, rect);
				}

				// Make space for the color information.
				bounds.Offset(nWidth, 0);
			}

			#endregion

			string text = treeData.Text;
			if(text != null)
			{
				StringFormat stringFormat = GetStringFormat(view, nColumnIndex);
				// The text starts 10 px further right. With a swatch, the bounds were already
				// moved 16 px, so the text begins 26 px right of the label's left edge.
				bounds.X += 10;
				bounds.Width -= 2;

				// Background
				using(Brush backColorBrush = GetBackColorBrush(node, nColumnIndex))
				{
					g.FillRectangle(backColorBrush, bounds);
				}

				// Foreground
				using(Brush foreColorBrush = GetForeColorBrush(node, nColumnIndex))
				using(Font font = new Font(view.Font, GetFontStyle(node, nColumnIndex)))
				{
					g.DrawString(text, font, foreColorBrush, bounds, stringFormat);
				}
			}
		}

		/// <summary>
		/// Adds a fixed 15 px to the width the base renderer computes.
		/// </summary>
		public override int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			return base.GetPreferredWidth (node, nColumnIndex, g) + 15;
		}

		/// <summary>
		/// A non-null value must be TraceTreeData or an exception is thrown; null gives null.
		/// </summary>
		protected override string ConvertToString(object value)
		{
			if(value != null)
			{
				TraceTreeData treeData = value as TraceTreeData;
				if(treeData == null)
					throw new ArgumentException("No node data");

				return treeData.Text;
			}

			return null;
		}
		#endregion ElreVia

		#region Editable Interface Implementation

		public override System.Drawing.Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, System.Drawing.Graphics g)
		{
			if(node == null)
				throw new ArgumentNullException("node");

			return node.GetBounds(nColumnIndex, CellBoundsPortion.LabelArea);
		}

		#endregion

		#region IStringRepresentable Interface

		/// <summary>
		/// Unlike ConvertToString, a cell that does not hold TraceTreeData yields an empty string
		/// instead of throwing.
		/// </summary>
		public override string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
		{
			string sRepres = string.Empty;
			TraceTreeData traceTreeData = node.CellValues[nColumnIndex] as TraceTreeData;
			if(traceTreeData != null)
				sRepres = traceTreeData.Text;

			return sRepres;
		}

		#endregion
	}
}
