/*
 * Implements a Windows Forms control that maps data values onto a painting area and draws axis
 * systems and the graphs bound to them. OnPaint fills the background and paints the first axis
 * system. When BindAllXAxis is set, it then copies that system's X range onto the others, and
 * finally paints the remaining axes, every graph and every cursor. Graphs report data extremes to
 * their axis system through ReportNewMaxMin. The axis system uses them on its next Paint to move
 * its frontiers and raises ViewPortChanged, on which line graphs re-map their pixel points. The
 * whole setup can be written to, and rebuilt from, a Hashtable keyed by a control ID.
 */
#define DEBUG
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

namespace PELTELOR.ElreVia._PlotLib
{
	/// <summary>
	/// The control owns the axis-system and graph lists, the painting-area origin and size that
	/// every coordinate mapping uses, the selection appearance, cursors and extra reference lines.
	/// </summary>
	public class PlotLib : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Bit flags for AxisSystem.ForceFrontiers. PLFF_OPEN lets Paint adopt the reported data
		/// range and makes SetViewPort refuse changes. XAUTO and YAUTO adopt the reported range for
		/// one axis. XOFFSET and YOFFSET keep the current viewport width but slide it to the newest
		/// data. PLFF_CLOSE, being 0, sets no bit and leaves the frontiers as configured.
		/// </summary>
		public const int PLFF_CLOSE = 0;
		public const int PLFF_OPEN = 1;
		public const int PLFF_XAUTO = 2;
		public const int PLFF_YAUTO = 4;
		public const int PLFF_XOFFSET = 8;
		public const int PLFF_YOFFSET = 16;
		/// <summary>
		/// Bits for nPaintArrow, tested in AxisSystem.Paint. Either PAINTNORMAL or PAINTFILL turns
		/// arrowheads on, and PAINTFILL wins with a filled triangle. HIDEX and HIDEY suppress the
		/// arrow on one axis. PLPA_DONTPAINT, being 0, draws none.
		/// </summary>
		public const int PLPA_DONTPAINT = 0;
		public const int PLPA_PAINTNORMAL = 1;
		public const int PLPA_PAINTFILL = 2;
		public const int PLPA_HIDEX = 4;
		public const int PLPA_HIDEY = 8;
		public const int DSXA_BOTTOM = 0;
		public const int DSXA_ZERO = 1;
		/// <summary>
		/// Bits for a subdivision's nLabelAlignmentType. PaintSubDivisions uses MAXIMUM and ZERO to
		/// choose where mode-2 ticks start. PaintLabels uses ROUNDED to round label values to the
		/// tick step, and the ALWAYS* bits to force the side a label is written on. PLLA_MINIMUM,
		/// being 0, is the fallback start at the axis origin end.
		/// </summary>
		public const int PLLA_MINIMUM = 0;
		public const int PLLA_MAXIMUM = 1;
		public const int PLLA_ZERO = 2;
		public const int PLLA_ROUNDED = 4;
		public const int PLLA_ALWAYSOVER = 8;
		public const int PLLA_ALWAYSLEFT = 0x10;
		public const int PLLA_ALWAYSUNDER = 0x20;
		public const int PLLA_ALWAYSRIGHT = 0x40;
		/// <summary>
		/// Caption styles for nDescriptionXStyle and nDescriptionYStyle. Paint compares them with
		/// == in switches rather than testing bits, and PLLS_DONTWRITE suppresses the caption.
		/// </summary>
		public const int PLLS_DONTWRITE = 0;
		public const int PLLS_WRITEOVER = 1;
		public const int PLLS_WRITEUNDER = 2;
		public const int PLLS_WRITELEFT = 4;
		public const int PLLS_WRITERIGHT = 8;
		public const int PLLS_AXISALIGNED = 0x10;

		/// <summary>
		/// One pair of X and Y axes. It holds the visible range per axis as converter objects, the
		/// converters that turn those objects into floats, placement, direction and subdivision
		/// settings. It maps between data values and pixels, draws axes, ticks, labels and
		/// captions, and gathers data extremes reported by graphs between paints.
		/// </summary>
		public class AxisSystem : AxisSystemInterface2
		{
			public delegate void ViewPortChangedEventHandler(PlotLib pl);

			/// <summary>
			/// Visible range per axis: index 0 is the lower frontier and index 1 the upper, in the
			/// converter's object form. Paint and SetViewPort write entries in place, so arrays
			/// handed out by GetViewPort change along with them.
			/// </summary>
			object[] m_oFrontiersX;
			object[] m_oFrontiersY;
			/// <summary>
			/// PLFF_* bit set read by Paint and SetViewPort. The ForceFrontiers setter changes it,
			/// and EditProperties resets it from the config.
			/// </summary>
			int m_nForceFrontiers;
			/// <summary>
			/// Placement codes for Paint: X chooses the row of the horizontal axis line and Y the
			/// column of the vertical one. 1 and -1 pin the line to an edge, 2 and -2 pin it when
			/// zero is out of range, and other values put it on the zero line or in the middle.
			/// </summary>
			Point m_pPosition;
			/// <summary>
			/// Orientation per axis, reduced to -1, 0 or 1 by EditProperties. Only 1 anchors the
			/// lower frontier at the painting-area origin; any other value takes the mirrored
			/// branch, which anchors the upper frontier there.
			/// </summary>
			Point m_pDirection;
			SubDivisionConfigClass[] m_pSubDivisionsX;
			SubDivisionConfigClass[] m_pSubDivisionsY;
			Pen m_pPen;
			public PlotLibTypeConverter m_tcXXConverter;
			public PlotLibTypeConverter m_tcYYConverter;
			public AxisSystemConfigClass m_pAxisConfig;

			public event ViewPortChangedEventHandler ViewPortChanged;

			public void OnViewPortChanged(PlotLib pl)
			{
				if (this.ViewPortChanged != null)
				{
					this.ViewPortChanged(pl);
				}
			}

			public int ForceFrontiers
			{
				get { return this.m_nForceFrontiers; }
				set { this.m_nForceFrontiers = value; }
			}

			#region Konstruktoren
			/// <summary>
			/// Extremes queued by ReportNewMaxMin since the last Paint. Each entry is a two-element
			/// {x, y} object array held by reference, and EvaluateMax/EvaluateMin fold the entries
			/// and empty the lists.
			/// </summary>
			System.Collections.ArrayList m_arylstMax = new System.Collections.ArrayList();
			System.Collections.ArrayList m_arylstMin = new System.Collections.ArrayList();

			public AxisSystem()
			{
			}

			/// <summary>
			/// The config must already carry both converters, because EditProperties converts the
			/// frontiers with them immediately.
			/// </summary>
			public AxisSystem(AxisSystemConfigClass config)
			{
				this.EditProperties(config);
			}
			#endregion Konstruktoren

			#region public functions
			#region Save with Axis
			/// <summary>
			/// Queues one graph's minimum and maximum for the next Paint. Each array is queued only
			/// if it has at least two entries and both of the first two are non-null. A rejected
			/// array makes the result false, but the other one may still be queued.
			/// </summary>
			public bool ReportNewMaxMin(object[] pMin, object[] pMax)
			{
				bool bResult = true;

				if (pMax != null && pMax.Length > 1 && pMax[0] != null && pMax[1] != null)
				{
					m_arylstMax.Add(pMax);
				}
				else
				{ bResult = false; }

				if (pMin != null && pMin.Length > 1 && pMin[0] != null && pMin[1] != null)
				{
					m_arylstMin.Add(pMin);
				}
				else
				{ bResult = false; }
				return bResult;
			}

			/// <summary>
			/// Folds every queued maximum into one {x, y} pair, comparing each component through
			/// its own converter, so the X winner and the Y winner may come from different graphs.
			/// Example: {1, 9} and {5, 3} give {5, 9}. The result is the first queued array itself,
			/// overwritten in place. It is null when nothing was queued, and the queue is cleared
			/// either way.
			/// </summary>
			public object[] EvaluateMax()
			{
				object[] oResult;

				if (m_arylstMax.Count > 0)
				{
					oResult = (object[])m_arylstMax[0];
					foreach (object[] valueTemp in m_arylstMax)
					{
						if (valueTemp[0] != null && valueTemp[1] != null)
						{
							oResult[0] = m_tcXXConverter.ConvertToNumber(valueTemp[0]) > m_tcXXConverter.ConvertToNumber(oResult[0]) ? valueTemp[0] : oResult[0];
							oResult[1] = m_tcYYConverter.ConvertToNumber(valueTemp[1]) > m_tcYYConverter.ConvertToNumber(oResult[1]) ? valueTemp[1] : oResult[1];
						}
					}
				}
				else
				{
					oResult = null;
				}
				m_arylstMax.Clear();
				return oResult;
			}

			/// <summary>
			/// Counterpart of EvaluateMax using &lt;, so queued {1, 9} and {5, 3} give {1, 3} in
			/// the first array. Returns null on an empty queue and clears the queue on return.
			/// </summary>
			public object[] EvaluateMin()
			{
				object[] oResult;

				if (m_arylstMin.Count > 0)
				{
					oResult = (object[])m_arylstMin[0];
					foreach (object[] valueTemp in m_arylstMin)
					{
						oResult[0] = m_tcXXConverter.ConvertToNumber(valueTemp[0]) < m_tcXXConverter.ConvertToNumber(oResult[0]) ? valueTemp[0] : oResult[0];
						oResult[1] = m_tcYYConverter.ConvertToNumber(valueTemp[1]) < m_tcYYConverter.ConvertToNumber(oResult[1]) ? valueTemp[1] : oResult[1];
					}
				}
				else
				{
					oResult = null;
				}
				m_arylstMin.Clear();
				return oResult;
			}
			#endregion Save with Axis

			// Datenübergabe an das Achsensystem
			public bool EditProperties(AxisSystemConfigClass pAxisConfig)
			{
				// Converters are taken first because the numeric config frontiers are turned into
				// converter objects with them. Directions are reduced to their sign so later code
				// can compare against 1 and -1. A null pen in the config keeps the previous pen.
				// The config object itself is kept, so GetProperties returns it and RestoreConfig
				// re-applies it.
				bool bResult = true;
				m_tcXXConverter = pAxisConfig.tcConverterX;
				m_tcYYConverter = pAxisConfig.tcConverterY;
				m_oFrontiersX = new object[2];
				m_oFrontiersX[0] = m_tcXXConverter.ConvertBackToObject(pAxisConfig.XFrontiers[0]);
				m_oFrontiersX[1] = m_tcXXConverter.ConvertBackToObject(pAxisConfig.XFrontiers[1]);
				m_oFrontiersY = new object[2];
				m_oFrontiersY[0] = m_tcYYConverter.ConvertBackToObject(pAxisConfig.YFrontiers[0]);
				m_oFrontiersY[1] = m_tcYYConverter.ConvertBackToObject(pAxisConfig.YFrontiers[1]);
				this.m_pPosition = pAxisConfig.pPosition;
				this.m_pPosition.X = this.m_pPosition.X;
				this.m_pPosition.Y = this.m_pPosition.Y;
				this.m_pDirection = pAxisConfig.pDirection;
				this.m_pDirection.X = Math.Sign(this.m_pDirection.X);
				this.m_pDirection.Y = Math.Sign(this.m_pDirection.Y);
				this.m_pSubDivisionsX = pAxisConfig.psubX;
				this.m_pSubDivisionsY = pAxisConfig.psubY;
				this.m_nForceFrontiers = pAxisConfig.nForceFrontiers;
				if (pAxisConfig.pPen != null)
				{
					this.m_pPen = pAxisConfig.pPen;
				}

				if (m_oFrontiersX.GetLength(0) < 2)
				{ bResult = false; }
				if (m_oFrontiersY.GetLength(0) < 2)
				{ bResult = false; }
				m_pAxisConfig = pAxisConfig;
				return bResult;
			}

			// Datenrückgabe aus dem Achsensystem
			public AxisSystemConfigClass GetProperties()
			{
				return m_pAxisConfig;
			}

			/// <summary>
			/// Replaces the frontiers with caller values and hands back clones of the old ones
			/// through oldX and oldY. With PLFF_OPEN set or a null oFrontiersX, it changes nothing
			/// and returns false. Values are copied element by element into the existing arrays up
			/// to the shorter length. Each element is compared with object !=, which is reference
			/// inequality. A null oFrontiersY returns false after X has already been copied;
			/// OnPaint uses this X-only path to bind axes.
			/// </summary>
			public bool SetViewPort(object[] oFrontiersX, object[] oFrontiersY, out object[] oldX, out object[] oldY)
			{
				bool bResult = false;
				oldX = (object[])m_oFrontiersX.Clone();
				oldY = (object[])m_oFrontiersY.Clone();
				if ((this.m_nForceFrontiers & PLFF_OPEN) == PLFF_OPEN || oFrontiersX == null)
				{
					bResult = false;
				}
				else
				{
					if (this.m_oFrontiersX == null)
					{
						this.m_oFrontiersX = oFrontiersX;
						bResult = true;
					}
					else
					{
						for (int i = 0; i < this.m_oFrontiersX.GetLength(0) && i < oFrontiersX.GetLength(0); i++)
						{
							if (this.m_oFrontiersX[i] != oFrontiersX[i])
							{
								this.m_oFrontiersX[i] = oFrontiersX[i];
								bResult = true;
							}
						}
					}
					if (oFrontiersY != null)
					{
						if (this.m_oFrontiersY == null)
						{
							this.m_oFrontiersY = oFrontiersY;
							bResult = true;
						}
						else
						{
							for (int i = 0; i < this.m_oFrontiersY.GetLength(0) && i < oFrontiersY.GetLength(0); i++)
							{
								if (this.m_oFrontiersY[i] != oFrontiersY[i])
								{
									this.m_oFrontiersY[i] = oFrontiersY[i];
									bResult = true;
								}
							}
						}
					}
					else
					{ bResult = false; }
				}
				return bResult;
			}

			/// <summary>
			/// Returns the live frontier array, not a copy. OnPaint passes the first axis system's
			/// X array straight into the others' SetViewPort.
			/// </summary>
			public object[] GetViewPort(bool bReturnX)
			{
				if (bReturnX)
				{ return this.m_oFrontiersX; }
				else
				{ return this.m_oFrontiersY; }
			}

			/// <summary>
			/// Scales every subdivision label font by the square root of the size ratio for its
			/// axis. Doubling the width (factor.X 2) enlarges X label fonts about 1.41 times, not
			/// 2. The new Font objects replace the old ones inside the subdivision config entries.
			/// </summary>
			public void Resize(PointF factor)
			{
				for (int i = 0; i < this.m_pSubDivisionsX.Length; i++)
				{
					m_pSubDivisionsX[i].fLabelFont = new Font(this.m_pSubDivisionsX[i].fLabelFont.Name, this.m_pSubDivisionsX[i].fLabelFont.Size * (float)Math.Sqrt(factor.X));
				}
				for (int i = 0; i < this.m_pSubDivisionsY.Length; i++)
				{
					m_pSubDivisionsY[i].fLabelFont = new Font(this.m_pSubDivisionsY[i].fLabelFont.Name, this.m_pSubDivisionsY[i].fLabelFont.Size * (float)Math.Sqrt(factor.Y));
				}
			}

			/// <summary>
			/// Maps a data point into pixels: the span from origin to origin + size - 1 is divided
			/// by the frontier span. Example: X frontiers 0..100, origin 10, size 201 give 200 /
			/// 100 = 2 pixels per unit. X 25 then maps to 10 + 2 * 25 = 60, or with a mirrored
			/// direction to 10 - 2 * (25 - 100) = 160. Returns (0,0) when a frontier is null or
			/// either frontier span is zero.
			/// </summary>
			public PointF VirtualToReal(PointF p, PlotLib pb)
			{
				if (this.m_oFrontiersX == null || this.m_oFrontiersX.GetLength(0) < 2 || this.m_oFrontiersX[0] == null || this.m_oFrontiersX[1] == null ||
					this.m_oFrontiersY == null || this.m_oFrontiersY.GetLength(0) < 2 || this.m_oFrontiersY[0] == null || this.m_oFrontiersY[1] == null)
				{ return new PointF(0, 0); }
				float fX1 = this.m_tcXXConverter.ConvertToNumber(this.m_oFrontiersX[1]);
				float fX0 = this.m_tcXXConverter.ConvertToNumber(this.m_oFrontiersX[0]);
				float fY1 = this.m_tcYYConverter.ConvertToNumber(this.m_oFrontiersY[1]);
				float fY0 = this.m_tcYYConverter.ConvertToNumber(this.m_oFrontiersY[0]);
				if (fX1 - fX0 == 0 || fY1 - fY0 == 0)
				{
					return new PointF(0, 0);
				}
				float fLX, fRX, fLY, fRY, fCX, fCY;

				fLX = pb.PaintingAreaOrigin.X;
				fRX = pb.PaintingAreaSize.X + fLX - 1;
				fLY = pb.PaintingAreaOrigin.Y;
				fRY = pb.PaintingAreaSize.Y + fLY - 1;

				fCX = (fRX - fLX) / (fX1 - fX0);
				fCY = (fRY - fLY) / (fY1 - fY0);

				if (this.m_pDirection.X == 1)
				{ p.X = fLX + fCX * (p.X - fX0); }
				else
				{ p.X = fLX + -1 * fCX * (p.X - fX1); }
				if (this.m_pDirection.Y == 1)
				{ p.Y = fLY + fCY * (p.Y - fY0); }
				else
				{ p.Y = fLY + -1 * fCY * (p.Y - fY1); }
				return p;
			}

