/*
 * Draws a selectable branch step as a rectangular tile with a diamond below it. It exposes three
 * exit points on the diamond's left, bottom and right corners and puts every entry point at the
 * top centre. The constructor sizes the cell and derives the points from unscaled values, then
 * scales the diamond size and renders the tile once into a bitmap. On screen, painting copies that
 * bitmap; when printing, the rectangle and diamond are drawn directly. Every state overlay draws
 * the rectangle part through a base helper, then draws the diamond at m_DiamondRect, offset to the
 * cell's absolute bounds or to a given position.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PELTELOR.ElreVia.ComposerSequenceEditor
{

	/// <summary>
	/// Branch tile, with 3 points for "from"
	/// </summary>
    internal class MSECellBranch : MSECell 
    {
        public Bitmap m_Bitmap;
 		/// <summary>
 		/// Held per branch tile. The constructor sets it to the unscaled 20 and 10, then
 		/// replaces it with the scaled value.
 		/// </summary>
 		public int m_iDiamondSize;
 		/// <summary>
 		/// Half of the diamond size. It goes from the unscaled 10 to its scaled value in the same
 		/// way, so the connection points are computed while it still holds 10.
 		/// </summary>
 		public int m_iHalfDiamondSize;
		/// <summary>
		/// Diamond bounds relative to the cell, in scaled pixels, assigned inside
		/// PrepareTileBitmap; every overlay offsets it, so PrepareTileBitmap must run before any
		/// paint call.
		/// </summary>
		private Rectangle m_DiamondRect;
		/// <summary>
		/// Exit points relative to the cell: the diamond's left, bottom and right corners. With
		/// tile width W and cell height H, both unscaled, they are (W/2-10, H-10), (W/2, H) and
		/// (W/2+10, H-10), each then scaled.
		/// </summary>
		public Point[] m_PFrom = new Point[3];
		public Point[] m_PTo = new Point[3];

        public MSECellBranch(IModuleStepEditor MSE, ISequenceStep mS, bool Printing, float Scale) : base(MSE, mS, Printing, Scale)
        {
            m_bSelectable = true;
 			m_iDiamondSize = 20;
			m_iHalfDiamondSize = 10;
            // Must run while m_iDiamondSize is still unscaled, because it adds that size to the
            // unscaled m_iCellHeightSum; scaling the size first would scale the diamond's share of
            // the height twice.
            SetCellSizeAndLocation();
            m_bToArrow = true;
            m_PFrom[0].X = Scaled(MSECellConstants.iTilesWidth / 2 - m_iHalfDiamondSize);
            m_PFrom[1].X = Scaled(MSECellConstants.iTilesWidth / 2);
            m_PFrom[2].X = Scaled(MSECellConstants.iTilesWidth / 2 + m_iHalfDiamondSize);
            m_PFrom[0].Y = Scaled(m_iCellHeightSum - m_iHalfDiamondSize);
            m_PFrom[1].Y = Scaled(m_iCellHeightSum);
            m_PFrom[2].Y = Scaled(m_iCellHeightSum - m_iHalfDiamondSize);
            m_PTo[0].X = Scaled(MSECellConstants.iTilesWidth / 2);
            m_PTo[1].X = Scaled(MSECellConstants.iTilesWidth / 2);
            m_PTo[2].X = Scaled(MSECellConstants.iTilesWidth / 2);
            m_PTo[0].Y = Scaled(0);
            m_PTo[1].Y = Scaled(0);
            m_PTo[2].Y = Scaled(0);
			// Only now are the sizes converted to pixels, to match the scaled DisplayRectangle
			// that PrepareTileBitmap draws into.
			m_iDiamondSize = Scaled(m_iDiamondSize);
			m_iHalfDiamondSize = Scaled(m_iHalfDiamondSize);
			PrepareTileBitmap();
        }

        public override void  Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                if (m_Bitmap != null)
                {
                    m_Bitmap.Dispose();
                }
            }
        }

		public override void SetCellSizeAndLocation() {
			// The column index times the tile width plus a 10-unit gap, offset by 5, gives X; the
			// summed height of the cells up to the parent, plus the vertical spacing, gives Y; the
			// point is then scaled as a whole.
			Location = Scaled(new Point(
				m_Sequence.X * (MSECellConstants.iTilesWidth + 10) + 5,
				MSEH.GetSummedCellHeightAfterParent(m_Sequence, Scale) + MSECellConstants.iTileVSpace
			));
			// InitTitleParameters returns a scaled height, so dividing by Scale brings it back to
			// unscaled units, with the cast truncating. Example: 81 at Scale 1.5 gives 54, and 74
			// once the diamond's 20 is added.
			m_iCellHeightSum = (int)(InitTitleParameters() / Scale);			
			m_iCellHeightSum += m_iDiamondSize;
			Size = new Size(DisplayRectangle.Width, DisplayRectangle.Height);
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
				// The printed rectangle leaves out the bottom m_iDiamondSize pixels, which the
				// diamond occupies.
				DrawCommonTileRectangle(
                    e.Graphics,
                    new Rectangle(AbsoluteBounds.X, AbsoluteBounds.Y, AbsoluteBounds.Width, AbsoluteBounds.Height - m_iDiamondSize)
                );
				DrawBranchTileDiamond(
                    e.Graphics,
                    new Rectangle(AbsoluteBounds.X + m_DiamondRect.X, AbsoluteBounds.Y + m_DiamondRect.Y, m_DiamondRect.Width, m_DiamondRect.Height)
                );
			}
			else {
                DrawTileBitmap(e.Graphics, m_Bitmap, AbsoluteBounds);
			}
		}
		#endregion

		#region Geometry Informatioin
        /// <summary>
        /// Is a Branch
        /// </summary>
        /// <returns></returns>
        public override bool IsBranch()
        {
			return true;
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
			// The bitmap has the scaled cell size; the rectangle fills all of it except the bottom
			// diamond band, and the diamond is centred horizontally in that band.
			m_Bitmap = new Bitmap(DisplayRectangle.Width, DisplayRectangle.Height);
			Graphics G = Graphics.FromImage(m_Bitmap);
			if(Printing) {
				G.PageUnit = GraphicsUnit.Millimeter;
				G.PageScale = 0.1f;
			}
            DrawCommonTileRectangle(G, new Rectangle(DisplayRectangle.X, DisplayRectangle.Y, DisplayRectangle.Width, DisplayRectangle.Height - m_iDiamondSize));
			// m_DiamondRect is assigned here as a side effect, and the overlays rely on it.
			// Example at Scale 1, with a cell height of 74: the diamond is (W/2-10, 54, 20, 20).
			DrawBranchTileDiamond(G, m_DiamondRect = new Rectangle(DisplayRectangle.Width / 2 - m_iHalfDiamondSize, DisplayRectangle.Height - m_iDiamondSize, m_iDiamondSize, m_iDiamondSize));
			G.Dispose();
		}

		public void DrawTileBitmap(Graphics G, Bitmap B, Rectangle Rect) {
			G.DrawImageUnscaled(B, Rect.X, Rect.Y);
		}

		public void DrawBranchTileDiamond(Graphics G, Rectangle Rect) {
			// Draws nested diamonds inset by j = 2, 4, 6 and so on on each side, while j stays
			// below i = Height/2 + 1. Each pass lightens every channel by iProz, capped at 255.
			// Example with Height 20: i is 11; j = 2 gives 30 minus truncated 81/121*30, which is
			// 10, and j = 10 gives 30, so the centre is the lightest.
			for(int i = (Rect.Height / 2 + 1), j = 2; j < i; j += 2) {
				int iProz = 30 - (int)((float)((i - j) * (i - j)) / (float)(i * i) * 30.0f);
				using (Pen pDiamond = new Pen(Color.FromArgb(MSECellConstants.ColorFace.A,
					Math.Min(255, MSECellConstants.ColorFace.R + iProz),
					Math.Min(255, MSECellConstants.ColorFace.G + iProz),
					Math.Min(255, MSECellConstants.ColorFace.B + iProz)), 
					3))
				{
					MSEDrawHelpers.DrawDiamond(G, pDiamond, Rect.X + j, Rect.Y + j, Rect.Width - 2 * j, Rect.Height - 2 * j);
				}
			}
			using(Pen pDiamond = new Pen(MSECellConstants.ColorFore, Scaled(1))) {
				MSEDrawHelpers.DrawDiamond(G, pDiamond, Rect.X + Scaled(2), Rect.Y + Scaled(2), Rect.Width - Scaled(4), Rect.Height - Scaled(4));
			}
		}

		public override void DrawHover(Graphics G) {
			// The overlays fill the diamond inset by 2 pixels on each side, which leaves its
			// outline visible.
			DrawCommonTileHover(G, new Rectangle(AbsoluteBounds.X, AbsoluteBounds.Y, AbsoluteBounds.Width, AbsoluteBounds.Height - m_iDiamondSize));
            using (Brush B = new SolidBrush(MSECellConstants.ColorHover))
            {
                MSEDrawHelpers.FillDiamond(G, B, AbsoluteBounds.X + m_DiamondRect.X + 2, AbsoluteBounds.Y + m_DiamondRect.Y + 2, m_DiamondRect.Width - 4, m_DiamondRect.Height - 4);
            }
		}

        public override void DrawSelect(Graphics G)
        {
            DrawCommonTileSelect(G, new Rectangle(AbsoluteBounds.X, AbsoluteBounds.Y, AbsoluteBounds.Width, AbsoluteBounds.Height - m_iDiamondSize));
            using (Brush B = new SolidBrush(MSECellConstants.ColorSelect))
            {
                MSEDrawHelpers.FillDiamond(G, B, AbsoluteBounds.X + m_DiamondRect.X + 2, AbsoluteBounds.Y + m_DiamondRect.Y + 2, m_DiamondRect.Width - 4, m_DiamondRect.Height - 4);
            }
		}

		public override void DrawSelect(Graphics G, Point Position) {
            DrawCommonTileSelect(G, new Rectangle(Position.X, Position.Y, AbsoluteBounds.Width, AbsoluteBounds.Height - m_iDiamondSize));
            using (Brush B = new SolidBrush(MSECellConstants.ColorSelect))
            {
                MSEDrawHelpers.FillDiamond(G, B, Position.X + m_DiamondRect.X + 2, Position.Y + m_DiamondRect.Y + 2, m_DiamondRect.Width - 4, m_DiamondRect.Height - 4);
            }
        }

		public override void DrawShadow(Graphics G) {
			DrawCommonTileShadow(G, new Rectangle(AbsoluteBounds.X, AbsoluteBounds.Y, AbsoluteBounds.Width, AbsoluteBounds.Height - m_iDiamondSize));
			DrawBranchDiamondShadow(G, new Rectangle(AbsoluteBounds.X + m_DiamondRect.X, AbsoluteBounds.Y + m_DiamondRect.Y, m_DiamondRect.Width, m_DiamondRect.Height));
		}

		public void DrawBranchDiamondShadow(Graphics G, Rectangle Rect) {
            // Draws four outlines, each lightened by iProz = 20 * truncated((5-i)²/5), which gives
            // 60, 20, 0 and 0 for i = 1 to 4. The origin moves by Scaled(i+2) while the size
            // shrinks by Scaled(2i), so each ring sits about 2 units right of and below a centred
            // inset.
            for (int i = 1; i < 5; i++)
            {
                int iProz = 20 * (int)((5 - i) * (5 - i) / 5.0f);
                using (Pen pDiamond = new Pen(Color.FromArgb(MSECellConstants.ColorShadow.A,
                    Math.Min(255, MSECellConstants.ColorShadow.R + iProz),
                    Math.Min(255, MSECellConstants.ColorShadow.G + iProz),
                    Math.Min(255, MSECellConstants.ColorShadow.B + iProz)),
                    3))
                {
                    MSEDrawHelpers.DrawDiamond(G, pDiamond, Rect.X + Scaled(i + 2), Rect.Y + Scaled(i + 2), Rect.Width - Scaled(2 * i), Rect.Height - Scaled(2 * i));
                }
            }
        }
        
        public override void DrawOnlineActive(Graphics G)
        {
            DrawCommonTileOnlineActive(G, new Rectangle(AbsoluteBounds.X, AbsoluteBounds.Y, AbsoluteBounds.Width, AbsoluteBounds.Height - m_iDiamondSize));
            using (Brush B = new SolidBrush(MSECellConstants.ColorOnlineActive))
            {
                MSEDrawHelpers.FillDiamond(G, B, AbsoluteBounds.X + m_DiamondRect.X + 2, AbsoluteBounds.Y + m_DiamondRect.Y + 2, m_DiamondRect.Width - 4, m_DiamondRect.Height - 4);
            }
		}

        public override void DrawOnlineBreakpointActive(Graphics G)
        {
            DrawCommonTileOnlineBreakpointActive(G, new Rectangle(AbsoluteBounds.X, AbsoluteBounds.Y, AbsoluteBounds.Width, AbsoluteBounds.Height - m_iDiamondSize));
            using (Brush B = new SolidBrush(MSECellConstants.ColorOnlineBreakpointActive))
            {
                MSEDrawHelpers.FillDiamond(G, B, AbsoluteBounds.X + m_DiamondRect.X + 2, AbsoluteBounds.Y + m_DiamondRect.Y + 2, m_DiamondRect.Width - 4, m_DiamondRect.Height - 4);
            }
        }
        
        public override void DrawOnlineBreakpoint(Graphics G)
        {
			DrawCommonTileOnlineBreakpoint(G, new Rectangle(AbsoluteBounds.X, AbsoluteBounds.Y, AbsoluteBounds.Width, AbsoluteBounds.Height - m_iDiamondSize));
            using ( Pen P = new Pen(MSECellConstants.ColorOnlineBreakpoint, 3))
            {
				// The breakpoint state outlines the diamond with a 3-pixel pen instead of filling
				// it.
				MSEDrawHelpers.DrawDiamond(G, P, AbsoluteBounds.X+m_DiamondRect.X + 2, AbsoluteBounds.Y+m_DiamondRect.Y + 2, m_DiamondRect.Width - 4, m_DiamondRect.Height - 4);
			}
		}

		#endregion	



	}

}
