/*
 * Models a pie or elliptical-arc element as four points in m_PointArray: index 0 is the center, 1
 * is the bounding box's lower-right corner, 2 and 3 lie on the ellipse at the begin and end
 * angles. The bounding box is always rebuilt from points 0 and 1 as a box centered on point 0, so
 * moving point 1 resizes the ellipse symmetrically. Position and angle members are the stored
 * model. Mouse handlers edit the points, then write the rectangle and angles back to those members
 * and to the property-view items. When _nModifyPoint equals m_nPoints, the center handle is
 * active; -1 means no handle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Objects;
using PELTELOR.ElreVia.PropertyView;
using PELTELOR.ElreVia;

namespace PELTELOR.ElreVia.VisualElem
{
	public partial class GenericVisualElem
	{
		internal partial class VisualPie : VisualElem
		{
			public override void Invalidate( InvalidationFlags ifFlags )
			{
				// Only member changes rebuild the geometry. Points 0 and 1 must be set before
				// GetPointOnCircle, because that method takes its radii from them. With X=10,
				// Y=20, width 150 and height 100, the center becomes (85,70) and the corner
				// (160,120).
				if (ifFlags == InvalidationFlags.IF_ELEMMEMBER)
				{
					TypeSafeInteger tsiX = new TypeSafeInteger(_vemX);
					TypeSafeInteger tsiY = new TypeSafeInteger(_vemY);
					TypeSafeInteger tsiW = new TypeSafeInteger(_vemHeight);
					TypeSafeInteger tsiH = new TypeSafeInteger(_vemWidth);
					TypeSafeInteger tsiS = new TypeSafeInteger(_vemBeginAngle);   
					TypeSafeInteger tsiF = new TypeSafeInteger(_vemEndAngle);   

					_pCenter.X = tsiX.AsInt + tsiH.AsInt/2;
					_pCenter.Y = tsiY.AsInt + tsiW.AsInt/2;

					m_PointArray[0] = _pCenter;
					m_PointArray[1].X = tsiX.AsInt + tsiH.AsInt;
					m_PointArray[1].Y = tsiY.AsInt + tsiW.AsInt;
					m_PointArray[2] = GetPointOnCircle( (short) tsiS.AsInt, _pCenter );
					m_PointArray[3] = GetPointOnCircle( (short) tsiF.AsInt, _pCenter );

					UpdateCenterNodes();
				}
			}

			/// <summary>
			/// Moves the element without rescaling it. X and Y are shifted in the members and
			/// mirrored to the property view when those items exist. Every point and the center
			/// move by the same offset, so the angle points stay on the ellipse.
			/// </summary>
			public override void Offset( int xOffset, int yOffset )
			{
				TypeSafeInteger tsiX = new TypeSafeInteger( _vemX );
				TypeSafeInteger tsiY = new TypeSafeInteger( _vemY );
				_vemX.Value = tsiX + xOffset;
				_vemY.Value = tsiY + yOffset;
				if (PiX != null)
					PiX.DataObject = _vemX.Value;
				if (PiY != null)
					PiY.DataObject = _vemY.Value;
				for(int i=0; i<m_nPoints; i++)
				{
					m_PointArray[i].X += xOffset;
					m_PointArray[i].Y += yOffset;
				}
				_pCenter.X += xOffset;
				_pCenter.Y += yOffset;
				UpdateCenterNodes();
			}

			#region ModifyPoint

			public override void GetModifyPoint( out int nModifyPoint, out Point pElemPoint )
			{
				// An index equal to m_nPoints stands for the center handle, which has no slot in
				// m_PointArray, so _pCenter is returned in its place.
				nModifyPoint = _nModifyPoint;			
				if(nModifyPoint == m_nPoints)
				{
					pElemPoint = _pCenter;
					return;
				}
				pElemPoint = new Point(m_PointArray[_nModifyPoint].X, m_PointArray[_nModifyPoint].Y);
	}


			public override void ModifyPoint( int nModifyPoint, int xOffset, int yOffset, Point pElemPoint, ModifyPointAction modifyPointAction )
			{
				// rectOld is captured before any change, so OnRectangleChanged receives both the
				// old and the new bounds.
				Rectangle rectOld = GetRect();
	
				Rectangle r = GetRect();
				Point originalPoint = Point.Empty;
				GetOriginalRectModifyPoint( r, ref originalPoint, nModifyPoint );

				originalPoint.X += xOffset;
				originalPoint.Y += yOffset;
	
				// When SetRectModifyPoint reports false, the shifted point becomes the new center.
				// Otherwise the center is recomputed from the adjusted rectangle.
				if (!SetRectModifyPoint( ref r, ref originalPoint, nModifyPoint ))
				{
					_pCenter = originalPoint;
					UpdateCenterNodes();
				}
				else
				{
					CalculateRectCenter( ref _pCenter, r );
				}
					
				OnRectangleChanged( rectOld, r );


			}
			#endregion

			#region Drawing calculations
			/// <summary>
			/// Builds a box centered on point 0 whose half-extents are the distances from point 0
			/// to point 1. For example, center (100,100) and corner (175,150) give X=25, Y=50,
			/// width 150, height 100. Without points it returns an empty rectangle.
			/// </summary>
			private Rectangle CalculatePieSurroundRect ()
			{
				Rectangle r = new Rectangle();
				if(m_PointArray == null)
					return r;
				r.X = m_PointArray[ 0 ].X - Math.Abs( m_PointArray[ 0 ].X - m_PointArray[ 1 ].X );
				r.Y = m_PointArray[ 0 ].Y - Math.Abs( m_PointArray[ 0 ].Y - m_PointArray[ 1 ].Y );
				r.Height = 2 * Math.Abs( m_PointArray[ 0 ].Y - m_PointArray[ 1 ].Y );
				r.Width = 2 * Math.Abs( m_PointArray[ 0 ].X - m_PointArray[ 1 ].X );

				return r;
			}
			#endregion
			/// <summary>
			/// The angles are not position members. Only X, Y, width and height are returned, in
			/// that order.
			/// </summary>
			public override IVisualElemMember[] GetPositionMembers()
			{
				IVisualElemMember[] vems = new VisualElemMember[4];
				vems[0] = _vemX;
				vems[1] = _vemY;
				vems[2] = _vemWidth;
				vems[3] = _vemHeight;
				return vems;
			}

			/// <summary>
			/// The result is recomputed from the points each time and cached in m_rRect, which
			/// other methods read after calling this or CalculatePieSurroundRect.
			/// </summary>
			public override System.Drawing.Rectangle GetRect()
			{
				m_rRect = CalculatePieSurroundRect();
				return m_rRect;
			}

			/// <summary>
			/// Writes only the four position members and their property items; m_PointArray is left
			/// as is. The property items are updated only when all four exist.
			/// </summary>
			public override void SetRect( int x, int y, int width, int height )
			{
				TypeSafeInteger tsiX = new TypeSafeInteger( _vemX );
				TypeSafeInteger tsiY = new TypeSafeInteger( _vemY );
				TypeSafeInteger tsiW = new TypeSafeInteger( _vemWidth );
				TypeSafeInteger tsiH = new TypeSafeInteger( _vemHeight );
				tsiX.Assign( x );
				tsiY.Assign( y );
				tsiW.Assign( width );
				tsiH.Assign( height );

							if(PiX != null && PiY != null && PiWidth != null && PiHeight != null)
				{
					PiX.DataObject = _vemX.Value;
					PiY.DataObject = _vemY.Value;
					PiWidth.DataObject = _vemWidth.Value;
					PiHeight.DataObject = _vemHeight.Value;
				}
				OnElementDescriptionChanged();
			}

			/// <summary>
			/// Writes the members directly, then rebuilds all four points from them, as Invalidate
			/// does for member changes. With x=10 and width 150, the center X is 85 and the corner
			/// X is 160.
			/// </summary>
			public void SetRectAfterDuplication( int x, int y, int width, int height )
			{
				_vemX.Value = x;
				_vemY.Value = y;
				_vemWidth.Value = width;
				_vemHeight.Value = height;
				TypeSafeInteger tsiX = new TypeSafeInteger(_vemX);
				TypeSafeInteger tsiY = new TypeSafeInteger(_vemY);
				TypeSafeInteger tsiH = new TypeSafeInteger(_vemHeight);
				TypeSafeInteger tsiW = new TypeSafeInteger(_vemWidth);
				TypeSafeInteger tsiS = new TypeSafeInteger(_vemBeginAngle);   
				TypeSafeInteger tsiF = new TypeSafeInteger(_vemEndAngle);   

				_pCenter.X = tsiX.AsInt + tsiW.AsInt/2;
				_pCenter.Y = tsiY.AsInt + tsiH.AsInt/2;

				m_PointArray[0] = _pCenter;
				m_PointArray[1].X = tsiX.AsInt + tsiW.AsInt;
				m_PointArray[1].Y = tsiY.AsInt + tsiH.AsInt;
				m_PointArray[2] = GetPointOnCircle( (short) tsiS.AsInt, _pCenter );
				m_PointArray[3] = GetPointOnCircle( (short) tsiF.AsInt, _pCenter );

				UpdateCenterNodes();
			   OnElementDescriptionChanged();
			}
			/// <summary>
			/// Pushes all six members, angles included, to the property view, but only when every
			/// item exists. The description-changed notification is raised either way.
			/// </summary>
			private void UpdateTreeValues()
			{
				if(PiX != null && PiY != null && PiWidth != null && PiHeight != null && PiBegin != null && PiEnd != null)
				{
					PiX.DataObject = _vemX.Value;
					PiY.DataObject = _vemY.Value;
					PiWidth.DataObject = _vemWidth.Value;
					PiHeight.DataObject = _vemHeight.Value;
					PiBegin.DataObject = _vemBeginAngle.Value;
					PiEnd.DataObject = _vemEndAngle.Value;
				}
				OnElementDescriptionChanged();
			}

			/// <summary>
			/// A negative factor mirrors that axis. The origin moves by size times factor and the
			/// size takes the factor's absolute value, so X=100, width 50 and xFactor -2 give X=0
			/// and width 100.
			/// </summary>
			public override void StretchElem( double xFactor, double yFactor, bool bForceMirrorX, bool bForceMirrorY )
			{
				TypeSafeInteger tsiWidth = new TypeSafeInteger( _vemWidth );
				TypeSafeInteger tsiHeight = new TypeSafeInteger( _vemHeight );
				bool bMirrorX = bForceMirrorX;
				bool bMirrorY = bForceMirrorY;
				if (xFactor < 0)
				{
					TypeSafeInteger tsiX = new TypeSafeInteger( _vemX );
					double factor = -1.0 * xFactor;
					tsiX.Assign( tsiX + tsiWidth * xFactor );
					_vemWidth.Value = tsiWidth * factor;

					bMirrorX = true;
				}
				else
				{
					_vemWidth.Value = tsiWidth * xFactor;
				}

				if (yFactor < 0)
				{
					TypeSafeInteger tsiY = new TypeSafeInteger( _vemY );
					double factor = -1.0 * yFactor;
					tsiY.Assign( tsiY + tsiHeight * yFactor );
					_vemHeight.Value = tsiHeight * factor;

					bMirrorY = true;
				}
				else
				{
					_vemHeight.Value = tsiHeight * yFactor;
				}
				MirrorModifyPoint(bMirrorX, bMirrorY);

				// A zero height or width is replaced by 1, so the element keeps a nonzero extent.
				if (tsiHeight.AsInt == 0)
					_vemHeight.Value = 1;
				if (tsiWidth.AsInt == 0)
					_vemWidth.Value = 1;

				if(PiX != null && PiY != null && PiWidth != null && PiHeight != null)
				{
					PiX.DataObject = _vemX.Value;
					PiY.DataObject = _vemY.Value;
					PiWidth.DataObject = _vemWidth.Value;
					PiHeight.DataObject = _vemHeight.Value;
				}
				// Points are scaled about the coordinate origin and truncated by the int cast:
				// (100,50) with factors 2 and 1 becomes (200,50). The center is then taken from
				// the scaled point 0.
				for ( int i = 0 ; i < m_nPoints ; i++ )
				{
					m_PointArray[ i ].X = ( int )( m_PointArray[ i ].X * xFactor );
					m_PointArray[ i ].Y = ( int )( m_PointArray[ i ].Y * yFactor );
				}

				m_rRect = CalculatePieSurroundRect();
				_pCenter.X = m_PointArray[ 0 ].X;
				_pCenter.Y = m_PointArray[ 0 ].Y;
				OnElementDescriptionChanged();
			}
			public override Cursor GetModifyCursor()
			{
				return GenericVisualElem.VisualElem.RotatedCrossCursor;
			}
			#region geting
			
			/// <summary>
			/// An index at or beyond m_nPoints yields (0,0) instead of reading past the used
			/// points.
			/// </summary>
			internal Point GetPoint( int iPos )
			{
				if ( m_nPoints > iPos )
					return new Point( m_PointArray[ iPos ].X, m_PointArray[ iPos ].Y );
				else
					return new Point();
			}

			#endregion

			#region helper methods

			/// <summary>
			/// nAngle is in degrees, counterclockwise from the positive X axis. Y is subtracted
			/// because screen Y grows downward. The radii come from the current points 0 and 1, not
			/// from pCenter. With a 150x100 box, center (100,100) and 90 degrees, the result is
			/// (100,50).
			/// </summary>
			internal Point GetPointOnCircle( short nAngle, Point pCenter )
			{
				m_rRect = CalculatePieSurroundRect();
				double r1 = m_rRect.Width / 2, r2 = m_rRect.Height / 2;
				double angle = nAngle * Math.PI / 180;
				Point p = new Point();
				p.X = Round( pCenter.X + r1 * Math.Cos( angle ) );
				p.Y = Round( pCenter.Y - r2 * Math.Sin( angle ) );
				return p;
			}

			private bool DeletePoint( int nPoint )
			{
				return true;
			}

			/// <summary>
			/// Rounds half away from zero: 2.5 gives 3, -2.5 gives -3, and 0 gives 0.
			/// </summary>
			internal int Round( double val )
			{
				if ( val > 0 )
					return ( int )( val + 0.5 );
				return ( int )( val - 0.5 );
			}
			#endregion

			#region MouseStuff
			public override bool HandleMouseInElement( System.Windows.Forms.Control cControl, MessageType iMessage,
				int x, int y )
			{
				bool bReturn = false;
				Rectangle rSurround = GetRect(true, true, true) ;
				Rectangle r = this.GetRect();

				// Converts the client coordinates to element coordinates, using the offset between
				// the surround rectangle and the pie's own box. IsClicked and
				// IsElementClickedToModify apply the same shift.
				x -= (rSurround.X - r.X);
				y -= (rSurround.Y - r.Y);

				// Returning true here ends handling when there are no points or no handle was
				// picked by IsElementClickedToModify.
				if( m_nPoints == 0 || _nModifyPoint < 0 || m_PointArray == null)
					return true;
				// Adding the grab offset stored on hit keeps the handle from jumping to the
				// cursor. Negative coordinates are clamped to 0 before grid snapping.
				int nX =  Math.Max(x + _nXModify ,0);
				int nY =  Math.Max(y + _nYModify, 0);

				GetNextGridPoint(ref nX, ref nY);
				Point pNext = new Point(nX, nY);


				TypeSafeInteger tsiStart = new TypeSafeInteger( _vemBeginAngle );   
				TypeSafeInteger tsiEnd = new TypeSafeInteger( _vemEndAngle );
				switch ( iMessage )
				{
						#region MT_MODIFY
					// Press: records the snapped point for the drag comparison, then moves the
					// center or the picked point directly.
					case	 MessageType.MT_MODIFY:
						GenericVisualElem.VisualElem.s_pLast = pNext;
						s_bDelete = false;
						#region very check
						{
							if ( _nModifyPoint >= m_nPoints )
							{
								_pCenter = pNext;
								UpdateCenterNodes();
							}
							else if ( _nModifyPoint >= 0 )
								m_PointArray[ _nModifyPoint ] = pNext;
							cControl.Invalidate();
							OnElementDescriptionChanged();
							_dsDragState = DragState.DS_DEFAULT;
						}
						#endregion
						bReturn = false;
						break;
						#endregion
						#region MT_DRAG
					case	 MessageType.MT_DRAG:
						bReturn = false;
						// Drag work runs only when the snapped point has changed since the last
						// event. Repeated events on the same grid point are ignored.
						if (GenericVisualElem.VisualElem.s_pLast.X != pNext.X || GenericVisualElem.VisualElem.s_pLast.Y != pNext.Y)
						{
							if ( _dsDragState == DragState.DS_DEFAULT || _dsDragState == DragState.DS_MOVING )
							{
								{
									GenericVisualElem.VisualElem.s_pLast = pNext;

									// A center handle is turned into point 0 on the first drag.
									// That drag only switches the index, and later drags move
									// point 0, which carries the whole pie.
									if ( _nModifyPoint >= m_nPoints )
										_nModifyPoint = 0;
									else if ( _nModifyPoint >= 0 && !s_bDelete )
									{
										// Moving point 0 or 1 reshapes the box. The new bounds go
										// to the members, and both angle points are re-placed on
										// the new ellipse at the stored angles.
										if ( _nModifyPoint != 2 && _nModifyPoint != 3 )
										{
											m_PointArray[ _nModifyPoint ] = pNext;
											Point p = new Point();
											m_rRect = CalculatePieSurroundRect();
											_vemX.Value = m_rRect.X;
											_vemY.Value = m_rRect.Y;
											_vemWidth.Value = m_rRect.Width ;
											_vemHeight.Value = m_rRect.Height;
											p.X = m_PointArray[ 0 ].X;
											p.Y = m_PointArray[ 0 ].Y;
											UpdateCenterNodes();
											m_PointArray[ 2 ] = GetPointOnCircle( ( short )tsiStart.AsInt, p );
											m_PointArray[ 3 ] = GetPointOnCircle( ( short )tsiEnd.AsInt, p );
										}
										else
										{
											Point pCenter = new Point();
											m_rRect = CalculatePieSurroundRect();
											pCenter.X = m_PointArray[ 0 ].X;
											pCenter.Y = m_PointArray[ 0 ].Y;
											int dy = m_rRect.Bottom - m_rRect.Top;
											if(dy == 0) dy = 1;
											int dx = m_rRect.Right - m_rRect.Left;

											// Dividing the vertical offset by height and
											// multiplying by width maps the ellipse onto a circle.
											// atan of horizontal over vertical offset, plus 90
											// above the center or 270 below, gives the angle in
											// GetPointOnCircle's convention. On a circle centered
											// at (100,100), a pointer at (100,50) gives 90 and one
											// at (100,150) gives 270. The 0.00001 guards avoid
											// division by zero. A pointer level with the center,
											// such as (150,100), gives atan of about -90,
											// truncated to -89, plus 90, which is 1.
											double tmp = ((double)(pCenter.Y - pNext.Y) * dx)/ dy;
											if(tmp == 0) tmp = 0.00001;
											double a = (pCenter.X - pNext.X)/tmp;
											if(a == 0) a = 0.00001;
											short newAngle = ( short )( 360 * Math.Atan( a ) / ( 2 * Math.PI ) );
											if ( pCenter.Y - pNext.Y < 0 )
												newAngle = ( short )( newAngle + 270 );
											else
												newAngle = ( short )( newAngle + 90 );
											// Handle 2 sets the begin angle and handle 3 the end
											// angle. The handle is then snapped back onto the
											// ellipse at the new angle.
											if ( _nModifyPoint == 2 )
												_vemBeginAngle.Value = newAngle;
											else
												_vemEndAngle.Value = newAngle;
											m_PointArray[ _nModifyPoint ] = GetPointOnCircle( newAngle, pCenter );
										}
										_pCenter.X = m_PointArray[ 0 ].X;
										_pCenter.Y = m_PointArray[ 0 ].Y;
										UpdateCenterNodes();
										UpdateTreeValues();
									}
									cControl.Invalidate();
									OnElementDescriptionChanged();
								} 
							}
						}
						break;
						#endregion

						#region MT_UP
					// Release commits the final position with the same rules as a drag, then
					// clears _nModifyPoint to -1 and sets DS_UP. It returns true, which it does in
					// no other case.
					case	 MessageType.MT_UP:
						if ( _dsDragState == DragState.DS_DEFAULT || _dsDragState == DragState.DS_MOVING )
						{
							if ( _nModifyPoint != 2 && _nModifyPoint != 3 )
							{
								if ( _nModifyPoint >= m_nPoints )
									_nModifyPoint = 0;
								m_PointArray[ _nModifyPoint ] = pNext;
								Point p = new Point();
								m_rRect = CalculatePieSurroundRect();
								_vemX.Value = m_rRect.X;
								_vemY.Value = m_rRect.Y;
								_vemWidth.Value = m_rRect.Width ;
								_vemHeight.Value = m_rRect.Height;
								p.X = m_PointArray[ 0 ].X;
								p.Y = m_PointArray[ 0 ].Y;
								m_PointArray[ 2 ] = GetPointOnCircle( ( short ) tsiStart.AsInt, p );
								m_PointArray[ 3 ] = GetPointOnCircle( ( short ) tsiEnd.AsInt, p );
							}
							else
							{
								Point pCenter = new Point();
								m_rRect = CalculatePieSurroundRect();
								pCenter.X = m_PointArray[ 0 ].X;
								pCenter.Y = m_PointArray[ 0 ].Y;
								short newAngle = ( short )( 360 * Math.Atan( ( pCenter.X - pNext.X ) / ( ( double )( pCenter.Y - pNext.Y ) * ( double )( m_rRect.Right - m_rRect.Left ) / ( m_rRect.Bottom - m_rRect.Top ) ) ) / ( 2 * Math.PI ) );

								if ( pCenter.Y - pNext.Y < 0 )
									newAngle = ( short )( newAngle + 270 );
								else
									newAngle = ( short )( newAngle + 90 );
								if ( _nModifyPoint == 2 )
									_vemBeginAngle.Value = newAngle;
								else
									_vemEndAngle.Value = newAngle;

								m_PointArray[ _nModifyPoint ] = GetPointOnCircle( newAngle, pCenter );
							}
							_nModifyPoint = -1;
							_pCenter.X = m_PointArray[ 0 ].X;
							_pCenter.Y = m_PointArray[ 0 ].Y;
							UpdateTreeValues();
							UpdateCenterNodes();
							cControl.Invalidate();
							OnElementDescriptionChanged();
							_dsDragState = DragState.DS_UP;
							bReturn = true;
							s_bDelete = false;
						}
						break;
						#endregion

				}
				// Control.Update repaints the invalidated area at once, so the drag is drawn as it
				// happens.
				cControl.Update();
				return bReturn;
			}

			public override bool HandleMouseOnCreate( System.Windows.Forms.Control control, MessageType mtType, int x, int y )
			{
				bool bReturn = false;
				int nX = x;
				int nY = y;
				GetNextGridPoint(ref nX, ref nY);
				x = nX;
				y = nY;
				switch ( mtType )
				{
					case MessageType.MT_MODIFY:
						// The first press creates a 150x150 pie centered on the snapped click,
						// running from 0 to 359 degrees. A click at (200,200) gives the box
						// (125,125,150,150) with corner (275,275). These angles are placed as
						// points only; the angle members are not written here.
						if ( m_nPoints <= 0 )
						{
							m_rRect = new Rectangle( x - 75, y - 75, 150, 150 );
							this.SetRect( x - 75, y -75, 150, 150 );
							_pCenter = new Point( x, y );
							GenericVisualElem.VisualElem.s_pLast.X = x;
							GenericVisualElem.VisualElem.s_pLast.Y = y;
							m_PointArray[ 0 ] = _pCenter;
							m_PointArray[ 1 ] = new Point( m_rRect.Right, m_rRect.Bottom );
							m_PointArray[ 2 ] = new Point();
							m_PointArray[ 2 ] = GetPointOnCircle( 0, m_PointArray[ 0 ] );
							m_PointArray[ 3 ] = new Point();
							m_PointArray[ 3 ] = GetPointOnCircle( 359, m_PointArray[ 0 ] );
							m_nPoints = 4;
							bReturn = false;
						}
						break;
					// While creating, the pointer becomes corner point 1 with the center fixed, so
					// the size is twice the distance from the center. Center (200,200) and pointer
					// (260,230) give the box (140,170,120,60).
					case MessageType.MT_DRAG:
						bReturn = false;
						if (GenericVisualElem.VisualElem.s_pLast.X != x || GenericVisualElem.VisualElem.s_pLast.Y != y)
						{
							GenericVisualElem.VisualElem.s_pLast.X = x;
							GenericVisualElem.VisualElem.s_pLast.Y = y;
							m_PointArray[ 1 ].X = x;
							m_PointArray[ 1 ].Y = y;
							m_PointArray[ 2 ] = GetPointOnCircle( 0, m_PointArray[ 0 ] );
							m_PointArray[ 3 ] = GetPointOnCircle( 359, m_PointArray[ 0 ] );
							m_rRect = CalculatePieSurroundRect();
							this.SetRect( m_rRect.X, m_rRect.Y, m_rRect.Width, m_rRect.Height );
							OnElementDescriptionChanged();
							control.Invalidate();
							bReturn = false;
						}
						break;
					case MessageType.MT_UP:
						UpdateCenterNodes();
						OnElementDescriptionChanged();
						control.Invalidate();
						bReturn = true;
						break;
					case MessageType.MT_CANCEL:
						DeletePoint( m_nPoints - 1 );
						control.Invalidate();
						bReturn = true;
						break;
					// Escape ends creation with no change to the element.
					case MessageType.MT_ESCAPE:
						bReturn = true;
						break;
				}
				control.Update();
				return bReturn;
			}

			public override bool IsClicked( int x, int y )
			{
				Rectangle CLIENTRECTr = GetRect(true, true, true) ;
				Rectangle r = this.GetRect();

				x -= (CLIENTRECTr.X - r.X);
				y -= (CLIENTRECTr.Y - r.Y);

				bool returnValue = false;
				m_rRect = CalculatePieSurroundRect();
				// Scales the vertical offset by width over height, so the ellipse becomes a circle
				// of radius width/2, then compares squared distances in long arithmetic. For the
				// box (0,0,200,100), the click (100,90) scales to 80 vertically, and 6400 <= 10000
				// is a hit. A zero-height box falls back to a rectangle test.
				if ( m_rRect.Bottom - m_rRect.Top != 0 )
				{
					long xTmp = x - ( m_rRect.Right + m_rRect.Left ) / 2;
					long yTmp = y - ( m_rRect.Top + m_rRect.Bottom ) / 2;
					long r1 = ( m_rRect.Right - m_rRect.Left ) / 2;
					yTmp = yTmp * ( m_rRect.Right - m_rRect.Left ) / ( m_rRect.Bottom - m_rRect.Top );
					return ( xTmp * xTmp + yTmp * yTmp <= r1 * r1 );
				}
				else
				{
					Point Point=new Point();
					Point.X=x;
					Point.Y=y;
					returnValue=GetRect().Contains(Point);
				}
				return returnValue;
			}
			public override bool IsClickedToEdit(int x, int y, ref Rectangle rect)
			{
				if (!GetEditRect(ref rect))
					return false;
				Point p = new Point(x,y);
				return rect.Contains(p);
			}
			public override bool IsElementClickedToModify(int x, int y)
			{
				// Clears the active handle first, so a miss leaves -1 and HandleMouseInElement
				// ignores later events.
				_nModifyPoint = -1;
				Rectangle CLIENTRECTr = GetRect(true, true, true) ;
				Rectangle r = this.GetRect();

				x -= (CLIENTRECTr.X - r.X);
				y -= (CLIENTRECTr.Y - r.Y);

				// Handles take priority over the center. A hit stores the handle index and the
				// grab offset between the handle and the pointer.
				if (IsOnSelectionHandle(x,y,out _nXModify, out _nYModify, out _nModifyPoint))
				{
					return true;
				}

				long dx = x - _pCenter.X;
				long dy = y - _pCenter.Y;

				// Check for close to center.
				if( dx*dx + dy*dy <= GetSelWidth()*GetSelWidth())
				{
					_nXModify = _pCenter.X - x;
					_nYModify = _pCenter.Y - y;
					// m_nPoints is the marker for the center handle, which GetModifyPoint and the
					// mouse handlers check.
					_nModifyPoint = m_nPoints;
					return true;
				}
				_nXModify = 0;
				_nYModify = 0;
				return false;
			}


			#endregion

			#region Selection

			public override void PaintSelection( Graphics g )
			{
				if (!_bSelected)
					return;

				AssureSelectionPensAndBrushesSet();

				Rectangle CLIENTRECTr = this.GetRect(true, true, true) ;
				Rectangle r = this.GetRect();

				int deltax = CLIENTRECTr.X - r.X;
				int deltay = CLIENTRECTr.Y - r.Y;

				int selNeg = GetSelNeg();
				int selWH = GetSelWidth();
				// Starts at 1, so only the corner and the two angle handles are drawn here,
				// shifted into client coordinates. The first selected element uses its own pen and
				// brush.
				for ( int i = 1 ; i < m_nPoints ; i++ )
				{
					g.DrawRectangle( _bFirstSelected ? _penFirstSelection : _penSelection, m_PointArray[ i ].X - selNeg + deltax, m_PointArray[ i ].Y - selNeg + deltay, selWH, selWH );
					g.FillRectangle( _bFirstSelected ? _brushFirstSelectionTransparent : _brushSelectionTransparent, m_PointArray[ i ].X - selNeg + deltax, m_PointArray[ i ].Y - selNeg + deltay, selWH, selWH );
				}
				base.PaintSelection(g);
			}
			#endregion

			public override bool RectangleEditMode
			{
				get	{ return false; }
			}
		
			private bool IsOnSelectionHandle( int x, int y )
			{
				int unused1, unused2, unused3;
				return IsOnSelectionHandle( x, y, out unused1, out unused2, out unused3 );
			}

			/// <summary>
			/// Works only while the element is selected. Points are tested in index order and the
			/// first hit wins. Each handle box reaches GetSelNeg before the point and GetSelPos
			/// after it, and point 0 is hit-tested even though PaintSelection does not draw it.
			/// </summary>
			private bool IsOnSelectionHandle( int x, int y, out int nModifyX, out int nModifyY, out int nModifyPoint )
			{
				Point p = new Point( x, y );
				Rectangle r = Rectangle.Empty;
				nModifyX = nModifyY = 0;
				nModifyPoint = -1;

				if (!_bSelected)
					return false;

				for ( int i = 0 ; i < m_nPoints ; i++ )
				{
					r.X = m_PointArray[ i ].X - GetSelNeg();
					r.Y = m_PointArray[ i ].Y - GetSelNeg();
					r.Width = GetSelPos() + GetSelNeg();
					r.Height = GetSelPos() + GetSelNeg();

					if ( r.Contains( p ) )
					{
						nModifyX = m_PointArray[ i ].X - x;
						nModifyY = m_PointArray[ i ].Y - y;
						nModifyPoint = i;
						return true;
					}
				}
				return false;
			}
		

			/// <summary>
			/// These properties return the property-view item for a member. Callers check each one
			/// for null before writing to it.
			/// </summary>
			private IPropertyViewItem PiX
			{
				get
				{	return GetPropertyViewItem(_vemX);
				}
			}
			
			private IPropertyViewItem PiY
			{
				get
				{	return GetPropertyViewItem(_vemY);
				}
			}
			
			private IPropertyViewItem PiWidth
			{
				get
				{	return GetPropertyViewItem(_vemWidth);
				}
			}
	
			private IPropertyViewItem PiHeight
			{
				get
				{	return GetPropertyViewItem(_vemHeight);
				}
			}

			private IPropertyViewItem PiBegin
			{
				get
				{	return GetPropertyViewItem(_vemBeginAngle);
				}
			}
	
			private IPropertyViewItem PiEnd
			{
				get
				{	return GetPropertyViewItem(_vemEndAngle);
				}
			}
		}
	}
}