			/// <summary>
			/// Inverse of VirtualToReal: subtract the origin, scale by units per pixel, then apply
			/// the direction sign and add the anchored frontier. With the numbers above, pixel 60
			/// gives (60 - 10) * 0.5 + 0 = 25. In the mirrored case pixel 160 gives -(150 * 0.5) +
			/// 100 = 25. Returns the point unchanged when a frontier is null or the last pixel is
			/// 0.
			/// </summary>
			public PointF RealToVirtual(PointF p, PlotLib pb)
			{
				if (this.m_oFrontiersX == null || this.m_oFrontiersX.Length < 2 || this.m_oFrontiersX[0] == null || this.m_oFrontiersX[1] == null ||
					this.m_oFrontiersY == null || this.m_oFrontiersY.Length < 2 || this.m_oFrontiersY[0] == null || this.m_oFrontiersY[1] == null)
				{ return p; }
				float fX1 = this.m_tcXXConverter.ConvertToNumber(this.m_oFrontiersX[1]);
				float fX0 = this.m_tcXXConverter.ConvertToNumber(this.m_oFrontiersX[0]);
				float fY1 = this.m_tcYYConverter.ConvertToNumber(this.m_oFrontiersY[1]);
				float fY0 = this.m_tcYYConverter.ConvertToNumber(this.m_oFrontiersY[0]);
				float fLX, fRX, fLY, fRY, fCX, fCY;

				fLX = pb.PaintingAreaOrigin.X;
				fRX = pb.PaintingAreaSize.X + fLX - 1;
				fLY = pb.PaintingAreaOrigin.Y;
				fRY = pb.PaintingAreaSize.Y + fLY - 1;
				if (fRX == 0 || fRY == 0)
				{ return p; }
				fCX = (fX1 - fX0) / (fRX - fLX);
				fCY = (fY1 - fY0) / (fRY - fLY);

				p.X = (p.X - fLX) * fCX;
				p.Y = (p.Y - fLY) * fCY;
				p.X = this.m_pDirection.X * p.X + (this.m_pDirection.X == 1 ? fX0 : fX1);
				p.Y = this.m_pDirection.Y * p.Y + (this.m_pDirection.Y == 1 ? fY0 : fY1);
				return p;
			}

			/// <summary>
			/// Draws the painting-area frame first. It then adapts the frontiers to extremes
			/// reported since the last paint, and places and draws both axis lines with ticks,
			/// labels, arrows and captions. Adaptation comes before any drawing so ticks and labels
			/// already use the new range. Returns false, after frame and adaptation, when any
			/// frontier is null or pl is null.
			/// </summary>
			public bool Paint(PaintEventArgs e, PlotLib pl)
			{
				e.Graphics.DrawRectangle(Pens.Black, pl.PaintingAreaOrigin.X, pl.PaintingAreaOrigin.Y, pl.PaintingAreaSize.X, pl.PaintingAreaSize.Y);

				float fYAxisX1, fYAxisY1, fYAxisX2, fYAxisY2,
					fXMin, fXMax, fYMin, fYMax, fXOrigin, fXEnd,
					fYOrigin, fYEnd;
				// Evaluating empties both queues, so reported extremes are used by the next paint
				// only. Graphs that report nothing new leave the frontiers unchanged.
				object[] oMax = this.EvaluateMax();
				object[] oMin = this.EvaluateMin();
				bool bD = false;

				// Offset modes keep the current viewport width or height and slide it, so the
				// newest data stays in view.
				bool bXMaximized = ((m_nForceFrontiers & PLFF_XOFFSET) != 0);

				bool bYMaximized = ((m_nForceFrontiers & PLFF_YOFFSET) != 0);

				if (oMax != null && oMin != null)
				{
					// Data narrower than the viewport: start at the data minimum and keep the
					// width. Example: viewport 0..10 with data 3..8 becomes 3..13. Wider data: end
					// at the data maximum instead, so data 3..25 gives 15..25.
					if (bXMaximized)
					{
						float fViewport, fWidth, fMinimum, fLocalWidth;
						fViewport = m_tcXXConverter.ConvertToNumber(m_oFrontiersX[1]) - m_tcXXConverter.ConvertToNumber(m_oFrontiersX[0]);
						fWidth = m_tcXXConverter.ConvertToNumber(oMax[0]);
						fMinimum = m_tcXXConverter.ConvertToNumber(oMin[0]);
						fLocalWidth = fWidth - fMinimum;
						if (fLocalWidth < fViewport)
						{
							m_oFrontiersX[1] = m_tcXXConverter.ConvertBackToObject(fMinimum + fViewport);
							m_oFrontiersX[0] = oMin[0];
							bD = true;
						}
						else
						{
							if (m_oFrontiersX[1] != oMax[0] || m_oFrontiersX[0] != m_tcXXConverter.ConvertBackToObject(fWidth - fViewport))
							{
								m_oFrontiersX[1] = oMax[0];
								m_oFrontiersX[0] = m_tcXXConverter.ConvertBackToObject(fWidth - fViewport);
								bD = true;
							}
						}
					}
					else if ((this.m_nForceFrontiers & (PLFF_OPEN | PLFF_XAUTO)) != 0)
					{
						// Auto mode adopts the data range as it is. It is skipped when maximum and
						// minimum are the same object, as when one element set both extremes, so
						// the span is not collapsed that way.
						if (m_oFrontiersX[1] != oMax[0] || m_oFrontiersX[0] != oMin[0])
						{
							if (oMax[0] != oMin[0])
							{
								m_oFrontiersX[1] = oMax[0];
								m_oFrontiersX[0] = oMin[0];
								bD = true;
							}
						}
					}
				}

				if (oMax != null && oMin != null)
				{
					float fViewport, fData1, fData0;
					float fCursorPosition;
					// Anchors the top of the viewport at the data maximum and keeps its height.
					// For an Unsigned converter the lower frontier is kept from going below 0:
					// height 100 with maximum 40 gives 0..100 instead of -60..40.
					if (bYMaximized)
					{
						fViewport = m_tcYYConverter.ConvertToNumber(m_oFrontiersY[1]) - m_tcYYConverter.ConvertToNumber(m_oFrontiersY[0]);
						fData1 = m_tcYYConverter.ConvertToNumber(oMax[1]);
						if (oMax[1] != m_oFrontiersY[1])
						{
							if (m_tcYYConverter.Unsigned && fData1 - fViewport < 0)
							{
								m_oFrontiersY[1] = m_tcYYConverter.ConvertBackToObject(fViewport);
								m_oFrontiersY[0] = m_tcYYConverter.ConvertBackToObject(0);
								bD = true;
							}
							else
							{
								m_oFrontiersY[1] = oMax[1];
								m_oFrontiersY[0] = m_tcYYConverter.ConvertBackToObject(fData1 - fViewport);
								bD = true;
							}
						}
					}
					else if ((this.m_nForceFrontiers & (PLFF_OPEN | PLFF_YAUTO)) != 0)
					{
						if (m_oFrontiersY[1] != oMax[1] || m_oFrontiersY[0] != oMin[1])
						{
							// Distinct extremes replace the Y range. Equal ones only move the
							// frontier the single value lies beyond, so frontiers 0..10 with value
							// 12 become 0..12. bD is still set when the value lies inside.
							if (oMax[1] != oMin[1])
							{
								m_oFrontiersY[1] = oMax[1];
								m_oFrontiersY[0] = oMin[1];
								bD = true;
							}
							else
							{
								fCursorPosition = m_tcYYConverter.ConvertToNumber(oMax[1]);
								fData1 = m_tcYYConverter.ConvertToNumber(m_oFrontiersY[1]);
								fData0 = m_tcYYConverter.ConvertToNumber(m_oFrontiersY[0]);
								if (fCursorPosition > fData1)
								{
									m_oFrontiersY[1] = oMax[1];
								}
								else if (fCursorPosition < fData0)
								{
									m_oFrontiersY[0] = oMin[1];
								}
								bD = true;
							}
						}
					}
				}

				// Raised once per paint, after both axes have adapted. LineGraph's handler then
				// re-maps its pixel points before the graphs paint.
				if (bD)
				{ this.OnViewPortChanged(pl); }

				if (this.m_oFrontiersX == null || this.m_oFrontiersX.GetLength(0) < 2 || this.m_oFrontiersX[0] == null || this.m_oFrontiersX[1] == null ||
					this.m_oFrontiersY == null || this.m_oFrontiersY.GetLength(0) < 2 || this.m_oFrontiersY[0] == null || this.m_oFrontiersY[1] == null || pl == null)
				{ return false; }
				float X1 = this.m_tcXXConverter.ConvertToNumber(this.m_oFrontiersX[1]), X0 = this.m_tcXXConverter.ConvertToNumber(this.m_oFrontiersX[0]), Y1 = this.m_tcYYConverter.ConvertToNumber(this.m_oFrontiersY[1]), Y0 = this.m_tcYYConverter.ConvertToNumber(this.m_oFrontiersY[0]);

				// Pixel bounds of the painting area; each End is the last pixel, origin + size -
				// 1.
				fXOrigin = pl.PaintingAreaOrigin.X;
				fXEnd = pl.PaintingAreaSize.X + fXOrigin - 1;
				fYOrigin = pl.PaintingAreaOrigin.Y;
				fYEnd = pl.PaintingAreaSize.Y + fYOrigin - 1;


				// Caption fonts. A null font falls back below to the last subdivision level's
				// label font for that axis.
				Font fXFont = this.GetProperties().fDescriptionXFont, fYFont = this.GetProperties().fDescriptionYFont;

				fXMin = fXOrigin;
				fXMax = fXEnd;
				// m_pPosition.X places the X axis vertically: 1 at the top and -1 at the bottom.
				// For other values, the axis sits at the zero row when the product of the Y
				// frontiers is at most 0. Otherwise -2 puts it at the bottom, 2 at the top, and
				// anything else in the middle.
				switch (this.m_pPosition.X)
				{
					case 1:
						fYMin = fYMax = fYOrigin;
						break;
					case -1:
						fYMin = fYMax = fYEnd;
						break;
					case 0:
					default:
						if (this.m_tcYYConverter.ConvertToNumber(this.m_oFrontiersY[1]) * this.m_tcYYConverter.ConvertToNumber(this.m_oFrontiersY[0]) <= 0)
						{
							// The X axis sits on the row where 0 maps. Example: Y frontiers
							// -20..80 over rows 0..99 give 0 + |99 * -20 / 100| = 19.8. With Y
							// direction -1 this flips to 99 + 0 - 19.8 = 79.2, so zero sits a
							// fifth of the way up from the bottom.
							fYMin = fYMax = fYOrigin + Math.Abs((fYEnd - fYOrigin) * this.m_tcYYConverter.ConvertToNumber(this.m_oFrontiersY[0]) / (this.m_tcYYConverter.ConvertToNumber(this.m_oFrontiersY[1]) - this.m_tcYYConverter.ConvertToNumber(this.m_oFrontiersY[0])));
							if (this.m_pDirection.Y == -1)
							{
								fYMin = fYMax = fYEnd + fYOrigin - fYMin;
							}
						}
						else
						{
							if (this.m_pPosition.X == -2)
							{
								fYMin = fYMax = fYEnd;
							}
							else if (this.m_pPosition.X == 2)
							{
								fYMin = fYMax = fYOrigin;
							}
							else
							{
								fYMin = fYMax = fYOrigin + (fYEnd - fYOrigin) / 2;
							}
						}
						break;
				}

				// Only over and under captions move the X axis. WRITEOVER keeps it at least one
				// caption height below y = 0, and WRITEUNDER keeps it one caption height above the
				// control's Bottom, using the size measured with the chosen font.
				if (this.GetProperties().nDescriptionXStyle != PLLS_DONTWRITE && this.GetProperties().stDescriptionXText != null && this.GetProperties().stDescriptionXText.Length > 0)
				{
					if (fXFont == null && this.GetProperties().psubX != null && this.GetProperties().psubX.Length > 0)
						fXFont = this.GetProperties().psubX[this.GetProperties().psubX.Length - 1].fLabelFont;
					SizeF size = e.Graphics.MeasureString(this.GetProperties().stDescriptionXText, fXFont);
					switch (this.GetProperties().nDescriptionXStyle)
					{
						case 3:
						case PLLS_WRITELEFT:
						case PLLS_WRITERIGHT:
						case PLLS_AXISALIGNED:
							break;
						case PLLS_WRITEOVER:
							if (fYMax <= size.Height)
							{
								fYMax = fYMin = size.Height;
							}
							break;
						case PLLS_WRITEUNDER:
							if (fYMax >= pl.Bottom - size.Height)
							{
								fYMax = fYMin = pl.Bottom - size.Height;
							}
							break;
						default:
							break;
					}
				}

				// The Y axis always spans the full painting-area height, and only its column is
				// chosen. The same scheme as the X axis applies, driven by m_pPosition.Y and the X
				// frontiers: 1 or 2 puts it at the origin side, -1 or -2 at the far side,
				// otherwise on zero or in the middle.
				fYAxisY1 = fYOrigin;
				fYAxisY2 = fYEnd;
				switch (this.m_pPosition.Y)
				{
					case 1:
						fYAxisX1 = fYAxisX2 = fXOrigin;
						break;
					case -1:
						fYAxisX1 = fYAxisX2 = fXEnd;
						break;
					case 0:
					default:
						if (this.m_tcXXConverter.ConvertToNumber(this.m_oFrontiersX[1]) * this.m_tcXXConverter.ConvertToNumber(this.m_oFrontiersX[0]) <= 0)
						{
							fYAxisX2 = fYAxisX1 = fXOrigin + Math.Abs((fXEnd - fXOrigin) * this.m_tcXXConverter.ConvertToNumber(this.m_oFrontiersX[0]) / (this.m_tcXXConverter.ConvertToNumber(this.m_oFrontiersX[1]) - this.m_tcXXConverter.ConvertToNumber(this.m_oFrontiersX[0])));
							if (this.m_pDirection.X == -1)
							{
								fYAxisX2 = fYAxisX1 = fXEnd + fXOrigin - fYAxisX2;
							}
						}
						else
						{
							if (this.m_pPosition.Y == 2)
							{
								fYAxisX2 = fYAxisX1 = fXOrigin;
							}
							else if (this.m_pPosition.Y == -2)
							{
								fYAxisX2 = fYAxisX1 = fXEnd;
							}
							else
							{
								fYAxisX2 = fYAxisX1 = fXOrigin + (fXEnd - fXOrigin) / 2;
							}
						}
						break;
				}

				// Left and right captions move the Y axis inward when it sits close to that edge
				// of the control, making room for the caption text.
				if (this.GetProperties().nDescriptionYStyle != PLLS_DONTWRITE && this.GetProperties().stDescriptionYText != null && this.GetProperties().stDescriptionYText.Length > 0)
				{
					if (fYFont == null && this.GetProperties().psubY != null && this.GetProperties().psubY.Length > 0)
						fYFont = this.GetProperties().psubY[this.GetProperties().psubY.Length - 1].fLabelFont;
					SizeF size = e.Graphics.MeasureString(this.GetProperties().stDescriptionYText, fYFont);
					switch (this.GetProperties().nDescriptionYStyle)
					{
						case PLLS_WRITEOVER:
						case PLLS_WRITEUNDER:
						case 3:
						case PLLS_AXISALIGNED:
							break;
						case PLLS_WRITELEFT:
							if (fYAxisX2 <= size.Height)
							{
								fYAxisX2 = fYAxisX1 = size.Width;
							}
							break;
						case PLLS_WRITERIGHT:
							if (fYAxisX2 >= pl.Width - size.Height)
							{
								fYAxisX2 = fYAxisX1 = pl.Width - size.Width;
							}
							break;
						default:
							break;
					}
				}

				// Ticks are drawn first and return one rectangle list per subdivision level.
				// PaintLabels anchors labels on those rectangles, so both calls must get the same
				// subdivision array and axis endpoints.
				System.Collections.ArrayList[] alXDivs = PaintSubDivisions(e, pl, this.m_pSubDivisionsX, fXMin, fYMin, fXMax, fYMax);
				System.Collections.ArrayList[] alYDivs = PaintSubDivisions(e, pl, this.m_pSubDivisionsY, fYAxisX1, fYAxisY1, fYAxisX2, fYAxisY2);

				// Hiding the X axis suppresses its labels and line. Its ticks and grid lines are
				// still drawn by the call above.
				if (pl.ShowXAxis)
				{
					PaintLabels(alXDivs, e, pl, this.m_pSubDivisionsX, fXMin, fYMin, fXMax, fYMax, true);
				}

				PaintLabels(alYDivs, e, pl, this.m_pSubDivisionsY, fYAxisX1, fYAxisY1, fYAxisX2, fYAxisY2, false);

				if (pl.ShowXAxis)
				{
					e.Graphics.DrawLine(this.m_pPen, fXMin, fYMin, fXMax, fYMax);
				}

				e.Graphics.DrawLine(this.m_pPen, fYAxisX1, fYAxisY1, fYAxisX2, fYAxisY2);
				// Arrowheads are 3-pixel chevrons or filled triangles at the end the direction
				// points to: the maximum end for direction 1, the minimum end for -1.
				if ((this.m_pAxisConfig.nPaintArrow & PLPA_PAINTFILL) != 0 ||
					(this.m_pAxisConfig.nPaintArrow & PLPA_PAINTNORMAL) != 0)
				{
					if ((this.m_pAxisConfig.nPaintArrow & PLPA_HIDEX) == 0)
					{
						if ((this.m_pAxisConfig.nPaintArrow & PLPA_PAINTFILL) != 0)
						{
							PointF[] py = new PointF[3];
							py[0] = new PointF(this.m_pDirection.X == -1 ? fXMin + 3 : fXMax - 3, this.m_pDirection.X == -1 ? fYMin - 3 : fYMax - 3);
							py[1] = new PointF(this.m_pDirection.X == -1 ? fXMin : fXMax, this.m_pDirection.X == -1 ? fYMin : fYMax);
							py[2] = new PointF(this.m_pDirection.X == -1 ? fXMin + 3 : fXMax - 3, this.m_pDirection.X == -1 ? fYMin + 3 : fYMax + 3);
							e.Graphics.DrawPolygon(this.m_pPen, py);
							e.Graphics.FillPolygon(new SolidBrush(this.m_pPen.Color), py);
						}
						else if (this.m_pDirection.X == -1)
						{
							e.Graphics.DrawLine(this.m_pPen, fXMin + 3, fYMin - 3, fXMin, fYMin);
							e.Graphics.DrawLine(this.m_pPen, fXMin + 3, fYMin + 3, fXMin, fYMin);
						}
						else
						{
							e.Graphics.DrawLine(this.m_pPen, fXMax - 3, fYMax - 3, fXMax, fYMax);
							e.Graphics.DrawLine(this.m_pPen, fXMax - 3, fYMax + 3, fXMax, fYMax);
						}
					}
				}

				if ((this.m_pAxisConfig.nPaintArrow & PLPA_PAINTFILL) != 0 ||
					(this.m_pAxisConfig.nPaintArrow & PLPA_PAINTNORMAL) != 0)
				{
					if ((this.m_pAxisConfig.nPaintArrow & PLPA_HIDEY) == 0)
					{
						if ((this.m_pAxisConfig.nPaintArrow & PLPA_PAINTFILL) != 0)
						{
							PointF[] py = new PointF[3];
							py[0] = new PointF(this.m_pDirection.Y == -1 ? fYAxisX1 - 3 : fYAxisX2 - 3, this.m_pDirection.Y == -1 ? fYAxisY1 + 3 : fYAxisY2 - 3);
							py[1] = new PointF(this.m_pDirection.Y == -1 ? fYAxisX1 : fYAxisX2, this.m_pDirection.Y == -1 ? fYAxisY1 : fYAxisY2);
							py[2] = new PointF(this.m_pDirection.Y == -1 ? fYAxisX1 + 3 : fYAxisX2 + 3, this.m_pDirection.Y == -1 ? fYAxisY1 + 3 : fYAxisY2 - 3);
							e.Graphics.DrawPolygon(this.m_pPen, py); e.Graphics.FillPolygon(new SolidBrush(this.m_pPen.Color), py);
						}
						else if (this.m_pDirection.Y == -1)
						{
							e.Graphics.DrawLine(this.m_pPen, fYAxisX1 - 3, fYAxisY1 + 3, fYAxisX1, fYAxisY1);
							e.Graphics.DrawLine(this.m_pPen, fYAxisX1 + 3, fYAxisY1 + 3, fYAxisX1, fYAxisY1);
						}
						else
						{
							e.Graphics.DrawLine(this.m_pPen, fYAxisX2 - 3, fYAxisY2 - 3, fYAxisX2, fYAxisY2);
							e.Graphics.DrawLine(this.m_pPen, fYAxisX2 + 3, fYAxisY2 - 3, fYAxisX2, fYAxisY2);
						}
					}
				}

				// The X caption is right-aligned at the axis end: above the line for WRITEOVER,
				// otherwise one pixel below it.
				if (this.GetProperties().nDescriptionXStyle != PLLS_DONTWRITE && this.GetProperties().stDescriptionXText != null && fXFont != null)
				{
					SizeF size = e.Graphics.MeasureString(this.GetProperties().stDescriptionXText, fXFont);
					if (this.GetProperties().nDescriptionXStyle == PLLS_WRITEOVER)
					{
						e.Graphics.DrawString(this.GetProperties().stDescriptionXText, fXFont, new SolidBrush(this.m_pPen.Color), fXMax - size.Width, fYMax - size.Height, StringFormat.GenericDefault);
					}
					else
					{
						e.Graphics.DrawString(this.GetProperties().stDescriptionXText, fXFont, new SolidBrush(this.m_pPen.Color), fXMax - size.Width, fYMax + 1, StringFormat.GenericDefault);
					}
				}

				// The Y caption is vertical text starting one pixel below the top of the axis. It
				// goes right of the line for WRITERIGHT and one text height left of it otherwise,
				// and is drawn only with more than one Y subdivision level.
				if (this.GetProperties().nDescriptionYStyle != PLLS_DONTWRITE && this.GetProperties().stDescriptionYText != null && this.GetProperties().psubY.Length > 1)
				{
					StringFormat sf = new StringFormat(StringFormatFlags.DirectionVertical);
					SizeF sizeDesc = e.Graphics.MeasureString(this.GetProperties().stDescriptionYText, fYFont);
					if (this.GetProperties().nDescriptionYStyle == PLLS_WRITERIGHT)
					{
						e.Graphics.DrawString(this.GetProperties().stDescriptionYText, fYFont, new SolidBrush(this.m_pPen.Color), fYAxisX2 + 1, fYAxisY1 + 1, sf);
					}
					else
					{
						e.Graphics.DrawString(this.GetProperties().stDescriptionYText, fYFont, new SolidBrush(this.m_pPen.Color), fYAxisX2 - sizeDesc.Height, fYAxisY1 + 1, sf);
					}
				}

				return true;
			}

