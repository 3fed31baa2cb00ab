/*
 * Draws a plain selectable step as a single rectangular tile, with one entry at its top centre and
 * one exit at its bottom centre. The constructor sizes the cell, derives those points from the
 * unscaled height and renders the tile once into a bitmap. Screen painting copies that bitmap,
 * while printing draws the rectangle directly. Every state overlay is the base helper for that
 * state, applied to the cell's absolute bounds.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
	/// <summary>
	/// Standard tile, with one point for "from".
	/// </summary>
	internal class MSECellStandard : MSECell {
		/// <summary>
		/// Tile image built once by PrepareTileBitmap, copied by screen paints and released in
		/// Dispose.
		/// </summary>
		public Bitmap m_Bitmap;
 		/// <summary>
 		/// Only entry 1 is a real point; entries 0 and 2 hold -1 in both coordinates. The exit is
 		/// (W/2, H) and the entry (W/2, 0), both scaled from unscaled values.
 		/// </summary>
 		public Point[] m_PFrom = new Point[3];
		public Point[] m_PTo = new Point[3];

        public MSECellStandard(IModuleStepEditor MSE, ISequenceStep mS, bool Printing, float Scale) : base(MSE, mS, Printing, Scale)
        {
            m_bSelectable = true;
            m_bToArrow = true;
            // Runs before the points and the bitmap are built, because both read m_iCellHeightSum.
            SetCellSizeAndLocation();
            m_PFrom[0].X = -1;
            m_PFrom[1].X = Scaled(MSECellConstants.iTilesWidth / 2);
            m_PFrom[2].X = -1;
            m_PFrom[0].Y = -1;
            m_PFrom[1].Y = Scaled(m_iCellHeightSum);
            m_PFrom[2].Y = -1;
            m_PTo[0].X = -1;
            m_PTo[1].X = Scaled(MSECellConstants.iTilesWidth / 2);
            m_PTo[2].X = -1;
            m_PTo[0].Y = -1;
            m_PTo[1].Y = Scaled(0);
            m_PTo[2].Y = -1;
            PrepareTileBitmap();
        }

        public override void Dispose(bool disposing) {
			base.Dispose (disposing);
			// The bitmap is released only on explicit disposal, after the base has been disposed.
			if (disposing) {
				if(m_Bitmap != null) {
					m_Bitmap.Dispose();
				}
			}
		}

        public override Rectangle DisplayRectangle
        {
            get {
                return Scaled(new Rectangle(0, 0, MSECellConstants.iTilesWidth, m_iCellHeightSum));
            }
        }

		#region Painting

		protected override void OnPaintCellLayer(PaintEventArgs e) {
			if(Printing) {
                DrawCommonTileRectangle(e.Graphics, AbsoluteBounds);
			}
			else {
                DrawTileBitmap(e.Graphics, m_Bitmap, AbsoluteBounds);
			}
		}

		#endregion
		
		#region Geometry Informatioin

        /// <summary>
        /// No Branch
        /// </summary>
        /// <returns></returns>
        public override bool IsBranch()
        {
            return false;
        }

		/// <summary>
		/// No Parallel
		/// </summary>
		/// <returns></returns>
		public override bool IsParallel() {
			return false;
		}

        public override Point[] PFrom
        {
			get {
	            return m_PFrom;
			}
        }
		
        public override Point[] PTo
        {
			get {
	            return m_PTo;
			}
        }

        #endregion

        #region Cell Layer - Painting

        public void PrepareTileBitmap() {
			m_Bitmap = new Bitmap(DisplayRectangle.Width, DisplayRectangle.Height);
			Graphics G = Graphics.FromImage(m_Bitmap);
			// On the printing path, the bitmap's Graphics works in tenths of a millimetre.
			if(Printing) {
				G.PageUnit = GraphicsUnit.Millimeter;
				G.PageScale = 0.1f;
			}
            DrawCommonTileRectangle(G, DisplayRectangle);
			G.Dispose();
		}

		public void DrawTileBitmap(Graphics G, Bitmap B, Rectangle Rect) {
			// DrawImageUnscaled keeps the bitmap's own size, so only Rect's origin is used.
			G.DrawImageUnscaled(B, Rect.X, Rect.Y);
		}

		public override void DrawHover(Graphics G) {
            DrawCommonTileHover(G, AbsoluteBounds);
		}

        public override void DrawSelect(Graphics G)
        {
            DrawCommonTileSelect(G, AbsoluteBounds);
		}

		public override void DrawSelect(Graphics G, System.Drawing.Point Position) {
            // Draws the selection frame at a given origin, with the cell's own size.
            DrawCommonTileSelect(G, new Rectangle(Position.X, Position.Y, AbsoluteBounds.Width, AbsoluteBounds.Height));
		}

		public override void DrawShadow(Graphics G) {
            DrawCommonTileShadow(G, AbsoluteBounds);
		}

        public override void DrawOnlineActive(Graphics G)
        {
            DrawCommonTileOnlineActive(G, AbsoluteBounds);
        }
        
        public override void DrawOnlineBreakpointActive(Graphics G)
        {
            DrawCommonTileOnlineBreakpointActive(G, AbsoluteBounds);
        }

        public override void DrawOnlineBreakpoint(Graphics G)
        {
            DrawCommonTileOnlineBreakpoint(G, AbsoluteBounds);
        }

        #endregion

    }

}
