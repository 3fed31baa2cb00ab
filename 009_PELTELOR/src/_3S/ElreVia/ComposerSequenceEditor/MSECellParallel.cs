/*
 * Draws a selectable parallel step as an optional rectangular tile above a black circle. Its exit
 * points lie on the circle's left, bottom and right, and every entry point is at the top centre.
 * InitTitleParameters returns 1 when the module lists nothing beyond its name;
 * SetCellSizeAndLocation then clears m_bHasTile, so only the circle is drawn. PrepareTileBitmap
 * fixes m_CircleRect and renders the tile once. Screen painting copies that bitmap, printing draws
 * vectors, and the overlays fill or outline the circle at m_CircleRect, offset to the cell's
 * position.
 */
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Composer;

namespace PELTELOR.ElreVia.ComposerSequenceEditor
{
	/// <summary>
	/// Parallel, with circle geometry
	/// </summary>
    internal class MSECellParallel : MSECell {
        /// <summary>
        /// Tile image rendered once by PrepareTileBitmap, copied on screen paints and released in
        /// Dispose.
        /// </summary>
        public Bitmap m_Bitmap;
        /// <summary>
        /// Radius of this tile's circle. The constructor sets it to the unscaled 10 and scales
        /// it only after the points are computed.
        /// </summary>
        public int m_iRadius;
		/// <summary>
		/// Circle bounds relative to the cell in scaled pixels, set in PrepareTileBitmap; the
		/// overlays offset it by AbsoluteLocation or by a given position.
		/// </summary>
		public Rectangle m_CircleRect;
 		/// <summary>
 		/// True when the title height exceeds 1; when false, every path that draws the rectangle
 		/// part skips it.
 		/// </summary>
 		public bool m_bHasTile;
		/// <summary>
		/// Exit points: the circle's left, bottom and right, at (W/2-10, H-10), (W/2, H) and
		/// (W/2+10, H-10) unscaled, where H is the full cell height.
		/// </summary>
		public Point[] m_PFrom = new Point[3];
		public Point[] m_PTo = new Point[3];

        public MSECellParallel(IModuleStepEditor MSE, ISequenceStep mS, bool Printing, float Scale) : base(MSE, mS, Printing, Scale)
        {
            m_bSelectable = true;
			m_bToArrow = false;
			m_iRadius =  10;
            // Sized while m_iRadius is still the unscaled 10, because it adds 2*radius+3 to the
            // unscaled height.
            SetCellSizeAndLocation();
			int m = MSECellConstants.iTilesWidth / 2;
            m_PFrom[0].X = Scaled(m - m_iRadius);
            m_PFrom[1].X = Scaled(m);
            m_PFrom[2].X = Scaled(m + m_iRadius);
            m_PFrom[0].Y = Scaled(m_iCellHeightSum - m_iRadius);
            m_PFrom[1].Y = Scaled(m_iCellHeightSum);
            m_PFrom[2].Y = Scaled(m_iCellHeightSum - m_iRadius);
            m_PTo[0].X = Scaled(m);
            m_PTo[1].X = Scaled(m);
            m_PTo[2].X = Scaled(m);
            m_PTo[0].Y = Scaled(0);
            m_PTo[1].Y = Scaled(0);
            m_PTo[2].Y = Scaled(0);
			// The radius becomes pixels only after the points are built, for the scaled bitmap
			// geometry.
			m_iRadius = Scaled(m_iRadius);
			PrepareTileBitmap();
        }

		public override void Dispose(bool disposing) {
			base.Dispose (disposing);
			if (disposing) {
				if(m_Bitmap != null) {
					m_Bitmap.Dispose();
				}
			}
		}

		public override void SetCellSizeAndLocation() {
			Location = Scaled(new Point(
				m_Sequence.X * (MSECellConstants.iTilesWidth + 10) + 5,
				MSEH.GetSummedCellHeightAfterParent(m_Sequence, Scale) + MSECellConstants.iTileVSpace
			));
			m_iCellHeightSum = (int)(InitTitleParameters() / Scale);			
			// InitTitleParameters reports 1 for no title cell; after the division by Scale, any
			// value above 1 means a rectangle is drawn.
			if(m_iCellHeightSum > 1) {
				m_bHasTile = true;
			} else {
 				m_bHasTile = false;
			}
			// Leaves room for the circle plus 3 units. With a title height of 73 at Scale 1, the
			// cell is 73 + 23 = 96.
			m_iCellHeightSum += 2 * m_iRadius + 3;
			Size = new Size(DisplayRectangle.Width, DisplayRectangle.Height);
		}