			/// <summary>
			/// Draws ticks, and grid lines where bGrid is set, for each subdivision level along the
			/// axis from (x1,y1) to (x2,y2). It returns one list of tick rectangles per level for
			/// PaintLabels. Mode 1 (fDivision non-zero) splits the axis into equal pixel parts plus
			/// a closing tick. Mode 2 (fDistance non-zero) spaces ticks in data units. Returns null
			/// for a null or empty psub, and a level with neither setting gets an empty list.
			/// </summary>
			private System.Collections.ArrayList[] PaintSubDivisions(PaintEventArgs e, PlotLib pb, SubDivisionConfigClass[] psub, float x1, float y1, float x2, float y2)
			{
				if (psub != null && psub.GetLength(0) != 0)
				{
					System.Collections.ArrayList[] das = new System.Collections.ArrayList[psub.Length];
					// dirX is the sign of x1 - x2 and dirY of y1 - y2. A horizontal axis has dirY
					// 0 and a vertical one dirX 0, which selects the perpendicular for grid lines
					// and ticks. W and H are the control's last pixel column and row.
					float fXOrigin, fXEnd, fYOrigin, fYEnd, W = pb.Width - 1, H = pb.Height - 1, fXMax, fXMin, fYMin, fYMax, dirX = Math.Sign(x1 - x2), dirY = Math.Sign(y1 - y2), px, py, xSize, ySize, stepXL, stepYL, stepX, stepY, dist, steps, curX, curY, mode2Exp, tickEndX, tickEndY, tickWidth, tickHeight;
					int i, j, xDir, yDir;
					RectangleF rect;

					fXOrigin = pb.PaintingAreaOrigin.X;
					fXEnd = pb.PaintingAreaSize.X + fXOrigin - 1;
					fYOrigin = pb.PaintingAreaOrigin.Y;
					fYEnd = pb.PaintingAreaSize.Y + fYOrigin - 1;

					fXMax = this.m_tcXXConverter.ConvertToNumber(this.m_oFrontiersX[1]);
					fXMin = this.m_tcXXConverter.ConvertToNumber(this.m_oFrontiersX[0]);
					fYMax = this.m_tcYYConverter.ConvertToNumber(this.m_oFrontiersY[1]);
					fYMin = this.m_tcYYConverter.ConvertToNumber(this.m_oFrontiersY[0]);

					for (i = 0; i < psub.GetLength(0); i++)
					{
						das[i] = new System.Collections.ArrayList();
						if (psub[i].fDivision != 0) // Modus 1
						{
							// Example: x1 10, x2 210 and fDivision 4 give xSize 50 and ticks at
							// 10, 60, 110 and 160. The tick at 210 is added after the loop.
							xSize = (x2 - x1) / psub[i].fDivision;
							ySize = (y2 - y1) / psub[i].fDivision;
							for (j = 0; j < psub[i].fDivision; j++)
							{
								curX = x1 + j * xSize;
								curY = y1 + j * ySize;

								if (psub[i].bGrid)
								{
									e.Graphics.DrawLine(psub[i].pGridPen, (dirY == 0 ? curX : fXOrigin), (dirX == 0 ? curY : fYOrigin), (dirY == 0 ? curX : fXEnd), (dirX == 0 ? curY : fYEnd));
								}

								// The tick side is normally the sign of the subdivision's
								// pDirection times the axis sign. A tick at pixel 0 or at the
								// control's last pixel is forced inward (1 or -1) so it stays
								// visible, and a zero result centres the tick across the axis.
								xDir = (curX == 0 && dirY != 0 ? 1 : (int)Math.Sign(psub[i].pDirection.X) * (int)dirY);
								xDir = (curX == W && dirY != 0 ? -1 : xDir);
								yDir = (curY == 0 && dirX != 0 ? 1 : (int)Math.Sign(psub[i].pDirection.Y) * (int)dirX);
								yDir = (curY == H && dirX != 0 ? -1 : yDir);

								// The tick line is the rectangle's diagonal from Left/Top to
								// Right/Bottom. Width or height may be negative, so these are the
								// tick's start and end, not sorted edges.
								rect = new RectangleF(curX - (xDir == 0 ? psub[i].nSize / 2 * dirY : 0), curY - (yDir == 0 ? psub[i].nSize / 2 * dirX : 0), (xDir == 0 ? psub[i].nSize / 2 * dirY : 0) + (xDir == 0 ? psub[i].nSize / 2 * dirY : psub[i].nSize * xDir), (yDir == 0 ? psub[i].nSize / 2 * dirX : 0) + (yDir == 0 ? psub[i].nSize / 2 * dirX : psub[i].nSize * yDir));
								das[i].Add(rect);
								e.Graphics.DrawLine(psub[i].pPen, rect.Left, rect.Top, rect.Right, rect.Bottom);
							}
							// The closing tick at (x2,y2) flips to the other side when its far end
							// would leave the painting area.
							px = x2;
							py = y2;
							tickEndX = psub[i].nSize * dirY * Math.Sign(psub[i].pDirection.X);
							tickEndY = psub[i].nSize * dirX * Math.Sign(psub[i].pDirection.Y);
							if (px + tickEndX > fXEnd || px + tickEndX < fXOrigin)
							{
								tickEndX = px - tickEndX;
							}
							else
							{
								tickEndX = px + tickEndX;
							}
							if (py + tickEndY > fYEnd || py + tickEndY < fYOrigin)
							{
								tickEndY = py - tickEndY;
							}
							else
							{
								tickEndY = py + tickEndY;
							}
							e.Graphics.DrawLine(psub[i].pPen, px, py, tickEndX, tickEndY);
							das[i].Add(new RectangleF(px, py, tickEndX - px, tickEndY - py));
						}
						else if (psub[i].fDistance != 0) // Modus 2
						{
							// Starts from fDistance data units per tick. It doubles while both
							// pixel steps are under 10 or there would be more than 50 ticks, then
							// halves while there would be fewer than 2. comp is the tick count
							// along the axis being drawn. Example: X range 0..1000 over 200 pixels
							// with fDistance 1 doubles up to 64, giving 12.8-pixel steps and comp
							// 15.625. Both data ranges must be non-zero.
							mode2Exp = psub[i].fDistance;
							dist = fXMax - fXMin;
							steps = fYMax - fYMin;
							if (dist != 0 && steps != 0)
							{
								// Der Punkt an dem die Y-Achse kommt
								float fPointX = 0.5f;
								float fPointY = 0.5f;

								stepXL = 0;
								stepYL = 0;
								stepX = (x2 - x1) * (mode2Exp / dist);
								stepY = (y2 - y1) * (mode2Exp / steps);
								float comp = ((stepX == 0) ? steps : dist) / mode2Exp;
								while ((stepX < 10 && stepY < 10) || comp > 50)
								{
									mode2Exp *= 2;
									stepX = (x2 - x1) * (mode2Exp / dist);
									stepY = (y2 - y1) * (mode2Exp / steps);
									if (stepX == 0)
									{ comp = steps / mode2Exp; }
									else
									{ comp = dist / mode2Exp; }
								}
								while (comp < 2 && mode2Exp != 0)
								{
									mode2Exp /= 2;
									stepX = (x2 - x1) * (mode2Exp / dist);
									stepY = (y2 - y1) * (mode2Exp / steps);
									if (stepX == 0)
									{
										comp = steps / mode2Exp;
									}
									else
									{
										comp = dist / mode2Exp;
									}
									if (mode2Exp.Equals(float.PositiveInfinity))
									{
										mode2Exp = 0;
										break;
									}
								}

								if (mode2Exp != 0)
								{
									// Ticks are drawn only when the final step meets all three
									// limits; otherwise this level keeps an empty list.
									if (!((stepX < 10 && stepY < 10) || comp > 50 || comp < 2))
									{
										// Steps take the axis direction sign, and the start points
										// below switch ends to match, so a mirrored axis is walked
										// from its other end.
										stepX *= (int)m_pDirection.X;
										stepY *= (int)m_pDirection.Y;

										if (stepX != 0 || stepY != 0)
										{
											// Der Ursprung von steps/dist, wird um die 'LabelAlignmentParams' erweitert
											if ((psub[i].nLabelAlignmentType & PLLA_ZERO) != 0)
											{
												if ((fXMin * fXMax <= 0))
													fPointX = Math.Abs(fXMin / (fXMax - fXMin));
												if ((fYMin * fYMax <= 0))
													fPointY = Math.Abs(fYMin / (fYMax - fYMin));
												if (this.m_pPosition.Y == 0)
												{
													stepXL = (fXEnd - fXOrigin) * fPointX;
													if (this.m_pDirection.X == -1)
													{
														stepXL = fXEnd - fXOrigin - stepXL;
													}
													stepXL += fXOrigin;
												}
												else
												{
													stepXL = x1;
													fPointX = (this.m_pDirection.X == 1 ? 0 : 1);
												}

												if (this.m_pPosition.X == 0)
												{
													stepYL = (fYEnd - fYOrigin) * fPointY;
													if (this.m_pDirection.Y == -1)
													{
														stepYL = fYEnd - fYOrigin - stepYL;
													}
													stepYL += fYOrigin;
												}
												else
												{
													stepYL = y1;
													fPointY = (this.m_pDirection.Y == 1 ? 0 : 1);
												}
											} // Define Zero Line
											// Same edge rule as mode 1, but tested once on the
											// axis endpoints instead of on each tick.
											xDir = (x1 == 0 && dirY != 0 ? 1 : (int)Math.Sign(psub[i].pDirection.X) * (int)dirY);
											xDir = (x2 == W && dirY != 0 ? -1 : xDir);
											yDir = (y1 == 0 && dirX != 0 ? 1 : (int)Math.Sign(psub[i].pDirection.Y) * (int)dirX);
											yDir = (y2 == H && dirX != 0 ? -1 : yDir);

											/* X-Offset für die Striche */
											xSize = xDir == 0 ? psub[i].nSize / 2 * dirY : 0;
											/* Y-Offset für die Striche */
											ySize = yDir == 0 ? psub[i].nSize / 2 * dirX : 0;

											/* Breite des Striches */
											tickWidth = (xDir == 0 ? psub[i].nSize / 2 * dirY : 0) + (xDir == 0 ? psub[i].nSize / 2 * dirY : psub[i].nSize * xDir);
											/* Höhe des Striches */
											tickHeight = (yDir == 0 ? psub[i].nSize / 2 * dirX : 0) + (yDir == 0 ? psub[i].nSize / 2 * dirX : psub[i].nSize * yDir);

											// comp is a float, so the loop makes ceil(comp) ticks.
											// ZERO alignment backs off comp * fraction steps from
											// the zero pixel. With comp 8 and fPointX 0.25 the
											// third tick (j = 2) lands exactly on it. MAXIMUM
											// starts at the opposite end from the default start.
											for (j = 0; j < comp; j++)
											{
												if ((psub[i].nLabelAlignmentType & PLLA_MAXIMUM) != 0)
												{
													px = (this.m_pDirection.X == 1 ? x2 : x1) + j * stepX;
													py = (this.m_pDirection.Y == 1 ? y2 : y1) + j * stepY;
												}
												else if ((psub[i].nLabelAlignmentType & PLLA_ZERO) != 0)
												{
													px = stepXL + (j - comp * fPointX) * stepX;
													py = stepYL + (j - comp * fPointY) * stepY;
												}
												else
												{
													px = (this.m_pDirection.X == 1 ? x1 : x2) + j * stepX;
													py = (this.m_pDirection.Y == 1 ? y1 : y2) + j * stepY;
												}

												if (psub[i].bGrid)
												{
													e.Graphics.DrawLine(psub[i].pGridPen, (dirY == 0 ? px : fXOrigin), (dirX == 0 ? py : fYOrigin), (dirY == 0 ? px : fXEnd), (dirX == 0 ? py : fYEnd));
												}

												rect = new RectangleF(px - xSize, py - ySize, tickWidth, tickHeight);
												das[i].Add(rect);
												// A zero nSize still records the rectangle, so
												// labels appear, but no tick mark is drawn.
												if (psub[i].nSize != 0)
												{
													e.Graphics.DrawLine(psub[i].pPen, rect.Left, rect.Top, rect.Right, rect.Bottom);
												}
											}
										}
									}
								}
							}
						}
					}
					return das;
				}
				else
				{
					return null;
				}
			}

