using System;
using System.Drawing;
using PELTELOR.ElreVia.Controls.Controls;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.ProjectCompare
{
	/// <summary>
	/// Renderer for the Type-Difference-Column
	/// </summary>
	internal class ProjectDiffViewNodeDiffRenderer : ITreeTableViewRenderer
	{

		/// <summary>
		/// Singleton-Instance of the ProjectDiffViewNodeDiffRenderer-class
		/// </summary>
		public static readonly ProjectDiffViewNodeDiffRenderer Singleton = new ProjectDiffViewNodeDiffRenderer();

		/// <summary>
		/// Reads the index of the image at the mouse position
		/// </summary>
		/// <param name="node">The current node</param>
		/// <param name="nColumnIndex">The column index</param>
		/// <param name="x">The X-value of the mouse</param>
		/// <param name="y">The Y-value of the mouse</param>
		/// <param name="imageRect">The image rectangle</param>
		/// <returns>The index of the image</returns>
		internal int GetImageAt(TreeTableViewNode node, int nColumnIndex, int x, int y, out Rectangle imageRect)
		{
			// Hit-testing must use the same layout as DrawCell, or clicks would land on the wrong
			// image.
			if (node == null)
				throw new System.ArgumentNullException("node");


			TreeTableView view = node.View;
			if (view == null)
				throw new System.ArgumentException("The node is not associated with a view.");

			ProjectDiffViewNodeDiffData cellValue = node.CellValues[nColumnIndex] as ProjectDiffViewNodeDiffData;
			Rectangle drawingBounds = node.GetBounds(nColumnIndex, CellBoundsPortion.DrawingBounds);
			
			if (cellValue != null)
			{
				// Centres the image row assuming 16 px per image. For example, X 10, width 100 and
				// 3 images give a start of 10 + 50 - 24 = 36.
				int x2 = drawingBounds.X + drawingBounds.Width / 2 - cellValue.Images.Length * 8;

				for (int i = 0; i < cellValue.Images.Length; i++)
				{
					Image currentImage = cellValue.Images[i];
					
					// Each image is centred vertically, and the next one starts after this image's
					// actual width.
					Rectangle rect = new Rectangle(x2, drawingBounds.Top + (drawingBounds.Height - currentImage.Height) / 2, currentImage.Width, currentImage.Height);
					if (rect.Contains(x, y))
					{
						imageRect = rect;
						return i;
					}

					x2 += currentImage.Width;
				}
			}

			// No diff data, or no image under the point, gives -1 and an empty rectangle.
			imageRect = Rectangle.Empty;
			return -1;
		}
		/// <summary>
		/// Draws the background and the image of the Difference-Column
		/// </summary>
		/// <param name="node">The current node</param>
		/// <param name="nColumnIndex">The column index</param>
		/// <param name="g">The graphics object to draw on</param>
		public void DrawCell(TreeTableViewNode node, int nColumnIndex, System.Drawing.Graphics g)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			if (g == null)
				throw new ArgumentNullException("g");

			TreeTableView view = node.View;
			if (view == null)
				throw new System.ArgumentException("The node is not associated with a view.");
			
			// A cell whose value is not ProjectDiffViewNodeDiffData gets no background or images,
			// only the border lines.
			ProjectDiffViewNodeDiffData cellValue = node.CellValues[nColumnIndex] as ProjectDiffViewNodeDiffData;
			Rectangle drawingBounds = node.GetBounds(nColumnIndex, CellBoundsPortion.DrawingBounds);
			
			if (cellValue != null)
			{
				Brush backgroundBrush = null;
				// An accepted state wins over the diff state, so an accepted cell is gold even
				// when it differs.
				if (Common.IsAnythingAccepted(cellValue.AcceptState))
				{
					backgroundBrush = Brushes.Gold;
				}
				else
				{
					if (!Common.IsEqual(cellValue.DiffState))
					{
						backgroundBrush = Brushes.LightGray;
					}
					else
					{
						backgroundBrush = Brushes.White;
					}
				}

				g.FillRectangle(backgroundBrush, node.GetBounds(nColumnIndex, CellBoundsPortion.BackgroundBounds));

				// This layout must stay the same as the one in GetImageAt, so hit-testing matches
				// what is drawn.
				int x = drawingBounds.X + drawingBounds.Width / 2 - cellValue.Images.Length * 8;

				foreach (Image currentImage in cellValue.Images)
				{
					Rectangle drawingRect = new Rectangle(x, drawingBounds.Top + (drawingBounds.Height - currentImage.Height) / 2, currentImage.Width, currentImage.Height);

					g.DrawImage(currentImage, drawingRect);
					x += currentImage.Width;
				}

			}
			// Gray separators are drawn on both edges even without diff data. Right is exclusive,
			// so the right line is drawn at Right - 1.
			g.DrawLine(Pens.Gray, drawingBounds.Left, drawingBounds.Top, drawingBounds.Left, drawingBounds.Bottom);
			g.DrawLine(Pens.Gray, drawingBounds.Right - 1, drawingBounds.Top, drawingBounds.Right - 1, drawingBounds.Bottom);
		}

		/// <summary>
		/// Get the area which may be edited
		/// </summary>
		/// <param name="node">The current node</param>
		/// <param name="nColumnIndex">The column index</param>
		/// <param name="g">The graphics object to draw on</param>
		/// <returns>The editable area</returns>
		public System.Drawing.Rectangle GetEditableArea(TreeTableViewNode node, int nColumnIndex, System.Drawing.Graphics g)
		{
			return node.GetBounds(nColumnIndex, CellBoundsPortion.DrawingBounds);
		}

		/// <summary>
		/// Get the preferred with of a cell
		/// </summary>
		/// <param name="node">The current node</param>
		/// <param name="nColumnIndex">The column index</param>
		/// <param name="g">The graphics object to draw on</param>
		/// <returns>The preferred width for the node</returns>
		public int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, System.Drawing.Graphics g)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			if (g == null)
				throw new ArgumentNullException("g");

			TreeTableView view = node.View;
			if (view == null)
				throw new System.ArgumentException("The node is not associated with a view.");

			ProjectDiffViewNodeDiffData cellValue = node.CellValues[nColumnIndex] as ProjectDiffViewNodeDiffData;
			if (cellValue == null)
				return 0;
			// 16 px per image is the same width that the centring in DrawCell and GetImageAt
			// assumes (8 = half of 16).
			return 16 * cellValue.Images.Length;
		}

		/// <summary>
		/// Get String representation of a cell
		/// </summary>
		/// <param name="node">The current node</param>
		/// <param name="nColumnIndex">The column index</param>
		/// <returns>The string Value for the Column</returns>
		public string GetStringRepresentation(TreeTableViewNode node, int nColumnIndex)
		{
			// The column shows only images, so its text form is always empty.
			return String.Empty; 
		}
	}
}