		/// <summary>
		/// information of Parallel to write also in Title Cell
		/// </summary>
		/// <returns>Height of the title cell, 1 if no title cell is shown</returns>
		public override int InitTitleParameters() {
			int iCellHeightSum = 0;
			// Resolves this step's module instance from the primary project; whether its MetaData
			// is present decides between a described tile and the fallback name.
			IModuleInstanceObject MIO = OH.Resolve<IModuleInstanceObject>(Common.PrimaryProject().Handle, m_Sequence.Instance.InstanceGuid);
			IModule macro = MIO.MetaData;
			if(macro != null) {
				IModuleStepDecl iStepDecl = (IModuleStepDecl)macro.GetExtensionDecl(ModuleStepDeclCreator.ID);
				m_sTileName = GetTileName(macro);
				Size Sz;
				int tmpY;
				// Fits the name into the tile width less 6, with at most 2.4 font sizes of height,
				// and keeps the measured height.
				MSEH.FitString(m_sTileName, Scaled(MSECellConstants.iTilesWidth - 6), (int)(m_TextFont.Size * 2.4f), m_TextFont, out Sz, m_bPrinting);
				m_iTileNameHeight = Sz.Height;
				// Reserves 23 units above the name and 3 below, all scaled; tmpY keeps this sum so
				// that growth from added rows can be detected.
				iCellHeightSum = Scaled(23) + m_iTileNameHeight + Scaled(3);
				tmpY = iCellHeightSum;
				iCellHeightSum = AddParamsRefsIOsCommentVars(iCellHeightSum, MIO, macro, iStepDecl);
				// Only if rows were added does the tile get a 3-unit bottom margin and its real
				// height. Example at Scale 1: a name of 14 gives 40, rows add 30 to make 70, and
				// the margin makes 73, which is above 20, so 73 is returned. A sum exactly equal
				// to Scaled(20) yields 1.
				if(iCellHeightSum > tmpY) {
					iCellHeightSum += Scaled(3);
					if(iCellHeightSum > Scaled(20)) {
						return iCellHeightSum;
					}
					else if(iCellHeightSum < Scaled(20)) {
						return Scaled(20);
					}
					else {
						return 1;
					}
				}
				else {
					// Nothing besides the name was added, so 1 tells the caller there is no title
					// cell.
					return 1;
				}
			} 
			
			// Without metadata, the tile shows a fixed name and adds no rows, so the returned
			// height is the name block alone.
			m_sTileName = "Unknown Module";
			Size SZ;
			MSEH.FitString(m_sTileName, Scaled(MSECellConstants.iTilesWidth - 6), (int)(m_TextFont.Size * 2.4f), m_TextFont, out SZ, m_bPrinting);
			m_iTileNameHeight = SZ.Height;
			iCellHeightSum = Scaled(23) + m_iTileNameHeight + Scaled(3);
			return iCellHeightSum;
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
				if(m_bHasTile) {
					// The printed rectangle stops 2*radius+3 pixels above the bottom, where the
					// circle area begins.
					DrawCommonTileRectangle(e.Graphics, new Rectangle(AbsoluteBounds.X, AbsoluteBounds.Y, AbsoluteBounds.Width, AbsoluteBounds.Height - 2 * m_iRadius - 3));
				}
				Rectangle TmpRect = new Rectangle(AbsoluteLocation.X + m_CircleRect.X, AbsoluteLocation.Y + m_CircleRect.Y, m_CircleRect.Width, m_CircleRect.Height);
				DrawParallelTileCircle(e.Graphics, TmpRect);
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
		/// Is Parallel
		/// </summary>
		/// <returns></returns>
		public override bool IsParallel() {
			return true;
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
			if(Printing) {
				G.PageUnit = GraphicsUnit.Millimeter;
				G.PageScale = 0.1f;
			}
			// The circle sits 2 pixels above the bottom edge, centred horizontally, and the
			// rectangle ends at its top. Example at Scale 1 with a height of 96: the circle is at
			// y 74 with size 20, and the rectangle is 74 high.
			m_CircleRect = new Rectangle(DisplayRectangle.Width / 2 - m_iRadius, DisplayRectangle.Height - 2 * (m_iRadius) -1 - 1, 2 * m_iRadius, 2 * m_iRadius);
			if(m_bHasTile) {
                DrawCommonTileRectangle(G, new Rectangle(DisplayRectangle.X, DisplayRectangle.Y, DisplayRectangle.Width, m_CircleRect.Y));
			}
			DrawParallelTileCircle(G, m_CircleRect);
			G.Dispose();
		}

		public void DrawTileBitmap(Graphics G, Bitmap B, Rectangle Rect) {
			G.DrawImageUnscaled(B, Rect.X, Rect.Y);
		}

		public void DrawParallelTileCircle(Graphics G, Rectangle Rect) {
			using(Pen pParallel = new Pen(Brushes.Black, Scaled(3))) {
				G.DrawEllipse(pParallel, new Rectangle(Rect.X, Rect.Y, Rect.Width, Rect.Height));
			}
		}

		public override void DrawHover(Graphics G) {
			if(m_bHasTile) {
				// The overlays cover the rectangle minus 2*radius at the bottom, then fill the
				// whole circle.
				DrawCommonTileHover(G, new Rectangle(AbsoluteBounds.X, AbsoluteBounds.Y, AbsoluteBounds.Width, AbsoluteBounds.Height - 2 * m_iRadius));
			}
            using (Brush B = new SolidBrush(MSECellConstants.ColorHover))
            {
                G.FillEllipse(B, new Rectangle(AbsoluteLocation.X + m_CircleRect.X, AbsoluteLocation.Y + m_CircleRect.Y, m_CircleRect.Width, m_CircleRect.Height));
            }
        }

		/// <summary>
		/// Same as DrawSelect(Graphics), but drawn at the given origin.
		/// </summary>
		public override void DrawSelect(Graphics G, System.Drawing.Point Position) {
			if(m_bHasTile) {
                DrawCommonTileSelect(G, new Rectangle(Position.X, Position.Y, AbsoluteBounds.Width, AbsoluteBounds.Height - 2 * m_iRadius));
			}
            using (Brush B = new SolidBrush(MSECellConstants.ColorSelect))
            {
                G.FillEllipse(B, new Rectangle(Position.X + m_CircleRect.X, Position.Y + m_CircleRect.Y, m_CircleRect.Width, m_CircleRect.Height));
			}
        }

		public override void DrawSelect(Graphics G) {
			if(m_bHasTile) {
                DrawCommonTileSelect(G, new Rectangle(AbsoluteBounds.X, AbsoluteBounds.Y, AbsoluteBounds.Width, AbsoluteBounds.Height - 2 * m_iRadius));
			}
            using (Brush B = new SolidBrush(MSECellConstants.ColorSelect))
            {
                G.FillEllipse(B, new Rectangle(AbsoluteLocation.X + m_CircleRect.X, AbsoluteLocation.Y + m_CircleRect.Y, m_CircleRect.Width, m_CircleRect.Height));
            }
		}

		/// <summary>
		/// The parallel tile draws no shadow.
		/// </summary>
		public override void DrawShadow(Graphics G) {
		}

        public override void DrawOnlineActive(Graphics G)
        {
            if (m_bHasTile)
            {
                DrawCommonTileOnlineActive(G, new Rectangle(AbsoluteBounds.X, AbsoluteBounds.Y, AbsoluteBounds.Width, AbsoluteBounds.Height - 2 * m_iRadius));
            }
            using (Brush B = new SolidBrush(MSECellConstants.ColorOnlineActive))
            {
                G.FillEllipse(B, new Rectangle(AbsoluteLocation.X + m_CircleRect.X, AbsoluteLocation.Y + m_CircleRect.Y, m_CircleRect.Width, m_CircleRect.Height));
            }
        }

        public override void DrawOnlineBreakpointActive(Graphics G)
        {
            if (m_bHasTile)
            {
                DrawCommonTileOnlineBreakpointActive(G, new Rectangle(AbsoluteBounds.X, AbsoluteBounds.Y, AbsoluteBounds.Width, AbsoluteBounds.Height - 2 * m_iRadius));
            }
            using (Brush B = new SolidBrush(MSECellConstants.ColorOnlineBreakpointActive))
            {
                G.FillEllipse(B, new Rectangle(AbsoluteLocation.X + m_CircleRect.X, AbsoluteLocation.Y + m_CircleRect.Y, m_CircleRect.Width, m_CircleRect.Height));
            }
        }

        public override void DrawOnlineBreakpoint(Graphics G)
        {
            if (m_bHasTile)
            {
                DrawCommonTileOnlineBreakpoint(G, new Rectangle(AbsoluteBounds.X, AbsoluteBounds.Y, AbsoluteBounds.Width, AbsoluteBounds.Height - 2 * m_iRadius));
            }
            // The breakpoint state outlines the circle with a 3-pixel pen instead of filling it.
            using (Pen P = new Pen(MSECellConstants.ColorOnlineBreakpointActive, 3))
            {
                G.DrawEllipse(P, new Rectangle(AbsoluteLocation.X + m_CircleRect.X, AbsoluteLocation.Y + m_CircleRect.Y, m_CircleRect.Width, m_CircleRect.Height));
            }
        }

		#endregion	
		
 	}
	
}