			#region PaintLabels
			/// <summary>
			/// Writes a value label next to each tick rectangle from PaintSubDivisions. The tick
			/// end pixel is converted back with RealToVirtual, optionally rounded by PlotLibRounder
			/// to the tick step, and formatted by the axis converter. A label is skipped when it
			/// would leave the control or overlap the last drawn label of the same level. psub and
			/// alCoordinatesList must be parallel, index for index.
			/// </summary>
			private bool PaintLabels(System.Collections.ArrayList[] alCoordinatesList, PaintEventArgs e, PlotLib pb, SubDivisionConfigClass[] psub, float x1, float y1, float x2, float y2, bool bMarkLabel)
			{
				if (psub != null && psub.GetLength(0) != 0 && alCoordinatesList != null)
				{
					SizeF labelSizeEach, labelSize;
					float fXOrigin, fXEnd, fYOrigin, fYEnd, fRightBound, fBottomBound, fXMax, fXMin, fYMin, fYMax, dirX = Math.Sign(y1 - y2), dirY = Math.Sign(x1 - x2), fX, fY, fXOld, fYOld, fTmp;
					int i, objectToRound;
					PointF pLastLabel;
					System.Collections.ArrayList coordinates;
					bool measured, bOverlaps, bOutside;
					String labelString;

					fXOrigin = pb.PaintingAreaOrigin.X;
					fXEnd = pb.PaintingAreaSize.X + fXOrigin - 1;
					fYOrigin = pb.PaintingAreaOrigin.Y;
					fYEnd = pb.PaintingAreaSize.Y + fYOrigin - 1;

					// Right and bottom limits for the outside test: the control size offset by the
					// painting-area origin.
					fRightBound = pb.PaintingAreaOrigin.X + pb.Width;
					fBottomBound = pb.PaintingAreaOrigin.Y + pb.Height;

					fXMax = this.m_tcXXConverter.ConvertToNumber(this.m_oFrontiersX[1]);
					fXMin = this.m_tcXXConverter.ConvertToNumber(this.m_oFrontiersX[0]);
					fYMax = this.m_tcYYConverter.ConvertToNumber(this.m_oFrontiersY[1]);
					fYMin = this.m_tcYYConverter.ConvertToNumber(this.m_oFrontiersY[0]);
					// Reassigned to match PaintSubDivisions: a non-zero dirX means a horizontal
					// axis, whose labels show X values.
					dirY = Math.Sign(y1 - y2);
					dirX = Math.Sign(x1 - x2);

					for (i = 0; i < psub.GetLength(0); i++)
					{
						coordinates = alCoordinatesList[i];
						if (psub[i].nTypeOfLabel != 0)
						{
							// The mode-1 rounding step is the data range per division. For
							// example, 0..100 with 4 divisions passes 25 to PlotLibRounder, which
							// rounds labels to whole units.
							if (psub[i].fDivision != 0)
							{ // Modus 1
								fTmp = 0;
								if (dirX != 0)
								{
									fTmp = (fXMax - fXMin) / psub[i].fDivision;
								}
								else
								{
									fTmp = (fYMax - fYMin) / psub[i].fDivision;
								}
								measured = false;
								labelSizeEach = new SizeF(0, 0);
								labelSize = new SizeF(0, 0);
								pLastLabel = new PointF(0, 0);
								bool drawn = false;
								// Each rectangle's Right/Bottom is the tick's end point. It is
								// both the label anchor and the pixel converted back to a data
								// value.
								foreach (RectangleF sizes in coordinates)
								{
									if (psub[i].nTypeOfLabel != 0 && psub[i].sfLabelFormat != null && psub[i].fLabelFont != null && psub[i].bLabelColor != null)
									{
										fX = sizes.Right; fY = sizes.Bottom; labelString = "";
										if (dirX != 0)
										{
											System.Drawing.PointF pVirtual = RealToVirtual(new System.Drawing.PointF(fX, fY), pb);
											fXOld = pVirtual.X;
											if ((psub[i].nLabelAlignmentType & PLLA_ROUNDED) != 0)
											{
												labelString = this.m_tcXXConverter.ConvertFromFloatToString(PlotLibRounder(fXOld, fTmp));
											}
											else
											{
												labelString = this.m_tcXXConverter.ConvertFromFloatToString(fXOld);
											}

											labelSizeEach = e.Graphics.MeasureString(labelString, psub[i].fLabelFont);
											// Horizontal axis: ALWAYSOVER/ALWAYSUNDER force the
											// side. Otherwise the label goes above when
											// pDirection.Y is positive and it fits above, or when
											// it would pass the bottom bound. In every other case
											// it goes one pixel below.
											if ((psub[i].nLabelAlignmentType & PLLA_ALWAYSOVER) != 0)
											{ objectToRound = 1; }
											else if ((psub[i].nLabelAlignmentType & PLLA_ALWAYSUNDER) != 0)
											{ objectToRound = 0; }
											else
											{ objectToRound = (((psub[i].pDirection.Y > 0 && !(sizes.Bottom - labelSizeEach.Height < 0)) || sizes.Bottom + labelSizeEach.Height > fBottomBound) ? 1 : 0); }

											if (objectToRound == 1)
											{ fY -= labelSizeEach.Height; }
											else
											{ fY += 1; }
										}
										else
										{
											System.Drawing.PointF pVirtual = RealToVirtual(new System.Drawing.PointF(fX, fY), pb);
											fYOld = pVirtual.Y;
											if ((psub[i].nLabelAlignmentType & PLLA_ROUNDED) != 0)
											{
												labelString = this.m_tcYYConverter.ConvertFromFloatToString(PlotLibRounder(fYOld, fTmp));
											}
											else
											{
												labelString = this.m_tcYYConverter.ConvertFromFloatToString(fYOld);
											}

											labelSizeEach = e.Graphics.MeasureString(labelString, psub[i].fLabelFont);
											// Vertical axis: ALWAYSLEFT/ALWAYSRIGHT force the
											// side, else the same rule applies with pDirection.X
											// and the right bound. The label box is later centred
											// on fX, so a left label ends near the tick end and a
											// right one starts there. The label is raised half its
											// height, or lowered if it would still sit below the
											// last painting row.
											if ((psub[i].nLabelAlignmentType & PLLA_ALWAYSLEFT) != 0)
											{ objectToRound = 1; }
											else if ((psub[i].nLabelAlignmentType & PLLA_ALWAYSRIGHT) != 0)
											{ objectToRound = 0; }
											else
											{ objectToRound = (((psub[i].pDirection.X > 0 && !(sizes.Right - labelSizeEach.Width < 0)) || sizes.Right + labelSizeEach.Width > fRightBound) ? 1 : 0); }

											if (objectToRound == 1)
											{ fX = Math.Max(labelSizeEach.Width / 2, fX - labelSizeEach.Width / 2); fY -= labelSizeEach.Height / 2 * (float)(fY - labelSizeEach.Height / 2 > fYEnd ? -1 : 1); }
											else
											{ fX += labelSizeEach.Width / 2; fY -= labelSizeEach.Height / 2 * (float)(fY - labelSizeEach.Height / 2 > fYEnd ? -1 : 1); }
										}
										// The first label is compared with itself. drawn is still
										// false then, so it can never be rejected as an overlap.
										if (!measured)
										{
											pLastLabel = new PointF(fX, fY);
											labelSize = e.Graphics.MeasureString(labelString, psub[i].fLabelFont, pLastLabel, psub[i].sfLabelFormat);
											measured = true;
										}
										// The current label's size is used for both boxes, the
										// previous one anchored at the last drawn position.
										labelSize = e.Graphics.MeasureString(labelString, psub[i].fLabelFont, pLastLabel, psub[i].sfLabelFormat);
										RectangleF rect1 = new RectangleF(pLastLabel.X, pLastLabel.Y, labelSize.Width, labelSize.Height), rect2 = new RectangleF(fX - labelSize.Width / 2, fY, labelSize.Width, labelSize.Height);
										bOverlaps = rect1.IntersectsWith(rect2) ? drawn : false;
										// A label counts as outside when its box passes the right
										// or bottom bound, when fX is under half its width (it
										// would start left of 0), or when it begins within 2
										// pixels of the top.
										bOutside = fX + labelSize.Width > fRightBound || fX < labelSize.Width / 2 || fY + labelSize.Height > fBottomBound || fY - 2 < 0;
										if (!bOutside && !bOverlaps)
										{
											// bMarkLabel is true only for the X axis. It adds a
											// 2-pixel line below each labelled tick, so labelled
											// ticks stand out from skipped ones.
											if (bMarkLabel) e.Graphics.DrawLine(psub[i].pPen, sizes.Left, sizes.Bottom, sizes.Right, sizes.Bottom + 2);
											drawn = true;
											pLastLabel = new PointF(fX, fY);
											e.Graphics.DrawString(labelString, psub[i].fLabelFont, psub[i].bLabelColor, rect2, psub[i].sfLabelFormat);
										}
									}
								}
							}
							else if (psub[i].fDistance != 0)
							{ // Modus 2
								// Recomputes the power-of-two step the same way as
								// PaintSubDivisions, so rounding matches the drawn ticks. A zero
								// range yields a zero step instead of skipping, and the doubling
								// stops if both ranges are zero.
								float extOffs = psub[i].fDistance, rangeX = fXMax - fXMin, rangeY = fYMax - fYMin;
								float stepX = rangeX == 0 ? 0 : (x2 - x1) * (extOffs / rangeX), stepY = rangeY == 0 ? 0 : (y2 - y1) * (extOffs / rangeY), stepCount = (stepX == 0 ? rangeY : rangeX) / extOffs;
								while ((stepX < 10 && stepY < 10) || stepCount > 50)
								{
									extOffs *= 2;
									stepX = rangeX == 0 ? 0 : (x2 - x1) * (extOffs / rangeX);
									stepY = rangeY == 0 ? 0 : (y2 - y1) * (extOffs / rangeY);
									if (stepX == 0)
									{
										stepCount = rangeY / extOffs;
									}
									else
									{
										stepCount = rangeX / extOffs;
									}
									if (rangeY == 0 && rangeX == 0)
									{
										break;
									}
								}

								while (stepCount < 2 && extOffs != 0)
								{
									extOffs /= 2;
									stepX = (x2 - x1) * (extOffs / rangeX);
									stepY = (y2 - y1) * (extOffs / rangeY);
									if (stepX == 0)
									{
										stepCount = rangeY / extOffs;
									}
									else
									{
										stepCount = rangeX / extOffs;
									}
									if (extOffs.Equals(float.PositiveInfinity))
									{
										extOffs = 0;
										break;
									}
								}

								if (extOffs != 0)
								{
									// Same three limits as the ticks. When PaintSubDivisions drew
									// none for this level, its coordinate list is empty and
									// nothing is written.
									if (!((stepX < 10 && stepY < 10) || stepCount > 50 || stepCount < 2))
									{
										measured = false;
										labelSizeEach = new SizeF(0, 0);
										labelSize = new SizeF(0, 0);
										pLastLabel = new PointF(0, 0);
										bool drawn = false;
										foreach (RectangleF sizes in coordinates)
										{
											if (psub[i].nTypeOfLabel != 0 && psub[i].sfLabelFormat != null && psub[i].fLabelFont != null && psub[i].bLabelColor != null)
											{
												fX = sizes.Right; fY = sizes.Bottom; labelString = "";
												if (dirX != 0)
												{
													System.Drawing.PointF pVirtual = RealToVirtual(new System.Drawing.PointF(fX, fY), pb);
													fXOld = pVirtual.X;
													if ((psub[i].nLabelAlignmentType & PLLA_ROUNDED) != 0)
													{
														labelString = this.m_tcXXConverter.ConvertFromFloatToString(PlotLibRounder(fXOld, extOffs));
													}
													else
													{
														labelString = this.m_tcXXConverter.ConvertFromFloatToString(fXOld);
													}

													labelSize = e.Graphics.MeasureString(labelString, psub[i].fLabelFont);

													labelSizeEach = e.Graphics.MeasureString(labelString, psub[i].fLabelFont);
													if ((psub[i].nLabelAlignmentType & PLLA_ALWAYSOVER) != 0)
													{ objectToRound = 1; }
													else if ((psub[i].nLabelAlignmentType & PLLA_ALWAYSUNDER) != 0)
													{ objectToRound = 0; }
													else
													{ objectToRound = (((psub[i].pDirection.Y > 0 && !(sizes.Bottom - labelSizeEach.Height < 0)) || sizes.Bottom + labelSizeEach.Height > fBottomBound) ? 1 : 0); }

													if (objectToRound == 1)
													{ fY -= labelSizeEach.Height; }
													else
													{ fY += 1; }
												}
												else
												{
													System.Drawing.PointF pVirtual = RealToVirtual(new System.Drawing.PointF(fX, fY), pb);
													fYOld = pVirtual.Y;
													if ((psub[i].nLabelAlignmentType & PLLA_ROUNDED) != 0)
													{
														labelString = this.m_tcYYConverter.ConvertFromFloatToString(PlotLibRounder(fYOld, extOffs));
													}
													else
													{
														labelString = this.m_tcYYConverter.ConvertFromFloatToString(fYOld);
													}

													labelSizeEach = e.Graphics.MeasureString(labelString, psub[i].fLabelFont);
													if ((psub[i].nLabelAlignmentType & PLLA_ALWAYSLEFT) != 0)
													{ objectToRound = 1; }
													else if ((psub[i].nLabelAlignmentType & PLLA_ALWAYSRIGHT) != 0)
													{ objectToRound = 0; }
													else
													{ objectToRound = (((psub[i].pDirection.X > 0 && !(sizes.Right - labelSizeEach.Width < 0)) || sizes.Right + labelSizeEach.Width > fRightBound) ? 1 : 0); }

													if (objectToRound == 1)
													{ fX = Math.Max(labelSizeEach.Width / 2, fX - labelSizeEach.Width / 2); fY -= labelSizeEach.Height / 2 * (float)(fY - labelSizeEach.Height / 2 > fYEnd ? -1 : 1); }
													else
													{ fX += labelSizeEach.Width / 2; fY -= labelSizeEach.Height / 2 * (float)(fY - labelSizeEach.Height / 2 > fYEnd ? -1 : 1); }
												}
												if (!measured)
												{
													pLastLabel = new PointF(fX, fY);
													labelSize = e.Graphics.MeasureString(labelString, psub[i].fLabelFont, pLastLabel, psub[i].sfLabelFormat);
													measured = true;
												}
												labelSize = e.Graphics.MeasureString(labelString, psub[i].fLabelFont, pLastLabel, psub[i].sfLabelFormat);
												RectangleF rect1 = new RectangleF(pLastLabel.X, pLastLabel.Y, labelSize.Width, labelSize.Height), rect2 = new RectangleF(fX - labelSize.Width / 2, fY, labelSize.Width, labelSize.Height);
												bOverlaps = rect1.IntersectsWith(rect2) ? drawn : false;
												bOutside = fX + labelSize.Width > fRightBound || fX < labelSize.Width / 2 || fY + labelSize.Height > fBottomBound || fY - 2 < 0;
												if (!bOutside && !bOverlaps)
												{
													if (bMarkLabel) e.Graphics.DrawLine(psub[i].pPen, sizes.Left, sizes.Bottom, sizes.Right, sizes.Bottom + 2);
													drawn = true;
													pLastLabel = new PointF(fX, fY);
													e.Graphics.DrawString(labelString, psub[i].fLabelFont, psub[i].bLabelColor, rect2, psub[i].sfLabelFormat);
												}
											}
										}
									}
								}
							}
						}
					}
				}
				return true;
			}
			#endregion PaintLabels

			/// <summary>
			/// Rounds to one decimal order finer than the step's magnitude: tenPower is
			/// floor(log10(step)) - 1. Examples: step 25 gives 0, so 37.46 becomes 37. Step 0.5
			/// gives -2, so 0.1234 becomes 0.12. Step 2500 gives 2, so 3749 becomes 3700. Exponents
			/// outside -15..15 return the value unchanged. Math.Round's default rounds halves to
			/// even.
			/// </summary>
			public static float PlotLibRounder(float fValue, float fStepSize)
			{
				int tenPower = ((int)Math.Floor(Math.Log10(fStepSize)) - 1);
				if (tenPower < -15 || tenPower > 15)
					return fValue;
				if (tenPower < 0)
					fValue = (float)Math.Round(fValue, -tenPower);// (10^-tenPower) liefert die Genauigkeit der Zahl nach dem Komma
				else
				{
					fValue = (float)Math.Round((fValue / (float)Math.Pow(10, tenPower)), 0) * (float)Math.Pow(10, tenPower);
				}
				return fValue;
			}

			/// <summary>
			/// Re-applies the stored config, which resets frontiers, converters, position,
			/// direction, subdivisions and ForceFrontiers to the configured values.
			/// </summary>
			public void RestoreConfig()
			{
				this.EditProperties(this.m_pAxisConfig);
			}
			#endregion public functions
		} // class AxisSystem : AxisSystemInterface2

		/// <summary>
		/// Base graph: keeps data, configuration and extremes, and reports the extremes to its axis
		/// system. Its Paint only manages the invalidation flag; LineGraph overrides it to draw.
		/// </summary>
		public class Graph : GraphInterface, IDisposable
		{
			/// <summary>
			/// Ring position. LineGraph's AddSingleDataPoint writes at it and advances it, and
			/// LineGraph reads samples starting from it, so points come out in order from that
			/// index.
			/// </summary>
			protected long nRing;
			/// <summary>
			/// Set whenever data or configuration changes. The base Paint reports true only while
			/// it is set.
			/// </summary>
			protected bool bInvalidate;
			protected AxisSystem m_aAxisSystem;
			protected GraphTypeConfigClass m_pConfig;
			protected object[][] m_pXData, m_pYData;
			/// <summary>
			/// Current extremes as {x, y}. The same arrays go to ReportNewMaxMin, so the axis
			/// system holds them until its next paint.
			/// </summary>
			protected object[] pMax, pMin;
			protected bool m_bVisible;
			/// <summary>
			/// Returns the AxisSystem for the graph.
			/// </summary>
			/// <returns></returns>
			public AxisSystem GetAxis()
			{ return this.m_aAxisSystem; }
			/// <summary>
			/// Returns the conifguration of the graph.
			/// </summary>
			/// <returns></returns>
			public GraphTypeConfigClass GetConfig()
			{ return this.m_pConfig; }

			/// <summary>
			/// The axis system supplies the converters that FillData needs.
			/// </summary>
			public Graph(PlotLib.AxisSystem aAxisSystem, GraphTypeConfigClass pConfig)
			{
				m_bVisible = true;
				this.m_pConfig = pConfig;
				this.m_aAxisSystem = aAxisSystem;
				this.bInvalidate = true;
				this.pMin = new object[2];
				this.pMax = new object[2];
			}

			public bool Visible
			{
				get { return m_bVisible; }
				set { this.m_bVisible = value; }
			}

			public virtual void Dispose()
			{
			}

			public void Resize(PointF factor)
			{
			}

			/// <summary>
			/// Returns true once per invalidation for a visible graph with non-zero nLabeled,
			/// clearing the flag, and false otherwise.
			/// </summary>
			public virtual bool Paint(PaintEventArgs e, PlotLib pb)
			{
				if (!this.m_bVisible || !bInvalidate || this.m_pConfig.nLabeled == 0)
				{ return false; }
				this.bInvalidate = false;
				return true;
			}

			public AxisSystemInterface GetAxisSystem()
			{
				return this.m_aAxisSystem;
			}

