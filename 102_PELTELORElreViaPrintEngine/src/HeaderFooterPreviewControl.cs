/*
 * Draws a scaled, centred preview of a HeaderFooter cell grid and maps mouse positions back to
 * cells. OnPaint and GetCellAt share CalculateMatrix, which fits the layout (PreviewWidth wide,
 * CalculateTotalHeight tall) into the control with a small margin. Painting then works in tenths
 * of a millimetre, while hit testing converts the same cell bounds back into pixels. The public
 * fields are the shared state: HeaderFooter and PreviewWidth must be set before painting or hit
 * testing means anything, and SelectedRow and SelectedColumn pick the cell that gets a selection
 * frame.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Diagnostics;
using PELTELOR.ElreVia.Core.Commands;
using PELTELOR.ElreVia.Core.Online;

namespace PELTELOR.ElreVia.PrintEngine
{
	public class HeaderFooterPreviewControl : UserControl
	{
		public HeaderFooterPreviewControl()
		{
			InitializeComponent();
			
			// All painting goes through OnPaint into a back buffer, and ResizeRedraw repaints on
			// every resize because the fitting scale depends on the control's size.
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			this.SetStyle(ControlStyles.DoubleBuffer, true);
			this.SetStyle(ControlStyles.UserPaint, true);
			this.SetStyle(ControlStyles.ResizeRedraw, true);
		}
		
		/// <summary>
		/// While null, OnPaint draws only the background and GetCellAt reports -1, -1.
		/// </summary>
		public HeaderFooter HeaderFooter;
		/// <summary>
		/// Layout width passed to CalculateColumnWidths and used by CalculateMatrix as the width to
		/// fit into the control.
		/// </summary>
		public int PreviewWidth;
		/// <summary>
		/// -1 means no selection. OnPaint clamps both values to the last row and column, so a
		/// selection beyond a shrunken grid moves to its edge instead of vanishing.
		/// </summary>
		public int SelectedRow = -1;
		public int SelectedColumn = -1;
		
		
		/// <summary>
		/// Finds the cell under the client pixel (x, y), or -1, -1 when nothing is hit. It
		/// recomputes each cell's bounds the same way OnPaint does, transforms the corners with the
		/// fitting matrix, and scales the result from tenths of a millimetre to pixels. It scans
		/// row by row and stops at the first cell that contains the point.
		/// </summary>
		public void GetCellAt(int x, int y, out int nRow, out int nColumn)
		{
			nRow = -1;
			nColumn = -1;
			
			if (HeaderFooter == null)
				return;
			
			using (Graphics g = this.CreateGraphics())
			{
				Matrix matrix = CalculateMatrix(g);
				Debug.Assert(matrix != null);
				
				int[] columnWidths = HeaderFooter.CalculateColumnWidths(PreviewWidth);
				
				for (int row = 0; row < HeaderFooter.Rows; row++)
					for (int col = 0; col < HeaderFooter.Columns; col++)
					{
						RectangleF rect = HeaderFooter.CalculateBounds(row, col, columnWidths);
						PointF[] points = new PointF[] { new PointF(rect.Left, rect.Top), 
														 new PointF(rect.Right, rect.Bottom) };
						matrix.TransformPoints(points);
						rect = new RectangleF(points[0].X, points[0].Y, 
											  points[1].X - points[0].X, 
											  points[1].Y - points[0].Y);
						// Reverses CalculateMatrix's pixel conversion: at 96 dpi, a cell edge at
						// 254 units lands at pixel 96.
						rect.X *= g.DpiX / 254;
						rect.Y *= g.DpiY / 254;
						rect.Width *= g.DpiX / 254;
						rect.Height *= g.DpiY / 254;
						
						if (rect.Contains(x, y))
						{
							nRow = row;
							nColumn = col;
							return;
						}
					}
			}
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			
			base.Dispose(disposing);
		}
		
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			
			if (HeaderFooter == null)
				return;
			
			Matrix matrix = CalculateMatrix(e.Graphics);
			Debug.Assert(matrix != null);
			
			// The fitting matrix is combined with a page unit of 0.1 mm, so CalculateBounds
			// rectangles are drawn in tenths of a millimetre before being scaled and centred.
			e.Graphics.Transform = matrix;
			matrix.Dispose();
			e.Graphics.PageUnit = GraphicsUnit.Millimeter;
			e.Graphics.PageScale = 0.1F;
			
			int[] columnWidths = HeaderFooter.CalculateColumnWidths(PreviewWidth);
			Debug.Assert(columnWidths != null);
			
			for (int row = 0; row < HeaderFooter.Rows; row++)
				for (int col = 0; col < HeaderFooter.Columns; col++)
				{
					Rectangle rect = HeaderFooter.CalculateBounds(row, col, columnWidths);
					// Cells whose bounds come back empty get no fill, borders or content.
					if (rect == Rectangle.Empty)
						continue;
					
					CellInterior interior = HeaderFooter.GetInterior(row, col);
					using (Brush brush = HeaderFooterPreviewControl.CreateBrushForCellInterior(interior))
					{
						e.Graphics.FillRectangle(brush, rect);
					}
					
					CellBorder border = HeaderFooter.GetLeftBorder(row, col);
					using (Pen pen = HeaderFooterPreviewControl.CreatePenForCellBorder(border))
					{
						e.Graphics.DrawLine(pen, rect.Left, rect.Top, rect.Left, rect.Bottom);
					}
					
					border = HeaderFooter.GetTopBorder(row, col);
					using (Pen pen = HeaderFooterPreviewControl.CreatePenForCellBorder(border))
					{
						e.Graphics.DrawLine(pen, rect.Left, rect.Top, rect.Right, rect.Top);
					}
					
					// Interior edges are drawn once, as the top or left border of the next cell;
					// only the last row adds its bottom border and only the last column its right
					// border.
					if (row == HeaderFooter.Rows - 1)
					{
						border = HeaderFooter.GetBottomBorder(row, col);
						using (Pen pen = HeaderFooterPreviewControl.CreatePenForCellBorder(border))
						{
							e.Graphics.DrawLine(pen, rect.Left, rect.Bottom, rect.Right, rect.Bottom);
						}
					}
					
					if (col == HeaderFooter.Columns - 1)
					{
						border = HeaderFooter.GetRightBorder(row, col);
						using (Pen pen = HeaderFooterPreviewControl.CreatePenForCellBorder(border))
						{
							e.Graphics.DrawLine(pen, rect.Right, rect.Top, rect.Right, rect.Bottom);
						}
					}
					
					CellContent content = HeaderFooter.GetContent(row, col);
					Debug.Assert(content != null);
					
					// Only text and picture content is drawn; a picture cell without an image
					// shows just its fill and borders.
					if (content is TextCellContent)
					{
						Common.DrawText(e.Graphics, 
										HeaderFooter.GetHorizontalAlignment(row, col),
										HeaderFooter.GetVerticalAlignment(row, col),
										HeaderFooter.GetWrapLines(row, col),
										HeaderFooter.GetClipText(row, col),
										HeaderFooter.GetOrientation(row, col),
										HeaderFooter.GetFont(row, col), 
										HeaderFooter.GetForeColor(row, col),
										((TextCellContent)content).Text, 
										rect);
					}
					else if (content is PictureCellContent)
					{
						if (((PictureCellContent)content).Image != null)
						{
							Common.DrawImage(e.Graphics,
											 HeaderFooter.GetHorizontalAlignment(row, col),
											 HeaderFooter.GetVerticalAlignment(row, col),
											 HeaderFooter.GetOrientation(row, col),
											 ((PictureCellContent)content).Image,
											 rect);
						}
					}
				}
			
			// With zero rows or columns the clamp yields -1, which hides the frame.
			SelectedRow = Math.Min(SelectedRow, HeaderFooter.Rows - 1);
			SelectedColumn = Math.Min(SelectedColumn, HeaderFooter.Columns - 1);
				
			if (SelectedRow >= 0 && SelectedColumn >= 0)
			{
				Rectangle rect = HeaderFooter.CalculateBounds(SelectedRow, SelectedColumn, columnWidths);
				// The frame extends 20 units, 2 mm, beyond the cell on every side.
				Rectangle outerRect = new Rectangle(rect.X - 20, rect.Y - 20, rect.Width + 40, rect.Height + 40);
				
				ControlPaint.DrawSelectionFrame(e.Graphics, true, outerRect, rect, this.BackColor);
			}
		}
		
		/// <summary>
		/// Builds the transform that fits the layout into the control, leaving 20 units (2 mm) of
		/// slack, or returns the identity matrix without a HeaderFooter. Control size is first
		/// turned from pixels into tenths of a millimetre. For example, a 400 by 100 pixel control
		/// at 96 dpi is about 1058 by 265 units. A layout 1000 wide and 100 high then gets scale
		/// min(1038/1000, 245/100) = 1.038, and the translation centres it at about (10, 80).
		/// </summary>
		private Matrix CalculateMatrix(Graphics g)
		{
			Debug.Assert(g != null);
			
			Matrix retVal = new Matrix();
			
			if (HeaderFooter != null)
			{
				float width = this.Width * 254 / g.DpiX;
				float height = this.Height * 254 / g.DpiY;
				
				float scaleWidth = (width - 20) / PreviewWidth;
				float scaleHeight = (height - 20) / HeaderFooter.CalculateTotalHeight();
				float scale = Math.Min(scaleWidth, scaleHeight);
							
				float originX = (width - PreviewWidth * scale) / 2;
				float originY = (height - HeaderFooter.CalculateTotalHeight() * scale) / 2;
					
				retVal.Translate(originX, originY);
				retVal.Scale(scale, scale);
			}
			
			return retVal;
		}
		
		/// <summary>
		/// Border thickness is treated as points and converted to tenths of a millimetre: 0.5 pt
		/// becomes 0.5 × 254 / 72 ≈ 1.76 units.
		/// </summary>
		private static Pen CreatePenForCellBorder(CellBorder border)
		{
			Debug.Assert(border != null);
			
			Color color = border.Color;
			// A border with Draw off still gets a pen, but a transparent one, so OnPaint needs no
			// special case; the brush below follows the same rule.
			if (!border.Draw)
				color = Color.Transparent;
			float thickness = border.Thickness * 254.0F / 72.0F;
			
			return new Pen(color, thickness);
		}
		
		private static Brush CreateBrushForCellInterior(CellInterior interior)
		{
			Debug.Assert(interior != null);
			
			Color color = interior.Color;
			if (!interior.Draw)
				color = Color.Transparent;
			
			return new SolidBrush(color);
		}
		
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// HeaderFooterPreviewControl
			// 
			this.BackColor = Color.White;
			this.Name = "HeaderFooterPreviewControl";
			this.ResumeLayout(false);

		}
	}
}