			/// <summary>
			/// Keeps the jagged arrays by reference and scans every X and Y element for extremes
			/// through the axis converters, then reports them. Series counts and lengths may
			/// differ: at each index i the inner loop runs to the longer of the two and
			/// bounds-checks each side. Returns false, reporting nothing, when the first X or Y
			/// series is empty.
			/// </summary>
			public virtual bool FillData(object[][] pX, object[][] pY)
			{
				this.m_pXData = pX;
				this.m_pYData = pY;
				if (m_pXData[0].Length == 0 || m_pYData[0].Length == 0)
				{
					return false;
				}

				// Seeding from the first elements gives every comparison a value to start from.
				this.pMax[0] = this.m_pXData[0][0];
				this.pMin[0] = this.m_pXData[0][0];
				this.pMax[1] = this.m_pYData[0][0];
				this.pMin[1] = this.m_pYData[0][0];
				for (int i = 0; i < Math.Max(this.m_pXData.GetLength(0), this.m_pYData.GetLength(0)); i++)
				{
					for (int j = 0; j < Math.Max(i < this.m_pXData.GetLength(0) ? this.m_pXData[i].GetLength(0) : this.m_pYData[i].GetLength(0), i < this.m_pYData.GetLength(0) ? this.m_pYData[i].GetLength(0) : this.m_pXData[i].GetLength(0)); j++)
					{
						if (i < this.m_pXData.GetLength(0) && j < this.m_pXData[i].GetLength(0))
						{
							pMin[0] = m_aAxisSystem.m_tcXXConverter.ConvertToNumber(m_pXData[i][j]) < m_aAxisSystem.m_tcXXConverter.ConvertToNumber(pMin[0]) ? m_pXData[i][j] : pMin[0];
							pMax[0] = m_aAxisSystem.m_tcXXConverter.ConvertToNumber(m_pXData[i][j]) > m_aAxisSystem.m_tcXXConverter.ConvertToNumber(pMax[0]) ? m_pXData[i][j] : pMax[0];
						}
						if (i < this.m_pYData.GetLength(0) && j < this.m_pYData[i].GetLength(0))
						{
							pMin[1] = m_aAxisSystem.m_tcYYConverter.ConvertToNumber(m_pYData[i][j]) < m_aAxisSystem.m_tcYYConverter.ConvertToNumber(pMin[1]) ? m_pYData[i][j] : pMin[1];
							pMax[1] = m_aAxisSystem.m_tcYYConverter.ConvertToNumber(m_pYData[i][j]) > m_aAxisSystem.m_tcYYConverter.ConvertToNumber(pMax[1]) ? m_pYData[i][j] : pMax[1];
						}
					}
				}
				bInvalidate = true;
				if (m_aAxisSystem != null)
				{
					m_aAxisSystem.ReportNewMaxMin(pMin, pMax);
				}
				return true;
			}

			public virtual bool AddSingleDataPoint(object[] pX, object[] pY)
			{
				bInvalidate = true;
				return true;
			}

			public virtual bool EditProperties(GraphTypeConfigClass pConfig)
			{
				bInvalidate = true;
				this.m_pConfig = pConfig;
				return true;
			}

			public GraphTypeConfigClass GetProperties()
			{
				return this.m_pConfig;
			}

			public void RestoreConfig()
			{
				this.bInvalidate = true;
			}
		} // class Graph : GraphInterface

		/// <summary>
		/// Draws one or more Y series against one shared X array as lines, curves, steps, crosses,
		/// dots, circles or squares. Points are kept in data units and in pixels, and the pixels
		/// are re-mapped whenever the axis system raises ViewPortChanged. With warning limits
		/// active, each series is split into index runs per band (normal, above maximum, below
		/// minimum), each drawn with its own pen inside that band's clip rectangle.
		/// </summary>
		public class LineGraph : Graph, LineGraphInterface
		{
			/// <summary>
			/// m_pPoints[series][k] holds data units, with k counted from nRing; m_pRealPoints
			/// holds the same points in pixels.
			/// </summary>
			PointF[][] m_pPoints;
			PointF[][] m_pRealPoints;

			/// <summary>
			/// Band clip rectangles, built by CalculateClipRegion from the pixel rows of the
			/// warning limits.
			/// </summary>
			RectangleF m_rClipRectMax,
				m_rClipRectMin,
				m_rClipRectNormal;
			Rectangle m_rClipView;

			/// <summary>
			/// Per-series lists of sample indices in [start, end] pairs, one pair per run inside
			/// the band. The paint helpers walk each pair.
			/// </summary>
			ArrayList m_alNormal = new ArrayList(),
				m_alMaxWarning = new ArrayList(),
				m_alMinWarning = new ArrayList();

			/// <summary>
			/// Prepares one X slot and subscribes RecalculateVirtualPoints to the axis system's
			/// ViewPortChanged; Dispose removes it again.
			/// </summary>
			public LineGraph(PlotLib.AxisSystem aAxisSystem, GraphTypeConfigClass pConfig)
				: base(aAxisSystem, pConfig)
			{
				this.m_pXData = new object[1][]; this.m_pXData[0] = null;
				this.m_pYData = null;
				m_aAxisSystem.ViewPortChanged +=new PlotLib.AxisSystem.ViewPortChangedEventHandler(RecalculateVirtualPoints);
			}

			/// <summary>
			/// Removing with a new delegate works because delegates compare equal by target and
			/// method.
			/// </summary>
			public override void Dispose()
			{
				m_aAxisSystem.ViewPortChanged -= new AxisSystem.ViewPortChangedEventHandler(RecalculateVirtualPoints);
				m_alNormal.Clear();
				m_alMaxWarning.Clear();
				m_alMinWarning.Clear();
				base.Dispose();
			}

			/// <summary>
			/// Replaces the data with one X array shared by all Y series, then rebuilds points,
			/// pixels and band runs per series. Each series uses the shorter of its own length and
			/// the X length. Extremes are recomputed, reported, and the clip rectangles refreshed.
			/// Samples are read from nRing, and nRing then becomes the index where the smallest X
			/// was found, or 0 if none was smaller than element 0.
			/// </summary>
			public virtual bool FillData(object[] pX, object[][] pY, PlotLib pb)
			{
				this.m_pXData[0] = pX;
				this.m_pYData = pY;

				// Cleared so the first non-empty series seeds the extremes below.
				pMax[0] = null;
				pMax[1] = null;
				pMin[0] = null;
				pMin[1] = null;
				// Warning limits are converted once with the Y converter and shared by every
				// series.
				float yMin = 0f, yMax = 0f, xMin = 0f, xMax = 0f, maxWarning = m_aAxisSystem.m_tcYYConverter.ConvertToNumber(this.m_pConfig.oMaximumWarning), minWarning = m_aAxisSystem.m_tcYYConverter.ConvertToNumber(m_pConfig.oMinimumWarning);
				m_alNormal.Clear();
				m_alMaxWarning.Clear();
				m_alMinWarning.Clear();

				int xLength, yLength, yCounter, dataCounter, dataLength, lastArea;
				long nMinIndex = 0;

				xLength = this.m_pYData.GetLength(0);
				this.m_pPoints = new PointF[this.m_pYData.GetLength(0)][];
				this.m_pRealPoints = new PointF[this.m_pYData.GetLength(0)][];
				for (yCounter = 0; yCounter < xLength; yCounter++)
				{
					// A null series stops this one and all later ones, and their point arrays stay
					// null.
					if (m_pYData[yCounter] == null || m_pXData[0] == null)
					{
						break;
					}

					#region Develop new arrays for given data
					m_alNormal.Add(new ArrayList());
					m_alMaxWarning.Add(new ArrayList());
					m_alMinWarning.Add(new ArrayList());
					this.m_pPoints[yCounter] = new PointF[Math.Min(m_pYData[yCounter].GetLength(0), m_pXData[0].GetLength(0))];
					this.m_pRealPoints[yCounter] = new PointF[Math.Min(m_pYData[yCounter].GetLength(0), m_pXData[0].GetLength(0))];
					yLength = Math.Min(m_pYData[yCounter].GetLength(0), m_pXData[0].GetLength(0));
					#endregion

					#region Initialize MAX and MIN if neccessary
					if (m_pXData[0] != null && m_pXData[0].Length != 0)
					{
						if (pMax[0] == null)
						{
							pMax[0] = m_pXData[0][0];
							xMax = m_aAxisSystem.m_tcXXConverter.ConvertToNumber(this.pMax[0]);
						}
						if (pMin[0] == null && m_pXData[0] != null)
						{
							pMin[0] = m_pXData[0][0];
							nRing = 0;
							xMin = m_aAxisSystem.m_tcXXConverter.ConvertToNumber(this.pMin[0]);
						}
					}
					if (m_pYData[yCounter] != null && m_pYData[yCounter].Length != 0)
					{
						if (pMax[1] == null)
						{
							this.pMax[1] = m_pYData[yCounter][0];
							yMax = m_aAxisSystem.m_tcYYConverter.ConvertToNumber(this.pMax[1]);
						}
						if (pMin[1] == null)
						{
							this.pMin[1] = m_pYData[yCounter][0];
							yMin = m_aAxisSystem.m_tcYYConverter.ConvertToNumber(this.pMin[1]);
						}
					}
					#endregion

					lastArea = -1;
					dataLength = yLength;
					for (dataCounter = 0; dataCounter < dataLength; dataCounter++)
					{
						#region Collect data
						float xValue = 0f, yValue = 0f;
						// The modulo wraps the ring: with 5 samples and nRing 3, the read order is
						// 3, 4, 0, 1, 2.
						xValue = m_aAxisSystem.m_tcXXConverter.ConvertToNumber(this.m_pXData[0][(dataCounter + this.nRing) % yLength]);
						yValue = m_aAxisSystem.m_tcYYConverter.ConvertToNumber(this.m_pYData[yCounter][(dataCounter + this.nRing) % yLength]);
						#endregion

						#region Fill virtual point list
						this.m_pPoints[yCounter][dataCounter].X = xValue;
						this.m_pPoints[yCounter][dataCounter].Y = yValue;
						// Pixels use the frontiers as they are now. If the next axis paint moves
						// them, ViewPortChanged runs RecalculateVirtualPoints to redo this
						// mapping.
						this.m_pRealPoints[yCounter][dataCounter] = m_aAxisSystem.VirtualToReal(this.m_pPoints[yCounter][dataCounter], pb);
						#endregion

						#region Develop arrays which contain the coloured regions
						lastArea = AddPointToColoredRegion(m_pPoints[yCounter][dataCounter].Y, maxWarning, minWarning, yCounter, dataCounter, lastArea);
						#endregion

						#region Save Maxima and Minima of X and Y
						// m_pXData has one row, so X extremes are gathered only while processing
						// the first series, which covers the shared X array.
						if (yCounter < m_pXData.GetLength(0) && dataCounter < m_pXData[yCounter].GetLength(0))
						{
							if (xValue < xMin)
							{
								pMin[0] = m_pXData[yCounter][(dataCounter + this.nRing) % yLength];
								nMinIndex = (dataCounter + this.nRing) % yLength;
								xMin = m_aAxisSystem.m_tcXXConverter.ConvertToNumber(this.pMin[0]);
							}
							else if (xValue > xMax)
							{
								pMax[0] = m_pXData[yCounter][dataCounter];
								xMax = m_aAxisSystem.m_tcXXConverter.ConvertToNumber(this.pMax[0]);
							}
						}
						if (yCounter < m_pYData.GetLength(0) && dataCounter < m_pYData[yCounter].GetLength(0))
						{
							if (yValue < yMin)
							{
								pMin[1] = m_pYData[yCounter][dataCounter];
								yMin = m_aAxisSystem.m_tcYYConverter.ConvertToNumber(this.pMin[1]);
							}
							else if (yValue > yMax)
							{
								pMax[1] = m_pYData[yCounter][dataCounter];
								yMax = m_aAxisSystem.m_tcYYConverter.ConvertToNumber(this.pMax[1]);
							}
						}
						#endregion
					}
					// Closes the run that is still open at the final index.
					lastArea = AddLastPointToColoredRegion(dataLength, lastArea, yCounter);
				}
				this.nRing = nMinIndex;
				this.bInvalidate = true;
				if (m_aAxisSystem != null)
				{
					m_aAxisSystem.ReportNewMaxMin(pMin, pMax);
				}
				CalculateClipRegion(pb);
				return true;
			}

			/// <summary>
			/// Builds band clip rectangles from the pixel rows of the warning limits, using only
			/// the Y result of VirtualToReal. With Y direction -1, larger values sit higher: the
			/// maximum band lies above its row and the minimum band below its own. Otherwise the
			/// bands are swapped and span the whole control. An inactive band gets the full area,
			/// the normal band extends one pixel into its neighbours, and with no warning active
			/// the rectangles stay as before.
			/// </summary>
			private void CalculateClipRegion(PlotLib pl)
			{
				m_rClipView = new Rectangle(pl.PaintingAreaOrigin.X, pl.PaintingAreaOrigin.Y, pl.PaintingAreaSize.X, pl.PaintingAreaSize.Y);
				PointF max, min;
				max = new PointF(0, m_aAxisSystem.m_tcYYConverter.ConvertToNumber(this.m_pConfig.oMaximumWarning));
				min = new PointF(0, m_aAxisSystem.m_tcYYConverter.ConvertToNumber(this.m_pConfig.oMinimumWarning));
				max = m_aAxisSystem.VirtualToReal(max, pl);
				min = m_aAxisSystem.VirtualToReal(min, pl);

				if (m_aAxisSystem.GetProperties().pDirection.Y == -1)
				{
					if (this.m_pConfig.bActivateMaxWarning && this.m_pConfig.bActivateMinWarning)
					{
						m_rClipRectMax = new RectangleF(m_rClipView.X, m_rClipView.Y, m_rClipView.Width, max.Y);
						m_rClipRectMin = new RectangleF(m_rClipView.X, min.Y, m_rClipView.Width, pl.PaintingAreaSize.Y - min.Y);
						m_rClipRectNormal = new RectangleF(m_rClipView.X, max.Y - 1, m_rClipView.Width, min.Y - max.Y + 1);
					}
					else if (this.m_pConfig.bActivateMaxWarning)
					{
						m_rClipRectMax = new RectangleF(m_rClipView.X, m_rClipView.Y, m_rClipView.Width, max.Y);
						m_rClipRectMin = new RectangleF(m_rClipView.X, m_rClipView.Y, m_rClipView.Width, m_rClipView.Height);
						m_rClipRectNormal = new RectangleF(m_rClipView.X, max.Y - 1, m_rClipView.Width, m_rClipView.Height - max.Y + 1);
					}
					else if (this.m_pConfig.bActivateMinWarning)
					{
						m_rClipRectMax = new RectangleF(m_rClipView.X, m_rClipView.Y, m_rClipView.Width, m_rClipView.Height);
						m_rClipRectMin = new RectangleF(m_rClipView.X, min.Y, m_rClipView.Width, pl.PaintingAreaSize.Y - min.Y);
						m_rClipRectNormal = new RectangleF(m_rClipView.X, m_rClipView.Y, m_rClipView.Width, min.Y - m_rClipView.Y + 1);
					}
				}
				else
				{
					// Hier wird alles umgekehrt
					if (this.m_pConfig.bActivateMaxWarning && this.m_pConfig.bActivateMinWarning)
					{ // Bereiche koennen sich nicht ueberschneiden
						m_rClipRectMax = new RectangleF(0, max.Y, pl.Width, pl.Height - max.Y);
						m_rClipRectMin = new RectangleF(0, 0, pl.Width, min.Y);
						m_rClipRectNormal = new RectangleF(0, min.Y - 1, pl.Width, max.Y - min.Y + 1);
					}
					else if (this.m_pConfig.bActivateMaxWarning)
					{
						m_rClipRectMax = new RectangleF(0, max.Y, pl.Width, pl.Height - max.Y);
						m_rClipRectMin = new RectangleF(0, 0, pl.Width, pl.Height);
						m_rClipRectNormal = new RectangleF(0, 0, pl.Width, pl.Height - m_rClipRectMax.Height + 1);
					}
					else if (this.m_pConfig.bActivateMinWarning)
					{
						m_rClipRectMax = new RectangleF(0, 0, pl.Width, pl.Height);
						m_rClipRectMin = new RectangleF(0, 0, pl.Width, min.Y);
						m_rClipRectNormal = new RectangleF(0, min.Y - 1, pl.Width, pl.Height - min.Y + 1);
					}
				}
			}

			/// <summary>
			/// ViewPortChanged handler, also reached from ResizeView. It re-maps every stored data
			/// point to pixels with the new frontiers and rebuilds band runs and clip rectangles,
			/// leaving data values untouched. It does nothing before the first FillData.
			/// </summary>
			public virtual void RecalculateVirtualPoints(PlotLib pl)
			{
				if (this.m_pPoints == null)
				{
					return;
				}

				int xLength = this.m_pPoints.Length, yLength, yCounter, dataCounter, lastArea;

				float max = m_aAxisSystem.m_tcYYConverter.ConvertToNumber(this.m_pConfig.oMaximumWarning), min = m_aAxisSystem.m_tcYYConverter.ConvertToNumber(this.m_pConfig.oMinimumWarning);
				m_alNormal.Clear();
				m_alMaxWarning.Clear();
				m_alMinWarning.Clear();

				for (yCounter = 0; yCounter < xLength; yCounter++)
				{
					m_alNormal.Add(new ArrayList());
					m_alMaxWarning.Add(new ArrayList());
					m_alMinWarning.Add(new ArrayList());
					// A null series, as left by AddSingleDataPoint, keeps empty run lists so
					// indices stay aligned; Paint rebuilds it.
					if (this.m_pPoints[yCounter] == null)
					{
						continue;
					}
					yLength = this.m_pPoints[yCounter].Length;
					lastArea = -1;
					for (dataCounter = 0; dataCounter < yLength; dataCounter++)
					{
						this.m_pRealPoints[yCounter][dataCounter] = m_aAxisSystem.VirtualToReal(this.m_pPoints[yCounter][dataCounter], pl);
						lastArea = AddPointToColoredRegion(m_pPoints[yCounter][dataCounter].Y, max, min, yCounter, dataCounter, lastArea);
					}
					lastArea = AddLastPointToColoredRegion(yLength, lastArea, yCounter);
				}
				CalculateClipRegion(pl);
			}

			/// <summary>
			/// Band state machine: -1 before the first point, 0 normal, 1 above the maximum, 2
			/// below the minimum, counting only active limits. On a change it closes the old run at
			/// this index and opens the new one at the previous index, so the crossing segment
			/// belongs to both. Example, maximum 10 with values 5, 6, 12, 13, 7: normal gets
			/// [0,2,3,4] and max [1,4]. A jump straight between warning bands also adds a two-point
			/// normal run.
			/// </summary>
			private int AddPointToColoredRegion(float yValue, float fMaxWarning, float fMinWarning, int nOuterIndex, int nIndex, int nLastArea)
			{
				if (this.m_pConfig.bActivateMaxWarning && yValue > fMaxWarning)
				{
					if (nLastArea != 1)
					{
						if (nLastArea == 0)
						{
							((ArrayList)m_alNormal[nOuterIndex]).Add(nIndex);
						}
						else if (nLastArea == 2)
						{
							((ArrayList)m_alNormal[nOuterIndex]).Add(nIndex - 1);
							((ArrayList)m_alNormal[nOuterIndex]).Add(nIndex);
							((ArrayList)m_alMinWarning[nOuterIndex]).Add(nIndex);
						}
						((ArrayList)m_alMaxWarning[nOuterIndex]).Add(nIndex != 0 ? nIndex - 1 : 0);
					}
					nLastArea = 1;
				}
				else if (this.m_pConfig.bActivateMinWarning && yValue < fMinWarning)
				{
					if (nLastArea != 2)
					{
						if (nLastArea == 0)
						{
							((ArrayList)m_alNormal[nOuterIndex]).Add(nIndex);
						}
						else if (nLastArea == 1)
						{
							((ArrayList)m_alNormal[nOuterIndex]).Add(nIndex - 1);
							((ArrayList)m_alNormal[nOuterIndex]).Add(nIndex);
							((ArrayList)m_alMaxWarning[nOuterIndex]).Add(nIndex);
						}
						((ArrayList)m_alMinWarning[nOuterIndex]).Add(nIndex != 0 ? nIndex - 1 : 0);
					}
					nLastArea = 2;
				}
				else
				{
					if (nLastArea != 0)
					{
						if (nLastArea == 2)
						{
							((ArrayList)m_alMinWarning[nOuterIndex]).Add(nIndex);
						}
						else if (nLastArea == 1)
						{
							((ArrayList)m_alMaxWarning[nOuterIndex]).Add(nIndex);
						}
						((ArrayList)m_alNormal[nOuterIndex]).Add(nIndex != 0 ? (nIndex - 1) : 0);
					}
					nLastArea = 0;
				}
				return nLastArea;
			}

			/// <summary>
			/// Closes the open run at the last index. With -1 (no points) nothing is added.
			/// </summary>
			private int AddLastPointToColoredRegion(int nLength, int nLastArea, int nOuterIndex)
			{
				int nArea = nLastArea;
				switch (nArea)
				{
					case 2:
						((ArrayList)m_alMinWarning[nOuterIndex]).Add(nLength - 1);
						break;
					case 1:
						((ArrayList)m_alMaxWarning[nOuterIndex]).Add(nLength - 1);
						break;
					case 0:
						((ArrayList)m_alNormal[nOuterIndex]).Add(nLength - 1);
						break;
					default:
						break;
				}
				return nLastArea;
			}

			/// <summary>
			/// Writes one X value and one Y value per series at nRing, widens the extremes, and
			/// clears every series' points so Paint rebuilds them. It then advances nRing, wrapping
			/// to 0 at the X length. If nRing lies outside the X or first Y array, nRing is only
			/// reset to 0 and the sample is dropped. y needs one entry per series.
			/// </summary>
			public virtual bool AddSingleDataPoint(object x, object[] y)
			{
				if (this.nRing < this.m_pXData[0].GetLength(0) && this.nRing < this.m_pYData[0].GetLength(0))
				{
					this.m_pXData[0][this.nRing] = x;
					if (m_aAxisSystem.m_tcXXConverter.ConvertToNumber(this.m_pXData[0][this.nRing]) > m_aAxisSystem.m_tcXXConverter.ConvertToNumber(this.pMax[0]))
					{
						this.pMax[0] = this.m_pXData[0][this.nRing];
					}
					else if (m_aAxisSystem.m_tcXXConverter.ConvertToNumber(this.m_pXData[0][this.nRing]) < m_aAxisSystem.m_tcXXConverter.ConvertToNumber(this.pMin[0]))
					{
						this.pMin[0] = this.m_pXData[0][this.nRing];
					}

					for (int i = 0; i < this.m_pYData.GetLength(0); i++)
					{
						this.m_pPoints[i] = null;
						this.m_pYData[i][this.nRing] = y[i];

						if (m_aAxisSystem.m_tcYYConverter.ConvertToNumber(this.m_pYData[i][this.nRing]) > m_aAxisSystem.m_tcYYConverter.ConvertToNumber(this.pMax[1]))
						{
							this.pMax[1] = this.m_pYData[i][(int)this.nRing];
						}
						else if (m_aAxisSystem.m_tcYYConverter.ConvertToNumber(this.m_pYData[i][(int)this.nRing]) < m_aAxisSystem.m_tcYYConverter.ConvertToNumber(this.pMin[1]))
						{
							this.pMin[1] = this.m_pYData[i][this.nRing];
						}
					}
					this.nRing = ((this.nRing + 1) < this.m_pXData[0].GetLength(0)) ? this.nRing + 1 : 0;
				}
				else
				{
					this.nRing = 0;
					// Es wurde für diese Anwendung zu wenig
				}/* Speicher reserviert*/
				return true;
			}

			/// <summary>
			/// Handles series in order, stopping at the first null one. Points cleared by
			/// AddSingleDataPoint are rebuilt, extra reference lines are drawn, and then the series
			/// is drawn in the nType style, clipped to the painting area. Overflow from extreme
			/// coordinates is swallowed; other exceptions only raise a debug assertion. The clip is
			/// reset to the client area after each series.
			/// </summary>
			public override bool Paint(PaintEventArgs e, PlotLib pb)
			{
				if (this.m_bVisible && m_pYData != null && m_pXData[0] != null)
				{
					for (int i = 0; i < m_pYData.GetLength(0) && this.m_pYData[i] != null; i++)
					{
						int l = Math.Min(this.m_pYData[i].GetLength(0), this.m_pXData[0].GetLength(0));
						if (this.m_pPoints[i] == null)
						{
							if (this.m_pXData[0] == null)
							{
								return false;
							}

							this.m_pPoints[i] = new PointF[Math.Min(this.m_pYData[i].GetLength(0), this.m_pXData[0].GetLength(0))];
							this.m_pRealPoints[i] = new PointF[Math.Min(this.m_pYData[i].GetLength(0), this.m_pXData[0].GetLength(0))];
							float fMaxWarning = m_aAxisSystem.m_tcYYConverter.ConvertToNumber(this.m_pConfig.oMaximumWarning), fMinWarning = m_aAxisSystem.m_tcYYConverter.ConvertToNumber(this.m_pConfig.oMinimumWarning);
							int lastArea = -1;
							((ArrayList)m_alNormal[i]).Clear();
							((ArrayList)m_alMaxWarning[i]).Clear();
							((ArrayList)m_alMinWarning[i]).Clear();
							for (int j = 0; j < l; j++)
							{
								// Rebuilds in the same ring order as FillData, reading from nRing
								// and wrapping with modulo l.
								this.m_pPoints[i][j].X = m_aAxisSystem.m_tcXXConverter.ConvertToNumber(this.m_pXData[0][(j + nRing) % l]);
								this.m_pPoints[i][j].Y = m_aAxisSystem.m_tcYYConverter.ConvertToNumber(this.m_pYData[i][(j + nRing) % l]);
								this.m_pRealPoints[i][j] = m_aAxisSystem.VirtualToReal(this.m_pPoints[i][j], pb);
								lastArea = AddPointToColoredRegion(this.m_pPoints[i][j].Y, fMaxWarning, fMinWarning, i, j, lastArea);
							}
							AddLastPointToColoredRegion(l, lastArea, i);
						}
						// Reference lines are drawn during each series' pass. They are clipped to
						// the painting area, or to the full client height when the X axis is
						// hidden, and each line's pixel endpoints are stored back into it.
						if (pb.AdditionalLines != null)
						{
							Rectangle rect = m_rClipView;
							if (!pb.ShowXAxis)
							{ rect.Height = pb.ClientRectangle.Height; }
							e.Graphics.SetClip(rect);
							PointF p1, p2;
							foreach (PlotLibLine line in pb.AdditionalLines)
							{
								if (line.Horizontal)
								{
									// A horizontal line maps Position as a Y value to a row
									// spanning the clip width. A vertical one maps it as an X
									// value to a column spanning the clip height.
									p1 = new PointF(0, m_aAxisSystem.m_tcYYConverter.ConvertToNumber(line.Position));
									p1 = m_aAxisSystem.VirtualToReal(p1, pb);
									p1.X = rect.X;
									p2 = new PointF(rect.X + rect.Width, p1.Y);
									e.Graphics.DrawLine(line.pen, p1, p2);
									line.P1 = p1; line.P2 = p2;
								}
								else
								{
									p1 = new PointF(m_aAxisSystem.m_tcXXConverter.ConvertToNumber(line.Position), 0);
									p1 = m_aAxisSystem.VirtualToReal(p1, pb);
									p1.Y = rect.Y;
									p2 = new PointF(p1.X, rect.Y + rect.Height);
									e.Graphics.DrawLine(line.pen, p1, p2);
									line.P1 = p1; line.P2 = p2;
								}
							}
						}

						try
						{
							// Fewer than two points leaves the loop, so later series are not
							// painted in this pass.
							if (m_pRealPoints[i].Length < 2)
							{
								break;
							}

							e.Graphics.SetClip(m_rClipView);
							// nType picks the style: 1 polyline, 2 crosses, 3 curve through the
							// points (DrawCurve), 4 steps, 5 small dots, 6 circles with a white
							// cross, 7 outlined squares. With a warning active each goes through
							// its band helper, and 6 and 7 then use the cross helper.
							switch (m_pConfig.nType)
							{
								// Line-Style-Modes
								case 4:
									if (m_pConfig.bActivateMaxWarning || m_pConfig.bActivateMinWarning)
									{
										PaintStepsWithWarningAreas(i, e);
									}
									else
									{
										// Each step runs horizontally at the current Y to the next
										// X, then vertically to the next Y.
										for (int j = -1 + Math.Min(m_pYData[i].GetLength(0), m_pXData[0].GetLength(0)), k = 0; k < j; k++)
										{
											e.Graphics.DrawLine(m_pConfig.pPen, m_pRealPoints[i][k].X, m_pRealPoints[i][k].Y, m_pRealPoints[i][k + 1].X, m_pRealPoints[i][k].Y);
											e.Graphics.DrawLine(m_pConfig.pPen, m_pRealPoints[i][k + 1].X, m_pRealPoints[i][k].Y, m_pRealPoints[i][k + 1].X, m_pRealPoints[i][k + 1].Y);
										}
									}
									break;
								case 3:
									if (m_pConfig.bActivateMaxWarning || m_pConfig.bActivateMinWarning)
									{
										PaintCurvesWithWarningAreas(i, e);
									}
									else
									{
										e.Graphics.DrawCurve(m_pConfig.pPen, m_pRealPoints[i]);
									}
									break;

								// Point-Styles
								case 2:
									if (m_pConfig.bActivateMaxWarning || m_pConfig.bActivateMinWarning)
									{
										PaintPointsWithWarningAreas(i, e);
									}
									else
									{
										foreach (PointF p in m_pRealPoints[i])
										{
											e.Graphics.DrawLine(m_pConfig.pPen, p.X - 2, p.Y - 2, p.X + 2, p.Y + 2);
											e.Graphics.DrawLine(m_pConfig.pPen, p.X + 2, p.Y - 2, p.X - 2, p.Y + 2);
										}
									}
									break;
								case 5:
									if (m_pConfig.bActivateMaxWarning || m_pConfig.bActivateMinWarning)
									{
										PaintDotsWithWarningAreas(i, e);
									}
									else
									{
										Brush myBrush = new SolidBrush(this.m_pConfig.pPen.Color);
										foreach (PointF p in m_pRealPoints[i])
										{
											// Dot size follows pen width: a 1-pixel pen gives a
											// 3-pixel ellipse.
											e.Graphics.FillEllipse(myBrush, p.X - 2 - m_pConfig.pPen.Width, p.Y - 2 - m_pConfig.pPen.Width, 1 + 2 * m_pConfig.pPen.Width, 1 + 2 * m_pConfig.pPen.Width);
										}
									}
									break;

								// Line-Styles
								case 1:
									if (m_pConfig.bActivateMaxWarning || m_pConfig.bActivateMinWarning)
									{
										PaintLinesWithWarningAreas(i, e);
									}
									else
									{
										e.Graphics.DrawLines(m_pConfig.pPen, m_pRealPoints[i]);
									}
									break;
								case 6:
									if (m_pConfig.bActivateMaxWarning || m_pConfig.bActivateMinWarning)
									{
										PaintPointsWithWarningAreas(i, e);
									}
									else
									{
										Brush myBrush = new SolidBrush(this.m_pConfig.pPen.Color);
										foreach (PointF p in m_pRealPoints[i])
										{
											e.Graphics.FillEllipse(Brushes.White, p.X - 4 - m_pConfig.pPen.Width, p.Y - 4 - m_pConfig.pPen.Width, 8 + 2 * m_pConfig.pPen.Width, 8 + 2 * m_pConfig.pPen.Width);
											e.Graphics.FillEllipse(myBrush, p.X - 3 - m_pConfig.pPen.Width, p.Y - 3 - m_pConfig.pPen.Width, 6 + 2 * m_pConfig.pPen.Width, 6 + 2 * m_pConfig.pPen.Width);
											Pen hairPen = new Pen(Color.White, m_pConfig.pPen.Width / 2);
											e.Graphics.DrawLine(hairPen, p.X, p.Y - 2 - m_pConfig.pPen.Width, p.X, p.Y + 3 + m_pConfig.pPen.Width);
											e.Graphics.DrawLine(hairPen, p.X + 3 + m_pConfig.pPen.Width, p.Y, p.X - 2 - m_pConfig.pPen.Width, p.Y);
											hairPen.Dispose();
										}
										myBrush.Dispose();
									}
									break;
								case 7:
									if (m_pConfig.bActivateMaxWarning || m_pConfig.bActivateMinWarning)
									{
										PaintPointsWithWarningAreas(i, e);
									}
									else
									{
										Brush myBrush = new SolidBrush(this.m_pConfig.pPen.Color);
										foreach (PointF p in m_pRealPoints[i])
										{
											e.Graphics.FillRectangle(myBrush, p.X - 3 - m_pConfig.pPen.Width, p.Y - 3 - m_pConfig.pPen.Width, 6 + 2 * m_pConfig.pPen.Width, 6 + 2 * m_pConfig.pPen.Width);
											e.Graphics.DrawRectangle(this.m_pConfig.pPen, p.X - 3 - m_pConfig.pPen.Width, p.Y - 3 - m_pConfig.pPen.Width, 6 + 2 * m_pConfig.pPen.Width, 6 + 2 * m_pConfig.pPen.Width);
										}
									}
									break;
							}
							e.Graphics.SetClip(pb.ClientRectangle);
						}
						catch (System.OverflowException)
						{ } // Es gibt in der Darstellung eine Grenze für den Graphen.
						catch (Exception exc)
						{
							System.Diagnostics.Debug.Assert(false, "GraphPaintError", exc.Message);
						} // Was alles passieren kann ist nicht vorhersehbar, darum hier schließlich die allgemeine Abhandlung.
					}
				}// Kein Datensatz
				// Cleared even when nothing was drawn.
				this.bInvalidate = false;
				return true;
			}

			/// <summary>
			/// Draws the whole curve once per active band, each time clipped to that band within
			/// the painting area, then with the normal pen clipped to the normal band. SetClip
			/// between passes restores the area clip that IntersectClip narrowed. The last clip
			/// stays for Paint to reset.
			/// </summary>
			private void PaintCurvesWithWarningAreas(int nIndex, PaintEventArgs e)
			{
				if (this.m_pConfig.bActivateMaxWarning)
				{
					e.Graphics.IntersectClip(this.m_rClipRectMax);
					e.Graphics.DrawCurve(this.m_pConfig.pMaximumWarningPen, m_pRealPoints[nIndex]);
					e.Graphics.SetClip(m_rClipView);
				}

				if (this.m_pConfig.bActivateMinWarning)
				{
					e.Graphics.IntersectClip(this.m_rClipRectMin);
					e.Graphics.DrawCurve(this.m_pConfig.pMinimumWarningPen, m_pRealPoints[nIndex]);
					e.Graphics.SetClip(m_rClipView);
				}
				e.Graphics.IntersectClip(this.m_rClipRectNormal);
				e.Graphics.DrawCurve(this.m_pConfig.pPen, m_pRealPoints[nIndex]);
			}

			/// <summary>
			/// Draws segment j to j + 1 for every run of each band, clipped to that band.
			/// </summary>
			private void PaintLinesWithWarningAreas(int nIndex, PaintEventArgs e)
			{
				if (this.m_pConfig.bActivateMaxWarning)
				{
					e.Graphics.IntersectClip(this.m_rClipRectMax);
					ArrayList al = (ArrayList)m_alMaxWarning[nIndex];
					// Pairs are read two entries at a time, and an odd trailing entry is ignored.
					for (int i = 0; i + 1 < al.Count; i += 2)
					{
						for (int j = (int)al[i]; j < (int)al[i + 1]; j++)
						{
							e.Graphics.DrawLine(this.m_pConfig.pMaximumWarningPen, m_pRealPoints[nIndex][j], m_pRealPoints[nIndex][j + 1]);
						}
					}
					e.Graphics.SetClip(m_rClipView);
				}

				if (this.m_pConfig.bActivateMinWarning)
				{
					e.Graphics.IntersectClip(this.m_rClipRectMin);
					ArrayList al = (ArrayList)m_alMinWarning[nIndex];
					for (int i = 0; i + 1 < al.Count; i += 2)
					{
						for (int j = (int)al[i]; j < (int)al[i + 1]; j++)
						{
							e.Graphics.DrawLine(this.m_pConfig.pMinimumWarningPen, m_pRealPoints[nIndex][j], m_pRealPoints[nIndex][j + 1]);
						}
					}
					e.Graphics.SetClip(m_rClipView);
				}
				e.Graphics.IntersectClip(this.m_rClipRectNormal);
				ArrayList alNormal = (ArrayList)m_alNormal[nIndex];

				for (int i = 0; i + 1 < alNormal.Count; i += 2)
				{
					for (int j = (int)alNormal[i]; j < (int)alNormal[i + 1]; j++)
					{
						e.Graphics.DrawLine(this.m_pConfig.pPen, m_pRealPoints[nIndex][j], m_pRealPoints[nIndex][j + 1]);
					}
				}
			}

			/// <summary>
			/// Same run walk as the line helper, drawing a 5-pixel cross at each index from a run's
			/// start up to, but not including, its end.
			/// </summary>
			private void PaintPointsWithWarningAreas(int nIndex, PaintEventArgs e)
			{
				if (this.m_pConfig.bActivateMaxWarning)
				{
					e.Graphics.IntersectClip(this.m_rClipRectMax);
					ArrayList al = (ArrayList)m_alMaxWarning[nIndex];
					for (int i = 0; i + 1 < al.Count; i += 2)
					{
						for (int j = (int)al[i]; j < (int)al[i + 1]; j++)
						{
							e.Graphics.DrawLine(this.m_pConfig.pMaximumWarningPen, m_pRealPoints[nIndex][j].X - 2, m_pRealPoints[nIndex][j].Y - 2, m_pRealPoints[nIndex][j].X + 2, m_pRealPoints[nIndex][j].Y + 2);
							e.Graphics.DrawLine(this.m_pConfig.pMaximumWarningPen, m_pRealPoints[nIndex][j].X + 2, m_pRealPoints[nIndex][j].Y - 2, m_pRealPoints[nIndex][j].X - 2, m_pRealPoints[nIndex][j].Y + 2);
						}
					}
					e.Graphics.SetClip(m_rClipView);
				}

				if (this.m_pConfig.bActivateMinWarning)
				{
					e.Graphics.IntersectClip(this.m_rClipRectMin);
					ArrayList al = (ArrayList)m_alMinWarning[nIndex];
					for (int i = 0; i + 1 < al.Count; i += 2)
					{
						for (int j = (int)al[i]; j < (int)al[i + 1]; j++)
						{
							e.Graphics.DrawLine(this.m_pConfig.pMinimumWarningPen, m_pRealPoints[nIndex][j].X - 2, m_pRealPoints[nIndex][j].Y - 2, m_pRealPoints[nIndex][j].X + 2, m_pRealPoints[nIndex][j].Y + 2);
							e.Graphics.DrawLine(this.m_pConfig.pMinimumWarningPen, m_pRealPoints[nIndex][j].X + 2, m_pRealPoints[nIndex][j].Y - 2, m_pRealPoints[nIndex][j].X - 2, m_pRealPoints[nIndex][j].Y + 2);
						}
					}
					e.Graphics.SetClip(m_rClipView);
				}
				e.Graphics.IntersectClip(this.m_rClipRectNormal);
				ArrayList alNormal = (ArrayList)m_alNormal[nIndex];

				for (int i = 0; i + 1 < alNormal.Count; i += 2)
				{
					for (int j = (int)alNormal[i]; j < (int)alNormal[i + 1]; j++)
					{
						e.Graphics.DrawLine(this.m_pConfig.pPen, m_pRealPoints[nIndex][j].X - 2, m_pRealPoints[nIndex][j].Y - 2, m_pRealPoints[nIndex][j].X + 2, m_pRealPoints[nIndex][j].Y + 2);
						e.Graphics.DrawLine(this.m_pConfig.pPen, m_pRealPoints[nIndex][j].X + 2, m_pRealPoints[nIndex][j].Y - 2, m_pRealPoints[nIndex][j].X - 2, m_pRealPoints[nIndex][j].Y + 2);
					}
				}
			}

			/// <summary>
			/// Dot form of the point helper, filled in each band pen's colour. Dot size always
			/// follows the normal pen's width.
			/// </summary>
			private void PaintDotsWithWarningAreas(int nIndex, PaintEventArgs e)
			{
				if (this.m_pConfig.bActivateMaxWarning)
				{
					e.Graphics.IntersectClip(this.m_rClipRectMax);
					ArrayList al = (ArrayList)m_alMaxWarning[nIndex];
					Brush ToSetBrush = new SolidBrush(this.m_pConfig.pMaximumWarningPen.Color);
					for (int i = 0; i + 1 < al.Count; i += 2)
					{
						for (int j = (int)al[i]; j < (int)al[i + 1]; j++)
						{
							e.Graphics.FillEllipse(ToSetBrush, m_pRealPoints[nIndex][j].X - 2 - m_pConfig.pPen.Width, m_pRealPoints[nIndex][j].Y - 2 - m_pConfig.pPen.Width, 1 + 2 * m_pConfig.pPen.Width, 1 + 2 * m_pConfig.pPen.Width);
						}
					}
					e.Graphics.SetClip(m_rClipView);
				}

				if (this.m_pConfig.bActivateMinWarning)
				{
					e.Graphics.IntersectClip(this.m_rClipRectMin);
					ArrayList al = (ArrayList)m_alMinWarning[nIndex];
					Brush ToSetBrush = new SolidBrush(this.m_pConfig.pMinimumWarningPen.Color);
					for (int i = 0; i + 1 < al.Count; i += 2)
					{
						for (int j = (int)al[i]; j < (int)al[i + 1]; j++)
						{
							e.Graphics.FillEllipse(ToSetBrush, m_pRealPoints[nIndex][j].X - 2 - m_pConfig.pPen.Width, m_pRealPoints[nIndex][j].Y - 2 - m_pConfig.pPen.Width, 1 + 2 * m_pConfig.pPen.Width, 1 + 2 * m_pConfig.pPen.Width);
						}
					}
					e.Graphics.SetClip(m_rClipView);
				}
				e.Graphics.IntersectClip(this.m_rClipRectNormal);
				ArrayList alNormal = (ArrayList)m_alNormal[nIndex];
				Brush normalBrush = new SolidBrush(this.m_pConfig.pPen.Color);
				for (int i = 0; i + 1 < alNormal.Count; i += 2)
				{
					for (int j = (int)alNormal[i]; j < (int)alNormal[i + 1]; j++)
					{
						e.Graphics.FillEllipse(normalBrush, m_pRealPoints[nIndex][j].X - 2 - m_pConfig.pPen.Width, m_pRealPoints[nIndex][j].Y - 2 - m_pConfig.pPen.Width, 1 + 2 * m_pConfig.pPen.Width, 1 + 2 * m_pConfig.pPen.Width);
					}
				}
			}

			/// <summary>
			/// Step form of the run walk: across at the current Y to the next X, then up or down to
			/// the next Y.
			/// </summary>
			private void PaintStepsWithWarningAreas(int nIndex, PaintEventArgs e)
			{
				if (this.m_pConfig.bActivateMaxWarning)
				{
					e.Graphics.IntersectClip(this.m_rClipRectMax);
					ArrayList al = (ArrayList)m_alMaxWarning[nIndex];
					for (int i = 0; i + 1 < al.Count; i += 2)
					{
						for (int j = (int)al[i]; j < (int)al[i + 1]; j++)
						{
							e.Graphics.DrawLine(this.m_pConfig.pMaximumWarningPen, m_pRealPoints[nIndex][j].X, m_pRealPoints[nIndex][j].Y, m_pRealPoints[nIndex][j + 1].X, m_pRealPoints[nIndex][j].Y);
							e.Graphics.DrawLine(this.m_pConfig.pMaximumWarningPen, m_pRealPoints[nIndex][j + 1].X, m_pRealPoints[nIndex][j].Y, m_pRealPoints[nIndex][j + 1].X, m_pRealPoints[nIndex][j + 1].Y);
						}
					}
					e.Graphics.SetClip(m_rClipView);
				}

				if (this.m_pConfig.bActivateMinWarning)
				{
					e.Graphics.IntersectClip(this.m_rClipRectMin);
					ArrayList al = (ArrayList)m_alMinWarning[nIndex];
					for (int i = 0; i + 1 < al.Count; i += 2)
					{
						for (int j = (int)al[i]; j < (int)al[i + 1]; j++)
						{
							e.Graphics.DrawLine(this.m_pConfig.pMinimumWarningPen, m_pRealPoints[nIndex][j].X, m_pRealPoints[nIndex][j].Y, m_pRealPoints[nIndex][j + 1].X, m_pRealPoints[nIndex][j].Y);
							e.Graphics.DrawLine(this.m_pConfig.pMinimumWarningPen, m_pRealPoints[nIndex][j + 1].X, m_pRealPoints[nIndex][j].Y, m_pRealPoints[nIndex][j + 1].X, m_pRealPoints[nIndex][j + 1].Y);
						}
					}
					e.Graphics.SetClip(m_rClipView);
				}
				e.Graphics.IntersectClip(this.m_rClipRectNormal);
				ArrayList alNormal = (ArrayList)m_alNormal[nIndex];
				for (int i = 0; i + 1 < alNormal.Count; i += 2)
				{
					for (int j = (int)alNormal[i]; j < (int)alNormal[i + 1]; j++)
					{
						e.Graphics.DrawLine(this.m_pConfig.pPen, m_pRealPoints[nIndex][j].X, m_pRealPoints[nIndex][j].Y, m_pRealPoints[nIndex][j + 1].X, m_pRealPoints[nIndex][j].Y);
						e.Graphics.DrawLine(this.m_pConfig.pPen, m_pRealPoints[nIndex][j + 1].X, m_pRealPoints[nIndex][j].Y, m_pRealPoints[nIndex][j + 1].X, m_pRealPoints[nIndex][j + 1].Y);
					}
				}
			}
		}

		/// <summary>
		/// Reference line across the painting area at a data position, drawn by LineGraph.Paint
		/// from AdditionalLines. Horizontal means Position is a Y value. P1/P2 receive the pixel
		/// endpoints of the last drawing.
		/// </summary>
		public class PlotLibLine
		{
			object _position;
			Pen _pen;
			bool _bHorizontal = true;
			PointF _pP1;
			PointF _pP2;
			/// <summary>
			/// Shared fallback, so the pen getter never returns null.
			/// </summary>
			static Pen _penDefault = new Pen(Color.Black, 1);

			public PlotLibLine(object position, bool bHorizontal)
			{
				this._position = position;
				this._bHorizontal = bHorizontal;
			}

			public Pen pen
			{
				get
				{
					if (_pen == null)
					{
						return _penDefault;
					}
					return _pen;
				}
				set { _pen = value; }
			}

			public bool Horizontal
			{
				get { return _bHorizontal; }
			}

			public object Position
			{
				get { return _position; }
			}

			public PointF P1
			{
				get { return _pP1; }
				set { _pP1 = value; }
			}

			public PointF P2
			{
				get { return _pP2; }
				set { _pP2 = value; }
			}
		}

		#region Properties

		/// <summary>
		/// Outlined with the dotted selection pen on every paint.
		/// </summary>
		System.Drawing.Rectangle m_rSelection;
		System.Drawing.Pen m_pSelectionPen = new Pen(System.Drawing.Color.Black, 1);


		/// <summary>
		/// Rebuilds the brush only when the colour changes. OnPaint fills with it instead of the
		/// background brush while Selected is true.
		/// </summary>
		public Color BackColorOnSelection
		{
			get { return this.m_cBackColorOnSelection; }
			set
			{
				if (m_cBackColorOnSelection != value)
				{
					m_cBackColorOnSelection = value;
					m_brushOnSelection = new SolidBrush(this.m_cBackColorOnSelection);
				}
			}
		}
		/// <summary>
		/// Keeps m_brushBack in step with the colour OnPaint fills the background with.
		/// </summary>
		public override Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				base.BackColor = value;
				this.m_brushBack = new SolidBrush(this.BackColor);
			}
		}

		/// <summary>
		/// Set by BeginUpdate and cleared by EndUpdate; while set, OnPaint returns before drawing.
		/// </summary>
		bool m_bDontPaint;
		bool m_bSelected;

		// Grundparameter
		protected System.Collections.ArrayList m_aAxisSystem, // aAxisSystem
			m_gGraph;
		/// <summary>
		/// Painting area in control pixels: origin as left/top and size as width/height. All value
		/// mapping uses these, not the control bounds.
		/// </summary>
		private System.Drawing.Point m_pOrigin, m_pSize;
		private System.Drawing.Color m_cBackColorOnSelection;
		private System.Drawing.Brush m_brushOnSelection, m_brushBack;

		/// <summary>
		/// With more than one axis system, OnPaint copies the first system's X frontiers onto the
		/// others while this is true.
		/// </summary>
		public bool BindAllXAxis
		{
			get { return this.m_bBindAllXAxis; }
			set { this.m_bBindAllXAxis = value; }
		}
		bool m_bVisibleEx = true;
		bool m_bBindAllXAxis = true;


		/// <summary>
		/// Returns the mapping of graph coordinates to real coordinates, with regarding the first axis system.
		/// </summary>
		/// <param name="oX">Determines the X-Value which is to be coordinated to a horizontal real coordinate.</param>
		/// <param name="oY">Determines the Y-Value which is to be coordinated to a vertical real coordinate.</param>
		/// <returns></returns>
		public PointF VirtualToReal(object oX, object oY)
		{
			// Maps through the first axis system, so at least one must exist.
			AxisSystem aksTmp = this.m_aAxisSystem[0] as AxisSystem;
			float x = aksTmp.m_tcXXConverter.ConvertToNumber(oX);
			float y = aksTmp.m_tcYYConverter.ConvertToNumber(oY);
			PointF p = new PointF(x, y);
			return aksTmp.VirtualToReal(p, this);
		}
		string stAppearanceName = "Standard";
		public string AppearanceName
		{
			get { return this.stAppearanceName; }
			set { this.stAppearanceName = value; }
		}
		bool m_bShowXAxis = true;
		public bool ShowXAxis
		{
			get { return this.m_bShowXAxis; }
			set { this.m_bShowXAxis = value; }
		}

		public System.Drawing.Rectangle SelectionRect
		{
			set { this.m_rSelection = value; }
		}

		public bool VisibleEx
		{
			get { return this.m_bVisibleEx; }
			set { this.m_bVisibleEx = value; }
		}

		/// <summary>
		/// Invalidates so the background switches between the normal and the selection brush.
		/// </summary>
		public bool Selected
		{
			get { return this.m_bSelected; }
			set
			{
				this.m_bSelected = value;
				this.Invalidate();
			}
		}

		#endregion Properties

		/// <summary>
		/// Starts with an empty, zero-sized painting area at (0,0).
		/// </summary>
		public PlotLib()
		{
			this.Init();
			this.m_brushBack = new SolidBrush(this.BackColor);
			this.m_pOrigin = new Point(0, 0);
			this.m_pSize = new Point(0, 0);
			this.Height = this.Width = this.Left = this.Top = 0;
		}
		/// <summary>
		/// The same point serves as control position and painting-area origin, and the same size
		/// for both.
		/// </summary>
		public PlotLib(Point pOrigin, Point pSize)
		{
			this.Init();
			this.m_pOrigin = pOrigin;
			this.m_pSize = pSize;
			this.Height = pSize.Y;
			this.Width = pSize.X;
			this.Left = pOrigin.X;
			this.Top = pOrigin.Y;
			this.BackColor = Color.White;
		}
		/// <summary>
		/// Rebuilds a control from a Hashtable written by WriteToHashtable with the same ID.
		/// Colours, visibility, name, ShowXAxis and BindAllXAxis are optional with defaults.
		/// Corner, size and the axis and graph counts are unboxed directly and must be present.
		/// Axis systems are created before graphs because each graph names its axis by index.
		/// </summary>
		public PlotLib(Hashtable hash, int nIDPlotLib)
		{
			this.Init();

			if (hash.Contains("DrawingSpace BackColor " + nIDPlotLib))
			{
				this.BackColor = Color.FromArgb((int)hash["DrawingSpace BackColor " + nIDPlotLib]);
			}
			else
			{
				this.BackColor = Color.White;
			}
			if (hash.Contains("DrawingSpace BackColorOnSelection " + nIDPlotLib))
			{
				this.BackColorOnSelection = Color.FromArgb((int)hash["DrawingSpace BackColorOnSelection " + nIDPlotLib]);
			}
			else
			{
				this.BackColorOnSelection = Color.White;
			}
			if (hash.Contains("DrawingSpace Visibility " + nIDPlotLib))
			{
				this.VisibleEx = (bool)hash["DrawingSpace Visibility " + nIDPlotLib];
			}
			else
			{
				this.VisibleEx = true;
			}

			this.m_pOrigin.X = (int)hash["DrawingSpace Corner Left " + nIDPlotLib];
			this.m_pOrigin.Y = (int)hash["DrawingSpace Corner Top " + nIDPlotLib];
			this.m_pSize.X = (int)hash["DrawingSpace Size Width " + nIDPlotLib];
			this.m_pSize.Y = (int)hash["DrawingSpace Size Height " + nIDPlotLib];
			this.Height = this.m_pSize.Y;
			this.Width = this.m_pSize.X;
			this.Left = this.m_pOrigin.X;
			this.Top = this.m_pOrigin.Y;
			if (hash.Contains("DrawingSpace Name " + nIDPlotLib))
			{
				AppearanceName = (string)hash["DrawingSpace Name " + nIDPlotLib];
			}
			if (hash.Contains("DrawingSpace ShowXAxis " + nIDPlotLib))
			{
				this.m_bShowXAxis = (bool)hash["DrawingSpace ShowXAxis " + nIDPlotLib];
			}
			if (hash.Contains("DrawingSpace BindAllXAxis " + nIDPlotLib))
			{
				this.BindAllXAxis = (bool)hash["DrawingSpace BindAllXAxis " + nIDPlotLib];
			}


			int nNumberOfAxis = (int)hash["DrawingSpace NumberOfAxis " + nIDPlotLib];
			for (int i = 0; i < nNumberOfAxis; i++)
			{
				AxisSystem pAxisSystem = (AxisSystem)this.AddAxis();
				pAxisSystem.EditProperties(new AxisSystemConfigClass(hash, nIDPlotLib, i));
			}

			int nNumberOfGraph = (int)hash["DrawingSpace NumberOfGraph " + nIDPlotLib];
			for (int i = 0; i < nNumberOfGraph; i++)
			{
				int nAxisID = (int)hash["DrawingSpace Graph AxisID " + nIDPlotLib + " " + i];
				if (nAxisID < 0) { nAxisID = 0; } // Be sure everything's ok
				this.AddGraph((AxisSystemInterface)this.m_aAxisSystem[nAxisID], new GraphTypeConfigClass(hash, nIDPlotLib, i));
			}
		}

		/// <summary>
		/// Called first by every constructor. It enables user painting with double buffering, sets
		/// the default selection colour and dotted pen, and creates the empty axis and graph lists
		/// that later steps fill.
		/// </summary>
		public void Init()
		{
			this.SetStyle(ControlStyles.UserPaint, true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			this.SetStyle(ControlStyles.DoubleBuffer, true);
			this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			this.BackColorOnSelection = System.Drawing.Color.Beige;
			this.m_pSelectionPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			this.m_aAxisSystem = new System.Collections.ArrayList();
			this.m_gGraph = new System.Collections.ArrayList();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_aAxisSystem.Clear();
				m_gGraph.Clear();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Stores the control's own settings under keys ending in the ID, then each axis config and
		/// each graph config with its index. A graph's axis is saved as its list index, or 0 if not
		/// found. Hashtable.Add throws on an existing key, so one ID can be written only once per
		/// table. Once a config reports false, &amp;&amp; skips the remaining config writes.
		/// </summary>
		public bool WriteToHashtable(Hashtable hash, int nIDPlotLib)
		{
			bool bResult = true;

			hash.Add("DrawingSpace BackColor " + nIDPlotLib, this.BackColor.ToArgb());
			hash.Add("DrawingSpace BackColorOnSelection " + nIDPlotLib, this.m_cBackColorOnSelection.ToArgb());
			hash.Add("DrawingSpace Visibility " + nIDPlotLib, this.VisibleEx);
			hash.Add("DrawingSpace Corner Left " + nIDPlotLib, this.m_pOrigin.X);
			hash.Add("DrawingSpace Corner Top " + nIDPlotLib, this.m_pOrigin.Y);
			hash.Add("DrawingSpace Size Width " + nIDPlotLib, this.m_pSize.X);
			hash.Add("DrawingSpace Size Height " + nIDPlotLib, this.m_pSize.Y);
			hash.Add("DrawingSpace BindAllXAxis " + nIDPlotLib, this.BindAllXAxis);

			hash.Add("DrawingSpace Name " + nIDPlotLib, this.AppearanceName);
			hash.Add("DrawingSpace ShowXAxis " + nIDPlotLib, this.m_bShowXAxis);

			hash.Add("DrawingSpace NumberOfAxis " + nIDPlotLib, m_aAxisSystem.Count);
			for (int i = 0; i < this.m_aAxisSystem.Count; i++)
			{
				bResult = bResult && ((AxisSystem)this.m_aAxisSystem[i])
					.m_pAxisConfig
					.WriteToHashtable(hash, nIDPlotLib, i);
			}

			hash.Add("DrawingSpace NumberOfGraph " + nIDPlotLib, m_gGraph.Count);
			for (int i = 0; i < this.m_gGraph.Count; i++)
			{
				int indexOfAxis = this.m_aAxisSystem.IndexOf(((Graph)m_gGraph[i]).GetAxis());
				if (indexOfAxis < 0) { indexOfAxis = 0; }
				hash.Add("DrawingSpace Graph AxisID " + nIDPlotLib + " " + i, indexOfAxis);
				bResult = bResult && ((Graph)this.m_gGraph[i])
					.GetConfig()
					.WriteToHashtable(hash, nIDPlotLib, i);
			}

			return bResult;
		}



		/// <summary>
		/// Types 1 to 6 become a LineGraph. Any other type gets the base Graph, whose Paint draws
		/// nothing.
		/// </summary>
		public GraphInterface AddGraph(AxisSystemInterface pAxis, GraphTypeConfigClass pConfig)
		{
			Graph gTemp;
			switch (pConfig.nType)
			{
				case 1:
				case 2:
				case 3:
				case 4:
				case 5:
				case 6:
					gTemp = new LineGraph((AxisSystem)pAxis, pConfig);
					break;
				default:
					gTemp = new Graph((AxisSystem)pAxis, pConfig);
					break;
			}
			if (gTemp != null)
			{
				this.m_gGraph.Add(gTemp);
			}
			return (GraphInterface)gTemp;
		}

		/// <summary>
		/// Disposes and removes the graph at n; any exception, such as an index out of range, gives
		/// false.
		/// </summary>
		public bool RemoveGraph(int n)
		{
			try
			{
				((Graph)this.m_gGraph[n]).Dispose();
				this.m_gGraph.RemoveAt(n);
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returning right after Remove keeps the foreach from continuing over the changed list.
		/// </summary>
		public bool RemoveGraph(string stName)
		{
			try
			{
				foreach (Graph g in m_gGraph)
				{
					if (g.GetProperties().stTypeName == stName)
					{
						g.Dispose();
						this.m_gGraph.Remove(g);
						return true;
					}
				}
				return false;
			}
			catch { return false; }
		}


		/// <summary>
		/// Graphs keep their own reference to the axis system they were created with.
		/// </summary>
		public bool RemoveAxis(int nIndex)
		{
			bool bResult = false;
			if (nIndex < m_aAxisSystem.Count)
			{
				m_aAxisSystem.RemoveAt(nIndex);
				bResult = true;
			}
			return bResult;
		}
		/// <summary>
		/// Disposing each graph first unsubscribes line graphs from their axis events.
		/// </summary>
		public void ClearGraphList()
		{
			foreach (Graph g in m_gGraph)
			{
				g.Dispose();
			}
			m_gGraph.Clear();
		}

		/// <summary>
		/// The new axis system has no converters or frontiers until EditProperties is called on it,
		/// as the hashtable constructor does.
		/// </summary>
		public AxisSystemInterface AddAxis()
		{
			AxisSystem tmp = new AxisSystem();
			m_aAxisSystem.Add(tmp);
			return tmp;
		}
		public AxisSystemInterface AddAxis(AxisSystemConfigClass pConfig)
		{
			AxisSystem tmp = new AxisSystem(pConfig);
			m_aAxisSystem.Add(tmp);
			return tmp;
		}

		/// <summary>
		/// Cursors are painted last, on top of the graphs.
		/// </summary>
		List<PlotLibCursor> m_plclCurserList = new List<PlotLibCursor>();
		public List<PlotLibCursor> CursorList
		{
			get { return this.m_plclCurserList; }
			set { this.m_plclCurserList = value; }
		}
		/// <summary>
		/// Selects only the given instance by reference. Passing null or a cursor not in the list
		/// deselects all.
		/// </summary>
		public void SelectCursor(PlotLibCursor plcParam)
		{
			foreach (PlotLibCursor plc in m_plclCurserList)
			{
				if (Object.ReferenceEquals(plc, plcParam))
				{
					plc.Selected = true;
				}
				else
				{
					plc.Selected = false;
				}
			}
		}
		/// <summary>
		/// First selected cursor in list order, or null.
		/// </summary>
		public PlotLibCursor SelectedCursor
		{
			get
			{
				foreach (PlotLibCursor plc in m_plclCurserList)
				{
					if (plc.Selected)
					{
						return plc;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Reference lines drawn by each LineGraph.Paint; null means none.
		/// </summary>
		ArrayList _additionalLines;
		public ArrayList AdditionalLines
		{
			get { return _additionalLines; }
			set { _additionalLines = value; }
		}

		/// <summary>
		/// Returning true for every character and key routes all keyboard input, arrows and Tab
		/// included, to this control's key events instead of dialog navigation.
		/// </summary>
		protected override bool IsInputChar(char c)
		{
			return true;
		}
		protected override bool IsInputKey(Keys key)
		{
			return true;
		}

		/// <summary>
		/// Moves the control and sets a new painting-area origin; sizes and frontiers are
		/// unchanged.
		/// </summary>
		public void MoveView(Point pOrigin, int nTotalLeft, int nTotalTop)
		{
			this.Left = nTotalLeft;
			this.Top = nTotalTop;
			this.m_pOrigin = pOrigin;
			this.Invalidate();
		}
		/// <summary>
		/// Sets control and painting-area sizes and, unless bInitial, scales label fonts by the
		/// size ratio. It then raises ViewPortChanged on every axis system so line graphs re-map
		/// their pixels.
		/// </summary>
		public void ResizeView(Point pViewSize, int nTotalWidth, int nTotalHeight, bool bInitial)
		{
			this.Width = nTotalWidth;
			this.Height = nTotalHeight;

			// The ratio is taken before m_pSize is replaced. For example, 200 to 400 pixels wide
			// gives factor.X 2 and X label fonts about 1.41 times larger.
			PointF factor = new PointF((float)pViewSize.X / (float)m_pSize.X, (float)pViewSize.Y / (float)m_pSize.Y);
			this.m_pSize = pViewSize;

			if (!bInitial)
			{
				for (int i = 0; this.m_aAxisSystem != null && i < this.m_aAxisSystem.Count; i++)
				{
					((AxisSystem)this.m_aAxisSystem.ToArray()[i]).Resize(factor);
				}
				for (int i = 0; this.m_gGraph != null && i < this.m_gGraph.Count; i++)
				{
					((Graph)this.m_gGraph[i]).Resize(factor);
				}
			}
			foreach (AxisSystem aksTemp in m_aAxisSystem)
			{
				aksTemp.OnViewPortChanged(this);
			}
			this.Invalidate();
		}

		/// <summary>
		/// Routes to LineGraph.FillData when exactly one X array is given to a line graph,
		/// otherwise to Graph.FillData. Returns true for any valid index, whatever the graph's own
		/// result.
		/// </summary>
		public bool FillData(int nGraph, object[][] pX, object[][] pY)
		{
			if (nGraph >= this.m_gGraph.Count)
			{
				return false;
			}
			if (pX.Length == 1 && this.m_gGraph[nGraph] is LineGraph)
			{
				((LineGraph)this.m_gGraph[nGraph]).FillData(pX[0], pY, this);
			}
			else
			{
				((Graph)this.m_gGraph[nGraph]).FillData(pX, pY);
			}
			return true;
		}

		/// <summary>
		/// Re-applies each axis system's stored config and marks every graph for repaint.
		/// </summary>
		public void RestoreConfig()
		{
			for (int i = 0; this.m_aAxisSystem != null && i < this.m_aAxisSystem.Count; i++)
			{
				((AxisSystem)this.m_aAxisSystem[i]).RestoreConfig();
			}
			for (int i = 0; this.m_gGraph != null && i < this.m_gGraph.Count; i++)
			{
				((Graph)this.m_gGraph[i]).RestoreConfig();
			}
		}

		/// <summary>
		/// Reused by the PaintingArea getter, which refreshes it from origin and size on each call.
		/// </summary>
		System.Drawing.Rectangle m_rectPaintingArea = new Rectangle();

		public Point PaintingAreaOrigin
		{
			get { return m_pOrigin; }
			set
			{
				this.m_pOrigin.X = value.X;
				this.m_pOrigin.Y = value.Y;
			}
		}
		public Point PaintingAreaSize
		{
			get { return m_pSize; }
			set
			{
				this.m_pSize.X = value.X;
				this.m_pSize.Y = value.Y;
			}
		}

		public Rectangle PaintingArea
		{
			get
			{
				m_rectPaintingArea.X = m_pOrigin.X;
				m_rectPaintingArea.Y = m_pOrigin.Y;
				m_rectPaintingArea.Width = m_pSize.X;
				m_rectPaintingArea.Height = m_pSize.Y;
				return this.m_rectPaintingArea;
			}
		}

		/// <summary>
		/// Runs the same paint sequence as OnPaint on the graphics carried by e.
		/// </summary>
		public void Print(PaintEventArgs e)
		{
			this.OnPaint(e);
		}

		/// <summary>
		/// EndUpdate does not invalidate, so a repaint has to be requested after it.
		/// </summary>
		public void BeginUpdate()
		{
			this.m_bDontPaint = true;
		}
		public void EndUpdate()
		{
			this.m_bDontPaint = false;
		}

		/// <summary>
		/// The first axis system paints before the X binding, so the binding copies the range it
		/// has just adapted. The other axes then paint with that range, graphs map with the settled
		/// frontiers, and cursors go on top. Any exception ends the paint silently, and
		/// base.OnPaint is then skipped.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e
			)
		{
			try
			{
				// Resumes any pending layout suspension without forcing a layout pass.
				this.ResumeLayout(false);

				if (this.m_bDontPaint)
				{
					return;
				}

				if (Selected != true)
				{
					e.Graphics.FillRectangle(m_brushBack, this.ClientRectangle);
				}
				else
				{
					e.Graphics.FillRectangle(m_brushOnSelection, this.ClientRectangle);
				}
				e.Graphics.DrawRectangle(m_pSelectionPen, m_rSelection);

				// At first, always paint the first axis and let it report its properties
				if (this.m_aAxisSystem != null && this.m_aAxisSystem.Count > 0)
				{
					((AxisSystem)this.m_aAxisSystem[0]).Paint(e, this);
				}

				#region Bind X-Axis together
				/* Falls sich die X-Min und die X-Max Werte der Achsen unterscheiden,
				* muss man sie erzwingen, dass sie gleich aussehen */
				if (this.m_aAxisSystem.Count > 1 && this.BindAllXAxis)
				{
					AxisSystem firstAks = (AxisSystem)m_aAxisSystem[0];
					object[] firstInterval = firstAks.GetViewPort(true);
					for (int i = 1; i < this.m_aAxisSystem.Count; i++)
					{
						AxisSystem tmp = (AxisSystem)this.m_aAxisSystem[i];
						object[] tmpInterval = tmp.GetViewPort(true);
						if (tmp.m_tcXXConverter.ConvertToNumber(tmpInterval[0]) != firstAks.m_tcXXConverter.ConvertToNumber(firstInterval[0]) ||
							tmp.m_tcXXConverter.ConvertToNumber(tmpInterval[1]) != firstAks.m_tcXXConverter.ConvertToNumber(firstInterval[1]))
						{
							// SetViewPort refuses changes in open mode, so a bound axis is
							// switched to Y-auto: X follows the first axis while Y still fits its
							// data. The change lasts until RestoreConfig re-applies the config.
							if ((tmp.ForceFrontiers & PLFF_OPEN) == PLFF_OPEN)
							{
								tmp.ForceFrontiers &= ~PLFF_OPEN;
								tmp.ForceFrontiers |= PLFF_YAUTO;
							}
							// A null Y keeps this axis's Y frontiers. SetViewPort then returns
							// false after copying X, so the handler is raised explicitly, and the
							// old frontiers are discarded through the out argument.
							tmp.SetViewPort(firstInterval, null, out tmpInterval, out tmpInterval);
							tmp.OnViewPortChanged(this);
						}
					}
				}
				#endregion

				// Now paint all the others and let them report their properties
				for (int i = 1; this.m_aAxisSystem != null && i < this.m_aAxisSystem.Count; i++)
				{
					((AxisSystem)this.m_aAxisSystem[i]).Paint(e, this);
				}

				// Graphs paint after all axes, so their pixel points reflect the frontiers settled
				// in this pass.
				for (int i = 0; this.m_gGraph != null && i < this.m_gGraph.Count; i++)
				{
					((Graph)this.m_gGraph[i]).Paint(e, this);
				}

				foreach (PlotLibCursor plc in m_plclCurserList)
				{
					plc.Paint(e);
				}
			}
			catch (Exception)
			{
				return;
			}
			base.OnPaint(e);
		}

		

		#region Get-Functions
		public int GetGraphCount()
		{
			if (m_gGraph != null)
			{
				return m_gGraph.Count;
			}
			return 0;
		}
		/// <summary>
		/// Copies the list into a new Graph array; every element must be a Graph.
		/// </summary>
		public GraphInterface[] GetGraph()
		{
			if (m_gGraph != null)
			{
				return (GraphInterface[])m_gGraph.ToArray(typeof(Graph));
			}
			return null;
		}
		/// <summary>
		/// First graph whose stTypeName matches, or null.
		/// </summary>
		public GraphInterface GetGraph(string stName)
		{
			foreach (Graph g in m_gGraph)
			{
				if (g.GetProperties().stTypeName == stName)
				{
					return g;
				}
			}
			return null;
		}
		public GraphInterface GetGraph(int nIndex)
		{
			if (m_gGraph.Count > nIndex)
			{
				return (GraphInterface)m_gGraph[nIndex];
			}
			return null;
		}
		/// <summary>
		/// Returns null, not an empty array, when no axis system exists.
		/// </summary>
		public AxisSystemInterface[] GetAxis()
		{
			if (m_aAxisSystem.Count > 0)
			{
				return (AxisSystemInterface[])m_aAxisSystem.ToArray(typeof(AxisSystem));
			}
			return null;
		}
		public AxisSystemInterface GetAxis(int nIndex)
		{
			if (nIndex >= 0 && m_aAxisSystem.Count > nIndex)
			{
				return (AxisSystemInterface)m_aAxisSystem[nIndex];
			}
			return null;
		}
		#endregion Get-Functions
	}
}
